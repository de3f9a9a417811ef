using System;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Utilities
{
    /// <summary>
    /// Internal logging framework.
    /// </summary>
    internal sealed class Logger
    {
        /// <summary>
        /// Interface for a log callback.
        /// </summary>
        public interface LoggerCallback
        {
            /// <summary>
            /// Called for each log message logged.
            /// </summary>
            /// <param name="threadId">The id of the thread which generated the message.</param>
            /// <param name="level">The log level of the message.</param>
            /// <param name="dateTime">The date time of when the message was generated.</param>
            /// <param name="loggerName">The category of the logger that received the message.</param>
            /// <param name="message">The message string.</param>
            void onMessage( long threadId, TraceLevel level, DateTime dateTime, string loggerName, string message );
        }

        /// <summary>
        /// Set the log level to the specified value.
        /// </summary>
        /// <param name="level">The new log level</param>
        public static void setLogLevel(TraceLevel level)
        {
            // Writers lock on the type, but isLoggable and log read these fields without the lock.
            lock (typeof(Logger))
            {
                s_logLevel = level;
            }
        }

        /// <summary>
        /// Sets the callback to the specified callback and threshold to the specified level.
        /// </summary>
        /// <param name="callback">The new callback.</param>
        /// <param name="level">The new threshold level.</param>
        public static void setLoggerCallback(LoggerCallback callback, TraceLevel level)
        {
            // Level and callback change together under one lock. The level filters both the
            // callback path and the Trace path.
            lock (typeof(Logger))
            {
                s_logLevel = level;
                s_loggerCallback = callback;
            }
        }

        /// <summary>
        /// Sets the callback to an empty callback.
        /// </summary>
        public static void resetLoggerCallback()
        {
            lock (typeof(Logger))
            {
                // With no callback, messages go to Trace again. The level is left unchanged.
                s_loggerCallback = null;
            }
        }

        /// <summary>
        /// Indictates if the specified level is high enough to cause a message to be logged.
        /// </summary>
        /// <param name="level">Message level</param>
        /// <returns>true if messages with specified level will be logged.</returns>
        public static bool isLoggable(TraceLevel level)
        {
            // TraceLevel runs Off=0, Error=1, Warning=2, Info=3, Verbose=4. With a threshold of
            // Warning, Error (1) and Warning (2) pass and Info (3) is rejected.
            return level <= s_logLevel;
        }

        /// <summary>
        /// Generate a log message with the specified arguments.
        /// </summary>
        /// <param name="level">The log level.</param>
        /// <param name="messageGenerator">The method that gets called to generate the log message.</param>
        /// <param name="source">The source of the log message.</param>
        /// <param name="e">The exception to be logged with the message, or null.</param>
        public static void log(TraceLevel level,
                              LogMessageGenerator messageGenerator,
                              string source,
                              Exception e)
        {
            // Filtering before calling the generator means a suppressed message is never built.
            if (!isLoggable(level))
            {
                return;
            }

            string logMessage = messageGenerator();

            log(level, logMessage, source, e);
        }

        /// <summary>
        /// Create a log message with the specified arguments.
        /// </summary>
        /// <param name="level">Log level</param>
        /// <param name="msg">Log message</param>
        /// <param name="source">Log source</param>
        /// <param name="e">Optional exception</param>
        public static void log(TraceLevel level, string msg, string source, Exception e)
        {
            // Checked again because this overload is also a public entry point.
            if (!isLoggable(level))
            {
                return;
            }
            DateTime timeStamp = DateTime.Now;
            // When a callback is set, it replaces Trace output entirely.
            if (s_loggerCallback == null)
            {
                Trace.Write(format(level, timeStamp, msg, source, e),
                            s_category);
            }
            else
            {
                if (e != null)
                {
                    // The callback gets no separate exception argument, so the exception text is
                    // appended after a blank line.
                    msg = $"{msg}{Environment.NewLine}{Environment.NewLine}{e}";
                }
                // The source is passed as the callback's loggerName.
                s_loggerCallback.onMessage(Thread.CurrentThread.ManagedThreadId, level, timeStamp, source, msg);
            }
        }
        /// <summary>
        /// Implementation detail.
        /// </summary>
        /// <param name="level">Log level</param>
        /// <param name="messageGenerator">Message generator</param>
        /// <param name="e">Optional exception</param>
        public void log(TraceLevel level, LogMessageGenerator messageGenerator, Exception e = null)
        {
            log(level, messageGenerator, d_source, e);
        }
        /// <summary>
        /// Implementation detail.
        /// </summary>
        /// <param name="level">Log level</param>
        /// <param name="msg">Log message</param>
        /// <param name="e">Optional exception</param>
        public void log(TraceLevel level, string msg, Exception e = null)
        {
            log(level, msg, d_source, e);
        }
        /// <summary>
        /// Implementation detail.
        /// </summary>
        /// <param name="messageGenerator">Message generator</param>
        /// <param name="e">Optional exception</param>
        public void verbose(LogMessageGenerator messageGenerator, Exception e = null)
        {
            log(TraceLevel.Verbose, messageGenerator, e);
        }
        /// <summary>
        /// Implementation detail.
        /// </summary>
        /// <param name="arg">Message text</param>
        /// <param name="e">Optional exception</param>
        public void verbose(string arg, Exception e = null)
        {
            log(TraceLevel.Verbose, arg, e);
        }
        /// <summary>
        /// Implementation detail.
        /// </summary>
        /// <param name="messageGenerator">Message generator</param>
        /// <param name="e">Optional exception</param>
        public void debug(LogMessageGenerator messageGenerator, Exception e = null)
        {
            // debug maps to Verbose, same as verbose, because TraceLevel has no debug level.
            log(TraceLevel.Verbose, messageGenerator, e);
        }
        /// <summary>
        /// Implementation detail.
        /// </summary>
        /// <param name="arg">Message text</param>
        /// <param name="e">Optional exception</param>
        public void debug(string arg, Exception e = null)
        {
            log(TraceLevel.Verbose, arg, e);
        }
        /// <summary>
        /// Implementation detail.
        /// </summary>
        /// <param name="messageGenerator">Message generator</param>
        /// <param name="e">Optional exception</param>
        public void warning(LogMessageGenerator messageGenerator, Exception e = null)
        {
            log(TraceLevel.Warning, messageGenerator, e);
        }
        /// <summary>
        /// Implementation detail.
        /// </summary>
        /// <param name="arg">Message text</param>
        /// <param name="e">Optional exception</param>
        public void warning(string arg, Exception e = null)
        {
            log(TraceLevel.Warning, arg, e);
        }
        /// <summary>
        /// Implementation detail.
        /// </summary>
        /// <param name="messageGenerator">Message generator</param>
        /// <param name="e">Optional exception</param>
        public void info(LogMessageGenerator messageGenerator, Exception e = null)
        {
            log(TraceLevel.Info, messageGenerator, e);
        }
        /// <summary>
        /// Implementation detail.
        /// </summary>
        /// <param name="arg">Message text</param>
        /// <param name="e">Optional exception</param>
        public void info(string arg, Exception e = null)
        {
            log(TraceLevel.Info, arg, e);
        }
        /// <summary>
        /// Implementation detail.
        /// </summary>
        /// <param name="messageGenerator">Message generator</param>
        /// <param name="e">Optional exception</param>
        public void error(LogMessageGenerator messageGenerator, Exception e = null)
        {
            log(TraceLevel.Error, messageGenerator, e);
        }
        /// <summary>
        /// Implementation detail.
        /// </summary>
        /// <param name="arg">Message text</param>
        /// <param name="e">Optional exception</param>
        public void error(string arg, Exception e = null)
        {
            log(TraceLevel.Error, arg, e);
        }

        /// <summary>
        /// Format a log message with the given arguments.
        /// </summary>
        /// <param name="level">Log level</param>
        /// <param name="datetime">Log date-time</param>
        /// <param name="msg">Message text</param>
        /// <param name="source">Log source</param>
        /// <param name="e">Optional exception</param>
        /// <returns>Log message</returns>
        public static string format(TraceLevel level, DateTime datetime, string msg, string source, Exception e)
        {
            var sb = new StringBuilder();
            // Uses the round-trip format, which includes fractional seconds and the offset.
            sb.Append(datetime.ToString("o"));
            sb.Append(" ");
            sb.Append(d_processId);
            sb.Append(":");
            sb.Append(Thread.CurrentThread.ManagedThreadId);
            if (source != null)
            {
                sb.Append(" ");
                sb.Append(source);
            }
            // Layout: a header line with timestamp, pid:tid and optional source, then "[Level]
            // message", the exception if any, and a blank line between entries. A literal \r\n is
            // used on every platform.
            sb.Append("\r\n");
            sb.Append("[");
            sb.Append(level.ToString());
            sb.Append("] ");
            sb.Append(msg);
            sb.Append("\r\n");

            if (e != null)
            {
                sb.Append(e.ToString());
                sb.Append("\r\n");
            }
            sb.Append("\r\n");
            return sb.ToString();
        }

        /// <summary>
        /// Implementation detail.
        /// </summary>
        /// <param name="source">Log source</param>
        /// <returns>Logger instance</returns>
        public static Logger getLogger(string source)
        {
            // Returns a new instance on every call; nothing is cached.
            return new Logger(source);
        }

        public Logger(string source)
        {
            d_source = source;
        }
        /// <summary>
        /// Category passed with every Trace.Write. It is public and mutable, so a change affects
        /// every later message.
        /// </summary>
        public static string s_category = "JALTETRA";
        private string d_source;

        private static LoggerCallback s_loggerCallback = null;
        /// <summary>
        /// Precedence is: the Info default, then the TraceSwitch level, then
        /// BRAVELOR_DOTNET_LOGLEVEL, so the environment wins. An invalid environment value makes
        /// this constructor throw, and any use of Logger then fails with
        /// TypeInitializationException.
        /// </summary>
        static Logger()
        {
            s_logLevel = TraceLevel.Info;
            var traceSwitch = new TraceSwitch("TalrotroApiTraceSwitch", "TalrotroApiTraceSwitch");
            lock (typeof(Logger))
            {
                s_logLevel = traceSwitch.Level;
            }

            TryLoadEnvironmentConfiguration();

            // Flushes listeners after each write, so output such as the log file is written
            // immediately.
            Trace.AutoFlush = true;
        }

        private static TraceLevel s_logLevel;

        /// <summary>
        /// Static field initializers run before the static constructor body, so this and
        /// s_loggerCallback are set before configuration loads.
        /// </summary>
        private static int d_processId = Process.GetCurrentProcess().Id;

        private static void TryLoadEnvironmentConfiguration()
        {
            var logLevelEnv = Environment.GetEnvironmentVariable("BRAVELOR_DOTNET_LOGLEVEL");
            var logFileEnv = Environment.GetEnvironmentVariable("BRAVELOR_DOTNET_LOGFILE");

            if (!string.IsNullOrWhiteSpace(logLevelEnv))
            {
                // TRACE and DEBUG map to Verbose and FATAL to Error, ignoring case. Other values
                // are parsed as TraceLevel names, ignoring case, or as numbers, so "3" gives Info.
                switch (logLevelEnv)
                {
                    case string a when a.Equals("TRACE", StringComparison.InvariantCultureIgnoreCase):
                    case string b when b.Equals("DEBUG", StringComparison.InvariantCultureIgnoreCase):
                        logLevelEnv = "VERBOSE";
                        break;
                    case string f when f.Equals("FATAL", StringComparison.InvariantCultureIgnoreCase):
                        logLevelEnv = "ERROR";
                        break;
                    default:
                        break;
                }
                if (!Enum.TryParse<TraceLevel>(logLevelEnv, true, out var logLevel))
                {
                    throw new Exception($"Invalid value '{logLevelEnv}' specified for BRAVELOR_DOTNET_LOGLEVEL environment variable.");
                }
                lock (typeof(Logger))
                {
                    s_logLevel = logLevel;
                }
            }

            if (!string.IsNullOrWhiteSpace(logFileEnv))
            {
                lock(typeof(Logger))
                {
                    // Adds a file listener next to the existing listeners. It runs once, from the
                    // static constructor.
                    Trace.Listeners.Add(new TextWriterTraceListener(logFileEnv ,"BRAVELOR_DOTNET_LOGFILE"));
                }
            }
        }
    }
}
