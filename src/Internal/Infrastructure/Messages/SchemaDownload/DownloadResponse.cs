/*
 * Holds a schema download response made of an object name, a version, a base version and a
 * FileData payload, exposed to the codec through the IEncodableSequence visitor and manipulator
 * methods. Attribute IDs equal their ATTRIBUTE_INFO_ARRAY indexes, so an ID and an index constant
 * land on the same slot. The three string fields take the manipulator's returned value. The
 * FileData field is passed to the manipulator but keeps its reference, so any decoded content has
 * to go into that existing instance. AccessAttributes and ManipulateAttributes walk the fields in
 * the order base version, file data, object name, version, which is not ID order.
 */
using System;
using Datetime = Talrotrolp.Bravelor.Datetime;
using Name = Talrotrolp.Bravelor.Name;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SchemaDownload
{
    internal class DownloadResponse : Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.IEncodableSequence
    {
        public const int NUM_ATTRIBUTES = 4;

        /// <summary>
        /// IDs and indexes share the values 0 to 3. LookupAttributeInfo relies on this, because it
        /// indexes the array with IDs directly.
        /// </summary>
        public const int ATTRIBUTE_ID_OBJECT_NAME = 0;
        public const int ATTRIBUTE_ID_VERSION = 1;
        public const int ATTRIBUTE_ID_BASE_VERSION = 2;
        public const int ATTRIBUTE_ID_FILE_DATA = 3;

        public const int ATTRIBUTE_INDEX_OBJECT_NAME = 0;
        public const int ATTRIBUTE_INDEX_VERSION = 1;
        public const int ATTRIBUTE_INDEX_BASE_VERSION = 2;
        public const int ATTRIBUTE_INDEX_FILE_DATA = 3;


        /// <summary>
        /// Unlike the three string entries, the fileData entry is built with datatype 0 rather than
        /// a Schema.Datatype member.
        /// </summary>
        public static readonly Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
            new Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeInfo[]{new Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeInfo(
            ATTRIBUTE_ID_OBJECT_NAME,
            Schema.Datatype.STRING, "ObjectName"),
            new Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeInfo(
            ATTRIBUTE_ID_VERSION,
            Schema.Datatype.STRING, "Version"),
            new Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeInfo(
            ATTRIBUTE_ID_BASE_VERSION,
            Schema.Datatype.STRING, "BaseVersion"),
            new Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeInfo(
            ATTRIBUTE_ID_FILE_DATA,
            0, "fileData")
        };

        private string d_objectName;
        private string d_version;
        private string d_baseVersion;
        /// <summary>
        /// init allocates a fresh FileData, so this field is set after construction and after
        /// Reset. setFileData stores whatever instance the caller passes.
        /// </summary>
        private FileData d_fileData;

        public const string CLASS_NAME = "DownloadResponse";

        /// <summary>
        /// Starts from the same state that Reset produces.
        /// </summary>
        public DownloadResponse()
        {
            init();
        }

        public void Reset()
        {
            init();
        }

        /// <summary>
        /// version starts empty but baseVersion starts null, so only baseVersion needs a null check
        /// on an unset response. Each call creates a new FileData, so anything held from fileData()
        /// before Reset is no longer this response's payload.
        /// </summary>
        private void init()
        {
		    d_objectName = "";
		    d_version = "";
		    d_baseVersion = null;
		    d_fileData = new FileData();
        }

        public FileData fileData()
        {
		    return d_fileData;
        }

        public string objectName()
        {
            return d_objectName;
        }

        public string version()
        {
            return d_version;
        }

        public string baseVersion()
        {
            return d_baseVersion;
        }

        public void setObjectName(string name)
        {
            d_objectName = name;
        }

        public void setFileData(FileData data)
        {
            d_fileData = data;
        }

        public void setVersion(string message)
        {
            d_version = message;
        }

        public void setBaseVersion(string message)
        {
            d_baseVersion = message;
        }

        /// <summary>
        /// Gives the codec a blank instance and copies none of this instance's fields.
        /// </summary>
        public object CreateNewInstance()
        {
            return new DownloadResponse();
        }

        /// <summary>
        /// Unknown IDs yield null rather than an exception.
        /// </summary>
        public Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeInfo LookupAttributeInfo(int id)
        {
		    switch (id) {
		    case ATTRIBUTE_ID_BASE_VERSION:
			    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_BASE_VERSION];
		    case ATTRIBUTE_ID_FILE_DATA:
			    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_FILE_DATA];
		    case ATTRIBUTE_ID_OBJECT_NAME:
			    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_OBJECT_NAME];
		    case ATTRIBUTE_ID_VERSION:
			    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_VERSION];
		    default:
			    return null; 
		    }
        }

        /// <summary>
        /// An unknown ID throws ArgumentException before the visitor is called, and the result is
        /// otherwise always 0.
        /// </summary>
        public int AccessAttribute(Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId) {
                case ATTRIBUTE_ID_BASE_VERSION:
                    visitor.visitAttribute(d_baseVersion, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BASE_VERSION]);
                    break;
                case ATTRIBUTE_ID_FILE_DATA:
                    visitor.visitAttribute(d_fileData, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FILE_DATA]);
                    break;
                case ATTRIBUTE_ID_OBJECT_NAME:
                    visitor.visitAttribute(d_objectName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_OBJECT_NAME]);
                    break;
                case ATTRIBUTE_ID_VERSION:
                    visitor.visitAttribute(d_version, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VERSION]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Visits base version (ID 2), file data (3), object name (0), then version (1). A visitor
        /// that depends on position sees this order, not ID order.
        /// </summary>
        public int AccessAttributes(Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_baseVersion, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BASE_VERSION]);
            visitor.visitAttribute(d_fileData, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FILE_DATA]);
            visitor.visitAttribute(d_objectName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_OBJECT_NAME]);
            visitor.visitAttribute(d_version, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VERSION]);
            return 0;
        }

        /// <summary>
        /// For ID 3 the manipulator's result is discarded, so d_fileData remains the same object.
        /// The three string IDs store the returned value.
        /// </summary>
        public int ManipulateAttribute(Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId) {
                case ATTRIBUTE_ID_BASE_VERSION:
                    d_baseVersion = manipulator.manipulateAttribute(d_baseVersion, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BASE_VERSION]);
                    break;
                case ATTRIBUTE_ID_FILE_DATA:
                    manipulator.manipulateAttribute(d_fileData, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FILE_DATA]);
                    break;
                case ATTRIBUTE_ID_OBJECT_NAME:
                    d_objectName = manipulator.manipulateAttribute(d_objectName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_OBJECT_NAME]);
                    break;
                case ATTRIBUTE_ID_VERSION:
                    d_version = manipulator.manipulateAttribute(d_version, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VERSION]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Uses the same field order as AccessAttributes. The string fields take the returned
        /// values, and fileData keeps its reference.
        /// </summary>
        public int ManipulateAttributes(Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeManipulator manipulator)
        {
            d_baseVersion = manipulator.manipulateAttribute(d_baseVersion, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BASE_VERSION]);
            manipulator.manipulateAttribute(d_fileData, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FILE_DATA]);
            d_objectName = manipulator.manipulateAttribute(d_objectName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_OBJECT_NAME]);
            d_version = manipulator.manipulateAttribute(d_version, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VERSION]);
            return 0;
        }
    }
}
