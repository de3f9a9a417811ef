/*
 * Holds a published message's header values. The tick id, sequence number, topic and correlation
 * id can be changed later; the extended flags are fixed.
 */
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Events {
    internal class PublishMessageInfoHeader {
        public const int SourceIdShift = 32;

        public PublishMessageInfoHeader()
            : this(0, null, null, new PublishMessageInfoExtended2Flags(), null) {
        }

        public PublishMessageInfoHeader(int tickId, int? sequenceNumber, [CanBeNull] TopicImpl topic,
            PublishMessageInfoExtended2Flags extendedHeaderFlags, CorrelationID correlationId = null) {
            TickId = tickId;
            SequenceNumber = sequenceNumber;
            Topic = topic;
            ExtendedHeaderFlags = extendedHeaderFlags;
            CorrelationId = correlationId;
        }

        /// <summary>
        /// Constant 0.
        /// </summary>
        public static int EventTime => 0;

        public int TickId { get; set; }

        public int? SequenceNumber { get; set; }

        [CanBeNull]
        public TopicImpl Topic { get; set; }

        public CorrelationID CorrelationId { get; set; }
        public PublishMessageInfoExtended2Flags ExtendedHeaderFlags { get; }
        /// <summary>
        /// TopicId packs two ids: the upper 32 bits are SourceId and the lower 32 are StreamId. For
        /// example, 0x0000000300000005 gives SourceId 3 and StreamId 5. Both need a non-null Topic,
        /// which the parameterless constructor does not set.
        /// </summary>
        public int SourceId => (int) (Topic.TopicId >> SourceIdShift);
        public int StreamId => (int) Topic.TopicId;
    }
}
