namespace Talrotrolp.Bravelor
{
    using System;
    using System.Collections.Generic;
    using Talrotrolp.Bravelor.Internal;
    using Talrotrolp.Bravelor.Internal.Authorization.Implementation;
    using Talrotrolp.Bravelor.Internal.Events;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
    using Talrotrolp.Bravelor.Internal.Interfaces;
    using Talrotrolp.Bravelor.Internal.SessionImplementation;

    /// <summary>
    /// A session over which a Provider provides services and publishes data.
    /// </summary>
    public sealed class ProviderSession : AbstractSession, IProviderSession
    {
        private ProviderSessionImpl d_providerSessionImpl;

        public ProviderSession() : this(null, null, null)
        {
        }

        public ProviderSession(SessionOptions options) : this(options, null, null)
        {
        }

        public ProviderSession(
            SessionOptions options,
            ProviderEventHandler eventHandler) : this(options, eventHandler, null)
        {
        }

        /// <summary>
        /// All other constructors funnel here with nulls for the parts they omit.
        /// </summary>
        public ProviderSession(
            SessionOptions options,
            ProviderEventHandler eventHandler,
            EventDispatcher dispatcher)
        {
            // Init is told whether a handler is used, so it must run before the wrapper is
            // installed; with no handler, events are left for the caller to pull.
            bool useEventHandler = eventHandler != null;
            Init(options, dispatcher, useEventHandler);

            if (useEventHandler)
            {
                // The wrapper adapts the public delegate to the internal handler interface and
                // passes this session along with each event.
                var handler = new ProviderEventHandlerWrapper(this, eventHandler);
                SetEventHandler(handler);
            }
        }

        /// <summary>
        /// Called from Init, so d_providerSessionImpl is null until Init has run.
        /// </summary>
        internal override void InitImpl(SessionOptionsImpl sessionOptions, ISessionEventHandler handler, EventDispatcherImpl dispatcher)
        {
            d_providerSessionImpl = new ProviderSessionImpl(sessionOptions, handler, dispatcher);
        }

        private ProviderSessionImpl providerSessionImpl()
        {
            return d_providerSessionImpl;
        }

        internal override ISessionImpl sessionImpl()
        {
            return providerSessionImpl();
        }

        /// <summary>Register the specified service synchronously.</summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="providerIdentity">The identity of the service provider.</param>
        /// <returns>
        /// <see langword="true"/> if the service was successfully registered -
        /// otherwise, <see langword="false"/> if the request to register the service fails.
        /// </returns>
        /// <remarks>
        /// Multiple services can be registered by the same application over the same connection.
        /// A single service can only be registered once.
        /// </remarks>
        /// <seealso cref="RegisterService(string, Identity, ServiceRegistrationOptions)"/>
        public bool RegisterService(string serviceName, Identity providerIdentity)
        {
            // A fresh CorrelationID is made for every synchronous registration; a null options
            // argument becomes null for the implementation.
            return providerSessionImpl().RegisterService(serviceName, (UserHandleImpl)providerIdentity, new CorrelationID(), null);
        }

        /// <summary>Register the specified service synchronously.</summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="providerIdentity">The identity of the service provider.</param>
        /// <param name="registrationOptions">
        /// The set of options used to customize service registration.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if the service was successfully registered -
        /// otherwise, <see langword="false"/> if the request to register the service fails.
        /// </returns>
        /// <remarks>
        /// Multiple services can be registered by the same application over the same connection.
        /// A single service can only be registered once.
        /// </remarks>
        /// <seealso cref="RegisterService(string, Identity)"/>
        public bool RegisterService(
            string serviceName,
            Identity providerIdentity,
            ServiceRegistrationOptions registrationOptions)
        {
            // The null-conditional call lets callers pass null options, which behaves like the
            // two-argument overload.
            return providerSessionImpl().RegisterService(serviceName, (UserHandleImpl)providerIdentity, new CorrelationID(), registrationOptions?.impl());
        }

        /// <summary>Register the specified service asynchronously.</summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="providerIdentity">The identity of the service provider.</param>
        /// <returns>
        /// The underlying <see cref="CorrelationID"/> associated with the asynchronous registration.
        /// </returns>
        /// <remarks>
        /// Multiple services can be registered by the same application over the same connection.
        /// A single service can only be registered once.
        /// </remarks>
        /// <seealso cref="RegisterServiceAsync(string, Identity, ServiceRegistrationOptions)"/>
        public CorrelationID RegisterServiceAsync(string serviceName, Identity providerIdentity)
        {
            // The cast picks the CorrelationID overload; a bare null would be ambiguous with the
            // ServiceRegistrationOptions overload.
            return RegisterServiceAsync(serviceName, providerIdentity, (CorrelationID)null);
        }

