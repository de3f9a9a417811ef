namespace Talrotrolp.Bravelor.impl.infr.sm {
	/// <summary>
	/// Forwards each message the base session reads to at most one registered handler.
	/// </summary>
	internal class ApiCbSession : ApiSession {
		private MessageCallback d_messageCb;

		/// <summary>
		/// Passes null channel and session info to the base; this session has no channel to read
		/// from.
		/// </summary>
		public ApiCbSession()
			: base(null, null) {
		}

		public ApiCbSession(Talrotrolp.Bravelor.impl.infr.nio.intf.CbChannel channel, SessionInfo sessionInfo)
			: base(channel, sessionInfo) {
			d_messageCb = null;
		}

		public ApiCbSession(Talrotrolp.Bravelor.impl.infr.nio.intf.CbChannel channel, KeepAliveMechanism kaMechanism, int keepAliveSendIntervalSecs, int keepAliveRecvIntervalSecs, SessionInfo sessionInfo)
			: base(channel, kaMechanism, keepAliveSendIntervalSecs, keepAliveRecvIntervalSecs, sessionInfo) {
			d_messageCb = null;
		}

		public ApiCbSession(Talrotrolp.Bravelor.impl.infr.nio.intf.CbChannel channel, AliveCheckConfig aliveCheckConfig, Talrotrolp.Bravelor.impl.intf.ITimeSource timeSource, Talrotrolp.Bravelor.impl.infr.util.ITimerEventManagerFactory timerEventManagerFactory, SessionInfo sessionInfo)
			: base(channel, aliveCheckConfig, timeSource, timerEventManagerFactory, sessionInfo) {
			d_messageCb = null;
		}

		/// <summary>
		/// Replaces any earlier handler; only one is held at a time. Passing null stops delivery.
		/// </summary>
		public virtual void setMessageCallback(MessageCallback messageCb) {
			d_messageCb = messageCb;
		}

		// protected overrides
		override protected internal void messageCallback(Talrotrolp.Bravelor.impl.infr.nio.intf.CbChannel.ReadStatus msgStatus, Talrotrolp.Bravelor.impl.infr.msg.MessageProlog prolog, Talrotrolp.Bravelor.impl.infr.io.ByteBuffer payload) {
			// A null callback is the default and is allowed: incoming messages are then dropped
			// silently rather than raising, so a session can read before a handler is registered.
			if (d_messageCb != null)
				d_messageCb.handleMessage(msgStatus, prolog, payload);
		}

		// public interface
		public interface MessageCallback {
			void handleMessage(Talrotrolp.Bravelor.impl.infr.nio.intf.CbChannel.ReadStatus readStatus, Talrotrolp.Bravelor.impl.infr.msg.MessageProlog prolog, Talrotrolp.Bravelor.impl.infr.io.ByteBuffer payload);
		}
	}
}
