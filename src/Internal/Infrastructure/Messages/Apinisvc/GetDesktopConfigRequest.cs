/*
 * Holds a request made of eight fields: three strings, four integers and a list of HostPort
 * entries. It exposes them to the codec as an encodable sequence. Each field has an attribute ID
 * from 0 to 7 and a matching entry in ATTRIBUTE_INFO_ARRAY. The switch-based methods turn an ID
 * into that entry and pass the field with it to a visitor or manipulator, throwing
 * ArgumentOutOfRangeException for any other ID, while the bulk methods walk all eight fields in
 * table order. The list field is handled differently from the rest: manipulation works on the
 * existing list object instead of assigning a returned value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apinisvc
{
    internal sealed class GetDesktopConfigRequest : IEncodableSequence
    {
        #region Static Fields
        /// <summary>
        /// Entries are listed in ID order 0 to 7, so each ATTRIBUTE_INDEX constant equals its ID.
        /// Inserting a field in the middle shifts every later index, and the constants,
        /// NUM_ATTRIBUTES and every switch must follow.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = 
        {
            new AttributeInfo
            (
                ATTRIBUTE_ID_PRODUCT,
                4,
                "product",
                false
            ),
            new AttributeInfo
            (
                ATTRIBUTE_ID_APPLICATIONVERSION,
                4,
                "applicationVersion",
                false
            ),
            new AttributeInfo
            (
                ATTRIBUTE_ID_TRANSLATEDIPADDRESS,
                4,
                "translatedIpaddress",
                false
            ),
            new AttributeInfo
            (
                ATTRIBUTE_ID_SERIALNUM,
                1,
                "serialnum",
                false
            ),
            new AttributeInfo
            (
                ATTRIBUTE_ID_NODEID,
                1,
                "nodeid",
                false
            ),
            new AttributeInfo
            (
                ATTRIBUTE_ID_SOCKS5SERVERS,
                0,
                "socks5servers",
                false,
                new HostPort(),
                Schema.Datatype.SEQUENCE
            ),
            new AttributeInfo
            (
                ATTRIBUTE_ID_DMZ,
                1,
                "dmz",
                false
            ),
            new AttributeInfo
            (
                ATTRIBUTE_ID_BRIN,
                1,
                "brin",
                false
            ),
        };
        /// <summary>
        /// Must equal the array length, 8; it is not computed from the array.
        /// </summary>
        public const int NUM_ATTRIBUTES = 8;

        private const int ATTRIBUTE_ID_PRODUCT = 0;
        private const int ATTRIBUTE_ID_APPLICATIONVERSION = 1;
        private const int ATTRIBUTE_ID_TRANSLATEDIPADDRESS = 2;
        private const int ATTRIBUTE_ID_SERIALNUM = 3;
        private const int ATTRIBUTE_ID_NODEID = 4;
        /// <summary>
        /// The list field is the only one whose descriptor uses the six-argument constructor. It is
        /// given a HostPort instance, which is the list's element type, and
        /// Schema.Datatype.SEQUENCE.
        /// </summary>
        private const int ATTRIBUTE_ID_SOCKS5SERVERS = 5;
        private const int ATTRIBUTE_ID_DMZ = 6;
        private const int ATTRIBUTE_ID_BRIN = 7;

        /// <summary>
        /// The switches go from ID through these indices, so if the array is reordered only these
        /// constants need updating, not the IDs.
        /// </summary>
        private const int ATTRIBUTE_INDEX_PRODUCT = 0;
        private const int ATTRIBUTE_INDEX_APPLICATIONVERSION = 1;
        private const int ATTRIBUTE_INDEX_TRANSLATEDIPADDRESS = 2;
        private const int ATTRIBUTE_INDEX_SERIALNUM = 3;
        private const int ATTRIBUTE_INDEX_NODEID = 4;
        private const int ATTRIBUTE_INDEX_SOCKS5SERVERS = 5;
        private const int ATTRIBUTE_INDEX_DMZ = 6;
        private const int ATTRIBUTE_INDEX_BRIN = 7;

        #endregion // Static Fields

        #region Constructors
        public GetDesktopConfigRequest()
        {
            Init();
        }
        #endregion // Constructors

        #region IEncodable Interface methods
        /// <summary>
        /// Returns a blank request with a newly allocated, empty socks5servers list, not a copy of
        /// this one.
        /// </summary>
        object IEncodable.CreateNewInstance()
        {
            return new GetDesktopConfigRequest();
        }
        void IEncodable.Reset()
        {
            Init();
        }
        #endregion

        #region Methods
        public String product()
        {
            return d_product;
        }

        /// <summary>
        /// Null is stored as given; Init's empty string is only the starting value, and the same
        /// holds for the other string setters.
        /// </summary>
        public void SetProduct(String product)
        {
            d_product = product;
        }

        public String applicationVersion()
        {
            return d_applicationVersion;
        }

        public void SetApplicationVersion(String applicationVersion)
        {
            d_applicationVersion = applicationVersion;
        }

        public String translatedIpaddress()
        {
            return d_translatedIpaddress;
        }

        public void SetTranslatedIpaddress(String translatedIpaddress)
        {
            d_translatedIpaddress = translatedIpaddress;
        }

        public int serialnum()
        {
            return d_serialnum;
        }

        /// <summary>
        /// A plain int with default 0; unlike a nullable field, there is no unset state distinct
        /// from 0.
        /// </summary>
        public void SetSerialnum(int serialnum)
        {
            d_serialnum = serialnum;
        }

        public int nodeid()
        {
            return d_nodeid;
        }

        public void SetNodeid(int nodeid)
        {
            d_nodeid = nodeid;
        }

        /// <summary>
        /// Returns the stored list itself, so adding to it through this getter changes the request
        /// directly.
        /// </summary>
        public System.Collections.Generic.List<HostPort> socks5servers()
        {
            return d_socks5servers;
        }

        /// <summary>
        /// Keeps the caller's list object, so later changes the caller makes to that list show up
        /// in this request; null is accepted and stored.
        /// </summary>
        public void SetSocks5servers(System.Collections.Generic.List<HostPort> socks5servers)
        {
            d_socks5servers = socks5servers;
        }

        public int dmz()
        {
            return d_dmz;
        }

        public void SetDmz(int dmz)
        {
            d_dmz = dmz;
        }

        public int brin()
        {
            return d_brin;
        }

        public void SetBrin(int brin)
        {
            d_brin = brin;
        }
        #endregion // Methods

        #region IEncodableSequence Interface methods
        /// <summary>
        /// Each ID from 0 to 7 returns its own descriptor; IDs outside that range throw instead of
        /// returning null.
        /// </summary>
        AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_PRODUCT:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCT];
                    }
                case ATTRIBUTE_ID_APPLICATIONVERSION:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APPLICATIONVERSION];
                    }
                case ATTRIBUTE_ID_TRANSLATEDIPADDRESS:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TRANSLATEDIPADDRESS];
                    }
                case ATTRIBUTE_ID_SERIALNUM:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERIALNUM];
                    }
                case ATTRIBUTE_ID_NODEID:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NODEID];
                    }
                case ATTRIBUTE_ID_SOCKS5SERVERS:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOCKS5SERVERS];
                    }
                case ATTRIBUTE_ID_DMZ:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DMZ];
                    }
                case ATTRIBUTE_ID_BRIN:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BRIN];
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
                case ATTRIBUTE_ID_PRODUCT:
                    {
                        // Each case hands the visitor the field's current value; visiting changes
                        // nothing in this object.
                        visitor.visitAttribute(d_product,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCT]);
                        break;
                    }
                case ATTRIBUTE_ID_APPLICATIONVERSION:
                    {
                        visitor.visitAttribute(d_applicationVersion,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APPLICATIONVERSION]);
                        break;
                    }
                case ATTRIBUTE_ID_TRANSLATEDIPADDRESS:
                    {
                        visitor.visitAttribute(d_translatedIpaddress,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TRANSLATEDIPADDRESS]);
                        break;
                    }
                case ATTRIBUTE_ID_SERIALNUM:
                    {
                        visitor.visitAttribute(d_serialnum,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERIALNUM]);
                        break;
                    }
                case ATTRIBUTE_ID_NODEID:
                    {
                        visitor.visitAttribute(d_nodeid,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NODEID]);
                        break;
                    }
                case ATTRIBUTE_ID_SOCKS5SERVERS:
                    {
                        // The list is handed over as one value with its SEQUENCE descriptor; this
                        // method does not iterate the HostPort entries itself.
                        visitor.visitAttribute(d_socks5servers,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOCKS5SERVERS]);
                        break;
                    }
                case ATTRIBUTE_ID_DMZ:
                    {
                        visitor.visitAttribute(d_dmz,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DMZ]);
                        break;
                    }
                case ATTRIBUTE_ID_BRIN:
                    {
                        visitor.visitAttribute(d_brin,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BRIN]);
                        break;
                    }
                default:
                    {
                        // An unknown ID throws before any visitor call, so the visitor sees
                        // nothing for it.
                        throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
                    }
            }

            // Returns 0 whenever the ID is known; no other status is produced here.
            return 0;
        }

        /// <summary>
        /// Visits the eight fields in ID order 0 to 7, the same order ManipulateAttributes uses.
        /// </summary>
        int IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_product,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCT]);
            visitor.visitAttribute(d_applicationVersion,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APPLICATIONVERSION]);
            visitor.visitAttribute(d_translatedIpaddress,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TRANSLATEDIPADDRESS]);
            visitor.visitAttribute(d_serialnum,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERIALNUM]);
            visitor.visitAttribute(d_nodeid,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NODEID]);
            visitor.visitAttribute(d_socks5servers,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOCKS5SERVERS]);
            visitor.visitAttribute(d_dmz,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DMZ]);
            visitor.visitAttribute(d_brin,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BRIN]);

            return 0;
        }

        int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_PRODUCT:
                    {
                        // Strings are immutable, so a new product value can only arrive through
                        // this assignment.
                        d_product = manipulator.manipulateAttribute(d_product,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCT]);
                        break;
                    }
                case ATTRIBUTE_ID_APPLICATIONVERSION:
                    {
                        d_applicationVersion = manipulator.manipulateAttribute(d_applicationVersion,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APPLICATIONVERSION]);
                        break;
                    }
                case ATTRIBUTE_ID_TRANSLATEDIPADDRESS:
                    {
                        d_translatedIpaddress = manipulator.manipulateAttribute(d_translatedIpaddress,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TRANSLATEDIPADDRESS]);
                        break;
                    }
                case ATTRIBUTE_ID_SERIALNUM:
                    {
                        // Ints are value types, so only assigning the manipulator's result changes
                        // d_serialnum; the same holds for nodeid, dmz and brin.
                        d_serialnum = manipulator.manipulateAttribute(d_serialnum,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERIALNUM]);
                        break;
                    }
                case ATTRIBUTE_ID_NODEID:
                    {
                        d_nodeid = manipulator.manipulateAttribute(d_nodeid,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NODEID]);
                        break;
                    }
                case ATTRIBUTE_ID_SOCKS5SERVERS:
                    {
                        // The return value is not stored, so the field keeps the same list object.
                        // The manipulator's effect reaches this request only through changes made
                        // to that list in place.
                        manipulator.manipulateAttribute(d_socks5servers, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOCKS5SERVERS]);
                        break;
                    }
                case ATTRIBUTE_ID_DMZ:
                    {
                        d_dmz = manipulator.manipulateAttribute(d_dmz,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DMZ]);
                        break;
                    }
                case ATTRIBUTE_ID_BRIN:
                    {
                        d_brin = manipulator.manipulateAttribute(d_brin,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BRIN]);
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
            // String and int fields take the manipulator's returned value, in the same ID order as
            // AccessAttributes.
            d_product = manipulator.manipulateAttribute(d_product,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCT]);
            d_applicationVersion = manipulator.manipulateAttribute(d_applicationVersion,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APPLICATIONVERSION]);
            d_translatedIpaddress = manipulator.manipulateAttribute(d_translatedIpaddress,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TRANSLATEDIPADDRESS]);
            d_serialnum = manipulator.manipulateAttribute(d_serialnum,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERIALNUM]);
            d_nodeid = manipulator.manipulateAttribute(d_nodeid,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NODEID]);
            // As in ManipulateAttribute, the list keeps its identity; only changes made to the
            // existing list, which Init creates empty, remain visible here.
            manipulator.manipulateAttribute(d_socks5servers, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOCKS5SERVERS]);
            d_dmz = manipulator.manipulateAttribute(d_dmz,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DMZ]);
            d_brin = manipulator.manipulateAttribute(d_brin,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BRIN]);

            return 0;
        }

        public override string ToString()
        {
            // For a fresh instance the result is "GetDesktopConfigRequest = {product: ,
            // applicationVersion: , translatedIpaddress: , serialnum: 0, nodeid: 0, socks5servers:
            // [], dmz: 0, brin: 0}".
            StringBuilder sb = new StringBuilder();
            sb.Append("GetDesktopConfigRequest = {");
            sb.Append("product: ").Append(d_product).Append(", ");
            sb.Append("applicationVersion: ").Append(d_applicationVersion).Append(", ");
            sb.Append("translatedIpaddress: ").Append(d_translatedIpaddress).Append(", ");
            // Integers go through AppendFormat, while strings go through Append, where null adds
            // nothing.
            sb.AppendFormat("serialnum: {0}, ", d_serialnum);
            sb.AppendFormat("nodeid: {0}, ", d_nodeid);
            // A null list prints as empty brackets. Otherwise each HostPort is rendered by its own
            // ToString and the entries are joined by commas, so two entries a and b give
            // "socks5servers: [a, b], ".
            string socks5servers = d_socks5servers != null ? string.Join(", ", d_socks5servers) : String.Empty;
            sb.Append("socks5servers: [" + socks5servers + "], ");
            sb.AppendFormat("dmz: {0}, ", d_dmz);
            // The last field has no trailing comma before the closing brace.
            sb.AppendFormat("brin: {0}", d_brin);
            sb.Append("}");
            return sb.ToString();
        }
        #endregion  // IEncodableSequence Interface methods

        #region Private Fields
        private string d_product;
        private string d_applicationVersion;
        private string d_translatedIpaddress;
        private int d_serialnum;
        private int d_nodeid;
        /// <summary>
        /// The only reference-typed collection field. Init gives it a fresh list, while
        /// SetSocks5servers may replace it with any list or with null.
        /// </summary>
        private List<HostPort> d_socks5servers;
        private int d_dmz;
        private int d_brin;
        #endregion // Private Fields

        #region Private methods
        void Init()
        {
            d_product = string.Empty;
            d_applicationVersion = string.Empty;
            d_translatedIpaddress = string.Empty;
            d_serialnum = 0;
            d_nodeid = 0;
            // Init creates a new list each time, so Reset drops the old list object instead of
            // clearing it, and anyone still holding the old list keeps its contents.
            d_socks5servers = new System.Collections.Generic.List<HostPort>();
            d_dmz = 0;
            d_brin = 0;
        }
        #endregion // Private methods
    }
}
