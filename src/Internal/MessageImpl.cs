/*
 * Presents a received message as a read-only object that pairs a root ElementImpl with delivery
 * metadata: correlation ids, topic name and id, request id, service, receive time, fragment and
 * recap. The shorter constructors fill in defaults and chain into one of two full constructors.
 * Those set the correlation state and then call commonInit for the remaining fields. Every field
 * query, print and ToString call is forwarded to the root element, while correlation lookups are
 * answered either from a single stored id or from a caller-supplied list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal
{
    /// <summary>
    /// Read-only view of a received message. Field access is delegated to the root element;
    /// correlation ids come either from a single id or from a list of ids.
    /// </summary>
    sealed class MessageImpl : Message
    {
        /// <summary>
        /// Marks a message with no receive time.
        /// </summary>
        public static readonly DateTime NONE_TIME_RECEIVED = DateTime.MinValue;

        /// <summary>
        /// Root of the message content; every field accessor, MessageType and both Print overloads
        /// read through it.
        /// </summary>
        private ElementImpl d_elementImpl;
        /// <summary>
        /// Primary correlation id, returned for position 0; in the list form it is the list's first
        /// entry, captured at construction.
        /// </summary>
        private CorrelationID d_correlationId;
        private string d_topicName;
        /// <summary>
        /// Nullable, so an unset topic id (null) differs from any numeric id; it is set only
        /// through setTopicId, not by any constructor.
        /// </summary>
        private long? d_topicId;
        private ServiceImpl d_service;
        /// <summary>
        /// Count captured at construction; it is only quoted in GetCorrelationID's error text,
        /// while NumCorrelationIDs reads the list itself.
        /// </summary>
        private int d_numCorrelators;
        /// <summary>
        /// Null for single-id messages; otherwise the caller's list, stored by reference rather
        /// than copied.
        /// </summary>
        private IList<CorrelationID> d_correlators;
        /// <summary>
        /// Holds NONE_TIME_RECEIVED when the chosen constructor supplies no receive time.
        /// </summary>
        private DateTime d_timeReceived;
        private string d_requestId;
        private Fragment d_fragment;

        /// <summary>
        /// Chains through the next constructor with NONE_TIME_RECEIVED, so the message gets a null
        /// request id, an empty topic name and no service.
        /// </summary>
        public MessageImpl(ElementImpl elementImpl,
                           CorrelationID correlationId)
            : this(elementImpl, correlationId, NONE_TIME_RECEIVED)
        {
        }

        public MessageImpl(ElementImpl elementImpl,
                           CorrelationID correlationId,
                           DateTime timeReceived)
            : this(elementImpl, correlationId, timeReceived, null, "", null)
        {
        }

        /// <summary>
        /// No receive time is recorded; a null topicName becomes an empty string in commonInit.
        /// </summary>
        public MessageImpl(ElementImpl elementImpl,
                           CorrelationID correlationId,
                           string requestId,
                           string topicName)
            : this(elementImpl, correlationId, NONE_TIME_RECEIVED, requestId, topicName, null)
        {
        }

        public MessageImpl(ElementImpl elementImpl,
                           CorrelationID correlationId,
                           string requestId,
                           string topicName,
                           ServiceImpl service)
            : this(elementImpl, correlationId, NONE_TIME_RECEIVED, requestId, topicName, service)
        {
        }

        /// <summary>
        /// Single-id form: the list stays null and the count is fixed at 1, so GetCorrelationID
        /// accepts only position 0.
        /// </summary>
        public MessageImpl(
            ElementImpl elementImpl,
            CorrelationID correlationId,
            DateTime timeReceived,
            string requestId,
            string topicName,
            ServiceImpl service)
        {
            d_correlationId = correlationId;
            d_correlators = null;
            d_numCorrelators = 1;
            commonInit(elementImpl, timeReceived, requestId, topicName, service);
        }

        public MessageImpl(ElementImpl elementImpl,
                           IList<CorrelationID> correlators,
                           DateTime timeReceived,
                           string requestId,
                           string topicName,
                           ServiceImpl service)
        {
            // The first entry becomes the primary id, so an empty list fails on this index before
            // any field is assigned.
            d_correlationId = correlators[0];
            // Later changes to the caller's list show through GetCorrelationID and
            // NumCorrelationIDs. CorrelationID and d_numCorrelators keep the values captured here.
            d_correlators = correlators;
            d_numCorrelators = correlators.Count;
            commonInit(elementImpl, timeReceived, requestId, topicName, service);
        }

        /// <summary>
        /// Shared tail of both full constructors; it runs after the correlation fields are set and
        /// checks none of its arguments.
        /// </summary>
        private void commonInit(ElementImpl elementImpl,
                           DateTime timeReceived,
                           string requestId,
                           String topicName,
                           ServiceImpl service)
        {
            d_elementImpl = elementImpl;
            d_timeReceived = timeReceived;
            d_requestId = requestId;
            // Null topics are normalised to an empty string, so TopicName returns a non-null
            // value; requestId is stored as given and may be null.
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
            /// Position 0 is answered from d_correlationId without touching the list, so it
            /// succeeds in both forms. Example: with a list of three ids, position 2 returns
            /// list[2] and position 3 throws; with a single id, position 1 throws with 'num
            /// correlators: 1'.
            /// </summary>
            public override CorrelationID GetCorrelationID(int position)
            {
                if (0 == position) {
                return d_correlationId;
            }

            // In the single-id form any non-zero position throws here; in the list form, negative
            // positions pass this check and reach the list indexer, which raises its own
            // exception.
            if (null == d_correlators || position >= d_correlators.Count) {
                throw new IndexOutOfRangeException("Invalid position: "
                                     + position
                                     + " num correlators: "
                                     + d_numCorrelators
                                     + ".");
            }

            return d_correlators[position];
            }

            public override int NumCorrelationIDs
            {
                get
                {
                    // Reads the list's current count rather than d_numCorrelators, so it follows
                    // any later change to the stored list.
                    return (null == d_correlators) ? 1 : d_correlators.Count;
                }
            }

/// <summary>
/// Iterator built with yield: nothing runs until enumeration starts, and the bound is re-read on
/// each step, so the sequence matches NumCorrelationIDs at that moment.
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
            /// Hard-coded to true, so a constructed MessageImpl reports itself valid whatever its
            /// content.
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

            public override string RequestId
            {
                get
                {
                    return d_requestId;
                }
            }
            
         /// <summary>
         /// Returns the ServiceImpl given at construction, which is null for the constructors that
         /// take no service.
         /// </summary>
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

	        /// <summary>
	        /// Topic ids are assigned after construction; passing null clears one set earlier.
	        /// </summary>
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
		            // Reads the name directly from the root element's definition field, so it
		            // needs a non-null root element that has a definition.
		            return d_elementImpl.d_definition.Name;
                }
	         }
	

            /// <summary>
            /// The fragment is set only here, after construction; until this is called,
            /// FragmentType returns the field's default value.
            /// </summary>
            public void SetFragment(Fragment fragment) {
                d_fragment = fragment;
            }

            public override Fragment FragmentType 
            {
                get
                {
                    return d_fragment;
                }
            }

            /// <summary>
            /// Set by the event iterators; NONE unless they set it.
            /// </summary>
            public Recap RecapImpl { get; set; }

            /// <summary>
            /// All element queries below forward unchanged to the root element, so name lookup,
            /// null handling, type conversion and exceptions follow ElementImpl's rules. The Name
            /// and string overloads differ only in the key type they pass on.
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
            
            /// <summary>
            /// The text form is that of the root element alone; correlation ids, topic and other
            /// metadata are left out.
            /// </summary>
            public override String ToString()
            {
                return d_elementImpl.ToString();
            }

	        /// <summary>
	        /// Both Print overloads write only the root element, leaving out the metadata just as
	        /// ToString does.
	        /// </summary>
	        public override void Print (Stream output) {
		        d_elementImpl.Print (output);
	        }

	        public override void Print (TextWriter writer) {
		        d_elementImpl.Print (writer);
	        }

	        /// <summary>
	        /// Internal access to the same root element that AsElement exposes publicly.
	        /// </summary>
	        internal ElementImpl rootElement() {
		        return d_elementImpl;
	        }
        } //  class MessageImpl
} //  namespace Talrotrolp.Bravelor.Internal
