/*
 * Groups topic and result id entries with the connectivity list they share.
 */
using System.Collections.Generic;
using System.Linq;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components
{
    internal class RequestGroup
    {
        public RequestGroup(IEnumerable<TopicAndResultId> topics, IReadOnlyList<string> connectivity)
        {
            // Topics is a fresh list copied from the input, and null input yields an empty list.
            Topics = new List<TopicAndResultId>(topics ?? Enumerable.Empty<TopicAndResultId>());
            Connectivity = connectivity;
        }

        public List<TopicAndResultId> Topics { get; }

        public IReadOnlyList<string> Connectivity { get; }
    }
}
