/*
 * Carries one chunk of file data, the raw bytes plus four counters for file and chunk position, as
 * a five-attribute encodable sequence. Application code uses the getters and setters. The codec
 * reads through AccessAttribute or AccessAttributes and writes through ManipulateAttribute or
 * ManipulateAttributes, which store whatever each manipulator call returns. Every path finds field
 * metadata in ATTRIBUTE_INFO_ARRAY by index constant. Fields are visited as chunk number, chunk
 * total, data, file number, file total, which differs from the id order that starts with the file
 * total.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SchemaDownload
{
    using System;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
    using static Talrotrolp.Bravelor.Schema;

    internal class FileData : IEncodableSequence
    {
        public FileData()
        {
            init();
        }

        public void Reset()
        {
            init();
        }

        /// <summary>
        /// Returns the stored array itself, so changes to its elements show up in this object.
        /// </summary>
        public byte[] data()
        {
            return d_data;
        }

        public int fileTotalNumber()
        {
            return d_fileTotalNumber;
        }

        public int fileNumber()
        {
            return d_fileNumber;
        }

        public int chunkTotalNumber()
        {
            return d_chunkTotalNumber;
        }

        public int chunkNumber()
        {
            return d_chunkNumber;
        }

        /// <summary>
        /// Keeps the caller's array reference without copying; passing null replaces the empty
        /// default array with null.
        /// </summary>
        public void setData(byte[] data)
        {
            d_data = data;
        }

        public void setFileTotalNumber(int number)
        {
            d_fileTotalNumber = number;
        }

        public void setFileNumber(int number)
        {
            d_fileNumber = number;
        }

        public void setChunkTotalNumber(int number)
        {
            d_chunkTotalNumber = number;
        }

        public void setChunkNumber(int number)
        {
            d_chunkNumber = number;
        }

        public object CreateNewInstance()
        {
            return new FileData();
        }

        /// <summary>
        /// Unknown ids give null. For example, id 4 maps to the data entry at index 4, and id 5
        /// gives null.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_CHUNK_NUMBER:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHUNK_NUMBER];
                case ATTRIBUTE_ID_CHUNK_TOTAL_NUMBER:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHUNK_TOTAL_NUMBER];
                case ATTRIBUTE_ID_DATA:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DATA];
                case ATTRIBUTE_ID_FILE_NUMBER:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FILE_NUMBER];
                case ATTRIBUTE_ID_FILE_TOTAL_NUMBER:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FILE_TOTAL_NUMBER];
            }
            return null;
        }

        /// <summary>
        /// Unlike LookupAttributeInfo, an unknown id throws ArgumentException here instead of
        /// returning null.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_CHUNK_NUMBER:
                    visitor.visitAttribute(d_chunkNumber, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHUNK_NUMBER]);
                    break;
                case ATTRIBUTE_ID_CHUNK_TOTAL_NUMBER:
                    visitor.visitAttribute(d_chunkTotalNumber, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHUNK_TOTAL_NUMBER]);
                    break;
                case ATTRIBUTE_ID_DATA:
                    visitor.visitAttribute(d_data, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DATA]);
                    break;
                case ATTRIBUTE_ID_FILE_NUMBER:
                    visitor.visitAttribute(d_fileNumber, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FILE_NUMBER]);
                    break;
                case ATTRIBUTE_ID_FILE_TOTAL_NUMBER:
                    visitor.visitAttribute(d_fileTotalNumber, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FILE_TOTAL_NUMBER]);
                    break;
                default:
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Visits all five fields in a fixed order and returns 0. The order follows the case order
        /// of the switch above, not the id numbering.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_chunkNumber, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHUNK_NUMBER]);
            visitor.visitAttribute(d_chunkTotalNumber, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHUNK_TOTAL_NUMBER]);
            visitor.visitAttribute(d_data, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DATA]);
            visitor.visitAttribute(d_fileNumber, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FILE_NUMBER]);
            visitor.visitAttribute(d_fileTotalNumber, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FILE_TOTAL_NUMBER]);
            return 0;
        }

        /// <summary>
        /// Each case stores the manipulator's return value back into its field, so the manipulator
        /// supplies the new value. Ids outside 0 to 4 throw ArgumentException.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_CHUNK_NUMBER:
                    this.d_chunkNumber = manipulator.manipulateAttribute(
                    this.d_chunkNumber,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHUNK_NUMBER]);
                    break;
                case ATTRIBUTE_ID_CHUNK_TOTAL_NUMBER:
                    this.d_chunkTotalNumber = manipulator.manipulateAttribute(
                    this.d_chunkTotalNumber,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHUNK_TOTAL_NUMBER]);
                    break;
                case ATTRIBUTE_ID_DATA:
                    this.d_data = manipulator.manipulateAttribute(
                    this.d_data,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DATA]);
                    break;
                case ATTRIBUTE_ID_FILE_NUMBER:
                    this.d_fileNumber = manipulator.manipulateAttribute(
                    this.d_fileNumber,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FILE_NUMBER]);
                    break;
                case ATTRIBUTE_ID_FILE_TOTAL_NUMBER:
                    this.d_fileTotalNumber = manipulator.manipulateAttribute(
                    this.d_fileTotalNumber,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FILE_TOTAL_NUMBER]);
                    break;
                default:
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Runs the five manipulations in the same order as AccessAttributes, each result replacing
        /// its field.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            this.d_chunkNumber = manipulator.manipulateAttribute(
            this.d_chunkNumber,
            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHUNK_NUMBER]);
            this.d_chunkTotalNumber = manipulator.manipulateAttribute(
            this.d_chunkTotalNumber,
            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHUNK_TOTAL_NUMBER]);
            this.d_data = manipulator.manipulateAttribute(
            this.d_data,
            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DATA]);
            this.d_fileNumber = manipulator.manipulateAttribute(
            this.d_fileNumber,
            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FILE_NUMBER]);
            this.d_fileTotalNumber = manipulator.manipulateAttribute(
            this.d_fileTotalNumber,
            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FILE_TOTAL_NUMBER]);
            return 0;
        }

        /// <summary>
        /// Ids and indexes match one for one, so ATTRIBUTE_INFO_ARRAY must list entries in id
        /// order: file total, file number, chunk total, chunk number, data.
        /// </summary>
        public const int NUM_ATTRIBUTES = 5;
        public const int ATTRIBUTE_ID_FILE_TOTAL_NUMBER = 0;
        public const int ATTRIBUTE_ID_FILE_NUMBER = 1;
        public const int ATTRIBUTE_ID_CHUNK_TOTAL_NUMBER = 2;
        public const int ATTRIBUTE_ID_CHUNK_NUMBER = 3;
        public const int ATTRIBUTE_ID_DATA = 4;

        public const int ATTRIBUTE_INDEX_FILE_TOTAL_NUMBER = 0;
        public const int ATTRIBUTE_INDEX_FILE_NUMBER = 1;
        public const int ATTRIBUTE_INDEX_CHUNK_TOTAL_NUMBER = 2;
        public const int ATTRIBUTE_INDEX_CHUNK_NUMBER = 3;
        public const int ATTRIBUTE_INDEX_DATA = 4;
        /// <summary>
        /// The name strings are written with mixed casing and must be kept as they are. The data
        /// entry passes three more arguments to AttributeInfo beyond its id, type and name.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[]
        {
        new AttributeInfo(ATTRIBUTE_ID_FILE_TOTAL_NUMBER, Datatype.INT32, "filetotalnumber"),
        new AttributeInfo(ATTRIBUTE_ID_FILE_NUMBER, Datatype.INT32, "fileNumber"),
        new AttributeInfo(ATTRIBUTE_ID_CHUNK_TOTAL_NUMBER, Datatype.INT32, "chunktotalnumber"),
        new AttributeInfo(ATTRIBUTE_ID_CHUNK_NUMBER, Datatype.INT32, "chunknumber"),
        new AttributeInfo(ATTRIBUTE_ID_DATA, Datatype.BYTEARRAY, "data", true, (byte)0, Schema.Datatype.CHAR)
        };

        public const string CLASS_NAME = "FileData";// CLASS_NAME

        /// <summary>
        /// Data starts as an empty array rather than null, and all four counters start at 0.
        /// </summary>
        private void init()
        {
            d_data = new byte[0];
            d_fileTotalNumber = 0;
            d_fileNumber = 0;
            d_chunkTotalNumber = 0;
            d_chunkNumber = 0;
        }

        private byte[] d_data;
        private int d_fileTotalNumber;
        private int d_fileNumber;
        private int d_chunkTotalNumber;
        private int d_chunkNumber;
    }
}
