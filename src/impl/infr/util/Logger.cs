/*
 * Sends log messages either to System.Diagnostics Trace or to a registered callback, filtered by
 * one process-wide level. The static constructor takes the starting level from a TraceSwitch and
 * turns on Trace auto-flush. setLogLevel and setLoggerCallback change the shared level and
 * callback under a lock on the Logger type. Instance loggers only remember a source name and
 * forward to the static log method. That method drops messages above the level, then either writes
 * a formatted text block to Trace under s_category or passes the raw parts to the callback.
 */
using System;
using System.Diagnostics;

namespace Talrotrolp.Bravelor.impl.infr.util
{
    internal class LoggerListener : TextWriterTraceListener
    {
        public LoggerListener() {
        }
    }

    internal sealed class Logger
    {
        public interface LoggerCallback
        {
            void onMessage(long threadId, TraceLevel level, DateTime dateTime, String loggerName, String message);
        };

        private static TraceLevel s_logLevel;
        public static  string     s_category;
        private        string     d_source;

        static Logger() 
        {
            s_logLevel = TraceLevel.Info;
            s_category = "JALTETRA";

            TraceSwitch traceSwitch = new TraceSwitch("TalrotroApiTraceSwitch",
                                                      "TalrotroApiTraceSwitch");
            lock (typeof(Logger)) {
                // The switch's configured level replaces the Info default assigned a few lines
                // above.
                s_logLevel = traceSwitch.Level;
            }
            Trace.AutoFlush = true;
        }

        public Logger(string source) 
        {
            d_source = source;
        }    
    
        public static void setLogLevel(TraceLevel level) 
        {
            lock(typeof(Logger)) {
                s_logLevel = level;
            }
        }
    
        public static Logger getLogger(String source) 
        {
            return new Logger(source);
        }
    
        public static bool isLoggable(TraceLevel level) {
            // TraceLevel runs Off=0, Error=1, Warning=2, Info=3, Verbose=4, so lower values are
            // more severe. With the level at Info, Warning (2) passes and Verbose (4) is dropped.
            return level <= s_logLevel;        
        }
    
        public static void log(TraceLevel level, string msg, string source, System.Exception e) 
        {
            if (isLoggable(level)) {
                DateTime dateTime = System.DateTime.Now;
                if (s_loggerCallback == null) {
                    Trace.Write(format(level, dateTime, msg, source, e),
                        s_category);
                }
                else {
                    // The callback receives the unformatted message and the current managed thread
                    // id, but not the exception.
                    s_loggerCallback.onMessage(
                        System.Threading.Thread.CurrentThread.ManagedThreadId,
                        level,
                        dateTime,
                        source,
                        msg);
                }
            }
        }
    
        public void log(TraceLevel level, string msg, System.Exception e) 
        {
            log(level, msg, d_source, e);
        }
    
        public void log(TraceLevel level, string msg) 
        {
            log(level, msg, d_source, null);
        }
    
        public void verbose(string arg) {
            log(TraceLevel.Verbose, arg);
        }

        public void warning(string arg) {
            log(TraceLevel.Warning, arg);
        }

        public void info(string arg) {
            log(TraceLevel.Info, arg);
        }

        public void error(string arg) {
            log(TraceLevel.Error, arg);
        }
    
        /// <summary>
        /// Builds one entry: the timestamp in the "u" pattern, followed by the source when it is
        /// not null. The next line holds the level in brackets and the message, then the
        /// exception's ToString when present, and a final blank line separates entries.
        /// </summary>
        public static string format(TraceLevel level, DateTime datetime, string msg, string source, System.Exception e) {
            System.Text.StringBuilder buffer = new System.Text.StringBuilder();
        
            buffer.Append(datetime.ToString("u"));
        
            if (source != null) {
                buffer.Append(" ");
                buffer.Append(source);
            }
        
            buffer.Append("\r\n");

            buffer.Append("[");
            buffer.Append(level.ToString());
            buffer.Append("] ");
            buffer.Append(msg);
            buffer.Append("\r\n");

            if (e != null) {
                buffer.Append(e.ToString());
                buffer.Append("\r\n");
            }

            buffer.Append("\r\n");

            return buffer.ToString();
        }

        public static void setLoggerCallback(LoggerCallback callback, TraceLevel level)
        {
            lock (typeof(Logger)) {
                // Registering a callback also replaces the level, so isLoggable filters callback
                // messages by the level given here.
                s_logLevel = level;
                s_loggerCallback = callback;
            }
        }

        public static void resetLoggerCallback() 
        {
            lock (typeof(Logger)) {
                // Leaves the level as it was, and later messages go back to Trace.
                s_loggerCallback = null;
            }
        }

        private static LoggerCallback s_loggerCallback = null;       
    };
}
