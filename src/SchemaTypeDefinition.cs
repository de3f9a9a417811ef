namespace Talrotrolp.Bravelor
{
    using System.Collections.Generic;

    public abstract class SchemaTypeDefinition
    {
        /// <summary>
        /// User data associated with this type, by default this is null.
        /// This can be used by the API user to store their user specific data
        /// that can be retrieved later.
        /// </summary>
        public abstract object UserData { get; set; }

        /// <summary>
        /// Name of this type.
        /// </summary>
        public abstract Name Name { get; }

        /// <summary>
        /// Description of this Type, if there is no description
        /// available then return empty string.
        /// </summary>
        public abstract string Description { get; }

        /// <summary>
        /// Status of this type.
        /// </summary>
        public abstract Schema.Status Status { get; }

        /// <summary>
        /// Datatype of this type.
        /// </summary>
        public abstract Schema.Datatype Datatype { get; }

        /// <summary>
        /// <code>true</code> if this type represents a complex type.
        /// </summary>
        public abstract bool IsComplexType { get; }

        /// <summary>
        /// <code>true</code> if this type represents a SimpleType
        /// or an ENUMERATION value.
        /// </summary>
        public abstract bool IsSimpleType { get; }

        /// <summary>
        /// <code>true</code> if this type represents a enumeration.
        /// </summary>
        public abstract bool IsEnumerationType { get; }

        /// <summary>
        /// Returns the enumeration if this type is an NumerationType
        /// otherwise returns null.
        /// </summary>
        public abstract ConstantsList Enumeration { get; }

        public abstract ConstraintsList Constraints { get; }

        /// <summary>
        /// Checks if this type has definition of an element with the given
        /// <paramref name="name"/>.
        /// </summary>
        /// <param name="name">
        /// <see cref="Name"/> object of the element to check for.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if this type has a definition of element with
        /// <paramref name="name"/>.
        /// </returns>
        public abstract bool HasElementDefinition(Name name);

        /// <summary>
        /// Gets a list of element definitions for this type.
        /// </summary>
        public IEnumerable<SchemaElementDefinition> ElementDefinitions
        {
            // Lazily enumerates by index; for types that are not complex the count is 0, so
            // nothing is yielded.
            get
            {
                // The count is read once when enumeration starts, not on each step.
                var numDefs = NumElementDefinitions;
                for (int i = 0; i < numDefs; ++i)
                {
                    yield return GetElementDefinition(i);
                }
            }
        }

        /// <summary>
        /// Gets the element definition at a given <paramref name="index"/>
        /// for this type.
        /// </summary>
        /// <param name="index">Index to the element definition.</param>
        /// <returns>
        /// <see cref="SchemaElementDefinition"/> for this type at
        /// <paramref name="index"/>.
        /// </returns>
        /// <exception cref="System.IndexOutOfRangeException">
        /// <paramref name="index"/> is out of range.
        /// </exception>
        public abstract SchemaElementDefinition GetElementDefinition(int index);

        /// <summary>
        /// Shorthand for GetElementDefinition(int); out-of-range indexes throw as that method does.
        /// </summary>
        public SchemaElementDefinition this[int index]
        {
            get { return GetElementDefinition(index); }
        }

        /// <summary>
        /// Gets the element definition with the given <paramref name="name"/>
        /// for this type.
        /// </summary>
        /// <param name="name">
        /// <see cref="Name"/> object corresponding to the element.
        /// </param>
        /// <returns>
        /// <see cref="SchemaElementDefinition"/> for the element with
        /// <paramref name="name"/>.
        /// </returns>
        public abstract SchemaElementDefinition GetElementDefinition(Name name);

        /// <summary>
        /// Gets the element definition with the given <paramref name="name"/>
        /// for this type.
        /// </summary>
        /// <param name="name">Name of the element.</param>
        /// <returns>
        /// <see cref="SchemaElementDefinition"/> for the element with
        /// <paramref name="name"/>.
        /// </returns>
        public abstract SchemaElementDefinition GetElementDefinition(string name);

        /// <summary>
        /// Gets the number of element definitions in this type, this will only
        /// be valid if SchemaTypeDefinition.IsComplexType()
        /// returns true, in other cases this will be 0.
        /// </summary>
        public abstract int NumElementDefinitions { get; }

        /// <summary>
        /// Shorthand for the string lookup; what happens for an unknown name depends on the
        /// implementation.
        /// </summary>
        public SchemaElementDefinition this[string name]
        {
            get { return GetElementDefinition(name); }
        }

        public SchemaElementDefinition this[Name name]
        {
            get { return GetElementDefinition(name); }
        }
    }
}
