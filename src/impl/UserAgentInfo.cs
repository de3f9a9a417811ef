/*
 * Builds a user-agent string once, in the static constructor, from two sections joined by '&'. The
 * first, "UserAgent=", holds the library name, version, process id and name, and the command line.
 * The second, "OS=", holds the platform, the OS version and the runtime version. Each field is
 * written as "Key:value;", and values pass through appendEncoded so their own delimiters cannot
 * break that layout. getUserAgentInfo just returns the cached result.
 */
namespace Talrotrolp.Bravelor.impl {
using System;
using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;
    
/// <summary>
/// This class handles the version information for the .Net API.
/// </summary>
internal class UserAgentInfo {
    
    /// <summary>
    /// The library name
    /// </summary>
    public static readonly string USER_AGENT = "Library:dotnet";
    /// <summary>
    /// Assigned only by the static constructor and read-only after that.
    /// </summary>
    private static readonly string s_agentInfo;
    
    /// <summary>
    /// Static constructor
    /// </summary>
    static UserAgentInfo() {
        StringBuilder version = new StringBuilder();
        version.Append("UserAgent=");
        version.Append(USER_AGENT);
        version.Append(';');
        version.Append("Version:");
        version.Append(VersionInfoImpl.versionString());
        version.Append(';');
        // Any exception is ignored so the rest of the string is still built, and whatever was
        // appended before the throw stays in it.
        try {
            Process p = Process.GetCurrentProcess();
            version.Append("Pid:");
            version.Append(p.Id);
            version.Append(';');
            version.Append("Pname:");
            appendEncoded(version, p.MainModule.ModuleName);
            version.Append(';');
        }
        catch (System.Exception) {
        }
        
        try {
            version.Append("CmdLine:");
            appendEncoded(version, Environment.CommandLine);
            version.Append(';');
        }
        catch (System.Exception) {
        }
        
        // '&' separates the two sections, which is why appendEncoded escapes '&' inside values.
        version.Append('&');
        version.Append("OS=");
        try {
            version.Append("Name:");
            appendEncoded(version, Environment.OSVersion.Platform.ToString());
            version.Append(';');
            version.Append("Version:");
            appendEncoded(version, Environment.OSVersion.Version.ToString());
            version.Append(';');
        }
        catch (System.Exception) {}
        
        try {
            version.Append("VMVersion:");
            appendEncoded(version, RuntimeEnvironment.GetSystemVersion());
            version.Append(';');            
        }
        catch (System.Exception) {
        }
        
        s_agentInfo = version.ToString();
    }

    /// <summary>
    /// Retrieve user agent information
    /// </summary>
    /// <returns>The string which contains the user agent information</returns>
    public static string getUserAgentInfo() {
        return s_agentInfo;
    }

    /// <summary>
    /// Writes each '&amp;', ';', ':', '=', '%' and '?' as '?' plus its two-digit hex code, so
    /// "a=b;c" becomes "a?3Db?3Bc". Escaping '?' itself keeps an original "?3D" distinct. A null
    /// value appends nothing.
    /// </summary>
    private static void appendEncoded(StringBuilder sb, string value) {
        if (value == null) {
            return;
        }
        for (int i = 0; i < value.Length; i++) {
            char c = value[i];
            switch (c) {
                case '&': 
                    sb.Append("?26");
                    break;
                case ';':
                    sb.Append("?3B");
                    break;
                case ':':
                    sb.Append("?3A");
                    break;
                case '=':
                    sb.Append("?3D");
                    break;
                case '%':
                    sb.Append("?25");
                    break;
                case '?':
                    sb.Append("?3F");
                    break;
                default:
                    sb.Append(c);
                    break;
            }
        }
    }
}
}
