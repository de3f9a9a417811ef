/*
 * Passes each message that the ApiSession base reports to a callback object that is set after
 * construction. Until a callback is set, incoming messages are dropped. The three constructors
 * forward their arguments to the matching base constructor unchanged: one takes only the channel,
 * one adds a keep-alive mechanism with send and receive intervals, and one adds an alive-check
 * config, a time source and a timer factory. Each constructor starts with no callback.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Sessions
{
	internal class ApiCbSession : ApiSession
	{
		private MessageCallback d_messageCb;

		public ApiCbSession(ICbChannel channel, SessionInfo sessionInfo, LoggerCreator loggerCreator)
			: base(channel, sessionInfo, loggerCreator)
		{
			d_messageCb = null;
		}

		public ApiCbSession(ICbChannel channel, KeepAliveMechanism kaMechanism, int keepAliveSendIntervalSecs, int keepAliveRecvIntervalSecs, SessionInfo sessionInfo, LoggerCreator loggerCreator)
			: base(channel, kaMechanism, keepAliveSendIntervalSecs, keepAliveRecvIntervalSecs, sessionInfo, loggerCreator)
		{
			d_messageCb = null;
		}

		public ApiCbSession(ICbChannel channel, AliveCheckConfig aliveCheckConfig, ITimeSource timeSource, ITimerEventManagerFactory timerEventManagerFactory, SessionInfo sessionInfo, LoggerCreator loggerCreator)
			: base(channel, aliveCheckConfig, timeSource, timerEventManagerFactory, sessionInfo, loggerCreator)
		{
			d_messageCb = null;
		}

		/// <summary>
		/// Replaces any earlier callback. Passing null stops delivery from then on.
		/// </summary>
		public virtual void setMessageCallback(MessageCallback messageCb)
		{
			d_messageCb = messageCb;
		}

		// protected overrides
		override protected internal void messageCallback(ReadStatus msgStatus, MessageProlog prolog, ByteBuffer payload)
		{
			// A message that arrives while no callback is set is discarded here without error.
			if (d_messageCb != null)
				d_messageCb.handleMessage(msgStatus, prolog, payload);
		}

		// public interface
		public interface MessageCallback
		{
			/// <summary>
			/// Receives the read status, prolog and payload exactly as the base session passed them
			/// to messageCallback.
			/// </summary>
			void handleMessage(ReadStatus readStatus, MessageProlog prolog, ByteBuffer payload);
		}
	}
}
