/*
 * Tracks the services a session has opened or registered, and runs open and register requests as
 * asynchronous jobs. Each request becomes a job in one of several FIFO queues chosen by service
 * name, so jobs for one service run one at a time while different queues proceed in parallel.
 * Opening fetches the service definition from the metadata manager and stores the resulting
 * ServiceImpl. Registering does the same, may first open a resolution service, and then sends the
 * registration over the active connections through a ServiceManagerComm. Connection up and down
 * notices keep per-service lists of pending, outstanding and registered connections, and changes
 * publish availability events. Correlation ids map to job handles so queued or running jobs can be
 * cancelled, and failover waits until no registration response is outstanding.
 */
namespace Talrotrolp.Bravelor.impl {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Text;
    using System.Threading;

    using Talrotrolp.Bravelor.impl.infr.msg.options;
    using Talrotrolp.Bravelor.impl.intf;

    using Logger = Talrotrolp.Bravelor.impl.infr.util.Logger;

    /// <summary>
    /// Three locks work independently of each other. Locking d_servicesMap guards the service map,
    /// d_mutexForRegistration guards all connection bookkeeping and the failover callback, and
    /// d_mutexForCidMap guards the correlation-to-job map.
    /// </summary>
    internal class ServiceManagerImpl : ServiceManager {
        /// <summary>
        /// Builds its own metadata manager from a freshly loaded schema-download helper and leaves
        /// d_serviceManagerComm null. connectionActive later picks a V2 or V3 comm from the
        /// platform proxy's protocol mode. If the helper fails to load, the error is logged and
        /// rethrown as a SystemException wrapping the original, so construction fails instead of
        /// yielding a manager that cannot download definitions.
        /// </summary>
        public ServiceManagerImpl(PlatformProxy platformProxy,
                              RequestProvider requestProvider,
                              EventPublisher eventPublisher,
                              int sessionId) {

            // The session id suffix gives each session's manager its own logger name; for example,
            // session 7 logs under bravelor.Session.ServiceManager.7.
            d_logger = Logger.getLogger("bravelor.Session.ServiceManager." + sessionId);
            d_servicesMap = new Dictionary<ServiceName, ServiceImpl>();
            d_platformProxy = platformProxy;
            d_eventPublisher = eventPublisher;
            d_failOverList = new List<ServiceName>();
            d_correlationCanceler = new ServiceManagerCorrelationCancelerImpl(this);
            // Uses the default of four queues; the injecting constructor chain lets the caller
            // choose the queue count.
            d_jobManager = new ServiceJobManager(MAX_PARALLEL_JOBS, d_logger);

            ServiceDefinitionDownloadSvcHelper helper = null;
            try {
                helper = new ServiceDefinitionDownloadSvcHelper();
            }
            catch (System.IO.IOException e) {
                d_logger.log(TraceLevel.Error, "Failed to load schema download service schema", e);
                throw new SystemException("IOException", e);
            }
            catch (NotFoundException e) {
                d_logger.log(TraceLevel.Error, "Invalid schema for schema download service", e);
                throw new SystemException("NotFoundException", e);
            }

            d_metadataManager = new MetadataManagerImpl(helper, requestProvider, sessionId);
            d_msgFactory = new ServiceManagerImplMsgFactory();
            d_sessionId = sessionId;
        }

        /// <summary>
        /// Delegates with a null platform proxy; the session id is still used for the logger name
        /// and the metadata manager.
        /// </summary>
        [Obsolete("")]
        public ServiceManagerImpl(RequestProvider requestProvider,
                              EventPublisher eventPublisher,
                              int sessionId) : this(null, requestProvider, eventPublisher, sessionId) {

        }

        /// <summary>
        /// Chains through the four-argument obsolete constructor, which passes null for the
        /// platform proxy, the comm and the message factory, and uses the default queue count.
        /// </summary>
        [Obsolete("")]
        public ServiceManagerImpl(RequestProvider requestProvider,
                              EventPublisher eventPublisher,
                              MetadataManager metadataManager) : this(requestProvider,
                                                                            eventPublisher,
                                                                            metadataManager,
                                                                            MAX_PARALLEL_JOBS)
        {

        }

        /// <summary>
        /// Same as the next constructor, with the default of four job queues.
        /// </summary>
        public ServiceManagerImpl(PlatformProxy platformProxy,
                              RequestProvider requestProvider,
                              EventPublisher eventPublisher,
                              MetadataManager metadataManager,
                              ServiceManagerComm svcMgrComm,
                              ServiceManager_Types.ServiceManagerMsgFactory eventFactory)
            : this(platformProxy, requestProvider, eventPublisher, metadataManager, svcMgrComm, eventFactory, MAX_PARALLEL_JOBS){

        }

        /// <summary>
        /// A null message factory falls back to ServiceManagerImplMsgFactory in the target
        /// constructor, and a null comm is left for loadServerManagerComm to fill.
        /// </summary>
        [Obsolete("")]
        public ServiceManagerImpl(RequestProvider requestProvider,
                                  EventPublisher eventPublisher,
                                  MetadataManager metadataManager,
                                  int maxParallelJobs) : this(null,
                                                        requestProvider,
                                                        eventPublisher,
                                                        metadataManager,
                                                        null,
                                                        null,
                                                        maxParallelJobs)
        {
        }

        /// <summary>
        /// Takes every collaborator from the caller, so the comm and the message factory can be
        /// injected. Unlike the session-id constructor, the logger name has no session suffix and
        /// d_sessionId is 0, which is the id loadServerManagerComm passes to any comm it creates.
        /// </summary>
        public ServiceManagerImpl(PlatformProxy platformProxy,
                              RequestProvider requestProvider,
                              EventPublisher eventPublisher,
                              MetadataManager metadataManager,
                              ServiceManagerComm serviceManagerComm,
                              ServiceManager_Types.ServiceManagerMsgFactory eventFactory,
                              int maxParallelJobs) {

            d_logger = Logger.getLogger("bravelor.Session.ServiceManager");
            d_servicesMap = new Dictionary<ServiceName, ServiceImpl>();
            d_platformProxy = platformProxy;
            d_eventPublisher = eventPublisher;
            d_failOverList = new List<ServiceName>();
            d_correlationCanceler = new ServiceManagerCorrelationCancelerImpl(this);
            d_jobManager = new ServiceJobManager(maxParallelJobs, d_logger);
            d_metadataManager = metadataManager;
            d_serviceManagerComm = serviceManagerComm;
            // A null factory selects the built-in one, so createServiceAvailabilityInfo always has
            // a factory to call.
            if (eventFactory == null) {
                d_msgFactory = new ServiceManagerImplMsgFactory();
            }
            else {
                d_msgFactory = eventFactory;
            }
            d_sessionId = 0;
        }

        /// <summary>
        /// Wraps the string in a ServiceName and uses the map lookup, so it returns null when
        /// nothing is stored under that name.
        /// </summary>
        public ServiceImpl getService(string name) {

            return getService(new ServiceName(name));
        }

        /// <summary>
        /// An unknown name gives null rather than an exception, because TryGetValue leaves service
        /// null on a miss.
        /// </summary>
        public ServiceImpl getService(ServiceName serviceName) {

            lock (d_servicesMap)
            {
                ServiceImpl service = null;
                d_servicesMap.TryGetValue(serviceName, out service);
                return service;
            }
        }

