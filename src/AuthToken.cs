using System;

namespace Talrotrolp.Bravelor
{
    /// <summary>
    /// (non-SAPI)Token authorization info for manual token. token string must be generated manually using <see cref="Session.GenerateToken()"/>
    /// </summary>
    public class AuthToken
    {
        /// Authorize with manually generated identity
        /// <param name="token">must Non null and non empty string</param>
        /// <remark>See <see cref="AuthOptions.AuthOptions(AuthToken)"/> for how to use</remark>
        public AuthToken(string token)
        {
            // Empty strings are rejected as well as null, so TokenString is always non-empty.
            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentException($"{nameof(token)} must not be null nor empty.");
            }
            TokenString = token;
        }

        internal string TokenString { get; }

        /// <summary>
        /// The token text is written verbatim, and AuthOptions.Print includes it for token options.
        /// </summary>
        internal string Print()
        {
            return "Token [token = " + TokenString + "]";
        }
    }
}
