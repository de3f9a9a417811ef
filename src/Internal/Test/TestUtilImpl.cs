/*
 * Test helpers that build generic events and formatted messages, create a topic, and turn
 * service-schema XML into a ServiceDefinition or a ServiceImpl. On the XML path the injected
 * deserializer reads a string, stream or reader into a schema object, GetServiceDefinition encodes
 * it to BER and parses the bytes back into a definition, and DeserializeService then wraps that
 * definition in a ServiceImpl named after the first service. Only the deserializing methods use
 * instance state; the other helpers are static.
 */
using System;
using System.IO;
using Talrotrolp.Bravelor.Internal.Common.Utilities;
using Talrotrolp.Bravelor.Internal.Events;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Internal.ServiceManagement.Implementation;
using Talrotrolp.Bravelor.Test;
using JetBrains.Annotations;
using ApisvschServiceDefinition = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apisvsch.ServiceDefinition;

namespace Talrotrolp.Bravelor.Internal.Test {

    internal class TestUtilImpl {

        private readonly CodecXmlDeserializer deserializer;

        public TestUtilImpl([NotNull] CodecXmlDeserializer deserializer) {
            Precondition.ParameterNotNull( deserializer, nameof( deserializer ) );

            this.deserializer = deserializer;
        }

        [NotNull]
        public static SchemaElementDefinitionImpl GetAdminMessageDefinition([NotNull] Name messageName) {
            Precondition.ParameterNotNull( messageName, nameof( messageName ) );

            // Definitions come from the admin service that ServiceManager exposes.
            return ServiceManager.AdminService.GetEventDefinitionImpl( messageName );
        }

        [NotNull]
        public static MessageFormatter AppendMessage(
            [NotNull] WritableGenericEvent @event, [NotNull] SchemaElementDefinitionImpl elementDefinition, [NotNull] MessageProperties properties) {
            Precondition.ParameterNotNull( @event, nameof( @event ) );
            Precondition.ParameterNotNull( elementDefinition, nameof( elementDefinition ) );
            Precondition.ParameterNotNull( properties, nameof( properties ) );

            IPublishMessageInfo appendGenericMessage = @event.AppendGenericMessage( elementDefinition, properties );
            // The formatter gets a real XmlDecoderFactory, so FormatMessageXml works on messages
            // built here.
            return new MessageFormatter( appendGenericMessage, new XmlDecoderFactory() );
        }

        [NotNull]
        public static MessageFormatter AppendMessage([NotNull] WritableGenericEvent @event, [NotNull] SchemaElementDefinitionImpl elementDefinition) {
            Precondition.ParameterNotNull( @event, nameof( @event ) );
            Precondition.ParameterNotNull( elementDefinition, nameof( elementDefinition ) );

            // Uses default message properties.
            return AppendMessage( @event, elementDefinition, new MessageProperties() );
        }

        [NotNull]
        public static WritableGenericEvent CreateEvent(Event.EventType eventType) {
            return new WritableGenericEvent( eventType );
        }

        [NotNull]
        public static TopicImpl CreateTopic([NotNull] ServiceImpl service, Boolean isActive) {
            Precondition.ParameterNotNull( service, nameof( service ) );

            // The same fixed string serves as both the user and the normalized topic form, with
            // stream id -1.
            String topic = "//test/testtopic";
            const Int64 streamId = -1L;
            var topicImpl = new TopicImpl( new TopicString.FromUser( topic ), new TopicString.Normalized( topic ), streamId, service );
            // An active topic has its creation count raised once and is marked as already
            // notified; an inactive one keeps the constructor's defaults.
            if (isActive) {
                topicImpl.IncrementCreationCount();
                topicImpl.NotifiedActivated = true;
            }

            return topicImpl;
        }

        [NotNull]
        public ServiceImpl DeserializeService([NotNull] String xml) {
            Precondition.ParameterNotNull( xml, nameof( xml ) );

            return DeserializeService( this.deserializer.Deserialize<ApisvschServiceDefinition>( xml ) );
        }

        [NotNull]
        public ServiceImpl DeserializeService([NotNull] Stream stream) {
            Precondition.ParameterNotNull( stream, nameof( stream ) );

            return DeserializeService( this.deserializer.Deserialize<ApisvschServiceDefinition>( stream ) );
        }

        [NotNull]
        public ServiceImpl DeserializeService([NotNull] TextReader reader) {
            Precondition.ParameterNotNull( reader, nameof( reader ) );

            return DeserializeService( this.deserializer.Deserialize<ApisvschServiceDefinition>( reader ) );
        }

        [NotNull]
        public ServiceDefinition DeserializeServiceDefinition([NotNull] String xml) {
            Precondition.ParameterNotNull( xml, nameof( xml ) );

            return GetServiceDefinition( this.deserializer.Deserialize<ApisvschServiceDefinition>( xml ) );
        }

        [NotNull]
        private static ServiceDefinition GetServiceDefinition([NotNull] ApisvschServiceDefinition apisvsch) {
            Precondition.ParameterNotNull( apisvsch, nameof( apisvsch ) );

            // A schema with no service list, or an empty one, is rejected before any encoding
            // work.
            if (apisvsch.Service == null || apisvsch.Service.Count < 1) {
                throw new ArgumentException( "The specified schema must contain at least one service definition." );
            }

            // Round trip: the schema object is BER-encoded, the resulting buffers are merged into
            // one, and that buffer is parsed back as a definition.
            return ServiceDefinitionParser.parseServiceDefinition( new ByteBufferInputStream( StreamUtilities.MergeBuffers( BerEncoderUtil.Encode( apisvsch ) ) ), true );
        }

        [NotNull]
        private static ServiceImpl DeserializeService([NotNull] ApisvschServiceDefinition apisvsch) {
            Precondition.ParameterNotNull( apisvsch, nameof( apisvsch ) );

            ServiceDefinition definition = GetServiceDefinition( apisvsch );
            // Only the first service's name is used, even when the schema defines several.
            String nameValue = apisvsch.Service[0].Name;
            // The version is looked up in the parsed definition under that same name, and the
            // service is flagged as a test service.
            return new ServiceImpl( nameValue, definition, definition.Version( new ServiceName( nameValue ) ) ) {IsTest = true};
        }
    }
}