        /// <summary>Register the specified service asynchronously.</summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="providerIdentity">The identity of the service provider.</param>
        /// <param name="registrationOptions">
        /// The set of options used to customize service registration.
        /// </param>
        /// <returns>
        /// The underlying <see cref="CorrelationID"/> associated with the asynchronous registration.
        /// </returns>
        /// <remarks>
        /// Multiple services can be registered by the same application over the same connection.
        /// A single service can only be registered once.
        /// </remarks>
        /// <seealso cref="RegisterServiceAsync(string, Identity)"/>
        public CorrelationID RegisterServiceAsync(
            string serviceName,
            Identity providerIdentity,
            ServiceRegistrationOptions registrationOptions)
        {
            return RegisterServiceAsync(serviceName, providerIdentity, null, registrationOptions);
        }

        /// <summary>Register the specified service asynchronously.</summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="providerIdentity">The identity of the service provider.</param>
        /// <param name="correlationId">
        /// If not <see langword="null"/> - the <see cref="CorrelationID"/> which should
        /// be used for the asynchronous registration.
        /// </param>
        /// <returns>
        /// The underlying <see cref="CorrelationID"/> associated with the asynchronous registration.
        /// </returns>
        /// <remarks>
        /// Multiple services can be registered by the same application over the same connection.
        /// A single service can only be registered once.
        /// </remarks>
        /// <seealso cref="RegisterServiceAsync(string, Identity, CorrelationID, ServiceRegistrationOptions)"/>
        public CorrelationID RegisterServiceAsync(
            string serviceName,
            Identity providerIdentity,
            CorrelationID correlationId)
        {
            return RegisterServiceAsync(serviceName, providerIdentity, correlationId, null);
        }

        /// <summary>Register the specified service asynchronously.</summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="providerIdentity">The identity of the service provider.</param>
        /// <param name="correlationId">
        /// If not <see langword="null"/> - the <see cref="CorrelationID"/> which should
        /// be used for the asynchronous registration.
        /// </param>
        /// <param name="registrationOptions">
        /// The set of options used to customize service registration.
        /// </param>
        /// <returns>
        /// The underlying <see cref="CorrelationID"/> associated with the asynchronous registration.
        /// </returns>
        /// <remarks>
        /// Multiple services can be registered by the same application over the same connection.
        /// A single service can only be registered once.
        /// </remarks>
        /// <seealso cref="RegisterServiceAsync(string, Identity, CorrelationID)"/>
        public CorrelationID RegisterServiceAsync(
            string serviceName,
            Identity providerIdentity,
            CorrelationID correlationId,
            ServiceRegistrationOptions registrationOptions)
        {
            // A null id is replaced, so the returned id is never null and can be matched against
            // the registration status events.
            if (correlationId == null)
            {
                correlationId = new CorrelationID();
            }
            
            // The identity cast assumes Identity instances come from this library; a foreign
            // Identity type throws InvalidCastException.
            providerSessionImpl().RegisterServiceAsync(serviceName, (UserHandleImpl)providerIdentity, correlationId, registrationOptions?.impl());
            return correlationId;
        }

        /// <summary>
        /// Activates subServiceCodes in the specified range [rangeBegin, rangeEnd] for
        /// serviceName with the specified priority. serviceName must be registered
        /// with Service Code support; priority can be anything from and including 0
        /// (highest) to and including INT_MAX (lowest).
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="rangeBegin">Range begin.</param>
        /// <param name="rangeEnd">Range end.</param>
        /// <param name="priority">Priority.</param>
        public void ActivateSubServiceCodeRange(String serviceName, int rangeBegin, int rangeEnd, int priority)
        {
            providerSessionImpl().ActivateSubServiceCodeRange(serviceName, rangeBegin, rangeEnd, priority);
        }

        /// <summary>
        /// De-activates subServiceCodes in the specified range [rangeBegin,rangeEnd]
        /// for serviceName. serviceName must be registered with Service
        /// Code support. If serviceName is not registered with
        /// registerService(serviceName,...) this method has no effect
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="rangeBegin">Range begin.</param>
        /// <param name="rangeEnd">Range end.</param>
        public void DeactivateSubServiceCodeRange(string serviceName, int rangeBegin, int rangeEnd)
        {
            providerSessionImpl().DeactivateSubServiceCodeRange(serviceName, rangeBegin, rangeEnd);
        }

