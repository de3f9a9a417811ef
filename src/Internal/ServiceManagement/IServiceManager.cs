/*
 * Declares a service registry. It offers lookups by name, parsed name or service code, and
 * asynchronous open and register calls that report back through a
 * ServiceOperationCompletionCallback. Deregistration returns a bool and passes the service to a
 * ClearCallback. It also covers cancellation by correlation ID and reactions to connection changes
 * and failover.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Internal.ServiceManagement.Delegates;

namespace Talrotrolp.Bravelor.Internal.ServiceManagement
{
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global",
        Justification = "Class is used in the productive code.")]
    internal interface IServiceManager
    {
        ServiceImpl GetService( string name );

        ServiceImpl GetService( ServiceName serviceName );

        ServiceImpl GetService( uint serviceCode );

        /// <summary>
        /// The out flag tells the caller whether the returned service is a clone.
        /// </summary>
        ServiceImpl GetServiceOrClone( string serviceName, out bool isClone );

        void OpenService( string name, CorrelationID correlationId,
            ServiceOperationCompletionCallback completionCallback );

        void RegisterService( string name, AbstractIdentity providerIdentity, CorrelationID correlationId,
            ServiceRegistrationOptionsImpl registrationOptions, ServiceOperationCompletionCallback resultCallback );

        void SendSubServiceCodeStatus( ServiceName serviceName, SubServiceCodeUpdate sscUpdate );

        bool DeregisterService( string serviceName, ClearCallback clearCb );

        void SetRegistrationAnnouncementCb( ConnectionCompletionCallback callback );

        /// <summary>
        /// Both partial-registration queries take a ConnectionContext, so their answers are per
        /// connection.
        /// </summary>
        bool PartialRegistered( ServiceName serviceName, ConnectionContext ctx );

        ServiceName PartialRegisteredName( uint serviceId, ConnectionContext ctx );

        void Cancel( CorrelationID correlationId );

        void CancelRequests( IList<CorrelationID> correlationIds );

        CorrelationCanceler CorrelationCanceler( );

        void ConnectionActive( ConnectionContext connectionContext );

        void ConnectionDown( ConnectionContext connectionContext );

        /// <summary>
        /// Completes through a CompletionCallback instead of returning a result.
        /// </summary>
        void Failover( CompletionCallback callback );

        void Stop( );

        /// <summary>
        /// Returns a list, so a single service code may map to several services.
        /// </summary>
        List<ServiceImpl> GetAllServices( uint serviceCode );
    }
}
