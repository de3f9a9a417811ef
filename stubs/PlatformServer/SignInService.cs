using System;
using System.Collections.Generic;
using System.IO;

using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.ApiTokens;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Authorization;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Requests.Implementation;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apirdpauth;
using RdpRequest = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apirdpauth.Request;
using RdpResponse = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apirdpauth.Response;
using AuthorizationStatus = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apirdpauth.AuthorizationStatus;
using TokenRequest = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.ApiTokens.Request;
using TokenResponse = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.ApiTokens.Response;
using TokenErrorInfo = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.ApiTokens.ErrorInfo;

namespace Talrotrolp.Bravelor.Stubs
{
    /// <summary>
    /// A plain stand-in for a sign-in service. A generateTokenRequest (REQUEST to service code 113)
    /// names a user (OS logon, directory property or a name the caller gave) and/or an
    /// application; the server issues a new token for that identity and remembers it (a request
    /// naming nobody gets an errorInfo), and clones tokens on request. An AUTHORIZATION_REQUEST to
    /// //jaltetra/apiauth (Services/jaltetra.apiauth.xml) with a token it issued is granted the
    /// entitlements of Entitlements.txt; any other token is refused. The application identity
    /// key exchange accepts the keys of ApplicationKeys.txt.
    /// </summary>
    internal class SignInService
    {
        /// <summary>
        /// The service code of the application identity key exchange (apirdpauth).
        /// </summary>
        public const uint RdpAuthServiceCode = 197083u;

        /// <summary>
        /// errorCode of an authorization whose token the server did not issue.
        /// </summary>
        public const int UnknownTokenErrorCode = 101;

        private const int ControlPart = 1;
        private const int PrivilegesPart = 2;
        private const int UserResponsePart = 3;
        private const int PartHeaderReserved = 28;

        private readonly List<uint> d_serviceCodes = new List<uint>();
        private readonly List<int> d_entitlements = new List<int>();

        /// <param name="catalog">Gives the service codes of the services named in the
        /// entitlements file.</param>
        /// <param name="entitlementsPath">Lines of a service name and the entitlement ids on it;
        /// null for Entitlements.txt beside the program.</param>
        public SignInService(ServiceCatalog catalog, string entitlementsPath = null)
        {
            foreach (string line in File.ReadAllLines(entitlementsPath ?? System.IO.Path.Combine(AppContext.BaseDirectory, "Entitlements.txt")))
            {
                string[] fields = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length == 0 || fields[0].StartsWith("#"))
                {
                    continue;
                }
                d_serviceCodes.Add(catalog.ServiceCode(fields[0]));
                for (int i = 1; i < fields.Length; ++i)
                {
                    d_entitlements.Add(int.Parse(fields[i]));
                }
            }
            foreach (string line in File.ReadAllLines(System.IO.Path.Combine(AppContext.BaseDirectory, "ApplicationKeys.txt")))
            {
                if (line.Trim().Length > 0 && !line.StartsWith("#"))
                {
                    ApplicationKeys.Add(line.Trim());
                }
            }
        }

        /// <summary>
        /// The application identity key exchange (REQUEST to service code 197083, apirdpauth): an
        /// authorizeRequest whose aik claim is a key the server accepts is answered SUCCESS with
        /// the entitlements of the entitlements file, any other REJECTED; a deauthorizeRequest is
        /// acknowledged.
        /// </summary>
        public void HandleRdpAuthRequest(ServerConnection connection, MessageProlog prolog, byte[] payload)
        {
            RdpRequest request = d_codec.DecodeRequest<RdpRequest>(ByteBuffer.Wrap(payload));
            RdpResponse response = new RdpResponse();
            if (request.IsAuthorizeRequest())
            {
                string key = null;
                foreach (UserClaim claim in request.authorizeRequest.claims)
                {
                    if (claim.key == Talrotrolp.Bravelor.Internal.Aik.ClaimKeys.Aik)
                    {
                        key = claim.value;
                    }
                }
                AuthorizeResponse authorize = response.MakeAuthorizeResponse();
                authorize.privileges = new Privileges();
                if (key != null && ApplicationKeys.Contains(key))
                {
                    authorize.authorizationId = "aik-" + UserNumber("aik:" + key);
                    authorize.status = AuthorizationStatus.SUCCESS;
                    authorize.privileges.consumeEids.AddRange(d_entitlements);
                }
                else
                {
                    authorize.status = AuthorizationStatus.REJECTED;
                    authorize.reason = "Application identity key not known to this server";
                }
            }
            else
            {
                response.MakeDeauthorizeResponse();
            }
            connection.Send(PlatformServer.CreateResponse(prolog), PlatformServer.ToArray(d_codec.EncodeResponse(response)));
        }

