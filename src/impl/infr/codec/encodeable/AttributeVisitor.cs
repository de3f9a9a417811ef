/*
 * Reads each attribute with its AttributeInfo without returning a replacement, with one overload
 * per attribute type, plain and nullable. Every overload returns an int, but UnsubscriptionResult
 * and GenerateTokenRequest discard it and return 0 themselves. There is no EncodeableArray
 * overload, unlike in AttributeManipulator, so passing such an array binds to the Encodeable
 * overload, since EncodeableArray extends Encodeable.
 */
using System.Collections;
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.impl.infr.codec.encodeable
{
    interface AttributeVisitor
    {
        int visitAttribute(bool? b, AttributeInfo ainfo);

        int visitAttribute(byte? b, AttributeInfo ainfo);

        int visitAttribute(short? s, AttributeInfo ainfo);

        int visitAttribute(int? i, AttributeInfo ainfo);

        int visitAttribute(long? l, AttributeInfo ainfo);

        int visitAttribute(float? f, AttributeInfo ainfo);

        int visitAttribute(double? d, AttributeInfo ainfo);

        int visitAttribute(bool b, AttributeInfo ainfo);

        int visitAttribute(byte b, AttributeInfo ainfo);

        int visitAttribute(
            byte[] ba,
            AttributeInfo ainfo);


        int visitAttribute(short s, AttributeInfo ainfo);

        int visitAttribute(int i, AttributeInfo ainfo);

        int visitAttribute(long l, AttributeInfo ainfo);

        int visitAttribute(float f, AttributeInfo ainfo);

        int visitAttribute(double d, AttributeInfo ainfo);

        int visitAttribute(
            string s,
            AttributeInfo ainfo);

        int visitAttribute(
            Encodeable encodableObject,
            AttributeInfo ainfo);

        /// <summary>
        /// ArrayList covers untyped lists; the generic overload below covers typed ones.
        /// </summary>
        int visitAttribute(ArrayList array, AttributeInfo ainfo);

        int visitAttribute<T>(IList<T> array, AttributeInfo ainfo);

        int visitAttribute(Datetime dateTime, AttributeInfo ainfo);
    }
}
