namespace Talrotrolp.Bravelor.Internal.ServiceManagement
{
    /// <summary>
    /// Timeouts, in milliseconds, that the service manager takes from the session options.
    /// </summary>
    internal class ServiceManagerConfig
    {
        public int ServiceCheckTimeout { get; set; }

        public int ServiceDownloadTimeout { get; set; }
    }
}
