/*
 * Describes one schema type: a primitive, an enumeration built from a constants list, or a
 * SEQUENCE or CHOICE holding element definitions. setElementDefinitions indexes each element by
 * name and id, including alternates, and records the non-nullable ones in two parallel arrays.
 * Lookups come in pairs. The *Impl variants return null when nothing matches, and the public
 * variants throw NotFoundException. Flatness is worked out lazily on the first read of IsFlat and
 * then cached. printProxy writes an indented text dump, recording printed type names so a type
 * already being expanded is not expanded again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Talrotrolp.Bravelor;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.util;
using HashMapIntKeyIntValue = Talrotrolp.Bravelor.Internal.Infrastructure.Utilities.HashMapIntKeyIntValue;

namespace Talrotrolp.Bravelor.impl
{
    internal sealed class SchemaTypeDefinitionImpl : SchemaTypeDefinition, ICloneable
    {
        /// <summary>
        /// Built-in field types
        /// </summary>
        public static readonly SchemaTypeDefinitionImpl FIELD_TYPE_BOOL = new SchemaTypeDefinitionImpl(Schema.Datatype.BOOL);
        /// <summary>
        /// These shared instances, together with FIELD_TYPE_BOOL above, each take their name from
        /// toPrimitiveString for their datatype.
        /// </summary>
        public static readonly SchemaTypeDefinitionImpl FIELD_TYPE_BYTEARRAY = new SchemaTypeDefinitionImpl(Schema.Datatype.BYTEARRAY);
        public static readonly SchemaTypeDefinitionImpl FIELD_TYPE_CHAR = new SchemaTypeDefinitionImpl(Schema.Datatype.CHAR);
        public static readonly SchemaTypeDefinitionImpl FIELD_TYPE_DATETIME = new SchemaTypeDefinitionImpl(Schema.Datatype.DATETIME);
        public static readonly SchemaTypeDefinitionImpl FIELD_TYPE_DATE = new SchemaTypeDefinitionImpl(Schema.Datatype.DATE);
        public static readonly SchemaTypeDefinitionImpl FIELD_TYPE_FLOAT32 = new SchemaTypeDefinitionImpl(Schema.Datatype.FLOAT32);
        public static readonly SchemaTypeDefinitionImpl FIELD_TYPE_FLOAT64 = new SchemaTypeDefinitionImpl(Schema.Datatype.FLOAT64);
        public static readonly SchemaTypeDefinitionImpl FIELD_TYPE_INT32 = new SchemaTypeDefinitionImpl(Schema.Datatype.INT32);
        public static readonly SchemaTypeDefinitionImpl FIELD_TYPE_INT64 = new SchemaTypeDefinitionImpl(Schema.Datatype.INT64);
        public static readonly SchemaTypeDefinitionImpl FIELD_TYPE_TIME = new SchemaTypeDefinitionImpl(Schema.Datatype.TIME);
        public static readonly SchemaTypeDefinitionImpl FIELD_TYPE_STRING = new SchemaTypeDefinitionImpl(Schema.Datatype.STRING);

        private object d_userData;

        private Name                d_name;
        private string              d_description;
        private Schema.Status       d_status;
        private Schema.Datatype     d_datatype;
        private ConstraintsListImpl d_constraints;
        private ConstantsListImpl   d_enumerators;

        /// <summary>
        /// Starting with an empty array lets element counts, flatness and printing work on types
        /// that never receive element definitions.
        /// </summary>
        internal SchemaElementDefinitionImpl[]
                                    d_fieldDefinitions
                                        = new SchemaElementDefinitionImpl[0];
        internal int                d_numFields = 0;

		/// <summary>
		/// These two arrays run in parallel, so entry i of the index array gives the position in
		/// d_fieldDefinitions of entry i of the definition array. d_numNotNullableFields holds
		/// their common length.
		/// </summary>
		internal int[]           d_notNullableFieldDefinitionIndex = new int[0];
		internal int             d_numNotNullableFields            = 0;
		internal SchemaElementDefinitionImpl[]
                                 d_notNullableFieldDefinitions
                                     = new SchemaElementDefinitionImpl[0];

        /// <summary>
        /// d_nameTable maps each Name to a boxed int position in d_fieldDefinitions. d_idTable maps
        /// element ids to the same positions, and GetValue returns -1 for ids that are absent, as
        /// addFieldId relies on.
        /// </summary>
        private Hashtable           d_nameTable;
        private HashMapIntKeyIntValue d_idTable;
        private Hashtable           d_properties;

        /// <summary>
        /// d_isFlat starts as true and only initFlatness can clear it. d_isFlatnessKnown records
        /// that the check has already run.
        /// </summary>
        private bool d_isFlat;
        private bool d_isFlatnessKnown;

        /// <summary>
        /// Static field initialisers run in textual order, so the FIELD_TYPE_ fields above are
        /// already built when this array is filled.
        /// </summary>
        private static readonly SchemaTypeDefinitionImpl[] s_primitiveFieldTypes = {
                                       FIELD_TYPE_BOOL,
                                       FIELD_TYPE_BYTEARRAY,
                                       FIELD_TYPE_CHAR,
                                       FIELD_TYPE_DATETIME,
                                       FIELD_TYPE_DATE,
                                       FIELD_TYPE_FLOAT32,
                                       FIELD_TYPE_FLOAT64,
                                       FIELD_TYPE_INT32,
                                       FIELD_TYPE_INT64,
                                       FIELD_TYPE_TIME,
                                       FIELD_TYPE_STRING
        };

        private static readonly Logger s_logger
            = Logger.getLogger("bravelor.SchemaTypeDefinition");

        public SchemaTypeDefinitionImpl()
        {
            d_nameTable = new Hashtable();
            d_idTable = new HashMapIntKeyIntValue();
            d_properties = new Hashtable();
            d_isFlat = true;
            d_status = Schema.Status.ACTIVE;
        }

        public SchemaTypeDefinitionImpl(Schema.Datatype datatype)
        {
            d_nameTable = new Hashtable();
            d_idTable = new HashMapIntKeyIntValue();
            d_properties = new Hashtable();
            d_isFlat = true;
            d_status = Schema.Status.ACTIVE;
            // toPrimitiveString returns null for datatypes it does not list, so only the primitive
            // datatypes get a name here.
            d_name = Name.GetName(toPrimitiveString(datatype));
            setDatatype(datatype);
        }

        public SchemaTypeDefinitionImpl(string name, Schema.Datatype datatype)
        {
            d_nameTable = new Hashtable();
            d_idTable = new HashMapIntKeyIntValue();
            d_properties = new Hashtable();
            d_isFlat = true;
            d_status = Schema.Status.ACTIVE;
            d_name = Name.GetName(name);
            setDatatype(datatype);
        }

        /// <summary>
        /// The name comes from the constants list, which must therefore be non-null. Setting
        /// d_enumerators is what makes IsEnumerationType return true.
        /// </summary>
        public SchemaTypeDefinitionImpl(ConstantsListImpl enumerators)
        {
            d_nameTable = new Hashtable();
            d_idTable = new HashMapIntKeyIntValue();
            d_properties = new Hashtable();
            d_isFlat = true;

            d_status = Schema.Status.ACTIVE;
            d_name = enumerators.Name;
            d_datatype = Schema.Datatype.ENUMERATION;
            d_enumerators = enumerators;
        }
        
        public SchemaTypeDefinitionImpl(string name,
                                        Schema.Datatype datatype,
                                        SchemaElementDefinitionImpl[] defs)
        {
            // Only SEQUENCE and CHOICE accept element definitions through this constructor; any
            // other datatype throws before any field is set.
            if (datatype != Schema.Datatype.SEQUENCE &&
                datatype != Schema.Datatype.CHOICE) {
                throw new ArgumentException("SchemaTypeDefinitionImpl " +
                        "constructor with SchemaElementDefinitionImpl[] " +
                        "defs supports only datatype of SEQUENCE or CHOICE",
                        "datatype");
            }

            d_nameTable = new Hashtable();
            d_idTable = new HashMapIntKeyIntValue();
            d_properties = new Hashtable();
            d_isFlat = true;
            d_status = Schema.Status.ACTIVE;
            d_name = Name.GetName(name);
            setDatatype(datatype);
            setElementDefinitions(defs);
        }

        public int findDefinitionIndexByID(int id)
        {
            // Returns a position in d_fieldDefinitions, or -1 when the id was never registered.
            return d_idTable.GetValue(id);
        }

        public SchemaElementDefinitionImpl findDefinitionByID(int id)
        {
            SchemaElementDefinitionImpl def = findDefinitionByIDImpl(id);
            if (null != def)
            {
                return def;
            }
            else
            {
                throw new NotFoundException("No Element definition found with id = " + id + ".");
            }
            
        }

        public SchemaElementDefinitionImpl findDefinitionByIDImpl(int id)
        {
            try
            {
                // A negative index means the id is unknown. An index outside the array is caught
                // below, so both cases give null instead of an exception.
                int index = findDefinitionIndexByID(id);
                if (index >= 0)
                {
                    return d_fieldDefinitions[index];
                }
                else
                {
                    return null;
                }
            }
            catch (IndexOutOfRangeException)
            {
                return null;
            }
        }

        public SchemaElementDefinitionImpl findDefinitionByName(Name name)
        {
            SchemaElementDefinitionImpl def = findDefinitionByNameImpl(name);
            if(null != def)
            {
                return def;
            }
            else
            {
                throw new NotFoundException("No Element definition found with name = " + name + ".");
            }
        }

        /// <summary>
        /// Strings that Name.HasName rejects throw NotFoundException directly, without calling
        /// Name.GetName.
        /// </summary>
        public SchemaElementDefinitionImpl findDefinitionByName(string name)
        {
            if(Name.HasName(name))
            {
                return findDefinitionByName(Name.GetName(name));
            }
            else
            {
                throw new NotFoundException("No Element definition found with name = " + name 
                             + ".");
            }
        }

        public SchemaElementDefinitionImpl findDefinitionByNameImpl(Name name)
        {
            try
            {
                // The Hashtable indexer returns null for a missing key, which signals absence. The
                // broad catch also turns other failures, such as a null name, into a null result.
                Object index = findDefinitionIndexByNameImpl(name);
                if (null != index)
                {
                    return d_fieldDefinitions[(int)index];
                }
                else
                {
                    return null;
                }      
            }
            catch (Exception) 
            {
                return null;
            }

        }

        /// <summary>
        /// Throws rather than returning null; HasElementDefinition depends on that exception to
        /// answer false.
        /// </summary>
        public int findDefinitionIndexByName(Name name)
        {
            Object index = findDefinitionIndexByNameImpl(name);
            if (null != index)
            {
                return (int)index;
            }
            else
            {
                throw new NotFoundException("No Element definition found with name = " 
                                                                            + name + ".");
            }
        }

        public Object findDefinitionIndexByNameImpl(Name name)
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
        /// Example: given A (id 1, nullable) and B (id 2, not nullable, alternate name C), the name
        /// table becomes {A:0, B:1, C:1}, the id table {1:0, 2:1}, and the non-nullable arrays hold
        /// index 1 and B. The lookup tables are not cleared first, so entries from an earlier call
        /// remain.
        /// </summary>
        public void setElementDefinitions(
                            SchemaElementDefinitionImpl[] definitions)
        {
            d_fieldDefinitions = definitions;
            d_numFields = definitions.Length;
            ArrayList tempIncludes = new ArrayList();
            for (int i = 0; i < d_numFields; ++i) {
                SchemaElementDefinitionImpl elementDefinition = definitions[i];
                
                // Return codes are ignored, so a clashing name or id is logged and skipped, and
                // the first registration keeps the mapping.
                addFieldName(elementDefinition.Name, i);
                addFieldId(elementDefinition.ID(), i,
                        elementDefinition.Name);

                Name[] fieldNames = elementDefinition.alternateNames();
                if (null != fieldNames) {
				    for (int j = 0; j < fieldNames.Length; ++j) {
					    addFieldName(fieldNames[j], i);
				    }
			    }

                // The loop variable named id is a position in fieldIds; each alternate id maps to
                // the same index i as the primary id.
                int[] fieldIds = definitions[i].alternateIds();
			    if (null != fieldIds) {
				    for (int id = 0; id < fieldIds.Length; ++id) {
					    addFieldId(fieldIds[id], i, elementDefinition.Name);
				    }
			    }

                // Non-nullable elements are collected in definition order, which the parallel
                // arrays built below keep.
                if (!elementDefinition.isNullable()) {
				    tempIncludes.Add(i);
			    }
            }

            // These arrays are replaced on every call, so their sizes always match the latest
            // definitions.
            d_numNotNullableFields
                        = tempIncludes.Count;
            d_notNullableFieldDefinitionIndex
                        = new int[d_numNotNullableFields];
            d_notNullableFieldDefinitions
                        = new SchemaElementDefinitionImpl[d_numNotNullableFields];
            for (int i = 0; i < d_numNotNullableFields; ++i) {
                int index = (int)tempIncludes[i];
                d_notNullableFieldDefinitionIndex[i] = index;
                d_notNullableFieldDefinitions[i]
                                = definitions[index];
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

        public override object UserData { 
            get {
                return d_userData;
            }

            set {
                d_userData = value;
            }
        }

        public override Name Name { 
            get {
                return d_name;
            }
        }

        public override string Description { 
            get {
                return d_description;
            }
        }

        public override Schema.Status Status { 
            get {
                return d_status;
            }
        }

        public override Schema.Datatype Datatype { 
            get {
                return d_datatype;
            }
        }

        /// <summary>
        /// Only SEQUENCE counts as composite and CHOICE is tested separately; IsComplexType is true
        /// for either one.
        /// </summary>
        public bool IsCompositeType { 
            get {
                return d_datatype == Schema.Datatype.SEQUENCE;
            }
        }

        public bool IsChoiceType { 
            get {
                return d_datatype == Schema.Datatype.CHOICE;
            }
        }

        public override bool IsComplexType { 
            get {
                return IsCompositeType || IsChoiceType;
            }
        }

        public override bool IsSimpleType { 
            get {
                return !IsComplexType;
            }
        }

        /// <summary>
        /// Decided by whether d_enumerators is set, not by d_datatype.
        /// </summary>
        public override bool IsEnumerationType { 
            get {
                return null != d_enumerators;
            }
        }

        public override ConstantsList Enumeration { 
            get {
                return d_enumerators;
            }
        }

        public override ConstraintsList Constraints { 
            get {
                return d_constraints;
            }
        }

        public override bool HasElementDefinition(Name name)
        {
            try
            {
                findDefinitionIndexByName(name);
                return true;
            }
            catch (Exception)
            {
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
        
        public override int NumElementDefinitions { 
            get {
                return d_numFields;
            }
        }
        
        public int numNotNullableElements() {
            return d_numNotNullableFields;
        }

        /// <summary>
        /// There is no bounds check, so an index outside 0..NumElementDefinitions-1 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public override SchemaElementDefinition GetElementDefinition(int index)
        {
            return d_fieldDefinitions[index];
        }

        public int notNullableElementDefinitionIndexAt(int index) {
            return d_notNullableFieldDefinitionIndex[index];
        }

        public SchemaElementDefinitionImpl notNullableElementDefinitionAt(
                int index) {
            return d_notNullableFieldDefinitions[index];
        }

        /// <summary>
        /// The first read runs initFlatness; later reads return the cached flag.
        /// </summary>
        public bool IsFlat { 
            get {
                if (!d_isFlatnessKnown) {
                    initFlatness();
                }
                return d_isFlat;
            }
        }

        /**
         * Sets the flatness flag based on the element definitions
         */
        private void initFlatness() {
            if (d_isFlatnessKnown) {
                return;
            }
            foreach (SchemaElementDefinitionImpl elementDefinition
                                 in d_fieldDefinitions) {
                // Example: an element whose type is a SEQUENCE, or an element allowing 3 values,
                // makes the type non-flat. Elements that are all simple and single-valued leave it
                // flat.
                if (elementDefinition.typeImpl().IsComplexType
                        || elementDefinition.realMaxValues() > 1) {
                    d_isFlat = false;
                    break;
                }
            }
            // Once set, the result is not recomputed, even if setElementDefinitions is called
            // again later.
            d_isFlatnessKnown = true;
        }

        /// <summary>
        /// Equality compares only Name, so two definitions with the same name but different
        /// datatypes or elements are equal.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (null == obj)
            {
                return false;
            }

            if (obj is SchemaTypeDefinitionImpl)
            {
                SchemaTypeDefinitionImpl schemaTypeDefImpl = 
                                                (SchemaTypeDefinitionImpl)obj;
                if (this.Name.Equals(schemaTypeDefImpl.Name))
                {
                    return true;
                }
                return false;
            }

            return false;
        }

        public void setProperty(string name, string value)
        {
            d_properties[name] = value;
        }

        /// <summary>
        /// A missing key throws NotFoundException, and stored values are cast back to string.
        /// </summary>
        public string property(string name)
        {
            if (d_properties.ContainsKey(name))
            {
                return (string)d_properties[name];
            }
            else
            {
                throw new NotFoundException("No Property found with name = " + name 
                                                      + ".");
            }
        }

        /// <summary>
        /// Returns the live table, so changes made by callers alter this type's properties.
        /// </summary>
        public Hashtable properties()
        {
            return d_properties;
        }

        public ConstantsListImpl enumerators()
        {
            return d_enumerators;
        }

        public SchemaElementDefinitionImpl[]
            elementDefinitionImpls()
        {
            return d_fieldDefinitions;
        }

        internal static SchemaTypeDefinitionImpl[] primitiveFieldTypes()
        {
            return s_primitiveFieldTypes;
        }

        /// <summary>
        /// GetValue returns -1 for an unused id. Reusing an id under the same element name is
        /// allowed and overwrites the mapping. A different name is logged and keeps the existing
        /// mapping. d_fieldDefinitions must already hold the new array, which setElementDefinitions
        /// assigns first.
        /// </summary>
        private int addFieldId(int fieldId, int fieldIndex,
                Name fieldName) {
            int value = d_idTable.GetValue(fieldId);
            if (value != -1 && !fieldName.Equals(
                    d_fieldDefinitions[value].Name)) {
			    s_logger.warning("Element: " + d_name + " element: "
                    + fieldName + ", id: " + fieldId + " is in use by: "
                    + d_fieldDefinitions[value].Name);
                return -1;
		    }
		    d_idTable.Put(fieldId, fieldIndex);
		    return 0;
	    }
	
        /// <summary>
        /// Registering the same name twice at the same index is accepted silently; the same name at
        /// a different index is logged and keeps the first index.
        /// </summary>
        private int addFieldName(Name fieldName, int fieldIndex) {
		    Object value = d_nameTable[fieldName];
		    if (value == null)
		    {
			    d_nameTable[fieldName] = fieldIndex;
		    }
		    else if ((int)value != fieldIndex)
		    {
			    s_logger.warning("Element: " + d_name + " element: " + fieldName
						 + " appears more than once.");
			    return -1;
		    }

		    return 0;
	    }
	
        private string toPrimitiveString(Schema.Datatype dataType) {
		    switch (dataType) {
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
            }
		    // Every datatype outside the eleven primitives listed above, such as ENUMERATION,
		    // SEQUENCE or CHOICE, falls through to null.
		    return null;
        }

        public Object Clone() {
		    return null;
	    }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// The writer is flushed but not disposed, so the caller's stream stays open.
        /// </summary>
        public void Print(Stream output)
        {
            StreamWriter streamWriter = new StreamWriter(output);
            Print(streamWriter);
            streamWriter.Flush();
        }

        public void Print(TextWriter writer)
        {
            
            // Each print starts with an empty record of printed types, so separate calls do not
            // suppress each other's output.
            Dictionary<Name, Name> printedTypes = new Dictionary<Name, Name>();
            printProxy(new ProxyWriter(writer, 4), printedTypes);
        }

        public override string ToString() {
    	    try {
                StringWriter writer = new StringWriter();
                Dictionary<Name, Name> printedTypes = new Dictionary<Name, Name>();

                // Output is indented in steps of 4 spaces, as in Print.
                printProxy(new ProxyWriter(writer, 4), printedTypes);

                return writer.ToString();
            }
            catch (IOException)
            {
            }

            // Reached only after an IOException, in which case an empty string is returned.
            return "";
        }

	    internal void printProxy(ProxyWriter writer, Dictionary<Name, Name> printedTypes) {
		    try {
			    writer.indent();
			    writer.TextWriter.Write("TYPE ");
			    writer.TextWriter.Write(d_name.ToString());
                // The name is written before this check, so a type that is already recorded prints
                // as a bare "TYPE name" line, and expansion of it stops there.
                if (printedTypes.ContainsKey(Name))
                {
                    writer.newLine();
                    return;
                }
                else
                {
                    printedTypes.Add(Name, Name);
                }
			    
			    if (d_status != Schema.Status.ACTIVE) {
				    writer.TextWriter.Write("(" + d_status.ToString() + ")");
			    }

			    // A braced block is written only when there is something to expand; a plain
			    // primitive takes a single line.
			    if (IsComplexType || IsEnumerationType || null != d_constraints 
									 || (null != d_properties && d_properties.Count > 0)) {
				    writer.TextWriter.Write("(" + d_datatype.ToString() + ") {");
				    writer.nextLevel();

				    if (null != d_description && d_description.Length > 0) {
					    writer.indent();
					    writer.TextWriter.Write("Description:" + d_description);
					    writer.newLine();
				    }
			    
					if( IsEnumerationType ) {
						d_enumerators.printProxy( writer );
					}
					
					if( null != d_constraints ) {
						d_constraints.printProxy( writer );
					}
				    
				    if (null != d_properties && d_properties.Count > 0) {
					    writer.indent();
					    writer.TextWriter.Write("Properties = {");
					    writer.newLine();
					    foreach (DictionaryEntry de in d_properties) {
						    writer.indent();
						    writer.TextWriter.Write(de.Key + " = " + de.Value);
						    writer.newLine();
					    }
					    writer.indent();
					    writer.TextWriter.Write("} // End properties");
					    writer.newLine();
				    }

				    if (IsComplexType) {
					    for (int j = 0; j < d_numFields; j++) {
						    // Each element receives its own copy of the record. A type expanded
						    // under one element is therefore still expanded under its siblings,
						    // while this type and the types above it stay suppressed.
						    d_fieldDefinitions[j].printProxy(writer, new Dictionary<Name, Name>(printedTypes));
					    }
				    }

				    writer.prevLevel();
				    writer.indent();
				    writer.TextWriter.Write("} // End Type: "
						    + d_name.ToString());
				    writer.newLine();
			    }
			    else {
				    writer.newLine();
			    }
		    } catch (IOException e) {
			    throw e;
		    } catch (Exception) {
			    writer.TextWriter.Write(" #error! ]");
			    writer.newLine();
		    }
	    }
    };
}
