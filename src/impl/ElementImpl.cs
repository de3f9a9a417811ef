/*
 * Implements the behaviour that all schema-described elements share and leaves value storage and
 * child storage to subclasses. Public getters check the index against NumValues, then an *Impl
 * converter switches on the schema Datatype and reads through a raw*Value hook. Public setters
 * check d_isReadOnly, then setValueImpl converts the value and writes through a setRaw*Value hook.
 * Each raw, append and child-lookup hook shown here throws, so a subclass overrides only what its
 * shape supports. Named child lookup, value setting by name and the per-child manipulateField and
 * accessField passes are all built on these hooks and on the element's
 * SchemaElementDefinitionImpl.
 */
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.util;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Talrotrolp.Bravelor.impl
{
    /// <summary>
    /// Every metadata property reads d_definition. A null definition therefore makes Name, Datatype
    /// and every converter fail on first use. ICloneable is satisfied through the abstract Clone
    /// that subclasses supply.
    /// </summary>
    abstract class ElementImpl : Element, ICloneable
    {
        // Messages
        private const string NOT_A_SEQ_OR_CHOICE = "Not a sequence or choice type.";
        /// <summary>
        /// Thrown by choiceImpl and both setChoiceImpl overloads. NOT_A_SEQ_OR_CHOICE above is the
        /// message for the positional, id-based and named child lookups.
        /// </summary>
        private const string NOT_A_CHOICE = "Not a choice type.";

        /// <summary>
        /// Value positions start at 0, so -1 cannot clash with any real position.
        /// </summary>
        protected internal const int APPEND_INDEX = -1;

        // members
        public int d_msgSize = 0;
        /// <summary>
        /// The element's schema definition. It supplies the name, type, datatype, nullability, id
        /// and attribute info. setDefinitionImpl can replace it after construction.
        /// </summary>
        protected internal SchemaElementDefinitionImpl d_definition;
        /// <summary>
        /// Every public mutator tests this first and throws NotSupportedException when it is set.
        /// It also makes GetElementImpl use the non-creating lookup. manipulateArrayField copies
        /// this element's flag onto array members.
        /// </summary>
        protected internal bool d_isReadOnly;
        /// <summary>
        /// Shared by all instances. It logs manipulate failures at Verbose, only when that level is
        /// enabled, and access failures at Error without such a check.
        /// </summary>
        private static readonly Logger s_logger = Logger.getLogger("bravelor.ElementImpl");

        /// <summary>
        /// Drives the default NumValues. A null scalar reports zero values, so every index-checked
        /// getter rejects it.
        /// </summary>
        public abstract override bool IsNull
        {
            get;
        }

        /// <summary>
        /// Subclasses compare the value at the given index. The index-less overload further down
        /// always passes 0.
        /// </summary>
        public abstract override bool IsEqualTo(Constant constant, int index);

        /// <summary>
        /// The index-less FindConstant overload below forwards here with index 0.
        /// </summary>
        public abstract override Constant FindConstant(ConstantsList constantsList, int index);

        /// <summary>
        /// Both Print overloads and ToString build a ProxyWriter over their TextWriter with the
        /// same value 4 and hand it here. Output formatting therefore lives entirely in subclasses.
        /// </summary>
        protected internal abstract void printProxy(ProxyWriter writer);

        public abstract void reset();

        /// <summary>
        /// Stores the read-only flag and the definition as given. No check is made, so a null def
        /// only fails once a property dereferences it.
        /// </summary>
        public ElementImpl(bool isReadOnly, SchemaElementDefinitionImpl def)
        {
            d_isReadOnly = isReadOnly;
            d_definition = def;
        }

        public override sealed Name Name
        {
            get
            {
                return d_definition.Name;
            }
        }

        /// <summary>
        /// Taken from the definition's type, not from the stored value. The converters below
        /// therefore branch on what the schema declares.
        /// </summary>
        public override sealed Schema.Datatype Datatype
        {
            get
            {
                return d_definition.TypeDefinition.Datatype;
            }
        }

        public override sealed SchemaElementDefinition ElementDefinition
        {
            get
            {
                return d_definition;
            }
        }

        public override sealed SchemaTypeDefinition TypeDefinition
        {
            get
            {
                return d_definition.TypeDefinition;
            }
        }

        /// <summary>
        /// Default for single-valued elements: 1 when a value is present and 0 when IsNull.
        /// Example: a null scalar has NumValues 0, so GetValueAsInt32(0) throws
        /// IndexOutOfRangeException because 0 &gt;= 0. The property is overridable for multi-valued
        /// subclasses.
        /// </summary>
        public override int NumValues
        {
            get
            {
                return IsNull ? 0 : 1; 
            }
        }
        
        /// <summary>
        /// No children by default. IsNullValue therefore throws NotFoundException for every
        /// position at or past 0 unless a subclass overrides this.
        /// </summary>
        public override int NumElements
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Alias of IsNullValue, with identical checks and result.
        /// </summary>
        public override sealed bool ValueIsNull(int position)
        {
            return IsNullValue(position);  
            
        }
        /// <summary>
        /// Positions at or past NumElements are rejected here with NotFoundException. Any other
        /// position goes to elementImplAt, and the child's own IsNull is the result.
        /// </summary>
        public override sealed bool IsNullValue(int position)
        {
            if (position >= NumElements)
            {
                throw new NotFoundException("No element found at position: " + 
                    position + " Num elements = " + NumElements + ".");
            }
            return elementImplAt(position).IsNull;
        }

        /// <summary>
        /// Compares only the first value, index 0.
        /// </summary>
        public override sealed bool IsEqualTo(Constant constant)
        {
            return IsEqualTo(constant, 0);
        }

        /// <summary>
        /// Searches with the first value, index 0.
        /// </summary>
        public override sealed Constant FindConstant(ConstantsList constantsList)
        {
            return FindConstant(constantsList, 0);
        }

        /// <summary>
        /// Both GetValue overloads go through the virtual valueAsObject, which defaults to
        /// rawObjectValue. That base hook throws InvalidConversionException.
        /// </summary>
        public override sealed Object GetValue()
        {
            return valueAsObject();
        }

        public override sealed Object GetValue(int index)
        {
            return valueAsObject(index);
        }

        public override sealed bool GetValueAsBool()
        {
            return GetValueAsBool(0);
        }

        /// <summary>
        /// Pattern shared by every indexed GetValueAs* getter: reject an index at or past
        /// NumValues, then convert with the unchecked *Impl form. Example: a non-null scalar has
        /// NumValues 1, so index 0 passes and index 1 throws IndexOutOfRangeException before any
        /// conversion is tried.
        /// </summary>
        public override sealed bool GetValueAsBool(int index)
        {
            if (index >= NumValues)
            {
                throw new IndexOutOfRangeException("Invalid index: " + index +
                " NumValues = " + NumValues + ".");
            }
            return GetValueAsBoolImpl(index);
        }

        /// <summary>
        /// Converter without the index check. GetElementAsBool calls it directly after testing
        /// NumValues itself. BOOL is returned as stored. CHAR maps y, Y, t and T to true and n, N,
        /// f and F to false. Any other character or datatype reaches the InvalidConversionException
        /// after the switch. Example: a stored 'T' gives true and a stored 'x' throws.
        /// </summary>
        public bool GetValueAsBoolImpl(int index)
        {
            switch (Datatype)
            {
                case Schema.Datatype.BOOL:
                    return rawBoolValue(index);
                case Schema.Datatype.CHAR:
                    char c = rawCharValue(index);
                    if (c == 'y' || c == 'Y' || c == 't' || c == 'T')
                    {
                        return true;
                    }
                    else if (c == 'n' || c == 'N' || c == 'f' || c == 'F')
                    {
                        return false;
                    }
                    // Leaves the switch for a character outside both sets, so it ends in the same
                    // exception as an unsupported datatype.
                    break;
            }

            throw new InvalidConversionException(
                "Cannot convert " + Datatype + " to Bool.");
        }

        public override sealed char GetValueAsChar()
        {
            return GetValueAsChar(0);
        }

        public override sealed char GetValueAsChar(int index)
        {
            if (index >= NumValues)
            {
                throw new IndexOutOfRangeException("Invalid index: " + index +
                    " NumValues = " + NumValues + ".");
            }
            return GetValueAsCharImpl(index);
        }

        /// <summary>
        /// BOOL becomes 'T' or 'F'. These letters are accepted back by the CHAR branch of
        /// GetValueAsBoolImpl and by charToBoolValue, so a bool survives a trip through char. All
        /// other datatypes throw InvalidConversionException.
        /// </summary>
        public char GetValueAsCharImpl(int index)
        {
            switch (Datatype)
            {
                case Schema.Datatype.CHAR:
                    return rawCharValue(index);
                case Schema.Datatype.BOOL:
                    if (!rawBoolValue(index))
                    {
                        return 'F';
                    }
                    else
                    {
                        return 'T';
                    }
                default:
                    throw new InvalidConversionException("Cannot convert " + Datatype + " to Char.");
            }
        }

        public override sealed int GetValueAsInt32()
        {
            return GetValueAsInt32(0);
        }

        public override sealed int GetValueAsInt32(int index)
        {
            if (index >= NumValues)
            {
                throw new IndexOutOfRangeException("Invalid index: " + index +
                    " NumValues = " + NumValues + ".");
            }
            return GetValueAsInt32Impl(index);
        }

        /// <summary>
        /// CHAR yields its code; for example, 'A' gives 65. FLOAT32 is cast, which truncates toward
        /// zero: 2.9f gives 2 and -2.9f gives -2. INT64 has no case here and so always throws, even
        /// for a small value.
        /// </summary>
        public int GetValueAsInt32Impl(int index)
        {
            switch (Datatype)
            {
                case Schema.Datatype.CHAR:
                    return rawCharValue(index);
                case Schema.Datatype.INT32:
                    return rawInt32Value(index);
                case Schema.Datatype.FLOAT32:
                    return (int)rawFloat32Value(index);
                case Schema.Datatype.FLOAT64:
                    {
                        double value = rawFloat64Value(index);
                        // Only the FLOAT64 path is range-checked. For example, 3e9 exceeds
                        // Int32.MaxValue (2147483647) and reaches the exception after the switch.
                        // NaN fails both comparisons and also throws. A value of -7.8 passes and
                        // is truncated to -7.
                        if (value >= Int32.MinValue && value <= Int32.MaxValue)
                        {
                            return (int)value;
                        }
                        break;
                    }
            }

            throw new InvalidConversionException(
                "Cannot convert " + Datatype + " to Int32.");
        }

        public override sealed long GetValueAsInt64()
        {
            return GetValueAsInt64(0);
        }

        public override sealed long GetValueAsInt64(int index)
        {
            if (index >= NumValues)
            {
                throw new IndexOutOfRangeException("Invalid index: " + index
                        + " NumValues = " + NumValues + ".");
            }
            return GetValueAsInt64Impl(index);
        }

        /// <summary>
        /// CHAR and INT32 widen exactly. FLOAT32 and FLOAT64 are cast and truncate toward zero; for
        /// example, 5.99 gives 5. BOOL and all other datatypes reach InvalidConversionException.
        /// </summary>
        public Int64 GetValueAsInt64Impl(int index)
        {
            switch (Datatype)
            {
                case Schema.Datatype.CHAR:
                    return rawCharValue(index);
                case Schema.Datatype.INT32:
                    return rawInt32Value(index);
                case Schema.Datatype.INT64:
                    return rawInt64Value(index);
                case Schema.Datatype.FLOAT32:
                    return (Int64)rawFloat32Value(index);
                case Schema.Datatype.FLOAT64:
                    return (Int64)rawFloat64Value(index);
            }
            throw new InvalidConversionException(
                "Cannot convert " + Datatype + " to Int64.");
        }

        public override sealed float GetValueAsFloat32()
        {
            return GetValueAsFloat32(0);
        }

        public override sealed float GetValueAsFloat32(int index)
        {
            if (index >= NumValues)
            {
                throw new IndexOutOfRangeException("Invalid index: " + 
                    index + " NumValues = " + NumValues + ".");
            }
            return GetValueAsFloat32Impl(index);
        }

        /// <summary>
        /// Accepts only CHAR, INT32 and FLOAT32. INT64 and FLOAT64 throw rather than narrow. An
        /// INT32 can round in float: 16777217 becomes 16777216.
        /// </summary>
        public float GetValueAsFloat32Impl(int index)
        {
            switch (Datatype)
            {
                case Schema.Datatype.CHAR:
                    return rawCharValue(index);
                case Schema.Datatype.INT32:
                    return rawInt32Value(index);
                case Schema.Datatype.FLOAT32:
                    return rawFloat32Value(index);
            }

            throw new InvalidConversionException(
                "Cannot convert " + Datatype + " to Float32.");
        }

        public override sealed double GetValueAsFloat64()
        {
            return GetValueAsFloat64(0);
        }

        public override sealed double GetValueAsFloat64(int index)
        {
            if (index >= NumValues)
            {
                throw new IndexOutOfRangeException(
                    "Invalid index: " + index
                        + " NumValues = " + NumValues + ".");
            }
            return GetValueAsFloat64Impl(index);
        }

        /// <summary>
        /// Accepts CHAR and every numeric datatype. INT64 values beyond 2^53 can round to the
        /// nearest double. BOOL and all non-numeric datatypes throw.
        /// </summary>
        public double GetValueAsFloat64Impl(int index)
        {
            switch (Datatype)
            {
                case Schema.Datatype.CHAR:
                    return rawCharValue(index);
                case Schema.Datatype.INT32:
                    return rawInt32Value(index);
                case Schema.Datatype.INT64:
                    return rawInt64Value(index);
                case Schema.Datatype.FLOAT32:
                    return rawFloat32Value(index);
                case Schema.Datatype.FLOAT64:
                    return rawFloat64Value(index);
            }

            throw new InvalidConversionException(
                "Cannot convert " + Datatype + " to Float64.");
        }

        public override sealed String GetValueAsString()
        {
            return GetValueAsString(0);
        }

        public override sealed String GetValueAsString(int index)
        {
            if (index >= NumValues)
            {
                throw new IndexOutOfRangeException(
                    "Invalid index: " + index + " NumValues = "
                    + NumValues + ".");
            }
            return GetValueAsStringImpl(index);
        }

        /// <summary>
        /// The enumeration test comes before the datatype switch, so an enumeration element yields
        /// its constant's name whatever the underlying datatype. BOOL gives lower-case "true" or
        /// "false". CHAR gives a one-character string. INT32, INT64 and the float types are
        /// formatted through Convert.ToString or ToString under the current culture. Sequence,
        /// choice and any other unlisted datatype throw.
        /// </summary>
        public string GetValueAsStringImpl(int index)
        {
            if (isEnumerationType())
            {
                ConstantImpl value = rawEnumerationValue(index);
                return value.Name.ToString();
            }
            switch (Datatype)
            {
                case Schema.Datatype.STRING:
                    return rawStringValue(index);
                case Schema.Datatype.BOOL:
                    if (!rawBoolValue(index))
                    {
                        return "false";
                    }
                    else
                    {
                        return "true";
                    }
                case Schema.Datatype.CHAR:
                    char[] c = { rawCharValue(index) };
                    return new String(c);
                case Schema.Datatype.INT32:
                    return Convert.ToString(rawInt32Value(index));
                case Schema.Datatype.INT64:
                    return Convert.ToString(rawInt64Value(index));
                case Schema.Datatype.FLOAT32:
                    return rawFloat32Value(index).ToString();
                case Schema.Datatype.FLOAT64:
                    return rawFloat64Value(index).ToString();
                case Schema.Datatype.DATE:
                case Schema.Datatype.DATETIME:
                case Schema.Datatype.TIME:

                    // All three temporal datatypes go through rawDatetimeValue, not through
                    // rawDateValue or rawTimeValue. The text is whatever the stored Datetime's
                    // ToString produces.
                    return rawDatetimeValue(index).ToString();
                case Schema.Datatype.BYTEARRAY:
                    byte[] buffer = rawBytesValue(index);
                    StringBuilder builder = new StringBuilder();
                    // The whole buffer, offset 0 to its full length, is rendered by
                    // PrintUtil.hexDump into the builder, and that text is returned.
                    PrintUtil.hexDump(builder, buffer, 0, buffer.Length);
                    return builder.ToString();
                default:
                    throw new InvalidConversionException(
                        "Cannot convert " + Datatype + " to String.");
            }
        }

        public override sealed byte[] GetValueAsBytes()
        {
            return GetValueAsBytes(0);
        }

        /// <summary>
        /// There is no conversion step. Whether a datatype yields bytes is decided by rawBytesValue
        /// alone, and the base hook throws InvalidConversionException.
        /// </summary>
        public override sealed byte[] GetValueAsBytes(int index)
        {
            if (index >= NumValues)
            {
                throw new IndexOutOfRangeException();
            }
            return rawBytesValue(index);
        }

        public override sealed Datetime GetValueAsDatetime()
        {
            return GetValueAsDatetime(0);
        }

        /// <summary>
        /// Returned straight from rawDatetimeValue after the index check. There is no datatype
        /// switch, so support depends entirely on the subclass hook.
        /// </summary>
        public override sealed Datetime GetValueAsDatetime(int index)
        {
            if (index >= NumValues)
            {
                throw new IndexOutOfRangeException("Invalid index: " + index +
                " NumValues = " + NumValues + ".");
            }
            return rawDatetimeValue(index);
        }

        public override sealed Datetime GetValueAsDate()
        {
            return GetValueAsDate(0);
        }

        /// <summary>
        /// Uses rawDateValue, a separate hook from rawDatetimeValue, so a subclass can serve
        /// date-only reads differently.
        /// </summary>
        public override sealed Datetime GetValueAsDate(int index)
        {
            if (index >= NumValues)
            {
                throw new IndexOutOfRangeException(
                    "Invalid index: " + index + " NumValues = " + NumValues + ".");
            }
            return rawDateValue(index);
        }

        public override sealed Datetime GetValueAsTime()
        {
            return GetValueAsTime(0);
        }

        /// <summary>
        /// Uses rawTimeValue, which a subclass overrides separately from the other temporal hooks.
        /// </summary>
        public override sealed Datetime GetValueAsTime(int index)
        {
            if (index >= NumValues)
            {
                throw new IndexOutOfRangeException(
                    "Invalid index: " + index + " NumValues = " + NumValues + ".");
            }
            return rawTimeValue(index);
        }

        public override sealed Constant GetValueAsEnumeration()
        {
            return GetValueAsEnumeration(0);
        }

        /// <summary>
        /// Rejects a definition that is not an enumeration before reading. The index is then handed
        /// straight to rawEnumerationValue, and that hook determines what an out-of-range position
        /// does.
        /// </summary>
        public override sealed Constant GetValueAsEnumeration(int index)
        {
            if (!isEnumerationType())
            {
                throw new InvalidConversionException(
                    "Cannot convert " + Datatype + " to Enumeration.");
            }
            return rawEnumerationValue(index);
        }

        public override sealed Name GetValueAsName()
        {
            return GetValueAsName(0);
        }

        /// <summary>
        /// Same enumeration check as GetValueAsEnumeration. It returns the stored constant's Name,
        /// which is the name GetValueAsStringImpl renders as text.
        /// </summary>
        public override sealed Name GetValueAsName(int index)
        {
            if (!isEnumerationType())
            {
                throw new InvalidConversionException(
                    "Cannot convert " + Datatype + " to Enumeration");
            }
            return rawEnumerationValue(index).Name;
        }

        public override sealed Element GetValueAsElement()
        {
            return GetValueAsElement(0);
        }

        /// <summary>
        /// Only SEQUENCE and CHOICE datatypes yield a nested element, read from rawElementValue at
        /// the given index. Every other datatype throws InvalidConversionException.
        /// </summary>
        public override sealed Element GetValueAsElement(int index)
        {
            switch (Datatype)
            {
                case Schema.Datatype.SEQUENCE:
                case Schema.Datatype.CHOICE:
                    return rawElementValue(index);
                default:
                    throw new InvalidConversionException(
                        "Cannot convert array element from: " + Datatype
                            + " to Element");
            }
        }

        public virtual Object valueAsObject()
        {
            return valueAsObject(0);
        }

        /// <summary>
        /// Virtual so subclasses can box their value differently. The default delegates to
        /// rawObjectValue.
        /// </summary>
        public virtual object valueAsObject(int index)
        {
            return rawObjectValue(index);
        }

        public override sealed bool HasElement(Name name)
        {
            return HasElement(name, false);
        }

        /// <summary>
        /// Any exception from the lookup is swallowed and reported as false. An element whose
        /// positional hook is the base one throws NotSupportedException, so it simply reports
        /// having no children. Example: a present but null child gives true &amp;&amp; (false ||
        /// true) = true when excludeNullElements is false, and true &amp;&amp; (false || false) =
        /// false when it is true.
        /// </summary>
        public override sealed bool HasElement(Name name, bool excludeNullElements)
        {
            try
            {
                Element element = elementImplWithoutCreating(name);
                return element != null && (!element.IsNull || !excludeNullElements);
            }
            catch (Exception)
            {
                // Intentionally left blank
            }
            return false;
        }

        public override sealed bool HasElement(String name)
        {
            return HasElement(name, false);
        }

        /// <summary>
        /// The &amp;&amp; stops early, so Name.GetName runs only when Name.HasName returns true for
        /// the string.
        /// </summary>
        public override sealed bool HasElement(String name, bool excludeNullElements)
        {
            return Name.HasName(name) && HasElement(Name.GetName(name), excludeNullElements);
        }

        /// <summary>
        /// Positional access goes to elementImplAt, which throws NotSupportedException unless a
        /// subclass overrides it.
        /// </summary>
        public override sealed Element GetElement(int position)
        {
            return elementImplAt(position);
        }

        public override sealed Element GetElement(Name name)
        {
            return GetElementImpl(name);
        }

        /// <summary>
        /// Read-only elements look the child up without creating it. A null result or a
        /// NotSupportedException from the positional hook both become NotFoundException, so callers
        /// see one exception type for a missing name. Writable elements call elementImpl, whose
        /// base version throws NotFoundException.
        /// </summary>
        private ElementImpl GetElementImpl(Name name)
        {
            if (d_isReadOnly)
            {
                try
                {
                    ElementImpl el = elementImplWithoutCreating(name);
                    if (el != null)
                    {
                        return el;
                    }

                    // Thrown inside the try but not caught there, because the catch takes only
                    // NotSupportedException. Both paths produce the same message.
                    throw new NotFoundException(name + " not found in: " + Name);
                }
                catch (NotSupportedException)
                {
                    throw new NotFoundException(name + " not found in: " + Name);
                }
            }
            
            return elementImpl(name);
        }

        public override sealed Element GetElement(String name)
        {
            return GetElementImpl(name);
        }

        /// <summary>
        /// An unknown string fails through Name.HasName with NotFoundException before any lookup. A
        /// known one continues through the Name overload and its read-only handling.
        /// </summary>
        private ElementImpl GetElementImpl(string name)
        {
            if (Name.HasName(name))
            {
                return GetElementImpl(Name.GetName(name));
            }

            throw new NotFoundException(name + " not found in: " + Name);
        }

        /// <summary>
        /// Pattern shared by every GetElementAs* pair. Find the named child, which throws
        /// NotFoundException if absent. Reject a child whose NumValues is 0, such as a null scalar.
        /// Then convert value 0 with the unchecked *Impl form, since the NumValues test already
        /// covers index 0. The message names the parent's type through TypeDefinition.Name.
        /// </summary>
        public override sealed bool GetElementAsBool(Name name)
        {
            ElementImpl element = GetElementImpl(name);
            if (element.NumValues <= 0)
            {
                throw new NotFoundException(name + " has no value in "
                        + TypeDefinition.Name + ".");
            }
            return element.GetValueAsBoolImpl(0);
        }

        /// <summary>
        /// The string overload differs from the Name overload only in its message, which prefixes
        /// "Name: " to the requested name.
        /// </summary>
        public override sealed bool GetElementAsBool(String name)
        {
            ElementImpl element = GetElementImpl(name);
            if (element.NumValues <= 0)
            {
                throw new NotFoundException("Name: " + name
                        + " has no value in " + TypeDefinition.Name + ".");
            }
            return element.GetValueAsBoolImpl(0);
        }

        /// <summary>
        /// Conversion rules are those of GetValueAsCharImpl. A BOOL child, for example, yields 'T'
        /// or 'F'.
        /// </summary>
        public override sealed char GetElementAsChar(Name name)
        {
            ElementImpl element = GetElementImpl(name);
            if (element.NumValues <= 0)
            {
                throw new NotFoundException(name + " has no value in "
                        + TypeDefinition.Name + ".");
            }
            return element.GetValueAsCharImpl(0);
        }

        public override sealed char GetElementAsChar(String name)
        {
            ElementImpl element = GetElementImpl(name);
            if (element.NumValues <= 0)
            {
                throw new NotFoundException("Name: " + name
                        + " has no value in " + TypeDefinition.Name + ".");
            }
            return element.GetValueAsCharImpl(0);
        }

        /// <summary>
        /// Follows GetValueAsInt32Impl. An INT64 child throws, and a FLOAT64 child outside the int
        /// range throws.
        /// </summary>
        public override sealed int GetElementAsInt32(Name name)
        {
            ElementImpl element = GetElementImpl(name);
            if (element.NumValues <= 0)
            {
                throw new NotFoundException(name + " has no value in "
                        + TypeDefinition.Name + ".");
            }
            return element.GetValueAsInt32Impl(0);
        }

        public override sealed int GetElementAsInt32(String name)
        {
            ElementImpl element = GetElementImpl(name);
            if (element.NumValues <= 0)
            {
                throw new NotFoundException("Name: " + name
                        + " has no value in " + TypeDefinition.Name + ".");
            }
            return element.GetValueAsInt32Impl(0);
        }

        /// <summary>
        /// Follows GetValueAsInt64Impl, so float children are truncated toward zero.
        /// </summary>
        public override sealed long GetElementAsInt64(Name name)
        {
            ElementImpl element = GetElementImpl(name);
            if (element.NumValues <= 0)
            {
                throw new NotFoundException(name + " has no value in "
                        + TypeDefinition.Name + ".");
            }
            return element.GetValueAsInt64Impl(0);
        }

        public override sealed long GetElementAsInt64(String name)
        {
            ElementImpl element = GetElementImpl(name);
            if (element.NumValues <= 0)
            {
                throw new NotFoundException("Name: " + name
                        + " has no value in " + TypeDefinition.Name + ".");
            }
            return element.GetValueAsInt64Impl(0);
        }

        /// <summary>
        /// Follows GetValueAsFloat64Impl, which accepts CHAR and every numeric datatype.
        /// </summary>
        public override sealed double GetElementAsFloat64(Name name)
        {
            ElementImpl element = GetElementImpl(name);
            if (element.NumValues <= 0)
            {
                throw new NotFoundException(name + " has no value in "
                        + TypeDefinition.Name + ".");
            }
            return element.GetValueAsFloat64Impl(0);
        }

        public override sealed double GetElementAsFloat64(String name)
        {
            ElementImpl element = GetElementImpl(name);
            if (element.NumValues <= 0)
            {
                throw new NotFoundException("Name: " + name
                        + " has no value in " + TypeDefinition.Name + ".");
            }
            return element.GetValueAsFloat64Impl(0);
        }

        /// <summary>
        /// Follows GetValueAsFloat32Impl, so INT64 and FLOAT64 children throw
        /// InvalidConversionException.
        /// </summary>
        public override sealed float GetElementAsFloat32(Name name)
        {
            ElementImpl element = GetElementImpl(name);
            if (element.NumValues <= 0)
            {
                throw new NotFoundException(name + " has no value in "
                        + TypeDefinition.Name + ".");
            }
            return element.GetValueAsFloat32Impl(0);
        }

        public override sealed float GetElementAsFloat32(String name)
        {
            ElementImpl element = GetElementImpl(name);
            if (element.NumValues <= 0)
            {
                throw new NotFoundException("Name: " + name
                        + " has no value in " + TypeDefinition.Name + ".");
            }
            return element.GetValueAsFloat32Impl(0);
        }

        /// <summary>
        /// Follows GetValueAsStringImpl. An enumeration child yields its constant's name, and a
        /// byte-array child yields a hex dump.
        /// </summary>
        public override sealed String GetElementAsString(Name name)
        {
            ElementImpl element = GetElementImpl(name);
            if (element.NumValues <= 0)
            {
                throw new NotFoundException(name + " has no value in "
                        + TypeDefinition.Name + ".");
            }
            return element.GetValueAsStringImpl(0);
        }

        public override sealed String GetElementAsString(String name)
        {
            ElementImpl element = GetElementImpl(name);
            if (element.NumValues <= 0)
            {
                throw new NotFoundException("Name: " + name
                        + " has no value in " + TypeDefinition.Name + ".");
            }
            return element.GetValueAsStringImpl(0);
        }

        /// <summary>
        /// Reads the child's rawBytesValue directly, with no datatype conversion.
        /// </summary>
        public override sealed byte[] GetElementAsBytes(Name name)
        {
            ElementImpl element = GetElementImpl(name);
            if (element.NumValues <= 0)
            {
                throw new NotFoundException(name + " has no value in "
                        + TypeDefinition.Name + ".");
            }
            return element.rawBytesValue(0);
        }

        public override sealed byte[] GetElementAsBytes(String name)
        {
            ElementImpl element = GetElementImpl(name);
            if (element.NumValues <= 0)
            {
                throw new NotFoundException("Name: " + name
                        + " has no value in " + TypeDefinition.Name + ".");
            }
            return element.rawBytesValue(0);
        }

        /// <summary>
        /// Reads rawDatetimeValue directly, so support depends on the child's subclass.
        /// </summary>
        public override sealed Datetime GetElementAsDatetime(Name name)
        {
            ElementImpl element = GetElementImpl(name);
            if (element.NumValues <= 0)
            {
                throw new NotFoundException(name + " has no value in "
                        + TypeDefinition.Name + ".");
            }
            return element.rawDatetimeValue(0);
        }

        public override sealed Datetime GetElementAsDatetime(String name)
        {
            ElementImpl element = GetElementImpl(name);
            if (element.NumValues <= 0)
            {
                throw new NotFoundException("Name: " + name
                        + " has no value in " + TypeDefinition.Name + ".");
            }
            return element.rawDatetimeValue(0);
        }

        /// <summary>
        /// Uses the child's rawDateValue hook rather than rawDatetimeValue.
        /// </summary>
        public override sealed Datetime GetElementAsDate(Name name)
        {
            ElementImpl element = GetElementImpl(name);
            if (element.NumValues <= 0)
            {
                throw new NotFoundException(name + " has no value in "
                        + TypeDefinition.Name + ".");
            }
            return element.rawDateValue(0);
        }

        public override sealed Datetime GetElementAsDate(String name)
        {
            ElementImpl element = GetElementImpl(name);
            if (element.NumValues <= 0)
            {
                throw new NotFoundException("Name: " + name
                        + " has no value in " + TypeDefinition.Name + ".");
            }
            return element.rawDateValue(0);
        }

        /// <summary>
        /// Uses the child's rawTimeValue hook.
        /// </summary>
        public override sealed Datetime GetElementAsTime(Name name)
        {
            ElementImpl element = GetElementImpl(name);
            if (element.NumValues <= 0)
            {
                throw new NotFoundException(name + " has no value in "
                        + TypeDefinition.Name + ".");
            }
            return element.rawTimeValue(0);
        }

        public override sealed Datetime GetElementAsTime(String name)
        {
            ElementImpl element = GetElementImpl(name);
            if (element.NumValues <= 0)
            {
                throw new NotFoundException("Name: " + name + " has no value in " + TypeDefinition.Name + ".");
            }
            return element.rawTimeValue(0);
        }

        /// <summary>
        /// Calls the public GetValueAsName, so a child that is not an enumeration fails with
        /// InvalidConversionException after the NumValues test.
        /// </summary>
        public override sealed Name GetElementAsName(Name name)
        {
            ElementImpl element = GetElementImpl(name);
            if (element.NumValues <= 0)
            {
                throw new NotFoundException(name + " has no value in "
                        + TypeDefinition.Name + ".");
            }
            return element.GetValueAsName(0);
        }

        public override sealed Name GetElementAsName(String name)
        {
            ElementImpl element = GetElementImpl(name);
            if (element.NumValues <= 0)
            {
                throw new NotFoundException("Name: " + name
                        + " has no value in " + TypeDefinition.Name + ".");
            }
            return element.GetValueAsName(0);
        }

        /// <summary>
        /// choiceImpl throws NotSupportedException in this base, so only choice subclasses return a
        /// selection.
        /// </summary>
        public override sealed Element GetChoice()
        {
            return choiceImpl();
        }

        public override sealed void Print(Stream output)
        {
            // The StreamWriter is flushed but not disposed here, so the caller's stream stays
            // open.
            StreamWriter streamWriter = new StreamWriter(output);
            // Delegates to the TextWriter overload, so both Print forms share printProxy and the
            // same value 4.
            Print(streamWriter);
            // Without the flush, text still buffered in the StreamWriter might not reach output
            // before the method returns.
            streamWriter.Flush();
        }

        public override sealed void Print(TextWriter writer)
        {
            printProxy(new ProxyWriter(writer, 4));
        }

        /// <summary>
        /// Renders into an in-memory StringWriter. An IOException from printProxy yields an empty
        /// string, while any other exception type still propagates to the caller.
        /// </summary>
        public override string ToString()
        {
            try
            {
                StringWriter writer = new StringWriter();
                printProxy(new ProxyWriter(writer, 4));
                return writer.ToString();
            }
            catch (IOException)
            {
                // Intentionally eat the exception
            }

            return "";
        }

        /// <summary>
        /// The read-only check comes first, then appendElementImpl. The base version of that hook
        /// throws NotSupportedException, so an append on a non-array element fails here.
        /// </summary>
        public override sealed Element AppendElement()
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            return appendElementImpl();
        }

        /// <summary>
        /// Every AppendValue overload follows this order: reject read-only with
        /// NotSupportedException, then hand the value to the matching appendValueImpl overload.
        /// Each appendValueImpl in this base throws NotSupportedException.
        /// </summary>
        public override sealed void AppendValue(bool value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            appendValueImpl(value);
        }

        public override sealed void AppendValue(char value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            appendValueImpl(value);
        }

        public override sealed void AppendValue(int value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            appendValueImpl(value);
        }

        public override sealed void AppendValue(long value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            appendValueImpl(value);
        }

        public override sealed void AppendValue(double value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            appendValueImpl(value);
        }

        public override sealed void AppendValue(float value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            appendValueImpl(value);
        }

        /// <summary>
        /// Reference-typed values are null-checked here and rejected with
        /// InvalidConversionException before the hook runs. The Constant, Name and String overloads
        /// do the same.
        /// </summary>
        public override sealed void AppendValue(Datetime value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            if (value == null)
            {
                throw new InvalidConversionException("Null value not allowed.");
            }
            appendValueImpl(value);
        }

        public override sealed void AppendValue(Constant value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            if (value == null)
            {
                throw new InvalidConversionException("Null value not allowed.");
            }
            appendValueImpl(value);
        }

        public override sealed void AppendValue(Name value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            if (value == null)
            {
                throw new InvalidConversionException("Null value not allowed.");
            }
            appendValueImpl(value);
        }

        public override sealed void AppendValue(String value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            if (value == null)
            {
                throw new InvalidConversionException("Null value not allowed.");
            }
            appendValueImpl(value);
        }

        /// <summary>
        /// No null test is made in this overload, so a null array reaches appendValueImpl
        /// unchanged.
        /// </summary>
        public override sealed void AppendValue(byte[] value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            appendValueImpl(value);
        }

        /// <summary>
        /// Storing a whole Element by name goes to setElementImpl. The base version of that hook
        /// throws NotFoundException for any name.
        /// </summary>
        internal override sealed void SetElement(Name name, Element element)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, element);
        }

        internal override sealed void SetElement(String name, Element element)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, element);
        }

        /// <summary>
        /// Every SetElement value overload checks read-only, then setElementImpl resolves the named
        /// child through elementImpl. The value is written at index 0 of that child through
        /// setElementValue.
        /// </summary>
        public override sealed void SetElement(Name name, bool value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        public override sealed void SetElement(String name, bool value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        public override sealed void SetElement(Name name, char value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        public override sealed void SetElement(String name, char value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        public override sealed void SetElement(Name name, int value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        public override sealed void SetElement(String name, int value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        public override sealed void SetElement(Name name, Int64 value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        public override sealed void SetElement(String name, Int64 value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        public override sealed void SetElement(Name name, double value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        public override sealed void SetElement(String name, double value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        public override sealed void SetElement(Name name, float value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        public override sealed void SetElement(String name, float value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        public override sealed void SetElement(Name name, Datetime value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        public override sealed void SetElement(String name, Datetime value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        public override sealed void SetElement(Name name, Constant value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        public override sealed void SetElement(String name, Constant value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        public override sealed void SetElement(Name name, Name value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element");
            }
            setElementImpl(name, value);
        }

        public override sealed void SetElement(String name, Name value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element");
            }
            setElementImpl(name, value);
        }

        public override sealed void SetElement(Name name, String value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        public override sealed void SetElement(String name, String value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        public override sealed void SetElement(Name name, byte[] value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        public override sealed void SetElement(String name, byte[] value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        /// <summary>
        /// Selecting a choice alternative requires a writable element. setChoiceImpl throws
        /// NotSupportedException unless a choice subclass overrides it.
        /// </summary>
        public override sealed Element SetChoice(Name name)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            return setChoiceImpl(name);
        }

        public override sealed Element SetChoice(String name)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            return setChoiceImpl(name);
        }

        /// <summary>
        /// The index-less SetValue forms write position 0. The indexed forms check read-only and
        /// then defer to setValueImpl, which converts by this element's datatype and leaves bounds
        /// to the setRaw hooks.
        /// </summary>
        public override sealed void SetValue(bool value)
        {
            SetValue(value, 0);
        }

        public override sealed void SetValue(bool value, int index)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setValueImpl(value, index);
        }

        public override sealed void SetValue(char value)
        {
            SetValue(value, 0);
        }

        public override sealed void SetValue(char value, int index)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setValueImpl(value, index);
        }

        public override sealed void SetValue(int value)
        {
            SetValue(value, 0);
        }

        public override sealed void SetValue(int value, int index)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setValueImpl(value, index);
        }

        public override sealed void SetValue(Int64 value)
        {
            SetValue(value, 0);
        }

        public override sealed void SetValue(Int64 value, int index)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setValueImpl(value, index);
        }

        public override sealed void SetValue(float value)
        {
            SetValue(value, 0);
        }

        public override sealed void SetValue(float value, int index)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setValueImpl(value, index);
        }

        public override sealed void SetValue(double value)
        {
            SetValue(value, 0);
        }

        public override sealed void SetValue(double value, int index)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setValueImpl(value, index);
        }

        public override sealed void SetValue(String value)
        {
            SetValue(value, 0);
        }

        public override sealed void SetValue(String value, int index)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setValueImpl(value, index);
        }

        public override sealed void SetValue(byte[] value)
        {
            SetValue(value, 0);
        }

        public override sealed void SetValue(byte[] value, int index)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setValueImpl(value, index);
        }

        public override sealed void SetValue(Datetime value)
        {
            SetValue(value, 0);
        }

        public override sealed void SetValue(Datetime value, int index)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setValueImpl(value, index);
        }

        /// <summary>
        /// Routed to setValueImpl(Constant, int). For an enumeration element, that method requires
        /// the constant to belong to this type's enumerators.
        /// </summary>
        public override sealed void SetValue(Constant constant)
        {
            SetValue(constant, 0);
        }

        public override sealed void SetValue(Constant constant, int index)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setValueImpl(constant, index);
        }

        /// <summary>
        /// Only enumeration elements accept a Name, which selects the enumerator stored at the
        /// given index.
        /// </summary>
        public override sealed void SetValue(Name constant)
        {
            SetValue(constant, 0);
        }

        public override sealed void SetValue(Name constant, int index)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setValueImpl(constant, index);
        }

        public abstract override object Clone();

        public abstract override bool Equals(Object element);

        /// <summary>
        /// Each appendElementImpl and appendValueImpl overload in this base throws the same
        /// NotSupportedException. An append on a scalar, sequence or choice therefore fails unless
        /// the subclass overrides that exact overload.
        /// </summary>
        public virtual ElementImpl appendElementImpl()
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(int attributeId)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(Name name, Element value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(string name, Element value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(Name name, bool value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(string name, bool value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(Name name, char value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(string name, char value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(Name name, int value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(string name, int value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(Name name, Int64 value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(string name, Int64 value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(Name name, double value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(string name, double value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(Name name, float value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(string name, float value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(Name name, Datetime value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(string name, Datetime value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(Name name, Constant value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(string name, Constant value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(Name name, String value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(string name, String value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(Name name, byte[] value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(string name, byte[] value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        /// <summary>
        /// Target of AppendValue(bool). It runs only after the public method's read-only check has
        /// passed.
        /// </summary>
        public virtual void appendValueImpl(bool value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual void appendValueImpl(char value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual void appendValueImpl(int value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual void appendValueImpl(Int64 value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual void appendValueImpl(double value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual void appendValueImpl(float value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual void appendValueImpl(Datetime value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual void appendValueImpl(Constant value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual void appendValueImpl(Name value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual void appendValueImpl(String value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public virtual void appendValueImpl(byte[] value)
        {
            throw new NotSupportedException(
                "Cannot append on a non-array type.");
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }


        /// <summary>
        /// Assigning a whole child Element is unavailable here. The NotFoundException names the
        /// requested child and this element's type.
        /// </summary>
        public virtual void setElementImpl(Name name, Element element)
        {
            throw new NotFoundException(name + " not available in "
                    + TypeDefinition.Name + ".");
        }

        public virtual void setElementImpl(String name, Element element)
        {
            throw new NotFoundException(name + " not available in "
                    + TypeDefinition.Name + ".");
        }

        /// <summary>
        /// The value setters resolve the child through elementImpl, whose base throws
        /// NotFoundException. Only subclasses that override elementImpl accept named values. The
        /// child is written at index 0.
        /// </summary>
        public virtual void setElementImpl(Name name, bool value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(String name, bool value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(Name name, char value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(String name, char value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(Name name, int value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(String name, int value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(Name name, Int64 value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(String name, Int64 value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(Name name, double value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(String name, double value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(Name name, float value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(String name, float value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(Name name, Datetime value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(String name, Datetime value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(Name name, Constant value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(String name, Constant value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(Name name, String value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(String name, String value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(Name name, byte[] value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(String name, byte[] value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(Name name, Name value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(String name, Name value)
        {
            setElementValue(elementImpl(name), value);
        }

        /// <summary>
        /// Calls the public SetValue, so the child's own read-only flag is checked again at this
        /// step. An IndexOutOfRangeException from the child is wrapped in
        /// InvalidConversionException naming the child's type. The child is returned.
        /// </summary>
        private ElementImpl setElementValue(ElementImpl field, bool value) {
            try {
                field.SetValue(value);

            } catch (IndexOutOfRangeException e) {
                throw new InvalidConversionException("Error setting element " + 
                        "value for " + field.TypeDefinition.Name + ".", e);
            }

            return field;
        }

        /// <summary>
        /// Same as the bool form: it passes through the child's public SetValue and its read-only
        /// check.
        /// </summary>
        private ElementImpl setElementValue(ElementImpl field, char value) {
            try {
                field.SetValue(value);
            } catch (IndexOutOfRangeException e) {
                throw new InvalidConversionException("Error setting element " +
                        "value for " + field.TypeDefinition.Name + ".", e);
            }

            return field;
        }

        /// <summary>
        /// From this overload on, setValueImpl is called directly with index 0. The child's
        /// read-only flag is not consulted at this step, only the parent's in the public
        /// SetElement.
        /// </summary>
        private ElementImpl setElementValue(ElementImpl field, int value) {
            try {
                field.setValueImpl(value, 0);
            } catch (IndexOutOfRangeException e) {
                throw new InvalidConversionException("Error setting element " +
                        "value for " + field.TypeDefinition.Name + ".", e);
            }

            return field;
        }

        private ElementImpl setElementValue(ElementImpl field, Int64 value) {
            try {
                field.setValueImpl(value, 0);
            } catch (IndexOutOfRangeException e) {
                throw new InvalidConversionException("Error setting element " +
                        "value for " + field.TypeDefinition.Name + ".", e);
            }

            return field;
        }

        /// <summary>
        /// Reached from setElementImpl(..., float), since float and Single are the same type. A
        /// FLOAT32 or FLOAT64 child stores it.
        /// </summary>
        private ElementImpl setElementValue(ElementImpl field, Single value) {
            try {
                field.setValueImpl(value, 0);
            } catch (IndexOutOfRangeException e) {
                throw new InvalidConversionException("Error setting element " +
                        "value for " + field.TypeDefinition.Name + ".", e);
            }

            return field;
        }

        private ElementImpl setElementValue(ElementImpl field, double value) {
            try {
                field.setValueImpl(value, 0);
            } catch (IndexOutOfRangeException e) {
                throw new InvalidConversionException("Error setting element " +
                        "value for " + field.TypeDefinition.Name + ".", e);
            }

            return field;
        }

        private ElementImpl setElementValue(ElementImpl field, Datetime value) {
            try {
                field.setValueImpl(value, 0);
            } catch (IndexOutOfRangeException e) {
                throw new InvalidConversionException("Error setting element " +
                        "value for " + field.TypeDefinition.Name + ".", e);
            }

            return field;
        }

        private ElementImpl setElementValue(ElementImpl field, Constant value) {
            try {
                field.setValueImpl(value, 0);
            } catch (IndexOutOfRangeException e) {
                throw new InvalidConversionException("Error setting element " +
                        "value for " + field.TypeDefinition.Name + ".", e);
            }

            return field;
        }

        private ElementImpl setElementValue(ElementImpl field, Name value) {
            try {
                field.setValueImpl(value, 0);
            } catch (IndexOutOfRangeException e) {
                throw new InvalidConversionException("Error setting element " +
                        "value for " + field.TypeDefinition.Name + ".", e);
            }

            return field;
        }

        private ElementImpl setElementValue(ElementImpl field, String value) {
            try {
                field.setValueImpl(value, 0);
            } catch (IndexOutOfRangeException e) {
                throw new InvalidConversionException("Error setting element " +
                        "value for " + field.TypeDefinition.Name + ".", e);
            }

            return field;
        }

        private ElementImpl setElementValue(ElementImpl field, byte[] value) {
            try {
                field.setValueImpl(value, 0);
            } catch (IndexOutOfRangeException e) {
                throw new InvalidConversionException("Error setting element " +
                        "value for " + field.TypeDefinition.Name + ".", e);
            }

            return field;
        }

        /// <summary>
        /// Uses the same letter sets as the CHAR branch of GetValueAsBoolImpl. Example: 'f' gives
        /// false, and '1' throws InvalidConversionException naming the character.
        /// </summary>
        private bool charToBoolValue(char value) {
            if (value == 'y' || value == 'Y' || value == 't' || value == 'T') {
                return true;
            }
            if (value == 'n' || value == 'N' || value == 'f' || value == 'F') {
                return false;
            }
            throw new InvalidConversionException("Could not convert " + value + " to Bool.");
        }

        /// <summary>
        /// BOOL stores directly. STRING stores bool.ToString(), which is "True" or "False".
        /// setValueImpl(string) reads that back case-insensitively, so the value round-trips.
        /// Numeric targets throw.
        /// </summary>
        public void setValueImpl(bool value, int index) {
            switch (Datatype) {
            case Schema.Datatype.BOOL:
                setRawBoolValue(value, index);
                break;
            case Schema.Datatype.STRING:
                setRawStringValue(value.ToString(), index);
                break;
            default:
                throw new InvalidConversionException("Cannot convert Bool to " +
                        Datatype + ".");
            }
        }

        /// <summary>
        /// Numeric targets store the character code, not its digit value; for example, '7' stores
        /// 55, not 7. BOOL goes through charToBoolValue, which throws for letters outside its two
        /// sets. STRING stores the one-character text.
        /// </summary>
        public void setValueImpl(char value, int index) {
            switch (Datatype) {
            case Schema.Datatype.BOOL:
                setRawBoolValue(charToBoolValue(value), index);
                break;
            case Schema.Datatype.CHAR:
                setRawCharValue(value, index);
                break;
            case Schema.Datatype.INT32:
                setRawInt32Value(value, index);
                break;
            case Schema.Datatype.INT64:
                setRawInt64Value(value, index);
                break;
            case Schema.Datatype.FLOAT32:
                setRawFloat32Value(value, index);
                break;
            case Schema.Datatype.FLOAT64:
                setRawFloat64Value(value, index);
                break;
            case Schema.Datatype.STRING:
                setRawStringValue(value.ToString(), index);
                break;
            default:
                throw new InvalidConversionException(
                        "Cannot convert Char to " + Datatype + ".");
            }
        }

        /// <summary>
        /// There is no CHAR or BOOL target. An int widens exactly to INT64 and FLOAT64, and may
        /// round in FLOAT32; for example, 16777217 is stored as 16777216.
        /// </summary>
        public void setValueImpl(int value, int index) {
            switch (Datatype) {
            case Schema.Datatype.INT32:
                setRawInt32Value(value, index);
                break;
            case Schema.Datatype.INT64:
                setRawInt64Value(value, index);
                break;
            case Schema.Datatype.FLOAT32:
                setRawFloat32Value(value, index);
                break;
            case Schema.Datatype.FLOAT64:
                setRawFloat64Value(value, index);
                break;
            case Schema.Datatype.STRING:
                setRawStringValue(Convert.ToString(value), index);
                break;
            default:
                throw new InvalidConversionException(
                        "Cannot convert Int32 to " + Datatype + ".");
            }
        }

        /// <summary>
        /// Only INT64, FLOAT64 and STRING accept an Int64. INT32 and FLOAT32 throw, so a long is
        /// never narrowed here. FLOAT64 can round values beyond 2^53.
        /// </summary>
        public void setValueImpl(Int64 value, int index) {
            switch (Datatype) {
            case Schema.Datatype.INT64:
                setRawInt64Value(value, index);
                break;
            case Schema.Datatype.FLOAT64:
                setRawFloat64Value(value, index);
                break;
            case Schema.Datatype.STRING:
                setRawStringValue(Convert.ToString(value), index);
                break;
            default:
                throw new InvalidConversionException(
                        "Cannot convert Int64 to " + Datatype + ".");
            }
        }

        /// <summary>
        /// A float is stored as FLOAT32 or widened to FLOAT64. STRING uses ToString under the
        /// current culture.
        /// </summary>
        public void setValueImpl(Single value, int index) {
            switch (Datatype) {
            case Schema.Datatype.FLOAT32:
                setRawFloat32Value(value, index);
                break;
            case Schema.Datatype.FLOAT64:
                setRawFloat64Value(value, index);
                break;
            case Schema.Datatype.STRING:
                setRawStringValue(value.ToString(), index);
                break;
            default:
                throw new InvalidConversionException(
                        "Cannot convert Float32 to " + Datatype + ".");
            }
        }

        /// <summary>
        /// A double is accepted only by FLOAT64 and STRING. FLOAT32 targets throw rather than
        /// narrow.
        /// </summary>
        public void setValueImpl(double value, int index) {
            switch (Datatype) {
            case Schema.Datatype.FLOAT64:
                setRawFloat64Value(value, index);
                break;
            case Schema.Datatype.STRING:
                setRawStringValue(value.ToString(), index);
                break;
            default:
                throw new InvalidConversionException(
                        "Cannot convert Float64 to " + Datatype + ".");
            }
        }

        /// <summary>
        /// For an enumeration element, the string is used as a key into the type's enumerators
        /// before any datatype switch. A NotFoundException from that lookup becomes
        /// InvalidConversionException, and the matching constant is stored.
        /// </summary>
        public void setValueImpl(string value, int index) {
            if (isEnumerationType()) {
                try
                {
                    ConstantImpl constant = (ConstantImpl)typeImpl().enumerators()[value];
                    setRawEnumerationValue(constant, index);
                }
                catch (NotFoundException)
                {
                    throw new InvalidConversionException(
                        "Cannot convert String to Enumeration");
                }
                return;
            }

            switch (Datatype) {
            case Schema.Datatype.BOOL:
                // The comparison is case-insensitive through ToUpper. "Yes", "TRUE" and "true"
                // store true, "No" and "False" store false, and any other text such as "1" throws.
                if (value.ToUpper().Equals("yes".ToUpper()) ||
                        value.ToUpper().Equals("true".ToUpper())) {
                    setRawBoolValue(true, index);
                    break;
                }
                else if (value.ToUpper().Equals("no".ToUpper()) ||
                        value.ToUpper().Equals("false".ToUpper())) {
                    setRawBoolValue(false, index);
                    break;
                }
                throw new InvalidConversionException(
                        "Cannot convert String to " + Datatype + ".");
            case Schema.Datatype.CHAR:
                // Only a string of exactly one character is accepted. "x" stores 'x', while "" and
                // "xy" throw InvalidConversionException.
                if (value.Length == 1) {
                    setRawCharValue(value[0], index);
                    break;
                }
                throw new InvalidConversionException(
                        "Cannot convert String to " + Datatype + ".");
            case Schema.Datatype.INT32:
                // Int32.Parse follows the current culture. Bad text raises FormatException and too
                // large a value raises OverflowException, not InvalidConversionException; for
                // example, "2147483648" overflows.
                setRawInt32Value(Int32.Parse(value), index);
                break;
            case Schema.Datatype.INT64:
                setRawInt64Value(Int64.Parse(value), index);
                break;
            case Schema.Datatype.FLOAT32:
                // Single.Parse and double.Parse use the current culture, so the decimal separator
                // accepted depends on it.
                setRawFloat32Value(Single.Parse(value), index);
                break;
            case Schema.Datatype.FLOAT64:
                setRawFloat64Value(double.Parse(value), index);
                break;
            case Schema.Datatype.STRING:
                setRawStringValue(value, index);
                break;
            case Schema.Datatype.DATETIME:
                // Each temporal case parses into a fresh Datetime with the matching
                // DatetimeIso8601Util method. All three then store through setRawDatetimeValue.
                Datetime valueDatetime = new Datetime();
                DatetimeIso8601Util.parseDatetimeTz(value, valueDatetime);
                setRawDatetimeValue(valueDatetime, index);
                break;
            case Schema.Datatype.DATE:
                Datetime valueDate = new Datetime();
                DatetimeIso8601Util.parseDateTz(value, valueDate);
                setRawDatetimeValue(valueDate, index);
                break;
            case Schema.Datatype.TIME:
                Datetime valueTime = new Datetime();
                DatetimeIso8601Util.parseTimeTz(value, valueTime);
                setRawDatetimeValue(valueTime, index);
                break;
            default:
                throw new InvalidConversionException(
                        "Cannot convert String to " + Datatype + ".");
            }
        }

        /// <summary>
        /// STRING decodes the whole array as UTF-8; for example, bytes 0x48 0x69 become "Hi".
        /// BYTEARRAY stores the array itself through setRawBytesValue.
        /// </summary>
        public void setValueImpl(byte[] value, int index) {
            switch (Datatype) {
            case Schema.Datatype.STRING:
                setRawStringValue(Encoding.UTF8.GetString(value, 0, value.Length), index);
                break;
            case Schema.Datatype.BYTEARRAY:
                setRawBytesValue(value, index);
                break;
            default:
                throw new InvalidConversionException(
                        "Cannot convert ByteArray to " + Datatype + ".");
            }
        }

        /// <summary>
        /// The temporal datatypes share setRawDatetimeValue. STRING stores the Datetime's ToString
        /// text.
        /// </summary>
        public void setValueImpl(Datetime value, int index) {
            switch (Datatype) {
            case Schema.Datatype.DATE:
            case Schema.Datatype.DATETIME:
            case Schema.Datatype.TIME:
                setRawDatetimeValue(value, index);
                break;
            case Schema.Datatype.STRING:
                setRawStringValue(value.ToString(), index);
                break;
            default:
                throw new InvalidConversionException(
                        "Cannot convert Datetime to " + Datatype + ".");
            }
        }

        /// <summary>
        /// The cast to ConstantImpl raises InvalidCastException for other Constant implementations,
        /// and the outer catch turns it into InvalidConversionException. An enumeration element
        /// requires the constant to be one of this type's enumerators. Otherwise the constant's own
        /// datatype picks the typed overload, so an INT32 constant can land in an INT64, FLOAT32,
        /// FLOAT64 or STRING element. BOOL and BYTEARRAY constants have no case and throw.
        /// </summary>
        public void setValueImpl(Constant value, int index) {
            try {
                ConstantImpl val = (ConstantImpl)value;
                if (isEnumerationType()) {
                    if (typeImpl().enumerators().hasConstant(val)) {
                        setRawEnumerationValue(val, index);
                    } else {
                        throw new InvalidConversionException(
                                "Invalid enum constant.");
                    }
                    return;
                }

                switch (val.Datatype) {
                case Schema.Datatype.CHAR:
                    setValueImpl(val.GetValueAsChar(), index);
                    break;
                case Schema.Datatype.INT32:
                    setValueImpl(val.GetValueAsInt32(), index);
                    break;
                case Schema.Datatype.INT64:
                    setValueImpl(val.GetValueAsInt64(), index);
                    break;
                case Schema.Datatype.FLOAT32:
                    setValueImpl(val.GetValueAsFloat32(), index);
                    break;
                case Schema.Datatype.FLOAT64:
                    setValueImpl(val.GetValueAsFloat64(), index);
                    break;
                case Schema.Datatype.STRING:
                    setValueImpl(val.GetValueAsString(), index);
                    break;
                case Schema.Datatype.DATE:
                    // All three temporal constant types are read as a Datetime and then stored
                    // through setValueImpl(Datetime, int).
                    setValueImpl(val.GetValueAsDatetime(), index);
                    break;
                case Schema.Datatype.DATETIME:
                    setValueImpl(val.GetValueAsDatetime(), index);
                    break;
                case Schema.Datatype.TIME:
                    setValueImpl(val.GetValueAsDatetime(), index);
                    break;
                default:
                    throw new InvalidConversionException(
                            "Invalid constant type.");
                }
            } catch (InvalidCastException) {
                throw new InvalidConversionException(
                        "Invalid constant class.");
            }
        }

        /// <summary>
        /// Only enumeration elements accept a Name, which looks up an enumerator. An unknown name
        /// raises InvalidConversionException. If the looked-up entry is not a ConstantImpl, the
        /// outer catch reports it the same way.
        /// </summary>
        public void setValueImpl(Name value, int index) {
            try {
                if (isEnumerationType()) {
                    try {
                        ConstantImpl constant = (ConstantImpl)typeImpl().enumerators()[value];
                        setRawEnumerationValue(constant, index);
                    } catch (NotFoundException) {
                        throw new InvalidConversionException(
                                "Invalid enum constant");
                    }
                } else {
                    throw new InvalidConversionException(
                            "Invalid value");
                }

            } catch (InvalidCastException) {
                throw new InvalidConversionException(
                        "Invalid constant class");
            }
        }

        /// <summary>
        /// Default read hooks. Each throws InvalidConversionException naming this element's
        /// datatype. A subclass overrides exactly the hooks its storage supports, and the
        /// converters above decide which hook a requested type reaches.
        /// </summary>
        protected internal virtual bool rawBoolValue(int index) {
            throw new InvalidConversionException("Cannot convert " + Datatype + " to Bool.");
        }

        protected internal virtual char rawCharValue(int index) {
            throw new InvalidConversionException("Cannot convert " + Datatype + " to Char.");
        }

        public virtual int rawInt32Value(int index) {
            throw new InvalidConversionException("Cannot convert " + Datatype + " to Int32.");
        }

        public virtual Int64 rawInt64Value(int index) {
            throw new InvalidConversionException("Cannot convert " + Datatype + " to Int64.");
        }

        public virtual float rawFloat32Value(int index) {
            throw new InvalidConversionException("Cannot convert " + Datatype + " to Float32.");
        }

        public virtual double rawFloat64Value(int index) {
            throw new InvalidConversionException("Cannot convert " + Datatype + " to Float64.");
        }

        public virtual string rawStringValue(int index) {
            throw new InvalidConversionException("Cannot convert " + Datatype + " to String.");
        }

        protected internal virtual byte[] rawBytesValue(int index) {
            throw new InvalidConversionException("Cannot convert " + Datatype + " to ByteArray.");
        }

        protected internal virtual Datetime rawDatetimeValue(int index) {
            throw new InvalidConversionException("Cannot convert " + Datatype + " to Datetime.");
        }

        protected internal virtual Datetime rawDateValue(int index) {
            throw new InvalidConversionException("Cannot convert " + Datatype + " to Date.");
        }

        protected internal virtual Datetime rawTimeValue(int index) {
            throw new InvalidConversionException("Cannot convert " + Datatype + " to Time.");
        }

        /// <summary>
        /// Read by GetValueAsEnumeration, GetValueAsName and the enumeration branch of
        /// GetValueAsStringImpl.
        /// </summary>
        protected internal virtual ConstantImpl rawEnumerationValue(int index) {
            throw new InvalidConversionException("Cannot convert " + Datatype + " to Enumeration.");
        }

        /// <summary>
        /// Default behind GetValue. A subclass that does not override it makes GetValue throw.
        /// </summary>
        protected internal virtual Object rawObjectValue(int index) {
            throw new InvalidConversionException("Cannot convert " + Datatype + " to Object.");
        }

        /// <summary>
        /// Source for GetValueAsElement on sequence and choice elements.
        /// </summary>
        protected internal virtual ElementImpl rawElementValue(int index) {
            throw new InvalidConversionException("Cannot convert " + Datatype + " to Element.");
        }

        /// <summary>
        /// Default write hooks. Each throws InvalidConversionException, so any setValueImpl target
        /// the subclass does not store fails here.
        /// </summary>
        protected internal virtual void setRawBoolValue(bool value, int index) {
            throw new InvalidConversionException("Cannot convert Bool to" + Datatype + ".");
        }

        protected internal virtual void setRawCharValue(char value, int index) {
            throw new InvalidConversionException("Cannot convert Char to" + Datatype + ".");
        }

        protected internal virtual void setRawInt32Value(int value, int index) {
            throw new InvalidConversionException("Cannot convert Int32 to" + Datatype + ".");
        }

        protected internal virtual void setRawInt64Value(Int64 value, int index) {
            throw new InvalidConversionException("Cannot convert Int64 to" + Datatype + ".");
        }

        protected internal virtual void setRawFloat32Value(Single value, int index) {
            throw new InvalidConversionException("Cannot convert Float32 to" + Datatype + ".");
        }

        protected internal virtual void setRawFloat64Value(double value, int index) {
            throw new InvalidConversionException("Cannot convert Float64 to" + Datatype + ".");
        }

        protected internal virtual void setRawStringValue(String value, int index) {
            throw new InvalidConversionException("Cannot convert String to" + Datatype + ".");
        }

        protected internal virtual void setRawBytesValue(byte[] value, int index) {
            throw new InvalidConversionException("Cannot convert ByteArray to" + Datatype + ".");
        }

        protected internal virtual void setRawDatetimeValue(Datetime value, int index) {
            throw new InvalidConversionException("Cannot convert Datetime to" + Datatype + ".");
        }

        /// <summary>
        /// Shared by the string, Constant and Name setters once an enumerator has been found.
        /// </summary>
        protected internal virtual void setRawEnumerationValue(ConstantImpl value, int index) {
            throw new InvalidConversionException("Cannot convert Enumeration to" + Datatype + ".");
        }

        /// <summary>
        /// Called nowhere in this class. The default throws like the other write hooks.
        /// </summary>
        protected internal virtual void setRawObjectValue(Object value, int index) {
            throw new InvalidConversionException("Cannot convert Object to" + Datatype + ".");
        }

        /// <summary>
        /// Sends one child to the manipulator according to its shape. Arrays go to
        /// manipulateArrayField. Composites and choices are passed whole with their AttributeInfo
        /// and return 0. Enumerations go to manipulateEnumerationField, and other scalars to
        /// manipulatePrimitiveField. Any exception inside the try is logged at Verbose when enabled
        /// and becomes -1.
        /// </summary>
        protected internal virtual int manipulateField(ElementImpl field, AttributeManipulator manipulator) {
            // Computed before the try, so an exception while fetching the attribute info
            // propagates instead of becoming -1.
            AttributeInfo ainfo = field.definitionImpl().attributeInfo();
                
            try {
                if (field.IsArray) {
                    return manipulateArrayField(field, manipulator);
                } else if (field.IsComposite) {
                    // A composite that is not an ElementImplComposite still fails at the cast on
                    // the next line. The catch then turns that failure into -1.
                    Trace.Assert(field is ElementImplComposite);
                    manipulator.manipulateAttribute((ElementImplComposite) field, ainfo);
                } else if (field.IsChoice) {
                    Trace.Assert(field is ElementImplChoice);
                    manipulator.manipulateAttribute((ElementImplChoice) field, ainfo);
                } else {
                    // scalar cases
                    if (field.isEnumerationType()) {
                        return manipulateEnumerationField(field, manipulator);
                    }

                    return manipulatePrimitiveField(field, manipulator);
                }
            } catch (Exception e) {
                if (Logger.isLoggable(TraceLevel.Verbose)) {
                    s_logger.log(TraceLevel.Verbose, "Failed to manipulate: " + field.Name, e);
                }
                
                return -1;
            }
                
            return 0;
        }

        /// <summary>
        /// Clears the array's backing list before the manipulator fills it, so existing members are
        /// discarded. Afterwards, the read-only flag is copied onto the new members when this
        /// element is read-only and the constituent from the attribute info is an ElementImpl.
        /// </summary>
        protected internal virtual int manipulateArrayField(ElementImpl field, AttributeManipulator manipulator) {
            AttributeInfo ainfo = field.definitionImpl().attributeInfo();
            ElementImplArray arrayField = (ElementImplArray) field;
            System.Collections.ArrayList  list = arrayField.getArrayList();
            list.Clear();
            manipulator.manipulateAttribute(arrayField, ainfo);
            
            if (ainfo.arrayConstituent() is ElementImpl && d_isReadOnly) {
                // The count is read once, after the manipulator has filled the list.
                for (int i = 0, cnt = list.Count; i < cnt; ++i) {
                    ((ElementImpl) list[i]).d_isReadOnly = d_isReadOnly;
                }
            }
            
            return 0;
        }

        /// <summary>
        /// Each case passes a typed seed value, and its static type selects the manipulator
        /// overload: true, an empty array, byte 1, 1, 1L, 1f, 1d, "" or a fresh Datetime. The
        /// returned value is stored at index 0 through setValueImpl, so the datatype conversion
        /// rules apply.
        /// </summary>
        protected internal virtual int manipulatePrimitiveField(ElementImpl field, AttributeManipulator manipulator) {
            AttributeInfo ainfo = field.definitionImpl().attributeInfo();
            Schema.Datatype fieldType = field.typeImpl().Datatype;
                
            switch (fieldType) {
            case Schema.Datatype.BOOL:
                {
                    bool value = manipulator.manipulateAttribute(true, ainfo);
                    field.setValueImpl(value, 0);
                }
                break;
            case Schema.Datatype.BYTEARRAY:
                {
                    byte[] value = manipulator.manipulateAttribute(new byte[0], ainfo);
                    field.setValueImpl(value, 0);
                }
                break;
            case Schema.Datatype.CHAR:
                {
                    // The CHAR case goes through the byte overload, and the result is cast to
                    // char; for example, a returned 65 is stored as 'A'.
                    char value = (char) manipulator.manipulateAttribute((byte) 1, ainfo);
                    field.setValueImpl(value, 0);
                }
                break;
            case Schema.Datatype.INT32:
                {
                    int value = manipulator.manipulateAttribute(1, ainfo);
                    field.setValueImpl(value, 0);
                }
                break;
            case Schema.Datatype.INT64:
                {
                    Int64 value = manipulator.manipulateAttribute(1L, ainfo);
                    field.setValueImpl(value, 0);
                }
                break;
            case Schema.Datatype.FLOAT32:
                {
                    Single value = manipulator.manipulateAttribute(1f, ainfo);
                    field.setValueImpl(value, 0);
                }
                break;
            case Schema.Datatype.FLOAT64:
                {
                    double value = manipulator.manipulateAttribute(1d, ainfo);
                    field.setValueImpl(value, 0);
                }
                break;
            case Schema.Datatype.STRING:
                {
                    String value = manipulator.manipulateAttribute("", ainfo);
                    field.setValueImpl(value, 0);
                }
                break;
            case Schema.Datatype.DATE:
            case Schema.Datatype.DATETIME:
            case Schema.Datatype.TIME:
                {
                    // No result is read from this call. The Datetime object passed in is what gets
                    // stored, so the manipulator must fill it in place.
                    Datetime value = new Datetime();
                    manipulator.manipulateAttribute(value, ainfo);
                    field.setValueImpl(value, 0);
                }
                break;
            // Datatypes without a case, such as SEQUENCE, return -1 without calling the
            // manipulator.
            default:
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Finds the enumerator the manipulator selects and stores it at index 0. When none is
        /// found, it returns -1 and logs at Verbose if enabled.
        /// </summary>
        protected int manipulateEnumerationField(ElementImpl field, AttributeManipulator manipulator) {
            AttributeInfo ainfo = field.definitionImpl().attributeInfo();
            ConstantImpl enumConstant = getEnumConstant(ainfo, field.typeImpl().enumerators(), manipulator);
            if (enumConstant == null) {
                if (Logger.isLoggable(TraceLevel.Verbose)) {
                    s_logger.log(TraceLevel.Verbose, "Failed to manipulate " + field.Name +
                        " cannot find enum constant");
                }
                    
                return -1;
            }

            // The cast picks setValueImpl(Constant, int), which checks again that the constant
            // belongs to this type's enumerators before storing.
            field.setValueImpl((Constant)enumConstant, 0);
                
            return 0;
        }

        /// <summary>
        /// For most underlying datatypes, the manipulator yields a primitive that is matched
        /// against the enumerators by value. For STRING it yields an int that is used as an index
        /// into the enumerators, the same index accessField takes from findConstantIndex.
        /// Unsupported datatypes return null after optional logging.
        /// </summary>
        protected ConstantImpl getEnumConstant(AttributeInfo ainfo, ConstantsListImpl enumerators, AttributeManipulator manipulator) {
            Schema.Datatype enumerationType = enumerators.Datatype;
            object constant = null;
            int constantInt = -1;
            bool constantIntType = true;
                
            switch (enumerationType) {
            case Schema.Datatype.BOOL:
                constant = manipulator.manipulateAttribute(true, ainfo);
                break;
            case Schema.Datatype.CHAR:
                // The result is boxed as a char so the value match receives a char, not the byte
                // the manipulator overload takes.
                constant = (char) manipulator.manipulateAttribute((byte) 1, ainfo);
                break;
            case Schema.Datatype.INT32:
                constant = manipulator.manipulateAttribute(1, ainfo);
                break;
            case Schema.Datatype.INT64:
                constant = manipulator.manipulateAttribute(1L, ainfo);
                break;
            case Schema.Datatype.FLOAT32:
                constant = (float) manipulator.manipulateAttribute(1f, ainfo);
                break;
            case Schema.Datatype.FLOAT64:
                constant = (double) manipulator.manipulateAttribute(1d, ainfo);
                break;
            case Schema.Datatype.STRING:
                constantInt = manipulator.manipulateAttribute(0, ainfo);
                // The flag switches the lookup below from value matching to indexing by
                // constantInt.
                constantIntType = false;
                break;
            case Schema.Datatype.DATE:
            case Schema.Datatype.DATETIME:
            case Schema.Datatype.TIME:
                Datetime datetime = new Datetime();
                manipulator.manipulateAttribute(datetime, ainfo);
                constant = datetime;
                break;
            default:
                if (Logger.isLoggable(TraceLevel.Verbose))
                {
                    s_logger.log(TraceLevel.Verbose, "Failed to find enum constant. Invalid data type: " + enumerationType);
                }
                
                return null;
            }

            ConstantImpl enumConstant = (constantIntType ? 
                enumerators.findConstantByPrimitiveValue(constant) :
                (ConstantImpl)enumerators[constantInt]);
                
            return enumConstant;
        }

        /// <summary>
        /// Read-side counterpart of manipulateField. Arrays, composites and choices are visited
        /// whole. Enumerations are visited by their underlying datatype. A nullable scalar with no
        /// values is visited as a typed null. Exceptions are logged at Error and returned as -1,
        /// and 0 means the field was visited or its datatype had no case.
        /// </summary>
        protected internal virtual int accessField(ElementImpl field, AttributeVisitor visitor) {
            try {
                // An enumeration field takes its datatype from its enumerators; for example, an
                // enumeration of INT32 constants is visited as an int, not as a constant.
                Schema.Datatype fieldType = field.isEnumerationType() ?
                    field.definitionImpl().enumerators().Datatype : field.Datatype;
                AttributeInfo ainfo = field.definitionImpl().attributeInfo();
                if (field.IsArray) {
                    visitor.visitAttribute((ElementImplArray) field, ainfo);
                } else if (field.IsComposite) {
                    visitor.visitAttribute((ElementImplComposite) field, ainfo);
                } else if (field.IsChoice) {
                    visitor.visitAttribute((ElementImplChoice) field, ainfo);
                } else {
                    try {
                        switch (fieldType) {
                        case Schema.Datatype.BOOL:
                            if (field.isNullable() && field.NumValues == 0) {
                                visitor.visitAttribute((bool?) null, ainfo);
                            } else {
                                visitor.visitAttribute(field.GetValueAsBool(), ainfo);
                            }
                            break;
                        case Schema.Datatype.CHAR:
                            if (field.isNullable() && field.NumValues == 0) {
                                // CHAR is visited as its int code, and a missing nullable value as
                                // a null int.
                                visitor.visitAttribute((int?) null, ainfo);
                            } else if (field.definitionImpl().isEnumerationType()) {
                                visitor.visitAttribute((int) field.GetValueAsEnumeration().GetValueAsChar(), ainfo);
                            } else {
                                visitor.visitAttribute((int) field.GetValueAsChar(), ainfo);
                            }
                            break;
                        // BYTEARRAY has no nullable branch. A field with no values reaches
                        // GetValueAsBytes, and its exception becomes -1.
                        case Schema.Datatype.BYTEARRAY:
                            visitor.visitAttribute(field.GetValueAsBytes(), ainfo);
                            break;
                        case Schema.Datatype.INT32:
                            if (field.isNullable() && field.NumValues == 0) {
                                visitor.visitAttribute((int?) null, ainfo);
                            } else if (field.definitionImpl().isEnumerationType()) {
                                visitor.visitAttribute(field.GetValueAsEnumeration().GetValueAsInt32(), ainfo);
                            } else {
                                visitor.visitAttribute(field.GetValueAsInt32(), ainfo);
                            }
                            break;
                        case Schema.Datatype.INT64:
                            if (field.isNullable() && field.NumValues == 0) {
                                visitor.visitAttribute((long?) null, ainfo);
                            } else if (field.definitionImpl().isEnumerationType()) {
                                visitor.visitAttribute(field.GetValueAsEnumeration().GetValueAsInt64(), ainfo);
                            } else {
                                visitor.visitAttribute(field.GetValueAsInt64(), ainfo);
                            }
                            break;
                        case Schema.Datatype.FLOAT32:
                            if (field.isNullable() && field.NumValues == 0) {
                                visitor.visitAttribute((float?) null, ainfo);
                            } else if (field.definitionImpl().isEnumerationType()) {
                                visitor.visitAttribute(field.GetValueAsEnumeration().GetValueAsFloat32(), ainfo);
                            } else {
                                visitor.visitAttribute(field.GetValueAsFloat32(), ainfo);
                            }
                            break;
                        case Schema.Datatype.FLOAT64:
                            if (field.isNullable() && field.NumValues == 0) {
                                visitor.visitAttribute((double?) null, ainfo);
                            } else if (field.definitionImpl().isEnumerationType()) {
                                visitor.visitAttribute(field.GetValueAsEnumeration().GetValueAsFloat64(), ainfo);
                            } else {
                                visitor.visitAttribute(field.GetValueAsFloat64(), ainfo);
                            }
                            break;
                        case Schema.Datatype.STRING:
                            if (field.isNullable() && field.NumValues == 0) {
                                visitor.visitAttribute((String) null, ainfo);
                            } else if (field.definitionImpl().isEnumerationType()) {
                                // A STRING enumeration is visited by its position among the
                                // enumerators, which mirrors getEnumConstant's indexed lookup.
                                int index = field.typeImpl().enumerators().findConstantIndex(
                                    (ConstantImpl) field.GetValueAsEnumeration());
                                if (index < 0) { // Index not found
                                    // This return happens inside the inner try without an
                                    // exception, so nothing is logged.
                                    return -1;
                                }
                                visitor.visitAttribute(index, ainfo);
                            } else {
                                visitor.visitAttribute(field.GetValueAsString(), ainfo);
                            }
                            break;
                        case Schema.Datatype.DATE:
                        case Schema.Datatype.DATETIME:
                        case Schema.Datatype.TIME:
                            // The temporal datatypes have no nullable branch and read through
                            // GetValueAsDatetime.
                            visitor.visitAttribute(field.GetValueAsDatetime(), ainfo);
                            break;
                        }
                    } catch (Exception e) {
                        // Conversion failures from the getters, such as an index past NumValues,
                        // end here as -1.
                        s_logger.log(TraceLevel.Error,
                                "failed accessing field.", e);
                        return -1;
                    }
                }
            } catch (Exception e) {
                // Covers failures outside the scalar switch, including the casts to array,
                // composite or choice subclasses.
                s_logger.log(TraceLevel.Error,
                        "failed accessing complext field.", e);
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// The base throws NotSupportedException. HasElement swallows it as false, and
        /// GetElementImpl converts it to NotFoundException.
        /// </summary>
        protected internal virtual ElementImpl elementImplWithoutCreating(int order) {
            throw new NotSupportedException(NOT_A_SEQ_OR_CHOICE);
        }

        /// <summary>
        /// Replaces the definition. Every metadata property and converter reads the new one from
        /// then on.
        /// </summary>
        protected void setDefinitionImpl(SchemaElementDefinitionImpl def) {
            d_definition = def;
        }

        /// <summary>
        /// Default that accepts any state. Subclasses can override it.
        /// </summary>
        public virtual bool IsValid() {
            return true;
        }

        public override sealed bool IsReadOnly {
            get {
                return d_isReadOnly;
            }
        }

        public override bool IsArray
        {
            get
            {
                return false;
            }
        }

        public bool isEnumerationType()
        {
            return definitionImpl().isEnumerationType();
        }

        /// <summary>
        /// True for composite or choice shapes. Both are false in this base, so a plain scalar is
        /// not complex.
        /// </summary>
        public override bool IsComplexType
        {
            get
            {
                return IsComposite || IsChoice;
            }
        }
        
        public virtual bool IsComposite
        {
            get
            {
                return false;
            }
        }
        
        public virtual bool IsChoice
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// accessField uses this with NumValues == 0 to decide when to visit a typed null.
        /// </summary>
        public bool isNullable()
        {
            return d_definition.isNullable();
        }

        public virtual int ID()
        {
            return d_definition.ID();
        }

        public virtual SchemaElementDefinitionImpl definitionImpl()
        {
            return d_definition;
        }

        public virtual SchemaTypeDefinitionImpl typeImpl()
        {
            return d_definition.typeImpl();
        }

        /// <summary>
        /// The base throws NotSupportedException. IsNullValue and GetElement(int) rely on subclass
        /// overrides.
        /// </summary>
        public virtual ElementImpl elementImplAt(int position)
        {
            throw new NotSupportedException(NOT_A_SEQ_OR_CHOICE);
        }

        /// <summary>
        /// Throws NotFoundException, not NotSupportedException. A writable scalar therefore reports
        /// a missing child through GetElementImpl and every setElementImpl value overload.
        /// </summary>
        public virtual ElementImpl elementImpl(Name name)
        {
            throw new NotFoundException(NOT_A_SEQ_OR_CHOICE);  
        }

        public virtual ElementImpl elementImpl(String name)
        {
            throw new NotFoundException(NOT_A_SEQ_OR_CHOICE);
        }

        public virtual ElementImpl choiceImpl()
        {
            throw new NotSupportedException(NOT_A_CHOICE);
        }

        public virtual ElementImpl setChoiceImpl(Name name)
        {
            throw new NotSupportedException(NOT_A_CHOICE);
        }

        public virtual ElementImpl setChoiceImpl(String name)
        {
            throw new NotSupportedException(NOT_A_CHOICE);
        }

        public virtual ElementImpl elementImpl(int id)
        {
            throw new NotSupportedException(NOT_A_SEQ_OR_CHOICE);
        }

        /// <summary>
        /// Returns null for any id, with no exception.
        /// </summary>
        public virtual ElementImpl elementImplWithoutException(int id)
        {
            return null;
        }

        /// <summary>
        /// Matches the definition's primary name first, then each alternate. A null alternate list
        /// means the element has no other names.
        /// </summary>
        private bool hasName(Name name)
        {
            if (d_definition.Name.Equals(name))
            {
                return true;
            }

            // check the alternate names of the definition
            Name[] alternateNames = d_definition.alternateNames();
            if (alternateNames == null)
            {
                return false;
            }

            for (int idx = 0; idx < alternateNames.Length; ++idx)
            {
                if (alternateNames[idx].Equals(name))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// For non-choice elements, the type definition maps the name to a child index. Null means
        /// there is no such child. Otherwise, the child at that index is read without creation. A
        /// choice element examines only the alternative at position 0, matched by primary or
        /// alternate name, so an alternative that is not selected returns null.
        /// </summary>
        private ElementImpl elementImplWithoutCreating(Name name)
        {
            if (this.Datatype != Schema.Datatype.CHOICE)
            {
                object definitionIndex = typeImpl().findDefinitionIndexByNameImpl(name);
                if (definitionIndex == null)
                {
                    return null;
                }

                // Assumes the boxed index is an int. Any other boxed type would throw
                // InvalidCastException at this unboxing.
                return elementImplWithoutCreating((int)definitionIndex);
            }
            else
            {
                ElementImpl elementImpl = elementImplWithoutCreating(0);
                if (elementImpl == null)
                {
                    return null;
                }

                if (elementImpl.hasName(name))
                {
                    return elementImpl;
                }
            }

            return null;
        }

        /// <summary>
        /// The default throws InvalidConversionException naming this element's datatype.
        /// </summary>
        public virtual ElementImpl valueAsFieldImpl(int index)
        {
            throw new InvalidConversionException(
                    "Cannot convert " + Datatype + " to element.");
        }
    }
}
