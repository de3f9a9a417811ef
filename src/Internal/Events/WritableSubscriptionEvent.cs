/*
 * Builds subscription data events for any service that is not a contributor. Each message looks up
 * its schema among the service's event definitions and uses the definition ID as tick id. It is
 * checked against the topic's sequence-number mode, then built as a flat info or a generic info.
 * Recaps use ids 9999 or 10000 unless a name override supplies another definition, and solicited
 * recaps are also kept in a separate list. The first message on a topic fixes whether that topic
 * needs sequence numbers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using JetBrains.Annotations;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace Talrotrolp.Bravelor.Internal.Events {
    internal class WritableSubscriptionEvent : WritableEvent {
        /// <summary>
        /// Reserved tick ids for recap definitions; AppendMessage refuses definitions with either
        /// id.
        /// </summary>
        private const int SOLICITED_INIT_PAINT_MESSAGE_TYPE_ID = 9999;
        private const int UNSOLICITED_INIT_PAINT_MESSAGE_TYPE_ID = 10000;
        private static readonly Logger Logger = LoggerCreator.CreateUnscoped(nameof(WritableSubscriptionEvent));
        private readonly List<IPublishMessageInfo> solicitedRecapMessages = new List<IPublishMessageInfo>();

        public WritableSubscriptionEvent([NotNull] ServiceImpl service) : base(service, Event.EventType.SUBSCRIPTION_DATA) {
            Precondition.ParameterNotNull(service, nameof(service));
            if (service.PublisherType == PublisherType.RequestResponseContributor) {
                throw new ArgumentException("Creating a non-contribution event with a contribution service " + service.Name);
            }
        }

        [NotNull]
        public List<IPublishMessageInfo> SolicitedRecapMessages => new List<IPublishMessageInfo>(solicitedRecapMessages);

        [NotNull]
        public override IPublishMessageInfo AppendMessage([NotNull] TopicImpl topic, [NotNull] Name messageType, int? sequenceNumber = null) {
            Precondition.ParameterNotNull(topic, nameof(topic));
            Precondition.ParameterNotNull(messageType, nameof(messageType));
            var messageDefinition = Service.GetEventDefinitionImpl(messageType);
            var messageTypeId = messageDefinition.ID();
            // Recaps must go through AppendRecapMessage so that they get the recap flags and
            // tracking.
            if (messageTypeId == SOLICITED_INIT_PAINT_MESSAGE_TYPE_ID || messageTypeId == UNSOLICITED_INIT_PAINT_MESSAGE_TYPE_ID) {
                throw new ArgumentException("AppendMessage is not for recap message. Please use AppendRecapMessage.");
            }

            return AppendMessageImpl(messageTypeId, topic, messageDefinition, null, sequenceNumber);
        }

        [NotNull]
        public override IPublishMessageInfo AppendRecapMessage([NotNull] TopicImpl topic, [CanBeNull] CorrelationID correlationId,
            RecapSubType recapSubType, [CanBeNull] Name recapNameOverride, int? sequenceNumber = null) {
            Precondition.ParameterNotNull(topic, nameof(topic));
            // Unsolicited is the default; a correlation id switches to the solicited name, id and
            // init-paint type.
            var initPaintType = InitPaintType.InitPaint;
            string recapMessageTypeName;
            int recapTypeId;
            if (correlationId == null) {
                recapMessageTypeName = Service.UnSolicitedRecapEventName;
                recapTypeId = UNSOLICITED_INIT_PAINT_MESSAGE_TYPE_ID;
            } else {
                recapMessageTypeName = Service.SolicitedRecapEventName;
                recapTypeId = SOLICITED_INIT_PAINT_MESSAGE_TYPE_ID;
                initPaintType = InitPaintType.SolicitedInitPaint;
            }

            // An override replaces both the id and the name. For example, a definition with ID 42
            // gives tick id 42 instead of 9999 or 10000, while the init-paint type is kept.
            if (recapNameOverride != null) {
                var recapMessageDef = Service.GetEventDefinitionImpl(recapNameOverride);
                recapTypeId = recapMessageDef.ID();
                recapMessageTypeName = recapMessageDef.Name.ToString();
            }

            var recapMessageType = Name.GetName(recapMessageTypeName);
            // Resolved again by name; a null recap name from the service fails here when there is
            // no override.
            var recapMessageDefinition = Service.GetEventDefinitionImpl(recapMessageType);

            var messageInfo = AppendMessageImpl(recapTypeId, topic, recapMessageDefinition, correlationId, sequenceNumber,
                recapSubType, initPaintType);
            // Only solicited recaps, those with a correlation id, are tracked separately.
            if (correlationId != null) {
                solicitedRecapMessages.Add(messageInfo);
            }

            return messageInfo;
        }

        [NotNull]
        public override IPublishMessageInfo SetResponseMessage(Name responseType) {
            throw new NotSupportedException("SetResponseMessage is not supported for subscription events.");
        }

        /// <summary>
        /// The mode is stored on the topic, so it is shared by every event that uses the same
        /// TopicImpl. Starting from NotSet, a null number selects Local and a value selects Global;
        /// after that every call must agree. Example: a first append with 5 sets Global, and a
        /// later append with null throws.
        /// </summary>
        private static void SetTopicSequenceNumberState([NotNull] TopicImpl topic, int? sequenceNumber) {
            Precondition.ParameterNotNull(topic, nameof(topic));
            var sequenceNumberState = topic.SequenceNumberState;
            switch (sequenceNumberState) {
                case SequenceNumberState.SequenceNumberNotSet:
                    var newState = sequenceNumber == null
                        ? SequenceNumberState.LocalSequenceNumber
                        : SequenceNumberState.GlobalSequenceNumber;
                    topic.SequenceNumberState = newState;
                    Logger.Debug("Setting {0} for topic '{1}'.", newState, topic.UserTopic);
                    break;
                case SequenceNumberState.LocalSequenceNumber:
                    if (sequenceNumber != null) {
                        throw new ArgumentException(
                            $"Sequence Number provided for topic '{topic.UserTopic}' " +
                            "which does not need global sequence number.");
                    }

                    break;
                case SequenceNumberState.GlobalSequenceNumber:
                    if (sequenceNumber == null) {
                        throw new ArgumentException(
                            $"Sequence Number not provided for topic '{topic.UserTopic}' " +
                            "which needs global sequence number.");
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException(
                        $"Unknown value '{sequenceNumberState}' for type {nameof(SequenceNumberState)}.");
            }
        }

        private IPublishMessageInfo AppendMessageImpl(int tickId, [NotNull] TopicImpl topic,
            [NotNull] SchemaElementDefinitionImpl schema,
            [CanBeNull] CorrelationID correlationId, int? sequenceNumber,
            RecapSubType recapSubType = RecapSubType.RecapTypeNotSet,
            InitPaintType initPaintType = InitPaintType.NotInitPaint) {
            // Runs first, so a mismatch throws before any message is built or added.
            SetTopicSequenceNumberState(topic, sequenceNumber);
            // Always built with extra flags, so ordinary messages also carry the 0xE0 bits along
            // with NotInitPaint and RecapTypeNotSet.
            var extendedHeaderFlags = new PublishMessageInfoExtended2Flags(recapSubType, initPaintType);
            IPublishMessageInfo result;
            // The flat form is used only for non-test services with a flat schema; test services
            // and nested schemas get a generic info.
            if (!Service.IsTest && schema.typeImpl().IsFlat) {
                result = new PublishMessageInfoFlat(tickId, schema, sequenceNumber, topic, extendedHeaderFlags, correlationId);
            } else {
                var root = ElementImplFactory.createField(schema);
                result = new PublishMessageInfoGeneric(root, tickId, sequenceNumber, topic, extendedHeaderFlags,
                    correlationId);
            }

            AddMessage(result);
            return result;
        }
    }
}
