/*
 * Parses a fixed-layout authorization response as soon as it is constructed. It reads the short
 * header, then five 4-byte ints, discarding the first and third, and keeps the return code, client
 * sequence number and client id behind read-only properties.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages {
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

internal class SslAuthResponseMessage {

    public const int PACKET_LEN = 44;

    private BbcommV0MessageShortHeader d_header;
    private AuthorizationReturnCode d_authReason;
    private int d_clientSn;
    private int d_clientId;

    public SslAuthResponseMessage(ByteBufferInputStream bbis) {
        d_header = new BbcommV0MessageShortHeader();
        d_authReason = AuthorizationReturnCode.FAILED;
        readMessage(bbis);
    }

    public BbcommV0MessageShortHeader Header { get { return d_header; } }
    public AuthorizationReturnCode AuthorizationReturnCode { get { return d_authReason; } }
    public int ClientSn { get { return d_clientSn; } }
    public int ClientId { get { return d_clientId; } }

    private void readMessage(ByteBufferInputStream bbis) {

        d_header.streamIn(bbis);

        // ignore unused fields
        bbis.ReadInt();
        // The cast is unchecked, so an int that matches no declared enum member is kept as it is.
        d_authReason = (AuthorizationReturnCode)bbis.ReadInt();
        bbis.ReadInt();
        d_clientSn = bbis.ReadInt();
        d_clientId = bbis.ReadInt();
    }
}
}
