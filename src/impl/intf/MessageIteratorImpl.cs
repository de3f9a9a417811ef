/*
 * Declares iteration over MessageImpl values through validity checks, advancing and reading the
 * current value.
 */
using Talrotrolp.Bravelor.impl.infr.codec.varcodec;

namespace Talrotrolp.Bravelor.impl.intf
{
    interface MessageIteratorImpl
    {
        bool isValid();
        bool next();
        MessageImpl value();
    }
}
