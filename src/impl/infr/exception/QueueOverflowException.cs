namespace Talrotrolp.Bravelor.impl.infr.exception
{
using System;

/// <summary>
/// Exception type for queue overflow conditions. It carries only a message and an inner exception.
/// </summary>
[Serializable]
public class QueueOverflowException : ApplicationException
{
    private const long serialVersionUID = 1L;

    public QueueOverflowException() : base()
    {
        return;
    }

    public QueueOverflowException(String description) : base(description)
    {
        return;
    }

    public QueueOverflowException(String message,
                                  Exception throwable)
        : base(message, throwable)
    {
        return;
    }
}

}
