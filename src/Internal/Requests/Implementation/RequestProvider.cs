/*
 * Tracks client requests from submission to final response. Each submitted request becomes a
 * UserRequest keyed by its correlation ID, and it is sent as one or more OngoingRequest parts.
 * Each part has its own platform RequestId, and a part is produced for each window when a pivot
 * array is split. The dictionaries, the queue and the stopped flag are shared state and are read
 * and changed only under @lock. Responses come back through a callback into ProcessResponse, which
 * merges the results of split parts before notifying the caller's handler. Connection and route
 * events, timeouts, Stop and cancellation resend, cancel or fail the tracked parts. Methods whose
 * names end in Locked, and the private send helpers, expect the caller to already hold @lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Exceptions;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options.ServiceIdentification;
using Talrotrolp.Bravelor.Internal.Infrastructure.Threading;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests.Implementation.Components;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using JetBrains.Annotations;
using MessageOption = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options.MessageOption;

namespace Talrotrolp.Bravelor.Internal.Requests.Implementation
{
	/// <summary>
	/// Every public send overload builds a UserRequest and funnels into one of the two private
	/// SendRequest overloads or straight into SendRequestSinglePartWithProlog. These then register
	/// the request and hand each part to platformProxy.
	/// </summary>
	internal class RequestProvider : IRequestProvider
	{
		private readonly Logger logger;
		private readonly PlatformProxy platformProxy;
		/// <summary>
		/// One entry per part currently on the wire, keyed by the platform RequestId. A response
		/// whose id is missing here is ignored.
		/// </summary>
		private readonly Dictionary<RequestId, OngoingRequest> ongoingRequests;
		private readonly CorrelationCanceler correlationCanceler;
		/// <summary>
		/// Maps correlation ID to user request. It is used to reject duplicate correlation IDs and
		/// to find requests to cancel by correlation or identity.
		/// </summary>
		private readonly Dictionary<CorrelationID, UserRequest> cidRequestMap;
		/// <summary>
		/// Holds the same user requests as cidRequestMap, in insertion order. Connection and route
		/// events walk it to find parts to resend.
		/// </summary>
		private readonly List<UserRequest> requestQueue;
		/// <summary>
		/// Guards ongoingRequests, cidRequestMap, requestQueue, isStopped and each UserRequest's
		/// OngoingRequests list.
		/// </summary>
		private readonly object @lock;
		private readonly IConnectionSelector connectionSelector;
		private readonly IEncodableCodec codec;
		private readonly IAsyncDispatcher asyncDispatcher;
		private readonly IRequestGuidFactory guidFactory;
		private readonly ITimerEventManagerFactory timerEventManagerFactory;
		/// <summary>
		/// Set once by Stop and never cleared. Afterwards the private SendRequest overloads return
		/// without sending, and the prolog-based SendForceRequest throws.
		/// </summary>
		private bool isStopped;

		/// <summary>
		/// Null entries in the option list are skipped rather than appended.
		/// </summary>
		private static void PopulatePrologWithOptions(MessageProlog prolog, IList<MessageOption> options)
		{
			foreach (var option in options)
			{
				if (option != null)
				{
					prolog.AppendOption(option);
				}
			}
		}

		/// <summary>
		/// PARTIAL_RESPONSE means the user request still has parts or messages to come, so it stays
		/// registered.
		/// </summary>
		private static bool RequestHasOutstandingResponses(PlatformProxy.RequestResult result)
		{
			return result == PlatformProxy.RequestResult.PARTIAL_RESPONSE;
		}

		/// <summary>
		/// Only FINAL_RESPONSE counts as success. ProcessResponse cancels the remaining split parts
		/// for any other terminal result.
		/// </summary>
		private static bool IsSuccessResponse(PlatformProxy.RequestResult result)
		{
			return result == PlatformProxy.RequestResult.FINAL_RESPONSE;
		}

		/// <summary>
		/// Only connectionSelector is checked for null. The GUID and timer factories fall back to
		/// the private RequestGuidFactory and a TimerEventManagerFactory when omitted.
		/// </summary>
		public RequestProvider(PlatformProxy platformProxy,
			IConnectionSelector connectionSelector,
			IEncodableCodec encodableCodec,
			IAsyncDispatcher asyncDispatcher,
			LoggerCreator loggerCreator,
			IRequestGuidFactory guidFactory = null,
			ITimerEventManagerFactory timerEventManagerFactory = null)
		{
			Precondition.ParameterNotNull(connectionSelector, "connectionSelector");
			logger = loggerCreator.Create("RequestProvider");
			this.platformProxy = platformProxy;
			this.connectionSelector = connectionSelector;
			ongoingRequests = new Dictionary<RequestId, OngoingRequest>();
			this.connectionSelector = connectionSelector;
			// The canceler wraps this provider's CancelRequest method group, so cancellations made
			// through CorrelationCanceler() go through @lock like every other change.
			correlationCanceler = new AnonymousCorrelationCanceler(CancelRequest);
			cidRequestMap = new Dictionary<CorrelationID, UserRequest>();
			requestQueue = new List<UserRequest>();
			@lock = new object();
			isStopped = false;
			codec = encodableCodec;
			this.asyncDispatcher = asyncDispatcher;
			this.guidFactory = guidFactory ?? new RequestGuidFactory();
			this.timerEventManagerFactory = timerEventManagerFactory ?? new TimerEventManagerFactory();
		}

		/// <summary>
		/// Forwards with REGISTER_REQUEST registration and the caller's failover choice.
		/// </summary>
		public void SendForceRequest(IResponseHandler responseHandler,
			AbstractIdentity identity,
			IEncodable request,
			CorrelationID cid,
			MessageType msgType,
			uint serviceCode,
			IList<MessageOption> userOptionsList,
			MessageOptionAddressStack srcAddress,
			MessageOptionAddressStack destAddress,
			RequestFailoverOptions failoverOptions)
		{
			SendForceRequest(responseHandler,
				identity,
				request,
				cid,
				msgType,
				serviceCode,
				userOptionsList,
				srcAddress,
				destAddress,
				RequestRegistrationOptions.REGISTER_REQUEST,
				failoverOptions);
		}

		/// <summary>
		/// Forwards with REGISTER_REQUEST and FailoverRequest as the defaults.
		/// </summary>
		public void SendForceRequest(IResponseHandler responseHandler,
			AbstractIdentity identity,
			IEncodable request,
			CorrelationID cid,
			MessageType msgType,
			uint serviceCode,
			IList<MessageOption> userOptionsList,
			ServiceImpl service,
			OperationImpl operation,
			MessageOptionAddressStack srcAddress,
			MessageOptionAddressStack destAddress)
		{
			SendForceRequest(responseHandler,
				identity,
				request,
				cid,
				msgType,
				serviceCode,
				userOptionsList,
				service,
				operation,
				srcAddress,
				destAddress,
				RequestRegistrationOptions.REGISTER_REQUEST,
				RequestFailoverOptions.FailoverRequest);
		}

		/// <summary>
		/// Service and operation are null here. SendRequest therefore never splits the request, and
		/// SendRequestSinglePart adds no service identification option.
		/// </summary>
		public void SendForceRequest(IResponseHandler responseHandler,
			AbstractIdentity identity,
			IEncodable request,
			CorrelationID cid,
			MessageType msgType,
			uint serviceCode,
			IList<MessageOption> userOptionsList,
			MessageOptionAddressStack srcAddress,
			MessageOptionAddressStack destAddress,
			RequestRegistrationOptions registerRequest = RequestRegistrationOptions.REGISTER_REQUEST,
			RequestFailoverOptions needFailover = RequestFailoverOptions.FailoverRequest)
		{
			try
			{
				// FORCE_BUFFERING is passed. If the platform still reports a queue overflow,
				// SendRequestSinglePartWithProlog has already removed the user request before
				// rethrowing, so it is swallowed here without notifying the handler.
				SendRequest(new UserRequest(cid,
						needFailover,
						registerRequest,
						responseHandler,
						userOptionsList,
						identity,
						null,
						null),
					request,
					msgType,
					serviceCode,
					ConnectionContext.Any,
					srcAddress,
					destAddress,
					RequestBufferingOptions.FORCE_BUFFERING);
			}
			catch (QueueOverflowException)
			{
			}
		}

		public void SendForceRequest(IResponseHandler responseHandler,
			AbstractIdentity identity,
			IEncodable request,
			CorrelationID cid,
			MessageType msgType,
			uint serviceCode,
			IList<MessageOption> userOptionsList,
			ServiceImpl service,
			OperationImpl operation,
			MessageOptionAddressStack srcAddress,
			MessageOptionAddressStack destAddress,
			RequestRegistrationOptions registerRequest,
			RequestFailoverOptions needFailover)
		{
			try
			{
				// The same as the overload above, but with a service and operation. This allows
				// pivot splitting and the service identification option.
				SendRequest(new UserRequest(cid, needFailover, registerRequest, responseHandler, userOptionsList, identity, service, operation),
					request,
					msgType,
					serviceCode,
					ConnectionContext.Any,
					srcAddress,
					destAddress,
					RequestBufferingOptions.FORCE_BUFFERING);
			}
			catch (QueueOverflowException)
			{
			}
		}

		/// <summary>
		/// Sends on the caller's connection context with no failover and no address stacks.
		/// </summary>
		public void SendForceRequest(IResponseHandler responseHandler,
			AbstractIdentity identity,
			IEncodable request,
			CorrelationID cid,
			MessageType msgType,
			uint serviceCode,
			IList<MessageOption> userOptionsList,
			ServiceImpl service,
			OperationImpl operation,
			ConnectionContext ctx)
		{
			try
			{
				// NoFailoverNeeded means an I/O failure on send produces an IO_ERROR response
				// rather than a later resend.
				SendRequest(new UserRequest(cid,
						RequestFailoverOptions.NoFailoverNeeded,
						RequestRegistrationOptions.REGISTER_REQUEST,
						responseHandler,
						userOptionsList,
						identity,
						service,
						operation),
					request,
					msgType,
					serviceCode,
					ctx,
					null,
					null,
					RequestBufferingOptions.FORCE_BUFFERING);
			}
			catch (QueueOverflowException)
			{
			}
		}

		/// <summary>
		/// This is the only public overload that uses NO_FORCE_BUFFERING. It has no catch, so a
		/// QueueOverflowException reaches the caller after the user request has been removed. The
		/// caller may also supply the RequestGuid; otherwise one is generated.
		/// </summary>
		public void SendRequest(IResponseHandler responseHandler,
			AbstractIdentity identity,
			IEncodable request,
			CorrelationID cid,
			ServiceImpl service,
			OperationImpl operation,
			MessageType msgType,
			uint serviceCode,
			MessageOptionAddressStack srcAddress,
			MessageOptionAddressStack destAddress,
			IList<MessageOption> userOptionsList,
			RequestRegistrationOptions registerRequest,
			RequestFailoverOptions needFailover,
			RequestGuid requestGuid)
		{
			SendRequest(new UserRequest(cid, needFailover, registerRequest, responseHandler, userOptionsList, identity, service, operation),
				request,
				msgType,
				serviceCode,
				ConnectionContext.Any,
				srcAddress,
				destAddress,
				RequestBufferingOptions.NO_FORCE_BUFFERING,
				requestGuid);
		}

		/// <summary>
		/// Takes a payload that is already encoded, so it goes to the ByteBufferOutputStream
		/// overload of SendRequest, which never splits.
		/// </summary>
		public void SendForceRequest(IResponseHandler responseHandler,
			AbstractIdentity identity,
			ByteBufferOutputStream payload,
			CorrelationID cid,
			MessageType msgType,
			uint serviceCode,
			IList<MessageOption> userOptionsList,
			ServiceImpl service,
			OperationImpl operation,
			MessageOptionAddressStack srcAddress,
			MessageOptionAddressStack destAddress,
			RequestRegistrationOptions registerRequest,
			RequestFailoverOptions needFailover,
			ConnectionContext ctx)
		{
			try
			{
				SendRequest(new UserRequest(cid, needFailover, registerRequest, responseHandler, userOptionsList, identity, service, operation),
					payload,
					msgType,
					serviceCode,
					ctx,
					srcAddress,
					destAddress,
					RequestBufferingOptions.FORCE_BUFFERING);
			}
			catch (QueueOverflowException)
			{
			}
		}

		/// <summary>
		/// Sends with a caller-built prolog and arms a timer. It does not check isStopped or look
		/// for a duplicate correlation ID first. A duplicate makes AddUserRequest throw
		/// ArgumentException, which is not caught here.
		/// </summary>
		public void SendRequestWithTimeout(IResponseHandler responseHandler,
			MessageProlog prolog,
			ByteBufferOutputStream payload,
			CorrelationID cid,
			long timeoutMs)
		{
			try
			{
				var userRequest = new UserRequest(cid,
					RequestFailoverOptions.FailoverRequest,
					RequestRegistrationOptions.REGISTER_REQUEST,
					responseHandler,
					null,
					null,
					null,
					null);
				// The prolog's existing GUID is reused when present. Otherwise a new one is stored
				// in it, so the wire message, the timer and the log lines all carry the same GUID.
				var guid = prolog.GetRequestGuid();
				if (guid == null)
				{
					guid = guidFactory.NewRequestGuid();
					prolog.SetRequestGuid(guid);
				}

				// Registration, send and timer setup happen under one lock hold. Because
				// TimerCallback and ProcessResponse also take @lock, neither can run against this
				// request until all three steps are done.
				lock (@lock)
				{
					AddUserRequest(userRequest);
					SendRequestSinglePartWithProlog(userRequest,
						prolog,
						payload.Reset(),
						ConnectionContext.Any,
						RequestBufferingOptions.FORCE_BUFFERING,
						guid);
					// The timer is armed only after a successful send. An overflow thrown by the
					// send skips it. A timeout of zero or less arms no timer.
					SetupTimeoutTimer(userRequest, timeoutMs, guid);
				}
			}
			catch (QueueOverflowException)
			{
			}
		}

		public CorrelationCanceler CorrelationCanceler()
		{
			return correlationCanceler;
		}

		/// <summary>
		/// Selects requests whose Identity compares equal under the == operator. Cancels them under
		/// the lock, then calls each handler with AUTH_FAILURE outside the lock. A request whose
		/// parts had all finished still gets the callback.
		/// </summary>
		public void CancelRequestsByIdentity(AbstractIdentity identity)
		{
			List<UserRequest> cidsToCancel;
			lock (@lock)
			{
				cidsToCancel = cidRequestMap.Values.Where(x => x.Identity == identity).ToList();
				// Returns early without calling any handler when nothing matches.
				if (cidsToCancel.Count == 0)
				{
					return;
				}

				foreach (var i in cidsToCancel)
				{
					CancelRequestLocked(i);
				}
			}

			foreach (var i in cidsToCancel)
			{
				i.ResponseHandler.OnResponse(PlatformProxy.RequestResult.AUTH_FAILURE, null, null, null);
			}
		}

		public void Stop()
		{
			logger.Verbose("Stopping RequestProviderImpl");
			UserRequest[] copyOfRequests;
			lock (@lock)
			{
				if (isStopped)
				{
					logger.Verbose("RequestProviderImpl already stopped");
					return;
				}

				isStopped = true;
				copyOfRequests = new UserRequest[cidRequestMap.Values.Count];
				cidRequestMap.Values.CopyTo(copyOfRequests, 0);
			}

			foreach (var userRequest in copyOfRequests)
			{
				var responseHandler = userRequest.ResponseHandler;
				// IO_ERROR is delivered only when CancelRequest found parts still outstanding. A
				// request that has already completed is not reported twice.
				if (CancelRequest(userRequest))
				{
					if (responseHandler != null)
					{
						responseHandler.OnResponse(PlatformProxy.RequestResult.IO_ERROR, null, null, null);
					}
				}
			}
		}

		/// <summary>
		/// A request id stays pending until its final response, cancellation, removal or
		/// replacement by a resend takes it out of ongoingRequests.
		/// </summary>
		public bool IsRequestPending(RequestId requestId)
		{
			lock (@lock)
			{
				return ongoingRequests.ContainsKey(requestId);
			}
		}

		public bool IsRequestPending(out Authorization.Implementation.UserHandleImpl userHandle, uint serviceCode)
		{
			lock (@lock)
			{
				// The identity of the first user request with a part sent for this service code.
				var userRequest = cidRequestMap.Values.FirstOrDefault(x => x.OngoingRequests.Any(r => r.ServiceCode() == serviceCode));
				// userHandle is null when no request matches or when the identity is not a
				// UserHandleImpl. The method still returns true in the second case.
				userHandle = userRequest?.Identity as Authorization.Implementation.UserHandleImpl;
				return userRequest != null;
			}
		}

		/// <summary>
		/// Differs from the other force overloads in three ways. After Stop it throws
		/// InvalidOperationException instead of returning silently. A duplicate correlation ID is
		/// logged and dropped before AddUserRequest can throw. It requires an explicit connection
		/// context and never fails over.
		/// </summary>
		public void SendForceRequest(IResponseHandler responseHandler,
			MessageProlog prolog,
			ByteBufferOutputStream payload,
			CorrelationID cid,
			ConnectionContext ctx)
		{
			Precondition.ParameterNotNull(ctx, "ctx");
			var userRequest = new UserRequest(cid,
				RequestFailoverOptions.NoFailoverNeeded,
				RequestRegistrationOptions.REGISTER_REQUEST,
				responseHandler,
				null,
				null,
				null,
				null);
			logger.Debug(" <-- Request userRequest {0}", userRequest);
			try
			{
				lock (@lock)
				{
					if (isStopped)
					{
						logger.Debug("sendRequest is called after stop");
						throw new InvalidOperationException("RequestProvider has stopped");
					}

					if (cidRequestMap.ContainsKey(userRequest.CorrelationId))
					{
						logger.Error("Failed to send request: duplicate CorrelationId {0}", userRequest.CorrelationId);
						return;
					}

					AddUserRequest(userRequest);
					// Each call draws a fresh RequestGuid. Any GUID already in the caller's prolog
					// is overwritten only if SendRequestSinglePartWithProlog or the platform sets
					// it; this method does not read it.
					SendRequestSinglePartWithProlog(userRequest,
						prolog,
						payload.Reset(),
						ctx,
						RequestBufferingOptions.FORCE_BUFFERING,
						guidFactory.NewRequestGuid());
				}
			}
			catch (QueueOverflowException e)
			{
				logger.Error("sendForceRequest should not throw QueueOverflowException", e);
			}
		}

		public IEnumerable<uint> GetServiceCodes(ConnectionContext connectionContext)
		{
			Precondition.ParameterNotNull(connectionContext, "connectionContext");
			lock (@lock)
			{
				var set = new HashSet<uint>();
				foreach (var request in ongoingRequests.Values)
				{
					if (connectionContext.Equals(request.Connection))
					{
						set.Add(request.ServiceCode());
					}
				}

				return set;
			}
		}

		/// <summary>
		/// Parts on the failed connection are collected first and resent afterwards.
		/// ResendAndRemove removes entries from userRequest.OngoingRequests, which cannot be
		/// changed while the nested foreach is enumerating it.
		/// </summary>
		public void ConnectionDown(ConnectionContext connectionContext)
		{
			Precondition.ParameterNotNull(connectionContext, "connectionContext");
			logger.Debug("Request provider handles connection down for {0}", connectionContext);
			lock (@lock)
			{
				// The selector is refreshed before the resend, so the ConnectionContext.Any
				// selection made during resend sees the connection as down.
				connectionSelector.RefreshOnConnectionDown(connectionContext);
				var toResendAndRemove = new List<Tuple<UserRequest, OngoingRequest>>();
				foreach (var userRequest in requestQueue)
				{
					foreach (var request in userRequest.OngoingRequests)
					{
						if (connectionContext.Equals(request.Connection))
						{
							// Parts of NoFailoverNeeded requests are left in place on the dead
							// connection, and no response is generated for them here.
							if (userRequest.FailoverOptions == RequestFailoverOptions.NoFailoverNeeded)
							{
								logger.Verbose("Ignoring NO_FAILOVER request {0} in connectionDown ", request.RequestId);
							}
							else
							{
								toResendAndRemove.Add(new Tuple<UserRequest, OngoingRequest>(userRequest, request));
							}
						}
					}
				}

				ResendAndRemove(toResendAndRemove);
			}
		}


		/// <summary>
		/// Parts that report CanBeFailedOver are sent again on the connection that came up.
		/// SendFailoverRequest keeps each part's RequestId and changes no collection, so iterating
		/// directly is allowed.
		/// </summary>
		public void ConnectionUp(ConnectionContext connectionContext)
		{
			Precondition.ParameterNotNull(connectionContext, "connectionContext");
			lock (@lock)
			{
				connectionSelector.RefreshOnConnectionUp(connectionContext);
				foreach (var userRequest in requestQueue)
				{
					foreach (var request in userRequest.OngoingRequests)
					{
						if (request.CanBeFailedOver())
						{
							SendFailoverRequest(userRequest, request, connectionContext);
						}
					}
				}
			}
		}

		/// <summary>
		/// Like ConnectionDown, but limited to parts with this service code on this connection. A
		/// cancel is also sent for each old part before it is resent.
		/// </summary>
		public void RouteDown(ConnectionContext connectionContext, uint serviceCode)
		{
			Precondition.ParameterNotNull(connectionContext, "connectionContext");
			lock (@lock)
			{
				connectionSelector.Refresh(serviceCode);
				var toResendAndRemove = new List<Tuple<UserRequest, OngoingRequest>>();
				foreach (var userRequest in requestQueue)
				{
					foreach (var request in userRequest.OngoingRequests)
					{
						if (request.ServiceCode() == serviceCode &&
							connectionContext.Equals(request.Connection) &&
							userRequest.FailoverOptions != RequestFailoverOptions.NoFailoverNeeded)
						{
							toResendAndRemove.Add(new Tuple<UserRequest, OngoingRequest>(userRequest, request));
							try
							{
								platformProxy.CancelRequest(request.RequestId, request.Connection);
							}
							catch (IOException e)
							{
								// A failed cancel is only logged. The part is still resent below
								// with a new RequestId.
								logger.Debug("Failed to send a 'cancel_request'. OK to ignore: ", e);
							}
						}
					}
				}

				ResendAndRemove(toResendAndRemove);
			}
		}


		/// <summary>
		/// Uses the service-code form of CanBeFailedOver and resends the parts that qualify on the
		/// given connection.
		/// </summary>
		public void RouteUp(ConnectionContext connectionContext, uint serviceCode)
		{
			Precondition.ParameterNotNull(connectionContext, "connectionContext");
			lock (@lock)
			{
				connectionSelector.Refresh(serviceCode);
				foreach (var userRequest in requestQueue)
				{
					foreach (var request in userRequest.OngoingRequests)
					{
						if (request.CanBeFailedOver(serviceCode))
						{
							SendFailoverRequest(userRequest, request, connectionContext);
						}
					}
				}
			}
		}

		/// <summary>
		/// The GUID is fixed before splitting, so every bundle of one user request carries the same
		/// RequestGuid while getting its own platform RequestId.
		/// </summary>
		private void SendRequest([NotNull] UserRequest userRequest,
			IEncodable request,
			MessageType msgType,
			uint serviceCode,
			ConnectionContext ctx,
			MessageOptionAddressStack srcAddress,
			MessageOptionAddressStack destAddress,
			RequestBufferingOptions forceBuffering,
			RequestGuid requestGuid = null)
		{
			Precondition.ParameterNotNull(userRequest, "userRequest");
			var guid = requestGuid ?? guidFactory.NewRequestGuid();
			lock (@lock)
			{
				logger.Info(" <-- Request {0}, RequestId {1}", userRequest, guid);
				if (isStopped)
				{
					logger.Verbose("Send failed due to stopped requestProvider");
					return;
				}

				// A duplicate correlation ID is logged and the call returns before AddUserRequest,
				// so the handler is never called for the rejected request.
				if (cidRequestMap.ContainsKey(userRequest.CorrelationId))
				{
					logger.Error("Failed to send request: duplicate CorrelationId {0}", userRequest.CorrelationId);
					return;
				}

				AddUserRequest(userRequest);
				// Splitting applies only to ElementImpl requests whose user request has an
				// Operation. Everything else is encoded and sent as one part.
				if (!(request is ElementImpl) || userRequest.Operation == null)
				{
					SendRequestSinglePart(userRequest,
						request,
						msgType,
						serviceCode,
						ctx,
						srcAddress,
						destAddress,
						null,
						forceBuffering,
						guid);
					return;
				}

				var reqElementToSend = (ElementImpl)request;
				var op = userRequest.Operation;
				var pivotElemName = op.PivotElementName();
				ElementImplArray pivotElem = null;
				var totalNumValues = 0;
				var maxReqsSize = -1;
				var needToBundle = false;
				if (pivotElemName != null)
				{
					try
					{
						var pivotName = new Name(pivotElemName);
						// For a choice element, the pivot array sits inside the sub-element named
						// after the operation, not at the top level.
						if (reqElementToSend is ElementImplChoice choice)
						{
							pivotElem = (ElementImplArray)((ElementImplComposite)choice.GetElement(op.Name)).GetElement(pivotName);
						}
						else
						{
							pivotElem = (ElementImplArray)reqElementToSend.GetElement(pivotName);
						}

						maxReqsSize = op.MaxPivotElementsPerRequest();
						totalNumValues = pivotElem.NumValues;
						// A maximum of zero or less means no limit. Splitting also requires
						// strictly more values than the maximum: with a maximum of 100, exactly
						// 100 values go out as one part.
						if (maxReqsSize > 0 && totalNumValues > maxReqsSize)
						{
							needToBundle = true;
						}
					}
					catch (NotFoundException)
					{
						logger.Warning(
							"Bad schema failed to lookup pivot element: {0} for: {1}",
							pivotElemName,
							op.Name);
					}
					catch (InvalidCastException)
					{
						logger.Warning(
							"Bad schema pivot element: {0} is not an array for: {1}",
							pivotElemName,
							op.Name);
					}
				}

				if (needToBundle)
				{
					var runningNum = 0;
					var bundleNum = 0;
					// Example with 250 values and a maximum of 100. Three parts go out with
					// windows [0,100), [100,200) and [200,250), bundle numbers 0, 1 and 2, and
					// start indexes 0, 100 and 200, each labelled with the total of 250.
					while (runningNum < totalNumValues)
					{
						var lastWindowIndex = runningNum + maxReqsSize;
						if (lastWindowIndex > totalNumValues)
						{
							lastWindowIndex = totalNumValues;
						}

						// The same request object is encoded once per window. The window set here
						// limits what the codec writes for this part.
						pivotElem.setEncodingWindow(runningNum, lastWindowIndex);
						var bundleReqOption = new MessageOptionRequestInfo(MessageOptionRequestInfo.RequestOrigin.ClientSplit,
							bundleNum,
							runningNum,
							totalNumValues);
						// If encoding a later window fails, SendRequestSinglePart cancels the
						// whole user request, including bundles already sent, and the exception
						// propagates out of the loop.
						SendRequestSinglePart(userRequest,
							request,
							msgType,
							serviceCode,
							ctx,
							srcAddress,
							destAddress,
							bundleReqOption,
							forceBuffering,
							guid);
						runningNum += maxReqsSize;
						bundleNum++;
					}
				}
				else
				{
					SendRequestSinglePart(userRequest,
						request,
						msgType,
						serviceCode,
						ctx,
						srcAddress,
						destAddress,
						null,
						forceBuffering,
						guid);
				}
			}
		}

		/// <summary>
		/// Sends an already-encoded payload as a single part, with no splitting and no
		/// service-catalog lookup before registration. A duplicate correlation ID reaches
		/// AddUserRequest, which logs and rethrows ArgumentException.
		/// </summary>
		private void SendRequest([NotNull] UserRequest userRequest,
			[NotNull] ByteBufferOutputStream payload,
			MessageType msgType,
			uint serviceCode,
			ConnectionContext ctx,
			MessageOptionAddressStack srcAddress,
			MessageOptionAddressStack destAddress,
			RequestBufferingOptions forceBuffering,
			RequestGuid requestGuid = null)
		{
			Precondition.ParameterNotNull(userRequest, "userRequest");
			Precondition.ParameterNotNull(payload, "payload");
			var guid = requestGuid ?? guidFactory.NewRequestGuid();
			lock (@lock)
			{
				logger.Info(" <-- Request {0}, RequestId {1}", userRequest, guid);
				if (isStopped)
				{
					logger.Verbose("Send failed due to stopped requestProvider");
					return;
				}

				AddUserRequest(userRequest);
				SendRequestSinglePart(userRequest,
					payload,
					msgType,
					serviceCode,
					ctx,
					srcAddress,
					destAddress,
					null,
					forceBuffering,
					guid);
			}
		}

		/// <summary>
		/// Runs when a request's timer fires. The data object carries the user request, its GUID
		/// and the tracker captured in SetupTimeoutTimer.
		/// </summary>
		private void TimerCallback(object state)
		{
			var data = (TimeoutHandlerData)state;
			data.Tracker.AddString("RequestProvider.TimerCallback");
			try
			{
				var userRequest = data.UserRequest;
				var responseHandler = userRequest.ResponseHandler;
				bool shouldCallHandler;
				lock (@lock)
				{
					// When ResetTimer returns false the callback does nothing. ProcessResponse and
					// CancelRequestLocked also call ResetTimer when a request finishes.
					if (!userRequest.ResetTimer())
					{
						return;
					}

					logger.Warning("Request {0} timed out, RequestId {1}", userRequest, data.RequestGuid);
					// Cancels under the lock but calls the handler after releasing it. TIMEOUT is
					// reported only if CancelRequestLocked found parts still outstanding.
					shouldCallHandler = CancelRequestLocked(userRequest);
				}

				if (shouldCallHandler && responseHandler != null)
				{
					logger.Warning("Cancelled request {0} and Calling response handler, RequestId: {1}",
						userRequest,
						data.RequestGuid);
					responseHandler.OnResponse(PlatformProxy.RequestResult.TIMEOUT, null, null, data.RequestGuid);
				}
				else
				{
					logger.Warning("Timeout request {0} already got response", userRequest);
				}
			}
			catch (Exception e)
			{
				// Any failure is wrapped together with the tracker, so the exception points back
				// to where the timer was set up.
				throw new AsyncContextException(data.Tracker, e);
			}
		}

		private void SendRequestSinglePart([NotNull] UserRequest userRequest,
			IEncodable request,
			MessageType msgType,
			uint serviceCode,
			ConnectionContext ctx,
			MessageOptionAddressStack srcAddress,
			MessageOptionAddressStack destAddress,
			MessageOptionRequestInfo requestInfo,
			RequestBufferingOptions forceBuffering,
			[NotNull] RequestGuid requestGuid)
		{
			Precondition.ParameterNotNull(userRequest, "userRequest");
			Precondition.ParameterNotNull(requestGuid, "requestGuid");
			ByteBufferOutputStream bbos;
			try
			{
				// Encode the user payload.
				bbos = codec.EncodeRequest(request);
			}
			catch (EncodingErrorException e)
			{
				// An encoding failure cancels the whole user request, sending cancels for any
				// parts already sent, before the exception is rethrown to the caller.
				CancelRequestLocked(userRequest);
				logger.Error(
					"Error encoding request {0} [correlation: {1} msgType: {2} serviceCode: {3}]",
					request,
					userRequest.CorrelationId,
					msgType,
					serviceCode,
					e);
				throw;
			}

			SendRequestSinglePart(userRequest,
				bbos,
				msgType,
				serviceCode,
				ctx,
				srcAddress,
				destAddress,
				requestInfo,
				forceBuffering,
				requestGuid);
		}

		private void SendRequestSinglePart([NotNull] UserRequest userRequest,
			[NotNull] ByteBufferOutputStream bbos,
			MessageType msgType,
			uint serviceCode,
			ConnectionContext ctx,
			MessageOptionAddressStack srcAddress,
			MessageOptionAddressStack destAddress,
			MessageOptionRequestInfo requestInfo,
			RequestBufferingOptions forceBuffering,
			[NotNull] RequestGuid requestGuid)
		{
			Precondition.ParameterNotNull(userRequest, "userRequest");
			Precondition.ParameterNotNull(bbos, "bbos");
			Precondition.ParameterNotNull(requestGuid, "requestGuid");
			var payloadSize = bbos.Size;
			// The payload size is taken from the stream before Reset is called below. The prolog
			// always declares BER encoding.
			var prolog = new MessageProlog(1, 5, msgType, serviceCode)
			{
				PayloadNumBytes = payloadSize,
				PayloadEncoding = Infrastructure.Messages.Encoding.BER
			};
			// Options are appended in a fixed order: source address stack, destination address
			// stack, split info, service identification, request GUID, and then the user or
			// default options.
			if (srcAddress != null)
			{
				prolog.AppendOption(srcAddress);
				prolog.BuildAddressStackFlag = true;
			}

			if (destAddress != null)
			{
				prolog.AppendOption(destAddress);
				prolog.SourceRouteFlag = true;
			}

			if (requestInfo != null)
			{
				prolog.AppendOption(requestInfo);
			}

			// The service identification option is added only when the request has a service with
			// a catalog id.
			var serviceCatalogId = userRequest.Service?.ServiceCatalogId;
			if (serviceCatalogId != null)
			{
				try
				{
					var serviceId = new ServiceIdentificationOption(serviceCatalogId.Value);
					prolog.AppendOption(serviceId);
				}
				catch (IOException e)
				{
					// A failure here removes the user request from all maps without sending
					// cancels, because no part of this call has reached the platform. It is then
					// rethrown as EncodingErrorException.
					RemoveRequestLocked(userRequest);
					var logMessage = string.Format("Error encoding request [correlation: {0} ", userRequest.CorrelationId) +
									 string.Format("msgType: {0} serviceCode: {1} serviceCatalogId: {2}]",
										 msgType,
										 serviceCode,
										 serviceCatalogId);
					logger.Error(logMessage, e);
					throw new EncodingErrorException(logMessage, e);
				}
			}

			prolog.SetRequestGuid(requestGuid);
			// A null user option list falls back to OptionsHelper.getDefaultOptions().
			PopulatePrologWithOptions(prolog, userRequest.UserOptionsList ?? OptionsHelper.getDefaultOptions());
			SendRequestSinglePartWithProlog(userRequest, prolog, bbos.Reset(), ctx, forceBuffering, requestGuid);
		}

		/// <summary>
		/// Every part, including each resend, gets a new platform RequestId. The part is recorded
		/// before the send is attempted.
		/// </summary>
		private void SendRequestSinglePartWithProlog(UserRequest userRequest,
			MessageProlog prolog,
			ByteBuffer[] payload,
			ConnectionContext ctx,
			RequestBufferingOptions forceBuffering,
			[NotNull] RequestGuid guid)
		{
			Precondition.ParameterNotNull(prolog, "prolog");
			Precondition.ParameterNotNull(userRequest, "userRequest");
			Precondition.ParameterNotNull(payload, "payload");
			Precondition.ParameterNotNull(guid, "guid");
			var requestId = platformProxy.GenerateRequestId();
			var servideCode = prolog.ServiceCode;
			// ConnectionContext.Any is resolved through the selector from the prolog's service
			// code and the request's identity. An explicit context is used as given.
			if (Equals(ctx, ConnectionContext.Any))
			{
				ctx = connectionSelector.Select(servideCode, userRequest.Identity);
			}

			var request = new OngoingRequest(prolog, payload, requestId, ctx);
			// Both maps are updated before platformProxy.SendRequest. A response arriving on
			// another thread blocks on @lock until this call is finished, and then finds the part.
			ongoingRequests[requestId] = request;
			userRequest.OngoingRequests.Add(request);
			// A NullConnection part stays recorded but is not sent, so it remains in requestQueue
			// for the connection and route events to handle.
			if (ctx.Equals(ConnectionContext.NullConnection))
			{
				return;
			}

			try
			{
				platformProxy.SendRequest(requestId,
					prolog,
					payload,
					userRequest.Identity,
					PlatformProxyResponseCallback(userRequest),
					userRequest.RegistrationOptions,
					forceBuffering,
					ctx);
			}
			catch (QueueOverflowException)
			{
				// On overflow the whole user request is dropped from every map before rethrowing.
				// This happens even if earlier split parts were sent.
				RemoveRequestLocked(userRequest);
				throw;
			}
			catch (IoErrorException)
			{
				// After an I/O failure the part stays recorded. DispatchIoErrorResponse reports
				// IO_ERROR only for NoFailoverNeeded requests; other requests wait for a
				// connection or route event to resend.
				DispatchIoErrorResponse(userRequest, requestId, guid);
			}
		}

		private void RemoveRequestLocked(UserRequest userRequest)
		{
			RemoveUserRequest(userRequest);
			foreach (var request in userRequest.Complete())
			{
				ongoingRequests.Remove(request.RequestId);
			}
		}

		/// <summary>
		/// The closure captures the user request, so each platform response is matched to it in
		/// ProcessResponse without looking up the correlation ID.
		/// </summary>
		private PlatformProxy.ResponseCallback PlatformProxyResponseCallback(UserRequest userRequest)
		{
			return (result, prolog, payload, requestId, guid) =>
				ProcessResponse(result, prolog, payload, userRequest, requestId, guid);
		}

		/// <summary>
		/// Returns null for an id no longer tracked, for example after cancellation or after a
		/// resend replaced the part. The response is then ignored.
		/// </summary>
		private OngoingRequest GetOngoingRequest(RequestId requestId, MessageProlog prolog)
		{
			if (!ongoingRequests.TryGetValue(requestId, out var request))
			{
				logger.Verbose("Unknown request id: {0} prolog: {1}", requestId, prolog);
			}

			return request;
		}

		/// <summary>
		/// An IO_ERROR on a failover-enabled request is not passed to the handler. The part is left
		/// recorded so a later connection or route event can resend it.
		/// </summary>
		private bool ShouldFailover(PlatformProxy.RequestResult result, UserRequest userRequest)
		{
			Precondition.ParameterNotNull(userRequest, "userRequest");
			if (result == PlatformProxy.RequestResult.IO_ERROR &&
				userRequest.FailoverOptions == RequestFailoverOptions.FailoverRequest)
			{
				logger.Verbose("Request interrupted due to I/O Error, will retry on failover: {0}", userRequest);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Example with three split parts. The first FINAL_RESPONSE removes its part; two remain,
		/// so the result is rewritten to PARTIAL_RESPONSE and the user request stays registered.
		/// The third FINAL_RESPONSE leaves zero parts, so FINAL_RESPONSE passes through and the
		/// user request is removed.
		/// </summary>
		private void RemoveOngoingRequest(OngoingRequest request,
			UserRequest userRequest,
			PlatformProxy.RequestResult result,
			out PlatformProxy.RequestResult newResult)
		{
			Precondition.ParameterNotNull(request, "request");
			Precondition.ParameterNotNull(userRequest, "userRequest");
			newResult = result;
			// A partial response keeps its part, because more messages will arrive under the same
			// RequestId.
			if (result != PlatformProxy.RequestResult.PARTIAL_RESPONSE)
			{
				ongoingRequests.Remove(request.RequestId);
				userRequest.OngoingRequests.Remove(request);
			}

			if (userRequest.OngoingRequests.Count > 0 && result == PlatformProxy.RequestResult.FINAL_RESPONSE)
			{
				newResult = PlatformProxy.RequestResult.PARTIAL_RESPONSE;
			}

			// Any terminal result other than a merged FINAL_RESPONSE removes the user request,
			// even while sibling parts are outstanding. ProcessResponse then cancels those parts.
			if (newResult != PlatformProxy.RequestResult.PARTIAL_RESPONSE)
			{
				RemoveUserRequest(userRequest);
			}
		}

		/// <summary>
		/// Cancels the sibling parts after one part of a split request has ended without success.
		/// Only parts still in ongoingRequests get a cancel message.
		/// </summary>
		private void CancelIncompleteRequests(UserRequest userRequest)
		{
			Precondition.ParameterNotNull(userRequest, "userRequest");
			var underlyingRequests = userRequest.Complete();
			logger.Info("One of split requests failed. Canceling others.");
			foreach (var request in underlyingRequests)
			{
				if (ongoingRequests.Remove(request.RequestId))
				{
					try
					{
						platformProxy.CancelRequest(request.RequestId, request.Connection);
					}
					catch (IOException e)
					{
						logger.Verbose("Failed to cancel requests", e);
					}
				}
			}
		}

		private bool ProcessResponse(PlatformProxy.RequestResult result,
			MessageProlog prolog,
			ByteBuffer payload,
			UserRequest userRequest,
			RequestId requestId,
			[CanBeNull] RequestGuid guid)
		{
			OngoingRequest request;
			PlatformProxy.RequestResult newResult;
			lock (@lock)
			{
				// Unknown ids are answered with true and produce no handler call.
				request = GetOngoingRequest(requestId, prolog);
				if (request == null)
				{
					return true;
				}

				if (ShouldFailover(result, userRequest))
				{
					return true;
				}

				// prolog is null for responses built by DispatchIoErrorResponse, hence the
				// null-conditional. A RESUBMIT message sends a new part instead of being passed to
				// the handler, and it is the only path that returns false.
				if (prolog?.MessageType == MessageType.RESUBMIT)
				{
					HandleResubmitRequest(request, userRequest, prolog, payload);
					return false;
				}

				RemoveOngoingRequest(request, userRequest, result, out newResult);
				if (!RequestHasOutstandingResponses(newResult))
				{
					// A terminal result stops the timer. A failed terminal result also cancels the
					// remaining split parts.
					userRequest.ResetTimer();
					if (!IsSuccessResponse(newResult))
					{
						CancelIncompleteRequests(userRequest);
					}
				}
			}

			logger.Info(" --> Response for requestId: {0}, result: {1}, request: {2}, RequestId {3}",
				requestId,
				newResult,
				userRequest,
				guid);
			// The handler runs outside the lock and receives newResult, which may be
			// PARTIAL_RESPONSE even when the platform reported FINAL_RESPONSE for this part.
			userRequest.ResponseHandler?.OnResponse(newResult, prolog, payload, guid);
			return true;
		}

		/// <summary>
		/// Correlation IDs that are not registered, or are no longer registered, are skipped
		/// without error.
		/// </summary>
		private void CancelRequest(IList<CorrelationID> correlators)
		{
			lock (@lock)
			{
				foreach (var correlator in correlators)
				{
					if (cidRequestMap.TryGetValue(correlator, out var userReq))
					{
						CancelRequestLocked(userReq);
					}
				}
			}
		}

		private bool CancelRequestLocked(UserRequest userRequest)
		{
			logger.Debug("Cancel request {0}", userRequest);
			RemoveUserRequest(userRequest);
			logger.Info("Cancel request {0}", userRequest.CorrelationId);
			var underlyingRequests = userRequest.Complete();
			if (underlyingRequests.Count == 0)
			{
				return false;
			}

			userRequest.ResetTimer();
			foreach (var request in underlyingRequests)
			{
				if (ongoingRequests.Remove(request.RequestId))
				{
					// Parts recorded on NullConnection were never sent, so no cancel message goes
					// out for them.
					if (!request.Connection.Equals(ConnectionContext.NullConnection))
					{
						try
						{
							platformProxy.CancelRequest(request.RequestId, request.Connection);
						}
						catch (IOException e)
						{
							logger.Verbose("Sending cancellation request failed with IOException", e);
						}
					}
				}
			}

			return true;
		}
		/// <summary>
		/// Locking wrapper around CancelRequestLocked, used by Stop and the correlation canceler.
		/// </summary>
		private bool CancelRequest(UserRequest userRequest)
		{
			lock (@lock)
			{
				return CancelRequestLocked(userRequest);
			}
		}

		/// <param name="oldRequest">interruptedRequest</param>
		/// <param name="userRequest">userrequest that interruptedRequest belongs to</param>
		/// <param name="resumeProlog">prolog for resume request</param>
		/// <param name="resumeReqPayload">payload data for resume request</param>
		private void HandleResubmitRequest(OngoingRequest oldRequest,
			UserRequest userRequest,
			MessageProlog resumeProlog,
			ByteBuffer resumeReqPayload)
		{
			// The payload comes from the resubmit message itself, and its remaining bytes become
			// the declared payload size.
			var payloadBBuffer = new[] { resumeReqPayload };
			var remainingSize = resumeReqPayload.Remaining();
			// Keeps the message type of the interrupted part but takes the service code from the
			// server's resubmit prolog.
			var prolog = new MessageProlog(oldRequest.Prolog.MessageType, resumeProlog.ServiceCode)
			{
				PayloadNumBytes = remainingSize,

				PayloadEncoding = Infrastructure.Messages.Encoding.BER
			};
			// The option returned by FindRawOption(2) on the server's prolog is copied when
			// present.
			var resumeEncodingTypeOption = resumeProlog.FindRawOption(2);
			if (resumeEncodingTypeOption != null)
			{
				prolog.AppendOption(resumeEncodingTypeOption);
			}

			var resubmitOption = new MessageOptionRequestInfo(MessageOptionRequestInfo.RequestOrigin.ServerResubmit);
			prolog.AppendOption(resubmitOption);

			if (userRequest.UserOptionsList != null)
			{
				PopulatePrologWithOptions(prolog, userRequest.UserOptionsList);
			}
			else
			{
				PopulatePrologWithOptions(prolog, OptionsHelper.getDefaultOptions());
			}

			// The interrupted part's GUID is kept when it has one, so the resumed part is logged
			// and traced under the same GUID.
			var guid = oldRequest.Prolog.GetRequestGuid() ?? guidFactory.NewRequestGuid();
			prolog.SetRequestGuid(guid);
			// The old part is removed before sending. Its RequestId stops matching, and the new
			// part gets a new id and a newly selected connection. The caller, ProcessResponse,
			// holds @lock.
			ongoingRequests.Remove(oldRequest.RequestId);
			userRequest.OngoingRequests.Remove(oldRequest);

			// Send another request out to make it resume the stream.
			try
			{
				SendRequestSinglePartWithProlog(userRequest,
					prolog,
					payloadBBuffer,
					ConnectionContext.Any,
					RequestBufferingOptions.FORCE_BUFFERING,
					guid);
			}
			catch (QueueOverflowException e)
			{
				JaltetraAssert.Fail("SendRequest with FORCE_BUFFERING set should not throw " + e);
			}
		}

		private void ResendAndRemove(List<Tuple<UserRequest, OngoingRequest>> toResendAndRemove)
		{
			foreach (var tuple in toResendAndRemove)
			{
				var userRequest = tuple.Item1;
				var request = tuple.Item2;
				ongoingRequests.Remove(request.RequestId);
				userRequest.OngoingRequests.Remove(request);
				try
				{
					SendRequestSinglePartWithProlog(userRequest,
						request.Prolog,
						request.Payload,
						ConnectionContext.Any,
						RequestBufferingOptions.FORCE_BUFFERING,
						request.Prolog.GetRequestGuid());
				}
				catch (QueueOverflowException e)
				{
					JaltetraAssert.Fail("SendRequest with FORCE_BUFFERING set should not throw " + e);
				}
			}
		}

		/// <summary>
		/// Unlike ResendAndRemove, this keeps the part's RequestId, so its ongoingRequests entry
		/// stays valid. Connection is updated only after the platform accepts the send.
		/// </summary>
		private void SendFailoverRequest(UserRequest userRequest, OngoingRequest request, ConnectionContext connectionContext)
		{
			try
			{
				platformProxy.SendRequest(request.RequestId,
					request.Prolog,
					request.Payload,
					userRequest.Identity,
					PlatformProxyResponseCallback(userRequest),
					userRequest.RegistrationOptions,
					RequestBufferingOptions.FORCE_BUFFERING,
					connectionContext);
				request.Connection = connectionContext;
			}
			catch (QueueOverflowException e)
			{
				JaltetraAssert.Fail("SendRequest with FORCE_BUFFERING set should not throw " + e);
			}
			catch (IOException)
			{
				// After an I/O failure, a NoFailoverNeeded request receives an asynchronous
				// IO_ERROR. Other requests keep the part on its previous connection.
				DispatchIoErrorResponse(userRequest, request.RequestId, request.Prolog.GetRequestGuid());
			}
		}

		/// <summary>
		/// Failover-enabled requests get no response here and wait for a connection or route event
		/// to resend. NoFailoverNeeded requests have IO_ERROR delivered through asyncDispatcher
		/// instead of inline from the current caller.
		/// </summary>
		private void DispatchIoErrorResponse(UserRequest userRequest, RequestId requestId, RequestGuid requestGuid)
		{
			//No point in resending to the same thing so just respond that the IO failed.
			if (userRequest.FailoverOptions == RequestFailoverOptions.NoFailoverNeeded)
			{
				asyncDispatcher.Dispatch(() =>
				{
					ProcessResponse(PlatformProxy.RequestResult.IO_ERROR,
						null,
						null,
						userRequest,
						requestId,
						requestGuid);
				});
			}
		}

		/// <summary>
		/// A timeout of zero or less arms no timer. The TimeoutHandlerData built here is what
		/// TimerCallback later receives as its state.
		/// </summary>
		private void SetupTimeoutTimer(UserRequest userRequest, long timeoutInMilliseconds, [CanBeNull] RequestGuid guid)
		{
			Precondition.ParameterNotNull(userRequest, "userRequest");
			if (timeoutInMilliseconds <= 0L)
			{
				return;
			}

			logger.Info("Set request timer {0} milliseconds for request {1}, RequestId {2}",
				timeoutInMilliseconds,
				userRequest,
				guid);
			var timeoutHandlerData = new TimeoutHandlerData(AsyncContextTracker.CreateWithStackTrace(), userRequest, guid);
			userRequest.SetTimer(timerEventManagerFactory.TimerEventManager(
				TimerCallback,
				timeoutHandlerData,
				(int)timeoutInMilliseconds,
				-1));
		}

		/// <summary>
		/// The requestQueue entry is added only after the map accepts the correlation ID, so a
		/// duplicate leaves both collections unchanged and rethrows ArgumentException.
		/// </summary>
		private void AddUserRequest(UserRequest userRequest)
		{
			try
			{
				cidRequestMap.Add(userRequest.CorrelationId, userRequest);
			}
			catch (ArgumentException e)
			{
				logger.Error("Failed to add a request with duplicate correlation id {0}", userRequest.CorrelationId, e);

				throw;
			}

			requestQueue.Add(userRequest);
		}

		/// <summary>
		/// Entries that are already missing are ignored by both removals, so calling this again for
		/// the same request has no effect.
		/// </summary>
		private void RemoveUserRequest(UserRequest userRequest)
		{
			cidRequestMap.Remove(userRequest.CorrelationId);
			requestQueue.Remove(userRequest);
		}


		/// <summary>
		/// Default factory used when the constructor is given no IRequestGuidFactory.
		/// </summary>
		private class RequestGuidFactory : IRequestGuidFactory
		{
			public RequestGuid NewRequestGuid()
			{
				return RequestGuid.NewRequestGuid();
			}
		}
	}
}
