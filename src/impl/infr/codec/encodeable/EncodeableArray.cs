/*
 * An encodeable list whose elements an ObjectAttributeVisitor reads one at a time or all at once,
 * which an ObjectAttributeManipulator extends, and which is exposed as an ArrayList.
 */
using System.Collections;

namespace Talrotrolp.Bravelor.impl.infr.codec.encodeable
{
    interface EncodeableArray : Encodeable
    {
        int numArrayElements();

        int accessArrayElement(ObjectAttributeVisitor visitor, int i);

        int accessArrayElements(ObjectAttributeVisitor visitor);

        int appendArrayElement(ObjectAttributeManipulator manipulator);

        ArrayList getArrayList();
    }
}
