/*
 * Holds a single list of DeregisterServiceEntry objects and exposes it to the codec through the
 * encodeable attribute interface. Attribute id 0 maps to index 0 of ATTRIBUTE_INFO_ARRAY. Visitors
 * and manipulators are handed the live list itself, and the manipulator's result is not assigned
 * back, so any change reaches this object only through that list. The constructor and reset both
 * go through init, which installs a fresh empty list.
 */
namespace Talrotrolp.Bravelor.impl.infr.msg
{
using System;

using Encodeable = Talrotrolp.Bravelor.impl.infr.codec.encodeable.Encodeable;
using EncodeableSequence = Talrotrolp.Bravelor.impl.infr.codec.encodeable.EncodeableSequence;
using AttributeInfo = Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeInfo;
using AttributeManipulator = Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeManipulator;
using AttributeVisitor = Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeVisitor;
using Datatype = Schema.Datatype;

internal class DeregisterService : EncodeableSequence, Encodeable
{
    public const int NUM_ATTRIBUTES = 1;
    public const int ATTRIBUTE_ID_LIST = 0;
    /// <summary>
    /// The id is what callers pass to the lookup, access and manipulate methods, while the index is
    /// the position in ATTRIBUTE_INFO_ARRAY; here both are 0.
    /// </summary>
    public const int ATTRIBUTE_INDEX_LIST = 0;

    /// <summary>
    /// The one entry pairs the list attribute with a DeregisterServiceEntry instance and
    /// Datatype.SEQUENCE.
    /// </summary>
    public static AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
    {
        new AttributeInfo(ATTRIBUTE_ID_LIST, 0,
                          "list", false,
                          new DeregisterServiceEntry(),
                          Datatype.SEQUENCE)
    };

    public const string CLASS_NAME = "DeregisterService";

    // DATA
    private System.Collections.Generic.List<DeregisterServiceEntry> d_list;

    public DeregisterService()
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
        // Replaces the list rather than clearing it, so a list obtained earlier from list() keeps
        // its entries after reset.
        this.d_list = new System.Collections.Generic.List<DeregisterServiceEntry>();
    }

    // ACCESSORS
    public System.Collections.Generic.List<DeregisterServiceEntry> list()
    {
        // Returns the stored list itself, so callers add or remove entries directly on this
        // message.
        return this.d_list;
    }

    // ACCESSORS
    public object Clone()
    {
        // Cloning always throws, whatever the state.
        throw new System.Exception("Clone not supported");
    }

    public AttributeInfo LookupAttributeInfo(int id)
    {
        // An unknown id yields null here, whereas AccessAttribute and ManipulateAttribute throw
        // ArgumentException for the same id.
        switch (id) {
            case ATTRIBUTE_ID_LIST: {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST];
            }

            default:
                return null;
        }
    }

    public int AccessAttribute(AttributeVisitor visitor,
                               int attributeId)
    {
        switch (attributeId) {
            case ATTRIBUTE_ID_LIST: {
                visitor.visitAttribute(this.d_list,
                                       ATTRIBUTE_INFO_ARRAY
                                           [ATTRIBUTE_INDEX_LIST]);
            }
                break;
            default:
                throw new System.ArgumentException(
                    "Invalid attributeid: " + attributeId);
        }

        return 0;
    }

    public int AccessAttributes(AttributeVisitor visitor)
    {
        // No id check is needed because the list is the only attribute, so visiting it covers the
        // whole message.
        visitor.visitAttribute(this.d_list,
                               ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
        return 0;
    }

    public int ManipulateAttribute(AttributeManipulator manipulator,
                                   int attributeId)
    {
        switch (attributeId) {
            case ATTRIBUTE_ID_LIST: {
                manipulator.manipulateAttribute(this.d_list,
                                                ATTRIBUTE_INFO_ARRAY
                                                    [ATTRIBUTE_INDEX_LIST]);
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
        // The return value is ignored; the list is never replaced, only filled or read in place.
        manipulator.manipulateAttribute(this.d_list,
                                        ATTRIBUTE_INFO_ARRAY
                                            [ATTRIBUTE_INDEX_LIST]);
        return 0;
    }
}
}
