/*
 * Builds a token-generation request from a semicolon-separated authorization option string.
 * fillTokenRequest is the entry point: it rejects an empty string and has fillTokenRequestOptions
 * parse and validate the options into a TokenRequestOptions. fillRequest then attaches user
 * information from the current Windows identity or a directory lookup, application information,
 * and a source IPv4 address. The parse step must run first, since fillRequest relies on the mode,
 * type and name fields it sets. Invalid input is reported by throwing ArgumentException.
 */
namespace Talrotrolp.Bravelor.impl {


using System;

using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.infr.msg.authorization;
using Talrotrolp.Bravelor.impl.infr.msg.apitkns;
using Talrotrolp.Bravelor.impl.infr.util;
using System.Net;
using System.Net.Sockets;
using System.Security.Principal;
using System.DirectoryServices;

internal sealed class TokenUtil
{
    
    private static readonly Logger s_logger = Logger.getLogger("bravelor.TokenUtil");
    
    public enum UserAuthenticationType {
            OS_LOGON,
            DIRECTORY_SERVICE,
            TALROTRO_LOGON
    }
    
    public enum AuthorizationMode {
            USER_ONLY,
            APPLICATION_ONLY,
            USER_AND_APPLICATION
    }
    
    public enum ApplicationAuthenticationType
    {
        APPNAME_AND_KEY,
        DIGITAL_SIGNATURE
    }

    /// <summary>
    /// Plain holder filled by fillTokenRequestOptions. Enum fields start at their first member, so
    /// an option string that omits them yields USER_ONLY, OS_LOGON and APPNAME_AND_KEY, while the
    /// two strings start null.
    /// </summary>
    public class TokenRequestOptions
    {
        public AuthorizationMode d_mode;
        public UserAuthenticationType d_userType;
        public ApplicationAuthenticationType d_appType;
        public string d_propertyValue;
        public string d_appName;
    }