        /// <summary>
        /// Linear scan in which a service matches if its own id, or the id of any of its
        /// operations, equals serviceCode. With several matches, the first one in dictionary
        /// enumeration order wins; with none, the result is null. Example: a service with id 10
        /// whose operations have ids 11 and 12 is returned for 10, 11 or 12.
        /// </summary>
        public ServiceImpl getService(int serviceCode) {

            lock (d_servicesMap)
            {
                foreach (ServiceImpl svc in d_servicesMap.Values)
                {
                    if (svc.serviceId() == serviceCode)
                    {
                        return svc;
                    }
                    for (int j = 0; j < svc.NumOperations; ++j)
                    {
                        if (((OperationImpl)svc.GetOperation(j)).serviceId() == serviceCode)
                        {
                            return svc;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the single canceler created in the constructor; cancelling through it ends up in
        /// cancelRequests.
        /// </summary>
        public CorrelationCanceler correlationCanceler () {
            return d_correlationCanceler;
        }

        /// <summary>
        /// Message type names for the admin status events that openServiceCb and
        /// registerServiceCompleteCb publish.
        /// </summary>
        private static readonly Name SERVICE_OPENED = Name.GetName("ServiceOpened");
        private static readonly Name SERVICE_OPEN_FAILURE = Name.GetName("ServiceOpenFailure");
        private static readonly Name SERVICE_REGISTERED = Name.GetName("ServiceRegistered");
        private static readonly Name SERVICE_REGISTER_FAILURE = Name.GetName("ServiceRegisterFailure");
        private const string s_source = "ServiceManager";
        /// <summary>
        /// Category put on the failure result when a contributor identity lacks the right to
        /// provide some operation ids.
        /// </summary>
        private const string ADMIN_CAT_NOT_AUTHORIZED = "NOT_AUTHORIZED";

        /// <summary>
        /// Job type strings appear only in log messages and in the abandonment and interruption
        /// messages.
        /// </summary>
        private const string JOB_TYPE_REGISTER_SERVICE = "registerService";

        private const string JOB_TYPE_OPEN_SERVICE = "openService";

        /// <summary>
        /// Default number of job queues; jobs that land in different queues may run at the same
        /// time.
        /// </summary>
        private const int MAX_PARALLEL_JOBS = 4;

        private Logger d_logger;

        /// <summary>
        /// Maps each service name to its opened or registered service; it is guarded by locking the
        /// dictionary itself.
        /// </summary>
        private Dictionary<ServiceName, ServiceImpl> d_servicesMap;

        private ServiceJobManager d_jobManager;

        private MetadataManager d_metadataManager;

        private ServiceManagerComm d_serviceManagerComm;

        private PlatformProxy d_platformProxy;

        private ServiceManager_Types.ServiceManagerMsgFactory d_msgFactory;

        /// <summary>
        /// Failover callback waiting for every outstanding registration response;
        /// deleteFromResponsePendingConnectionMap fires it and then clears it.
        /// </summary>
        private CompletionCallback d_failOverCallBack;

        /// <summary>
        /// getNextJobId increments this atomically, so the first id is 1 and each call gets a
        /// distinct id until the int wraps around.
        /// </summary>
        private int d_jobIdGenerator;

        private int d_sessionId;

        /// <summary>
        /// Holds the admin service once it is opened; every service created afterwards receives it
        /// through setAdminService.
        /// </summary>
        private ServiceImpl d_adminService;

        private EventPublisher d_eventPublisher;

        /// <summary>
        /// Generated once per manager; every registration that has no group id of its own shares
        /// it.
        /// </summary>
        private String d_defaultGroupId =
            ServiceRegistrationOptionsImpl.ServiceRegistrationOptionsImplUtil.generateUniqueGroupId();

        /// <summary>
        /// Guards d_activeConnectionSet, the pending, registered and response-pending maps, and
        /// d_failOverCallBack; both connection notices and comm responses take it.
        /// </summary>
        private Object d_mutexForRegistration = new Object();
        /// <summary>
        /// Used as a set of live connections; the only value ever stored is 1.
        /// </summary>
        private Dictionary<ConnectionContext, int> d_activeConnectionSet =
                                                new Dictionary<ConnectionContext, int>();
        /// <summary>
        /// Maps each service name to a registration that has not yet succeeded on any connection,
        /// together with its queue of connections still to try.
        /// </summary>
        private Dictionary<ServiceName, PendingRegistrationContext> d_pendingConnectionMap =
                                           new Dictionary<ServiceName, PendingRegistrationContext>();
        /// <summary>
        /// Maps each service name to the connections on which its registration succeeded. Keys are
        /// never removed, even when connectionDown empties a list.
        /// </summary>
        private Dictionary<ServiceName, LinkedList<ConnectionContext>> d_registeredConnectionMap =
                                           new Dictionary<ServiceName, LinkedList<ConnectionContext>>();
        /// <summary>
        /// Maps each service name to the connections that have a registration request sent but no
        /// response yet; failover waits until this map is empty.
        /// </summary>
        private Dictionary<ServiceName, LinkedList<ConnectionContext>> d_responsePendingConnectionMap =
                                           new Dictionary<ServiceName, LinkedList<ConnectionContext>>();
        private Object d_mutexForCidMap = new Object();
        /// <summary>
        /// Maps each correlation id to the job started for it, so cancel can find the job later.
        /// </summary>
        private Dictionary<CorrelationID, JobHandle> d_cidJobMap = new Dictionary<CorrelationID, JobHandle>();

        private CorrelationCanceler d_correlationCanceler;

        /// <summary>
        /// Optional observer told about every register outcome, after the caller's own callback.
        /// </summary>
        private ServiceManager_Types.CompletionCallback d_registrationAnnouncementCb = null;

        private List<ServiceName> d_failOverList;

        private int getNextJobId() {
            return Interlocked.Increment(ref d_jobIdGenerator);
        }

        /// <summary>
        /// Default factory. It wraps the admin-schema availability message for the service and its
        /// server addresses in a SERVICE_STATUS event with a new correlation id.
        /// </summary>
        public class ServiceManagerImplMsgFactory : ServiceManager_Types.ServiceManagerMsgFactory {
            public EventImpl createServiceAvailabilityInfoMessage(SchemaImpl adminSchema,
                                                             ServiceName serviceName,
                                                             List<string> serverAddresses) {

                string[] servers = serverAddresses.ToArray();
                EventImpl msg =
                    EventFactory.createSimpleEvent(Event.EventType.SERVICE_STATUS,
                                                   AdminEventsUtil.createServiceAvailabilityInfoMessage(
                                                       adminSchema,
                                                       serviceName.ToString(),
                                                       servers,
                                                       new CorrelationID()));
                return msg;
            }
        }


        /// <summary>
        /// Ignores the per-message options and cancels every listed correlation id through
        /// cancelRequests.
        /// </summary>
        private class ServiceManagerCorrelationCancelerImpl : CorrelationCanceler {
            public void cancel (IList<CorrelationID> correlators, IList<MessageOption> userOptionsList) {
                this.d_enclosingInstance.cancelRequests(correlators);
            }

            public ServiceManagerCorrelationCancelerImpl(
                ServiceManager enclosingInstance) {

                this.d_enclosingInstance = enclosingInstance;
            }

            private ServiceManager d_enclosingInstance;
        }

        /// <summary>
        /// Turns a metadata result into a ServiceImpl and reports it to callback; on failure the
        /// callback gets a null service. The admin service name is matched case-insensitively in
        /// the current culture. A match becomes d_adminService before setAdminService runs, so the
        /// admin service receives itself, while services created earlier received whatever
        /// d_adminService held at that time.
        /// </summary>
        private void completeOpenService(DetailedResult result,
                                    ServiceDefinition svcDefinition,
                                    ServiceDefinitionId svcDefinitionId,
                                    String serviceName,
                                    ServiceManager_Types.CompletionCallback callback) {

            ServiceImpl svc = null;
            if(!result.isFailure()) {
                svc = new ServiceImpl(serviceName, svcDefinition);
                if (serviceName.Equals(ServiceManager_Consts.ADMIN_SERVICE, StringComparison.CurrentCultureIgnoreCase)) {
                    d_adminService = svc;
                }
                svc.setAdminService(d_adminService);
                if (Logger.isLoggable(TraceLevel.Verbose)) {
                    d_logger.verbose("opened: " + svcDefinitionId);
                }
            }
            callback.onComplete(result, svc);
        }

        /// <summary>
        /// Starts the asynchronous download of the service definition. The job id doubles as the
        /// metadata request id, which is what lets cancelOpenServiceJob cancel the download of a
        /// running open job. The result comes back through MetadataManagerCallbackCompletion into
        /// completeOpenService.
        /// </summary>
        private void getObjectImpl(int requestId, ServiceName serviceName, ServiceManager_Types.CompletionCallback completionCallback ) {

            d_logger.verbose("In getObjectImpl");

            d_metadataManager.requestMetadata(serviceName.ToString(), requestId,
                                              new MetadataManagerCallbackCompletion(this, completionCallback)
                                              );

        }

        /// <summary>
        /// Adapter from the metadata manager's callback shape to completeOpenService; it carries
        /// the completion callback to call afterwards.
        /// </summary>
        private  class MetadataManagerCallbackCompletion : MetadataManagerCallback {

            public MetadataManagerCallbackCompletion(ServiceManagerImpl enclosingInstance, ServiceManager_Types.CompletionCallback completionCallback) {
                
                this.completionCallback = completionCallback;
                this.enclosingInstance = enclosingInstance;

            }

            private ServiceManager_Types.CompletionCallback completionCallback;
            private ServiceManagerImpl enclosingInstance;

            public void onComplete(DetailedResult result,
                ServiceDefinition svcDefinition,
                ServiceDefinitionId svcDefinitionId,
                String serviceName) {

                enclosingInstance.completeOpenService(result, svcDefinition, svcDefinitionId, serviceName, completionCallback);

            }
            
        }
        
        
        /// <summary>
        /// Body of an open job, and also of the resolution-service open done during registration. A
        /// service already registered for publishing cannot also be opened: the callback gets
        /// result code 1 together with the existing service. A service already opened only for
        /// subscription is fetched again.
        /// </summary>
        private void openServiceImpl(int jobId,
                                        ServiceName serviceName,
                                        ServiceManager_Types.CompletionCallback callback) {
            d_logger.verbose("In openserviceImpl");

            if (Logger.isLoggable(TraceLevel.Verbose)) {
                d_logger.verbose("Requested to open service: " + serviceName);
            }
            ServiceImpl existingService = getService(serviceName);
            if (null != existingService && existingService.isPublisher()) {
                string message = String.Format("Service {0} has already been opened for publishing", serviceName);
                callback.onComplete(new DetailedResult(1,
                                                      message,
                                                      s_source),
                            existingService);
                return;
            }
            getObjectImpl(jobId, serviceName, callback);
        }

        /// <summary>
        /// Open jobs carry a cancel callback, so cancelling one while it runs cancels its metadata
        /// request instead of ending the job at once.
        /// </summary>
        public void submitOpenServiceJob(int jobId, ServiceName serviceName, ServiceManager_Types.CompletionCallback completionCallback) {
            JobStartFunction startOperation = new OpenServiceJobStartFunction(jobId, serviceName, this);
            JobCancellationCallback cancelCallback = new OpenJobCancellationCallback(jobId, this);

            d_jobManager.submitJob(jobId,
                                   serviceName,
                                   JOB_TYPE_OPEN_SERVICE,
                                   startOperation,
                                   cancelCallback,
                                   completionCallback);
        }

        /// <summary>
        /// Records the correlation id before submitting, so cancel can reach the job even though
        /// submitJob may start it at once on this thread. A reused correlation id overwrites the
        /// earlier handle. The completion wrapper routes the result through openServiceCb before
        /// the caller's callback runs.
        /// </summary>
        public void openService(String name,
                                CorrelationID correlationId,
                                ServiceManager_Types.CompletionCallback completionCallback) {

            d_logger.info(String.Format("Open service: {0}", name));
            ServiceName serviceName = new ServiceName(name);
            int jobId = getNextJobId();
            lock(d_mutexForCidMap)
            {
                d_cidJobMap[correlationId] = new JobHandle(serviceName, jobId);
            }
            ServiceManager_Types.CompletionCallback completion = new OpenServiceImplCompletionCallback(this, serviceName, correlationId, completionCallback);
            submitOpenServiceJob(jobId, serviceName, completion);
        }

        /// <summary>
        /// Captures the name and correlation id so openServiceCb can clear the cancel entry and
        /// build the status event.
        /// </summary>
        private class OpenServiceImplCompletionCallback : ServiceManager_Types.CompletionCallback {
            public OpenServiceImplCompletionCallback(
                ServiceManagerImpl enclosingInstance, ServiceName serviceName, CorrelationID correlationId, ServiceManager_Types.CompletionCallback completionCallback ) {

                this.serviceName = serviceName;
                this.correlationId = correlationId;
                this.completionCallback = completionCallback;

                this.enclosingInstance = enclosingInstance;
            }

            public virtual void onComplete(DetailedResult result, ServiceImpl service) {
                this.enclosingInstance.openServiceCb(this.serviceName, result, service, this.correlationId, this.completionCallback);
            }

            private ServiceName serviceName;
            private CorrelationID correlationId;
            private ServiceManager_Types.CompletionCallback completionCallback;

            private ServiceManagerImpl enclosingInstance;
        }



        /// <summary>
        /// Drops the correlation entry first. On success it stores the service in the map,
        /// replacing any earlier entry for that name, and builds ServiceOpened; on failure it
        /// builds ServiceOpenFailure with the result's source, code, category, text and
        /// subcategory. No event is published for the admin service itself. The caller's callback
        /// runs last, so by then getService can already see the service.
        /// </summary>
        private void openServiceCb(
                                ServiceName serviceName,
                                DetailedResult result,
                                ServiceImpl service,
                                CorrelationID correlationId,
                                ServiceManager_Types.CompletionCallback callback) {

            d_logger.verbose("In openserviceCb");

            lock(d_mutexForCidMap)
            {
                d_cidJobMap.Remove(correlationId);
            }
            EventImpl evt;
            if (result.isFailure()) {
                evt = AdminEventsUtil.createServiceStatusEvent(
                        getAdminSchema(), SERVICE_OPEN_FAILURE, result.source(),
                        result.resultCode(), result.category(), result.resultText(), result.subcategory(),
                        correlationId, serviceName.ToString());
            } else {
                lock (d_servicesMap)
                {
                    d_servicesMap[serviceName] = service;
                }
                evt = AdminEventsUtil.createServiceStatusEvent(
                        getAdminSchema(), SERVICE_OPENED, correlationId, serviceName.ToString());
            }
            if (evt != null && !serviceName.Equals(ServiceManager_Consts.ADMIN_SERVICE)) {
                d_eventPublisher.publishEvent(evt);
            }
            if (callback != null) {
                callback.onComplete(result, service);
            }
        }

        private SchemaImpl getAdminSchema() {
            return AdminEventsUtil.adminServiceDefinition().Schema();
        }

        private Logger getLogger() {
            return d_logger;
        }

        /// <summary>
        /// Registration runs as a job in the service's queue. The correlation id is mapped for
        /// cancel, and a fresh options object is built. Priority is copied only when options are
        /// given, and the group id falls back to d_defaultGroupId when the options are null or
        /// their group id is null or empty. Example: options with priority 5 and an empty group id
        /// register with priority 5 in the default group.
        /// </summary>
        public void registerService(String name,
                                    UserHandleImpl providerIdentity,
                                    CorrelationID correlationId,
                                    ServiceRegistrationOptionsImpl registrationOptions,
                                    ServiceManager_Types.CompletionCallback callback)
        {
            d_logger.verbose("In registerService");

            ServiceName serviceName = new ServiceName(name);
            int jobId = getNextJobId();
            lock (d_mutexForCidMap)
            {
                d_cidJobMap[correlationId] = new JobHandle(serviceName, jobId);
            }
            ServiceRegistrationOptionsImpl options = new ServiceRegistrationOptionsImpl();

            if (registrationOptions != null)
            {
                options.setServicePriority(registrationOptions.servicePriority());
            }

            if (registrationOptions == null ||
                registrationOptions.groupId() == null ||
                registrationOptions.groupId().Length == 0)
            {
                options.setGroupId(d_defaultGroupId);
            }
            else
            {
                options.setGroupId(registrationOptions.groupId());
            }

            // No cancel callback is given, so cancelling a running register job completes it at
            // once with an interrupted failure.
            JobStartFunction startRegisterServiceOperation = new RegisterServiceJobStartFunction(
                jobId, serviceName, providerIdentity, correlationId, options, this);
            ServiceManager_Types.CompletionCallback registerServiceCompletion = new RegisterServiceCompletionCallback(
                serviceName, providerIdentity, correlationId, options, callback, this);

            d_jobManager.submitJob(jobId,
                                   serviceName,
                                   JOB_TYPE_REGISTER_SERVICE,
                                   startRegisterServiceOperation,
                                   null,
                                   registerServiceCompletion);
        }

        /// <summary>
        /// Job start hook that runs registerServiceImpl with the captured arguments and the job's
        /// completion callback.
        /// </summary>
        private class RegisterServiceJobStartFunction : JobStartFunction {
            public RegisterServiceJobStartFunction(
                int jobId,
                ServiceName serviceName,
                UserHandleImpl providerIdentity,
                CorrelationID correlationId,
                ServiceRegistrationOptionsImpl optionsF,
                ServiceManagerImpl enclosingInstance) {

                d_jobId = jobId;
                this.serviceName = serviceName;
                this.providerIdentity = providerIdentity;
                this.correlationId = correlationId;
                options = optionsF;

                this.enclosingInstance = enclosingInstance;
            }

            public virtual void start(ServiceManager_Types.CompletionCallback callback) {
                this.enclosingInstance.registerServiceImpl(d_jobId, this.serviceName, this.providerIdentity, this.correlationId, this.options, callback);
            }

            private int d_jobId;
            private ServiceName serviceName;
            private UserHandleImpl providerIdentity;
            private CorrelationID correlationId;
            private ServiceRegistrationOptionsImpl options;

            private ServiceManagerImpl enclosingInstance;
        }

        /// <summary>
        /// Routes the job's result through registerServiceCompleteCb, which updates the map and
        /// publishes the status event before calling the caller's callback.
        /// </summary>
        private class RegisterServiceCompletionCallback : ServiceManager_Types.CompletionCallback {
            public RegisterServiceCompletionCallback(
                ServiceName serviceName,
                UserHandleImpl providerIdentity,
                CorrelationID correlationId,
                ServiceRegistrationOptionsImpl registrationOptions,
                ServiceManager_Types.CompletionCallback callback,
                ServiceManagerImpl enclosingInstance) {

                this.serviceName = serviceName;
                this.providerIdentity = providerIdentity;
                this.correlationId = correlationId;
                this.registrationOptions = registrationOptions;
                this.callback = callback;

                this.enclosingInstance = enclosingInstance;
            }

            public virtual void onComplete(DetailedResult result, ServiceImpl service) {
                this.enclosingInstance.registerServiceCompleteCb(result, service, this.serviceName, this.correlationId, this.callback);
            }

            private ServiceName serviceName;
            private UserHandleImpl providerIdentity;
            private CorrelationID correlationId;
            private ServiceRegistrationOptionsImpl registrationOptions;
            private ServiceManager_Types.CompletionCallback callback;

            private ServiceManagerImpl enclosingInstance;
        }

        /// <summary>
        /// First step of registration. An existing publisher with the identical identity (compared
        /// with ==), group id and priority counts as success and returns the stored service. Any
        /// other existing publisher, or a service already opened for subscription, fails with code
        /// 1. Otherwise the definition is downloaded and the chain continues in
        /// openToResolutionOpenCb.
        /// </summary>
        private void registerServiceImpl(int jobId,
                                        ServiceName serviceName,
                                        UserHandleImpl providerIdentity,
                                        CorrelationID correlationId,
                                        ServiceRegistrationOptionsImpl registrationOptions,
                                        ServiceManager_Types.CompletionCallback callback ) {
            d_logger.verbose("In registerServiceImpl");

            ServiceImpl svcObject = getService(serviceName);
            if (null != svcObject) {
                if (svcObject.isPublisher()) {
                    // For now we *do* allow double registration as long as it's
                    // with the same provider identity.
                    if (svcObject.providerIdentity() == providerIdentity &&
                        registrationOptions.groupId().Equals(svcObject.groupId()) &&
                        registrationOptions.servicePriority() == svcObject.priority()) {
                        callback.onComplete(DetailedResult.SUCCESS, svcObject);
                        return;
                    }

                    string message = String.Concat("Service ", serviceName, " has already been registered");

                    callback.onComplete(new DetailedResult(1,
                                                                    message,
                                                                    s_source),
                                                svcObject);
                    return;
                }

                // Service is not a publisher; it has been opened for subscription
                string message2 = String.Concat("Service ", serviceName, " has already been opened");

                // This failure carries a null service rather than the subscription object.
                callback.onComplete(new DetailedResult(1,
                                                                    message2,
                                                                    s_source),
                                                null);

                return;
            }

            ServiceManager_Types.CompletionCallback schemaDownloadToResolutionOpenCallback = new SchemaDownloadToResolutionOpen(
                this, jobId, serviceName, providerIdentity, correlationId, registrationOptions, callback);

            getObjectImpl(jobId, serviceName, schemaDownloadToResolutionOpenCallback);


        }

        /// <summary>
        /// Carries all registration arguments across the definition download into
        /// openToResolutionOpenCb.
        /// </summary>
        private class SchemaDownloadToResolutionOpen : ServiceManager_Types.CompletionCallback {
            public SchemaDownloadToResolutionOpen(
                ServiceManagerImpl enclosingInstance, int jobId, ServiceName serviceName, UserHandleImpl providerIdentity,
                CorrelationID correlationId, ServiceRegistrationOptionsImpl registrationOptions,
                ServiceManager_Types.CompletionCallback callback) {

                d_jobId = jobId;
                this.serviceName = serviceName;
                this.providerIdentity = providerIdentity;
                this.correlationId = correlationId;
                this.registrationOptions = registrationOptions;
                this.callback = callback;

                this.enclosingInstance = enclosingInstance;
            }

            public virtual void onComplete(DetailedResult result, ServiceImpl service) {
                this.enclosingInstance.openToResolutionOpenCb(result, service, d_jobId, this.serviceName, this.providerIdentity,
                                                              this.correlationId, this.registrationOptions, this.callback);
            }

            private int d_jobId;
            private ServiceName serviceName;
            private UserHandleImpl providerIdentity;
            private CorrelationID correlationId;
            private ServiceRegistrationOptionsImpl registrationOptions;
            private ServiceManager_Types.CompletionCallback callback;

            private ServiceManagerImpl enclosingInstance;
        }

        /// <summary>
        /// If the downloaded service names a resolution service other than itself, that service is
        /// opened first under the same job id, and the chain resumes in resolutionServiceOpenedCb.
        /// Otherwise, and on any failure, it goes straight to resolutionOpenToRegisterCb with no
        /// resolution service. The name check keeps a service that is its own resolution service
        /// from being opened a second time.
        /// </summary>
        private void openToResolutionOpenCb(
                                DetailedResult result,
                                ServiceImpl service,
                                int jobId,
                                ServiceName serviceName,
                                UserHandleImpl identity,
                                CorrelationID correlationId,
                                ServiceRegistrationOptionsImpl registrationOptions,
                                ServiceManager_Types.CompletionCallback callback) {

            Trace.Assert(result.isFailure() || !(null == service));            // 'result' should be in sync with 'service'
            d_logger.verbose("In opentoResolutionCb");

            if (!result.isFailure() &&
                service.hasResolutionService() &&
                !serviceName.Equals(service.resolutionServiceName())) {

                // Called directly rather than as a job, so the resolution open runs inside the
                // current register job and does not queue behind other jobs.
                openServiceImpl(jobId,
                                new ServiceName(service.resolutionServiceName()),
                                new ResolutionOpenCompletionCallback(this, service, serviceName, identity, correlationId, registrationOptions, callback));
                return;
            }
            resolutionOpenToRegisterCb(result, service, null, serviceName, identity, correlationId, registrationOptions, callback);
        }

        /// <summary>
        /// Keeps the main service while the resolution service opens, then hands both to
        /// resolutionServiceOpenedCb.
        /// </summary>
        private class ResolutionOpenCompletionCallback : ServiceManager_Types.CompletionCallback {
            public ResolutionOpenCompletionCallback(
                ServiceManagerImpl enclosingInstance, ServiceImpl service, ServiceName serviceName, UserHandleImpl identity, CorrelationID correlationId,
                ServiceRegistrationOptionsImpl registrationOptions, ServiceManager_Types.CompletionCallback callback) {

                this.service = service;
                this.serviceName = serviceName;
                this.identity = identity;
                this.correlationId = correlationId;
                this.registrationOptions = registrationOptions;
                this.callback = callback;

                this.enclosingInstance = enclosingInstance;
            }

            public virtual void onComplete(DetailedResult result, ServiceImpl resolutionService) {
                this.enclosingInstance.resolutionServiceOpenedCb(result, this.service, resolutionService,
                                                                this.serviceName, this.identity, this.correlationId, this.registrationOptions, this.callback);
            }

            private ServiceImpl service;
            private ServiceName serviceName;
            private UserHandleImpl identity;
            private CorrelationID correlationId;
            private ServiceRegistrationOptionsImpl registrationOptions;
            private ServiceManager_Types.CompletionCallback callback;

            private ServiceManagerImpl enclosingInstance;
        }

        /// <summary>
        /// Only logs the outcome; a failed resolve registration changes no state.
        /// </summary>
        private void registerResolveServiceCb(ServiceManagerComm_Type.ResultTypes commResult, DetailedResult result) {

            d_logger.verbose(String.Format("Recieved registerResolveService result {0}",result.ToString()));
        }

        /// <summary>
        /// Sends the resolve-service registration for the subscriber resolution id on one
        /// connection, using the comm chosen by loadServerManagerComm.
        /// </summary>
        private void registerResolveService(int subscriberResolutionServiceId, UserHandleImpl identity, ConnectionContext ctx) {
            d_logger.verbose("In registerResolveService");
            d_serviceManagerComm.registerResolveService(subscriberResolutionServiceId,
                                                        identity,
                                                        new ServiceManagerCommCallback(this.registerResolveServiceCb),
                                                        ctx);
        }

        /// <summary>
        /// A successful resolution open is stored under the resolution name without going through
        /// openServiceCb, so no ServiceOpened event is published for it. A failed open is passed on
        /// and fails the whole registration.
        /// </summary>
        private void resolutionServiceOpenedCb(
                                                DetailedResult result,
                                                ServiceImpl service,
                                                ServiceImpl resolutionService,
                                                ServiceName serviceName,
                                                UserHandleImpl identity,
                                                CorrelationID correlationId,
                                                ServiceRegistrationOptionsImpl registrationOptions,
                                                ServiceManager_Types.CompletionCallback callback) {
            d_logger.verbose("In resolutionServiceOpenCb");

            if (!result.isFailure()) {
                ServiceName resolutionServiceName = new ServiceName(service.resolutionServiceName());
                lock (d_servicesMap)
                {
                    d_servicesMap[resolutionServiceName] = resolutionService;
                }
            }
            resolutionOpenToRegisterCb(result, service, resolutionService,
                    serviceName, identity, correlationId, registrationOptions, callback);
        }

        /// <summary>
        /// Last step before the network. On success the identity, group and priority are stored on
        /// the service. A non-contributor service goes to sendRegistrationRequest, and the response
        /// to that request later completes the job. A contributor is only checked locally: if the
        /// identity may provide every operation id, the original success passes through without
        /// anything being sent. Failures pass through unchanged.
        /// </summary>
        private void resolutionOpenToRegisterCb(
                                                    DetailedResult result,
                                                    ServiceImpl service,
                                                    ServiceImpl resolutionService,
                                                    ServiceName serviceName,
                                                    UserHandleImpl identity,
                                                    CorrelationID correlationId,
                                                    ServiceRegistrationOptionsImpl registrationOptions,
                                                    ServiceManager_Types.CompletionCallback continuation) {
            d_logger.verbose("In resolutionOpenToRegisterCb");

            if (!result.isFailure()) {
                service.setProviderIdentity(identity);
                service.setGroupId(registrationOptions.groupId());

                service.setPriority(registrationOptions.servicePriority());
                if (!service.isContributor()) {
                    sendRegistrationRequest(service,
                                            identity,
                                            registrationOptions,
                                            new RegistrationCompletionCallback(continuation));
                    return;
                } else {
                    // if isContributor service only change locally ;
                    // contribution API will do actual registration
                    Dictionary<int, bool> unAuthIds = new Dictionary<int, bool>();
                    foreach (OperationImpl op in service.Operations) {
                        int id = op.serviceId();
                        if(!identity.isAuthorizedToProvide(op.serviceId()) && !unAuthIds.ContainsKey(id)){
                            unAuthIds.Add(id,true);
                        }
                    }

                    // Example: operations with ids 5, 5 and 7 and an identity authorized for
                    // neither produce a log line naming 5 and 7 once each, and a -1 result with
                    // category NOT_AUTHORIZED.
                    if (unAuthIds.Count > 0) {
                        StringBuilder sb = new StringBuilder();
                        sb.Append("Contribution Register Failure, Service Ids: ");
                        bool first = true;

                        foreach(int serviceId in unAuthIds.Keys){
                            if(!first){
                                sb.Append(", ");
                            }
                            first = false;
                            sb.Append(serviceId);
                        }
                        sb.Append(" not Authorized");

                        getLogger().log(TraceLevel.Info, sb.ToString());
                        continuation.onComplete(new DetailedResult(
                                                    -1,
                                                    "Not Authorized",
                                                    s_source,
                                                    ADMIN_CAT_NOT_AUTHORIZED,
                                                    null)
                            , service);
                        return;
                    }
                }
            }
            continuation.onComplete(result, service);
        }

        /// <summary>
        /// Pass-through wrapper between the comm response path and the job's continuation.
        /// </summary>
        private class RegistrationCompletionCallback : ServiceManager_Types.CompletionCallback {
            public RegistrationCompletionCallback(ServiceManager_Types.CompletionCallback continuation) {
                this.continuation = continuation;
            }

            public virtual void onComplete(DetailedResult result, ServiceImpl service) {
                this.continuation.onComplete(result, service);
            }

            private ServiceManager_Types.CompletionCallback continuation;
        }

        /// <summary>
        /// Final step of every register job. On success, a service not yet in the map is marked as
        /// a publisher and stored; a service already there must be the same object and a publisher,
        /// which is the double-registration success case from registerServiceImpl. Then the
        /// ServiceRegistered or ServiceRegisterFailure event is published, the caller's callback
        /// runs, and the announcement observer, if set, runs last.
        /// </summary>
        private void registerServiceCompleteCb(
                                            DetailedResult result,
                                            ServiceImpl service,
                                            ServiceName serviceName,
                                            CorrelationID correlationId,
                                            ServiceManager_Types.CompletionCallback callback) {
            d_logger.verbose("In registerServiceCompeleteCb");

            EventImpl evt = null;
            if (!result.isFailure()) {
                ServiceImpl svcObject = getService(serviceName);
                if (null != svcObject) {
                    Trace.Assert(svcObject == service);
                    Trace.Assert(svcObject.isPublisher());
                }
                else {
                    service.setPublisher(PublishEventMakerImpl.getInstance());
                    lock (d_servicesMap)
                    {
                        d_servicesMap[serviceName] = service;
                    }
                }
                evt = AdminEventsUtil.createServiceStatusEvent(
                        getAdminSchema(), SERVICE_REGISTERED, correlationId, serviceName.ToString()
                        );
                d_logger.verbose("Creating Register Success event");

            } else {
                evt = AdminEventsUtil.createServiceStatusEvent(
                        getAdminSchema(), SERVICE_REGISTER_FAILURE, result.source(),
                        result.resultCode(), result.category(), result.resultText(), result.subcategory(), correlationId, serviceName.ToString()
                        );
                d_logger.verbose("Creating Register Failure event");
            }
            if (evt != null) {
                d_eventPublisher.publishEvent(evt);
            }
            if (callback != null) {
                callback.onComplete(result, service);
            }
            if(d_registrationAnnouncementCb != null) {
                d_registrationAnnouncementCb.onComplete(result, service);
            }
        }

        /// <summary>
        /// Handles the response to re-sending an existing registration on a newly active
        /// connection. On success the connection joins the service's registered list, availability
        /// is republished with the full list, and the resolve service is registered on that
        /// connection too. The indexer expects the registered entry to exist; since its keys are
        /// never removed, it does. In every case the connection stops counting as outstanding,
        /// which may release a waiting failover.
        /// </summary>
        private void registerServiceCompleteAlreadyRegisteredCb(ServiceManagerComm_Type.ResultTypes commResult,
                                                                DetailedResult result,
                                                                ServiceName serviceName,
                                                                ConnectionContext connectionContext)
        {
            lock (d_mutexForRegistration)
            {
                if (ServiceManagerComm_Type.ResultTypes.SUCCESS == commResult)
                {
                    LinkedList<ConnectionContext> connections = d_registeredConnectionMap[serviceName];
                    connections.AddLast(connectionContext);
                    EventImpl evt = createServiceAvailabilityInfo(serviceName, connections);
                    d_eventPublisher.publishEvent(evt);
                    ServiceImpl service = getService(serviceName);
                    if (service != null)
                    {
                        if (service.subscriberResolutionServiceId() != null)
                        {
                            registerResolveService(service.subscriberResolutionServiceId().Value, service.providerIdentity(), connectionContext);
                        }
                    }
                }

                deleteFromResponsePendingConnectionMap(serviceName, connectionContext);
            }
        }

        /// <summary>
        /// Connections the identity is authorized on go to the front and all others to the back, so
        /// authorized connections are tried first. A null identity sends every connection to the
        /// back.
        /// </summary>
        private void addConnectionContextToDeque(
                                            LinkedList<ConnectionContext> orderedList,
                                            ConnectionContext ctx,
                                            UserHandleImpl identity
                                            ) {

            if (identity != null && identity.isAuthorized(ctx)) {
                orderedList.AddFirst(ctx);
            } else {
                orderedList.AddLast(ctx);
            }
        }

        /// <summary>
        /// Fills orderedList from the set's keys in enumeration order. Example: A, B, C with B and
        /// C authorized yields C, B, A, because each authorized connection is pushed in front of
        /// the one before.
        /// </summary>
        private void getOrderedConnectionContext(LinkedList<ConnectionContext> orderedList, Dictionary<ConnectionContext, int> originalSet, UserHandleImpl identity) {
            ICollection<ConnectionContext> connections_keys = originalSet.Keys;
            foreach (ConnectionContext ctx in connections_keys) {
                addConnectionContextToDeque(orderedList, ctx, identity);
            }
        }

        /// <summary>
        /// Starts the sequential phase of registration. It builds a queue from all active
        /// connections, records it as the service's pending registration (replacing any earlier one
        /// for that name), and sends on the first connection that accepts. The queue object is
        /// shared with the pending entry, so connectionActive can append connections that become
        /// active later. With no active connection nothing is sent, and the registration waits in
        /// the pending map.
        /// </summary>
        private void sendRegistrationRequest(
                                ServiceImpl service,
                                UserHandleImpl providerIdentity,
                                ServiceRegistrationOptionsImpl registrationOptions,
                                ServiceManager_Types.CompletionCallback callback) {

            lock (d_mutexForRegistration) {

                LinkedList<ConnectionContext> orderedConnection = new LinkedList<ConnectionContext>();
                getOrderedConnectionContext(orderedConnection, d_activeConnectionSet, providerIdentity);

                ServiceName serviceName = service.serviceName();

                PendingRegistrationContext pendingRegistrationContext =  new PendingRegistrationContext(service, orderedConnection, callback);

                d_pendingConnectionMap[serviceName] = pendingRegistrationContext;
                sendNextRegistrationRequest(service,
                                            providerIdentity,
                                            registrationOptions,
                                            callback);
            }
        }

        /// <summary>
        /// Handles one connection's registration response. Until the service has a registered
        /// connection, the first definitive response (anything but FAILED_TO_SEND) goes to the job
        /// callback and ends the job. A hard failure drops the pending registration. A success
        /// records the connection, publishes availability, registers the resolve service and fans
        /// out to all remaining queued connections. FAILED_TO_SEND moves on to the next queued
        /// connection. Example: A fails to send, so B is tried; B succeeds and C is sent; C's
        /// success only adds C.
        /// </summary>
        private void handleRegistrationResponse(ServiceManagerComm_Type.ResultTypes commResult,
                                                DetailedResult result,
                                                ServiceName serviceName,
                                                ServiceImpl service,
                                                UserHandleImpl providerIdentity,
                                                ServiceRegistrationOptionsImpl options,
                                                ConnectionContext ctx,
                                                ServiceManager_Types.CompletionCallback callback) {
            if (Logger.isLoggable(TraceLevel.Verbose)) {
                d_logger.verbose("handleRegistrationResponse called");
            }
            lock (d_mutexForRegistration) {
                LinkedList<ConnectionContext> orderedConnection = null;
                if (!d_registeredConnectionMap.TryGetValue(serviceName, out orderedConnection)) {

                    if (commResult != ServiceManagerComm_Type.ResultTypes.FAILED_TO_SEND) {
                        if (ServiceManagerComm_Type.ResultTypes.SUCCESS != commResult) {
                            d_logger.error("Service Register Failed for " + serviceName + " With DetailedResult = " + result + " On Connection " + ctx);
                        }
                        callback.onComplete(result, service);
                    }
                }

                // Done for every response, before any early return, so failover never waits on a
                // connection that has already answered.
                deleteFromResponsePendingConnectionMap(serviceName, ctx);

                if (ServiceManagerComm_Type.ResultTypes.SUCCESS != commResult &&
                    ServiceManagerComm_Type.ResultTypes.FAILED_TO_SEND != commResult) {
                    getLogger().log(TraceLevel.Verbose,string.Format(
                                      "Erasing serviceName {0} from pendingRegistration Map.Registration failed with result code not FAILED_TO_SEND. reult: {1}",
                                      serviceName, result.ToString()));
                    // Removing the pending entry stops both the FAILED_TO_SEND retry and
                    // connectionActive from sending again for this service.
                    d_pendingConnectionMap.Remove(serviceName);
                    return;
                }

                if (ServiceManagerComm_Type.ResultTypes.SUCCESS == commResult) {
                    LinkedList<ConnectionContext> connections = null;
                    if (!d_registeredConnectionMap.TryGetValue(serviceName, out connections)) {
                        connections = new LinkedList<ConnectionContext>();
                        d_registeredConnectionMap.Add(serviceName, connections);
                    }
                    connections.AddLast(ctx);
                    EventImpl evt = createServiceAvailabilityInfo(serviceName, connections);
                    d_eventPublisher.publishEvent(evt);
                    // The resolve-service registration uses the same connection that just accepted
                    // the service.
                    if (service.subscriberResolutionServiceId() != null) {
                        registerResolveService(service.subscriberResolutionServiceId().Value, providerIdentity, ctx);
                    }
                    if (d_pendingConnectionMap.ContainsKey(serviceName)) {
                        sendAllRemainingRegistrationRequest(serviceName,
                                                            service,
                                                            providerIdentity,
                                                            options,
                                                            callback);
                    }
                }
                else {
                    sendNextRegistrationRequest(service,
                                                providerIdentity,
                                                options,
                                                callback);
                }
            }
        }

        /// <summary>
        /// Sends on every connection still queued without waiting for any response, then deletes
        /// the pending entry. From then on, connectionActive treats the service as registered and
        /// re-sends it through the already-registered path. A connection whose send does not go out
        /// is not recorded as outstanding.
        /// </summary>
        private void sendAllRemainingRegistrationRequest(
                                             ServiceName serviceName,
                                             ServiceImpl service,
                                             UserHandleImpl providerIdentity,
                                             ServiceRegistrationOptionsImpl options,
                                             ServiceManager_Types.CompletionCallback callback) {
            if (!d_pendingConnectionMap.ContainsKey(serviceName)) {
                return;
            }
            PendingRegistrationContext pendingRegistrationCtx = d_pendingConnectionMap[serviceName];

            LinkedList<ConnectionContext> connections = pendingRegistrationCtx.connections();
            while (connections.Count > 0)
            {
                ConnectionContext connection = connections.First.Value;
                connections.RemoveFirst();
                var registerSubscriptionServiceCallback = new RegisterSubscriptionServiceCallback(
                    this, serviceName, service, providerIdentity, options, connection, callback);
                sendRegisterSubscriptionService(serviceName,
                                                    service,
                                                    providerIdentity,
                                                    options,
                                                    new ServiceManagerCommCallback(registerSubscriptionServiceCallback.onComplete),
                                                    connection);
            }
            d_pendingConnectionMap.Remove(serviceName);
        }

        /// <summary>
        /// Binds one connection to a registration attempt, so the comm's response is routed back to
        /// handleRegistrationResponse together with that connection.
        /// </summary>
        private class RegisterSubscriptionServiceCallback {
            public RegisterSubscriptionServiceCallback(
                ServiceManagerImpl enclosingInstance, ServiceName serviceName, ServiceImpl service, UserHandleImpl providerIdentity,
                ServiceRegistrationOptionsImpl options, ConnectionContext context, ServiceManager_Types.CompletionCallback callback) {

                d_serviceName = serviceName;
                d_service = service;
                d_providerIdentity = providerIdentity;
                d_options = options;
                d_context = context;
                d_callback = callback;

                d_enclosingInstance = enclosingInstance;
            }

            public void onComplete(ServiceManagerComm_Type.ResultTypes commResult, DetailedResult result) {
                d_enclosingInstance.handleRegistrationResponse(commResult,
                                                               result,
                                                               d_serviceName,
                                                               d_service,
                                                               d_providerIdentity,
                                                               d_options,
                                                               d_context,
                                                               d_callback);
            }

            private ServiceName d_serviceName;
            private ServiceImpl d_service;
            private UserHandleImpl d_providerIdentity;
            private ServiceRegistrationOptionsImpl d_options;
            private ConnectionContext d_context;
            private ServiceManager_Types.CompletionCallback d_callback;

            private ServiceManagerImpl d_enclosingInstance;
        }

        /// <summary>
        /// Asks the comm to send on one connection. A nonzero return means nothing was sent, and it
        /// is passed back unchanged so callers can try another connection. Only a zero return
        /// records the connection as awaiting a response.
        /// </summary>
        private int sendRegisterSubscriptionService(
                                    ServiceName serviceName,
                                    ServiceImpl service,
                                    UserHandleImpl identity,
                                    ServiceRegistrationOptionsImpl registrationOptions,
                                    ServiceManagerCommCallback callback,
                                    ConnectionContext connectionContext) {
            d_logger.verbose("In sendRegisterSubscriptionService");
            int result = d_serviceManagerComm.registerSubscriptionRequestService(
                                                service,
                                                identity,
                                                registrationOptions,
                                                callback,
                                                connectionContext);
            if (result != 0) return result;
            LinkedList<ConnectionContext> contexts = null;

            if (!d_responsePendingConnectionMap.TryGetValue(serviceName, out contexts)) {
                contexts = new LinkedList<ConnectionContext>();
                d_responsePendingConnectionMap.Add(serviceName, contexts);
            }
            contexts.AddLast(connectionContext);

            return 0;
        }

        /// <summary>
        /// Clears one outstanding response and removes the service key once its list is empty. When
        /// no response is outstanding for any service, a stored failover callback fires once and is
        /// cleared. Callers hold d_mutexForRegistration, so that callback runs under this lock.
        /// </summary>
        private void deleteFromResponsePendingConnectionMap(ServiceName serviceName, ConnectionContext ctx) {
            // Removes this connection context from the map
            LinkedList<ConnectionContext> orderedConnection = null;
            if (!d_responsePendingConnectionMap.TryGetValue(serviceName, out orderedConnection)) {
                return;
            }
            orderedConnection.Remove(ctx);
            if (orderedConnection.Count == 0) {
                d_responsePendingConnectionMap.Remove(serviceName);
            }

            // call failover callback, if all pending registration is complete.
            if (d_responsePendingConnectionMap.Count == 0 && d_failOverCallBack != null) {
                if (Logger.isLoggable(TraceLevel.Verbose)) {
                    d_logger.verbose("No  more registration in progress, calling the call back");
                }
                d_failOverCallBack.onCompletion();
                d_failOverCallBack = null;
            }
        }

        /// <summary>
        /// Completes at once when no registration response is outstanding. Otherwise it stores the
        /// callback for deleteFromResponsePendingConnectionMap, replacing any callback already
        /// waiting. A null callback with nothing pending is ignored.
        /// </summary>
        public void failover(CompletionCallback callback) {
            d_logger.verbose("In FailOver");
            lock(d_mutexForRegistration) {
                if (d_responsePendingConnectionMap.Count == 0) {
                    d_logger.verbose("No registration in progress, calling the call back");
                    if(callback != null)
                           callback.onCompletion();
                    return;
                }
                d_failOverCallBack = callback;
            }
        }


        /// <summary>
        /// Creates the comm on first use from the platform proxy's protocol mode, picking V2 or V3.
        /// Any other mode only logs a warning and leaves the comm null. Once set, the comm is kept
        /// for the manager's lifetime.
        /// </summary>
        private void loadServerManagerComm() {

            if (d_serviceManagerComm != null) {
                return;
            }
            PlatformProxy.ProtocolMode protocol = d_platformProxy.protocolMode();
            d_logger.verbose(String.Format("Loading ServiceManagerComm version = {0}", protocol));
            if (PlatformProxy.ProtocolMode.PROTOCOL_V2 == protocol) {
                d_serviceManagerComm = new ServiceManagerCommV2(d_platformProxy, d_sessionId);
                return;
            }

            if (PlatformProxy.ProtocolMode.PROTOCOL_V3 == protocol) {
                d_serviceManagerComm = new ServiceManagerCommV3(d_platformProxy, d_sessionId);
                return;
            }
            d_logger.warning(String.Format("protocol is nether V2 nor V3"));
        }

        /// <summary>
        /// Stops only the job queues; registrations and connection state are left as they are.
        /// </summary>
        public void stop() {
            d_jobManager.stop();
        }

        /// <summary>
        /// Adds a newly live connection and ignores duplicate notices. Each pending registration
        /// not yet registered anywhere gets the connection queued, at the front if its provider is
        /// authorized on it. If it is now the only queued connection and no response is
        /// outstanding, a request goes out on it with options rebuilt from the service's stored
        /// group and priority. Every service in the registered map, including one whose connections
        /// all went down, is re-registered on the new connection.
        /// </summary>
        public void connectionActive(ConnectionContext ctx) {
            d_logger.verbose(String.Format("ServiceManagerImpl::connectionActive({0})",ctx));

            lock (d_mutexForRegistration) {
                // Loading here, under the lock and before any send on this connection, makes the
                // comm available to every later send, provided the protocol mode is V2 or V3.
                loadServerManagerComm();
                if (d_activeConnectionSet.ContainsKey(ctx)) {
                    getLogger().info(ctx + " --> connectionActive : Skipping duplicate nontification");
                    return;
                }
                d_activeConnectionSet.Add(ctx, 1);
                foreach(KeyValuePair<ServiceName,PendingRegistrationContext> pendingCtx in d_pendingConnectionMap){
                    ServiceName curServiceName  = pendingCtx.Key;
                    PendingRegistrationContext pendingRegCtx = pendingCtx.Value;
                    if(!d_registeredConnectionMap.ContainsKey(curServiceName)){
                        LinkedList<ConnectionContext> orderedConnection = pendingRegCtx.connections();
                        addConnectionContextToDeque(orderedConnection,ctx,pendingRegCtx.service().providerIdentity());
                        // A count of 1 with no outstanding response means the registration had
                        // stalled for lack of connections. Otherwise an attempt is in flight, and
                        // its FAILED_TO_SEND handling will reach this connection in turn.
                        if(orderedConnection.Count == 1 &&
                           !d_responsePendingConnectionMap.ContainsKey(curServiceName)){
                            // Only if this connection context is the first one then only send a new registration request
                            // on this connection context
                            ServiceImpl service = pendingRegCtx.service();
                            ServiceRegistrationOptionsImpl registrationOptions =
                                new ServiceRegistrationOptionsImpl();
                            registrationOptions.setGroupId(service.groupId());
                            registrationOptions.setServicePriority(service.priority());

                            sendNextRegistrationRequest(service,
                                                        service.providerIdentity(),
                                                        registrationOptions,
                                                        pendingRegCtx.callback());
                        }
                    }
                }
                ICollection<ServiceName> registered_services = d_registeredConnectionMap.Keys;
                foreach(ServiceName serviceName in registered_services){
                    if (Logger.isLoggable(TraceLevel.Verbose)) {
                        d_logger.verbose("sendRegistrationRequest for already registered service " + serviceName);
                    }
                    sendRegistrationRequestAlreadyRegistered(getService(serviceName), ctx);
                }
            }
        }

        /// <summary>
        /// Removes a connection from the active set and from each service's registered list,
        /// republishing availability only for services that had it. Unknown connections are
        /// ignored, and registered entries remain even when their lists become empty.
        /// </summary>
        public void connectionDown(ConnectionContext ctx) {
            d_logger.log(TraceLevel.Verbose, String.Format("{0} --> connectionDown.", ctx));

            lock (d_mutexForRegistration) {
                bool success = d_activeConnectionSet.Remove(ctx);
                if (!success) {
                    getLogger().info(" --> Skipping down from unknown connection " + ctx);
                    return;
                }
                foreach (KeyValuePair<ServiceName, LinkedList<ConnectionContext>> pair in d_registeredConnectionMap) {
                    d_logger.log(TraceLevel.Verbose, String.Format("Removing Connection {0} for service {1}", ctx, pair.Key));
                    LinkedList<ConnectionContext> connections = pair.Value;
                    if (connections.Remove(ctx)) {
                        EventImpl evt = createServiceAvailabilityInfo(pair.Key, connections);
                        d_eventPublisher.publishEvent(evt);
                    }
                }
            }
        }




        /// <summary>
        /// Converts each connection to its server address string through the platform proxy, in
        /// list order, and lets the message factory build the event. An empty list gives a message
        /// listing no servers.
        /// </summary>
        private EventImpl createServiceAvailabilityInfo(ServiceName serviceName, LinkedList<ConnectionContext> contexts) {

            List<string> serverAddresses = new List<string>();

            foreach (ConnectionContext ctx in contexts) {
                SessionOptions.ServerAddress addr = d_platformProxy.getServerAddress(ctx);
                serverAddresses.Add(addr.ToString());
            }

            return  d_msgFactory.createServiceAvailabilityInfoMessage(getAdminSchema(),
                                                                      serviceName,
                                                                      serverAddresses);
        }

        /// <summary>
        /// Re-sends a stored registration on one connection, using the service's stored identity,
        /// group and priority. The response goes to registerServiceCompleteAlreadyRegisteredCb
        /// rather than to the job path. A send that does not go out is neither retried nor
        /// recorded.
        /// </summary>
        private void sendRegistrationRequestAlreadyRegistered(ServiceImpl service, ConnectionContext ctx) {

            ServiceName serviceName = service.serviceName();
            ServiceRegistrationOptionsImpl registrationOptions = new ServiceRegistrationOptionsImpl();
            registrationOptions.setGroupId(service.groupId());
            registrationOptions.setServicePriority(service.priority());
            var alreadyRegisteredCallback = new AlreadyRegisteredCallback(serviceName, ctx, this);
            sendRegisterSubscriptionService(serviceName,
                                            service,
                                            service.providerIdentity(),
                                            registrationOptions,
                                            new ServiceManagerCommCallback(alreadyRegisteredCallback.onComplete),
                                            ctx);
        }

        /// <summary>
        /// Routes a re-registration response back with its service name and connection.
        /// </summary>
        private class AlreadyRegisteredCallback {
            public AlreadyRegisteredCallback(ServiceName serviceName, ConnectionContext connectionContext, ServiceManagerImpl enclosingInstance) {
                d_serviceName = serviceName;
                d_connectionContext = connectionContext;
                d_enclosingInstance = enclosingInstance;
            }

            public void onComplete(ServiceManagerComm_Type.ResultTypes commResult,DetailedResult result) {
                d_enclosingInstance.registerServiceCompleteAlreadyRegisteredCb(commResult, result, d_serviceName, d_connectionContext);
            }

            private ServiceName d_serviceName;
            private ConnectionContext d_connectionContext;

            private ServiceManagerImpl d_enclosingInstance;
        }

        /// <summary>
        /// Takes queued connections from the front until one send goes out (return 0). Connections
        /// whose send did not go out have already been removed from the queue. Does nothing if the
        /// service has no pending registration, as after a success fan-out or a hard failure.
        /// </summary>
        private void sendNextRegistrationRequest(
                                ServiceImpl service,
                                UserHandleImpl providerIdentity,
                                ServiceRegistrationOptionsImpl options,
                                ServiceManager_Types.CompletionCallback callback) {

            ServiceName serviceName = service.serviceName();
            if (!d_pendingConnectionMap.ContainsKey(serviceName)) {
                return;
            }
            PendingRegistrationContext pendingRegistrationCtx = d_pendingConnectionMap[serviceName];

            LinkedList<ConnectionContext> connections = pendingRegistrationCtx.connections();
            int result = 1;
            while (result != 0 && connections.Count > 0)
            {
                ConnectionContext connection = connections.First.Value;
                connections.RemoveFirst();
                var registerSubscriptionServiceCallback = new RegisterSubscriptionServiceCallback(
                    this, serviceName, service, providerIdentity, options, connection, callback);
                result = sendRegisterSubscriptionService(serviceName,
                                                            service,
                                                            providerIdentity,
                                                            options,
                                                            new ServiceManagerCommCallback(registerSubscriptionServiceCallback.onComplete),
                                                            connection);
            }
            // result stays 1 when the queue was empty from the start, so this also logs when no
            // connection is active.
            if (result != 0)
            {
                getLogger().warning("Could not send Registration Request over any connection");
            }
        }

        /// <summary>
        /// Optional hook a running job uses to abort its work when cancelled.
        /// </summary>
        public interface JobCancellationCallback {
            void onJobCancel();
        }

        /// <summary>
        /// Runs a job's work; each call of the given callback completes the job and advances its
        /// queue.
        /// </summary>
        public interface JobStartFunction {
            void start(ServiceManager_Types.CompletionCallback callback);
        }

        /// <summary>
        /// Called when a job has finished or been skipped, so the owning queue can start its next
        /// job.
        /// </summary>
        public interface JobContinuationCallback {
            void onJobCompletion();
        }

        /// <summary>
        /// One queued open or register operation with a three-state lifecycle. The status moves
        /// from IDLE to RUNNING on start, or to CANCELLED from IDLE or RUNNING on cancel. Every
        /// move is a compare-and-swap, so when a start and a cancel race on the same job, exactly
        /// one of them wins.
        /// </summary>
        private class ServiceManagerJob {
            /// <summary>
            /// Sentinel objects compared by reference; they carry no data.
            /// </summary>
            internal class JobStatus {
                public static JobStatus IDLE = new JobStatus();
                public static JobStatus RUNNING = new JobStatus();
                public static JobStatus CANCELLED = new JobStatus();
            }

            private class ServiceJobCompletionCallback : ServiceManager_Types.CompletionCallback {
                private ServiceManagerJob enclosingInstance;

                public ServiceJobCompletionCallback(ServiceManagerJob enclosingInstance) {
                    this.enclosingInstance = enclosingInstance;
                }

                public virtual void onComplete(DetailedResult result, ServiceImpl service) {
                    this.enclosingInstance.onCompletion(result, service);
                }
            }

            public ServiceManagerJob(Logger logger,
                                  int jobId,
                                  ServiceName serviceName,
                                  string jobType,
                                  ServiceManagerImpl.JobStartFunction startOperation,
                                  ServiceManager_Types.CompletionCallback callback,
                                  ServiceManagerImpl.JobCancellationCallback cancelCallback,
                                  ServiceManagerImpl.JobContinuationCallback jobContinuationCallback) {
                d_logger = logger;
                d_serviceName = serviceName;
                d_jobId = jobId;
                d_jobType = jobType;
                d_startOperation = startOperation;
                d_cancelCallback = cancelCallback;
                d_callback = callback;
                d_jobContinuationCallback = jobContinuationCallback;
                d_status = JobStatus.IDLE;

                Trace.Assert(d_startOperation != null);
                Trace.Assert(d_jobContinuationCallback != null);
            }

            /// <summary>
            /// A job still idle runs its start operation with a callback that leads to
            /// onCompletion. Otherwise the job can only have been cancelled while queued, and that
            /// cancellation has already been reported, so start just advances the queue.
            /// </summary>
            public virtual void start() {
                if (Interlocked.CompareExchange(ref d_status, JobStatus.RUNNING, JobStatus.IDLE) == JobStatus.IDLE) {
                    ServiceManager_Types.CompletionCallback methodNameCompletionCallback = new ServiceJobCompletionCallback(this);
                    d_startOperation.start(methodNameCompletionCallback);
                    return;
                }
                Trace.Assert(d_status == JobStatus.CANCELLED);
                d_jobContinuationCallback.onJobCompletion();
                return;
            }

            /// <summary>
            /// Reports the result, then tells the queue the job is done. Each call removes the
            /// queue's head job, so it runs once per job.
            /// </summary>
            public void onCompletion(DetailedResult result, ServiceImpl service) {
                if (d_callback != null) {
                    d_callback.onComplete(result, service);
                }
                d_jobContinuationCallback.onJobCompletion();
            }

            /// <summary>
            /// An idle job is marked cancelled, and its callback gets an abandoned failure; it
            /// stays in the queue until start skips it. A running job is marked cancelled, then
            /// either its cancel hook runs (open jobs cancel their metadata request) or, without a
            /// hook, it completes now with an interrupted failure. An already cancelled job is left
            /// alone.
            /// </summary>
            public void cancel() {
                if (Interlocked.CompareExchange(ref d_status, JobStatus.CANCELLED, JobStatus.IDLE) == JobStatus.IDLE) {
                    if (null != d_callback) {
                        string message = String.Format("Job {0} for service {1} abandoned", d_jobType, d_serviceName);
                        d_callback.onComplete(new DetailedResult(1,
                                                                message,
                                                                s_source),
                            null);
                        return;
                    }
                }
                else if (Interlocked.CompareExchange(ref d_status, JobStatus.CANCELLED, JobStatus.RUNNING) == JobStatus.RUNNING) {
                    if (null != d_cancelCallback) {
                        d_cancelCallback.onJobCancel();
                        return;
                    }
                    string message = String.Format("Active Job {0} for service {1} interrupted", d_jobType, d_serviceName);
                    onCompletion(new DetailedResult(1,
                                                   message,
                                                   s_source),
                                null);
                }
            }

            // Accessors

            public ServiceName ServiceName {
                get {
                    return d_serviceName;
                }
            }

            public String JobType {
                get {
                    return d_jobType;
                }
            }

            public int jobId {
                get {
                    return d_jobId;
                }
            }

            private Logger d_logger;

            private ServiceName d_serviceName;

            private int d_jobId;

            private string d_jobType;

            private ServiceManagerImpl.JobStartFunction d_startOperation;

            private ServiceManager_Types.CompletionCallback d_callback;

            private ServiceManagerImpl.JobCancellationCallback d_cancelCallback;

            private ServiceManagerImpl.JobContinuationCallback d_jobContinuationCallback;

            private JobStatus d_status;
        }

        /// <summary>
        /// Fixed array of FIFO queues. A queue's first job is the running one and the rest wait; a
        /// job leaves its queue only when its continuation calls deleteAndRunNext. The state moves
        /// from RUNNING to STOPPING to STOPPED and never back.
        /// </summary>
        internal class ServiceJobManager {
            private enum STATE {
                STOPPING = 0,
                STOPPED = 1,
                RUNNING = 2
            }

            private class ServiceJobManagerContinuationCallback : ServiceManagerImpl.JobContinuationCallback {
                private int d_queueId;
                private ServiceJobManager d_enclosingInstance;

                public ServiceJobManagerContinuationCallback(int queueId, ServiceJobManager enclosingInstance) {
                    d_queueId = queueId;
                    d_enclosingInstance = enclosingInstance;
                }

                /// <summary>
                /// Knows its queue index, so completion removes the head of the right queue.
                /// </summary>
                public virtual void onJobCompletion() {
                    d_enclosingInstance.deleteAndRunNext(d_queueId);
                }
            }

            /// <summary>
            /// Requires at least one queue; all queues start empty and the manager starts in
            /// RUNNING.
            /// </summary>
            public ServiceJobManager(int numQueues, Logger logger) {
                System.Diagnostics.Trace.Assert(numQueues > 0);
                d_queues = new LinkedList<ServiceManagerImpl.ServiceManagerJob>[numQueues];
                for (int i = 0; i < numQueues; i++) {
                    d_queues[i] = new LinkedList<ServiceManagerImpl.ServiceManagerJob>();
                }
                d_logger = logger;
                d_state = STATE.RUNNING;
                d_mutex = new Object();
            }

            /// <summary>
            /// Removes the finished head job and starts the next one outside the lock. After stop,
            /// the next job is cancelled and then started; start finds it cancelled and calls its
            /// continuation, which re-enters here. Each remaining job is drained this way and
            /// reports an abandoned failure to its callback, if it has one. Example: after stop,
            /// queue [done, J2, J3] cancels and skips J2, then J3, leaving the queue empty.
            /// </summary>
            private void deleteAndRunNext(int queueId)
            {
                ServiceManagerImpl.ServiceManagerJob nextJob = null;
                LinkedList<ServiceManagerImpl.ServiceManagerJob> queue = d_queues[queueId];
                bool run;
                ServiceManagerImpl.ServiceManagerJob completedJob;
                lock (d_mutex) {
                    // The running flag is read under the same lock as the queue, so it matches the
                    // snapshot taken here.
                    run = d_state == STATE.RUNNING;
                    completedJob = queue.First.Value;
                    queue.RemoveFirst();
                    if (queue.Count > 0) {
                        nextJob = queue.First.Value;
                    }
                }
                d_logger.verbose(string.Format(
                                    "Completed job {0} for service {1} in queue: {2}",
                                    completedJob.JobType,
                                    completedJob.ServiceName,
                                    queueId));
                if (null == nextJob)
                {
                    d_logger.verbose("No more pending Jobs in queue " + queueId);
                    return;
                }
                if (!run) {
                    d_logger.verbose(string.Format(
                                        "Cancelling next pending job {0} for service {1} in queue: {2}",
                                        nextJob.JobType,
                                        nextJob.ServiceName,
                                        queueId));
                    nextJob.cancel();
                }
                d_logger.verbose(string.Format(
                                    "Starting next pending job {0} for service {1} in queue: {2}",
                                    nextJob.JobType,
                                    nextJob.ServiceName,
                                    queueId));
                nextJob.start();
                return;
            }

            /// <summary>
            /// Builds the job with a continuation tied to its queue. Then it either rejects the job
            /// because the manager is not running, defers it behind the queue's head, or starts it
            /// at once on the calling thread, in which case the start operation may run before
            /// submitJob returns.
            /// </summary>
            public virtual void submitJob(int jobId,
                                          ServiceName serviceName,
                                          String jobType,
                                          ServiceManagerImpl.JobStartFunction startOperation,
                                          ServiceManagerImpl.JobCancellationCallback cancelFunction,
                                          ServiceManager_Types.CompletionCallback callback) {
                // The queue index is the service name's hash modulo the queue count, so every job
                // for one service lands in the same queue and runs in submission order. The hash's
                // sign bit is cleared first, so a negative hash still gives a valid index.
                int queueId = (serviceName.GetHashCode() & 0x7fffffff) % d_queues.Length;
                d_logger.verbose(string.Format("Adding job {0} for service {1} to queue: {2}",
                                                jobType,
                                                serviceName,
                                                queueId));

                ServiceManagerImpl.JobContinuationCallback jobContinuationCallback = new ServiceJobManagerContinuationCallback(queueId, this);
                ServiceManagerImpl.ServiceManagerJob newJob =
                                            new ServiceManagerImpl.ServiceManagerJob(d_logger,
                                                                                     jobId,
                                                                                     serviceName,
                                                                                     jobType,
                                                                                     startOperation,
                                                                                     callback,
                                                                                     cancelFunction,
                                                                                     jobContinuationCallback);

                LinkedList<ServiceManagerImpl.ServiceManagerJob> queue = d_queues[queueId];
                ServiceManagerImpl.ServiceManagerJob existingJob = null;
                lock (d_mutex) {
                    // A rejected job gets a failure with code 1 and a null service and never
                    // enters a queue; with no callback it is dropped silently.
                    if (STATE.RUNNING != d_state) {
                        if (callback != null) {
                            // NOTE: Doing a callback while holding a lock is potentially unsafe, so, if the callback is available,
                            // we need to temporaryly release the lock
                            Monitor.Exit(d_mutex);
                            try {
                                string message = string.Format("Job {0} for service {1} cannot be submitted.",
                                                               jobType,
                                                               serviceName);
                                d_logger.verbose(message);
                                callback.onComplete(new DetailedResult(1,
                                                                      message,
                                                                      s_source),
                                                    null);
                            } finally {
                                // NOTE: re-acquire the lock after ensuring that it will get released in any case (e.g., if an exception 
                                // gets thrown)
                                Monitor.Enter(d_mutex);
                            }
                        }
                        return;
                    }
                    queue.AddLast(newJob);
                    // queue holds more than one job if a job is currently active or queued
                    if (queue.Count > 1) {
                        existingJob = queue.First.Value;
                    }
                }
                if (existingJob != null) {
                    d_logger.verbose(string.Format(
                                        "Deferring Job {0} for service {1} due to {2} for service {3}",
                                        jobType,
                                        serviceName,
                                        existingJob.JobType,
                                        existingJob.ServiceName));
                    return;
                }

                d_logger.verbose(string.Format(
                                    "Starting first Job {0} for service {1} in queue : {2}",
                                    newJob.JobType,
                                    newJob.ServiceName,
                                    queueId));
                // Started outside d_mutex, in line with the rule of not calling out while holding
                // it.
                newJob.start();
            }

            /// <summary>
            /// The first caller cancels each queue's head job, marks the manager stopped, and wakes
            /// any concurrent caller waiting in the STOPPING branch. A caller arriving after
            /// STOPPED returns at once. While stopImplLocked releases the lock, new submissions are
            /// refused because the state is no longer RUNNING.
            /// </summary>
            public void stop() {
                lock (d_mutex) {
                    if (STATE.RUNNING == d_state) {
                        d_state = STATE.STOPPING;
                        stopImplLocked();
                        d_state = STATE.STOPPED;
                        Monitor.PulseAll(d_mutex);
                    }
                    else if (STATE.STOPPING == d_state) {
                        while (STATE.STOPPED != d_state) {
                            Monitor.Wait(d_mutex);
                        }
                    }
                }
                d_logger.verbose("ServiceJobManager Stopped");
            }

            /// <summary>
            /// Only head jobs are cancelled here; the jobs queued behind them are cancelled by
            /// deleteAndRunNext as each head finishes.
            /// </summary>
            private void stopImplLocked() {
                foreach (LinkedList<ServiceManagerImpl.ServiceManagerJob> queue in d_queues) {
                    if (queue.Count != 0) {
                        //queue not empty;
                        //We need only call cancel on item at head.
                        ServiceManagerImpl.ServiceManagerJob job = queue.First.Value;
                        // NOTE: Doing a callback while holding a lock is potentially unsafe, so we need to temporaryly release the lock
                        Monitor.Exit(d_mutex);
                        try {
                            d_logger.info(string.Format("Job {0} for service {1} abandoned.",
                                                       job.JobType,
                                                       job.ServiceName));
                            job.cancel();
                        }
                        finally {
                            // NOTE: re-acquire the lock after ensuring that it will get released in any case (e.g., if an exception 
                            // gets thrown)
                            Monitor.Enter(d_mutex);
                        }
                    }
                }
            }

            /// <summary>
            /// Uses the same hashing as submitJob, so it searches only the queue the job went into.
            /// Example: a hash of -7 masks to 2147483641, which with four queues is queue 1.
            /// Cancels the first job with a matching id and stops; an unknown id does nothing.
            /// </summary>
            public void cancelJob(int jobId, ServiceName serviceName) {
                int queueId = (serviceName.GetHashCode() & 0x7fffffff) % d_queues.Length;
                LinkedList<ServiceManagerImpl.ServiceManagerJob> queue = d_queues[queueId];
                lock (d_mutex) {
                    foreach (ServiceManagerImpl.ServiceManagerJob job in queue) {
                        if (job.jobId == jobId) {
                            // NOTE: Doing a callback while holding a lock is potentially unsafe, so we need to temporaryly release the lock
                            Monitor.Exit(d_mutex);
                            try {
                                job.cancel();
                                break;
                            }
                            finally {
                                // NOTE: re-acquire the lock after ensuring that it will get released in any case (e.g., if an exception 
                                // gets thrown)
                                Monitor.Enter(d_mutex);
                            }
                        }
                    }
                }
            }

            private LinkedList<ServiceManagerImpl.ServiceManagerJob>[] d_queues;

            private Logger d_logger;

            private STATE d_state;

            private readonly object d_mutex;

        }

        /// <summary>
        /// Enough to find a job later: the service name picks the queue and the id picks the job
        /// within it.
        /// </summary>
        private class JobHandle {
            private ServiceName d_serviceName;
            private int d_jobId;

            public JobHandle(ServiceName serviceName, int jobId) {
                d_serviceName = serviceName;
                d_jobId = jobId;
            }

            public ServiceName getServiceName() {
                return d_serviceName;
            }

            public int getJobId() {
                return d_jobId;
            }
        }

        /// <summary>
        /// Open job start hook; it runs openServiceImpl with the job's id, so the metadata request
        /// carries the id used for cancellation.
        /// </summary>
        private class OpenServiceJobStartFunction : JobStartFunction {
            public OpenServiceJobStartFunction(int jobId, ServiceName serviceName, ServiceManagerImpl enclosingInstance) {
                d_jobId = jobId;
                this.serviceName = serviceName;
                this.enclosingInstance = enclosingInstance;
            }

            public void start(ServiceManager_Types.CompletionCallback callback) {
                this.enclosingInstance.openServiceImpl(d_jobId, this.serviceName, callback);
            }

            private int d_jobId;
            private ServiceName serviceName;

            private ServiceManagerImpl enclosingInstance;
        }

        /// <summary>
        /// Cancel hook for running open jobs; it passes the job id on to the metadata manager.
        /// </summary>
        private class OpenJobCancellationCallback : JobCancellationCallback {
            public OpenJobCancellationCallback(int jobId, ServiceManagerImpl enclosingInstance) {
                d_jobId = jobId;
                d_enclosingInstance = enclosingInstance;
            }

            public virtual void onJobCancel() {
                d_enclosingInstance.cancelOpenServiceJob(d_jobId);
            }

            private int d_jobId;
            private ServiceManagerImpl d_enclosingInstance;
        }

        /// <summary>
        /// The job id equals the metadata request id given in getObjectImpl, so this cancels
        /// exactly that job's download.
        /// </summary>
        private void cancelOpenServiceJob(int jobId) {
            d_metadataManager.cancelRequest(jobId);
        }

        /// <summary>
        /// Cancels each id in list order; ids without a job handle are skipped.
        /// </summary>
        public void cancelRequests(IList<CorrelationID> cids) {
            foreach (CorrelationID cid in cids) {
                this.cancel(cid);
            }
        }

        /// <summary>
        /// Looks up the handle under the cid lock but cancels outside it. The handle stays in the
        /// map, so a second cancel reaches a job that is already cancelled or gone from its queue,
        /// and nothing further happens.
        /// </summary>
        public void cancel(CorrelationID cid) {
            JobHandle handle = null;
            lock(d_mutexForCidMap)
            {
                d_cidJobMap.TryGetValue(cid, out handle);
            }

            if (null != handle) {

                d_jobManager.cancelJob(handle.getJobId(), handle.getServiceName());
            }
        }

        /// <summary>
        /// Replaces any earlier observer; null turns announcements off.
        /// </summary>
        public void setRegistrationAnnouncementCb(ServiceManager_Types.CompletionCallback registrationAnnouncementCb) {
            d_registrationAnnouncementCb = registrationAnnouncementCb;
        }

        /// <summary>
        /// State of a registration still looking for its first successful connection: the service,
        /// the job callback to report to, and the live queue of connections not yet tried.
        /// </summary>
        private class PendingRegistrationContext {
            private ServiceImpl d_service;
            private ServiceManager_Types.CompletionCallback d_callback;
            private LinkedList<ConnectionContext> d_connections;

            public PendingRegistrationContext(ServiceImpl service,
                                       LinkedList<ConnectionContext> connections,
                                       ServiceManager_Types.CompletionCallback callback) {
                d_service = service;
                d_callback = callback;
                d_connections = connections;
            }

            public void setService(ServiceImpl service) {
                d_service = service;
            }

            public void setCallback(ServiceManager_Types.CompletionCallback callback) {
                d_callback = callback;
            }

            public void addConnection(ConnectionContext ctx) {
                d_connections.AddLast(ctx);
            }

            public ServiceImpl service() {
                return d_service;
            }

            public ServiceManager_Types.CompletionCallback callback() {
                return d_callback;
            }

            public LinkedList<ConnectionContext> connections() {
                return d_connections;
            }
        }
    }
}
