using System;

namespace Talrotrolp.Bravelor
{
    /// <summary>
    /// Application authorization info. The application must be approved to be accessed for entitlements
    /// </summary>
    public class AuthApplication
    {
        /// <summary>
        /// Authorize with application identity
        /// <param name="applicationName">the application name which was approved for authorization. must not be null nor empty</param>
        /// </summary>
        public AuthApplication(string applicationName)
        {
            // Empty names are rejected as well as null, so ApplicationName is always non-empty.
            if (string.IsNullOrEmpty(applicationName))
            {
                throw new ArgumentException($"{nameof(applicationName)} must not be null nor empty.");
            }
            ApplicationName = applicationName;
        }

        internal string ApplicationName { get; }

        /// <summary>
        /// Used by AuthOptions.Print to describe the application part.
        /// </summary>
        internal string Print()
        {
            return "Application [name = " + ApplicationName + "]";
        }
    }
}
