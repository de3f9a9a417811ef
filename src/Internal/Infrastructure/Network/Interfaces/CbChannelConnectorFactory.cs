/*
 * Declares a factory contract that builds a channel connector for one connection context, using a
 * supplied timer-manager factory.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces
{
	using ITimerEventManagerFactory = Infrastructure.Utilities.ITimerEventManagerFactory;

	internal interface CbChannelConnectorFactory
	{
		CbChannelConnector create(ConnectionContext connectionContext, ITimerEventManagerFactory timerEventManagerFactory);
	}
}
