/*
 * Holds two optional 64-bit values, a subscription handle and an internal id, each null until set,
 * and exposes them through accessor methods and, for a codec, through IEncodableSequence with ids
 * 0 and 1. The constructor and Reset clear both to null through Init. Manipulation reassigns each
 * field from the manipulator's result, since a nullable long is a value type and cannot be changed
 * in place.
 */
using System;
using System.Text;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apimsg {
internal sealed class TraceSubscriptionRequest : IEncodableSequence {
    public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
        new AttributeInfo(0, 1, "subscriptionHandle", false),
        new AttributeInfo(1, 1, "internalId", false)
    };

    public const int NUM_ATTRIBUTES = 2;

    private const int ATTRIBUTE_ID_SUBSCRIPTIONHANDLE = 0;
    private const int ATTRIBUTE_ID_INTERNALID = 1;

    private const int ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE = 0;
    private const int ATTRIBUTE_INDEX_INTERNALID = 1;

    /// <summary>
    /// Null means not set; the fields are private and reached through the accessor pairs, ToString
    /// and the encodable methods.
    /// </summary>
    private long? d_subscriptionHandle;
    private long? d_internalId;

    public TraceSubscriptionRequest() {
        Init();
    }

    public override string ToString() {
        StringBuilder sb = new StringBuilder();
        sb.Append("TraceSubscriptionRequest = {");
        // A null value formats as an empty string, so an unset handle prints as
        // "subscriptionHandle: , ".
        sb.Append(string.Format("subscriptionHandle: {0}, ", d_subscriptionHandle));
        sb.Append(string.Format("internalId: {0}", d_internalId));
        sb.Append("}");
        return sb.ToString();
    }

    private void Init() {
        d_subscriptionHandle = null;
        d_internalId = null;
    }

    object IEncodable.CreateNewInstance() {
        return new TraceSubscriptionRequest();
    }

    void IEncodable.Reset() {
        Init();
    }

    /// <summary>
    /// Getter and setter are separate methods; the setter accepts null to clear the value.
    /// </summary>
    public  long? subscriptionHandle() {
        return d_subscriptionHandle;
    }

    public void SetSubscriptionHandle(long? subscriptionHandle) {
        this.d_subscriptionHandle = subscriptionHandle;
    }

    public  long? internalId() {
        return d_internalId;
    }

    public void SetInternalId(long? internalId) {
        this.d_internalId = internalId;
    }

    AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)  {
        switch (attributeId) {
            case 0: {
                return ATTRIBUTE_INFO_ARRAY[0];
            }
            case 1: {
                return ATTRIBUTE_INFO_ARRAY[1];
            }
        }
        // Ids other than 0 and 1 reach this throw.
        throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
    }

    int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId) {
        switch (attributeId) {
            case 0: {
                // The visitor gets a copy of the nullable value, so it can read but not change the
                // field.
                visitor.visitAttribute(d_subscriptionHandle, ATTRIBUTE_INFO_ARRAY[0]);
                break;
            }
            case 1: {
                visitor.visitAttribute(d_internalId, ATTRIBUTE_INFO_ARRAY[1]);
                break;
            }
            default: {
                throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
            }
        }

        return 0;
    }

    int IEncodableSequence.AccessAttributes(AttributeVisitor visitor) {
        visitor.visitAttribute(d_subscriptionHandle, ATTRIBUTE_INFO_ARRAY[0]);
        visitor.visitAttribute(d_internalId, ATTRIBUTE_INFO_ARRAY[1]);
        return 0;
    }

    int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator, int attributeId) {
        switch (attributeId) {
            case 0: {
                // The manipulator receives a copy of the value; storing its result is what updates
                // the field, and a null result clears it.
                d_subscriptionHandle = manipulator.manipulateAttribute(d_subscriptionHandle, ATTRIBUTE_INFO_ARRAY[0]);
                break;
            }
            case 1: {
                d_internalId = manipulator.manipulateAttribute(d_internalId, ATTRIBUTE_INFO_ARRAY[1]);
                break;
            }
            default: {
                throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
            }
        }
        return 0;
    }

    int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator) {
        d_subscriptionHandle = manipulator.manipulateAttribute(d_subscriptionHandle, ATTRIBUTE_INFO_ARRAY[0]);
        d_internalId = manipulator.manipulateAttribute(d_internalId, ATTRIBUTE_INFO_ARRAY[1]);
        return 0;
    }
};
}
