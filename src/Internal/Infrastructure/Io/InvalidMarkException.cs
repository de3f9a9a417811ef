namespace Talrotrolp.Bravelor.Internal.Infrastructure.Io
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Exception class to signal Invalid Mark exception
    /// </summary>
    [Serializable]
    internal class InvalidMarkException : Exception
    {
        /// <summary>
        /// Initialize a new instance of the InvalidMarkException 
        /// with the default parameters
        /// </summary>
        public InvalidMarkException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the InvalidMarkException 
        /// with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error</param>
        public InvalidMarkException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the InvalidMarkException class 
        /// with a specified error message and information about the
        /// inner exception that is thrown.
        /// </summary>
        /// <param name="message">Error massage describing the error</param>
        /// <param name="inner">Exception object that was initially thrown</param>
        public InvalidMarkException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the InvalidMarkException 
        /// with the serialized data contained in the specified 
        /// System.Runtime.Serialization.SerializationInfo and System.Runtime.
        /// Remoting.StreamingContext objects.
        /// </summary>
        /// <param name="info">Serialization info object</param>
        /// <param name="context">StreamingContext object</param>
        protected InvalidMarkException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
