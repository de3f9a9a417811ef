/*
 * Holds session configuration by forwarding each public property to a private internal options
 * object, created in the constructor, so the public class keeps no settings of its own. Some
 * properties are renamed on the way: MaxSendCacheSize maps to the write high watermark, and the
 * DefaultKeepAlive pair maps to the keep-alive settings. MaxOutstandingRequests is read-only,
 * while ApplicationIdentityKey and SetSessionIdentityOptions check their input before forwarding.
 * Internal code reaches the same object through impl(). Nested types describe a server endpoint
 * with an optional SOCKS5 proxy and the client mode choice.
 */
using Talrotrolp.Bravelor.Internal;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using System;

namespace Talrotrolp.Bravelor
{
    [Serializable]
    public class SessionOptions
    {
        /// <summary>
        /// Every property reads and writes this object, so it must exist before any setter runs.
        /// </summary>
        public SessionOptions ( )
        {
            sessionOptionsImpl = new SessionOptionsImpl();
        }

        public int MaxEventQueueSize
        {
            set { sessionOptionsImpl.MaxEventQueueSize = value; }
            get { return sessionOptionsImpl.MaxEventQueueSize; }
        }

        /// <summary>
        /// No public setter exists here, so this value can only be read through the internal
        /// options.
        /// </summary>
        public int MaxOutstandingRequests
        {
            get
            {
                return sessionOptionsImpl.MaxOutstandingRequests;
            }
        }

        public int MaxPendingRequests
        {
            set { sessionOptionsImpl.MaxPendingRequests = value; }
            get { return sessionOptionsImpl.MaxPendingRequests; }
        }

        /// <summary>
        /// A null authOptions throws ArgumentNullException. A null correlationId is replaced with a
        /// new one, and the internal options' result is returned.
        /// </summary>
        public CorrelationID SetSessionIdentityOptions ( AuthOptions authOptions, CorrelationID correlationId = null )
        {
            if ( authOptions == null )
                throw new ArgumentNullException( "authOptions" );

            return sessionOptionsImpl.SetSessionIdentityOptions( authOptions, correlationId ?? new CorrelationID() );
        }

        public String ServerHost
        {
            set { sessionOptionsImpl.ServerHost = value; }
            get { return sessionOptionsImpl.ServerHost; }
        }

        public int ServerPort
        {
            set { sessionOptionsImpl.ServerPort = value; }
            get { return sessionOptionsImpl.ServerPort; }
        }

        public ServerAddress[] ServerAddresses
        {
            set { sessionOptionsImpl.ServerAddresses = value; }
            get { return sessionOptionsImpl.ServerAddresses; }
        }

        public bool AutoRestartOnDisconnection
        {
            set { sessionOptionsImpl.AutoRestartOnDisconnection = value; }
            get { return sessionOptionsImpl.AutoRestartOnDisconnection; }
        }

        public String AuthenticationOptions
        {
            set { sessionOptionsImpl.AuthenticationOptions = value; }
            get { return sessionOptionsImpl.AuthenticationOptions; }
        }

        /// <summary>
        /// Forwards to the internal WriteHighWatermark, so the public and internal names differ.
        /// </summary>
        public int MaxSendCacheSize
        {
            set { sessionOptionsImpl.WriteHighWatermark = value; }
            get { return sessionOptionsImpl.WriteHighWatermark; }
        }

        public bool AllowMultipleCorrelatorsPerMsg
        {
            set { sessionOptionsImpl.AllowMultipleCorrelatorsPerMsg = value; }
            get { return sessionOptionsImpl.AllowMultipleCorrelatorsPerMsg; }
        }

        /// <summary>
        /// Both slow-consumer water marks are floats forwarded unchanged; this class checks neither
        /// their range nor their order.
        /// </summary>
        public float SlowConsumerWarningHiWaterMark
        {
            set { sessionOptionsImpl.SlowConsumerWarningHiWaterMark = value; }
            get { return sessionOptionsImpl.SlowConsumerWarningHiWaterMark; }
        }

        public float SlowConsumerWarningLoWaterMark
        {
            set { sessionOptionsImpl.SlowConsumerWarningLoWaterMark = value; }
            get { return sessionOptionsImpl.SlowConsumerWarningLoWaterMark; }
        }

        public String DefaultSubscriptionService
        {
            set { sessionOptionsImpl.DefaultSubscriptionService = value; }
            get { return sessionOptionsImpl.DefaultSubscriptionService; }
        }

        public String DefaultTopicPrefix
        {
            set { sessionOptionsImpl.DefaultTopicPrefix = value; }
            get { return sessionOptionsImpl.DefaultTopicPrefix; }
        }

        public SessionOptions.ClientModeType ClientMode
        {
            set { sessionOptionsImpl.ClientMode = value; }
            get { return sessionOptionsImpl.ClientMode; }
        }

