/*
 * Wraps a list of ResolveInformation entries as a single-attribute encodable sequence, so one
 * response can carry any number of them. The codec reaches the list only through attribute id 0.
 * list() hands out the same list object the codec works on.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SchemaDownload {
	using System.Collections.Generic;
	using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
	using static Talrotrolp.Bravelor.Schema;

    internal class ResolveResponse : IEncodableSequence
    {
        public ResolveResponse()
        {
            init();
        }

        public void Reset()
        {
            init();
        }

        /// <summary>
        /// Returns the live list, so items the caller adds become part of this response. After
        /// Reset, a list obtained earlier is no longer the one this object holds.
        /// </summary>
        public IList<ResolveInformation> list()
        {
            return d_list;
        }

        public object CreateNewInstance()
        {
            return new ResolveResponse();
        }

        public AttributeInfo LookupAttributeInfo(System.Int32 id)
        {
            if (id == ATTRIBUTE_ID_LIST)
            {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST];
            }
            return null;
        }

        /// <summary>
        /// Any id other than 0 throws ArgumentException; the same holds in ManipulateAttribute.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor,
                                       System.Int32 attributeId)
        {
            if (attributeId == ATTRIBUTE_ID_LIST)
            {
                visitor.visitAttribute(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            }
            else
            {
                throw new System.ArgumentException("Invalid attributeid: " +
                                                   attributeId);
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);

            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manipulator,
                                           System.Int32 attributeId)
        {
            if (attributeId == ATTRIBUTE_ID_LIST)
            {
                manipulator.manipulateAttribute(
                  d_list,
                  ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            }
            else
            {
                throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            manipulator.manipulateAttribute(
                d_list,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);

            return 0;
		}

		public const int ATTRIBUTE_ID_LIST = 0;

		public const int ATTRIBUTE_INDEX_LIST = 0;

        /// <summary>
        /// The entry passes a single static ResolveInformation, created once and shared by every
        /// ResolveResponse. It also passes a false flag and SEQUENCE as further AttributeInfo
        /// arguments.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[]
        {
            new AttributeInfo(ATTRIBUTE_ID_LIST, Datatype.SEQUENCE, "list", false, new ResolveInformation(), Schema.Datatype.SEQUENCE),

        };


        public const int NUM_ATTRIBUTES = 1;

        public const string CLASS_NAME = "ResolveResponse";// CLASS_NAME

        /// <summary>
        /// Each Reset allocates a new empty list rather than clearing the old one.
        /// </summary>
        private void init()
        {
            d_list = new List<ResolveInformation>(); ;
        }

        private System.Collections.Generic.IList<ResolveInformation> d_list;
    }
}
