/*
 * Builds a publishing event one message at a time, for a service that either publishes schema
 * events or sends contribution requests. The constructor picks the mode from the service's
 * publisher type. In ordinary mode each message is a new element made from the event's schema
 * definition. In contribution mode every message is appended to the "events" array of one request
 * that is created on first use. Both append paths check the topic's sequence numbering first, then
 * pass the element, its event id and the sequence number to the base-class append; solicited
 * recaps also record their position in the message list.
 */
namespace Talrotrolp.Bravelor.Internal
{
    using System;
    using System.Collections.Generic;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
    using Talrotrolp.Bravelor.Internal.ServiceImplementation;

    internal class PublishEventImpl : ProviderEventImpl
    {
        public PublishEventImpl(ServiceImpl service) : this(service, false) {}

        /// <summary>
        /// isAdmin marks an admin event, which AppendRecapMessage rejects; the one-argument
        /// constructor passes false.
        /// </summary>
        public PublishEventImpl(ServiceImpl service, bool isAdmin)
        {
            d_service = service;
            d_recapEventId = service.RecapEventId;
            // Contribution mode is decided once, here, from the service's publisher type, and it
            // chooses which branch AppendMessage takes for every message in this event.
            d_isContributionRequest =
                service.PublisherType == PublisherType.RequestResponseContributor;
            d_isAdmin = isAdmin;
            d_request = null;
            d_recapMessageIndex = new List<int>();
        }

        public int RecapEventID()
        {
            return d_service.RecapEventId;
        }

        public void AppendMessage(TopicImpl topic, Name messageType, int? sequenceNumber)
        {
            // The topic must exist and be created before anything is appended, so a null topic
            // fails here rather than inside the sequence-number check.
            if (topic == null || !topic.IsCreated())
            {
                throw new ArgumentException("Invalid Topic");
            }

            // This runs before the message type is looked up, so a call that later fails on a bad
            // type may still have fixed the topic's numbering mode.
            setTopicSequenceNumberState(topic, sequenceNumber);

            int msgEventId;
            ElementImpl msg;

            if (!IsContributionRequest)
            {
                SchemaElementDefinitionImpl eventDef =
                    d_service.GetEventDefinitionImpl(messageType);
                if (eventDef == null)
                {
                    throw new NotFoundException("Invalid schema name " + messageType);
                }
                msgEventId = eventDef.ID();
                // Recap event ids are reserved for AppendRecapMessage, which tags them as
                // solicited or forced and tracks the solicited ones' positions.
                if (msgEventId == SOLICITED_RECAP_TICK_TYPE
                    || msgEventId == TickTypes.FORCED_RECAP_TICK_TYPE)
                {
                    throw new ArgumentException(
                        "appendMessage is not for recap message. Please use appendRecapMessage");
                }

                msg = ElementImplFactory.createField(eventDef, false);
            }
            else // IsContributionRequest
            {
                // The first message creates the request from its type, and every later message
                // must name the same operation, so one event carries only one request type.
                if (d_request == null)
                {
                    try
                    {
                        d_request = (RequestImpl)d_service.CreateRequestImpl(messageType);
                    }
                    catch (NotFoundException e)
                    {
                        throw new NotFoundException(
                            "Invalid message type name " + messageType, e);
                    }
                }
                else if (!d_request.OperationImpl.Name.Equals(messageType))
                {
                    throw new ArgumentException("Can not append message of type "
                                                + messageType + ", expecting type "
                                                + d_request.OperationImpl.Name);
                }

                // Each message becomes a new entry in the shared request's events array, so the
                // messages build up inside one request rather than as separate elements.
                msg = ((ElementImpl)d_request.GetElement(EVENTS)).appendElementImpl();
                // TOPIC is set, to the resolved topic string, only when the new element is
                // composite and its type defines that field.
                if (msg.IsComposite && msg.typeImpl().findDefinitionByNameImpl(TOPIC) != null)
                {
                    msg.SetElement(TOPIC, topic.ResolvedTopic.ToString());
                }

                msgEventId = msg.definitionImpl().ID();
            }

            AppendMessage(topic, new MessageInfo(msg, msgEventId, sequenceNumber));
        }

