/*
 * Declares a wrapper contract over a socket: asynchronous connect as a Begin/End pair, access to
 * the underlying socket, a connected check, and a combined shutdown-and-close.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network
{
	using EndPoint = System.Net.EndPoint;

	using IAsyncResult = System.IAsyncResult;

	internal interface SocketProxy
	{
		IAsyncResult BeginConnect(EndPoint remoteEP, System.AsyncCallback callback, object state);
		System.Net.Sockets.Socket Socket { get; }
		void EndConnect(IAsyncResult asyncResult);
		bool IsConnected();
		void ShutdownNClose();
	}
}
