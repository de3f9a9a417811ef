/*
 * A serializable Exception subclass with no state of its own; its constructors pass a message, an
 * inner exception or serialization data straight to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Io
{
    [Serializable()]
    internal class BufferUnderflowException : Exception
    {
        public BufferUnderflowException()
        {
        }

        public BufferUnderflowException(string message)
            : base(message)
        {
        }

        public BufferUnderflowException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected BufferUnderflowException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
