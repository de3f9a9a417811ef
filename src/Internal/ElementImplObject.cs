/*
 * Holds one scalar element value as an untyped object whose runtime type follows the schema
 * datatype: a constant for enumerations, a Datetime for date and time types, a string or a byte
 * array. The char and numeric getters accept only enumeration types and read through the stored
 * constant, while the datetime and string getters fall back to the stored object itself. Cast and
 * null failures in the getters become InvalidConversionException. The setters accept only index 0
 * and store directly, and Reset and SetNull choose a per-type default unless the element is
 * nullable. Equality compares null state, datatype and then the stored objects.
 */
using System;

using Talrotrolp.Bravelor;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

namespace Talrotrolp.Bravelor.Internal
{

    internal class ElementImplObject : ElementImpl, ICloneable
    {

        /// <summary>
        /// Written by the setters, Reset and the value constructor; each getter casts it to the
        /// type it needs.
        /// </summary>
        internal Object d_value;

        public ElementImplObject(SchemaElementDefinitionImpl definition, bool isReadOnly) : base(isReadOnly, definition)
        {
            // The definition is set before Reset because Reset reads the datatype and nullability
            // from it to pick the starting value.
            setDefinitionImpl(definition);
            Reset();
        }

        public ElementImplObject(SchemaElementDefinitionImpl definition, Object value, bool isReadOnly) :
            this(definition, isReadOnly)
        {
            // Replaces the default Reset chose, with no check against the datatype.
            d_value = value;
        }

        public ElementImplObject(ElementImplObject from) : this(from.definitionImpl(), from.d_isReadOnly)
        {
            // Assigns the same reference, so a stored byte array or other mutable object is shared
            // between the source and the copy.
            d_value = from.d_value;
        }

        public override bool IsNull
        {
            get
            {
                // Reset gives non-nullable enumeration, date/time, string and byte-array elements
                // a default, so those read as non-null right after construction.
                return d_value == null;
            }
        }

        public override bool IsEqualTo(Constant constant, int index)
        {
            if (index != 0)
            {
                throw new IndexOutOfRangeException();
            }

            // Equality is left to the constant's Equals, with the stored object as the argument.
            return ((ConstantImpl)constant).Equals(d_value);
        }

        public override Constant FindConstant(ConstantsList constantsList, int index)
        {
            if (index != 0)
            {
                throw new IndexOutOfRangeException();
            }
            // Linear scan that returns the first constant whose underlying value equals the stored
            // object; an empty list or no match ends in NotFoundException.
            foreach (Constant constant in constantsList.Values)
            {
                if (((ConstantImpl)constant).valueAsObject().Equals(d_value))
                {
                    return constant;
                }
            }
            throw new NotFoundException("Not exist in the list.");
        }

        protected internal override char rawCharValue(int index)
        {
            // The char and numeric getters share this shape: non-enumeration elements are rejected
            // first, a stored object of another type raises InvalidCastException and a null one
            // NullReferenceException, and both are rethrown as InvalidConversionException. The
            // index argument is not used.
            if (!isEnumerationType())
            {
                throw new InvalidConversionException("Not an enumerated type: " + Datatype + ".");
            }

            try
            {
                return ((ConstantImpl) d_value).GetValueAsChar();
            }
            catch (InvalidCastException)
            {
                throw new InvalidConversionException("original type: " + Datatype + ".");
            }
            catch (NullReferenceException)
            {
                throw new InvalidConversionException("Null element.");
            }
        }

        public override int rawInt32Value(int index)
        {
            if (!isEnumerationType())
            {
                throw new InvalidConversionException("Not an enumerated type: " + Datatype + ".");
            }

            try
            {
                return ((ConstantImpl) d_value).GetValueAsInt32();
            }
            catch (InvalidCastException)
            {
                throw new InvalidConversionException("Original type: " + Datatype + ".");
            }
            catch (NullReferenceException)
            {
                throw new InvalidConversionException("Null element.");
            }
        }

