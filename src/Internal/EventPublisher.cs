/*
 * Declares a one-method contract through which an event object is handed off for publishing.
 */
namespace Talrotrolp.Bravelor.Internal
{
	using Interfaces;
	using SessionImplementation;
	using SessionImplementation.Factories;
	using SubscriptionManagement.Implementation.Handlers;
	using Requests;
	using ServiceManagement;
	using ServiceImplementation;
	using Routing;
	using Infrastructure.Io;
	using Bundling;

	internal interface EventPublisher
	{
		void publishEvent(EventImpl eventObj);
	}
}
