using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;

namespace Talrotrolp.Bravelor.Internal.ZeroFootprint
{
  /// <summary>
  /// Request for a playlist download from APINI service.
  /// </summary>
  internal class PlaylistDownloadRequest
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="PlaylistDownloadRequest"/> class.
    /// </summary>
    /// <param name="prolog">The prolog.</param>
    /// <param name="payload">The payload.</param>
    public PlaylistDownloadRequest(MessageProlog prolog, ByteBufferOutputStream payload)
    {
      // The stream is kept by reference, not copied, so the prolog's payload size stays correct
      // only while it is not written to again.
      MessageProlog = prolog;
      Payload = payload;
    }

    /// <summary>
    /// Gets the request's message prolog.
    /// </summary>
    public MessageProlog MessageProlog { get; }

    /// <summary>
    /// Gets the request's payload.
    /// </summary>
    public ByteBufferOutputStream Payload { get; }
  }
}
