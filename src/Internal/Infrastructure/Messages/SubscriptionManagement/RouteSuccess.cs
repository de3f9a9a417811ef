/*
 * Holds one optional nested RouteSuccessRoute and exposes it to the codec as a single attribute
 * with id 0. Codec code reaches the field either all at once through ManipulateAttributes and
 * AccessAttributes, or by id. The by-id manipulate path installs a fresh RouteSuccessRoute before
 * handing it over. The constructor and Reset both leave the route null, which ToString prints as
 * "null ".
 */
using System;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
internal sealed class RouteSuccess : Codec.Encodable.IEncodableSequence
{
    /// <summary>
    /// Stays null after construction and Reset, so visitor calls can receive null for this
    /// attribute.
    /// </summary>
    private RouteSuccessRoute d_route;

    public const int NUM_ATTRIBUTES = 1;
    /// <summary>
    /// Static and shared by every instance. It can name ATTRIBUTE_ID_ROUTE before that constant is
    /// declared because const values are fixed at compile time.
    /// </summary>
    public static readonly Codec.Encodable.AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new Codec.Encodable.AttributeInfo[] {
        new Codec.Encodable.AttributeInfo(ATTRIBUTE_ID_ROUTE, 0, "route", false) // ATTRIBUTE_INDEX_ROUTE
    };

    private const int ATTRIBUTE_INDEX_ROUTE = 0;
    private const int ATTRIBUTE_ID_ROUTE = 0;
    public const string CLASS_NAME = "RouteSuccess";

    public RouteSuccess()
    {
        init();
    }

    public object CreateNewInstance()
    {
        return new RouteSuccess();
    }

    public void Reset()
    {
        init();
    }

    private void init()
    {
        d_route = null;
    }

    public Codec.Encodable.AttributeInfo LookupAttributeInfo(int id) 
    {
        switch (id) {
        case ATTRIBUTE_ID_ROUTE:
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ROUTE];
        default:
            // Unknown ids yield null here, whereas ManipulateAttribute and AccessAttribute throw
            // ArgumentException for the same ids.
            return null;
        }
    }

    public int ManipulateAttributes(Codec.Encodable.AttributeManipulator manip)
    {
        manip.manipulateAttribute(d_route, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ROUTE]);
        return 0;
    }

    public int ManipulateAttribute(Codec.Encodable.AttributeManipulator manip, int attributeId)
    {
        switch (attributeId) {
        case ATTRIBUTE_ID_ROUTE:
            // Any route set earlier is discarded, and the new one starts with an empty routerId.
            d_route = new RouteSuccessRoute();
            manip.manipulateAttribute(d_route, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ROUTE]);
            break;
        default:
            throw new ArgumentException("Invalid attributeid: " + attributeId);  
        }
        return 0;
    }

    public int AccessAttribute(Codec.Encodable.AttributeVisitor visitor, int attributeId)
    {
        switch (attributeId) {
        case ATTRIBUTE_ID_ROUTE:
            visitor.visitAttribute(d_route, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ROUTE]); 
            break;
        default:
            throw new ArgumentException("Invalid attributeid: " + attributeId);  
        }
        return 0;
    }

    public int AccessAttributes(Codec.Encodable.AttributeVisitor visitor)
    {
        visitor.visitAttribute(d_route, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ROUTE]);
        return 0;
    }

    public override string ToString()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        // With routerId "r1" this gives "RouteSuccess = ' [r1] ' ", and with no route it gives
        // "RouteSuccess = 'null ' ".
        builder.Append("RouteSuccess = '" + (null == d_route ? "null " : d_route.ToString()) + "' ");
        return builder.ToString();
    }

    public void setRoute(RouteSuccessRoute value)
    {
        d_route = value;
    }

    public RouteSuccessRoute route()
    {
        return d_route;
    }
}
}