    /// <summary>
    /// Parses authOptionStr as key=value pairs separated by ';', writes each recognized key into
    /// options, then checks the cross-field requirements. Keys and values are trimmed and compared
    /// case-insensitively, and a later pair for the same key overwrites an earlier one. Example:
    /// 'AuthenticationMode=APPLICATION_ONLY; ApplicationName=app' sets d_mode to APPLICATION_ONLY
    /// and d_appName to 'app', then passes both checks.
    /// </summary>
    public static void fillTokenRequestOptions(TokenRequestOptions options, string authOptionStr) {
        char[] delimiters = {';'};
        String[] options_ = authOptionStr.Split(delimiters);
        foreach (string option in options_)
        {
            // Segments without '=' are skipped, including the empty segment left by a trailing
            // ';'. Splitting at the first '=' lets the value itself contain '='.
            int pos = option.IndexOf('=');
            if (pos != -1)
            {
                string key = option.Substring(0, pos);
                key = key.Trim();
                string value = option.Substring(pos + 1, option.Length-pos-1);
                value = value.Trim();
                if ("AuthenticationMode".Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    if ("USER_ONLY".Equals(value, StringComparison.OrdinalIgnoreCase))
                    {
                        options.d_mode = AuthorizationMode.USER_ONLY;
                    }
                    else if ("APPLICATION_ONLY".Equals(value, StringComparison.OrdinalIgnoreCase))
                    {
                        options.d_mode = AuthorizationMode.APPLICATION_ONLY;
                    }
                    else if ("USER_AND_APPLICATION".Equals(value, StringComparison.OrdinalIgnoreCase))
                    {
                        options.d_mode = AuthorizationMode.USER_AND_APPLICATION;
                    }
                    else
                    {
                        s_logger.warning("Invalid AuthenticationMode " + value);
                        throw new ArgumentException("Invalid authorization option: Invalid AuthenticationMode "
                                + value + ". Authorization option: " + authOptionStr);                        
                    }
                }
                else if ("AuthenticationType".Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    if ("OS_LOGON".Equals(value, StringComparison.OrdinalIgnoreCase))
                    {
                        options.d_userType = UserAuthenticationType.OS_LOGON;

                    }
                    else if ("DIRECTORY_SERVICE".Equals(value, StringComparison.OrdinalIgnoreCase))
                    {
                        options.d_userType = UserAuthenticationType.DIRECTORY_SERVICE;
                    }
                    else
                    {
                        s_logger.warning("Invalid AuthenticationType " + value);
                        throw new ArgumentException("Invalid authorization option: Invalid AuthenticationType "
                                + value + ". Authorization option: " + authOptionStr);                       
                    }
                }
                else if ("DirSvcPropertyName".Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    // Stored verbatim. It names the directory property that fillRequest reads, and
                    // it is required only when the user type is DIRECTORY_SERVICE.
                    options.d_propertyValue = value;
                }
                else if ("ApplicationAuthenticationType".Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    if ("APPNAME_AND_KEY".Equals(value, StringComparison.OrdinalIgnoreCase))
                    {
                        options.d_appType = ApplicationAuthenticationType.APPNAME_AND_KEY;

                    }
                    else if ("DIGITAL_SIGNATURE".Equals(value, StringComparison.OrdinalIgnoreCase))
                    {
                        options.d_appType = ApplicationAuthenticationType.DIGITAL_SIGNATURE;
                    }
                    else
                    {
                        s_logger.warning("Invalid ApplicationAuthenticationType " + value);
                        throw new ArgumentException("Invalid authorization option: ApplicationAuthenticationType "
                                + value + ". Authorization option: " + authOptionStr);
                    }
                }
                else if ("ApplicationName".Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    options.d_appName = value;
                }
                else
                {
                    // Any unrecognized key fails the whole parse rather than being ignored.
                    s_logger.warning("Invalid option " + key);
                    throw new ArgumentException("Invalid option:  " + value + ". Authorization option: " +
                        authOptionStr);
                }
            }
        }

        // Validation runs after all pairs are read, so the order of pairs in the string does not
        // matter. Because d_mode defaults to USER_ONLY, this check also applies when no
        // AuthenticationMode key was given.
        if (options.d_mode == AuthorizationMode.USER_ONLY || options.d_mode == AuthorizationMode.USER_AND_APPLICATION)
        {
            if (options.d_userType == UserAuthenticationType.DIRECTORY_SERVICE)
            {
                if (options.d_propertyValue == null || options.d_propertyValue.Length == 0)
                {
                    throw new ArgumentException("Invalid authorization option: DirSvcPropertyName is required"
                            + " for DIRECTORY_SERVICE authentication. Authorization option: " + authOptionStr);
                }
            }
        }

        // Example: 'AuthenticationMode=USER_AND_APPLICATION' alone fails here because d_appName is
        // still null.
        if (options.d_mode == AuthorizationMode.APPLICATION_ONLY || options.d_mode == AuthorizationMode.USER_AND_APPLICATION)
        {
            if (options.d_appName == null || options.d_appName.Length == 0)
            {
                throw new ArgumentException("Invalid authorization option: ApplicationName is required"
                        + " for APPLICATION authentication. Authorization option: " + authOptionStr);
            }
        }
                                                     
    }

