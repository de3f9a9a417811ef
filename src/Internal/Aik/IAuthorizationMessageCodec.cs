/*
 * Encodes authorize and deauthorize requests for an RdpIdentity, and decodes Apirdpauth responses
 * and events from a ByteBuffer payload. Both encoders return a MessageProlog and a payload stream
 * through out parameters. Every method marks its input NotNull.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.RdpAuthorization.Implementation;
using JetBrains.Annotations;
using Apirdpauth = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apirdpauth;

namespace Talrotrolp.Bravelor.Internal.Aik
{
    internal interface IAuthorizationMessageCodec
    {
        void EncodeAuthorizeRequest([NotNull] RdpIdentity rdpIdentity, out MessageProlog prolog, out ByteBufferOutputStream payload);

        Apirdpauth.Response DecodeResponse([NotNull] ByteBuffer payload);

        Apirdpauth.Event DecodeEvent([NotNull] ByteBuffer payload);

        void EncodeDeauthorizeRequest([NotNull] RdpIdentity rdpIdentity, out MessageProlog prolog, out ByteBufferOutputStream payload);
    }
}
