using System;
using System.Diagnostics.CodeAnalysis;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;

namespace Talrotrolp.Bravelor.Internal.Routing
{
    /// <summary>
    /// return the status of <see cref="IEndpointSelectorHandle.GetEndpoint"/>
    /// </summary>
    internal enum EndpointSelectorStatus
    {
        /// <summary>
        /// The endpoint selector handle is invalid
        /// </summary>
        InvalidHandle,

        /// <summary>
        /// Try to connect to the endpoint in the endpoint selector
        /// </summary>
        TryThis,

        /// <summary>
        /// There are possibly usable endpoints, but they are currently unavailable.  Try again later.
        /// </summary>
        Wait,

        /// <summary>
        /// There are no usable endpoints for the given criteria.
        /// </summary>
        Hopeless
    };

    /// <summary>
    /// Holds all logic for connection
    /// </summary>
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global",
        Justification = "Class is used in the productive code.")]
    internal interface IEndpointSelector
    {
        /// <summary>
        /// Raised to wake waiters, such as handles that reported Wait, when endpoint availability
        /// may have changed.
        /// </summary>
        event EventHandler<WakeupEventArgs> WakeupEvent;

        /// <summary>
        ///  Return the number of handles created from this EndpointSelector
        /// </summary>
        int HandleCount { get; }

        /// <summary>
        /// Create a new EndpointSelectorHandle for the provided user identity and service code
        /// </summary>
        /// <param name="identity">the identity to use to select endpoints</param>
        IEndpointSelectorHandle CreateHandle( AbstractIdentity identity, uint serviceCode );

        /// <summary>
        /// Make all handles aware that a connection is available
        /// </summary>
        void ConnectionUp();

        /// <summary>
        /// Propagates a ConnectionDown event to the routing domains
        /// </summary>
        void ConnectionDown(ConnectionContext connectionContext);

        /// <summary>
        /// Invalidates all handles that have been created from this object
        /// </summary>
        void ResetAll();

        /// <summary>
        /// Propagates a ServiceAvailabilityUpdate up to all handles
        /// </summary>
        void ServiceAvailabilityUpdate(ConnectionContext connectionContext, uint serviceCode, bool available);

        /// <summary>
        /// Returns the number of handles currently open in this class instance; used for debugging
        /// </summary>
        /// <returns>count</returns>
        int GetHandlesPerService(uint serviceCode);

        /// <summary>
        /// Returns the number of handles given a particular identity; used for debugging.
        /// </summary>
        /// <returns>count</returns>
        int GetHandlesPerIdentity(AbstractIdentity identity);
    }

    /// <summary>
    /// Handle for use a single request (i.e. failover mechanism)
    /// </summary>
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global",
        Justification = "Class is used in the productive code.")]
    internal interface IEndpointSelectorHandle : IDisposable
    {
        /// <summary>
        /// Returns true if the endpoint selector handle is waiting; false otherwise
        /// </summary>
        bool IsWaiting { get; }

        /// <summary>
        /// Returns true if the endpoint selector handle is valid; false otherwise
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Required call to determine whether any connections are available to this EndpointSelectorHandle; called when one intends to make a request
        /// </summary>
        /// <param name="connectionContext">the connection context</param>
        /// <returns>success status</returns>
        EndpointSelectorStatus GetEndpoint( out ConnectionContext connectionContext );

        /// <summary>
        /// Required call to determine whether any connections are available to this EndpointSelectorHandle; called when one intends to make a request
        /// </summary>
        /// <returns>success status</returns>
        EndpointSelectorStatus GetConnectivity( out IReadOnlySetList<string> connectivity );

        /// <summary>
        /// If a request fails on an endpoint, that endpoint will be eliminated from the available endpoints for this handle
        /// </summary>
        /// <param name="connectionContext">connection context</param>
        /// <returns>
        /// has one endpoint been eliminated
        /// </returns>
        bool EliminateEndpoint( ConnectionContext connectionContext );

        /// <summary>
        /// Eliminates the routing domain to which the given connection context belongs
        /// </summary>
        /// <param name="connectionContext">connection context</param>
        /// <returns>has one routing domain been eliminated</returns>
        bool EliminateRoutingDomain( ConnectionContext connectionContext );

        /// <summary>
        /// Clone this handle for use at a requested service.
        /// </summary>
        /// <remarks>
        /// Cloned handles don't count against available handles, so if the correlation id gets lost the handle has to be cleaned out of the EndpointSelector by calling ResetAll().
        /// In the OpenService case, that is done when the service is closed.
        /// </remarks>
        IEndpointSelectorHandle Clone();
    }
}
