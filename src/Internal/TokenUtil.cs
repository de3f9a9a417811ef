/*
 * Parses a semicolon-separated authorization option string into AuthOptions, then turns those
 * options into a generate-token request message. CreateAuthOptions works out a mode (user,
 * application or both) and a user kind. It checks that a user id and address are given only for
 * manual authentication, and builds the matching AuthUser and AuthApplication. CreateTokenRequest
 * reads those options and fills user data through caller-supplied delegates for the current logon
 * or a directory property. It adds the application name, picks a source IPv4 address and attaches
 * every address found on the machine and by the display-IP lookups. IsValidSourceIp and
 * GetLocalIPs serve both the source-address choice and the address list.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using Talrotrolp.Bravelor.Internal.Authorization.Implementation;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.ApiTokens;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;

namespace Talrotrolp.Bravelor.Internal
{
    /// <summary>
    /// Holds only static helpers plus a static logger; nothing here keeps per-instance state.
    /// </summary>
    internal sealed class TokenUtil
    {
        /// <summary>
        /// Example: "AuthenticationMode=USER_AND_APPLICATION; AuthenticationType=OS_LOGON;
        /// ApplicationName=app" gives mode UserApp, a logon-name user and application "app". With
        /// no keys at all, the result is a logon-name user in User mode, and the property and
        /// application names are empty. Throws ArgumentException on a null or empty string, an
        /// unknown key or value, or a userId/manualAddress that does not fit the chosen type.
        /// </summary>
        public static AuthOptions CreateAuthOptions(
            string authOptionStr,
            string userId,
            string manualAddress)
        {
            if (string.IsNullOrEmpty(authOptionStr))
            {
                throw new ArgumentException("Empty authorization option.");
            }

            // Segments with no '=' are skipped by the index check below, so "a;;b" or a trailing
            // ';' does not raise an error.
            var options = authOptionStr.Split(
                new[] { ';' });
            AuthOptionsType mode  = AuthOptionsType.User;
            UserType    authType = UserType.LogonName;
            string      directoryServicePropertyName = string.Empty;
            string      applicationName = string.Empty;
            
            foreach (var o in options)
            {
                // Only the first '=' splits a segment, so "ApplicationName=a=b" gives key
                // "ApplicationName" and value "a=b"; both parts are trimmed.
                var idx = o.IndexOfInvariant('=');
                if (idx != -1)
                {
                    string key = o.Substring(0, idx).Trim();
                    string pValue = o.Substring(idx + 1, o.Length - idx - 1).Trim();
                    if ("AuthenticationMode".Equals(
                            key,
                            StringComparison.OrdinalIgnoreCase))
                    {
                        // A repeated key overwrites the earlier value, so the last occurrence in
                        // the string wins.
                        mode = ParseAuthenticationMode(pValue);
                    }
                    else if ("AuthenticationType".Equals(
                                 key,
                                 StringComparison.OrdinalIgnoreCase))
                    {
                        authType = ParseAuthenticationType(pValue);
                    }
                    else if ("DirSvcPropertyName".Equals(
                                 key,
                                 StringComparison.OrdinalIgnoreCase))
                    {
                        directoryServicePropertyName = pValue;
                    }
                    else if ("ApplicationAuthenticationType".Equals(
                                 key,
                                 StringComparison.OrdinalIgnoreCase))
                    {
                        // This value is only checked against the two accepted names; it is not
                        // stored, so it does not change the returned options.
                        if (!("APPNAME_AND_KEY".Equals(
                                  pValue,
                                  StringComparison.OrdinalIgnoreCase)
                              || "DIGITAL_SIGNATURE".Equals(
                                  pValue,
                                  StringComparison.OrdinalIgnoreCase)))
                        {
                            Logger.Warning(
                                "Invalid ApplicationAuthenticationType {0}", 
                                pValue);
                            throw new ArgumentException(
                                "Invalid authorization option: ApplicationAuthenticationType " 
                                + pValue + ". Authorization option: "
                                + authOptionStr);
                        }
                    }
                    else if ("ApplicationName".Equals(
                                 key,
                                 StringComparison.OrdinalIgnoreCase))
                    {
                        applicationName = pValue;
                    }
                    else
                    {
                        // Any key other than the five recognised ones rejects the whole string.
                        Logger.Warning("Invalid option {0}", key);
                        throw new ArgumentException(
                            "Invalid option:  " + pValue
                            + ". Authorization option: "
                            + authOptionStr);
                    }
                }
            }
            
            // Null and empty strings are treated alike for both inputs.
            var userIsEmtpy = string.IsNullOrEmpty(userId);
            var ipIsEmpty = string.IsNullOrEmpty(manualAddress);

            // This check runs whatever the mode. For example, type OS_LOGON with userId "u" throws
            // even in APPLICATION_ONLY mode, because these inputs belong only to MANUAL.
            if (authType != UserType.Manual
                && (!userIsEmtpy || !ipIsEmpty))
            {
                throw new ArgumentException(
                    "User id and ip address are only required " +
                    $"for {UserType.Manual} authentication");
            }

            AuthUser user = null;

            // A user is built only when the mode includes a user; in APPLICATION_ONLY mode user
            // stays null.
            if (mode == AuthOptionsType.User
                || mode == AuthOptionsType.UserApp)
            {
                // MANUAL needs both values non-empty, but only when a user is built; MANUAL in
                // APPLICATION_ONLY mode with both empty passes.
                if (authType == UserType.Manual
                    && (userIsEmtpy || ipIsEmpty))
                {
                    throw new ArgumentException(
                        "User id and ip address are required " +
                        $"for {UserType.Manual} authentication");
                }

                switch (authType)
                {
                case UserType.LogonName:
                    user = AuthUser.CreateWithLogonName();
                    break;
                case UserType.ActiveDirectory:
                    // The property name is passed as parsed and may be empty when
                    // DirSvcPropertyName was not given.
                    user = AuthUser.CreateWithActiveDirectoryProperty(
                        directoryServicePropertyName);
                    break;
                case UserType.Manual:
                    user = AuthUser.CreateWithManualOptions(userId, manualAddress);
                    break;
                default:
                    throw new ArgumentException(
                        "Unknown AuthenticationType.");
                }
            }

            AuthApplication application = null;

            if (mode == AuthOptionsType.App
                || mode == AuthOptionsType.UserApp)
            {
                // The application name may be empty when ApplicationName was not given.
                application = new AuthApplication(applicationName);
            }

            // The AuthOptions constructor matches the mode: only the user, only the application,
            // or both.
            switch (mode)
            {
            case AuthOptionsType.User: return new AuthOptions(user);
            case AuthOptionsType.App: return new AuthOptions(application);
            case AuthOptionsType.UserApp: return new AuthOptions(user, application);
            default: throw new ArgumentException("Unknown AuthenticationMode.");
            }
        }

        /// <summary>
        /// Callbacks CreateTokenRequest uses to read environment values: one returns the named
        /// directory property's value, the other reports the current domain and user name.
        /// </summary>
        public delegate string PropertyValueGetter(string propertyName);
        public delegate void UserNameGetter(
            out string domain,
            out string username);
        
        /// <summary>
        /// Steps run in order: request shell, user part, application part, source IP, then the full
        /// address list. Throws ArgumentException for a None or Token options type, when no usable
        /// IPv4 source exists, or when the address list comes out empty.
        /// </summary>
        public static Infrastructure.Messages.ApiTokens.Request CreateTokenRequest(
            AuthOptions authOptions,
            IPAddress ipHint, 
            UserNameGetter getCurrentUser,
            PropertyValueGetter getPropertyValue)
        {
            Precondition.ParameterNotNull(authOptions, nameof(authOptions));
            Precondition.ParameterNotNull(getCurrentUser, nameof(getCurrentUser));
            Precondition.ParameterNotNull(getPropertyValue, nameof(getPropertyValue));
            
            var request = new Infrastructure.Messages.ApiTokens.Request();
            request.makeGenerateTokenRequest();
            
            // All later fields of the request are written through gt.
            var gt = request.generateTokenRequest();
            
            // This check runs after the request object is made, but nothing is returned when it
            // throws.
            if (authOptions.AuthOptionsType == AuthOptionsType.None
                || authOptions.AuthOptionsType == AuthOptionsType.Token)
            {
                throw new ArgumentException(
                    "Auth type can't be None or Token for token generation request");
            }

            if (authOptions.AuthOptionsType == AuthOptionsType.User
                || authOptions.AuthOptionsType == AuthOptionsType.UserApp)
            {
                switch (authOptions.User.UserType)
                {
                case UserType.LogonName:
                    var logonUserInfo = new UserInfo();
                    logonUserInfo.makeLogonInfo();
                    var logonInfo = logonUserInfo.logonInfo();
                    gt.setUserInfo(logonUserInfo);
                    
                    string domain, userName;
                    getCurrentUser(out domain, out userName);
                    // A null domain is sent as an empty string; the user name is sent as the
                    // callback gave it, null included.
                    if (domain == null)
                    {
                        domain = string.Empty;
                    }
                    logonInfo.setDomainName(domain);
                    logonInfo.setUserName(userName);
                    break;
                                
                case UserType.ActiveDirectory:
                    var directoryUserInfo = new UserInfo();
                    directoryUserInfo.makeDirectoryServiceInfo();
                    var dirServInfo = directoryUserInfo.directoryServiceInfo();
                    // The property name is recorded next to the value the callback returns for it,
                    // which is set as the user ID.
                    dirServInfo.setPropertyName(authOptions.User.PropertyName);
                    gt.setUserInfo(directoryUserInfo);

                    var propValue = getPropertyValue(authOptions.User.PropertyName);
                    dirServInfo.setUserID(propValue);
                    break;
                                
                case UserType.Manual:
                    var manualUserInfo = new UserInfo();
                    manualUserInfo.makeUserSpecifiedInfo();
                    manualUserInfo.userSpecifiedInfo().setUserName(
                        authOptions.User.UserId);
                    gt.setUserInfo(manualUserInfo);
                                    
                    // The manual address is passed on as the raw string from the options; it is
                    // not parsed here.
                    gt.setUserSpecifiedAddress(authOptions.User.IpAddress);
                    break;
                            
                default:
                    throw new ArgumentException(
                        "Invalid authentication type");
                }
            }

            if (authOptions.AuthOptionsType == AuthOptionsType.App
                || authOptions.AuthOptionsType == AuthOptionsType.UserApp)
            {
                // Only the application name is set on the app-name-and-key part.
                var appInfo = new AppInfo();
                appInfo.makeAppNameAndKey();
                appInfo.appNameAndKey().setAppName(authOptions.Application.ApplicationName);

                gt.setAppInfo(appInfo);
            }

            if (!IsValidSourceIp(ipHint))
            {
                ipHint = null;
            }
                
            if (ipHint == null)
            {
                // With firstOnly set, GetLocalIPs returns as soon as it finds one valid address,
                // so this loop runs at most once.
                foreach (var localIp in GetLocalIPs(true))
                {
                    if (IsValidSourceIp(localIp))
                    {
                        ipHint = localIp;
                        break;
                    }
                }
            }

            if (ipHint == null)
            {
                throw new ArgumentException("Cannot get valid IPv4 address for authorization");
            }
                        
            Logger.Info("Using {0} as a source IP in TokenRequest", ipHint);
            gt.setIPAddress(ipHint.ToString());

            // The address list is gathered separately from the chosen hint, so a caller-given hint
            // is not added to the list unless it is also a local address.
            if (FillAllIpAddresses(gt) == 0)
            {
                throw new ArgumentException("No valid IPs found for token generation.");
            }

            return request;
        }

        private static bool IsValidSourceIp(IPAddress addr)
        {
            return addr != null
                && addr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork
                && !IPAddress.IsLoopback(addr);
        }

        /// <summary>
        /// Looks first at the addresses DNS resolves for the local host name, then at unicast
        /// addresses on interfaces that are up and support IPv4. The HashSet drops an address found
        /// by both sources. With firstOnly, it returns a one-element set at the first valid hit.
        /// </summary>
        private static IEnumerable<IPAddress> GetLocalIPs(
            bool firstOnly = false)
        {
            var ret = new HashSet<IPAddress>();

            foreach (var add in Dns.GetHostAddresses(Dns.GetHostName()))
            {
                if (IsValidSourceIp(add) && !ret.Contains(add))
                {
                    ret.Add(add);
                    if (firstOnly)
                    {
                        return ret;
                    }
                }
            }

            // get all through interfaces
            var intfs = Array.Empty<NetworkInterface>();
            // Only ArgumentException is caught; on that path the interface list stays empty and
            // just the DNS results are returned.
            try
            {
                intfs = NetworkInterface.GetAllNetworkInterfaces();
            }
            catch (System.ArgumentException e)
            {
                Logger.Warning("Failed to get all IPs from NetworkInterface", e);    
            }
            
            foreach (var ni in intfs)
            {
                // Interfaces that are down or lack IPv4 support add nothing.
                if (ni.Supports(NetworkInterfaceComponent.IPv4)
                    && ni.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (var info in ni.GetIPProperties().UnicastAddresses)
                    {
                        var add = info.Address;
                        if (IsValidSourceIp(add) && !ret.Contains(add))
                        {
                            ret.Add(add);
                            if (firstOnly)
                            {
                                return ret;
                            }
                        }
                    }
                }
            }

            return ret;
        }
        
        /// <summary>
        /// Sets the request's address list and returns its size; the caller treats zero as failure.
        /// The two display addresses are only null-checked, not passed through IsValidSourceIp, so
        /// they count even when no local address qualifies.
        /// </summary>
        private static int FillAllIpAddresses(GenerateTokenRequest request)
        {
            var addresses = new List<AddressInfo>();

            // Full scan (firstOnly false), so every valid local address is listed as LOCAL_IP.
            foreach (var addr in GetLocalIPs())
            {
                var addressInfo = new AddressInfo();
                addressInfo.setDeviceAddress(addr.ToString());
                addressInfo.setAddressType(AddressType.LOCAL_IP);
                Logger.Verbose("Adding {0} as a Local IP to TokenRequest", addr);
                addresses.Add(addressInfo);
            }
                    
            var wfAddr = DisplayIP.GetDisplayIP(DisplayIP.IpAddressType.ADDR_WF_QUERYSESSIONINFORMATION);
            if (wfAddr != null)
            {
                Logger.Verbose("Adding {0} as a WFAPI IP to TokenRequest", wfAddr);
                var wfInfo = new AddressInfo();
                wfInfo.setDeviceAddress(wfAddr.ToString());
                wfInfo.setAddressType(AddressType.WF_QUERYSESSIONINFORMATION);
                addresses.Add(wfInfo);
            }
                    
            var wtsAddr = DisplayIP.GetDisplayIP(DisplayIP.IpAddressType.ADDR_WTS_QUERYSESSIONINFORMATION);
            if (wtsAddr != null)
            {
                Logger.Verbose("Adding {0} as a WTSAPI IP to TokenRequest", wtsAddr);
                var wtsInfo = new AddressInfo();
                wtsInfo.setDeviceAddress(wtsAddr.ToString());
                wtsInfo.setAddressType(AddressType.WTS_QUERYSESSIONINFORMATION);
                addresses.Add(wtsInfo);
            }
                    
            // The list is set on the request even when it is empty.
            request.setAddressInfo(addresses);
                    
            return addresses.Count;
        }

        /// <summary>
        /// Case-insensitive match on the already-trimmed value; for example "user_only" gives User.
        /// Any other text is logged and thrown as ArgumentException.
        /// </summary>
        private static AuthOptionsType ParseAuthenticationMode(string toParse)
        {
            if ("USER_ONLY".Equals(toParse, StringComparison.OrdinalIgnoreCase))
            {
                return AuthOptionsType.User;
            }

            if ("APPLICATION_ONLY".Equals(
                    toParse,
                    StringComparison.OrdinalIgnoreCase))
            {
                return AuthOptionsType.App;
            }

            if ("USER_AND_APPLICATION".Equals(
                    toParse,
                    StringComparison.OrdinalIgnoreCase))
            {
                return AuthOptionsType.UserApp;
            }

            var errorMesage = $"Invalid AuthenticationMode: '{toParse}'.";
            Logger.Warning(errorMesage);
            throw new ArgumentException(errorMesage);
        }

        /// <summary>
        /// Maps OS_LOGON, DIRECTORY_SERVICE and MANUAL case-insensitively; anything else is logged
        /// and thrown.
        /// </summary>
        private static UserType ParseAuthenticationType(string toParse)
        {
            if ("OS_LOGON".Equals(toParse, StringComparison.OrdinalIgnoreCase))
            {
                return UserType.LogonName;
            }
            
            if ("DIRECTORY_SERVICE".Equals(
                    toParse,
                    StringComparison.OrdinalIgnoreCase))
            {
                return UserType.ActiveDirectory;
            }
            
            if ("MANUAL".Equals(toParse, StringComparison.OrdinalIgnoreCase))
            {
                return UserType.Manual;
            }
            
            var errorMesage = $"Invalid AuthenticationType '{toParse}'.";
            Logger.Warning(errorMesage);
            throw new ArgumentException(errorMesage);
        }
        
        /// <summary>
        /// Unscoped instance behind every Logger call in this class.
        /// </summary>
        private static readonly Logger Logger = LoggerCreator.CreateUnscoped("TokenUtil");
    }
}
