using System;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Exceptions
{
  /// <summary>
  /// Thrown when a request finds both the outstanding and the pending request limits reached.
  /// It carries only a message.
  /// </summary>
  [Serializable]
  internal class QueueOverflowException : ApplicationException
  {
    public QueueOverflowException(string description)
      : base(description)
    {
    }
  }
}
