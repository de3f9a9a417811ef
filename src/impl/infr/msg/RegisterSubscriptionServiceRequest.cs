/*
 * Carries four values (a service name, a numeric service code, a group name and a numeric
 * priority) and exposes them to the codec through an attribute table. Each attribute id equals its
 * index in ATTRIBUTE_INFO_ARRAY, and each switch maps ids 0 to 3 onto the fields. Whole-object
 * calls go in id order: name, code, group, priority. Visitors only read the current values, while
 * manipulators return values that are stored back into the fields.
 */
using System;
namespace Talrotrolp.Bravelor.impl.infr.msg
{
    using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

    internal class RegisterSubscriptionServiceRequest : EncodeableSequence, Encodeable, ICloneable
    {
        /// <summary>
        /// Matches the four entries in ATTRIBUTE_INFO_ARRAY and the four cases in each switch.
        /// </summary>
        public const int NUM_ATTRIBUTES = 4;

        public const int ATTRIBUTE_ID_SERVICE_NAME = 0;

        public const int ATTRIBUTE_ID_SERVICE_CODE = 1;

        public const int ATTRIBUTE_ID_GROUP = 2;

        public const int ATTRIBUTE_ID_PRIORITY = 3;

        /// <summary>
        /// Positions in ATTRIBUTE_INFO_ARRAY; they equal the ids, so reordering the array means
        /// updating both sets of constants.
        /// </summary>
        public const int ATTRIBUTE_INDEX_SERVICE_NAME = 0;

        public const int ATTRIBUTE_INDEX_SERVICE_CODE = 1;

        public const int ATTRIBUTE_INDEX_GROUP = 2;

        public const int ATTRIBUTE_INDEX_PRIORITY = 3;

        public const string CLASS_NAME = "RegisterSubscriptionServiceRequest";

        /// <summary>
        /// Holds an empty string after init but can hold null after setServiceName(null); d_group
        /// behaves the same way through setGroup.
        /// </summary>
        private string d_serviceName;

        private string d_group;

        private int d_serviceCode;

        private int d_priority;

        /// <summary>
        /// The order here fixes the index constants above. String attributes pass 4 as the second
        /// argument, int attributes pass 1, and the third argument is the attribute name.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
            new AttributeInfo[] {
                new AttributeInfo(
                    ATTRIBUTE_ID_SERVICE_NAME, 
                    4, 
                    "serviceName"), 
                new AttributeInfo(
                    ATTRIBUTE_ID_SERVICE_CODE, 
                    1, 
                    "ServiceCode"), 
                new AttributeInfo(
                    ATTRIBUTE_ID_GROUP, 
                    4, 
                    "group"), 
                new AttributeInfo(
                    ATTRIBUTE_ID_PRIORITY, 
                    1, 
                    "priority")
            };

        /// <summary>
        /// Create a new <code>RegisterSubscriptionServiceRequest</code> with default
        /// (empty) values.
        /// </summary>
        public RegisterSubscriptionServiceRequest()
        {
            init();
        }

        /// <summary>
        /// Reinitialize this object to have default (empty) values.
        /// </summary>
        public void reset()
        {
            // Restores the same defaults a new instance gets, reusing the object instead of
            // allocating another.
            init();
        }

        private void init()
        {
            // new StringBuilder().ToString() yields an empty string, so both names start non-null.
            d_serviceName = new System.Text.StringBuilder().ToString();
            d_group = new System.Text.StringBuilder().ToString();
            // Numeric fields start at 0; there is no separate unset state for them.
            d_serviceCode = 0;
            d_priority = 0;
        }

        /// <returns> the <code>serviceName</code> field.
        /// </returns>
        public string serviceName()
        {
            return d_serviceName;
        }

        /// <returns> the <code>serviceCode</code> field.
        /// </returns>
        public int serviceCode()
        {
            return d_serviceCode;
        }

        /// <returns> the <code>group</code> field.
        /// </returns>
        public string group()
        {
            return d_group;
        }

        /// <returns> the <code>priority</code> field.
        /// </returns>
        public int priority()
        {
            return d_priority;
        }

        /// <summary>
        /// Set the <code>serviceName</code> field to the specified value. If the
        /// specified value is <code>null</code> then this field is unset.
        /// </summary>
        /// <param name="serviceName">the value to set.  
        /// </param>
        public void setServiceName(System.String serviceName)
        {
            // No check is made: null is stored as the field value, and serviceName() and visitors
            // then see null.
            d_serviceName = serviceName;
        }

