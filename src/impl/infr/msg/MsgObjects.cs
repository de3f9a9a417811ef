/*
 * Two codec message classes, ObjectIdResolveResult and DeleteTopicEntry, expose their fields to
 * encoders and decoders through visitor and manipulator callbacks. Each attribute has an id
 * constant, an index constant into ATTRIBUTE_INFO_ARRAY, and metadata in that array. The
 * single-attribute methods switch on the id, while the bulk methods visit every attribute in a
 * fixed order. Access methods only hand values to the visitor. Manipulate methods store the
 * returned value for ints, longs and strings, but pass object fields to be filled in place.
 */
using System;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
    internal class ObjectIdResolveResult : EncodeableSequence, Encodeable, ICloneable
    {
        /// <summary>
        /// Each id equals its index, so ATTRIBUTE_INFO_ARRAY[id] is the entry for that id; the
        /// array order must stay in line with the INDEX constants.
        /// </summary>
        public const int NUM_ATTRIBUTES = 4;
        public const int ATTRIBUTE_ID_TOPIC_STRING = 0;
        public const int ATTRIBUTE_ID_RESOLVE_ERROR = 1;
        public const int ATTRIBUTE_ID_RESOLVED_TOPIC_STRING = 2;
        public const int ATTRIBUTE_ID_CORRELATION_ID = 3;
        public const int ATTRIBUTE_INDEX_TOPIC_STRING = 0;
        public const int ATTRIBUTE_INDEX_RESOLVE_ERROR = 1;
        public const int ATTRIBUTE_INDEX_RESOLVED_TOPIC_STRING = 2;
        public const int ATTRIBUTE_INDEX_CORRELATION_ID = 3;
        public const string CLASS_NAME = "ObjectIdResolveResult";
        public static AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[]
            {
                new AttributeInfo(ATTRIBUTE_ID_TOPIC_STRING, 4, "topicString"),
                new AttributeInfo(ATTRIBUTE_ID_RESOLVE_ERROR, 0, "resolveError"),
                new AttributeInfo(ATTRIBUTE_ID_RESOLVED_TOPIC_STRING, 4, "resolvedTopicString"),
                new AttributeInfo(ATTRIBUTE_ID_CORRELATION_ID, 1, "correlationid"),
            };
        private string d_topicString;
        private string d_resolvedTopicString;
        /// <summary>
        /// Null after init and stays null until it is set or created by ManipulateAttribute.
        /// </summary>
        internal ErrorInfo d_errorInfo;
        internal int d_correlationId;
        public ObjectIdResolveResult()
        {
            init();
        }
        public void reset()
        {
            init();
        }
        /// <summary>
        /// Strings start empty, not null, and the correlation id starts at 0; reset goes back to
        /// these values.
        /// </summary>
        private void init()
        {
            d_correlationId = 0;
            d_errorInfo = null;
            d_topicString = "";
            d_resolvedTopicString = "";
        }
        public int correlationId()
        {
            return d_correlationId;
        }
        public string resolvedTopicString()
        {
            return d_resolvedTopicString;
        }
        public string topicString()
        {
            return d_topicString;
        }
        public ErrorInfo errorInfo()
        {
            return d_errorInfo;
        }
        public void setCorrelationId(int id)
        {
            d_correlationId = id;
        }
        public void setResolvedTopicString(string source)
        {
            d_resolvedTopicString = source;
        }
        public void setTopicString(string topic)
        {
            d_topicString = topic;
        }
        public void setErrorInfo(ErrorInfo info)
        {
            d_errorInfo = info;
        }
        /// <summary>
        /// Cloning is not supported: every call throws.
        /// </summary>
        public object Clone()
        {
            throw new Exception("Clone not supported");
        }
        /// <summary>
        /// An unknown id returns null here, whereas AccessAttribute and ManipulateAttribute throw
        /// ArgumentException for it.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch ((id))
            {
                case ATTRIBUTE_ID_CORRELATION_ID:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CORRELATION_ID];
                case ATTRIBUTE_ID_RESOLVE_ERROR:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVE_ERROR];
                case ATTRIBUTE_ID_TOPIC_STRING:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING];
                case ATTRIBUTE_ID_RESOLVED_TOPIC_STRING:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVED_TOPIC_STRING];
            }
            return null;
        }
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch ((attributeId))
            {
                case ATTRIBUTE_ID_CORRELATION_ID:
                    visitor.visitAttribute(d_correlationId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CORRELATION_ID]);
                    break;
                case ATTRIBUTE_ID_RESOLVE_ERROR:
                    visitor.visitAttribute( d_errorInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVE_ERROR]);
                    break;
                case ATTRIBUTE_ID_TOPIC_STRING:
                    visitor.visitAttribute(d_topicString, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING]);
                    break;
                case ATTRIBUTE_ID_RESOLVED_TOPIC_STRING:
                    visitor.visitAttribute(d_resolvedTopicString, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVED_TOPIC_STRING]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }
        /// <summary>
        /// Visits in the order correlation id, resolved topic, error, topic, which differs from the
        /// id order; ManipulateAttributes reads in the same order.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_correlationId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CORRELATION_ID]);
            visitor.visitAttribute(d_resolvedTopicString, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVED_TOPIC_STRING]);

            visitor.visitAttribute( d_errorInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVE_ERROR]);
            visitor.visitAttribute(d_topicString, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING]);
  
            return 0;
        }
        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch ((attributeId))
            {
                case ATTRIBUTE_ID_CORRELATION_ID:
                    d_correlationId = manipulator.manipulateAttribute(d_correlationId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CORRELATION_ID]);
                    break;
                case ATTRIBUTE_ID_RESOLVE_ERROR:
                    // A fresh ErrorInfo replaces the old one before it goes to the manipulator, so
                    // the value is filled into a new object and not the previous one.
                    d_errorInfo = new ErrorInfo();
                    manipulator.manipulateAttribute(d_errorInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVE_ERROR]);
                    break;
                case ATTRIBUTE_ID_TOPIC_STRING:
                    d_topicString = manipulator.manipulateAttribute(d_topicString, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING]);
                    break;
                case ATTRIBUTE_ID_RESOLVED_TOPIC_STRING:
                    d_resolvedTopicString = manipulator.manipulateAttribute(d_resolvedTopicString, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVED_TOPIC_STRING]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }
        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            d_correlationId = manipulator.manipulateAttribute(d_correlationId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CORRELATION_ID]);
            d_resolvedTopicString = manipulator.manipulateAttribute(d_resolvedTopicString, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVED_TOPIC_STRING]);
            // The current d_errorInfo reference is handed over as it is and is not reassigned;
            // unlike ManipulateAttribute, no new ErrorInfo is created here.
            manipulator.manipulateAttribute(d_errorInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVE_ERROR]);
            d_topicString = manipulator.manipulateAttribute(d_topicString, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING]);
            return 0;
        }
    }
    /// <summary>
    /// Result of deleting one topic: a result code object and a 64-bit topic id, exposed through
    /// the same visitor and manipulator pattern as above.
    /// </summary>
    internal class DeleteTopicEntry : EncodeableSequence, Encodeable, ICloneable
    {
        public const int NUM_ATTRIBUTES = 2;
        public const int ATTRIBUTE_ID_RESULT_CODE = 0;
        public const int ATTRIBUTE_ID_TOPIC_ID = 1;

        public const int ATTRIBUTE_INDEX_RESULT_CODE = 0;
        public const int ATTRIBUTE_INDEX_TOPIC_ID = 1;
        public const string CLASS_NAME = "DeleteTopicEntry";
        public static AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
	        new AttributeInfo[]
		        {
                    new AttributeInfo(ATTRIBUTE_ID_RESULT_CODE, 0, "resultCode"),
                    new AttributeInfo(ATTRIBUTE_ID_TOPIC_ID, 1, "topicId")
                    };

        private Int64 d_topicId;
        private ResultCode d_resultCode;
        
        public DeleteTopicEntry()
        {
            init();
        }

        public virtual void reset()
        {
            init();
        }

        private void init()
        {
            // Each init creates a new ResultCode, so reset does not reuse the object an earlier
            // caller may still hold.
            d_resultCode = new ResultCode();
            d_topicId = 0;
        }

        public virtual ResultCode resultCode()
        {
            return d_resultCode;
        }
        public virtual Int64 topicId()
        {
            return d_topicId;
        }

        /// <summary>
        /// Cloning is not supported: every call throws.
        /// </summary>
        public object Clone()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public virtual AttributeInfo LookupAttributeInfo(int id)
        {
            switch ((id))
            {
                case ATTRIBUTE_ID_RESULT_CODE:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE];
                case ATTRIBUTE_ID_TOPIC_ID:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID];
            }
            return null;
        }

        public virtual int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch ((attributeId))
            {
                case ATTRIBUTE_ID_RESULT_CODE:
                    visitor.visitAttribute(d_resultCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
                    break;
                case ATTRIBUTE_ID_TOPIC_ID:
                    visitor.visitAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// The order is result code, then topic id, which is the id order and the order
        /// ManipulateAttributes uses.
        /// </summary>
        public virtual int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_resultCode,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);

            visitor.visitAttribute(d_topicId,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);

            return 0;
        }

        public virtual int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch ((attributeId))
            {
                case ATTRIBUTE_ID_RESULT_CODE:
                    // The result code is filled in place; only the topic id is reassigned from the
                    // manipulator's return value.
                    manipulator.manipulateAttribute(d_resultCode,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
                    break;
                case ATTRIBUTE_ID_TOPIC_ID:
                    d_topicId = manipulator.manipulateAttribute(d_topicId,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);

            }
            return 0;
        }

        public virtual int ManipulateAttributes(AttributeManipulator manipulator)
        {
            manipulator.manipulateAttribute(d_resultCode,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);

            d_topicId = manipulator.manipulateAttribute(d_topicId,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);

            return 0;
        }
    }
}
