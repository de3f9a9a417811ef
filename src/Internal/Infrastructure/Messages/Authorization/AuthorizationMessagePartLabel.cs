namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Authorization
{
    // ReSharper disable InconsistentNaming

    /// <summary>
    /// Provides named constants that identity the different message parts of
    /// a typical Authorization request, aluthorizartion response or authoriza
    /// tionSuccess aggregate message. This class is part of an internal
    /// interface, is used in two separate SDKs, and *must* remain identical
    /// in both of them.
    /// </summary>
    internal class AuthorizationMessagePartLabel
    {
        /// <summary>
        /// Identifies a message part that contains protocol level
        /// information no closer to the application than the daemon.
        /// </summary>
        public const int PROTOCOL_PART = 1;

        /// <summary>
        /// Identifies a message part that contains privilege-specific
        /// information intended for processing by a daemon plug-in
        /// module.
        /// </summary>
        public const int PRIVILEGE_PART = 2;

        /// <summary>
        /// Identifies a message part that contains information intended
        /// for an application.
        /// </summary>
        public const int APPLICATION_DATA = 3;

        /// <summary>
        /// Some unknown label value.
        /// </summary>
        public const int UNKNOWN = -2147483648;
    }

    // ReSharper restore InconsistentNaming
}
