/*
 * Receives one log record: thread ID, a System.Diagnostics TraceLevel, timestamp, logger name and
 * message text.
 */
using System;
using System.Diagnostics;

namespace Talrotrolp.Bravelor.Internal.Logging
{


  internal delegate void LoggingCallback(long threadId,
                                        TraceLevel level, 
                                        DateTime dateTime,
                                        string loggerName,
                                        string message);
}
