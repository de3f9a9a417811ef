using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Talrotrolp.Bravelor.impl.infr.io;

namespace Talrotrolp.Bravelor.impl
{
    /// <summary>
    /// Read-only view of a received message. Field access is delegated to the root element;
    /// correlation ids come either from a single id or from a list of subscription entries.
    /// </summary>
    sealed class MessageImpl : Message
    {
        private ElementImpl d_elementImpl;
        private CorrelationID d_correlationId;
        private string d_topicName;
        private long? d_topicId;
        private ServiceImpl d_service;
        private int d_numCorrelators;
        private List<SubscriptionRegistry.SubscriptionRegEntry> d_correlators;
        private int d_eventSubType;

        public MessageImpl(
            ElementImpl elementImpl,
            CorrelationID correlationId,
            string topicName,
            ServiceImpl service)
        {
            d_correlationId = correlationId;
            d_correlators = null;
            // A single-id message counts as one correlator even though d_correlators is null.
            d_numCorrelators = 1;
            commonInit(elementImpl, topicName, service);
        }

        public MessageImpl(ElementImpl elementImpl,
                           CorrelationID correlationId)
        {
            d_correlationId = correlationId;
            d_correlators = null;
            d_numCorrelators = 1;
            // No topic or service: TopicName reads as an empty string and Service as null.
            commonInit(elementImpl, "", null);
        }

        public MessageImpl(ElementImpl elementImpl,
            List<SubscriptionRegistry.SubscriptionRegEntry> correlators,
                           string topicName,
                           ServiceImpl service)
        {
            // Needs a non-empty list: the first entry supplies the primary id, and an empty list
            // throws.
            d_correlationId = correlators[0].correlationId();
            d_correlators = correlators;
            d_numCorrelators = correlators.Count;
            commonInit(elementImpl, topicName, service);
        }

        private void commonInit(ElementImpl elementImpl,
                           String topicName,
                           ServiceImpl service)
        {
            d_elementImpl = elementImpl;
            // Null topic names become an empty string, so TopicName never returns null.
            if (null == topicName) {
                d_topicName = "";
            }
            else {
                d_topicName = topicName;
            }
            d_service = service;
        }

            public override CorrelationID CorrelationID
            {
                get 
                {  
                    return d_correlationId; 
                }
            }

            /// <summary>
            /// Position 0 always returns the primary id. Any other position needs a correlator
            /// list; negative positions reach the list indexer and throw its exception.
            /// </summary>
            public override CorrelationID GetCorrelationID(int position)
            {
                if (0 == position) {
                return d_correlationId;
            }

            if (null == d_correlators || position >= d_correlators.Count) {
                throw new IndexOutOfRangeException("Invalid position: "
                                     + position
                                     + " num correlators: "
                                     + d_numCorrelators
                                     + ".");
            }

            return ((SubscriptionRegistry.SubscriptionRegEntry)
                            (d_correlators[position])).correlationId();
            }

            public override int NumCorrelationIDs
            {
                get
                {
                    return (null == d_correlators) ? 1 : d_correlators.Count;
                }
            }

/// <summary>
/// Calls GetCorrelationID, so the sequence starts with the primary id and runs NumCorrelationIDs
/// items.
/// </summary>
public override IEnumerable<CorrelationID> CorrelationIDs {
get {
for(int i = 0; i < NumCorrelationIDs; i++) {
yield return GetCorrelationID(i);
}
}
}

            public override Element AsElement 
            {
                get 
                {   
                    return d_elementImpl; 
                }
            }

            /// <summary>
            /// Always true; this class has no invalid state to report.
            /// </summary>
            public override bool IsValid 
            {
                get 
                { 
                    return true; 
                }
            }

            public override String TopicName 
            {
                get 
                {  
                    return d_topicName;
                }
            }
            
         public override Service Service
                {
                    get 
                    {  
                        return d_service;
                    }
                }

	        internal ServiceImpl serviceImpl() {
		        return d_service;
	        }

	        public void setTopicId(long? topicId) {
		        d_topicId = topicId;
	        }

	        internal long? topicId() {
		        return d_topicId;
	        }

	        public override Name MessageType 
            {
                get
                {
		            // Reads ElementImpl's definition field directly, so the type name comes from
		            // the root element's schema definition.
		            return d_elementImpl.d_definition.Name;
                }
	         }
	

