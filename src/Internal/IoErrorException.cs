/*
 * Serializable exception type with the standard message and inner-exception constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Talrotrolp.Bravelor.Internal
{
    [Serializable]
    class IoErrorException : Exception
    {
        public IoErrorException()
        {
        }

        public IoErrorException(string message) : base(message)
        {
        }

        public IoErrorException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Lets the exception be rebuilt during deserialization, as [Serializable] exceptions
        /// require.
        /// </summary>
        private IoErrorException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
