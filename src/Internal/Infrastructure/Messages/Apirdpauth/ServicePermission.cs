/*
 * Holds a permission record of three integers and two flags, exposed to the codec as attribute IDs
 * 0 to 4 in the order catalogId, permissionId, serviceCode, canConsume, canPublish. Lookups,
 * single-field reads and single-field writes each dispatch by ID through a switch into
 * ATTRIBUTE_INFO_ARRAY. The plural methods walk all five fields in that fixed order. Values live
 * in public auto-properties, so callers and the codec read and write the same storage.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using System;
using System.Text;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apirdpauth {

/// <summary>
/// Explicit interface implementation keeps the codec methods off the public surface; they are
/// called through an IEncodableSequence or IEncodable reference.
/// </summary>
internal sealed class ServicePermission : IEncodableSequence, IEncodable
{
    public ServicePermission() {
        Init();
    }

    /// <summary>
    /// Returns a new zeroed instance, independent of this one's values.
    /// </summary>
    Object IEncodable.CreateNewInstance() {
        return new ServicePermission();
    }

    /// <summary>
    /// Reset goes through Init, putting all five properties back to 0 and false after a previous
    /// use.
    /// </summary>
    void IEncodable.Reset() {
        Init();
    }

    /// <summary>
    /// Must equal the number of entries in ATTRIBUTE_INFO_ARRAY and the number of cases in each
    /// switch.
    /// </summary>
    public const int NUM_ATTRIBUTES = 5;

    /// <summary>
    /// IDs and indexes coincide, so each switch reads ATTRIBUTE_INFO_ARRAY at the ID's own
    /// position; reordering the array requires changing the INDEX constants to match.
    /// </summary>
    const int ATTRIBUTE_ID_CATALOGID = 0;
    const int ATTRIBUTE_INDEX_CATALOGID = 0;
    const int ATTRIBUTE_ID_PERMISSIONID = 1;
    const int ATTRIBUTE_INDEX_PERMISSIONID = 1;
    const int ATTRIBUTE_ID_SERVICECODE = 2;
    const int ATTRIBUTE_INDEX_SERVICECODE = 2;
    const int ATTRIBUTE_ID_CANCONSUME = 3;
    const int ATTRIBUTE_INDEX_CANCONSUME = 3;
    const int ATTRIBUTE_ID_CANPUBLISH = 4;
    const int ATTRIBUTE_INDEX_CANPUBLISH = 4;

    /// <summary>
    /// Entries are in ID order and every lookup depends on that order; the names are the same
    /// labels ToString prints.
    /// </summary>
    public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
        new AttributeInfo(ATTRIBUTE_ID_CATALOGID, 1, "catalogId", false),
        new AttributeInfo(ATTRIBUTE_ID_PERMISSIONID, 1, "permissionId", false),
        new AttributeInfo(ATTRIBUTE_ID_SERVICECODE, 1, "serviceCode", false),
        new AttributeInfo(ATTRIBUTE_ID_CANCONSUME, 1, "canConsume", false),
        new AttributeInfo(ATTRIBUTE_ID_CANPUBLISH, 1, "canPublish", false)
    };

    /// <summary>
    /// Plain auto-properties with no validation; any Int32 value, negatives included, is stored and
    /// passed to the codec as is.
    /// </summary>
    public Int32   catalogId {get; set;}
    public Int32   permissionId {get; set;}
    public Int32   serviceCode {get; set;}
    public Boolean canConsume {get; set;}
    public Boolean canPublish {get; set;}

    /// <summary>
    /// Returns metadata only; an ID outside 0 to 4 skips every case and throws
    /// ArgumentOutOfRangeException with the ID in its message.
    /// </summary>
    AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId) {
        switch (attributeId) {
        case ATTRIBUTE_ID_CATALOGID:
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATALOGID];
        case ATTRIBUTE_ID_PERMISSIONID:
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONID];
        case ATTRIBUTE_ID_SERVICECODE:
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICECODE];
        case ATTRIBUTE_ID_CANCONSUME:
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CANCONSUME];
        case ATTRIBUTE_ID_CANPUBLISH:
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CANPUBLISH];
        }
        throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
    }

    /// <summary>
    /// Passes the current value of one property to the visitor; each case ends in break so exactly
    /// one field is visited, and success always returns 0.
    /// </summary>
    int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId) {
        switch (attributeId) {
        case ATTRIBUTE_ID_CATALOGID:
            visitor.visitAttribute(
                        this.catalogId,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATALOGID]);
            break;
        case ATTRIBUTE_ID_PERMISSIONID:
            visitor.visitAttribute(
                        this.permissionId,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONID]);
            break;
        case ATTRIBUTE_ID_SERVICECODE:
            visitor.visitAttribute(
                        this.serviceCode,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICECODE]);
            break;
        case ATTRIBUTE_ID_CANCONSUME:
            visitor.visitAttribute(
                        this.canConsume,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CANCONSUME]);
            break;
        case ATTRIBUTE_ID_CANPUBLISH:
            visitor.visitAttribute(
                        this.canPublish,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CANPUBLISH]);
            break;
        default:
            throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
        }
        return 0;
    }

    /// <summary>
    /// Visits the five properties in ID order 0 to 4 and always returns 0.
    /// </summary>
    int IEncodableSequence.AccessAttributes(AttributeVisitor visitor) {
        visitor.visitAttribute(
                    this.catalogId,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATALOGID]);
        visitor.visitAttribute(
                    this.permissionId,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONID]);
        visitor.visitAttribute(
                    this.serviceCode,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICECODE]);
        visitor.visitAttribute(
                    this.canConsume,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CANCONSUME]);
        visitor.visitAttribute(
                    this.canPublish,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CANPUBLISH]);
        return 0;
    }

    /// <summary>
    /// Reads the property, lets the manipulator produce a value and assigns it back cast to Int32
    /// or Boolean; an unknown ID throws before any property changes.
    /// </summary>
    int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator,
                                   int                  attributeId) {
        switch (attributeId) {
        case ATTRIBUTE_ID_CATALOGID:
            this.catalogId =
                            (System.Int32)manipulator.manipulateAttribute(
                                this.catalogId,
                                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATALOGID]);
            break;
        case ATTRIBUTE_ID_PERMISSIONID:
            this.permissionId =
                            (System.Int32)manipulator.manipulateAttribute(
                                this.permissionId,
                                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONID]);
            break;
        case ATTRIBUTE_ID_SERVICECODE:
            this.serviceCode =
                            (System.Int32)manipulator.manipulateAttribute(
                                this.serviceCode,
                                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICECODE]);
            break;
        case ATTRIBUTE_ID_CANCONSUME:
            this.canConsume =
                            (System.Boolean)manipulator.manipulateAttribute(
                                this.canConsume,
                                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CANCONSUME]);
            break;
        case ATTRIBUTE_ID_CANPUBLISH:
            this.canPublish =
                            (System.Boolean)manipulator.manipulateAttribute(
                                this.canPublish,
                                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CANPUBLISH]);
            break;
        default:
            throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
        }
        return 0;
    }

    /// <summary>
    /// Replaces all five properties in order; if one manipulation throws, the earlier properties
    /// keep their new values and the later ones their old values.
    /// </summary>
    int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator) {
        this.catalogId =
                        (System.Int32)manipulator.manipulateAttribute(
                            this.catalogId,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATALOGID]);
        this.permissionId =
                        (System.Int32)manipulator.manipulateAttribute(
                            this.permissionId,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONID]);
        this.serviceCode =
                        (System.Int32)manipulator.manipulateAttribute(
                            this.serviceCode,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICECODE]);
        this.canConsume =
                        (System.Boolean)manipulator.manipulateAttribute(
                            this.canConsume,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CANCONSUME]);
        this.canPublish =
                        (System.Boolean)manipulator.manipulateAttribute(
                            this.canPublish,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CANPUBLISH]);
        return 0;
    }

    /// <summary>
    /// Booleans format as True or False, so a permission with catalogId 7 and canConsume set prints
    /// ServicePermission = {catalogId: 7, permissionId: 0, serviceCode: 0, canConsume: True,
    /// canPublish: False}.
    /// </summary>
    public override String ToString() {
        StringBuilder builder = new StringBuilder();
        builder.Append("ServicePermission = {");
        builder.Append(String.Format("catalogId: {0}, ", this.catalogId));
        builder.Append(String.Format("permissionId: {0}, ", this.permissionId));
        builder.Append(String.Format("serviceCode: {0}, ", this.serviceCode));
        builder.Append(String.Format("canConsume: {0}, ", this.canConsume));
        builder.Append(String.Format("canPublish: {0}", this.canPublish));
        builder.Append("}");
        return builder.ToString();
    }

    
    // PRIVATE METHODS

    private void Init() {
        // These equal the language defaults for Int32 and Boolean, but setting them here is what
        // lets Reset clear values left from an earlier use.
        this.catalogId = 0;
        this.permissionId = 0;
        this.serviceCode = 0;
        this.canConsume = false;
        this.canPublish = false;
    }
}

} 
