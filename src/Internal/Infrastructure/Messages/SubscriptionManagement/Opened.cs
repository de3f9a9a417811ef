/*
 * Carries the reply to an open: two 64-bit values for the stream id and stream handle, plus an
 * optional MulticastEndpoint. The codec reaches them through IEncodableSequence, and the attribute
 * ids equal the table indexes 0 to 2. The two longs are read, then replaced with the manipulator's
 * return value. The endpoint is passed by reference; when it is manipulated by id, it is first
 * replaced with a new empty MulticastEndpoint. ToString reports only the two numbers.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement {
sealed class Opened : IEncodableSequence {
	/// <summary>
	/// C# allows the trailing comma after the last entry and it adds no element, so the table still
	/// has three entries, matching NUM_ATTRIBUTES.
	/// </summary>
	public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
	    new AttributeInfo(ATTRIBUTE_ID_STREAMID,        1, "streamId", false),
	    new AttributeInfo(ATTRIBUTE_ID_STREAMHANDLE,    1, "streamHandle", false),
	    new AttributeInfo(ATTRIBUTE_ID_MULTICASTENDPOINT, 0, "multicastEndpoint", false),
	};

	public const int NUM_ATTRIBUTES = 3;
	const int ATTRIBUTE_INDEX_STREAMID = 0;
	const int ATTRIBUTE_INDEX_STREAMHANDLE = 1;
	const int ATTRIBUTE_INDEX_MULTICASTENDPOINT = 2;

	const int ATTRIBUTE_ID_STREAMID = 0;
	const int ATTRIBUTE_ID_STREAMHANDLE = 1;
	const int ATTRIBUTE_ID_MULTICASTENDPOINT = 2;

    public const string CLASS_NAME = "Opened";
	
	public Opened() {
		init();
	}

    public object CreateNewInstance() {
		return new Opened();
	}

	public void Reset() {
		init();
	}

	/// <summary>
	/// Reset also runs this, so both numbers return to 0 and the endpoint to null;
	/// ManipulateAttributes hands that null to the manipulator as is.
	/// </summary>
	void init() {
        d_streamId = default(long);
        d_streamHandle = default(long);
        d_multicastEndpoint = null;
    }

    /// <summary>
    /// Unknown ids return null here, but the same ids make ManipulateAttribute and AccessAttribute
    /// throw ArgumentException.
    /// </summary>
    public AttributeInfo LookupAttributeInfo(int id) {
        switch (id) {
            case ATTRIBUTE_ID_STREAMID: {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STREAMID];
            } case ATTRIBUTE_ID_STREAMHANDLE: {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STREAMHANDLE];
            } case ATTRIBUTE_ID_MULTICASTENDPOINT: {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MULTICASTENDPOINT];
            } default:
                return null;
        }
    }

    public int ManipulateAttributes(
            AttributeManipulator manip) {
        d_streamId = manip.manipulateAttribute(
                d_streamId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STREAMID]);
        d_streamHandle = manip.manipulateAttribute(
                d_streamHandle, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STREAMHANDLE]);
        // No result is stored back for the endpoint, so the manipulator must act on the object
        // passed. That object is null unless setMulticastEndpoint or the per-id path has supplied
        // one.
        manip.manipulateAttribute(
                d_multicastEndpoint, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MULTICASTENDPOINT]);
        return 0;
    }

    public int ManipulateAttribute(
            AttributeManipulator manip, int attributeId) {
        switch (attributeId) {
            case ATTRIBUTE_ID_STREAMID: {
                d_streamId = manip.manipulateAttribute(
                    d_streamId,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STREAMID]);
            } break;
            case ATTRIBUTE_ID_STREAMHANDLE: {
                d_streamHandle = manip.manipulateAttribute(
                    d_streamHandle,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STREAMHANDLE]);
            } break;
            case ATTRIBUTE_ID_MULTICASTENDPOINT: {
                // Every manipulation by this id allocates a new MulticastEndpoint, so an endpoint
                // set earlier through setMulticastEndpoint is replaced rather than updated.
                d_multicastEndpoint = new MulticastEndpoint();
                manip.manipulateAttribute(
                    d_multicastEndpoint,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MULTICASTENDPOINT]);
            } break;
            default: {
                throw new ArgumentException(
                            "Invalid attributeid: " + attributeId);
            }
        }
        return 0;
    }

    public int AccessAttribute(
            AttributeVisitor visitor, int attributeId) {
        switch (attributeId) {
            case ATTRIBUTE_ID_STREAMID: {
                visitor.visitAttribute(d_streamId,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STREAMID]);
            } break;
            case ATTRIBUTE_ID_STREAMHANDLE: {
                visitor.visitAttribute(d_streamHandle,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STREAMHANDLE]);
            } break;
            case ATTRIBUTE_ID_MULTICASTENDPOINT: {
                visitor.visitAttribute(d_multicastEndpoint,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MULTICASTENDPOINT]);
            } break;
            default: {
                throw new ArgumentException(
                            "Invalid attributeid: " + attributeId);
            }
        }
        return 0;
    }

    public int AccessAttributes(
            AttributeVisitor visitor) {
        visitor.visitAttribute(d_streamId,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STREAMID]);
        visitor.visitAttribute(d_streamHandle,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STREAMHANDLE]);
        visitor.visitAttribute(d_multicastEndpoint,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MULTICASTENDPOINT]);
        return 0;
    }
    
    // ATTRIBUTE ACCESSORS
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

    public void setMulticastEndpoint(MulticastEndpoint value) {
		d_multicastEndpoint = value;
	}

    public MulticastEndpoint multicastEndpoint() {
		return d_multicastEndpoint;
	}

    // OBJECT OVERRIDE
    public override string ToString()
    {
    	// For example, stream id 7 and handle 9 give "StreamId = '7', StreamHandle = '9' " with a
    	// trailing space. The endpoint is not printed.
    	return String.Format("StreamId = '{0}', StreamHandle = '{1}' ",
                             d_streamId, d_streamHandle);
    }

    // DATA
    private long    d_streamId;
    private long    d_streamHandle;
    /// <summary>
    /// Null means no endpoint, and ToString never reads this field.
    /// </summary>
    private MulticastEndpoint d_multicastEndpoint;
}

}
