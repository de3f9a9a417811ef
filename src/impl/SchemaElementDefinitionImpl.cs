/*
 * Describes one element of a schema: its name, id, alternates, status, type, occurrence bounds,
 * constraints and a table of string properties keyed by name. The constructors and the disk-image
 * setters keep three derived fields in step with the bounds and properties: the effective maximum,
 * the nullable flag and the sparse flag. attributeInfo turns the definition into a cached
 * AttributeInfo, taking the datatype, formatting mode and sample array element from the type
 * definition. printProxy writes a readable block that nests the type's own printout.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Talrotrolp.Bravelor;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Talrotrolp.Bravelor.impl.infr.io;

namespace Talrotrolp.Bravelor.impl
{
    sealed class SchemaElementDefinitionImpl : SchemaElementDefinition
    {
        private static readonly Name PROPERTY_SPARSE = Name.GetName("sparse");

        public SchemaElementDefinitionImpl()
        {
        }

        /// <summary>
        /// Shallow copy; arrays, the constraints list, the type and the cached attribute info are
        /// shared with the source; the properties dictionary is copied and the sparse flag kept.
        /// </summary>
        public SchemaElementDefinitionImpl(SchemaElementDefinitionImpl other)
        {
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
            d_properties = new Dictionary<Name, String>(other.d_properties);
        }

        /// <summary>
        /// Takes its name from the type and uses id 0; through the chain, min and max values are
        /// both 1.
        /// </summary>
        public SchemaElementDefinitionImpl(SchemaTypeDefinitionImpl fieldType)
            : this(fieldType.Name, 0, fieldType)
        {
        }

        public
        SchemaElementDefinitionImpl(String name, Int32 id,
                                    SchemaTypeDefinitionImpl fieldType)
            : this(Name.GetName(name), id, fieldType)
        {
        }

        public
        SchemaElementDefinitionImpl(Name name, Int32 id,
                                    SchemaTypeDefinitionImpl fieldType)
            : this(name, id, fieldType, 1, 1)
        {
        }

        public
        SchemaElementDefinitionImpl(String name,
                                    Int32 id,
                                    SchemaTypeDefinitionImpl fieldType,
                                    Int32 minValues,
                                    Int32 maxValues)
            : this(Name.GetName(name), id, fieldType, minValues, maxValues)
        {
        }

        /// <summary>
        /// Every other value constructor ends here, so the rules for the derived fields are applied
        /// in this one place.
        /// </summary>
        public
        SchemaElementDefinitionImpl(Name name,
                                    Int32 id,
                                    SchemaTypeDefinitionImpl fieldType,
                                    Int32 minValues,
                                    Int32 maxValues)
        {
            d_name = name;
            d_id = id;
            d_type = fieldType;
            d_minValues = minValues;
            d_maxValues = maxValues;
            // A maximum of -1 is kept as given in d_maxValues but stored as Int32.MaxValue in
            // d_realMaxValues. For example, max -1 gives realMaxValues Int32.MaxValue, which makes
            // isArray true.
            d_realMaxValues = maxValues;
            if (d_maxValues == -1)
            {
                d_realMaxValues = Int32.MaxValue;
            }
            // Only the exact pair min 0, max 1 is nullable. (min 0, max 1) gives true, while (min
            // 0, max -1) and (min 1, max 1) give false.
            if (d_maxValues == 1 && d_minValues == 0)
            {
                d_isNullable = true;
            }
            else
            {
                d_isNullable = false;
            }
        }

#region SchemaElementDefinition interface
        public override Object UserData
        {
            get
            {
                return d_userData;
            }
            set
            {
                d_userData = value;
            }
        }

        public override Name Name
        {
            get
            {
                return d_name;
            }
        }

        public override String Description
        {
            get
            {
                return d_description;
            }
        }

        public override Schema.Status Status
        {
            get
            {
                return d_status;
            }
        }

        public override SchemaTypeDefinition TypeDefinition
        {
            get
            {
                return d_type;
            }
        }

        /// <summary>
        /// Returns the same object as TypeDefinition, typed as the concrete class.
        /// </summary>
        public SchemaTypeDefinitionImpl typeImpl()
        {
            return d_type;
        }

        public override Int32 MinValues
        {
            get
            {
                return d_minValues;
            }
        }

        /// <summary>
        /// Returns the raw bound, so an unbounded element gives -1 here, while realMaxValues gives
        /// Int32.MaxValue for it.
        /// </summary>
        public override Int32 MaxValues
        {
            get
            {
                return d_maxValues;
            }
        }

        public override Int32 NumAlternateNames
        {
            get
            {
                return d_alternateNames == null ? 0 : d_alternateNames.Length;
            }
        }

        /// <summary>
        /// A missing array is reported as out of range. An index outside an existing array throws
        /// IndexOutOfRangeException from the array access itself.
        /// </summary>
        public override Name GetAlternateName(Int32 index)
        {
            if (d_alternateNames == null)
            {
                throw new IndexOutOfRangeException("Out of range");
            }
            return d_alternateNames[index];
        }

        public Int32 realMaxValues()
        {
            return d_realMaxValues;
        }

        public override ConstraintsList Constraints
        {
            get
            {
                return d_constraintsList;
            }
        }

        public Int32 ID()
        {
            return d_id;
        }

        /// <summary>
        /// True for any bound above one, including -1, because realMaxValues maps -1 to
        /// Int32.MaxValue.
        /// </summary>
        public bool isArray()
        {
            return (realMaxValues() > 1) ? true : false;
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
        /// Delegates to the type definition. d_type must be set before this, isEnumerationType,
        /// attributeInfo or printProxy is called, since none of them checks it for null.
        /// </summary>
        public ConstantsListImpl enumerators()
        {
            return d_type.enumerators();
        }

        public bool isEnumerationType()
        {
            return d_type.IsEnumerationType;
        }

        public Int32[] alternateIds()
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

        public String getProperty(Name name)
        {
            String rc = null;
            d_properties.TryGetValue(name, out rc);
            return rc;
        }

        /// <summary>
        /// Built on the first call and cached. Later calls return the same object even if setters
        /// have since changed the fields it was built from.
        /// </summary>
        internal AttributeInfo attributeInfo()
        {
            if (d_attributeInfo == null)
            {
                // Arrays pass the element datatype and a sample element of that datatype. Scalars
                // pass null for both.
                if (isArray())
                {
                    Schema.Datatype d = getArrayDatatype();
                    d_attributeInfo = new AttributeInfo(d_id,
                                                        formattingMode(),
                                                        Name.ToString(),
                                                        d_isUnsigned,
                                                        arrayConstituent(d),
                                                        d,
                                                        datetimeType());
                }
                else
                {
                    d_attributeInfo = new AttributeInfo(d_id,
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
        /// Maps the type's datatype to a mode number: 4 for string and char, 1 for bool, floats and
        /// ints, 2 for byte arrays, and 0 for anything else. A nillable INT32, for example, ends as
        /// 1 | 0x80000 = 0x80001.
        /// </summary>
        private Int32 formattingMode()
        {
            Int32 fm = 0;
            Schema.Datatype d = d_type.Datatype;
            switch (d)
            {
            case Schema.Datatype.STRING:
            case Schema.Datatype.CHAR:
                fm = 4;
                break;
            case Schema.Datatype.BOOL:
            case Schema.Datatype.FLOAT32:
            case Schema.Datatype.FLOAT64:
            case Schema.Datatype.INT32:
            case Schema.Datatype.INT64:
                fm = 1;
                break;
            case Schema.Datatype.BYTEARRAY:
                fm = 2;
                break;
            default:
                fm = 0;
                break;
            } // end switch
            if (d_isNillable)
            {
                // A bitwise OR with 0x80000 adds the nillable bit and keeps the mode above, since
                // none of 4, 1 or 2 shares that bit.
                fm |= 0x80000;
            }
            return fm;
        }

        /// <summary>
        /// For an enumeration, the element datatype is that of its constants list when one exists.
        /// Otherwise the type's own datatype is returned unchanged.
        /// </summary>
        private Schema.Datatype getArrayDatatype()
        {
            Schema.Datatype d = d_type.Datatype;
            if (d == Schema.Datatype.ENUMERATION)
            {
                ConstantsListImpl constantsType = d_type.enumerators();
                if (constantsType != null)
                {
                    d = constantsType.Datatype;
                }
            }
            return d;
        }

        /// <summary>
        /// Returns a value whose runtime type matches the datatype, such as a boxed Int32 for INT32
        /// or an empty string for STRING. CHOICE and SEQUENCE build a new element tied to this
        /// definition on every call. ENUMERATION reaches this switch only when there is no
        /// constants list, and like any other unlisted datatype it gives null.
        /// </summary>
        private Object arrayConstituent(Schema.Datatype type)
        {
            switch (type)
            {
                case Schema.Datatype.BOOL:
                    return true;
                case Schema.Datatype.BYTEARRAY:
                    return new sbyte[0];
                case Schema.Datatype.CHAR:
                    return 'a';
                case Schema.Datatype.CHOICE:
                    // if choice give the array element something
                    return new ElementImplChoice(this, false);
                case Schema.Datatype.SEQUENCE:
                    // if sequence give the array element something
                    return new ElementImplComposite(this, false);
                case Schema.Datatype.DATE:
                    return new Datetime();
                case Schema.Datatype.DATETIME:
                    return new Datetime();
                case Schema.Datatype.FLOAT32:
                    return new Single();
                case Schema.Datatype.FLOAT64:
                    return new Double();
                case Schema.Datatype.INT32:
                    return new Int32();
                case Schema.Datatype.INT64:
                    return new Int64();
                case Schema.Datatype.STRING:
                    return "";
                case Schema.Datatype.TIME:
                    return new Datetime();
                default:
                    return null;

            } // end switch
        }

        /// <summary>
        /// Only DATE, DATETIME and TIME have a date-time kind; every other datatype gives null.
        /// </summary>
        private DateTimeType datetimeType()
        {
            switch (d_type.Datatype)
            {
                case Schema.Datatype.DATE:
                {
                    return DateTimeType.DATE;
                }
                case Schema.Datatype.DATETIME:
                {
                    return DateTimeType.DATE_TIME;
                }
                case Schema.Datatype.TIME:
                {
                    return DateTimeType.TIME;
                }
                default:
                {
                    return null;
                }

            } // end switch
        }

        // *** SETTERS FROM DISK IMAGE ***
        public void setName(Name name)
        {
            d_name = name;
        }

        public void setConstraintsList(ConstraintsListImpl list)
        {
            d_constraintsList = list;
        }

        public void setDescription(String description)
        {
            d_description = description;
        }

        /// <summary>
        /// Recomputes both derived fields. This lets setMinValues and setMaxValues be called in
        /// either order: min 0 then max 1, or max 1 then min 0, both end nullable.
        /// </summary>
        public void setMaxValues(Int32 values)
        {
            d_maxValues = values;
            d_realMaxValues = values;
            if (d_maxValues == -1)
            {
                d_realMaxValues = Int32.MaxValue;
            }
            if (d_maxValues == 1 && d_minValues == 0)
            {
                d_isNullable = true;
            }
            else
            {
                d_isNullable = false;
            }
        }

        /// <summary>
        /// Leaves d_realMaxValues alone, because it depends only on the maximum.
        /// </summary>
        public void setMinValues(Int32 values)
        {
            d_minValues = values;
            if (d_maxValues == 1 && d_minValues == 0)
            {
                d_isNullable = true;
            }
            else
            {
                d_isNullable = false;
            }
        }

        public void setStatus(Schema.Status status)
        {
            d_status = status;
        }

        public void setType(SchemaTypeDefinitionImpl type)
        {
            d_type = type;
        }

        public void setID(Int32 id)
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

        public void setTypeName(String name)
        {
            d_typeName = Name.GetName(name);
        }

        public void setAlternateNames(Name[] names)
        {
            d_alternateNames = names;
        }

        public void setAlternateIds(Int32[] ids)
        {
            d_alternateIds = ids;
        }

        /// <summary>
        /// Keeps the property table in step with the flag by storing "True" or "False" under the
        /// sparse key.
        /// </summary>
        public void setSparse(bool isSparse)
        {
            d_isSparse = isSparse;
            d_properties[PROPERTY_SPARSE] = isSparse ? bool.TrueString : bool.FalseString;
        }

        /// <summary>
        /// A null name is ignored. Setting the sparse key also updates the flag through
        /// bool.TryParse. TryParse matches "true" without regard to case and leaves the flag false
        /// for text it can't parse, such as "yes".
        /// </summary>
        public void setProperty(Name name, String value)
        {
            if (name == null)
            {
                return;
            }
            d_properties[name] = value;
            if (name.Equals(PROPERTY_SPARSE))
            {
                bool.TryParse(value, out d_isSparse);
            }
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

        /// <summary>
        /// Starts with an empty table of printed types, which printProxy hands down to the type
        /// definition.
        /// </summary>
        public void Print(TextWriter writer)
        {
            Dictionary<Name, Name> d = new Dictionary<Name, Name>();
            printProxy(new ProxyWriter(writer, 4), d);
            return;
        }

        /// <summary>
        /// Renders the same text as Print into a string. An IOException during printing yields an
        /// empty string.
        /// </summary>
        public override String ToString()
        {
            try
            {
                StringWriter writer = new StringWriter();
                Dictionary<Name, Name> d = new Dictionary<Name, Name>();
                printProxy(new ProxyWriter(writer, 4), d);
                return writer.ToString();
            }
            catch (IOException)
            {
                return "";
            }
        }

        /// <summary>
        /// Writes a brace-delimited block at the writer's current level. Each nextLevel is paired
        /// with a prevLevel before the method returns, so the caller gets back the level it started
        /// at.
        /// </summary>
        internal void printProxy(ProxyWriter writer, Dictionary<Name, Name> printedTypes)
        {
            writer.indent();
            writer.TextWriter.Write("DEFINITION ");
            writer.TextWriter.Write(d_name.ToString());
            writer.TextWriter.Write(" {");
            // The status is shown only when it isn't ACTIVE.
            if (d_status != Schema.Status.ACTIVE)
            {
                writer.TextWriter.Write("(" + d_status + ")");
            }
            writer.nextLevel();
            if (d_alternateNames != null)
            {
                writer.indent();
                writer.TextWriter.Write("Alternate names = {");
                for (int i = 0; i < d_alternateNames.Length; i++)
                {
                    if (i != 0)
                    {
                        writer.TextWriter.Write(", ");
                    }
                    writer.TextWriter.Write(d_alternateNames[i].ToString());
                }
                writer.TextWriter.Write("}");
                writer.newLine();
            }

            // Null and empty descriptions are both skipped.
            if ((d_description != null) && (d_description.Length > 0))
            {
                writer.indent();
                writer.TextWriter.Write("Description:" + d_description);
                writer.newLine();
            }

            // The below prints values regardless of whether it was nillable or not.
            // the only way to find out is by combination of Max = 1. Min = 0.
            writer.indent();
            writer.TextWriter.Write("Min Value = " + d_minValues);
            writer.newLine();

            writer.indent();
            writer.TextWriter.Write("Max Value = ");
            // -1 is printed as the word unbounded rather than as a number.
            if (d_maxValues != -1)
            {
                writer.TextWriter.Write(d_maxValues.ToString());
            }
            else
            {
                writer.TextWriter.Write("unbounded");
            }
            writer.newLine();

            if (d_constraintsList != null)
            {
                d_constraintsList.printProxy(writer);
            }

            // printedTypes is passed down so that one dictionary serves the whole printout.
            d_type.printProxy(writer, printedTypes);

            // Each property gets its own nested block one level deeper, printed in the
            // dictionary's enumeration order.
            if (d_properties.Count > 0)
            {
                writer.indent();
                writer.TextWriter.Write("properties[] = {");
                writer.nextLevel();
                foreach (KeyValuePair<Name, String> entry in d_properties)
                {
                    writer.indent();
                    writer.TextWriter.Write("property = {");
                    writer.nextLevel();
                    Name k = entry.Key;
                    writer.indent();
                    writer.TextWriter.Write(k + " = " + entry.Value);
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
#endregion

        private Object d_userData;
        private Name d_name;
        private Name[] d_alternateNames;
        private Int32 d_id;
        private Int32[] d_alternateIds;
        private String d_description;
        private Schema.Status d_status;
        /// <summary>
        /// Internal, so other classes in the assembly can read it directly. It is null until set,
        /// and most type-based members read it without a check.
        /// </summary>
        internal SchemaTypeDefinitionImpl d_type;
        private Name d_typeName;
        /// <summary>
        /// Min, max and effective max all default to 1, a single required element. This agrees with
        /// d_isNullable defaulting to false.
        /// </summary>
        private Int32 d_minValues = 1;
        private Int32 d_maxValues = 1;
        private Int32 d_realMaxValues = 1;
        private ConstraintsListImpl d_constraintsList;
        private bool d_isUnsigned;
        /// <summary>
        /// Cache filled by attributeInfo on first use.
        /// </summary>
        private AttributeInfo d_attributeInfo;
        private bool d_isNullable;
        private bool d_isNillable;
        /// <summary>
        /// Initialised here so the parameterless and value constructors start with an empty table.
        /// The copy constructor replaces it with a copy of the source's table.
        /// </summary>
        private Dictionary<Name, String> d_properties = new Dictionary<Name, String>();
        /// <summary>
        /// Kept in step with the sparse entry of d_properties by setSparse and setProperty.
        /// </summary>
        private bool d_isSparse;
    }
}
