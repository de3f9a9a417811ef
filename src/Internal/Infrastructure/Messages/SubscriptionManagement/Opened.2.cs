/*
 * Holds the result of an open: two long values, streamId and streamHandle, plus an optional
 * MulticastEndpoint, exposed through IEncodableSequence. The two longs take the manipulator's
 * return value as their new value. The endpoint is passed as an object reference, and
 * ManipulateAttribute replaces it with a new MulticastEndpoint before filling it. The constructor
 * and Reset both run init, which sets both longs to 0 and the endpoint to null.
 */
using System;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    internal sealed class Opened : IEncodableSequence {
    private long d_streamId;
    private long d_streamHandle;
    /// <summary>
    /// Null until it is set, or created by ManipulateAttribute for its id.
    /// </summary>
    private MulticastEndpoint d_multicastEndpoint;

    /// <summary>
    /// Must equal the three descriptor entries and stay in step with the index and id constants.
    /// </summary>
    public const int NUM_ATTRIBUTES = 3;
    public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
        new AttributeInfo(
             ATTRIBUTE_ID_STREAMID,
            1,
            "streamId"
            ,
            false
        ),
        new AttributeInfo(
             ATTRIBUTE_ID_STREAMHANDLE,
            1,
            "streamHandle"
            ,
            false
        ),
        new AttributeInfo(
             ATTRIBUTE_ID_MULTICASTENDPOINT,
            0,
            "multicastEndpoint"
            ,
            false
        )
    };
    private const int ATTRIBUTE_INDEX_STREAMID =  0;
    private const int ATTRIBUTE_INDEX_STREAMHANDLE =  1;
    private const int ATTRIBUTE_INDEX_MULTICASTENDPOINT =  2;

    private const int ATTRIBUTE_ID_STREAMID =  0;
    private const int ATTRIBUTE_ID_STREAMHANDLE =  1;
    private const int ATTRIBUTE_ID_MULTICASTENDPOINT =  2;


        public const String CLASS_NAME = "Opened";

        public Opened()
    {
            init();
        }
        public Object CreateNewInstance()
		{
			return new  Opened();
		}

        public void Reset()
        {
            init();
        }

        /// <summary>
        /// Shared by the constructor and Reset, so both yield zero ids and no endpoint.
        /// </summary>
        private void init()
    {
        d_streamId = 0;
                d_streamHandle = 0;
                d_multicastEndpoint = null;
    }

        /// <summary>
        /// Ids outside 0–2 return null instead of throwing.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
    {
            switch (id)
            {
            case ATTRIBUTE_ID_STREAMID  :
                {
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STREAMID ];
                }
            case ATTRIBUTE_ID_STREAMHANDLE  :
                {
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STREAMHANDLE ];
                }
            case ATTRIBUTE_ID_MULTICASTENDPOINT  :
                {
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MULTICASTENDPOINT ];
                }
            }
            return null;
        }

        /// <summary>
        /// Both longs are written back from the manipulator. The endpoint is passed as it stands,
        /// which is null unless it was set or created earlier.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip) 
        {
            d_streamId = manip.manipulateAttribute(d_streamId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STREAMID ]);
            d_streamHandle = manip.manipulateAttribute(d_streamHandle, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STREAMHANDLE ]);
            manip.manipulateAttribute((IEncodable)d_multicastEndpoint, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MULTICASTENDPOINT ]);

            return 0;
        }

        public int ManipulateAttribute(
            AttributeManipulator manip,
            int attributeId)
        {
            switch (attributeId)
            {
            case ATTRIBUTE_ID_STREAMID:
                {
                    d_streamId = manip.manipulateAttribute(
                        d_streamId,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STREAMID]);
                }
                break;
            case ATTRIBUTE_ID_STREAMHANDLE:
                {
                    d_streamHandle = manip.manipulateAttribute(
                        d_streamHandle,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STREAMHANDLE]);
                }
                break;
            case ATTRIBUTE_ID_MULTICASTENDPOINT:
                {
                    // Any previous endpoint is discarded in favour of a new instance that the
                    // manipulator then fills.
                    d_multicastEndpoint = new MulticastEndpoint();
                    manip.manipulateAttribute((IEncodable)d_multicastEndpoint, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MULTICASTENDPOINT]);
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
            case ATTRIBUTE_ID_STREAMID:
                {
                    visitor.visitAttribute(
                        d_streamId,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STREAMID]);
                }
                break;
            case ATTRIBUTE_ID_STREAMHANDLE:
                {
                    visitor.visitAttribute(
                        d_streamHandle,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STREAMHANDLE]);
                }
                break;
            case ATTRIBUTE_ID_MULTICASTENDPOINT:
                {
                    // The visitor may receive null here when no endpoint exists.
                    visitor.visitAttribute((IEncodable)d_multicastEndpoint, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MULTICASTENDPOINT]);
                }
                break;
            default:
                {
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
                }
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(
                d_streamId,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STREAMID]);
            visitor.visitAttribute(
                d_streamHandle,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STREAMHANDLE]);
            visitor.visitAttribute((IEncodable)d_multicastEndpoint, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MULTICASTENDPOINT]);
            return 0;
        }

        /// <summary>
        /// Any long is accepted, including zero or negative values; nothing here checks them.
        /// </summary>
        public void setStreamId(long value) {
        d_streamId = value;
        }
        public long streamId() {
        return d_streamId;
    }
        public void setStreamHandle(long value) {
        d_streamHandle = value;
        }
        public long streamHandle() {
        return d_streamHandle;
    }
        /// <summary>
        /// Stores the reference as given, so the caller and this object share one endpoint.
        /// </summary>
        public void setMulticastEndpoint(MulticastEndpoint value) {
        d_multicastEndpoint = value;
        }
        public MulticastEndpoint multicastEndpoint() {
        return d_multicastEndpoint;
    }

        /// <summary>
        /// Prints only the two longs; the endpoint is not included. For example, stream id 5 and
        /// handle 9 give "StreamId = '5', StreamHandle = '9' ", including the trailing space.
        /// </summary>
        public override String ToString()
        {
            return String.Format(
                "StreamId = '{0}', StreamHandle = '{1}' ",
                d_streamId, d_streamHandle);
        }
    }
}
