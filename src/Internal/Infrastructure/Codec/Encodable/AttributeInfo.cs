/*
 * Describes one attribute for the BER codec: its id, formatting mode, name, signedness,
 * enumeration flag, array element object with its datatype, and date-time type. Every constructor
 * overload ends in the seven-argument one. Overloads that take a Schema.Datatype instead of a mode
 * derive the mode through formattingModeOf. The enumeration flag always starts false and can
 * change only through setisEnumerationType. Callers read the values back through the accessor
 * methods.
 */
using System;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable
{
	sealed class AttributeInfo {
  		//--------------
  		// DATA MEMBERS                                                               
    	private int    d_id;
    	private int    d_formattingMode;
    	private bool   d_isUnsigned;
    	private bool   d_isEnumerationType;
    	private string d_name;
    	private object d_arrayConstituent;
    	/// <summary>
    	/// Null unless an overload that takes an array datatype is used and the caller passes a
    	/// value.
    	/// </summary>
    	private Schema.Datatype? d_arrrayDatatype;
		private DateTimeType d_dateTimeType;

		/// <summary>
		/// Shortest form: signed, with no array constituent and no array datatype. It forwards
		/// through the six-argument overload.
		/// </summary>
		public AttributeInfo(int id,
						 int formattingMode,
						 string name) 
		: this(id, formattingMode, name, false, null, null)
		{}

		public AttributeInfo(int id,
						 int formattingMode,
						 string name,
						 bool isUnsigned)
		: this(id, formattingMode, name, isUnsigned, null, null)
		{}

		/// <summary>
		/// Marks the attribute as signed while carrying array information.
		/// </summary>
		public AttributeInfo(int id,
						 int formattingMode,
						 string name,
						 Object arrayConstituent,
						 Schema.Datatype? arrayDatatype)
		: this(id, formattingMode, name, false, arrayConstituent, arrayDatatype)
		{}

		/// <summary>
		/// Every overload reaches the seven-argument constructor through this one, which passes
		/// null as the date-time type.
		/// </summary>
		public AttributeInfo(int id,
						 int formattingMode,
						 string name,
						 bool isUnsigned,
						 Object arrayConstituent,
						 Schema.Datatype? arrayDatatype)
		: this(id, formattingMode, name, isUnsigned, arrayConstituent, arrayDatatype, null)
		{}
		/// <summary>
		/// The generated schema classes that name the attribute before its formatting mode.
		/// </summary>
		public AttributeInfo(int id,
						 string name,
						 int formattingMode)
		: this(id, formattingMode, name)
		{}

		/// <summary>
		/// Same as the previous named-first form with array information; it reorders the arguments
		/// into the three-string-position overload.
		/// </summary>
		public AttributeInfo(int id,
						 string name,
						 int formattingMode,
						 Object arrayConstituent,
						 Schema.Datatype? arrayDatatype)
		: this(id, formattingMode, name, arrayConstituent, arrayDatatype)
		{}

		/// <summary>
		/// The generated message classes that give the attribute's datatype in place of its
		/// formatting mode; the mode is derived from the datatype as a schema element derives it.
		/// </summary>
		public AttributeInfo(int id,
						 Schema.Datatype datatype,
						 string name)
		: this(id, formattingModeOf(datatype), name)
		{}

		/// <summary>
		/// The formatting mode comes from formattingModeOf. For example, Schema.Datatype.STRING
		/// yields BerConstants.Text.
		/// </summary>
		public AttributeInfo(int id,
						 Schema.Datatype datatype,
						 string name,
						 bool isUnsigned)
		: this(id, formattingModeOf(datatype), name, isUnsigned)
		{}

		/// <summary>
		/// Datatype form with array information. The mode comes from the attribute's own datatype,
		/// not from arrayDatatype.
		/// </summary>
		public AttributeInfo(int id,
						 Schema.Datatype datatype,
						 string name,
						 bool isUnsigned,
						 Object arrayConstituent,
						 Schema.Datatype? arrayDatatype)
		: this(id, formattingModeOf(datatype), name, isUnsigned, arrayConstituent, arrayDatatype)
		{}

		/// <summary>
		/// Only this constructor assigns fields. It is also the only way to supply a non-null
		/// date-time type.
		/// </summary>
		public AttributeInfo(int id,
						 int formattingMode,
						 string name,
						 bool isUnsigned,
						 Object arrayConstituent,
						 Schema.Datatype? arrayDatatype,
						 DateTimeType dateTimeType)
		{
			d_id = id;
			d_formattingMode = formattingMode;
			d_isUnsigned     = isUnsigned;
			// No overload takes this flag; it is set only afterwards through setisEnumerationType.
			d_isEnumerationType = false;
			d_name           = name;
			d_arrayConstituent = arrayConstituent;
			d_arrrayDatatype   = arrayDatatype;
			d_dateTimeType   = dateTimeType;
		}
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
        /// Mutates an otherwise construct-once descriptor, so every holder of the same instance
        /// sees the change.
        /// </summary>
        public void setisEnumerationType(bool isEnumerationType)
        {
            d_isEnumerationType = isEnumerationType;
        }

        /// <summary>
        /// Maps STRING and CHAR to Text; BOOL, FLOAT32, FLOAT64, INT32 and INT64 to Dec; and
        /// BYTEARRAY to Hex. Any other datatype falls to Default. For example, INT64 returns
        /// BerConstants.Dec.
        /// </summary>
        private static int formattingModeOf(Schema.Datatype datatype)
        {
            switch (datatype)
            {
                case Schema.Datatype.STRING:
                case Schema.Datatype.CHAR:
                    return BerConstants.Text;
                case Schema.Datatype.BOOL:
                case Schema.Datatype.FLOAT32:
                case Schema.Datatype.FLOAT64:
                case Schema.Datatype.INT32:
                case Schema.Datatype.INT64:
                    return BerConstants.Dec;
                case Schema.Datatype.BYTEARRAY:
                    return BerConstants.Hex;
                default:
                    return BerConstants.Default;
            }
        }
    }
}
