/*
 * Ties a request group to its result items and to the handler that delivers errors for that part.
 * TResult must be a reference type, and every result item must implement IPartResult.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components
{
  internal class RequestPart<TResult, TResultItem>
        where TResult: class
        where TResultItem: IPartResult
  {
    public RequestPart([NotNull] RequestGroup group, [NotNull] IReadOnlyList<TResultItem> resultItems, PartResultHandler<TResult> deliverErrorHandler)
    {
      Group = group;
      ResultItems = resultItems;
      DeliverErrorHandler = deliverErrorHandler;
    }

    [NotNull]
    public RequestGroup Group { get; }

    [NotNull]
    public IReadOnlyList<TResultItem> ResultItems { get; }

    [NotNull]
    public PartResultHandler<TResult> DeliverErrorHandler { get; }
  }
}
