using System;
using System.IO;

namespace Talrotrolp.Bravelor
{
    /// <summary>
    /// Represents a read-only constant which can be associated with a constant list.
    /// </summary>
    /// <remarks>
    /// A <see cref="Constant"></c>Constant</c> </see> contains a name, description, a value as well as 
    /// its datatype and status.
    /// </remarks>
    public abstract class Constant
    {
        /// <summary>
        /// The UserData to be associated with this <see cref="Constant"/>.
        /// </summary>
        /// <remarks>
        /// This data is not in any way interpreted by the library but 
	    /// propagated on when getting schema elements (see <see cref="SchemaElementDefinition"/>) 
	    /// and types (see <see cref="SchemaTypeDefinition"/>).
        /// </remarks>
        public abstract object UserData { get; set; }

        /// <summary>
        /// The name of the constant.
        /// </summary>
        public abstract Name Name { get; }
      
        /// <summary>
        /// The Description of the constant.
        /// </summary>        
        public abstract string Description { get; }

        /// <summary>
        /// The Status of the constant.
        /// </summary>
        public abstract Schema.Status Status { get; }
      
        /// <summary>
        /// The Datatype of the constant.
        /// </summary>
        public abstract Schema.Datatype Datatype { get; }

        /// <summary>
        /// Return the value of this constant as a single-byte character. Valid if datatype is <see cref="Schema.Datatype.CHAR"/>
        /// </summary>
        public abstract char GetValueAsChar();

        /// <summary>
        /// Return the value of this constant as a 32-bit integer. Valid if datatype is <see cref="Schema.Datatype.INT32"/>.
        /// </summary>
        /// <returns></returns>
        public abstract int GetValueAsInt32();

        /// <summary>
        /// Return the value of this constant as a 64-bit integer. Valid if datatype is <see cref="Schema.Datatype.INT64"/>.
        /// </summary>
        public abstract long GetValueAsInt64();

        /// <summary>
        /// Return the value of this constant as a 32-bit floating point number. Valid if datatype is <see cref="Schema.Datatype.FLOAT32"/>.
        /// </summary>      
        public abstract float GetValueAsFloat32();

        /// <summary>
        /// Return the value of this constant as a 64-bit floating point number. Valid if datatype is <see cref="Schema.Datatype.FLOAT64"/>.
        /// </summary>      
        public abstract double GetValueAsFloat64();

        /// <summary>
        /// Return the value of this constant as a string. Valid if datatype is <see cref="Schema.Datatype.STRING"/> or <see cref="Schema.Datatype.ENUMERATION"/>.
        /// </summary>
        public abstract string GetValueAsString();

        /// <summary>
        /// Return the value of this constant as a <see cref="Datetime"/>. 
        /// Valid if datatype is <see cref="Schema.Datatype.DATE"/>, <see cref="Schema.Datatype.TIME"/>, 
        /// <see cref="Schema.Datatype.DATETIME"/>, or <see cref="Schema.Datatype.ENUMERATION"/>.
        /// </summary>
        public abstract Datetime GetValueAsDatetime();

        /// <summary>
        /// Return the value of this constant as a <see cref="Datetime"/>. 
        /// </summary>
        [Obsolete("Deprecated since 3.2.1. Use GetValueAsDatetime() instead")]
        public virtual Datetime GetValueAsDate()
        {
            // Forwards to GetValueAsDatetime, so the same datatype rules apply despite the
            // narrower name: it is valid for DATE, TIME, DATETIME or ENUMERATION. An override of
            // GetValueAsDatetime changes this result as well.
            return GetValueAsDatetime();
        }

        /// <summary>
        /// Return the value of this constant as a <see cref="Datetime"/>. 
        /// </summary>
        [Obsolete("Deprecated since 3.2.1. Use GetValueAsDatetime() instead")]
        public virtual Datetime GetValueAsTime()
        {
            // Same forwarding as GetValueAsDate: it returns whatever GetValueAsDatetime returns,
            // with no check that the datatype is TIME.
            return GetValueAsDatetime();
        }

        /// <summary>
        /// Format this constant in a human readable format and write to the specified .NET <c>System.IO.Stream</c>.
        /// </summary>
        public abstract void Print(Stream output);

        /// <summary>
        /// Format this constant in a human readable format and write to the specified .NET <c>System.IO.TextWriter</c>.
        /// </summary>
        public abstract void Print(TextWriter writer);
    }
}
