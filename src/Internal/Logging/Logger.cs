/*
 * Routes log calls from named Logger instances either to a process-wide callback or to
 * System.Diagnostics.Trace, filtered by one shared level. The level and callback are static and
 * shared by every instance; the static constructor takes the level from a TraceSwitch, lets
 * environment variables override it and may add a file listener, and later calls to SetLevel or
 * SetLoggerCallback override both. Each public Error, Warning, Info, Debug or Verbose call goes to
 * a private Log overload, which checks the level, formats with the invariant culture and hands the
 * text to Publish, which chooses the callback or a formatted Trace entry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Logging
{
    /// <summary>
    /// Logger factory, Indirect interface to the Diagnostics.Trace
    /// Logger factory that mimics the log4net interface   
    /// </summary>
    internal class Logger
    {
        /// <summary>
        /// Private protected, so instances come only from GetLogger or from subclasses in this
        /// assembly; source is the name written on every Trace entry and passed to the callback.
        /// </summary>
        private protected Logger(string source)
        {
            this.source = source;
        }

        /// <summary>
        /// Returns a new instance on each call with no caching, so two loggers with the same name
        /// are distinct objects that still share the static level and callback.
        /// </summary>
        public static Logger GetLogger(string name)
        {
            return new Logger(name);
        }

        /// <summary>
        /// Callback must be thread safe, 1 call only to handle sequencing of the callback 
        /// </summary>
        public static void SetLoggerCallback(LoggingCallback callback, TraceLevel level)
        {
            // Both values are written under Mutex so that SetLevel or ResetLoggerCallback on
            // another thread cannot interleave with this pair of writes; the level given here
            // replaces the one from the switch or environment.
            lock (Mutex)
            {
                logLevel = level;
                loggingCallback = callback;
            }
        }

        /// <summary>
        /// Reset the logger callback. 
        /// </summary>
        public static void ResetLoggerCallback()
        {
            lock (Mutex)
            {
                // Only the callback is cleared; the level stays as last set, and from the next
                // Publish on entries go to the Trace listeners again.
                loggingCallback = null;
            }
        }

        /// <summary>
        /// Test if the given level will be logged.
        /// </summary>
        /// <param name="level">Level.</param>
        /// <returns>True if the level will be logged, false otherwise</returns>
        public static bool IsLoggable(TraceLevel level)
        {
            // TraceLevel rises from Off (0) through Error, Warning and Info to Verbose (4), so a
            // level passes when it is at or below the threshold. With logLevel Warning, Error and
            // Warning pass while Info and Verbose are dropped; with Off nothing passes.
            return level <= logLevel;
        }

        /// <summary>
        /// The single-message overloads skip string.Format, so braces in the text are logged as
        /// written. A call with a message and a lone Exception binds here rather than to the
        /// one-argument format overload, since Exception is a closer match than object.
        /// </summary>
        public void Error(string message, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Error, message, ex);
        }

        /// <summary>
        /// Format overloads take up to seven arguments; the exception stays last and optional and
        /// is never substituted into the format.
        /// </summary>
        [StringFormatMethod("format")]
        public void Error(string format, object arg1, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Error, format, arg1, ex);
        }

        [StringFormatMethod("format")]
        public void Error(string format, object arg1, object arg2, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Error, format, arg1, arg2, ex);
        }

        [StringFormatMethod("format")]
        public void Error(string format, object arg1, object arg2, object arg3, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Error, format, arg1, arg2, arg3, ex);
        }

        [StringFormatMethod("format")]
        public void Error(string format, object arg1, object arg2, object arg3, object arg4, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Error, format, arg1, arg2, arg3, arg4, ex);
        }

        [StringFormatMethod("format")]
        public void Error(string format, object arg1, object arg2, object arg3, object arg4, object arg5, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Error, format, arg1, arg2, arg3, arg4, arg5, ex);
        }

        [StringFormatMethod("format")]
        public void Error(string format, object arg1, object arg2, object arg3, object arg4, object arg5, object arg6, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Error, format, arg1, arg2, arg3, arg4, arg5, arg6, ex);
        }

        [StringFormatMethod("format")]
        public void Error(string format, object arg1, object arg2, object arg3, object arg4, object arg5, object arg6, object arg7, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Error, format, arg1, arg2, arg3, arg4, arg5, arg6, arg7, ex);
        }

        /// <summary>
        /// Warning calls follow the same pattern as Error and differ only in the level handed to
        /// Log.
        /// </summary>
        public void Warning(string message, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Warning, message, ex);
        }

        [StringFormatMethod("format")]
        public void Warning(string format, object arg1, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Warning, format, arg1, ex);
        }

        [StringFormatMethod("format")]
        public void Warning(string format, object arg1, object arg2, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Warning, format, arg1, arg2, ex);
        }

        [StringFormatMethod("format")]
        public void Warning(string format, object arg1, object arg2, object arg3, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Warning, format, arg1, arg2, arg3, ex);
        }

        [StringFormatMethod("format")]
        public void Warning(string format, object arg1, object arg2, object arg3, object arg4, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Warning, format, arg1, arg2, arg3, arg4, ex);
        }

        [StringFormatMethod("format")]
        public void Warning(string format, object arg1, object arg2, object arg3, object arg4, object arg5, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Warning, format, arg1, arg2, arg3, arg4, arg5, ex);
        }

        [StringFormatMethod("format")]
        public void Warning(string format, object arg1, object arg2, object arg3, object arg4, object arg5, object arg6, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Warning, format, arg1, arg2, arg3, arg4, arg5, arg6, ex);
        }

        [StringFormatMethod("format")]
        public void Warning(string format, object arg1, object arg2, object arg3, object arg4, object arg5, object arg6, object arg7, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Warning, format, arg1, arg2, arg3, arg4, arg5, arg6, arg7, ex);
        }

        /// <summary>
        /// Info calls pass only when the threshold is Info or Verbose.
        /// </summary>
        public void Info(string message, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Info, message, ex);
        }

        [StringFormatMethod("format")]
        public void Info(string format, object arg1, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Info, format, arg1, ex);
        }

        [StringFormatMethod("format")]
        public void Info(string format, object arg1, object arg2, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Info, format, arg1, arg2, ex);
        }

        [StringFormatMethod("format")]
        public void Info(string format, object arg1, object arg2, object arg3, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Info, format, arg1, arg2, arg3, ex);
        }

        [StringFormatMethod("format")]
        public void Info(string format, object arg1, object arg2, object arg3, object arg4, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Info, format, arg1, arg2, arg3, arg4, ex);
        }

        [StringFormatMethod("format")]
        public void Info(string format, object arg1, object arg2, object arg3, object arg4, object arg5, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Info, format, arg1, arg2, arg3, arg4, arg5, ex);
        }

        [StringFormatMethod("format")]
        public void Info(string format, object arg1, object arg2, object arg3, object arg4, object arg5, object arg6, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Info, format, arg1, arg2, arg3, arg4, arg5, arg6, ex);
        }

        [StringFormatMethod("format")]
        public void Info(string format, object arg1, object arg2, object arg3, object arg4, object arg5, object arg6, object arg7, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Info, format, arg1, arg2, arg3, arg4, arg5, arg6, arg7, ex);
        }

        /// <summary>
        /// Debug has no level of its own: it logs at Verbose, so Debug and Verbose calls are
        /// filtered together and both appear as [Verbose] in Trace output.
        /// </summary>
        public void Debug(string message, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Verbose, message, ex);
        }

        [StringFormatMethod("format")]
        public void Debug(string format, object arg1, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Verbose, format, arg1, ex);
        }

        [StringFormatMethod("format")]
        public void Debug(string format, object arg1, object arg2, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Verbose, format, arg1, arg2, ex);
        }

        [StringFormatMethod("format")]
        public void Debug(string format, object arg1, object arg2, object arg3, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Verbose, format, arg1, arg2, arg3, ex);
        }

        [StringFormatMethod("format")]
        public void Debug(string format, object arg1, object arg2, object arg3, object arg4, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Verbose, format, arg1, arg2, arg3, arg4, ex);
        }

        [StringFormatMethod("format")]
        public void Debug(string format, object arg1, object arg2, object arg3, object arg4, object arg5, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Verbose, format, arg1, arg2, arg3, arg4, arg5, ex);
        }

        [StringFormatMethod("format")]
        public void Debug(string format, object arg1, object arg2, object arg3, object arg4, object arg5, object arg6, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Verbose, format, arg1, arg2, arg3, arg4, arg5, arg6, ex);
        }

        [StringFormatMethod("format")]
        public void Debug(string format, object arg1, object arg2, object arg3, object arg4, object arg5, object arg6, object arg7, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Verbose, format, arg1, arg2, arg3, arg4, arg5, arg6, arg7, ex);
        }

        /// <summary>
        /// The Verbose overloads match the Debug ones; both pass only when the threshold is
        /// Verbose.
        /// </summary>
        public void Verbose(string message, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Verbose, message, ex);
        }

        [StringFormatMethod("format")]
        public void Verbose(string format, object arg1, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Verbose, format, arg1, ex);
        }

        [StringFormatMethod("format")]
        public void Verbose(string format, object arg1, object arg2, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Verbose, format, arg1, arg2, ex);
        }

        [StringFormatMethod("format")]
        public void Verbose(string format, object arg1, object arg2, object arg3, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Verbose, format, arg1, arg2, arg3, ex);
        }

        [StringFormatMethod("format")]
        public void Verbose(string format, object arg1, object arg2, object arg3, object arg4, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Verbose, format, arg1, arg2, arg3, arg4, ex);
        }

        [StringFormatMethod("format")]
        public void Verbose(string format, object arg1, object arg2, object arg3, object arg4, object arg5, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Verbose, format, arg1, arg2, arg3, arg4, arg5, ex);
        }

        [StringFormatMethod("format")]
        public void Verbose(string format, object arg1, object arg2, object arg3, object arg4, object arg5, object arg6, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Verbose, format, arg1, arg2, arg3, arg4, arg5, arg6, ex);
        }

        [StringFormatMethod("format")]
        public void Verbose(string format, object arg1, object arg2, object arg3, object arg4, object arg5, object arg6, object arg7, [CanBeNull] Exception ex = null)
        {
            Log(TraceLevel.Verbose, format, arg1, arg2, arg3, arg4, arg5, arg6, arg7, ex);
        }

        /// <summary>
        /// Set the log level.
        /// </summary>
        /// <param name="level"></param>
        internal static void SetLevel(TraceLevel level)
        {
            lock (Mutex)
            {
                logLevel = level;
            }
        }

        /// <summary>
        /// Fetches Logger settings from the environment variables.
        /// Supported environment variables are:
        ///     BRAVELOR_DOTNET_LOGLEVEL - log level, if set takes precedence over the level in the App.Config file settings
        ///     BRAVELOR_DOTNET_LOGFILE - name of the file to write the logging trace to, in addition to AppSettings.
        ///     
        /// Supported levels are Diagnostics.Trace Off, Error, Warning, Info, Verbose. 
        /// Trace and Debug are additional accepted levels that are mapped to Verbose. 
        /// Fatal is also a supported mapped to Error.
        /// Log level comparison is case insensitive, therefore "warning" and "Warning" are equivalent.
        /// </summary>
        private static void TryLoadEnvironmentConfiguration()
        {
            // Both variables are read only once, from the static constructor, so changing them
            // later in the process has no effect.
            var logLevelEnvironmentVariable = Environment.GetEnvironmentVariable("BRAVELOR_DOTNET_LOGLEVEL");
            var logFileEnvironmentVariable = Environment.GetEnvironmentVariable("BRAVELOR_DOTNET_LOGFILE");
            if (!string.IsNullOrWhiteSpace(logLevelEnvironmentVariable))
            {
                if (logLevelEnvironmentVariable != null)
                {
                    // Maps aliases before parsing: TRACE or DEBUG become VERBOSE and FATAL becomes
                    // ERROR, ignoring case; any other text goes to parsing unchanged.
                    logLevelEnvironmentVariable = 
                        logLevelEnvironmentVariable.EqualsOrdinalIgnoreCase("TRACE") || logLevelEnvironmentVariable.EqualsOrdinalIgnoreCase("DEBUG")
                            ? "VERBOSE"
                            : logLevelEnvironmentVariable.EqualsOrdinalIgnoreCase("FATAL")
                                ? "ERROR"
                                : logLevelEnvironmentVariable;
                }

                // Parsing ignores case, so "warning" gives Warning; Enum.TryParse also accepts
                // numbers, so "3" gives Info. Text that matches nothing leaves the switch level in
                // place.
                if (Enum.TryParse(logLevelEnvironmentVariable, true, out TraceLevel level))
                {
                    lock (Mutex)
                    {
                        logLevel = level;
                    }
                }
            }

            // The file setting is independent of the level setting; either can be given without
            // the other.
            if (!string.IsNullOrWhiteSpace(logFileEnvironmentVariable))
            {
                lock (Mutex)
                {
                    // The listener receives every later Trace write in the process, but Publish
                    // writes to Trace only while no callback is set, so this logger's entries
                    // reach the file only while no callback is installed.
                    Trace.Listeners.Add(new TextWriterTraceListener(logFileEnvironmentVariable, "BRAVELOR_DOTNET_LOGFILE"));
                }
            }
        }

        private static bool ValidateFormatString(string format, params object[] args)
        {
            if (format == null)
            {
                return false;
            }

            var sortedSet = new SortedSet<int>();
            foreach (Match match in FormatRegex.Matches(format))
            {
                var groupCollection = match.Groups;
                sortedSet.Add(int.Parse(groupCollection[1].Value, CultureInfo.InvariantCulture));
            }
            return ((sortedSet.Count == 0 ? 0 : sortedSet.Last() + 1) == args.Length) && (sortedSet.Count == args.Length);
        }

        /// <summary>
        /// The plain-message path has no try block, so an exception from Publish, the callback or a
        /// listener reaches the caller.
        /// </summary>
        private void Log(TraceLevel level, string message, [CanBeNull] Exception ex = null)
        {
            // The level check comes first, so a dropped message costs no formatting.
            if (!IsLoggable(level))
            {
                return;
            }

            Publish(level, message, ex);
        }

        [StringFormatMethod("format")]
        private void Log(TraceLevel level, string format, object arg1, [CanBeNull] Exception ex = null)
        {
            if (!IsLoggable(level))
            {
                return;
            }

            // The catch covers Publish as well as formatting, so a bad format such as "{1}" with
            // one argument, a null format, or an exception thrown by the callback or a listener
            // all end with nothing logged and nothing thrown to the caller.
            try
            {
                // The invariant culture keeps output the same on every machine, so 1.5 is written
                // as 1.5 even where the thread culture uses a decimal comma.
                var message = string.Format(CultureInfo.InvariantCulture, format, arg1);
                Publish(level, message, ex);
            }
            catch (Exception)
            {
                // Ignore formatting exceptions. 
            }
        }

        [StringFormatMethod("format")]
        private void Log(TraceLevel level, string format, object arg1, object arg2, [CanBeNull] Exception ex = null)
        {
            if (!IsLoggable(level))
            {
                return;
            }

            try
            {
                var message = string.Format(CultureInfo.InvariantCulture, format, arg1, arg2);
                Publish(level, message, ex);
            }
            catch (Exception)
            {
                // Ignore formatting exceptions. 
            }
        }

        [StringFormatMethod("format")]
        private void Log(TraceLevel level, string format, object arg1, object arg2, object arg3, [CanBeNull] Exception ex = null)
        {
            if (!IsLoggable(level))
            {
                return;
            }

            try
            {
                var message = string.Format(CultureInfo.InvariantCulture, format, arg1, arg2, arg3);
                Publish(level, message, ex);
            }
            catch (Exception)
            {
                // Ignore formatting exceptions. 
            }
        }

        [StringFormatMethod("format")]
        private void Log(TraceLevel level, string format, object arg1, object arg2, object arg3, object arg4, [CanBeNull] Exception ex = null)
        {
            if (!IsLoggable(level))
            {
                return;
            }

            try
            {
                var message = string.Format(CultureInfo.InvariantCulture, format, arg1, arg2, arg3, arg4);
                Publish(level, message, ex);
            }
            catch (Exception)
            {
                // Ignore formatting exceptions. 
            }
        }

        [StringFormatMethod("format")]
        private void Log(TraceLevel level, string format, object arg1, object arg2, object arg3, object arg4, object arg5, [CanBeNull] Exception ex = null)
        {
            if (!IsLoggable(level))
            {
                return;
            }

            try
            {
                var message = string.Format(CultureInfo.InvariantCulture, format, arg1, arg2, arg3, arg4, arg5);
                Publish(level, message, ex);
            }
            catch (Exception)
            {
                // Ignore formatting exceptions. 
            }
        }

        [StringFormatMethod("format")]
        private void Log(TraceLevel level, string format, object arg1, object arg2, object arg3, object arg4, object arg5, object arg6, [CanBeNull] Exception ex = null)
        {
            if (!IsLoggable(level))
            {
                return;
            }

            try
            {
                var message = string.Format(CultureInfo.InvariantCulture, format, arg1, arg2, arg3, arg4, arg5, arg6);
                Publish(level, message, ex);
            }
            catch (Exception)
            {
                // Ignore formatting exceptions. 
            }
        }

        [StringFormatMethod("format")]
        private void Log(TraceLevel level, string format, object arg1, object arg2, object arg3, object arg4, object arg5, object arg6, object arg7, [CanBeNull] Exception ex = null)
        {
            if (!IsLoggable(level))
            {
                return;
            }

            try
            {
                var message = string.Format(CultureInfo.InvariantCulture, format, arg1, arg2, arg3, arg4, arg5, arg6, arg7);
                Publish(level, message, ex);
            }
            catch (Exception)
            {
                // Ignore formatting exceptions. 
            }
        }

        private void Publish(TraceLevel level, string message, [CanBeNull] Exception e)
        {
            // One local-time timestamp serves both paths; it is taken after the level check and
            // formatting, not at the moment the caller logged.
            var dateTime = DateTime.Now;

            // A null callback means Trace output; any installed callback replaces Trace output
            // entirely rather than adding to it.
            if (loggingCallback == null)
            {
                // Trace.Write with a category hands both to every listener; the standard text
                // listeners write the category, a colon and a space ahead of the entry.
                Trace.Write(FormatLogLine(dateTime, level, message, e), Category);
            }
            else
            {
                if (e != null)
                {
                    // The callback has no exception parameter, so the exception text follows the
                    // message after a blank line.
                    message += Environment.NewLine + Environment.NewLine + e;
                }

                // The callback runs on the logging thread, outside any lock, and receives that
                // thread's managed id.
                loggingCallback(Thread.CurrentThread.ManagedThreadId, level, dateTime, source, message);
            }
        }

        /// <summary>
        /// Builds a header line and a body, for example for process 4120, thread 7 and source
        /// net.io at Warning: "&lt;timestamp&gt; 4120:7 net.io", then "[Warning] text", then the
        /// exception if any, then a blank line.
        /// </summary>
        private string FormatLogLine(DateTime dateTime, TraceLevel level, string message, [CanBeNull] Exception ex)
        {
            Precondition.ParameterNotNull(message, "message");

            var lineSeparator = Environment.NewLine;

            var stringBuilder = new StringBuilder();
            // The round-trip "o" format of a local DateTime keeps sub-second precision and the
            // local UTC offset.
            stringBuilder.Append(dateTime.ToString("o"));
            stringBuilder.Append(" ").Append(ProcessId).Append(":");
            stringBuilder.Append(Thread.CurrentThread.ManagedThreadId);
            stringBuilder.Append(" ").Append(source);
            stringBuilder.Append(lineSeparator);
            // The level prints as its enum name, for example [Error] or [Info].
            stringBuilder.Append("[").Append(level.ToString()).Append("] ");
            stringBuilder.Append(message).Append(lineSeparator);


            if (ex != null)
            {
                stringBuilder.Append(ex).Append(lineSeparator);
            }

            // The trailing blank line separates one entry from the next in the output.
            stringBuilder.Append(lineSeparator);

            return stringBuilder.ToString();
        }

        private readonly string source;

        /// <summary>
        /// The label passed with each Trace write.
        /// </summary>
        private const string Category = "JALTETRA";
        /// <summary>
        /// Read once when the type initializes, since the process id does not change afterwards.
        /// </summary>
        private static readonly int ProcessId = Process.GetCurrentProcess().Id;
        /// <summary>
        /// Guards the writes to logLevel, loggingCallback and Trace.Listeners.
        /// </summary>
        private static readonly object Mutex = new object();
        private static readonly Regex FormatRegex = null;
        /// <summary>
        /// The shared threshold for every instance; among the switch, the environment, SetLevel and
        /// SetLoggerCallback, the last writer wins.
        /// </summary>
        private static TraceLevel logLevel;
        /// <summary>
        /// Null sends output to Trace; otherwise every entry goes only to this delegate.
        /// </summary>
        private static LoggingCallback loggingCallback;

        /// <summary>
        /// Runs once before the first use of Logger, so the switch and environment set the starting
        /// level, and any later explicit SetLevel or SetLoggerCallback overrides them.
        /// </summary>
        static Logger()
        {
            // The level comes from the "TalrotroApiTraceSwitch" switch in the application
            // configuration. Without that entry the switch level is TraceSwitch's default.
            var ts = new TraceSwitch("TalrotroApiTraceSwitch", "TalrotroApiTraceSwitch");
            lock (Mutex)
            {
                logLevel = ts.Level;
            }

            // Runs after the switch is read, so an environment level that parses wins over the
            // configured one.
            TryLoadEnvironmentConfiguration();

            // AutoFlush flushes every listener after each write, so a file listener writes each
            // entry out at once instead of holding it in a buffer.
            Trace.AutoFlush = true;
        }
    }
}
