/*
 * Describes one schema type: a primitive datatype, an enumeration backed by a constants list, or a
 * SEQUENCE or CHOICE that owns an array of element definitions. setElementDefinitions fills the
 * lookup tables. It maps each element name and alternate name to its array index in a hashtable,
 * and each ID and alternate ID to that index in an int-to-int map. It also builds a separate list
 * of the elements that are not nullable. The find methods resolve names or IDs through those
 * tables into the array: the Impl forms return null and the plain forms throw NotFoundException.
 * Flatness is worked out from the element array on first read and then cached, and printProxy
 * writes an indented text form while sharing a record of type names already printed.
 */
namespace Talrotrolp.Bravelor.Internal
{
    using System;
    using System.IO;
    using System.Collections;
    using System.Collections.Generic;

    using TextWriter = System.IO.TextWriter;
    using ProxyWriter = Talrotrolp.Bravelor.Internal.Infrastructure.Io.ProxyWriter;
    using HashMapIntKeyIntValue = Talrotrolp.Bravelor.Internal.Infrastructure.Utilities.HashMapIntKeyIntValue;

    using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
    using LoggerCreator = Talrotrolp.Bravelor.Internal.Logging.LoggerCreator;

    internal sealed class SchemaTypeDefinitionImpl : SchemaTypeDefinition, ICloneable
    {
        /// <summary>
        /// Shared by all instances; used for the duplicate name and ID warnings raised while
        /// element definitions are registered.
        /// </summary>
        private static readonly Logger Logger = LoggerCreator.CreateUnscoped(nameof(SchemaTypeDefinitionImpl));

        /// <summary>
        /// One shared instance per primitive datatype, each named through toPrimitiveString, so
        /// FIELD_TYPE_INT32 is named Int32 and FIELD_TYPE_BYTEARRAY is named Bytearray.
        /// </summary>
        public static readonly SchemaTypeDefinitionImpl FIELD_TYPE_BOOL         = new SchemaTypeDefinitionImpl(Schema.Datatype.BOOL);
        public static readonly SchemaTypeDefinitionImpl FIELD_TYPE_BYTEARRAY    = new SchemaTypeDefinitionImpl(Schema.Datatype.BYTEARRAY);
        public static readonly SchemaTypeDefinitionImpl FIELD_TYPE_CHAR	        = new SchemaTypeDefinitionImpl(Schema.Datatype.CHAR);
        public static readonly SchemaTypeDefinitionImpl FIELD_TYPE_DATETIME     = new SchemaTypeDefinitionImpl(Schema.Datatype.DATETIME);
        public static readonly SchemaTypeDefinitionImpl FIELD_TYPE_DATE		    = new SchemaTypeDefinitionImpl(Schema.Datatype.DATE);
        public static readonly SchemaTypeDefinitionImpl FIELD_TYPE_DECIMAL      = new SchemaTypeDefinitionImpl(Schema.Datatype.DECIMAL);
        public static readonly SchemaTypeDefinitionImpl FIELD_TYPE_FLOAT32      = new SchemaTypeDefinitionImpl(Schema.Datatype.FLOAT32);
        public static readonly SchemaTypeDefinitionImpl FIELD_TYPE_FLOAT64      = new SchemaTypeDefinitionImpl(Schema.Datatype.FLOAT64);
        public static readonly SchemaTypeDefinitionImpl FIELD_TYPE_INT32	    = new SchemaTypeDefinitionImpl(Schema.Datatype.INT32);
        public static readonly SchemaTypeDefinitionImpl FIELD_TYPE_INT64	    = new SchemaTypeDefinitionImpl(Schema.Datatype.INT64);
        public static readonly SchemaTypeDefinitionImpl FIELD_TYPE_TIME		    = new SchemaTypeDefinitionImpl(Schema.Datatype.TIME);
        public static readonly SchemaTypeDefinitionImpl FIELD_TYPE_STRING       = new SchemaTypeDefinitionImpl(Schema.Datatype.STRING);


