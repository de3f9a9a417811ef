/*
 * Implements the whole public Element API once for schema-typed elements and leaves storage to
 * subclasses through overridable hooks. Reads run from GetValueAsX through an index guard on
 * NumValues into GetValueAsXImpl, which switches on Datatype and calls a rawXValue reader. Writes
 * run from SetValue, SetElement or AppendValue through a read-only guard into setValueImpl or
 * appendValueImpl; setValueImpl uses ConvertAndSetValue to convert the argument to the target
 * datatype and call a setRawXValue writer. The default hooks throw, so a subclass supports only
 * the datatypes and navigation it overrides. The manipulateField and accessField families move
 * field values to and from AttributeManipulator and AttributeVisitor objects.
 */
using System;
using System.Collections;
using System.IO;
using System.Globalization;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal
{
    /// <summary>
    /// The only instance state every subclass shares is the schema definition and the read-only
    /// flag. Everything that depends on the datatype is reached through the virtual hooks further
    /// down. A subclass therefore overrides only the raw readers, raw writers and navigation hooks
    /// that match its storage, and inherits an exception for everything else.
    /// </summary>
    abstract class ElementImpl : Element, ICloneable, IEncodable
    {
        public int d_msgSize;
        
        /// <summary>
        /// One static logger serves every instance. It is used at verbose level when a field cannot
        /// be filled from a manipulator or an enum constant cannot be found, and at error level
        /// when reporting a field to a visitor fails.
        /// </summary>
        private static readonly Internal.Logging.Logger Logger = Internal.Logging.LoggerCreator.CreateUnscoped(nameof(ElementImpl));
        /// <summary>
        /// Name, Datatype, TypeDefinition, isNullable and ID all read through this definition, so
        /// it must be set before any of them is used. setDefinitionImpl can replace it later, and
        /// every property derived from it changes at once.
        /// </summary>
        protected internal SchemaElementDefinitionImpl d_definition;
        /// <summary>
        /// When true, every public mutator throws NotSupportedException before reaching its hook,
        /// and GetElementImpl looks children up with elementImplWithoutCreating instead of
        /// elementImpl. manipulateArrayField copies the flag onto array items, so the items of a
        /// read-only array refuse writes as well.
        /// </summary>
        protected internal bool d_isReadOnly;

        protected internal const int APPEND_INDEX = -1;
        /// <summary>
        /// These messages are used by the default navigation hooks, which throw when a subclass
        /// does not provide child access or choice selection.
        /// </summary>
        const String NOT_A_SEQ_OR_CHOICE = "Not a sequence or choice type.";
        const String NOT_A_CHOICE = "Not a choice type.";

        /// <summary>
        /// The flag and definition are stored without validation. A null definition only surfaces
        /// later, when Name, Datatype or typeImpl is first read.
        /// </summary>
        public ElementImpl(bool isReadOnly, SchemaElementDefinitionImpl def)
        {
            d_isReadOnly = isReadOnly;
            d_definition = def;
        }

        /// <summary>
        /// Sealed, so every subclass reports the definition's primary name. This reads the field
        /// directly rather than the virtual definitionImpl.
        /// </summary>
        public sealed override Name Name
        {
            get{ return d_definition.Name; }
        }

        /// <summary>
        /// Every conversion switch in this class keys off this value, so it decides which raw
        /// reader or raw writer can ever be reached for a given element.
        /// </summary>
        public sealed override Schema.Datatype Datatype
        {
            get{ return d_definition.TypeDefinition.Datatype; }
        }

        public sealed override SchemaElementDefinition ElementDefinition
        {
            get { return d_definition; }
        }

        public sealed override SchemaTypeDefinition TypeDefinition
        {
            get { return d_definition.TypeDefinition; }
        }

        /// <summary>
        /// The default for scalar elements is one value unless the element is null. A null scalar
        /// therefore has NumValues 0, and every indexed getter rejects even index 0. Subclasses
        /// that hold several values can override this.
        /// </summary>
        public override int NumValues
        {
            get { return IsNull ? 0 : 1; }
        }

        /// <summary>
        /// Zero by default, so IsNullValue throws NotFoundException for any element that does not
        /// override this.
        /// </summary>
        public override int NumElements
        {
            get { return 0; }
        }

        /// <summary>
        /// Child positions are checked against NumElements before the child is fetched. For
        /// example, with NumElements 3, position 3 throws NotFoundException while position 2
        /// returns that child's IsNull.
        /// </summary>
        public sealed override bool IsNullValue(int position)
        
        {
            if (position >= NumElements)
            {
                throw new NotFoundException("No element found at position: " +
                                              position +
                                              " Num elements = " +
                                              NumElements +
                                              ".");
            }
                            
            return elementImplAt(position).IsNull;
        }

        /// <summary>
        /// The parameterless comparison always targets the first value, index 0.
        /// </summary>
        public sealed override bool IsEqualTo(Constant constant)
        {
            return IsEqualTo(constant, 0);
        }
            
        public abstract override bool IsEqualTo(Constant constant, int index);
        
        public abstract void SetNull();
        
        /// <summary>
        /// Forwards to the indexed overload at index 0. What counts as a match is decided by the
        /// subclass implementation.
        /// </summary>
        public sealed override Constant FindConstant(ConstantsList constantsList)
        {
            return FindConstant(constantsList, 0);
        }
        
        public abstract override Constant FindConstant(ConstantsList constantsList, int index);
        
        /// <summary>
        /// Goes through valueAsObject and then rawObjectValue. The rawObjectValue default throws
        /// InvalidConversionException, so boxed access works only where a subclass overrides it.
        /// </summary>
        public sealed override object GetValue()
        {
            return valueAsObject();
        }

        public sealed override object GetValue(int index)
        {
            return valueAsObject(index);
        }

        /// <summary>
        /// Each parameterless typed getter reads index 0 through its indexed overload, so it shares
        /// that overload's NumValues guard.
        /// </summary>
        public sealed override bool GetValueAsBool()
        {
            return GetValueAsBool(0);
        }

        /// <summary>
        /// This index guard is repeated in every typed getter: the index must be below NumValues.
        /// For a null scalar NumValues is 0, so even index 0 throws IndexOutOfRangeException. The
        /// conversion itself sits in the virtual Impl method, so subclasses can change it without
        /// repeating the guard.
        /// </summary>
        public sealed override bool GetValueAsBool(int index)
        {
            if (index >= NumValues)
            {
                throw new IndexOutOfRangeException("Invalid index: "
                                              + index 
                                              + " NumValues = "
                                              + NumValues
                                              + ".");
            }
            
            return GetValueAsBoolImpl(index);
        }

        /// <summary>
        /// A BOOL element returns its raw value. A CHAR element maps y, Y, t and T to true and n,
        /// N, f and F to false. Every other datatype, and any other character, ends in
        /// InvalidConversionException.
        /// </summary>
        public virtual bool GetValueAsBoolImpl(int index)
        {
            switch (Datatype)
            {
                case Schema.Datatype.BOOL:
                    return rawBoolValue(index);
                case Schema.Datatype.CHAR:
                    char tmp = rawCharValue(index);
                    if ('y' == tmp || 'Y' == tmp || 't' == tmp || 'T' == tmp)
                    {
                        return true;
                    }
                    if ('n' == tmp || 'N' == tmp || 'f' == tmp || 'F' == tmp)
                    {
                        return false;
                    }
                    // A character outside both letter sets, such as '1' or 'x', breaks out of the
                    // switch and reaches the shared exception below.
                    break;
                default:
                    // empty
                    break;
            }
            throw new InvalidConversionException("Cannot convert " +
                                                 Datatype +
                                                 " to Bool.");
        }

        public sealed override char GetValueAsChar()
        {
            return GetValueAsChar(0);
        }

        public sealed override char GetValueAsChar(int index)
        {
            if (index >= NumValues)
            {
                throw new IndexOutOfRangeException("Invalid index: "
                                              + index 
                                              + " NumValues = "
                                              + NumValues
                                              + ".");
            }
            
            return GetValueAsCharImpl(index);
        }

        /// <summary>
        /// BOOL becomes 'T' or 'F'. Both letters are accepted back by GetValueAsBoolImpl, so a bool
        /// survives a round trip through char.
        /// </summary>
        public virtual char GetValueAsCharImpl(int index)
        {
            switch (Datatype)
            {
                case Schema.Datatype.BOOL:
                    return rawBoolValue(index) ? 'T' : 'F';
                case Schema.Datatype.CHAR:
                    return rawCharValue(index);
                default:
                    // empty
                    break;
            }
            
            throw new InvalidConversionException("Cannot convert " +
                                                 Datatype +
                                                 " to Char.");
        }

        public sealed override int GetValueAsInt32()
        {
            return GetValueAsInt32(0);
        }

        public sealed override int GetValueAsInt32(int index)
        {
            if (index >= NumValues)
            {
                throw new IndexOutOfRangeException("Invalid index: "
                                              + index 
                                              + " NumValues = "
                                              + NumValues
                                              + ".");
            }
            
            return GetValueAsInt32Impl(index);
        }

        /// <summary>
        /// CHAR widens to its code, so 'A' gives 65. FLOAT32 is cast, which truncates toward zero,
        /// so 2.9f gives 2. FLOAT64 is cast only inside the Int32 range. INT64 and BOOL are not
        /// accepted here.
        /// </summary>
        public virtual int GetValueAsInt32Impl(int index)
        {
            switch (Datatype)
            {
                case Schema.Datatype.CHAR:
                    return rawCharValue(index);
                case Schema.Datatype.INT32:
                    return rawInt32Value(index);
                case Schema.Datatype.FLOAT32:
                    return (int) rawFloat32Value(index);
                case Schema.Datatype.FLOAT64:
                    {
                        // The range test keeps out doubles that an unchecked cast to int could not
                        // represent. For example, 3.7 gives 3, while 3e10 breaks out and throws
                        // InvalidConversionException.
                        double val = rawFloat64Value(index);
                        if (val >= Int32.MinValue &&
                            val <= Int32.MaxValue)
                        {
                            return (int)val;
                        }
                    }
                    break;
                default:
                    // empty
                    break;
            }
            throw new InvalidConversionException("Cannot convert " +
                                                 Datatype +
                                                 " to Int32.");
        }

        public sealed override long GetValueAsInt64()
        {
            return GetValueAsInt64(0);
        }

        public sealed override long GetValueAsInt64(int index)
        {
            if (index >= NumValues)
            {
                throw new IndexOutOfRangeException("Invalid index: "
                                              + index 
                                              + " NumValues = "
                                              + NumValues
                                              + ".");
            }
            
            return GetValueAsInt64Impl(index);
        }
        
        /// <summary>
        /// CHAR and INT32 widen without loss. FLOAT32 and FLOAT64 are cast, truncating toward zero,
        /// so -2.7 gives -2. BOOL, STRING and the date/time types reach the default and throw.
        /// </summary>
        public virtual long GetValueAsInt64Impl(int index)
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
                    return (long) rawFloat32Value(index);
                case Schema.Datatype.FLOAT64:
                    return (long) rawFloat64Value(index);
                default:
                    throw new InvalidConversionException("Cannot convert " +
                                                 Datatype +
                                                 " to Int64.");
            }
        }
        
        public sealed override float GetValueAsFloat32()
        {
            return GetValueAsFloat32(0);
        }

        public sealed override float GetValueAsFloat32(int index)
        {
            if (index >= NumValues)
            {
                throw new IndexOutOfRangeException("Invalid index: "
                                              + index 
                                              + " NumValues = "
                                              + NumValues
                                              + ".");
            }
            
            return GetValueAsFloat32Impl(index);
        }
        
        /// <summary>
        /// Accepts CHAR, INT32 and FLOAT32 only. INT32 values above 2^24 can round in a float, so
        /// 16777217 becomes 16777216. INT64 and FLOAT64 elements throw rather than narrow.
        /// </summary>
        public virtual float GetValueAsFloat32Impl(int index)
        {
            switch (Datatype)
            {
                case Schema.Datatype.CHAR:
                    return rawCharValue(index);
                case Schema.Datatype.INT32:
                    return rawInt32Value(index);
                case Schema.Datatype.FLOAT32:
                    return rawFloat32Value(index);
                default:
                    throw new InvalidConversionException("Cannot convert " +
                                         Datatype +
                                         " to Float32.");
            }
        }
        
        public sealed override double GetValueAsFloat64()
        {
            return GetValueAsFloat64(0);
        }
        
        public sealed override double GetValueAsFloat64(int index)
        {
            if (index >= NumValues)
            {
                throw new IndexOutOfRangeException("Invalid index: "
                                              + index 
                                              + " NumValues = "
                                              + NumValues
                                              + ".");
            }
            
            return GetValueAsFloat64Impl(index);
        }
        
        /// <summary>
        /// CHAR and every numeric datatype widen to double. INT64 values beyond 2^53 can round in
        /// the conversion.
        /// </summary>
        public virtual double GetValueAsFloat64Impl(int index)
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
                default:
                    throw new InvalidConversionException("Cannot convert " +
                                         Datatype +
                                         " to Float64.");
            }
        }

        public sealed override String GetValueAsString()
        {
            return GetValueAsString(0);
        }

        public sealed override String GetValueAsString(int index)
        {
            if (index >= NumValues)
            {
                throw new IndexOutOfRangeException("Invalid index: "
                                              + index 
                                              + " NumValues = "
                                              + NumValues
                                              + ".");
            }
            
            return GetValueAsStringImpl(index);
        }
        
        /// <summary>
        /// The enumeration check comes before the datatype switch, so an enum element yields its
        /// constant's name rather than its underlying value. Numbers are formatted with the
        /// invariant culture, so 1.5 prints as "1.5" under any locale. BYTEARRAY and container
        /// datatypes throw.
        /// </summary>
        public virtual string GetValueAsStringImpl(int index)
        {
            if (isEnumerationType())
            {
                return rawEnumerationValue(index).Name.ToString();
            }

            switch (Datatype)
            {
                case Schema.Datatype.BOOL:
                    return rawBoolValue(index) ? "true" : "false";
                case Schema.Datatype.CHAR:
                    // Builds a one-character string from the raw character.
                    return new string(rawCharValue(index), 1);
                case Schema.Datatype.INT32:
                    return Convert.ToString(rawInt32Value(index), CultureInfo.InvariantCulture);
                case Schema.Datatype.INT64:
                    return Convert.ToString(rawInt64Value(index), CultureInfo.InvariantCulture);
                case Schema.Datatype.FLOAT32:
                    return rawFloat32Value(index).ToString(CultureInfo.InvariantCulture);
                case Schema.Datatype.FLOAT64:
                    return rawFloat64Value(index).ToString(CultureInfo.InvariantCulture);
                case Schema.Datatype.STRING:
                    return rawStringValue(index);
                case Schema.Datatype.DATETIME:
                case Schema.Datatype.DATE:
                case Schema.Datatype.TIME:
                    // DATETIME, DATE and TIME all fall back on Datetime.ToString, so the text
                    // format is decided by Datetime.
                    return rawDatetimeValue(index).ToString();
                default:
                    throw new InvalidConversionException("Cannot convert " +
                                         Datatype +
                                         " to String.");
            }
        }

        public sealed override byte[] GetValueAsBytes()
        {
            return GetValueAsBytes(0);
        }

        /// <summary>
        /// There is no conversion step here: the bytes come straight from rawBytesValue, which
        /// throws for every element whose subclass does not override it.
        /// </summary>
        public sealed override byte[] GetValueAsBytes(int index)
        {
            if (index >= NumValues)
            {
                throw new IndexOutOfRangeException(
                    $"Invalid index: {index} NumValues = {NumValues}."
                    );
            }

            return rawBytesValue(index);
        }
        
        public sealed override Datetime GetValueAsDatetime()
        {
            return GetValueAsDatetime(0);
        }

        /// <summary>
        /// Datetime, date and time getters skip conversion as well. Each reads its own raw hook,
        /// and those hooks throw unless a subclass overrides them.
        /// </summary>
        public sealed override Datetime GetValueAsDatetime(int index)
        {
            if (index >= NumValues)
            {
                throw new IndexOutOfRangeException("Invalid index: "
                                              + index 
                                              + " NumValues = "
                                              + NumValues
                                              + ".");
            }

            return rawDatetimeValue(index);
        }

        public sealed override Datetime GetValueAsDate()
        {
            return GetValueAsDate(0);
        }

        public sealed override Datetime GetValueAsDate(int index)
        {
            if (index >= NumValues)
            {
                throw new IndexOutOfRangeException("Invalid index: "
                                              + index 
                                              + " NumValues = "
                                              + NumValues
                                              + ".");
            }

            return rawDateValue(index);
        }

        public sealed override Datetime GetValueAsTime()
        {
            return GetValueAsTime(0);
        }

        public sealed override Datetime GetValueAsTime(int index)
        {
            if (index >= NumValues)
            {
                throw new IndexOutOfRangeException("Invalid index: "
                                              + index 
                                              + " NumValues = "
                                              + NumValues
                                              + ".");
            }

            return rawTimeValue(index);
        }

        public sealed override Constant GetValueAsEnumeration()
        {
            return GetValueAsEnumeration(0);
        }

        /// <summary>
        /// The enumeration check runs before the index check. A non-enum element therefore reports
        /// InvalidConversionException even when the index is also out of range.
        /// </summary>
        public sealed override Constant GetValueAsEnumeration(int index)
        {
            if (!isEnumerationType())
            {
                throw new InvalidConversionException("Cannot convert " +
                                                     Datatype +
                                                     " to Enumeration.");
            }
            
            if (index >= NumValues)
            {
                throw new IndexOutOfRangeException("Invalid index: "
                                              + index 
                                              + " NumValues = "
                                              + NumValues
                                              + ".");
            }
            
            return rawEnumerationValue(index);
        }

        public sealed override Name GetValueAsName()
        {
            return GetValueAsName(0);
        }

        /// <summary>
        /// Returns the name of the constant that is stored, under the same enum-then-index checks
        /// as GetValueAsEnumeration.
        /// </summary>
        public sealed override Name GetValueAsName(int index)
        {
            if (!isEnumerationType())
            {
                throw new InvalidConversionException("Cannot convert " +
                                                     Datatype +
                                                     " to Enumeration");
            }

            if (index >= NumValues)
            {
                throw new IndexOutOfRangeException("Invalid index: "
                                              + index 
                                              + " NumValues = "
                                              + NumValues
                                              + ".");
            }
            
            return rawEnumerationValue(index).Name;
        }

        public sealed override Element GetValueAsElement()
        {
            return GetValueAsElement(0);
        }

        /// <summary>
        /// Only CHOICE and SEQUENCE elements hand out child elements; all other datatypes throw.
        /// The index is passed on as given, so validating it is up to the subclass's
        /// rawElementValue.
        /// </summary>
        public sealed override Element GetValueAsElement(int index)
        {
            switch (Datatype)
            {    
                case Schema.Datatype.CHOICE:
                case Schema.Datatype.SEQUENCE:
                    return rawElementValue(index);
                default:
                    throw new InvalidConversionException(
                        "Cannot convert array element from: " + Datatype +
                        " to Element");
            }
        }

        public virtual object valueAsObject()
        {
            return valueAsObject(0);
        }
        
        /// <summary>
        /// Virtual, so a subclass can box values differently without replacing rawObjectValue.
        /// </summary>
        public virtual object valueAsObject(int index)
        {
            return rawObjectValue(index);
        }
        
        public sealed override bool HasElement(Name name)
        {
            return HasElement(name, false);
        }

        /// <summary>
        /// Every exception raised by the lookup is swallowed and reported as false. That includes
        /// NotSupportedException from elements without children. With excludeNullElements false,
        /// any child that exists counts. With it true, a child whose IsNull is true is treated as
        /// absent.
        /// </summary>
        public sealed override bool HasElement(Name name, bool excludeNullElements)
        {
            try
            {
                ElementImpl tmp = elementImplWithoutCreating(name);
                return tmp != null && (!tmp.IsNull || !excludeNullElements);
            }
            catch (System.Exception) { /* empty */ }
            return false;
        }

        [Obsolete("Deprecated, use HasElement(Name) instead")]
        public sealed override bool HasElement(string name)
        {
            return HasElement(name, false);
        }

        /// <summary>
        /// Name.HasName is checked first, so an unknown string is answered false without calling
        /// Name.GetName.
        /// </summary>
        [Obsolete("Deprecated, use HasElement(Name, bool) instead")]
        public sealed override bool HasElement(string name, bool excludeNullElements)
        {
            if (!Name.HasName(name))
            {
                return false;
            }
            Name nameObj = Name.GetName(name);
            return HasElement(nameObj, excludeNullElements);
        }


        /// <summary>
        /// Positional access goes straight to elementImplAt, with no read-only branch; only access
        /// by name has one.
        /// </summary>
        public sealed override Element GetElement(int position)
        {
            return elementImplAt(position);
        }

        public sealed override Element GetElement(Name name)
        {
            return GetElementImpl(name);
        }

        /// <summary>
        /// A read-only element is searched without the creating path. Both an absent child and a
        /// container-less element, which throws NotSupportedException, become NotFoundException. A
        /// writable element uses the virtual elementImpl, whose base version throws
        /// NotFoundException for every name.
        /// </summary>
        private ElementImpl GetElementImpl(Name name)
        {
            if (d_isReadOnly)
            {
                try
                {
                    ElementImpl element = elementImplWithoutCreating(name);
                    if (element != null)
                    {
                        return element;
                    }
                    // This exception is raised inside the try but escapes it, because the handler
                    // below catches only NotSupportedException.
                    throw new NotFoundException(name +
                                                  " not found in: " +
                                                  Name);
                }
                catch (NotSupportedException)
                {
                    throw new NotFoundException(name +
                                                  " not found in: " +
                                                  Name);
                }
            }
            else
            {
                return elementImpl(name);
            }
        }

        [Obsolete("Deprecated, use GetElement(Name) instead")]
        public sealed override Element GetElement(string name)
        {
            return GetElementImpl(name);
        }

        /// <summary>
        /// An unknown string fails with NotFoundException before any Name object is looked up.
        /// </summary>
        [Obsolete("Deprecated, use GetElementImpl(Name) instead")]
        private ElementImpl GetElementImpl(string name)
        {
            if (!Name.HasName(name))
            {
                throw new NotFoundException(name +
                                              " not found in: " +
                                              Name);
            }

            Name nameObj = Name.GetName(name);
            return GetElementImpl(nameObj);
        }

        /// <summary>
        /// Resolves the child, requires it to hold at least one value, and then calls the child's
        /// Impl conversion directly. The child's own index guard is skipped because NumValues above
        /// 0 already makes index 0 valid. A null child therefore throws NotFoundException here, not
        /// IndexOutOfRangeException.
        /// </summary>
        public sealed override bool GetElementAsBool(Name name)
        {
            ElementImpl imp = GetElementImpl(name);
            if (imp.NumValues <= 0)
            {
                throw new NotFoundException(name +
                                              " has no value in "
                                              + TypeDefinition.Name + ".");
            }
            return imp.GetValueAsBoolImpl(0);
        }

        /// <summary>
        /// Same path as the Name overload; the string is resolved through the string
        /// GetElementImpl, and the message starts with "Name: ".
        /// </summary>
        [Obsolete("Deprecated, use GetElementAsBool(Name) instead")]
        public sealed override bool GetElementAsBool(string name)
        {
            ElementImpl imp = GetElementImpl(name);
            if (imp.NumValues <= 0)
            {
                throw new NotFoundException("Name: " + name +
                                              " has no value in "
                                              + TypeDefinition.Name + ".");
            }
            return imp.GetValueAsBoolImpl(0);
        }

        /// <summary>
        /// Same resolve-then-count pattern as GetElementAsBool. The conversion rules are those of
        /// the child's GetValueAsCharImpl.
        /// </summary>
        public sealed override char GetElementAsChar(Name name)
        {
            ElementImpl imp = GetElementImpl(name);
            if (imp.NumValues <= 0)
            {
                throw new NotFoundException(name +
                                              " has no value in " 
                                              + TypeDefinition.Name + ".");
            }
            return imp.GetValueAsCharImpl(0);
        }

        [Obsolete("Deprecated, use GetElementAsChar(Name) instead")]
        public sealed override char GetElementAsChar(string name)
        {
            ElementImpl imp = GetElementImpl(name);
            if (imp.NumValues <= 0)
            {
                throw new NotFoundException("Name: " + name +
                                              " has no value in "
                                              + TypeDefinition.Name + ".");
            }
            return imp.GetValueAsCharImpl(0);
        }

        /// <summary>
        /// Conversion follows the child's GetValueAsInt32Impl. For example, a FLOAT64 child holding
        /// 7.9 yields 7.
        /// </summary>
        public sealed override int GetElementAsInt32(Name name)
        {
            ElementImpl imp = GetElementImpl(name);
            if (imp.NumValues <= 0)
            {
                throw new NotFoundException(name +
                                              " has no value in " 
                                              + TypeDefinition.Name + ".");
            }
            return imp.GetValueAsInt32Impl(0);
        }

        [Obsolete("Deprecated, use GetElementAsInt32(Name) instead")]
        public sealed override int GetElementAsInt32(string name)
        {
            ElementImpl imp = GetElementImpl(name);
            if (imp.NumValues <= 0)
            {
                throw new NotFoundException("Name: " + name +
                                              " has no value in "
                                              + TypeDefinition.Name + ".");
            }
            return imp.GetValueAsInt32Impl(0);
        }
        
        /// <summary>
        /// An INT32 or CHAR child widens. A FLOAT64 child is truncated by GetValueAsInt64Impl.
        /// </summary>
        public sealed override long GetElementAsInt64(Name name)
        {
            ElementImpl imp = GetElementImpl(name);
            if (imp.NumValues <= 0)
            {
                throw new NotFoundException(name +
                                              " has no value in " 
                                              + TypeDefinition.Name + ".");
            }
            return imp.GetValueAsInt64Impl(0);
        }

        [Obsolete("Deprecated, use GetElementAsInt64(Name) instead")]
        public sealed override long GetElementAsInt64(string name)
        {
            ElementImpl imp = GetElementImpl(name);
            if (imp.NumValues <= 0)
            {
                throw new NotFoundException("Name: " + name +
                                              " has no value in "
                                              + TypeDefinition.Name + ".");
            }
            return imp.GetValueAsInt64Impl(0);
        }

        /// <summary>
        /// Every numeric child and every CHAR child widens to double here.
        /// </summary>
        public sealed override double GetElementAsFloat64(Name name)
        {
            ElementImpl imp = GetElementImpl(name);
            if (imp.NumValues <= 0)
            {
                throw new NotFoundException(name +
                                              " has no value in " 
                                              + TypeDefinition.Name + ".");
            }
            return imp.GetValueAsFloat64Impl(0);
        }

        [Obsolete("Deprecated, use GetElementAsFloat64(Name) instead")]
        public sealed override double GetElementAsFloat64(string name)
        {
            ElementImpl imp = GetElementImpl(name);
            if (imp.NumValues <= 0)
            {
                throw new NotFoundException("Name: " + name +
                                              " has no value in "
                                              + TypeDefinition.Name + ".");
            }
            return imp.GetValueAsFloat64Impl(0);
        }

        /// <summary>
        /// Follows GetValueAsFloat32Impl, so INT64 and FLOAT64 children throw
        /// InvalidConversionException.
        /// </summary>
        public sealed override float GetElementAsFloat32(Name name)
        {
            ElementImpl imp = GetElementImpl(name);
            if (imp.NumValues <= 0)
            {
                throw new NotFoundException(name +
                                              " has no value in " 
                                              + TypeDefinition.Name + ".");
            }
            return imp.GetValueAsFloat32Impl(0);
        }

        [Obsolete("Deprecated, use GetElementAsFloat32(Name) instead")]
        public sealed override float GetElementAsFloat32(string name)
        {
            ElementImpl imp = GetElementImpl(name);
            if (imp.NumValues <= 0)
            {
                throw new NotFoundException("Name: " + name +
                                              " has no value in "
                                              + TypeDefinition.Name + ".");
            }
            return imp.GetValueAsFloat32Impl(0);
        }

        /// <summary>
        /// An enumeration child yields its constant's name, and a numeric child yields
        /// invariant-culture text.
        /// </summary>
        public sealed override String GetElementAsString(Name name)
        {
            ElementImpl imp = GetElementImpl(name);
            if (imp.NumValues <= 0)
            {
                throw new NotFoundException(name +
                                              " has no value in " 
                                              + TypeDefinition.Name + ".");
            }
            
            return imp.GetValueAsStringImpl(0);
        }

        [Obsolete("Deprecated, use GetElementAsString(Name) instead")]
        public sealed override string GetElementAsString(string name)
        {
            ElementImpl imp = GetElementImpl(name);
            if (imp.NumValues <= 0)
            {
                throw new NotFoundException("Name: " + name +
                                              " has no value in "
                                              + TypeDefinition.Name + ".");
            }
            
            return imp.GetValueAsStringImpl(0);
        }

        /// <summary>
        /// Reads rawBytesValue directly, so no datatype conversion is tried. Only a child whose
        /// class overrides that hook yields bytes.
        /// </summary>
        public sealed override Byte[] GetElementAsBytes(Name name)
        {
            ElementImpl imp = GetElementImpl(name);
            if (imp.NumValues <= 0)
            {
                throw new NotFoundException(name +
                                              " has no value in " 
                                              + TypeDefinition.Name + ".");
            }
            
            return imp.rawBytesValue(0);
        }

        [Obsolete("Deprecated, use GetElementAsBytes(Name) instead")]
        public sealed override Byte[] GetElementAsBytes(string name)
        {
            ElementImpl imp = GetElementImpl(name);
            if (imp.NumValues <= 0)
            {
                throw new NotFoundException("Name: " + name +
                                              " has no value in "
                                              + TypeDefinition.Name + ".");
            }
            
            return imp.rawBytesValue(0);
        }
        
        /// <summary>
        /// Reads rawDatetimeValue directly, so the child must override it.
        /// </summary>
        public sealed override Datetime GetElementAsDatetime(Name name)
        {
            ElementImpl imp = GetElementImpl(name);
            if (imp.NumValues <= 0)
            {
                throw new NotFoundException(name +
                                              " has no value in " 
                                              + TypeDefinition.Name + ".");
            }
            
            return imp.rawDatetimeValue(0);
        }

        [Obsolete("Deprecated, use GetElementAsDatetime(Name) instead")]
        public sealed override Datetime GetElementAsDatetime(string name)
        {
            ElementImpl imp = GetElementImpl(name);
            if (imp.NumValues <= 0)
            {
                throw new NotFoundException("Name: " + name +
                                              " has no value in "
                                              + TypeDefinition.Name + ".");
            }
            
            return imp.rawDatetimeValue(0);
        }

        /// <summary>
        /// Reads rawDateValue directly, so the child must override it.
        /// </summary>
        public sealed override Datetime GetElementAsDate(Name name)
        {
            ElementImpl imp = GetElementImpl(name);
            if (imp.NumValues <= 0)
            {
                throw new NotFoundException(name +
                                              " has no value in " 
                                              + TypeDefinition.Name + ".");
            }
            
            return imp.rawDateValue(0);
        }

        [Obsolete("Deprecated, use GetElementAsDate(Name) instead")]
        public sealed override Datetime GetElementAsDate(string name)
        {
            ElementImpl imp = GetElementImpl(name);
            if (imp.NumValues <= 0)
            {
                throw new NotFoundException("Name: " + name +
                                              " has no value in "
                                              + TypeDefinition.Name + ".");
            }
            
            return imp.rawDateValue(0);
        }

        /// <summary>
        /// Reads rawTimeValue directly, so the child must override it.
        /// </summary>
        public sealed override Datetime GetElementAsTime(Name name)
        {
            ElementImpl imp = GetElementImpl(name);
            if (imp.NumValues <= 0)
            {
                throw new NotFoundException(name +
                                              " has no value in " 
                                              + TypeDefinition.Name + ".");
            }
            
            return imp.rawTimeValue(0);
        }

        [Obsolete("Deprecated, use GetElementAsTime(Name) instead")]
        public sealed override Datetime GetElementAsTime(string name)
        {
            ElementImpl imp = GetElementImpl(name);
            if (imp.NumValues <= 0)
            {
                throw new NotFoundException("Name: " + name +
                                              " has no value in "
                                              + TypeDefinition.Name + ".");
            }
            
            return imp.rawTimeValue(0);
        }

        /// <summary>
        /// Goes through the public GetValueAsName, so the child must be an enumeration. The count
        /// check here and the guard inside GetValueAsName both run.
        /// </summary>
        public sealed override Name GetElementAsName(Name name)
        {
            ElementImpl imp = GetElementImpl(name);
            if (imp.NumValues <= 0)
            {
                throw new NotFoundException(name +
                                              " has no value in " 
                                              + TypeDefinition.Name + ".");
            }
            
            return imp.GetValueAsName(0);
        }

        [Obsolete("Deprecated, use GetElementAsName(Name) instead")]
        public sealed override Name GetElementAsName(string name)
        {
            ElementImpl imp = GetElementImpl(name);
            if (imp.NumValues <= 0)
            {
                throw new NotFoundException("Name: " + name +
                                              " has no value in "
                                              + TypeDefinition.Name + ".");
            }
            
            return imp.GetValueAsName(0);
        }

        /// <summary>
        /// choiceImpl throws NotSupportedException unless a subclass overrides it.
        /// </summary>
        public sealed override Element GetChoice()
        {
            return choiceImpl();
        }
        
        /// <summary>
        /// The StreamWriter is flushed so its buffered text reaches the stream, but it is not
        /// disposed, which leaves the caller's stream open.
        /// </summary>
        public sealed override void Print(Stream output)
        {
            var streamWriter = new StreamWriter(output);
            Print(streamWriter);
            streamWriter.Flush();
        }

        /// <summary>
        /// Both Print overloads and ToString go through printProxy. The text layout is therefore
        /// defined entirely by the subclass's printProxy.
        /// </summary>
        public sealed override void Print(TextWriter writer)
        {
            printProxy(new ProxyWriter(writer, 4));
        }
            
        /// <summary>
        /// An IOException while printing yields an empty string; any other exception propagates to
        /// the caller.
        /// </summary>
        public override String ToString()
        {
            try
            {
                using (StringWriter writer = new StringWriter())
                {
                    printProxy(new ProxyWriter(writer, 4));
                    return writer.ToString();
                }
            }
            catch (System.IO.IOException)
            {
                return "";
            }
        }

        /// <summary>
        /// The read-only check comes before the hook. The default appendElementImpl throws
        /// NotSupportedException, so appending works only on subclasses that override it.
        /// </summary>
        public sealed override Element AppendElement()
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            return appendElementImpl();
        }

        /// <summary>
        /// Every AppendValue overload checks read-only first and then hands the value to the
        /// matching appendValueImpl, whose default throws NotSupportedException.
        /// </summary>
        public sealed override void AppendValue(bool value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            appendValueImpl(value);
        }

        public sealed override void AppendValue(char value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            appendValueImpl(value);
        }
        
        public sealed override void AppendValue(int value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            appendValueImpl(value);
        }

        public sealed override void AppendValue(long value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            appendValueImpl(value);
        }

        public sealed override void AppendValue(double value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            appendValueImpl(value);
        }

        public sealed override void AppendValue(float value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            appendValueImpl(value);
        }

        public sealed override void AppendValue(Datetime value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }

            // Arguments that can be null (Datetime, Constant, Name and String) are rejected with
            // InvalidConversionException after the read-only check and before any hook runs.
            if (value == null)
            {
                throw new InvalidConversionException("Null value not allowed.");
            }

            appendValueImpl(value);
        }

        public sealed override void AppendValue(Constant value)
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

        public sealed override void AppendValue(Name value)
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
                                            
        public sealed override void AppendValue(String value)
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
        /// The value is passed on without a null test, so appendValueImpl sees whatever the caller
        /// gave.
        /// </summary>
        [Obsolete("Deprecated, arrays of byte arrays are not supported.")]
        public sealed override void AppendValue(Byte[] value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            
            appendValueImpl(value);
        }

        /// <summary>
        /// The default setElementImpl for Element values throws NotFoundException. Assigning a
        /// whole child element works only where a subclass overrides it.
        /// </summary>
        internal sealed override void SetElement(Name name, Element element)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, element);
        }

        [Obsolete("Deprecated, use SetElement(Name, Element) instead")]
        internal sealed override void SetElement(string name, Element element)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, element);
        }
        
        /// <summary>
        /// Every scalar SetElement follows the same path: a read-only check on this element, then
        /// setElementImpl. setElementImpl resolves the child through elementImpl and writes its
        /// index 0 through setElementValue.
        /// </summary>
        public sealed override void SetElement(Name name, bool value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        [Obsolete("Deprecated, use SetElement(Name, bool) instead")]
        public sealed override void SetElement(string name, bool value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        public sealed override void SetElement(Name name, char value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        [Obsolete("Deprecated, use SetElement(Name, char) instead")]
        public sealed override void SetElement(string name, char value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }
        
        public sealed override void SetElement(Name name, int value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        [Obsolete("Deprecated, use SetElement(Name, int) instead")]
        public sealed override void SetElement(string name, int value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        public sealed override void SetElement(Name name, long value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        [Obsolete("Deprecated, use SetElement(Name, long) instead")]
        public sealed override void SetElement(string name, long value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        public sealed override void SetElement(Name name, double value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }
        
        [Obsolete("Deprecated, use SetElement(Name, double) instead")]
        public sealed override void SetElement(string name, double value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        public sealed override void SetElement(Name name, float value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }
        
        [Obsolete("Deprecated, use SetElement(Name, float) instead")]
        public sealed override void SetElement(string name, float value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        public sealed override void SetElement(Name name, Datetime value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        [Obsolete("Deprecated, use SetElement(Name, Datetime) instead")]
        public sealed override void SetElement(string name, Datetime value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        public sealed override void SetElement(Name name, Constant value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }
        
        [Obsolete("Deprecated, use SetElement(Name, Constant) instead")]
        public sealed override void SetElement(string name, Constant value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }
        
        /// <summary>
        /// Through setElementImpl and setValueImpl(Name, int), a Name value is accepted only when
        /// the target child is an enumeration.
        /// </summary>
        public sealed override void SetElement(Name name, Name value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element");
            }
            setElementImpl(name, value);
        }
        
        [Obsolete("Deprecated, use SetElement(Name, Name) instead")]
        public sealed override void SetElement(string name, Name value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element");
            }
            setElementImpl(name, value);
        }

        public sealed override void SetElement(Name name, String value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        [Obsolete("Deprecated, use SetElement(Name, string) instead")]
        public sealed override void SetElement(string name, String value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        public sealed override void SetElement(Name name, Byte[] value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        [Obsolete("Deprecated, use SetElement(Name, byte[]) instead")]
        public sealed override void SetElement(string name, Byte[] value)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setElementImpl(name, value);
        }

        /// <summary>
        /// Selection is delegated to setChoiceImpl, which throws NotSupportedException unless
        /// overridden. The element returned is whatever that override produces.
        /// </summary>
        public sealed override Element SetChoice(Name name)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            return setChoiceImpl(name);
        }

        [Obsolete("Deprecated, use SetChoice(Name) instead")]
        public sealed override Element SetChoice(String name)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            return setChoiceImpl(name);
        }

        /// <summary>
        /// Parameterless setters target index 0 through the indexed overload, so they share its
        /// read-only check.
        /// </summary>
        public sealed override void SetValue(bool value)
        {
            SetValue(value, 0);
        }
        
        /// <summary>
        /// Indexed setters check only the read-only flag before setValueImpl. The index is passed
        /// on unchecked, and the raw writer in the subclass decides what a bad index does.
        /// </summary>
        public sealed override void SetValue(bool value, int index)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setValueImpl(value, index);
        }
        
        public sealed override void SetValue(char value)
        {
            SetValue(value, 0);
        }
        
        public sealed override void SetValue(char value, int index)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setValueImpl(value, index);
        }
        
        public sealed override void SetValue(int value)
        {
            SetValue(value, 0);
        }
        
        public sealed override void SetValue(int value, int index)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setValueImpl(value, index);
        }
        
        public sealed override void SetValue(long value)
        {
            SetValue(value, 0);
        }
        
        public sealed override void SetValue(long value, int index)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setValueImpl(value, index);
        }

        public sealed override void SetValue(float value)
        {
            SetValue(value, 0);
        }
        
        public sealed override void SetValue(float value, int index)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setValueImpl(value, index);
        }
        
        public sealed override void SetValue(double value)
        {
            SetValue(value, 0);
        }
        
        public sealed override void SetValue(double value, int index)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setValueImpl(value, index);
        }
        
        public sealed override void SetValue(String value)
        {
            SetValue(value, 0);
        }
        
        /// <summary>
        /// For enumeration elements the string is taken as a constant name rather than converted;
        /// see setValueImpl(String, int).
        /// </summary>
        public sealed override void SetValue(String value, int index)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setValueImpl(value, index);
        }
        
        public sealed override void SetValue(Byte[] value)
        {
            SetValue(value, 0);
        }
        
        public sealed override void SetValue(Byte[] value, int index)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setValueImpl(value, index);
        }
        
        public sealed override void SetValue(Datetime value)
        {
            SetValue(value, 0);
        }
        
        public sealed override void SetValue(Datetime value, int index)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setValueImpl(value, index);
        }
        
        public sealed override void SetValue(Constant constant)
        {
            SetValue(constant, 0);
        }
        
        /// <summary>
        /// Constants are checked against the element's enumerators when the element is an
        /// enumeration. Otherwise they are unwrapped to their primitive value.
        /// </summary>
        public sealed override void SetValue(Constant constant, int index)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setValueImpl(constant, index);
        }

        public sealed override void SetValue(Name constant)
        {
            SetValue(constant, 0);
        }

        public sealed override void SetValue(Name constant, int index)
        {
            if (d_isReadOnly)
            {
                throw new NotSupportedException("Read only element.");
            }
            setValueImpl(constant, index);
        }

        public abstract override bool IsNull { get; }

        public abstract void Reset();

        /// <summary>
        /// The new instance is whatever the subclass's Clone produces.
        /// </summary>
        object IEncodable.CreateNewInstance()
        {
            return Clone();
        }

        public abstract override object Clone();

        public abstract override bool Equals(object element);

        /// <summary>
        /// Separates the datatype that drives conversion from the element that receives the raw
        /// write, so ConvertAndSetValue works from both. The interface is public, so callers
        /// outside this class can supply their own pairing.
        /// </summary>
        public interface ElementProxy
        {
            Schema.Datatype GetDatatype();
            ElementImpl GetElementImpl();
        }

        /// <summary>
        /// Pairs an element with its own Datatype. Each setValueImpl here creates a fresh one per
        /// call, so the wrapper holds no state between writes.
        /// </summary>
        private class PassthroughElementProxy : ElementProxy
        {
            private ElementImpl d_elementImpl;
            public PassthroughElementProxy(ElementImpl elementImpl)
            {
                d_elementImpl = elementImpl;
            }

            public Schema.Datatype GetDatatype()
            {
                return d_elementImpl.Datatype;
            }

            public ElementImpl GetElementImpl()
            {
                return d_elementImpl;
            }
        }

        /// <summary>
        /// These default append hooks throw NotSupportedException. The public Append methods reach
        /// them only after the read-only check, so an overriding subclass need not repeat that
        /// check.
        /// </summary>
        public virtual ElementImpl appendElementImpl()
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }
        
        public virtual ElementImpl appendElementImpl(int attributeId)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }
 
        public virtual ElementImpl appendElementImpl(Name name, Element value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }
                                 
        public virtual ElementImpl appendElementImpl(string name, Element value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(Name name, bool value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(string name, bool value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(Name name, char value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(string name, char value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }
        
        public virtual ElementImpl appendElementImpl(Name name, int value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(string name, int value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(Name name, long value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(string name, long value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(Name name, double value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(string name, double value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(Name name, float value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(string name, float value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(Name name, Datetime value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(string name, Datetime value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(Name name, Constant value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(string name, Constant value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(Name name, String value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(string name, String value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }

        public virtual ElementImpl appendElementImpl(Name name, Byte[] value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }
        public virtual ElementImpl appendElementImpl(string name, Byte[] value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }

        /// <summary>
        /// Default value-append hooks. They are reached from the public AppendValue overloads after
        /// the read-only check and, for reference arguments, after the null check.
        /// </summary>
        public virtual void appendValueImpl(bool value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }

        public virtual void appendValueImpl(char value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }

        public virtual void appendValueImpl(int value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }

        public virtual void appendValueImpl(long value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }

        public virtual void appendValueImpl(double value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }

        public virtual void appendValueImpl(float value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }

        public virtual void appendValueImpl(Datetime value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }

        public virtual void appendValueImpl(Constant value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }

        public virtual void appendValueImpl(Name value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }

        public virtual void appendValueImpl(String value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }
        
        public virtual void appendValueImpl(Byte[] value)
        {
            throw new NotSupportedException("Cannot append on a non-array type.");
        }

        /// <summary>
        /// Without an override, assigning an Element child fails with NotFoundException naming both
        /// the child and this element's type.
        /// </summary>
        public virtual void setElementImpl(Name name, Element element)
        {
            throw new NotFoundException(name +
                                          " not available in " +
                                          TypeDefinition.Name + ".");
        }
        
        public virtual void setElementImpl(String name, Element element)
        {
            throw new NotFoundException(name +
                                          " not available in " +
                                          TypeDefinition.Name + ".");
        }

        /// <summary>
        /// The child is resolved through elementImpl, which in this base class throws
        /// NotFoundException. Only subclasses that supply children ever reach setElementValue,
        /// which writes index 0 of that child.
        /// </summary>
        public virtual void setElementImpl(Name name, bool value)
        {
            setElementValue(elementImpl(name), value);
        }
        
        public virtual void setElementImpl(string name, bool value)
        {
            setElementValue(elementImpl(name), value);
        }
        
        public virtual void setElementImpl(Name name, char value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(string name, char value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(Name name, int value)
        {
            setElementValue(elementImpl(name), value);
        }
        
        public virtual void setElementImpl(string name, int value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(Name name, long value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(string name, long value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(Name name, double value)
        {
            setElementValue(elementImpl(name), value);
        }
        
        public virtual void setElementImpl(string name, double value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(Name name, float value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(string name, float value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(Name name, Datetime value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(string name, Datetime value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(Name name, Constant value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(string name, Constant value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(Name name, String value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(string name, String value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(Name name, Byte[] value)
        {
            setElementValue(elementImpl(name), value);
        }

        public virtual void setElementImpl(string name, Byte[] value)
        {
            setElementValue(elementImpl(name), value);
        }
        
        public virtual void setElementImpl(Name name, Name value)
        {
            setElementValue(elementImpl(name), value);
        }
        
        public virtual void setElementImpl(string name, Name value)
        {
            setElementValue(elementImpl(name), value);
        }

        /// <summary>
        /// Wraps this element in a fresh proxy, so ConvertAndSetValue converts the argument to this
        /// element's own datatype and calls the matching setRaw hook at the given index. Neither
        /// the index nor the read-only flag is checked here.
        /// </summary>
        public void setValueImpl(bool value, int index)
        {
            ConvertAndSetValue(new PassthroughElementProxy(this), value, index);
        }

        public void setValueImpl(char value, int index)
        {
            ConvertAndSetValue(new PassthroughElementProxy(this), value, index);
        }

        public void setValueImpl(int value, int index)
        {
            ConvertAndSetValue(new PassthroughElementProxy(this), value, index); 
        }

        public void setValueImpl(long value, int index)
        {
            ConvertAndSetValue(new PassthroughElementProxy(this), value, index);
        }

        public void setValueImpl(float value, int index)
        {
            ConvertAndSetValue(new PassthroughElementProxy(this), value, index);
        }

        public void setValueImpl(double value, int index)
        {
            ConvertAndSetValue(new PassthroughElementProxy(this), value, index);
        }

        /// <summary>
        /// An enumeration element looks the string up as a constant name in its type's enumerators
        /// and stores that constant; an unknown name becomes InvalidConversionException. Any other
        /// element converts the text to its datatype. For example, text sent to an INT32 element
        /// goes through TypeConversionUtil.ConvertToInt32.
        /// </summary>
        public void setValueImpl(String value, int index)
        {
            if (isEnumerationType())
            {
                try
                {
                    ConstantImpl v_val = (ConstantImpl)typeImpl().enumerators().getConstant(value);
                    setRawEnumerationValue(v_val, index);
                }
                catch (NotFoundException)
                {
                    throw new InvalidConversionException(
                        "Cannot convert String to Enumeration");
                }
            }
            else
            {
                ConvertAndSetValue(new PassthroughElementProxy(this), value, index);
            }
        }

        public void setValueImpl(Byte[] value, int index)
        {
            ConvertAndSetValue(new PassthroughElementProxy(this), value, index);
        }

        public void setValueImpl(Datetime value, int index)
        {
            ConvertAndSetValue(new PassthroughElementProxy(this), value, index);
        }

        /// <summary>
        /// The cast throws InvalidCastException for Constant implementations other than
        /// ConstantImpl, and the outer handler turns that into InvalidConversionException. An
        /// enumeration element accepts only constants contained in its own enumerators list. Any
        /// other element receives the constant's underlying primitive through ConvertAndSetValue.
        /// </summary>
        public void setValueImpl(Constant value, int index)
        {
            try {
              ConstantImpl v_constant = (ConstantImpl)value;
              if (isEnumerationType()) {
                  if (typeImpl().enumerators().hasConstant(v_constant)) {
                    setRawEnumerationValue(v_constant, index);
                  } else {
                    throw new InvalidConversionException(
                                            "Invalid enum constant.");
                  }
              } else {
                ConvertAndSetValue(new PassthroughElementProxy(this), value, index);
              }
            } catch (System.InvalidCastException) {
              throw new InvalidConversionException("Invalid constant class.");
            }
        }
        
        /// <summary>
        /// A Name is accepted only by enumeration elements, which look it up by its string form;
        /// every other element gets InvalidConversionException. A failed ConstantImpl cast is also
        /// turned into InvalidConversionException.
        /// </summary>
        public void setValueImpl(Name value, int index)
        {
            try 
            {
                if (isEnumerationType())
                {
                    try
                    {
                        setRawEnumerationValue((ConstantImpl)typeImpl().enumerators().getConstant(value.ToString()), index);
                    }
                    catch (NotFoundException)
                    {
                        throw new InvalidConversionException("Invalid enum constant");
                    }
                }
                else
                {
                    throw new InvalidConversionException("Invalid value");
                }
            }
            catch (System.InvalidCastException)
            {
                throw new InvalidConversionException("Invalid constant class");
            }                 
        }

        /// <summary>
        /// Each default raw reader throws InvalidConversionException naming this element's
        /// datatype. The GetValueAsXImpl switches call these after choosing by Datatype, so a case
        /// the switch accepts still fails unless the subclass overrides the matching reader.
        /// </summary>
        protected internal virtual bool rawBoolValue(int index)
        {
            throw new InvalidConversionException(
                                          "Cannot convert " +
                                          Datatype +
                                          " to Bool.");
        }

        protected internal virtual char rawCharValue(int index)
        {
            throw new InvalidConversionException(
                                          "Cannot convert " +
                                          Datatype +
                                          " to Char.");
        }

        public virtual int rawInt32Value(int index)
        {
            throw new InvalidConversionException(
                                          "Cannot convert " +
                                          Datatype +
                                          " to Int32.");
        }

        public virtual long rawInt64Value(int index)
        {
            throw new InvalidConversionException(
                                          "Cannot convert " +
                                          Datatype +
                                          " to Int64.");
        }

        public virtual float rawFloat32Value(int index)
        {
            throw new InvalidConversionException(
                                          "Cannot convert " +
                                          Datatype +
                                          " to Float32.");
        }

        public virtual double rawFloat64Value(int index)
        {
            throw new InvalidConversionException(
                                          "Cannot convert " +
                                          Datatype +
                                          " to Float64.");
        }

        public virtual String rawStringValue(int index)
        {
            throw new InvalidConversionException(
                                          "Cannot convert " +
                                          Datatype +
                                          " to String.");
        }

        /// <summary>
        /// Read directly by GetValueAsBytes and GetElementAsBytes, with no conversion layer in
        /// front of it.
        /// </summary>
        protected internal virtual byte[] rawBytesValue(int index)
        {
            throw new InvalidConversionException(
                    "Cannot convert " +
                    Datatype +
                    " to ByteArray.");
        }

        protected internal virtual Datetime rawDatetimeValue(int index)
        {
            throw new InvalidConversionException(
                                          "Cannot convert " +
                                          Datatype +
                                          " to Datetime.");
        }

        protected internal virtual Datetime rawDateValue(int index)
        {
            throw new InvalidConversionException(
                                          "Cannot convert " +
                                          Datatype +
                                          " to Date.");
        }

        protected internal virtual Datetime rawTimeValue(int index)
        {
            throw new InvalidConversionException(
                                          "Cannot convert " +
                                          Datatype +
                                          " to Time.");
        }

        /// <summary>
        /// Read by GetValueAsStringImpl, GetValueAsEnumeration and GetValueAsName whenever the
        /// definition marks the element as an enumeration.
        /// </summary>
        protected internal virtual ConstantImpl rawEnumerationValue(int index)
        {
            throw new InvalidConversionException("Cannot convert " +
                                          Datatype +
                                          " to Enumeration.");
        }

        /// <summary>
        /// This is the end of the GetValue and valueAsObject chain, so boxed access needs an
        /// override here.
        /// </summary>
        protected internal virtual object rawObjectValue(int index)
        {
            throw new InvalidConversionException("Cannot convert " +
                                          Datatype +
                                          " to Object.");
        }

        /// <summary>
        /// Reached only from GetValueAsElement, and only for CHOICE and SEQUENCE datatypes.
        /// </summary>
        protected internal virtual ElementImpl rawElementValue(int index)
        {
            throw new InvalidConversionException("Cannot convert " +
                                          Datatype +
                                          " to Element.");
        }

        /// <summary>
        /// Each default raw writer throws InvalidConversionException. ConvertAndSetValue always
        /// ends in one of these, so a conversion the switch accepts still fails unless the subclass
        /// stores that kind of value.
        /// </summary>
        protected internal virtual void setRawBoolValue(bool value, int index)
        {
            throw new InvalidConversionException("Cannot convert Bool to" +
                                          Datatype +
                                          ".");
        }

        protected internal virtual void setRawCharValue(char value, int index)
        {
            throw new InvalidConversionException("Cannot convert Char to" +
                                          Datatype +
                                          ".");
        }

        protected internal virtual void setRawInt32Value(int value, int index)
        {
            throw new InvalidConversionException("Cannot convert Int32 to" +
                                          Datatype +
                                          ".");
        }

        protected internal virtual void setRawInt64Value(long value, int index)
        {
            throw new InvalidConversionException("Cannot convert Int64 to" +
                                          Datatype +
                                          ".");
        }

        protected internal virtual void setRawFloat32Value(float value, int index)
        {
            throw new InvalidConversionException("Cannot convert Float32 to" +
                                          Datatype +
                                          ".");
        }

        protected internal virtual void setRawFloat64Value(double value, int index)
        {
            throw new InvalidConversionException("Cannot convert Float64 to" +
                                          Datatype +
                                          ".");
        }

        protected internal virtual void setRawStringValue(String value, int index)
        {
            throw new InvalidConversionException("Cannot convert String to" +
                                          Datatype +
                                          ".");
        }

        protected internal virtual void setRawBytesValue(byte[] value, int index)
        {
            throw new InvalidConversionException("Cannot convert ByteArray to" +
                                          Datatype +
                                          ".");
        }

        protected internal virtual void setRawDatetimeValue(Datetime value, int index)
        {
            throw new InvalidConversionException("Cannot convert Datetime to" +
                                          Datatype +
                                          ".");
        }

        /// <summary>
        /// Enumeration elements are written through this hook by setValueImpl for String, Constant
        /// and Name, bypassing ConvertAndSetValue.
        /// </summary>
        protected internal virtual void setRawEnumerationValue(ConstantImpl value, int index)
        {
            throw new InvalidConversionException("Cannot convert Enumeration to" +
                                          Datatype +
                                          ".");
        }

        protected internal virtual void setRawObjectValue(object value, int index)
        {
            throw new InvalidConversionException("Cannot convert Object to" +
                                          Datatype +
                                          ".");
        }

        /// <summary>
        /// Each subclass supplies its own text form. Print and ToString both depend on it.
        /// </summary>
        protected internal abstract void printProxy(ProxyWriter writer);
        
        /// <summary>
        /// Dispatches on the element's shape. Arrays go to manipulateArrayField, and composites and
        /// choices are passed whole to the manipulator. Enumerations and primitives are filled by
        /// helpers. Any exception inside the try is logged and turned into -1. The attribute info
        /// is fetched before the try, so a failure there propagates instead.
        /// </summary>
        protected internal virtual int manipulateField(ElementImpl field,
                                   AttributeManipulator manipulator)
        {
            AttributeInfo ainfo = field.definitionImpl().attributeInfo();
            try
            {
                if (field.IsArray)
                {
                    return manipulateArrayField(field, manipulator);
                }
                if (field.IsComposite)
                {
                    // The composite or choice is handed over as a whole; the manipulator fills its
                    // children, and the result is 0 when it returns normally.
                    manipulator.manipulateAttribute(
                        (ElementImplComposite)field, ainfo);
                }
                else if (field.IsChoice)
                {
                    manipulator.manipulateAttribute(
                        (ElementImplChoice)field, ainfo);
                }
                else
                {
                    if (field.isEnumerationType())
                    {
                        return manipulateEnumerationField(field, manipulator);
                    }
                    return manipulatePrimitiveField(field, manipulator);
                }
            }
            catch (System.Exception e)
            {
                Logger.Verbose("Failed to manipulate: {0}", field.Name, e);
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// The array's backing list is cleared before the manipulator runs, so the array holds only
        /// what the manipulator produces. Afterwards, when the constituents are ElementImpl objects
        /// and this parent is read-only, every item is marked read-only too. The method returns 0,
        /// and exceptions propagate to manipulateField.
        /// </summary>
        protected internal virtual int manipulateArrayField(ElementImpl field,
            AttributeManipulator manipulator)
        {
            AttributeInfo ainfo = field.definitionImpl().attributeInfo();
            ElementImplArray array = (ElementImplArray)field;
            ArrayList s_buffer = array.getArrayList();
            s_buffer.Clear();
            manipulator.manipulateAttribute(array, ainfo);
            if (ainfo.arrayConstituent() is ElementImpl && d_isReadOnly)
            {
              // The count is taken once, after the manipulator has finished filling the list.
              for (int i = 0, size = s_buffer.Count; i < size; ++i) {
                ((ElementImpl)s_buffer[i]).d_isReadOnly = d_isReadOnly;
              }
            }
            return 0;
        }
        
        /// <summary>
        /// Each case hands the manipulator a seed of the field's type, which picks the
        /// manipulateAttribute overload, and stores the result at index 0 through setValueImpl.
        /// That store runs ConvertAndSetValue, so the value must match the field's datatype.
        /// Unhandled datatypes such as DECIMAL return -1 without touching the field.
        /// </summary>
        protected internal virtual int manipulatePrimitiveField(ElementImpl field,
                                        AttributeManipulator manipulator)
        {
            AttributeInfo ainfo = field.definitionImpl().attributeInfo();
            Schema.Datatype datatype = field.typeImpl().Datatype;
            switch (datatype)
            {
                case Schema.Datatype.BOOL:
                    {
                        bool val = manipulator.manipulateAttribute(true, ainfo);
                        field.setValueImpl(val, 0);
                    }
                    break;
                case Schema.Datatype.BYTEARRAY:
                    {
                        Byte[] val = manipulator.manipulateAttribute(new Byte[0], ainfo);
                        field.setValueImpl(val, 0);
                    }
                    break;
                case Schema.Datatype.CHAR:
                    {
                        // Characters travel as a byte: the byte result is widened to char, so only
                        // codes 0 to 255 can come out of this path.
                        char val = (char)manipulator.manipulateAttribute(
                                                  (byte)1,
                                                  ainfo);
                        field.setValueImpl(val, 0);
                    }
                    break;
                case Schema.Datatype.INT32:
                    {
                        int val = manipulator.manipulateAttribute(1, ainfo);
                        field.setValueImpl(val, 0);
                    }
                    break;
                case Schema.Datatype.INT64:
                    {
                        long val = manipulator.manipulateAttribute(1L, ainfo);
                        field.setValueImpl(val, 0);
                    }
                    break;
                case Schema.Datatype.FLOAT32:
                    {
                        float val = manipulator.manipulateAttribute(1.0f, ainfo);
                        field.setValueImpl(val, 0);
                    }
                    break;
                case Schema.Datatype.FLOAT64:
                    {
                        double val = manipulator.manipulateAttribute(1.0, ainfo);
                        field.setValueImpl(val, 0);
                    }
                    break;
                case Schema.Datatype.STRING:
                    {
                        String val = manipulator.manipulateAttribute(
                                                      "",
                                                      ainfo);
                        field.setValueImpl(val, 0);
                    }
                    break;
                case Schema.Datatype.DATETIME:
                case Schema.Datatype.DATE:
                case Schema.Datatype.TIME:
                    {
                        // A fresh Datetime is passed to the manipulator and then stored. The value
                        // has to end up inside that object, because the call's return value is not
                        // used.
                        Datetime val = new Datetime();
                        manipulator.manipulateAttribute(val,  ainfo);
                        field.setValueImpl(val, 0);
                    }
                    break;
                default:
                    return -1;
            }

            return 0;
        }
    
        /// <summary>
        /// Obtains an enumeration constant from the manipulator according to the enumerators'
        /// underlying datatype. STRING enumerations travel as an integer position instead of their
        /// text, so 2 selects enumerators[2]. Every other supported type is matched by value
        /// through findConstantByPrimitiveValue. An unsupported underlying type is logged and
        /// yields null.
        /// </summary>
        protected static ConstantImpl getEnumConstant(AttributeInfo ainfo,
                                            ConstantsListImpl enumerators,
                                            AttributeManipulator manipulator)
        {
            Schema.Datatype eType = enumerators.Datatype;
            object enumValue = null;
            int enumInt = -1;
            bool useValue = true;
            switch (eType)
            {
                case Schema.Datatype.BOOL:
                    enumValue = manipulator.manipulateAttribute(true, ainfo);
                    break;
                case Schema.Datatype.CHAR:
                    enumValue = (char) manipulator.manipulateAttribute((byte) 1, ainfo);
                    break;
                case Schema.Datatype.INT32:
                    enumValue = manipulator.manipulateAttribute(1, ainfo);
                    break;
                case Schema.Datatype.INT64:
                    enumValue = manipulator.manipulateAttribute(1L, ainfo);
                    break;
                case Schema.Datatype.FLOAT32:
                    enumValue = (float) manipulator.manipulateAttribute(1.0f, ainfo);
                    break;
                case Schema.Datatype.FLOAT64:
                    enumValue = (double) manipulator.manipulateAttribute(1.0, ainfo);
                    break;
                case Schema.Datatype.STRING:
                    // The seed 0 picks the int overload, and the integer received is used as a
                    // position in the enumerators list, matching how AccessString writes string
                    // enumerations.
                    enumInt = manipulator.manipulateAttribute(
                                                      0,
                                                      ainfo);
                    useValue = false;
                    break;
                case Schema.Datatype.DATETIME:
                case Schema.Datatype.DATE:
                case Schema.Datatype.TIME:
                    {
                        Datetime val = new Datetime();
                        manipulator.manipulateAttribute(val, ainfo);
                        enumValue = val;
                    }
                    break;
                default:
                    Logger.Verbose("Failed to find enum constant. Invalid data type: {0}", eType);
                    return null;
            }

            // useValue is false only for STRING enumerations, which selects lookup by position
            // instead of by primitive value.
            return useValue
                   ? enumerators.findConstantByPrimitiveValue(enumValue)
                   : (ConstantImpl)enumerators[enumInt];
        }
    
        /// <summary>
        /// A null constant, whether from no match or an unsupported type, returns -1 and leaves the
        /// field unchanged. Otherwise the constant is stored at index 0 through
        /// setValueImpl(Constant, int), which checks its membership in the enumerators again.
        /// </summary>
        protected static int manipulateEnumerationField(ElementImpl field,
                                                        AttributeManipulator manipulator)
        {
            AttributeInfo ainfo = field.definitionImpl().attributeInfo();
            ConstantsListImpl enumerators = field.typeImpl().enumerators();
            ConstantImpl c = getEnumConstant(ainfo, enumerators, manipulator);
            if (c == null)
            {
                Logger.Verbose("Failed to manipulate {0} cannot find enum constant", field.Name);
                return -1;
            }
            field.setValueImpl(c, 0);
            return 0;
        }

        /// <summary>
        /// Counterpart of manipulateField for reading. Arrays, composites and choices go to the
        /// visitor whole, and scalars go through AccessSchemaTypeField. Any exception, including
        /// one from a scalar getter on a null non-nullable field, is logged at error level and
        /// turned into -1.
        /// </summary>
        protected internal virtual int accessField(ElementImpl field,
                               AttributeVisitor visitor)
        {
            try
            {
                AttributeInfo ainfo = field.definitionImpl().attributeInfo();
                if (field.IsArray)
                {
                    visitor.visitAttribute((ElementImplArray)field, ainfo);
                }
                else if (field.IsComposite)
                {
                    visitor.visitAttribute((ElementImplComposite)field, ainfo);
                }
                else if (field.IsChoice)
                {
                    visitor.visitAttribute((ElementImplChoice)field, ainfo);
                }
                else
                {
                    return AccessSchemaTypeField(field, visitor, ainfo);
                }

                return 0;
            }
            catch (System.Exception e)
            {
                Logger.Error("Failed accessing complex field.", e);
                return -1;
            }
        }

        /// <summary>
        /// Enumerations are dispatched on their enumerators' underlying datatype, not the
        /// element's. An INT32-valued enum therefore goes to AccessInt32Field and is emitted as the
        /// stored constant's value. A nullable field with no value is reported as a typed null.
        /// DECIMAL and unlisted datatypes emit nothing and return 0.
        /// </summary>
        private static int AccessSchemaTypeField(ElementImpl field, AttributeVisitor visitor,
            AttributeInfo ainfo)
        {
            Schema.Datatype datatype = field.isEnumerationType()
                                     ? field.definitionImpl().enumerators().Datatype
                                     : field.Datatype;
            switch (datatype)
            {
                case Schema.Datatype.BOOL:
                    if (field.isNullable() && field.NumValues == 0)
                    {
                        // The typed null makes the compiler bind the nullable bool overload of
                        // visitAttribute.
                        visitor.visitAttribute((bool?)null, ainfo);
                    }
                    else
                    {
                        visitor.visitAttribute(field.GetValueAsBool(), ainfo);
                    }
                    break;
                case Schema.Datatype.CHAR:
                    return AccessCharField(field, visitor, ainfo);
                case Schema.Datatype.BYTEARRAY:
                    // Byte arrays have no null branch; an empty field throws from GetValueAsBytes
                    // and makes accessField return -1.
                    visitor.visitAttribute(field.GetValueAsBytes(), ainfo);
                    break;
                case Schema.Datatype.INT32:
                    return AccessInt32Field(field, visitor, ainfo);
                case Schema.Datatype.INT64:
                    if (field.isNullable()
                        && field.NumValues == 0)
                    {
                        visitor.visitAttribute((long?)null, ainfo);
                    }
                    else if (field.definitionImpl().isEnumerationType())
                    {
                        // An enumeration reports its constant's own Int64 value rather than the
                        // constant's name or position.
                        visitor.visitAttribute(field.GetValueAsEnumeration().GetValueAsInt64(), ainfo);
                    }
                    else
                    {
                        visitor.visitAttribute(field.GetValueAsInt64(), ainfo);
                    }
                    break;
                case Schema.Datatype.FLOAT32:
                    if (field.isNullable()
                        && field.NumValues == 0)
                    {
                        visitor.visitAttribute((float?)null, ainfo);
                    }
                    else if (field.definitionImpl().isEnumerationType())
                    {
                        visitor.visitAttribute(field.GetValueAsEnumeration().GetValueAsFloat32(), ainfo);
                    }
                    else
                    {
                        visitor.visitAttribute(field.GetValueAsFloat32(), ainfo);
                    }
                    break;
                case Schema.Datatype.FLOAT64:
                    if (field.isNullable()
                        && field.NumValues == 0)
                    {
                        visitor.visitAttribute((double?)null, ainfo);
                    }
                    else if (field.definitionImpl().isEnumerationType())
                    {
                        visitor.visitAttribute(field.GetValueAsEnumeration().GetValueAsFloat64(), ainfo);
                    }
                    else
                    {
                        visitor.visitAttribute(field.GetValueAsFloat64(), ainfo);
                    }
                    break;
                case Schema.Datatype.STRING:
                    return AccessString(field, visitor, ainfo);
                case Schema.Datatype.DATETIME:
                case Schema.Datatype.DATE:
                case Schema.Datatype.TIME:
                    // All three date/time datatypes are emitted through the same Datetime
                    // overload.
                    visitor.visitAttribute(field.GetValueAsDatetime(), ainfo);
                    break;
                case Schema.Datatype.DECIMAL:
                    break;
            }

            return 0;
        }

        /// <summary>
        /// A string-based enumeration is written as its position in the enumerators list, matching
        /// getEnumConstant, which reads it back by position. If the stored constant is not found
        /// there, the method returns -1 without visiting. A plain string is written as text, and a
        /// nullable empty one as a string-typed null.
        /// </summary>
        private static int AccessString(ElementImpl field, AttributeVisitor visitor, AttributeInfo ainfo)
        {
            if (field.isNullable() && field.NumValues == 0)
            {
                visitor.visitAttribute((string) null, ainfo);
            }
            else if (field.definitionImpl().isEnumerationType())
            {
                int idx = field.typeImpl().enumerators().findConstantIndex(
                    (ConstantImpl) field.GetValueAsEnumeration());
                if (idx < 0)
                {
                    return -1;
                }
                visitor.visitAttribute(idx, ainfo);
            }
            else
            {
                visitor.visitAttribute(field.GetValueAsString(), ainfo);
            }

            return 0;
        }

        /// <summary>
        /// Characters are emitted as int? codes, so 'A' is reported as 65. A nullable field with no
        /// value is reported as a null int? through the same overload.
        /// </summary>
        private static int AccessCharField(ElementImpl field, AttributeVisitor visitor,
            AttributeInfo ainfo)
        {
            if (field.isNullable()
                && field.NumValues == 0)
            {
                visitor.visitAttribute((int?)null, ainfo);
            }
            else if (field.definitionImpl().isEnumerationType())
            {
                visitor.visitAttribute((int?)field.GetValueAsEnumeration().GetValueAsChar(), ainfo);
            }
            else
            {
                visitor.visitAttribute((int?)field.GetValueAsChar(), ainfo);
            }

            return 0;
        }

        /// <summary>
        /// A nullable empty field gives a null int?. An enumeration gives its constant's Int32
        /// value, and a plain field gives GetValueAsInt32, which converts CHAR and floating-point
        /// values too.
        /// </summary>
        private static int AccessInt32Field(ElementImpl field, AttributeVisitor visitor,
            AttributeInfo ainfo)
        {
            if (field.isNullable()
                && field.NumValues == 0)
            {
                visitor.visitAttribute((int?)null, ainfo);
            }
            else if (field.definitionImpl().isEnumerationType())
            {
                visitor.visitAttribute(field.GetValueAsEnumeration().GetValueAsInt32(), ainfo);
            }
            else
            {
                visitor.visitAttribute(field.GetValueAsInt32(), ainfo);
            }

            return 0;
        }

        /// <summary>
        /// The default throws NotSupportedException. HasElement swallows it, and GetElementImpl
        /// turns it into NotFoundException for read-only elements.
        /// </summary>
        protected internal virtual ElementImpl elementImplWithoutCreating(int order)
        {
            throw new NotSupportedException(NOT_A_SEQ_OR_CHOICE);
        }

        /// <summary>
        /// Replaces the definition. Name, Datatype and every other property derived from it change
        /// immediately.
        /// </summary>
        protected void setDefinitionImpl(SchemaElementDefinitionImpl def)
        {
            d_definition = def;
        }

        public virtual bool IsValid()
        {
            return true;
        }

        public sealed override bool IsReadOnly
        {
            get { return d_isReadOnly; }
        }

        public override bool IsArray
        {
            get{ return false; }
        }

        /// <summary>
        /// Goes through the virtual definitionImpl, so a subclass that overrides it changes this
        /// answer too.
        /// </summary>
        public bool isEnumerationType()
        {
            return definitionImpl().isEnumerationType();
        }
        
        /// <summary>
        /// True only for enumerations whose constants are strings, the case that AccessString and
        /// getEnumConstant exchange by position.
        /// </summary>
        public bool IsStringTypeEnumeration
        {
            get {
                return isEnumerationType()
                       && typeImpl().enumerators().Datatype == Schema.Datatype.STRING;
            }
        }

        /// <summary>
        /// Derived from the two virtual shape flags, so a subclass overrides IsComposite or
        /// IsChoice, not this property.
        /// </summary>
        public override bool IsComplexType
        {
            get { return IsComposite || IsChoice; }
        }

        public virtual bool IsComposite
        {
            get{ return false; }
        }

        public virtual bool IsChoice
        {
            get{ return false; }
        }

        /// <summary>
        /// Reads the field directly rather than through the virtual definitionImpl.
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
        /// The default navigation hooks throw. Note that elementImpl by name throws
        /// NotFoundException while the positional and id forms throw NotSupportedException, which
        /// matters because GetElementImpl converts only the latter.
        /// </summary>
        public virtual ElementImpl elementImplAt(int position)
        {
            throw new NotSupportedException(NOT_A_SEQ_OR_CHOICE);
        }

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
        /// The default returns null instead of throwing, so callers can probe for a child by id
        /// without a handler.
        /// </summary>
        public virtual ElementImpl elementImplWithoutException(int id)
        {
            return null;
        }
        
        /// <summary>
        /// Matches the definition's primary name first and then any alternate name. A null
        /// alternates array is treated as having none.
        /// </summary>
        private bool hasName(Name name)
        {
            if (d_definition.Name.Equals(name))
            {
                return true;
            }
            
            Name[] alternates = d_definition.alternateNames();
            if (null == alternates) {
                return false;
            }
                            
            for (int i = 0; i < alternates.Length; ++i) {
                if (alternates[i].Equals(name)) {
                    return true;
                }
            }
            
            return false;
        }
        
        /// <summary>
        /// A non-choice type maps the name to a definition index through its type and fetches that
        /// slot; an unknown name gives null. A choice holds only its active alternative at slot 0,
        /// so the name must match that alternative's primary or alternate names. An empty slot
        /// returns null.
        /// </summary>
        private ElementImpl elementImplWithoutCreating(Name name)
        {
            if (Datatype != Schema.Datatype.CHOICE) {
                var index = typeImpl().findDefinitionIndexByNameImpl(name);
                if (null == index) {
                    return null;
                }
                return elementImplWithoutCreating((int)index);
            } else {
                ElementImpl field = elementImplWithoutCreating(0);
                // The null check comes first, so hasName is never called on an empty slot; the
                // null field is what gets returned in that case.
                if (field == null || field.hasName(name)) {
                    return field;
                }
            }
            return null;
            
        }

        /// <summary>
        /// The default throws InvalidConversionException naming the datatype; only subclasses that
        /// expose values as fields override it.
        /// </summary>
        public virtual ElementImpl valueAsFieldImpl(int index)
        {
            throw new InvalidConversionException("Cannot convert "
                                                 + Datatype
                                                 + " to element.");
        }

        /// <summary>
        /// IndexOutOfRangeException from the child is rewrapped as InvalidConversionException
        /// naming the child's type, and other exceptions pass through unchanged. The bool and char
        /// variants go through the public SetValue, which also checks the child's read-only flag.
        /// The remaining variants call setValueImpl directly.
        /// </summary>
        private static ElementImpl setElementValue(ElementImpl field, bool value)
        {
            try 
            {
                field.SetValue(value, 0);
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw new InvalidConversionException("Error setting element value for " +
                                              field.TypeDefinition.Name + ".", e);
            }
            return field;
        }

        private static ElementImpl setElementValue(ElementImpl field, char value)
        {
            try 
            {
                field.SetValue(value, 0);
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw new InvalidConversionException("Error setting element value for " +
                                              field.TypeDefinition.Name + ".", e);
            }
            return field;
        }

        /// <summary>
        /// Writes index 0 of the child through setValueImpl, so an int reaches ConvertAndSetValue
        /// with the child's own datatype as target.
        /// </summary>
        private static ElementImpl setElementValue(ElementImpl field, int value)
        {
            try 
            {
                field.setValueImpl(value,  0);
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw new InvalidConversionException("Error setting element value for " +
                                              field.TypeDefinition.Name + ".", e);
            }
            return field;
        }

        private static ElementImpl setElementValue(ElementImpl field, long value)
        {
            try 
            {
                field.setValueImpl(value, 0);
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw new InvalidConversionException("Error setting element value for " +
                                              field.TypeDefinition.Name + ".", e);
            }
            return field;
        }

        private static ElementImpl setElementValue(ElementImpl field, float value)
        {
            try 
            {
                field.setValueImpl(value, 0);
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw new InvalidConversionException("Error setting element value for " +
                                              field.TypeDefinition.Name + ".", e);
            }
            return field;
        }

        private static ElementImpl setElementValue(ElementImpl field, double value)
        {
            try 
            {
                field.setValueImpl(value, 0);
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw new InvalidConversionException("Error setting element value for " +
                                              field.TypeDefinition.Name + ".", e);
            }
            return field;
        }

        private static ElementImpl setElementValue(ElementImpl field, Datetime value)
        {
            try 
            {
                field.setValueImpl(value, 0);
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw new InvalidConversionException("Error setting element value for " +
                                              field.TypeDefinition.Name + ".", e);
            }
            return field;
        }

        private static ElementImpl setElementValue(ElementImpl field, Constant value)
        {
            try 
            {
                field.setValueImpl(value, 0);
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw new InvalidConversionException("Error setting element value for " +
                                              field.TypeDefinition.Name + ".", e);
            }
            return field;
        }
        
        private static ElementImpl setElementValue(ElementImpl field, Name value)
        {
            try 
            {
                field.setValueImpl(value, 0);
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw new InvalidConversionException("Error setting element value for " +
                                              field.TypeDefinition.Name + ".", e);
            }
            return field;
        }

        private static ElementImpl setElementValue(ElementImpl field, String value)
        {
            try 
            {
                field.setValueImpl(value, 0);
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw new InvalidConversionException("Error setting element value for " +
                                              field.TypeDefinition.Name + ".", e);
            }
            return field;
        }

        private static ElementImpl setElementValue(ElementImpl field, Byte[] value)
        {
            try 
            {
                field.setValueImpl(value, 0);
            }
            catch (System.IndexOutOfRangeException e)
            {
                throw new InvalidConversionException("Error setting element value for " +
                                              field.TypeDefinition.Name + ".", e);
            }
            return field;
        }

        /// <summary>
        /// A bool can go only into BOOL or STRING targets. The proxy's datatype chooses the raw
        /// writer, and the proxy's element receives the write.
        /// </summary>
        public static void ConvertAndSetValue(ElementProxy ep, bool value, int index)
        {
            switch (ep.GetDatatype())
            {
                case Schema.Datatype.BOOL:
                    bool i_bool = TypeConversionUtil.ConvertToBool(value);
                    ep.GetElementImpl().setRawBoolValue(i_bool, index);
                    break;
                case Schema.Datatype.STRING:
                    string i_string = TypeConversionUtil.ConvertToString(value);
                    ep.GetElementImpl().setRawStringValue(i_string, index);
                    break;
                default:
                    throw new InvalidConversionException("Cannot convert Bool to " +
                                                  ep.GetDatatype() + ".");
            }
        }

        /// <summary>
        /// Char is accepted by BOOL, CHAR, every numeric target and STRING, each through its
        /// matching TypeConversionUtil call. Date/time and byte-array targets throw.
        /// </summary>
        public static void ConvertAndSetValue(ElementProxy ep, char value, int index)
        {
            switch (ep.GetDatatype())
            {
                case Schema.Datatype.BOOL:
                    bool i_bool = TypeConversionUtil.ConvertToBool(value);
                    ep.GetElementImpl().setRawBoolValue(i_bool, index);
                    break;
                case Schema.Datatype.CHAR:
                    char i_char = TypeConversionUtil.ConvertToChar(value);
                    ep.GetElementImpl().setRawCharValue(i_char, index);
                    break;
                case Schema.Datatype.INT32:
                    int i_int = TypeConversionUtil.ConvertToInt32(value);
                    ep.GetElementImpl().setRawInt32Value(i_int, index);
                    break;
                case Schema.Datatype.INT64:
                    long i_long = TypeConversionUtil.ConvertToInt64(value);
                    ep.GetElementImpl().setRawInt64Value(i_long, index);
                    break;
                case Schema.Datatype.FLOAT32:
                    float i_float32 = TypeConversionUtil.ConvertToFloat32(value);
                    ep.GetElementImpl().setRawFloat32Value(i_float32, index);
                    break;
                case Schema.Datatype.FLOAT64:
                    double i_float64 = TypeConversionUtil.ConvertToFloat64(value);
                    ep.GetElementImpl().setRawFloat64Value(i_float64, index);
                    break;
                case Schema.Datatype.STRING:
                    string i_string = TypeConversionUtil.ConvertToString(value);
                    ep.GetElementImpl().setRawStringValue(i_string, index);
                    break;
                default:
                    throw new InvalidConversionException("Cannot convert Char to " +
                                                  ep.GetDatatype() + ".");
            }
        }

        /// <summary>
        /// An int reaches INT32, INT64, FLOAT32, FLOAT64 and STRING targets. CHAR and BOOL elements
        /// reject it, so writing 1 into a BOOL element throws.
        /// </summary>
        public static void ConvertAndSetValue(ElementProxy ep, int value, int index)
        {
            switch (ep.GetDatatype())
            {
                case Schema.Datatype.INT32:
                    int i_int = TypeConversionUtil.ConvertToInt32(value);
                    ep.GetElementImpl().setRawInt32Value(i_int, index);
                    break;
                case Schema.Datatype.INT64:
                    long i_long = TypeConversionUtil.ConvertToInt64(value);
                    ep.GetElementImpl().setRawInt64Value(i_long, index);
                    break;
                case Schema.Datatype.FLOAT32:
                    float i_float32 = TypeConversionUtil.ConvertToFloat32(value);
                    ep.GetElementImpl().setRawFloat32Value(i_float32, index);
                    break;
                case Schema.Datatype.FLOAT64:
                    double i_float64 = TypeConversionUtil.ConvertToFloat64(value);
                    ep.GetElementImpl().setRawFloat64Value(i_float64, index);
                    break;
                case Schema.Datatype.STRING:
                    string i_string = TypeConversionUtil.ConvertToString(value);
                    ep.GetElementImpl().setRawStringValue(i_string, index);
                    break;
                default:
                    throw new InvalidConversionException("Cannot convert Int32 to " +
                                                  ep.GetDatatype() + ".");
            }
        }

        /// <summary>
        /// A long reaches INT64, FLOAT64 and STRING targets only. Writing 5L into an INT32 or
        /// FLOAT32 element throws, even though the value would fit.
        /// </summary>
        public static void ConvertAndSetValue(ElementProxy ep, long value, int index)
        {
            switch (ep.GetDatatype())
            {
                case Schema.Datatype.INT64:
                    long i_long = TypeConversionUtil.ConvertToInt64(value);
                    ep.GetElementImpl().setRawInt64Value(i_long, index);
                    break;
                case Schema.Datatype.FLOAT64:
                    double i_float64 = TypeConversionUtil.ConvertToFloat64(value);
                    ep.GetElementImpl().setRawFloat64Value(i_float64, index);
                    break;
                case Schema.Datatype.STRING:
                    string i_string = TypeConversionUtil.ConvertToString(value);
                    ep.GetElementImpl().setRawStringValue(i_string, index);
                    break;
                default:
                    throw new InvalidConversionException("Cannot convert Int64 to " +
                                                  ep.GetDatatype() + ".");
            }
        }

        /// <summary>
        /// A float reaches FLOAT32, FLOAT64 and STRING targets. An integer target throws rather
        /// than truncating.
        /// </summary>
        public static void ConvertAndSetValue(ElementProxy ep, float value, int index)
        {
            switch (ep.GetDatatype())
            {
                case Schema.Datatype.FLOAT32:
                    float i_float32 = TypeConversionUtil.ConvertToFloat32(value);
                    ep.GetElementImpl().setRawFloat32Value(i_float32, index);
                    break;
                case Schema.Datatype.FLOAT64:
                    double i_float64 = TypeConversionUtil.ConvertToFloat64(value);
                    ep.GetElementImpl().setRawFloat64Value(i_float64, index);
                    break;
                case Schema.Datatype.STRING:
                    string i_string = TypeConversionUtil.ConvertToString(value);
                    ep.GetElementImpl().setRawStringValue(i_string, index);
                    break;
                default:
                    throw new InvalidConversionException("Cannot convert Float32 to " +
                                                  ep.GetDatatype() + ".");
            }
        }

        /// <summary>
        /// A double reaches only FLOAT64 and STRING targets. SetValue(2.0) on a FLOAT32 or INT32
        /// element throws InvalidConversionException.
        /// </summary>
        public static void ConvertAndSetValue(ElementProxy ep, double value, int index)
        {
            switch (ep.GetDatatype())
            {
                case Schema.Datatype.FLOAT64:
                    double i_float64 = TypeConversionUtil.ConvertToFloat64(value);
                    ep.GetElementImpl().setRawFloat64Value(i_float64, index);
                    break;
                case Schema.Datatype.STRING:
                    string i_string = TypeConversionUtil.ConvertToString(value);
                    ep.GetElementImpl().setRawStringValue(i_string, index);
                    break;
                default:
                    throw new InvalidConversionException("Cannot convert Float64 to " +
                                                  ep.GetDatatype() + ".");
            }
        }

        /// <summary>
        /// Each date/time target converts with its own converter (ConvertToDatetime, ConvertToDate
        /// or ConvertToTime), but all three store through setRawDatetimeValue. A STRING target
        /// stores the text form instead.
        /// </summary>
        public static void ConvertAndSetValue(ElementProxy ep, Datetime value, int index)
        {
            Schema.Datatype dtype = ep.GetDatatype();
            switch (dtype)
            {
                case Schema.Datatype.DATETIME: {
                    Datetime i_datetime = TypeConversionUtil.ConvertToDatetime(value);
                    ep.GetElementImpl().setRawDatetimeValue(i_datetime, index);
                    break;
                }
                case Schema.Datatype.DATE: {
                    Datetime i_datetime = TypeConversionUtil.ConvertToDate(value);
                    ep.GetElementImpl().setRawDatetimeValue(i_datetime, index);
                    break;
                }
                case Schema.Datatype.TIME: {
                    Datetime i_datetime = TypeConversionUtil.ConvertToTime(value);
                    ep.GetElementImpl().setRawDatetimeValue(i_datetime, index);
                    break;
                }
                case Schema.Datatype.STRING: {
                    string i_string = TypeConversionUtil.ConvertToString(value);
                    ep.GetElementImpl().setRawStringValue(i_string, index);
                    break;
                }
                default:
                    throw new InvalidConversionException("Cannot convert Datetime to " +
                                                  ep.GetDatatype() + ".");
             }
        }

        /// <summary>
        /// Unwraps the constant to its primitive value and re-dispatches to the overload for that
        /// type, so the accepted targets are those of the primitive. For example, an INT64 constant
        /// cannot be written into an INT32 element. BOOL and BYTEARRAY constants reach the default
        /// and throw. The cast throws InvalidCastException for other Constant types.
        /// </summary>
        public static void ConvertAndSetValue(ElementProxy ep, Constant value, int index)
        {
            ConstantImpl v_value = (ConstantImpl)value;
            switch (v_value.Datatype)
            {
                case Schema.Datatype.CHAR:
                    char i_char = v_value.GetValueAsChar();
                    ConvertAndSetValue(ep, i_char, index);
                    break;
                case Schema.Datatype.INT32:
                    int i_int = v_value.GetValueAsInt32();
                    ConvertAndSetValue(ep, i_int, index);
                    break;
                case Schema.Datatype.INT64:
                    long i_long = v_value.GetValueAsInt64();
                    ConvertAndSetValue(ep, i_long, index);
                    break;
                case Schema.Datatype.FLOAT32:
                    float i_float32 = v_value.GetValueAsFloat32();
                    ConvertAndSetValue(ep, i_float32, index);
                    break;
                case Schema.Datatype.FLOAT64:
                    double i_float64 = v_value.GetValueAsFloat64();
                    ConvertAndSetValue(ep, i_float64, index);
                    break;
                case Schema.Datatype.STRING:
                    string i_string = v_value.GetValueAsString();
                    ConvertAndSetValue(ep, i_string, index);
                    break;
                case Schema.Datatype.DATETIME:
                case Schema.Datatype.DATE:
                case Schema.Datatype.TIME:
                    Datetime i_datetime = v_value.GetValueAsDatetime();
                    ConvertAndSetValue(ep, i_datetime, index);
                    break;
                default:
                    throw new InvalidConversionException("Invalid constant type");
            }
        }

        /// <summary>
        /// Byte arrays go only into BYTEARRAY targets; every other datatype throws naming the
        /// target.
        /// </summary>
        public static void ConvertAndSetValue(ElementProxy ep, Byte[] value, int index)
        {
            if (ep.GetDatatype() == Schema.Datatype.BYTEARRAY)
            {
                Byte[] i_bytearray = TypeConversionUtil.ConvertToBytearray(value);
                ep.GetElementImpl().setRawBytesValue(i_bytearray, index);
            }
            else
            {
                throw new InvalidConversionException(
                    "Cannot convert Bytearray to " + ep.GetDatatype() + ".");
            }
        }

        /// <summary>
        /// Text is accepted by every scalar target except BYTEARRAY, and each datatype has its own
        /// parser in TypeConversionUtil. For example, a DATE target uses ConvertToDate and a TIME
        /// target uses ConvertToTime.
        /// </summary>
        public static void ConvertAndSetValue(ElementProxy ep, string value, int index)
        {
            Schema.Datatype datatype = ep.GetDatatype();
            switch (datatype)
            {
                case Schema.Datatype.BOOL:
                    bool i_bool = TypeConversionUtil.ConvertToBool(value);
                    ep.GetElementImpl().setRawBoolValue(i_bool, index);
                    break;
                case Schema.Datatype.CHAR:
                    char i_char = TypeConversionUtil.ConvertToChar(value);
                    ep.GetElementImpl().setRawCharValue(i_char, index);
                    break;
                case Schema.Datatype.INT32:
                    int i_int = TypeConversionUtil.ConvertToInt32(value);
                    ep.GetElementImpl().setRawInt32Value(i_int, index);
                    break;
                case Schema.Datatype.INT64:
                    long i_long = TypeConversionUtil.ConvertToInt64(value);
                    ep.GetElementImpl().setRawInt64Value(i_long, index);
                    break;
                case Schema.Datatype.FLOAT32:
                    float i_float32 = TypeConversionUtil.ConvertToFloat32(value);
                    ep.GetElementImpl().setRawFloat32Value(i_float32, index);
                    break;
                case Schema.Datatype.FLOAT64:
                    double i_float64 = TypeConversionUtil.ConvertToFloat64(value);
                    ep.GetElementImpl().setRawFloat64Value(i_float64, index);
                    break;
                case Schema.Datatype.STRING:
                    string i_string = TypeConversionUtil.ConvertToString(value);
                    ep.GetElementImpl().setRawStringValue(i_string, index);
                    break;
                case Schema.Datatype.DATE:
                    Datetime i_date = TypeConversionUtil.ConvertToDate(value);
                    ep.GetElementImpl().setRawDatetimeValue(i_date, index);
                    break;
                case Schema.Datatype.TIME:
                    Datetime i_time = TypeConversionUtil.ConvertToTime(value);
                    ep.GetElementImpl().setRawDatetimeValue(i_time, index);
                    break;
                case Schema.Datatype.DATETIME:
                    Datetime i_dateTime = TypeConversionUtil.ConvertToDatetime(value);
                    ep.GetElementImpl().setRawDatetimeValue(i_dateTime, index);
                    break;
                default:
                    throw new InvalidConversionException("Cannot convert String to " +
                                                  ep.GetDatatype() + ".");
            }
        }

        /// <summary>
        /// Declared next to the abstract Equals and returns the inherited hash unchanged.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

}
