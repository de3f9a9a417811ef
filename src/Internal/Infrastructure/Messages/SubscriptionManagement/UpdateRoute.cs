/*
 * Pairs a list of 64-bit stream ids (id 0) with an optional RouteSuccess (id 1, named
 * "routeResult" in its attribute info). It follows the same pattern as UpdateResolution. The id
 * list exists from init onward and is handed over in place, while the RouteSuccess is null until
 * set and is rebuilt every time the manipulator reaches it. The bulk methods go through the
 * attributes in id order, ids first.
 */
using System;
using System.Collections.Generic;
using Schema = Talrotrolp.Bravelor.Schema;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
internal sealed class UpdateRoute : Codec.Encodable.IEncodableSequence
{
    private List<long> d_streamIdList;
    /// <summary>
    /// Null after construction and Reset, so visitors can receive it as null.
    /// </summary>
    private RouteSuccess d_newRoute;

    public const int NUM_ATTRIBUTES = 2;
    /// <summary>
    /// Both entries live in a static array shared by all UpdateRoute objects. Their order must
    /// match the index constants below: 0 for the id list and 1 for the route.
    /// </summary>
    public static readonly Codec.Encodable.AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new Codec.Encodable.AttributeInfo[] {
        new Codec.Encodable.AttributeInfo(ATTRIBUTE_ID_STREAMIDLIST, 1, "streamIdList", false, 
            0L, Schema.Datatype.INT64), // ATTRIBUTE_INDEX_STREAMIDLIST
        new Codec.Encodable.AttributeInfo(ATTRIBUTE_ID_NEWROUTE, 0, "routeResult", false) // ATTRIBUTE_INDEX_NEWROUTE
    };

    private const int ATTRIBUTE_INDEX_STREAMIDLIST = 0;
    private const int ATTRIBUTE_INDEX_NEWROUTE = 1;
    private const int ATTRIBUTE_ID_STREAMIDLIST = 0;
    private const int ATTRIBUTE_ID_NEWROUTE = 1;
    public const string CLASS_NAME = "UpdateRoute";

    public UpdateRoute()
    {
        init();
    }

    public object CreateNewInstance()
    {
        return new UpdateRoute();
    }

    public void Reset()
    {
        init();
    }

    private void init()
    {
        // A new list each time, so one obtained from streamIdList before Reset is left as it was.
        d_streamIdList = new List<long>();
        d_newRoute = null;
    }

    public Codec.Encodable.AttributeInfo LookupAttributeInfo(int id) 
    {
        switch (id) {
        case ATTRIBUTE_ID_STREAMIDLIST:
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STREAMIDLIST];
        case ATTRIBUTE_ID_NEWROUTE:
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NEWROUTE];
        default:
            return null;
        }
    }

    public int ManipulateAttributes(Codec.Encodable.AttributeManipulator manip)
    {
       manip.manipulateAttribute(d_streamIdList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STREAMIDLIST]);
        // A new RouteSuccess is created first, as in ManipulateAttribute.
        d_newRoute = new RouteSuccess();
        // The new RouteSuccess itself holds a null route until the manipulator fills it.
        manip.manipulateAttribute(d_newRoute, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NEWROUTE]);
        return 0;
    }

    public int ManipulateAttribute(Codec.Encodable.AttributeManipulator manip, int attributeId)
    {
        switch (attributeId) {
        case ATTRIBUTE_ID_STREAMIDLIST:
           manip.manipulateAttribute(d_streamIdList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STREAMIDLIST]);
            break;
        case ATTRIBUTE_ID_NEWROUTE:
            d_newRoute = new RouteSuccess();
            manip.manipulateAttribute(d_newRoute, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NEWROUTE]);
            break;
        default:
            // Ids other than 0 and 1 land here; LookupAttributeInfo returns null for them instead
            // of throwing.
            throw new ArgumentException("Invalid attributeid: " + attributeId);  
        }
        return 0;
    }

    public int AccessAttribute(Codec.Encodable.AttributeVisitor visitor, int attributeId)
    {
        switch (attributeId) {
        case ATTRIBUTE_ID_STREAMIDLIST:
           visitor.visitAttribute(d_streamIdList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STREAMIDLIST]); 
            break;
        case ATTRIBUTE_ID_NEWROUTE:
           visitor.visitAttribute(d_newRoute, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NEWROUTE]); 
            break;
        default:
            throw new ArgumentException("Invalid attributeid: " + attributeId);  
        }
        return 0;
    }

    public int AccessAttributes(Codec.Encodable.AttributeVisitor visitor)
    {
        visitor.visitAttribute(d_streamIdList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STREAMIDLIST]);
        visitor.visitAttribute(d_newRoute, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NEWROUTE]);
        return 0;
    }

    public void setStreamIdList(List<long> value)
    {
        d_streamIdList = value;
    }

    public List<long> streamIdList()
    {
        return d_streamIdList;
    }

    /// <summary>
    /// Replaces the route by reference. A later manipulate call for id 1 discards it for a new
    /// RouteSuccess.
    /// </summary>
    public void setNewRoute(RouteSuccess value)
    {
        d_newRoute = value;
    }

    public RouteSuccess newRoute()
    {
        return d_newRoute;
    }
}
}