        /// <summary>
        /// Holds the twelve primitive instances above. It is declared after them so that static
        /// initialization, which runs in textual order, finds them already built rather than null.
        /// </summary>
        private static readonly SchemaTypeDefinitionImpl[] s_primitiveFieldTypes =
        {
            FIELD_TYPE_BOOL,
            FIELD_TYPE_BYTEARRAY,
            FIELD_TYPE_CHAR,
            FIELD_TYPE_DATETIME,
            FIELD_TYPE_DATE,
            FIELD_TYPE_DECIMAL,
            FIELD_TYPE_FLOAT32,
            FIELD_TYPE_FLOAT64,
            FIELD_TYPE_INT32,
            FIELD_TYPE_INT64,
            FIELD_TYPE_TIME,
            FIELD_TYPE_STRING
        };

        private System.Object d_userData;
        private Name              d_name;
        private string            d_description;
        private Schema.Status     d_status;
        private Schema.Datatype   d_datatype;
        private ConstraintsListImpl d_constraints;
        private ConstantsListImpl d_enumerators;
        /// <summary>
        /// Maps a Name to its boxed int index in d_fieldDefinitions; alternate names map to the
        /// same index as the element's primary name.
        /// </summary>
        private System.Collections.Hashtable d_nameTable = new System.Collections.Hashtable();
        /// <summary>
        /// Maps an element ID, primary or alternate, to its index in d_fieldDefinitions; the code
        /// treats -1 from GetValue as no entry.
        /// </summary>
        private HashMapIntKeyIntValue d_idTable = new HashMapIntKeyIntValue();
        internal int                       d_numFields;
        /// <summary>
        /// Starts empty, so a type with no elements reports zero elements and iterates nothing;
        /// setElementDefinitions replaces the whole array.
        /// </summary>
        internal SchemaElementDefinitionImpl[]  d_fieldDefinitions = new SchemaElementDefinitionImpl[0];
        /// <summary>
        /// d_notNullableFieldDefinitionIndex and d_notNullableFieldDefinitions are parallel arrays
        /// of length d_numNotNullableFields: entry i holds a position in d_fieldDefinitions and the
        /// definition found there.
        /// </summary>
        internal int                       d_numNotNullableFields;
        internal int[]                     d_notNullableFieldDefinitionIndex = new int[0];
        internal SchemaElementDefinitionImpl[]  d_notNullableFieldDefinitions = new SchemaElementDefinitionImpl[0];
        private System.Collections.Hashtable d_properties = new System.Collections.Hashtable();
        /// <summary>
        /// d_isFlat starts true and only initFlatness ever clears it; d_isFlatnessKnown records
        /// whether that scan has already run.
        /// </summary>
        private bool d_isFlatnessKnown = false;
        private bool d_isFlat = true;

        public SchemaTypeDefinitionImpl()
        {
            d_status = Schema.Status.ACTIVE;
        }

        /// <summary>
        /// Used for the primitive instances; toPrimitiveString returns null for any datatype it
        /// does not list.
        /// </summary>
        public SchemaTypeDefinitionImpl(Schema.Datatype datatype)
        {
            d_status = Schema.Status.ACTIVE;
            d_name   = Name.GetName(toPrimitiveString(datatype));
            setDatatype(datatype);
        }

        public SchemaTypeDefinitionImpl(string name, Schema.Datatype datatype)
        {
            d_status = Schema.Status.ACTIVE;
            d_name   = Name.GetName(name);
            setDatatype(datatype);
        }
        
        /// <summary>
        /// Enumeration types take their name from the constants list, and IsEnumerationType is true
        /// only because d_enumerators is set here.
        /// </summary>
        public SchemaTypeDefinitionImpl(
                           ConstantsListImpl     enumerators)
        {
            d_status               = Schema.Status.ACTIVE;
            d_name                 = enumerators.Name;
            d_datatype             = Schema.Datatype.ENUMERATION;
            d_enumerators          = enumerators;
        }

        /// <summary>
        /// Builds a complex type and registers its elements in one step; any datatype other than
        /// SEQUENCE or CHOICE is rejected with ArgumentException before any field is set.
        /// </summary>
        public SchemaTypeDefinitionImpl(string name, Schema.Datatype datatype,
                                        SchemaElementDefinitionImpl[] defs)
        {
            if (datatype != Schema.Datatype.SEQUENCE &&
                datatype != Schema.Datatype.CHOICE)
            {
                throw new System.ArgumentException("SchemaTypeDefinitionImpl constructor with SchemaElementDefinitionImpl[] defs supports only datatype of SEQUENCE or CHOICE", "datatype");
            }

            d_status = Schema.Status.ACTIVE;
            d_name   = Name.GetName(name);
            setDatatype(datatype);
            setElementDefinitions(defs);
        }