        /// <summary>
        /// Set the <code>serviceCode</code> field to the specified value.
        /// </summary>
        /// <param name="serviceCode">the value to set.  
        /// </param>
        public void setServiceCode(int serviceCode)
        {
            // Any int is accepted; no range is checked.
            d_serviceCode = serviceCode;
        }

        /// <summary>
        /// Set the <code>group</code> field to the specified value. If the
        /// specified value is <code>null</code> then this field is unset.
        /// </summary>
        /// <param name="group">the value to set.  
        /// </param>
        public void setGroup(System.String group)
        {
            d_group = group;
        }

        /// <summary>
        /// Set the <code>priority</code> field to the specified value.
        /// </summary>
        /// <param name="priority">the value to set.  
        /// </param>
        public void setPriority(int priority)
        {
            d_priority = priority;
        }

        /// <summary> {@inheritDoc} 
        /// Clone is not supported by this type.
        /// </summary>
        public object Clone()
        {
            throw new System.Exception("Clone not supported");
        }

        /// <summary> {@inheritDoc} 
        /// Returns <code>null</code> for invalid id.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            // Ids outside 0 to 3 return null instead of throwing.
            switch (id)
            {
                
                case ATTRIBUTE_ID_SERVICE_NAME: 
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_NAME];
                
                case ATTRIBUTE_ID_SERVICE_CODE: 
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE];
                
                case ATTRIBUTE_ID_GROUP: 
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_GROUP];
                
                case ATTRIBUTE_ID_PRIORITY: 
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY];
                
                default: 
                    return null;
                
            }
        }

        /// <summary> {@inheritDoc} 
        /// Throws <code>ArgumentException</code> for an invalid
        /// <code>attributeId</code>.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            // Passes the current values to the visitor; the fields are not updated by this call,
            // and ids outside 0 to 3 throw.
            switch (attributeId)
            {
                
                case ATTRIBUTE_ID_SERVICE_NAME: 
                    visitor.visitAttribute(d_serviceName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_NAME]);
                    break;
                
                case ATTRIBUTE_ID_SERVICE_CODE: 
                    visitor.visitAttribute(d_serviceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
                    break;
                
                case ATTRIBUTE_ID_GROUP: 
                    visitor.visitAttribute(d_group, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_GROUP]);
                    break;
                
                case ATTRIBUTE_ID_PRIORITY: 
                    visitor.visitAttribute(d_priority, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY]);
                    break;
                
                default: 
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
                
            }

            return 0;
        }

        /// <summary> {@inheritDoc} 
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            // Visits in array order (name, code, group, priority), which is the order a visitor
            // receives them.
            visitor.visitAttribute(
                d_serviceName, 
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_NAME]);
            visitor.visitAttribute(
                d_serviceCode, 
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
            visitor.visitAttribute(
                d_group, 
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_GROUP]);
            visitor.visitAttribute(
                d_priority, 
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY]);

            return 0;
        }

        /// <summary> {@inheritDoc} 
        /// Throws <code>ArgumentException</code> for an invalid
        /// <code>attributeId</code>.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                
                case ATTRIBUTE_ID_SERVICE_NAME: 
                    // The manipulator's result replaces the field, so returning null leaves the
                    // name null.
                    d_serviceName = manipulator.manipulateAttribute(d_serviceName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_NAME]);
                    break;
                
                case ATTRIBUTE_ID_SERVICE_CODE: 
                    d_serviceCode = manipulator.manipulateAttribute(d_serviceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
                    break;
                
                case ATTRIBUTE_ID_GROUP: 
                    d_group = manipulator.manipulateAttribute(d_group, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_GROUP]);
                    break;
                
                case ATTRIBUTE_ID_PRIORITY: 
                    d_priority = manipulator.manipulateAttribute(d_priority, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY]);
                    break;
                
                default: 
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
                
            }

            // Returns 0 whenever no exception is thrown.
            return 0;
        }

        /// <summary> {@inheritDoc} 
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            // Replaces every field in table order with what the manipulator returns; if a later
            // call throws, the earlier fields are already replaced.
            d_serviceName = manipulator.manipulateAttribute(
                d_serviceName, 
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_NAME]);
            d_serviceCode = manipulator.manipulateAttribute(
                d_serviceCode, 
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
            d_group = manipulator.manipulateAttribute(
                d_group, 
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_GROUP]);
            d_priority = manipulator.manipulateAttribute(
                d_priority, 
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY]);

            return 0;
        }
    }
}
