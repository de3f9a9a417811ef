/*
 * Holds a topic string and an optional boolean activation hint for a topic-creation entry,
 * exposing them to codec visitors and manipulators by numeric attribute id. A switch maps each id
 * to an index in the static ATTRIBUTE_INFO_ARRAY, which all instances share. init, run by the
 * constructor and reset, sets an empty topic and no hint. The all-attribute methods process the
 * topic first, then the hint.
 */
using System;
namespace Talrotrolp.Bravelor.impl.infr.msg
{
	using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
	using Talrotrolp.Bravelor;
	class CreateTopicEntry : EncodeableSequence, ICloneable
	{
		public CreateTopicEntry()
		{
			init();
		}

		public void reset()
		{
			init();
		}

		private void init()
		{
			d_topic = "";
			// Null marks an unset hint; the setter takes a plain bool, so only reset or a
			// manipulator can return the hint to null.
			d_topicActivationStateHint = null;
		}

		// ACCESSORS

		public string topic()
		{
			return d_topic;
		}

		public void setTopic(string topic)
		{
			d_topic = topic;
		}

		public bool? topicActivationStateHint()
		{
			return d_topicActivationStateHint;
		}

		public void setTopicActivationStateHint(bool hint)
		{
			d_topicActivationStateHint = hint;
		}

		public object Clone()
		{
		    throw new Exception("The method or operation is not implemented.");
		}
		// CONST
		public const int NUM_ATTRIBUTES = 2;
		public const int ATTRIBUTE_ID_TOPIC = 0;
		public const int ATTRIBUTE_ID_TOPIC_ACTIVATION_STATE_HINT = 1;
		public const int ATTRIBUTE_INDEX_TOPIC = 0;
		public const int ATTRIBUTE_INDEX_TOPIC_ACTIVATION_STATE_HINT = 1;
		public const string CLASS_NAME = "ActivateTopicEntry";


		/// <summary>
		/// Static, so every instance reads the same AttributeInfo objects; entry order must match
		/// the ATTRIBUTE_INDEX constants.
		/// </summary>
		public static AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
		{

		    new AttributeInfo(ATTRIBUTE_ID_TOPIC, 4,"topic"),
			new AttributeInfo(ATTRIBUTE_ID_TOPIC_ACTIVATION_STATE_HINT, 4, "topicActivationStateHint"),

		};

		/// <summary>
		/// Unknown ids yield null rather than an exception.
		/// </summary>
		public AttributeInfo LookupAttributeInfo(int id)
		{
			switch(id)
			{

			case ATTRIBUTE_ID_TOPIC:
			{
 				return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC];
			}

			case ATTRIBUTE_ID_TOPIC_ACTIVATION_STATE_HINT:
			{
 				return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ACTIVATION_STATE_HINT];
			}

         default:{ break; }

		}
		 return null;
		}

		/// <summary>
		/// Id 0 sends the topic string, id 1 the nullable hint; any other id throws
		/// ArgumentException, otherwise 0 is returned.
		/// </summary>
		public int AccessAttribute(AttributeVisitor visitor, int attributeId)
		{
		  switch(attributeId)
			{

			case ATTRIBUTE_ID_TOPIC:
			{
				string tvar = d_topic;
				visitor.visitAttribute(tvar, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC]);
				break;
			}

			case ATTRIBUTE_ID_TOPIC_ACTIVATION_STATE_HINT:
			{
				bool? tvar = d_topicActivationStateHint;
				visitor.visitAttribute(tvar, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ACTIVATION_STATE_HINT]);
				break;
			}

		    default:
			  throw new ArgumentException("Invalid attributeid: " + attributeId);
			}

			return 0;
		}

		/// <summary>
		/// Visits topic, then hint, returning 0.
		/// </summary>
		public int AccessAttributes(AttributeVisitor visitor)
		{
        string topic = d_topic;
		visitor.visitAttribute(topic, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC]);
        bool? topicActivationStateHint = d_topicActivationStateHint;
		visitor.visitAttribute(topicActivationStateHint, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ACTIVATION_STATE_HINT]);
        return 0;
		}

		public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
		{
		 switch(attributeId)
			{

			case ATTRIBUTE_ID_TOPIC:
			{
				d_topic = manipulator.manipulateAttribute(d_topic, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC]);
				break;
			}

			case ATTRIBUTE_ID_TOPIC_ACTIVATION_STATE_HINT:
			{
				// The manipulator's result is stored back, so it can set or clear the hint.
				d_topicActivationStateHint = manipulator.manipulateAttribute(d_topicActivationStateHint, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ACTIVATION_STATE_HINT]);
				break;
			}

		    default:
			  throw new ArgumentException("Invalid attributeid: " + attributeId);
			}

			return 0;
		}

		/// <summary>
		/// Writes back both fields in the same order used for visiting.
		/// </summary>
		public int ManipulateAttributes(AttributeManipulator manipulator)
		{
		 d_topic = manipulator.manipulateAttribute(d_topic, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC]);
		 d_topicActivationStateHint = manipulator.manipulateAttribute(d_topicActivationStateHint, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ACTIVATION_STATE_HINT]);
		 return 0;
		}

		// DATA
		string d_topic;
		bool? d_topicActivationStateHint;
	}
}
