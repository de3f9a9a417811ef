/*
 * An encodeable holding one selected alternative, chosen by ID through makeSelection and read or
 * changed through the attribute visitor or manipulator.
 */
namespace Talrotrolp.Bravelor.impl.infr.codec.encodeable
{
    interface EncodeableChoice : Encodeable
    {
        AttributeInfo lookupSelectionInfo(int selectionId);

        int selectionId();

        int makeSelection(int selectionId);

        int accessSelection(AttributeVisitor visitor);

        int manipulateSelection(AttributeManipulator manipulator);
    }
}
