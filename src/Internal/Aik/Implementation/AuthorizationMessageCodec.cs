/*
 * Turns authorize and deauthorize requests for an RdpIdentity into a BER payload plus a request
 * MessageProlog, and decodes response and event payloads. The injected IEncodableCodec does the
 * actual encoding and decoding. Both encode methods build a Request of the right choice and then
 * share EncodeRequest, which fills the prolog from the finished payload. User claims go inside the
 * authorize body, while the identity's infrastructure claims travel as a prolog option on both
 * requests.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Exceptions;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apirdpauth;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.RdpAuthorization.Implementation;
using Talrotrolp.Bravelor.Internal.Requests;

using JetBrains.Annotations;

using Encoding = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Encoding;

namespace Talrotrolp.Bravelor.Internal.Aik.Implementation {
    using Event = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apirdpauth.Event;
    using Request = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apirdpauth.Request;

    internal class AuthorizationMessageCodec : IAuthorizationMessageCodec {
        private readonly IEncodableCodec codec;

        public AuthorizationMessageCodec(IEncodableCodec codec) {
            this.codec = codec;
        }

        /// <summary>
        /// Copies the identity's user claims into the authorize body; the deauthorize request sent
        /// by EncodeDeauthorizeRequest carries no claims.
        /// </summary>
        public void EncodeAuthorizeRequest([NotNull] RdpIdentity rdpIdentity, out MessageProlog prolog, out ByteBufferOutputStream payload) {
            Precondition.ParameterNotNull(rdpIdentity, "rdpIdentity");

            var request = new Request();
            request.MakeAuthorizeRequest().claims.AddRange(rdpIdentity.UserClaims);
            EncodeRequest(rdpIdentity, request, out prolog, out payload);
        }

        [NotNull]
        public Response DecodeResponse([NotNull] ByteBuffer payload) {
            Precondition.ParameterNotNull(payload, "payload");
            // ConnectionAuthorizer catches EncodingErrorException from this call and treats a
            // payload that cannot be decoded as retryable.
            return codec.DecodeResponse<Response>(payload);
        }

        [NotNull]
        public Event DecodeEvent([NotNull] ByteBuffer payload) {
            Precondition.ParameterNotNull(payload, "payload");
            // Events go through the same codec decode routine as responses, typed as Event.
            return codec.DecodeResponse<Event>(payload);
        }

        public void EncodeDeauthorizeRequest([NotNull] RdpIdentity rdpIdentity, out MessageProlog prolog, out ByteBufferOutputStream payload) {
            Precondition.ParameterNotNull(rdpIdentity, "rdpIdentity");

            var request = new Request();
            request.MakeDeauthorizeRequest();
            EncodeRequest(rdpIdentity, request, out prolog, out payload);
        }

        /// <summary>
        /// Both outs are assigned on every normal return; if the codec throws while encoding, the
        /// exception leaves this method before the prolog is filled.
        /// </summary>
        private void EncodeRequest(RdpIdentity rdpIdentity, Request request, out MessageProlog prolog, out ByteBufferOutputStream payload) {
            prolog = new MessageProlog();
            // The payload is encoded first because PayloadNumBytes must equal the size of the
            // encoded payload.
            payload = codec.EncodeRequest(request);
            prolog.MessageType = MessageType.REQUEST;
            prolog.ServiceCode = 197083;
            prolog.PayloadEncoding = Encoding.BER;
            prolog.PayloadNumBytes = payload.Size;
            prolog.AppendOption(rdpIdentity.InfrastructureClaimsOption);
        }
    }
}
