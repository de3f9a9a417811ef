/*
 * Holds the values of one array-valued schema element in a single untyped ArrayList and gives
 * typed access to them by index. Simple values are stored boxed, enumeration values as
 * ConstantImpl, and CHOICE or SEQUENCE entries as child ElementImplChoice or ElementImplComposite
 * objects built from the array's own definition. Reads go through raw*Value getters that unbox the
 * entry and turn failures into InvalidConversionException, while typed writes go through
 * setRawValue, where index -1 appends. A visitor can walk all values or a stored index window,
 * with the datatype picking a typed loop and failures mapped to negative return codes.
 * appendArrayElement instead lets a manipulator fill in a prototype value and appends the result.
 */
using System;
using System.Collections;
using System.Diagnostics;

using Talrotrolp.Bravelor;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal
{
    /// <summary>
    /// One instance stands for the whole array; a copy made by Clone gets its own list but shares
    /// the stored entries with the source.
    /// </summary>
    class ElementImplArray : ElementImpl, IEncodableArray
    {
        /// <summary>
        /// Start and end of the visiting window, with the end exclusive; -1 in either field means
        /// no window, so accessArrayElements visits every value. setEncodingWindow sets both
        /// together and clearEncodingWindow resets both.
        /// </summary>
        private int d_encodeWindowStartIdx = -1;
        private int d_encodeWindowEndIdx = -1;
        
        /// <summary>
        /// Entry type follows the definition's Datatype: boxed primitives, byte[], Datetime,
        /// ConstantImpl for enumerations, or child elements for CHOICE and SEQUENCE. Nothing checks
        /// an entry's type when it is stored, so a mismatch only shows when a raw getter or visitor
        /// loop casts it.
        /// </summary>
        private ArrayList d_values;

        /// <summary>
        /// Picks only the starting capacity of d_values, which grows on demand anyway. A small
        /// bounded array (MaxValues up to 10) reserves its maximum; an unbounded one (MaxValues -1)
        /// or one whose maximum exceeds twice its minimum reserves the minimum; otherwise the
        /// maximum. Example: Min 10, Max 50 gives 50 &gt; 20, so capacity 10; Min 10, Max 15 gives
        /// 15 &lt;= 20, so capacity 15; Max 8 gives 8.
        /// </summary>
        public ElementImplArray(SchemaElementDefinitionImpl definition, bool isReadonly) 
            : base(isReadonly, definition)
        {
            if (definition.MaxValues != -1 && definition.MaxValues <= 10) {
                d_values = new ArrayList(definition.MaxValues);
            } else if (definition.MaxValues == -1 || definition.MaxValues > 2 * definition.MinValues) {
                d_values = new ArrayList(definition.MinValues);
            } else {
                d_values = new ArrayList(definition.MaxValues);
            }
        }

        /// <summary>
        /// Fills the array from value in order, adding the same object references; value must not
        /// be null, since its Length is read first. The entries are not checked against the
        /// definition's datatype.
        /// </summary>
        public ElementImplArray(SchemaElementDefinitionImpl definition, Object[] value
                               ,bool isReadOnly)
            : base(isReadOnly, definition)
        {
            setDefinitionImpl(definition);
            d_values = new ArrayList(value.Length);
            for (int i = 0; i < value.Length; ++i) {
                d_values.Add(value[i]);
            }
        }

        /// <summary>
        /// Chains to the first constructor for definition and read-only flag, then replaces the
        /// list it allocated with one sized to the source's count. Entries are added by reference,
        /// so a child ElementImpl or byte[] is shared by both arrays and a change made through one
        /// shows in the other; only the list itself is new.
        /// </summary>
        public ElementImplArray(ElementImplArray from)
            : this(from.definitionImpl(), from.d_isReadOnly)
        {
            d_values = new ArrayList(from.d_values.Count);
            for (int i = 0, numValues = from.d_values.Count;
                        i < numValues; ++i) {
                d_values.Add(from.d_values[i]);
            }
        }
        
        public override bool IsArray
        {
            get 
            {
                return true;
            }
        }

        /// <summary>
        /// Counts every stored value, ignoring any encoding window.
        /// </summary>
        public override int NumValues
        {
            get
            {
                return d_values.Count;
            }
        }

        public override bool IsNull
        {
            get
            {
                return false; // Arrays can never be null
            }
        }
        
        /// <summary>
        /// Compares the entry at index with the constant's object value, calling Equals on the
        /// constant's side. constant must be a ConstantImpl or the cast throws
        /// InvalidCastException; an index outside 0..NumValues-1 makes the ArrayList indexer throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public override bool IsEqualTo(Constant constant, int index)
        {
            Object o = d_values[index];
            return ((ConstantImpl)constant).valueAsObject().Equals(o);
        }

        /// <summary>
        /// Linear scan of constantsList.Values in its own order, returning the first constant whose
        /// object value Equals the entry at index. When none match, NotFoundException is thrown;
        /// its message is built from this element's ToString, not from the entry.
        /// </summary>
        public override Constant FindConstant(ConstantsList constantsList,
                                              int index)
        {
            Object o = d_values[index];
            foreach (Constant constant in constantsList.Values) {
                if (((ConstantImpl)constant).valueAsObject().Equals(o)) {
                    return constant;
                }
            }
            throw new NotFoundException(
                "Constant: " + ToString()
                + " not present in the specified list.");
        }

        /// <summary>
        /// Returns the child element stored at index, as held by arrays of CHOICE or SEQUENCE. Only
        /// the upper bound is checked here: with 3 values, index 3 throws IndexOutOfRangeException
        /// naming the count, while a negative index reaches the ArrayList indexer and throws
        /// ArgumentOutOfRangeException. An entry of simple type fails the cast and surfaces as
        /// InvalidConversionException.
        /// </summary>
        public override ElementImpl valueAsFieldImpl(int index)
        {
            if (index >= NumValues) {
                throw new System.IndexOutOfRangeException(
                    "Invalid index: " + index + " NumValues = " +
                    NumValues + ".");
            }
            try {
                Object value = d_values[index];
                return (ElementImpl)value;
            }
            catch (System.InvalidCastException) {
                throw new InvalidConversionException(
                                "Cannot convert " + Datatype + " to element.");
            }
            catch (System.NullReferenceException) {
                throw new InvalidConversionException(
                                                     "Null Element.");
            }
        }

        /// <summary>
        /// Writes the array as name[] = { ... } with entries one nesting level deeper. Simple
        /// values go on one line separated by commas with a newline after the last; child elements
        /// print themselves. With no values nothing is written between the opening brace and the
        /// indented closing brace.
        /// </summary>
        protected internal override void printProxy(ProxyWriter writer)
        {
            try {
                writer.indent();
                writer.TextWriter.Write(Name.ToString());
                if (IsNull) {
                    writer.TextWriter.Write("[] = ");
                    writer.newLine();
                } else {
                    writer.TextWriter.Write("[] = {");
                    writer.nextLevel();

                    // Only a leading simple value needs the indent written here; child elements
                    // write their own indentation through printProxy.
                    if (d_values.Count > 0 && !(d_values[0] is ElementImpl)) {
                        writer.indent();
                    }

                    for (int i = 0, numValues = d_values.Count;
                                                i < numValues; ++i) {
                        Object value = d_values[i];
                        if (value is ElementImpl) {
                            ((ElementImpl)value).printProxy(writer);
                        } else {
                            writer.TextWriter.Write(value.ToString());
                            // The comma follows every simple value but the last; values 1, 2 and 3
                            // print as 1, 2, 3 and then a newline.
                            if (i < d_values.Count - 1) {
                                writer.TextWriter.Write(", ");
                            } else {
                                writer.newLine();
                            }
                        }
                    }
                    writer.prevLevel();
                    writer.indent();
                    writer.TextWriter.Write("}");
                    writer.newLine();
                }
            }
            catch (System.IO.IOException e) {
                // An IOException from the writer goes on to the caller unchanged.
                throw e;
            }
            catch (System.Exception) {
                // Any other failure, such as a null entry whose ToString call throws, ends the
                // output with an error marker instead of propagating, so partial output may
                // precede it.
                writer.TextWriter.Write(" #error! ]");
                writer.newLine();
            }
        }

        /// <summary>
        /// Adds a new empty child made by createField and returns it for the caller to fill; arrays
        /// of simple type throw NotSupportedException before anything is added.
        /// </summary>
        public override ElementImpl appendElementImpl()
        {
            ElementImpl elem = createField();
            d_values.Add(elem);
            return elem;
        }

        /// <summary>
        /// Appends a new entry through AppendElement and returns that entry's sub-element for
        /// attributeId rather than the entry itself.
        /// </summary>
        public override ElementImpl appendElementImpl(int attributeId)
        {
            return ((ElementImpl)AppendElement()).elementImpl(attributeId);
        }

        /// <summary>
        /// Each named overload builds the child, sets one named sub-element on it and only then
        /// adds it, so if SetElement throws the array keeps its old size. The return value is the
        /// sub-element named name inside the new entry, not the entry.
        /// </summary>
        public override ElementImpl appendElementImpl(Name name, Element value)
        {
            ElementImpl field = createField();
            field.SetElement(name, value);        
            d_values.Add(field);
            return field.elementImpl(name);
        }

        /// <summary>
        /// Same as the Name overload but names the field by string; SetElement still runs before
        /// Add.
        /// </summary>
        public override ElementImpl appendElementImpl(String name, Element value)
        {
            ElementImpl field = createField();
            field.SetElement(name, value);        
            d_values.Add(field);
            return field.elementImpl(name);
        }

        public override ElementImpl appendElementImpl(Name name, bool value)
        {
            ElementImpl field = createField();
            field.SetElement(name, value);        
            d_values.Add(field);
            return field.elementImpl(name);
        }

        public override ElementImpl appendElementImpl(String name, bool value)
        {
            ElementImpl field = createField();
            field.SetElement(name, value);        
            d_values.Add(field);
            return field.elementImpl(name);
        }

        public override ElementImpl appendElementImpl(Name name, char value)
        {
            ElementImpl field = createField();
            field.SetElement(name, value);        
            d_values.Add(field);
            return field.elementImpl(name);
        }

        public override ElementImpl appendElementImpl(String name, char value)
        {
            ElementImpl field = createField();
            field.SetElement(name, value);        
            d_values.Add(field);
            return field.elementImpl(name);
        }  

        public override ElementImpl appendElementImpl(Name name, int value)
        {
            ElementImpl field = createField();
            field.SetElement(name, value);        
            d_values.Add(field);
            return field.elementImpl(name);
        }

        public override ElementImpl appendElementImpl(String name, int value)
        {
            ElementImpl field = createField();
            field.SetElement(name, value);        
            d_values.Add(field);
            return field.elementImpl(name);
        }

        public override ElementImpl appendElementImpl(Name name, long value)
        {
            ElementImpl field = createField();
            field.SetElement(name, value);        
            d_values.Add(field);
            return field.elementImpl(name);
        }

        public override ElementImpl appendElementImpl(String name, long value)
        {
            ElementImpl field = createField();
            field.SetElement(name, value);        
            d_values.Add(field);
            return field.elementImpl(name);
        }

        public override ElementImpl appendElementImpl(Name name, double value)
        {
            ElementImpl field = createField();
            field.SetElement(name, value);        
            d_values.Add(field);
            return field.elementImpl(name);
        }

        public override ElementImpl appendElementImpl(String name, double value)
        {
            ElementImpl field = createField();
            field.SetElement(name, value);        
            d_values.Add(field);
            return field.elementImpl(name);
        }

        public override ElementImpl appendElementImpl(Name name, float value)
        {
            ElementImpl field = createField();
            field.SetElement(name, value);        
            d_values.Add(field);
            return field.elementImpl(name);
        }

        public override ElementImpl appendElementImpl(String name, float value)
        {
            ElementImpl field = createField();
            field.SetElement(name, value);        
            d_values.Add(field);
            return field.elementImpl(name);
        }

        public override ElementImpl appendElementImpl(Name name, Datetime value)
        {
            ElementImpl field = createField();
            field.SetElement(name, value);        
            d_values.Add(field);
            return field.elementImpl(name);
        }

        public override ElementImpl appendElementImpl(String name, Datetime value)
        {
            ElementImpl field = createField();
            field.SetElement(name, value);        
            d_values.Add(field);
            return field.elementImpl(name);
        }
        
        public override ElementImpl appendElementImpl(Name name, Constant value)
        {
            ElementImpl field = createField();
            field.SetElement(name, value);        
            d_values.Add(field);
            return field.elementImpl(name);
        }

        public override ElementImpl appendElementImpl(String name, Constant value)
        {
            ElementImpl field = createField();
            field.SetElement(name, value);        
            d_values.Add(field);
            return field.elementImpl(name);
        }

        public override ElementImpl appendElementImpl(Name name, String value)
        {
            ElementImpl field = createField();
            field.SetElement(name, value);        
            d_values.Add(field);
            return field.elementImpl(name);
        }

        public override ElementImpl appendElementImpl(String name, String value)
        {
            ElementImpl field = createField();
            field.SetElement(name, value);        
            d_values.Add(field);
            return field.elementImpl(name);
        }

        public override ElementImpl appendElementImpl(Name name, byte[] value)
        {
            ElementImpl field = createField();
            field.SetElement(name, value);        
            d_values.Add(field);
            return field.elementImpl(name);
        }

        public override ElementImpl appendElementImpl(String name, byte[] value)
        {
            ElementImpl field = createField();
            field.SetElement(name, value);        
            d_values.Add(field);
            return field.elementImpl(name);
        }

        /// <summary>
        /// Makes a child entry that shares this array's definition and read-only flag: CHOICE
        /// yields ElementImplChoice and SEQUENCE ElementImplComposite. Any other Datatype throws
        /// NotSupportedException, which is how every appendElementImpl overload rejects arrays of
        /// simple type.
        /// </summary>
        private ElementImpl createField()
        {
            Schema.Datatype dtype = Datatype;
            if (dtype == Schema.Datatype.CHOICE) {
                return new ElementImplChoice(definitionImpl(), d_isReadOnly);
            }
            else if (dtype == Schema.Datatype.SEQUENCE) {
                return new ElementImplComposite(definitionImpl(), d_isReadOnly);
            }
            throw new System.NotSupportedException(
                "Cannot AppendElement to an array of simple type try AppendValue instead.");
        }

        /// <summary>
        /// Appends by passing -1 as the index, the append marker as setRawValue shows. An
        /// IndexOutOfRangeException is logged at Verbose level and swallowed, so the caller sees no
        /// error and the array keeps its old size; other exceptions propagate.
        /// </summary>
        public override void appendValueImpl(bool value)
        {
            try {
                setValueImpl(value, -1);
            }
            catch (System.IndexOutOfRangeException e) {
                s_logger.log(TraceLevel.Verbose, "Error appending", e);
            }
        }

        /// <summary>
        /// Same append path and same swallowing of IndexOutOfRangeException as the bool overload.
        /// </summary>
        public override void appendValueImpl(char value)
        {
            try {
                setValueImpl(value, -1);
            }
            catch (System.IndexOutOfRangeException e) {
                s_logger.log(TraceLevel.Verbose, "Error appending", e);
            }
        }

        public override void appendValueImpl(int value)
        {
            try {
                setValueImpl(value, -1);
            }
            catch (System.IndexOutOfRangeException e) {
                s_logger.log(TraceLevel.Verbose, "Error appending", e);
            }
        }

        public override void appendValueImpl(long value)
        {
            try {
                setValueImpl(value, -1);
            }
            catch (System.IndexOutOfRangeException e) {
                s_logger.log(TraceLevel.Verbose, "Error appending", e);
            }
        }

        public override void appendValueImpl(double value)
        {
            try {
                setValueImpl(value, -1);
            }
            catch (System.IndexOutOfRangeException e) {
                s_logger.log(TraceLevel.Verbose, "Error appending", e);
            }
        }

        public override void appendValueImpl(float value)
        {
            try {
                setValueImpl(value, -1);
            }
            catch (System.IndexOutOfRangeException e) {
                s_logger.log(TraceLevel.Verbose, "Error appending", e);
            }
        }

        public override void appendValueImpl(Datetime value)
        {
            try {
                setValueImpl(value, -1);
            }
            catch (System.IndexOutOfRangeException e) {
                s_logger.log(TraceLevel.Verbose, "Error appending", e);
            }
        }
        
        public override void appendValueImpl(Constant value)
        {
            try {
                setValueImpl(value, -1);
            }
            catch (System.IndexOutOfRangeException e) {
                s_logger.log(TraceLevel.Verbose, "Error appending", e);
            }
        }

        public override void appendValueImpl(Name value)
        {
            try {
                setValueImpl(value, -1);
            }
            catch (System.IndexOutOfRangeException e) {
                s_logger.log(TraceLevel.Verbose, "Error appending", e);
            }
        }

        public override void appendValueImpl(String value)
        {
            try {
                setValueImpl(value, -1);
            }
            catch (System.IndexOutOfRangeException e) {
                s_logger.log(TraceLevel.Verbose, "Error appending", e);
            }
        }

        public override void appendValueImpl(byte[] value)
        {
            try {
                setValueImpl(value, -1);
            }
            catch (System.IndexOutOfRangeException e) {
                s_logger.log(TraceLevel.Verbose, "Error appending", e);
            }
        }

        /// <summary>
        /// Copies through the copy constructor: a new list holding the same entries.
        /// </summary>
        public override Object Clone()
        {
            return new ElementImplArray(this);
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
        /// The decoder makes each new instance as a copy of this one.
        /// </summary>
        public object CreateNewInstance()
        {
            // The new instance starts with this array's current values, since Clone copies them.
            return Clone();
        }

        /// <summary>
        /// Empties the list but leaves the definition and the encoding window as they are; a window
        /// set earlier stays in force and is clamped to the new count on the next visit.
        /// </summary>
        public override void Reset()
        {
            d_values.Clear();
        }

        /// <summary>
        /// Counts all values, not just those inside the encoding window.
        /// </summary>
        public int numArrayElements()
        {
            return NumValues;
        }

        /// <summary>
        /// Stores the bounds as given, end exclusive, with no checks; clamping happens only when
        /// accessArrayElements runs. The window stays until clearEncodingWindow or another call
        /// here replaces it.
        /// </summary>
        public void setEncodingWindow(int startIdx, int endIdx)
        {
            d_encodeWindowStartIdx = startIdx;
            d_encodeWindowEndIdx = endIdx;
        }

        public void clearEncodingWindow()
        {
            d_encodeWindowStartIdx = -1;
            d_encodeWindowEndIdx = -1;
        }

        /// <summary>
        /// With no window set, visits every value. Otherwise clamps the stored window to the
        /// current count and writes the clamped bounds back to the fields, so later calls see them.
        /// Example with 5 values and window (2, 8): the end becomes 5 and entries 2, 3 and 4 are
        /// visited. A start past the end, such as (4, 2), visits nothing and returns 0.
        /// </summary>
        public int accessArrayElements(ObjectAttributeVisitor visitor)
        {
            if (d_encodeWindowStartIdx < 0
             || d_encodeWindowEndIdx < 0) {
                return accessArrayElements(visitor, 0, d_values.Count);    
            }

            int numVals = d_values.Count;
            if (d_encodeWindowStartIdx < 0) {
                d_encodeWindowStartIdx = 0;
            }
            // For a start beyond the end, the start is pulled back to the last index. With 5
            // values and a start of 9, the start becomes 4. With 0 values it becomes 0.
            if (d_encodeWindowStartIdx >= numVals) {
                d_encodeWindowStartIdx = Math.Max(numVals - 1, 0);
            }
            if (d_encodeWindowEndIdx < 0) {
                d_encodeWindowEndIdx = 0;
            }
            // An end past the count is cut down to it; 3 values and an end of 7 give an end of 3.
            if (d_encodeWindowEndIdx > numVals) {
                d_encodeWindowEndIdx = numVals;
            }

            return accessArrayElements(visitor,
                                       d_encodeWindowStartIdx,
                                       d_encodeWindowEndIdx);
        }

        /// <summary>
        /// Visits the single entry i as the range from i to i + 1. i is not checked here; outside
        /// 0..NumValues-1 the ArrayList indexer throws ArgumentOutOfRangeException, which is not
        /// among the exceptions the range visitor maps to return codes.
        /// </summary>
        public int accessArrayElement(ObjectAttributeVisitor visitor, int i)
        {
            return accessArrayElements(visitor, i, i + 1);
        }

        /// <summary>
        /// Hands the definition's array constituent to manipulator as a prototype and appends what
        /// it returns. For a child-element constituent the result must be an ElementImpl, and null
        /// gives -1 with nothing added. Simple and enumeration types go through
        /// appendPrimitiveElement, whose negative code is returned as is. An InvalidCastException
        /// from either path is logged and gives -1; 0 means one value was appended.
        /// </summary>
        public int appendArrayElement(ObjectAttributeManipulator manipulator)
        {
            AttributeInfo attrInfo = d_definition.attributeInfo();
            try {
                if (attrInfo.arrayConstituent() is ElementImpl) {
                    ElementImpl elem
                        = (ElementImpl)manipulator.manipulate(
                                (IEncodable)attrInfo.arrayConstituent());
                    if (elem == null) {
                        return -1;
                    }
                    d_values.Add(elem);
                }
                else {
                    int rc = appendPrimitiveElement(manipulator);
                    if (rc < 0) {
                        return rc;
                    }
                }
            }
            catch (System.InvalidCastException e) {
                s_logger.log(TraceLevel.Verbose, 
                             "Failed to manipulate array element: " 
                           + d_definition.Name, e);
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Returns the live list, not a copy: adding, removing or replacing through it changes this
        /// array directly, without setRawValue's index check.
        /// </summary>
        public ArrayList getArrayList()
        {
            return d_values;
        }

        /// <summary>
        /// Value equality: same class, same count and pairwise Equals in order, so [1, 2] and [2,
        /// 1] differ. Definitions and read-only flags are not compared, and child elements are
        /// compared through their own Equals.
        /// </summary>
        public override bool Equals(Object field)
        {
            if (field == null) {
                return false;
            }

            if (!(field is ElementImplArray)) {
                return false;
            }

            ElementImplArray o = (ElementImplArray)field;

            if (IsNull != o.IsNull) {
                return false;
            }

            if (d_values.Count != o.d_values.Count) {
                return false;
            }

            for (int i = 0, numValues = d_values.Count; i < numValues; ++i) {
                if (!d_values[i].Equals(o.d_values[i])) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Valid when the count lies between MinValues and realMaxValues(), both inclusive; with 1
        /// and 3, counts 1 to 3 pass while 0 and 4 fail. Entry types are not checked.
        /// </summary>
        public override bool IsValid()
        {
            if (NumValues < definitionImpl().MinValues
             || NumValues > definitionImpl().realMaxValues()) {
                return false;
            }
            else {
                return true;
            }
        }

        /// <summary>
        /// Unboxes the entry directly, with no enumeration branch as the other getters have.
        /// Unboxing needs the exact stored type, so a wrong type becomes the Cannot convert error
        /// and a null entry the Null element error. An index outside the list is also reported as
        /// Cannot convert, because the general catch takes the indexer's
        /// ArgumentOutOfRangeException.
        /// </summary>
        protected internal override bool rawBoolValue(int index)
        {
            try {
                return (bool)(d_values[index]);
            }
            catch (NullReferenceException) {
                throw new InvalidConversionException(
                                                     "Null element.");
            }
            catch (Exception) {
                throw new InvalidConversionException(
                                "Cannot convert " + Datatype + " to Boolean.");
            }
        }

        /// <summary>
        /// Enumeration arrays store ConstantImpl entries, converted here by the constant itself;
        /// other arrays must hold a boxed char exactly.
        /// </summary>
        protected internal override char rawCharValue(int index)
        {
            try {
                if (isEnumerationType()) {
                    return ((ConstantImpl)d_values[index]).GetValueAsChar();
                }
                return (char)d_values[index];
            }
            catch (NullReferenceException) {
                throw new InvalidConversionException(
                                                     "Null element.");
            }
            catch (Exception) {
                throw new InvalidConversionException(
                                "Cannot convert " + Datatype + " to Char.");
            }
        }

        /// <summary>
        /// Unboxing needs an exact match: a boxed long stored in the list fails here and becomes
        /// InvalidConversionException rather than being narrowed.
        /// </summary>
        public override int rawInt32Value(int index)
        {
            try {
                if (isEnumerationType()) {
                    return ((ConstantImpl)d_values[index]).GetValueAsInt32();
                }
                return (int)d_values[index];
            }
            catch (NullReferenceException) {
                throw new InvalidConversionException(
                                                     "Null element.");
            }
            catch (Exception) {
                throw new InvalidConversionException(
                                "Cannot convert " + Datatype + " to Int.");
            }
        }

        /// <summary>
        /// Likewise a boxed int is not widened here; the stored value must be a boxed long.
        /// </summary>
        public override long rawInt64Value(int index)
        {
            try {
                if (isEnumerationType()) {
                    return ((ConstantImpl)d_values[index]).GetValueAsInt64();
                }
                return (long)d_values[index];
            }
            catch (NullReferenceException) {
                throw new InvalidConversionException(
                                                     "Null element.");
            }
            catch (Exception) {
                throw new InvalidConversionException(
                                "Cannot convert " + Datatype + " to Long.");
            }
        }

        /// <summary>
        /// Both casts target float, so this is one unbox of a float; a boxed double entry is
        /// rejected.
        /// </summary>
        public override float rawFloat32Value(int index)
        {
            try {
                if (isEnumerationType()) {
                    return ((ConstantImpl)d_values[index]).GetValueAsFloat32();
                }
                return (float)(float)d_values[index];
            }
            catch (NullReferenceException) {
                throw new InvalidConversionException(
                                                     "Null element.");
            }
            catch (Exception) {
                throw new InvalidConversionException(
                                "Cannot convert " + Datatype + " to Float.");
            }
        }

        /// <summary>
        /// Enumeration entries convert through the constant; any other entry must be a boxed
        /// double.
        /// </summary>
        public override double rawFloat64Value(int index)
        {
            try {
                if (isEnumerationType()) {
                    return ((ConstantImpl)d_values[index]).GetValueAsFloat64();
                }
                return (double)d_values[index];
            }
            catch (NullReferenceException) {
                throw new InvalidConversionException(
                                                     "Null element.");
            }
            catch (Exception) {
                throw new InvalidConversionException(
                                "Cannot convert " + Datatype + " to Double.");
            }
        }

        /// <summary>
        /// Non-enumeration entries convert by ToString, so any non-null stored value yields a
        /// string, for example a boxed 42 gives "42"; only a null entry or a failed cast or index
        /// reports an error.
        /// </summary>
        public override String rawStringValue(int index)
        {
            try {
                if (isEnumerationType()) {
                    return ((ConstantImpl)d_values[index]).GetValueAsString();
                }
                return d_values[index].ToString();
            }
            catch (NullReferenceException) {
                throw new InvalidConversionException(
                                                     "Null element.");
            }
            catch (Exception) {
                throw new InvalidConversionException(
                                "Cannot convert " + Datatype + " to String.");
            }
        }

        /// <summary>
        /// Returns the stored array reference itself, so changing its bytes changes this entry.
        /// </summary>
        protected internal override byte[] rawBytesValue(int index)
        {
            try {
                return (byte[])d_values[index];
            }
            catch (NullReferenceException) {
                throw new InvalidConversionException(
                                                     "Null element.");
            }
            catch (Exception) {
                throw new InvalidConversionException(
                                "Cannot convert " + Datatype + " to ByteArray.");
            }
        }

        /// <summary>
        /// DATE, TIME and DATETIME entries all hold Datetime, which is why rawDateValue and
        /// rawTimeValue delegate here.
        /// </summary>
        protected internal override Datetime rawDatetimeValue(int index)
        {
            try {
                return (Datetime)d_values[index];
            }
            catch (NullReferenceException) {
                throw new InvalidConversionException(
                                                     "Null element.");
            }
            catch (Exception) {
                throw new InvalidConversionException(
                                "Cannot convert " + Datatype + " to Datetime.");
            }
        }

        protected internal override Datetime rawDateValue(int index)
        {
            return rawDatetimeValue(index);
        }

        protected internal override Datetime rawTimeValue(int index)
        {
            return rawDatetimeValue(index);
        }

        /// <summary>
        /// Only InvalidCastException is translated; a null entry comes back as null, and a bad
        /// index throws ArgumentOutOfRangeException from the list.
        /// </summary>
        protected internal override ConstantImpl rawEnumerationValue(int index)
        {
            try {
                return (ConstantImpl)d_values[index];
            }
            catch (InvalidCastException) {
                throw new InvalidConversionException(
                               "Cannot convert " + Datatype + " to Constant.");
            }
        }
        
        /// <summary>
        /// Returns the stored object as is, with no conversion and no translation of errors.
        /// </summary>
        protected internal override Object rawObjectValue(int index)
        {
            return d_values[index];
        }

        /// <summary>
        /// Unlike valueAsFieldImpl, the index is not checked and an InvalidCastException reaches
        /// the caller untranslated.
        /// </summary>
        protected internal override ElementImpl rawElementValue(int index)
        {
            return (ElementImpl)d_values[index];
        }

        /// <summary>
        /// All setRaw* methods box their value and share setRawValue, so the stored runtime type is
        /// exactly the parameter type; the raw getters' exact unboxing relies on this.
        /// </summary>
        protected internal override void setRawBoolValue(bool value, int index)
        {
            setRawValue(value, index);
        }

        protected internal override void setRawCharValue(char value, int index)
        {
            setRawValue(value, index);
        }

        protected internal override void setRawInt32Value(int value, int index)
        {
            setRawValue(value, index);
        }

        protected internal override void setRawInt64Value(long value, int index)
        {
            setRawValue(value, index);
        }

        protected internal override void setRawFloat32Value(float value, int index)
        {
            setRawValue(value, index);
        }

        protected internal override void setRawFloat64Value(double value, int index)
        {
            setRawValue(value, index);
        }
        
        protected internal override void setRawStringValue(String value, int index)
        {
            setRawValue(value, index);
        }

        protected internal override void setRawBytesValue(byte[] value, int index)
        {
            setRawValue(value, index);
        }

        protected internal override void setRawDatetimeValue(Datetime value, int index)
        {
            setRawValue(value, index);
        }

        /// <summary>
        /// Stores the ConstantImpl itself, matching the enumeration branches of the raw getters,
        /// which read entries back as ConstantImpl.
        /// </summary>
        protected internal override void setRawEnumerationValue(ConstantImpl value,
                                                                int index)
        {
            setRawValue(value, index);
        }

        /// <summary>
        /// Index -1 appends; any other index replaces an existing entry. With 3 values, index 2
        /// overwrites the last one and index 3 throws IndexOutOfRangeException. Other negative
        /// values pass this check and the ArrayList indexer throws ArgumentOutOfRangeException. The
        /// value's type is not checked against the definition.
        /// </summary>
        private void setRawValue(Object value, int index)
        {
	        if (index == -1) {
	            d_values.Add(value);
	            return;
	        }
            if (index >= NumValues) {
                throw new System.IndexOutOfRangeException(
                    "Invalid index: " + index + " NumValues = " + NumValues + ".");
            }
            d_values[index] = value;
        }

        /// <summary>
        /// Picks the typed loop from the datatype, using the enumerators' datatype for enumeration
        /// elements since their entries are ConstantImpl. Returns 0 when every entry in the range
        /// was visited, otherwise the visitor's first non-zero code, -11 for an unknown string
        /// constant or -2 for an unsupported datatype. -3, -4 and -5 report
        /// InvalidConversionException, IndexOutOfRangeException and InvalidCastException, the last
        /// covering an entry of the wrong type.
        /// </summary>
        private int accessArrayElements(ObjectAttributeVisitor visitor,
                                        int startIdx, int endIdx)
        {
            int rc = 0;
            try {
                Schema.Datatype dtype;
                if (isEnumerationType()) {
                    dtype = typeImpl().enumerators().Datatype;
                }
                else {
                    dtype = Datatype;
                }
                
                switch (dtype) {
                  case Schema.Datatype.BOOL:
                    rc = accessBoolArrayElements(visitor, startIdx, endIdx);
                    break;
                  case Schema.Datatype.BYTEARRAY:
                    rc = accessByteArrayElements(visitor, startIdx, endIdx);
                    break;
                  case Schema.Datatype.CHAR:
                    rc = accessCharArrayElements(visitor, startIdx, endIdx);
                    break;
                  // DATE, DATETIME and TIME share one loop, as all three store Datetime.
                  case Schema.Datatype.DATE:
                    rc = accessDatetimeArrayElements(visitor, startIdx, endIdx);
                    break;
                  case Schema.Datatype.DATETIME:
                    rc = accessDatetimeArrayElements(visitor, startIdx, endIdx);
                    break;
                  case Schema.Datatype.FLOAT32:
                    rc = accessFloat32ArrayElements(visitor, startIdx, endIdx);
                    break;
                  case Schema.Datatype.FLOAT64:
                    rc = accessFloat64ArrayElements(visitor, startIdx, endIdx);
                    break;
                  case Schema.Datatype.INT32:
                    rc = accessInt32ArrayElements(visitor, startIdx, endIdx);
                    break;
                  case Schema.Datatype.INT64:
                    rc = accessInt64ArrayElements(visitor, startIdx, endIdx);
                    break;
                  case Schema.Datatype.STRING:
                    rc = accessStringArrayElements(visitor, startIdx, endIdx);
                    break;
                  case Schema.Datatype.TIME:
                    rc = accessDatetimeArrayElements(visitor, startIdx, endIdx);
                    break;
                  case Schema.Datatype.SEQUENCE:
                    rc = accessCompositeArrayElements(visitor, startIdx, endIdx);
                    break;
                  case Schema.Datatype.CHOICE:
                    rc = accessChoiceArrayElements(visitor, startIdx, endIdx);
                    break;
                  default:
                    // The message names the element's own Datatype, which for an enumeration can
                    // differ from the dtype chosen above.
                    s_logger.warning("Unsupported datatype: " + Datatype);
                    rc = -2;
                    break;
                }
            }
            catch (InvalidConversionException e) {
                s_logger.log(TraceLevel.Verbose, 
                             "Error accessing array element", e);
                rc = -3;
            }
            catch (System.IndexOutOfRangeException e) {
                s_logger.log(TraceLevel.Verbose, 
                             "Error accessing array element", e);
                rc = -4;
            }
            catch (InvalidCastException e) {
                s_logger.log(TraceLevel.Verbose, 
                             "Error accessing array element", e);
                rc = -5;
            }
            return rc;
        }
    
        /// <summary>
        /// Each helper walks from startIdx up to but not including endIdx and stops at the first
        /// non-zero visitor code; a visitor failing on entry 2 of entries 0 to 4 leaves 3 and 4
        /// unvisited. This one has no enumeration branch.
        /// </summary>
        private int accessBoolArrayElements(ObjectAttributeVisitor visitor,
                                            int startIdx, int endIdx)
        {
            for (int i = startIdx; i < endIdx; ++i) {
                int rc = visitor.visit((object)(bool)d_values[i]);
                if (rc != 0) {
                    return rc;
                }
            }
            return 0;
        }

        /// <summary>
        /// Passes each stored byte[] reference to the visitor.
        /// </summary>
        private int accessByteArrayElements(ObjectAttributeVisitor visitor,
                                            int startIdx, int endIdx) 
        {
            for (int i = startIdx; i < endIdx; ++i) {
                int rc = visitor.visit((byte[])d_values[i]);
                if (rc != 0) {
                    return rc;
                }
            }
            return 0;
        }

        /// <summary>
        /// Enumeration entries are turned into their char value before the visit; plain entries
        /// must be boxed chars.
        /// </summary>
        private int accessCharArrayElements(ObjectAttributeVisitor visitor,
                                            int startIdx, int endIdx)
        {
            if (isEnumerationType()) {
                for (int i = startIdx; i < endIdx; ++i) {
                    int rc = visitor.visit((object)((ConstantImpl)d_values[i]).GetValueAsChar());
                    if (rc != 0) {
                        return rc;
                    }
                }
            }
            else {
                for (int i = startIdx; i < endIdx; ++i) {
                    int rc = visitor.visit((object)(char)d_values[i]);
                    if (rc != 0) {
                        return rc;
                    }
                }
            }
            return 0;
        }
        
        /// <summary>
        /// Enumeration constants are visited as their Datetime value, plain entries as the stored
        /// Datetime.
        /// </summary>
        private int accessDatetimeArrayElements(ObjectAttributeVisitor visitor,
                                                int startIdx, int endIdx)
        {
            if (isEnumerationType()) {
                for (int i = startIdx; i < endIdx; ++i) {
                    int rc = 
                        visitor.visit(((ConstantImpl)d_values[i]).GetValueAsDatetime());
                    if (rc != 0) {
                        return rc;
                    }
                }
            }
            else {
                for (int i = startIdx; i < endIdx; ++i) {
                    int rc = visitor.visit((Datetime)d_values[i]);
                    if (rc != 0) {
                        return rc;
                    }
                }
            }
            return 0;
        }

        private int accessFloat32ArrayElements(ObjectAttributeVisitor visitor,
                                               int startIdx, int endIdx)
        {
            if (isEnumerationType()) {
                for (int i = startIdx; i < endIdx; ++i) {
                    int rc = 
                        visitor.visit((object)((ConstantImpl)d_values[i]).GetValueAsFloat32());
                    if (rc != 0) {
                        return rc;
                    }
                }
            }
            else {
                for (int i = startIdx; i < endIdx; ++i) {
                    int rc = visitor.visit((object)(float)d_values[i]);
                    if (rc != 0) {
                        return rc;
                    }
                }
            }
            return 0;
        }

        private int accessFloat64ArrayElements(ObjectAttributeVisitor visitor,
                                               int startIdx, int endIdx)
        {
            if (isEnumerationType()) {
                for (int i = startIdx; i < endIdx; ++i) {
                    int rc = 
                        visitor.visit((object)((ConstantImpl)d_values[i]).GetValueAsFloat64());
                    if (rc != 0) {
                        return rc;
                    }
                }
            }
            else {
                for (int i = startIdx; i < endIdx; ++i) {
                    int rc = visitor.visit((object)(double)d_values[i]);
                    if (rc != 0) {
                        return rc;
                    }
                }
            }
            return 0;
        }

        private int accessInt32ArrayElements(ObjectAttributeVisitor visitor,
                                             int startIdx, int endIdx)
        {
            if (isEnumerationType()) {
                for (int i = startIdx; i < endIdx; ++i) {
                    int rc = 
                        visitor.visit((object)((ConstantImpl)d_values[i]).GetValueAsInt32());
                    if (rc != 0) {
                        return rc;
                    }
                }
            }
            else {
                for (int i = startIdx; i < endIdx; ++i) {
                    int rc = visitor.visit((object)(int)d_values[i]);
                    if (rc != 0) {
                        return rc;
                    }
                }
            }
            return 0;
        }
        
        private int accessInt64ArrayElements(ObjectAttributeVisitor visitor,
                                             int startIdx, int endIdx)
        {
            if (isEnumerationType()) {
                for (int i = startIdx; i < endIdx; ++i) {
                    int rc = 
                        visitor.visit((object)((ConstantImpl)d_values[i]).GetValueAsInt64());
                    if (rc != 0) {
                        return rc;
                    }
                }
            }
            else {
                for (int i = startIdx; i < endIdx; ++i) {
                    int rc = visitor.visit((object)(long)d_values[i]);
                    if (rc != 0) {
                        return rc;
                    }
                }
            }
            return 0;
        }
        
        /// <summary>
        /// For enumerations the visitor gets the constant's index within the enumerators, not its
        /// string; the third constant is visited as 2. A constant missing from the enumerators
        /// stops the walk with -11 after a verbose log.
        /// </summary>
        private int accessStringArrayElements(ObjectAttributeVisitor visitor,
                                              int startIdx, int endIdx)
        {
            if (isEnumerationType()) {            
                for (int i = startIdx; i < endIdx; ++i) {
                    int constantIdx = typeImpl().enumerators().findConstantIndex(
                                                  (ConstantImpl)d_values[i]);
                    if (constantIdx < 0) {
                        s_logger.verbose("Unknown constant: " 
                                       + (ConstantImpl)d_values[i]);
                        return -11;
                    }
                    int rc = visitor.visit((object)constantIdx);
                    if (rc != 0) {
                        return rc;
                    }
                }
            }
            else {
                for (int i = startIdx; i < endIdx; ++i) {
                    int rc = visitor.visit((String)d_values[i]);
                    if (rc != 0) {
                        return rc;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Entries must be ElementImplComposite; any other class throws InvalidCastException, which
        /// the caller maps to -5.
        /// </summary>
        private int accessCompositeArrayElements(ObjectAttributeVisitor visitor,
                                                 int startIdx, int endIdx)
        {
            for (int i = startIdx; i < endIdx; ++i) {
                int rc = visitor.visit((ElementImplComposite)d_values[i]);
                if (rc != 0) {
                    return rc;
                }
            }
            return 0;
        }

        /// <summary>
        /// Same walk for CHOICE arrays, whose entries must be ElementImplChoice.
        /// </summary>
        private int accessChoiceArrayElements(ObjectAttributeVisitor visitor,
                                              int startIdx, int endIdx)
        {
            for (int i = startIdx; i < endIdx; ++i) {
                int rc = visitor.visit((ElementImplChoice)d_values[i]);
                if (rc != 0) {
                    return rc;
                }
            }
            return 0;
        }

        /// <summary>
        /// Passes the definition's array constituent, cast to the datatype's type, to manipulator
        /// as a prototype and casts the result back. STRING enumerations go by index: the
        /// manipulator gets 0 and returns the constant's position. Other enumerations are matched
        /// by primitive value. DATE, DATETIME and TIME start from a new Datetime instead of the
        /// constituent. Unhandled datatypes return -1 with nothing added, and cast failures throw
        /// InvalidCastException for appendArrayElement to catch.
        /// </summary>
        private int appendPrimitiveElement(ObjectAttributeManipulator manipulator)
        {
            Schema.Datatype dtype;
            if (isEnumerationType()) {
                dtype = typeImpl().enumerators().Datatype;
            }
            else {
                dtype = Datatype;
            }
            
            Object obj = null;
            int constantIdx = -1;
            bool isPrimitive = true;
            AttributeInfo attrInfo = d_definition.attributeInfo();
            switch (dtype) {
              case Schema.Datatype.BOOL:
                obj = (bool)manipulator.manipulate((object)(sbyte)attrInfo.arrayConstituent());
                break;
              case Schema.Datatype.BYTEARRAY:
                obj = (byte[])manipulator.manipulate(
                               (byte[])attrInfo.arrayConstituent());
                break;
              case Schema.Datatype.CHAR:
                obj = (char)manipulator.manipulate((object)(char)attrInfo.arrayConstituent());
                break;
              case Schema.Datatype.INT32:
                obj = (int)manipulator.manipulate((object)(int)attrInfo.arrayConstituent());
                break;
              case Schema.Datatype.INT64:
                obj = (long)manipulator.manipulate((object)(long)attrInfo.arrayConstituent());
                break;
              case Schema.Datatype.FLOAT32:
                obj = (float)manipulator.manipulate((object)(float)attrInfo.arrayConstituent());
                break;
              case Schema.Datatype.FLOAT64: 
                obj = (double)manipulator.manipulate((object)(double)attrInfo.arrayConstituent());
                break;
              case Schema.Datatype.STRING:  {
                if (isEnumerationType()) {
                    // isPrimitive false selects the lookup by index below instead of the search by
                    // primitive value.
                    constantIdx = (int)manipulator.manipulate((object)ZERO_INTEGER);
                    isPrimitive = false;
                }
                else {
                    obj = (string)manipulator.manipulate("");
                }
              } break;
              case Schema.Datatype.DATE: 
              case Schema.Datatype.DATETIME:
              case Schema.Datatype.TIME: {
                Datetime v = new Datetime();
                obj = manipulator.manipulate(v);
              } break;
              default:
                return -1;
            }

            // Enumeration arrays store the matched ConstantImpl, the form the raw getters and
            // visitor loops expect.
            if (isEnumerationType()) {
                ConstantImpl v = isPrimitive 
                  ? typeImpl().enumerators().findConstantByPrimitiveValue(obj)
                  : (ConstantImpl)
                    typeImpl().enumerators()[constantIdx];
                d_values.Add(v);
            }
            else {
                d_values.Add(obj);
            }
            return 0;
        }

        /// <summary>
        /// Boxed as the starting index given to the manipulator for STRING enumerations.
        /// </summary>
        private static readonly int ZERO_INTEGER = 0;
        private static SchemaElementDefinitionImpl s_arrayConstituentDefinition
                                                                   = null;
        /// <summary>
        /// Shared by all instances; failures in the append and visit paths are logged at Verbose
        /// level, unsupported datatypes as warnings.
        /// </summary>
        private static readonly Logger s_logger
                                 = Logger.getLogger("bravelor.ElementImplArray");

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
