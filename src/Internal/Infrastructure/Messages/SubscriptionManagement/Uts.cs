/*
 * Wraps a single string attribute named "value" as an IEncodableSequence, so the codec can read it
 * through a visitor and write it through a manipulator. ID 0 is the only accepted attribute ID.
 * LookupAttributeInfo returns null for any other, while ManipulateAttribute and AccessAttribute
 * throw ArgumentException. The value is an empty string after construction and after Reset.
 */
using System;
using Datetime = Talrotrolp.Bravelor.Datetime;
using Name = Talrotrolp.Bravelor.Name;

#pragma warning disable 219
#pragma warning disable 162

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    internal sealed class Uts : Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.IEncodableSequence
    {
        public const int NUM_ATTRIBUTES = 1;

        private const int ATTRIBUTE_INDEX_VALUE = 0;

        private const int ATTRIBUTE_ID_VALUE = 0;

        public static readonly Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
            new Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeInfo[]
            { new Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeInfo(ATTRIBUTE_ID_VALUE,
                Schema.Datatype.STRING, "value", false)
            };


        private string d_value;

        public const string CLASS_NAME = "Uts";

        public Uts()
        {
            init();
        }

        public object CreateNewInstance()
        {
            return new Uts();
        }
        public void Reset()
        {
            init();
        }

        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        private void init()
        {
            d_value = "";
        }

        public Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeInfo LookupAttributeInfo(int id)
        {
            if(id == ATTRIBUTE_ID_VALUE)
            {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALUE];
            }
            return null;
        }
        
        public int ManipulateAttributes(Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeManipulator manip)
        {
            // The manipulator's return value replaces d_value, so a manipulator that only reads
            // must hand back the value it was given.
            d_value = manip.manipulateAttribute(d_value, ATTRIBUTE_INFO_ARRAY[0]);
            return 0;
        }

        public int ManipulateAttribute(Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeManipulator manip, int attributeId)
        {
            if (attributeId == ATTRIBUTE_ID_VALUE)
            {
                d_value = manip.manipulateAttribute(d_value, ATTRIBUTE_INFO_ARRAY[0]); 
            } else {
                throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int AccessAttribute(Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeVisitor visitor, int attributeId)
        {
            if (attributeId == ATTRIBUTE_ID_VALUE)
            {
                visitor.visitAttribute(d_value, ATTRIBUTE_INFO_ARRAY[0]);
            } else {
                throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int AccessAttributes(Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_value, ATTRIBUTE_INFO_ARRAY[0]);
            return 0;
        }
        /// <summary>
        /// Accepts null, in which case value() returns null until the next setValue or Reset.
        /// </summary>
        public void setValue(string value)
        {
            d_value = value;
        }
        public string value()
        {
            return d_value;
        }
    }

}
