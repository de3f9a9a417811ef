using System.Reflection;
using Talrotrolp.Bravelor.Internal.Infrastructure.Sessions;

namespace Talrotrolp.Bravelor.Internal
{
    /// <summary>
    /// Internal static class for accessing version number information
    /// </summary>
    internal class VersionInfoImpl
    {
        private static readonly System.Version Version = Assembly.GetExecutingAssembly().GetName().Version;
        private static string s_versionString = Version.ToString();
        /// <summary>
        /// The assembly's Revision part is passed as the build number and its Build part as the
        /// patch number.
        /// </summary>
        private static VersionNumber s_versionNumber = new VersionNumber(Version.Major, Version.Minor, Version.Build, Version.Revision);

        /// <summary>
        /// Returns the Major Version number of the SDK
        /// </summary>
        public static int majorVersion()
        {
            return s_versionNumber.major();
        }

        /// <summary>
        /// Returns the Minor Version number of the SDK
        /// </summary>
        public static int minorVersion()
        {
            return s_versionNumber.minor();
        }

        /// <summary>
        /// Returns the Patch Version number of the SDK
        /// </summary>
        public static int patchVersion()
        {
            return s_versionNumber.patch();
        }

        /// <summary>
        /// Returns the Build Version number of the SDK
        /// </summary>
        public static int buildVersion()
        {
            return s_versionNumber.build();
        }

        /// <summary>
        /// Gets the SDK version string in the form {major}.{minor}.{patch}.{build}
        /// </summary>
        public static string versionString()
        {
            return s_versionString;
        }

        /// <summary>
        /// Gets the SDK version number
        /// </summary>
        public static VersionNumber versionNumber()
        {
            return s_versionNumber;
        }

        /// <summary>
        /// Gets the SDK version identifier string in the form {major}.{minor}.{patch}.{build}
        /// </summary>
        public static string versionIdentifier()
        {
            return s_versionString;
        }
    }
}
