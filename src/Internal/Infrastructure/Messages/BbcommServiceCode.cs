/*
 * Groups named uint service codes that header setters accept, for example STATUS in the keep-alive
 * message header. Each value is a compile-time constant, and nothing here checks the values for
 * uniqueness.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    internal class BbcommServiceCode
    {
        public const uint STATUS = 9;
        public const uint SCHEMA_DOWNLOAD_SVC = 90;
        public const uint APIAUTH_INVOKE = 99;
        public const uint ENTITLEMENT_USAGE_REPORT = 104;
        public const uint GENERATE_TOKEN = 113;
        public const uint APINISVC_REQUEST = 126;
        public const uint APIPERM = 14860;
        public const uint PLATPERM_STATIC = 14871;
        public const uint APIAUTH = 0x10102;
        public const uint RdpAuthServiceCode = 197083;
    }
}
