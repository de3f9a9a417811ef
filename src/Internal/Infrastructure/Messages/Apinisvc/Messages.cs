namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apinisvc
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    using Talrotrolp.Bravelor.Internal;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

    
#region Classes

    /// <summary>
    ///  Class <c>TestConfigRequest</c> Requests for configuration data for nipsvc.
    /// </summary>
    internal sealed class TestConfigRequest : IEncodableSequence
    {
        #region Constructors

        /// <summary>
        /// Default constructor
        /// Create an object of type <c>TestConfigRequest</c>.
        /// </summary>
        public TestConfigRequest ()
        {
            // Every field starts from a defined default, so a fresh instance can be encoded
            // without any setter being called: strings empty, numbers zero, the list empty and not
            // null.
            Init();
        }

        #endregion
        #region IEncodableSequence implementation
        // IEncodable interface implementation
        
        object IEncodable.CreateNewInstance()
        {
            // The codec uses this as a factory when decoding, so it must return a blank instance
            // of this exact type and never a copy of the current one.
            return new TestConfigRequest();
        }
        
        /// <summary>
        /// Reset restores the same defaults as the constructor, so a reused instance carries no
        /// value over from a previous decode.
        /// </summary>
        void IEncodable.Reset()
        {
            Init();
        }
        #endregion
        #region Application properties

        /// <summary>
        /// The product name being reported if not apinisvc one is filled in server will ignore
        /// </summary>
        public string product()
        {
            return d_product;
        }
        /// <summary>
        /// Modify the mandatory attribute <c>product</c> of <c>TestConfigRequest</c>
        /// </summary>
        /// <param name="product">The new value</param>
        public void SetProduct(string product)
        {
            this.d_product = product;
        }
        /// <summary>
        /// The version of the product being reported
        /// </summary>
        public string applicationVersion()
        {
            return d_applicationVersion;
        }
        /// <summary>
        /// Modify the mandatory attribute <c>applicationVersion</c> of <c>TestConfigRequest</c>
        /// </summary>
        /// <param name="applicationVersion">The new value</param>
        public void SetApplicationVersion(string applicationVersion)
        {
            this.d_applicationVersion = applicationVersion;
        }
        /// <summary>
        /// If the request travels through NAT, the IP address the server sees
        /// </summary>
        public string translatedIpaddress()
        {
            return d_translatedIpaddress;
        }
        /// <summary>
        /// Modify the mandatory attribute <c>translatedIpaddress</c> of <c>TestConfigRequest</c>
        /// </summary>
        /// <param name="translatedIpaddress">The new value</param>
        public void SetTranslatedIpaddress(string translatedIpaddress)
        {
            this.d_translatedIpaddress = translatedIpaddress;
        }
        /// <summary>
        /// Serialnum, see apistats serialNumber
        /// </summary>
        public int serialnum()
        {
            return d_serialnum;
        }
        /// <summary>
        /// Modify the attribute <c>serialnum</c> of <c>TestConfigRequest</c>
        /// </summary>
        /// <param name="serialnum">The new value</param>
        public void SetSerialnum(int serialnum)
        {
            this.d_serialnum = serialnum;
        }
        /// <summary>
        /// Non-zero if this is a node
        /// </summary>
        public int nodeid()
        {
            return d_nodeid;
        }
        /// <summary>
        /// Modify the attribute <c>nodeid</c> of <c>TestConfigRequest</c>
        /// </summary>
        /// <param name="nodeid">The new value</param>
        public void SetNodeid(int nodeid)
        {
            this.d_nodeid = nodeid;
        }
        /// <summary>
        /// Not used yet
        /// </summary>
        public List <HostPort> socks5servers()
        {
            // The live list is returned, not a copy, so callers that add to it change what will be
            // encoded.
            return d_socks5servers;
        }
        /// <summary>
        /// Modify the attribute <c>socks5servers</c> of <c>TestConfigRequest</c>
        /// </summary>
        /// <param name="socks5servers">The new value</param>
        public void SetSocks5servers(List<HostPort> socks5servers)
        {
            // The list is stored by reference, and passing null leaves a null that the
            // manipulators receive as is.
            this.d_socks5servers = socks5servers;
        }
        /// <summary>
        /// Non-zero if the port mapped address is in a dmz
        /// </summary>
        public int dmz()
        {
            return d_dmz;
        }
        /// <summary>
        /// Modify the attribute <c>dmz</c> of <c>TestConfigRequest</c>
        /// </summary>
        /// <param name="dmz">The new value</param>
        public void SetDmz(int dmz)
        {
            this.d_dmz = dmz;
        }
        /// <summary>
        /// Non-zero if member of brin network
        /// </summary>
        public int brin()
        {
            return d_brin;
        }
        /// <summary>
        /// Modify the attribute <c>brin</c> of <c>TestConfigRequest</c>
        /// </summary>
        /// <param name="brin">The new value</param>
        public void SetBrin(int brin)
        {
            this.d_brin = brin;
        }
        #endregion
        #region Utility

        /// <summary>
        /// Provides attribute information, see IEncodableSequence.LookupAttributeInfo()
        /// </summary>
        AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            // Ids map to array slots one to one here; if ids and indexes are ever renumbered
            // apart, every case must be checked again.
            switch (attributeId)
            {
                case ATTRIBUTE_ID_PRODUCT:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCT];
                case ATTRIBUTE_ID_APPLICATIONVERSION:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APPLICATIONVERSION];
                case ATTRIBUTE_ID_TRANSLATEDIPADDRESS:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TRANSLATEDIPADDRESS];
                case ATTRIBUTE_ID_SERIALNUM:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERIALNUM];
                case ATTRIBUTE_ID_NODEID:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NODEID];
                case ATTRIBUTE_ID_SOCKS5SERVERS:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOCKS5SERVERS];
                case ATTRIBUTE_ID_DMZ:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DMZ];
                case ATTRIBUTE_ID_BRIN:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BRIN];
            }

            // An id outside 0..7 throws, so a decoder meeting an unknown attribute id gets an
            // exception rather than a skip.
            throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
        }

        /// <summary>
        /// Access the value of the attribute with id <c>attributeId</c> in this object
        /// by calling a suitable overload of the visit() method on <c>visitor</c>.
        /// </summary>
        int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_PRODUCT:
                    visitor.visitAttribute(d_product, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCT]);
                    break;
                case ATTRIBUTE_ID_APPLICATIONVERSION:
                    visitor.visitAttribute(d_applicationVersion, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APPLICATIONVERSION]);
                    break;
                case ATTRIBUTE_ID_TRANSLATEDIPADDRESS:
                    visitor.visitAttribute(d_translatedIpaddress, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TRANSLATEDIPADDRESS]);
                    break;
                case ATTRIBUTE_ID_SERIALNUM:
                    visitor.visitAttribute(d_serialnum, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERIALNUM]);
                    break;
                case ATTRIBUTE_ID_NODEID:
                    visitor.visitAttribute(d_nodeid, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NODEID]);
                    break;
                case ATTRIBUTE_ID_SOCKS5SERVERS:
                    // The list goes to the visitor whole, and the visitor is left to handle its
                    // elements and their count.
                    visitor.visitAttribute(
                            d_socks5servers,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOCKS5SERVERS]);
                    break;
                case ATTRIBUTE_ID_DMZ:
                    visitor.visitAttribute(d_dmz, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DMZ]);
                    break;
                case ATTRIBUTE_ID_BRIN:
                    visitor.visitAttribute(d_brin, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BRIN]);
                    break;
                default:
                    // Unknown ids throw, the same as in LookupAttributeInfo, so the two stay
                    // consistent for any id.
                    throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
            }
            return 0;
        }

        /// <summary>
        ///     Invoke <c>visitor</c> on 
        ///     all ATTRIBUTES of this object passing the AttributeId as a parameter.
        /// </summary>
        int IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
            // Attributes are visited in id order 0 to 7, which is the order of
            // ATTRIBUTE_INFO_ARRAY; keep the two orders the same when adding a field.
            visitor.visitAttribute(d_product, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCT]);
            visitor.visitAttribute(d_applicationVersion, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APPLICATIONVERSION]);
            visitor.visitAttribute(d_translatedIpaddress, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TRANSLATEDIPADDRESS]);
            visitor.visitAttribute(d_serialnum, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERIALNUM]);
            visitor.visitAttribute(d_nodeid, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NODEID]);
            visitor.visitAttribute(d_socks5servers, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOCKS5SERVERS]);
            visitor.visitAttribute(d_dmz, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DMZ]);
            visitor.visitAttribute(d_brin, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BRIN]);
            return 0;
        }

        /// <summary>
        /// Reference to a attribute manipulator which will manipulate this object
        /// to request to increment the item context for each contained CHOICE or SEQUENCE.  If attributeId
        /// is not the id of an attribute of this class a ArgumentOutOfRangeException will be thrown.
        /// </summary>
        int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_PRODUCT:
                    d_product = manipulator.manipulateAttribute(d_product, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCT]);
                    break;
                case ATTRIBUTE_ID_APPLICATIONVERSION:
                    d_applicationVersion = manipulator.manipulateAttribute(d_applicationVersion, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APPLICATIONVERSION]);
                    break;
                case ATTRIBUTE_ID_TRANSLATEDIPADDRESS:
                    d_translatedIpaddress = manipulator.manipulateAttribute(d_translatedIpaddress, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TRANSLATEDIPADDRESS]);
                    break;
                case ATTRIBUTE_ID_SERIALNUM:
                    d_serialnum = manipulator.manipulateAttribute(d_serialnum, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERIALNUM]);
                    break;
                case ATTRIBUTE_ID_NODEID:
                    d_nodeid = manipulator.manipulateAttribute(d_nodeid, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NODEID]);
                    break;
                case ATTRIBUTE_ID_SOCKS5SERVERS:
                    // The list result is not assigned back, so the manipulator must fill the
                    // existing list in place; replacing d_socks5servers with null first would lose
                    // decoded items.
                    manipulator.manipulateAttribute(d_socks5servers, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOCKS5SERVERS]);
                    break;
                case ATTRIBUTE_ID_DMZ:
                    d_dmz = manipulator.manipulateAttribute(d_dmz, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DMZ]);
                    break;
                case ATTRIBUTE_ID_BRIN:
                    d_brin = manipulator.manipulateAttribute(d_brin, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BRIN]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Reference to an attribute manipulator which will manipulate this object
        /// to request to increment the item context for any contained CHOICE or SEQUENCE for all ATTRIBUTES
        /// of this object.
        /// </summary>
        int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator)
        {
            // Scalar and string fields are replaced by the manipulator's return value, because
            // strings and ints cannot be changed in place.
            d_product = manipulator.manipulateAttribute(d_product, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCT]);
            d_applicationVersion = manipulator.manipulateAttribute(d_applicationVersion, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APPLICATIONVERSION]);
            d_translatedIpaddress = manipulator.manipulateAttribute(d_translatedIpaddress, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TRANSLATEDIPADDRESS]);
            d_serialnum = manipulator.manipulateAttribute(d_serialnum, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERIALNUM]);
            d_nodeid = manipulator.manipulateAttribute(d_nodeid, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NODEID]);
            // As in ManipulateAttribute, the list is filled in place and the return value is
            // ignored.
            manipulator.manipulateAttribute(d_socks5servers, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOCKS5SERVERS]);
            d_dmz = manipulator.manipulateAttribute(d_dmz, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DMZ]);
            d_brin = manipulator.manipulateAttribute(d_brin, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BRIN]);
            return 0;
        }

        public override string ToString()
        {
            StringBuilder stringRep = new StringBuilder();
            stringRep.Append("TestConfigRequest = {");
            stringRep.Append("product: " + d_product + ", ");
            stringRep.Append("applicationVersion: " + d_applicationVersion + ", ");
            stringRep.Append("translatedIpaddress: " + d_translatedIpaddress + ", ");
            stringRep.Append(string.Format("serialnum: {0}, ", d_serialnum));
            stringRep.Append(string.Format("nodeid: {0}, ", d_nodeid));
            
            // A null list prints as "[]", the same as an empty one, so ToString does not throw
            // after SetSocks5servers(null).
            var str = d_socks5servers == null ? string.Empty : string.Join(", ", d_socks5servers);
            stringRep.Append("socks5servers: [" + str + "], ");
            
            stringRep.Append(string.Format("dmz: {0}, ", d_dmz));
            stringRep.Append(string.Format("brin: {0}", d_brin));
            stringRep.Append("}");
            return stringRep.ToString();
        }

        /// <summary>
        /// Set all attributes of this Object to their default value.
        /// </summary>
        private void Init()
        {
            // Strings start empty and not null, so ToString and the visitors never see a null
            // unless a setter puts one there.
            d_product = string.Empty;
            d_applicationVersion = string.Empty;
            d_translatedIpaddress = string.Empty;
            d_serialnum = 0;
            d_nodeid = 0;
            // A fresh list per Init keeps instances from sharing element storage after Reset.
            d_socks5servers = new List<HostPort>();
            d_dmz = 0;
            d_brin = 0;
        }

        #endregion

        #region Data members

        private string d_product;
        private string d_applicationVersion;
        private string d_translatedIpaddress;
        private int d_serialnum;
        private int d_nodeid;
        private List<HostPort> d_socks5servers;
        private int d_dmz;
        private int d_brin;

        #endregion

        #region Constants

        /// <summary>
        /// This must equal the length of ATTRIBUTE_INFO_ARRAY and the number of ATTRIBUTE_ID
        /// constants, here 8 for ids 0..7.
        /// </summary>
        public const int NUM_ATTRIBUTES = 8;

        /// <summary>
        /// Ids are the wire identifiers and must stay stable; changing one breaks agreement with
        /// the peer that encodes this message.
        /// </summary>
        private const int ATTRIBUTE_ID_PRODUCT = 0;

        private const int ATTRIBUTE_ID_APPLICATIONVERSION = 1;
        private const int ATTRIBUTE_ID_TRANSLATEDIPADDRESS = 2;
        private const int ATTRIBUTE_ID_SERIALNUM = 3;
        private const int ATTRIBUTE_ID_NODEID = 4;
        private const int ATTRIBUTE_ID_SOCKS5SERVERS = 5;
        private const int ATTRIBUTE_ID_DMZ = 6;
        private const int ATTRIBUTE_ID_BRIN = 7;

        /// <summary>
        /// Indexes are positions in ATTRIBUTE_INFO_ARRAY and must match the order of its entries,
        /// so entry n has id n here.
        /// </summary>
        private const int ATTRIBUTE_INDEX_PRODUCT = 0;

        private const int ATTRIBUTE_INDEX_APPLICATIONVERSION = 1;
        private const int ATTRIBUTE_INDEX_TRANSLATEDIPADDRESS = 2;
        private const int ATTRIBUTE_INDEX_SERIALNUM = 3;
        private const int ATTRIBUTE_INDEX_NODEID = 4;
        private const int ATTRIBUTE_INDEX_SOCKS5SERVERS = 5;
        private const int ATTRIBUTE_INDEX_DMZ = 6;
        private const int ATTRIBUTE_INDEX_BRIN = 7;

        /// <summary>
        /// Entries are in index order; the list entry carries a HostPort prototype and SEQUENCE
        /// type so the codec can build each element while decoding.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
                new AttributeInfo(
                        ATTRIBUTE_ID_PRODUCT,
                        4,
                        "product",
                        false) // not optional
                ,
                new AttributeInfo(
                        ATTRIBUTE_ID_APPLICATIONVERSION,
                        4,
                        "applicationVersion",
                        false) // not optional
                ,
                new AttributeInfo(
                        ATTRIBUTE_ID_TRANSLATEDIPADDRESS,
                        4,
                        "translatedIpaddress",
                        false) // not optional
                ,
                new AttributeInfo(
                        ATTRIBUTE_ID_SERIALNUM,
                        1,
                        "serialnum",
                        false) // not optional
                ,
                new AttributeInfo(
                        ATTRIBUTE_ID_NODEID,
                        1,
                        "nodeid",
                        false) // not optional
                ,
                new AttributeInfo(
                        ATTRIBUTE_ID_SOCKS5SERVERS,
                        0,
                        "socks5servers",
                        false, // not optional
                        new HostPort(),
                        Schema.Datatype.SEQUENCE)
                ,
                new AttributeInfo(
                        ATTRIBUTE_ID_DMZ,
                        1,
                        "dmz",
                        false) // not optional
                ,
                new AttributeInfo(
                        ATTRIBUTE_ID_BRIN,
                        1,
                        "brin",
                        false) // not optional
        };

        #endregion
    }

    /// <summary>
    ///  Class <c>TestConfigResponse</c> Response to TestConfigRequest.  Nipsvc config
    /// </summary>
    internal sealed class TestConfigResponse : IEncodableSequence
    {
        #region Constructors

        /// <summary>
        /// Default constructor
        /// Create an object of type <c>TestConfigResponse</c>.
        /// </summary>
        public TestConfigResponse ()
        {
            // Defaults match Init, so an unset response encodes with empty strings, zero numbers
            // and an empty host list.
            Init();
        }

        #endregion
        #region IEncodableSequence implementation
        // IEncodable interface implementation
        
        object IEncodable.CreateNewInstance()
        {
            // Returns a blank instance that the codec fills while decoding.
            return new TestConfigResponse();
        }
        
        /// <summary>
        /// Clears every field, including replacing the host list, so a reused response holds
        /// nothing from the last decode.
        /// </summary>
        void IEncodable.Reset()
        {
            Init();
        }
        #endregion
        #region Application properties

        /// <summary>
        /// If the test fails, a reason
        /// </summary>
        public string body()
        {
            return d_body;
        }
        /// <summary>
        /// Modify the attribute <c>body</c> of <c>TestConfigResponse</c>
        /// </summary>
        /// <param name="body">The new value</param>
        public void SetBody(string body)
        {
            this.d_body = body;
        }
        /// <summary>
        /// List of hosts to which nipsvc should try to connect, using blend
        /// </summary>
        public List <Hostinfo> hosts()
        {
            // The live host list is returned, so changes made by the caller show up in the next
            // encode.
            return d_hosts;
        }
        /// <summary>
        /// Modify the attribute <c>hosts</c> of <c>TestConfigResponse</c>
        /// </summary>
        /// <param name="hosts">The new value</param>
        public void SetHosts(List<Hostinfo> hosts)
        {
            this.d_hosts = hosts;
        }
        /// <summary>
        /// the product that was reported in TestConfigRequest
        /// </summary>
        public string product()
        {
            return d_product;
        }
        /// <summary>
        /// Modify the attribute <c>product</c> of <c>TestConfigResponse</c>
        /// </summary>
        /// <param name="product">The new value</param>
        public void SetProduct(string product)
        {
            this.d_product = product;
        }
        /// <summary>
        /// the applicationVersion that was reported in TestConfigRequest
        /// </summary>
        public string applicationVersion()
        {
            return d_applicationVersion;
        }
        /// <summary>
        /// Modify the attribute <c>applicationVersion</c> of <c>TestConfigResponse</c>
        /// </summary>
        /// <param name="applicationVersion">The new value</param>
        public void SetApplicationVersion(string applicationVersion)
        {
            this.d_applicationVersion = applicationVersion;
        }
        /// <summary>
        /// the translatedIpaddress that was reported in TestConfigRequest
        /// </summary>
        public string translatedIpaddress()
        {
            return d_translatedIpaddress;
        }
        /// <summary>
        /// Modify the attribute <c>translatedIpaddress</c> of <c>TestConfigResponse</c>
        /// </summary>
        /// <param name="translatedIpaddress">The new value</param>
        public void SetTranslatedIpaddress(string translatedIpaddress)
        {
            this.d_translatedIpaddress = translatedIpaddress;
        }
        /// <summary>
        /// the serialnum that was reported in TestConfigRequest
        /// </summary>
        public int serialnum()
        {
            return d_serialnum;
        }
        /// <summary>
        /// Modify the attribute <c>serialnum</c> of <c>TestConfigResponse</c>
        /// </summary>
        /// <param name="serialnum">The new value</param>
        public void SetSerialnum(int serialnum)
        {
            this.d_serialnum = serialnum;
        }
        /// <summary>
        /// Milliseconds from start of request to generation of response
        /// </summary>
        public int processingTime()
        {
            return d_processingTime;
        }
        /// <summary>
        /// Modify the attribute <c>processingTime</c> of <c>TestConfigResponse</c>
        /// </summary>
        /// <param name="processingTime">The new value</param>
        public void SetProcessingTime(int processingTime)
        {
            this.d_processingTime = processingTime;
        }
        /// <summary>
        /// Milliseconds since epoch when response was served
        /// </summary>
        public long timestamp()
        {
            // Stored as long because a milliseconds since epoch count no longer fits in an int.
            return d_timestamp;
        }
        /// <summary>
        /// Modify the attribute <c>timestamp</c> of <c>TestConfigResponse</c>
        /// </summary>
        /// <param name="timestamp">The new value</param>
        public void SetTimestamp(long timestamp)
        {
            this.d_timestamp = timestamp;
        }
        /// <summary>
        /// Non-zero if member of brin network
        /// </summary>
        public int brin()
        {
            return d_brin;
        }
        /// <summary>
        /// Modify the attribute <c>brin</c> of <c>TestConfigResponse</c>
        /// </summary>
        /// <param name="brin">The new value</param>
        public void SetBrin(int brin)
        {
            this.d_brin = brin;
        }
        #endregion
        #region Utility

        /// <summary>
        /// Provides attribute information, see IEncodableSequence.LookupAttributeInfo()
        /// </summary>
        AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_BODY:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BODY];
                case ATTRIBUTE_ID_HOSTS:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_HOSTS];
                case ATTRIBUTE_ID_PRODUCT:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCT];
                case ATTRIBUTE_ID_APPLICATIONVERSION:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APPLICATIONVERSION];
                case ATTRIBUTE_ID_TRANSLATEDIPADDRESS:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TRANSLATEDIPADDRESS];
                case ATTRIBUTE_ID_SERIALNUM:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERIALNUM];
                case ATTRIBUTE_ID_PROCESSINGTIME:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PROCESSINGTIME];
                case ATTRIBUTE_ID_TIMESTAMP:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TIMESTAMP];
                case ATTRIBUTE_ID_BRIN:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BRIN];
            }

            // Only ids 0..8 are known; any other id throws.
            throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
        }

        /// <summary>
        /// Access the value of the attribute with id <c>attributeId</c> in this object
        /// by calling a suitable overload of the visit() method on <c>visitor</c>.
        /// </summary>
        int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_BODY:
                    visitor.visitAttribute(d_body, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BODY]);
                    break;
                case ATTRIBUTE_ID_HOSTS:
                    // The host list is passed whole; the visitor handles each Hostinfo element.
                    visitor.visitAttribute(
                            d_hosts,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_HOSTS]);
                    break;
                case ATTRIBUTE_ID_PRODUCT:
                    visitor.visitAttribute(d_product, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCT]);
                    break;
                case ATTRIBUTE_ID_APPLICATIONVERSION:
                    visitor.visitAttribute(d_applicationVersion, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APPLICATIONVERSION]);
                    break;
                case ATTRIBUTE_ID_TRANSLATEDIPADDRESS:
                    visitor.visitAttribute(d_translatedIpaddress, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TRANSLATEDIPADDRESS]);
                    break;
                case ATTRIBUTE_ID_SERIALNUM:
                    visitor.visitAttribute(d_serialnum, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERIALNUM]);
                    break;
                case ATTRIBUTE_ID_PROCESSINGTIME:
                    visitor.visitAttribute(d_processingTime, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PROCESSINGTIME]);
                    break;
                case ATTRIBUTE_ID_TIMESTAMP:
                    visitor.visitAttribute(d_timestamp, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TIMESTAMP]);
                    break;
                case ATTRIBUTE_ID_BRIN:
                    visitor.visitAttribute(d_brin, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BRIN]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
            }
            return 0;
        }

        /// <summary>
        ///     Invoke <c>visitor</c> on 
        ///     all ATTRIBUTES of this object passing the AttributeId as a parameter.
        /// </summary>
        int IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
            // Visit order body, hosts, then the echoed request fields follows ids 0..8 and must
            // match ATTRIBUTE_INFO_ARRAY.
            visitor.visitAttribute(d_body, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BODY]);
            visitor.visitAttribute(d_hosts, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_HOSTS]);
            visitor.visitAttribute(d_product, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCT]);
            visitor.visitAttribute(d_applicationVersion, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APPLICATIONVERSION]);
            visitor.visitAttribute(d_translatedIpaddress, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TRANSLATEDIPADDRESS]);
            visitor.visitAttribute(d_serialnum, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERIALNUM]);
            visitor.visitAttribute(d_processingTime, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PROCESSINGTIME]);
            visitor.visitAttribute(d_timestamp, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TIMESTAMP]);
            visitor.visitAttribute(d_brin, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BRIN]);
            return 0;
        }

        /// <summary>
        /// Reference to a attribute manipulator which will manipulate this object
        /// to request to increment the item context for each contained CHOICE or SEQUENCE.  If attributeId
        /// is not the id of an attribute of this class a ArgumentOutOfRangeException will be thrown.
        /// </summary>
        int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_BODY:
                    d_body = manipulator.manipulateAttribute(d_body, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BODY]);
                    break;
                case ATTRIBUTE_ID_HOSTS:
                    // The result is not stored, so decoded hosts must be added to the existing
                    // d_hosts list; it must not be null at this point.
                    manipulator.manipulateAttribute(d_hosts, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_HOSTS]);
                    break;
                case ATTRIBUTE_ID_PRODUCT:
                    d_product = manipulator.manipulateAttribute(d_product, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCT]);
                    break;
                case ATTRIBUTE_ID_APPLICATIONVERSION:
                    d_applicationVersion = manipulator.manipulateAttribute(d_applicationVersion, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APPLICATIONVERSION]);
                    break;
                case ATTRIBUTE_ID_TRANSLATEDIPADDRESS:
                    d_translatedIpaddress = manipulator.manipulateAttribute(d_translatedIpaddress, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TRANSLATEDIPADDRESS]);
                    break;
                case ATTRIBUTE_ID_SERIALNUM:
                    d_serialnum = manipulator.manipulateAttribute(d_serialnum, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERIALNUM]);
                    break;
                case ATTRIBUTE_ID_PROCESSINGTIME:
                    d_processingTime = manipulator.manipulateAttribute(d_processingTime, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PROCESSINGTIME]);
                    break;
                case ATTRIBUTE_ID_TIMESTAMP:
                    d_timestamp = manipulator.manipulateAttribute(d_timestamp, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TIMESTAMP]);
                    break;
                case ATTRIBUTE_ID_BRIN:
                    d_brin = manipulator.manipulateAttribute(d_brin, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BRIN]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Reference to an attribute manipulator which will manipulate this object
        /// to request to increment the item context for any contained CHOICE or SEQUENCE for all ATTRIBUTES
        /// of this object.
        /// </summary>
        int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator)
        {
            d_body = manipulator.manipulateAttribute(d_body, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BODY]);
            // The host list is filled in place while every other field takes the returned value.
            manipulator.manipulateAttribute(d_hosts, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_HOSTS]);
            d_product = manipulator.manipulateAttribute(d_product, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCT]);
            d_applicationVersion = manipulator.manipulateAttribute(d_applicationVersion, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APPLICATIONVERSION]);
            d_translatedIpaddress = manipulator.manipulateAttribute(d_translatedIpaddress, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TRANSLATEDIPADDRESS]);
            d_serialnum = manipulator.manipulateAttribute(d_serialnum, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERIALNUM]);
            d_processingTime = manipulator.manipulateAttribute(d_processingTime, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PROCESSINGTIME]);
            d_timestamp = manipulator.manipulateAttribute(d_timestamp, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TIMESTAMP]);
            d_brin = manipulator.manipulateAttribute(d_brin, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BRIN]);
            return 0;
        }

        public override string ToString()
        {
            StringBuilder stringRep = new StringBuilder();
            stringRep.Append("TestConfigResponse = {");
            stringRep.Append("body: " + d_body + ", ");
            
            // A null host list prints as "[]" instead of throwing.
            var str = d_hosts == null ? string.Empty : string.Join(", ", d_hosts);
            stringRep.Append("hosts: [" + str + "], ");
            
            stringRep.Append("product: " + d_product + ", ");
            stringRep.Append("applicationVersion: " + d_applicationVersion + ", ");
            stringRep.Append("translatedIpaddress: " + d_translatedIpaddress + ", ");
            stringRep.Append(string.Format("serialnum: {0}, ", d_serialnum));
            stringRep.Append(string.Format("processingTime: {0}, ", d_processingTime));
            stringRep.Append(string.Format("timestamp: {0}, ", d_timestamp));
            stringRep.Append(string.Format("brin: {0}", d_brin));
            stringRep.Append("}");
            return stringRep.ToString();
        }

        /// <summary>
        /// Set all attributes of this Object to their default value.
        /// </summary>
        private void Init()
        {
            d_body = string.Empty;
            // A new list on each Init keeps Reset from handing the old elements to the next
            // message.
            d_hosts = new List<Hostinfo>();
            d_product = string.Empty;
            d_applicationVersion = string.Empty;
            d_translatedIpaddress = string.Empty;
            d_serialnum = 0;
            d_processingTime = 0;
            d_timestamp = 0;
            d_brin = 0;
        }

        #endregion

        #region Data members

        private string d_body;
        private List<Hostinfo> d_hosts;
        private string d_product;
        private string d_applicationVersion;
        private string d_translatedIpaddress;
        private int d_serialnum;
        private int d_processingTime;
        private long d_timestamp;
        private int d_brin;

        #endregion

        #region Constants

        /// <summary>
        /// Must equal the 9 entries of ATTRIBUTE_INFO_ARRAY, ids 0..8.
        /// </summary>
        public const int NUM_ATTRIBUTES = 9;

        /// <summary>
        /// The field order here differs from TestConfigRequest, so an id such as 2 means product
        /// here but translatedIpaddress in the request.
        /// </summary>
        private const int ATTRIBUTE_ID_BODY = 0;
        private const int ATTRIBUTE_ID_HOSTS = 1;
        private const int ATTRIBUTE_ID_PRODUCT = 2;
        private const int ATTRIBUTE_ID_APPLICATIONVERSION = 3;
        private const int ATTRIBUTE_ID_TRANSLATEDIPADDRESS = 4;
        private const int ATTRIBUTE_ID_SERIALNUM = 5;
        private const int ATTRIBUTE_ID_PROCESSINGTIME = 6;
        private const int ATTRIBUTE_ID_TIMESTAMP = 7;
        private const int ATTRIBUTE_ID_BRIN = 8;

        private const int ATTRIBUTE_INDEX_BODY = 0;

        private const int ATTRIBUTE_INDEX_HOSTS = 1;
        private const int ATTRIBUTE_INDEX_PRODUCT = 2;
        private const int ATTRIBUTE_INDEX_APPLICATIONVERSION = 3;
        private const int ATTRIBUTE_INDEX_TRANSLATEDIPADDRESS = 4;
        private const int ATTRIBUTE_INDEX_SERIALNUM = 5;
        private const int ATTRIBUTE_INDEX_PROCESSINGTIME = 6;
        private const int ATTRIBUTE_INDEX_TIMESTAMP = 7;
        private const int ATTRIBUTE_INDEX_BRIN = 8;

        /// <summary>
        /// The hosts entry holds a Hostinfo prototype and SEQUENCE type so each list element can be
        /// created while decoding.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
                new AttributeInfo(
                        ATTRIBUTE_ID_BODY,
                        4,
                        "body",
                        false) // not optional
                ,
                new AttributeInfo(
                        ATTRIBUTE_ID_HOSTS,
                        0,
                        "hosts",
                        false, // not optional
                        new Hostinfo(),
                        Schema.Datatype.SEQUENCE)
                ,
                new AttributeInfo(
                        ATTRIBUTE_ID_PRODUCT,
                        4,
                        "product",
                        false) // not optional
                ,
                new AttributeInfo(
                        ATTRIBUTE_ID_APPLICATIONVERSION,
                        4,
                        "applicationVersion",
                        false) // not optional
                ,
                new AttributeInfo(
                        ATTRIBUTE_ID_TRANSLATEDIPADDRESS,
                        4,
                        "translatedIpaddress",
                        false) // not optional
                ,
                new AttributeInfo(
                        ATTRIBUTE_ID_SERIALNUM,
                        1,
                        "serialnum",
                        false) // not optional
                ,
                new AttributeInfo(
                        ATTRIBUTE_ID_PROCESSINGTIME,
                        1,
                        "processingTime",
                        false) // not optional
                ,
                new AttributeInfo(
                        ATTRIBUTE_ID_TIMESTAMP,
                        1,
                        "timestamp",
                        false) // not optional
                ,
                new AttributeInfo(
                        ATTRIBUTE_ID_BRIN,
                        1,
                        "brin",
                        false) // not optional
        };

        #endregion
    }

#endregion

}