        /// <summary>
        /// The application identity keys the server accepts (ApplicationKeys.txt beside the
        /// program: one key a line).
        /// </summary>
        public HashSet<string> ApplicationKeys { get; } = new HashSet<string>();

        /// <summary>
        /// The entitlement ids granted on every service of the entitlements file.
        /// </summary>
        public IList<int> Entitlements
        {
            get { return d_entitlements; }
        }

        public const uint TokenServiceCode = 113u;

        /// <summary>
        /// errorInfo code of a token request that names no user or application.
        /// </summary>
        public const int NoIdentityErrorCode = 10;

        private readonly EncodableCodec d_codec = new EncodableCodec();
        private readonly Dictionary<string, string> d_identityByToken = new Dictionary<string, string>();
        private readonly List<string> d_identities = new List<string>();
        private int d_issued;

        /// <summary>
        /// The identity ("user:domain\name", "user:name", "app:name", or both joined by '+') that
        /// the server issued this token for, or null for a token it did not issue.
        /// </summary>
        public string IdentityOf(string token)
        {
            lock (d_identityByToken)
            {
                string identity;
                return token != null && d_identityByToken.TryGetValue(token, out identity) ? identity : null;
            }
        }

        public void HandleTokenRequest(ServerConnection connection, MessageProlog prolog, byte[] payload)
        {
            // Request { [0] choice wrapper { [0] generateTokenRequest | [2] cloneTokenRequest } }
            BerNode selection = BerNode.Read(payload)[0];
            BerNode clone = selection?[TokenRequest.SELECTION_ID_CLONE_TOKEN_REQUEST];
            if (clone != null)
            {
                HandleCloneRequest(connection, prolog, clone);
                return;
            }
            BerNode generate = selection?[TokenRequest.SELECTION_ID_GENERATE_TOKEN_REQUEST];
            string identity = generate != null ? IdentityName(generate) : null;
            TokenResponse response = new TokenResponse();
            response.makeGenerateTokenResponse();
            if (identity == null)
            {
                response.generateTokenResponse().makeErrorInfo();
                TokenErrorInfo error = response.generateTokenResponse().errorInfo();
                error.setSource("PlatformServer");
                error.setCode(NoIdentityErrorCode);
                error.setCategory("BAD_ARGS");
                error.setMessage("The token request names no user or application");
            }
            else
            {
                response.generateTokenResponse().makeToken();
                response.generateTokenResponse().setToken(Issue(identity));
            }
            connection.Send(PlatformServer.CreateResponse(prolog), PlatformServer.ToArray(d_codec.EncodeResponse(response)));
        }

        /// <summary>
        /// cloneTokenRequest (original [0], numCopies [1]): that many new tokens for the identity
        /// of a token the server issued; a token it did not issue is copied as it is, so the copies
        /// are refused where they are used, as the original would be.
        /// </summary>
        private void HandleCloneRequest(ServerConnection connection, MessageProlog prolog, BerNode clone)
        {
            string original = clone[CloneTokenRequest.ATTRIBUTE_ID_ORIGINAL]?.Text;
            string identity = IdentityOf(original);
            byte[] count = clone[CloneTokenRequest.ATTRIBUTE_ID_NUM_COPIES]?.Value ?? new byte[0];
            int copies = 0;
            foreach (byte b in count)
            {
                copies = (copies << 8) | b;
            }
            TokenResponse response = new TokenResponse();
            response.makeCloneTokenResponse();
            response.cloneTokenResponse().makeToken();
            for (int i = 0; i < copies; ++i)
            {
                response.cloneTokenResponse().token().Add(identity != null ? Issue(identity) : original);
            }
            connection.Send(PlatformServer.CreateResponse(prolog), PlatformServer.ToArray(d_codec.EncodeResponse(response)));
        }

        /// <summary>
        /// The firm number of every user the server authorizes.
        /// </summary>
        public const int FirmNumber = 1;

