/*
 * One platform connection. Start takes an event handler and a millisecond connection timeout and
 * returns an int, while Stop and ForceStop end the connection. SendMessage and SendRequest write a
 * prolog plus an array of payload buffers. SendRequest also takes a response callback, the
 * RequestId that CancelRequest later accepts, and enum choices for registering and buffering the
 * request. Accessors expose the context, server and local addresses, status, session info,
 * platform ID and point of presence.
 */
using System.Net;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Requests;

namespace Talrotrolp.Bravelor.Internal.Platform.Interfaces
{
  internal interface IPlatformConnection
  {
    ConnectionContext ConnectionContext();
    void CancelRequest(RequestId requestId);
    ServerAddressImpl ServerAddress { get; set; }
    IPEndPoint GetLocalAddress();
    PlatformControllerStatus GetStatus();
    int Start(PlatformConnection.ConnectionEventHandler eventHandler, int connectionTimeoutMS); 
    int Stop();
    void ForceStop();
    void SendMessage(MessageProlog prolog, ByteBuffer[] payload);
    void SendRequest(MessageProlog prolog, ByteBuffer[] payload,
                            PlatformProxy.ResponseCallback responseCallback,
                            RequestId requestId,
                            RequestRegistrationOptions registerRequest,
                            RequestBufferingOptions forceBuffering);
    Infrastructure.Sessions.SessionInfo GetSessionInfo();
    ConnectionContext.PlatformIdentifier PlatformId();
    PointOfPresenceId GetPointofPresenceId();
    bool IsConnected();
  }
}
