using JetBrains.Annotations;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal.Requests
{
    /// <summary>
    /// Class contains request related information required for various processing
    /// </summary>
    internal abstract class RequestContext
    {
        /// <summary>
        /// Initialises request context
        /// </summary>
        /// <param name="cid">Request's CorrelationID</param>
        /// <param name="requestProlog">The request's Prolog</param>
        /// <param name="connection">The request's connection</param>
        /// <param name="service">requests's service</param>
        /// <param name="requestGuid">requests's requestGuid</param>
        protected RequestContext(
            [NotNull] CorrelationID cid,
            [NotNull] MessageProlog requestProlog,
            [NotNull] ConnectionContext connection,
            [NotNull] ServiceImpl service,
            [NotNull] RequestGuid requestGuid)
        {
            Precondition.ParameterNotNull(cid, nameof(cid));
            Precondition.ParameterNotNull(requestProlog, nameof(requestProlog));
            Precondition.ParameterNotNull(connection, nameof(connection));
            Precondition.ParameterNotNull(service, nameof(service));
            Precondition.ParameterNotNull(requestGuid, nameof(requestGuid));

            Cid = cid;
            RequestProlog = requestProlog;
            Connection = connection;
            Service = service;
            RequestGuid = requestGuid;           
        }

        /// <summary>
        /// The request prolog
        /// </summary>
        public MessageProlog RequestProlog { get; }

        /// <summary>
        /// Request guid(for non-garanteed request only)
        /// </summary>
        public RequestGuid RequestGuid { get; }

        /// <summary>
        /// Request CorrelationID
        /// </summary>
        public CorrelationID Cid { get; }

        /// <summary>
        /// Request connection
        /// </summary>
        public ConnectionContext Connection { get; }

        /// <summary>
        /// Request Context Id
        /// </summary>
        public long ContextId => RequestProlog.ContextIdAsLong();

        /// <summary>
        /// Request's service
        /// </summary>
        public ServiceImpl Service { get; }
    }
}
