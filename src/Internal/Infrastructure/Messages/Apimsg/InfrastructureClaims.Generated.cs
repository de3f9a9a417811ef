/*
 * Holds a single list of Claim objects and exposes it to a codec through IEncodableSequence, where
 * attribute id 0 is the only one accepted and maps to the one entry of ATTRIBUTE_INFO_ARRAY.
 * Visitors read the list, manipulators receive it, and Reset rebuilds the same empty state the
 * constructor sets.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apimsg {

internal sealed class InfrastructureClaims : IEncodableSequence {
    public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
        new AttributeInfo(0, 0, "claims", false, new Claim(), Schema.Datatype.SEQUENCE)
    };

    public const int NUM_ATTRIBUTES = 1;

    private const int ATTRIBUTE_ID_CLAIMS = 0;

    private const int ATTRIBUTE_INDEX_CLAIMS = 0;


    public InfrastructureClaims() {
        Init();
    }

    public List<Claim> claims { get; set; }

    public override string ToString() {
        StringBuilder sb = new StringBuilder();
        sb.Append("InfrastructureClaims = {");
        // A null list, possible through the public setter, prints as empty brackets.
        string claimsNames = claims != null ? string.Join(", ", claims) : String.Empty;
        sb.Append("claims: [" + claimsNames + "]");
        sb.Append("}");
        return sb.ToString();
    }

    private void Init() {
        // A new list is assigned rather than the old one cleared, so Reset leaves any list
        // obtained earlier from claims untouched.
        claims = new List<Claim>();
    }

    object IEncodable.CreateNewInstance() {
        return new InfrastructureClaims();
    }

    void IEncodable.Reset() {
        Init();
    }

    AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)  {
        if (attributeId == 0) {
            return ATTRIBUTE_INFO_ARRAY[0];
        }
        // Every id other than 0 throws ArgumentOutOfRangeException.
        throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
    }

    int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId) {
        if (attributeId == 0) {
            visitor.visitAttribute(claims, ATTRIBUTE_INFO_ARRAY[0]);
        }
        else {
            throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
        }
        return 0;
    }

    int IEncodableSequence.AccessAttributes(AttributeVisitor visitor) {
        visitor.visitAttribute(claims, ATTRIBUTE_INFO_ARRAY[0]);
        return 0;
    }

    int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator, int attributeId) {
        if (attributeId == 0) {
            // Nothing is assigned back to claims, so only changes made inside the passed list take
            // effect.
            manipulator.manipulateAttribute(claims, ATTRIBUTE_INFO_ARRAY[0]);
        }
        else {
            throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
        }
        return 0;
    }

    int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator) {
        manipulator.manipulateAttribute(claims, ATTRIBUTE_INFO_ARRAY[0]);
        return 0;
    }
};
}
