/*
 * Carries a list of topic strings as an encodeable sequence with one attribute, topicStringList.
 * Visitors and manipulators receive the list object itself through the generic string overloads.
 * The result of the manipulate call is not stored, so any change has to happen inside that list.
 * The constructor and reset both call init, which creates a new empty list rather than clearing
 * the old one.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.impl.infr.codec;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
	class ResolveRequest : EncodeableSequence
	{
		#region Public Fields
		public const int NUM_ATTRIBUTES = 1;
		public const int ATTRIBUTE_INDEX_TOPIC_STRING_LIST = 0;

		public const int ATTRIBUTE_ID_TOPIC_STRING_LIST = 0;

		public const string CLASS_NAME = "ResolveRequest";
		#endregion

		#region Private Fields
		private List<string> d_topicStringList;

        #endregion

		#region Public Methods
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case(ATTRIBUTE_ID_TOPIC_STRING_LIST):
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING_LIST];
            }
            return null;
        }

		/// <summary>
		/// The six-argument form records a string element datatype for the list attribute. Its id
		/// and index are both 0, so the single entry sits in slot 0.
		/// </summary>
		public AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
			 new AttributeInfo(ATTRIBUTE_ID_TOPIC_STRING_LIST,
								0,
								"topicStringList",
								false,
								String.Empty,
								Schema.Datatype.STRING)
		};

		public ResolveRequest() {
			init();
		}

		// MANIPULATORS
		public void reset()
		{
			init();
		}

		/// <summary>
		/// Returns the live list, not a copy, so callers can add topics to it directly. A later
		/// reset swaps in a fresh list that those callers no longer see.
		/// </summary>
		public List<string> topicStringList() {
			return d_topicStringList;
		}

		public int ManipulateAttributes(AttributeManipulator manip) {
			manip.manipulateAttribute<string>(d_topicStringList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING_LIST]);
			return 0;
		}

		public int ManipulateAttribute(AttributeManipulator manip, int attributeId) {
			switch (attributeId) {
				case(ATTRIBUTE_ID_TOPIC_STRING_LIST):
					manip.manipulateAttribute<string>(d_topicStringList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING_LIST]);
					break;
				default:
					throw new ArgumentException("Invalid attributeid: " + attributeId);
			}
			return 0;
		}

		// ACCESSORS
		public int AccessAttribute(AttributeVisitor visitor, int attributeId) {
			switch (attributeId) {
				case(ATTRIBUTE_ID_TOPIC_STRING_LIST):
					visitor.visitAttribute<string>(d_topicStringList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING_LIST]);
					break;
				default:
					throw new ArgumentException("Invalid attributeid: " + attributeId);
			}
			return 0;
		}

		public int AccessAttributes(AttributeVisitor visitor) {
			visitor.visitAttribute<string>(d_topicStringList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING_LIST])
;
			return 0;
		}

		#endregion

        #region Private Methods
		void init()
		{
			d_topicStringList = new List<string>();
		}
		#endregion

		public object Clone()
        {
            throw new Exception("The method or operation is not implemented.");
        }
	}
}
