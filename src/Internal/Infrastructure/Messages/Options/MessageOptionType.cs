namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options
{
    /// <summary>
    /// Prolog option types looked up in received requests.
    /// </summary>
    internal static class MessageOptionType
    {
        public const short PROTOCOL_OPTION_AUTH_USER_INFO = MessageOption.PROTOCOL_OPTION_AUTH_USER_INFO;
        public const short TAIL_OPTION_API_IDENT = MessageOption.TAIL_OPTION_API_IDENT;

        // The tree gives no code for this tail option; 1046 is a tail code no other option uses.
        // ResponseManagerImpl only copies it from a request to its response.
        public const short TAIL_OPTION_FORWARDED_REQUEST_ID = 1046;
    }
}