        /// <summary>
        /// Returns the shared static array itself, not a copy.
        /// </summary>
        internal static SchemaTypeDefinitionImpl[] primitiveFieldTypes() {
            return s_primitiveFieldTypes;
        }

        /// <summary>
        /// Yields a negative value for an ID that was never registered, which
        /// findDefinitionByIDImpl checks for.
        /// </summary>
        public int findDefinitionIndexByID(int id)
        {
            return d_idTable.GetValue(id);
        }

        public SchemaElementDefinitionImpl findDefinitionByID(int id)
        {
            SchemaElementDefinitionImpl fd = findDefinitionByIDImpl(id);
            if (fd != null)
            {
                return fd;
            }
            throw new NotFoundException("No Element definition found with id = " + id + ".");
        }

        /// <summary>
        /// Returns null for an unknown ID; an index outside d_fieldDefinitions also gives null,
        /// through the caught IndexOutOfRangeException, instead of an exception.
        /// </summary>
        public SchemaElementDefinitionImpl findDefinitionByIDImpl(int id)
        {
            try {
                int fdIndex = findDefinitionIndexByID(id);
                if (fdIndex < 0) {
                    return null;
                }
                return d_fieldDefinitions[fdIndex];
            } catch (IndexOutOfRangeException) {
                return null;
            }
        }

        public SchemaElementDefinitionImpl findDefinitionByName(Name name)
        {
            SchemaElementDefinitionImpl fd = findDefinitionByNameImpl(name);
            if (fd != null)
            {
                return fd;
            }
            throw new NotFoundException("No Element definition found with name = " +
                                        name + ".");
        }

        /// <summary>
        /// When Name.HasName is false for the string, this throws NotFoundException directly and
        /// never calls Name.GetName.
        /// </summary>
        public SchemaElementDefinitionImpl findDefinitionByName(string name)
        {
            if (Name.HasName(name))
            {
                return findDefinitionByName(Name.GetName(name));
            }
            throw new NotFoundException("No Element definition found with name = " +
                                        name + ".");
        }

        /// <summary>
        /// Any exception raised during the lookup or the cast, not only a missing entry, is turned
        /// into null.
        /// </summary>
        public SchemaElementDefinitionImpl findDefinitionByNameImpl(Name name)
        {
            try {
                object idx = findDefinitionIndexByNameImpl(name);
                if (idx == null) {
                    return null;
                }
                return d_fieldDefinitions[(int) idx];
            } catch (Exception) {
                return null;
            }
        }

        /// <summary>
        /// Throwing counterpart of findDefinitionIndexByNameImpl; HasElementDefinition relies on
        /// this throw to answer false.
        /// </summary>
        public int findDefinitionIndexByName(Name name)
        {
            object idx = findDefinitionIndexByNameImpl(name);
            if (idx != null) {
                return (int) idx;
            }
            throw new NotFoundException("No Element definition found with name = " +
                                        name + ".");
        }

        /// <summary>
        /// The Hashtable indexer returns null for an absent key, so callers test for null before
        /// unboxing to int.
        /// </summary>
        public object findDefinitionIndexByNameImpl(Name name)
        {
            return d_nameTable[name];
        }

        public void setConstraints(ConstraintsListImpl constraints)
        {
            d_constraints = constraints;
        }

        public void setDatatype(Schema.Datatype datatype)
        {
            d_datatype = datatype;
        }

        public void setDescription(string description)
        {
            d_description = description;
        }

