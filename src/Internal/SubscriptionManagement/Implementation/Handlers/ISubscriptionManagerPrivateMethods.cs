/*
 * Declares internal subscription-manager operations: a callback for the outcome of a recap
 * request, and two ways to cancel subscriptions by correlation id with per-request message
 * options.
 */
namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation.Handlers
{
	using RecapRequest = Infrastructure.Messages.RecapRequest;

	using RequestResult = Platform.Interfaces.PlatformProxy.RequestResult;

	using MessageProlog = Infrastructure.Messages.MessageProlog;

	using ByteBuffer = Infrastructure.Io.ByteBuffer;

	using RequestGuid = Requests.RequestGuid;

	using MessageOption = Infrastructure.Messages.Options.MessageOption;

	internal interface ISubscriptionManagerPrivateMethods
	{
		void RecapRequestCb(RequestResult result, MessageProlog prolog, ByteBuffer payload,
			RecapRequest recapRequest, RequestGuid guid);

		void CancelSubscriptions(System.Collections.Generic.IList<CorrelationID> correlators,
			System.Collections.Generic.IList<MessageOption> userOptionsList);

		/// <summary>
		/// Takes the same arguments as the plain cancel; the name marks it for callers that already
		/// hold the manager's lock.
		/// </summary>
		void CancelSubscriptionsWhileSubscriptionManagerIsAlreadyLocked(System.Collections.Generic.IList<CorrelationID> correlators,
			System.Collections.Generic.IList<MessageOption> userOptionsList);
	}
}
