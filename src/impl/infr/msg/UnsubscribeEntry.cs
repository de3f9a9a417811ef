/*
 * Holds one 64-bit topic id and exposes it to the codec as attribute id 0 at index 0 of
 * ATTRIBUTE_INFO_ARRAY. Because the value is a long, visitors receive a copy, and both manipulate
 * methods store the manipulator's return value back into d_topicId, which is the only way a
 * decoded value reaches the entry. An unknown id makes LookupAttributeInfo return null and makes
 * AccessAttribute and ManipulateAttribute throw ArgumentException. The constructor and reset both
 * set the id to 0.
 */
namespace Talrotrolp.Bravelor.impl.infr.msg
{
using System;

using Encodeable = Talrotrolp.Bravelor.impl.infr.codec.encodeable.Encodeable;
using EncodeableSequence = Talrotrolp.Bravelor.impl.infr.codec.encodeable.EncodeableSequence;
using AttributeInfo = Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeInfo;
using AttributeManipulator = Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeManipulator;
using AttributeVisitor = Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeVisitor;

// CLASS INTERFACE

internal class UnsubscribeEntry : EncodeableSequence, Encodeable
{
    // DATA
    private long d_topicId;

    // CONSTANTS
    public const int NUM_ATTRIBUTES = 1;
    public const int ATTRIBUTE_ID_TOPIC_ID = 0;
    public const int ATTRIBUTE_INDEX_TOPIC_ID = 0;

    /// <summary>
    /// Describes the topic id attribute by id, a second argument of 1 and the name "topicId".
    /// </summary>
    public static AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
    {
        new AttributeInfo(ATTRIBUTE_ID_TOPIC_ID,
                          1,
                          "topicId"),
    };

    public const string CLASS_NAME = "UnsubscribeEntry";

    public UnsubscribeEntry()
    {
        init();
    }

    // MANIPULATORS
    public void reset()
    {
        init();
    }

    private void init()
    {
        // Zero is the starting topic id both after construction and after reset.
        this.d_topicId = 0;
    }

    // ACCESSORS
    public long topicId()
    {
        return this.d_topicId;
    }

    // MANIPULATORS
    public void setTopicId(long topicId)
    {
        this.d_topicId = topicId;
    }

    // ACCESSORS
    public object Clone()
    {
        // Cloning always throws, whatever the state.
        throw new System.Exception("Clone not supported");
    }

    public AttributeInfo LookupAttributeInfo(int id)
    {
        switch (id) {
            case ATTRIBUTE_ID_TOPIC_ID: {
                // Only id 0 is recognised, and it maps to index 0.
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID];
            }

            default:
                // An unknown id gives null here rather than the exception thrown by the access and
                // manipulate methods.
                return null;
        }
    }

    public int AccessAttribute(AttributeVisitor visitor,
                               int attributeId)
    {
        switch (attributeId) {
            case ATTRIBUTE_ID_TOPIC_ID: {
                visitor.visitAttribute(this.d_topicId,
                                       ATTRIBUTE_INFO_ARRAY
                                           [ATTRIBUTE_INDEX_TOPIC_ID]);
            }
                break;
            default:
                // Any id other than ATTRIBUTE_ID_TOPIC_ID is rejected before the visitor is
                // called.
                throw new System.ArgumentException(
                    "Invalid attributeid: " + attributeId);
        }

        return 0;
    }

    public int AccessAttributes(AttributeVisitor visitor)
    {
        // Visits the single attribute without an id check, since it is the whole entry.
        visitor.visitAttribute(this.d_topicId,
                               ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
        return 0;
    }

    public int ManipulateAttribute(AttributeManipulator manipulator,
                                   int attributeId)
    {
        switch (attributeId) {
            case ATTRIBUTE_ID_TOPIC_ID: {
                // The assignment is needed: the long is passed by value, so without it a decoded
                // value would be lost.
                this.d_topicId =
                    manipulator.manipulateAttribute(this.d_topicId,
                                                    ATTRIBUTE_INFO_ARRAY
                                                        [
                                                        ATTRIBUTE_INDEX_TOPIC_ID]);
            }
                break;

            default:
                throw new System.ArgumentException(
                    "Invalid attributeid: " + attributeId);
        }

        return 0;
    }

    public int ManipulateAttributes(AttributeManipulator manipulator)
    {
        // As in ManipulateAttribute, the returned value replaces the stored topic id.
        this.d_topicId =
            manipulator.manipulateAttribute(this.d_topicId,
                                            ATTRIBUTE_INFO_ARRAY
                                                [ATTRIBUTE_INDEX_TOPIC_ID]);
        return 0;
    }
}
}
