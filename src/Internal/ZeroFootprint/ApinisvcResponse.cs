using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;

namespace Talrotrolp.Bravelor.Internal.ZeroFootprint
{
  /// <summary>
  /// Response returned from APINI service.
  /// </summary>
  internal class ApinisvcResponse
  {
    /// <summary>
    /// Gets or sets the request result.
    /// </summary>
    public PlatformProxy.RequestResult Result { get; set; }

    /// <summary>
    /// Gets or sets the message prolog.
    /// </summary>
    public MessageProlog Prolog { get; set; }

    /// <summary>
    /// Gets or sets the message payload.
    /// </summary>
    public ByteBuffer Payload { get; set; }

    /// <summary>
    /// Gets or sets the GUID of the request.
    /// </summary>
    public RequestGuid Guid { get; set; }
  }
}
