namespace Talrotrolp.Bravelor.impl.infr.msg {
using System.Text;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
// This file is auto generated.  DO NOT EDIT.
using System;

internal class RegisterServiceRequest : EncodeableSequence, Encodeable, ICloneable {

    public const int NUM_ATTRIBUTES   = 3;

    public const int ATTRIBUTE_ID_SERVICE_CODE   = 0;
    public const int ATTRIBUTE_ID_GROUP   = 1;
    public const int ATTRIBUTE_ID_PRIORITY   = 2;

    public const int ATTRIBUTE_INDEX_SERVICE_CODE
         = 0;
    public const int ATTRIBUTE_INDEX_GROUP
         = 1;
    public const int ATTRIBUTE_INDEX_PRIORITY
         = 2;

    public const string CLASS_NAME = "RegisterServiceRequest";

    public readonly static AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
             {

        new AttributeInfo(ATTRIBUTE_ID_SERVICE_CODE, 1,
                "ServiceCode"
             ),
        new AttributeInfo(ATTRIBUTE_ID_GROUP, 4,
                "group"
             ),
        new AttributeInfo(ATTRIBUTE_ID_PRIORITY, 1,
                "priority"
             )


       };


    private int d_serviceCode;
    private String d_group;
    private int d_priority;

    public RegisterServiceRequest() {
        init();
    }

    public void reset() {
        init();
    }


    private void init() {

        d_serviceCode = 0;
        d_group = (new StringBuilder()).ToString();
        d_priority = 0;
    }

    public int serviceCode() { // accessor for element with name: ServiceCode and type: int32
        return d_serviceCode;
    }

    public String group() { // accessor for element with name: group and type: string
        return d_group;
    }

    public int priority() { // accessor for element with name: priority and type: int32
        return d_priority;
    }

    public void setServiceCode(
             int serviceCode) {
        d_serviceCode
                = serviceCode;
    }

    public void setGroup(
             String group) {
        d_group
                = group;
    }

    public void setPriority(
             int priority) {
        d_priority
                = priority;
    }

    // generated code
    public object Clone() {
        throw new Exception("Clone not supported");
    }

    // generated code
    public AttributeInfo LookupAttributeInfo(int id) {
        switch (id) {
            case ATTRIBUTE_ID_GROUP: {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_GROUP];
            }
            case ATTRIBUTE_ID_PRIORITY: {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY];
            }
            case ATTRIBUTE_ID_SERVICE_CODE: {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE];
            }
        }
        return null;
    } // SEQUENCE

    // generated code
    public int AccessAttribute(
    AttributeVisitor visitor,
                    int attributeId) {
        switch (attributeId) {
            case ATTRIBUTE_ID_GROUP: {
                visitor.visitAttribute(d_group, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_GROUP]);
                break;
            }
            case ATTRIBUTE_ID_PRIORITY: {
                visitor.visitAttribute(d_priority, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY]);
                break;
            }
            case ATTRIBUTE_ID_SERVICE_CODE: {
                visitor.visitAttribute(d_serviceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
                break;
            }
            default: {
                throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
        }
        return (int) ResultCode.SUCCESS;
    } // SEQUENCE

    // generated code
    public int AccessAttributes(
            AttributeVisitor visitor) {
        visitor.visitAttribute(d_group, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_GROUP]);
        visitor.visitAttribute(d_priority, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY]);
        visitor.visitAttribute(d_serviceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
        return (int) ResultCode.SUCCESS;
    }

    // generated code
    public int ManipulateAttribute(
            AttributeManipulator manipulator,
            int attributeId) {
        switch (attributeId) {
            case ATTRIBUTE_ID_GROUP: {
                d_group
                    = manipulator.manipulateAttribute(
                    d_group, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_GROUP]);
                break;
            }
            case ATTRIBUTE_ID_PRIORITY: {
                d_priority
                    = manipulator.manipulateAttribute(
                    d_priority, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY]);
                break;
            }
            case ATTRIBUTE_ID_SERVICE_CODE: {
                d_serviceCode
                    = manipulator.manipulateAttribute(
                    d_serviceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
                break;
            }
            default: {
                throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
        }
        return (int) ResultCode.SUCCESS;

    }


    // generated code
    public int ManipulateAttributes(
            AttributeManipulator manipulator) {
        d_group
            = manipulator
            .manipulateAttribute(
                d_group, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_GROUP]);
        d_priority
            = manipulator
            .manipulateAttribute(
                d_priority, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY]);
        d_serviceCode
            = manipulator
            .manipulateAttribute(
                d_serviceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
        return (int) ResultCode.SUCCESS;
    }
} // end class RegisterServiceRequest
} // end namespace Talrotrolp.Bravelor.impl.infr.msg
