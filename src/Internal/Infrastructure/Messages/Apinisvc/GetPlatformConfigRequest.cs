/*
 * Holds six string fields for a platform-configuration request and exposes them to the
 * Codec.Encodable framework through IEncodableSequence. Each field has one AttributeInfo entry in
 * ATTRIBUTE_INFO_ARRAY, and that entry's position equals the field's attribute ID. Every dispatch
 * method uses this to map an ID to a position. Visitors read the fields without changing them,
 * while manipulators return a value that is written back into the field. The constructor and Reset
 * both go through Init, so every field starts as an empty string rather than null.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using System;
using System.Linq;
using System.Text;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apinisvc
{
    internal sealed class GetPlatformConfigRequest : Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.IEncodableSequence
    {
        #region Public ATTRIBUTES

        /// <summary>
        /// Must equal the length of ATTRIBUTE_INFO_ARRAY and the number of cases in each switch
        /// below, and no code checks this. Adding an attribute means updating the count, the array,
        /// the ID constants, every switch, both bulk methods, ToString and Init together.
        /// </summary>
        public const int NUM_ATTRIBUTES = 6;
        /// <summary>
        /// Static, so one array is shared by all instances. Entry n describes the attribute whose
        /// ID is n, which is why LookupAttributeInfo can return ATTRIBUTE_INFO_ARRAY[0] for
        /// ATTRIBUTE_ID_TASKNAME. Reordering entries without renumbering the IDs would pair fields
        /// with the wrong descriptor. The ID constants can be used here although they are declared
        /// later, because they are compile-time constants.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
        {
            new AttributeInfo(ATTRIBUTE_ID_TASKNAME,
                              4 /* id */,
                              "taskname",
                              false),
            new AttributeInfo(ATTRIBUTE_ID_HOSTINFO,
                              4 /* id */,
                              "hostinfo",
                              false),
            new AttributeInfo(ATTRIBUTE_ID_PLATFVER,
                              4 /* id */,
                              "platfver",
                              false),
            new AttributeInfo(ATTRIBUTE_ID_HOSTNAME,
                              4 /* id */,
                              "hostname",
                              false),
            new AttributeInfo(ATTRIBUTE_ID_OSLABEL,
                              4 /* id */,
                              "osLabel",
                              false),
            new AttributeInfo(ATTRIBUTE_ID_CLIENTCONFIG,
                              4 /* id */,
                              "clientconfig",
                              false)
        };

        #endregion

        #region Public CONSTANTS

        // Attribute IDs
        private const int ATTRIBUTE_ID_TASKNAME = 0;
        /// <summary>
        /// With TASKNAME above, the IDs run from 0 to 5 without gaps, matching the array positions.
        /// An ID outside this range makes every switch below throw ArgumentOutOfRangeException.
        /// </summary>
        private const int ATTRIBUTE_ID_HOSTINFO = 1;
        private const int ATTRIBUTE_ID_PLATFVER = 2;
        private const int ATTRIBUTE_ID_HOSTNAME = 3;
        private const int ATTRIBUTE_ID_OSLABEL = 4;
        private const int ATTRIBUTE_ID_CLIENTCONFIG = 5;

        #endregion

        // Attribute indices
        private const int ATTRIBUTE_INDEX_TASKNAME = 0;
        private const int ATTRIBUTE_INDEX_HOSTINFO = 1;
        private const int ATTRIBUTE_INDEX_PLATFVER = 2;
        private const int ATTRIBUTE_INDEX_HOSTNAME = 3;
        private const int ATTRIBUTE_INDEX_OSLABEL = 4;
        private const int ATTRIBUTE_INDEX_CLIENTCONFIG = 5;
        /// <summary>
        /// Init sets these backing fields to string.Empty, but the setters and manipulators can
        /// store any value in them, including null.
        /// </summary>
        private String d_taskname;
        private String d_hostinfo;
        private String d_platfver;
        private String d_hostname;
        private String d_osLabel;
        private String d_clientconfig;

        /// <summary>
        /// Builds an instance whose fields are all empty strings, the same state that Reset
        /// restores.
        /// </summary>
        public GetPlatformConfigRequest()
        {
            Init();
        }

        #region IEncodable Members

        /// <summary>
        /// Creates a new encodable instance.
        /// </summary>
        /// <returns>The new instance.</returns>
        Object IEncodable.CreateNewInstance()
        {
            // Returns a separate instance with default values; no field values are copied from
            // this one.
            return new GetPlatformConfigRequest();
        }

        /// <summary>
        /// Resets fields to their defaults.
        /// </summary>
        void IEncodable.Reset()
        {
            // Calls the same Init as the constructor, so after Reset these fields match those of a
            // newly built instance.
            Init();
        }

        #endregion

        #region Public GETTERS

        /// <summary>
        /// Getters return the stored reference as-is: an empty string after construction or Reset,
        /// otherwise whatever a setter or manipulator last stored, which may be null.
        /// </summary>
        public String taskname()
        {
            return d_taskname;
        }
        
        public String hostinfo()
        {
            return d_hostinfo;
        }
        
        public String platfver()
        {
            return d_platfver;
        }
        
        public String hostname()
        {
            return d_hostname;
        }
        
        public String osLabel()
        {
            return d_osLabel;
        }
        
        public String clientconfig()
        {
            return d_clientconfig;
        }
        
        #endregion

        #region Public SETTERS

        /// <summary>
        /// Setters store the argument with no check. Null and empty strings are both accepted,
        /// passed on to visitors, and printed by ToString as nothing.
        /// </summary>
        public void SetTaskname(String taskname)
        {
            d_taskname = taskname;
        }
        
        public void SetHostinfo(String hostinfo)
        {
            d_hostinfo = hostinfo;
        }
        
        public void SetPlatfver(String platfver)
        {
            d_platfver = platfver;
        }
        
        public void SetHostname(String hostname)
        {
            d_hostname = hostname;
        }
        
        public void SetOsLabel(String osLabel)
        {
            d_osLabel = osLabel;
        }
        
        public void SetClientconfig(String clientconfig)
        {
            d_clientconfig = clientconfig;
        }
        #endregion

        #region Attribute Information Accessor and Mutators

        /// <summary>
        /// Lookup Attribute Information by attribute id
        /// </summary>
        AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            // Maps an attribute ID to its descriptor by position. For example, ID 3
            // (ATTRIBUTE_ID_HOSTNAME) returns ATTRIBUTE_INFO_ARRAY[3], the "hostname" entry. Any
            // other ID, such as 6 or -1, throws ArgumentOutOfRangeException.
            switch (attributeId)
            {
                case ATTRIBUTE_ID_TASKNAME: return ATTRIBUTE_INFO_ARRAY[0];
                case ATTRIBUTE_ID_HOSTINFO: return ATTRIBUTE_INFO_ARRAY[1];
                case ATTRIBUTE_ID_PLATFVER: return ATTRIBUTE_INFO_ARRAY[2];
                case ATTRIBUTE_ID_HOSTNAME: return ATTRIBUTE_INFO_ARRAY[3];
                case ATTRIBUTE_ID_OSLABEL: return ATTRIBUTE_INFO_ARRAY[4];
                case ATTRIBUTE_ID_CLIENTCONFIG: return ATTRIBUTE_INFO_ARRAY[5];
                default: throw new ArgumentOutOfRangeException(
                       "Unknown attributeId:" + attributeId);
            }
        }

        /// <summary>
        /// Accept AttributeVisitor 
        /// </summary>
        int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            // Hands exactly one field and its descriptor to the visitor; the field is not changed
            // here. An unknown ID throws before any visitor call is made.
            switch (attributeId)
            {
                case ATTRIBUTE_ID_TASKNAME:
                    {
                        visitor.visitAttribute(d_taskname,
                            ATTRIBUTE_INFO_ARRAY[0]);
                    } break;
                case ATTRIBUTE_ID_HOSTINFO:
                    {
                        visitor.visitAttribute(d_hostinfo,
                            ATTRIBUTE_INFO_ARRAY[1]);
                    } break;
                case ATTRIBUTE_ID_PLATFVER:
                    {
                        visitor.visitAttribute(d_platfver,
                            ATTRIBUTE_INFO_ARRAY[2]);
                    } break;
                case ATTRIBUTE_ID_HOSTNAME:
                    {
                        visitor.visitAttribute(d_hostname,
                            ATTRIBUTE_INFO_ARRAY[3]);
                    } break;
                case ATTRIBUTE_ID_OSLABEL:
                    {
                        visitor.visitAttribute(d_osLabel,
                            ATTRIBUTE_INFO_ARRAY[4]);
                    } break;
                case ATTRIBUTE_ID_CLIENTCONFIG:
                    {
                        visitor.visitAttribute(d_clientconfig,
                            ATTRIBUTE_INFO_ARRAY[5]);
                    } break;
                default: throw new ArgumentOutOfRangeException(
                       "Unknown attributeId:" + attributeId);
            }
            // Always 0 for a known ID; failures surface only as exceptions, either from the
            // default case or from the visitor.
            return 0;
        }

        /// <summary>
        /// Accept AttributeVisitor 
        /// </summary>
        int IEncodableSequence.AccessAttributes(
            AttributeVisitor visitor)
        {
            // Visits all six fields in ascending ID order, the same order as ATTRIBUTE_INFO_ARRAY.
            // A visitor that depends on order sees taskname first and clientconfig last.
            visitor.visitAttribute(d_taskname,
                ATTRIBUTE_INFO_ARRAY[0]);
            visitor.visitAttribute(d_hostinfo,
                ATTRIBUTE_INFO_ARRAY[1]);
            visitor.visitAttribute(d_platfver,
                ATTRIBUTE_INFO_ARRAY[2]);
            visitor.visitAttribute(d_hostname,
                ATTRIBUTE_INFO_ARRAY[3]);
            visitor.visitAttribute(d_osLabel,
                ATTRIBUTE_INFO_ARRAY[4]);
            visitor.visitAttribute(d_clientconfig,
                ATTRIBUTE_INFO_ARRAY[5]);
            return 0;
        }

        /// <summary>
        /// Accept AttributeManipulator.
        /// </summary>
        int IEncodableSequence.ManipulateAttribute(
            AttributeManipulator manipulator,
            int attributeId)
        {
            // Passes the current value and its descriptor to the manipulator and overwrites the
            // field with whatever comes back. A manipulator that returns its input unchanged
            // therefore leaves the field as it was. An unknown ID throws and no field is touched.
            switch (attributeId)
            {
                case ATTRIBUTE_ID_TASKNAME:
                    {
                        d_taskname =
                            manipulator.manipulateAttribute(
                                d_taskname,
                                ATTRIBUTE_INFO_ARRAY[0]);
                    } break;
                case ATTRIBUTE_ID_HOSTINFO:
                    {
                        d_hostinfo =
                            manipulator.manipulateAttribute(
                                d_hostinfo,
                                ATTRIBUTE_INFO_ARRAY[1]);
                    } break;
                case ATTRIBUTE_ID_PLATFVER:
                    {
                        d_platfver =
                            manipulator.manipulateAttribute(
                                d_platfver,
                                ATTRIBUTE_INFO_ARRAY[2]);
                    } break;
                case ATTRIBUTE_ID_HOSTNAME:
                    {
                        d_hostname =
                            manipulator.manipulateAttribute(
                                d_hostname,
                                ATTRIBUTE_INFO_ARRAY[3]);
                    } break;
                case ATTRIBUTE_ID_OSLABEL:
                    {
                        d_osLabel =
                            manipulator.manipulateAttribute(
                                d_osLabel,
                                ATTRIBUTE_INFO_ARRAY[4]);
                    } break;
                case ATTRIBUTE_ID_CLIENTCONFIG:
                    {
                        d_clientconfig =
                            manipulator.manipulateAttribute(
                                d_clientconfig,
                                ATTRIBUTE_INFO_ARRAY[5]);
                    } break;
                default: throw new ArgumentOutOfRangeException(
                       "Unknown attributeId:" + attributeId);
            }
            // Always 0 when the ID is known.
            return 0;
        }

        /// <summary>
        /// Accept AttributeManipulator
        /// </summary>
        int IEncodableSequence.ManipulateAttributes(
            AttributeManipulator manipulator)
        {
            // Updates the six fields one at a time in ID order. If a manipulator call throws, the
            // fields before it already hold new values and the rest keep their old ones, leaving
            // the instance partly updated.
            d_taskname =
                manipulator.manipulateAttribute(
                    d_taskname,
                    ATTRIBUTE_INFO_ARRAY[0]);
            d_hostinfo =
                manipulator.manipulateAttribute(
                    d_hostinfo,
                    ATTRIBUTE_INFO_ARRAY[1]);
            d_platfver =
                manipulator.manipulateAttribute(
                    d_platfver,
                    ATTRIBUTE_INFO_ARRAY[2]);
            d_hostname =
                manipulator.manipulateAttribute(
                    d_hostname,
                    ATTRIBUTE_INFO_ARRAY[3]);
            d_osLabel =
                manipulator.manipulateAttribute(
                    d_osLabel,
                    ATTRIBUTE_INFO_ARRAY[4]);
            d_clientconfig =
                manipulator.manipulateAttribute(
                    d_clientconfig,
                    ATTRIBUTE_INFO_ARRAY[5]);
            return 0;
        }

        #endregion

        /// <summary>
        /// Prints this instance to a new string.
        /// </summary>
        /// <returns>A string representation of this instance.</returns>
        public override String ToString()
        {
            // Builds a one-line dump such as "GetPlatformConfigRequest = {taskname: a, hostinfo:
            // b, ...}". A null field prints as nothing because string concatenation treats null as
            // empty, so a null taskname gives "taskname: , ".
            StringBuilder output = new StringBuilder();
            output.Append("GetPlatformConfigRequest = {");
            output.Append("taskname: " + d_taskname + ", ");
            output.Append("hostinfo: " + d_hostinfo + ", ");
            output.Append("platfver: " + d_platfver + ", ");
            output.Append("hostname: " + d_hostname + ", ");
            output.Append("osLabel: " + d_osLabel + ", ");
            // As the last attribute, clientconfig has no trailing ", " before the closing brace.
            output.Append("clientconfig: " + d_clientconfig);
            output.Append("}");

            return output.ToString();
        }

        private void Init()
        {
            // Empty strings rather than null, so getters and ToString see non-null values until
            // something else is stored.
            d_taskname = string.Empty;
            d_hostinfo = string.Empty;
            d_platfver = string.Empty;
            d_hostname = string.Empty;
            d_osLabel = string.Empty;
            d_clientconfig = string.Empty;
        }
    }
}
