/*
 * Per-request state for a metadata request. It holds identifiers and the user callback fixed at
 * creation, plus a service catalog ID and a download context ID filled in as responses arrive.
 * TRACE is defined so that the Trace.Assert in the ContextId setter is compiled in.
 */
#define TRACE

using System.Diagnostics;

namespace Talrotrolp.Bravelor.Internal.SchemaMetadataManager.Implementation
{
    internal class MetadataRequestHandle
    {
        private long? contextId;

        public MetadataRequestHandle(string objectName, IMetadataManagerCallback callback,
            CorrelationID correlationId, int requestId)
        {
            ObjectName = objectName;
            RequestId = requestId;
            UserCallback = callback;
            CorrelationId = correlationId;
        }

        public int RequestId { get; }

        public string ObjectName { get; }

        public IMetadataManagerCallback UserCallback { get; }

        public CorrelationID CorrelationId { get; }

        public long? ContextId
        {
            get => contextId;
            // Once a value is set it stays until ResetContextId clears it. A different later value
            // is not stored and fails the assertion.
            set
            {
                if (!contextId.HasValue)
                {
                    contextId = value;
                }
                else
                {
                    Trace.Assert(contextId == value);
                }
            }
        }

        public uint? ServiceCatalogId { get; set; }

        public void ResetContextId()
        {
            contextId = null;
        }
    }
}
