/*
 * Builds an outgoing publish event one message at a time for one service. Each topic and message
 * type is checked against the service schema before the message is stored in the base class's
 * list. Plain messages come from a schema event definition. For contributor services they are
 * instead new entries in the "events" array of one lazily created request, and every later message
 * must share that request's type. Recap messages use the service's solicited or unsolicited recap
 * event and reserved event ids, and the positions of solicited ones are kept in a side list. Each
 * append first settles or checks the topic's sequence-number mode.
 */
namespace Talrotrolp.Bravelor.impl
{
    using System;
    using System.Collections.Generic;

    using Talrotrolp.Bravelor.impl.infr.msg;

    internal class PublishEventImpl : ProviderEventImpl {
        public PublishEventImpl(ServiceImpl service) : this(service, false)
        {
        }

        /// <summary>
        /// Caches the service's contributor flag, so the choice between the schema path and the
        /// request path is fixed for the life of the event.
        /// </summary>
        public PublishEventImpl(ServiceImpl service, bool isAdmin)
        {
            d_service = service;
            d_recapEventId = service.RecapEventId();
            d_isContributor = service.isContributor();
            d_isAdmin = isAdmin;
            d_request = null;
            d_recapMessageIndex = new List<int>();
        }
        
        /// <summary>
        /// Asks the service each time instead of returning the value cached at construction.
        /// </summary>
        public int RecapEventID()
        {
            return d_service.RecapEventId();
        }

        public void AppendMessage(TopicImpl topic,
                                  Name messageType,
                                  int? sequenceNumber)
        {
            // A null or unallocated topic is rejected before any state changes.
            if (null == topic ||
                !topic.isAllocated()) {
                throw new System.ArgumentException("Invalid Topic");
            }
            // Runs before the type checks below, so a message later rejected for its type has
            // still fixed the topic's sequence-number mode.
            setTopicSequenceNumberState(topic, sequenceNumber);
            
            int eventId;
            ElementImpl msgField;

            if (!isContributorEvent()) {
                SchemaElementDefinitionImpl messageTypeDefinition = 
                    d_service.GetEventDefinitionImpl(messageType);
                if (null == messageTypeDefinition) {
                    throw new NotFoundException("Invalid schema name " +
                                                messageType);
                }
                eventId = messageTypeDefinition.ID();
                // These two ids are the ones appendRecapMessage assigns, so recap types cannot
                // enter through this path.
                if (eventId == 9999 ||
                    eventId == TickTypes.FORCED_RECAP_TICK_TYPE) {
                    throw new System.ArgumentException(
                    "appendMessage is not for recap message. Please use appendRecapMessage");
                }
                msgField = ElementImplFactory.createField(
                                messageTypeDefinition,
                                false);
            }
            else {
                // The first contributor message creates the request from its type, and that
                // request then sets the type of every later message in this event.
                if (null == d_request) {
                    try {
                        d_request = (RequestImpl) d_service.CreateRequestImpl(messageType);
                    }
                    catch (NotFoundException e) {
                        throw new NotFoundException("Invalid message type name "
                                                    + messageType, e);
                    }     
                }  else if(!d_request.operationImpl().Name.Equals(messageType)) {
                    // A second message type in the same contributor event is rejected, because all
                    // its messages share one request.
                    throw new System.ArgumentException(
                            "Can not append message of type " + messageType 
                             + ", expecting type " + d_request.operationImpl().Name);
                }
                
                ElementImpl events = (ElementImpl) d_request.GetElement(EVENTS);
                // Each message is a new element in the request's events array, so the order of
                // messages in the event matches the order of the array.
                msgField = events.appendElementImpl();
                
                // The topic's resolved uts is written only when the element is composite and its
                // type defines a TOPIC sub-element.
                if (msgField.IsComposite && 
                    msgField.typeImpl().findDefinitionByNameImpl(TOPIC) != null) {
                    msgField.SetElement(TOPIC, topic.resolvedUts());
                }
                eventId = msgField.definitionImpl().ID();
            }
            
            AppendMessage(topic,
                          new ProviderEventImpl.MessageInfo(msgField,
                                                            eventId,
                                                            sequenceNumber));

        }

