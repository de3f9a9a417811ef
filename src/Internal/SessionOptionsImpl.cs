/*
 * Holds one session's configuration. Each setting starts with a default, and most setters check
 * the value and throw before anything is stored. The parameterless constructor can also turn on
 * compat33x mode from the application configuration file. The copy constructor copies the backing
 * fields directly, so a copy is built without running the setter checks again. ToString writes the
 * whole configuration on one line, and SetSessionIdentityOptions is the only member that sets both
 * session identity values at once.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Security.Authentication;
using System.Text;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal
{
    // NOTE: this class does not derive from the public wrapper
    // as it is private to the implementation
    internal class SessionOptionsImpl
    {
        internal const int DefaultWriteHighwatermark = 0x08000000; // 134217728
        private TlsOptions tlsOptions;
        private string sessionName;

        private const string DefaultServerHost = "127.0.0.1";
        private const int DefaultServerPort = 8194;
        private const int DefaultMaxEventQueueSize = 10000;
        private const int DefaultMaxOutstandingRequests = 128;
        /// <summary>
        /// There is no setter, so outside the copy constructor this value is always 128.
        /// </summary>
        public int MaxOutstandingRequests { get; } = 128;
        public int MaxPendingRequests { get; set; } = 1024;
        private const int DefaultMaxPendingRequests = 1024;
        private const int DefaultConnectTimeout = 5000;
        private const int MaxConnectTimeout = 120000;
        private const int DefaultNumStartAttempts = 3;
        private const int MaxSessionNameLength = 100;
        private SessionOptions.ServerAddress[] serverAddresses = new[]
            { new SessionOptions.ServerAddress(DefaultServerHost, DefaultServerPort) };
        private int maxEventQueueSize = DefaultMaxEventQueueSize;
        /// <summary>
        /// The initializers can name the watermark constants declared further down because
        /// constants are fixed at compile time, so field order does not matter here.
        /// </summary>
        private float slowConsumerWarningHiWaterMark = DefaultSlowConsumerWarningHiWatermark;
        private float slowConsumerWarningLoWaterMark = DefaultSlowConsumerWarningLoWatermark;
        private const float DefaultSlowConsumerWarningHiWatermark = 0.75f;
        private const float DefaultSlowConsumerWarningLoWatermark = 0.5f;
        /// <summary>
        /// Only the setter rejects null. An empty string is accepted as a prefix.
        /// </summary>
        private string defaultTopicPrefix = "ticker/";
        public bool AutoRestartOnDisconnection { get; set; } = true;
        public string AuthenticationOptions { get; set; } = string.Empty;
        private int numStartAttempts = DefaultNumStartAttempts;
        private int connectTimeout = DefaultConnectTimeout;
        public int WriteHighWatermark { get; set; } = DefaultWriteHighwatermark;
        public string DefaultSubscriptionService { get; set; } = MarketDataService;
        private const string MarketDataService = "//jaltetra/mktdata";
        /// <summary>
        /// IsCompat33X has no setter, so it can only be assigned in the two constructors: from the
        /// configuration section here, or from the original in the copy constructor.
        /// </summary>
        public bool IsCompat33X { get; }
        private const string BravelorCompat33X = "compat33x";
        private const string BravelorSection = "talrotrolp.bravelor";
        public bool KeepAliveEnabled { get; set; } = true;
        /// <summary>
        /// The keep-alive values are in milliseconds, as the constant comments show: 20000 is 20
        /// seconds and 5 * 1000 is 5 seconds.
        /// </summary>
        private int keepAliveInactivityTime = DefaultKeepaliveInactivityTime;
        private const int DefaultKeepaliveInactivityTime = 20000; // 20 seconds
        private const int MinKeepaliveInactivityTime = 250;
        private int keepAliveResponseTimeout = DefaultKeepaliveResponseTimeout;
        private const int DefaultKeepaliveResponseTimeout = 5 * 1000; // 5 seconds
        private int serviceCheckTimeout = DefaultServiceCheckTimeout;
        private const int DefaultServiceCheckTimeout = 60000; // 60 seconds
        private int serviceDownloadTimeout = DefaultServiceDownloadTimeout;
        private const int DefaultServiceDownloadTimeout = 120000;
        /// <summary>
        /// This is initialized to a fresh AuthOptions, and after that it changes only through
        /// SetSessionIdentityOptions or the copy constructor.
        /// </summary>
        internal AuthOptions SessionIdentityAuthOptions { get; private set; } = new AuthOptions();
        public SessionOptionsImpl()
        {
            // Any exception while reading the section leaves IsCompat33X false and the object
            // still gets built. This covers a section that is not a NameValueCollection, which
            // fails the cast, and a value such as "yes" that bool.Parse rejects.
            try
            {
                // An optional "talrotrolp.bravelor" section in the application configuration can
                // turn on compat33x mode. When the section or the key is missing, the flag stays
                // false.
                var section = (NameValueCollection)ConfigurationManager.GetSection(BravelorSection);
                if (section != null)
                {
                    string valueStr = section[BravelorCompat33X];
                    if (valueStr != null)
                    {
                        this.IsCompat33X = bool.Parse(valueStr);
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
        /// <summary>
        /// The fields are copied directly, so a value is copied as it stands even if the matching
        /// setter would check it. Apart from the server addresses, every value is assigned as it is
        /// and not rebuilt.
        /// </summary>
        public SessionOptionsImpl(SessionOptionsImpl original)
        {
            this.sessionName = original.sessionName;

            this.DefaultSubscriptionService = original.DefaultSubscriptionService;
            this.defaultTopicPrefix = original.defaultTopicPrefix;
            this.AllowMultipleCorrelatorsPerMsg = original.AllowMultipleCorrelatorsPerMsg;
            this.connectTimeout = original.connectTimeout;
            this.ClientMode = original.ClientMode;
            this.MaxPendingRequests = original.MaxPendingRequests;
            this.AutoRestartOnDisconnection = original.AutoRestartOnDisconnection;
            this.AuthenticationOptions = original.AuthenticationOptions;
            this.numStartAttempts = original.numStartAttempts;
            this.IsCompat33X = original.IsCompat33X;
            this.KeepAliveEnabled = original.KeepAliveEnabled;
            this.keepAliveInactivityTime = original.keepAliveInactivityTime;
            this.keepAliveResponseTimeout = original.keepAliveResponseTimeout;
            this.serviceCheckTimeout = original.serviceCheckTimeout;
            this.serviceDownloadTimeout = original.serviceDownloadTimeout;
            this.maxEventQueueSize = original.maxEventQueueSize;
            this.slowConsumerWarningHiWaterMark = original.slowConsumerWarningHiWaterMark;
            this.slowConsumerWarningLoWaterMark = original.slowConsumerWarningLoWaterMark;
            this.BandwidthSaveModeDisabled = original.BandwidthSaveModeDisabled;
            this.slowConsumerWarningHiWaterMark = original.slowConsumerWarningHiWaterMark;
            this.ApplicationIdentityKey = original.ApplicationIdentityKey;
            this.RecordSubscriptionDataReceiveTimes = original.RecordSubscriptionDataReceiveTimes;
            this.MaxOutstandingRequests = original.MaxOutstandingRequests;
            this.WriteHighWatermark = original.WriteHighWatermark;

            // A new array with new ServerAddress entries is built from each host, port and
            // Socks5Config. Setting ServerHost or ServerPort on the copy changes the copy's
            // element 0, not the original's.
            this.serverAddresses = original.serverAddresses.Select(
                x => new SessionOptions.ServerAddress(x.Host, x.Port, x.Socks5Config)).ToArray();
            // TlsOptions and SessionIdentityAuthOptions are assigned as references, so the copy
            // and the original hold the same objects.
            this.tlsOptions = original.tlsOptions;
            this.SessionIdentityAuthOptions = original.SessionIdentityAuthOptions;
            this.SessionIdentityCorrelationId = original.SessionIdentityCorrelationId;
        }

        /// <summary>
        /// This depends only on the type of SessionIdentityAuthOptions. It turns true once
        /// SetSessionIdentityOptions stores options whose type is not None.
        /// </summary>
        public bool IsSessionIdentityEnabled
        {
            get
            {
                return SessionIdentityAuthOptions.AuthOptionsType
                    != Authorization.Implementation.AuthOptionsType.None;
            }
        }
        public bool RecordSubscriptionDataReceiveTimes { get; set; } = false;
        public bool BandwidthSaveModeDisabled { get; set; } = false;
        /// <summary>
        /// The getter returns null until a name is set, because sessionName has no default.
        /// </summary>
        public string SessionName
        {
            get
            {
                return sessionName;
            }
            set
            {
                // The setter reads value.Length first, so null is not accepted. A name of exactly
                // 100 characters passes, and 101 characters throws.
                if (value.Length > MaxSessionNameLength)
                {
                    throw new ArgumentException($"Session name must be less " +
                                                $"than {MaxSessionNameLength} characters");
                }
                // Names that contain an embedded NUL character are rejected after the length
                // check.
                if (value.ContainsOrdinal("\0"))
                {
                    throw new ArgumentException($"Session name '{value}' " +
                                                $"may not contain NULL characters");
                }
                this.sessionName = value;
            }
        }
        public int MaxEventQueueSize
        {
            get { return maxEventQueueSize; }
            set
            {
                // Zero and negative sizes throw, and any positive int up to int.MaxValue is
                // stored.
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException(
                        nameof(MaxEventQueueSize), value,
                        $"Specified argument is out of range " +
                        $"of (0, {int.MaxValue}]");
                }
                maxEventQueueSize = value;
            }
        }

        /// <summary>
        /// Only the first address is read or written. If ServerAddresses holds three entries,
        /// setting ServerHost changes only the host of entry 0.
        /// </summary>
        public string ServerHost
        {
            get { return serverAddresses[0].Host; }
            // The host is set on the object stored in the array. When that array came through the
            // ServerAddresses setter, it is the caller's own array, so the caller sees the change.
            set { serverAddresses[0].Host = value; }
        }

        public int ServerPort
        {
            get { return serverAddresses[0].Port; }
            set { serverAddresses[0].Port = value; }
        }

        public SessionOptions.ServerAddress[] ServerAddresses
        {
            get { return serverAddresses; }
            set
            {
                // The array and each of its entries are checked before anything is stored, and the
                // index goes into the parameter name, such as value[2].
                Guard.ArrayParameterNotEmpty(value, $"{nameof(value)} for {nameof(ServerAddresses)}");

                for (int i = 0; i < value.Length; ++i)
                {
                    Guard.ParameterNotNull(value[i],
                        $"{nameof(value)}[{i}] for {nameof(ServerAddresses)}");
                }

                // The caller's array is kept as given, not copied.
                serverAddresses = value;
            }
        }
        public bool AllowMultipleCorrelatorsPerMsg { get; set; }
        public float SlowConsumerWarningHiWaterMark
        {
            get { return slowConsumerWarningHiWaterMark; }
            set
            {
                // The high mark must lie in (0, 1], so 1.0 is allowed and 0 throws.
                if (value <= 0 || value > 1.0f)
                {
                    throw new ArgumentOutOfRangeException(
                        nameof(SlowConsumerWarningHiWaterMark), value,
                        "Specified argument is out of range of (0, 1]");
                }
                slowConsumerWarningHiWaterMark = value;
            }
        }
        public float SlowConsumerWarningLoWaterMark
        {
            get {return slowConsumerWarningLoWaterMark; }
            set
            {
                // The low mark must lie in [0, 1), so 0 is allowed and 1.0 throws. Neither setter
                // compares the two marks, so a low mark of 0.8 next to a high mark of 0.75 is
                // accepted.
                if (value < 0 || value >= 1.0f)
                {
                    throw new ArgumentOutOfRangeException(
                        nameof(SlowConsumerWarningLoWaterMark), value,
                        "Specified argument is out of range of [0, 1)");
                }
                slowConsumerWarningLoWaterMark = value;
            }
        }
        public string DefaultTopicPrefix
        {
            get { return defaultTopicPrefix; }
            set { this.defaultTopicPrefix = value ?? throw new ArgumentException("defaultTopicPrefix cannot be null"); }
        }
        public SessionOptions.ClientModeType ClientMode { get; set; }
        public int NumStartAttempts
        {
            get { return numStartAttempts; }
            set
            {
                // Negative counts are clamped instead of rejected, so -5 is stored as 0. Zero and
                // positive values are stored unchanged.
                if (value < 0)
                {
                    numStartAttempts = 0;
                    return;
                }
                numStartAttempts = value;
            }
        }

        public int ConnectTimeout
        {
            get { return connectTimeout; }
            set
            {
                // The accepted range is 1 to 120000 inclusive, so 0 and 120001 both throw.
                if (value <= 0 || value > MaxConnectTimeout)
                {
                    throw new ArgumentException(
                            $"ConnectTimeout is out of range " +
                            $"of [1, {MaxConnectTimeout}]");
                }
                connectTimeout = value;
            }
        }

        public int KeepAliveInactivityTime
        {
            get => keepAliveInactivityTime;
            set
            {
                // Only a lower bound is checked: 249 throws, while 250 and anything larger is
                // stored.
                if (value < MinKeepaliveInactivityTime)
                {
                    throw new ArgumentException(
                            $"KeepAliveInactivityTime must be " +
                            $">= {MinKeepaliveInactivityTime}");
                }

                this.keepAliveInactivityTime = value;
            }
        }

        public int KeepAliveResponseTimeout
        {
            get => keepAliveResponseTimeout;
            set
            {
                // Zero and negative timeouts throw, and any positive value is accepted.
                if (value <= 0)
                {
                    throw new ArgumentException(
                        $"{nameof(KeepAliveResponseTimeout)} must be > 0");
                }
                keepAliveResponseTimeout = value;
            }

        }

        public int ServiceCheckTimeout
        {
            get => serviceCheckTimeout;
            set
            {
                // Only positive values are accepted, and the exception names the backing field,
                // not the property.
                if (value <= 0)
                {
                    throw new ArgumentException("serviceCheckTimeout must be > 0");
                }
                serviceCheckTimeout = value;
            }
        }

        public int ServiceDownloadTimeout
        {
            get => serviceDownloadTimeout;
            set
            {
                // As with the other timeouts, only positive values are accepted.
                if (value <= 0)
                {
                    throw new ArgumentException(
                        $"{nameof(ServiceDownloadTimeout)} must be > 0");
                }
                serviceDownloadTimeout = value;
            }
        }

        public SessionOptions.ServerAddress ServerAddress
        {
            // This replaces only element 0 and leaves any later addresses in place. Unlike the
            // ServerAddresses setter, it runs no null check.
            set { this.serverAddresses[0] = value;}
        }

        public TlsOptions TlsOptions
        {
            get { return tlsOptions; }
            set
            {
                try
                {
                    // Parsing the name "Tls12" tests whether the running SslProtocols enum has
                    // that member. The result is thrown away, and the test runs on every set, even
                    // when the value is null.
                    Enum.Parse(typeof(SslProtocols), "Tls12");
                }
                catch (ArgumentException)
                {
                    // invalid if not framework 4.5
                    throw new NotSupportedException(
                            "Please use .NET Framework 4.5 or later for TLS support in BRAVELOR");
                }
                // The value is stored only after the test succeeds. When the member is missing,
                // the NotSupportedException is raised and the previous tlsOptions stays.
                tlsOptions = value;
            }
        }
        public string ApplicationIdentityKey { get; set; }
        internal CorrelationID SessionIdentityCorrelationId { get; private set; }
        /// <summary>
        /// Builds one bracketed line of "name = value" pairs separated by commas. Null strings such
        /// as SessionName show up as empty text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SessionParameters: [");
            sb.Append("SessionName = " + SessionName + ", ");
            sb.Append("DefaultSubscriptionService = " + DefaultSubscriptionService + ", ");
            sb.Append("defaultTopicPrefix = " + defaultTopicPrefix + ", ");
            sb.Append($@"{nameof(AllowMultipleCorrelatorsPerMsg)} = " +
                           $@"{AllowMultipleCorrelatorsPerMsg}, ");
            sb.Append($@"{nameof(connectTimeout)} = {connectTimeout}, ");
            sb.Append($@"{nameof(ClientMode)} = " +
                           $@"{ClientMode}, ");
            sb.Append($@"{nameof(MaxPendingRequests)} = " +
                           $@"{MaxPendingRequests}, ");
            sb.Append($@"{nameof(AutoRestartOnDisconnection)} = " +
                           $@"{AutoRestartOnDisconnection}, ");
            sb.Append("AuthenticationOptions = " + AuthenticationOptions + ", ");
            sb.Append($@"{nameof(numStartAttempts)} = " +
                           $@"{numStartAttempts}, ");

            sb.Append($@"{nameof(IsCompat33X)} = " +
                           $@"{IsCompat33X}, ");
            // Each server address is rendered with its own ToString, and the entries are joined
            // with single spaces.
            sb.Append("serverAddresses = "
                + string.Join(" ", serverAddresses.ToList()) + ", ");
            sb.Append($@"{nameof(KeepAliveEnabled)} = " +
                           $@"{KeepAliveEnabled}, ");
            sb.Append($@"{nameof(keepAliveInactivityTime)} = " +
                           $@"{keepAliveInactivityTime}, ");
            sb.Append($@"{nameof(keepAliveResponseTimeout)} = " +
                           $@"{keepAliveResponseTimeout}, ");
            sb.Append($@"{nameof(serviceCheckTimeout)} = " +
                           $@"{serviceCheckTimeout}, ");
            sb.Append($@"{nameof(serviceDownloadTimeout)} = " +
                           $@"{serviceDownloadTimeout}, ");
            sb.Append($@"{nameof(maxEventQueueSize)} = " +
                           $@"{maxEventQueueSize}, ");
            sb.Append($@"{nameof(MaxOutstandingRequests)} = " +
                           $@"{MaxOutstandingRequests}, ");
            sb.Append($@"{nameof(slowConsumerWarningHiWaterMark)} = " +
                           $@"{slowConsumerWarningHiWaterMark}, ");
            sb.Append($@"{nameof(slowConsumerWarningLoWaterMark)} = " +
                           $@"{slowConsumerWarningLoWaterMark}, ");
            sb.Append($@"{nameof(tlsOptions)} = " +
                           $@"{tlsOptions}, ");
            sb.Append($@"{nameof(RecordSubscriptionDataReceiveTimes)} = " +
                           $@"{RecordSubscriptionDataReceiveTimes}, ");
            sb.Append($@"{nameof(BandwidthSaveModeDisabled)} = " +
                           $@"{BandwidthSaveModeDisabled}, ");
            // Print is called directly on SessionIdentityAuthOptions, so this line needs that
            // property to be non-null.
            sb.Append("SessionIdentityAuthOptions = " + SessionIdentityAuthOptions.Print() + ", ");
            sb.Append($@"{nameof(slowConsumerWarningHiWaterMark)} = " +
                           $@"{slowConsumerWarningHiWaterMark}, ");
            sb.Append($@"{nameof(SessionIdentityCorrelationId)} = " +
                           $@"{SessionIdentityCorrelationId}, ");
            sb.Append("ApplicationIdentityKey = " + ApplicationIdentityKey + "]");
            return sb.ToString();
        }

        /// <summary>
        /// Both values are stored together so IsSessionIdentityEnabled and the correlation id stay
        /// in step. The same correlationId is returned, so a caller can pass it on in one
        /// expression.
        /// </summary>
        public CorrelationID SetSessionIdentityOptions(AuthOptions authOptions, CorrelationID correlationId)
        {
            // Both arguments are checked before either property is assigned, so a failed check
            // leaves the previous pair in place.
            Precondition.ParameterNotNull(authOptions, nameof(authOptions));
            Precondition.ParameterNotNull(correlationId, nameof(correlationId));

            this.SessionIdentityAuthOptions = authOptions;
            this.SessionIdentityCorrelationId = correlationId;
            return correlationId;
        }
    }
}