        /// <summary>
        /// A user's number: its place among the identities tokens were issued for, from 1.
        /// </summary>
        private int UserNumber(string identity)
        {
            lock (d_identityByToken)
            {
                int index = d_identities.IndexOf(identity);
                if (index < 0)
                {
                    d_identities.Add(identity);
                    index = d_identities.Count - 1;
                }
                return index + 1;
            }
        }

        private string Issue(string identity)
        {
            lock (d_identityByToken)
            {
                string token = string.Format("stub-token-{0}-{1:N}", ++d_issued, Guid.NewGuid());
                d_identityByToken[token] = identity;
                return token;
            }
        }

        /// <summary>
        /// AUTHORIZATION_REQUEST: the request element (AuthorizationRequest, token [0]) of
        /// //jaltetra/apiauth. A token the server issued is answered with errorCode 0, the
        /// privileges of the entitlements file and AuthorizationSuccess; any other with its
        /// errorCode and AuthorizationFailure. The answer is AUTHORIZATION_RESPONSE, multipart:
        /// control (1), privileges (2), the user's response (3).
        /// </summary>
        public void HandleAuthorizationRequest(ServerConnection connection, MessageProlog prolog, byte[] payload)
        {
            string token = BerNode.Read(payload)[0]?.Text;
            string identity = IdentityOf(token);
            AuthorizationResponseControl control = new AuthorizationResponseControl();
            control.setAuthorizationToken(new byte[0]);
            AuthorizationResponsePrivileges privileges = new AuthorizationResponsePrivileges();
            AuthorizationAnswer answer = new AuthorizationAnswer();
            if (identity != null)
            {
                privileges.consumerServices().AddRange(d_serviceCodes);
                privileges.consumerEids().AddRange(d_entitlements);
                answer.Success(identity);
            }
            else
            {
                control.setErrorCode(UnknownTokenErrorCode);
                answer.Failure("PlatformServer", UnknownTokenErrorCode, "NO_AUTH", "Token not issued by this server");
            }
            ByteBufferOutputStream output = new ByteBufferOutputStream();
            WritePart(output, ControlPart, d_codec.EncodeResponse(control));
            WritePart(output, PrivilegesPart, d_codec.EncodeResponse(privileges));
            WritePart(output, UserResponsePart, d_codec.EncodeResponse(answer));
            MessageProlog response = PlatformServer.CreateResponse(prolog);
            response.MessageType = MessageType.AUTHORIZATION_RESPONSE;
            if (identity != null)
            {
                // The user's BPUID (option 13) in its 8-byte form: the user number in the low 32
                // bits, the firm number above it, the top two bits 00 (a BPS seat).
                long bpuid = ((long)FirmNumber << 32) | (uint)UserNumber(identity);
                ByteBuffer data = ByteBuffer.Allocate(Bpuid.BPUID_V1_SIZE);
                data.PutLong(bpuid);
                response.AppendOption(new RawOption(OptionType.BPUID, data.Array(), Bpuid.BPUID_V1_SIZE / 4));
            }
            response.PayloadEncoding = Encoding.MULTIPART;
            connection.Send(response, ToArray(output));
        }

        /// <summary>
        /// A part: its length, encoding (BER), three flag bytes, its id, 28 reserved bytes, data.
        /// </summary>
        private static void WritePart(ByteBufferOutputStream output, int partId, ByteBuffer data)
        {
            byte[] bytes = PlatformServer.ToArray(data);
            output.WriteInt(bytes.Length);
            output.WriteByte((byte)Encoding.BER);
            output.WriteByte(0);
            output.WriteByte(0);
            output.WriteByte(0);
            output.WriteInt(partId);
            output.WriteBytes(new byte[PartHeaderReserved]);
            output.WriteBytes(bytes);
        }

