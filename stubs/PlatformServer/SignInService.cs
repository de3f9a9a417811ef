using System;
using System.Collections.Generic;

using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.ApiTokens;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Requests.Implementation;
using TokenRequest = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.ApiTokens.Request;
using TokenResponse = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.ApiTokens.Response;
using TokenErrorInfo = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.ApiTokens.ErrorInfo;

namespace Talrotrolp.Bravelor.Stubs
{
    /// <summary>
    /// A plain stand-in for a sign-in service. A generateTokenRequest (REQUEST to service code 113)
    /// names a user (OS logon, directory property or a name the caller gave) and/or an
    /// application; the server issues a new token for that identity and remembers it. A request
    /// naming nobody gets an errorInfo. Other parts (authorization, application identity key)
    /// look tokens up here.
    /// </summary>
    internal class SignInService
    {
        public const uint TokenServiceCode = 113u;

        /// <summary>
        /// errorInfo code of a token request that names no user or application.
        /// </summary>
        public const int NoIdentityErrorCode = 10;

        private readonly EncodableCodec d_codec = new EncodableCodec();
        private readonly Dictionary<string, string> d_identityByToken = new Dictionary<string, string>();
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
            // Request { [0] choice wrapper { [0] generateTokenRequest { ... } } }
            BerNode generate = BerNode.Read(payload)[0]?[TokenRequest.SELECTION_ID_GENERATE_TOKEN_REQUEST];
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
                string token;
                lock (d_identityByToken)
                {
                    token = string.Format("stub-token-{0}-{1:N}", ++d_issued, Guid.NewGuid());
                    d_identityByToken[token] = identity;
                }
                response.generateTokenResponse().makeToken();
                response.generateTokenResponse().setToken(token);
            }
            connection.Send(PlatformServer.CreateResponse(prolog), PlatformServer.ToArray(d_codec.EncodeResponse(response)));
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
}