            public void setEventSubType(int eventSubType) {
                d_eventSubType = eventSubType;
            }
            public int eventSubType() {
                return d_eventSubType;
            }
            /// <summary>
            /// Sub-type codes 1, 2 and 3 map to START, INTERMEDIATE and END. Any other value,
            /// including the default 0, means the message is not fragmented.
            /// </summary>
            public override Fragment FragmentType 
            {
                get
                {
                    switch (d_eventSubType) {
                        case 1:
                            return Fragment.START;
                        case 2:
                            return Fragment.INTERMEDIATE;
                        case 3:
                            return Fragment.END;
                        default:
                            return Fragment.NONE;
                    }
                }
            }

            /// <summary>
            /// The HasElement and GetElementAs* members below forward to the root element
            /// unchanged; missing or mistyped fields behave as ElementImpl defines.
            /// </summary>
            public override bool HasElement(Name name)
            {
                return d_elementImpl.HasElement(name);
            }

            public override bool HasElement(Name name, bool excludeNullElements)
            {
                return d_elementImpl.HasElement(name, excludeNullElements);
            }

            public override bool HasElement(string name)
            {
                return d_elementImpl.HasElement(name);
            }
            
            public override bool HasElement(string name, bool excludeNullElements)
            {
                return d_elementImpl.HasElement(name, excludeNullElements);
            }

            public override Element GetElement(Name name)
            {
                return d_elementImpl.GetElement(name);
            }

            public override Element GetElement(string name)
            {
                return d_elementImpl.GetElement(name);
            }

            public override bool GetElementAsBool(Name name)
            {
                return d_elementImpl.GetElementAsBool(name);
            }

            public override bool GetElementAsBool(string name)
            {
                return d_elementImpl.GetElementAsBool(name);
            }
         
            public override char GetElementAsChar(Name name)
            {
                return d_elementImpl.GetElementAsChar(name);
            }

            public override char GetElementAsChar(string name)
            {
                return d_elementImpl.GetElementAsChar(name);
            }

            public override Int32 GetElementAsInt32(Name name)
            {
                return d_elementImpl.GetElementAsInt32(name);
            }

            public override Int32 GetElementAsInt32(string name)
            {
                return d_elementImpl.GetElementAsInt32(name);
            }

            public override Int64 GetElementAsInt64(Name name)
            {
                return d_elementImpl.GetElementAsInt64(name);
            }

            public override Int64 GetElementAsInt64(string name)
            {
                return d_elementImpl.GetElementAsInt64(name);
            }

            public override  Double GetElementAsFloat64(Name name)
            {
                return d_elementImpl.GetElementAsFloat64(name);
            }

            public override Double GetElementAsFloat64(string name)
            {
                return d_elementImpl.GetElementAsFloat64(name);
            }

            public override Single GetElementAsFloat32(Name name)
            {
                return d_elementImpl.GetElementAsFloat32(name);
            }

            public override Single GetElementAsFloat32(string name)
            {
                return d_elementImpl.GetElementAsFloat32(name);
            }

            public override String GetElementAsString(Name name)
            {
                return d_elementImpl.GetElementAsString(name);
            }

            public override String GetElementAsString(string name)
            {
                return d_elementImpl.GetElementAsString(name);
            }

            public override byte[] GetElementAsBytes(Name name)
            {
                return d_elementImpl.GetElementAsBytes(name);
            }

            public override byte[] GetElementAsBytes(string name)
            {
                return d_elementImpl.GetElementAsBytes(name);
            }
   
            public override Datetime GetElementAsDatetime(Name name)
            {
                return d_elementImpl.GetElementAsDatetime(name);
            }

            public override Datetime GetElementAsDatetime(string name)
            {
                return d_elementImpl.GetElementAsDatetime(name);
            }

            public override Datetime GetElementAsDate(Name name)
            {
                return d_elementImpl.GetElementAsDate(name);
            }

            public override Datetime GetElementAsDate(string name)
            {
                return d_elementImpl.GetElementAsDate(name);
            }

            public override Datetime GetElementAsTime(Name name)
            {
                return d_elementImpl.GetElementAsTime(name);
            }

            public override Datetime GetElementAsTime(string name)
            {
                return d_elementImpl.GetElementAsTime(name);
            }

            public override Name GetElementAsName(Name name)
            {
                return d_elementImpl.GetElementAsName(name);
            }
            
            public override Name GetElementAsName(string name)
            {
                return d_elementImpl.GetElementAsName(name);
            }
            
            public override String ToString()
            {
                return d_elementImpl.ToString();
            }

	        public override void Print (Stream output) {
		        d_elementImpl.Print (output);
	        }

	        public override void Print (TextWriter writer) {
		        d_elementImpl.Print (writer);
	        }

	        internal ElementImpl rootElement() {
		        return d_elementImpl;
	        }
        } //  class MessageImpl
} //  namespace Talrotrolp.Bravelor.impl