        /// <summary>
        /// The first message on a topic fixes its mode: a null sequence number makes it LOCAL and a
        /// value makes it GLOBAL. Later messages must match. After a first append with 5, a null
        /// throws; after a first null, any value throws.
        /// </summary>
        private void setTopicSequenceNumberState(TopicImpl topic, int? sequenceNumber) {
            if (topic.sequenceNumberState() == TopicImpl.SequenceNumberState.UNSET) {
                topic.setSequenceNumberState(sequenceNumber == null ? 
                   TopicImpl.SequenceNumberState.LOCAL_SEQUENCE_NUMBER : TopicImpl.SequenceNumberState.GLOBAL_SEQUENCE_NUMBER);
            } else if (topic.sequenceNumberState() == TopicImpl.SequenceNumberState.GLOBAL_SEQUENCE_NUMBER &&
                       null == sequenceNumber) {
                throw new System.ArgumentException(
                              "Sequence Number not provided for "
                              + "topic needing global sequence number. Topic uts = "
                              +  topic.uts());	
            } else if (topic.sequenceNumberState() == TopicImpl.SequenceNumberState.LOCAL_SEQUENCE_NUMBER &&
                       null != sequenceNumber) {
                throw new System.ArgumentException(
                        "Sequence Number provided for "
                  + "topic not needing global sequence number. Topic uts = "
                  +  topic.uts());
            }
        }

        public void appendRecapMessage(TopicImpl topic, int? sequenceNumber,
                                    CorrelationID cid) {
            string recapEventName = null;
            int eventId = 0;
            if (d_isAdmin) {
                throw new System.ArgumentException("No recap for admin event");
            }
            // No correlation id means an unsolicited recap with the forced-recap tick type; a
            // correlation id means a solicited recap with id 9999.
            if (null == cid) {
                recapEventName = d_service.unSolicitedRecapEventName();
                eventId = TickTypes.FORCED_RECAP_TICK_TYPE;
            } else {
                recapEventName = d_service.solicitedRecapEventName();
                eventId = 9999;
            }
 
            // Checked before the topic's sequence-number state is touched, so a service without
            // recap support leaves the topic unchanged.
            if (null == recapEventName) {
                throw new System.ArgumentException(
                         "The service schema does not support recap");
            }
            setTopicSequenceNumberState(topic, sequenceNumber);
          
            
            // Create event message
            ElementImpl msgField;

            // Check recap event
            Name recapEventTypeName = new Name(recapEventName);
            SchemaElementDefinitionImpl recapEventTypeDefinition = 
                d_service.GetEventDefinitionImpl(recapEventTypeName);
            if (null == recapEventTypeDefinition) {
                throw new NotFoundException("Invalid recap message type name " + 
                                 recapEventTypeName);
            }
            // Recap messages always come from the schema definition, even on contributor events,
            // and never join the request's events array.
            msgField = ElementImplFactory.createField(recapEventTypeDefinition,false);
            ProviderEventImpl.MessageInfo messageInfo = 
                  new ProviderEventImpl.MessageInfo(msgField,
                                                    eventId,
                                                    sequenceNumber,
                                                    cid);
            if (null != cid) {
                // Taken before the append, so it is the new message's position; with two messages
                // already stored it records 2.
                int index = Messages().Count;
                d_recapMessageIndex.Add(index);
            }
            AppendMessage(topic, messageInfo);
        }

        /// <summary>
        /// Throws from the List indexer when the event is empty, because the index becomes -1.
        /// </summary>
        public ElementImpl GetLastElement() {
            int size = Messages().Count;
            TopicMessage msg = Messages()[size - 1];
            return msg.field();
        }

        public RequestImpl request()
        {
            return d_request;
        }

        public bool isContributorEvent() {
            return d_isContributor;
        }

        public bool isAdminEvent() {
            return d_isAdmin;
        }

        public IList<int> recapMessageIndex()
        {
            return d_recapMessageIndex;
        }

        /// <summary>
        /// True only after appendRecapMessage has been called with a correlation id.
        /// </summary>
        public bool hasSolicitedRecapMessage() {
            return d_recapMessageIndex.Count > 0;
        }

        private ServiceImpl d_service;
        private int d_recapEventId;
        private bool d_isContributor;
        private bool d_isAdmin;
        private RequestImpl d_request;
        private IList<int> d_recapMessageIndex;

        private static readonly Name EVENTS = Name.GetName("events");
        private static readonly Name TOPIC = Name.GetName("TOPIC");
    }

}
