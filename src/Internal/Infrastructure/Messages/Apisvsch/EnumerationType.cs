/*
 * Holds one enumeration definition (a name, an optional status, a data type, a description and a
 * list of Constant entries) and exposes it to the codec through IEncodableSequence, where each
 * field is addressed by a small integer id. Every id is also the index of that field's metadata in
 * the static AttributeInfoArray, so the lookup, access and manipulate methods all pair a field
 * with its entry by that number. Visitors read the current values, manipulators write values back,
 * and Init supplies the defaults used by both the constructor and Reset. Enum fields pass through
 * the codec as nullable ints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Talrotrolp.Bravelor.Internal.Infrastructure;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml;
using static Talrotrolp.Bravelor.Schema;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apisvsch
{
    internal class EnumerationType: IEncodableSequence
    {
        /// <summary>
        /// Equals the number of attribute ids below (0 through 4) and the length of
        /// AttributeInfoArray, so all three must change together.
        /// </summary>
        public const int NumAttributes = 5;

        /// <summary>
        /// Ids are dense and start at zero because each one is used directly as an index into
        /// AttributeInfoArray.
        /// </summary>
        private const int AttributeIdName = 0;
        private const int AttributeIdStatus = 1;
        private const int AttributeIdType = 2;
        private const int AttributeIdDescription = 3;
        private const int AttributeIdEnumerator = 4;

        /// <summary>
        /// Runs the same Init as Reset, so a new instance and a reset one start in the same state.
        /// </summary>
        public EnumerationType()
        {
            Init();
        }

        [CodecXmlAttribute("name")]
        public string Name { get; set; }

        [CodecXmlAttribute("status")]
        public Status? Status { get; set; }

        [CodecXmlAttribute("type")]
        public DataType? Type { get; set; }

        [CodecXmlElement("description")]
        public string Description { get; set; }

        [CodecXmlElement("enumerator")]
        public List<Constant> Enumerator { get; set; }

        /// <summary>
        /// Returns a blank instance with Init defaults, not a copy of this one's fields.
        /// </summary>
        object IEncodable.CreateNewInstance()
        {
            return new EnumerationType();
        }

        void IEncodable.Reset()
        {
            Init();
        }

        AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            // Each case returns the array entry whose index equals the id, and any other id, such
            // as 5 or -1, throws.
            switch (attributeId)
            {
                case AttributeIdName:
                    return AttributeInfoArray[AttributeIdName];
                case AttributeIdStatus:
                    return AttributeInfoArray[AttributeIdStatus];
                case AttributeIdType:
                    return AttributeInfoArray[AttributeIdType];
                case AttributeIdDescription:
                    return AttributeInfoArray[AttributeIdDescription];
                case AttributeIdEnumerator:
                    return AttributeInfoArray[AttributeIdEnumerator];
                default:
                    throw new ArgumentOutOfRangeException(string.Format("Unknown attributeId:{0}",attributeId));
        
            }
        }

        /// <summary>
        /// Passes one field's current value and its metadata to the visitor without changing the
        /// object, and the result is always 0.
        /// </summary>
        int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case AttributeIdName:
                    visitor.visitAttribute(Name, AttributeInfoArray[AttributeIdName]);
                    break;
                case AttributeIdStatus:
                    // Enums are passed as int?, so a null Status reaches the visitor as null and
                    // Type Boolean reaches it as that member's underlying integer.
                    visitor.visitAttribute((int?)Status, AttributeInfoArray[AttributeIdStatus]);
                    break;
                case AttributeIdType:
                    visitor.visitAttribute((int?)Type, AttributeInfoArray[AttributeIdType]);
                    break;
                case AttributeIdDescription:
                    visitor.visitAttribute(Description, AttributeInfoArray[AttributeIdDescription]);
                    break;
                case AttributeIdEnumerator:
                    visitor.visitAttribute(Enumerator, AttributeInfoArray[AttributeIdEnumerator]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(string.Format("Unknown attributeId:{0}", attributeId));
            }
            return 0;
        }

        /// <summary>
        /// Visits all five fields in id order 0 to 4, matching the order of AttributeInfoArray.
        /// </summary>
        int IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(Name, AttributeInfoArray[AttributeIdName]);
            visitor.visitAttribute((int?)Status, AttributeInfoArray[AttributeIdStatus]);
            visitor.visitAttribute((int?)Type, AttributeInfoArray[AttributeIdType]);
            visitor.visitAttribute(Description, AttributeInfoArray[AttributeIdDescription]);
            visitor.visitAttribute(Enumerator, AttributeInfoArray[AttributeIdEnumerator]);
            return 0;
        }
        /// <summary>
        /// Sets one field from the manipulator's result, and the return value is always 0.
        /// </summary>
        int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case AttributeIdName:
                    Name = manipulator.manipulateAttribute(Name, AttributeInfoArray[AttributeIdName]);
                    break;
                case AttributeIdStatus:
                    
                    // The manipulator starts from 0 rather than the current Status, and whatever
                    // int? it returns is cast back, with null giving a null Status.
                    int? val = 0;
                    val = manipulator.manipulateAttribute(val, AttributeInfoArray[AttributeIdStatus]);
                    Status = (Status?)val;
                    break;
                case AttributeIdType:
                    
                    int? val1 = 0;
                    val1 = manipulator.manipulateAttribute(val1, AttributeInfoArray[AttributeIdType]);
                    Type = (DataType?)val1;
                    break;
                case AttributeIdDescription:
                    Description = manipulator.manipulateAttribute(Description, AttributeInfoArray[AttributeIdDescription]);
                    break;
                case AttributeIdEnumerator:
                    // The list instance itself is passed and the return value is discarded, so any
                    // change has to happen inside that list; Init starts it as an empty list.
                    manipulator.manipulateAttribute(Enumerator, AttributeInfoArray[AttributeIdEnumerator]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(string.Format("Unknown attributeId:{0}", attributeId));
            }
            return 0;
        }

        /// <summary>
        /// Runs the per-field steps of ManipulateAttribute for every id in order.
        /// </summary>
        int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator)
        {
            Name = manipulator.manipulateAttribute(Name, AttributeInfoArray[AttributeIdName]);
            
            int? val = 0;
            val = manipulator.manipulateAttribute(val, AttributeInfoArray[AttributeIdStatus]);
            Status = (Status?)val;
          
            int? val1 = 0;
            val1 = manipulator.manipulateAttribute(val1, AttributeInfoArray[AttributeIdType]);
            Type = (DataType?)val1;
            
            Description = manipulator.manipulateAttribute(Description, AttributeInfoArray[AttributeIdDescription]);
            manipulator.manipulateAttribute(Enumerator, AttributeInfoArray[AttributeIdEnumerator]);
            return 0;
        }

        public override string ToString()
        {
            // Elements are joined with each Constant's own ToString, and a null list prints as
            // empty brackets.
            string enumeratorStr = Enumerator != null ? string.Join(", ", Enumerator) : string.Empty;

            StringBuilder builder = new StringBuilder();
            // For Name "Color", null Status, Type Boolean, empty Description and no enumerators
            // this builds EnumerationType = {name: Color, status: , type: Boolean, description: ,
            // enumerator: []}, since a null nullable formats as empty text.
            builder.Append("EnumerationType = {");
            builder.Append("name: " + Name + ", ");
            builder.Append(string.Format("status: {0}, " , Status));
            builder.Append(string.Format("type: {0}, " , Type));
            builder.Append("description: " + Description + ", ");
            builder.Append("enumerator: [" + enumeratorStr + "]");
            builder.Append("}");
            return builder.ToString();
        }

        /// <summary>
        /// Name and Description default to empty strings rather than null, Status to no value, Type
        /// to Boolean, and Enumerator to a fresh empty list.
        /// </summary>
        private void Init()
        {
            Name = string.Empty;
            Status = null;
            Type = DataType.Boolean;
            Description = string.Empty;
            Enumerator = new List<Constant>();
        }

        /// <summary>
        /// Entries must stay in id order because every method indexes this array by id, and the
        /// Enumerator entry also carries a Constant instance and Datatype.SEQUENCE for its
        /// elements.
        /// </summary>
        public static readonly AttributeInfo[] AttributeInfoArray = new[]
        {
              new AttributeInfo(AttributeIdName,        4, "name")
            , new AttributeInfo(AttributeIdStatus,      0, "status")
            , new AttributeInfo(AttributeIdType,        0, "type")
            , new AttributeInfo(AttributeIdDescription, 4, "description")
            , new AttributeInfo(AttributeIdEnumerator,  0, "enumerator", new Constant(), Datatype.SEQUENCE)
        };
    }
}
