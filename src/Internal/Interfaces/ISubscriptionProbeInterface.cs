/*
 * Declares a contract, keyed by numeric service codes and a service, for listing, checking and
 * failing over subscriptions and for choosing one for a probe.
 */
namespace Talrotrolp.Bravelor.Internal.Interfaces
{
	using MessageProlog = Infrastructure.Messages.MessageProlog;
	using ByteBuffer = Infrastructure.Io.ByteBuffer;

	internal interface ISubscriptionProbeInterface
	{
		System.Collections.Generic.List<uint> GetSubscriptionServiceCodes(ServiceImplementation.ServiceImpl service);
		void Failover(uint serviceCode);
		bool DoesSubscriptionExist(uint serviceCode, ServiceImplementation.ServiceImpl service);
		int GetSubscriptionForProbe(SubscriptionProbeSendContext probeContext, ServiceImplementation.ServiceImpl service);
		/// <summary>
		/// Builds an unsubscribe request as an array of buffers from a message prolog and a
		/// subscription handle.
		/// </summary>
		ByteBuffer[] CreateUnsubscriptionRequest(MessageProlog prolog, long subscriptionHandle);
	}
}
