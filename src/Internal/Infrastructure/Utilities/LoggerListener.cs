/*
 * Declares a subclass of TextWriterTraceListener that adds no members and keeps all inherited
 * behaviour.
 */
using System.Diagnostics;


namespace Talrotrolp.Bravelor.Internal.Infrastructure.Utilities
{
    internal class LoggerListener : TextWriterTraceListener
    {
    }
}
