/*
 * Keeps one recap cache per topic string. EnableTopic creates a cache only for services that
 * report LVC enabled and have exactly one event definition. UpdateCache copies each incoming
 * message's fields into that topic's recap element, and GetRecapMessage returns the accumulated
 * element wrapped with the service's recap event id. A topic must be enabled before updates or
 * recaps have any effect: unknown topics are ignored on update and yield null on recap.
 */
using System.Collections;
using System.Diagnostics;
using Talrotrolp.Bravelor.impl.infr.util;

namespace Talrotrolp.Bravelor.impl {
    internal class CacheManager {
        internal CacheManager() {
            d_topicMap = new Hashtable();
        }

        private static readonly Logger s_logger = Logger.getLogger(
                typeof(CacheManager).FullName);

        /// <summary>
        /// Returns false without touching the table when the service isn't LVC enabled or its
        /// event-definition count is anything other than one, zero included. Otherwise it builds a
        /// flat cache from event definition 0. Hashtable.Add throws for a duplicate or null topic
        /// string, so enabling the same topic twice raises rather than replacing the cache.
        /// </summary>
        public bool EnableTopic(string topicString, ServiceImpl service) {
            if (!service.IsLVCEnabled()) {
                return false;
            }

            if (service.NumEventDefinitions != 1) {
                s_logger.log(TraceLevel.Error,
                        "Service " + service.Name +
                        " has more than one event, not supported");
                return false;
            }

            SchemaElementDefinitionImpl eventDef =
                (SchemaElementDefinitionImpl)service.GetEventDefinition(0);

            ITopicCache cache = new FlatSchemaCache(eventDef,
                service.RecapEventId());
            d_topicMap.Add(topicString, cache);

            return true;
        }

        public void UpdateCache(string topicString, ElementImpl msg) {
            // The Hashtable indexer yields null for an unknown key, so updates for topics never
            // enabled, or dropped by Clear, are discarded silently.
            ITopicCache cache = (ITopicCache)d_topicMap[topicString];
            if (cache != null) {
                cache.update(msg);
            }
        }

        public bool IsTopicEnabled(string topicString) {
            return d_topicMap.ContainsKey(topicString);
        }

        public MessageInfo GetRecapMessage(string topicString) {
            ITopicCache cache = (ITopicCache)d_topicMap[topicString];
            if (cache != null) {
                return cache.getRecapMessage();
            }
            return null;
        }

        public void Clear() {
            d_topicMap.Clear();
        }

        internal interface ITopicCache {
            void update(ElementImpl msg);
            MessageInfo getRecapMessage();
        }

        /// <summary>
        /// Copies only the first value (index 0) of the field into destMsg under the same name, so
        /// a field holding several values keeps just one. DATE, DATETIME and TIME share the
        /// datetime getter. Any other datatype is logged as a warning and skipped, leaving
        /// destMsg's earlier value in place.
        /// </summary>
        public static void CopyFieldValue(ElementImpl field,
                ElementImpl destMsg) {
            switch (field.TypeDefinition.Datatype) {
                case Schema.Datatype.CHAR:
                    destMsg.SetElement(field.Name, field.GetValueAsChar(0));
                    break;
                case Schema.Datatype.INT32:
                    destMsg.SetElement(field.Name, field.GetValueAsInt32(0));
                    break;
                case Schema.Datatype.INT64:
                    destMsg.SetElement(field.Name, field.GetValueAsInt64(0));
                    break;
                case Schema.Datatype.FLOAT32:
                    destMsg.SetElement(field.Name,
                                       field.GetValueAsFloat32(0));
                    break;
                case Schema.Datatype.FLOAT64:
                    destMsg.SetElement(field.Name,
                                       field.GetValueAsFloat64(0));
                    break;
                case Schema.Datatype.STRING:
                    destMsg.SetElement(field.Name, field.GetValueAsString(0));
                    break;
                case Schema.Datatype.DATE:
                case Schema.Datatype.DATETIME:
                case Schema.Datatype.TIME:
                    destMsg.SetElement(field.Name,
                                       field.GetValueAsDatetime(0));
                    break;
                case Schema.Datatype.BOOL:
                    destMsg.SetElement(field.Name, field.GetValueAsBool(0));
                    break;
                default:
                    s_logger.warning("Unsupported field data type" +
                        field.Datatype + ",field ignored");
                    break;
            }
        }

        /// <summary>
        /// Holds a single element built from the event schema and overwrites it field by field on
        /// each update, so a field absent from a later message keeps its last value. For example,
        /// updates {A=1,B=2} then {A=5} leave the recap with A=5 and B=2.
        /// </summary>
        private class FlatSchemaCache : ITopicCache {
            public FlatSchemaCache(SchemaElementDefinitionImpl schema, int recapEventId)
            {
                d_recapEventId = recapEventId;
                d_recapMessage = ElementImplFactory.createField(schema, false);
            }

            public void update(ElementImpl msg) {
                for (int i = 0; i < msg.NumElements; ++i) {
                    ElementImpl field = (ElementImpl)msg.GetElement(i);
                    CopyFieldValue(field, d_recapMessage);
                }
            }

            public MessageInfo getRecapMessage() {
                return new MessageInfo(d_recapMessage, d_recapEventId);
            }

            ElementImpl d_recapMessage;
            int d_recapEventId;
        }

        Hashtable d_topicMap;
    }
}
