/*
 * Holds session-wide constants: numeric error codes, flags, feature strings and keep-alive
 * intervals. Every member is static. Only AGENT_INFO_OPTION and s_keepAliveRecvInterval are
 * computed, and both are set once when the class is first initialized. The keep-alive value comes
 * from the BRAVELOR_DEAD_PEER_TIMEOUT environment variable.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.impl.infr.msg.options;
using Talrotrolp.Bravelor.impl.infr.util;

namespace Talrotrolp.Bravelor.impl
{
    class SessionUtil
    {
        /// <summary>
        /// Static field initializers run in textual order, so this logger is set before
        /// s_keepAliveRecvInterval calls getKeepAliveRecvInterval. If it were declared below that
        /// field and the variable were set, the catch block's logging would hit a null logger and
        /// type initialization would fail.
        /// </summary>
        private static readonly Logger s_logger = Logger.getLogger("bravelor.SessionUtil");
        public const int ERR_INTERNAL_ERROR = 1000;
        public static readonly int ERR_CONNECTING = 1001;
        public static readonly int ERR_SESSION_NEGOTIATION = 1002;
        public static readonly int ERR_SESSION_TERMINATED = 1003;
        public static readonly int ERR_SCHEMA_ERROR = 1004;
        public static readonly int ERR_IO_ERROR = 1005;
        public static readonly int ERR_INVALID_STATE = 1006;
        public static readonly int ERR_SERVICE_NOT_OPEN = 1007;
        public static readonly int ERR_SCHEMA_DOWNLOAD_DECODE_IOE = 1008;
        public static readonly int ERR_SCHEMA_DOWNLOAD_BAD_RESPONSE = 1009;
        public static readonly int ERR_SCHEMA_DOWNLOAD_SCHEMA_DECODE = 1010;
        public static readonly int ERR_SCHEMA_DOWNLOAD_UNCLASSIFIED = 1011;
        public static readonly int ERR_REQUEST_QUEUE_OVERFLOW = 1012;
        public static readonly int ERR_REQUEST_ENCODE = 1013;
        public static readonly int ERR_REQUEST_TIMEOUT = 1014;
        public static readonly int ERR_AUTHREQUEST_BAD_PARAMS = 1015;
        public static readonly int ERR_BAD_RESPONSE = 1016;

        /// <summary>
        /// Built once at class load, and every caller reads the same list instance.
        /// </summary>
        public static readonly List<MessageOption> AGENT_INFO_OPTION = OptionsHelper.getOptions(null);

        public const MessageOptionAddressStack NULL_SRC_ADDRESS = null;
        public const MessageOptionAddressStack NULL_DEST_ADDRESS = null;
        public static readonly int ERR_DUPLICATE_CORRELATIONID = 131077;
        public static readonly int ERR_ILLEGAL_ARG = 131074;
        public static readonly int ERR_ILLEGAL_STATE = 131081;
        public const int ERR_INVALIDARG_CLASS = 131072;
        public const bool FORCE_BUFFERING = true;
        public const bool REGISTER_REQUEST = true;
        public const bool FORCE_QUEUE_EVENT = true;
        public const String SOURCE = "Session";
        public const String PUBLISH_FEATURE = "FUNCTION: PUBLISH\r\nAPIPLUS_SUPPORTED:1\r\n";
        public const String CONSUME_FEATURE = "FUNCTION: CONSUME\r\nAPIPLUS_SUPPORTED:1\r\n";
        /// <summary>
        /// Zero is what getKeepAliveRecvInterval falls back to whenever the environment gives no
        /// positive timeout; the publisher interval is a separate fixed 30 seconds.
        /// </summary>
        public const int DEFAULT_KEEP_ALIVE_INTERVAL_SEC = 0;
        public const int PUBLISHER_KEEP_ALIVE_INTERVAL_SEC = 30;
        /// <summary>
        /// Read once during type initialization, so changing the environment variable afterwards
        /// has no effect in the running process.
        /// </summary>
        public static readonly int s_keepAliveRecvInterval = getKeepAliveRecvInterval();

        /// <summary>
        /// Returns the dead-peer timeout in seconds from BRAVELOR_DEAD_PEER_TIMEOUT. If the variable
        /// is unset, zero, negative or not a number, it returns DEFAULT_KEEP_ALIVE_INTERVAL_SEC
        /// (0).
        /// </summary>
        private static int getKeepAliveRecvInterval()
        {
            String env = Environment.GetEnvironmentVariable("BRAVELOR_DEAD_PEER_TIMEOUT");
            try
            {
                if (env != null)
                {
                    s_logger.info("Environment variable BRAVELOR_DEAD_PEER_TIMEOUT = " +
                            env);
                    // int.Parse throws on text that is not a whole number or lies outside the int
                    // range, and the catch below turns that into the default. For example "15"
                    // returns 15, while "abc" logs both messages and returns 0.
                    int timeout = int.Parse(env);
                    if (timeout > 0)
                    {
                        return timeout;
                    }
                    // Zero passes both checks without a second log line; a negative value throws
                    // so that it shares the catch block's message and the default.
                    if (timeout < 0)
                    {
                        throw new ArgumentException();
                    }
                }
            }
            catch (Exception)
            {
                s_logger.info("Environment variable BRAVELOR_DEAD_PEER_TIMEOUT " +
                        "cannnot be parsed into positive integer.");
            }

            return DEFAULT_KEEP_ALIVE_INTERVAL_SEC;
        }
    }
}
