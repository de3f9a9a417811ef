/*
 * Declares a serializable exception that adds nothing to Exception: each constructor forwards its
 * arguments to the base, and the protected one rebuilds an instance from serialization data.
 */
using System;
using System.Runtime.Serialization;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Io
{
    [Serializable()]
    internal class BufferOverflowException : Exception
    {
        public BufferOverflowException()
        {
        }

        public BufferOverflowException(string message)
            : base(message)
        {
        }

        public BufferOverflowException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected BufferOverflowException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
