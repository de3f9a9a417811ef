using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.infr.util;
using Talrotrolp.Bravelor.impl.intf;
using System;
using System.Diagnostics;
using System.Threading;

namespace Talrotrolp.Bravelor.impl
{
	// This class implements the Future and the RequestHandleCb of the
	// 'CreateTopics' requests.
	internal class CreateTopicsHandle : RequestProvider.ResponseHandler, RequestHandleCb
	{
		private const String s_source = "LookupTopicHandle";

		private static readonly Logger s_logger = Logger.getLogger("bravelor.CreateTopicsHandle");

		private Object d_lock;

		private CreateTopicRequestCallbacks d_callbacks;
		private Boolean d_isComplete;

		internal CreateTopicsHandle(CreateTopicRequestCallbacks callbacks)
		{
			d_lock = new Object();
			d_callbacks = callbacks;
			d_isComplete = false;
		}

		private void completeRequest()
		{
			// The flag is set and waiters are woken under the same lock that waitCompletion holds,
			// so a waiter can't miss the wake-up.
			lock (d_lock)
			{
				d_isComplete = true;

				Monitor.PulseAll(d_lock);
			}
		}

		public void onFinalResponseReceived()
		{
			// Waiters are released before the callback runs, so waitCompletion can return while
			// onCreateTopicsComplete is still running.
			completeRequest();

			if (d_callbacks != null)
			{
				d_callbacks.onCreateTopicsComplete(DetailedResult.SUCCESS);
			}
		}

		public void onResponseReceived(Int32 requestIndex,
									   DetailedResult result,
									   long topicId,
									   Boolean isActive,
									   Int32? lastTickSequence)
		{
			// The requestIndex shall not be negative.
			Trace.Assert(0 <= requestIndex);

			if (d_callbacks != null)
			{
				d_callbacks.onCreateTopicResult(requestIndex,
												result,
												topicId,
												isActive,
												lastTickSequence);

			}
		}

		public void onRequestFailed(DetailedResult result)
		{
			completeRequest();

			if (d_callbacks != null)
			{
				d_callbacks.onCreateTopicsComplete(result);
			}
		}

		// Wait until the 'CreateTopics' request is completed.
		//
		// THREADING: This method is called by the application main thread (where
		//     the services/topics are created).
		public void waitCompletion()
		{
			lock (d_lock)
			{
				// Loops to guard against spurious wake-ups and returns at once if the request
				// already completed.
				while (!d_isComplete)
				{
					Monitor.Wait(d_lock);
				}
			}
		}

		// This method handles the response to the request from the application
		// to create a topic.
		public void onResponseReceived(MessageProlog prolog,
									   ByteBuffer payload)
		{
			// Bit 0 of the prolog flags is read here, and every completion step below runs only
			// when that bit is clear.
			var final = ((prolog.flags() & 1) != 0);

			ByteBufferInputStream bis = new ByteBufferInputStream(payload);

			CreateTopicResponse createTopicResponse = new CreateTopicResponse();

			try
			{
				BerDecoderUtil.decode(bis, createTopicResponse);
			}
			catch (System.IO.IOException ex)
			{
				s_logger.log(TraceLevel.Warning,
						   "failed to decode : "
						   + MessageTypes.toString(1261),
					ex);

				// A decode failure with bit 0 set is logged and nothing else, so completion is
				// left to a later response.
				if (!final)
				{
					DetailedResult decodeError = new DetailedResult(-1,
							"failed to decode "
							+ MessageTypes.toString(1261),
							s_source,
							"IO_ERROR",
							"onResponseReceivedFailed");

					onRequestFailed(decodeError);
				}

				// Terminate the execution of the method...
				return;
			}

			if (Logger.isLoggable(TraceLevel.Info))
			{
				s_logger.info("CreateTopicResponse = "
					+ PlainTextEncoderUtil.encodeToString(createTopicResponse));
			}

			// Each entry is forwarded in the order it was received, with its result code wrapped
			// in a DetailedResult.
			foreach (CreateTopicResponseEntry entry in createTopicResponse.list())
			{
				DetailedResult result = new DetailedResult(entry.resultCode());

				onResponseReceived(entry.requestIndex(),
								   result,
								   entry.topicId(),
								   entry.activated(),
								   entry.lastTickSequence());
			}

			if (!final)
			{
				onFinalResponseReceived();
			}
		}

		public void onResponse(PlatformProxy.RequestResult result,
							   MessageProlog prolog,
							   ByteBuffer payload)
		{
			// Timeout, I/O error and failure complete the request without decoding the payload.
			if (result == PlatformProxy.RequestResult.TIMEOUT ||
				result == PlatformProxy.RequestResult.IO_ERROR ||
				result == PlatformProxy.RequestResult.FAILED)
			{
				onRequestFailed(DetailedResult.Fail((int)result));
			}
			else
			{
				onResponseReceived(prolog, payload);

				// A cancel first processes the payload, then completes the request only if the
				// payload did not already complete it.
				if (result == PlatformProxy.RequestResult.REQUEST_CANCELED)
				{
					Boolean isComplete;
					lock (d_lock)
					{
						isComplete = d_isComplete;
					}

					if (!isComplete)
					{
						onFinalResponseReceived();
					}
				}

			}
		}
	}
}
