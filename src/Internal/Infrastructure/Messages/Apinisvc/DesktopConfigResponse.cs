/*
 * Wraps a single string field, body, as an encodable sequence, so the codec can read it through an
 * AttributeVisitor and write it through an AttributeManipulator. The one-entry
 * ATTRIBUTE_INFO_ARRAY supplies the descriptor. Attribute ID 0 maps to index 0, and every other ID
 * throws ArgumentOutOfRangeException. Init runs from both the constructor and Reset and sets body
 * back to an empty string.
 */
using System;
using System.Linq;
using System.Text;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apinisvc
{
    internal sealed class DesktopConfigResponse : IEncodableSequence
    {
        #region Static Fields
        /// <summary>
        /// Single descriptor; NUM_ATTRIBUTES and the index constant must stay in step with this
        /// array's length and order.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = 
        {
            new AttributeInfo
            (
                ATTRIBUTE_ID_BODY,
                4,
                "body",
                false
            ),
        };
        public const int NUM_ATTRIBUTES = 1;

        private const int ATTRIBUTE_ID_BODY = 0;

        private const int ATTRIBUTE_INDEX_BODY = 0;

        #endregion // Static Fields

        #region Constructors
        public DesktopConfigResponse()
        {
            Init();
        }
        #endregion // Constructors

        #region IEncodable Interface methods
        /// <summary>
        /// Gives the codec a blank instance to fill; nothing from this instance carries over.
        /// </summary>
        object IEncodable.CreateNewInstance()
        {
            return new DesktopConfigResponse();
        }
        void IEncodable.Reset()
        {
            Init();
        }
        #endregion

        #region Methods
        public String body()
        {
            return d_body;
        }

        /// <summary>
        /// Stores the reference as given, null included.
        /// </summary>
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
                case ATTRIBUTE_ID_BODY:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BODY];
                    }
                default:
                    {
                        throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
                    }
            }
        }

        int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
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

            // Returns 0 whenever the ID is known; an unknown ID leaves by exception instead.
            return 0;
        }

        int IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_body,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BODY]);

            return 0;
        }

        int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_BODY:
                    {
                        // Assigning the returned value is what lets a manipulator replace body;
                        // with only the call, the field would keep its old string.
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
            d_body = manipulator.manipulateAttribute(d_body,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BODY]);

            return 0;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("DesktopConfigResponse = {");
            // With a null body, Append adds nothing, giving "DesktopConfigResponse = {body: }".
            sb.Append("body: ").Append(d_body);
            sb.Append("}");
            return sb.ToString();
        }
        #endregion  // IEncodableSequence Interface methods

        #region Private Fields
        private string d_body;
        #endregion // Private Fields

        #region Private methods
        void Init()
        {
            // Reset calls this too, so after Reset body is empty again rather than holding the
            // previous value.
            d_body = string.Empty;
        }
        #endregion // Private methods
    }
}
