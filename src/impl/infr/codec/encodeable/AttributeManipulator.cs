/*
 * Lets an encodeable type hand each attribute, with its AttributeInfo, to a manipulator that may
 * replace or change it. Overloads for plain and nullable numeric and bool values, string and
 * byte[] return the value to keep, so the caller must assign the result back, as
 * UnsubscriptionResult does for its handle. Overloads for Encodeable, ArrayList, IList<T>,
 * EncodeableArray and Datetime return nothing, so changes to those must be made inside the object
 * passed.
 */
using System.Collections;
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.impl.infr.codec.encodeable
{
    interface AttributeManipulator
    {
        bool? manipulateAttribute(bool? b, AttributeInfo ainfo);

        byte? manipulateAttribute(byte? b, AttributeInfo ainfo);

        short? manipulateAttribute(short? s, AttributeInfo ainfo);

        int? manipulateAttribute(int? i, AttributeInfo ainfo);

        long? manipulateAttribute(long? l, AttributeInfo ainfo);

        float? manipulateAttribute(float? f, AttributeInfo ainfo);

        double? manipulateAttribute(double? d, AttributeInfo ainfo);

        bool manipulateAttribute(bool b, AttributeInfo ainfo);

        byte manipulateAttribute(byte b, AttributeInfo ainfo);

        byte[] manipulateAttribute(
            byte[] ba,
            AttributeInfo ainfo);

        short manipulateAttribute(short s, AttributeInfo ainfo);

        int manipulateAttribute(int i, AttributeInfo ainfo);

        long manipulateAttribute(long l, AttributeInfo ainfo);

        float manipulateAttribute(float f, AttributeInfo ainfo);

        double manipulateAttribute(double d,AttributeInfo ainfo);

        string manipulateAttribute(
            string s,
            AttributeInfo ainfo);

        void manipulateAttribute(
            Encodeable encodableObject,
            AttributeInfo ainfo);

        void manipulateAttribute(
            ArrayList array,
            AttributeInfo ainfo);

        /// <summary>
        /// The generic overload covers typed lists, while the ArrayList overload covers untyped
        /// ones.
        /// </summary>
        void manipulateAttribute<T>(
           IList<T> array,
           AttributeInfo ainfo);

        void manipulateAttribute(
            EncodeableArray array,
            AttributeInfo ainfo);

        void manipulateAttribute(
            Datetime dateTime,
            AttributeInfo ainfo);
    }
}
