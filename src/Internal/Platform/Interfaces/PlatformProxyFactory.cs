/*
 * Declares a factory contract for platform proxies. The aliases above let its one method name the
 * proxy's nested Config and OutOfBandMsgCallback types by short names. Each call receives the full
 * set of dependencies, including a list of connection configs, a TLS handshaker, a dispatcher and
 * a session id.
 */
namespace Talrotrolp.Bravelor.Internal.Platform.Interfaces
{
	using IAsyncDispatcher = Talrotrolp.Bravelor.Internal.Infrastructure.Threading.IAsyncDispatcher;

	using ConnectionConfig = Talrotrolp.Bravelor.Internal.Interfaces.ConnectionConfig;

	using OutOfBandMsgCallback = PlatformProxy.OutOfBandMsgCallback;

	using ITlsInitialHandshaker = Talrotrolp.Bravelor.Internal.Interfaces.ITlsInitialHandshaker;

	using ITimerEventManagerFactory = Talrotrolp.Bravelor.Internal.Infrastructure.Utilities.ITimerEventManagerFactory;

	using PlatformProxyConfig = PlatformProxy.Config;

	internal interface PlatformProxyFactory
	{
		PlatformProxy createPlatformProxy(PlatformProxyConfig platformProxyConfig, System.Collections.Generic.List<ConnectionConfig> connectionConfigList, OutOfBandMsgCallback outOfBandMsgCallback, ITlsInitialHandshaker tlsInitialHandshaker, IAsyncDispatcher asyncDispatcher, ITimerEventManagerFactory timerEventManagerFactory, int sessionId);
	}
}
