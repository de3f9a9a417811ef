/*
 * Wraps a single attribute, a list of MulticastEndpointRange entries, so the codec can read or
 * fill it through the IEncodableSequence members. The descriptor carries a MulticastEndpointRange
 * instance and the SEQUENCE datatype. Every manipulate and access method passes the same list
 * object and never reassigns the field from the call. init creates a new empty list for both the
 * constructor and Reset.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    internal sealed class OpenRequestConnectivity : IEncodableSequence {
    private List<MulticastEndpointRange> d_multicastEndpointRangeList;

    /// <summary>
    /// There is one attribute, so the array has a single entry at index 0.
    /// </summary>
    public const int NUM_ATTRIBUTES = 1;
    public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
        new AttributeInfo(
             ATTRIBUTE_ID_MULTICASTENDPOINTRANGELIST,
            0,
            "multicastEndpointRangeList"
            , false
            , new MulticastEndpointRange()
            , Schema.Datatype.SEQUENCE
        )
    };
    private const int ATTRIBUTE_INDEX_MULTICASTENDPOINTRANGELIST =  0;

    private const int ATTRIBUTE_ID_MULTICASTENDPOINTRANGELIST =  0;


        public const String CLASS_NAME = "OpenRequestConnectivity";

        public OpenRequestConnectivity()
    {
            init();
        }
        public Object CreateNewInstance()
		{
			return new  OpenRequestConnectivity();
		}

        public void Reset()
        {
            init();
        }

        private void init()
    {
        d_multicastEndpointRangeList = new List<MulticastEndpointRange>();
    }

        /// <summary>
        /// Only id 0 is known; every other id returns null.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
    {
            switch (id)
            {
            case ATTRIBUTE_ID_MULTICASTENDPOINTRANGELIST  :
                {
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MULTICASTENDPOINTRANGELIST ];
                }
            }
            return null;
        }

        public int ManipulateAttributes(AttributeManipulator manip) 
        {
            manip.manipulateAttribute<MulticastEndpointRange>(d_multicastEndpointRangeList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MULTICASTENDPOINTRANGELIST ]);

            return 0;
        }

        /// <summary>
        /// Id 0 passes the list to the manipulator; any other id throws ArgumentException.
        /// </summary>
        public int ManipulateAttribute(
            AttributeManipulator manip,
            int attributeId)
        {
            switch (attributeId)
            {
            case ATTRIBUTE_ID_MULTICASTENDPOINTRANGELIST:
                {
                    manip.manipulateAttribute<MulticastEndpointRange>(d_multicastEndpointRangeList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MULTICASTENDPOINTRANGELIST]);
                }
                break;
            default:
                {
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
                }
            }
            return 0;
        }

        public int AccessAttribute(
            AttributeVisitor visitor,
            int attributeId)
        {
            switch (attributeId)
            {
            case ATTRIBUTE_ID_MULTICASTENDPOINTRANGELIST:
                {
                    visitor.visitAttribute<MulticastEndpointRange>(d_multicastEndpointRangeList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MULTICASTENDPOINTRANGELIST]);
                }
                break;
            default:
                {
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 after handing the visitor the list, which may be empty but is non-null unless
        /// a caller set null.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute<MulticastEndpointRange>(d_multicastEndpointRangeList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MULTICASTENDPOINTRANGELIST]);
            return 0;
        }

        /// <summary>
        /// The list is stored by reference, not copied, so the caller and this object share it.
        /// </summary>
        public void setMulticastEndpointRangeList(List<MulticastEndpointRange> value) {
        d_multicastEndpointRangeList = value;
        }
        public List<MulticastEndpointRange> multicastEndpointRangeList() {
        return d_multicastEndpointRangeList;
    }

        /// <summary>
        /// An empty list gives an empty string. Two ranges give " [..]  [..] ", since each entry is
        /// padded with a space on both sides.
        /// </summary>
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (MulticastEndpointRange value in d_multicastEndpointRangeList)
            {
                sb.Append(String.Format(" [{0}] ", value));
            }
            return sb.ToString();
        }
    }
}
