namespace Talrotrolp.Bravelor.Internal.ServiceImplementation
{
    /// <summary>
    /// Kind of publisher behind a service; LocalPublisher keeps both sides in one process.
    /// </summary>
    internal enum PublisherType
    {
        /// <summary>
        /// Consumer/Provider within the same process
        /// </summary>
        LocalPublisher,
        /// <summary>
        /// Contributors publish either request/response or pub/sub data.
        /// </summary>
        RequestResponseContributor, PubSubContributor
    }
}
