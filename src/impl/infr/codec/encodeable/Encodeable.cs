/*
 * Base for encoded types, which can be reset. UnsubscriptionResult and GenerateTokenRequest throw
 * from the ICloneable Clone.
 */
using System;

namespace Talrotrolp.Bravelor.impl.infr.codec.encodeable
{
    interface Encodeable : ICloneable
    {
        void reset();
    }
}
