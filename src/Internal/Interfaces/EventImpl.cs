/*
 * Gives events a shared base with no-op defaults and a string form built from the event's
 * messages.
 */
using System.Linq;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;

namespace Talrotrolp.Bravelor.Internal.Interfaces
{
    // Abstract base class for BRAVELOR Events.

    internal abstract class EventImpl : Event
    {
        public virtual void InvokeAccessCallbacks()
        {}

        public virtual bool IsInternal
        {
            get { return false; }
        }
        #region ToString Method
        // Return Event as string.

        public override string ToString()
        {
            // Joins the messages with no separator, so line breaks come only from the messages
            // themselves.
            return string.Concat(GetMessages());
        }
        #endregion
    }
}
