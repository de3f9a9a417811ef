/*
 * Defines an empty sequence type with no attributes, used for the three reserved alternatives of
 * Request and Response. Every lookup, access or manipulation of a single attribute throws,
 * whatever the id. The whole-object traversals return 0 without calling the visitor or
 * manipulator, so encoding or decoding one of these objects touches no data.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using System;
using System.Text;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apinisvc {
    internal sealed class Reserved 
    : IEncodableSequence {

    /// <summary>
    /// With zero attributes the metadata array is empty, and every attributeId, 0 included, is out
    /// of range.
    /// </summary>
    public const int NUM_ATTRIBUTES = 0;

    public readonly static AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[0];

    // Constructor
    public Reserved() {
        Init();
    }

    // IEncodable interface
    object IEncodable.CreateNewInstance() {
        return new Reserved();
    }

    void IEncodable.Reset() {
        Init();
    }

    // IEncodableSequence interface
    AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId) {
        // The switch has only a default case, so every id, including any that a caller believes
        // valid, throws ArgumentOutOfRangeException.
        switch (attributeId) {
        default:
            throw new System.ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
        }
    }

    int IEncodableSequence.AccessAttribute(
                                               AttributeVisitor visitor,
                                               int attributeId) {
        switch (attributeId) {
        default:
            throw new System.ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
        }

    }

    /// <summary>
    /// Nothing to visit: the method returns 0 without invoking the visitor.
    /// </summary>
    int IEncodableSequence.AccessAttributes(
                                                AttributeVisitor visitor) {

        return 0;
    }
    int IEncodableSequence.ManipulateAttribute(
                                               AttributeManipulator manipulator,
                                               int attributeId) {
        switch (attributeId) {
        default:
            throw new System.ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
        }

    }

    int IEncodableSequence.ManipulateAttributes(
                                                AttributeManipulator manipulator) {

        return 0;
    }

        /// <summary>
        /// Always yields "Reserved = {}".
        /// </summary>
        public override string ToString() {
            StringBuilder builder = new StringBuilder();
            builder.Append("Reserved = {");
            builder.Append("}");
            return builder.ToString();
        }

/// <summary>
/// Nothing to clear, so construction and Reset leave the object unchanged.
/// </summary>
private void Init() {
        }
}
}
