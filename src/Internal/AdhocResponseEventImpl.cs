/*
 * Keeps the correlation id, service, request id and raw bytes of an ad hoc response, and decodes
 * nothing until iterated. The constructor checks only the correlation id and the data; if either
 * is null, the event is marked invalid and keeps none of its inputs. Each iterator() call builds a
 * new AdhocResponseMessageIterator over a duplicate of the stored buffer.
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
    /// A response that carries its own schema ahead of the value; decoded when iterated.
    /// </summary>
    internal sealed class AdhocResponseEventImpl : AbstractEventImpl
    {
        private static readonly Logger s_logger = LoggerCreator.CreateUnscoped(nameof(AdhocResponseEventImpl));

        private bool d_isValid;
        private CorrelationID d_correlationId;
        private ByteBuffer d_eventData;
        private ServiceImpl d_service;
        private RequestGuid d_requestGuid;

        public AdhocResponseEventImpl(
                Event.EventType eventType,
                CorrelationID correlationId,
                ServiceImpl service,
                ByteBuffer eventData,
                RequestGuid requestGuid)
            : base(eventType)
        {
            // Service and requestGuid are not checked and may be stored as null.
            if (correlationId == null || eventData == null) {
                s_logger.Warning("AdhocResponseEvent: bad correlation id or event data");
                // All fields but the flag then stay null.
                d_isValid = false;
            }
            else {
                d_isValid = true;
                d_correlationId = correlationId;
                d_eventData = eventData;
                d_service = service;
                d_requestGuid = requestGuid;
            }
        }

        public override bool IsValid
        {
            get { return d_isValid; }
        }

        internal override IMessageIterator iterator()
        {
            // A new iterator on every call, each given its own duplicate of the buffer.
            return new AdhocResponseMessageIterator(d_correlationId, d_service,
                                                    d_eventData.Duplicate(), d_requestGuid);
        }
    }
}
