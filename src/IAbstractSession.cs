using System;
using System.Collections.Generic;

namespace Talrotrolp.Bravelor
{
	public interface IAbstractSession : IDisposable
	{
		/// <summary>
		///  Start this <see cref="Session"/> synchronously.
		/// </summary>
		/// <returns>
		///  <c>true</c> if this <see cref="Session"/> started successfully, otherwise <c>false</c>.
		/// </returns>
		bool Start();

		/// <summary>
		///  Start this <see cref="Session"/> asynchronously.
		/// </summary>
		void StartAsync();

		/// <summary>
		///  Stop services and receiving of messages.
		/// </summary>
		void Stop();

		/// <summary>
		/// The option chooses how stopping is carried out.
		/// </summary>
		void Stop(AbstractSession.StopOption stopOption);

		/// <summary>
		/// Waits for the next event with no time limit.
		/// </summary>
		Event NextEvent();
		/// <summary>
		/// Waits at most timeoutMillis for the next event.
		/// </summary>
		Event NextEvent(long timeoutMillis);
		/// <summary>
		/// Returns at once; null when no event is ready.
		/// </summary>
		Event TryNextEvent();

		/// <summary>
		/// The correlation ID is created here and returned.
		/// </summary>
		CorrelationID OpenServiceAsync(string serviceName);

		void OpenServiceAsync(string serviceName, CorrelationID correlationId);

		/// <summary>
		/// Synchronous; returns whether the service opened.
		/// </summary>
		bool OpenService(string serviceName);

		/// <summary>
		///  Return a <see cref="Service"/> object representing the service identified by the specified
		///  <paramref name="serviceName"/>.
		/// </summary>
		Service GetService(string serviceName);

		/// <summary>
		/// The request is sent to authorize the given identity.
		/// </summary>
		CorrelationID SendAuthorizationRequest(
			Request authorizationRequest,
			Identity identity,
			CorrelationID correlationId);

		CorrelationID SendAuthorizationRequest(
			Request authorizationRequest,
			Identity identity,
			CorrelationID correlationId,
			string requestLabel);

		/// <summary>
		/// Events for this request go to eventQueue instead of the session queue.
		/// </summary>
		CorrelationID SendAuthorizationRequest(
			Request request,
			Identity identity,
			IEventQueue eventQueue,
			CorrelationID correlationId);

        CorrelationID SendAuthorizationRequest(
			Request request,
			Identity identity,
			IEventQueue eventQueue,
			CorrelationID correlationId,
			string requestLabel);

		/// <summary>
		/// Cancels the request or subscription with this correlation ID.
		/// </summary>
		void Cancel(CorrelationID correlationId);

		/// <summary>
		/// The label is attached to the cancel.
		/// </summary>
		void Cancel(
			CorrelationID correlationId, 
			string requestLabel);

		/// <summary>
		/// Cancels every correlator in the list.
		/// </summary>
		void Cancel(IList<CorrelationID> correlators);

		void Cancel(IList<CorrelationID> correlators, string requestLabel);

		/// <summary>
		/// The new identity is not authorized until an authorization request succeeds.
		/// </summary>
		Identity CreateIdentity();	

		/// <summary>
		/// Generates a token for this user and IP address.
		/// </summary>
		CorrelationID GenerateToken(
			string userId,
			string ipAddress,
			CorrelationID correlationId,
			IEventQueue eventQueue);

		CorrelationID GenerateToken(CorrelationID correlationId, IEventQueue eventQueue);

		CorrelationID GenerateToken(CorrelationID correlationId);

		/// <summary>
		/// Uses a new correlation ID and the session event queue.
		/// </summary>
		CorrelationID GenerateToken();

		/// <summary>
		///  Generates an authorized <see cref="Identity"/> using the given <see cref="AuthOptions"/>.
		/// </summary>
		CorrelationID GenerateAuthorizedIdentity(AuthOptions authOptions, CorrelationID cid = null);

		/// <summary>
		///  Returns the authorized <see cref="Identity"/> associated with the specified <paramref name="cid"/>.
		/// </summary>
		Identity GetAuthorizedIdentity(CorrelationID cid = null);
	}
}
