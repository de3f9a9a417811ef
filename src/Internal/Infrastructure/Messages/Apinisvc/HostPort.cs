/*
 * Pairs a host string with a 16-bit port and exposes both to the Codec.Encodable framework as a
 * two-attribute IEncodableSequence. Attribute ID 0 is the host and ID 1 is the port, and each ID
 * is also the index of its descriptor in ATTRIBUTE_INFO_ARRAY. Visitors receive the current
 * values, while manipulators return new ones, which are cast to string or short and stored back.
 * Init, used by both the constructor and Reset, sets host to an empty string and port to 0.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using System;
using System.Linq;
using System.Text;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apinisvc
{
    internal sealed class HostPort : Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.IEncodableSequence
    {
        #region Public ATTRIBUTES

        /// <summary>
        /// Must stay equal to the number of descriptors and to the cases in each switch; no code
        /// checks this.
        /// </summary>
        public const int NUM_ATTRIBUTES = 2;
        /// <summary>
        /// Ordered by attribute ID, so LookupAttributeInfo(1) returns the port entry. Reordering
        /// entries would require renumbering the ID constants to match.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
        {
            new AttributeInfo(ATTRIBUTE_ID_HOST,
                              4 /* id */,
                              "host",
                              false),
            new AttributeInfo(ATTRIBUTE_ID_PORT,
                              1 /* id */,
                              "port",
                              true)
        };

        #endregion

        #region Public CONSTANTS

        // Attribute IDs
        private const int ATTRIBUTE_ID_HOST = 0;
        private const int ATTRIBUTE_ID_PORT = 1;

        #endregion

        // Attribute indices
        private const int ATTRIBUTE_INDEX_HOST = 0;
        private const int ATTRIBUTE_INDEX_PORT = 1;
        private String d_host;
        /// <summary>
        /// A 16-bit signed value, so the storable range is -32768 to 32767.
        /// </summary>
        private Int16 d_port;

        public HostPort()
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
            // Returns a new instance with default values; nothing is copied from this one.
            return new HostPort();
        }

        /// <summary>
        /// Resets fields to their defaults.
        /// </summary>
        void IEncodable.Reset()
        {
            Init();
        }

        #endregion

        #region Public GETTERS

        /// <summary>
        /// Returns the stored reference. This is an empty string after Init unless it has been
        /// replaced, and may be null if null was set.
        /// </summary>
        public String host()
        {
            return d_host;
        }
        
        public Int16 port()
        {
            return d_port;
        }
        
        #endregion

        #region Public SETTERS

        public void SetHost(String host)
        {
            d_host = host;
        }

        /// <summary>
        /// No range check, so any short value, negative ones included, is stored.
        /// </summary>
        public void SetPort(short port)
        {
            d_port = port;
        }
        #endregion

        #region Attribute Information Accessor and Mutators

        /// <summary>
        /// Lookup Attribute Information by attribute id
        /// </summary>
        AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            // ID 0 returns the host descriptor and ID 1 the port descriptor; any other value
            // throws ArgumentOutOfRangeException.
            switch (attributeId)
            {
                case ATTRIBUTE_ID_HOST: return ATTRIBUTE_INFO_ARRAY[0];
                case ATTRIBUTE_ID_PORT: return ATTRIBUTE_INFO_ARRAY[1];
                default: throw new ArgumentOutOfRangeException(
                       "Unknown attributeId:" + attributeId);
            }
        }

        /// <summary>
        /// Accept AttributeVisitor 
        /// </summary>
        int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_HOST:
                    {
                        visitor.visitAttribute(d_host,
                            ATTRIBUTE_INFO_ARRAY[0]);
                    } break;
                case ATTRIBUTE_ID_PORT:
                    {
                        visitor.visitAttribute(d_port,
                            ATTRIBUTE_INFO_ARRAY[1]);
                    } break;
                default: throw new ArgumentOutOfRangeException(
                       "Unknown attributeId:" + attributeId);
            }
            // Always 0 for a known ID; errors show up only as exceptions.
            return 0;
        }

        /// <summary>
        /// Accept AttributeVisitor 
        /// </summary>
        int IEncodableSequence.AccessAttributes(
            AttributeVisitor visitor)
        {
            // Host is visited before port, following ID order.
            visitor.visitAttribute(d_host,
                ATTRIBUTE_INFO_ARRAY[0]);
            visitor.visitAttribute(d_port,
                ATTRIBUTE_INFO_ARRAY[1]);
            return 0;
        }

        /// <summary>
        /// Accept AttributeManipulator.
        /// </summary>
        int IEncodableSequence.ManipulateAttribute(
            AttributeManipulator manipulator,
            int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_HOST:
                    {
                        d_host =
                            (string)manipulator.manipulateAttribute(
                                d_host,
                                ATTRIBUTE_INFO_ARRAY[0]);
                    } break;
                case ATTRIBUTE_ID_PORT:
                    {
                        // The returned value is cast to short before it is stored. If that cast
                        // fails at run time, the exception occurs before the assignment, so d_port
                        // keeps its old value.
                        d_port =
                            (short)manipulator.manipulateAttribute(
                                d_port,
                                ATTRIBUTE_INFO_ARRAY[1]);
                    } break;
                default: throw new ArgumentOutOfRangeException(
                       "Unknown attributeId:" + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Accept AttributeManipulator
        /// </summary>
        int IEncodableSequence.ManipulateAttributes(
            AttributeManipulator manipulator)
        {
            // Host is updated first. If the port manipulation then throws, the new host is kept
            // and the old port remains.
            d_host =
                (string)manipulator.manipulateAttribute(
                    d_host,
                    ATTRIBUTE_INFO_ARRAY[0]);
            d_port =
                (short)manipulator.manipulateAttribute(
                    d_port,
                    ATTRIBUTE_INFO_ARRAY[1]);
            return 0;
        }

        #endregion

        /// <summary>
        /// Prints this instance to a new string.
        /// </summary>
        /// <returns>A string representation of this instance.</returns>
        public override String ToString()
        {
            // Produces text such as "HostPort = {host: a, port: 80}". The port goes through
            // string.Format, and a null host prints as nothing.
            StringBuilder output = new StringBuilder();
            output.Append("HostPort = {");
            output.Append("host: " + d_host + ", ");
            output.Append(string.Format("port: {0}", d_port));
            output.Append("}");

            return output.ToString();
        }

        private void Init()
        {
            // The same state a newly constructed instance has.
            d_host = string.Empty;
            d_port = 0;
        }
    }
}
