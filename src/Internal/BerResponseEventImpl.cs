/*
 * Keeps a BER-encoded response together with the element definition that decodes it, and decodes
 * only when iterated. The constructor checks the definition first, then the correlation id and
 * data. Only the first failed check is logged, and a failed check leaves the event invalid with
 * every field at its default. Each iterator() call builds a new BerResponseMessageIterator from
 * the stored values and a duplicate of the buffer.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;

namespace Talrotrolp.Bravelor.Internal
{
    /// <summary>
    /// A BER-encoded response of a known element definition; decoded when iterated.
    /// </summary>
    internal sealed class BerResponseEventImpl : AbstractEventImpl
    {
        private static readonly Logger s_logger = LoggerCreator.CreateUnscoped(nameof(BerResponseEventImpl));

        private bool d_isValid;
        private CorrelationID d_correlationId;
        private ServiceImpl d_service;
        private SchemaElementDefinitionImpl d_responseDef;
        private bool d_hasSelection;
        private ByteBuffer d_eventData;
        private RequestGuid d_requestGuid;

        public BerResponseEventImpl(Event.EventType eventType,
                                    CorrelationID correlationId,
                                    ServiceImpl service,
                                    ByteBuffer eventData,
                                    SchemaElementDefinitionImpl elementDef,
                                    bool hasSelection,
                                    RequestGuid requestGuid)
            : base(eventType)
        {
            // Checked before the other inputs: with a null definition and null data, only the "bad
            // element def" warning is logged.
            if (elementDef == null) {
                s_logger.Warning("BerResponseEvent: bad element def");
                d_isValid = false;
            }
            else if (correlationId == null || eventData == null) {
                s_logger.Warning("BerResponseEvent: bad correlation id or event data");
                d_isValid = false;
            }
            else {
                // Service and requestGuid are stored unchecked, so either may be null on a valid
                // event.
                d_isValid = true;
                d_correlationId = correlationId;
                d_eventData = eventData;
                d_responseDef = elementDef;
                d_service = service;
                // Passed to every iterator along with the definition; on an invalid event it stays
                // false.
                d_hasSelection = hasSelection;
                d_requestGuid = requestGuid;
            }
        }

        public override bool IsValid
        {
            get { return d_isValid; }
        }

        internal override IMessageIterator iterator()
        {
            // Every iterator gets the same definition and selection flag, but its own duplicate of
            // the bytes.
            return new BerResponseMessageIterator(d_correlationId,
                                                  d_service,
                                                  d_eventData.Duplicate(),
                                                  d_responseDef,
                                                  d_hasSelection,
                                                  d_requestGuid);
        }
    }
}
