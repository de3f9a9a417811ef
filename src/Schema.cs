/*
 * Declares the status and datatype codes used by schema definitions and lets subclasses look up a
 * type definition by name. UNBOUNDED reuses the element definition's value of -1.
 */
namespace Talrotrolp.Bravelor
{
    public abstract class Schema
    {
        /// <summary>
        /// Maximum count of values of an element that allows any number of them.
        /// </summary>
        public const int UNBOUNDED = SchemaElementDefinition.UNBOUNDED;

        public enum Status
        {
            ACTIVE = 0,
            DEPRECATED = 1,
            INACTIVE = 2,
            PENDING_DEPRECATION = 3
        }

        /// <summary>
        /// The codes are fixed but not sequential: simple types run from 0 to 10, while the
        /// remaining types start at 256.
        /// </summary>
        public enum Datatype
        {
            BOOL = 0,
            CHAR = 1,
            BYTEARRAY = 256,
            DATE = 2,
            DATETIME = 3,
            DECIMAL = 4,
            ENUMERATION = 257,
            FLOAT32 = 5,
            FLOAT64 = 6,
            INT32 = 7,
            INT64 = 8,
            STRING = 9,
            TIME = 10,
            SEQUENCE = 258,
            CHOICE = 259
        }

        internal abstract SchemaTypeDefinition GetTypeDefinition(Name type);
    }
}
