/*
 * Iterates over at most one message: one position when the message is non-null, none when it is
 * null.
 */
using Talrotrolp.Bravelor.Internal.Interfaces;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Events {
    internal class ResponseEventIterator : IMessageIterator {
        private readonly MessageImpl message;

        private int currentIndex;

        public ResponseEventIterator(MessageImpl message) {
            this.message = message;
        }

        public bool IsValid => currentIndex < MaxIndex();

        public bool Next() {
            // Starts valid at index 0; the first Next moves to index 1 and returns false.
            return ++currentIndex < MaxIndex();
        }

        [CanBeNull]
        public MessageImpl Value() {
            return message;
        }

        private int MaxIndex() {
            return message != null ? 1 : 0;
        }
    }
}
