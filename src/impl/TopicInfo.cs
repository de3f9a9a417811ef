/*
 * Tracks one topic through resolution: the topic string as given, its resolved form, a correlation
 * id, an optional numeric topic id, and the message and service attached later. A new instance
 * starts UNRESOLVED with the resolved string equal to the original, and the setters update the
 * changeable parts as resolution goes on.
 */
namespace Talrotrolp.Bravelor.impl 
{
    internal sealed class TopicInfo 
    {
        public TopicInfo(string uts, CorrelationID correlationID, long? topicId) 
        {
            d_uts = uts;
            d_resolvedUts = uts;
            d_cid = correlationID;
            d_topicId = topicId;
            d_status = ResolutionStatus.UNRESOLVED;
            d_service = null;
        }

        public string uts() 
        {
            return d_uts;
        }

        public CorrelationID cid()
        {
            return d_cid;
        }

        public long? topicId() 
        {
            return d_topicId;
        }

        public MessageImpl msg() 
        {
            return d_msg;
        }

        public ResolutionStatus status() 
        {
            return d_status;
        }

        public string resolvedUts() 
        {
            return d_resolvedUts;
        }

        public ServiceImpl service() 
        {
            return d_service;
        }

        public void setTopicId(long? topicId) 
        {
            d_topicId = topicId;
        }

        public void setMsg(MessageImpl msg) 
        {
            d_msg = msg;
        }

        public void setResolutionStatus(ResolutionStatus status) 
        {
            d_status = status;
        }

        public void setResolvedUts(string resolvedUts) 
        {
            d_resolvedUts = resolvedUts;
        }

        public void setService(ServiceImpl service) 
        {
            d_service = service;
        }

        public override string ToString()
        {
            // Shows the resolved string when it is set and non-empty, otherwise the original, so
            // setting the resolved string to null or "" falls back to the topic as given.
            if (d_resolvedUts != null && d_resolvedUts.Length > 0)
            {
                return d_resolvedUts;
            }
            else
            {
                return d_uts;
            }            
        }
        private readonly string d_uts;
        private string d_resolvedUts;
        private readonly CorrelationID d_cid = null;
        private long? d_topicId;
        private MessageImpl d_msg;
        private ResolutionStatus d_status;
        private ServiceImpl d_service;
    }
}