        public override long rawInt64Value(int index)
        {
            if (!isEnumerationType())
            {
                throw new InvalidConversionException("Not an enumerated type: " + Datatype + ".");
            }

            try
            {
                return ((ConstantImpl) d_value).GetValueAsInt64();
            }
            catch (InvalidCastException)
            {
                throw new InvalidConversionException("original type: " + Datatype + ".");
            }
            catch (NullReferenceException)
            {
                throw new InvalidConversionException("Null element.");
            }
        }

        public override float rawFloat32Value(int index)
        {
            if (!isEnumerationType())
            {
                throw new InvalidConversionException("Not an enumerated type: " + Datatype + ".");
            }

            try
            {
                return ((ConstantImpl) d_value).GetValueAsFloat32();
            }
            catch (InvalidCastException)
            {
                throw new InvalidConversionException("original type: " + Datatype + ".");
            }
            catch (NullReferenceException)
            {
                throw new InvalidConversionException("Null element.");
            }
        }

        public override double rawFloat64Value(int index)
        {
            if (!isEnumerationType())
            {
                throw new InvalidConversionException("Not an enumerated type: " + Datatype + ".");
            }

            try
            {
                return ((ConstantImpl) d_value).GetValueAsFloat64();
            }
            catch (InvalidCastException)
            {
                throw new InvalidConversionException("original type: " + Datatype + ".");
            }
            catch (NullReferenceException)
            {
                throw new InvalidConversionException("Null element.");
            }
        }

        protected internal override Datetime rawDatetimeValue(int index)
        {
            try
            {
                // Enumeration elements take the datetime from the stored constant; any other
                // element must already hold a Datetime, otherwise the cast fails and is reported
                // as a conversion error.
                if (isEnumerationType())
                {
                    return ((ConstantImpl) d_value).GetValueAsDatetime();
                }
                return (Datetime) d_value;
            }
            catch (InvalidCastException)
            {
                throw new InvalidConversionException("original type: " + Datatype + ".");
            }
            catch (NullReferenceException)
            {
                throw new InvalidConversionException("Null element.");
            }
        }

        protected internal override Datetime rawDateValue(int index)
        {
            // Date and time reads go through the same datetime path without any narrowing of their
            // own.
            return rawDatetimeValue(index);
        }

        protected internal override Datetime rawTimeValue(int index)
        {
            return rawDatetimeValue(index);
        }

        public override String rawStringValue(int index)
        {
            try
            {
                // Enumeration elements ask the constant for its string form; other values use
                // their own ToString, and a null stored value is reported as "Null element.".
                if (isEnumerationType())
                {
                    return ((ConstantImpl) d_value).GetValueAsString();
                }
                return d_value.ToString();
            }
            catch (InvalidCastException)
            {
                throw new InvalidConversionException("original type: " + Datatype + ".");
            }
            catch (NullReferenceException)
            {
                throw new InvalidConversionException("Null element.");
            }
        }

        protected internal override ConstantImpl rawEnumerationValue(int index)
        {
            try
            {
                // A null stored value passes the cast and comes back as null; only a non-constant
                // object raises the conversion error.
                return (ConstantImpl)d_value;
            }
            catch (InvalidCastException)
            {
                throw new InvalidConversionException("original type: " + Datatype + ".");
            }
        }

        protected internal override byte[] rawBytesValue(int index)
        {
            try
            {
                // As with enumerations, null passes through and only an object that is not a byte
                // array fails.
                return (byte[]) d_value;
            }
            catch (InvalidCastException)
            {
                throw new InvalidConversionException("original type: " + Datatype + ".");
            }
        }

        protected internal override Object rawObjectValue(int index)
        {
            if (index != 0)
            {
                throw new IndexOutOfRangeException();
            }

            // Hands back the stored object itself, not a copy.
            return d_value;
        }