        /// <summary>
        /// The first message on a topic fixes its mode: a sequence number means global numbering,
        /// and none means local. Later calls must agree. For example, a first call with 5 sets
        /// Global, and a later call with null then throws; after a null first call, any number
        /// throws.
        /// </summary>
        private void setTopicSequenceNumberState(TopicImpl topic, int? sequenceNumber)
        {

            if (topic.SequenceNumberState == SequenceNumberState.SequenceNumberNotSet)
            {
                topic.SequenceNumberState = sequenceNumber == null
                    ? SequenceNumberState.LocalSequenceNumber
                    : SequenceNumberState.GlobalSequenceNumber;
            }
            else if (topic.SequenceNumberState == SequenceNumberState.GlobalSequenceNumber
                && sequenceNumber == null)
            {
                throw new ArgumentException(
                    "Sequence Number not provided for topic needing global sequence number. Topic uts = "
                    + topic.UserTopic);
            }
            else if (topic.SequenceNumberState == SequenceNumberState.LocalSequenceNumber
                && sequenceNumber != null)
            {
                throw new ArgumentException(
                    "Sequence Number provided for topic not needing global sequence number. Topic uts = "
                    + topic.UserTopic);
            }
        }

        public void AppendRecapMessage(
            TopicImpl topic,
            int? sequenceNumber,
            CorrelationID cid)
        {
            String recapType = null;
            int recapMsgEventId = 0;
            if (d_isAdmin)
            {
                throw new ArgumentException("No recap for admin event");
            }

            // A correlation id marks the recap as solicited and selects the solicited recap event
            // name; without one, the unsolicited name is used.
            bool solicited = cid != null;
            if (cid == null)
            {
                recapType = d_service.UnSolicitedRecapEventName;
            }
            else
            {
                recapType = d_service.SolicitedRecapEventName;
            }
            // This check comes before the topic's numbering state is touched, so a schema without
            // recap support leaves the topic unchanged.
            if (recapType == null)
            {
                throw new ArgumentException("The service schema does not support recap");
            }

            setTopicSequenceNumberState(topic, sequenceNumber);

            Name s = new Name(recapType);
            SchemaElementDefinitionImpl eventDef = d_service.GetEventDefinitionImpl(s);
            if (eventDef == null)
            {
                throw new NotFoundException("Invalid recap message type name " + s);
            }
            recapMsgEventId = SOLICITED_RECAP_TICK_TYPE;
            if (!solicited)
            {
                recapMsgEventId = TickTypes.FORCED_RECAP_TICK_TYPE;
            }
            MessageInfo info = new MessageInfo(
                ElementImplFactory.createField(eventDef, false),
                    recapMsgEventId, sequenceNumber, cid);

            if (solicited)
            {
                // The index is read before the append, so it equals the new message's position;
                // with two messages already present, 2 is recorded.
                int recapMsgIndex = Messages().Count;
                d_recapMessageIndex.Add(recapMsgIndex);
            }
            AppendMessage(topic, info);
        }

        /// <summary>
        /// Needs at least one appended message; with an empty list the index is -1.
        /// </summary>
        public ElementImpl GetLastElement()
        {
            int size = Messages().Count;
            return Messages()[size - 1].field();
        }

        public RequestImpl Request
        {
            get { return d_request; }
        }

        public bool IsContributionRequest
        {
            get { return d_isContributionRequest; }
        }

        public bool IsAdminEvent
        {
            get { return d_isAdmin; }
        }

        public IList<int> RecapMessageIndex
        {
            get { return d_recapMessageIndex; }
        }

        public bool HasSolicitedRecapMessage()
        {
            return d_recapMessageIndex.Count > 0;
        }

/* PRIVATE CLASS DATA MEMBERS */
        private ServiceImpl d_service;         // service
        private int d_recapEventId;            // RecaP EventID tick
        private bool d_isContributionRequest;  // sending contribution request
        private bool d_isAdmin;                // send admin event
        private RequestImpl d_request;         // message prototype
        private IList<int> d_recapMessageIndex; // Solicited Recap Message Index List for SolicitationStatus

        /// <summary>
        /// Event id given to solicited recap messages; AppendMessage refuses any message type whose
        /// definition carries it.
        /// </summary>
        private const int SOLICITED_RECAP_TICK_TYPE = 9999;

        /// <summary>
        /// Names of the request's events array and its topic field, used only in contribution mode.
        /// </summary>
        private static readonly Name EVENTS = Name.GetName("events");
        private static readonly Name TOPIC = Name.GetName("TOPIC");
    }
}
