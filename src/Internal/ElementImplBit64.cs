/*
 * Holds one 64-bit scalar element that is either an INT64 or a FLOAT64, keeping both in a single
 * long field. A double is stored as its IEEE bit pattern and reinterpreted on read, so Datatype
 * decides how d_value is read. The value constructors and setters clear the null flag, while the
 * definition's MinValues and Reset decide when the element starts out null or becomes null.
 * Comparisons against constants go through the GetValueAs accessors, whereas Equals compares the
 * raw bits.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal {
    internal class ElementImplBit64 : ElementImpl, System.ICloneable
    {
        /// <summary>
        /// Raw bits of the value; for FLOAT64, 1.0 is held here as 4607182418800017408
        /// (0x3FF0000000000000).
        /// </summary>
        private long d_value;
        private bool d_isNull;

        public ElementImplBit64(
            SchemaElementDefinitionImpl definition,
            bool isReadOnly)
            : base(isReadOnly, definition)
        {
            // A definition that allows zero values makes the element start out null; otherwise it
            // starts non-null with value zero.
            if (definition.MinValues == 0) {
                d_isNull = true;
            }
        }

        public ElementImplBit64(
            SchemaElementDefinitionImpl definition,
            double value,
            bool isReadOnly)
            : this(definition, isReadOnly)
        {
            d_isNull = false;
            // Only the bit pattern is kept, so the double comes back exactly, negative zero
            // included.
            d_value  = BitConverter.DoubleToInt64Bits(value);
        }

        public ElementImplBit64(SchemaElementDefinitionImpl definition,
                                long value,
                                bool isReadOnly)
            : this(definition, isReadOnly)
        {
            d_isNull = false;
            d_value = value;
        }

        public ElementImplBit64(ElementImplBit64 from)
            : this(from.definitionImpl(), from.d_isReadOnly)
        {
            // The delegated constructor set the null flag from the definition; it is overwritten
            // here with the source's flag.
            d_value = from.d_value;
            d_isNull = from.d_isNull;
        }

        private void setPrivateValue(long value)
        {
            // PRIVATE
            d_value  = value;
            d_isNull = false;
        }

        public override bool IsNull {
            get {
                return d_isNull;
            }
        }

        public override bool IsEqualTo(Constant constant, int index)
        {
            // This scalar has only index 0. An index at or past NumValues throws before any
            // conversion, and any other index below NumValues throws in the else branch.
            if (index >= NumValues) {
                throw new IndexOutOfRangeException("Invalid index: " + index +
                    " NumValues = " + NumValues + ".");
            }

            Schema.Datatype dt = Datatype;
            try {
                if (index == 0) {
                    // FLOAT64 compares as doubles, so a NaN value never equals a constant; every
                    // other datatype compares as long.
                    if (dt == Schema.Datatype.FLOAT64) {
                        return constant.GetValueAsFloat64() ==
                                        GetValueAsFloat64();
                    }
                    else {
                        return constant.GetValueAsInt64() ==
                            GetValueAsInt64();
                    }
                }
                else { // NOT-REACHED
                    throw new IndexOutOfRangeException("Invalid index: "
                        + index + " NumValues = " +
                        NumValues + ".");
                }
            }
            catch (InvalidConversionException ) {
                // A constant that cannot be converted to this type counts as unequal rather than
                // as an error.
                return false;
            }
        }

        public override Constant FindConstant(
            ConstantsList constantsList,
            int index)
        {
            if (index >= NumValues) {
                throw new IndexOutOfRangeException("Invalid index: "
                    + index +
                    " NumValues = " + NumValues + ".");
            }

            Schema.Datatype dt = Datatype;

            // Returns the first constant in list order whose converted value matches, and skips
            // constants that fail to convert. An empty list or no match ends in NotFoundException.
            foreach (var constant in constantsList.Values) {
                try {
                    if (dt == Schema.Datatype.FLOAT64) {
                        if (constant.GetValueAsFloat64() !=
                            GetValueAsFloat64()) {
                            continue;
                        }
                        return constant;
                    }
                    if (constant.GetValueAsInt64() == GetValueAsInt64()) {
                        return constant;
                    }
                }
                catch (InvalidConversionException ) {
                    continue;
                }
            }

            throw new NotFoundException("Constant: " + ToString() +
                " not present in the specified list.");
        }

        protected internal override void printProxy(ProxyWriter writer)
        {
            try {
                writer.indent();
                writer.TextWriter.Write(Name.ToString());
                writer.TextWriter.Write(" = ");

                // A null element prints as "name = " with nothing after it.
                if (!IsNull) {
                   writer.TextWriter.Write(GetValueAsString());
                }
                writer.newLine();
            }
            catch (System.IO.IOException e) {
                throw e;
            }
            catch (Exception ) {
                // Any failure other than an IOException, such as a value that cannot be formatted,
                // leaves " #error! ]" on the line instead of propagating.
                writer.TextWriter.Write(" #error! ]"); writer.newLine();
            }
        }

        public override Object Clone()
        {
            return new ElementImplBit64(this);
        }

        public override bool Equals(object field)
        {
            if (field == null) {
                return false;
            }

            if (!(field is ElementImplBit64)) {
                return false;
            }

            ElementImplBit64 other = (ElementImplBit64) field;

            if (IsNull != other.IsNull) {
                return false;
            }

            // Bitwise equality: for FLOAT64, 0.0 and -0.0 differ, while two NaNs with the same
            // bits are equal.
            if (Datatype == other.Datatype && d_value == other.d_value) {
                return true;
            }

            return false;
        }

        public override long rawInt64Value(int index)
        {
            // The index is ignored, and a FLOAT64 element returns its bit pattern here, not a
            // converted number.
            return d_value;
        }

        public override double rawFloat64Value(int index)
        {
            return BitConverter.Int64BitsToDouble(d_value);
        }

        public override string rawStringValue(int index)
        {
            switch (Datatype) {
                case Schema.Datatype.INT64:
                    return Convert.ToString(d_value);
                case Schema.Datatype.FLOAT64:
                    // The no-argument double ToString formats with the current culture.
                    return BitConverter.Int64BitsToDouble(d_value).ToString();
            }
            throw new InvalidConversionException("Cannot convert " +
                Datatype + " to String.");
        }

        protected internal override object rawObjectValue(int index)
        {
            if (index >= NumValues) {
                throw new IndexOutOfRangeException("Invalid index: " + index +
                    " NumValues = " + NumValues + ".");
            }

            switch (Datatype) {
                case Schema.Datatype.INT64:
                    return (long) (d_value);
                case Schema.Datatype.FLOAT64:
                    return
                        (double) (BitConverter.Int64BitsToDouble(d_value));
            }
            // Datatypes other than INT64 and FLOAT64 yield null here, whereas rawStringValue
            // throws for them.
            return null;
        }

        protected internal override void setRawInt64Value(long value,
                                                          int index)
        {
            if (index != 0) {
                throw new IndexOutOfRangeException(
                            "Invalid index for scalar type.");
            }
            // Storing any value, zero included, makes the element non-null.
            setPrivateValue(value);
        }

        protected internal override void setRawFloat64Value(double value,
                                                            int index)
        {
            if (index != 0) {
                throw new IndexOutOfRangeException(
                            "Invalid index for scalar type.");
            }
            setPrivateValue(BitConverter.DoubleToInt64Bits(value));
        }

        /// <summary>
        /// Only a nullable element becomes null; Reset makes it so.
        /// </summary>
        public override void SetNull()
        {
            if (isNullable()) {
                Reset();
            }
        }

        public override void Reset()
        {
            // A non-nullable element stays non-null and reads as zero afterwards.
            d_value = 0;
            if (isNullable()) {
                d_isNull = true;
            }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

}
