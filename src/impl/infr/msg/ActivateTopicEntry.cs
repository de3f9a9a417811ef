/*
 * Holds two message fields, a 64-bit topic id and an optional int last tick sequence, and hands
 * them to codec visitors and manipulators by numeric attribute id. Each attribute id is mapped
 * through a switch to an index in ATTRIBUTE_INFO_ARRAY, so the matching AttributeInfo travels with
 * the field value. The all-attribute methods process the fields in id order, topic id first. reset
 * runs the same init as the constructor, so one instance can be reused.
 */
using System;
namespace Talrotrolp.Bravelor.impl.infr.msg
{
	using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
	using Talrotrolp.Bravelor;
	class ActivateTopicEntry : EncodeableSequence, ICloneable
	{
		public ActivateTopicEntry()
		{
			init();
		}

		public void reset()
		{
			init();
		}

		private void init()
		{
			// Both the topic id and any last tick sequence set earlier are cleared.
			d_topicId = 0;
			// Null means no sequence has been set, and visitors then receive null for this
			// attribute.
			d_lastTickSequence = null;
		}

		// ACCESSORS

		public long TopicId()
		{
			return d_topicId;
		}

		public int? LastTickSequence()
		{
			return d_lastTickSequence;
		}

		public void SetTopicId(long topicId)
		{
			d_topicId = topicId;
		}

		public void SetLastTickSequence(int? lastTickSequence)
		{
			d_lastTickSequence = lastTickSequence;
		}

		public object Clone()
		{
		    throw new Exception("The method or operation is not implemented.");
		}
		// CONST
		public const int NUM_ATTRIBUTES = 2;
		public const int ATTRIBUTE_ID_TOPIC_ID = 0;
		public const int ATTRIBUTE_ID_LAST_TICK_SEQUENCE = 1;
		public const int ATTRIBUTE_INDEX_TOPIC_ID = 0;
		public const int ATTRIBUTE_INDEX_LAST_TICK_SEQUENCE = 1;
		public const string CLASS_NAME = "ActivateTopicEntry";

		/// <summary>
		/// Each entry sits at the position named by its ATTRIBUTE_INDEX constant; adding an
		/// attribute needs an entry here, id and index constants, and a case in every switch below.
		/// </summary>
		public AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
		{
                       
            new AttributeInfo(ATTRIBUTE_ID_TOPIC_ID, 1, "topicId"),
            new AttributeInfo(ATTRIBUTE_ID_LAST_TICK_SEQUENCE, 1, "lastTickSequence"),
            
		};

		/// <summary>
		/// Returns null for any id other than 0 or 1, whereas the access and manipulate methods
		/// throw for the same input.
		/// </summary>
		public AttributeInfo LookupAttributeInfo(int id)
		{
			switch(id)
			{
          
			case ATTRIBUTE_ID_TOPIC_ID:
			{
 				return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID];
			}

			case ATTRIBUTE_ID_LAST_TICK_SEQUENCE:
			{
 				return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LAST_TICK_SEQUENCE];
			}
    		
            default:{ break; }
              
		}
		 return null;
		}

		/// <summary>
		/// For example, attributeId 1 passes the nullable sequence and the second info entry to the
		/// visitor; the return is 0 whenever no exception is thrown.
		/// </summary>
		public int AccessAttribute(AttributeVisitor visitor, int attributeId)
		{
		  switch(attributeId)
			{
          
			case ATTRIBUTE_ID_TOPIC_ID:
			{
				long tvar = d_topicId;
				visitor.visitAttribute(tvar, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
				break;
			}

			case ATTRIBUTE_ID_LAST_TICK_SEQUENCE:
			{
				
				int? tvar = d_lastTickSequence;
				visitor.visitAttribute(tvar, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LAST_TICK_SEQUENCE]);
				break;
			}
        		
        	default:
		      throw new ArgumentException("Invalid attributeid: " + attributeId);
			}

			return 0;
		}

		/// <summary>
		/// Visits topic id, then last tick sequence, with no id check.
		/// </summary>
		public int AccessAttributes(AttributeVisitor visitor)
		{			
            long topicId = d_topicId;			
		    visitor.visitAttribute(topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
			int? lastTickSequence = d_lastTickSequence;
		    visitor.visitAttribute(lastTickSequence, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LAST_TICK_SEQUENCE]);
            return 0;
		}

		public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
		{
		 switch(attributeId)
			{
          
			case ATTRIBUTE_ID_TOPIC_ID:
			{
				// The manipulator's return value replaces the field, so it may keep or overwrite
				// the stored value.
				d_topicId = manipulator.manipulateAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
				break;
			}

			case ATTRIBUTE_ID_LAST_TICK_SEQUENCE:
			{
				d_lastTickSequence = manipulator.manipulateAttribute(d_lastTickSequence, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LAST_TICK_SEQUENCE]);
				break;
			}
        		
        	default:
		      throw new ArgumentException("Invalid attributeid: " + attributeId);
			}

			return 0;
		}

		/// <summary>
		/// Same field order as AccessAttributes, each result written back.
		/// </summary>
		public int ManipulateAttributes(AttributeManipulator manipulator)
		{			
		    d_topicId = manipulator.manipulateAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);            			
		    d_lastTickSequence = manipulator.manipulateAttribute(d_lastTickSequence, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LAST_TICK_SEQUENCE]);
            return 0;
		}

		// DATA
		long d_topicId;
		int? d_lastTickSequence;
	}
}
