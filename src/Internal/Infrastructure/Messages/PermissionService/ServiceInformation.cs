/*
 * Holds one service entry of three integer ids and two flags, and exposes them to the encoding
 * framework through IEncodableSequence. Each attribute id selects an entry in ATTRIBUTE_INFO_ARRAY
 * by way of its matching index constant. That metadata is passed with the value either to a
 * visitor for reading or to a manipulator, whose return value is stored back into the property.
 * Reset restores default values and CreateNewInstance supplies an empty object. UserPermissions
 * places an instance in its attribute table for the ServiceInfos list.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.PermissionService
{
    /// <summary>
    /// <c>ServiceInfo</c> Sequence.
    /// </summary>
    internal class ServiceInformation : IEncodableSequence
    {
        /// <summary>
        /// Metadata in index order; each position must agree with the ATTRIBUTE_INDEX constants
        /// below, since every lookup goes through them.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
        {
            new AttributeInfo( ATTRIBUTE_ID_CATALOG_ID, 1, "CatalogId", false ),
            new AttributeInfo( ATTRIBUTE_ID_PERMISSION_ID, 1, "PermissionId", false ),
            new AttributeInfo( ATTRIBUTE_ID_SERVICE_CODE, 1, "ServiceCode", false ),
            new AttributeInfo( ATTRIBUTE_ID_CAN_CONSUME, 4, "CanConsume" ),
            new AttributeInfo( ATTRIBUTE_ID_CAN_PUBLISH, 4, "CanPublish" )
        };

        /// <summary>
        /// Must equal the length of ATTRIBUTE_INFO_ARRAY.
        /// </summary>
        public const int NUM_ATTRIBUTES = 5;
        public const int ATTRIBUTE_ID_CATALOG_ID = 0;
        public const int ATTRIBUTE_ID_PERMISSION_ID = 1;
        public const int ATTRIBUTE_ID_SERVICE_CODE = 2;
        public const int ATTRIBUTE_ID_CAN_CONSUME = 3;
        public const int ATTRIBUTE_ID_CAN_PUBLISH = 4;

        /// <summary>
        /// Ids and indices are equal here, but the switches map id to index explicitly, so the two
        /// sets could differ without breaking lookups.
        /// </summary>
        public const int ATTRIBUTE_INDEX_CATALOG_ID = 0;
        public const int ATTRIBUTE_INDEX_PERMISSION_ID = 1;
        public const int ATTRIBUTE_INDEX_SERVICE_CODE = 2;
        public const int ATTRIBUTE_INDEX_CAN_CONSUME = 3;
        public const int ATTRIBUTE_INDEX_CAN_PUBLISH = 4;

        public const string CLASS_NAME = "ServiceInfo";

        public int CatalogId { get; set; }

        public int PermissionId { get; set; }

        public int ServiceCode {get; set; }

        public bool CanConsume {get; set; }
        
        public bool CanPublish { get; set; }        

        /// <summary>
        /// Unknown ids yield null instead of throwing, unlike AccessAttribute and
        /// ManipulateAttribute.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_CATALOG_ID:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATALOG_ID];
                case ATTRIBUTE_ID_PERMISSION_ID:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSION_ID];
                case ATTRIBUTE_ID_SERVICE_CODE:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE];
                case ATTRIBUTE_ID_CAN_CONSUME:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CAN_CONSUME];
                case ATTRIBUTE_ID_CAN_PUBLISH:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CAN_PUBLISH];
            }
            return null;
        }

        /// <summary>
        /// Hands one value and its metadata to the visitor. It returns 0 whenever it completes and
        /// throws ArgumentException for an id outside 0..4.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_CATALOG_ID:
                    visitor.visitAttribute(CatalogId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATALOG_ID]);
                    break;
                case ATTRIBUTE_ID_PERMISSION_ID:
                    visitor.visitAttribute(PermissionId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSION_ID]);
                    break;
                case ATTRIBUTE_ID_SERVICE_CODE:
                    visitor.visitAttribute(ServiceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
                    break;
                case ATTRIBUTE_ID_CAN_CONSUME:
                    visitor.visitAttribute(CanConsume, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CAN_CONSUME]);
                    break;
                case ATTRIBUTE_ID_CAN_PUBLISH:
                    visitor.visitAttribute(CanPublish, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CAN_PUBLISH]);
                    break;
                default:
                    throw new ArgumentException(String.Format("Invalid attributeid: {0}", attributeId));
            }
            return 0;
        }

        /// <summary>
        /// Visits all five attributes in id order, the same order as ATTRIBUTE_INFO_ARRAY.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(CatalogId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATALOG_ID]);
            visitor.visitAttribute(PermissionId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSION_ID]);
            visitor.visitAttribute(ServiceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
            visitor.visitAttribute(CanConsume, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CAN_CONSUME]);
            visitor.visitAttribute(CanPublish, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CAN_PUBLISH]);
            return 0;
        }

        /// <summary>
        /// The properties are value types, so the manipulator's result has to be assigned back;
        /// calling it without the assignment would leave the property unchanged.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_CATALOG_ID:
                    CatalogId = manipulator.manipulateAttribute(CatalogId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATALOG_ID]);
                    break;
                case ATTRIBUTE_ID_PERMISSION_ID:
                    PermissionId = manipulator.manipulateAttribute(PermissionId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSION_ID]);
                    break;
                case ATTRIBUTE_ID_SERVICE_CODE:
                    ServiceCode = manipulator.manipulateAttribute(ServiceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
                    break;
                case ATTRIBUTE_ID_CAN_CONSUME:
                    CanConsume = manipulator.manipulateAttribute(CanConsume, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CAN_CONSUME]);
                    break;
                case ATTRIBUTE_ID_CAN_PUBLISH:
                    CanPublish = manipulator.manipulateAttribute(CanPublish, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CAN_PUBLISH]);
                    break;
                default:
                    throw new ArgumentException(String.Format("Invalid attributeid: {0}", attributeId));
            }
            return 0;
        }

        /// <summary>
        /// Applies the manipulator to every attribute in id order, storing each result before
        /// moving to the next.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            CatalogId = manipulator.manipulateAttribute(CatalogId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATALOG_ID]);
            PermissionId = manipulator.manipulateAttribute(PermissionId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSION_ID]);
            ServiceCode = manipulator.manipulateAttribute(ServiceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
            CanConsume = manipulator.manipulateAttribute(CanConsume, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CAN_CONSUME]);
            CanPublish = manipulator.manipulateAttribute(CanPublish, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CAN_PUBLISH]);
            return 0;
        }

        /// <summary>
        /// Returns every property to its type default: 0 for the three ids and false for both
        /// flags.
        /// </summary>
        public void Reset()
        {
            CatalogId = default(int);
            PermissionId = default(int);
            ServiceCode = default(int);
            CanConsume = default(bool);
            CanPublish = default(bool);
        }

        /// <summary>
        /// Returns a fresh instance with default values; none of this instance's values are carried
        /// over.
        /// </summary>
        public object CreateNewInstance()
        {
            return new ServiceInformation();
        }
    }
}
