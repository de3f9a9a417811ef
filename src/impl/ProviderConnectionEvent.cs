/*
 * Holds a provider connection event's type together with an integer reason. Neither value changes
 * after construction, and the one-argument constructor stores -1 as the reason.
 */
using Talrotrolp.Bravelor.impl;

namespace Talrotrolp.Bravelor.impl
{
    public sealed class ProviderConnectionEvent
    {
        private int d_reason;
        private ProviderConnectionEventType d_type;

        public
        ProviderConnectionEvent(ProviderConnectionEventType type, int reason)
        {
            d_type = type;
            d_reason = reason;
        }
        
        public
        ProviderConnectionEvent(ProviderConnectionEventType type)
                : this(type,-1)
        {
         }
        
        public ProviderConnectionEventType type()
        {
            return d_type;
        }
        
        /// <summary>
        /// Returns -1 when the event was built without a reason.
        /// </summary>
        public int reason()
        {
            return d_reason;
        }
    }    
}
