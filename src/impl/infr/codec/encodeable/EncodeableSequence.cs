/*
 * An encodeable with a fixed set of attributes addressed by integer ID. In UnsubscriptionResult
 * and GenerateTokenRequest, LookupAttributeInfo returns null for an unknown ID, while
 * AccessAttribute and ManipulateAttribute throw ArgumentException for it.
 */
namespace Talrotrolp.Bravelor.impl.infr.codec.encodeable
{
    interface EncodeableSequence : Encodeable
    {
        AttributeInfo LookupAttributeInfo(int attributeId);

        int AccessAttribute(
            AttributeVisitor visitor,
            int attributeId
        );

        int AccessAttributes(AttributeVisitor visitor);

        int ManipulateAttribute(
            AttributeManipulator manipulator,
            int attributeId
        );

        int ManipulateAttributes(
            AttributeManipulator manipulator
        );
    }
}
