/*
 * Exception derived directly from Exception, with empty, message and inner-exception constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Exceptions
{
  [Serializable]
  internal class PreconditionException : Exception
  {
    public PreconditionException()
    {
    }

    public PreconditionException(string? message)
      : base(message)
    {
    }

    public PreconditionException(string? message, Exception? innerException)
      : base(message, innerException)
    {
    }

    /// <summary>
    /// Serialization constructor that restores saved state; it is public here, so any code in the
    /// assembly can call it.
    /// </summary>
    public PreconditionException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
  }
}
