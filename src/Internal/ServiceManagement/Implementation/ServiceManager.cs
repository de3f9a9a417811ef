/*
 * Tracks services that the client opens or registers as a provider, and drives their registration
 * over every active connection. OpenService and RegisterService record a correlation id so the
 * call can be cancelled, then queue a job in ServiceJobManager, which hashes the service name to
 * one of a fixed number of queues and runs only the head job of each queue. Opening fetches
 * metadata and stores the resulting service in servicesMap. Registration validates the requested
 * parts, claims service ids, then sends a request to one connection at a time until one succeeds,
 * and then to all remaining connections. ConnectionActive and ConnectionDown extend or shrink live
 * registrations, and DeregisterService undoes everything under mutexForRegistration.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Threading;
using System.Collections;
using System.Collections.Generic;

using JetBrains.Annotations;

using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.SchemaMetadataManager;
using Talrotrolp.Bravelor.Internal.SchemaMetadataManager.Implementation;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Internal.AdminEvents;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.ServiceManagement.Delegates;
using Talrotrolp.Bravelor.Internal.ServiceManagement.Implementation.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure;

using ConnectionContext = Talrotrolp.Bravelor.Internal.ConnectionContext;
using EventImpl = Talrotrolp.Bravelor.Internal.Interfaces.EventImpl;

namespace Talrotrolp.Bravelor.Internal.ServiceManagement.Implementation
{
    using AbstractIdentity = Talrotrolp.Bravelor.Internal.Authorization.AbstractIdentity;
    using CompletionCallback = Talrotrolp.Bravelor.Internal.Interfaces.CompletionCallback;

    /// <summary>
    /// Implements IServiceManager. The first constructor builds its own metadata manager and leaves
    /// serviceManagerComm null until the first ConnectionActive creates it. The second constructor
    /// takes every collaborator injected and uses a caller-chosen number of job queues. Shared
    /// state is split across three locks: servicesMap locks on itself, cidJobMap uses
    /// mutexForCidMap, and all pending and partial registration state uses mutexForRegistration.
    /// </summary>
    class ServiceManager : IServiceManager
    {
        #region SpecialServices

        /// <summary>
        /// Opening this service publishes no ServiceOpened or ServiceOpenFailure admin event.
        /// OpenServiceCb only logs the outcome.
        /// </summary>
        public const string ClusterService = "//jaltetra/apiclstr";
        #endregion

        #region Private Constants

        /// <summary>
        /// Used both as the logger source name and as the source of every DetailedResult this class
        /// builds itself.
        /// </summary>
        private const string DefaultSource = "ServiceManager";
        /// <summary>
        /// Category of the failure result given when a request/response contributor lacks
        /// permission for one or more operation service ids.
        /// </summary>
        private const string AdminCatNotAuthorized = "NOT_AUTHORIZED";
        /// <summary>
        /// Job type strings are stored on each ServiceManagerJob. CancelRegistrationJob picks jobs
        /// by exact ordinal match on the register type, so open jobs for the same service are never
        /// cancelled by deregistration.
        /// </summary>
        private const string JobTypeRegisterService = "registerService";
        private const string JobTypeOpenService = "openService";
        /// <summary>
        /// Number of job queues created by the first constructor. Services whose name hashes land
        /// in the same queue run their jobs one after another.
        /// </summary>
        private const int MaxParallelJobs = 4;
        /// <summary>
        /// Name under which the static AdminService is built. OpenServiceCb suppresses status
        /// events for a service with this name.
        /// </summary>
        private const string AdminServiceName = "//jaltetra/admin";
        #endregion

        #region PrivateData

        private readonly Logger logger;

        /// <summary>
        /// Known services keyed by name. Holds services opened, registered, resolution services
        /// opened during registration, and clones that GetServiceOrClone stores under their full
        /// "name#code" key. Always accessed under lock(servicesMap).
        /// </summary>
        private readonly Dictionary<ServiceName, ServiceImpl> servicesMap;
        /// <summary>
        /// Maps each service id claimed by a registration (publishing id, each operation id,
        /// subscriber and publisher resolution ids) to the owning service name. AddIntoServiceIdMap
        /// refuses a registration whose ids are already present, so no two registrations hold the
        /// same id. Locked on itself.
        /// </summary>
        private readonly Dictionary<uint, ServiceName> serviceIdRegistrationMap;
        /// <summary>
        /// Holds, for each name/parts pair, the connections on which registration has been
        /// confirmed. Its Contains check decides whether a response is the first definitive answer
        /// for a registration.
        /// </summary>
        private readonly ServicePartRegistry servicePartRegistry;

        /// <summary>
        /// One group id generated per manager instance. RegisterService puts it on every
        /// registration whose options leave GroupId empty, so those registrations share one group.
        /// </summary>
        private readonly string defaultGroupId = ServiceRegistrationOptionsImpl.ServiceRegistrationOptionsImplUtil.GenerateUniqueGroupId();
        /// <summary>
        /// Guards pendingConnectionMap, pendingRegistrationRequestMap, the two partial-registration
        /// maps, activeConnectionSet, failOverCallBack and calls into servicePartRegistry. Locks in
        /// .NET are reentrant, so methods that already hold it may call others that take it again.
        /// </summary>
        private readonly object mutexForRegistration = new object();

        private readonly object mutexForCidMap = new object();
        /// <summary>
        /// Lets Cancel find the job for a correlation id. The handle keeps the service name because
        /// ServiceJobManager locates the queue from the name's hash. OpenServiceCb removes an entry
        /// when its open result arrives.
        /// </summary>
        private readonly Dictionary<CorrelationID, JobHandle> cidJobMap = new Dictionary<CorrelationID, JobHandle>();
        private readonly ServiceJobManager jobManager;
        private readonly IMetadataManager metadataManager;

        private readonly PlatformProxy platformProxy;

        /// <summary>
        /// Returned by GetAllServices for service code 0, instead of a new list.
        /// </summary>
        private readonly List<ServiceImpl> emptyServiceList = new List<ServiceImpl>();

        /// <summary>
        /// Used as a set of live connections; the value stored is always 1. Duplicate
        /// ConnectionActive calls and ConnectionDown calls for unknown connections are detected
        /// through it.
        /// </summary>
        private readonly Dictionary<ConnectionContext, int> activeConnectionSet = new Dictionary<ConnectionContext, int>();

        private readonly IServiceManagerMessageFactory messageFactory;
        /// <summary>
        /// May be null. When set, it is invoked on a service just before that service is first
        /// added to servicesMap, on both the open path and the register path.
        /// </summary>
        private readonly ServiceCodeUpdateFn serviceCodeUpdateFn;
        private readonly IEventPublisher eventPublisher;
        private readonly CorrelationCanceler correlationCanceler;

        /// <summary>
        /// Registrations still waiting to be sent, keyed by service name and concrete parts. Each
        /// context holds the service, the caller's callback, the options, and the queue of
        /// connections not yet tried. The queue object is shared, so ConnectionActive can append to
        /// it while sending is under way.
        /// </summary>
        private readonly Dictionary<NameOptionPair, PendingRegistrationContext> pendingConnectionMap =
            new Dictionary<NameOptionPair, PendingRegistrationContext>();

        /// <summary>
        /// Connections on which a registration answered PARTIAL_SUCCESS and no final answer has
        /// arrived yet. PartialRegistered reads it.
        /// </summary>
        private readonly Dictionary<ServiceName, HashSet<ConnectionContext>> partialRegisteredServices =
            new Dictionary<ServiceName, HashSet<ConnectionContext>>();
        /// <summary>
        /// The same partial connections indexed by the resolution service id involved, so
        /// PartialRegisteredName can map an incoming id back to a service name.
        /// </summary>
        private readonly Dictionary<uint, ServiceNameConnections> partialRegisteredServiceIds =
            new Dictionary<uint, ServiceNameConnections>();

        /// <summary>
        /// Registration requests that were handed to serviceManagerComm and not yet answered, keyed
        /// by name/parts and then by request id. A response whose entry is gone is ignored. When
        /// the outer map becomes empty, a stored failover callback fires.
        /// </summary>
        private readonly Dictionary<NameOptionPair, Dictionary<int, PendingRegistrationRequest>> pendingRegistrationRequestMap =
            new Dictionary<NameOptionPair, Dictionary<int, PendingRegistrationRequest>>();

        private readonly LoggerCreator loggerCreator;

        /// <summary>
        /// Invoked outside the lock after every registration response that is neither partial nor
        /// ignored, on both the first-registration path and the added-connection path.
        /// </summary>
        private ConnectionCompletionCallback registrationAnnouncementCb;
        private ServiceManagerComm serviceManagerComm;
        /// <summary>
        /// Set only by Failover while registration requests are in flight.
        /// DeletePendingRegistrationRequest or DeregisterService calls it and clears it once
        /// pendingRegistrationRequestMap is empty.
        /// </summary>
        private CompletionCallback failOverCallBack;
        
        /// <summary>
        /// Both counters advance through Interlocked.Increment, so the first id issued is 1 and
        /// concurrent callers never receive the same value until the counter wraps past
        /// int.MaxValue.
        /// </summary>
        int jobIdGenerator;
        int requestIdGenerator;
        #endregion

        /// <summary>
        /// Pairs a service name with the connections on which one of its resolution ids is
        /// partially registered. AddPartialRegisterConnection appends to the list and
        /// RemovePartialRegisterConnection drains it.
        /// </summary>
        private class ServiceNameConnections
        {
            public ServiceNameConnections(ServiceName name)
            {
                SvcName = name;
                Connections = new LinkedList<ConnectionContext>();
            }

            public ServiceName SvcName { get; }
            public LinkedList<ConnectionContext> Connections { get; }
        }

        /// <summary>
        /// Per name/parts record stored in pendingConnectionMap. Connections is consumed from the
        /// front by SendNextRegistrationRequest and SendAllRemainingRegistrationRequest.
        /// ConnectionActive adds to it through AddConnectionContextToDeque.
        /// </summary>
        private class PendingRegistrationContext
        {
            public PendingRegistrationContext(ServiceImpl service, LinkedList<ConnectionContext> connections,
                ServiceOperationCallback resultCallback,
                ServiceRegistrationOptionsImpl options
                )
            {
                Service = service;
                ResultCallback = resultCallback;
                Connections = connections;
                RegistrationsOptions = options;
            }

            public ServiceImpl Service { get; }

            public ServiceOperationCallback ResultCallback { get; }

            public LinkedList<ConnectionContext> Connections { get; }

            public ServiceRegistrationOptionsImpl RegistrationsOptions { get; }
        }

        /// <summary>
        /// Describes one request in flight. DeregisterService uses Service and Connection to send a
        /// deregistration for a request that has not been answered.
        /// </summary>
        private struct PendingRegistrationRequest
        {
            public PendingRegistrationRequest(ServiceImpl service, ConnectionContext ctx, int requestId)
            {
                Service = service;
                Connection = ctx;
                RequestId = requestId;
            }

            public ConnectionContext Connection { get; }
            public ServiceImpl Service { get; }
            public int RequestId { get; }
        }

        /// <summary>
        /// Adapts the CorrelationCanceler interface to this manager. Every correlation id is passed
        /// to CancelRequests; the message options are not used.
        /// </summary>
        private class ServiceManagerCorrelationCancelerImpl : CorrelationCanceler
        {
            private readonly IServiceManager enclosingInstance;

            public ServiceManagerCorrelationCancelerImpl(IServiceManager enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }

            public void Cancel(IList<CorrelationID> correlators, IList<MessageOption> userOptionsList)
            {
                enclosingInstance.CancelRequests(correlators);
            }
        }

        /// <summary>
        /// Immutable pair stored in cidJobMap; Cancel passes both values to
        /// ServiceJobManager.CancelJob.
        /// </summary>
        private class JobHandle
        {
            private readonly int jobId;
            private readonly ServiceName serviceName;

            public JobHandle(ServiceName serviceName, int jobId)
            {
                this.serviceName = serviceName;
                this.jobId = jobId;
            }

            public ServiceName GetServiceName()
            {
                return serviceName;
            }

            public int GetJobId()
            {
                return jobId;
            }
        }

        /// <summary>
        /// Bridges the metadata manager's completion interface back into CompleteOpenService,
        /// carrying the job's ServiceOperationCallback through.
        /// </summary>
        private class MetadataManagerCallbackCompletion : IMetadataManagerCallback
        {
            private readonly ServiceOperationCallback serviceOperationCallback;
            private readonly ServiceManager enclosingInstance;

            public MetadataManagerCallbackCompletion(ServiceOperationCallback serviceOperationCallback,
                ServiceManager enclosingInstance)
            {
                this.serviceOperationCallback = serviceOperationCallback;
                this.enclosingInstance = enclosingInstance;
            }

            /// <summary>
            /// The shell id given by the metadata manager becomes the service catalog id in
            /// CompleteOpenService.
            /// </summary>
            public void OnComplete(DetailedResult result, ServiceDefinition serviceDefinition,
                ServiceDefinitionId serviceDefinitionId, 
                uint? shellId, string serviceName, [CanBeNull] RequestGuid guid)
            {
                enclosingInstance.CompleteOpenService(result, serviceDefinition, serviceDefinitionId, shellId, serviceName, serviceOperationCallback, guid);
            }
        }

        /// <summary>
        /// Builds the shared AdminService once per process from the admin events definition. The
        /// version is taken from the definition for the name that originalServiceName resolves for
        /// AdminServiceName.
        /// </summary>
        static ServiceManager()
        {
            var adminSvcDef = AdminEventsUtil.AdminServiceDefinition();
            var adminSvcName = adminSvcDef.originalServiceName(AdminServiceName);
            AdminService = new ServiceImpl(AdminServiceName, adminSvcDef, adminSvcDef.Version(adminSvcName));
        }

        /// <summary>
        /// Production constructor. The metadata manager is created here with the check and download
        /// timeouts from the config, and serviceManagerComm is left null until
        /// LoadServerManagerComm runs on the first ConnectionActive.
        /// </summary>
        public ServiceManager(PlatformProxy platformProxy, Requests.IRequestProvider requestProvider, 
            ServiceCodeUpdateFn serviceCodeUpdateFn,
            IEventPublisher eventPublisher, ServiceManagerConfig serviceManagerConfig, LoggerCreator loggerCreator)
        {
            this.logger = loggerCreator.Create(DefaultSource);
            servicesMap = new Dictionary<ServiceName, ServiceImpl>();
            serviceIdRegistrationMap = new Dictionary<uint, ServiceName>();
            servicePartRegistry = new ServicePartRegistry(loggerCreator);
            this.platformProxy = platformProxy;
            this.eventPublisher = eventPublisher;
            correlationCanceler = new ServiceManagerCorrelationCancelerImpl(this);
            jobManager = new ServiceJobManager(MaxParallelJobs, loggerCreator);
            this.serviceCodeUpdateFn = serviceCodeUpdateFn;

            ServiceDefinitionDownloadSvcHelper serviceDefinitionDownloadSvcHelper = null;
            // An IOException or NotFoundException from the download helper is logged and rethrown,
            // so the manager cannot be built without a working schema download helper.
            try
            {
                serviceDefinitionDownloadSvcHelper = new ServiceDefinitionDownloadSvcHelper(loggerCreator);
            }
            catch (System.IO.IOException e)
            {
                logger.Error("Failed to load schema download service schema", e);
                throw;
            }
            catch (Talrotrolp.Bravelor.NotFoundException e)
            {
                logger.Error("Invalid schema for schema download service", e);
                throw;
            }

            var serviceCheckTimeout = serviceManagerConfig.ServiceCheckTimeout;
            var serviceDownloadTimeout = serviceManagerConfig.ServiceDownloadTimeout;

            metadataManager = new MetadataManager(serviceDefinitionDownloadSvcHelper, requestProvider,
                serviceCheckTimeout, serviceDownloadTimeout, loggerCreator);
            // No factory is injected on this path, so the default factory defined below is always
            // used.
            messageFactory = new ServiceManagerImplMessageFactory();
            this.loggerCreator = loggerCreator;
        }

        /// <summary>
        /// Constructor with injected collaborators. maxParallelJobs becomes the queue count and
        /// must be at least 1, because ServiceJobManager picks a queue by taking the name hash
        /// modulo that count. A null eventFactory falls back to ServiceManagerImplMessageFactory.
        /// </summary>
        public ServiceManager(PlatformProxy platformProxy, IEventPublisher eventPublisher,
            IMetadataManager metadataManager,
            ServiceManagerComm serviceManagerComm, IServiceManagerMessageFactory eventFactory, int maxParallelJobs,
            LoggerCreator loggerCreator, ServiceCodeUpdateFn serviceCodeUpdateFn = null)
        {
            this.loggerCreator = loggerCreator;
            logger = loggerCreator.Create(DefaultSource);

            servicesMap = new Dictionary<ServiceName, ServiceImpl>();
            serviceIdRegistrationMap = new Dictionary<uint, ServiceName>();
            servicePartRegistry = new ServicePartRegistry(loggerCreator);
            this.platformProxy = platformProxy;
            this.eventPublisher = eventPublisher;
            correlationCanceler = new ServiceManagerCorrelationCancelerImpl(this);
            jobManager = new ServiceJobManager(maxParallelJobs, loggerCreator);

            this.metadataManager = metadataManager;
            this.serviceManagerComm = serviceManagerComm;
            messageFactory = eventFactory ?? new ServiceManagerImplMessageFactory();
            this.serviceCodeUpdateFn = serviceCodeUpdateFn;
        }

        /// <summary>
        /// Assigned once by the static constructor. OpenServiceCb compares names against it to
        /// suppress admin events for the admin service itself.
        /// </summary>
        public static ServiceImpl AdminService { get; }

        public ServiceImpl GetService(string name)
        {
            return GetService(new ServiceName(name));
        }

        /// <summary>
        /// Returns null when no service is stored under the name; callers such as OpenServiceImpl
        /// and RegisterServiceImpl branch on that null.
        /// </summary>
        public ServiceImpl GetService(ServiceName serviceName)
        {
            lock(servicesMap)
            {
                servicesMap.TryGetValue(serviceName, out var serviceImplementation);
                return serviceImplementation;
            }
        }

        /// <summary>
        /// Linear scan over every stored service, matching the publishing id, any operation id, or
        /// either resolution id. Returns the first match in dictionary enumeration order, or null
        /// when none matches.
        /// </summary>
        public ServiceImpl GetService(uint serviceCode)
        {
            lock (servicesMap)
            {
                foreach (ServiceImpl service in servicesMap.Values)
                {
                    if (IsServiceCodePresent(serviceCode, service))
                    {
                        return service;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up an exact name first. Otherwise it treats the name as "base#code", for example
        /// "svcA#42": the base "svcA" must already be stored and "42" must parse as a uint. A copy
        /// built from the base with code 42 is then stored under "svcA#42" and isClone becomes
        /// true. A name with no '#', more than one '#', or a non-numeric or negative code returns
        /// null.
        /// </summary>
        public ServiceImpl GetServiceOrClone(string serviceName, out bool isClone)
        {
            isClone = false;

            lock (servicesMap)
            {
                if (servicesMap.TryGetValue(new ServiceName(serviceName), out var serviceImpl))
                {
                    return serviceImpl;
                }

                var name = serviceName.Split('#');
                if (name.Length != 2)
                {
                    return null;
                }

                var serviceId = name[0];
                var serviceCode = uint.TryParse(name[1], out var code) ? code : (uint?) null;
                if (serviceCode == null)
                {
                    return null;
                }

                if (!servicesMap.TryGetValue(new ServiceName(serviceId), out serviceImpl))
                {
                    return null;
                }

                var service = new ServiceImpl(serviceImpl, serviceName, serviceCode.Value);
                // Storing the clone under its full name means the next call for "svcA#42" hits the
                // first lookup and returns it with isClone false.
                servicesMap[new ServiceName(serviceName)] = service;

                isClone = true;
                return service;
            }
        }

        public CorrelationCanceler CorrelationCanceler()
        {
            return correlationCanceler;
        }

        /// <summary>
        /// The job's start function runs OpenServiceImpl with the job's own completion callback.
        /// Cancelling a running open job cancels the metadata request whose request id is this job
        /// id, which is the id GetObjectImpl passes to the metadata manager.
        /// </summary>
        public void SubmitOpenServiceJob(int jobId, ServiceName serviceName,
            ServiceOperationCallback serviceOperationCallback)
        {
            JobStartFunction jobStartFunction = (job, callback) => OpenServiceImpl(jobId, serviceName, callback);
            JobCancellationCallback cancellationCallback = () => CancelOpenServiceJob(jobId);
            jobManager.SubmitJob(jobId, serviceName, JobTypeOpenService, jobStartFunction,
                cancellationCallback, serviceOperationCallback);
        }

        /// <summary>
        /// Assigns a job id and records it against the correlation id before submitting. Submission
        /// may start the job at once on this thread, and Cancel must be able to find the job from
        /// that point.
        /// </summary>
        public void OpenService(string name, CorrelationID correlationId,
            ServiceOperationCompletionCallback completionCallback)
        {
            logger.Info("Open service: {0}", name);

            var serviceName = new ServiceName(name);

            var jobId = GetNextJobId();
            lock(mutexForCidMap)
            {
                cidJobMap[correlationId] = new JobHandle(serviceName, jobId);
            }

            // OpenServiceCb runs after the job finishes. It stores the service, publishes the
            // admin event and invokes the caller's completion callback.
            ServiceOperationCallback resultCallback =
                (result, service, guid) => OpenServiceCb(serviceName, result, service,
                    correlationId, completionCallback, guid);

            SubmitOpenServiceJob(jobId, serviceName, resultCallback);
        }

        /// <summary>
        /// Queues a registration job for the service. The job opens the service if it is unknown,
        /// may open its resolution service, validates and claims ids, then sends registration
        /// requests. RegisterServiceCompleteCb reports the final outcome to the caller.
        /// </summary>
        public void RegisterService(string name, AbstractIdentity providerIdentity, CorrelationID correlationId,
            ServiceRegistrationOptionsImpl registrationOptions , ServiceOperationCompletionCallback resultCallback)
        {
            logger.Verbose("In registerService");

            var serviceName = new ServiceName(name);

            var jobId = GetNextJobId();
            lock(mutexForCidMap)
            {
                cidJobMap[correlationId] = new JobHandle(serviceName, jobId);
            }

            // A new options object is built from the caller's options, or defaults when none are
            // given. Only this object is modified below, when GroupId is filled in and later when
            // PartsAll is expanded.
            ServiceRegistrationOptionsImpl optionsCopy;
            if (registrationOptions == null)
            {
                optionsCopy = new ServiceRegistrationOptionsImpl();
            }
            else
            {
                optionsCopy = new ServiceRegistrationOptionsImpl(registrationOptions);
            }

            if (string.IsNullOrEmpty(optionsCopy.GroupId))
            {
                optionsCopy.GroupId = defaultGroupId;
            }

            JobStartFunction jobFunction = (job, jobCompleteCb) => RegisterServiceImpl(job, serviceName, providerIdentity,
                correlationId, optionsCopy, jobCompleteCb);

            ServiceOperationCallback cb = (result, service, guid) => RegisterServiceCompleteCb(result, service, serviceName,
                correlationId, resultCallback, guid);
            // No cancellation callback is given. Cancelling a running register job therefore
            // completes it immediately with an "interrupted" result through
            // ServiceManagerJob.Cancel.
            jobManager.SubmitJob(jobId, serviceName, JobTypeRegisterService, jobFunction, null, cb);
        }

        public void Failover(CompletionCallback callback)
        {
            logger.Verbose("In FailOver");
            lock (mutexForRegistration)
            {
                // When no registration request is in flight, the callback runs at once. Otherwise
                // DeletePendingRegistrationRequest or DeregisterService calls it later.
                if (pendingRegistrationRequestMap.Count == 0)
                {
                    // no registration in progress
                    logger.Verbose("No registration in progress, calling the call back");
                    callback?.onCompletion();
                    return;
                }

                // Only one callback is kept. A second Failover call made before the map empties
                // replaces the stored one.
                failOverCallBack = callback;
            }
        }

        /// <summary>
        /// Collects matching keys into a separate list first, so callers can remove those keys from
        /// the map without changing it while it is being enumerated.
        /// </summary>
        private static List<NameOptionPair> GetKeys<TValue>(Dictionary<NameOptionPair, TValue> map, ServiceName name)
        {
            var keyList = new List<NameOptionPair>();
            foreach (var key in map.Keys)
            {
                if (key.ServiceName.Equals(name))
                {
                    keyList.Add(key);
                }
            }

            return keyList;
        }

        /// <summary>
        /// Cancels every queued and running job. Jobs submitted afterwards are answered with a
        /// "cannot be submitted" failure.
        /// </summary>
        public void Stop()
        {
            jobManager.Stop();
        }

        /// <summary>
        /// Returns every stored service that uses the code as its publishing, operation or
        /// resolution id. Code 0 returns emptyServiceList without scanning.
        /// </summary>
        public List<ServiceImpl> GetAllServices(uint serviceCode)
        {
            var result = new List<ServiceImpl>();
            if (0 == serviceCode)
            {
                return emptyServiceList;
            }

            lock (servicesMap)
            {
                foreach (ServiceImpl service in servicesMap.Values)
                {
                    if (IsServiceCodePresent(serviceCode, service))
                    {
                        result.Add(service);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Handles a newly usable connection under mutexForRegistration. Duplicate notifications
        /// are ignored. Registrations still waiting get the connection added to their queue,
        /// authorized connections first. Parts already confirmed elsewhere are registered on the
        /// new connection right away.
        /// </summary>
        public void ConnectionActive(ConnectionContext ctx)
        {
            logger.Verbose("{0}.{1}({2})", DefaultSource, "ConnectionActive", ctx);
            lock (mutexForRegistration)
            {
                // Creates serviceManagerComm on the first connection when none was injected. Every
                // send below needs it.
                LoadServerManagerComm();

                if (activeConnectionSet.ContainsKey(ctx))
                {
                    logger.Info("{0} --> connectionActive : Skipping duplicate notification", ctx);
                    return;
                }

                activeConnectionSet.Add(ctx, 1);

                foreach (var entry in pendingConnectionMap)
                {
                    var nameOptionPair = entry.Key;
                    var serviceRegistration = entry.Value;

                    // Pairs already confirmed on some connection are skipped here; the second loop
                    // below re-sends them on the new connection.
                    if (servicePartRegistry.Contains(nameOptionPair)) continue;

                    var bufferedContext = serviceRegistration.Connections;
                    AddConnectionContextToDeque(bufferedContext, ctx, serviceRegistration.Service.ProviderIdentity);
                    // A request is started only when the new connection is the sole entry in the
                    // queue and nothing is in flight for the pair. If a request is already
                    // outstanding, the connection waits until HandleRegistrationResponse drains
                    // the queue.
                    if (bufferedContext.Count == 1 && !pendingRegistrationRequestMap.ContainsKey(nameOptionPair))
                    {
                        var service = serviceRegistration.Service;
                        // The parts are taken from the map key, so the name/parts pair that
                        // SendNextRegistrationRequest rebuilds matches the pendingConnectionMap
                        // entry being served.
                        var options = new ServiceRegistrationOptionsImpl(serviceRegistration.RegistrationsOptions)
                        {
                            PartsToRegister = nameOptionPair.RegistrationParts
                        };
                        SendNextRegistrationRequest(service, service.ProviderIdentity, options,
                            serviceRegistration.ResultCallback);
                    }
                }

                // Each confirmed name/parts pair gets its own request on this connection.
                // Responses go to RegisterServiceCompleteAlreadyRegisteredCb, which adds the
                // connection to the registry on success.
                foreach (var nameOptionPair in servicePartRegistry.GetAllRegisteredParts())
                {
                    logger.Verbose("sendRegistrationRequest for already registered service {0}, registrationParts = {1}",
                        nameOptionPair.ServiceName, nameOptionPair.RegistrationParts);
                    SendRegistrationRequestAlreadyRegistered(GetService(nameOptionPair.ServiceName), nameOptionPair.RegistrationParts, ctx);
                }
            }
        }

        /// <summary>
        /// Forgets a connection under mutexForRegistration. Notifications for unknown connections
        /// are ignored. For every registration that loses the connection and includes publishing, a
        /// service availability event listing the remaining servers is published; the list is empty
        /// when none remain.
        /// </summary>
        public void ConnectionDown(ConnectionContext ctx)
        {
            logger.Verbose("{0} --> connectionDown.", ctx);
            lock (mutexForRegistration)
            {
                if (!activeConnectionSet.Remove(ctx))
                {
                    logger.Info(" --> Skipping down from unknown connection {0}", ctx);
                    return;
                }

                // Each tuple holds the service name, the parts that were registered on the
                // connection, and the connections still registered for them.
                var downingServices = servicePartRegistry.RemoveConnection(ctx);
                foreach (var serviceRemoved in downingServices)
                {
                    var serviceName = serviceRemoved.Item1;
                    var registeredParts = serviceRemoved.Item2;
                    var remainingConnections = serviceRemoved.Item3;
                    if ((registeredParts & RegistrationPartsValues.Publishing) != 0)
                    {
                        var eventImpl = CreateServiceAvailabilityInfo(serviceName, remainingConnections);
                        logger.Verbose("Publishing event: {0}", eventImpl);
                        eventPublisher.PublishEvent(eventImpl);
                    }
                }
            }
        }

        public void CancelRequests(IList<CorrelationID> cids)
        {
            foreach (var cid in cids)
            {
                Cancel(cid);
            }
        }

        /// <summary>
        /// Looks up the job under mutexForCidMap but cancels it after releasing that lock. Job
        /// cancellation may run result callbacks, and OpenServiceCb takes mutexForCidMap again. An
        /// unknown correlation id does nothing.
        /// </summary>
        public void Cancel(CorrelationID cid)
        {
            JobHandle jobHandle = null;

            lock(mutexForCidMap)
            {
                cidJobMap.TryGetValue(cid, out jobHandle);
            }

            if (jobHandle != null)
            {
                jobManager.CancelJob(jobHandle.GetJobId(), jobHandle.GetServiceName());
            }
        }

        public void SetRegistrationAnnouncementCb(ConnectionCompletionCallback callback)
        {
            registrationAnnouncementCb = callback;
        }

        /// <summary>
        /// Tears down every trace of a registration. It cancels queued or running register jobs,
        /// drops queued connections, partial entries and claimed ids, and sends deregistration for
        /// in-flight and confirmed connections. Returns true when a job was cancelled or a
        /// confirmed registration was removed. It returns false early, without calling clearCb,
        /// when no job existed and the service is unknown or not registered.
        /// </summary>
        public bool DeregisterService(string svcNameStr, ClearCallback clearCb)
        {
            logger.Info("Deregistering service {0}", svcNameStr);

            var serviceName = new ServiceName(svcNameStr);

            EventImpl eventImpl = null;
            ServiceImpl serviceImplementation;
            bool returnToCancel;
            bool returnFlag;
            lock (mutexForRegistration)
            {
                var jobs = new List<ServiceManagerJob>();
                // Cancelling these jobs can run their result callbacks, such as
                // RegisterServiceCompleteCb with an "abandoned" or "interrupted" result, on this
                // thread while mutexForRegistration is held.
                jobManager.CancelRegistrationJob(jobs, serviceName);
                logger.Info("Cancelled service registration jobs number is {0}.", jobs.Count);

                returnToCancel = jobs.Count > 0;

                serviceImplementation = GetService(serviceName);
                if (!returnToCancel && (serviceImplementation == null || !serviceImplementation.IsRegistered))
                {
                    logger.Warning("Deregistering an unregistered service '{0}'.", serviceName);
                    return false;
                }

                // Clearing IsRegistered lets a later OpenService fetch the service again and a
                // later RegisterService take the not-registered path instead of the duplicate
                // checks.
                if (serviceImplementation != null) serviceImplementation.IsRegistered = false;

                foreach (var key in GetKeys(pendingConnectionMap, serviceName))
                {
                    pendingConnectionMap.Remove(key);
                }

                partialRegisteredServices.Remove(serviceName);

                // Ids are collected first and removed afterwards because the dictionary cannot be
                // changed while it is being enumerated.
                var serviceIds = new List<uint>();
                foreach (var entry in partialRegisteredServiceIds)
                {
                    if (entry.Value.SvcName.Equals(serviceName))
                    {
                        serviceIds.Add(entry.Key);
                    }
                }

                foreach (var serviceId in serviceIds)
                {
                    partialRegisteredServiceIds.Remove(serviceId);
                }

                // Frees every service id this name claimed, whatever parts claimed it, so another
                // registration may use those ids.
                RemoveFromServiceIdMap(serviceName);

                // Removing a pending entry before deregistering means a late response to that
                // request fails DeletePendingRegistrationRequest and is ignored by both response
                // handlers.
                foreach (var key in GetKeys(pendingRegistrationRequestMap, serviceName))
                {
                    if (pendingRegistrationRequestMap.TryGetValue(key, out var pendingRegRequestList))
                    {
                        pendingRegistrationRequestMap.Remove(key);
                        foreach (PendingRegistrationRequest pendingRegRequest in pendingRegRequestList.Values)
                        {
                            // serviceImplementation is replaced by the service carried in the
                            // request, and that object is what clearCb later receives.
                            serviceImplementation = pendingRegRequest.Service;
                            serviceManagerComm.DeregisterService(serviceImplementation,
                                serviceImplementation.ProviderIdentity, key.RegistrationParts,
                                pendingRegRequest.Connection);
                        }
                    }
                }

                // Deregistration may have removed the last in-flight request, so a waiting
                // failover callback is completed here.
                if (pendingRegistrationRequestMap.Count == 0 && failOverCallBack != null)
                {
                    failOverCallBack.onCompletion();
                    failOverCallBack = null;
                }
                
                var registrationChanged = false;
                // Remove hands back the confirmed connections grouped by registered parts. Each
                // connection gets a deregistration for exactly the parts that were registered on
                // it.
                if (servicePartRegistry.Remove(serviceName, out var connectionsMap))
                {
                    registrationChanged = true;
                    foreach (var registeredConnectionsEntry in connectionsMap)
                    {
                        var registeredParts = registeredConnectionsEntry.Key;
                        foreach (var ctx1 in registeredConnectionsEntry.Value)
                        {
                            serviceManagerComm.DeregisterService(serviceImplementation,
                                serviceImplementation.ProviderIdentity, registeredParts, ctx1);
                        }
                    }
                }

                // A ServiceDeregistered admin event is published only when a confirmed
                // registration was removed. Cancelling a pending job alone publishes nothing.
                if (registrationChanged)
                {
                    eventImpl = AdminEventsUtil.CreateServiceStatusEvent(GetAdminSchema(), Names.ServiceDeregistered,
                        new CorrelationID(),
                        svcNameStr, null);
                }
                returnFlag = returnToCancel || registrationChanged;
            }
            // Runs outside the lock. The argument may be null when only a job was cancelled for a
            // service that was never stored.
            clearCb(serviceImplementation);

            if (eventImpl != null)
            {
                logger.Verbose("Publishing event: {0}", eventImpl);

                eventPublisher.PublishEvent(eventImpl);
            }

            if (!returnFlag)
            {
                logger.Info("Deregister the service that is not registered nor in pending registration");
            }

            return returnFlag;
        }

        /// <summary>
        /// True only while the connection has answered PARTIAL_SUCCESS for this service and its
        /// final answer has not yet been handled.
        /// </summary>
        public bool PartialRegistered(ServiceName serviceName, ConnectionContext ctx)
        {
            lock (mutexForRegistration)
            {
                return partialRegisteredServices.TryGetValue(serviceName, out var pendingConnections) &&
                       pendingConnections.Contains(ctx);
            }
        }

        /// <summary>
        /// Returns the owning service name when the resolution id is partially registered on this
        /// connection, and null otherwise.
        /// </summary>
        public ServiceName PartialRegisteredName(uint serviceId, ConnectionContext ctx)
        {
            lock (mutexForRegistration)
            {
                return partialRegisteredServiceIds.TryGetValue(serviceId, out var serviceNameConnections) &&
                       serviceNameConnections.Connections.Find(ctx) != null
                    ? serviceNameConnections.SvcName
                    : null;
            }
        }

        /// <summary>
        /// Applies a user change of sub service codes to a registered service. It throws
        /// InvalidOperationException when the service is unknown or not registered. A missing
        /// subscriber resolution id only produces a warning before the update is sent.
        /// </summary>
        public void SendSubServiceCodeStatus(ServiceName serviceName, SubServiceCodeUpdate sscUpdate)
        {
            logger.Verbose("sendSubServiceCodeStatus for service {0}", serviceName);
            lock (mutexForRegistration)
            {
                var service = GetService(serviceName);
                if (service == null)
                {
                    logger.Warning("Cannot change SubServiceCode on service {0} which is not yet registered.",
                        serviceName);
                    throw new InvalidOperationException("SubServiceCode update on an unknown service " + serviceName);
                }
                if (!service.IsRegistered)
                {
                    logger.Warning("Cannot change SubServiceCode on service {0} which is not a publisher.",
                        serviceName);
                    throw new InvalidOperationException("SubServiceCode update on an unregistered service " +
                                                        serviceName);
                }
                if (!service.SubscriberResolutionServiceId.HasValue)
                {
                    logger.Warning("User specified sub service codes may not be applicable for service {0}"
                                   + " because the service may not support this feature. Reason: missing"
                                   + " subscriberResolutionServiceId", service.Name);
                }

                SendSubServiceCodeStatusAndUpdateService(sscUpdate, service);
            }
        }

        /// <summary>
        /// Fetches the admin schema through AdminEventsUtil on every call. Every admin event in
        /// this class is built against it.
        /// </summary>
        private static SchemaImpl GetAdminSchema()
        {
            return AdminEventsUtil.AdminServiceDefinition().Schema();
        }

        /// <summary>
        /// Two modes. When the PartsAll bit is set, the parts become every part the service
        /// supports, the PartsAll bit is cleared and the result is written back. Otherwise the
        /// explicit parts are checked, and false is returned if any of them is unsupported; the
        /// options are left unchanged. For example, PartsAll on a service with a service id, 2
        /// event definitions, 3 operations and no resolution ids yields Publishing | Operations.
        /// The return value is true only when at least one concrete part remains.
        /// </summary>
        private static bool SetupServiceRegistrationOptions(ServiceRegistrationOptionsImpl registrationOptions,
            ServiceImpl service)
        {
            var registrationParts = registrationOptions.PartsToRegister;
            if ((registrationParts & RegistrationPartsValues.PartsAll) != 0)
            {
                // Publishing is added automatically only when the service has both a service id
                // and at least one event definition. The explicit check below requires only the
                // service id.
                if (service.HasServiceId() && service.NumEventDefinitions > 0)
                {
                    registrationParts |= RegistrationPartsValues.Publishing;
                }
                    
                if (service.NumOperations > 0)
                {
                    registrationParts  |= RegistrationPartsValues.Operations;
                }
                // In PartsAll mode, the resolution parts are added only for a local publisher. The
                // explicit checks below look only at whether the resolution ids exist.
                if (service.SubscriberResolutionServiceId.HasValue &&
                    service.PublisherType == PublisherType.LocalPublisher)
                {
                    registrationParts |= RegistrationPartsValues.Subscribing;
                }

                if (service.PublisherResolutionServiceId.HasValue &&
                    service.PublisherType == PublisherType.LocalPublisher)
                {
                    registrationParts |= RegistrationPartsValues.Publishresolution;
                }

                // Clearing PartsAll leaves only concrete bits. These bits form the NameOptionPair
                // keys used by every registration map, so the same parts always produce the same
                // key.
                registrationParts &= ~RegistrationPartsValues.PartsAll;
                registrationOptions.PartsToRegister = registrationParts;
            }
            else
            {
                if ((registrationParts & RegistrationPartsValues.Publishing) != 0 && !service.HasServiceId())
                {
                    return false;
                }

                if (service.NumOperations == 0 && (registrationParts & RegistrationPartsValues.Operations) != 0)
                {
                    return false;
                }

                if ((registrationParts & RegistrationPartsValues.Subscribing) != 0)
                {
                    if (!service.SubscriberResolutionServiceId.HasValue)
                    {
                        return false;
                    }
                }

                if ((registrationParts & RegistrationPartsValues.Publishresolution) != 0)
                {
                    if (!service.PublisherResolutionServiceId.HasValue)
                    {
                        return false;
                    }
                }
            }

            // A PartsAll request on a service that supports nothing yields 0 here and is rejected
            // as invalid.
            return registrationOptions.PartsToRegister != 0;
        }

        /// <summary>
        /// Builds options with the update applied and diffs them against the service's current
        /// options. When no code becomes active or inactive, nothing is stored or sent. Otherwise
        /// the service keeps the new options and the diff goes to every connection registered for
        /// the previous parts. Both callers hold mutexForRegistration.
        /// </summary>
        private void SendSubServiceCodeStatusAndUpdateService(SubServiceCodeUpdate update, ServiceImpl service)
        {
            var userOptions = service.GetRegistrationOptionsCopy();
            userOptions.ApplyChanges(update);
            var prevRegOptions = service.GetRegistrationOptionsCopy();
            var sscUpdate = prevRegOptions.ComputeServiceCodeDiff(userOptions);
            if (sscUpdate.GetActiveCodes().Count == 0
                && sscUpdate.GetInactiveCodes().Count == 0)
            {
                return;
            }
            service.UpdateRegistrationOptions(userOptions);
            // The lookup uses the previous parts, the parts the connections were actually
            // registered with.
            servicePartRegistry.GetAllServiceConnections(service.ServiceName, prevRegOptions.PartsToRegister, out var connections);
            
            foreach (var ctx in connections)
            {
                serviceManagerComm.sendSubServiceCodeStatus(
                    service.GetServiceId(), sscUpdate, ctx);
            }
        }

        /// <summary>
        /// Creates and returns a ServiceAvailabilityInfoEvent populated with
        /// serviceName and serverAddresses for each ctx in contexts.
        /// </summary>
        private EventImpl CreateServiceAvailabilityInfo(ServiceName serviceName, IEnumerable<ConnectionContext> contexts)
        {
            var serverAddressList = new List<string>();
            foreach (var ctx in contexts)
            {
                var serverAddress = platformProxy.GetServerAddress(ctx);
                // One endpoint string is produced per connection, in the order the contexts are
                // enumerated.
                serverAddressList.Add(serverAddress.ToEndpointString());
            }

            return messageFactory.CreateServiceAvailabilityInfoMessage(GetAdminSchema(), serviceName, serverAddressList);
        }

        /// <summary>
        /// Registers already-confirmed parts on one new connection. The request uses the service's
        /// current stored options narrowed to regParts. The response goes to
        /// RegisterServiceCompleteAlreadyRegisteredCb. A nonzero send result is not checked, so
        /// nothing is recorded as pending in that case.
        /// </summary>
        private void SendRegistrationRequestAlreadyRegistered(ServiceImpl service, int regParts, ConnectionContext ctx)
        {
            var svcName = service.ServiceName;

            var requestId = GetNextRequestId();
            var regOptions = service.GetRegistrationOptionsCopy();
            regOptions.PartsToRegister = regParts;

            SendRegisterationRequestImpl(requestId, svcName, service, service.ProviderIdentity, regOptions,
                (commResult, detailedResult, pParts, guid) => RegisterServiceCompleteAlreadyRegisteredCb(commResult,
                    detailedResult,
                    pParts, requestId, regOptions, service, regParts, ctx, guid), ctx);
        }

        /// <summary>
        /// Finishes an open job. It drops the correlation entry, publishes ServiceOpened or
        /// ServiceOpenFailure unless the service is the cluster or admin service, stores a newly
        /// opened service, and finally invokes the caller's completion callback with the result.
        /// </summary>
        private void OpenServiceCb(ServiceName serviceName, DetailedResult result, ServiceImpl service,
            CorrelationID correlationId, ServiceOperationCompletionCallback resultCallback, [CanBeNull] RequestGuid guid)
        {
            logger.Verbose("In {0} with requestId '{1}'.", "OpenServiceCb", guid);
            lock (mutexForCidMap)
            {
                cidJobMap.Remove(correlationId);
            }

            var isClusterService = serviceName.Equals(ClusterService);

            EventImpl eventImpl = null;
            if (result.isFailure())
            {
                if (!isClusterService)
                {
                    eventImpl =
                        AdminEventsUtil.CreateServiceStatusEvent(GetAdminSchema(), Names.ServiceOpenFailure, result.source(),
                            result.resultCode(), result.category(), result.resultText(), result.subcategory(),
                            correlationId, serviceName.ToString(), guid);
                }
                else
                {
                    logger.Warning("Cluster service has failed to be opened with RequestId {0}.", guid);
                }

            }
            else
            {
                // When a service with this name is already stored, the stored one is kept; the
                // callback still receives the service object it was given.
                if (GetService(serviceName) == null)
                {
                    serviceCodeUpdateFn?.Invoke(service);
                    lock(servicesMap)
                    {
                        servicesMap[serviceName] = service;
                    }
                }

                if (!isClusterService)
                {
                    eventImpl = AdminEventsUtil.CreateServiceStatusEvent(GetAdminSchema(), Names.ServiceOpened,
                        correlationId,
                        serviceName.ToString(), guid);
                }
                else
                {
                    logger.Info("Cluster service has been successfully opened with requestId {0}.", guid);
                }
            }

            if (eventImpl != null && !serviceName.Equals(AdminService.ServiceName))
            {
                logger.Verbose("Publishing event: {0}", eventImpl);

                eventPublisher.PublishEvent(eventImpl);
            }

            if (resultCallback != null)
            {
                resultCallback(result, service);
            }
        }

        /// <summary>
        /// Tries queued connections one at a time. Each one is removed from the queue whether or
        /// not the send works, and the loop stops at the first connection where the comm layer
        /// returns 0. Connections left in the queue are handled once the response arrives. If the
        /// queue is empty from the start, or every send fails, the warning is logged; nothing
        /// further happens until ConnectionActive adds a connection.
        /// </summary>
        private void SendNextRegistrationRequest(ServiceImpl service, AbstractIdentity providerIdentity,
            ServiceRegistrationOptionsImpl options, ServiceOperationCallback resultCallback)
        {
            var serviceName = service.ServiceName;
            var pair = new NameOptionPair(serviceName, options.PartsToRegister);
            // The pair is gone after DeregisterService or after a failed registration, and then
            // there is nothing to send.
            if (!pendingConnectionMap.ContainsKey(pair))
            {
                return;
            }

            var queue = pendingConnectionMap[pair].Connections;

            const int SOMETHINGISPENDING = 1;
            var mayPending = SOMETHINGISPENDING;

            while (mayPending != 0 && queue.Count > 0)
            {
                var requestId = GetNextRequestId();
                var ctx = queue.First.Value;
                queue.RemoveFirst();

                mayPending = SendRegisterationRequestImpl(requestId, serviceName, service, providerIdentity, options,
                    (commResult, detailedResult, regParts, guid) => HandleRegistrationResponse(commResult,
                        detailedResult,
                        regParts, requestId, serviceName, service, providerIdentity, options, ctx, resultCallback, guid), ctx);
            }

            if (mayPending != 0)
            {
                logger.Warning("Could not send Registration Request over any connection");
            }
        }

        /// <summary>
        /// Handles the answer to a first-time registration request. PARTIAL_SUCCESS only records
        /// the connection, and the request stays pending. Answers to requests already removed are
        /// ignored. The first definitive answer for a pair, success or failure, other than
        /// FAILED_TO_SEND, sets returnNow and is reported to the caller. Later answers only adjust
        /// connection state. Callbacks and events run after the lock is released.
        /// </summary>
        private void HandleRegistrationResponse(ServiceManagerComm_Type.ResultTypes commResult, DetailedResult result,
            int registeredParts, int requestId, ServiceName serviceName, ServiceImpl service,
            AbstractIdentity providerIdentity, ServiceRegistrationOptionsImpl options,
            ConnectionContext ctx, ServiceOperationCallback resultCallback, [CanBeNull] RequestGuid guid)
        {
            logger.Verbose("In {0} with requestId {1}.", "HandleRegistrationResponse", guid);
            var returnNow = false;
            EventImpl eventImpl = null;
            lock (mutexForRegistration)
            {
                var pair = new NameOptionPair(serviceName, options.PartsToRegister);
                if (commResult == ServiceManagerComm_Type.ResultTypes.PARTIAL_SUCCESS)
                {
                    if (HasPendingRegistrationRequest(pair, requestId))
                    {
                        AddPartialRegisterConnection(service, registeredParts, ctx);
                    }

                    return;
                }

                // Deleting the pending entry also checks whether the request was cancelled.
                // DeregisterService clears these entries, and a false result marks the response as
                // stale.
                if (!DeletePendingRegistrationRequest(pair, requestId))
                {
                    logger.Info("Ignore response on cancelled registration {0} with requestId {1}.", requestId, guid);
                    return;
                }

                // Example with connections A and B: A answers SUCCESS while the pair is not in the
                // registry, so returnNow becomes true and the caller is told. B answers SUCCESS
                // after A is recorded, so returnNow stays false. A FAILED_TO_SEND never sets
                // returnNow.
                if (!servicePartRegistry.Contains(pair) && commResult != ServiceManagerComm_Type.ResultTypes.FAILED_TO_SEND)
                {
                    if (commResult != ServiceManagerComm_Type.ResultTypes.SUCCESS)
                    {
                        logger.Error("Service registration failed for {0} with DetailedResult = {1} on connection {2}" +
                                     " with requestId {3}.", serviceName, result, ctx, guid);
                    }

                    returnNow = true;
                }

                // The connection's answer is final, so any partial state recorded for it is
                // removed.
                RemovePartialRegisterConnection(serviceName, ctx);

                if (commResult != ServiceManagerComm_Type.ResultTypes.SUCCESS 
                    && commResult != ServiceManagerComm_Type.ResultTypes.FAILED_TO_SEND)
                {
                    logger.Verbose("Erasing serviceName {0} from pendingRegistration map. Registration failed" +
                                   " with result code {1}. Result: {2}. RequestId: {3}.", serviceName, commResult, result, guid);

                    // A hard failure drops every connection still queued. When this was the first
                    // answer, the ids claimed in ResolutionServiceOpenToRegisterCb are freed as
                    // well.
                    pendingConnectionMap.Remove(pair);

                    if (returnNow)
                    {
                        RemoveFromServiceIdMap(service, options.PartsToRegister);
                    }
                }
                else if (commResult == ServiceManagerComm_Type.ResultTypes.SUCCESS)
                {
                    // r receives the connections registered for the pair after this one is added,
                    // and it feeds the availability event below.
                    servicePartRegistry.AddConnectionContext(pair, ctx, out var r);

                    if (returnNow)
                    {
                        // The new options are merged into the service only on the first success,
                        // so later connections do not merge them again.
                        service.MergeRegistrationOptions(options);
                    }

                    if (options.HasPublishingPart)
                    {
                        eventImpl = CreateServiceAvailabilityInfo(serviceName, r);
                    }
                    // Once one connection succeeded, all queued connections are tried at once and
                    // the pair leaves pendingConnectionMap.
                    SendAllRemainingRegistrationRequest(serviceName, service, providerIdentity, options,
                        resultCallback);
                }
                else
                {
                    // FAILED_TO_SEND: the request never reached the server, so the next queued
                    // connection is tried.
                    SendNextRegistrationRequest(service, providerIdentity, options, resultCallback);
                }
            } // end of lock

            if (returnNow)
            {
                // This is the job's completion callback from RegisterServiceImpl. Calling it
                // finishes the register job and lets the next job in its queue start.
                resultCallback(result, service, guid);
            }

            if (eventImpl != null)
            {
                logger.Debug("Publishing event: {0}", eventImpl);
                eventPublisher.PublishEvent(eventImpl);
            }

            registrationAnnouncementCb?.Invoke(result, service, ctx, guid);
        }

        /// <summary>
        /// Sends the registration to every connection still queued, without stopping on a failed
        /// send. It then removes the pair, after which ConnectionActive serves the pair through the
        /// already-registered loop. A failed send records no pending entry and gets no retry.
        /// </summary>
        private void SendAllRemainingRegistrationRequest(ServiceName serviceName, ServiceImpl service,
            AbstractIdentity providerIdentity, ServiceRegistrationOptionsImpl options,
            ServiceOperationCallback resultCallback)
        {
            var pair = new NameOptionPair(serviceName, options.PartsToRegister);

            if (!pendingConnectionMap.ContainsKey(pair))
            {
                return;
            }

            var queue = pendingConnectionMap[pair].Connections;
            while (queue.Count > 0)
            {
                var requestId = GetNextRequestId();
                var ctx = queue.First.Value;
                queue.RemoveFirst();

                SendRegisterationRequestImpl(requestId, serviceName, service, providerIdentity, options,
                    (commResult, detailedResult, regParts, guid) => HandleRegistrationResponse(commResult,
                        detailedResult,
                        regParts, requestId, serviceName, service, providerIdentity, options, ctx, resultCallback, guid), ctx);
            }

            pendingConnectionMap.Remove(pair);
        }

        /// <summary>
        /// The job id doubles as the metadata request id; GetObjectImpl passes it as such.
        /// </summary>
        private void CancelOpenServiceJob(int jobId)
        {
            metadataManager.CancelRequest(jobId);
        }

        /// <summary>
        /// Turns a metadata result into a service object. On success it reuses the service already
        /// stored under the name, or builds a new one carrying the catalog id. On failure the
        /// service is null. Nothing is stored here; OpenServiceCb or RegisterServiceCompleteCb does
        /// the storing.
        /// </summary>
        private void CompleteOpenService(DetailedResult result,
            ServiceDefinition svcDefinition, ServiceDefinitionId svcDefinitionId, uint? serviceCatalogId, string serviceName,
            ServiceOperationCallback resultCallback, [CanBeNull] RequestGuid guid)
        {
            ServiceImpl service = null;
            if (!result.isFailure())
            {
                var existingService = GetService(serviceName);
                if (existingService == null)
                {
                    service = new ServiceImpl(serviceName, svcDefinition, svcDefinitionId.svcDefinitionVersion());
                    service.ServiceCatalogId = serviceCatalogId;
                    logger.Verbose("opened: {0}, requestId {1}.", svcDefinitionId, guid);
                }
                else
                {
                    logger.Verbose("Use already opened service: {0}, RequestId: {1}", serviceName, guid);
                    service = existingService;
                }
            }

            resultCallback(result, service, guid);
        }

        /// <summary>
        /// The request id given is the job id, which lets CancelOpenServiceJob cancel the same
        /// request.
        /// </summary>
        private void GetObjectImpl(int requestId, ServiceName serviceName, ServiceOperationCallback serviceOperationCallback)
        {
            logger.Verbose("In {0}", "GetObjectImpl");
            metadataManager.RequestMetadata(serviceName.ToString(), requestId, new MetadataManagerCallbackCompletion(serviceOperationCallback, this));
        }

        /// <summary>
        /// Refuses with result code 1 when the service is currently registered. Otherwise it always
        /// asks the metadata manager, even for a stored but unregistered service;
        /// CompleteOpenService then hands back the stored object. Registration also uses this
        /// method to open resolution services.
        /// </summary>
        private void OpenServiceImpl(int jobId, ServiceName serviceName,
            ServiceOperationCallback resultCallback)
        {
            logger.Verbose("In {0}", "OpenServiceImpl");
            logger.Verbose("Requested to open service: {0}", serviceName);

            var current = GetService(serviceName);

            if (current != null && current.IsRegistered)
            {
                var message = $"Service {serviceName} has already been opened for publishing";
                resultCallback(new DetailedResult(1, message, DefaultSource), current, null);
            }
            else
            {
                GetObjectImpl(jobId, serviceName, resultCallback);
            }
        }

        /// <summary>
        /// Outcome of comparing a repeat registration by the same provider with what is already
        /// registered. Disjoint: no parts in common. Subset: every requested part is already
        /// registered with the same settings. SubsetSubserviceChange: the same, except for the
        /// active sub service code ranges. Invalid: partial overlap or conflicting settings.
        /// </summary>
        private enum OptionResult
        {
            Disjoint,
            Subset,
            SubsetSubserviceChange,
            Invalid
        }

        /// <summary>
        /// Expands or validates the new options first; for PartsAll this rewrites them in place.
        /// Example: current Publishing | Operations with new Operations gives overlap Operations,
        /// equal to the request, so the result is Subset if the priorities match. New Operations |
        /// Subscribing gives the same overlap, which is not equal to the request, so the result is
        /// Invalid.
        /// </summary>
        OptionResult CheckDuplicatedRegistration(ServiceRegistrationOptionsImpl options, ServiceImpl service)
        {
            lock (mutexForRegistration)
            {
                if (!SetupServiceRegistrationOptions(options, service))
                {
                    return OptionResult.Invalid;
                }

                var currentOptions = service.GetRegistrationOptionsCopy();
                var overlapparts = options.PartsToRegister & currentOptions.PartsToRegister;

                if (overlapparts == 0)
                {
                    return OptionResult.Disjoint;
                }

                if (overlapparts != options.PartsToRegister)
                {
                    return OptionResult.Invalid;
                }

                if (options.HasOperationsPart && currentOptions.HasOperationsPart)
                {
                    if (options.OperationsPriority != currentOptions.OperationsPriority)
                    {
                        return OptionResult.Invalid;
                    }
                }

                if (options.HasPublishingPart && currentOptions.HasPublishingPart)
                {
                    // Priority and group id must both match. A registration in another group or at
                    // another priority cannot be treated as the same one.
                    if ((currentOptions.GroupId != options.GroupId) ||
                        (currentOptions.PublishingPriority != options.PublishingPriority))
                    { // Both Publishing (and Subscribing) options' priority and groupId need to match.
                        return OptionResult.Invalid;
                    }

                    if (!currentOptions.ActiveSubServiceCodeRanges().Equals(
                        options.ActiveSubServiceCodeRanges()))
                    {
                        return OptionResult.SubsetSubserviceChange;
                    }
                }

                return OptionResult.Subset;
            }
        }

        /// <summary>
        /// Start function of a register job, with three paths. A registered service goes through
        /// duplicate handling. A stored but unregistered service goes straight to the register
        /// step. An unknown service fetches metadata first, may open its resolution service, and
        /// then reaches the register step. Every path must end in jobCompleteCb, or the job's queue
        /// never advances.
        /// </summary>
        private void RegisterServiceImpl(ServiceManagerJob job, ServiceName serviceName, AbstractIdentity providerIdentity,
            CorrelationID correlationId, ServiceRegistrationOptionsImpl registrationOptions,
            ServiceOperationCallback jobCompleteCb)
        {
            logger.Verbose("In {0}", "RegisterServiceImpl");

            var currentEntry = GetService(serviceName);

            if (currentEntry != null)
            {
                if (currentEntry.IsRegistered)
                {
                    // Only the same provider identity, as compared by ==, may extend or repeat an
                    // existing registration; any other provider is refused below.
                    var duplicated = currentEntry.ProviderIdentity == providerIdentity;

                    if (duplicated)
                    {
                        var status = CheckDuplicatedRegistration(registrationOptions, currentEntry);

                        switch (status)
                        {
                            case OptionResult.Subset:
                                jobCompleteCb(DetailedResult.SUCCESS, currentEntry, null);
                                break;
                            case OptionResult.Invalid:
                                // An invalid overlap falls through to the "already been
                                // registered" failure below.
                                duplicated = false;
                                break;

                            case OptionResult.SubsetSubserviceChange:
                                // The sub service code update touches servicePartRegistry and the
                                // service's options, which are guarded by mutexForRegistration.
                                lock (mutexForRegistration)
                                {
                                    SendSubServiceCodeStatusAndUpdateService(
                                        registrationOptions.AsSubServiceCodeUpdate(), currentEntry);
                                }
                                    
                                jobCompleteCb(DetailedResult.SUCCESS, currentEntry, null);
                                break;
                            case OptionResult.Disjoint:
                                // New parts only: the existing service object goes straight to
                                // validation, id claiming and sending.
                                ResolutionServiceOpenToRegisterCb(DetailedResult.SUCCESS, currentEntry, job,
                                    serviceName, providerIdentity, correlationId, registrationOptions, jobCompleteCb, null);
                                break;
                        }
                    }

                    if (!duplicated)
                    {
                        var r = $"A part of service {serviceName} has already been registered";
                        jobCompleteCb(new DetailedResult(1, r, DefaultSource), currentEntry, null);
                    }
                }
                else
                {
                    ResolutionServiceOpenToRegisterCb(DetailedResult.SUCCESS, currentEntry, job, serviceName, providerIdentity,
                        correlationId, registrationOptions, jobCompleteCb, null);
                }
            }
            else
            {
                // The metadata request uses the job id, so cancelling the running job reaches this
                // request through the job's terminated checks.
                ServiceOperationCallback callback = (result, serviceObj, requestGuid) =>
                    OpenToResolutionOpenCb(result, serviceObj, job, serviceName, providerIdentity, correlationId,
                        registrationOptions, jobCompleteCb, requestGuid);
                GetObjectImpl(job.JobId, serviceName, callback);
            }
        }

        /// <summary>
        /// First step after metadata arrives. Terminated jobs stop here. If the service names a
        /// resolution service different from itself, that service is opened first and the flow
        /// continues in ResolutionServiceOpenedCb. Otherwise it moves to the register step with the
        /// open result.
        /// </summary>
        private void OpenToResolutionOpenCb(DetailedResult result, ServiceImpl service, ServiceManagerJob job,
            ServiceName serviceName, AbstractIdentity providerIdentity, CorrelationID correlationId,
            ServiceRegistrationOptionsImpl registrationOptions, ServiceOperationCallback jobCompleteCb, [CanBeNull] RequestGuid guid)
        {
            logger.Verbose("In {0} with requestId {1}.", "OpenToResolutionOpenCb", guid);

            if (job.IsTerminated())
            {
                return;
            }

            if (!result.isFailure() &&
                service.HasResolutionService() &&
                !serviceName.Equals(service.ResolutionServiceName))
            {
                // OpenServiceImpl fails with code 1 if the resolution service is itself
                // registered, and that failure then fails this registration.
                OpenServiceImpl(job.JobId, new ServiceName(service.ResolutionServiceName),
                    (res, resolutionService, requestGuid) => ResolutionServiceOpenedCb(res, service,
                        resolutionService,
                        job, serviceName, providerIdentity, correlationId, registrationOptions, jobCompleteCb, requestGuid));

                return;
            }

            ResolutionServiceOpenToRegisterCb(result, service, job, serviceName, providerIdentity,
                correlationId, registrationOptions, jobCompleteCb, guid);
        }

        /// <summary>
        /// Stores an opened resolution service under its own name, replacing any entry already
        /// stored, and continues to the register step. A failed open is passed on, so the
        /// registration job completes with that failure.
        /// </summary>
        private void ResolutionServiceOpenedCb(DetailedResult result, ServiceImpl service, ServiceImpl resolutionService,
            ServiceManagerJob job, ServiceName serviceName, AbstractIdentity identity, CorrelationID correlationId,
            ServiceRegistrationOptionsImpl registrationOptions, ServiceOperationCallback resultCallback, [CanBeNull] RequestGuid guid)
        {
            logger.Verbose("In {0} with requestId {1}.", "ResolutionServiceOpenedCb", guid);

            if (!result.isFailure())
            {
                serviceCodeUpdateFn?.Invoke(resolutionService);
                var resolutionSvcName = new ServiceName(service.ResolutionServiceName);
                lock(servicesMap)
                {
                    servicesMap[resolutionSvcName] = resolutionService;
                }
            }

            ResolutionServiceOpenToRegisterCb(result, service, job, serviceName, identity, correlationId,
                registrationOptions, resultCallback, guid);
        }

        /// <summary>
        /// All-or-nothing claim. Ids for the requested parts are collected, false is returned at
        /// the first id already in the map, and entries are written only when every id is free.
        /// Example: Publishing | Operations with service id 100 and operations 101 and 102 checks
        /// 100, 101 and 102. If 101 is taken, the map is left unchanged.
        /// </summary>
        private bool AddIntoServiceIdMap(ServiceImpl service, int partsToRegister)
        {
            lock(serviceIdRegistrationMap)
            {
                var newIds = new List<uint>();

                if ((partsToRegister & RegistrationPartsValues.Publishing) != 0)
                {
                    var serviceId = service.GetServiceId();

                    if (serviceIdRegistrationMap.ContainsKey(serviceId))
                    {
                        return false;
                    }

                    newIds.Add(serviceId);
                }

                if ((partsToRegister & RegistrationPartsValues.Operations) != 0)
                {
                    for (int i = 0; i < service.NumOperations; i++)
                    {
                        var id = ((OperationImpl) service.GetOperation(i)).ServiceId();
                        if (serviceIdRegistrationMap.ContainsKey(id))
                        {
                            return false;
                        }

                        newIds.Add(id);
                    }
                }

                if ((partsToRegister & RegistrationPartsValues.Subscribing) != 0)
                {
                    // .Value requires the id to exist; SetupServiceRegistrationOptions has already
                    // checked this for the Subscribing part.
                    var id = service.SubscriberResolutionServiceId.Value;
                    if (serviceIdRegistrationMap.ContainsKey(id))
                    {
                        return false;
                    }

                    newIds.Add(id);
                }

                if ((partsToRegister & RegistrationPartsValues.Publishresolution) != 0)
                {
                    var id = service.PublisherResolutionServiceId.Value;
                    if (serviceIdRegistrationMap.ContainsKey(id))
                    {
                        return false;
                    }

                    newIds.Add(id);
                }

                foreach (var id in newIds)
                {
                    serviceIdRegistrationMap[id] = service.ServiceName;
                }

                return true;
            }
        }

        /// <summary>
        /// Reverses AddIntoServiceIdMap for the given parts. Used when the first answer to a
        /// registration is a failure, and when authorization of a contributor fails.
        /// </summary>
        private void RemoveFromServiceIdMap(ServiceImpl service, int partsToRegister)
        {
            lock(serviceIdRegistrationMap)
            {
                if ((partsToRegister & RegistrationPartsValues.Publishing) != 0)
                {
                    serviceIdRegistrationMap.Remove(service.GetServiceId());
                }

                if ((partsToRegister & RegistrationPartsValues.Operations) != 0)
                {
                    for (int i = 0; i < service.NumOperations; i++)
                    {
                        serviceIdRegistrationMap.Remove(((OperationImpl) service.GetOperation(i)).ServiceId());
                    }
                }

                if ((partsToRegister & RegistrationPartsValues.Subscribing) != 0)
                {
                    serviceIdRegistrationMap.Remove(service.SubscriberResolutionServiceId.Value);
                }

                if ((partsToRegister & RegistrationPartsValues.Publishresolution) != 0)
                {
                    serviceIdRegistrationMap.Remove(service.PublisherResolutionServiceId.Value);
                }
            }
        }

        /// <summary>
        /// Removes every id whose owner is this name, whatever parts claimed it. Keys are collected
        /// first because the map cannot change during enumeration.
        /// </summary>
        private void RemoveFromServiceIdMap(ServiceName serviceName)
        {
            var serviceIds = new List<uint>();
            lock (serviceIdRegistrationMap)
            {
                foreach (var entry in serviceIdRegistrationMap)
                {
                    if (entry.Value.Equals(serviceName))
                    {
                        serviceIds.Add(entry.Key);
                    }
                }

                foreach (var serviceId in serviceIds)
                {
                    serviceIdRegistrationMap.Remove(serviceId);
                }
            }
        }

        /// <summary>
        /// Final register step. It reports a failure result as is, validates the parts, claims the
        /// ids, and records the provider. Ordinary services then send network requests, and their
        /// job finishes only when HandleRegistrationResponse reports the first definitive answer.
        /// Request/response contributors register locally after an authorization check on every
        /// operation id.
        /// </summary>
        private void ResolutionServiceOpenToRegisterCb(DetailedResult result, ServiceImpl service, ServiceManagerJob job,
            ServiceName serviceName, AbstractIdentity identity, CorrelationID correlationId,
            ServiceRegistrationOptionsImpl registrationOptions, ServiceOperationCallback jobCompleteCb,
            [CanBeNull] RequestGuid guid)
        {
            logger.Verbose("In {0} with requestId {1}.", "ResolutionServiceOpenToRegisterCb", guid);

            // Terminate when terminated.
            if (job.IsTerminated()) return;

            if (result.isFailure())
            {
                jobCompleteCb(result, service, guid);
                return;
            }

            if (!SetupServiceRegistrationOptions(registrationOptions, service))
            {
                logger.Info("Service registration failed due to invalid service or registration parts." +
                    " RequestId {0}.", guid);
                // Result code -1 with category BAD_ARGS is used both for unsupported parts and for
                // ids already claimed.
                jobCompleteCb(new DetailedResult(-1, "Invalid service",
                      DefaultSource, "BAD_ARGS", String.Empty), service, null);
                return;
            }
            if (!AddIntoServiceIdMap(service, registrationOptions.PartsToRegister))
            {
                logger.Info("Service registration failed because some service codes are already registered." +
                    " RequestId {0}.", guid);
                jobCompleteCb(new DetailedResult(-1, "Invalid service",
                      DefaultSource, "BAD_ARGS", String.Empty), service, null);
                return;
            }

            // The identity must be set before sending, because ConnectionActive orders connections
            // and sends requests using service.ProviderIdentity.
            service.ProviderIdentity = identity;

            if (service.PublisherType != PublisherType.RequestResponseContributor)
            {
                lock (mutexForRegistration)
                {
                    // The job may have been cancelled while this step ran outside the lock, for
                    // example by DeregisterService, so termination is checked again before
                    // anything is queued for sending.
                    if (job.IsTerminated())
                    {
                        return;
                    }

                    SendRegistrationRequest(service, identity, registrationOptions, jobCompleteCb);
                    return;
                }
            }

            // Checking authorization for response contribution.
            var unAuthorized = new HashSet<uint>();
            foreach (var id in service.GetOperationServiceIds())
            {
                // Each unauthorized operation id is collected once, even if several operations
                // share it.
                if (!identity.IsAuthorizedToProvide(id) && !unAuthorized.Contains(id))
                {
                    unAuthorized.Add(id);
                }
            }

            if (unAuthorized.Count > 0)
            {
                // Produces text such as "Contribution Register Failure. Service Ids: 5, 7 not
                // authorized.", which becomes the failure result text.
                var output = new StringBuilder();
                output.Append("Contribution Register Failure. Service Ids: ");
                output.Append(string.Join(", ", unAuthorized));
                output.Append(" not authorized.");
                logger.Info("{0} -- RequestId {1}.", output, guid);

                // The ids were claimed a few lines earlier, so they are released before the
                // failure is reported.
                RemoveFromServiceIdMap(service, registrationOptions.PartsToRegister);
                jobCompleteCb(new DetailedResult(-1, output.ToString(),
                        DefaultSource, AdminCatNotAuthorized, null), service, null);
                return;
            }

            // Contributors send no request. Their options are merged and success is reported at
            // once, which completes the job.
            service.MergeRegistrationOptions(registrationOptions);
            jobCompleteCb(result, service, guid);
        }

        /// <summary>
        /// Records a PARTIAL_SUCCESS answer. The connection is always added to the service's set.
        /// It is indexed by resolution id only when Subscribing or Publishresolution was
        /// registered. When both were registered, the publisher resolution id wins because it is
        /// assigned last. A resolution id of 0 is treated as none.
        /// </summary>
        private void AddPartialRegisterConnection(ServiceImpl service, int registeredParts, ConnectionContext ctx)
        {
            ServiceName serviceName = service.ServiceName;
            partialRegisteredServices.AddToSet(serviceName, ctx);
            uint resolutionServiceId = 0;
            if ((registeredParts & RegistrationPartsValues.Subscribing)!=0)
            {
                resolutionServiceId = service.SubscriberResolutionServiceId.Value;
            }

            if ((registeredParts & RegistrationPartsValues.Publishresolution)!=0)
            {
                resolutionServiceId = service.PublisherResolutionServiceId.Value;
            }

            if (resolutionServiceId != 0)
            {
                if (!partialRegisteredServiceIds.TryGetValue(resolutionServiceId,
                    out ServiceNameConnections serviceNameConnections))
                {
                    serviceNameConnections = new ServiceNameConnections(serviceName);
                    partialRegisteredServiceIds.Add(resolutionServiceId, serviceNameConnections);
                }
                serviceNameConnections.Connections.AddLast(ctx);
            }
        }

        /// <summary>
        /// Clears partial state for one connection once its final answer arrives. Resolution ids
        /// left with no connections are dropped, and the keys are removed after the scan so the
        /// dictionary is not changed while it is enumerated.
        /// </summary>
        private void RemovePartialRegisterConnection(ServiceName serviceName, ConnectionContext ctx)
        {
            partialRegisteredServices.RemoveFromSet(serviceName, ctx, true);

            List<uint> pendingServiceIds = new List<uint>();
            foreach (var entry in partialRegisteredServiceIds)
            {
                var serviceNameConnections = entry.Value;
                if (serviceNameConnections.SvcName.Equals(serviceName))
                {
                    serviceNameConnections.Connections.Remove(ctx);
                    if (serviceNameConnections.Connections.Count == 0)
                    {
                        pendingServiceIds.Add(entry.Key);
                    }
                }
            }

            foreach (uint serviceId in pendingServiceIds)
            {
                partialRegisteredServiceIds.Remove(serviceId);
            }
        }

        private int GetNextJobId()
        {
            return  Interlocked.Increment(ref jobIdGenerator);
        }

        private int GetNextRequestId()
        {
            return Interlocked.Increment(ref requestIdGenerator);
        }

        /// <summary>
        /// Completion callback of a register job. On success it marks the service registered,
        /// stores it if the name is new, and publishes ServiceRegistered. On failure, including
        /// abandoned or interrupted jobs, it publishes ServiceRegisterFailure with the failure
        /// details. The caller's completion callback runs last.
        /// </summary>
        private void RegisterServiceCompleteCb(DetailedResult result, ServiceImpl service, ServiceName serviceName,
            CorrelationID correlationId, ServiceOperationCompletionCallback resultCallback, [CanBeNull] RequestGuid guid)
        {
            logger.Verbose("In {0} with requestId {1}.", "RegisterServiceCompleteCb", guid);
            EventImpl eventImpl = null;
            if (!result.isFailure())
            {
                service.IsRegistered = true;
                if (GetService(serviceName) == null)
                {
                    serviceCodeUpdateFn?.Invoke(service);
                    lock(servicesMap)
                    {
                        servicesMap[serviceName] = service;
                    }
                }

                eventImpl = AdminEventsUtil.CreateServiceStatusEvent(GetAdminSchema(), Names.ServiceRegistered,
                    correlationId,
                    serviceName.ToString(), guid);
            }
            else
            {
                eventImpl = AdminEventsUtil.CreateServiceStatusEvent(GetAdminSchema(), Names.ServiceRegisterFailure,
                    result.source(),
                    result.resultCode(), result.category(), result.resultText(), result.subcategory(),
                    correlationId, serviceName.ToString(), guid);
            }

            if (eventImpl != null)
            {
                logger.Verbose("Publishing event: {0}", eventImpl);

                eventPublisher.PublishEvent(eventImpl);
            }

            if (resultCallback != null)
            {
                resultCallback(result, service);
            }
        }

        /// <summary>
        /// Called when an already-registered service gains a connection. It compares the options
        /// the request was sent with against the service's current options. When their active sub
        /// service code ranges differ and the diff is not empty, the diff is sent on that one
        /// connection.
        /// </summary>
        private void CheckAndSendSubServiceCodeUpdate(ServiceRegistrationOptionsImpl options, ServiceImpl service,
            ConnectionContext ctx)
        {
            var currOptions = service.GetRegistrationOptionsCopy();
            if (currOptions.ActiveSubServiceCodeRanges().Equals(options.ActiveSubServiceCodeRanges()))
            {
                return;
            }
            logger.Verbose("{0} <- Sending sub service code update for service {1}",
                ctx, service.Name);
            var sscUpdate = options.ComputeServiceCodeDiff(currOptions);
            if (sscUpdate.GetActiveCodes().Count == 0
                && sscUpdate.GetInactiveCodes().Count == 0)
            {
                return;
            }

            serviceManagerComm.sendSubServiceCodeStatus(
                service.GetServiceId(), sscUpdate, ctx);
        }

        /// <summary>
        /// Handles the answer to re-registering confirmed parts on a new connection.
        /// PARTIAL_SUCCESS only records the connection, and stale answers are ignored. On SUCCESS
        /// the connection joins the registered set, and for publishing an availability event and a
        /// sub service code update follow. No result goes to the original caller, and a failure
        /// triggers no retry.
        /// </summary>
        private void RegisterServiceCompleteAlreadyRegisteredCb(ServiceManagerComm_Type.ResultTypes registrationResult,
            DetailedResult result, int registeredParts, int requestId, ServiceRegistrationOptionsImpl options,
            ServiceImpl service, int regParts, ConnectionContext ctx, [CanBeNull] RequestGuid guid)
        {
            lock(mutexForRegistration)
            {
                ServiceName serviceName = service.ServiceName;
                var pair = new NameOptionPair(serviceName, regParts);
                if (registrationResult == ServiceManagerComm_Type.ResultTypes.PARTIAL_SUCCESS)
                {
                    if (HasPendingRegistrationRequest(pair, requestId))
                    {
                        AddPartialRegisterConnection(service, registeredParts, ctx);
                    }

                    return;
                }

                if (!DeletePendingRegistrationRequest(pair, requestId))
                {
                    logger.Info("Ignoring response on cancelled registration {0} with requestId {1}.", requestId, guid);
                    return;
                }
                if (registrationResult == ServiceManagerComm_Type.ResultTypes.SUCCESS)
                {
                    // Added a connection, generate event if required.
                    if (servicePartRegistry.TryGetConnections(pair, out HashSet<ConnectionContext> connections))
                    {
                        // The connection is added to the set that the registry returned for the
                        // pair.
                        connections.Add(ctx);
                        if ((regParts & RegistrationPartsValues.Publishing) != 0)
                        {
                            var eventImpl = CreateServiceAvailabilityInfo(serviceName, connections);
                            logger.Verbose("Publishing event: {0}", eventImpl);
                            eventPublisher.PublishEvent(eventImpl);
                            CheckAndSendSubServiceCodeUpdate(options, service, ctx);
                        }
                    }
                    else
                    {
                        logger.Error("No registered connections found for service {0}. Registration parts = {1}" +
                                  ". RequestId = {2}.", pair.ServiceName, pair.RegistrationParts, guid);
                        // Returning here skips both the partial cleanup and the announcement
                        // callback for this answer.
                        return;
                    }
                }
                RemovePartialRegisterConnection(serviceName, ctx);
            } // end of lock

            registrationAnnouncementCb?.Invoke(result, service, ctx, guid);
        }

        /// <summary>
        /// Starts a first registration. It snapshots every active connection into a queue with
        /// authorized connections first, stores the pending context under the name/parts key
        /// (replacing any existing one), and sends. With no active connections the context just
        /// waits: the first ConnectionActive finds an empty queue and no request in flight, and
        /// starts sending.
        /// </summary>
        private void SendRegistrationRequest(ServiceImpl service, AbstractIdentity providerIdentity,
            ServiceRegistrationOptionsImpl registrationOptions, ServiceOperationCallback resultCallback)
        {
            var queue = new LinkedList<ConnectionContext>();
            GetOrderedConnectionContext(queue, activeConnectionSet, providerIdentity);
            var serviceName = service.ServiceName;

            var context = new PendingRegistrationContext(service, queue, resultCallback, registrationOptions);

            pendingConnectionMap[new NameOptionPair(serviceName, registrationOptions.PartsToRegister)] = context;

            SendNextRegistrationRequest(service, providerIdentity, registrationOptions, resultCallback);
        }

        /// <summary>
        /// Puts connections the identity is authorized for at the front, so they are tried first.
        /// Others, and all connections when the identity is null, go to the back.
        /// </summary>
        private static void AddConnectionContextToDeque(LinkedList<ConnectionContext> orderedList, ConnectionContext ctx, 
            AbstractIdentity identity)
        {
            if (identity != null && identity.IsAuthorized(ctx))
            {
                orderedList.AddFirst(ctx);
            }
            else
            {
                orderedList.AddLast(ctx);
            }
        }

        /// <summary>
        /// The resolution ids are nullable, so a missing id never equals any code.
        /// </summary>
        private static bool IsServiceCodePresent(uint serviceCode, ServiceImpl service)
        {
            if (service.GetServiceId() == serviceCode)
            {
                return true;
            }

            // Check operation ids
            if (service.GetOperationServiceIds().Contains(serviceCode))
            {
                return true;
            }

            // Now check rest of the service codes
            if (service.SubscriberResolutionServiceId == serviceCode)
            {
                return true;
            }

            if (service.PublisherResolutionServiceId == serviceCode)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Because authorized connections are added with AddFirst, they end up in reverse
        /// enumeration order, ahead of the others, which keep enumeration order.
        /// </summary>
        private static void GetOrderedConnectionContext(LinkedList<ConnectionContext> orderedList,
            Dictionary<ConnectionContext, int> originalSet, AbstractIdentity identity)
        {
            foreach (var ctx in originalSet.Keys)
            {
                AddConnectionContextToDeque(orderedList, ctx, identity);
            }
        }

        /// <summary>
        /// Returns the comm layer's result unchanged. A nonzero value means the request was not
        /// sent and nothing is recorded. Zero records the request as pending under its name/parts
        /// key and request id, which is what the response handlers later look up.
        /// </summary>
        private int SendRegisterationRequestImpl(int requestId, ServiceName serviceName, ServiceImpl service,
            AbstractIdentity identity, ServiceRegistrationOptionsImpl registrationOptions, ServiceManagerCommCallback callback, ConnectionContext connectionContext)
        {
            logger.Verbose("In {0}", "SendRegisterationRequestImpl");

            var result = serviceManagerComm.RegisterService(service, identity, registrationOptions, callback, connectionContext);
            if (result != 0)
            {
                return result;
            }

            var pair = new NameOptionPair(serviceName, registrationOptions.PartsToRegister);
            Dictionary<int, PendingRegistrationRequest> pendingPerServiceMap = null;
            if (!pendingRegistrationRequestMap.TryGetValue(pair, out pendingPerServiceMap))
            {
                pendingPerServiceMap = new Dictionary<int, PendingRegistrationRequest>();
                pendingRegistrationRequestMap.Add(pair, pendingPerServiceMap);
            }

            pendingPerServiceMap.Add(requestId, new PendingRegistrationRequest(service, connectionContext, requestId));

            return 0;
        }

        /// <summary>
        /// Lets a PARTIAL_SUCCESS answer be recorded only while its request is still outstanding.
        /// </summary>
        private bool HasPendingRegistrationRequest(NameOptionPair nameOptionPair, int registrationRequestId)
        {
            if (!pendingRegistrationRequestMap.TryGetValue(nameOptionPair, out var pendingRegistrationRequests))
            {
                return false;
            }

            return pendingRegistrationRequests.ContainsKey(registrationRequestId);
        }

        /// <summary>
        /// Returns false when the request is unknown, meaning it was cancelled by deregistration or
        /// already answered. An inner map emptied by the removal is dropped, and a waiting failover
        /// callback fires once no request remains anywhere.
        /// </summary>
        private bool DeletePendingRegistrationRequest(NameOptionPair nameOptionPair, int requestId)
        {
            Dictionary<int, PendingRegistrationRequest> pendingPerServiceMap = null;
            if (!pendingRegistrationRequestMap.TryGetValue(nameOptionPair, out pendingPerServiceMap))
            {
                return false;
            }

            if (!pendingPerServiceMap.Remove(requestId))
            {
                return false;
            }

            if (pendingPerServiceMap.Count == 0)
            {
                pendingRegistrationRequestMap.Remove(nameOptionPair);
            }

            if ((pendingRegistrationRequestMap.Count == 0) && failOverCallBack != null)
            {
                logger.Verbose("No more registration in progress, calling the call back");
                failOverCallBack.onCompletion();
                failOverCallBack = null;
            }

            return true;
        }

        /// <summary>
        /// Builds the default comm implementation only when none exists. ConnectionActive calls
        /// this under mutexForRegistration.
        /// </summary>
        private void LoadServerManagerComm()
        {
            if (serviceManagerComm != null) return;

            serviceManagerComm = new ServiceManagerCommV3(platformProxy, loggerCreator);
        }


        public delegate void JobCancellationCallback();

        public delegate void JobContinuationCallback();

        /// <summary>
        /// Default factory. It wraps the admin availability message for the service and its server
        /// list in a SERVICE_STATUS event carrying a new correlation id.
        /// </summary>
        public class ServiceManagerImplMessageFactory : IServiceManagerMessageFactory
        {
            public EventImpl CreateServiceAvailabilityInfoMessage(SchemaImpl adminSchema, ServiceName serviceName,
                List<string> serverAddresses)
            {
                var adr = serverAddresses.ToArray();

                return EventFactory.createSimpleEvent(Event.EventType.SERVICE_STATUS,
                    AdminEventsUtil.CreateServiceAvailabilityInfoMessage(adminSchema, serviceName.ToString(), adr,new CorrelationID()));
            }
        }

        /// <summary>
        /// One queued unit of work with a small state machine: Idle to Running when started, Idle
        /// to Cancelled when cancelled while waiting, and Running to Cancelled or Completed. All
        /// transitions use Interlocked.CompareExchange, so the result callback fires at most once
        /// however start, completion and cancel race.
        /// </summary>
        internal class ServiceManagerJob
        {
            /// <summary>
            /// Four shared sentinel instances. CompareExchange compares them by reference, so
            /// status must only ever hold one of these objects.
            /// </summary>
            internal class JobStatus
            {
                public static readonly JobStatus Idle = new JobStatus();
                public static readonly JobStatus Running = new JobStatus();
                public static readonly JobStatus Cancelled = new JobStatus();
                public static readonly JobStatus Completed = new JobStatus();
            }

            private readonly JobStartFunction startOperation;
            private readonly ServiceOperationCallback resultResultCallback;
            private readonly JobContinuationCallback jobCompletionCallback;
            private readonly JobCancellationCallback cancelFunction;
            private JobStatus status;

            public ServiceManagerJob(int jobId, ServiceName serviceName, string jobType, JobStartFunction startOperation,
                ServiceOperationCallback resultResultCallback, JobCancellationCallback cancelFunction, JobContinuationCallback jobCompletionCallback)
            {
                // The start function and the continuation are mandatory. The result callback and
                // the cancel function may be null, and every call site checks for that.
                Precondition.ParameterNotNull(startOperation, "startOperation");
                Precondition.ParameterNotNull(jobCompletionCallback, "jobCompletionCallback");

                ServiceName = serviceName;
                JobId = jobId;
                JobType = jobType;
                this.startOperation = startOperation;
                this.cancelFunction = cancelFunction;
                this.resultResultCallback = resultResultCallback;
                this.jobCompletionCallback = jobCompletionCallback;
                status = JobStatus.Idle;
            }

            public ServiceName ServiceName { get; }
            public string JobType { get; }
            public int JobId { get; }

            /// <summary>
            /// Runs the start function only from Idle. A job cancelled while waiting has already
            /// reported its result, so it is marked Completed and only the continuation runs; the
            /// queue then removes the job and moves on.
            /// </summary>
            public virtual void Start()
            {
                if (Interlocked.CompareExchange(ref status, JobStatus.Running, JobStatus.Idle) == JobStatus.Idle)
                {
                    // OnCompletion is the callback the start function must eventually call to
                    // finish the job.
                    startOperation(this, OnCompletion);
                }
                else
                {
                    status = JobStatus.Completed;
                    jobCompletionCallback();
                }
            }

            /// <summary>
            /// Finishes a Running job, or a Cancelled one whose cancel function was used. After the
            /// first call, status is Completed, so any later call does nothing.
            /// </summary>
            public void OnCompletion(DetailedResult result, ServiceImpl service, [CanBeNull] RequestGuid guid)
            {
                if (Interlocked.CompareExchange(ref status, JobStatus.Completed, JobStatus.Running) ==
                    JobStatus.Running ||
                    Interlocked.CompareExchange(ref status, JobStatus.Completed, JobStatus.Cancelled) ==
                    JobStatus.Cancelled)
                {
                    OnCompletionImpl(result, service, guid);
                }
            }

            /// <summary>
            /// Idle: the job becomes Cancelled and reports "abandoned" with code 1 through the
            /// result callback only; removal from the queue is left to CancelJob or Start. Running
            /// with a cancel function: that function is called, and the result arrives through
            /// OnCompletion once the operation reports. Running without one: the job completes at
            /// once as "interrupted" and runs the continuation. Completed jobs are left alone.
            /// </summary>
            public void Cancel()
            {
                if (Interlocked.CompareExchange(ref status, JobStatus.Cancelled, JobStatus.Idle) == JobStatus.Idle)
                {
                    if (resultResultCallback != null)
                    {
                        var reason = $"Job {JobType} for service {ServiceName} abandoned";
                        resultResultCallback(new DetailedResult(1, reason, DefaultSource), null, null);
                    }
                }
                else if (Interlocked.CompareExchange(ref status, JobStatus.Cancelled, JobStatus.Running) ==
                         JobStatus.Running)
                {
                    if (cancelFunction != null)
                    {
                        cancelFunction();
                    }
                    else if (Interlocked.CompareExchange(ref status, JobStatus.Completed, JobStatus.Cancelled) ==
                             JobStatus.Cancelled)
                    {
                        var reason = $"Active Job {JobType} for service {ServiceName} interrupted";
                        OnCompletionImpl(new DetailedResult(1, reason, DefaultSource), null, null);
                    }
                }
            }

            /// <summary>
            /// Registration steps check this so they stop work once the job was cancelled or
            /// already reported.
            /// </summary>
            public bool IsTerminated()
            {
                return status == JobStatus.Cancelled || status == JobStatus.Completed;
            }

            /// <summary>
            /// Reports first, then runs the continuation, which removes this job from its queue and
            /// starts the next one.
            /// </summary>
            private void OnCompletionImpl(DetailedResult result, ServiceImpl service, [CanBeNull] RequestGuid guid)
            {
                if (resultResultCallback != null)
                {
                    resultResultCallback(result, service, guid);
                }

                jobCompletionCallback();
            }
        }

        /// <summary>
        /// Holds a fixed array of FIFO queues whose head is the running job. A service name always
        /// maps to the same queue, so its jobs never overlap. Different services that hash to the
        /// same queue also wait on each other.
        /// </summary>
        internal class ServiceJobManager
        {
            private enum State
            {
                Stopping,
                Stopped,
                Running
            }

            private readonly object mutex;
            private readonly LinkedList<ServiceManagerJob>[] queues;
            private readonly Logger logger;
            private State state;

            /// <summary>
            /// numQueues must be positive; every queue lookup takes a modulo by the array length.
            /// </summary>
            public ServiceJobManager(int numQueues, LoggerCreator logger)
            {
                queues = new LinkedList<ServiceManagerJob>[numQueues];
                for (int i = 0; i < numQueues; i++)
                {
                    queues[i] = new LinkedList<ServiceManagerJob>();
                }

                this.logger = logger.Create(nameof(ServiceJobManager));
                state = State.Running;
                mutex = new object();
            }

            public virtual void SubmitJob(int jobId, ServiceName serviceName, string jobType,
                JobStartFunction startOperation, JobCancellationCallback cancelFunction,
                ServiceOperationCallback resultCallback)
            {
                // The queue is picked by hashing the service name, so all jobs for one service
                // share a queue and run one at a time in submission order.
                int queueId = (serviceName.GetHashCode() & int.MaxValue) % queues.Length;
                logger.Verbose("Adding job {0} for service {1} to queue: {2}", jobType, serviceName, queueId);

                // The continuation is bound to this queue index, so finishing the job always
                // advances the queue the job sits in.
                JobContinuationCallback jobCompletionCallback = () => DeleteAndRunNext(queueId);
                var newJob = new ServiceManagerJob(jobId, serviceName, jobType, startOperation, resultCallback,
                    cancelFunction, jobCompletionCallback);

                var queue = queues[queueId];
                ServiceManagerJob previouslyRunningJob = null;
                lock (mutex)
                {
                    if (state != State.Running)
                    {
                        if (resultCallback != null)
                        {
                            // The lock is released while the rejection callback runs, so that
                            // callback never executes while mutex is held.
                            Monitor.Exit(mutex);
                            try
                            {
                                var message = $"Job {jobType} for service {serviceName} cannot be submitted.";
                                logger.Verbose(message);
                                resultCallback(new DetailedResult(1, message, DefaultSource), null, null);
                            }
                            finally
                            {
                                Monitor.Enter(mutex);
                            }
                        }

                        return;
                    }

                    queue.AddLast(newJob);
                    // A queue that already had a job leaves the new one waiting; DeleteAndRunNext
                    // starts it when the head finishes.
                    if (queue.Count > 1)
                        previouslyRunningJob = queue.First.Value;
                }

                if (previouslyRunningJob != null)
                {
                    logger.Verbose("Deferring Job {0} for service {1} due to {2} for service {3}", jobType, serviceName,
                        previouslyRunningJob.JobType, previouslyRunningJob.ServiceName);
                    return;
                }

                logger.Verbose("Starting first Job {0} for service {1} in queue : {2}", newJob.JobType,
                    newJob.ServiceName, queueId);

                // Starts outside the lock on the caller's thread. The start function, and even the
                // job's completion, may therefore run inside SubmitJob.
                newJob.Start();
            }

            /// <summary>
            /// The first caller moves from Running to Stopping, cancels everything, marks the
            /// manager Stopped and wakes any waiters. A concurrent caller that arrives during
            /// Stopping waits until Stopped; Monitor.Wait releases mutex while waiting. A call
            /// after Stopped returns at once.
            /// </summary>
            public void Stop()
            {
                lock (mutex)
                {
                    if (state == State.Running)
                    {
                        state = State.Stopping;
                        StopImplLocked();
                        state = State.Stopped;
                        Monitor.PulseAll(mutex);
                    }
                    else if (state == State.Stopping)
                    {
                        while (state != State.Stopped)
                        {
                            Monitor.Wait(mutex);
                        }
                    }
                }

                logger.Verbose("ServiceJobManager Stopped");
            }

            /// <summary>
            /// Finds the job in its service's queue. A waiting job is removed and cancelled, which
            /// reports "abandoned". The head job is left in place and cancelled, and its completion
            /// removes it.
            /// </summary>
            public void CancelJob(int jobId, ServiceName serviceName)
            {
                var queueId = (serviceName.GetHashCode() & int.MaxValue) % queues.Length;
                var queue = queues[queueId];

                lock (mutex)
                {
                    foreach (var job in queue)
                    {
                        if (job.JobId == jobId)
                        {
                            if (job != queue.First.Value)
                            {
                                // Active jobs will be removed on completion.
                                queue.Remove(job);
                            }

                            // The lock is released during Cancel because cancellation runs
                            // callbacks. The loop then breaks, because the list may have changed
                            // while unlocked and cannot be enumerated further.
                            Monitor.Exit(mutex);
                            try
                            {
                                job.Cancel();
                            }
                            finally
                            {
                                Monitor.Enter(mutex);
                            }

                            break;
                        }
                    }
                }
            }

            /// <summary>
            /// Collects every register job for the name under the lock and cancels them after
            /// releasing it. The jobs stay in the queue; when a cancelled job reaches the head,
            /// Start sees it is not Idle, completes it and moves on. Cancelled jobs are returned to
            /// the caller through the list.
            /// </summary>
            public void CancelRegistrationJob(List<ServiceManagerJob> jobs, ServiceName serviceName)
            {
                var queueId = (serviceName.GetHashCode() & int.MaxValue) % queues.Length;

                var queue = queues[queueId];

                lock (mutex)
                {
                    foreach (var job in queue)
                    {
                        if (job.JobType.EqualsOrdinal(JobTypeRegisterService) && job.ServiceName.Equals(serviceName))
                        {
                            jobs.Add(job);
                        }
                    }
                }

                foreach (var job in jobs)
                {
                    job.Cancel();
                }
            }

            /// <summary>
            /// Called with mutex held. First it takes every waiting job out of every queue, keeping
            /// each queue's order; later queues end up ahead of earlier ones. Next it cancels each
            /// head job with the lock released. Finally it cancels the removed jobs, which report
            /// "abandoned". Heads stay queued, and their completion does not start anything because
            /// the state is no longer Running.
            /// </summary>
            private void StopImplLocked()
            {
                var activeJobs = new List<ServiceManagerJob>();
                for (int i = 0; i < queues.Length; i++)
                {
                    var queue = queues[i];
                    int count = queue.Count;
                    // The loop stops at 1, so the head stays; for a queue of 3 it runs twice.
                    while (count-- > 1)
                    {
                        activeJobs.Insert(0, queue.Last.Value);
                        queue.RemoveLast();
                    }
                }

                for (int i = 0; i < queues.Length; i++)
                {
                    var queue = queues[i];
                    if (queue.Count > 0)
                    {
                        var job = queue.First.Value;
                        Monitor.Exit(mutex);
                        try
                        {
                            logger.Info("Job {0} for service {1} abandoned.", job.JobType, job.ServiceName);
                            job.Cancel();
                        }
                        finally
                        {
                            Monitor.Enter(mutex);
                        }
                    }
                }

                Monitor.Exit(mutex);
                try
                {
                    foreach (var job in activeJobs)
                    {
                        job.Cancel();
                    }
                }
                finally
                {
                    Monitor.Enter(mutex);
                }
            }

            /// <summary>
            /// Continuation of every job. It removes the finished head and starts the next waiting
            /// job outside the lock, but only while the manager is Running. After Stop, the
            /// finished job is removed and the queue is not advanced.
            /// </summary>
            private void DeleteAndRunNext(int queueId)
            {
                ServiceManagerJob nextJobToRun = null;
                var queue = queues[queueId];
                bool isRunning = true;
                ServiceManagerJob completedJob;
                lock (mutex)
                {
                    isRunning = state == State.Running;
                    completedJob = queue.First.Value;
                    queue.RemoveFirst();

                    if (queue.Count > 0)
                    {
                        nextJobToRun = queue.First.Value;
                    }
                }

                logger.Verbose("Completed job {0} for service {1} in queue: {2}",
                    completedJob.JobType,
                    completedJob.ServiceName,
                    queueId);

                if (nextJobToRun == null || !isRunning)
                {
                    if (!isRunning)
                    {
                        logger.Verbose("Not starting next pending Job in queue {0} State is {1}", queueId,
                            state);
                    }
                    else
                    {
                        logger.Verbose("No more pending Jobs in queue {0}", queueId);
                    }
                }
                else
                {
                    logger.Verbose("Starting next pending job {0} for service {1} in queue: {2}",
                        nextJobToRun.JobType,
                        nextJobToRun.ServiceName,
                        queueId);
                    nextJobToRun.Start();
                }
            }
        }
    }
}
