using System.IO;

namespace Talrotrolp.Bravelor
{
    /// <summary>
    /// A write-only datatype to represent constraints while writing a Schema 
    /// for <see cref="SchemaTypeDefinition.SchemaTypeDefinition"/>. 
    /// </summary>
    /// <remarks>By itself this entity is of little value. It has
    /// no methods to get retrieved, acts only as a place-holder to be able to add
    /// constraints to a schema type.</remarks>
    public abstract class Constraint
    {
        /// <summary>
        /// Return the constraint type of this constraint.
        /// </summary>
        public abstract Name ConstraintType { get; }

        /// <summary>
        /// Return the list of constants that form this constraint.
        /// </summary>
        public abstract ConstantsList Values { get; }


        /// <summary>
        /// Format this constraint in a human readable format and write to the specified .NET <c>System.IO.Stream</c>.
        /// </summary>
        public abstract void Print(Stream output);

        /// <summary>
        /// Format this constraint in a human readable format and write to the specified .NET <c>System.IO.TextWriter</c>.
        /// </summary>
        public abstract void Print(TextWriter writer);
    }
}
