/*
 * Declares the callbacks a session connection receives: session status changes, request failures,
 * out-of-band messages and responses, each message arriving as a prolog plus payload buffer.
 */
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.msg;

namespace Talrotrolp.Bravelor.impl
{
	internal interface SessionConnectionEventHandler
	{
		void onSessionStatus(SESSION_STATUS_EVENT statusType, string msg);
		void onRequestFailure(RequestHandle handle, int errorType, string errorMsg);
		bool onOutofBandMessage(MessageProlog prolog, ByteBuffer payload);
		/// <summary>
		/// Responses also receive a RequestHandle, which out-of-band messages do not.
		/// </summary>
		bool onResponse(MessageProlog prolog, ByteBuffer payload, RequestHandle handle);
	}
}
