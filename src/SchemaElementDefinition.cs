namespace Talrotrolp.Bravelor
{
    using System;
    using System.Collections.Generic;

    public abstract class SchemaElementDefinition
    {
        /// <summary>
        /// Sentinel for MaxValues when an element allows any number of values; check for it before
        /// using MaxValues as a count.
        /// </summary>
        public const int UNBOUNDED = -1;

        /// <summary>
        /// Formatting modes of an element's values, as the codec carries them; FORMAT_MASK selects
        /// the mode from a formatting mode that also holds flags.
        /// </summary>
        public const int FORMAT_GENERAL = Internal.Infrastructure.Codec.Ber.BerConstants.Default;
        public const int FORMAT_HEX = Internal.Infrastructure.Codec.Ber.BerConstants.Hex;
        public const int FORMAT_BASE64 = Internal.Infrastructure.Codec.Ber.BerConstants.Base64;
        public const int FORMAT_TEXT = Internal.Infrastructure.Codec.Ber.BerConstants.Text;
        public const int FORMAT_MASK = Internal.Infrastructure.Codec.Ber.BerConstants.TypeMask;

        /// <summary>
        /// User data associated with this element, by default this is null.
        /// This can be used by the API user to store their user specific data
        /// that can be retrieved later.
        /// </summary>
        public abstract object UserData { get; set; }

        /// <summary>
        /// Name of this element.
        /// </summary>
        public abstract Name Name { get; }

        /// <summary>
        /// Description of this element, if there is no description
        /// available then return empty string.
        /// </summary>
        public abstract string Description { get; }

        public abstract Schema.Status Status { get; }
        public abstract SchemaTypeDefinition TypeDefinition { get; }

        /// <summary>
        /// Minimum count of values that can be stored in this element.
        /// </summary>
        public abstract int MinValues { get; }

        /// <summary>
        /// Maximum count of values that can be stored in this element, if
        /// the element can have unbounded number of values then this will
        /// be SchemaElementDefinition.UNBOUNDED.
        /// </summary>
        public abstract int MaxValues { get; }

        public abstract ConstraintsList Constraints { get; }

        /// <summary>
        /// No. of alternate names for this element.
        /// </summary>
        public abstract int NumAlternateNames { get; }

        /// <summary>
        /// Returns the Name object corresponding to the alternate name
        /// at the given<code>index</code>.
        /// </summary>
        /// <param name="index">Alternate name index.</param>
        /// <returns>Name object corresponding to alternate name.</returns>
        /// <exception cref="IndexOutOfRangeException">
        /// thrown if index is is out of range.
        /// </exception>
        public abstract Name GetAlternateName(int index);

        /// <summary>
        /// Returns the alternate names. If no alternate
        /// names are present then this will be empty.
        /// </summary>
        public IEnumerable<Name> AlternateNames
        {
            // Lazily yields each name by index; the count is read once, so it must not change
            // during enumeration.
            get
            {
                // Caching the count keeps the loop to one virtual call for the bound.
                var numAlternateNames = NumAlternateNames;
                for (int i = 0; i < numAlternateNames; ++i)
                {
                    yield return GetAlternateName(i);
                }
            }
        }
    }
}
