/*
 * Holds a device address string and an AddressType value as a two-field encodable sequence. The
 * codec walks the fields through AccessAttribute(s) and ManipulateAttribute(s), using the static
 * table for metadata. The enum travels as an int: it is cast to int when visited or manipulated,
 * and the manipulator's int result is cast back to AddressType. The set and get methods at the end
 * give ordinary code direct access to the same two fields, bypassing the codec.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.ApiTokens
{
    internal sealed class AddressInfo : IEncodableSequence
    {
        string d_deviceAddress;

        AddressType d_addressType;

        /// <summary>
        /// The address type is described as INT32 because the codec only ever sees its integer
        /// value. The initializer can name the id constants declared below because const values are
        /// fixed at compile time.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(ATTRIBUTE_ID_DEVICE_ADDRESS, Schema.Datatype.STRING, "deviceAddress", false),
            new AttributeInfo(ATTRIBUTE_ID_ADDRESS_TYPE, Schema.Datatype.INT32,
                    "addressType"),
        };

        public const int NUM_ATTRIBUTES = 2;

        public const int ATTRIBUTE_INDEX_DEVICE_ADDRESS = 0;

        public const int ATTRIBUTE_INDEX_ADDRESS_TYPE = 1;

        public const int ATTRIBUTE_ID_DEVICE_ADDRESS = 0;

        public const int ATTRIBUTE_ID_ADDRESS_TYPE = 1;

        public const string CLASS_NAME = "AddressInfo";

        /// <summary>
        /// Shared by the constructor and Reset. It leaves a null address and AddressType.UNKNOWN.
        /// </summary>
        void init()
        {
            d_deviceAddress = null;
            d_addressType = AddressType.UNKNOWN;
        }

        public AddressInfo() {
            init();
        }

        public object CreateNewInstance()
        {
            return new AddressInfo();
        }

        public void Reset() {
            init();
        }

        /// <summary>
        /// An unknown id returns null here, while AccessAttribute and ManipulateAttribute throw
        /// ArgumentException for the same input, so callers of this method must check for null.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int attributeId) 
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_DEVICE_ADDRESS:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DEVICE_ADDRESS];
                case ATTRIBUTE_ID_ADDRESS_TYPE:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ADDRESS_TYPE];
            }
            return null;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId) {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_DEVICE_ADDRESS:
                    visitor.visitAttribute(d_deviceAddress,
                                           ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DEVICE_ADDRESS]);
                    break;
                case ATTRIBUTE_ID_ADDRESS_TYPE:
                    // The enum is widened to int because the visitor is handed a plain integer.
                    visitor.visitAttribute((int)d_addressType,
                                           ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ADDRESS_TYPE]);
                    break;
                default:
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor) {
            visitor.visitAttribute(d_deviceAddress,
                                   ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DEVICE_ADDRESS]);
            visitor.visitAttribute((int)d_addressType,
                                   ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ADDRESS_TYPE]);
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId) {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_DEVICE_ADDRESS:
                    d_deviceAddress =
                        manipulator.manipulateAttribute(d_deviceAddress,
                              ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DEVICE_ADDRESS]);
                    break;
                case ATTRIBUTE_ID_ADDRESS_TYPE:
                    // A C# enum cast accepts any int, so a returned number that matches no named
                    // AddressType member is still stored as it is.
                    d_addressType =
                            (AddressType)manipulator.
                                    manipulateAttribute((int)d_addressType,
                                            ATTRIBUTE_INFO_ARRAY[
                                            ATTRIBUTE_INDEX_ADDRESS_TYPE]);
                    break;
                default:
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Runs both fields in table order. The address is first, then the type, with the same int
        /// round trip as above.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manipulator) {
            d_deviceAddress =
                manipulator.manipulateAttribute(d_deviceAddress,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DEVICE_ADDRESS]);
            d_addressType =
                    (AddressType)manipulator.
                            manipulateAttribute((int)d_addressType,
                                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ADDRESS_TYPE]);
            return 0;
        }

        /// <summary>
        /// The setters change the fields directly without touching any codec state.
        /// </summary>
        public void setDeviceAddress(string deviceAddress) {
            d_deviceAddress = deviceAddress;
        }

        public void setAddressType(AddressType addressType) {
            d_addressType = addressType;
        }

        public string deviceAddress() {
            return d_deviceAddress;
        }

        public AddressType addressType() {
            return d_addressType;
        }
    }
}
