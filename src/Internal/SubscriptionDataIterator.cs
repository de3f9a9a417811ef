/*
 * Turns one received subscription-data payload into a sequence of messages, one tick at a time.
 * Each tick's stream id, together with the connection context, selects a stream context from the
 * registry, whose delivery entries decide who receives the tick and which service schema parses
 * it. With folded correlators each tick yields a single message carrying every entry's correlation
 * id. Otherwise it yields one message per entry: the first is built in processTick and the rest in
 * nextCorrelator, reusing the first message's root element. Next and Value follow the IsValid
 * state, which the constructor sets by moving to the first deliverable tick.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.Logging;
using Talrotrolp.Bravelor.Internal.Events;
using Talrotrolp.Bravelor.Internal.TickDelivery;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Internal.ServiceManagement.Implementation;

namespace Talrotrolp.Bravelor.Internal
{
    internal sealed class SubscriptionDataIterator : IMessageIterator
    {
        private static readonly Logger Logger =
                                        LoggerCreator.CreateUnscoped(typeof(SubscriptionDataIterator).Name);

        private static readonly Name k_msgTypeMapping = Name.GetName("msgTypeMapping");

        private readonly ByteBuffer d_payload;
        /// <summary>
        /// When true, a tick becomes one message with all correlation ids, and Next never calls
        /// nextCorrelator.
        /// </summary>
        private readonly bool d_foldCorrelators;
        private SubscriptionTickDeliveryInfoRegistry d_dataContextRegistry;
        private MessageImpl d_currMessageImpl;
        /// <summary>
        /// Delivery entries for the current tick, refilled by processTick. Without folding they are
        /// consumed from the end as messages are produced, so an empty list means the tick is
        /// finished.
        /// </summary>
        private List<TickDeliveryInfo> d_dataContexts;
        private SubscriptionDataMsgIterator d_tickIterator;
        private DateTime d_timeReceived;
        private bool d_isAdminData;
        private ConnectionContext d_ctx;
        /// <summary>
        /// The request GUID, fragment and recap kind of the current tick's first message, kept so
        /// nextCorrelator can copy them onto the messages for the remaining entries.
        /// </summary>
        private RequestGuid d_currRequestGuid;
        private Message.Fragment d_currFragment;
        private Message.Recap d_currRecap;

        public bool IsValid { get; private set; }

        public SubscriptionDataIterator(ByteBuffer payload, ConnectionContext ctx, 
                                        SubscriptionTickDeliveryInfoRegistry subscriptionRegistry,
                                        bool foldCorrelators, 
                                        bool isAdminData,
                                        DateTime timeReceived)
        {
            d_payload = payload;
            d_foldCorrelators = foldCorrelators;
            d_dataContextRegistry = subscriptionRegistry;
            d_isAdminData = isAdminData;
            d_timeReceived = timeReceived;
            d_ctx = ctx;
            // A payload the tick iterator rejects leaves this iterator invalid from the start, and
            // d_dataContexts is never created.
            d_tickIterator = new SubscriptionDataMsgIterator(new ByteBufferInputStream(payload));
            if(d_tickIterator.isValid())
            {
                d_dataContexts = new List<TickDeliveryInfo>();
                // IsValid ends up false when no tick in the payload has a delivery entry, a known
                // event definition and a parsed element.
                IsValid = advanceToNextTick();
            }
            else
            {
                IsValid = false;
            }
        }

        public bool Next()
        {
            if (!IsValid)
            {
                return false;
            }

            // Without folding, the remaining entries of the current tick are served first, and the
            // tick iterator moves on only when the list is empty. For example, entries [A, B, C]
            // give messages for C, then B, then A, before the next tick is read.
            if (!d_foldCorrelators && nextCorrelator())
            {
                return true;
            }

            // If next() fails, no tick remains. Otherwise advanceToNextTick starts by processing
            // the tick just reached, because it is a do-while loop.
            IsValid = d_tickIterator.next() ? advanceToNextTick() : false;
            return IsValid;
        }

        public MessageImpl Value()
        {
            if (!IsValid)
            {
                return null;
            }
            return d_currMessageImpl;
        }

        /// <summary>
        /// Admin data is described by the admin service's schema instead of the entry's service,
        /// but only when the entry has a service at all. For admin events with a msgTypeMapping
        /// property, the definition is swapped for the one that property names. If that lookup
        /// throws NotFoundException, the unmapped definition is returned. A null result makes
        /// processTick skip the tick.
        /// </summary>
        private static SchemaElementDefinitionImpl getEventFieldDefinition(ServiceImpl service, int eventId, bool isAdminData)
        {
            SchemaElementDefinitionImpl msgTemplate = null;

            if (service != null & isAdminData)
            {
                service = ServiceManager.AdminService;
            }
            if (service != null)
            {
                msgTemplate = service.EventDef(eventId);
                if (msgTemplate == null)
                {
                    Logger.Verbose("Failed to find event definition for {0}. Ignoring tick", eventId);
                }
                if (isAdminData && msgTemplate != null)
                {
                    var msgType = msgTemplate.getProperty(k_msgTypeMapping);
                    if (msgType != null)
                    {
                        try
                        {
                            msgTemplate = service.GetEventDefinitionImpl(msgType);
                        }
                        catch (NotFoundException ex)
                        {
                            Logger.Verbose(string.Empty, ex);
                        }
                    }
                }
            }

            return msgTemplate;
        }

        /// <summary>
        /// Tries the current tick first and then each following one until one produces a message.
        /// Returns false once the tick iterator is exhausted, and both callers store that result in
        /// IsValid.
        /// </summary>
        bool advanceToNextTick()
        {
            do
            {
                if (processTick())
                    return true;
            } while (d_tickIterator.next());

            return false;
        }

        bool processTick()
        {
            var tickHeader = d_tickIterator.tickHeader();
            SubscriptionStreamId subscriptionStreamId = new SubscriptionStreamId(tickHeader.streamId(), d_ctx);

            StreamContext dataContext = d_dataContextRegistry.GetStreamContext(subscriptionStreamId);
            // Cleared for every tick so entries left from an earlier tick never reach this one,
            // such as all the entries kept in folded mode.
            d_dataContexts.Clear();
            if (dataContext != null)
            {
                d_dataContexts.AddRange(dataContext.TickDeliveryInfos);
            }

            // An unknown stream, or one with no entries, leaves the list empty. The entry below is
            // then null and the tick is skipped.
            if (d_dataContexts.Count == 0)
            {
                Logger.Debug("Skipping over tick with stream id='{0}' because stream id is not in tick delivery info.", tickHeader.streamId());
            }

            TickDeliveryInfo entry = null;

            // Folding reads the first entry without removing it, because createMessage needs the
            // whole list for the correlation ids. Otherwise the last entry is taken off for this
            // first message.
            if (d_foldCorrelators)
            {
                entry = peekSubscriptionEntry();
            }
            else
            {
                entry = popNextActiveSubscriptionEntry();
            }

            if (entry == null)
            {
                return false;
            }

            var userDataField =
                getEventFieldDefinition(entry.Service, tickHeader.tickId(), d_isAdminData);

            // The tick is skipped entirely, and the next processTick clears any entries not yet
            // used.
            if (userDataField == null)
            {
                return false;
            }
            Logger.Verbose("Processing tick: {0} format: {1}", tickHeader.tickId(), tickHeader.formatCode());
            Message.Recap guidType = Message.Recap.NONE;
            RequestGuid requestGuid = null;
            // With an extended2 header, the init-paint flag alone sets the recap kind. InitPaint
            // is unsolicited, SolicitedInitPaint is solicited and takes the stream's request GUID,
            // and anything else leaves NONE. The recap tick ids are only compared with the flag to
            // log mismatches; they never change the result.
            if (tickHeader.isExtended2())
            {
                if (tickHeader.InitPaintType == InitPaintType.InitPaint)
                {
                    guidType = Message.Recap.UNSOLICITED;
                }
                else if (tickHeader.InitPaintType == InitPaintType.SolicitedInitPaint)
                {
                    guidType = Message.Recap.SOLICITED;
                    requestGuid = dataContext?.RequestGuid;
                }
                if (tickHeader.tickId() == TickTypes.RECAP_TICK_TYPE && guidType == Message.Recap.UNSOLICITED)
                {
                    Logger.Verbose("Received a RECAP_TICK_TYPE message (eventId=9999) on service {0} which has 'extended2' header with 'isSolicited' flag set to false.", 
                        entry.Service.Name);
                }
                else if(tickHeader.tickId() == TickTypes.FORCED_RECAP_TICK_TYPE && guidType == Message.Recap.SOLICITED)
                {
                    Logger.Verbose("Received a FORCED_RECAP_TICK_TYPE message (eventId=10000) on service {0} which has 'extended2' header with 'isSolicited' flag set to true.",
                        entry.Service.Name);
                }else if((tickHeader.tickId() == TickTypes.FORCED_RECAP_TICK_TYPE || tickHeader.tickId() == TickTypes.RECAP_TICK_TYPE) && tickHeader.InitPaintType == InitPaintType.NotInitPaint)
                {
                    Logger.Verbose("Received a recap message with eventId={0} but no init paint flags in the 'extended2' header",
                        tickHeader.tickId());
                }
            }
            else if(tickHeader.tickId() == TickTypes.RECAP_TICK_TYPE || tickHeader.tickId() == TickTypes.FORCED_RECAP_TICK_TYPE)
            {
                if (tickHeader.tickId() == TickTypes.RECAP_TICK_TYPE)
                {
                    guidType = Message.Recap.SOLICITED;
                    requestGuid = dataContext?.RequestGuid;
                }
                else
                {
                    guidType = Message.Recap.UNSOLICITED;
                }
            }

            var field = TickParsingTools.CreateSubscriptionDataElement(userDataField, d_tickIterator, d_payload);
            // A null element skips the tick, the same as a missing definition.
            if (field != null)
            {
                d_currMessageImpl = createMessage(field, entry, requestGuid);
                d_currMessageImpl.SetFragment((Message.Fragment)tickHeader.RecapSubType);
                d_currMessageImpl.RecapImpl = guidType;
                d_currRequestGuid = requestGuid;
                d_currFragment = (Message.Fragment)tickHeader.RecapSubType;
                d_currRecap = guidType;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Takes entries from the end of the list, so without folding they are delivered in the
        /// reverse of the order of the stream context's TickDeliveryInfos.
        /// </summary>
        TickDeliveryInfo popNextActiveSubscriptionEntry()
        {
            if (d_dataContexts.Count > 0)
            {
                var entry = d_dataContexts[d_dataContexts.Count - 1];
                d_dataContexts.RemoveAt(d_dataContexts.Count - 1);
                return entry;
            }

            return null;
        }

        TickDeliveryInfo peekSubscriptionEntry()
        {
            if (d_dataContexts.Count > 0)
            {
                return d_dataContexts[0];
            }
            return null;
        }

        /// <summary>
        /// In folded mode, the message's correlation ids come from every entry still in
        /// d_dataContexts, while topic and service come from the peeked first entry. Otherwise only
        /// the given entry's id is used. A null guid gives a null request id string.
        /// </summary>
        MessageImpl createMessage(ElementImpl subscriptionDataField, TickDeliveryInfo entry, [JetBrains.Annotations.CanBeNull] RequestGuid guid)
        {
            MessageImpl message = null;
            if (d_foldCorrelators)
            {
                List<CorrelationID> correlators = new List<CorrelationID>();
                foreach (var info in d_dataContexts)
                {
                    correlators.Add(info.CorrelationID);
                }

                message = new MessageImpl(subscriptionDataField, correlators, d_timeReceived, guid != null ? guid.ToString() : null, 
                    entry.TopicString, entry.Service);
            }
            else
            {
                message = new MessageImpl(subscriptionDataField, entry.CorrelationID, d_timeReceived, guid != null ? guid.ToString() : null,
                     entry.TopicString, entry.Service);
            }
            return message;
        }

        bool nextCorrelator()
        {
            var entry = popNextActiveSubscriptionEntry();

            if (entry == null)
            {
                return false;
            }

            // Later messages for the same tick carry the request GUID, fragment and recap kind
            // of the first message.
            MessageImpl msg = new MessageImpl(d_currMessageImpl.rootElement(), entry.CorrelationID, d_timeReceived,
                 d_currRequestGuid != null ? d_currRequestGuid.ToString() : null, entry.TopicString, entry.Service);
            msg.SetFragment(d_currFragment);
            msg.RecapImpl = d_currRecap;
            d_currMessageImpl = msg;
            return true;
        }
    }
}
