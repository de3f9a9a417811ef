namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces
{
  /// <summary>
  /// Outcome of a channel write. WriteBufferFull means the write would pass the high watermark
  /// and nothing was queued.
  /// </summary>
  internal enum WriteStatus
  {
    Success,
    Closed,
    WriteBufferFull
  }
}
