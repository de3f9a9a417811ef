/*
 * Defines the abstract request-sending surface that subclasses implement, together with the pieces
 * every caller shares: request identifiers and an ordering for them, and the ResponseHandler
 * callback whose onResponse carries the request result, message prolog and payload. The send,
 * failover and correlationCanceler members are left to subclasses. The two concrete
 * sendForceRequest overloads forward to the matching abstract overloads, fixing registerRequest
 * and needFailover to true and timeoutMillis to zero.
 */
using Talrotrolp.Bravelor.impl.compat.util.concurrent.atomic;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.infr.msg.options;
using Talrotrolp.Bravelor.impl.intf;
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.impl
{
	internal abstract class RequestProvider : IRequestProvider
	{
		public class RequestId
		{
			private readonly long d_requestId;

			/// <summary>
			/// Shared by every RequestId; getNextRequestId takes each new identifier from this
			/// single counter, which starts at zero.
			/// </summary>
			private static readonly JaltetraAtomicLong d_nextReqId = new JaltetraAtomicLong(0L);

			public RequestId(long requestId)
			{
				d_requestId = requestId;
			}

			public static RequestId getNextRequestId()
			{
				return new RequestId(d_nextReqId.incrementAndGet());
			}

			public long get()
			{
				return d_requestId;
			}

			public override int GetHashCode()
			{
				// Folds the high 32 bits into the low 32 before truncating, so ids above int range
				// still spread; for example 4294967297 (2^32 + 1) gives (2^32 + 1) ^ 1 = 2^32,
				// which truncates to 0. Equal ids always hash alike because both this and Equals
				// use only d_requestId.
				return (int)(d_requestId ^ (d_requestId >> 32));
			}

			public override bool Equals(object obj)
			{
				// Value equality lets two separately built RequestId objects with the same number
				// match as the same key.
				return obj is RequestId && d_requestId == ((RequestId)obj).d_requestId;
			}

			public override string ToString()
			{
				return d_requestId.ToString();
			}
		}

		public interface ResponseHandler
		{
			void onResponse(PlatformProxy.RequestResult result, MessageProlog prolog, ByteBuffer payload);
		}

		public class RequestIdComparer : IComparer<RequestId>
		{
			/// <summary>
			/// Compares by explicit tests rather than returning a difference, since the difference
			/// of two longs may not fit in the int result; a null argument throws on the get call.
			/// </summary>
			public int Compare(RequestId x, RequestId y)
			{
				if (x.get() < y.get())
					return -1;

				else if (x.get() > y.get())
					return 1;

				return 0;
			}
		}

		public abstract void sendRequest(ResponseHandler responseHandler,
										 UserHandleImpl identity,
										 Encodeable request,
										 CorrelationID cid,
										 ServiceImpl service,
										 OperationImpl operation,
										 short msgType,
										 long serviceCode,
										 MessageOptionAddressStack srcAddress,
										 MessageOptionAddressStack destAddress,
										 IList<MessageOption> userOptionsList,
										 bool registerRequest,
										 bool needFailover,
										 long timeoutMillis);

		public abstract void sendForceRequest(ResponseHandler responseHandler,
											  UserHandleImpl identity,
											  Encodeable request,
											  CorrelationID cid,
											  short msgType,
											  long serviceCode,
											  MessageOptionAddressStack srcAddress,
											  MessageOptionAddressStack destAddress,
											  IList<MessageOption> userOptionsList,
											  bool registerRequest,
											  bool needFailover,
											  long timeoutMillis);

		public abstract void sendForceRequest(ResponseHandler responseHandler,
											  UserHandleImpl identity,
											  Encodeable request,
											  CorrelationID cid,
											  ServiceImpl service,
											  OperationImpl operation,
											  short msgType,
											  long serviceCode,
											  MessageOptionAddressStack srcAddress,
											  MessageOptionAddressStack destAddress,
											  IList<MessageOption> userOptionsList,
											  bool registerRequest,
											  bool needFailover,
											  long timeoutMillis);

		/// <summary>
		/// Variant that takes a ConnectionContext in place of the address stacks, option list,
		/// flags and timeout.
		/// </summary>
		public abstract void sendForceRequest(ResponseHandler responseHandler,
											  UserHandleImpl identity,
											  Encodeable request,
											  CorrelationID cid,
											  ServiceImpl service,
											  OperationImpl operation,
											  short msgType,
											  long serviceCode,
											  ConnectionContext ctx);

		public void sendForceRequest(ResponseHandler responseHandler,
									 UserHandleImpl identity,
									 Encodeable request,
									 CorrelationID cid,
									 short msgType,
									 long serviceCode,
									 MessageOptionAddressStack srcAddress,
									 MessageOptionAddressStack destAddress,
									 IList<MessageOption> userOptionsList)
		{
			// Forwards with registerRequest and needFailover set to true and timeoutMillis set to
			// 0.
			sendForceRequest(responseHandler, identity, request, cid, msgType, serviceCode, srcAddress, destAddress, userOptionsList, true, true, 0);
		}

		public void sendForceRequest(ResponseHandler responseHandler,
									 UserHandleImpl identity,
									 Encodeable request,
									 CorrelationID cid,
									 ServiceImpl service,
									 OperationImpl operation,
									 short msgType,
									 long serviceCode,
									 MessageOptionAddressStack srcAddress,
									 MessageOptionAddressStack destAddress,
									 IList<MessageOption> userOptionsList)
		{
			// Same defaults as the overload above, for callers that also pass a service and
			// operation.
			sendForceRequest(responseHandler, identity, request, cid, service, operation, msgType, serviceCode, srcAddress, destAddress, userOptionsList, true, true, 0);
		}

		public abstract void failover();

		public abstract CorrelationCanceler correlationCanceler();
	}
}
