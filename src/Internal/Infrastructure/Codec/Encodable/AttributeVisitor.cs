using System;
using System.Collections;
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable
{
    /// <summary>
    /// Defines methods to enable visiting of attribute types.
    /// <para>
    /// A type implementing this interface can be passed to an IEncodable
    /// object's methods in order to 'visit' an attribute. The visitAttribute()
    /// methods are overloaded for all the legal attribute types. The return
    /// value is 0 for success or a non-zero value on failure.
    /// </para>
    /// </summary>
    internal interface AttributeVisitor
    {
        // Nullable types
        int visitAttribute(Nullable<bool> b, AttributeInfo ainfo);

        /// <summary>
        /// Nullable overloads receive attributes that may be unset; return 0 on success.
        /// </summary>
        int visitAttribute(Nullable<byte> b, AttributeInfo ainfo);

        int visitAttribute(Nullable<short> s, AttributeInfo ainfo);

        int visitAttribute(Nullable<int> i, AttributeInfo ainfo);

        int visitAttribute(Nullable<uint> i, AttributeInfo ainfo);

        int visitAttribute(Nullable<long> l, AttributeInfo ainfo);

        int visitAttribute(Nullable<float> f, AttributeInfo ainfo);

        int visitAttribute(Nullable<double> d, AttributeInfo ainfo);

        // Primitive types
        int visitAttribute(bool b, AttributeInfo ainfo);

        /// <summary>
        /// Primitive overloads return 0 on success, non-zero on failure.
        /// </summary>
        int visitAttribute(byte b, AttributeInfo ainfo);
        
        int visitAttribute(byte[] ba, AttributeInfo ainfo);

        int visitAttribute(short s, AttributeInfo ainfo);

        int visitAttribute(int i, AttributeInfo ainfo);
        
        int visitAttribute(uint i, AttributeInfo ainfo);

        int visitAttribute(long l, AttributeInfo ainfo);

        int visitAttribute(float f, AttributeInfo ainfo);

        int visitAttribute(double d, AttributeInfo ainfo);

        // Other types
        int visitAttribute(string s, AttributeInfo ainfo);

        // Complex types
        int visitAttribute(IEncodable encodableObject,
            AttributeInfo ainfo);

        /// <summary>
        /// Untyped lists take this overload.
        /// </summary>
        int visitAttribute(ArrayList array, AttributeInfo ainfo);

        /// <summary>
        /// Typed lists take the generic overload.
        /// </summary>
        int visitAttribute<T>(IList<T> array, AttributeInfo ainfo);

        // Datetime type
        int visitAttribute(Datetime dateTime, AttributeInfo ainfo);
    }
}
