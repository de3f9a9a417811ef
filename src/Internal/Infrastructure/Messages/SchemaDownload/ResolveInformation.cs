/*
 * Describes one resolved object by name, version, checksum and an optional service catalog id, as
 * a four-attribute encodable sequence. Application code uses the getters, the setters and the
 * ServiceCatalogId property. The codec reads through AccessAttribute or AccessAttributes and
 * writes through ManipulateAttribute or ManipulateAttributes, which keep each manipulator's return
 * value. Metadata for each field comes from ATTRIBUTE_INFO_ARRAY by index constant.
 * ResolveResponse carries a list of these objects.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SchemaDownload
{
    using System;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
    using static Talrotrolp.Bravelor.Schema;

    internal class ResolveInformation : IEncodableSequence
    {
        public ResolveInformation()
        {
            init();
        }
        /// <summary>
        /// Unlike the other fields, this is a nullable auto-property with no d_ backing field. It
        /// starts as null and is handed to visitors and manipulators as a Nullable&lt;int&gt;,
        /// while its AttributeInfo entry declares INT32.
        /// </summary>
        public Nullable<int> ServiceCatalogId { get; set; }

        public void Reset()
        {
            init();
        }

        public int checksum()
        {
            return d_checksum;
        }

        public string objectName()
        {
            return d_objectName;
        }


        public string version()
        {
            return d_version;
        }

        public void setChecksum(System.Int32 id)
        {
            d_checksum = id;
        }
        public void setVersion(string source)
        {
            d_version = source;
        }

        public void setObjectName(string topic)
        {
            d_objectName = topic;
        }

        public object CreateNewInstance()
        {
            return new ResolveInformation();
        }

        /// <summary>
        /// Unknown ids return null. For example, id 3 gives the serviceCatalogId entry and id 4
        /// gives null.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(System.Int32 id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_CHECKSUM:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHECKSUM];
                case ATTRIBUTE_ID_OBJECT_NAME:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_OBJECT_NAME];
                case ATTRIBUTE_ID_VERSION:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VERSION];
                case ATTRIBUTE_ID_SERVICE_CATALOG_ID:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CATALOG_ID];
                default:
                    return null;
            }
        }

        /// <summary>
        /// An unknown id throws ArgumentException here rather than returning null as
        /// LookupAttributeInfo does.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, System.Int32 attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_CHECKSUM:
                    visitor.visitAttribute(d_checksum, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHECKSUM]);
                    break;
                case ATTRIBUTE_ID_OBJECT_NAME:
                    visitor.visitAttribute(d_objectName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_OBJECT_NAME]);
                    break;
                case ATTRIBUTE_ID_VERSION:
                    visitor.visitAttribute(d_version, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VERSION]);
                    break;
                case ATTRIBUTE_ID_SERVICE_CATALOG_ID:
                    visitor.visitAttribute(ServiceCatalogId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CATALOG_ID]);
                    break;
                default:
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// The visit order is checksum, object name, version, catalog id, which differs from the id
        /// order that starts with the object name. The method always returns 0.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_checksum, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHECKSUM]);
            visitor.visitAttribute(d_objectName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_OBJECT_NAME]);
            visitor.visitAttribute(d_version, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VERSION]);
            visitor.visitAttribute(ServiceCatalogId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CATALOG_ID]);
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manipulator,
                                           System.Int32 attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_CHECKSUM:
                    this.d_checksum = manipulator.manipulateAttribute(
                        this.d_checksum,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHECKSUM]);
                    break;
                case ATTRIBUTE_ID_OBJECT_NAME:
                    this.d_objectName = manipulator.manipulateAttribute(
                        this.d_objectName,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_OBJECT_NAME]);
                    break;
                case ATTRIBUTE_ID_VERSION:
                    this.d_version = manipulator.manipulateAttribute(
                        this.d_version,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VERSION]);
                    break;
                // The property is read and written like the fields, through the manipulator's
                // return value.
                case ATTRIBUTE_ID_SERVICE_CATALOG_ID:
                    ServiceCatalogId = manipulator.manipulateAttribute(
                        ServiceCatalogId,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CATALOG_ID]);
                    break;
                default:
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Applies the manipulator to all four values in the same order as AccessAttributes,
        /// storing each result.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            this.d_checksum = manipulator.manipulateAttribute(
                this.d_checksum,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHECKSUM]);
            this.d_objectName = manipulator.manipulateAttribute(
                this.d_objectName,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_OBJECT_NAME]);
            this.d_version = manipulator.manipulateAttribute(
                this.d_version,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VERSION]);
            ServiceCatalogId = manipulator.manipulateAttribute(
                ServiceCatalogId,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CATALOG_ID]);
            return 0;
        }


        /// <summary>
        /// Ids equal array indexes, so the entries in ATTRIBUTE_INFO_ARRAY must stay in this id
        /// order.
        /// </summary>
        public const int ATTRIBUTE_ID_OBJECT_NAME = 0;

        public const int ATTRIBUTE_ID_VERSION = 1;

        public const int ATTRIBUTE_ID_CHECKSUM = 2;

        public const int ATTRIBUTE_ID_SERVICE_CATALOG_ID = 3;

        public const int ATTRIBUTE_INDEX_OBJECT_NAME = 0;

        public const int ATTRIBUTE_INDEX_VERSION = 1;

        public const int ATTRIBUTE_INDEX_CHECKSUM = 2;

        public const int ATTRIBUTE_INDEX_SERVICE_CATALOG_ID = 3;

        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[]
        {
            new AttributeInfo(ATTRIBUTE_ID_OBJECT_NAME, Datatype.STRING, "objectName"),
            new AttributeInfo(ATTRIBUTE_ID_VERSION, Datatype.STRING, "version"),
            new AttributeInfo(ATTRIBUTE_ID_CHECKSUM, Datatype.INT32, "checksum"),
            new AttributeInfo(ATTRIBUTE_ID_SERVICE_CATALOG_ID, Datatype.INT32, "serviceCatalogId"),
        };

        /// <summary>
        /// Matches the number of entries in ATTRIBUTE_INFO_ARRAY; keep the two in step when adding
        /// an attribute.
        /// </summary>
        public const int NUM_ATTRIBUTES = 4;

        public const string CLASS_NAME = "ResolveInformation";// CLASS_NAME

        /// <summary>
        /// Strings start empty rather than null, the checksum starts at 0 and the catalog id at
        /// null.
        /// </summary>
        private void init()
        {
            d_checksum = 0;
            d_version = "";
            d_objectName = "";
            ServiceCatalogId = default(Nullable<int>);
        }

        private string d_objectName;
        private string d_version;
        private int d_checksum;
    }
}
