/*
 * Carries an error reply made of an integer code and a text message, and exposes both to the codec
 * as an encodable sequence. Attribute ID 0 is errorCode and ID 1 is errorMsg. Each interface
 * method switches on the ID, picks the matching ATTRIBUTE_INFO_ARRAY entry and passes the field
 * with it to the visitor or manipulator. The constructor and Reset share Init, so the defaults are
 * code 0 and an empty message. The bulk methods handle the code before the message, in table
 * order.
 */
using System;
using System.Linq;
using System.Text;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apinisvc
{
    internal sealed class ErrorResponse : IEncodableSequence
    {
        #region Static Fields
        /// <summary>
        /// The two descriptors are built with different second arguments for the int field and the
        /// string field; each index constant below must point at the entry whose ID matches.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = 
        {
            new AttributeInfo
            (
                ATTRIBUTE_ID_ERRORCODE,
                1,
                "errorCode",
                false
            ),
            new AttributeInfo
            (
                ATTRIBUTE_ID_ERRORMSG,
                4,
                "errorMsg",
                false
            ),
        };
        /// <summary>
        /// Must equal the array length, 2; nothing checks it.
        /// </summary>
        public const int NUM_ATTRIBUTES = 2;

        private const int ATTRIBUTE_ID_ERRORCODE = 0;
        private const int ATTRIBUTE_ID_ERRORMSG = 1;

        private const int ATTRIBUTE_INDEX_ERRORCODE = 0;
        private const int ATTRIBUTE_INDEX_ERRORMSG = 1;

        #endregion // Static Fields

        #region Constructors
        public ErrorResponse()
        {
            Init();
        }
        #endregion // Constructors

        #region IEncodable Interface methods
        object IEncodable.CreateNewInstance()
        {
            return new ErrorResponse();
        }
        void IEncodable.Reset()
        {
            Init();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns 0 both for a fresh instance and for a real code of 0, so the two cannot be told
        /// apart from this value alone.
        /// </summary>
        public int errorCode()
        {
            return d_errorCode;
        }

        public void SetErrorCode(int errorCode)
        {
            d_errorCode = errorCode;
        }

        public String errorMsg()
        {
            return d_errorMsg;
        }

        /// <summary>
        /// A null message is stored as is; Init's empty string is only the starting value.
        /// </summary>
        public void SetErrorMsg(String errorMsg)
        {
            d_errorMsg = errorMsg;
        }
        #endregion // Methods

        #region IEncodableSequence Interface methods
        AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_ERRORCODE:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERRORCODE];
                    }
                case ATTRIBUTE_ID_ERRORMSG:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERRORMSG];
                    }
                default:
                    {
                        throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
                    }
            }
        }

        /// <summary>
        /// Sends the current value of one field to the visitor without changing it: errorCode goes
        /// as an int, errorMsg as a string.
        /// </summary>
        int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_ERRORCODE:
                    {
                        visitor.visitAttribute(d_errorCode,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERRORCODE]);
                        break;
                    }
                case ATTRIBUTE_ID_ERRORMSG:
                    {
                        visitor.visitAttribute(d_errorMsg,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERRORMSG]);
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
            visitor.visitAttribute(d_errorCode,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERRORCODE]);
            visitor.visitAttribute(d_errorMsg,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERRORMSG]);

            return 0;
        }

        int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_ERRORCODE:
                    {
                        // The int is passed to the manipulator by value, so only assigning the
                        // result changes d_errorCode.
                        d_errorCode = manipulator.manipulateAttribute(d_errorCode,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERRORCODE]);
                        break;
                    }
                case ATTRIBUTE_ID_ERRORMSG:
                    {
                        d_errorMsg = manipulator.manipulateAttribute(d_errorMsg,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERRORMSG]);
                        break;
                    }
                default:
                    {
                        throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
                    }
            }

            return 0;
        }
        /// <summary>
        /// Same effect as calling ManipulateAttribute with ID 0 and then with ID 1.
        /// </summary>
        int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator)
        {
            d_errorCode = manipulator.manipulateAttribute(d_errorCode,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERRORCODE]);
            d_errorMsg = manipulator.manipulateAttribute(d_errorMsg,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERRORMSG]);

            return 0;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("ErrorResponse = {");
            // Example: code 5 with message "x" gives "ErrorResponse = {errorCode: 5, errorMsg:
            // x}".
            sb.AppendFormat("errorCode: {0}, ", d_errorCode);
            sb.Append("errorMsg: ").Append(d_errorMsg);
            sb.Append("}");
            return sb.ToString();
        }
        #endregion  // IEncodableSequence Interface methods

        #region Private Fields
        private int d_errorCode;
        private string d_errorMsg;
        #endregion // Private Fields

        #region Private methods
        /// <summary>
        /// Both the constructor and Reset run this, so a reset instance never keeps an old code or
        /// message.
        /// </summary>
        void Init()
        {
            d_errorCode = 0;
            d_errorMsg = string.Empty;
        }
        #endregion // Private methods
    }
}