        public int NumStartAttempts
        {
            set { sessionOptionsImpl.NumStartAttempts = value; }
            get { return sessionOptionsImpl.NumStartAttempts; }
        }

        public int ConnectTimeout
        {
            set { sessionOptionsImpl.ConnectTimeout = value; }
            get { return sessionOptionsImpl.ConnectTimeout; }
        }

        /// <summary>
        /// Maps onto KeepAliveInactivityTime; the Default prefix exists only on the public name.
        /// </summary>
        public int DefaultKeepAliveInactivityTime
        {
            set { sessionOptionsImpl.KeepAliveInactivityTime = value; }
            get { return sessionOptionsImpl.KeepAliveInactivityTime; }
        }

        public int DefaultKeepAliveResponseTimeout
        {
            set { sessionOptionsImpl.KeepAliveResponseTimeout = value; }
            get { return sessionOptionsImpl.KeepAliveResponseTimeout; }
        }

        public bool KeepaliveEnabled
        {
            set { sessionOptionsImpl.KeepAliveEnabled = value; }
            get { return sessionOptionsImpl.KeepAliveEnabled; }
        }

        public bool RecordSubscriptionDataReceiveTimes
        {
            set { sessionOptionsImpl.RecordSubscriptionDataReceiveTimes = value; }
            get { return sessionOptionsImpl.RecordSubscriptionDataReceiveTimes; }
        }

        public int ServiceCheckTimeout
        {
            set { sessionOptionsImpl.ServiceCheckTimeout = value; }
            get { return sessionOptionsImpl.ServiceCheckTimeout; }
        }

        public int ServiceDownloadTimeout
        {
            set { sessionOptionsImpl.ServiceDownloadTimeout = value; }
            get { return sessionOptionsImpl.ServiceDownloadTimeout; }
        }

        public TlsOptions TlsOptions
        {
            set { sessionOptionsImpl.TlsOptions = value; }
            get { return sessionOptionsImpl.TlsOptions; }
        }

        public bool BandwidthSaveModeDisabled
        {
            get { return sessionOptionsImpl.BandwidthSaveModeDisabled; }
            set { sessionOptionsImpl.BandwidthSaveModeDisabled = value; }
        }

        public string SessionName
        {
            get { return sessionOptionsImpl.SessionName; }
            set { sessionOptionsImpl.SessionName = value; }
        }

        public string ApplicationIdentityKey
        {
            get { return sessionOptionsImpl.ApplicationIdentityKey; }
            set
            {
                // Null is checked first so it raises ArgumentNullException. IsNullOrWhiteSpace
                // would also match null, so the next check only catches empty or whitespace-only
                // strings such as "  ", with ArgumentException.
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                
                if (String.IsNullOrWhiteSpace(value))
                    throw new ArgumentException("The specified value must not be empty, or consists exclusively of white-space characters");

                sessionOptionsImpl.ApplicationIdentityKey = value;
            }
        }

        public override string ToString()
        {
            return sessionOptionsImpl.ToString();
        }

        /// <summary>
        /// Server endpoint; the two-argument constructor chains to the three-argument one with no
        /// proxy.
        /// </summary>
        public class ServerAddress
        {
            private string host;

            public ServerAddress(string host, int port)
                :this(host, port, null)
            {
            }

            /// <summary>
            /// Assigns through the Host property, so the Guard blank check in its setter also runs
            /// during construction.
            /// </summary>
            public ServerAddress(string host, int port, Socks5Config socks5Config)
            {
                Host = host;
                Port = port;
                Socks5Config = socks5Config;
            }

            public string Host {

                get { return host; }

                set
                {
                    Guard.StringParameterNotBlank(value, nameof(Host));
                    host = value;
                }
            }

            public int Port { get; set; }
            public Socks5Config Socks5Config { get; set; }

            public override string ToString()
            {
                // Doubled braces are literal, so host a and port 1 give {a:1}. A proxy appends ",
                // socks5Proxy=" plus its text before the closing brace.
                string result = String.Format("{{{0}:{1}", Host, Port);

                if (Socks5Config != null)
                {
                    result += String.Format(", socks5Proxy={0}", Socks5Config);
                }

                return result + "}";
            }
        }

        /// <summary>
        /// The numeric values are set explicitly, so the underlying integers stay the same if
        /// members are reordered.
        /// </summary>
        public enum ClientModeType
        {
            AUTO = 0,      
            DAPI = 1,      
            SAPI = 2
        }

        /// <summary>
        /// Returns the same internal object the properties write to, not a copy, so later property
        /// changes show through it.
        /// </summary>
        internal Internal.SessionOptionsImpl impl()
        {
            return sessionOptionsImpl;
        }
        
        private Internal.SessionOptionsImpl sessionOptionsImpl;
    }
}
