/*
 * Holds per-connection settings: a server address, keep-alive timing and retry values, and a write
 * high watermark. Each property reads or writes its backing field directly, with no validation, no
 * default values of its own and no checks between fields.
 */
namespace Talrotrolp.Bravelor.impl.intf
{
    ///<summary>Provide a container type for configuration settings relevant to connections.</summary>
    ///<remarks>Note that this class is NOT thread-safe!</remarks>
    class ConnectionConfig
    {
        private SessionOptions.ServerAddress d_serverAddress;
        private int d_keepAliveInactivityTime;
        private int d_keepAliveResponseTimeout;
        private int d_keepAliveInactivityRetries;
        /// <summary>
        /// Only the two interval settings carry 'Secs' in their names. Setters store values as
        /// given, so zero or negative values are accepted unchanged.
        /// </summary>
        private int d_keepAliveSendIntervalSecs;
        private int d_keepAliveRecvIntervalSecs;
        private int d_writeHighWatermark;

        public SessionOptions.ServerAddress ServerAddress
        {
            get { return d_serverAddress; }
            set { d_serverAddress = value; }
        }
        public int KeepAliveInactivityTime
        {
            get { return d_keepAliveInactivityTime; }
            set { d_keepAliveInactivityTime = value; }
        }
        public int KeepAliveResponseTimeout
        {
            get { return d_keepAliveResponseTimeout; }
            set { d_keepAliveResponseTimeout = value; }
        }
        public int KeepAliveInactivityRetries
        {
            get { return d_keepAliveInactivityRetries; }
            set { d_keepAliveInactivityRetries = value; }
        }
        public int KeepAliveSendIntervalSecs
        {
            get { return d_keepAliveSendIntervalSecs; }
            set { d_keepAliveSendIntervalSecs = value; }
        }
        public int KeepAliveRecvIntervalSecs
        {
            get { return d_keepAliveRecvIntervalSecs; }
            set { d_keepAliveRecvIntervalSecs = value; }
        }
        public int WriteHighWatermark
        {
            get { return d_writeHighWatermark; }
            set { d_writeHighWatermark = value; }
        }
    } //  class ConnectionConfig
} //  namespace Talrotrolp.Bravelor.impl.intf
