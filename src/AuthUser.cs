using System;
using System.Net;
using System.Text;
using Talrotrolp.Bravelor.Internal.Authorization.Implementation;

namespace Talrotrolp.Bravelor
{
    /// <summary>
    /// (non-SAPI)Manual user info. userId and ipAddress are used to create <see cref="User"/>.<see cref="Identity"/>. 
    /// </summary>
    public class AuthUser
    {
        /// <summary>
        /// Printed in place of any details for logon-name users, which carry no property name, user
        /// id or address.
        /// </summary>
        internal const string OsLogon = "OS_LOGON";

        /// <summary>
        /// Private, so instances come only from the factory methods. Each factory fixes which
        /// fields are set for its UserType, and the unused ones stay null.
        /// </summary>
        private AuthUser(UserType type, string propertyName, string userId, string ipAddress)
        {
            UserType = type;
            PropertyName = propertyName;
            UserId = userId;
            IpAddress = ipAddress;
        }

        internal UserType UserType { get; }

        internal string PropertyName { get; }

        internal string UserId { get; }

        internal string IpAddress { get; }


        /// <summary>
        /// Create user.<see cref="Identity"/> using OS user name.
        /// </summary>
        /// <remark>
        /// This user info can be only used to authorize using 
        /// <see cref="AuthOptions.AuthOptions(AuthUser)"/>, and identity is not directly usable, so 
        /// user id such as EU Login ID, Date of birth cannot be obtained.
        /// </remark>
        public static AuthUser CreateWithLogonName()
        {
            return new AuthUser(UserType.LogonName, null, null, null);
        }

        /// <summary>
        /// Create user.<see cref="Identity"/> using Active Directory(AD) 
        /// </summary>
        /// <param name="propertyName">AD property where user id is stored. must not be null</param>
        /// <returns></returns>
        /// <remark>
        /// This user info can be only used to authorize using 
        /// <see cref="AuthOptions.AuthOptions(AuthUser)"/>, and identity is not directly usable, so 
        /// user id such as EU Login ID, Date of birth cannot be obtained.
        /// </remark>
        public static AuthUser CreateWithActiveDirectoryProperty(string propertyName)
        {
            // Empty property names are rejected as well as null.
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentException($"{nameof(propertyName)} must not be null or empty.");
            }
            return new AuthUser(UserType.ActiveDirectory, propertyName, null, null);
        }

        /// <summary>
        /// Create user.<see cref="Identity"/> using manual options. This will request permitted services to DPDS
        /// from <see cref="UserType.Manual"/> user.<see cref="Identity"/> can be authorized using this user information.
        /// </summary>
        /// <param name="userId">the user Id which is allowed to access at the specified <paramref name="ipAddress"/>. must not be null</param>
        /// <param name="ipAddress">the ip address client is running. ipv4 string must be like 127.0.0.1, ipv6 must be like ::1. must not be null</param>
        /// <returns></returns>
        /// <remarks>
        /// This user must be only used <see cref="AuthOptions.AuthOptions(AuthUser,AuthApplication)"/> for authorization. 
        /// When created <see cref="Identity"/> uses only normal <see cref="AuthOptions.AuthOptions(AuthUser,AuthApplication)"/> method, the access user can be only the same as the user passed in.
        /// When created <see cref="Identity"/> uses manual token generation via <see cref="Session.GenerateAuthorizedIdentity"/>, the permitted service are only requested to DPDS. 
        /// In such case, the access user may not be the users passed in. 
        /// e.g. user.<see cref="Identity"/> with user=A, application=C using manual generation may have access to user=A and user=B with application C 
        /// if DPDS is configured that way.
        /// </remarks>
        public static AuthUser CreateWithManualOptions(string userId, string ipAddress)
        {
            if (string.IsNullOrEmpty(userId))
            {
                throw new ArgumentException($"{nameof(userId)} must not be null or empty.");
            }
            if (!IPAddress.TryParse(ipAddress, out IPAddress address))
            {
                throw new ArgumentException($"{nameof(ipAddress)} must be a valid IP address.");
            }
            return new AuthUser(UserType.Manual, null, userId, ipAddress);
        }

        internal string Print()
        {
            var builder = new StringBuilder();
            builder.Append("User [");
            switch (UserType)
            {
                case UserType.LogonName:
                    builder.Append(OsLogon);
                    break;
                case UserType.ActiveDirectory:
                    builder.Append("propertyName = ")
                        .Append(PropertyName);
                    break;
                case UserType.Manual:
                    builder.Append("userId = ")
                        .Append(UserId);
                    builder.Append(", ipAddress = ")
                        .Append(IpAddress);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            builder.Append("]");

            return builder.ToString();
        }
    }
}
