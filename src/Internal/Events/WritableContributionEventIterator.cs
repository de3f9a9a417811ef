/*
 * Walks the entries of a contribution request's events element. For each index it builds a
 * MessageImpl with a fresh CorrelationID and no received time.
 */
using System;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal.Events {
    internal class WritableContributionEventIterator : IMessageIterator {
        private readonly int numValues;
        private readonly ElementImpl request;
        private readonly ServiceImpl service;

        private int currIndex;

        public WritableContributionEventIterator(ElementImpl elementImpl, ServiceImpl service) {
            request = elementImpl;
            this.service = service;
            // A null element counts as zero entries, so the iterator starts out invalid.
            numValues = elementImpl?.NumValues ?? 0;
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

            // A new MessageImpl and CorrelationID are made on every call, so repeated calls at one
            // index give distinct objects.
            return new MessageImpl((ElementImpl) request.GetValueAsElement(currIndex), new CorrelationID(),
                MessageImpl.NONE_TIME_RECEIVED, null, "", service);
        }
    }
}
