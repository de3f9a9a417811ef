/*
 * Gives names to numeric service codes as long constants, so callers can refer to a service by
 * name instead of by its number.
 */
namespace Talrotrolp.Bravelor.impl.infr.msg {
    /// Provide constants for some well-known BBSL & BBComm services codes
    class BbcommServiceCode
    {
        public const long STATUS = 0x09;

        public const long SCHEMA_DOWNLOAD_SVC = 0x5A;

        public const long APIAUTH_INVOKE = 0x63;

        public const long ENTITLEMENT_USAGE_REPORT = 0x68;

        public const long GENERATE_TOKEN = 0x71;

        public const long APIPERM = 0x3A0C;

        public const long PLATPERM_STATIC = 0x3A17;

        public const long APIAUTH = 0x10102;
    }
}
