using System.IO;

namespace Talrotrolp.Bravelor
{
    /// <summary>
    /// A service opened by a session or read from a schema: its operations, the events it
    /// can send, and factories for requests and events bound to it.
    /// </summary>
    public abstract class Service
    {
        /// <summary>
        /// The name of the service, such as "//ns/service".
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// The name of the service that authorizes use of this one, or empty.
        /// </summary>
        public abstract string AuthorizationServiceName { get; }

        public abstract int NumOperations { get; }
        public abstract Operation GetOperation(int index);
        public abstract Operation GetOperation(string name);
        public abstract Operation GetOperation(Name name);

        public abstract int NumEventDefinitions { get; }
        public abstract SchemaElementDefinition GetEventDefinition(int index);
        public abstract SchemaElementDefinition GetEventDefinition(string name);
        public abstract SchemaElementDefinition GetEventDefinition(Name name);

        /// <summary>
        /// A new empty request for the named operation of this service.
        /// </summary>
        public abstract Request CreateRequest(string operationName);
        public abstract Request CreateAuthorizationRequest();

        public abstract Event CreatePublishEvent();
        public abstract Event CreateAdminEvent();
        public abstract Event CreateResponseEvent(CorrelationID correlationId);

        /// <summary>
        /// Format this service in a human readable format and write to the specified .NET <c>System.IO.Stream</c>.
        /// </summary>
        public abstract void Print(Stream output);

        /// <summary>
        /// Format this service in a human readable format and write to the specified .NET <c>System.IO.TextWriter</c>.
        /// </summary>
        public abstract void Print(TextWriter writer);
    }
}