        /// <summary>
        /// De-register the specified service.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <returns>
        /// <see langword="true"/> if the service was successfully de-registered - otherwise,
        /// <see langword="false"/> if the request to deregister the service fails.
        /// </returns>
        public bool DeregisterService(string serviceName)
        {
            return providerSessionImpl().DeregisterService(serviceName);
        }

        /// <summary>
        /// Publish the specified Event.
        /// </summary>
        /// <param name="eventToPublish">The Event to be published.</param>
        public void Publish(Event eventToPublish)
        {
            // Null is rejected up front; the cast below also requires an event built by this
            // library.
            Guard.ParameterNotNull(eventToPublish, "eventToPublish");
            providerSessionImpl().Publish((WritableEvent)eventToPublish);
        }

        /// <summary>
        /// Respond to a request with the specified response event.
        /// </summary>
        /// <param name="responseEvent">The Response Event.</param>
        public void SendResponse(Event responseEvent)
        {
            // A plain response is always final.
            SendResponse(responseEvent, false);
        }

        /// <summary>
        /// Respond to or partially respond to a request with the specified response event.
        /// </summary>
        /// <param name="responseEvent">The Response Event.</param>
        /// <param name="isPartialResponse">
        /// If <see langword="true"/> the response is a partial response, and more responses will
        /// follow, otherwise the response is considered final.
        /// </param>
        /// <remarks>
        /// Note a partial response cannot contain error responses.
        /// </remarks>
        public void SendResponse(Event responseEvent, bool isPartialResponse)
        {
            // The cast requires an event built by this library; no null check is made here.
            providerSessionImpl().SendResponse((EventImpl)responseEvent, isPartialResponse);
        }

        /// <summary>Sets the event handler</summary>
        /// <param name="eventType">The event type to trigger this handler</param>
        /// <param name="eventHandler">The event handler</param>
        public void SetEventHandler(ProviderEventHandler eventHandler, Event.EventType eventType)
        {
            // Each call makes a new wrapper, so the handler is tied to this session for the given
            // event type.
            ISessionEventHandler wrappedEventHandler = new ProviderEventHandlerWrapper(this, eventHandler);
            base.SetEventHandler(wrappedEventHandler, eventType);
        }

        /// <summary>
        /// Kept for old callers; it creates one topic from a message instead of a topic list.
        /// </summary>
        [Obsolete("Deprecated since 3.4.0; use CreateTopicsAsync(TopicList, ResolveMode, Identity) or CreateTopics(TopicList, ResolveMode, Identity) instead.")]
        public Topic CreateTopic(Message message)
        {
            Guard.ParameterNotNull(message, "message");
            return providerSessionImpl().CreateTopic((MessageImpl)message);
        }

        public void Resolve(IResolutionList resolutionList)
        {
            // Defaults: services are not registered during resolution and no provider identity is
            // passed.
            Resolve(resolutionList,
                    ResolveMode.DONT_REGISTER_SERVICES,
                    null);
        }

        public void Resolve(IResolutionList resolutionList, ResolveMode resolveMode)
        {
            Resolve(resolutionList,
                    resolveMode,
                    null);
        }

        /// <summary>
        /// Only this library's ResolutionList is accepted; any other IResolutionList fails the cast
        /// guard with a message naming its type.
        /// </summary>
        public void Resolve(IResolutionList resolutionList, ResolveMode resolveMode, Identity providerIdentity)
        {
            Guard.ParameterNotNull(resolutionList, "resolutionList");

            ResolutionList resolutionListImpl = Guard.CastToInternal<ResolutionList>(
                                                    resolutionList,
                                                    String.Format(
                                                        "Unexpected {0} type '{1}'.",
                                                        "IResolutionList",
                                                        resolutionList.GetType()));

            // A new TopicListImpl is built around the list's internal data, so results land back
            // in the caller's ResolutionList.
            providerSessionImpl().Resolve(
                                   new TopicListImpl(
                                       resolutionListImpl.Impl()),
                                   (ProviderSessionImpl.ResolveMode)resolveMode,
                                   (UserHandleImpl)providerIdentity);
        }

        public void CreateTopics(ITopicList topicList)
        {
            CreateTopics(topicList,
                         ResolveMode.DONT_REGISTER_SERVICES,
                         null);
        }

        public void CreateTopics(ITopicList topicList, ResolveMode resolveMode)
        {
            CreateTopics(topicList,
                         resolveMode,
                         null);
        }

