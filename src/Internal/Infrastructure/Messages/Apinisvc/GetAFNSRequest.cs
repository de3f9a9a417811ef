/*
 * Describes a request with one optional integer, nodeSiteId, and exposes it to the codec as an
 * encodable sequence. Attribute ID 0 is the only valid ID. The lookup, visit and manipulate
 * methods map it to the single ATTRIBUTE_INFO_ARRAY entry and throw ArgumentOutOfRangeException
 * for any other ID. The value starts as null rather than 0, so an unset value can be told apart
 * from a zero.
 */
using System;
using System.Linq;
using System.Text;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apinisvc
{
    internal sealed class GetAFNSRequest : IEncodableSequence
    {
        #region Static Fields
        /// <summary>
        /// One descriptor; its ID, its index and NUM_ATTRIBUTES must all agree with this array.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = 
        {
            new AttributeInfo
            (
                ATTRIBUTE_ID_NODESITEID,
                1,
                "nodeSiteId",
                false
            ),
        };
        public const int NUM_ATTRIBUTES = 1;

        private const int ATTRIBUTE_ID_NODESITEID = 0;

        private const int ATTRIBUTE_INDEX_NODESITEID = 0;

        #endregion // Static Fields

        #region Constructors
        public GetAFNSRequest()
        {
            Init();
        }
        #endregion // Constructors

        #region IEncodable Interface methods
        object IEncodable.CreateNewInstance()
        {
            return new GetAFNSRequest();
        }
        void IEncodable.Reset()
        {
            Init();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns null until a setter or the manipulator stores a value, and again after Reset.
        /// </summary>
        public Nullable<int> nodeSiteId()
        {
            return d_nodeSiteId;
        }

        /// <summary>
        /// Passing null clears the value back to the unset state that Init produces.
        /// </summary>
        public void SetNodeSiteId(Nullable<int> nodeSiteId)
        {
            d_nodeSiteId = nodeSiteId;
        }
        #endregion // Methods

        #region IEncodableSequence Interface methods
        AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_NODESITEID:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NODESITEID];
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
                case ATTRIBUTE_ID_NODESITEID:
                    {
                        // The nullable value is passed without checking HasValue, so the visitor
                        // receives the unset state as well as real numbers.
                        visitor.visitAttribute(d_nodeSiteId,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NODESITEID]);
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
            visitor.visitAttribute(d_nodeSiteId,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NODESITEID]);

            return 0;
        }

        int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_NODESITEID:
                    {
                        // The manipulator gets the current nullable value, and its result, null or
                        // a number, becomes the new field value.
                        d_nodeSiteId = manipulator.manipulateAttribute(d_nodeSiteId,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NODESITEID]);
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
            d_nodeSiteId = manipulator.manipulateAttribute(d_nodeSiteId,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NODESITEID]);

            return 0;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("GetAFNSRequest = {");
            // A null argument formats as an empty string, so an unset field prints "GetAFNSRequest
            // = {nodeSiteId: }"; with 42 it prints "nodeSiteId: 42".
            sb.AppendFormat("nodeSiteId: {0}", d_nodeSiteId);
            sb.Append("}");
            return sb.ToString();
        }
        #endregion  // IEncodableSequence Interface methods

        #region Private Fields
        private Nullable<int> d_nodeSiteId;
        #endregion // Private Fields

        #region Private methods
        void Init()
        {
            // Null, not 0, is the default, and Reset restores it.
            d_nodeSiteId = null;
        }
        #endregion // Private methods
    }
}
