/*
 * Encodable message holding a single attribute: a typed list of TopicEventEntry with ID 0 and
 * index 0. Visitors and manipulators receive the live list itself, so anything they add or read
 * goes straight into this event. Unknown attribute IDs throw ArgumentException, while
 * LookupAttributeInfo returns null for them. Clone throws NotSupportedException, so this message
 * cannot be copied that way.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Properties;
using Talrotrolp.Bravelor.impl;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.codec;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Schema = Talrotrolp.Bravelor.Schema;
using Constants = Talrotrolp.Bravelor.impl.Constants;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
	/// <summary>Summary description for AvailableTopicListEvent.</summary>
	internal class AvailableTopicListEvent : EncodeableSequence, Encodeable, ICloneable 
	{ 
		// Constants
        public const int NUM_ATTRIBUTES = 1;

        /// <summary>
        /// One entry per attribute, placed at the attribute's index; the list is a SEQUENCE
        /// attribute described by a TopicEventEntry instance.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[]
		{
			// Element list
			new AttributeInfo(ATTRIBUTE_ID_LIST, ATTRIBUTE_INDEX_LIST, "list", false, new TopicEventEntry(), Schema.Datatype.SEQUENCE)
		}; // static

		/// <summary>
		/// These are compile-time constants, so the array initializer above can use them before
		/// this declaration.
		/// </summary>
		public const int ATTRIBUTE_ID_LIST = 0, ATTRIBUTE_INDEX_LIST = 0;							

		public const string CLASS_NAME = "AvailableTopicListEvent";

		private IList<TopicEventEntry> d_list;		
		
		public AvailableTopicListEvent() { init(); }

		// IEncodeable
		public void reset() { init(); }

		/// <summary>
		/// Reset swaps in a new list instead of clearing the old one, so a list obtained earlier
		/// from list() keeps its entries and no longer belongs to this event.
		/// </summary>
		private void init() {
			d_list = new List<TopicEventEntry>();
		}

		public IList<TopicEventEntry> list() { return d_list; }

        #region ICloneable Members
        public object Clone()
		{
			throw new NotSupportedException();
		}
        #endregion

        // IEncodeable
        public AttributeInfo LookupAttributeInfo(int id)
		{
			switch (id) {
				case ATTRIBUTE_ID_LIST: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST];
				default: return null;
			}
		}

		// IEncodeable
		public  int AccessAttribute(AttributeVisitor visitor, int attributeId)
		{
			// An unknown ID throws here, while LookupAttributeInfo returns null for the same ID.
			switch (attributeId) {
				case ATTRIBUTE_ID_LIST: visitor.visitAttribute<TopicEventEntry>(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]); break;
				default: throw new ArgumentException("Invalid attributeid: " + attributeId);
			}
			return Constants.SUCCESS;
		}

		// IEncodeable
		public  int AccessAttributes(AttributeVisitor visitor)
		{
			// With a single attribute, index 0 is the list entry.
			visitor.visitAttribute<TopicEventEntry>(d_list, ATTRIBUTE_INFO_ARRAY[0]);
			return Constants.SUCCESS;
		}

		// IEncodeable
		public  int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
		{
			switch (attributeId) {
				case ATTRIBUTE_ID_LIST: manipulator.manipulateAttribute<TopicEventEntry>(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]); break;
				default: throw new ArgumentException("Invalid attributeid: " + attributeId);
			}
			return Constants.SUCCESS;
		}

		// IEncodeable
		public  int ManipulateAttributes(AttributeManipulator manipulator)
		{
			manipulator.manipulateAttribute<TopicEventEntry>(d_list, ATTRIBUTE_INFO_ARRAY[0]);
			return Constants.SUCCESS;
		}
	}
}