    /// <summary>
    /// Fills request from already-parsed options. It adds user information when the mode includes
    /// the user, application information when it includes the application, and a source IPv4
    /// address in every successful call. Failures throw ArgumentException part-way, after earlier
    /// parts may already have been set on request.
    /// </summary>
    public static void fillRequest(GenerateTokenRequest request, 
                                   TokenRequestOptions requestOptions, 
                                   IPAddress sourceIp)
    {
        if (requestOptions.d_mode == AuthorizationMode.USER_ONLY ||
            requestOptions.d_mode == AuthorizationMode.USER_AND_APPLICATION)
        {            
            switch (requestOptions.d_userType)
            {
                case UserAuthenticationType.OS_LOGON:
                    {
                        UserInfo userInfo = new UserInfo();
                        userInfo.makeLogonInfo();

                        LogonInfo logonInfo = userInfo.logonInfo();
                        request.setUserInfo(userInfo);

                        String user = null;
                        String domain = null;

                        WindowsIdentity identity = WindowsIdentity.GetCurrent();
                        // The identity name is split at the backslash into the domain before it
                        // and the user after it; for example 'DOMAIN\name' gives domain 'DOMAIN'
                        // and user 'name'.
                        String[] parts = identity.Name.Split('\\');
                        user = parts[1];
                        domain = parts[0];

                        if (user == null || domain == null)
                        {
                            s_logger.warning("getLogonInfo failed");
                            throw new ArgumentException("Failed to get Logon information for authentication.");
                        }
                        logonInfo.setUserName(user);
                        logonInfo.setDomainName(domain);
                        break;
                    }
                case UserAuthenticationType.DIRECTORY_SERVICE:
                    {
                        String uuid = null;
                        try
                        {
                            UserInfo userInfo = new UserInfo();
                            userInfo.makeDirectoryServiceInfo();
                            DirectoryServiceInfo dirSvcInfo = userInfo.directoryServiceInfo();
                            dirSvcInfo.setPropertyName(requestOptions.d_propertyValue);
                            request.setUserInfo(userInfo);

                            WindowsIdentity identity = WindowsIdentity.GetCurrent();
                            // Binds to the current user's directory object by its SID string,
                            // reads the property named in the options, and sends its string value
                            // as the user ID.
                            string path = string.Format("LDAP://<SID={0}>", identity.User.Value);
                            DirectoryEntry de = new DirectoryEntry(path);

                            uuid = de.Properties[requestOptions.d_propertyValue].Value.ToString();
                            dirSvcInfo.setUserID(uuid);

                        }
                        catch (Exception e)
                        {
                            throw new ArgumentException("Failed to look up Directory service for authentication.", e);
                        }
                        break;
                    }
                default:
                    throw new ArgumentException("Invalid authentication type");            
            }
        }

        if (requestOptions.d_mode == AuthorizationMode.APPLICATION_ONLY ||
            requestOptions.d_mode == AuthorizationMode.USER_AND_APPLICATION)
        {
            if (requestOptions.d_appType == ApplicationAuthenticationType.APPNAME_AND_KEY)
            {
                // The application info carries only the application name taken from the options.
                AppInfo appInfo = new AppInfo();
                appInfo.makeAppNameAndKey();
                appInfo.appNameAndKey().setAppName(requestOptions.d_appName);
                request.setAppInfo(appInfo);
            }
        }

        // A hint that is not IPv4, such as an IPv6 address, is discarded so that the host lookup
        // below replaces it.
        if (sourceIp != null && sourceIp.AddressFamily != AddressFamily.InterNetwork)
        {
            sourceIp = null;
        }

        if (sourceIp == null)
        {
            String hostName = Dns.GetHostName();
            IPAddress[] ips = Dns.GetHostAddresses(hostName);
            // Takes the first non-loopback IPv4 address in the order the resolver returns them. A
            // host with only loopback or IPv6 addresses leaves sourceIp null, which leads to the
            // exception below.
            foreach (IPAddress i in ips)
            {
                if (i.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(i))
                {
                    sourceIp = i;
                    break;
                }
            }
        }
        if (sourceIp == null)
        {
            throw new ArgumentException("Cannot get valid IPv4 address for authorization");
        }
        s_logger.log(System.Diagnostics.TraceLevel.Info, "Using " + sourceIp.ToString() + " as a source IP in TokenRequest");
        // The address is sent as its dotted-decimal string.
        request.setIPAddress(sourceIp.ToString());
    } 

    /// <summary>
    /// Rejects a null or empty option string before parsing, then parses into fresh options and
    /// fills the request, passing ipHint on as the preferred source address.
    /// </summary>
    public static void fillTokenRequest(GenerateTokenRequest request, string authOptions, IPAddress ipHint)
    {
        if (authOptions == null || authOptions.Length == 0)
        {
            throw  new ArgumentException("Empty authorization option");
        }
        TokenRequestOptions options = new TokenRequestOptions();
        fillTokenRequestOptions(options, authOptions);
        fillRequest(request, options, ipHint);
    }
}
}
