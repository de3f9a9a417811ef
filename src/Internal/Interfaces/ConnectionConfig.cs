/*
 * Holds the settings for one connection as plain mutable values: the server address, whether
 * keep-alive runs, its timing and retry counts, and a write high watermark. Nothing is checked on
 * set, so zero or negative values are stored as given, and any range rules belong to the code that
 * reads them.
 */
namespace Talrotrolp.Bravelor.Internal.Interfaces
{
    internal class ConnectionConfig
    {
        /// <summary>
        /// Every field starts at false or zero and ServerAddress starts null, so a new instance
        /// means keep-alive off and no address until a caller sets them.
        /// </summary>
        private bool d_keepAliveEnabled = false;
        private int d_keepAliveInactivityTime = 0;
        private int d_keepAliveResponseTimeout = 0;
        private int d_keepAliveInactivityRetries = 0;
        private int d_keepAliveSendIntervalSecs = 0;
        private int d_keepAliveRecvIntervalSecs = 0;
        private int d_writeHighWatermark = 0;

        public bool KeepAliveEnabled
        {
            get { return d_keepAliveEnabled; }
            set { d_keepAliveEnabled = value; }
        }
        public ServerAddressImpl ServerAddress { get; set; }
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
    }
}
