/*
 * Exposes two attributes, an int catalog id and an optional int permission id, to generic
 * attribute code through the IEncodableSequence members. Visitors receive the values through
 * AccessAttribute or AccessAttributes, and manipulators supply replacement values through
 * ManipulateAttribute or ManipulateAttributes; each looks up its AttributeInfo by index. For an
 * unknown attribute id, the access and single-attribute manipulate calls return -1 and
 * LookupAttributeInfo returns null, rather than throwing.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options.ServiceIdentification
{
    internal class EncodableServiceIdentificationOption : IEncodableSequence
    {
        public int CatalogId { get; set; }
        /// <summary>
        /// Null means there is no permission id, and Reset returns it to null.
        /// </summary>
        public int? PermissionId { get; set; }

        public const int NumAttributes = 2;

        /// <summary>
        /// Ids are what callers pass in, while the index constants select entries in
        /// AttributeInfoArray; both happen to count 0 and 1.
        /// </summary>
        public const int AttributeIdCatalogId = 0;
        public const int AttributeIdPermissionId = 1;

        public const int AttibuteIndexCatalogId = 0;
        public const int AttributeIndexPermissionId = 1;

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case AttributeIdCatalogId:
                {
                    return visitor.visitAttribute(CatalogId, AttributeInfoArray[AttibuteIndexCatalogId]);
                }
                case AttributeIdPermissionId:
                {
                    return visitor.visitAttribute(PermissionId, AttributeInfoArray[AttributeIndexPermissionId]);
                }
                default:
                {
                    return -1;
                }                
            }
        }

        /// <summary>
        /// PermissionId is visited only when the catalog visit returns 0, so the result is the
        /// first nonzero status or the second visit's result.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            int result = visitor.visitAttribute(CatalogId,
                AttributeInfoArray[AttibuteIndexCatalogId]);
            if (result == 0)
            {
                result = visitor.visitAttribute(PermissionId,
                AttributeInfoArray[AttributeIndexPermissionId]);   
            }

            return result;
        }

        public object CreateNewInstance()
        {
            return new EncodableServiceIdentificationOption();
        }

        public AttributeInfo LookupAttributeInfo(int attributeId)
        {
            switch (attributeId)
            {
                case AttributeIdCatalogId:
                {
                    return AttributeInfoArray[AttibuteIndexCatalogId];
                }

                case AttributeIdPermissionId:
                {
                    return AttributeInfoArray[AttributeIndexPermissionId];
                }

                default:
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns 0 after replacing a known attribute, and -1 for any other id, leaving both
        /// attributes unchanged.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case AttributeIdCatalogId:
                {
                    CatalogId = manipulator.manipulateAttribute(CatalogId, AttributeInfoArray[AttibuteIndexCatalogId]);
                    break;
                }
                case AttributeIdPermissionId:
                {
                    PermissionId = manipulator.manipulateAttribute(PermissionId, AttributeInfoArray[AttributeIndexPermissionId]);
                    break;
                }
                default:
                {
                    return -1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Both attributes are always replaced, and 0 is returned without any failure check.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            CatalogId = manipulator.manipulateAttribute(CatalogId,
                AttributeInfoArray[AttibuteIndexCatalogId]);
            PermissionId = manipulator.manipulateAttribute(PermissionId,
                AttributeInfoArray[AttributeIndexPermissionId]);

            return 0;
        }

        /// <summary>
        /// Restores the state of a new instance: catalog id 0 and no permission id.
        /// </summary>
        public void Reset()
        {
            CatalogId = 0;
            PermissionId = null;
        }

        /// <summary>
        /// Entry order must match the index constants, with the catalog id first.
        /// </summary>
        public static readonly AttributeInfo[] AttributeInfoArray =
        {
            new AttributeInfo(AttributeIdCatalogId,
                1, "catalogId", false),
            new AttributeInfo(AttributeIdPermissionId,
                1, "permissionId", false),
        };
    }
}
