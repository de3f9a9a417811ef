/*
 * Holds two attributes for the codec: a source string with id 0 and a usage data list with id 1,
 * in that order in ATTRIBUTE_INFO_ARRAY. The manipulate methods store the manipulator's result
 * back into d_source, while the usage data list is handed over and changed in place, its return
 * value ignored. AccessAttributes and ManipulateAttributes handle source first and then the data.
 * init, run by the constructor and by reset, sets the source to an empty string and installs a new
 * empty list.
 */
namespace Talrotrolp.Bravelor.impl.infr.msg.authorization
{
using System;

using Encodeable = Talrotrolp.Bravelor.impl.infr.codec.encodeable.Encodeable;
using EncodeableSequence = Talrotrolp.Bravelor.impl.infr.codec.encodeable.EncodeableSequence;
using AttributeInfo = Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeInfo;
using AttributeManipulator = Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeManipulator;
using AttributeVisitor = Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeVisitor;

using Datatype = Schema.Datatype;

internal class PermissioningReport : EncodeableSequence, Encodeable
{
    public const int NUM_ATTRIBUTES = 2;
    public const int ATTRIBUTE_INDEX_SOURCE = 0;
    public const int ATTRIBUTE_INDEX_USAGEDATA = 1;
    public const int ATTRIBUTE_ID_SOURCE = 0;
    public const int ATTRIBUTE_ID_USAGEDATA = 1;
    /// <summary>
    /// The name used here is "EntitlementReport", not the class name.
    /// </summary>
    public readonly string CLASS_NAME = "EntitlementReport";
    /// <summary>
    /// An instance field, so each report builds its own array, including a new PermissioningStats
    /// for the data attribute.
    /// </summary>
    public readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[]
    {
        new AttributeInfo(ATTRIBUTE_ID_SOURCE, 4,
                          "source", false),
        new AttributeInfo(ATTRIBUTE_ID_USAGEDATA, 0,
                          "data", false, new PermissioningStats(),
                          Datatype.SEQUENCE)
    };

    // DATA
    private string d_source;
    /// <summary>
    /// An untyped ArrayList, so nothing here checks the type of its elements.
    /// </summary>
    private System.Collections.ArrayList d_usageData;

    public PermissioningReport()
    {
        init();
    }

    // MANIPULATORS
    public object Clone()
    {
        // Cloning always throws NotSupportedException.
        throw new System.NotSupportedException();
    }

    public void reset()
    {
        init();
    }

    public AttributeInfo LookupAttributeInfo(int id)
    {
        // Ids 0 and 1 map to indexes 0 and 1; any other id gives null.
        switch (id) {
            case ATTRIBUTE_ID_SOURCE: {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE];
            }
            case ATTRIBUTE_ID_USAGEDATA: {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USAGEDATA];
            }

            default:
                return null;
        }
    }

    public int ManipulateAttributes(AttributeManipulator manip)
    {
        // A string cannot be changed in place, so the returned value has to be stored.
        this.d_source = manip.manipulateAttribute(this.d_source,
                                                  ATTRIBUTE_INFO_ARRAY
                                                      [ATTRIBUTE_INDEX_SOURCE]);
        // The list reference is kept, so decoded entries must be added to this same list.
        manip.manipulateAttribute(this.d_usageData,
                                  ATTRIBUTE_INFO_ARRAY
                                      [ATTRIBUTE_INDEX_USAGEDATA]);
        return 0;
    }

    public int ManipulateAttribute(AttributeManipulator manip,
                                   int attributeId)
    {
        switch (attributeId) {
            case ATTRIBUTE_ID_SOURCE: {
                this.d_source =
                    manip.manipulateAttribute(this.d_source,
                                              ATTRIBUTE_INFO_ARRAY
                                                  [ATTRIBUTE_INDEX_SOURCE]);
            }
                break;
            case ATTRIBUTE_ID_USAGEDATA: {
                manip.manipulateAttribute(this.d_usageData,
                                          ATTRIBUTE_INFO_ARRAY
                                              [ATTRIBUTE_INDEX_USAGEDATA]);
            }
                break;
            default:
                // An id other than 0 or 1 is rejected with ArgumentException.
                throw new System.ArgumentException(
                    "Invalid attributeid: " + attributeId);
        }

        return 0;
    }

    public void setSource(string source)
    {
        this.d_source = source;
    }

    public void setUsageData(System.Collections.ArrayList usageData)
    {
        // Stores the caller's list reference, so later changes to that list show in this report.
        this.d_usageData = usageData;
    }

    // ACCESSOR
    public int AccessAttribute(AttributeVisitor visitor,
                               int attributeId)
    {
        switch (attributeId) {
            case ATTRIBUTE_ID_SOURCE: {
                visitor.visitAttribute(this.d_source,
                                       ATTRIBUTE_INFO_ARRAY
                                           [ATTRIBUTE_INDEX_SOURCE]);
            }
                break;
            case ATTRIBUTE_ID_USAGEDATA: {
                visitor.visitAttribute(this.d_usageData,
                                       ATTRIBUTE_INFO_ARRAY
                                           [ATTRIBUTE_INDEX_USAGEDATA]);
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
        // Source is visited before the usage data, the same order as in ManipulateAttributes.
        visitor.visitAttribute(this.d_source,
                               ATTRIBUTE_INFO_ARRAY
                                   [ATTRIBUTE_INDEX_SOURCE]);
        visitor.visitAttribute(this.d_usageData,
                               ATTRIBUTE_INFO_ARRAY
                                   [ATTRIBUTE_INDEX_USAGEDATA]);
        return 0;
    }

    // ACCESSORS

    public string source()
    {
        return this.d_source;
    }

    public System.Collections.ArrayList usageData()
    {
        // Returns the stored list itself, not a copy.
        return this.d_usageData;
    }

    // PRIVATE MANIPULATORS
    private void init()
    {
        // Source starts as an empty string rather than null.
        this.d_source = "";
        this.d_usageData = new System.Collections.ArrayList();
    }
}
}
