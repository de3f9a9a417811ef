/*
 * Holds actions aimed at a service that is only partially registered on a connection, and runs or
 * drops them once registration finishes. ExecuteOnRegistration either runs an action at once or
 * files it in a DeferredRequestsMap bucket keyed by service name and connection.
 * RegisterationComplete takes that bucket out and runs it only if the result succeeded.
 * ConnectionDown and RemoveJobs throw buckets away by connection or by service. Every access to
 * the map goes through d_mutex, while the deferred actions themselves run outside it.
 */
namespace Talrotrolp.Bravelor.Internal
{
    using System;
    using System.Collections.Generic;

    using JetBrains.Annotations;

    using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
    using Talrotrolp.Bravelor.Internal.Logging;
    using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
    using Talrotrolp.Bravelor.Internal.Requests;
    using Talrotrolp.Bravelor.Internal.ServiceImplementation;
    using Talrotrolp.Bravelor.Internal.ServiceManagement;

    internal class DeferredRequestManagerImpl : IDeferredRequestManager
    {
        public DeferredRequestManagerImpl(IServiceManager serviceManager, LoggerCreator loggerCreator)
        {
            logger = loggerCreator.Create("IDeferredRequestManager");
            d_serviceManager = serviceManager;
            d_requestMap = new DeferredRequestsMap();
        }

        public void RegisterationComplete(DetailedResult result,
                                          ServiceImpl service, 
                                          ConnectionContext ctx,
                                          [CanBeNull] RequestGuid guid)
        {
            // With no registered service there is no name to look the bucket up by, so anything
            // deferred for it stays in the map until a later call removes it.
            if (service == null || !service.IsRegistered)
            {
                logger.Verbose("Received service registration without any service. Will not be able to find deferred requests if any. RequestId: {0}", guid);
                return;
            }

            ServiceName serviceName = service.ServiceName;
            List<DeferredRequest> requests;
            lock(d_mutex)
            {
                // The bucket is taken out before the result is checked, so a failed registration
                // also empties it for good.
                requests = d_requestMap.RemoveRequests(serviceName, ctx);
            }

            // This overload returns null, not an empty list, when no bucket exists for the service
            // and connection pair.
            if (requests == null)
            {
                logger.Verbose("No deferred requests found for service {0} after registration completed with requestId {1}.", serviceName, guid);
                return;
            }

            // On failure the removed requests are dropped without running, and since they are
            // already out of the map they can never run later.
            if (result.isFailure())
            {
                logger.Verbose("Ignoring {0} deferred requests for service {1} after registration completed with requestId {2}.", requests.Count, serviceName, guid);
                return;    
            }

            // Requests run in the order they were added, outside the lock, each in its own try so
            // that one throwing does not stop the rest; the exception is logged at Info and
            // swallowed.
            foreach (DeferredRequest request in requests)
            {
                try
                {
                    logger.Verbose("Executing request : [{0}]", request);
                    request.Execute();
                }
                catch (Exception ex)
                {
                    logger.Info("Caught exception when executing deferred request", ex);
                }
            }
        }

        public void ExecuteOnRegistration(Action request, ServiceName serviceName, ConnectionContext ctx)
        {
            lock(d_mutex)
            {
                // The check and the insert happen under one lock, so no removal from the map can
                // slip in between them.
                if (d_serviceManager.PartialRegistered(serviceName, ctx))
                {
                    var deferredRequest = new DeferredRequest(serviceName, ctx, request);
                    logger.Verbose("Deferring request [{0}]  because service {1} is not fully registered.", deferredRequest, serviceName);
                    d_requestMap.AddRequest(deferredRequest);
                    return;
                }
            }

            // When the service is not partially registered, the action runs at once on the
            // caller's thread, outside the lock.
            request();
        }

        public void ConnectionDown(ConnectionContext connectionContext)
        {
            List<DeferredRequest> requests;
            lock(d_mutex)
            {
                requests = d_requestMap.RemoveRequests(connectionContext);
            }

            // The connection overload returns an empty list rather than null when nothing matches,
            // so the guard yields 0 either way.
            int count = requests == null ? 0 : requests.Count;

            // Matching requests are discarded here and never executed.
            logger.Verbose("Ignoring {0} deferred requests.", count);
        }

        public void RemoveJobs(ServiceName serviceName)
        {
            lock(d_mutex)
            {
                // The returned list is ignored, so the removed requests are dropped without
                // running or logging.
                d_requestMap.RemoveRequests(serviceName);
            }
        }

        /// <summary>
        /// Pairs an action with the service name and connection it was deferred for; these two
        /// values form its map key, and the constructor rejects a null action through Precondition.
        /// </summary>
        internal class DeferredRequest
        {
            public DeferredRequest(ServiceName serviceName, ConnectionContext connectionContext, Action request)
            {
                Precondition.ParameterNotNull(request, "request");
                d_serviceName = serviceName;
                d_connectionContext = connectionContext;
                d_request = request;
            }

