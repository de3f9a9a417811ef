/*
 * Holds an error with a text message, an integer code, a text id and a retryable flag, and exposes
 * them to the codec through IEncodableSequence. The codec reads fields by passing an
 * AttributeVisitor to AccessAttribute or AccessAttributes, and writes them by passing an
 * AttributeManipulator whose return values are stored back into the properties. Each attribute ID
 * selects its AttributeInfo from ATTRIBUTE_INFO_ARRAY. The constructor and Reset both call Init,
 * so a fresh instance and a reused one start from the same defaults.
 */
using System.Text;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apirdpauth
{
    /// <summary>
    /// This is a sequence type, so all four attributes are present together, unlike the choice
    /// types that hold only one branch.
    /// </summary>
    internal sealed class Error : IEncodableSequence
    {
        public Error()
        {
            // Runs the same defaulting as Reset, so a new Error never starts with null strings.
            Init();
        }
        /// <summary>
        /// Matches the four entries in ATTRIBUTE_INFO_ARRAY and the four IDs below, so all of them
        /// have to change together.
        /// </summary>
        public const int NUM_ATTRIBUTES = 4;

        /// <summary>
        /// Each ID equals the matching ATTRIBUTE_INDEX value, so an ID of 2 resolves to the third
        /// array entry, the one named id. Adding or reordering attributes means keeping the IDs,
        /// the indexes and the array order in step.
        /// </summary>
        private const int ATTRIBUTE_ID_MESSAGE = 0;
        private const int ATTRIBUTE_ID_CODE = 1;
        private const int ATTRIBUTE_ID_ID = 2;
        private const int ATTRIBUTE_ID_RETRYABLE = 3;

        private const int ATTRIBUTE_INDEX_MESSAGE = 0;
        private const int ATTRIBUTE_INDEX_CODE = 1;
        private const int ATTRIBUTE_INDEX_ID = 2;
        private const int ATTRIBUTE_INDEX_RETRYABLE = 3;

        public string message
        {
            get;
            set;
        }

        public int code
        {
            get;
            set;
        }

        public string id
        {
            get;
            set;
        }

        public bool retryable
        {
            get;
            set;
        }

        /// <summary>
        /// Get a human-readable description of this object.
        /// </summary>
        public override string ToString()
        {
            // For a default instance this yields "Error = {message: , code: 0, id: , retryable:
            // False}", because an empty string appends nothing and a bool formats as False.
            StringBuilder builder = new StringBuilder();
            builder.Append("Error = {");
            builder.Append("message: " + message + ", ");
            builder.Append(string.Format("code: {0}, ", code));
            builder.Append("id: " + id + ", ");
            builder.Append(string.Format("retryable: {0}", retryable));
            builder.Append("}");
            return builder.ToString();
        }

        /// <summary>
        /// Strings default to empty rather than null and the flag defaults to false; Reset relies
        /// on this to clear a reused instance.
        /// </summary>
        private void Init()
        {
            message = string.Empty;
            code = 0;
            id = string.Empty;
            retryable = false;
        }

        /// <summary>
        /// The attributes of this Sequence Type.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
			new AttributeInfo(ATTRIBUTE_ID_MESSAGE,
			                          4,
			                          "message",
			                          false),
			new AttributeInfo(ATTRIBUTE_ID_CODE,
			                          1,
			                          "code",
			                          false),
			new AttributeInfo(ATTRIBUTE_ID_ID,
			                          4,
			                          "id",
			                          false),
			new AttributeInfo(ATTRIBUTE_ID_RETRYABLE,
			                          1,
			                          "retryable",
			                          false),
		};

        /// <summary>
        /// Gives the codec a fresh default Error; nothing is copied from this instance.
        /// </summary>
        object IEncodable.CreateNewInstance()
        {
            return new Error();
        }

        /// <summary>
        /// Puts back the defaults from Init and discards any decoded values.
        /// </summary>
        void IEncodable.Reset()
        {
            Init();
        }

        /// <summary>
        /// Maps an ID to its metadata; any ID outside 0 to 3 throws ArgumentOutOfRangeException
        /// instead of returning null.
        /// </summary>
        AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_MESSAGE:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE];
                    }
                case ATTRIBUTE_ID_CODE:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE];
                    }
                case ATTRIBUTE_ID_ID:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ID];
                    }
                case ATTRIBUTE_ID_RETRYABLE:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RETRYABLE];
                    }
                default:
                    throw new System.ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
            }
        }

        /// <summary>
        /// Passes one current value and its AttributeInfo to the visitor without changing this
        /// object. It returns 0 for every handled ID and throws for an unknown one.
        /// </summary>
        int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_MESSAGE:
                    {
                        visitor.visitAttribute(message,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE]);
                        break;
                    }
                case ATTRIBUTE_ID_CODE:
                    {
                        visitor.visitAttribute(code,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE]);
                        break;
                    }
                case ATTRIBUTE_ID_ID:
                    {
                        visitor.visitAttribute(id,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ID]);
                        break;
                    }
                case ATTRIBUTE_ID_RETRYABLE:
                    {
                        visitor.visitAttribute(retryable,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RETRYABLE]);
                        break;
                    }
                default:
                    throw new System.ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Visits all four attributes in the fixed order message, code, id, retryable, which is
        /// also the array order.
        /// </summary>
        int IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(message,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE]);
            visitor.visitAttribute(code,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE]);
            visitor.visitAttribute(id,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ID]);
            visitor.visitAttribute(retryable,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RETRYABLE]);
            return 0;
        }

        /// <summary>
        /// Each property is replaced with whatever the manipulator returns, because string, int and
        /// bool values cannot be changed in place. A manipulator that returns its input unchanged
        /// leaves the property as it was.
        /// </summary>
        int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_MESSAGE:
                    {
                        message = manipulator.manipulateAttribute(message,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE]);
                        break;
                    }
                case ATTRIBUTE_ID_CODE:
                    {
                        code = manipulator.manipulateAttribute(code,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE]);
                        break;
                    }
                case ATTRIBUTE_ID_ID:
                    {
                        id = manipulator.manipulateAttribute(id,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ID]);
                        break;
                    }
                case ATTRIBUTE_ID_RETRYABLE:
                    {
                        retryable = manipulator.manipulateAttribute(retryable,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RETRYABLE]);
                        break;
                    }
                default:
                    throw new System.ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Writes all four attributes in the same fixed order as AccessAttributes and returns 0.
        /// </summary>
        int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator)
        {
            message = manipulator.manipulateAttribute(message,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE]);
            code = manipulator.manipulateAttribute(code,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE]);
            id = manipulator.manipulateAttribute(id,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ID]);
            retryable = manipulator.manipulateAttribute(retryable,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RETRYABLE]);
            return 0;
        }

    }
}
