using System.Diagnostics.CodeAnalysis;
using Talrotrolp.Bravelor.Internal.Requests;

namespace Talrotrolp.Bravelor.Internal.SchemaMetadataManager
{
    /// <summary>
    /// Fetches service schemas asynchronously; results arrive through IMetadataManagerCallback.
    /// </summary>
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global",
        Justification = "Class is used in the productive code.")]
    internal interface IMetadataManager
    {
        /// <summary>
        ///     Request and return the service definition for <c>serviceName</c>.
        /// </summary>
        /// <param name="serviceName"> Name of the service </param>
        /// <param name="requestId">Unique identifier for the request</param>
        /// <param name="completionCallback">
        ///     Function to invoke once the metadata is received
        ///     <see cref="IMetadataManagerCallback.OnComplete" />
        /// </param>
        /// <remarks>
        /// Return an Xml schema representing the structure of requests which may be made using the given service.
        /// - Create MetadataRequestContext
        /// - Initiate Discovery
        /// - Initiate Schema Resolution
        /// </remarks>
        /// <returns>status</returns>
        int RequestMetadata( string serviceName, int requestId, IMetadataManagerCallback completionCallback );

        /// <summary>
        /// requestId must match the one given to RequestMetadata; the int result is a status.
        /// </summary>
        int CancelRequest( int requestId);
    }
    
    /// <summary>
    ///     Encapsulates the action to be taken once metadata completes.
    /// </summary>
    internal interface IMetadataManagerCallback
    {
        /// <summary>
        /// shellId is nullable, so a completed result may carry no shell.
        /// </summary>
        void OnComplete( DetailedResult result, ServiceDefinition serviceDefinition, ServiceDefinitionId serviceDefinitionId, uint? shellId,
            string serviceName, RequestGuid guid );
    }
}

namespace Talrotrolp.Bravelor.Internal.SchemaMetadataManager.Implementation
{
    /// <summary>
    /// Success is zero and the other results count up from it in order, so appending keeps existing
    /// values stable.
    /// </summary>
    internal enum MetadataManagerResult
    {
        Success = 0,
        /// <summary>
        /// Resolve failures come from the discovery stage, download failures from schema retrieval.
        /// </summary>
        ResolveTimeout,
        ResolveFailure,
        DownloadTimeout,
        DownloadFailure,
        InternalError,
        /// <summary>
        /// Reported when CancelRequest stops a request before it completes.
        /// </summary>
        RequestCanceled,
    }
}