            public ServiceName ServiceName { get { return d_serviceName; } }

            public ConnectionContext ConnectionContext { get { return d_connectionContext; } }

            public void Execute()
            {
                d_request();
            }

            public override string ToString()
            {
                return String.Format("Service Name : {0} Connection : {1} Job : {2}", d_serviceName, d_connectionContext, d_request);
            }

            private ServiceName d_serviceName;
            private ConnectionContext d_connectionContext;
            private Action d_request;
        }

        /// <summary>
        /// Dictionary key for DeferredRequestsMap: two pairs are equal only when both the service
        /// name and the connection are equal, and equal pairs hash alike because the hash is built
        /// from the same two fields.
        /// </summary>
        private class ServiceConnectionPair
        {
            public ServiceConnectionPair(ServiceName serviceName, ConnectionContext ctx)
            {
                d_serviceName = serviceName;
                d_ctx = ctx;
            }

            public override bool Equals(Object obj)
            {
                if (this == obj) return true;
                if (obj is ServiceConnectionPair)
                {
                    ServiceConnectionPair pair = obj as ServiceConnectionPair;
                    return (d_serviceName.Equals(pair.d_serviceName) && d_ctx.Equals(pair.d_ctx));
                }
                else
                {
                    return false;
                }
            }

            public override int GetHashCode()
            {
                // Addition wraps on overflow in C#'s default unchecked context, so large component
                // hashes still give a valid result.
                return d_serviceName.GetHashCode() + d_ctx.GetHashCode();
            }

            public ServiceName d_serviceName;
            public ConnectionContext d_ctx;
        }

        /// <summary>
        /// Does no locking of its own; the manager wraps every call in d_mutex.
        /// </summary>
        public class DeferredRequestsMap
        {
            public DeferredRequestsMap()
            {
                d_pendingRequestsByNameMap = new Dictionary<ServiceConnectionPair,List<DeferredRequest>>();
            }

            public void AddRequest(DeferredRequest request)
            {
                var pair = new ServiceConnectionPair(request.ServiceName, request.ConnectionContext);
                // The first request for a pair creates its bucket and later ones append to it, so
                // each bucket keeps insertion order.
                if(!d_pendingRequestsByNameMap.TryGetValue(pair, out List<DeferredRequest> requests))
                {
                    requests = new List<DeferredRequest>();
                    d_pendingRequestsByNameMap.Add(pair, requests);
                }

                requests.Add(request);
            }

            public List<DeferredRequest> RemoveRequests(ServiceName serviceName, ConnectionContext ctx)
            {
                var pair = new ServiceConnectionPair(serviceName, ctx);
                if (d_pendingRequestsByNameMap.TryGetValue(pair, out List<DeferredRequest> requests))
                {
                    d_pendingRequestsByNameMap.Remove(pair);
                }

                return requests;
            }

            /// <summary>
            /// Collects every bucket whose key has this service name, on any connection; for
            /// example, two requests for S on connection A and one for S on B all come back, three
            /// in total.
            /// </summary>
            public List<DeferredRequest> RemoveRequests(ServiceName serviceName)
            {
                var requests = new List<DeferredRequest>();
                var removed = new List<ServiceConnectionPair>();

                // Matching keys are gathered first and removed after the loop, because removing
                // from a Dictionary while enumerating it throws InvalidOperationException.
                foreach(var kvp in d_pendingRequestsByNameMap)
                {
                    if (kvp.Key.d_serviceName.Equals(serviceName))
                    {
                        requests.AddRange(kvp.Value);
                        removed.Add(kvp.Key);
                    }
                }

                foreach(var remPair in removed)
                {
                    d_pendingRequestsByNameMap.Remove(remPair);
                }
                
                return requests;
            }

            /// <summary>
            /// Same scan as the service overload, but it matches on connection and returns an empty
            /// list when nothing matches.
            /// </summary>
            public List<DeferredRequest> RemoveRequests(ConnectionContext connectionContext)
            {
                var requests = new List<DeferredRequest>();
                var removed = new List<ServiceConnectionPair>();

                foreach(var kvp in d_pendingRequestsByNameMap)
                {
                    if (kvp.Key.d_ctx.Equals(connectionContext))
                    {
                        requests.AddRange(kvp.Value);
                        removed.Add(kvp.Key);
                    }
                }

                foreach(var remPair in removed)
                {
                    d_pendingRequestsByNameMap.Remove(remPair);
                }
                
                return requests;
            }

            private Dictionary<ServiceConnectionPair, List<DeferredRequest>> d_pendingRequestsByNameMap;
        }

        private Logger logger;
        private IServiceManager d_serviceManager;
        private DeferredRequestsMap d_requestMap;
        private readonly object d_mutex = new object();
    }
}
