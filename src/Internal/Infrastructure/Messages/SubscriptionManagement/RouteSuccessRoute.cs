/*
 * Carries a single string router id as attribute 0 of a codec sequence, and RouteSuccess nests it
 * as its route. The string starts, and resets, as empty rather than null. Each manipulate path
 * writes the manipulator's return value back into the field, so updates arrive through that
 * result. Reads by id and in bulk both hand the current string to the visitor.
 */
using System;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
internal sealed class RouteSuccessRoute : Codec.Encodable.IEncodableSequence
{
    private string d_routerId;

    public const int NUM_ATTRIBUTES = 1;
    public static readonly Codec.Encodable.AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new Codec.Encodable.AttributeInfo[] {
        new Codec.Encodable.AttributeInfo(ATTRIBUTE_ID_ROUTERID, 4, "routerId", false) // ATTRIBUTE_INDEX_ROUTERID
    };

    private const int ATTRIBUTE_INDEX_ROUTERID = 0;
    private const int ATTRIBUTE_ID_ROUTERID = 0;
    public const string CLASS_NAME = "RouteSuccessRoute";

    public RouteSuccessRoute()
    {
        init();
    }

    public object CreateNewInstance()
    {
        return new RouteSuccessRoute();
    }

    public void Reset()
    {
        init();
    }

    private void init()
    {
        // Empty, not null, so ToString prints " [] " before any value is set.
        d_routerId = "";
    }

    public Codec.Encodable.AttributeInfo LookupAttributeInfo(int id) 
    {
        switch (id) {
        case ATTRIBUTE_ID_ROUTERID:
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ROUTERID];
        default:
            return null;
        }
    }

    public int ManipulateAttributes(Codec.Encodable.AttributeManipulator manip)
    {
        // Strings are immutable, so a new value reaches the field only through this assignment;
        // without it the old id would stay in place.
        d_routerId = manip.manipulateAttribute(d_routerId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ROUTERID]);
        return 0;
    }

    public int ManipulateAttribute(Codec.Encodable.AttributeManipulator manip, int attributeId)
    {
        switch (attributeId) {
        case ATTRIBUTE_ID_ROUTERID:
            d_routerId = manip.manipulateAttribute(d_routerId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ROUTERID]);
            break;
        default:
            throw new ArgumentException("Invalid attributeid: " + attributeId);  
        }
        return 0;
    }

    public int AccessAttribute(Codec.Encodable.AttributeVisitor visitor, int attributeId)
    {
        switch (attributeId) {
        case ATTRIBUTE_ID_ROUTERID:
            visitor.visitAttribute(d_routerId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ROUTERID]); 
            break;
        default:
            throw new ArgumentException("Invalid attributeid: " + attributeId);  
        }
        return 0;
    }

    public int AccessAttributes(Codec.Encodable.AttributeVisitor visitor)
    {
        visitor.visitAttribute(d_routerId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ROUTERID]);
        return 0;
    }

    public override string ToString()
    {
        // An id of "r1" prints as " [r1] ". A null set through setRouterId prints as " [] "
        // because string concatenation treats null as empty.
        return " ["  + d_routerId + "] ";
    }

    public void setRouterId(string value)
    {
        d_routerId = value;
    }

    public string routerId()
    {
        return d_routerId;
    }
}
}
