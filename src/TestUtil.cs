using System;
using System.IO;
using Talrotrolp.Bravelor.Internal;
using Talrotrolp.Bravelor.Internal.Events;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Internal.Test;

namespace Talrotrolp.Bravelor.Test
{
    /// <summary>
    /// Builds events, messages, topics and services without a session, for testing the code that
    /// handles them.
    /// </summary>
    public static class TestUtil
    {
        /// <summary>
        /// A new empty event of the given type, to be filled with AppendMessage.
        /// </summary>
        public static Event CreateEvent(Event.EventType eventType)
        {
            return TestUtilImpl.CreateEvent(eventType);
        }

        /// <summary>
        /// Appends a message of the given definition to an event made by CreateEvent, and returns
        /// the formatter that fills it.
        /// </summary>
        public static IMessageFormatter AppendMessage(Event @event, SchemaElementDefinition elementDefinition)
        {
            WritableGenericEvent writableEvent = Guard.CastToInternal<WritableGenericEvent>(
                @event, "The event was not created by TestUtil.CreateEvent.");
            SchemaElementDefinitionImpl definition = Guard.CastToInternal<SchemaElementDefinitionImpl>(
                elementDefinition, "The definition was not created by this library.");
            return TestUtilImpl.AppendMessage(writableEvent, definition);
        }

        /// <summary>
        /// A topic of the given service, created and active when isActive is true.
        /// </summary>
        public static Topic CreateTopic(Service service, bool isActive)
        {
            ServiceImpl serviceImpl = Guard.CastToInternal<ServiceImpl>(
                service, "The service was not created by this library.");
            return TestUtilImpl.CreateTopic(serviceImpl, isActive);
        }

        /// <summary>
        /// The definition of the admin message of the given name.
        /// </summary>
        public static SchemaElementDefinition GetAdminMessageDefinition(Name messageName)
        {
            return TestUtilImpl.GetAdminMessageDefinition(messageName);
        }

        /// <summary>
        /// Reads a service from its XML schema.
        /// </summary>
        public static Service DeserializeService(string xml)
        {
            return CreateImpl().DeserializeService(xml);
        }

        public static Service DeserializeService(Stream stream)
        {
            return CreateImpl().DeserializeService(stream);
        }

        public static Service DeserializeService(TextReader reader)
        {
            return CreateImpl().DeserializeService(reader);
        }

        private static TestUtilImpl CreateImpl()
        {
            return new TestUtilImpl(CodecXmlDeserializer.CreateWithSharedCache());
        }
    }
}
