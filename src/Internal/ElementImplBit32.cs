/*
 * Holds one scalar schema element whose value, whatever its datatype, lives in a single 32-bit
 * int. A bool is stored as 0 or 1, a char as its code, an int as itself, and a float as its bit
 * pattern from BitConverter2. Every setter funnels through setPrivateValue, which stores the bits
 * and clears the null flag. The raw getters, comparisons and printing read the same int back,
 * choosing a form by Datatype. Null is tracked in a separate flag that only nullable elements can
 * raise again through Reset or SetNull.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;


namespace Talrotrolp.Bravelor.Internal
{

    class ElementImplBit32 : ElementImpl, ICloneable
    {
        /// <summary>
        /// Raw bits of the value, read back according to Datatype: 0/1, a char code, an int, or a
        /// float's bit pattern.
        /// </summary>
        private int d_value;
        /// <summary>
        /// Set only by the constructor when MinValues is 0, or by Reset on a nullable element; any
        /// stored value clears it.
        /// </summary>
        private bool d_isNull;

        public ElementImplBit32(SchemaElementDefinitionImpl definition,
                                bool isReadOnly)
            : base(isReadOnly, definition)
        {
            // An element whose definition allows zero values starts null; any other starts
            // non-null holding 0.
            if (definition.MinValues == 0) {
                d_isNull = true;
            }
        }

        public ElementImplBit32(SchemaElementDefinitionImpl definition, int value, bool isReadOnly) :
            this(definition, isReadOnly)
        {
            // Because setPrivateValue clears the null flag, an element built with a value is
            // non-null even when MinValues is 0.
            setPrivateValue(value);
        }

        /// <summary>
        /// The chained constructor may set the null flag from the definition, so both fields are
        /// then overwritten to match the source exactly.
        /// </summary>
        public ElementImplBit32(ElementImplBit32 from)
            : this(from.definitionImpl(), from.d_isReadOnly) {
            d_value = from.d_value;
            d_isNull = from.d_isNull;
        }

        private void setPrivateValue(int value)
        {
            d_value = value;
            d_isNull = false;
        }

        public override bool IsNull {
            get {
                return d_isNull;
            }
        }

        /// <summary>
        /// Converts the constant to this element's datatype and compares it with the stored int; a
        /// BOOL element never matches, and FLOAT32 or any other type compares 32-bit patterns, not
        /// float values.
        /// </summary>
        public override bool IsEqualTo(Constant constant, int index) {
            // Only an index below NumValues is accepted.
            if (index >= NumValues) {
	        throw new IndexOutOfRangeException("Invalid index: " + index +
					      " NumValues = " + NumValues + ".");
            }
            try {
                switch (Datatype) {
                  case Schema.Datatype.BOOL: {
			return false;
                  }
                  case Schema.Datatype.CHAR: {
                    return constant.GetValueAsChar() == d_value;
                  }
                  case Schema.Datatype.INT32: {
                    return constant.GetValueAsInt32() == d_value;
                  }
                  default: {
                    return BitConverter2.SingleToInt32Bits(constant.GetValueAsFloat32())
		        == d_value;
                  }
                }
                
	    } catch(InvalidConversionException ) {
                // A constant that cannot be converted to this datatype counts as not equal instead
                // of propagating the error.
                return false;
            }
        }

        /// <summary>
        /// Scans constantsList.Values in order and returns the first constant that matches under
        /// the same conversions as IsEqualTo; a BOOL element always throws NotFoundException.
        /// </summary>
        public override Constant FindConstant(ConstantsList constantsList, int index) {
            if (index >= NumValues) {
	        throw new IndexOutOfRangeException("Invalid index: " + index +
					      " NumValues = " + NumValues + ".");
            }
            try {
                switch (Datatype) {
                  case Schema.Datatype.BOOL: {
			throw new NotFoundException("Constant: " + ToString() +
					  " not present in the specified list.");
                  }
                  case Schema.Datatype.CHAR: {
                    foreach (Constant constant in constantsList.Values) {
                        if (constant.GetValueAsChar() == d_value) {
                            return constant;
                        }
                    }
                    break;
                  }
                  case Schema.Datatype.INT32: {
                    foreach (Constant constant in constantsList.Values) {
                        if (constant.GetValueAsInt32() == d_value) {
                            return constant;
                        }
                    }
                    break;
                  }
                  default: {
                    foreach (Constant constant in constantsList.Values) {
                        if (BitConverter2.SingleToInt32Bits(constant.GetValueAsFloat32())
                            == d_value) {
                            return constant;
                        }
                    }
                    break;
                  }
                }
                
	    } catch(InvalidConversionException e) {
	      // A conversion failure on any constant ends the whole search, even if a later constant
	      // would have matched, and is kept as the inner exception.
	      throw new NotFoundException("Constant: " + ToString()
			+ " not present in the specified list.", e);
            }
            // Reached when a datatype branch breaks out of the switch with no match.
            throw new NotFoundException("Constant: " + ToString()
	    		+ " not present in the specified list.");
        }

        protected override internal bool rawBoolValue(int index) {
            // Any nonzero bits read as true, so a stored 5 gives true.
            return !(d_value == 0);
        }

        protected override internal char rawCharValue(int index) {
            return (char)d_value;
        }

        public override int rawInt32Value(int index) {
            return d_value;
        }

        public override long rawInt64Value(int index) {
            // Widens the int to long with its sign kept, so -1 stays -1.
            return rawInt32Value(index);
        }

        public override float rawFloat32Value(int index) {
            // Reinterprets the stored bits as a float, the inverse of setRawFloat32Value.
            return BitConverter2.Int32BitsToSingle(d_value);
        }

        public override double rawFloat64Value(int index) {
            // Goes through rawFloat32Value whatever the datatype, so the bits are always read as a
            // float before widening to double.
            return rawFloat32Value(index);
        }

        /// <summary>
        /// Formats the value by datatype; BOOL yields bool.TrueString or bool.FalseString, and any
        /// datatype outside the four handled ones throws.
        /// </summary>
        public override String rawStringValue(int index) {
            switch (Datatype) {
              case Schema.Datatype.BOOL: {
                return (d_value == 0) ? bool.FalseString : bool.TrueString;
              }
              case Schema.Datatype.CHAR: {
                return ((char)d_value).ToString();
              }
              case Schema.Datatype.INT32: {
                return d_value.ToString();
              }
              case Schema.Datatype.FLOAT32: {
                return BitConverter2.Int32BitsToSingle(d_value).ToString();
              }
              default: {
                throw new InvalidConversionException("Cannot convert " + Datatype +
                            " to String." );
              }
            }
        }

        /// <summary>
        /// Boxes the value as bool, char, int or float by datatype, and returns null for any other
        /// datatype.
        /// </summary>
        protected override internal Object rawObjectValue(int index) {
            if (index >= NumValues) {
	        throw new IndexOutOfRangeException("Invalid index: " + index +
					      " NumValues = " + NumValues + ".");
            }
            switch (Datatype) {
                case Schema.Datatype.BOOL: {
                    return !(d_value == 0);
                }
                case Schema.Datatype.CHAR: {
                    return (char)d_value;
                }
                case Schema.Datatype.INT32: {
                    return d_value;
                }
                case Schema.Datatype.FLOAT32: {
                    return BitConverter2.Int32BitsToSingle(d_value);
                }
                default: {
                    return null;
                }
            }
        }

        /// <summary>
        /// Writes one indented line "Name = value", quoting CHAR values; a null element prints only
        /// the name and " = ".
        /// </summary>
        protected override internal void printProxy(ProxyWriter writer) {
            try {
		writer.indent();
		writer.TextWriter.Write(Name.ToString());
		writer.TextWriter.Write(" = ");
		
		if (!IsNull) {
		    if (Datatype == Schema.Datatype.CHAR) {
			writer.TextWriter.Write(@"'");
		    }
		    writer.TextWriter.Write(GetValueAsString());
		    
		    if (Datatype == Schema.Datatype.CHAR) {
			writer.TextWriter.Write(@"'");
		    }
		}
		
		writer.newLine();
	    } catch (System.IO.IOException e) {
		throw e;
	    } catch (Exception ) {
            
		// Any failure other than an IOException appends an error marker and still ends the line,
		// so later output stays on its own lines.
		writer.TextWriter.Write(" #error! ]");
		writer.newLine();
	    }
            
        }

        public override Object Clone() {
            // The copy constructor carries over the value, the null flag, the definition and the
            // read-only setting.
            return new ElementImplBit32(this);
        }

        /// <summary>
        /// Two elements are equal only when both are ElementImplBit32 with the same null state, the
        /// same datatype and the same raw bits; definition and read-only state are not compared.
        /// </summary>
        public override bool Equals(object field) {

            if (field == null) {
                return false;
            }

            if (!(field is ElementImplBit32)) {
                return false;
            }

            ElementImplBit32 other = (ElementImplBit32)field;
	    if (IsNull != other.IsNull) {
                return false;
            }
            if (Datatype == other.Datatype &&
                d_value == other.d_value) {
                return true;
            }
            return false;
        }

        protected override internal void setRawBoolValue(bool value, int index) {
            // A scalar has only index 0; every raw setter rejects any other index before storing.
            if (index != 0) {
                throw new IndexOutOfRangeException("Invalid index for scalar type.");
	    }
            // Stores true as 1 and false as 0, matching rawBoolValue's nonzero test.
            setPrivateValue(value ? 1 : 0);
        }

        protected override internal void setRawCharValue(char  value, int index) {
            if (index != 0) {
                throw new IndexOutOfRangeException("Invalid index for scalar type.");
            }
            // The char widens to its code, which rawCharValue casts back.
            setPrivateValue(value);
        }

        protected override internal void setRawInt32Value(int value, int index) {
            if (index != 0) {
                throw new IndexOutOfRangeException("Invalid index for scalar type.");
            }
            setPrivateValue(value);
        }

        protected override internal void setRawFloat32Value(float value, int index) {
            if (index != 0) {
                throw new IndexOutOfRangeException("Invalid index for scalar type.");
            }
            // The float is kept as its bit pattern so rawFloat32Value can restore it exactly.
            setPrivateValue(BitConverter2.SingleToInt32Bits(value));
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

        /// <summary>
        /// Zeroes the value; only a nullable element becomes null, while any other keeps its null
        /// flag and reads as 0.
        /// </summary>
        public override void Reset() {
            d_value = 0;
            if (isNullable()) {
                d_isNull = true;
            }
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }
    }
	
}
