using JetBrains.Annotations;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal.Requests
{
    /// <summary>
    /// Contains a request with topics being modified (subscribed/unsubscribed).
    /// </summary>
    internal class PermissionRequestContext : RequestContext
    {
        /// <summary>
        /// Initialises request context
        /// </summary>
        /// <param name="cid">Request's CorrelationID</param>
        /// <param name="requestProlog">The request's Prolog</param>
        /// <param name="connection">The request's connection</param>
        /// <param name="topicStrings">list of topic to subscribed</param>
        /// <param name="service">requests's service</param>
        /// <param name="requestGuid">requests's requestGuid</param>
        public PermissionRequestContext(
            [NotNull] CorrelationID cid,
            [NotNull] MessageProlog requestProlog,
            [NotNull] ConnectionContext connection,
            [NotNull] List<TopicString.FromUser> topicStrings,
            [NotNull] ServiceImpl service,
            [NotNull] RequestGuid requestGuid)
            : base(cid, requestProlog, connection, service, requestGuid)
        {
            // Counts each topic string: a topic listed twice gets count 2.
            Precondition.ParameterNotNull(topicStrings, nameof(topicStrings));

            foreach (TopicString.FromUser t in topicStrings)
            {
                string st = t.ToString();
                if (SubscribedTopics.ContainsKey(st))
                {
                    SubscribedTopics[st]++;
                }
                else
                {
                    SubscribedTopics.Add(st, 1);
                }
            }
        }

        /// <summary>
        /// List of topic subscribed on this connection
        /// </summary>
        public Dictionary<string, int> SubscribedTopics { get; } = new Dictionary<string, int>();
    }
}
