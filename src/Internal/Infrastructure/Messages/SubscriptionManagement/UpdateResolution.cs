/*
 * Pairs a list of 64-bit stream handles (id 0) with an optional TopicRouting (id 1, named
 * "resolveSuccess" in its attribute info). The handle list is present from init onward and is
 * passed in place to the manipulator. The TopicRouting starts null and is replaced by a fresh
 * instance each time the manipulator reaches it, whether in bulk or by id. Visitors receive the
 * current objects as they are, so the routing may arrive as null.
 */
using System;
using System.Collections.Generic;
using Schema = Talrotrolp.Bravelor.Schema;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
internal sealed class UpdateResolution : Codec.Encodable.IEncodableSequence
{
    private List<long> d_streamHandleList;
    /// <summary>
    /// Null after construction and Reset; it becomes non-null only through setNewResolution or a
    /// manipulate call.
    /// </summary>
    private TopicRouting d_newResolution;

    public const int NUM_ATTRIBUTES = 2;
    /// <summary>
    /// The second entry's name, "resolveSuccess", is the attribute name given to the codec, not the
    /// accessor name newResolution.
    /// </summary>
    public static readonly Codec.Encodable.AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new Codec.Encodable.AttributeInfo[] {
        new Codec.Encodable.AttributeInfo(ATTRIBUTE_ID_STREAMHANDLELIST, 1, "streamHandleList", false, 
            0L, Schema.Datatype.INT64), // ATTRIBUTE_INDEX_STREAMHANDLELIST
        new Codec.Encodable.AttributeInfo(ATTRIBUTE_ID_NEWRESOLUTION, 0, "resolveSuccess", false) // ATTRIBUTE_INDEX_NEWRESOLUTION
    };

    private const int ATTRIBUTE_INDEX_STREAMHANDLELIST = 0;
    private const int ATTRIBUTE_INDEX_NEWRESOLUTION = 1;
    private const int ATTRIBUTE_ID_STREAMHANDLELIST = 0;
    private const int ATTRIBUTE_ID_NEWRESOLUTION = 1;
    public const string CLASS_NAME = "UpdateResolution";

    public UpdateResolution()
    {
        init();
    }

    public object CreateNewInstance()
    {
        return new UpdateResolution();
    }

    public void Reset()
    {
        init();
    }

    private void init()
    {
        // Reset swaps in a new list, so lists handed out earlier keep their contents.
        d_streamHandleList = new List<long>();
        d_newResolution = null;
    }

    public Codec.Encodable.AttributeInfo LookupAttributeInfo(int id) 
    {
        switch (id) {
        case ATTRIBUTE_ID_STREAMHANDLELIST:
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STREAMHANDLELIST];
        case ATTRIBUTE_ID_NEWRESOLUTION:
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NEWRESOLUTION];
        default:
            return null;
        }
    }

    public int ManipulateAttributes(Codec.Encodable.AttributeManipulator manip)
    {
       manip.manipulateAttribute(d_streamHandleList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STREAMHANDLELIST]);
        // Runs even when no routing was present, so after this method the field is never null and
        // any earlier value is gone. In this bulk form the handle list is handled first.
        d_newResolution = new TopicRouting();
        manip.manipulateAttribute(d_newResolution, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NEWRESOLUTION]);
        return 0;
    }

    public int ManipulateAttribute(Codec.Encodable.AttributeManipulator manip, int attributeId)
    {
        switch (attributeId) {
        case ATTRIBUTE_ID_STREAMHANDLELIST:
           manip.manipulateAttribute(d_streamHandleList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STREAMHANDLELIST]);
            break;
        case ATTRIBUTE_ID_NEWRESOLUTION:
            d_newResolution = new TopicRouting();
            manip.manipulateAttribute(d_newResolution, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NEWRESOLUTION]);
            break;
        default:
            throw new ArgumentException("Invalid attributeid: " + attributeId);  
        }
        return 0;
    }

    public int AccessAttribute(Codec.Encodable.AttributeVisitor visitor, int attributeId)
    {
        switch (attributeId) {
        case ATTRIBUTE_ID_STREAMHANDLELIST:
           visitor.visitAttribute(d_streamHandleList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STREAMHANDLELIST]); 
            break;
        case ATTRIBUTE_ID_NEWRESOLUTION:
           // May pass null when no routing has been set or manipulated.
           visitor.visitAttribute(d_newResolution, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NEWRESOLUTION]); 
            break;
        default:
            throw new ArgumentException("Invalid attributeid: " + attributeId);  
        }
        return 0;
    }

    public int AccessAttributes(Codec.Encodable.AttributeVisitor visitor)
    {
        visitor.visitAttribute(d_streamHandleList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STREAMHANDLELIST]);
        visitor.visitAttribute(d_newResolution, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NEWRESOLUTION]);
        return 0;
    }

    public void setStreamHandleList(List<long> value)
    {
        d_streamHandleList = value;
    }

    public List<long> streamHandleList()
    {
        return d_streamHandleList;
    }

    /// <summary>
    /// Stores the reference. The next ManipulateAttributes call, or a ManipulateAttribute call with
    /// id 1, replaces it with a new TopicRouting.
    /// </summary>
    public void setNewResolution(TopicRouting value)
    {
        d_newResolution = value;
    }

    public TopicRouting newResolution()
    {
        return d_newResolution;
    }
}
}