        /// <summary>
        /// Only this library's TopicList is accepted; the enum is cast by value, so both
        /// ResolveMode enums must keep matching numbers.
        /// </summary>
        public void CreateTopics(ITopicList topicList, ResolveMode resolveMode, Identity providerIdentity)
        {
            Guard.ParameterNotNull(topicList, "topicList");

            TopicList topicListImpl = Guard.CastToInternal<TopicList>(
                                          topicList,
                                          string.Format("Unexpected {0} type '{1}'.",
                                                        "ITopicList",
                                                        topicList.GetType()));

            providerSessionImpl().CreateTopics(
                                   new TopicListImpl(topicListImpl.impl()),
                                   (ProviderSessionImpl.ResolveMode)resolveMode,
                                   (UserHandleImpl)providerIdentity);
        }

        public void ResolveAsync(IResolutionList resolutionList)
        {
            ResolveAsync(resolutionList,
                         ResolveMode.DONT_REGISTER_SERVICES,
                         null);
        }

        public void ResolveAsync(IResolutionList resolutionList, ResolveMode resolveMode)
        {
            ResolveAsync(resolutionList,
                         resolveMode,
                         null);
        }

        public void ResolveAsync(IResolutionList resolutionList, ResolveMode resolveMode, Identity providerIdentity)
        {
            Guard.ParameterNotNull(resolutionList, "resolutionList");

            ResolutionList resolutionListImpl = Guard.CastToInternal<ResolutionList>(
                                                    resolutionList,
                                                    String.Format(
                                                        "Unexpected {0} type '{1}'.",
                                                        "IResolutionList",
                                                        resolutionList.GetType()));

            // The false flag is passed only on this asynchronous resolve path.
            providerSessionImpl().ResolveAsync(
                                   new TopicListImpl(resolutionListImpl.Impl()),
                                   (ProviderSessionImpl.ResolveMode)resolveMode,
                                   false,
                                   (UserHandleImpl)providerIdentity);
        }

        public void CreateTopicsAsync(ITopicList topicList)
        {
            CreateTopicsAsync(topicList, ResolveMode.DONT_REGISTER_SERVICES, null);
        }

        public void CreateTopicsAsync(ITopicList topicList, ResolveMode resolveMode)
        {
            CreateTopicsAsync(topicList, resolveMode, null);
        }

        /// <summary>
        /// Returns at once; results arrive through session events rather than in the list on
        /// return.
        /// </summary>
        public void CreateTopicsAsync(ITopicList topicList, ResolveMode resolveMode, Identity providerIdentity)
        {
            Guard.ParameterNotNull(topicList, "topicList");

            TopicList topicListImpl = Guard.CastToInternal<TopicList>(
                                          topicList,
                                          string.Format("Unexpected {0} type '{1}'.",
                                                        "ITopicList",
                                                        topicList.GetType()));

            providerSessionImpl().CreateTopicsAsync(
                                   new TopicListImpl(topicListImpl.impl()),
                                   (ProviderSessionImpl.ResolveMode)resolveMode,
                                   (UserHandleImpl)providerIdentity);
        }

        public Topic GetTopic(Message message)
        {
            Guard.ParameterNotNull(message, "message");
            return providerSessionImpl().GetTopic((MessageImpl)message);
        }

        /// <summary>
        /// Wraps one topic in a list so single and bulk deletes share one path; a null topic is not
        /// checked here.
        /// </summary>
        public void DeleteTopic(Topic topic)
        {
            var topics = new List<Topic>(1);
            topics.Add(topic);
            DeleteTopics(topics);
        }

        public void DeleteTopics(IEnumerable<Topic> topics)
        {
            Guard.ParameterNotNull(topics, "topics");

            providerSessionImpl().DeleteTopics(topics);
        }

        /// <summary>
        /// Wrapper for ISessionEventHandler object that handles events dispatched by
        /// session.
        /// </summary>
        private class ProviderEventHandlerWrapper : ISessionEventHandler
        {
            /// <summary>
            /// The wrapper keeps the session so handlers get the session that raised the event.
            /// </summary>
            public ProviderEventHandlerWrapper(ProviderSession session, ProviderEventHandler handler)
            {
                InitBlock(session, handler);
            }

            private void InitBlock(ProviderSession enclosingInstance, ProviderEventHandler eventhandler)
            {
                this.enclosingInstance = enclosingInstance;
                eventHandler = eventhandler;
            }

            public ProviderSession Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }

            /// <summary>
            /// Process the Event Object.
            /// </summary>
            /// <param name="eventObj">The Event object.</param>
            public void ProcessEvent(Event eventObj)
            {
                // A null delegate makes the wrapper drop events silently.
                if (eventHandler != null)
                    eventHandler(eventObj, Enclosing_Instance);
            }

            private ProviderSession enclosingInstance;
            private ProviderEventHandler eventHandler;
        }
    }
}
