namespace Talrotrolp.Bravelor.impl.infr.msg {
    using System.Collections.Generic;
    using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
    using Talrotrolp.Bravelor.impl.infr.util;
    // This file is auto generated.  DO NOT EDIT.
    using System;

    internal class TopicAvailableEvent : EncodeableSequence, Encodeable, ICloneable {

        public const int NUM_ATTRIBUTES   = 1;

        public const int ATTRIBUTE_ID_LIST   = 0;

        public const int ATTRIBUTE_INDEX_LIST
             = 0;

        public const string CLASS_NAME = "TopicAvailableEvent";

        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
                 {

            new AttributeInfo(ATTRIBUTE_ID_LIST, 0,
                    "list",
                    false,
                    new TopicEventEntry(),Schema.Datatype.SEQUENCE) // EncodeableSequence
        
               };


        private IList<TopicEventEntry> d_list;

        public TopicAvailableEvent() {
            init();
        }

        public void reset() {
            init();
        }


        private void init() {

            d_list = new List<TopicEventEntry>();
            }

        public IList<TopicEventEntry>
             list() {
            return d_list;
        }

        // generated code
        public object Clone() {
            throw new NotSupportedException();
        }

        // generated code
        public AttributeInfo LookupAttributeInfo(int id) {
            switch (id) {
                case ATTRIBUTE_ID_LIST: {
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST];
                }
            }
            return null;
        }

        // generated code
        public int AccessAttribute(
                AttributeVisitor visitor,
                int attributeId) {
            switch (attributeId) {
                case ATTRIBUTE_ID_LIST: {
                    visitor.visitAttribute<TopicEventEntry>(d_list,
                                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
                    break;
                }
                default: {
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
                }
            }
            return (int)ResultCode.SUCCESS;
        }

        // generated code
        public int AccessAttributes(
                AttributeVisitor visitor) {
            visitor.visitAttribute<TopicEventEntry>(d_list,
                                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            return (int) ResultCode.SUCCESS;
        }

        // generated code
        public int ManipulateAttribute(
                AttributeManipulator manipulator,
                int attributeId) {
            switch (attributeId) {
                case ATTRIBUTE_ID_LIST: {
                    manipulator.manipulateAttribute<TopicEventEntry>(
                    d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
                    break;
                }
                default: {
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
                }
            }
            return (int) ResultCode.SUCCESS;

        }


        // generated code
        public int ManipulateAttributes(
                AttributeManipulator manipulator) {
            manipulator
                .manipulateAttribute<TopicEventEntry>(
                    d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            return (int) ResultCode.SUCCESS;
        }

    } // end class TopicAvailableEvent
} // end namespace Talrotrolp.Bravelor.impl.infr.msg
