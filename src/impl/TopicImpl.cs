/*
 * Holds the per-topic state of a session: the topic strings and id, the owning service, an active
 * flag, a subscription state and a sequence number. The subscription state is read and changed
 * only under a lock on the instance. The sequence number and allocation count go through atomic
 * integers, and the active flag is volatile, so these can be used from several threads. The
 * string, service and sequence-number-state fields have no such guard. A negative topic id marks a
 * topic created locally by TopicImplFactory.
 */
using Talrotrolp.Bravelor.impl.compat.util.concurrent.atomic;

namespace Talrotrolp.Bravelor.impl {
    internal sealed class TopicImpl : Topic {
        //SUBSCRIBED User can publish messages on this topic
        //MAY_BE_SUBSCRIBED Before knowing disposition of the topic
        //NOT_SUBSCRIBED Topic is not of interest - no subscription
        public enum TopicState {
            SUBSCRIBED,
            MAY_BE_SUBSCRIBED,
            NOT_SUBSCRIBED
        };
        
        public enum SequenceNumberState {
            SEQUENCE_NUMBER_NOT_SET = 0,
            LOCAL_SEQUENCE_NUMBER = 1,
            GLOBAL_SEQUENCE_NUMBER = 2
        };

        private string d_uts;
        private string d_resolvedUts;
        private long d_topicId;
        /// <summary>
        /// Counts allocate calls. isAllocated is true once allocate has been called at least once,
        /// and allocate returns the new count, so the first call returns 1.
        /// </summary>
        JaltetraAtomicInteger d_allocated;
        private volatile bool d_isActive;
        private JaltetraAtomicInteger d_sequenceNumber;
        private ServiceImpl d_service;
        private TopicState d_state;
        private bool d_isTopicAnnouncementTopic;
        private SequenceNumberState d_sequenceNumberState;
    		
        public TopicImpl(string uts, string resolvedUts, long topicId, ServiceImpl service) {
            d_uts = uts;
            d_resolvedUts = resolvedUts;
            d_topicId = topicId;
            d_allocated = new JaltetraAtomicInteger(0);
            d_isActive = false;
            d_sequenceNumber = new JaltetraAtomicInteger(0);
            d_service = service;
            // A new topic starts unsubscribed and inactive, with sequence number 0.
            d_state = TopicState.NOT_SUBSCRIBED;
            
            d_isTopicAnnouncementTopic =
                TopicStringUtil.isTopicAnnouncementTopic(d_resolvedUts);

            d_sequenceNumberState = SequenceNumberState.SEQUENCE_NUMBER_NOT_SET;
        }
    	
        /// <summary>
        /// The announcement flag is recomputed because it is derived from the resolved string being
        /// replaced.
        /// </summary>
        public void update(string resolvedUts, ServiceImpl service,
                           bool isActive) {
            d_resolvedUts = resolvedUts;
            d_isTopicAnnouncementTopic =
                TopicStringUtil.isTopicAnnouncementTopic(d_resolvedUts);

            d_service = service;
            d_isActive = isActive;
        }

        public string uts() {
            return d_uts;
        }

        public string resolvedUts() {
            return d_resolvedUts;
        }

        public long topicId() {
            return d_topicId;
        }
        
        public bool isAllocated() {
            return d_allocated.get() != 0;
        }
        
        public int allocate() {
            return d_allocated.incrementAndGet();
        }
        
        public bool IsActive() {
            return d_isActive;
        }
        
        public Service Service { get { return d_service; } }
        
        public TopicState state() {
            lock(this) {
                return d_state;
            }
        }
        
        public SequenceNumberState sequenceNumberState() {
            return d_sequenceNumberState;
        }
        
        /// <summary>
        /// Here a control topic is exactly a topic announcement topic.
        /// </summary>
        public bool isControlTopic() {
            return isTopicAnnouncementTopic();
        }

        public bool isTopicAnnouncementTopic() {
            return d_isTopicAnnouncementTopic;
        }
        
        public void setUts(string uts) {
            d_uts = uts;
        }
    	
        /// <summary>
        /// Raises the sequence number to newSequenceNumber but never lowers it, and returns the
        /// last value read. Example: at 5, asking for 8 sets 8 and returns 8; at 10, asking for 8
        /// returns 10 unchanged.
        /// </summary>
        public int increaseSequenceNumber(int newSequenceNumber) {
            if(d_sequenceNumber.get() >= newSequenceNumber) {
                return d_sequenceNumber.get(); //unchanged
            }

            int expectedValue = d_sequenceNumber.get();
            int exchangedValue = 0;
            bool valueSet = false;
            do {
                exchangedValue = expectedValue;
                // If another thread changed the value between the read and this compare-and-set,
                // the set fails. The loop then retries with the fresh value only while that value
                // is still not above the target.
                valueSet = d_sequenceNumber.compareAndSet(exchangedValue, newSequenceNumber);
                expectedValue = d_sequenceNumber.get();

            // try again if
            // - the number wasn't set
            // - an updated number wasn't already set which is higher than the one we are trying to set
            } while(!valueSet && expectedValue <= newSequenceNumber);

            return expectedValue;
            // post: return newSequenceNumber or any number higher which has been set by another thread
        }

        public void setSequenceNumberState(SequenceNumberState sequenceNumberState) {
            d_sequenceNumberState = sequenceNumberState;
        }

        public void setActive(bool flag) {
            d_isActive = flag;
        }
    	
        /// <summary>
        /// An incr of 0 only initialises: it moves 0 to 1 and returns 1, and otherwise returns the
        /// current value unchanged (at 7 it returns 7). Any other incr is added atomically, so 7
        /// with incr 2 gives 9.
        /// </summary>
        public int incrementSequenceNumber(int incr) {
            if(incr == 0 ){
                bool update = d_sequenceNumber.compareAndSet(0, 1);
                if(!update)
                    return d_sequenceNumber.get();
                return 1;
            }
            return d_sequenceNumber.addAndGet(incr);
        }

        /// <summary>
        /// Unlike increaseSequenceNumber, this sets the value unconditionally and so can lower it;
        /// it returns the previous value.
        /// </summary>
        public int getAndSetSequenceNumber(int newSeqNumber) {
            return d_sequenceNumber.getAndSet(newSeqNumber);
        }

        public void clearService() {
            d_service = null;
        }
        
        /// <summary>
        /// Moves the subscription state only if it currently equals expect, for example from
        /// NOT_SUBSCRIBED to MAY_BE_SUBSCRIBED. Otherwise it changes nothing and returns false.
        /// </summary>
        public bool compareAndSet(TopicState expect, TopicState update) {
            lock(this) {

                if (expect == d_state) {
                    d_state = update;
                    return true;
                }
                return false;
            }
        }

        public TopicState getAndSetState(TopicState newState) {
            lock(this) {
                TopicState oldState = d_state;
                d_state = newState;
                return oldState;
            }
        }

        public bool isGlobalSequenceNumber() {
            return false;
        }

        /// <summary>
        /// True for ids from TopicImplFactory's local counter, which counts down from the
        /// registry's start of -1, giving -2, -3 and so on.
        /// </summary>
        public bool isLocallyCreated() {
            return d_topicId < 0;
        }
        
    }
}
