/*
 * Carries three values, an int service code, a string group and an int priority, as an encodable
 * sequence whose ids 0 to 2 equal their positions in the static descriptor array. Readers walk the
 * fields through AttributeVisitor, and decoders refill them through AttributeManipulator, which
 * assigns each returned value back to its field. A manipulator therefore replaces values rather
 * than editing them in place. Constructor and Reset both call init, which sets both ints to 0 and
 * the group to an empty string.
 */
using System;
using System.Text;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    class RegisterServiceRequest : IEncodableSequence
    {
        public const int NUM_ATTRIBUTES = 3;
        public const int ATTRIBUTE_ID_SERVICE_CODE = 0;
        public const int ATTRIBUTE_ID_GROUP = 1;
        public const int ATTRIBUTE_ID_PRIORITY = 2;
        public const int ATTRIBUTE_INDEX_SERVICE_CODE = 0;
        public const int ATTRIBUTE_INDEX_GROUP = 1;
        public const int ATTRIBUTE_INDEX_PRIORITY = 2;
        public const String CLASS_NAME = "RegisterServiceRequest";
        /// <summary>
        /// Each ATTRIBUTE_INDEX constant matches the position of its descriptor; reordering the
        /// array without changing the constants would pair fields with the wrong descriptor.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[]{
            
            new AttributeInfo(ATTRIBUTE_ID_SERVICE_CODE, 1, "ServiceCode"),
            new AttributeInfo(ATTRIBUTE_ID_GROUP, 4, "group"),
            new AttributeInfo(ATTRIBUTE_ID_PRIORITY, 1, "priority"),
            };
        
        private int  d_serviceCode;
	    private string  d_group;
	    private int  d_priority;

	    public RegisterServiceRequest()
		{
            init();
        }

        public void Reset()
        {
            init();
        }

        private void init()
        {
            d_serviceCode = default(int);
            // An empty StringBuilder gives an empty string, so the group is never null after init
            // unless setGroup later stores null.
            d_group = new StringBuilder().ToString();
            d_priority = default(int);
        }

        public int serviceCode()
        {
            return d_serviceCode;
        }

        public string group()
        {
            return d_group;
        }

        public int priority()
        {
            return d_priority;
        }

        public void setServiceCode(int serviceCode)
        {
            d_serviceCode = serviceCode;
        }

        /// <summary>
        /// No check is made, so null or a string of any length is stored and later passed to the
        /// visitor and manipulator as is.
        /// </summary>
        public void setGroup(String group)
        {
            d_group = group;
        }

        public void setPriority(int priority)
        {
            d_priority = priority;
        }

        public object CreateNewInstance()
        {
            return new RegisterServiceRequest();
        }

        public AttributeInfo LookupAttributeInfo(int id)
        {
            // Cases are listed as group, priority, service code, but the switch matches by value,
            // so their order has no effect; ids outside 0 to 2 give null.
            switch (id)
            {
                case ATTRIBUTE_ID_GROUP:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_GROUP];
                    }
                case ATTRIBUTE_ID_PRIORITY:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY];
                    }
                case ATTRIBUTE_ID_SERVICE_CODE:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE];
                    }
            }
            return null;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_GROUP:
                    visitor.visitAttribute(d_group,
                                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_GROUP]);
                    break;
                case ATTRIBUTE_ID_PRIORITY:
                    visitor.visitAttribute(d_priority,
                                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY]);
                    break;
                case ATTRIBUTE_ID_SERVICE_CODE:
                    visitor.visitAttribute(d_serviceCode,
                                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
                    break;
                default:
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Visits in the order group, priority, service code, which is ids 1, 2, 0 rather than id
        /// order. A visitor that depends on call order sees that sequence, so changing it changes
        /// what the visitor receives.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_group,
                                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_GROUP]);
            visitor.visitAttribute(d_priority,
                                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY]);
            visitor.visitAttribute(d_serviceCode,
                                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_GROUP:
                    // The field is not passed by ref, so the manipulator can only deliver a new
                    // value through its return, which is why the result is assigned back.
                    d_group = manipulator.manipulateAttribute(d_group,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_GROUP]);
                    break;
                case ATTRIBUTE_ID_PRIORITY:
                    d_priority = manipulator.manipulateAttribute(d_priority,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY]);
                    break;
                case ATTRIBUTE_ID_SERVICE_CODE:
                    d_serviceCode = manipulator.manipulateAttribute(d_serviceCode,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
                    break;
                default:
                    // Any id outside 0 to 2 throws, for example 3, which LookupAttributeInfo would
                    // instead answer with null.
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            // Uses the same order as AccessAttributes, and each field is overwritten by what the
            // manipulator returns for it.
            d_group = manipulator.manipulateAttribute(d_group,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_GROUP]);
            d_priority = manipulator.manipulateAttribute(d_priority,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY]);
            d_serviceCode = manipulator.manipulateAttribute(d_serviceCode,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
            return 0;
        }
    }
}
