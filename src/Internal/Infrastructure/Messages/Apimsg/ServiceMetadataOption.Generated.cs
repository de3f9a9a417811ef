/*
 * Carries three strings and a list of Property entries and exposes them to a codec through
 * IEncodableSequence, where ids 0 to 3 pick the same positions in ATTRIBUTE_INFO_ARRAY. The
 * constructor and Reset both run Init, so a new or reset instance holds empty strings and an empty
 * list. The bulk methods visit or manipulate all four attributes in array order, and the
 * single-attribute methods switch on the id and throw ArgumentOutOfRangeException for anything
 * outside 0 to 3.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apisvsch;
using Talrotrolp.Bravelor.Internal.Infrastructure;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apimsg {

internal sealed class ServiceMetadataOption : IEncodableSequence {
    /// <summary>
    /// Entry order matters: the switches below index this array with literal ids, so inserting an
    /// entry would make every later id point at the wrong metadata.
    /// </summary>
    public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
        new AttributeInfo(0, 4, "serviceName", false),
        new AttributeInfo(1, 4, "operationName", false),
        new AttributeInfo(2, 4, "rdpSchemaVersion", false),
        new AttributeInfo(3, 0, "metadataEntry", false, new Property(), Schema.Datatype.SEQUENCE)
    };

    public const int NUM_ATTRIBUTES = 4;

    private const int ATTRIBUTE_ID_SERVICENAME = 0;
    private const int ATTRIBUTE_ID_OPERATIONNAME = 1;
    private const int ATTRIBUTE_ID_RDPSCHEMAVERSION = 2;
    private const int ATTRIBUTE_ID_METADATAENTRY = 3;

    private const int ATTRIBUTE_INDEX_SERVICENAME = 0;
    private const int ATTRIBUTE_INDEX_OPERATIONNAME = 1;
    private const int ATTRIBUTE_INDEX_RDPSCHEMAVERSION = 2;
    private const int ATTRIBUTE_INDEX_METADATAENTRY = 3;

    public ServiceMetadataOption() {
        Init();
    }

    public string serviceName { get; set; }

    public string operationName { get; set; }

    public string rdpSchemaVersion { get; set; }

    public List<Property> metadataEntry { get; set; }

    public override string ToString() {
        StringBuilder sb = new StringBuilder();
        sb.Append("ServiceMetadataOption = {");
        sb.Append("serviceName: " + serviceName + ", ");
        sb.Append("operationName: " + operationName + ", ");
        sb.Append("rdpSchemaVersion: " + rdpSchemaVersion + ", ");
        // metadataEntry may be set to null through its setter and then prints as empty brackets,
        // while a null string field prints as nothing after its label.
        string metadataEntryNames = metadataEntry != null ? string.Join(", ", metadataEntry) : String.Empty;
        sb.Append("metadataEntry: [" + metadataEntryNames + "]");
        sb.Append("}");
        return sb.ToString();
    }

    private void Init() {
        // Strings start as empty rather than null, so ToString and visitors see "" until a value
        // is set.
        serviceName = string.Empty;
        operationName = string.Empty;
        rdpSchemaVersion = string.Empty;
        // Assigning a new list means Reset does not clear a list a caller obtained earlier.
        metadataEntry = new List<Property>();
    }

    object IEncodable.CreateNewInstance() {
        return new ServiceMetadataOption();
    }

    void IEncodable.Reset() {
        Init();
    }

    AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)  {
        switch (attributeId) {
            case 0: {
                return ATTRIBUTE_INFO_ARRAY[0];
            }
            case 1: {
                return ATTRIBUTE_INFO_ARRAY[1];
            }
            case 2: {
                return ATTRIBUTE_INFO_ARRAY[2];
            }
            case 3: {
                return ATTRIBUTE_INFO_ARRAY[3];
            }
        }
        // Ids outside 0 to 3 fall through the switch to this throw.
        throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
    }

    int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId) {
        switch (attributeId) {
            case 0: {
                // Each case hands the current field value and its matching metadata to the
                // visitor, which gets the value only and so cannot assign a new value to the
                // field.
                visitor.visitAttribute(serviceName, ATTRIBUTE_INFO_ARRAY[0]);
                break;
            }
            case 1: {
                visitor.visitAttribute(operationName, ATTRIBUTE_INFO_ARRAY[1]);
                break;
            }
            case 2: {
                visitor.visitAttribute(rdpSchemaVersion, ATTRIBUTE_INFO_ARRAY[2]);
                break;
            }
            case 3: {
                visitor.visitAttribute(metadataEntry, ATTRIBUTE_INFO_ARRAY[3]);
                break;
            }
            default: {
                throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
            }
        }

        return 0;
    }

    int IEncodableSequence.AccessAttributes(AttributeVisitor visitor) {
        visitor.visitAttribute(serviceName, ATTRIBUTE_INFO_ARRAY[0]);
        visitor.visitAttribute(operationName, ATTRIBUTE_INFO_ARRAY[1]);
        visitor.visitAttribute(rdpSchemaVersion, ATTRIBUTE_INFO_ARRAY[2]);
        visitor.visitAttribute(metadataEntry, ATTRIBUTE_INFO_ARRAY[3]);
        return 0;
    }

    int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator, int attributeId) {
        switch (attributeId) {
            case 0: {
                // Strings are immutable, so the manipulator's result is stored back; whatever it
                // returns, null included, replaces the field.
                serviceName = manipulator.manipulateAttribute(serviceName, ATTRIBUTE_INFO_ARRAY[0]);
                break;
            }
            case 1: {
                operationName = manipulator.manipulateAttribute(operationName, ATTRIBUTE_INFO_ARRAY[1]);
                break;
            }
            case 2: {
                rdpSchemaVersion = manipulator.manipulateAttribute(rdpSchemaVersion, ATTRIBUTE_INFO_ARRAY[2]);
                break;
            }
            case 3: {
                // The list is not reassigned, so only changes made inside the existing list object
                // take effect.
                manipulator.manipulateAttribute(metadataEntry, ATTRIBUTE_INFO_ARRAY[3]);
                break;
            }
            default: {
                throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
            }
        }
        return 0;
    }

    int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator) {
        // Same order as AccessAttributes: serviceName, operationName, rdpSchemaVersion, then
        // metadataEntry.
        serviceName = manipulator.manipulateAttribute(serviceName, ATTRIBUTE_INFO_ARRAY[0]);
        operationName = manipulator.manipulateAttribute(operationName, ATTRIBUTE_INFO_ARRAY[1]);
        rdpSchemaVersion = manipulator.manipulateAttribute(rdpSchemaVersion, ATTRIBUTE_INFO_ARRAY[2]);
        manipulator.manipulateAttribute(metadataEntry, ATTRIBUTE_INFO_ARRAY[3]);
        return 0;
    }
};
}
