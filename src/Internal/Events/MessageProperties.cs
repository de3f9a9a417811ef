using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal.Events {
    /// <summary>
    /// What a test message carries besides its content: correlation ids, receive time, request id,
    /// service, recap kind and fragment. The defaults give one new correlation id and no time.
    /// </summary>
    internal class MessageProperties {
        public MessageProperties() {
            CorrelationIds = new List<CorrelationID> { new CorrelationID() };
            RecapType = Message.Recap.NONE;
            FragmentType = Message.Fragment.NONE;
        }

        public IList<CorrelationID> CorrelationIds { get; set; }

        public DateTime? TimeReceived { get; set; }

        public string RequestId { get; set; }

        public ServiceImpl Service { get; set; }

        public Message.Recap RecapType { get; set; }

        public Message.Fragment FragmentType { get; set; }
    }
}
