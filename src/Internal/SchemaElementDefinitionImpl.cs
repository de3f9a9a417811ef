/*
 * Holds one element definition of a schema: name and alternates, id, type, occurrence bounds,
 * flags and a string property map, with setters that fill it in piece by piece. The bounds drive
 * derived state. A maximum of -1 is stored as int.MaxValue in the real maximum, the element is an
 * array when that real maximum exceeds 1, and it is nullable exactly when min is 0 and max is 1.
 * Every constructor and setter that changes the bounds recomputes this. Byte-array types may not
 * be arrays, which is checked from both the type side and the bounds side. attributeInfo builds an
 * AttributeInfo once and caches it, and printProxy renders the definition as indented text.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Logging;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Talrotrolp.Bravelor.Internal
{
    internal sealed class SchemaElementDefinitionImpl : SchemaElementDefinition
    {
        private static readonly Name PROPERTY_SPARSE = Name.GetName("sparse");
        private static readonly Logger Logger = LoggerCreator.CreateUnscoped(nameof(SchemaElementDefinitionImpl));
        /// <summary>
        /// These are base formatting modes, and FMT_IS_NILLABLE is ORed on top of one of them. For
        /// example, a nillable STRING gives 4 | 0x80000 = 0x80004.
        /// </summary>
        private const int FMT_NONE = 0;
        private const int FMT_DEFAULT = 1;
        private const int FMT_HEX = 2;
        private const int FMT_TEXT = 4;
        private const int FMT_IS_NILLABLE = 0x80000;
        private object d_userData;
        private Name d_name;
        private Name[] d_alternateNames;
        private int d_id;
        private int[] d_alternateIds;
        private string d_description;
        private Schema.Status d_status;
        internal SchemaTypeDefinitionImpl d_type;
        private Name d_typeName;
        private ConstraintsListImpl d_constraintsList;
        private bool d_isUnsigned;
        /// <summary>
        /// Filled by attributeInfo on first use and never rebuilt, so it reflects the definition as
        /// it was at that moment.
        /// </summary>
        private AttributeInfo d_attributeInfo;
        private bool d_isNullable;
        private bool d_isNillable;
        private bool d_isSparse;
        /// <summary>
        /// Keyed by Name. The sparse entry is kept in step with d_isSparse by setSparse and
        /// setProperty.
        /// </summary>
        private IDictionary<Name, string> d_properties = new Dictionary<Name, string>();

        /// <summary>
        /// The defaults describe a single required value. d_realMaxValues equals d_maxValues,
        /// except that -1 is replaced by int.MaxValue.
        /// </summary>
        private int d_minValues = 1;
        private int d_maxValues = 1;
        private int d_realMaxValues = 1;

        public SchemaElementDefinitionImpl()
        {
        }

        /// <summary>Create a copy of the specified other.</summary>
        public SchemaElementDefinitionImpl(SchemaElementDefinitionImpl other)
        {
            // The arrays, type, constraints and cached AttributeInfo are shared by reference with
            // other, and the derived fields are copied rather than recomputed. Only the property
            // map gets its own copy, so setProperty on the copy leaves other untouched.
            d_userData = other.d_userData;
            d_name = other.d_name;
            d_alternateNames = other.d_alternateNames;
            d_id = other.d_id;
            d_alternateIds = other.d_alternateIds;
            d_description = other.d_description;
            d_status = other.d_status;
            d_type = other.d_type;
            d_typeName = other.d_typeName;
            d_minValues = other.d_minValues;
            d_maxValues = other.d_maxValues;
            d_constraintsList = other.d_constraintsList;
            d_isUnsigned = other.d_isUnsigned;
            d_attributeInfo = other.d_attributeInfo;
            d_isNullable = other.d_isNullable;
            d_realMaxValues = other.d_realMaxValues;
            d_isNillable = other.d_isNillable;
            d_isSparse = other.d_isSparse;
            d_properties = new Dictionary<Name, string>(other.d_properties);
        }

        /// <summary>
        /// Uses the type's own name as the element name and 0 as the id.
        /// </summary>
        public SchemaElementDefinitionImpl(SchemaTypeDefinitionImpl fieldType)
        : this(fieldType.Name, 0, fieldType)
        {
        }

        public SchemaElementDefinitionImpl(
            string name,
            int id,
            SchemaTypeDefinitionImpl fieldType)
        : this(Name.GetName(name), id, fieldType)
        {
        }

        /// <summary>
        /// Defaults to exactly one occurrence, which is neither nullable nor an array.
        /// </summary>
        public SchemaElementDefinitionImpl(
            Name name,
            int id,
            SchemaTypeDefinitionImpl fieldType)
        : this(name, id, fieldType, 1, 1)
        {
        }

        public SchemaElementDefinitionImpl(
            string name,
            int id,
            SchemaTypeDefinitionImpl fieldType,
            int minValues,
            int maxValues)
        : this(Name.GetName(name), id, fieldType, minValues, maxValues)
        {
        }

        public SchemaElementDefinitionImpl(
            Name name,
            int id,
            SchemaTypeDefinitionImpl fieldType,
            int minValues,
            int maxValues)
        {
            d_name = name;
            d_id = id;
            d_type = fieldType;
            d_minValues = minValues;
            d_maxValues = maxValues;

            // -1 marks an unbounded maximum. For example, min 0 with max -1 gives a real maximum
            // of int.MaxValue, so isArray is true and the element is not nullable.
            d_realMaxValues = maxValues;

            if (d_maxValues == -1) {
                d_realMaxValues = int.MaxValue;
            }

            // Only a single optional value counts as nullable; min 0 with max 1 is nullable, while
            // min 0 with max 2 is not.
            if (d_maxValues == 1 && d_minValues == 0) {
                d_isNullable = true;
            }
            else {
                d_isNullable = false;
            }

            // Runs after the bounds are stored, because isArray reads d_realMaxValues; a null type
            // skips the check.
            if (d_type != null
                && d_type.Datatype == Schema.Datatype.BYTEARRAY
                && isArray()) {
                throw new NotSupportedException(
                            "Arrays of byte arrays are not supported");
            }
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

        public override SchemaTypeDefinition TypeDefinition => d_type;

        public SchemaTypeDefinitionImpl typeImpl()
        {
            return d_type;
        }

        public override int MinValues => d_minValues;

        public override int MaxValues => d_maxValues;

        public override int NumAlternateNames
            => d_alternateNames == null ? 0 : d_alternateNames.Length;

        /// <summary>
        /// A null array throws the same exception type that an out-of-range index raises on a
        /// non-null array.
        /// </summary>
        public override Name GetAlternateName(int index)
        {
            if (d_alternateNames == null) {
                throw new IndexOutOfRangeException("Out of range");
            }
            return d_alternateNames[index];
        }

        public int realMaxValues()
        {
            return d_realMaxValues;
        }

        public override ConstraintsList Constraints => d_constraintsList;

        public int ID()
        {
            return d_id;
        }

        /// <summary>
        /// True for any maximum above 1, including unbounded, since -1 is stored as int.MaxValue.
        /// </summary>
        public bool isArray()
        {
            if (realMaxValues() > 1) {
                return true;
            }
            return false;
        }

        public bool isNullable()
        {
            return d_isNullable;
        }

        public void setNillable(bool nillable)
        {
            d_isNillable = nillable;
        }

        public bool isNillable()
        {
            return d_isNillable;
        }

        public bool isUnsigned()
        {
            return d_isUnsigned;
        }

        public Name typeName()
        {
            return d_typeName;
        }

        /// <summary>
        /// This and isEnumerationType both dereference d_type, so a type must be set before either
        /// is called.
        /// </summary>
        public ConstantsListImpl enumerators()
        {
            return d_type.enumerators();
        }

        public bool isEnumerationType()
        {
            return d_type.IsEnumerationType;
        }

        public int[] alternateIds()
        {
            return d_alternateIds;
        }

        public Name[] alternateNames()
        {
            return d_alternateNames;
        }

        public bool isSparse()
        {
            return d_isSparse;
        }

        /// <summary>
        /// TryGetValue leaves result null when the name is absent, so a missing property returns
        /// null.
        /// </summary>
        public string getProperty(Name name)
        {
            string result = null;
            d_properties.TryGetValue(name, out result);
            return result;
        }

        /// <summary>
        /// Built on the first call only. Later changes to the id, type, bounds or nillable flag do
        /// not reach an AttributeInfo that is already cached.
        /// </summary>
        internal AttributeInfo attributeInfo()
        {
            if (d_attributeInfo == null) {
                if (isArray()) {
                    // For arrays, the AttributeInfo also carries a sample constituent value and
                    // the element datatype, with enumerations resolved to the datatype of their
                    // constants.
                    Schema.Datatype arrayType = getArrayDatatype();
                    d_attributeInfo = new AttributeInfo(
                        d_id,
                        formattingMode(),
                        Name.ToString(),
                        d_isUnsigned,
                        arrayConstituent(arrayType),
                        arrayType,
                        datetimeType());
                }
                else {
                    d_attributeInfo = new AttributeInfo(
                        d_id,
                        formattingMode(),
                        d_name.ToString(),
                        d_isUnsigned,
                        null,
                        null,
                        datetimeType());
                }

                d_attributeInfo.setisEnumerationType(isEnumerationType());
            }
            return d_attributeInfo;
        }

        /// <summary>
        /// Gives text for STRING and CHAR, hex for BYTEARRAY and default for BOOL, floats and
        /// integers. Any other datatype, such as DATE or SEQUENCE, gets none. The nillable bit is
        /// then added to whichever mode applies.
        /// </summary>
        private int formattingMode()
        {
            int result = FMT_NONE;
            switch (d_type.Datatype) {
                case Schema.Datatype.STRING:
                    result = FMT_TEXT;
                    break;
                case Schema.Datatype.CHAR:
                    result = FMT_TEXT;
                    break;
                case Schema.Datatype.BOOL:
                    result = FMT_DEFAULT;
                    break;
                case Schema.Datatype.FLOAT32:
                    result = FMT_DEFAULT;
                    break;
                case Schema.Datatype.FLOAT64:
                    result = FMT_DEFAULT;
                    break;
                case Schema.Datatype.INT32:
                    result = FMT_DEFAULT;
                    break;
                case Schema.Datatype.INT64:
                    result = FMT_DEFAULT;
                    break;
                case Schema.Datatype.BYTEARRAY:
                    result = FMT_HEX;
                    break;
                default:
                    result = FMT_NONE;
                    break;
            }

            if (d_isNillable) {
                result |= FMT_IS_NILLABLE;
            }
            return result;
        }

        /// <summary>
        /// An enumeration reports the datatype of its constants list. Without a list the result
        /// stays ENUMERATION, which arrayConstituent maps to null.
        /// </summary>
        private Talrotrolp.Bravelor.Schema.Datatype getArrayDatatype()
        {
            Talrotrolp.Bravelor.Schema.Datatype result = d_type.Datatype;
            if (result == Schema.Datatype.ENUMERATION) {
                ConstantsListImpl enumeratorList = d_type.enumerators();
                if (enumeratorList != null) {
                    result = enumeratorList.Datatype;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns a sample value of the given datatype. Scalars get fixed literals, date and time
        /// types get new Datetime objects, and CHOICE and SEQUENCE get element objects built with
        /// this definition. Byte arrays throw, and unlisted datatypes give null.
        /// </summary>
        private object arrayConstituent(
            Talrotrolp.Bravelor.Schema.Datatype type)
        {
            switch (type) {
                case Schema.Datatype.BOOL:
                    return true;
                case Schema.Datatype.BYTEARRAY:
                    throw new NotSupportedException(
                        "Arrays of byte arrays are not supported");
                case Schema.Datatype.CHAR:
                    return 'a';
                case Schema.Datatype.CHOICE:
                    return new ElementImplChoice(this, false);
                case Schema.Datatype.SEQUENCE:
                    return new ElementImplComposite(this, false);
                case Schema.Datatype.DATE:
                    return new Bravelor.Datetime();
                case Schema.Datatype.DATETIME:
                    return new Bravelor.Datetime();
                case Schema.Datatype.FLOAT32:
                    return 0f;
                case Schema.Datatype.FLOAT64:
                    return 0d;
                case Schema.Datatype.INT32:
                    return 0;
                case Schema.Datatype.INT64:
                    return 0L;
                case Schema.Datatype.STRING:
                    return "";
                case Schema.Datatype.TIME:
                    return new Bravelor.Datetime();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reads the element's own datatype, not the enumeration-resolved one, and gives null for
        /// anything other than DATE, DATETIME and TIME.
        /// </summary>
        private DateTimeType datetimeType()
        {
            switch (d_type.Datatype) {
                case Schema.Datatype.DATE:
                    return DateTimeType.DATE;
                case Schema.Datatype.DATETIME:
                    return DateTimeType.DATE_TIME;
                case Schema.Datatype.TIME:
                    return DateTimeType.TIME;
                default:
                    return null;
            }
        }

        public void setName(Name name)
        {
            d_name = name;
        }

        public void setConstraintsList(ConstraintsListImpl list)
        {
            d_constraintsList = list;
        }

        public void setDescription(string description)
        {
            d_description = description;
        }

        /// <summary>
        /// Rejects a byte-array type only for values above 1. Otherwise it recomputes the real
        /// maximum and nullability the same way the constructor does.
        /// </summary>
        public void setMaxValues(int values)
        {
            if (values > 1
                && d_type != null
                && d_type.Datatype == Schema.Datatype.BYTEARRAY) {
                throw new NotSupportedException(
                        "Arrays of byte arrays are not supported");
            }
            d_maxValues = values;
            d_realMaxValues = values;
            if (d_maxValues == -1) {
                d_realMaxValues = int.MaxValue;
            }

            if (d_maxValues == 1 && d_minValues == 0) {
                d_isNullable = true;
            }
            else {
                d_isNullable = false;
            }
        }

        public void setMinValues(int values)
        {
            // Only nullability depends on the minimum, so the real maximum is left unchanged.
            d_minValues = values;

            if (d_maxValues == 1 && d_minValues == 0) {
                d_isNullable = true;
            }
            else {
                d_isNullable = false;
            }
        }

        public void setStatus(Schema.Status status)
        {
            d_status = status;
        }

        /// <summary>
        /// Checks against the bounds already set. Because setMaxValues guards the other order, a
        /// byte-array type cannot end up as an array whichever setter runs last.
        /// </summary>
        public void setType(SchemaTypeDefinitionImpl type)
        {
            if (type != null
                && type.Datatype == Schema.Datatype.BYTEARRAY
                && isArray()) {
                throw new NotSupportedException(
                            "Arrays of byte arrays are not supported");
            }
            d_type = type;
        }

        public void setID(int id)
        {
            d_id = id;
        }

        public void setIsUnsigned(bool unsigned)
        {
            d_isUnsigned = unsigned;
        }

        public void setTypeName(Name name)
        {
            d_typeName = name;
        }

        public void setTypeName(string name)
        {
            d_typeName = Name.GetName(name);
        }

        public void setAlternateNames(Name[] names)
        {
            d_alternateNames = names;
        }

        public void setAlternateIds(int[] ids)
        {
            d_alternateIds = ids;
        }

        public void setSparse(bool isSparse)
        {
            d_isSparse = isSparse;
            // Stored as bool.TrueString or bool.FalseString, so getProperty and the printed
            // properties agree with isSparse.
            d_properties[PROPERTY_SPARSE] =
                                             isSparse
                                             ? bool.TrueString
                                             : bool.FalseString;
        }

        public void setProperty(Name name, string value)
        {
            // A null name is ignored. Otherwise the raw value is stored even when it fails to
            // parse; in that case TryParse leaves d_isSparse false and only a warning is logged.
            if (name == null) {
                return;
            }

            d_properties[name] = value;
            if (name.Equals(PROPERTY_SPARSE)) {
                if (!bool.TryParse(value, out d_isSparse)) {
                    Logger.Warning("Failed to parse {0}", PROPERTY_SPARSE);
                }
            }
        }

        public void Print(Stream output)
        {
            var streamWriter = new StreamWriter(output);
            Print(streamWriter);
            // The writer is flushed but not disposed, so the caller's stream stays open.
            streamWriter.Flush();
        }

        public void Print(TextWriter writer)
        {
            // A fresh map is used for each print and is handed on to the type's printProxy.
            Dictionary<Name, Name> printedTypes = new Dictionary<Name, Name>();
            printProxy(
                new Talrotrolp.Bravelor.Internal.Infrastructure.Io.ProxyWriter(
                    writer, 4),
                printedTypes);
        }

        /// <summary>
        /// Any IOException while printing yields an empty string instead of propagating.
        /// </summary>
        public override string ToString()
        {
            try {
                var sw = new StringWriter();
                Dictionary<Name, Name> printedTypes = new Dictionary<Name, Name>();
                printProxy(
                    new Talrotrolp.Bravelor.Internal.Infrastructure.Io.ProxyWriter(
                        sw, 4),
                    printedTypes);
                return sw.ToString();
            }
            catch (IOException) {
                return "";
            }
        }

        /// <summary>
        /// Each nextLevel is matched by a prevLevel before the closing brace, so the caller's
        /// indentation level is restored afterwards.
        /// </summary>
        internal void printProxy(
             ProxyWriter writer,
                 Dictionary<Name, Name> printedTypes)
        {
            writer.indent();
            writer.TextWriter.Write("DEFINITION ");
            writer.TextWriter.Write(d_name.ToString());
            writer.TextWriter.Write(" {");
            // An ACTIVE status is left out of the header; any other status is shown in
            // parentheses.
            if (d_status != Schema.Status.ACTIVE) {
                writer.TextWriter.Write("(" + d_status.ToString() + ")");
            }

            writer.nextLevel();

            if (d_alternateNames != null) {
                writer.indent();
                writer.TextWriter.Write("Alternate names = {");
                for (int i = 0; i < d_alternateNames.Length; ++i) {
                    if (i != 0) {
                        writer.TextWriter.Write(", ");
                    }

                    writer.TextWriter.Write(d_alternateNames[i].ToString());
                }
                writer.TextWriter.Write("}");
                writer.newLine();
            }

            if (d_description != null
                && d_description.Length > 0) {
                writer.indent();
                writer.TextWriter.Write("Description:" + d_description);
                writer.newLine();
            }

            writer.indent();
            writer.TextWriter.Write("Min Value = " + d_minValues);
            writer.newLine();
            writer.indent();
            writer.TextWriter.Write("Max Value = ");
            // -1 prints as "unbounded". Other values are written with the invariant culture, so
            // the output does not vary with locale.
            if (d_maxValues != -1) {
                writer.TextWriter.Write(d_maxValues.ToString(CultureInfo.InvariantCulture));
            }
            else {
                writer.TextWriter.Write("unbounded");
            }
            writer.newLine();

            if (d_constraintsList != null) {
                d_constraintsList.printProxy(writer);
            }

            // d_type is dereferenced here without a null check, so printing needs a type to have
            // been set.
            d_type.printProxy(writer, printedTypes);

            if (d_properties.Count > 0) {
                writer.indent();
                writer.TextWriter.Write("properties[] = {");
                writer.nextLevel();

                // Each property gets its own nested block, written in the dictionary's enumeration
                // order.
                foreach (var property in d_properties) {
                    writer.indent();
                    writer.TextWriter.Write("property = {");
                    writer.nextLevel();

                    var key = property.Key;

                    writer.indent();
                    writer.TextWriter.Write(key + " = " + property.Value);
                    writer.newLine();

                    writer.prevLevel();
                    writer.indent();
                    writer.TextWriter.Write("}");
                    writer.newLine();
                }

                writer.prevLevel();
                writer.indent();
                writer.TextWriter.Write("} // End properties[]");
                writer.newLine();
            }

            writer.prevLevel();
            writer.indent();
            writer.TextWriter.Write("} // End Definition: " + d_name.ToString());
            writer.newLine();
        }
    }
}
