using System.Collections.Generic;

namespace Talrotrolp.Bravelor
{
    /// <summary>
    /// A provider session, used for registering services, resolving and creating topics,
    /// publishing events and sending responses.
    /// </summary>
    public interface IProviderSession : IAbstractSession
    {
        /// <summary>
        /// Register Service serviceName, authorizing it via providerIdentity.
        /// </summary>
        /// <returns><c>true</c> if service is registered, otherwise <c>false</c>.</returns>
        bool RegisterService(string serviceName, Identity providerIdentity);
		
        /// <summary>
        /// Register Service serviceName, authorizing it via providerIdentity and using registrationOptions.
        /// </summary>
        /// <returns><c>true</c> if service is registered, otherwise <c>false</c>.</returns>
        bool RegisterService(string serviceName, Identity providerIdentity, ServiceRegistrationOptions registrationOptions);
		
        /// <summary>
        /// Asynchronously register Service identified by serviceName.
        /// </summary>
        CorrelationID RegisterServiceAsync(string serviceName, Identity providerIdentity);

        /// <summary>
        /// Asynchronously register Service identified by serviceName using registrationOptions.
        /// </summary>
        CorrelationID RegisterServiceAsync(string serviceName, Identity providerIdentity, ServiceRegistrationOptions registrationOptions);
		
        /// <summary>
        /// Asynchronously register Service identified by serviceName and associate the given CorrelationID with the operation.
        /// </summary>
		CorrelationID RegisterServiceAsync(string serviceName, Identity providerIdentity, CorrelationID correlationId);
		
		/// <summary>
        /// Asynchronously register Service identified by serviceName and associate the given CorrelationID with the operation as well as using the passed in ServiceRegistrationOptions.
        /// </summary>
        CorrelationID RegisterServiceAsync(string serviceName, Identity providerIdentity, CorrelationID correlationId,
            ServiceRegistrationOptions registrationOptions);
		
		/// <summary>
		/// Activate code range, inclusive of rangeBegin and rangeEnd, with the given priority for serviceName.
		/// </summary>
		void ActivateSubServiceCodeRange(string serviceName, int rangeBegin, int rangeEnd, int priority);

		/// <summary>
		/// Deactivate code range previously activated from <see cref="ActivateSubServiceCodeRange"/>.
		/// </summary>
		void DeactivateSubServiceCodeRange(string serviceName, int rangeBegin, int rangeEnd);
		
		/// <summary>
		/// Deregister the service <c>serviceName</c>.
		/// </summary>
		bool DeregisterService(string serviceName);

		/// <summary>
		/// Deliver the specified <c>eventToPublish</c>.
		/// </summary>
		void Publish(Event eventToPublish);

		/// <summary>
		/// Resolves the topics in the specified resolution list.
		/// </summary>
		void Resolve(IResolutionList resolutionList);

		/// <summary>
		/// Resolves the topics in the specified resolution list.
		/// </summary>
		void Resolve(IResolutionList resolutionList, ResolveMode resolveMode);

		/// <summary>
		/// Resolves the topics in the specified resolution list.
		/// </summary>
		void Resolve(IResolutionList resolutionList, ResolveMode resolveMode, Identity providerIdentity);

		/// <summary>
		/// Creates topics from the topic list.
		/// </summary>
		void CreateTopics(ITopicList topicList);

		/// <summary>
		/// Creates topics from the topic list.
		/// </summary>
		void CreateTopics(ITopicList topicList, ResolveMode resolveMode);

		/// <summary>
		/// Creates topics from the topic list.
		/// </summary>
		void CreateTopics(ITopicList topicList, ResolveMode resolveMode, Identity providerIdentity);

		/// <summary>
		/// Begins the topic resolution process and returns immediately.
		/// </summary>
		void ResolveAsync(IResolutionList resolutionList);

		/// <summary>
		/// Begins the topic resolution process and returns immediately.
		/// </summary>
		void ResolveAsync(IResolutionList resolutionList, ResolveMode resolveMode);

		/// <summary>
		/// Begins the topic resolution process and returns immediately.
		/// </summary>
		void ResolveAsync(IResolutionList resolutionList, ResolveMode resolveMode, Identity providerIdentity);

		/// <summary>
		/// Begins the topic creation process and returns immediately.
		/// </summary>
		void CreateTopicsAsync(ITopicList topicList);

		/// <summary>
		/// Begins the topic creation process and returns immediately.
		/// </summary>
		void CreateTopicsAsync(ITopicList topicList, ResolveMode resolveMode);

		/// <summary>
		/// Begins the topic creation process and returns immediately.
		/// </summary>
		void CreateTopicsAsync(ITopicList topicList, ResolveMode resolveMode, Identity providerIdentity);

		/// <summary>
		/// Return the Topic that is bound to the message.
		/// </summary>
		Topic GetTopic(Message message);

		/// <summary>
		/// Deletes the specified topic.
		/// </summary>
		void DeleteTopic(Topic topic);

		/// <summary>
		/// Same as <see cref="DeleteTopic"/> for multiple topics.
		/// </summary>
		void DeleteTopics(IEnumerable<Topic> topics);

		/// <summary>
		/// Send a <c>RESPONSE</c> event in response to a previously received
		/// <c>REQUEST</c>.
		/// </summary>
		void SendResponse(Event responseEvent);

		/// <summary>
		/// Same as <see cref="SendResponse(Event)"/> and <c>isPartialResponse</c> should be <c>true</c> if more responses will be sent for this request.
		/// </summary>
		void SendResponse(Event responseEvent, bool isPartialResponse);

		/// <summary>
		/// Sets the event handler for the specified event type.
		/// </summary>
		void SetEventHandler(ProviderEventHandler eventHandler, Event.EventType eventType);
    }
}
