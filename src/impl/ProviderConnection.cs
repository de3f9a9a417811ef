/*
 * Runs the provider side of a connection: it opens a socket channel to the configured server and
 * wraps it in a session. It decodes incoming requests and hands them to the event handler, then
 * encodes and sends the replies, published data and service registration requests. Startup is a
 * callback chain, start → startAsync → connect → handleConnectStatus → createSession on the client
 * session factory → handleSessionCreationStatus, and d_state records its progress under
 * d_startStopCondition. A registration waits in d_outstandingRequests, keyed by the context id
 * sent with it, until processRegistrationResponse matches the reply and records the service name
 * in d_serviceSet.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Threading;
using System.Text;

using Talrotrolp.Bravelor.impl.infr.nio.intf;
using Talrotrolp.Bravelor.impl.infr.nio;
using Talrotrolp.Bravelor.impl.infr.sm;
using Talrotrolp.Bravelor.impl.infr.util;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.msg.options;
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.infr.msg.types;
using Talrotrolp.Bravelor.impl.infr.data.types;
using Talrotrolp.Bravelor.impl.infr.codec;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl
{
	/// <summary>
	/// Acts as its own connect-status callback, session-creation callback and message callback, so
	/// one object sees the whole life of the channel.
	/// </summary>
	class ProviderConnection : SessionFactory,
		CbChannelConnector.ConnectStatusCallback,
		SessionFactory.SessionCreationCb, ApiCbSession.MessageCallback
	{
		/// <summary>
		/// Passed to the ApiClientSessionFactory when the constructor builds it.
		/// </summary>
		public const int PRODUCT_TYPE = 9;

		private Logger s_logger = Logger.getLogger(typeof(ProviderConnection).FullName);

		private VersionNumber d_versionNumber;
		/// <summary>
		/// Supplies the server host and port and the write high watermark that every send passes to
		/// the session.
		/// </summary>
		private SessionOptionsImpl d_parameters;
		private EventDispatcherImpl d_dispatcher;
		/// <summary>
		/// Receives connection events and the decoded subscription, resubscription, desubscription
		/// and resolve requests.
		/// </summary>
		private ProviderConnectionEventHandler d_eventHandler;

		/// <summary>
		/// ApiClientSession factory
		/// </summary>
		private ApiClientSessionFactory d_clientSessionFactory;
		/// <summary>
		/// Channel factory
		/// </summary>
		private CbSocketChannelConnector d_cbChannelConnector;
		/// <summary>
		/// ApiCbSession after connection
		/// </summary>
		private ApiCbSession d_apiCbSession;

		/// <summary>
		/// Map of topics
		/// </summary>
		private Hashtable d_serviceSet;
		/// <summary>
		/// Maps the context id of each sent registration request to the data needed to finish it
		/// once the response with the same context id arrives.
		/// </summary>
		private Hashtable d_outstandingRequests;

		/// <summary>
		/// Connection state
		/// </summary>
		private KeepAliveState d_keepAliveState;

		/// <summary>
		/// Normal start runs CREATED → STARTING → STARTED, or ends in FAILED if the connection or
		/// the session cannot be set up.
		/// </summary>
		public enum State
		{
			CREATED, STARTING, STARTED, STOPPING, STOPPED, FAILED
		}

		private State d_state;
		/// <summary>
		/// Monitor object for d_state: start() waits on it, and the connection and session
		/// callbacks pulse it when they leave STARTING.
		/// </summary>
		private object d_startStopCondition;

		/// <summary>
		/// Create a new connection with specified parameters
		/// </summary>
		public ProviderConnection(VersionNumber versionNumber,
			SessionOptionsImpl parameters,
			KeepAliveState keepAliveState,
			ProviderConnectionEventHandler handler)
		{
			d_versionNumber = versionNumber;
			d_parameters = parameters;
			d_keepAliveState = keepAliveState;
			d_eventHandler = handler;

			// Both the connector and the session factory are created here, but no channel is
			// opened until connect().
			d_cbChannelConnector = new CbSocketChannelConnector();
			d_clientSessionFactory = new ApiClientSessionFactory(
			new PluginCbSessionFactory(d_keepAliveState),
			d_versionNumber,
			PRODUCT_TYPE);
			d_serviceSet = new Hashtable();
			d_outstandingRequests = new Hashtable();

			d_state = State.CREATED;
			d_startStopCondition = new object();
		}

		public void setDispatcher(EventDispatcherImpl dispatcher)
		{
			d_dispatcher = dispatcher;
		}

		/// <summary>
		/// connect to the server
		/// </summary>
		public void connect()
		{
			// connect() runs inside startAsync, which already holds d_startStopCondition, so this
			// takes this object's lock while holding that one.
			lock (this)
			{
				// start bbcomm if we have to (if we need to talk to bbcomm).
				DapiSupAdapter.startBbcommIfNeeded(d_parameters);

				// The array is sized by the number of configured server addresses, but only
				// element 0 is filled and used.
				IPEndPoint[] serverAddress = new IPEndPoint[d_parameters.serverAddresses().Length];
				// Takes the first resolved address of serverHost(); the result arrives later
				// through handleConnectStatus, not as a return value.
				IPAddress ip = Dns.Resolve(d_parameters.serverHost()).AddressList[0];
				serverAddress[0] = new IPEndPoint(ip, d_parameters.serverPort());
				d_cbChannelConnector.connect(serverAddress[0], d_parameters.writeHighWatermark(), this);
			}
		}

		public void handleConnectStatus(CbChannelConnector.Status status, CbChannel channel)
		{
			channelConnectionCb(channel, status);
		}

		/// <summary>
		/// rc stays -1 unless the session factory is called and returns 0, so a failed connect or a
		/// non-zero factory result both move d_state to FAILED and wake start(). On success with rc
		/// 0, the state is left at STARTING for sessionCreationCb to set.
		/// </summary>
		private void channelConnectionCb(CbChannel channel, CbChannelConnector.Status status)
		{
			int rc = -1;
			if (status == CbChannelConnector.Status.SUCCESS)
			{
				rc = d_clientSessionFactory.createSession(channel, this);
			}
			else
			{
				d_eventHandler.onConnectionEvent(new ProviderConnectionEvent(ProviderConnectionEventType.EVENT_FAILED));
			}

			if (rc != 0)
			{
				lock (d_startStopCondition)
				{
					d_state = State.FAILED;
					Monitor.Pulse(d_startStopCondition);
				}
			}
		}

		/// <summary>
		/// session creation callback
		/// </summary>
		/// <param name="status"></param>
		/// <param name="session"></param>
		private void sessionCreationCb(SessionCreationStatus status, infr.sm.Session session)
		{
			// On success the session is kept and connected is reported; on failure the handler
			// gets EVENT_FAILED. In both cases the state is set afterwards and start() is woken.
			if (status == SessionCreationStatus.SUCCESS)
			{
				d_apiCbSession = (ApiCbSession)session;
				d_eventHandler.onConnectionEvent(new ProviderConnectionEvent(ProviderConnectionEventType.EVENT_CONNECTED));
				// do the callback before starting session so that it's called before the session notifies TCP connect
				d_apiCbSession.setMessageCallback(this);
				d_apiCbSession.start();
			}
			else
			{
				d_eventHandler.onConnectionEvent(new ProviderConnectionEvent(ProviderConnectionEventType.EVENT_FAILED));
				s_logger.log(System.Diagnostics.TraceLevel.Error, "Failed to create Session");
			}

			lock (d_startStopCondition)
			{
				// SUCCESS maps to STARTED and any other status to FAILED; the pulse releases the
				// thread waiting in start().
				d_state = (status == SessionCreationStatus.SUCCESS ? State.STARTED : State.FAILED);
				Monitor.Pulse(d_startStopCondition);
			}
			return;
		}

		public void handleMessage(CbChannel.ReadStatus readStatus, MessageProlog prolog, ByteBuffer payload)
		{
			apiMessageCb(readStatus, prolog, payload);
		}


		/// <summary>
		/// incoming message call back
		/// </summary>
		/// <param name="status"></param>
		/// <param name="prolog"></param>
		/// <param name="payload"></param>
		private void apiMessageCb(CbChannel.ReadStatus status, MessageProlog prolog, ByteBuffer payload)
		{
			// A failed read is treated as the end of the connection. Any other status goes to
			// processMessage.
			if (status != CbChannel.ReadStatus.SUCCESS)
			{
				// a read error, we close the connection
				System.Diagnostics.Trace.WriteLine("apiMessageCb !!!");
				// stop() sets d_apiCbSession to null before the channel reports its closing read,
				// so a null here means the close came from this side and nothing is reported.
				if (d_apiCbSession == null)
				{
					// ok, channel closed from our side
					return;
				}
				// notify client and close channel
				d_eventHandler.onConnectionEvent(new ProviderConnectionEvent(ProviderConnectionEventType.EVENT_TERMINATED));

				// Reports EVENT_TERMINATED before stopping the session, so the handler hears of
				// the loss first.
				d_apiCbSession.stop();
			}
			else
			{

				// handle the message
				processMessage(prolog, payload);
			}
		}

		/// <summary>
		/// process a payload message
		/// </summary>
		/// <param name="prolog"></param>
		/// <param name="payload"></param>
		private void processMessage(MessageProlog prolog, ByteBuffer payload)
		{
			// let's decode a little bit
			int messageType = prolog.messageType();

			// The hex dump of the payload's unread bytes and the message type name are only built
			// when verbose tracing is on.
			if (Logger.isLoggable(System.Diagnostics.TraceLevel.Verbose))
			{
				s_logger.verbose("Received message.");

				StringBuilder builder = new StringBuilder();
				builder.Append("\r\n");
				PrintUtil.hexDump(builder, payload.array(), payload.position(), payload.limit());

				s_logger.log(System.Diagnostics.TraceLevel.Verbose, "processMessage message type: " + MessageTypes.toString(messageType));
			}

			// Request types are decoded and passed on; a registration response completes a pending
			// registration. The out-of-band group below is accepted silently, and any other type
			// is logged as a warning and dropped.
			switch (messageType)
			{
				case MessageTypes.SUBSCRIPTION_REQUEST:
					System.Diagnostics.Trace.WriteLine("SUBSCRIPTION_REQUEST");
					handleSubscriptionRequest(prolog, payload);
					break;

				case MessageTypes.RESUBSCRIPTION_REQUEST:
					handleResubscriptionRequest(prolog, payload);
					break;

				case MessageTypes.DESUBSCRIPTION_REQUEST:
					handleDesubscriptionRequest(prolog, payload);
					break;

				case MessageTypes.RESOLVE_REQUEST:
					System.Diagnostics.Trace.WriteLine("RESOLVE_REQUEST");
					handleResolveRequest(prolog, payload);
					break;

				case MessageTypes.REGISTRATION_RESPONSE:
					processRegistrationResponse(prolog, payload);
					break;

				case MessageTypes.ALIVE:
				case 956:
				case MessageTypes.SUBSCRIPTION_LOST:
				case MessageTypes.SUBSCRIPTION_DATA:
				case MessageTypes.AUTHORIZATION_UPDATE:
					// out-of-band messsage
					break;
				default:
					// in out null message we don't process this message
					s_logger.log(System.Diagnostics.TraceLevel.Warning, "unimplemented message type: " + messageType);
					break;
			}
		}


		private void processRegistrationResponse(MessageProlog prolog, ByteBuffer payload)
		{
			// The context id echoes the one set in sendRegistrationRequest and is the key into
			// d_outstandingRequests.
			long contextId = prolog.contextIdAsLong();

			ByteBufferInputStream inStream = new ByteBufferInputStream(payload);
			RegistrationResponse response = new RegistrationResponse();
			try
			{
				// A decode IOException is only logged; processing goes on with the status left in
				// the response object.
				BerDecoderUtil.decode(inStream, response);
			}
			catch (IOException e)
			{
				s_logger.log(System.Diagnostics.TraceLevel.Warning,
					"failed to decode : " + MessageTypes.toString(MessageTypes.REGISTRATION_RESPONSE), e);
			}
			RegistrationRequestHandle requestHandle = (RegistrationRequestHandle)d_outstandingRequests[contextId];

			// The name is added to d_serviceSet before the handle is completed, so a thread woken
			// in registerService finds it when it checks the set.
			lock (this)
			{
				if (response.status() == 0)
				{
					// Hashtable.Add throws on a duplicate key; the ContainsKey checks in the
					// register methods keep a name from being sent twice while it is already in
					// the set.
					d_serviceSet.Add(requestHandle.serviceName(), requestHandle.serviceName());
				}
			}

			// Status 0 is success and completes the handle with true; any other status is logged
			// with its text and completes the handle with false.
			if (response.status() == 0)
			{
				// Several services can be provided by same Publisher.
				requestHandle.onResponseReceived(response);
			}
			else
			{
				s_logger.log(System.Diagnostics.TraceLevel.Info,
					"service registration failed, response: status = " + response.status() + "(" + response.statusText() + ")");
				requestHandle.onRequestFailed();
			}
		}




		/// <summary>
		/// Blocks until the startup callbacks move the state out of STARTING. Monitor.Wait releases
		/// d_startStopCondition while waiting, so the callbacks can take it to change the state and
		/// pulse. Returns true only for STARTED.
		/// </summary>
		public bool start()
		{
			lock (d_startStopCondition)
			{
				try
				{
					startAsync();

					// The loop re-checks the state after each wake-up. If a callback already set
					// STARTED or FAILED before this point, no wait happens.
					while (d_state == State.STARTING)
					{
						Monitor.Wait(d_startStopCondition);
					}

					return d_state == State.STARTED;
				}
				catch (Exception ex)
				{
					// Any exception, including the InvalidOperationException from startAsync when
					// the state is not CREATED, is logged, leaves the state FAILED and makes
					// start() return false.
					s_logger.log(System.Diagnostics.TraceLevel.Error, ex.Message, ex);
					d_state = State.FAILED;
				}

				return false;
			}
		}

		/// <summary>
		/// Only a connection still in CREATED can start; it returns once the connect has been
		/// issued and does not wait for the result.
		/// </summary>
		public void startAsync()
		{
			lock (d_startStopCondition)
			{
				if (d_state != State.CREATED)
				{
					throw new InvalidOperationException("start() outside of CREATED state");
				}

				startConnection();
			}
		}

		private void startConnection()
		{
			// STARTING is set before connect() so a callback that fires during connect() finds the
			// state it expects to replace.
			d_state = State.STARTING;

			connect();
		}

		/// <summary>
		/// A decode IOException is logged and the request is still forwarded with whatever topic
		/// list was decoded; the context id goes along so the reply can echo it.
		/// </summary>
		public void handleSubscriptionRequest(MessageProlog prolog, ByteBuffer payload)
		{
			SubscriptionRequest request = new SubscriptionRequest();
			ByteBufferInputStream inStream = new ByteBufferInputStream(payload);
			try
			{
				BerDecoderUtil.decode(inStream, request);
			}
			catch (IOException e)
			{
				s_logger.log(System.Diagnostics.TraceLevel.Error, e.Message, e);
			}

			d_eventHandler.onSubscriptionRequest(request.topicStringList(), prolog.contextIdAsLong());
		}

		public void handleResolveRequest(MessageProlog prolog, ByteBuffer payload)
		{
			// decode request options
			long requestId = prolog.contextIdAsLong();

			// Stays 0 when the prolog carries no API identity option.
			int uuid = 0;
			RawOption apiIdOp = prolog.findOption(MessageHeader.API_IDENTITY_OPTION_TYPE);
			if (apiIdOp != null)
			{
				// The option's raw bytes are wrapped and streamed into a MessageOptionApiIdent; if
				// that fails, the logged error leaves whatever uuid the object holds.
				ByteBuffer opPayload = ByteBuffer.wrap(apiIdOp.data());
				ByteBufferInputStream inputStream = new ByteBufferInputStream(opPayload);
				MessageOptionApiIdent apiIdentOption = new MessageOptionApiIdent();
				try
				{
					apiIdentOption.streamIn(inputStream);
				}
				catch (IOException e)
				{
					s_logger.log(System.Diagnostics.TraceLevel.Error, e.Message, e);
				}
				uuid = apiIdentOption.getUuid();
			}

			// decode send request payload
			ByteBufferInputStream inStream = new ByteBufferInputStream(payload);
			ResolveRequest request = new ResolveRequest();
			try
			{
				BerDecoderUtil.decode(inStream, request);
			}
			catch (IOException e)
			{
				s_logger.log(System.Diagnostics.TraceLevel.Error, e.Message, e);
			}
			// The topic list, the uuid and the request's context id go to the handler; the reply,
			// via sendResolveResponse, must use the same context id.
			ArrayList topicStringList = request.TopicStringList();

			// call the application
			d_eventHandler.onResolveRequest(topicStringList, uuid, requestId);
		}




		private void handleResubscriptionRequest(MessageProlog prolog, ByteBuffer payload)
		{
			ResubscriptionRequest request = new ResubscriptionRequest();
			ByteBufferInputStream inStream = new ByteBufferInputStream(payload);
			try
			{
				BerDecoderUtil.decode(inStream, request);
			}
			catch (IOException e)
			{
				s_logger.log(System.Diagnostics.TraceLevel.Error, "ResubscriptionReq decode failed", e);
			}
			// The decoded resubscription list is forwarded with the context id even if decoding
			// logged an error.
			d_eventHandler.onResubscriptionRequest(request.resubscriptionList(), prolog.contextIdAsLong());
		}



		private void handleDesubscriptionRequest(MessageProlog prolog, ByteBuffer payload)
		{
			DesubscriptionRequest request = new DesubscriptionRequest();
			ByteBufferInputStream inStream = new ByteBufferInputStream(payload);
			try
			{
				BerDecoderUtil.decode(inStream, request);
			}
			catch (IOException e)
			{
				s_logger.log(System.Diagnostics.TraceLevel.Error, "DesubscriptionReq decode failed", e);
			}
			// Forwards the decoded subscription handle and the request's context id.
			d_eventHandler.onDesubscriptionRequest(
				request.subscriptionHandle(),
				prolog.contextIdAsLong());
		}

		/// <summary>
		/// client destory the session
		/// </summary>
		public void destroySession(Session session)
		{
		}

		public void publish(PublishEventImpl eventObj)
		{
			// Holds this object's lock for the whole encode and send, so it is serialized with
			// registration and sendSubscriptionResponse.
			lock (this)
			{
				SubscriptionDataMsgFormatter subscriptionData = new SubscriptionDataMsgFormatter();

				ArrayList messages = eventObj.Messages();
				for (int i = 0; i < messages.Count; ++i)
				{
					TopicMessage elementWrapper = (TopicMessage)messages[i];
					// Messages whose topic has no stream id yet are skipped, because the event
					// must carry the stream id.
					if (!elementWrapper.topic().IsStreamIdSet())
					{
						continue;
					}

					ElementImpl elem = elementWrapper.messageInfo().field();
					Encodeable msgEncodeable = elem;
					if (msgEncodeable == null)
					{
						continue;
					}

					// Each message is BER-encoded into its own event; a message that fails to
					// encode is logged and left out, and the rest still go.
					try
					{
						ByteBufferOutputStream output = new ByteBufferOutputStream();
						BerEncoderUtil.encode(output, msgEncodeable);
						SchemaBasedEventFormatter eventF = new SchemaBasedEventFormatter(
							MessageTypes.RESERVED,
							elementWrapper.topic().streamId(),
							TopicCompression.NONE,
							elementWrapper.messageInfo().eventId(),
							2,
							output);

						subscriptionData.appendEvent(eventF.eventObj());
					}
					catch (IOException e)
					{
						s_logger.log(System.Diagnostics.TraceLevel.Error, "Exception while encoding: " + msgEncodeable, e);
						continue;
					}
				}

				// Nothing is sent when every message was skipped. Otherwise all events go in one
				// SUBSCRIPTION_DATA message whose payload size is the buffer capacity.
				if (subscriptionData.numEvents() > 0)
				{
					ByteBuffer payloadBytes = subscriptionData.data();
					ByteBuffer[] payload = new ByteBuffer[1];
					payload[0] = payloadBytes;
					MessageProlog messageProlog = new MessageProlog();

					// send SAP_SUBSCRIPTION_DATA message
					messageProlog.setMessageType(MessageTypes.SUBSCRIPTION_DATA);
					System.Diagnostics.Trace.WriteLine("Sending payload: " + payloadBytes.capacity() + " bytes");
					messageProlog.setPayloadNumBytes(payloadBytes.capacity());
					messageProlog.setPayloadEncoding(TlvType.NO_ENCODING);
					d_apiCbSession.sendMessage(
						messageProlog,
						payload,
						d_parameters.writeHighWatermark());
				}
			}
		}

		/// <summary>
		/// Validates the name, then either sends a registration request or, if the name is already
		/// in d_serviceSet, reports success to the continuation at once. The result of a sent
		/// request arrives later through processRegistrationResponse, or through onRequestFailed if
		/// sending fails.
		/// </summary>
		public void registerServiceAsync(string serviceName, ServiceImpl service,
			UserHandleImpl providerIdentity,
			Bravelor.CompletionHandle continuation)
		{
			if (string.IsNullOrEmpty(serviceName))
			{
				throw new ArgumentException("Empty serviceName passed to registerService()");
			}
			RegistrationRequestHandle requestHandle = new RegistrationRequestHandle(serviceName, continuation);

			bool alreadyRegistered;
			lock (this)
			{
				// A name already registered is not sent again; its continuation reports success
				// at once.
				alreadyRegistered = d_serviceSet.ContainsKey(serviceName);
				if (!alreadyRegistered)
				{
					service.setIsPublisher(true);
					sendRegistrationRequest(requestHandle, service, providerIdentity);
				}
			}
			if (alreadyRegistered)
			{
				// Called outside the lock, so the continuation runs without holding this object's
				// lock.
				requestHandle.onResponseReceived(null);
			}
		}

		/// <summary>
		/// Blocking form of registration: it sends the request under the lock, then waits outside
		/// it until the handle completes. The return value is true when the name is now in
		/// d_serviceSet, for example after a status-0 response, and false after a failure.
		/// </summary>
		public bool registerService(string serviceName, ServiceImpl service, UserHandleImpl providerIdentity)
		{
			if (string.IsNullOrEmpty(serviceName))
			{
				throw new ArgumentException("Empty serviceName passed to registerService()");
			}
			RegistrationRequestHandle requestHandle = new RegistrationRequestHandle(serviceName);

			lock (this)
			{
				if (d_serviceSet.ContainsKey(serviceName))
				{
					return true;
				}

				service.setIsPublisher(true);
				sendRegistrationRequest(requestHandle, service, providerIdentity);
			}

			// Waiting outside the lock lets the message thread take it in
			// processRegistrationResponse to add the name.
			requestHandle.waitCompletion();
			return d_serviceSet.ContainsKey(serviceName);
		}

		/// <summary>
		/// Tracks one registration until a response or a send failure completes it. A blocking
		/// caller can wait on it, and an optional continuation receives the outcome.
		/// </summary>
		private class RegistrationRequestHandle
		{
			private string d_serviceName;
			private Object d_lock;
			private bool d_isComplete;
			private Bravelor.CompletionHandle d_continuation;
			public RegistrationRequestHandle(string serviceName, Bravelor.CompletionHandle continuation)
			{
				d_serviceName = serviceName;
				d_lock = new object();
				d_isComplete = false;
				d_continuation = continuation;
			}

			public RegistrationRequestHandle(string serviceName)
			{
				d_serviceName = serviceName;
				d_lock = new object();
				d_isComplete = false;
				d_continuation = null;
			}

			public string serviceName()
			{
				return d_serviceName;
			}

			/// <summary>
			/// Sets the flag before PulseAll, so a waiter that checks later sees it complete rather
			/// than waiting for a pulse that has already happened.
			/// </summary>
			private void completeRequest()
			{
				lock (d_lock)
				{
					d_isComplete = true;
					Monitor.PulseAll(d_lock);
				}
			}


			/// <summary>
			/// The response object is not read here; completion happens before the continuation
			/// runs, so a waiter is released even if the continuation throws.
			/// </summary>
			public void onResponseReceived(RegistrationResponse response)
			{
				completeRequest();
				if (d_continuation != null)
				{
					d_continuation.InvokeCompletion(true);
				}
			}

			public void onRequestFailed()
			{
				completeRequest();
				if (d_continuation != null)
				{
					d_continuation.InvokeCompletion(false);
				}
			}

			/// <summary>
			/// The loop covers both spurious wake-ups and a completion that happened before the
			/// wait began.
			/// </summary>
			public void waitCompletion()
			{
				lock (d_lock)
				{
					while (!d_isComplete)
					{
						Monitor.Wait(d_lock);
					}
				}
			}
		}

		/// <summary>
		/// Encodes a registration request carrying one service code entry for the service, attaches
		/// any authorization options of the provider identity and sends it. The handle is stored
		/// under a fresh correlation id used as the context id. sendRes starts at -1, so an
		/// exception at any step, or a send result other than SUCCESS, makes the finally block fail
		/// the handle before the exception propagates.
		/// </summary>
		private void sendRegistrationRequest(RegistrationRequestHandle requestHandle,
			ServiceImpl service,
			UserHandleImpl providerIdentity)
		{
			int sendRes = -1;
			try
			{
				RegistrationRequest request = new RegistrationRequest();
				// Fill out sap <servicename> header for registration.
				request.setServiceName(requestHandle.serviceName());

				ServiceCodeEntry serviceCodeEntry = new ServiceCodeEntry();
				serviceCodeEntry.setServiceCode(service.serviceId());
				serviceCodeEntry.setServiceCodeName("UNKNOWN");
				serviceCodeEntry.setState(ServiceStatus.UP);

				request.serviceCodes().Add(serviceCodeEntry);

				ByteBufferOutputStream outputStream = new ByteBufferOutputStream();
				try
				{
					BerEncoderUtil.encode(outputStream, request);
				}
				catch (IOException e)
				{
					s_logger.log(System.Diagnostics.TraceLevel.Error, "Error encoding SAP_REGISTRATION_REQUEST", e);
					throw e;
				}
				int payloadBytes = outputStream.size();
				ByteBuffer[] payload = outputStream.reset();

				MessageProlog prolog = new MessageProlog();
				prolog.setMessageType(MessageTypes.REGISTRATION_REQUEST);
				prolog.setServiceCode(service.serviceId());
				prolog.setPayloadNumBytes(payloadBytes);
				prolog.setPayloadEncoding(TlvType.BER_VERBOSE_ENCODING);

				CorrelationID cid = new CorrelationID();
				prolog.setContextId(cid.Value);

				// Add the authorization options if there are any
				if (providerIdentity != null)
				{
					MessageOption[] options = providerIdentity.getAuthorizationOptions();

					if (options != null)
					{
						for (int i = 0; i < options.Length; ++i)
						{
							prolog.appendOption(options[i]);
						}
					}
				}

				// Stored before sending, so a response that arrives right after the send already
				// finds its handle.
				d_outstandingRequests[cid.Value] = requestHandle;

				sendRes = d_apiCbSession.sendMessage(prolog, payload,
					d_parameters.writeHighWatermark());
				if (sendRes != ResultCode.SUCCESS)
				{
					throw new System.IO.IOException("Send reqistration request failed");
				}
			}
			finally
			{
				if (sendRes != ResultCode.SUCCESS)
				{
					requestHandle.onRequestFailed();
				}
			}
		}

		/// <summary>
		/// Builds and sends the same request as the handle-based overload, but records the bare
		/// service name under the context id. Encoding errors are only logged here, and the send
		/// result is ignored.
		/// </summary>
		private void sendRegistrationRequest(String serviceName, ServiceImpl service,
			UserHandleImpl providerIdentity)
		{
			RegistrationRequest request = new RegistrationRequest();

			// Fill out sap <servicename> header for registration.
			request.setServiceName(serviceName);

			// Need to fill out schema information for the service.
			ServiceCodeEntry serviceCodeEntry = new ServiceCodeEntry();
			serviceCodeEntry.setServiceCode(service.serviceId());
			serviceCodeEntry.setServiceCodeName("UNKNOWN");
			serviceCodeEntry.setState(ServiceStatus.UP);

			request.serviceCodes().Add(serviceCodeEntry);

			ByteBufferOutputStream outputStream = new ByteBufferOutputStream();
			try
			{
				BerEncoderUtil.encode(outputStream, request);
			}
			catch (IOException e)
			{
				s_logger.log(System.Diagnostics.TraceLevel.Error, "Error encoding SAP_REGISTRATION_REQUEST", e);
			}
			int payloadBytes = outputStream.size();
			ByteBuffer[] payload = outputStream.reset();

			MessageProlog prolog = new MessageProlog();
			prolog.setMessageType(MessageTypes.REGISTRATION_REQUEST);
			prolog.setServiceCode(service.serviceId());
			prolog.setPayloadNumBytes(payloadBytes);
			prolog.setPayloadEncoding(TlvType.BER_VERBOSE_ENCODING);

			// We use this value to tie the response to the request.
			CorrelationID cid = new CorrelationID();
			prolog.setContextId(cid.Value);

			// Add the authorization options if there are any
			if (providerIdentity != null)
			{
				MessageOption[] options = providerIdentity.getAuthorizationOptions();

				if (options != null)
				{
					for (int i = 0; i < options.Length; ++i)
					{
						prolog.appendOption(options[i]);
					}
				}
			}

			d_outstandingRequests.Add(cid.Value, serviceName);

			d_apiCbSession.sendMessage(prolog, payload,
				d_parameters.writeHighWatermark());
		}


		/// <summary>
		/// Decodes a registration request payload and logs a warning if decoding fails; the decoded
		/// request is not used further.
		/// </summary>
		private void processSAPREgistrationReqMessage(MessageProlog prolog, ByteBuffer payload)
		{
			long contextId = prolog.contextIdAsLong();

			// Decode message payload.
			ByteBufferInputStream inStream = new ByteBufferInputStream(payload);
			RegistrationRequest request = new RegistrationRequest();
			try
			{
				BerDecoderUtil.decode(inStream, request);
			}
			catch (IOException e)
			{
				s_logger.log(System.Diagnostics.TraceLevel.Warning,
					"failed to decode : " + MessageTypes.toString(1220), e);
			}
		}

		/// <summary>
		/// Builds one SUCCESS result per subscription entry, using the entry's stream id as both
		/// stream id and subscription handle, and sends them under the request's context id. The
		/// send result code is returned. With isPartialResponse the partial-response flag is set.
		/// </summary>
		public int sendSubscriptionResponse(
					ArrayList subscriptionResults,
					long contextId,
					bool isPartialResponse)
		{
			lock (this)
			{
				System.Diagnostics.Trace.WriteLine("sendSubscriptionResponse " + subscriptionResults.Count + " isPartialResponse: " + isPartialResponse);
				SubscriptionResponse response = new SubscriptionResponse();
				for (int i = 0; i < subscriptionResults.Count; ++i)
				{
					SessionImpl.SubscriptionEntry entry = (SessionImpl.SubscriptionEntry)
						subscriptionResults[i];
					SubscriptionResult result = new SubscriptionResult();
					result.resultCode().setResult(Result.SUCCESS);
					System.Diagnostics.Trace.WriteLine("Sending TOPIC = " + entry.topic());
					result.setTopicString(entry.topic());
					result.setSubscriptionStreamId(entry.streamId());
					result.setSubscriptionHandle(entry.streamId());
					response.subscriptionResult().Add(result);
				}

				// encode the response
				ByteBufferOutputStream outStream = new ByteBufferOutputStream();
				try
				{
					BerEncoderUtil.encode(outStream, response);
				}
				catch (IOException e)
				{
					s_logger.log(System.Diagnostics.TraceLevel.Error, "Error encoding SubscriptionResponse", e);
				}
				int payloadBytes = outStream.size();
				ByteBuffer[] payload = outStream.reset();

				// prepare prolog
				MessageProlog prolog = new MessageProlog();
				prolog.setMessageType(MessageTypes.SUBSCRIPTION_RESPONSE);
				// Service code 0 is written here; the resolve responses below set no service code.
				prolog.setServiceCode(0/*_SAP_SERVICE_INTERNAL*/);
				prolog.setPayloadNumBytes(payloadBytes);
				prolog.setPayloadEncoding(TlvType.BER_VERBOSE_ENCODING);
				prolog.setContextId(contextId);

				if (isPartialResponse)
				{
					prolog.setFlags(MessageHeader.Partial_Response_Flag_Mask);
				}

				// and now send it
				return d_apiCbSession.sendMessage(
					prolog,
					payload,
					d_parameters.writeHighWatermark());
			}
		}

		/// <summary>
		/// For each entry, response() true yields SUCCESS with the topic as both topic and unique
		/// topic string; false yields NOT_AUTHORIZED with only the topic string. For example,
		/// entries (A, true) and (B, false) give two results: A authorized and B refused. This
		/// method does not take this object's lock.
		/// </summary>
		public int sendResolveResponse(ArrayList topicStringList, long contextId, bool isPartialResponse)
		{
			ResolveResponse response = new ResolveResponse();
			for (int i = 0; i < topicStringList.Count; ++i)
			{
				SessionImpl.ResponseEntry entry = (SessionImpl.ResponseEntry)
					topicStringList[i];
				ResolveResult result = new ResolveResult();
				if (entry.response()) {
			 		result.responseCode().setResult(Result.SUCCESS);
					result.setTopicString(entry.topic());
					result.setUniqueTopicString(entry.topic());
			 	} else	{
					result.responseCode().setResult(Result.NOT_AUTHORIZED);
					result.setTopicString(entry.topic());
				}
				response.resolveResult().Add(result);
			}

			// encode the response
			ByteBufferOutputStream outStream = new ByteBufferOutputStream();
			try
			{
				BerEncoderUtil.encode(outStream, response);
			}
			catch (IOException e)
			{
				s_logger.error("Error encoding SubscriptionResponse" + e.Message);
			}
			int payloadBytes = outStream.size();
			ByteBuffer[] payload = outStream.reset();

			// prepare prolog
			MessageProlog prolog = new MessageProlog();
			prolog.setMessageType(MessageTypes.RESOLVE_RESPONSE);
			prolog.setPayloadEncoding(TlvType.BER_VERBOSE_ENCODING);
			prolog.setPayloadNumBytes(payloadBytes);
			prolog.setContextId(contextId);
			if (isPartialResponse)
			{
				prolog.setFlags(MessageHeader.Partial_Response_Flag_Mask);
			}
			// and now send it
			return d_apiCbSession.sendMessage(prolog, payload,
				d_parameters.writeHighWatermark());

		}

		/// <summary>
		/// Sends a resolve response built by the caller; as in the list overload, an encoding error
		/// is only logged and the returned value is the session's send result.
		/// </summary>
		public int sendResolveResponse(ResolveResponse response, long contextId,
			bool isPartialResponse)
		{
			// encode the response
			ByteBufferOutputStream outStream = new ByteBufferOutputStream();
			try
			{
				BerEncoderUtil.encode(outStream, response);
			}
			catch (IOException e)
			{
				s_logger.error("Error encoding SubscriptionResponse" + e.Message);
			}
			int payloadBytes = outStream.size();
			ByteBuffer[] payload = outStream.reset();

			// prepare prolog
			MessageProlog prolog = new MessageProlog();

			prolog.setMessageType(MessageTypes.RESOLVE_RESPONSE);
			prolog.setPayloadEncoding(TlvType.BER_VERBOSE_ENCODING);
			prolog.setPayloadNumBytes(payloadBytes);
			// This needs to be the same as the request.
			prolog.setContextId(contextId);
			if (isPartialResponse)
				prolog.setFlags(MessageHeader.Partial_Response_Flag_Mask);
			// and now send it
			return d_apiCbSession.sendMessage(
				prolog,
				payload,
				d_parameters.writeHighWatermark());
		}

		/// <summary>
		/// Nulling the session after stopping it marks the close as local, so the read error that
		/// follows in apiMessageCb is ignored.
		/// </summary>
		public void stop()
		{
			if (d_apiCbSession != null)
			{
				// stop the channel
				d_apiCbSession.stop();
				d_apiCbSession = null;
			}
		}

		// SessionFactory methods

		public override int createSession(
			CbChannel channel,
			SessionFactory.SessionCreationCb creationCb)
		{

			System.Diagnostics.Trace.WriteLine("XXXXXXXXXXXXX: createSession");

			return ResultCode.SUCCESS;
		}

		public override void destroySession(infr.sm.Session session)
		{
			// Throws on every call.
			throw new Exception("The method or operation is not implemented.");
		}



		public void handleSessionCreationStatus(SessionFactory.SessionCreationStatus status, infr.sm.Session session)
		{
			sessionCreationCb(status, session);
		}




		/// <summary>
		/// Returns true for the out-of-band types listed below, which are only traced, and false
		/// for any other type.
		/// </summary>
		private bool handleOutOfBandMessage(MessageProlog prolog, ByteBuffer payload)
		{
			if (Logger.isLoggable(System.Diagnostics.TraceLevel.Info))
			{
				int messageType = prolog.messageType();
				s_logger.log(System.Diagnostics.TraceLevel.Info, "handleOutOfBandMessage message type: " + MessageTypes.toString(messageType));
			}

			bool isHandled = true;

			int msgType = prolog.messageType();
			switch (msgType)
			{
				case MessageTypes.SUBSCRIPTION_DATA:
					System.Diagnostics.Trace.WriteLine("SUBSCRIPTION_DATA");
					break;

				case MessageTypes.AUTHORIZATION_UPDATE:
					System.Diagnostics.Trace.WriteLine("AUTHORIZATION_UPDATE");
					break;

				case MessageTypes.SUBSCRIPTION_LOST:
					System.Diagnostics.Trace.WriteLine("SUBSCRIPTION_LOST");
					break;

				case MessageTypes.ALIVE:
					System.Diagnostics.Trace.WriteLine("ALIVE");
					break;

				case 956:
					break;

				// leaving any other message to once not handled
				default:
					isHandled = false;
					break;
			}

			return isHandled;
		}
	}
}
