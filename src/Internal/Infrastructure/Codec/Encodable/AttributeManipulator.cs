using System;
using System.Collections;
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable
{
    /// <summary>
    /// Defines methods to enable manipulation of attribute types.
    /// <para>
    /// A type implementing this interface can be passed to an IEncodable object's
    /// methods in order to 'manipulate' an attribute. The manipulateAttribute()
    /// methods are overloaded for all the legal attribute types.
    /// </para>
    /// </summary>
    internal interface AttributeManipulator
    {
        // Nullable types
        Nullable<bool> manipulateAttribute(Nullable<bool> b, AttributeInfo ainfo);
        /// <summary>
        /// Nullable overloads let the manipulator see and set unset attributes; each returns the
        /// value to store.
        /// </summary>
        Nullable<byte> manipulateAttribute(Nullable<byte> b, AttributeInfo ainfo);
        Nullable<short> manipulateAttribute(Nullable<short> s, AttributeInfo ainfo);
        Nullable<int> manipulateAttribute(Nullable<int> i, AttributeInfo ainfo);
        Nullable<uint> manipulateAttribute(Nullable<uint> i, AttributeInfo ainfo);
        Nullable<long> manipulateAttribute(Nullable<long> l, AttributeInfo ainfo);
        Nullable<float> manipulateAttribute(Nullable<float> f, AttributeInfo ainfo);
        Nullable<double> manipulateAttribute(Nullable<double> d, AttributeInfo ainfo);

        // Primitive types
        bool manipulateAttribute(bool b, AttributeInfo ainfo);
        /// <summary>
        /// Each overload returns the value to store back into the attribute.
        /// </summary>
        byte manipulateAttribute(byte b, AttributeInfo ainfo);
        byte[] manipulateAttribute(byte[] ba, AttributeInfo ainfo);
        short manipulateAttribute(short s, AttributeInfo ainfo);
        int manipulateAttribute(int i, AttributeInfo ainfo);
        uint manipulateAttribute(uint i, AttributeInfo ainfo);
        long manipulateAttribute(long l, AttributeInfo ainfo);
        float manipulateAttribute(float f, AttributeInfo ainfo);
        double manipulateAttribute(double d, AttributeInfo ainfo);

        // Other types
        string manipulateAttribute(string s, AttributeInfo ainfo);

        // Complex types
        void manipulateAttribute(IEncodable encodableObject, AttributeInfo ainfo);

        /// <summary>
        /// Complex types are changed in place, so these return nothing.
        /// </summary>
        void manipulateAttribute(ArrayList array, AttributeInfo ainfo);

        /// <summary>
        /// The generic overload handles typed lists.
        /// </summary>
        void manipulateAttribute<T>(IList<T> array, AttributeInfo ainfo);

        /// <summary>
        /// Encodable arrays are changed through their element access methods.
        /// </summary>
        void manipulateAttribute(IEncodableArray array, AttributeInfo ainfo);

        // Datetime type
        void manipulateAttribute(Datetime dateTime, AttributeInfo ainfo);
    }
}
