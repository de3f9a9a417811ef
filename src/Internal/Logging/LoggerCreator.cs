using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Logging
{
    /// <summary>
    /// Builds dotted logger names under the "bravelor" root, such as
    /// "bravelor.Session.{name}.{7}.Component". Each instance carries a fixed prefix, and
    /// sub-creators extend it.
    /// </summary>
    internal class LoggerCreator
    {
        private const char Separator = '.';
        private const string BravelorRootLoggerName = "bravelor";

        private static readonly string BravelorRootLoggerPrefix = $"{BravelorRootLoggerName}{Separator}";
        private static readonly string SessionPrefix = BravelorRootLoggerPrefix + "Session";
        private static readonly string ProviderSessionPrefix = BravelorRootLoggerPrefix + "ProviderSession";
        private static readonly string UnitTestPrefix = BravelorRootLoggerPrefix + "UnitTest";

        private readonly string prefix;

        private LoggerCreator([NotNull] string prefix)
        {
            ParameterNotNull(prefix, "prefix");
            this.prefix = prefix;
        }

        /// <summary>
        /// The session prefix is put together before this constructor's body runs, by the chained
        /// call.
        /// </summary>
        private LoggerCreator([NotNull] string sessionPrefix, int sessionId, string sessionName)
            : this(GetLogPrefix(sessionPrefix, sessionId, sessionName))
        {
            ParameterNotNull(sessionPrefix, "sessionPrefix");
        }

        public static LoggerCreator NewForSession(int sessionId, string sessionName)
        {
            return new LoggerCreator(SessionPrefix, sessionId, sessionName);
        }

        public static LoggerCreator NewForProviderSession(int sessionId, string sessionName)
        {
            return new LoggerCreator(ProviderSessionPrefix, sessionId, sessionName);
        }

        public static LoggerCreator NewForUnitTest()
        {
            return new LoggerCreator(UnitTestPrefix);
        }

        /// <summary>
        /// The root prefix is added only when it is missing, so "bravelor.X" and "X" both become
        /// "bravelor.X" and never "bravelor.bravelor.X".
        /// </summary>
        public static Logger CreateUnscoped([NotNull] string name)
        {
            ParameterNotNull(name, "name");
            return Logger.GetLogger(
                name.StartsWith(BravelorRootLoggerPrefix)
                    ? name
                    : BravelorRootLoggerPrefix + name
            );
        }

        /// <summary>
        /// Returns a new creator and leaves this one unchanged, so a creator can be shared between
        /// components.
        /// </summary>
        public LoggerCreator NewForSubComponents([NotNull] string component)
        {
            ParameterNotNull(component, "component");
            return new LoggerCreator($"{prefix}{Separator}{component}");
        }

        /// <summary>
        /// A null component yields the prefix itself as the name, while an empty string appends a
        /// trailing ".".
        /// </summary>
        public Logger Create([CanBeNull] string component = null)
        {
            var name = prefix;
            if (component != null)
            {
                name += "." + component;
            }
            return Logger.GetLogger(name);
        }

        private static void ParameterNotNull(string parameter, string parameterName)
        {
        }

        /// <summary>
        /// Braces around the session values set them apart from dotted component names. For
        /// example, prefix "bravelor.Session", id 7 and name "Main" give
        /// "bravelor.Session.{Main}.{7}". A null or empty name gives "bravelor.Session.{7}".
        /// </summary>
        private static string GetLogPrefix(string sessionPrefix, int sessionId, string sessionName)
        {
            var loggingPrefix = $"{sessionPrefix}{Separator}{{";

            if (!string.IsNullOrEmpty(sessionName))
            {
                loggingPrefix += $"{sessionName}}}{Separator}{{";
            }

            return $"{loggingPrefix}{sessionId}}}";
        }
    }
}
