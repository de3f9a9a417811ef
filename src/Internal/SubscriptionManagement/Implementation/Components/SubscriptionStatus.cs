using System.Diagnostics.CodeAnalysis;

namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation.Components
{
    /// <summary>
    /// Subscription lifecycle; Cancelled is terminal.
    /// </summary>
    internal enum SubscriptionStatus
    {
        /// <summary>
        /// Request for subscription is initiated
        /// </summary>
        Subscribing,

        /// <summary>
        /// Subscription is established on an operation
        /// </summary>
        Subscribed,

        /// <summary>
        /// Subscription is cancelled
        /// </summary>
        Cancelled
    }
}
