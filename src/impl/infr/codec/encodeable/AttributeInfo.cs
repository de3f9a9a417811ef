/*
 * Describes one attribute of an encodeable message: its id, formatting mode, name, signedness, an
 * optional array element object and datatype, and an optional date-time type. The four shorter
 * constructors each chain toward the full constructor, filling the arguments they omit with false
 * or null, so every instance is set up in one place. All values are fixed at construction except
 * the enumeration flag, which starts false in every overload and changes only through
 * setisEnumerationType. Message classes keep these in static arrays and pass an entry to visitors
 * and manipulators together with the field being read or written.
 */
namespace Talrotrolp.Bravelor.impl.infr.codec.encodeable
{
    internal sealed class AttributeInfo
    {
        // CONSTRUCTORS
        public AttributeInfo(int id, int formattingMode, string name)
            : this(id, formattingMode, name, false, null, null)
        {
        }

        public AttributeInfo(int id, int formattingMode, string name,
                             bool isUnsigned)
            : this(
            id,
            formattingMode,
            name,
            isUnsigned,
            null, 
            null)
        {
        }

        /// <summary>
        /// Overload for array attributes; signedness is fixed to false and no date-time type is
        /// set.
        /// </summary>
        public AttributeInfo(int id, int formattingMode, string name,
                             object arrayConstituent,
                             Schema.Datatype? arrayDatatype)
            : this(
            id,
            formattingMode,
            name,
            false, 
            arrayConstituent,
            arrayDatatype)
        {
        }

        public AttributeInfo(int id, int formattingMode, string name,
                             bool isUnsigned,
                             object arrayConstituent,
                             Schema.Datatype? arrayDatatype)
            : this(
            id,
            formattingMode,
            name,
            isUnsigned,
            arrayConstituent,
            arrayDatatype, 
            null)
        {
        }
		
        public AttributeInfo(int id, int formattingMode, string name,
            bool isUnsigned,
            object arrayConstituent,
            Schema.Datatype? arrayDatatype, 
            DateTimeType dateTimeType)
        {
            d_id             = id;
            d_formattingMode = formattingMode;
            d_isUnsigned = isUnsigned;
            d_isEnumerationType = false;
            d_name           = name;
            d_arrayConstituent = arrayConstituent;
            d_arrrayDatatype = arrayDatatype;
            d_dateTimeType   = dateTimeType;
        }

        // ACCESSORS
        public int id()
        {
            return d_id;
        }

        public int formattingMode()
        {
            return d_formattingMode;
        }

        public bool isUnsigned()
        {
            return d_isUnsigned;
        }

        public bool isEnumerationType()
        {
            return d_isEnumerationType;
        }

        public string name()
        {
            return d_name;
        }

        public object arrayConstituent()
        {
            return d_arrayConstituent;
        }

        public Schema.Datatype? arrayDatatype()
        {
            return d_arrrayDatatype;
        }

        public DateTimeType dateTimeType()
        {
            return d_dateTimeType;
        }

        /// <summary>
        /// This is the only member that changes an instance after construction. When the descriptor
        /// sits in a static array such as ATTRIBUTE_INFO_ARRAY, the change is seen through every
        /// instance of that message class.
        /// </summary>
        public void setisEnumerationType(bool isEnumerationType) {
            d_isEnumerationType = isEnumerationType;
        }

        int d_id;

        int d_formattingMode;

        bool d_isUnsigned;

        bool d_isEnumerationType;

        string d_name;

        /// <summary>
        /// For list attributes this holds an element object, such as the new Resubscription in
        /// ResubscriptionRequest; for other attributes it is null.
        /// </summary>
        object d_arrayConstituent;

        Schema.Datatype? d_arrrayDatatype;

        DateTimeType d_dateTimeType;
    }
}
