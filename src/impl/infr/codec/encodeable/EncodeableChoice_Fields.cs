/*
 * Declares one shared constant, -1, named INVALID_SELECTIONID.
 */
using System;

using Talrotrolp.Bravelor.impl.infr.io;

namespace Talrotrolp.Bravelor.impl.infr.codec.encodeable
{
    internal struct EncodeableChoice_Fields
    {
        public static readonly Int32 INVALID_SELECTIONID = -1;
    }
}
