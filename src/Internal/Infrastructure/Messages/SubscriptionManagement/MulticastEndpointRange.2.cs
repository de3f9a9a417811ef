/*
 * Holds one range of multicast endpoints: an IP address and a mask kept as strings, plus two
 * start/end pairs of integer ports. The codec reaches these through the IEncodableSequence
 * members. Each id-based method maps an attribute id to an index into the static
 * ATTRIBUTE_INFO_ARRAY. It then hands the field and its descriptor either to a manipulator, whose
 * return value replaces the field, or to a visitor, which only receives it. The bulk methods walk
 * all six fields in array order, while the single-attribute methods pick one field by id. The
 * constructor and Reset both run init, so a reset instance matches a freshly built one.
 */
using System;
using System.Text;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    /// <summary>
    /// No rule between start and end ports, and no port range, is enforced anywhere in this class;
    /// values pass through exactly as set or as returned by a manipulator.
    /// </summary>
    internal sealed class MulticastEndpointRange : IEncodableSequence {
    /// <summary>
    /// Starts as an empty string after init; setIpAddress stores whatever it is given, including
    /// null.
    /// </summary>
    private string d_ipAddress;
    private string d_mask;
    private int d_udpPortStart;
    private int d_udpPortEnd;
    private int d_pgmPortStart;
    private int d_pgmPortEnd;

    /// <summary>
    /// Must equal the number of entries in ATTRIBUTE_INFO_ARRAY, which is six here. Adding a field
    /// means updating this count, the array, the index and id constants, and every switch below.
    /// </summary>
    public const int NUM_ATTRIBUTES = 6;
    /// <summary>
    /// Entry order must match the ATTRIBUTE_INDEX_ constants, because the methods index this array
    /// directly instead of searching it. The id constants can be used here before their
    /// declarations because they are compile-time consts.
    /// </summary>
    public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
        new AttributeInfo(
             ATTRIBUTE_ID_IPADDRESS,
            4,
            "ipAddress"
            ,
            false
        ),
        new AttributeInfo(
             ATTRIBUTE_ID_MASK,
            4,
            "mask"
            ,
            false
        ),
        new AttributeInfo(
             ATTRIBUTE_ID_UDPPORTSTART,
            1,
            "udpPortStart"
            ,
            false
        ),
        new AttributeInfo(
             ATTRIBUTE_ID_UDPPORTEND,
            1,
            "udpPortEnd"
            ,
            false
        ),
        new AttributeInfo(
             ATTRIBUTE_ID_PGMPORTSTART,
            1,
            "pgmPortStart"
            ,
            false
        ),
        new AttributeInfo(
             ATTRIBUTE_ID_PGMPORTEND,
            1,
            "pgmPortEnd"
            ,
            false
        )
    };
    /// <summary>
    /// Indexes locate a descriptor within the array. Each one equals its id here, but the methods
    /// keep ids and indexes apart, so reordering the array only requires changing these values.
    /// </summary>
    private const int ATTRIBUTE_INDEX_IPADDRESS =  0;
    private const int ATTRIBUTE_INDEX_MASK =  1;
    private const int ATTRIBUTE_INDEX_UDPPORTSTART =  2;
    private const int ATTRIBUTE_INDEX_UDPPORTEND =  3;
    private const int ATTRIBUTE_INDEX_PGMPORTSTART =  4;
    private const int ATTRIBUTE_INDEX_PGMPORTEND =  5;

    /// <summary>
    /// Ids are the values callers pass to LookupAttributeInfo, ManipulateAttribute and
    /// AccessAttribute; each switch translates them into the indexes above.
    /// </summary>
    private const int ATTRIBUTE_ID_IPADDRESS =  0;
    private const int ATTRIBUTE_ID_MASK =  1;
    private const int ATTRIBUTE_ID_UDPPORTSTART =  2;
    private const int ATTRIBUTE_ID_UDPPORTEND =  3;
    private const int ATTRIBUTE_ID_PGMPORTSTART =  4;
    private const int ATTRIBUTE_ID_PGMPORTEND =  5;


        public const String CLASS_NAME = "MulticastEndpointRange";

        public MulticastEndpointRange()
    {
            init();
        }
        /// <summary>
        /// Returns a new default-state object of the same type, typed as Object; this instance's
        /// field values are not copied into it.
        /// </summary>
        public Object CreateNewInstance()
		{
			return new  MulticastEndpointRange();
		}

        public void Reset()
        {
            init();
        }

        /// <summary>
        /// Sets empty strings and zero ports. The constructor and Reset share this method, so both
        /// leave the object in identical state.
        /// </summary>
        private void init()
    {
        d_ipAddress = "";
                d_mask = "";
                d_udpPortStart = 0;
                d_udpPortEnd = 0;
                d_pgmPortStart = 0;
                d_pgmPortEnd = 0;
    }

        /// <summary>
        /// An unknown id yields null here, whereas ManipulateAttribute and AccessAttribute throw
        /// ArgumentException for the same id, so callers must check the result. For example, id 5
        /// returns the pgmPortEnd descriptor and id 6 returns null.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
    {
            switch (id)
            {
            case ATTRIBUTE_ID_IPADDRESS  :
                {
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IPADDRESS ];
                }
            case ATTRIBUTE_ID_MASK  :
                {
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MASK ];
                }
            case ATTRIBUTE_ID_UDPPORTSTART  :
                {
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UDPPORTSTART ];
                }
            case ATTRIBUTE_ID_UDPPORTEND  :
                {
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UDPPORTEND ];
                }
            case ATTRIBUTE_ID_PGMPORTSTART  :
                {
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PGMPORTSTART ];
                }
            case ATTRIBUTE_ID_PGMPORTEND  :
                {
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PGMPORTEND ];
                }
            }
            return null;
        }

        /// <summary>
        /// Passes each field with its descriptor in array order and writes each result back into
        /// the field. The return is always 0, because nothing in this method reports failure
        /// through the return value.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip) 
        {
            d_ipAddress = manip.manipulateAttribute(d_ipAddress, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IPADDRESS ]);
            d_mask = manip.manipulateAttribute(d_mask, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MASK ]);
            d_udpPortStart = manip.manipulateAttribute(d_udpPortStart, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UDPPORTSTART ]);
            d_udpPortEnd = manip.manipulateAttribute(d_udpPortEnd, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UDPPORTEND ]);
            d_pgmPortStart = manip.manipulateAttribute(d_pgmPortStart, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PGMPORTSTART ]);
            d_pgmPortEnd = manip.manipulateAttribute(d_pgmPortEnd, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PGMPORTEND ]);

            return 0;
        }

        /// <summary>
        /// Same write-back as ManipulateAttributes, but for the one field chosen by id. Any id
        /// outside 0–5 throws ArgumentException before any field is touched; success returns 0.
        /// </summary>
        public int ManipulateAttribute(
            AttributeManipulator manip,
            int attributeId)
        {
            switch (attributeId)
            {
            case ATTRIBUTE_ID_IPADDRESS:
                {
                    d_ipAddress = manip.manipulateAttribute(
                        d_ipAddress,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IPADDRESS]);
                }
                break;
            case ATTRIBUTE_ID_MASK:
                {
                    d_mask = manip.manipulateAttribute(
                        d_mask,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MASK]);
                }
                break;
            case ATTRIBUTE_ID_UDPPORTSTART:
                {
                    d_udpPortStart = manip.manipulateAttribute(
                        d_udpPortStart,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UDPPORTSTART]);
                }
                break;
            case ATTRIBUTE_ID_UDPPORTEND:
                {
                    d_udpPortEnd = manip.manipulateAttribute(
                        d_udpPortEnd,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UDPPORTEND]);
                }
                break;
            case ATTRIBUTE_ID_PGMPORTSTART:
                {
                    d_pgmPortStart = manip.manipulateAttribute(
                        d_pgmPortStart,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PGMPORTSTART]);
                }
                break;
            case ATTRIBUTE_ID_PGMPORTEND:
                {
                    d_pgmPortEnd = manip.manipulateAttribute(
                        d_pgmPortEnd,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PGMPORTEND]);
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
        /// Reads one field by id without changing it, following the same id rule and exception as
        /// ManipulateAttribute.
        /// </summary>
        public int AccessAttribute(
            AttributeVisitor visitor,
            int attributeId)
        {
            switch (attributeId)
            {
            case ATTRIBUTE_ID_IPADDRESS:
                {
                    visitor.visitAttribute(
                        d_ipAddress,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IPADDRESS]);
                }
                break;
            case ATTRIBUTE_ID_MASK:
                {
                    visitor.visitAttribute(
                        d_mask,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MASK]);
                }
                break;
            case ATTRIBUTE_ID_UDPPORTSTART:
                {
                    visitor.visitAttribute(
                        d_udpPortStart,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UDPPORTSTART]);
                }
                break;
            case ATTRIBUTE_ID_UDPPORTEND:
                {
                    visitor.visitAttribute(
                        d_udpPortEnd,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UDPPORTEND]);
                }
                break;
            case ATTRIBUTE_ID_PGMPORTSTART:
                {
                    visitor.visitAttribute(
                        d_pgmPortStart,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PGMPORTSTART]);
                }
                break;
            case ATTRIBUTE_ID_PGMPORTEND:
                {
                    visitor.visitAttribute(
                        d_pgmPortEnd,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PGMPORTEND]);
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
        /// Hands the visitor all six fields in the same order as the descriptor array; no field is
        /// modified here.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(
                d_ipAddress,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IPADDRESS]);
            visitor.visitAttribute(
                d_mask,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MASK]);
            visitor.visitAttribute(
                d_udpPortStart,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UDPPORTSTART]);
            visitor.visitAttribute(
                d_udpPortEnd,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UDPPORTEND]);
            visitor.visitAttribute(
                d_pgmPortStart,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PGMPORTSTART]);
            visitor.visitAttribute(
                d_pgmPortEnd,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PGMPORTEND]);
            return 0;
        }

        /// <summary>
        /// These accessors store and return values as given, with no validation or normalization,
        /// so udpPortEnd can be set below udpPortStart.
        /// </summary>
        public void setIpAddress(String value) {
        d_ipAddress = value;
        }
        public String ipAddress() {
        return d_ipAddress;
    }
        public void setMask(String value) {
        d_mask = value;
        }
        public String mask() {
        return d_mask;
    }
        public void setUdpPortStart(int value) {
        d_udpPortStart = value;
        }
        public int udpPortStart() {
        return d_udpPortStart;
    }
        public void setUdpPortEnd(int value) {
        d_udpPortEnd = value;
        }
        public int udpPortEnd() {
        return d_udpPortEnd;
    }
        public void setPgmPortStart(int value) {
        d_pgmPortStart = value;
        }
        public int pgmPortStart() {
        return d_pgmPortStart;
    }
        public void setPgmPortEnd(int value) {
        d_pgmPortEnd = value;
        }
        public int pgmPortEnd() {
        return d_pgmPortEnd;
    }

        /// <summary>
        /// Each field is appended as a label and value padded with spaces. Empty strings therefore
        /// leave runs of spaces: a default instance starts "[ IP address:   Mask:   UDP port start:
        /// 0  UDP port end: 0 " and ends with "]".
        /// </summary>
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("[");
        sb.Append(" IP address: " + d_ipAddress + " ");
        sb.Append(" Mask: " + d_mask + " ");
        sb.Append(String.Format(
                        " UDP port start: {0} ",
                        d_udpPortStart));
        sb.Append(String.Format(
                        " UDP port end: {0} ",
                        d_udpPortEnd));
        sb.Append(String.Format(
                        " PGM port start: {0} ",
                        d_pgmPortStart));
        sb.Append(String.Format(
                        " PGM port end: {0} ",
                        d_pgmPortEnd));
        sb.Append("]");
            return sb.ToString();
        }
    }
}
