/*
 * Pairs each message info with the MessageProperties at the same index. The MessageImpl takes its
 * correlation ids, received time, request id, service, recap kind and fragment from those
 * properties instead of from the header.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Test;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Events {
    internal class WritableGenericEventIterator : IMessageIterator {
        private readonly IReadOnlyList<IPublishMessageInfo> messages;
        private readonly IReadOnlyList<MessageProperties> propertiesList;
        private readonly int numValues;

        private int currIndex;

        public WritableGenericEventIterator(List<IPublishMessageInfo> messages, List<MessageProperties> properties) {
            Precondition.ParameterNotNull(messages, nameof(messages));
            Precondition.ParameterNotNull(properties, nameof(properties));
            // Both lists are copied, so later appends to the event are not seen.
            this.messages = new List<IPublishMessageInfo>(messages);
            propertiesList = new List<MessageProperties>(properties);
            // The count comes from the messages; properties are read at the same indexes.
            numValues = this.messages.Count;
        }

        public bool IsValid => currIndex < numValues;

        public bool Next() {
            currIndex++;
            return IsValid;
        }

        public MessageImpl Value() {
            if (!IsValid) {
                throw new InvalidOperationException();
            }

            var messageInfo = messages[currIndex];
            var messageProperties = propertiesList[currIndex];
            // A null TimeReceived becomes NONE_TIME_RECEIVED.
            var timeReceived = messageProperties.TimeReceived;
            var messageImpl = new MessageImpl(messageInfo.Field,
                messageProperties.CorrelationIds,
                timeReceived ?? MessageImpl.NONE_TIME_RECEIVED, messageProperties.RequestId, null,
                messageProperties.Service) {RecapImpl = messageProperties.RecapType};
            messageImpl.SetFragment(messageProperties.FragmentType);
            return messageImpl;
        }
    }
}
