/*
 * Holds one topic entry, a numeric id and a topic string, and exposes both fields to the codec as
 * an encodeable sequence. Visitors read the fields through AccessAttribute or AccessAttributes.
 * Manipulators replace them through ManipulateAttribute or ManipulateAttributes, which store back
 * whatever the manipulator returns. Each attribute id is mapped by a switch to a slot in
 * ATTRIBUTE_INFO_ARRAY, so the id constants, index constants and array order must stay in step.
 * The constructor and reset both return the entry to id 0 and an empty topic.
 */
using System;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Talrotrolp.Bravelor.impl.infr.codec;
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.infr.msg.apitkns;
using Talrotrolp.Bravelor.impl.psrv.rmkt;

namespace Talrotrolp.Bravelor.impl.infr.msg {
	class AddTopicEntry : EncodeableSequence {
        public const int NUM_ATTRIBUTES = 2;

        public const int ATTRIBUTE_ID_TOPIC_ID = 0;

        public const int ATTRIBUTE_ID_TOPIC = 1;

        public const int ATTRIBUTE_INDEX_TOPIC_ID = 0;

        public const int ATTRIBUTE_INDEX_TOPIC = 1;

		public const String CLASS_NAME = "AddTopicEntry";
		/// <summary>
		/// Order matters: topicId sits at index 0 and topic at index 1, matching the
		/// ATTRIBUTE_INDEX constants that every lookup below uses.
		/// </summary>
		public AttributeInfo[] ATTRIBUTE_INFO_ARRAY = { new AttributeInfo(
		  AddTopicEntry.ATTRIBUTE_ID_TOPIC_ID,
		  1,
		  "topicId"
		  ), new AttributeInfo(
		  AddTopicEntry.ATTRIBUTE_ID_TOPIC,
		  (int) Datatype.STRING,
		  "topic"
		  ) };

		// DATA
		private long d_topicId;
		private String d_topic;

		// CREATORS

		public AddTopicEntry() {
			init();
		}

		public void reset() {
           init();
        }

		// MANIPULATORS
		private void init() {
			d_topicId = 0;
			d_topic = "";
		}
		
        public long TopicId() {
            return d_topicId;
        }

        public String Topic() {
            return d_topic;
        }

        public void SetTopicId(long topicId) {
            d_topicId = topicId;
        }

        public void SetTopic(String topic) {
            d_topic = topic;
        }

		public Object Clone() {
			throw new System.Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Returns null for an id it does not know, whereas AccessAttribute and ManipulateAttribute
		/// throw ArgumentException; for example id 1 yields the "topic" entry and id 2 yields null.
		/// </summary>
		public AttributeInfo LookupAttributeInfo(int id) {
			switch(id) {
				case ATTRIBUTE_ID_TOPIC_ID:
					return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID];
				case ATTRIBUTE_ID_TOPIC:
					return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC];
				default:
					return null;
			}
		}
		
		public int AccessAttribute(AttributeVisitor visitor, int attributeId) {
			switch (attributeId) {
				case ATTRIBUTE_ID_TOPIC_ID :
					visitor.visitAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
					break;
				case ATTRIBUTE_ID_TOPIC :
					visitor.visitAttribute(d_topic, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC]);
					break;
				default :
					throw new ArgumentException("Invalid attributeid: "+attributeId);
			}
			return 0;
		}
		
		/// <summary>
		/// Visits topicId first and then topic, the same order as the info array, and always
		/// returns 0.
		/// </summary>
		public int AccessAttributes(AttributeVisitor visitor) {
			visitor.visitAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
			visitor.visitAttribute(d_topic, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC]);
			return 0;
		}

		public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId) {
			switch (attributeId) {
				case ATTRIBUTE_ID_TOPIC_ID :
					d_topicId = manipulator.manipulateAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
					break;
				case ATTRIBUTE_ID_TOPIC :
					d_topic = manipulator.manipulateAttribute(d_topic, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC]);
					break;
				default :
					throw new ArgumentException("Invalid attributeid: "+attributeId);
			}
			return 0;
		}
		
		public int ManipulateAttributes(AttributeManipulator manipulator) {
			d_topicId = manipulator.manipulateAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
			d_topic = manipulator.manipulateAttribute(d_topic, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC]);
			return 0;
		}
		}
}
