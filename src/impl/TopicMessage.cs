/*
 * Pairs a topic with the message info produced for it so both travel together; neither can be
 * changed after construction.
 */
namespace Talrotrolp.Bravelor.impl {
    internal class TopicMessage {
        public TopicMessage(TopicImpl topicImpl, MessageInfo info) {
            d_topicImpl = topicImpl;
            d_messageInfo = info;
        }

        public TopicImpl topic() {
            return d_topicImpl;
        }

        public MessageInfo messageInfo() {
            return d_messageInfo;
        }

        TopicImpl d_topicImpl;
        MessageInfo d_messageInfo;
    }
}
