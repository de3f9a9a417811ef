/*
 * Holds a list of topics with result ids and an optional connectivity list.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components
{
  internal class RequestGroup
  {
    public RequestGroup(IEnumerable<TopicAndResultId> topics, /*optional*/IReadOnlyList<string> connectivity)
    {
      // A null topics sequence yields an empty list. The input is copied, so later changes to the
      // source do not reach Topics.
      Topics = new List<TopicAndResultId>(topics ?? Enumerable.Empty<TopicAndResultId>());
      Connectivity = connectivity;
    }

    [NotNull]
    public List<TopicAndResultId> Topics { get; }

    [CanBeNull]
    public IReadOnlyList<string> Connectivity { get; }
  }
}
