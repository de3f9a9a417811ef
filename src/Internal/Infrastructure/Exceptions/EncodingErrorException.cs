/*
 * Exception type derived from ApplicationException, with the usual empty, message and
 * message-plus-inner-exception constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Exceptions
{
  [Serializable]
  internal class EncodingErrorException : ApplicationException
  {
    public EncodingErrorException()
    {
    }

    public EncodingErrorException(string? message)
      : base(message)
    {
    }

    public EncodingErrorException(string? message, Exception? innerException)
      : base(message, innerException)
    {
    }

    /// <summary>
    /// Protected constructor that rebuilds the exception from serialized data, to go with the
    /// Serializable attribute.
    /// </summary>
    protected EncodingErrorException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
  }
}
