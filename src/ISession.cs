using System;
using System.Collections.Generic;

namespace Talrotrolp.Bravelor
{
	/// <summary>
	///  <inheritdoc cref="IAbstractSession"/>
	/// In addition, provides calls for issuing requests and subscriptions and receiving events.
	/// </summary>
	public interface ISession : IAbstractSession
	{
		/// <summary>
		/// Sends a request created from a <c>RequestTemplate</c>.
		/// </summary>
		/// <seealso cref="CorrelationID"/>
		/// <seealso cref="Service"/>
		/// <seealso cref="Request"/>
		CorrelationID SendRequest(RequestTemplate requestTemplate, CorrelationID correlationId);

		/// <summary>
		/// Sends a request created from a <c>RequestTemplate</c>.
		/// </summary>
		CorrelationID SendRequest(RequestTemplate requestTemplate);

		/// <summary>
		///  Create a <see cref="RequestTemplate"/> object to be used with <code>SendRequest</code> method.
		/// </summary>
		/// <seealso cref="RequestTemplate"/>
		RequestTemplate createSnapshotRequestTemplate(string subscriptionString, CorrelationID statusCid, Identity identity);

		/// <summary>
		///  Create a <see cref="RequestTemplate"/> object to be used with <code>SendRequest</code> method.
		/// </summary>
		/// <seealso cref="createSnapshotRequestTemplate(string, CorrelationID, Identity)"/>
		RequestTemplate createSnapshotRequestTemplate(string subscriptionString, CorrelationID statusCid);

		/// <summary>
		///  Subscribe to realtime market data.
		/// </summary>
		void Subscribe(IList<Subscription> subscriptionList);

		/// <summary>
		///  Subscribe to realtime market data.
		/// </summary>
		void Subscribe(IList<Subscription> subscriptionList, string requestLabel);

		/// <summary>
		///  Subscribe to realtime market data using identity for authorization.
		/// </summary>
		/// <param name="subscriptionList">List of subscriptions</param>
		/// <param name="identity">Identity used to authorize the subscription</param>
		void Subscribe(IList<Subscription> subscriptionList, Identity identity);

		/// <summary>
		///  Subscribe to realtime market data using identity for authorization.
		/// </summary>
		void Subscribe(IList<Subscription> subscriptionList, Identity identity, string requestLabel);

		/// <summary>
		/// The mode picks between failing on the first error and returning one error per bad entry.
		/// </summary>
		IList<SubscriptionPreprocessError> Subscribe(IList<Subscription> subscriptionList,
												SubscriptionPreprocessMode mode);

		IList<SubscriptionPreprocessError> Subscribe(IList<Subscription> subscriptionList,
												string requestLabel,
												SubscriptionPreprocessMode mode);
		
		IList<SubscriptionPreprocessError> Subscribe(IList<Subscription> subscriptionList,
												Identity identity,
												SubscriptionPreprocessMode mode);
		
		IList<SubscriptionPreprocessError> Subscribe(IList<Subscription> subscriptionList,
												Identity identity,
												string requestLabel,
												SubscriptionPreprocessMode mode);

		/// <summary>
		/// Changes existing subscriptions; the list gives the subscriptions to modify.
		/// </summary>
		void Resubscribe(IList<Subscription> subscriptionList);

		void Resubscribe(IList<Subscription> subscriptionList, string requestLabel);

		/// <summary>
		/// resubId is a caller-chosen identifier sent with the resubscription.
		/// </summary>
		void Resubscribe(IList<Subscription> subscriptionList, int resubId);

		void Resubscribe(IList<Subscription> subscriptionList, int resubId, string requestLabel);

		/// <summary>
		/// Resubscribe with errors handled according to mode.
		/// </summary>
		IList<SubscriptionPreprocessError> Resubscribe(IList<Subscription> subscriptionList,
													SubscriptionPreprocessMode mode);

		IList<SubscriptionPreprocessError> Resubscribe(IList<Subscription> subscriptionList,
													string requestLabel,
													SubscriptionPreprocessMode mode);

		IList<SubscriptionPreprocessError> Resubscribe(IList<Subscription> subscriptionList,
													int resubId,
													SubscriptionPreprocessMode mode);

		IList<SubscriptionPreprocessError> Resubscribe(IList<Subscription> subscriptionList,
													int resubId,
													string requestLabel,
													SubscriptionPreprocessMode mode);

		/// <summary>
		/// Ends the listed subscriptions.
		/// </summary>
		void Unsubscribe(IList<Subscription> subscriptionList);

		/// <summary>
		/// The label is attached to the unsubscribe.
		/// </summary>
		void Unsubscribe(IList<Subscription> subscriptionList, string requestLabel);

		/// <summary>
		///  Returns the <c>SubscriptionStatus</c> associated with <c>correlationId</c>
		/// </summary>
		Session.SubscriptionStatus GetSubscriptionStatus(CorrelationID correlationId);

		/// <summary>
		///  Returns the subscription string associated with the specified correlationId.
		/// </summary>
		string GetSubscriptionString(CorrelationID correlationId);

		/// <summary>
		///  Send the specified request.
		/// </summary>
		CorrelationID SendRequest(Request request, CorrelationID correlationId);

		/// <summary>
		///  Same as <see cref="SendRequest(Request, CorrelationID)"/> and allows an additional request label.
		/// </summary>
		CorrelationID SendRequest(Request request, CorrelationID correlationId, string requestLabel);

		/// <summary>
		/// Same as <see cref="SendRequest(Request, CorrelationID)"/> and allows using <c>identity</c> for
		/// authorization.
		/// </summary>
		CorrelationID SendRequest(Request request, Identity identity, CorrelationID correlationId);

		/// <summary>
		/// Same as <see cref="SendRequest(Request, Identity, CorrelationID)"/> and allows an additional request label.
		/// </summary>
		CorrelationID SendRequest(Request request, Identity identity, CorrelationID correlationId, string requestLabel);

		/// <summary>
		/// Same as <see cref="SendRequest(Request, CorrelationID)"/> and allows using <c>eventQueue</c>.
		/// </summary>
		CorrelationID SendRequest(Request request, IEventQueue eventQueue, CorrelationID correlationId);

		/// <summary>
		///  Same as <see cref="SendRequest(Request, IEventQueue, CorrelationID)"/> and allows an additional request label.
		/// </summary>
		CorrelationID SendRequest(Request request, IEventQueue eventQueue, CorrelationID correlationId, string requestLabel);

		/// <summary>
		/// Same as <see cref="SendRequest(Request, CorrelationID)"/> and allows using <c>identity</c> for
		/// authorization and <c>eventQueue</c> to allow the receipt of events specific to a particular request.
		/// </summary>
		CorrelationID SendRequest(Request request, Identity identity, IEventQueue eventQueue, CorrelationID correlationId);

		/// <summary>
		///  Same as <see cref="SendRequest(Request, Identity, IEventQueue, CorrelationID)"/> and allows an additional request label.
		/// </summary>
		CorrelationID SendRequest(Request request, Identity identity, IEventQueue eventQueue, CorrelationID correlationId, string requestLabel);

		/// <summary>
		/// Sets the event handler for the specified event type.
		/// </summary>
		/// <param name="eventHandler">The event handler for a particular event type</param>
		/// <param name="eventType">The type of event to set</param>
		void SetEventHandler(EventHandler eventHandler, Event.EventType eventType);

		/// <summary>
		/// Returns the subscriptions on this session.
		/// </summary>
		IEnumerable<Subscription> GetSubscriptions();
	}
}
