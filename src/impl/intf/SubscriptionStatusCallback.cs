namespace Talrotrolp.Bravelor.impl.intf
{
    /// <summary>
    /// Defines the callback interface which should be implemented if termination status handling is required for whole subscription list
    /// </summary>
    public interface SubscriptionStatusCallback
    {
        /// <summary>called when a failure occurs for the subscription represented by the specified correlation id</summary>
        /// <param name="cid">The correlation id of the subscription for termination status</param>
        void onFailure(CorrelationID cid);
    }
}
