/*
 * Keeps a chain of diagnostic notes for asynchronous work, and wraps exceptions so those notes
 * print with them. AsyncContextTracker nodes never change after construction: each Create method
 * starts a new chain, and each Add method returns a new node whose Parent is the receiver, so one
 * base tracker can branch into several chains. A note can be a string, an arbitrary object or a
 * stack trace. AsyncContextException holds a tracker and places its chain ahead of the normal
 * exception text.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using Talrotrolp.Bravelor.Internal.Logging;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Utilities
{
    internal class AsyncContextException : Exception
    {
        public AsyncContextTracker Tracker
        {
            get;
        }

        /// <summary>
        /// These constructors are private, so outside code can only build this exception through
        /// the constructor that requires a tracker.
        /// </summary>
        private AsyncContextException() { }
        private AsyncContextException(string message) : base(message) { }
        private AsyncContextException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// The tracker is checked for null before assignment, so ToString can call Tracker.ToString
        /// without a guard.
        /// </summary>
        public AsyncContextException(AsyncContextTracker tracker, Exception innerException)
            : base("An exception is propagating in an asynchronous context.", innerException)
        {
            Precondition.ParameterNotNull(tracker, nameof(tracker));
            Tracker = tracker;
        }

        /// <summary>
        /// The context chain comes first, then base.ToString(), which carries the message, the
        /// inner exception and the stack trace.
        /// </summary>
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Asynchronous context:");
            sb.AppendLine(Tracker.ToString());
            sb.AppendLine();
            sb.AppendLine("Exception:");
            sb.AppendLine(base.ToString());
            return sb.ToString();
        }
    }

    internal class AsyncContextTracker
    {
        public AsyncContextTracker Parent
        {
            get;
        }

        public object Memento
        {
            get;
        }

        /// <summary>
        /// Every node goes through this check, so a null string passed to CreateWithString or
        /// AddString is rejected here. Parent may be null, which marks the oldest node.
        /// </summary>
        private AsyncContextTracker(AsyncContextTracker parent, object memento)
        {
            Precondition.ParameterNotNull(memento, nameof(memento));

            Parent = parent;
            Memento = memento;
        }

        public static AsyncContextTracker CreateWithString(string @string)
        {
            return new AsyncContextTracker(null, @string);
        }

        public static AsyncContextTracker CreateWithMemento(object @object)
        {
            Precondition.ParameterNotNull(@object, nameof(@object));
            return new AsyncContextTracker(null, @object);
        }

        /// <summary>
        /// A StackTrace object with file information is stored, and it is only formatted when the
        /// chain is rendered. AddStackTrace instead stores the Environment.StackTrace string.
        /// </summary>
        public static AsyncContextTracker CreateWithStackTrace()
        {
            return new AsyncContextTracker(null, new StackTrace(fNeedFileInfo: true));
        }

        public AsyncContextTracker AddString(string @string)
        {
            return new AsyncContextTracker(this, @string);
        }

        public AsyncContextTracker AddMemento(object @object)
        {
            return new AsyncContextTracker(this, @object);
        }

        public AsyncContextTracker AddStackTrace()
        {
            return new AsyncContextTracker(this, Environment.StackTrace);
        }

        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            RecursiveBuildString(sb);
            return sb.ToString();
        }

        /// <summary>
        /// Walks from the newest node to the oldest, printing each memento followed by a blank
        /// line. For example, CreateWithString("A").AddString("B") renders as B, a blank line, A, a
        /// blank line.
        /// </summary>
        private void RecursiveBuildString(StringBuilder sb)
        {
            sb.AppendLine(Memento.ToString());
            sb.AppendLine();

            Parent?.RecursiveBuildString(sb);
        }
    }
}