        /// <summary>
        /// Each definition i has its name, every alternate name, its ID and every alternate ID
        /// recorded against index i. A conflicting duplicate is logged and skipped, so the first
        /// mapping stays. Afterwards the not-nullable arrays are rebuilt in element order. Example:
        /// for elements a (nullable), b and c (both not nullable), the count is 2, the index array
        /// is {1, 2} and the definition array is {b, c}.
        /// </summary>
        public void setElementDefinitions(SchemaElementDefinitionImpl[] definitions)
        {
            d_fieldDefinitions = definitions;
            d_numFields = definitions.Length;
            ArrayList notNullableIndices = new ArrayList();
            for (int i = 0; i < d_numFields; ++i) {
                SchemaElementDefinitionImpl fd = definitions[i];
                // The primary name and ID go in first, so when an alternate of this element
                // clashes with an earlier entry, the alternate is the one dropped with a warning.
                addFieldName(fd.Name, i);
                addFieldId(fd.ID(), i, fd.Name);
                Name[] names = fd.alternateNames();
                if (null != names) {
                    for (int j = 0; j < names.Length; ++j) {
                        addFieldName(names[j], i);
                    }
                }
                int[] ids = definitions[i].alternateIds();
                if (null != ids) {
                    for (int j = 0; j < ids.Length; ++j) {
                        addFieldId(ids[j], i, fd.Name);
                    }
                }
                if (false == fd.isNullable()) {
                    notNullableIndices.Add(i);
                }
            }
            d_numNotNullableFields = notNullableIndices.Count;
            d_notNullableFieldDefinitionIndex = new int[d_numNotNullableFields];
            d_notNullableFieldDefinitions =
                              new SchemaElementDefinitionImpl[d_numNotNullableFields];
            for (int i = 0; i < d_numNotNullableFields; ++i) {
                // Unboxes the index stored in the ArrayList into the index array and uses it in
                // the same step to pick the matching definition.
                int fieldIdx = d_notNullableFieldDefinitionIndex[i] = (int) notNullableIndices[i];
                d_notNullableFieldDefinitions[i] = definitions[fieldIdx];
            }
        }

        public void setName(Name name)
        {
            d_name = name;
        }

        public void setStatus(Schema.Status status)
        {
            d_status = status;
        }

        public override System.Object UserData
        {
            get { return d_userData; }
            set { d_userData = value; }
        }

        public override Name              Name                   { get { return d_name; } }
        public override string            Description            { get { return d_description; } }
        public override Schema.Status     Status                 { get { return d_status; } }
        public override Schema.Datatype   Datatype               { get { return d_datatype; } }
        /// <summary>
        /// Composite means SEQUENCE only; CHOICE is tested separately, and both count as complex.
        /// </summary>
        public          bool              IsCompositeType        { get { return d_datatype == Schema.Datatype.SEQUENCE; } }
        public          bool              IsChoiceType           { get { return d_datatype == Schema.Datatype.CHOICE; } }
        public          override bool     IsComplexType          { get { return IsCompositeType || IsChoiceType; } }
        public          override bool     IsSimpleType           { get { return !IsComplexType; } }
        /// <summary>
        /// Decided by whether a constants list is attached, not by d_datatype.
        /// </summary>
        public          override bool     IsEnumerationType      { get { return d_enumerators != null; } }
        public override ConstantsList     Enumeration            { get { return d_enumerators; } }
        public override ConstraintsList   Constraints            { get { return d_constraints; } }

        /// <summary>
        /// Returns false for any exception from the lookup, including the NotFoundException for a
        /// missing name.
        /// </summary>
        public override bool HasElementDefinition(Name name)
        {
            try {
                findDefinitionIndexByName(name);
                return true;
            } catch (Exception) {
                return false;
            }
        }

        public override SchemaElementDefinition GetElementDefinition(Name name)
        {
            return findDefinitionByName(name);
        }

        public override SchemaElementDefinition GetElementDefinition(string name)
        {
            return findDefinitionByName(name);
        }

        public override int NumElementDefinitions { get { return d_numFields; } }

        public int numNotNullableElements() {
            return d_numNotNullableFields;
        }

        /// <summary>
        /// No bounds check here: an index outside 0 to NumElementDefinitions-1 throws
        /// IndexOutOfRangeException from the array.
        /// </summary>
        public override SchemaElementDefinition GetElementDefinition(int index)
        {
            return d_fieldDefinitions[index];
        }

        /// <summary>
        /// index counts only the not-nullable elements and runs from 0 to
        /// numNotNullableElements()-1; the result is a position in the full element array.
        /// </summary>
        public int notNullableElementDefinitionIndexAt(int index)
        {
            return d_notNullableFieldDefinitionIndex[index];
        }

        public SchemaElementDefinitionImpl notNullableElementDefinitionAt(int index)
        {
            return d_notNullableFieldDefinitions[index];
        }

