/*
 * Holds six values for one host entry: three ints (type, conn, priority), two strings (name, host)
 * and a 16-bit port. It exposes them to the Codec.Encodable framework through IEncodableSequence.
 * Attribute IDs 0 to 5 follow that order and also serve as indices into ATTRIBUTE_INFO_ARRAY, so
 * every switch picks its descriptor by position. Visitors receive the current values, and
 * manipulators return replacements that are cast to the field's type and stored back. The
 * constructor and Reset both call Init, which zeroes the numbers and empties the strings.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using System;
using System.Linq;
using System.Text;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apinisvc
{
    internal sealed class Hostinfo : Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.IEncodableSequence
    {
        #region Public ATTRIBUTES

        /// <summary>
        /// Equal to the array length and to the number of cases in each switch. Adding an attribute
        /// means updating all of these, plus the bulk methods, ToString and Init.
        /// </summary>
        public const int NUM_ATTRIBUTES = 6;
        /// <summary>
        /// Entry n describes attribute ID n: 0 type, 1 conn, 2 priority, 3 name, 4 host, 5 port.
        /// LookupAttributeInfo and the dispatch switches rely on this, so entries cannot be
        /// reordered without renumbering the IDs.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
        {
            new AttributeInfo(ATTRIBUTE_ID_TYPE,
                              1 /* id */,
                              "type",
                              false),
            new AttributeInfo(ATTRIBUTE_ID_CONN,
                              1 /* id */,
                              "conn",
                              false),
            new AttributeInfo(ATTRIBUTE_ID_PRIORITY,
                              1 /* id */,
                              "priority",
                              false),
            new AttributeInfo(ATTRIBUTE_ID_NAME,
                              4 /* id */,
                              "name",
                              false),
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
        private const int ATTRIBUTE_ID_TYPE = 0;
        /// <summary>
        /// The IDs are contiguous from 0 (TYPE, above) to 5. Every switch rejects any value outside
        /// that range with ArgumentOutOfRangeException.
        /// </summary>
        private const int ATTRIBUTE_ID_CONN = 1;
        private const int ATTRIBUTE_ID_PRIORITY = 2;
        private const int ATTRIBUTE_ID_NAME = 3;
        private const int ATTRIBUTE_ID_HOST = 4;
        private const int ATTRIBUTE_ID_PORT = 5;

        #endregion

        // Attribute indices
        private const int ATTRIBUTE_INDEX_TYPE = 0;
        private const int ATTRIBUTE_INDEX_CONN = 1;
        private const int ATTRIBUTE_INDEX_PRIORITY = 2;
        private const int ATTRIBUTE_INDEX_NAME = 3;
        private const int ATTRIBUTE_INDEX_HOST = 4;
        private const int ATTRIBUTE_INDEX_PORT = 5;
        /// <summary>
        /// After Init, the numeric fields start at 0 and the strings at string.Empty. Setters and
        /// manipulators can overwrite them with any value of the field's type, and the strings with
        /// null.
        /// </summary>
        private Int32 d_type;
        private Int32 d_conn;
        private Int32 d_priority;
        private String d_name;
        private String d_host;
        /// <summary>
        /// A 16-bit signed value, so the port range is -32768 to 32767.
        /// </summary>
        private Int16 d_port;

        public Hostinfo()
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
            // Returns a new instance with default values; no values are copied from this one.
            return new Hostinfo();
        }

        /// <summary>
        /// Resets fields to their defaults.
        /// </summary>
        void IEncodable.Reset()
        {
            // Restores the values the constructor sets, so a reused instance carries none of these
            // fields over from earlier use.
            Init();
        }

        #endregion

        #region Public GETTERS

        /// <summary>
        /// Getters return the stored values directly; the string getters may return null if null
        /// was set.
        /// </summary>
        public Int32 type()
        {
            return d_type;
        }
        
        public Int32 conn()
        {
            return d_conn;
        }
        
        public Int32 priority()
        {
            return d_priority;
        }
        
        public String name()
        {
            return d_name;
        }
        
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

        /// <summary>
        /// Setters store their argument without validation. SetPort takes a short, so a caller
        /// holding an int must convert it first, and values above 32767 do not fit.
        /// </summary>
        public void SetType(int type)
        {
            d_type = type;
        }
        
        public void SetConn(int conn)
        {
            d_conn = conn;
        }
        
        public void SetPriority(int priority)
        {
            d_priority = priority;
        }
        
        public void SetName(String name)
        {
            d_name = name;
        }
        
        public void SetHost(String host)
        {
            d_host = host;
        }
        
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
            // Example: ID 5 returns ATTRIBUTE_INFO_ARRAY[5], the "port" descriptor, while ID 6
            // throws ArgumentOutOfRangeException.
            switch (attributeId)
            {
                case ATTRIBUTE_ID_TYPE: return ATTRIBUTE_INFO_ARRAY[0];
                case ATTRIBUTE_ID_CONN: return ATTRIBUTE_INFO_ARRAY[1];
                case ATTRIBUTE_ID_PRIORITY: return ATTRIBUTE_INFO_ARRAY[2];
                case ATTRIBUTE_ID_NAME: return ATTRIBUTE_INFO_ARRAY[3];
                case ATTRIBUTE_ID_HOST: return ATTRIBUTE_INFO_ARRAY[4];
                case ATTRIBUTE_ID_PORT: return ATTRIBUTE_INFO_ARRAY[5];
                default: throw new ArgumentOutOfRangeException(
                       "Unknown attributeId:" + attributeId);
            }
        }

        /// <summary>
        /// Accept AttributeVisitor 
        /// </summary>
        int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            // Passes one field and its descriptor to the visitor; the field itself is not changed
            // here.
            switch (attributeId)
            {
                case ATTRIBUTE_ID_TYPE:
                    {
                        visitor.visitAttribute(d_type,
                            ATTRIBUTE_INFO_ARRAY[0]);
                    } break;
                case ATTRIBUTE_ID_CONN:
                    {
                        visitor.visitAttribute(d_conn,
                            ATTRIBUTE_INFO_ARRAY[1]);
                    } break;
                case ATTRIBUTE_ID_PRIORITY:
                    {
                        visitor.visitAttribute(d_priority,
                            ATTRIBUTE_INFO_ARRAY[2]);
                    } break;
                case ATTRIBUTE_ID_NAME:
                    {
                        visitor.visitAttribute(d_name,
                            ATTRIBUTE_INFO_ARRAY[3]);
                    } break;
                case ATTRIBUTE_ID_HOST:
                    {
                        visitor.visitAttribute(d_host,
                            ATTRIBUTE_INFO_ARRAY[4]);
                    } break;
                case ATTRIBUTE_ID_PORT:
                    {
                        visitor.visitAttribute(d_port,
                            ATTRIBUTE_INFO_ARRAY[5]);
                    } break;
                default: throw new ArgumentOutOfRangeException(
                       "Unknown attributeId:" + attributeId);
            }
            // Always 0 for a known ID; errors appear only as exceptions.
            return 0;
        }

        /// <summary>
        /// Accept AttributeVisitor 
        /// </summary>
        int IEncodableSequence.AccessAttributes(
            AttributeVisitor visitor)
        {
            // All six fields are visited in ID order, type first and port last, matching the
            // array.
            visitor.visitAttribute(d_type,
                ATTRIBUTE_INFO_ARRAY[0]);
            visitor.visitAttribute(d_conn,
                ATTRIBUTE_INFO_ARRAY[1]);
            visitor.visitAttribute(d_priority,
                ATTRIBUTE_INFO_ARRAY[2]);
            visitor.visitAttribute(d_name,
                ATTRIBUTE_INFO_ARRAY[3]);
            visitor.visitAttribute(d_host,
                ATTRIBUTE_INFO_ARRAY[4]);
            visitor.visitAttribute(d_port,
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
            // Each case casts the manipulator's result to the field's type before storing it: int
            // for type, conn and priority, string for name and host, and short for port. A cast
            // that fails at run time throws before the assignment, so that field keeps its old
            // value.
            switch (attributeId)
            {
                case ATTRIBUTE_ID_TYPE:
                    {
                        d_type =
                            (int)manipulator.manipulateAttribute(
                                d_type,
                                ATTRIBUTE_INFO_ARRAY[0]);
                    } break;
                case ATTRIBUTE_ID_CONN:
                    {
                        d_conn =
                            (int)manipulator.manipulateAttribute(
                                d_conn,
                                ATTRIBUTE_INFO_ARRAY[1]);
                    } break;
                case ATTRIBUTE_ID_PRIORITY:
                    {
                        d_priority =
                            (int)manipulator.manipulateAttribute(
                                d_priority,
                                ATTRIBUTE_INFO_ARRAY[2]);
                    } break;
                case ATTRIBUTE_ID_NAME:
                    {
                        d_name =
                            (string)manipulator.manipulateAttribute(
                                d_name,
                                ATTRIBUTE_INFO_ARRAY[3]);
                    } break;
                case ATTRIBUTE_ID_HOST:
                    {
                        d_host =
                            (string)manipulator.manipulateAttribute(
                                d_host,
                                ATTRIBUTE_INFO_ARRAY[4]);
                    } break;
                case ATTRIBUTE_ID_PORT:
                    {
                        d_port =
                            (short)manipulator.manipulateAttribute(
                                d_port,
                                ATTRIBUTE_INFO_ARRAY[5]);
                    } break;
                default: throw new ArgumentOutOfRangeException(
                       "Unknown attributeId:" + attributeId);
            }
            // Always 0 for a known ID.
            return 0;
        }

        /// <summary>
        /// Accept AttributeManipulator
        /// </summary>
        int IEncodableSequence.ManipulateAttributes(
            AttributeManipulator manipulator)
        {
            // Fields are updated one after another in ID order. An exception part-way through
            // leaves the earlier fields with new values and the later ones untouched.
            d_type =
                (int)manipulator.manipulateAttribute(
                    d_type,
                    ATTRIBUTE_INFO_ARRAY[0]);
            d_conn =
                (int)manipulator.manipulateAttribute(
                    d_conn,
                    ATTRIBUTE_INFO_ARRAY[1]);
            d_priority =
                (int)manipulator.manipulateAttribute(
                    d_priority,
                    ATTRIBUTE_INFO_ARRAY[2]);
            d_name =
                (string)manipulator.manipulateAttribute(
                    d_name,
                    ATTRIBUTE_INFO_ARRAY[3]);
            d_host =
                (string)manipulator.manipulateAttribute(
                    d_host,
                    ATTRIBUTE_INFO_ARRAY[4]);
            d_port =
                (short)manipulator.manipulateAttribute(
                    d_port,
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
            // Numbers go through string.Format and strings are concatenated, giving text such as
            // "Hostinfo = {type: 1, conn: 2, priority: 0, name: a, host: b, port: 80}". A null
            // string prints as nothing.
            StringBuilder output = new StringBuilder();
            output.Append("Hostinfo = {");
            output.Append(string.Format("type: {0}, ", d_type));
            output.Append(string.Format("conn: {0}, ", d_conn));
            output.Append(string.Format("priority: {0}, ", d_priority));
            output.Append("name: " + d_name + ", ");
            output.Append("host: " + d_host + ", ");
            output.Append(string.Format("port: {0}", d_port));
            output.Append("}");

            return output.ToString();
        }

        private void Init()
        {
            // Zero for the numeric fields and empty strings for name and host, so no getter
            // returns null until null is explicitly stored.
            d_type = 0;
            d_conn = 0;
            d_priority = 0;
            d_name = string.Empty;
            d_host = string.Empty;
            d_port = 0;
        }
    }
}
