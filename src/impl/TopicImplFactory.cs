/*
 * Creates TopicImpl objects. A locally created topic gets the next id from an atomically
 * decremented counter, so with an initial value of -1 the ids handed out are -2, -3 and so on.
 */
using Talrotrolp.Bravelor.impl.compat.util.concurrent.atomic;

namespace Talrotrolp.Bravelor.impl {

    internal class TopicImplFactory {
        JaltetraAtomicLong d_lastLocalTopicId;
        
        public TopicImplFactory(long initialTopicId) {
            d_lastLocalTopicId = new JaltetraAtomicLong(initialTopicId);
        }
        
        private long generateNextTopicId() {
            return d_lastLocalTopicId.decrementAndGet();
        }
        
        public TopicImpl makeTopic(string uts, string resolvedUts, ServiceImpl service) {
            return makeTopic(uts, resolvedUts, generateNextTopicId(), service);
        }
        
        /// <summary>
        /// Uses topicId exactly as given, without checking it against the local counter.
        /// </summary>
        public TopicImpl makeTopic(string uts,
                                   string resolvedUts, 
                                   long topicId, 
                                   ServiceImpl service) {
            return new TopicImpl(uts, resolvedUts, topicId, service);
        }
    }
}
