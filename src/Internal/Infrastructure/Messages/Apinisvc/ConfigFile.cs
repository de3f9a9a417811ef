/*
 * Holds a message with two string fields, name and body, and exposes them to the codec through the
 * IEncodableSequence interface. A static AttributeInfo table describes each field. The lookup,
 * visit and manipulate methods turn an attribute ID into a table index through a switch, then hand
 * the field and its descriptor to the visitor or manipulator. The constructor and Reset both run
 * Init, so a fresh or reset instance holds two empty strings. Visiting reads the field values out,
 * while manipulation stores back whatever the manipulator returns.
 */
using System;
using System.Linq;
using System.Text;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apinisvc
{
    internal sealed class ConfigFile : IEncodableSequence
    {
        #region Static Fields
        /// <summary>
        /// One descriptor per field, in the order the ATTRIBUTE_INDEX constants expect. Every
        /// method reads the table through those indices, so adding or reordering an entry means
        /// updating the constants, NUM_ATTRIBUTES and each switch together.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = 
        {
            new AttributeInfo
            (
                ATTRIBUTE_ID_NAME,
                4,
                "name",
                false
            ),
            new AttributeInfo
            (
                ATTRIBUTE_ID_BODY,
                4,
                "body",
                false
            ),
        };
        /// <summary>
        /// Set by hand rather than taken from the array length, so it must stay equal to
        /// ATTRIBUTE_INFO_ARRAY.Length, which is 2.
        /// </summary>
        public const int NUM_ATTRIBUTES = 2;

        private const int ATTRIBUTE_ID_NAME = 0;
        private const int ATTRIBUTE_ID_BODY = 1;

        /// <summary>
        /// IDs and indices are both 0 and 1 here, but the switches map ID to index, so the two sets
        /// may differ as long as each index points at the entry carrying that ID.
        /// </summary>
        private const int ATTRIBUTE_INDEX_NAME = 0;
        private const int ATTRIBUTE_INDEX_BODY = 1;

        #endregion // Static Fields

        #region Constructors
        public ConfigFile()
        {
            Init();
        }
        #endregion // Constructors

        #region IEncodable Interface methods
        /// <summary>
        /// Returns a new instance with the default empty strings, not a copy of this one's name and
        /// body.
        /// </summary>
        object IEncodable.CreateNewInstance()
        {
            return new ConfigFile();
        }
        void IEncodable.Reset()
        {
            Init();
        }
        #endregion

        #region Methods
        public String name()
        {
            return d_name;
        }

        /// <summary>
        /// No null check: a null name is stored as given and later passed to the visitor as null.
        /// </summary>
        public void SetName(String name)
        {
            d_name = name;
        }

        public String body()
        {
            return d_body;
        }

        public void SetBody(String body)
        {
            d_body = body;
        }
        #endregion // Methods

        #region IEncodableSequence Interface methods
        AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_NAME:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NAME];
                    }
                case ATTRIBUTE_ID_BODY:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BODY];
                    }
                default:
                    {
                        // Any ID other than 0 or 1 throws, so callers must stay within the range
                        // the table covers.
                        throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
                    }
            }
        }

        int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_NAME:
                    {
                        visitor.visitAttribute(d_name,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NAME]);
                        break;
                    }
                case ATTRIBUTE_ID_BODY:
                    {
                        visitor.visitAttribute(d_body,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BODY]);
                        break;
                    }
                default:
                    {
                        throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
                    }
            }

            return 0;
        }

        int IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_name,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NAME]);
            visitor.visitAttribute(d_body,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BODY]);

            return 0;
        }

        int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_NAME:
                    {
                        // The manipulator's return value replaces the field, so a manipulator sets
                        // a new name by returning it; strings are immutable, so the call alone
                        // could not change d_name.
                        d_name = manipulator.manipulateAttribute(d_name,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NAME]);
                        break;
                    }
                case ATTRIBUTE_ID_BODY:
                    {
                        d_body = manipulator.manipulateAttribute(d_body,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BODY]);
                        break;
                    }
                default:
                    {
                        throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
                    }
            }

            return 0;
        }
        int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator)
        {
            // Fields are handled in table order, name then body, the same order AccessAttributes
            // uses.
            d_name = manipulator.manipulateAttribute(d_name,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NAME]);
            d_body = manipulator.manipulateAttribute(d_body,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BODY]);

            return 0;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("ConfigFile = {");
            // Append with a null string adds nothing, so a null name prints as "name: , ".
            sb.Append("name: ").Append(d_name).Append(", ");
            sb.Append("body: ").Append(d_body);
            sb.Append("}");
            return sb.ToString();
        }
        #endregion  // IEncodableSequence Interface methods

        #region Private Fields
        private string d_name;
        private string d_body;
        #endregion // Private Fields

        #region Private methods
        void Init()
        {
            // Empty strings rather than null are the defaults, so ToString and the visitor see
            // non-null values until a setter stores null.
            d_name = string.Empty;
            d_body = string.Empty;
        }
        #endregion // Private methods
    }
}
