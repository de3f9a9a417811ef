/*
 * Carries a typed list of DeregisterServiceEntry elements as the single attribute of a sequence
 * for the encodable codec. ATTRIBUTE_INFO_ARRAY marks it as a SEQUENCE and supplies a
 * DeregisterServiceEntry instance with it. The visitor and manipulator methods pass the live list
 * cast to IList<DeregisterServiceEntry>. The constructor and Reset share init, which installs a
 * new empty list.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    internal class DeregisterService : IEncodableSequence
    {
        public const int NUM_ATTRIBUTES = 1;
        public const int ATTRIBUTE_ID_LIST = 0;
        public const int ATTRIBUTE_INDEX_LIST = 0;

        public const String CLASS_NAME = "DeregisterService";

        /// <summary>
        /// The DeregisterServiceEntry instance is built once when the type is initialized and is
        /// shared by all DeregisterService objects.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
            {
                new AttributeInfo(
                    ATTRIBUTE_ID_LIST,
                    0,
                    "list",
                    false,
                    new DeregisterServiceEntry(),
                    Schema.Datatype.SEQUENCE)
            };

        private List<DeregisterServiceEntry> d_list;

        public DeregisterService()
        {
            init();
        }

        public void Reset()
        {
            init();
        }

        /// <summary>
        /// Replaces the list rather than clearing it, so a list obtained from list() before Reset
        /// keeps its elements but is detached from this message.
        /// </summary>
        private void init()
        {
            d_list = new List<DeregisterServiceEntry>();
        }

        /// <summary>
        /// Returns the stored list itself; callers fill it directly before encoding.
        /// </summary>
        public List<DeregisterServiceEntry> list()
        {
            return d_list;
        }

        public Object CreateNewInstance()
        {
            return new DeregisterService();
        }

        /// <summary>
        /// Only id 0 resolves; other ids give null, whereas the access and manipulate methods throw
        /// for them.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id) {
            case ATTRIBUTE_ID_LIST:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST];
            default:
                return null;
            }
        }

        /// <summary>
        /// The cast fixes the argument's static type as IList&lt;DeregisterServiceEntry&gt;, which
        /// decides which visitAttribute overload C# binds to.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId) {
            case ATTRIBUTE_ID_LIST:
                visitor.visitAttribute(
                        (IList<DeregisterServiceEntry>)d_list,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
                break;
            default:
                throw new ArgumentException("Invalid attributeid: " +
                        attributeId);
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(
                (IList<DeregisterServiceEntry>)d_list,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            return 0;
        }

        /// <summary>
        /// The manipulator's result is not assigned back, so d_list keeps the same list object and
        /// decoded elements have to be added to it in place.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manipulator,
                                              int attributeId)
        {
            switch (attributeId) {
            case ATTRIBUTE_ID_LIST:
                manipulator.manipulateAttribute(
                        (IList<DeregisterServiceEntry>)d_list,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
                break;
            default:
                throw new ArgumentException("Invalid attributeid: " +
                        attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Same effect as ManipulateAttribute with id 0, and returns 0.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            manipulator.manipulateAttribute(
                (IList<DeregisterServiceEntry>)d_list,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            return 0;
        }
    }
}
