using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Utilities
{
    static class ObjectEx
    {
        // Helps make our Equals methods look uniform.
        // Provides more compile-time checking than object.Equals
        // (if parameters are declared precisely) because it uses generics.
        // Safe to use when either or both arguments are null.
        [Pure]
        public static bool Equals<T>(T x, T y)
            where T : IEquatable<T>
        {
            // Uses IEquatable<T> through the default comparer and handles nulls without boxing.
            return EqualityComparer<T>.Default.Equals(x, y);
        }

        // Helps implement the standard pattern for Equals methods,
        // which is to compare against object, not to compare against T.
        // This works far better with IEquatable<T> implementations used in collections
        // because there is only one implementation of Equals (against T).
        //
        // Note: Does not work with structs.
        [Pure]
        public static bool EqualsClass<T>(T @this, object obj)
            where T : class, IEquatable<T>
        {
            // Reports a null @this under the name obj.
            Precondition.ParameterNotNull(@this, nameof(obj));

            // A null obj, or one of another type, makes the result false.
            var other = obj as T;
            return other != null && @this.Equals(other);
        }

        // The same pattern for structs: obj must be a boxed T.
        [Pure]
        public static bool EqualsStruct<T>(this T @this, object obj)
            where T : struct, IEquatable<T>
        {
            return obj is T other && @this.Equals(other);
        }
    }
}