        /// <summary>
        /// Flat means that no element has a SEQUENCE or CHOICE type and none has realMaxValues
        /// above 1; a type with no elements is flat.
        /// </summary>
        public bool IsFlat
        {
            get
            {
                if (!d_isFlatnessKnown) {
                    initFlatness();
                }
                return d_isFlat;
            }
        }

        /// <summary>
        /// Stops at the first element that breaks flatness; d_isFlatnessKnown then caches the
        /// result, and it is not worked out again.
        /// </summary>
        private void initFlatness()
        {
            if (d_isFlatnessKnown) {
                return;
            }

            foreach (SchemaElementDefinitionImpl elementDef in d_fieldDefinitions)
            {
                if (elementDef.typeImpl().IsComplexType ||
                    elementDef.realMaxValues() > 1)
                {
                    d_isFlat = false;
                    break;
                }
            }
            d_isFlatnessKnown = true;
        }

        /// <summary>
        /// Equality is by Name alone, so two definitions with the same name compare equal whatever
        /// their datatype, status or elements.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (obj is SchemaTypeDefinitionImpl)
            {
                SchemaTypeDefinitionImpl rhs = (SchemaTypeDefinitionImpl)obj;
                if (Name.Equals(rhs.Name))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Setting a name that already exists replaces its value.
        /// </summary>
        public void setProperty(string name, string value)
        {
            d_properties[name] = value;
        }

        /// <summary>
        /// Throws NotFoundException for an unknown name rather than returning null.
        /// </summary>
        public string property(string name)
        {
            if (d_properties.ContainsKey(name)) {
                return (string) d_properties[name];
            } else {
                throw new NotFoundException("No Property found with name = " +
                                            name + ".");
            }
        }

        public ConstantsListImpl enumerators()
        {
            return d_enumerators;
        }

        public SchemaElementDefinitionImpl[] elementDefinitionImpls()
        {
            return d_fieldDefinitions;
        }

        /// <summary>
        /// Returns the live table, so any change a caller makes shows up in the printed properties.
        /// </summary>
        public Hashtable properties()
        {
            return d_properties;
        }

        /// <summary>
        /// Gives the name of each primitive datatype and null for any other datatype, such as
        /// SEQUENCE, CHOICE or ENUMERATION.
        /// </summary>
        private static string toPrimitiveString(Schema.Datatype dataType)
        {
            switch (dataType)
            {
            case Schema.Datatype.BOOL:
                return "Boolean";
            case Schema.Datatype.CHAR:
                return "Char";
            case Schema.Datatype.INT32:
                return "Int32";
            case Schema.Datatype.INT64:
                return "Int64";
            case Schema.Datatype.FLOAT32:
                return "Float32";
            case Schema.Datatype.FLOAT64:
                return "Float64";
            case Schema.Datatype.DECIMAL:
                return "Decimal";
            case Schema.Datatype.STRING:
                return "String";
            case Schema.Datatype.BYTEARRAY:
                return "Bytearray";
            case Schema.Datatype.DATETIME:
                return "Datetime";
            case Schema.Datatype.DATE:
                return "Date";
            case Schema.Datatype.TIME:
                return "Time";
            default:
                return null;
            }
        }

        /// <summary>
        /// Returns -1 and leaves the table unchanged when fieldId already points at an element with
        /// a different name. If the current owner has the same name, the entry is overwritten with
        /// fieldIndex. Example: a second element reusing element x's ID 5 is rejected with a
        /// warning, while x registering ID 5 again succeeds.
        /// </summary>
        private int addFieldId(int fieldId,
                               int fieldIndex,
                               Name fieldName)
        {
            int idx = d_idTable.GetValue(fieldId);
            if (idx != -1)
            {
                Name name = d_fieldDefinitions[idx].Name;
                if (!fieldName.Equals(name))
                {
                    Logger.Warning("Element: {0} element: {1}, id: {2} is in use by: {3}",
                                   d_name, fieldName, fieldId, name);
                    return -1;
                }
            }
            d_idTable.Put(fieldId, fieldIndex);
            return 0;
        }

        /// <summary>
        /// Adding the same name again at the same index succeeds. The same name at a different
        /// index is warned about and ignored, so the first element keeps the name.
        /// </summary>
        private int addFieldName(Name fieldName,
                                 int  fieldIndex)
        {
            object fi = d_nameTable[fieldName];
            if (fi != null && (int)fi != fieldIndex) {
                Logger.Warning("Element: {0} element: {1} appears more than once.",
                               d_name, fieldName);
                return -1;
            }
            d_nameTable[fieldName] = fieldIndex;
            return 0;
        }

        public System.Object Clone()
        {
            return null;
        }
        
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Flushes the StreamWriter but does not dispose it, so the underlying stream stays open
        /// for the caller.
        /// </summary>
        public void Print(Stream output)
        {
            StreamWriter streamWriter = new StreamWriter(output);
            Print(streamWriter);
            streamWriter.Flush();
        }

        /// <summary>
        /// Each top-level print starts with an empty record of printed types.
        /// </summary>
        public void Print(TextWriter writer)
        {
            Dictionary<Name, Name> printedTypes = new Dictionary<Name, Name>();
            printProxy(new ProxyWriter(writer, 4), printedTypes);
        }

        /// <summary>
        /// An IOException while writing yields an empty string.
        /// </summary>
        public override string ToString()
        {
            try {
                StringWriter writer = new StringWriter();
                Dictionary<Name, Name> printedTypes = new Dictionary<Name, Name>();
                printProxy(new ProxyWriter(writer, 4), printedTypes);
                return writer.ToString();
            } catch (IOException) {
                return "";
            }
        }

        /// <summary>
        /// printedTypes holds the names already printed on the current path. A type met again
        /// prints only its TYPE header line, which ends the printing of recursive types.
        /// </summary>
        internal void printProxy(ProxyWriter writer, Dictionary<Name, Name> printedTypes)
        {
            try {
            writer.indent();
            writer.TextWriter.Write("TYPE ");
            writer.TextWriter.Write(d_name.ToString());
            // The header is written before this check, so a repeated type still shows which type
            // it refers to.
            if (printedTypes.ContainsKey(Name)) {
                writer.newLine();
                return;
            }
            printedTypes.Add(Name, Name);
            if (d_status != Schema.Status.ACTIVE) {
                writer.TextWriter.Write("(" + d_status.ToString() + ")");
            }
            // The braced body is written only when there is something to show; a plain primitive
            // prints just its header line.
            if (IsComplexType || IsEnumerationType ||
                d_constraints != null ||
                (d_properties != null && d_properties.Count > 0)) {
                writer.TextWriter.Write("(" + d_datatype.ToString() + ") {");
                writer.nextLevel();
                if (d_description != null && d_description.Length > 0) {
                    writer.indent();
                    writer.TextWriter.Write("Description:" + d_description);
                    writer.newLine();
                }
                if (IsEnumerationType) {
                    d_enumerators.printProxy(writer);
                }
                if (d_constraints != null) {
                    d_constraints.printProxy(writer);
                }
                if (d_properties != null && d_properties.Count > 0) {
                    writer.indent();
                    writer.TextWriter.Write("Properties = {");
                    writer.newLine();
                    foreach (DictionaryEntry de in d_properties) {
                        writer.indent();
                        writer.TextWriter.Write(de.Key + " = " + de.Value);
                    }
                    writer.indent();
                    writer.TextWriter.Write("} // End properties");
                    writer.newLine();
                }
                if (IsComplexType) {
                    // Each element gets its own copy of printedTypes. Sibling elements of the same
                    // type are then each printed in full, and only types already on the path from
                    // the root are cut short.
                    for (int i = 0; i < d_numFields; ++i) {
                        d_fieldDefinitions[i].printProxy(writer,
                            new Dictionary<Name, Name>(printedTypes));
                    }
                }
                writer.prevLevel();
                writer.indent();
                writer.TextWriter.Write("} // End Type: " + d_name.ToString());
                writer.newLine();
            }
            else {
                writer.newLine();
            }
            } catch (IOException) {
                // IOException is passed on to callers such as ToString, which turns it into an
                // empty string.
                throw;
            } catch (Exception) {
                // Any other failure is written into the output as an error marker, and the method
                // then returns normally.
                writer.TextWriter.Write(" #error! ]");
                writer.newLine();
            }
        }
    }
}
