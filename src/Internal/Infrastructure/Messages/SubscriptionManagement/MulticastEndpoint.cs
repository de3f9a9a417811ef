namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    using System;

    using Talrotrolp.Bravelor;
    using Talrotrolp.Bravelor.Internal;
    using Talrotrolp.Bravelor.Internal.Infrastructure;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

    /// <summary>
    /// Class MulticastEndpoint
    /// </summary>
    internal sealed class MulticastEndpoint : IEncodableSequence
    {
        //
        // Members
        //

        /// <summary>
        /// Multicast IP address - currently IPv4, eventually also IPv6.
        /// This attribute is 'required'.
        /// </summary>
        private string d_ipAddress;

        /// <summary>
        /// Multicast UDP port to connect to the group indicated by ipAddress.
        /// This attribute is 'required'.
        /// </summary>
        private int d_udpPort;

        /// <summary>
        /// Multicast UDP port to listen for retransmissions of initial data
        /// sent on the UDP port.
        /// This attribute is 'required'.
        /// </summary>
        private int d_pgmPort;

        /// <summary>
        /// NUM_ATTRIBUTES
        /// </summary>
        public const int NUM_ATTRIBUTES = 3;

        /// <summary>
        /// ATTRIBUTE_INDEX_IPADDRESS
        /// </summary>
        private const int ATTRIBUTE_INDEX_IPADDRESS = 0;

        /// <summary>
        /// ATTRIBUTE_INDEX_UDPPORT
        /// </summary>
        private const int ATTRIBUTE_INDEX_UDPPORT = 1;

        /// <summary>
        /// ATTRIBUTE_INDEX_PGMPORT
        /// </summary>
        private const int ATTRIBUTE_INDEX_PGMPORT = 2;

        /// <summary>
        /// ATTRIBUTE_ID_IPADDRESS
        /// </summary>
        private const int ATTRIBUTE_ID_IPADDRESS = 0;

        /// <summary>
        /// ATTRIBUTE_ID_UDPPORT
        /// </summary>
        private const int ATTRIBUTE_ID_UDPPORT = 1;

        /// <summary>
        /// ATTRIBUTE_ID_PGMPORT
        /// </summary>
        private const int ATTRIBUTE_ID_PGMPORT = 2;

        /// <summary>
        /// ATTRIBUTE_INFO_ARRAY
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(ATTRIBUTE_ID_IPADDRESS, 
                        4,
                        "ipAddress",
                        false),
            new AttributeInfo(ATTRIBUTE_ID_UDPPORT, 
                        1,
                        "udpPort",
                        false),
            new AttributeInfo(ATTRIBUTE_ID_PGMPORT, 
                        1,
                        "pgmPort",
                        false)
            };

        /// <summary>
        /// CLASS_NAME
        /// </summary>
        public const string CLASS_NAME = "MulticastEndpoint";

        //
        // Constructors
        //

        /// <summary>
        /// Initializes a new instance of the <see cref="MulticastEndpoint"/> class.
        /// </summary>
        public MulticastEndpoint()
        {
            // The address starts empty and both ports start at 0, so an unset endpoint gets these
            // values rather than null.
            init();
        }

        //
        // Methods
        //

        #region IEncodable Interface Implementation

        /// <summary>
        /// Creates a new instance of the specified class.
        /// </summary>
        /// <returns>Object</returns>
        public Object CreateNewInstance()
        {
            return new MulticastEndpoint();
        }

        /// <summary>
        /// Resets this <see cref="MulticastEndpoint"/>.
        /// </summary>
        public void Reset()
        {
            init();
        }

        #endregion

        #region IEncodableSequenceElement Interface Implementation

        /// <summary>
        /// Lookups the attribute info.
        /// </summary>
        /// <param name="id">Id to lookup</param>
        /// <returns>AttributeInfo</returns>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_IPADDRESS:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IPADDRESS];
                    }
                case ATTRIBUTE_ID_UDPPORT:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UDPPORT];
                    }
                case ATTRIBUTE_ID_PGMPORT:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PGMPORT];
                    }
                default:
                    {
                        return null;
                    }
            }
        }

        #endregion

        #region IEncodableSequence Interface Implementation

        /// <summary>
        /// Manipulates the attributes using the specified Manip.
        /// </summary>
        /// <param name="manip">Manip</param>
        /// <returns>0</returns>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            d_ipAddress = manip.manipulateAttribute(d_ipAddress, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IPADDRESS]);
            // Both ports are plain ints, and nothing here checks that they fall within the 0 to
            // 65535 UDP range.
            d_udpPort = manip.manipulateAttribute(d_udpPort, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UDPPORT]);
            // The fields are handled in the order ipAddress, udpPort, pgmPort, which matches the
            // order of the info array.
            d_pgmPort = manip.manipulateAttribute(d_pgmPort, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PGMPORT]);
            return 0;
        }

        /// <summary>
        /// Manipulates the attribute having the specified id using the <paramref name="manip"/>.
        /// </summary>
        /// <param name="manip">Manip</param>
        /// <param name="attributeId">AttributeId</param>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_IPADDRESS:
                    {
                        d_ipAddress = manip.manipulateAttribute(d_ipAddress, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IPADDRESS]);
                    }
                    break;
                case ATTRIBUTE_ID_UDPPORT:
                    {
                        d_udpPort = manip.manipulateAttribute(d_udpPort, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UDPPORT]);
                    }
                    break;
                case ATTRIBUTE_ID_PGMPORT:
                    {
                        d_pgmPort = manip.manipulateAttribute(d_pgmPort, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PGMPORT]);
                    }
                    break;
                default:
                    {
                        // Ids outside 0 to 2 throw, while LookupAttributeInfo returns null for
                        // them.
                        throw new ArgumentException("Invalid attributeid: " + attributeId);
                    }
            }

            return 0;
        }

        /// <summary>
        /// Accesses the attribute having the specified id using the <paramref name="visitor"/>.
        /// </summary>
        /// <param name="visitor">Visitor</param>
        /// <param name="attributeId">AttributeId</param>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_IPADDRESS:
                    {
                        visitor.visitAttribute(d_ipAddress, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IPADDRESS]);
                    }
                    break;
                case ATTRIBUTE_ID_UDPPORT:
                    {
                        visitor.visitAttribute(d_udpPort, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UDPPORT]);
                    }
                    break;
                case ATTRIBUTE_ID_PGMPORT:
                    {
                        visitor.visitAttribute(d_pgmPort, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PGMPORT]);
                    }
                    break;
                default:
                    {
                        throw new ArgumentException("Invalid attributeid: " + attributeId);
                    }
            }
            return 0;
        }

        /// <summary>
        /// Accesses the attributes using the <paramref name="visitor"/>.
        /// </summary>
        /// <param name="visitor">Visitor</param>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_ipAddress, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IPADDRESS]);
            visitor.visitAttribute(d_udpPort, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UDPPORT]);
            visitor.visitAttribute(d_pgmPort, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PGMPORT]);
            return 0;
        }

        /// <summary>
        /// Sets the ip address. 
        /// </summary>
        /// <value>IpAddress</value>
        public void setIpAddress(String value)
        {
            // The address is stored as given; nothing here checks its format or whether it is a
            // multicast address.
            d_ipAddress = value;
        }

        /// <summary>
        /// Retrieves the ip address.
        /// </summary>
        public String ipAddress()
        {
            return d_ipAddress;
        }

        /// <summary>
        /// Sets the udp port. 
        /// </summary>
        /// <value>UdpPort</value>
        public void setUdpPort(int value)
        {
            d_udpPort = value;
        }

        /// <summary>
        /// Retrieves the udp port.
        /// </summary>
        public int udpPort()
        {
            return d_udpPort;
        }

        /// <summary>
        /// Sets the pgm port. 
        /// </summary>
        /// <value>PgmPort</value>
        public void setPgmPort(int value)
        {
            d_pgmPort = value;
        }

        /// <summary>
        /// Retrieves the pgm port.
        /// </summary>
        public int pgmPort()
        {
            return d_pgmPort;
        } 
        #endregion

        /// <summary>
        /// Inits this <see cref="MulticastEndpoint"/>.
        /// </summary>
        private void init()
        {
            d_ipAddress = "";
            d_udpPort = 0;
            d_pgmPort = 0;
        }
    }
}
