/*
 * Turns each stored message info into a MessageImpl on demand. It carries the correlation id,
 * recap fragment and recap kind from the info and uses no received time.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal.Events {
    internal class WritableEventIterator : IMessageIterator {
        private readonly IReadOnlyList<IPublishMessageInfo> messages;
        private readonly ServiceImpl service;

        private int currentIndex;

        public WritableEventIterator(IReadOnlyList<IPublishMessageInfo> messages, ServiceImpl service) {
            Precondition.ParameterNotNull(messages, nameof(messages));
            // Copied again, so the iterator is independent of the event's list.
            this.messages = new List<IPublishMessageInfo>(messages);
            this.service = service;
        }

        public bool IsValid => currentIndex < messages.Count;

        public bool Next() {
            currentIndex++;
            return IsValid;
        }

        public MessageImpl Value() {
            // Throws once Next has moved past the last message, or at once if the list is empty.
            if (!IsValid) {
                throw new InvalidOperationException("This event is not valid.");
            }

            var messageInfo = messages[currentIndex];
            var messageImpl = new MessageImpl(messageInfo.Field, messageInfo.CorrelationId,
                MessageImpl.NONE_TIME_RECEIVED, null, "", service);
            // Fragment and recap kind come from the message info's recap subtype and init-paint
            // type.
            messageImpl.SetFragment(messageInfo.RecapSubType.ToFragment());
            messageImpl.RecapImpl = messageInfo.InitPaintType.ToRecap();
            return messageImpl;
        }
    }
}
