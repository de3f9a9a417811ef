namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options
{
    /// <summary>
    /// Prolog option types under the names of what they carry.
    /// </summary>
    internal static class OptionType
    {
        /// <summary>
        /// The user identity (Bpuid) travels in the auth user-info option.
        /// </summary>
        public const short BPUID = MessageOption.PROTOCOL_OPTION_AUTH_USER_INFO;
        public const short CLAIMS = MessageOption.ProtocolOptionInfrastructureClaims;
    }
}
