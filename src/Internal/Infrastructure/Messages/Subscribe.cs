namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages {
using System;
using System.Collections.Generic;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

/// <summary>
/// Class Subscribe
/// </summary>
internal class Subscribe : IEncodableSequence
{
    /// <summary>
    /// The only attribute is a list of SubscribeEntry records, encoded as a sequence attribute.
    /// </summary>
    private List<SubscribeEntry> d_list;

    public const int NUM_ATTRIBUTES = 1;

    /// <summary>
    /// The prototype SubscribeEntry passed here is a template for list elements of type SEQUENCE.
    /// Elements are presumably produced from it through CreateNewInstance.
    /// </summary>
    public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
        new AttributeInfo[] {
        new AttributeInfo( ATTRIBUTE_INDEX_LIST, 
                           0, 
                           "list",
                           false,
                           new SubscribeEntry(),
                           Schema.Datatype.SEQUENCE )
    };

    public const int ATTRIBUTE_ID_LIST = 0;
    public const int ATTRIBUTE_INDEX_LIST = 0;
    
    public const string CLASS_NAME = "Subscribe";

    /// <summary>
    /// Constructor of Subscribe
    /// </summary>
    public Subscribe() {
        init();
    }

    /// <summary>
    /// Method implements Reset inherited from IEncodable
    /// </summary>
    public void Reset() {
        init();
    }

    /// <summary>
    /// Initializes member variables
    /// </summary>
    private void init() {
        // Reset replaces the list with a new empty one rather than clearing it. A reference
        // previously returned by list() keeps its old contents.
        d_list = new List<SubscribeEntry>();
    }

    /// <summary>
    /// Returns list containing subscribe entries
    /// </summary>
    /// <returns>List of subscribed entries</returns>
    public List<SubscribeEntry> list() {
        // Returns the live list, not a copy. Callers add entries to it directly.
        return d_list;
    }

    /// <summary>
    /// Method implements CreateNewInstance inherited from IEncodableSequence
    /// </summary>
    /// <returns>New instance of Subscribe</returns>
    public object CreateNewInstance() {
        return new Subscribe();
    }

    /// <summary>
    /// Method implements LookupAttributeInfo inherited from IEncodableSequence
    /// </summary>
    /// <param name="id">Attribute id</param>
    /// <returns>Attribute info of attribute id</returns>
    public AttributeInfo LookupAttributeInfo(int id) {
        switch (id) {
            case ATTRIBUTE_ID_LIST:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST];
            default:
                return null;
        }
    }

    /// <summary>
    /// Method implements AccessAttribute inherited from IEncodableSequence
    /// </summary>
    /// <param name="visitor">visitor object</param>
    /// <param name="attributeId">attribute Id</param>
    /// <returns>0</returns>
    public int AccessAttribute(AttributeVisitor visitor, int attributeId) {
        switch (attributeId) {
            case ATTRIBUTE_ID_LIST:
                visitor.visitAttribute(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
                break;
            default:
                throw new System.ArgumentException("Invalid attributeid: " +
                        attributeId);
        }
        return 0;
    }

    /// <summary>
    /// Method implements AccessAttributes inherited from IEncodableSequence
    /// </summary>
    /// <param name="visitor">Visitor object</param>
    /// <returns>0</returns>
    public int AccessAttributes(AttributeVisitor visitor) {
        visitor.visitAttribute(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
        return 0;
    }

    /// <summary>
    /// Method implements ManipulateAttribute inherited from IEncodableSequence
    /// </summary>
    /// <param name="manipulator">AttributeManipulator object</param>
    /// <param name="attributeId">attribute Id</param>
    /// <returns>0</returns>
    public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId) {
        switch (attributeId) {
            case ATTRIBUTE_ID_LIST:
                // The return value is ignored. The manipulator must fill d_list in place, because
                // the field is not reassigned.
                manipulator.manipulateAttribute(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
                break;
            default:
                throw new System.ArgumentException("Invalid attributeid: " +
                        attributeId);
        }
        return 0;
    }

    /// <summary>
    /// Method implements ManipulateAttributes inherited from IEncodableSequence
    /// </summary>
    /// <param name="manipulator">AttributeManipulator object</param>
    /// <returns>0</returns>
    public int ManipulateAttributes(AttributeManipulator manipulator) {
        // As in ManipulateAttribute, the list is modified in place and never replaced.
        manipulator.manipulateAttribute(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
        return 0;
    }
}
}