        private static byte[] ToArray(ByteBufferOutputStream output)
        {
            MemoryStream bytes = new MemoryStream();
            foreach (ByteBuffer buffer in output.Reset())
            {
                bytes.Write(buffer.Array(), buffer.Position, buffer.Remaining());
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// userInfo [1] is a choice of logonInfo [0] (userName, domainName), directoryServiceInfo
        /// [1] (userID, propertyName) and userSpecifiedInfo [2] (userName); appInfo [2] a choice
        /// of appNameAndKey [0] (appName, key). Each choice sits in its own [0] wrapper.
        /// </summary>
        private static string IdentityName(BerNode generate)
        {
            string user = null;
            BerNode userInfo = generate[GenerateTokenRequest.ATTRIBUTE_ID_USER_INFO]?[0];
            if (userInfo != null && userInfo.Children.Count > 0)
            {
                BerNode selected = userInfo.Children[0];
                switch (selected.Tag)
                {
                    case UserInfo.SELECTION_ID_LOGON_INFO:
                        user = selected[LogonInfo.ATTRIBUTE_ID_DOMAINNAME]?.Text + "\\" + selected[LogonInfo.ATTRIBUTE_ID_USERNAME]?.Text;
                        break;
                    default:
                        user = selected[0]?.Text;
                        break;
                }
            }
            BerNode appInfo = generate[GenerateTokenRequest.ATTRIBUTE_ID_APP_INFO]?[0]?[AppInfo.SELECTION_ID_APPNAME_AND_KEY];
            string app = appInfo?[AppNameAndKey.ATTRIBUTE_ID_APPNAME]?.Text;
            if (string.IsNullOrEmpty(user) && string.IsNullOrEmpty(app))
            {
                return null;
            }
            if (string.IsNullOrEmpty(app))
            {
                return "user:" + user;
            }
            return string.IsNullOrEmpty(user) ? "app:" + app : "user:" + user + "+app:" + app;
        }
    }

    /// <summary>
    /// //jaltetra/apiauth (service id 99, the stateless protocol) AuthorizationResponse: AuthorizationSuccess (0, identity [0]) or
    /// AuthorizationFailure (1, reason [0]: source, code, category, message).
    /// </summary>
    internal sealed class AuthorizationAnswer : IEncodableChoice
    {
        private static readonly AttributeInfo[] s_info =
        {
            new AttributeInfo(0, Schema.Datatype.SEQUENCE, "AuthorizationSuccess"),
            new AttributeInfo(1, Schema.Datatype.SEQUENCE, "AuthorizationFailure")
        };

        private int d_selection = -1;
        private IEncodable d_value;

        public void Success(string identity)
        {
            d_selection = 0;
            d_value = new AnswerFields(new AttributeInfo(0, Schema.Datatype.STRING, "identity"), identity);
        }

        public void Failure(string source, int code, string category, string message)
        {
            d_selection = 1;
            AnswerFields reason = new AnswerFields(
                new[]
                {
                    new AttributeInfo(0, Schema.Datatype.STRING, "source"),
                    new AttributeInfo(1, Schema.Datatype.INT32, "code"),
                    new AttributeInfo(2, Schema.Datatype.STRING, "category"),
                    new AttributeInfo(3, Schema.Datatype.STRING, "message")
                },
                new object[] { source, code, category, message });
            d_value = new AnswerFields(new AttributeInfo(0, Schema.Datatype.SEQUENCE, "reason"), reason);
        }

        public object CreateNewInstance()
        {
            return new AuthorizationAnswer();
        }

        public void Reset()
        {
            d_selection = -1;
            d_value = null;
        }

        public AttributeInfo lookupSelectionInfo(int selectionId)
        {
            return selectionId >= 0 && selectionId < s_info.Length ? s_info[selectionId] : null;
        }

        public int selectionId()
        {
            return d_selection;
        }

        public int makeSelection(int selectionId)
        {
            return -1;
        }

        public int accessSelection(AttributeVisitor visitor)
        {
            return d_selection < 0 ? -1 : visitor.visitAttribute(d_value, s_info[d_selection]);
        }

        public int manipulateSelection(AttributeManipulator manipulator)
        {
            return -1;
        }
    }

    /// <summary>
    /// A sequence of fixed values for an answer the server only encodes.
    /// </summary>
    internal sealed class AnswerFields : FieldSequence
    {
        private readonly object[] d_initial;

        public AnswerFields(AttributeInfo info, object value)
            : this(new[] { info }, new[] { value })
        {
        }

        public AnswerFields(AttributeInfo[] info, object[] values)
            : base(info)
        {
            d_initial = values;
            Reset();
        }

        public override object CreateNewInstance()
        {
            return this;
        }

        public override void Reset()
        {
            if (d_initial != null)
            {
                Array.Copy(d_initial, d_values, d_initial.Length);
            }
        }
    }
}
