/*
 * Carries a name and a user agent string as a two-attribute encodable sequence, and serves as the
 * resolve branch of Request. Application code uses the getters and setters. The codec reads
 * through AccessAttribute or AccessAttributes and writes through ManipulateAttribute or
 * ManipulateAttributes. Each path finds metadata in ATTRIBUTE_INFO_ARRAY by index constant, and
 * Reset returns both strings to empty.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SchemaDownload
{
    using System;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
    using static Talrotrolp.Bravelor.Schema;

    internal class ResolveRequest : IEncodableSequence
    {
        public ResolveRequest()
        {
            init();
        }

        public void Reset()
        {
            init();
        }

        public string name()
        {
            return d_name;
        }

        public string userAgent()
        {
            return d_userAgent;
        }

        public void setUserAgent(string source)
        {
            d_userAgent = source;
        }

        /// <summary>
        /// Stores the value that name() returns.
        /// </summary>
        public void setname(string topic)
        {
            d_name = topic;
        }

        /// <summary>
        /// Returns a new object with empty strings; nothing is copied from this one.
        /// </summary>
        public object CreateNewInstance()
        {
            return new ResolveRequest();
        }

        /// <summary>
        /// Unknown ids give null here. For example, id 1 gives the useragent entry and id 2 gives
        /// null, while AccessAttribute and ManipulateAttribute throw ArgumentException for id 2.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(System.Int32 id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_NAME:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NAME];
                case ATTRIBUTE_ID_USERAGENT:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERAGENT];
                default:
                    return null;
            }
        }

        public int AccessAttribute(AttributeVisitor visitor, System.Int32 attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_NAME:
                    visitor.visitAttribute(d_name, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NAME]);
                    break;
                case ATTRIBUTE_ID_USERAGENT:
                    visitor.visitAttribute(d_userAgent, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERAGENT]);
                    break;
                default:
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Visits the name before the user agent and always returns 0.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_name, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NAME]);
            visitor.visitAttribute(d_userAgent, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERAGENT]);
            return 0;
        }

        /// <summary>
        /// Each case writes the manipulator's return value back into its field, so the manipulator
        /// supplies the new string.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manipulator,
                                           System.Int32 attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_NAME:
                    this.d_name = manipulator.manipulateAttribute(
                        this.d_name,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NAME]);
                    break;
                case ATTRIBUTE_ID_USERAGENT:
                    this.d_userAgent = manipulator.manipulateAttribute(
                        this.d_userAgent,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERAGENT]);
                    break;
                default:
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            this.d_name = manipulator.manipulateAttribute(
                this.d_name,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NAME]);
            this.d_userAgent = manipulator.manipulateAttribute(
                this.d_userAgent,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERAGENT]);
            return 0;
        }


        /// <summary>
        /// Ids equal array positions, so ATTRIBUTE_INFO_ARRAY lists the name first and the user
        /// agent second.
        /// </summary>
        public const int ATTRIBUTE_ID_NAME = 0;

        public const int ATTRIBUTE_ID_USERAGENT = 1;

        public const int ATTRIBUTE_INDEX_NAME = 0;

        public const int ATTRIBUTE_INDEX_USERAGENT = 1;

        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[]
        {
            new AttributeInfo(ATTRIBUTE_ID_NAME, Datatype.STRING, "name"),
            new AttributeInfo(ATTRIBUTE_ID_USERAGENT, Datatype.STRING, "useragent"),
        };

        public const int NUM_ATTRIBUTES = 2;

        public const string CLASS_NAME = "ResolveRequest";// CLASS_NAME

        /// <summary>
        /// Both strings start empty rather than null.
        /// </summary>
        private void init()
        {
            d_userAgent = "";
            d_name = "";
        }

        private string d_name;
        private string d_userAgent;
    }
}