        protected internal override void printProxy(ProxyWriter writer)
        {
            try
            {
                writer.indent();
                writer.TextWriter.Write(Name.ToString());
                writer.TextWriter.Write(" = ");

                // A null element prints as the name followed by " = " and nothing else; string
                // values are wrapped in double quotes.
                if (!IsNull)
                {
                    if (typeImpl().Datatype == Schema.Datatype.STRING)
                    {
                        writer.TextWriter.Write('\"');
                    }
                    writer.TextWriter.Write(GetValueAsString());
                    if (typeImpl().Datatype == Schema.Datatype.STRING)
                    {
                        writer.TextWriter.Write('\"');
                    }
                }

                writer.newLine();
            }
            catch (System.IO.IOException e)
            {
                throw e;
            }
            catch (Exception)
            {
                // Any failure other than IO while formatting, such as a conversion error from
                // GetValueAsString, adds an error marker after whatever was already written and
                // ends the line; IO errors go to the caller.
                writer.TextWriter.Write(" #error! ]");
                writer.newLine();
            }
        }

        public override object Clone()
        {
            // Goes through the copy constructor, which runs Reset and then takes the source's
            // stored object.
            return new ElementImplObject(this);
        }

        public override bool Equals(Object field)
        {
            if (field == null)
            {
                return false;
            }

            if (!(field is ElementImplObject))
            {
                return false;
            }

            ElementImplObject s = (ElementImplObject)field;
            if (this.IsNull != s.IsNull)
            {
                return false;
            }

            // Two null elements are equal before datatypes are compared, so null elements of
            // different types compare equal.
            if ((d_value == null) && (s.d_value == null))
            {
                return true;
            }

            if ((d_value == null) || (s.d_value == null))
            {
                return false;
            }

            // Non-null values match only when datatypes agree and the stored objects' Equals
            // agrees; for byte arrays that Equals is reference equality.
            if (this.Datatype != s.Datatype)
            {
                return false;
            }

            if (d_value.Equals(s.d_value))
            {
                return true;
            }
            return false;
        }

        protected internal override void setRawDatetimeValue(Datetime value, int index)
        {
            if (index != 0)
            {
                throw new IndexOutOfRangeException("Invalid index for scalar type.");
            }

            // An invalid datetime is refused and the element keeps its previous value.
            if (!value.IsValid())
            {
                throw new InvalidConversionException("Invalid datetime value");
            }
            d_value = value;
        }

        protected internal override void setRawStringValue(String value, int index)
        {
            if (index != 0)
            {
                throw new IndexOutOfRangeException("Invalid index for scalar type.");
            }
            // Stored as given, including null, with no check against the datatype.
            d_value = value;
        }

        protected internal override void setRawBytesValue(byte[] value, int index)
        {
            if (index != 0)
            {
                throw new IndexOutOfRangeException("Invalid index for scalar type.");
            }
            d_value = value;
        }

        protected internal override void setRawEnumerationValue(ConstantImpl value, int index)
        {
            if (index != 0)
            {
                throw new System.IndexOutOfRangeException();
            }

            // Only constants belonging to this type's enumerator list are accepted; anything else
            // leaves the value unchanged and throws.
            if (typeImpl().enumerators().hasConstant(value))
            {
                d_value = value;
            }
            else
            {
                throw new InvalidConversionException("Invalid enum constant.");
            }
        }

        /// <summary>
        /// Only a nullable element becomes null; Reset makes it so.
        /// </summary>
        public override void SetNull()
        {
            // A non-nullable element keeps its current value instead of returning to its default.
            if (isNullable()) {
                Reset();
            }
        }

        public override void Reset()
        {
            Schema.Datatype type = Datatype;
            // Cleared first, so a non-nullable element whose datatype has no branch below also
            // ends up null.
            d_value = null;

            if (isNullable())
            {
                d_value = null;
            }
            else if (isEnumerationType())
            {
                // A non-nullable enumeration starts at the first constant in its type's enumerator
                // list.
                d_value = typeImpl().enumerators()[0];
            }
            else if (type == Schema.Datatype.DATE ||
                     type == Schema.Datatype.DATETIME ||
                     type == Schema.Datatype.TIME)
            {
                // Date, datetime and time start as a default-constructed Datetime, strings as
                // empty text and byte arrays as a zero-length array.
                d_value = new Datetime();
            }
            else if (type == Schema.Datatype.STRING)
            {
                d_value = "";
            }
            else if (type == Schema.Datatype.BYTEARRAY)
            {
                d_value = new byte[0];
            }
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

    }

}
