/*
 * Holds jobs that target a service which is not yet registered, and runs them once registration
 * finishes. executeOnRegistration asks the service manager for the service while holding d_mutex.
 * If the service is found, the job runs at once after the lock is released; otherwise the job is
 * queued in a DeferredRequestsMap under its service name. onComplete is the registration callback:
 * it takes that service's queue out under the lock and, only on success, runs the jobs in queue
 * order outside the lock. connectionDown drops every queued job of one connection without running
 * it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using Talrotrolp.Bravelor.impl.infr.util;

using Talrotrolp.Bravelor.impl;
using ServiceManager_Types = Talrotrolp.Bravelor.impl.ServiceManager_Types;
using DeferredRequestManager_Types = Talrotrolp.Bravelor.impl.DeferredRequestManager_Types;

namespace Talrotrolp.Bravelor.impl
{
    internal class DeferredRequestManagerImpl : DeferredRequestManager, ServiceManager_Types.CompletionCallback
    {
        /// <summary>
        /// Guards every read and write of d_requestMap; DeferredRequestsMap does no locking of its
        /// own, so callers must hold this lock around it.
        /// </summary>
        private readonly object d_mutex = new object();
        private Logger d_logger;
        private ServiceManager d_serviceManager;
        private DeferredRequestsMap d_requestMap;
        /// <summary>
        /// Pairs a queued job with the service name it is keyed under and the connection used to
        /// find it again when that connection goes down.
        /// </summary>
        internal class DeferredRequest
        {
            private ServiceName d_serviceName;
            private ConnectionContext d_connectionContext;
            private DeferredRequestManager_Types.DeferredRequestJob d_request;
           
            public DeferredRequest(
                ServiceName serviceName,
                ConnectionContext connectionContext,
                DeferredRequestManager_Types.DeferredRequestJob request)
            {
                d_serviceName = serviceName;
                d_connectionContext = connectionContext;
                d_request = request;
            }

            public ServiceName ServiceName
            {
                get
                {
                    return d_serviceName;
                }
            }

            public ConnectionContext ConnectionContext
            {
                get
                {
                    return d_connectionContext;
                }
            }

            /// <summary>
            /// Runs the wrapped job on the calling thread; any exception reaches the caller, and
            /// onComplete catches and logs it per job.
            /// </summary>
            public void Execute()
            {
                d_request.execute();
            }

            public override string ToString()
            {
                return string.Format("Service Name : {0} Connection : {1} Job : {2}",
                    d_serviceName, d_connectionContext, d_request);
            }
        }

        /// <summary>
        /// Keys are service names and each value is a list in arrival order. A key exists only
        /// while its list is non-empty: AddRequest creates the list on first use, and both
        /// RemoveRequests overloads drop keys they empty.
        /// </summary>
        public class DeferredRequestsMap
        {
            private Dictionary<ServiceName, LinkedList<DeferredRequest>>
                    d_pendingRequestsByNameMap;

            public DeferredRequestsMap()
            {
                d_pendingRequestsByNameMap =
                    new Dictionary<ServiceName, LinkedList<DeferredRequest>>();
            }
            
            /// <summary>
            /// Example: adding r1 and r2 for service A, then r3 for B, gives {A:[r1,r2], B:[r3]};
            /// later jobs for A go after r2.
            /// </summary>
            public void AddRequest(DeferredRequest request)
            {
                LinkedList<DeferredRequest> requestForSameServer;
                if (!d_pendingRequestsByNameMap.
                    TryGetValue(request.ServiceName, out requestForSameServer))
                {
                    requestForSameServer = new LinkedList<DeferredRequest>();
                    d_pendingRequestsByNameMap.
                        Add(request.ServiceName, requestForSameServer);
                }

                requestForSameServer.AddLast(request);
            }
            
            /// <summary>
            /// Hands the whole list for the name to the caller and removes the key. Returns null,
            /// not an empty list, when nothing is queued, which onComplete tests for.
            /// </summary>
            public LinkedList<DeferredRequest> RemoveRequests(ServiceName serviceName)
            {
                LinkedList<DeferredRequest> requestsForService;
                if (d_pendingRequestsByNameMap.
                    TryGetValue(serviceName, out requestsForService))
                {
                    d_pendingRequestsByNameMap.Remove(serviceName);
                }

                return requestsForService;
            }

            /// <summary>
            /// Always returns a list, which is empty if nothing matches. Emptied keys are gathered
            /// in toRemove and removed after the loop, because changing a Dictionary while
            /// enumerating it can invalidate the enumerator; only the inner lists are changed
            /// during the walk.
            /// </summary>
            public LinkedList<DeferredRequest> RemoveRequests(
                                                   ConnectionContext connectionContext)
            {
                LinkedList<DeferredRequest> requestsWithSameConnection 
                    = new LinkedList<DeferredRequest>();
                List<ServiceName> toRemove = new List<ServiceName>();

                Dictionary<ServiceName, LinkedList<DeferredRequest>>.Enumerator
                                e = d_pendingRequestsByNameMap.GetEnumerator();

                while (e.MoveNext())
                {
                    LinkedList<DeferredRequest> requestsForSameServer
                        = e.Current.Value;
                    LinkedListNode<DeferredRequest> requestToCheck
                        = requestsForSameServer.First;
                    while (requestToCheck != null)
                    {
                        LinkedListNode<DeferredRequest> requestToRemoveTemp
                            = requestToCheck;
                        // Next is read before the node may be removed, because a removed
                        // LinkedListNode is detached and its Next becomes null.
                        requestToCheck = requestToCheck.Next;
                        if (requestToRemoveTemp.Value.ConnectionContext 
                                == connectionContext)
                        {
                            requestsWithSameConnection.AddLast(
                                                    requestToRemoveTemp.Value);
                            requestsForSameServer.Remove(requestToRemoveTemp);
                        }
                    }

                    // Example: {A:[r1(c1), r2(c2)], B:[r3(c1)]} with c1 returns [r1, r3] and
                    // leaves {A:[r2]}; B is dropped because its list became empty.
                    if (requestsForSameServer.Count == 0)
                    {
                        toRemove.Add(e.Current.Key);
                    }
                    
                }

                foreach (ServiceName serviceName in toRemove)
                {
                    d_pendingRequestsByNameMap.Remove(serviceName);
                }
                
                return requestsWithSameConnection;
            }
        }

        public DeferredRequestManagerImpl(ServiceManager serviceManager, int sessionId)
        {
            // The logger name carries the session id so each session's messages can be told apart.
            d_logger = Logger.getLogger("bravelor.Session.DeferredRequestManager." + sessionId);
            d_serviceManager = serviceManager;
            d_requestMap = new DeferredRequestsMap();
        }

        public void onComplete(DetailedResult result, ServiceImpl service)
        {
            // With no service there is no name to look up, so nothing is removed and any queued
            // jobs stay in the map.
            if (null == service)
            {
                d_logger.verbose(
                    "Recieved service registration without any service." 
                   + "Will not be able to find deferred requests if any");
                return;
            }

            LinkedList<DeferredRequest> requestList;
            ServiceName serviceName = service.serviceName();
            // Only the removal happens under the lock; the jobs run after it is released, so other
            // threads can queue or drop jobs meanwhile.
            lock (d_mutex)
            {
                // remove all requests
                requestList = d_requestMap.RemoveRequests(serviceName);
            }
            
            if (null == requestList)
            {
                d_logger.log(TraceLevel.Verbose,
                             string.Format(
                             "No deferred requests found for service {0}",
                             serviceName));
                return;
            }

            // On failure the list has already been taken out of the map, so its jobs are discarded
            // for good and never retried.
            if (result.isFailure())
            {
                d_logger.log(TraceLevel.Verbose,
                    string.Format("Ignoring {0} deferred requests for service {1}",
                             requestList.Count, serviceName));
                return;
            }

            // Jobs run in the order they were queued, each in its own try block, so one throwing
            // job is logged at Info and the rest still run.
            foreach (DeferredRequest request in requestList)
            {
                try
                {
                    d_logger.log(TraceLevel.Verbose, 
                        string.Format("Executing request : [{0}]", request));
                    request.Execute();
                }
                catch (System.Exception e)
                {
                    d_logger.log(TraceLevel.Info, 
                        "Caught exception when executing deferred request", e);
                }
            }
        }

        public ServiceImpl getService(string name)
        {
            return d_serviceManager.getService(name);
        }

        public void executeOnRegistration(
                                     DeferredRequestManager_Types.DeferredRequestJob request,
                                     ServiceName serviceName,
                                     ConnectionContext connectionContext)
        {
            DeferredRequestManager_Types.DeferredRequestJob jobOnRegistration = null;

            lock (d_mutex)
            {
                // The check and the enqueue happen under the same lock that onComplete uses for
                // removal, so a job is either queued before that removal and taken with the list,
                // or queued after it.
                if (null == d_serviceManager.getService(serviceName))
                {
                    DeferredRequest job = new DeferredRequest(
                        serviceName, connectionContext, request);
                    d_logger.log(TraceLevel.Verbose, string.Format(
                        "Deferring request [{0}]  because service {1} is not fully registered.", 
                                job, serviceName));

                    d_requestMap.AddRequest(job);
                }
                else
                {
                    // The job is only recorded here and run after the lock is released, so it
                    // never runs while d_mutex is held.
                    jobOnRegistration = request;
                }
            }
            if (null != jobOnRegistration)
            {
                jobOnRegistration.execute();
            }
        }

        public void connectionDown(ConnectionContext connectionContext)
        {
            LinkedList<DeferredRequest> requestList;
            lock (d_mutex)
            {
                requestList = d_requestMap.RemoveRequests(connectionContext);
            }

            // The connection overload never returns null, but the count is still guarded; the
            // removed jobs are only counted for the log and never executed.
            int nrequests = null == requestList ? 0 : requestList.Count;
            d_logger.log(TraceLevel.Verbose, 
                string.Format("Ignoring {0} deferred requests.", nrequests));
        }
    }
}
