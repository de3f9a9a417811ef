/*
 * Describes one failed batch of items: a message, an error type, the items affected, and two
 * callbacks that write an item as text and return its result id. The static Create helper infers
 * TItem from its arguments, so callers need not spell out the generic type.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components
{
  internal static class BundleError
  {
    [NotNull]
    public static BundleError<TItem> Create<TItem>([NotNull] string error, ErrorType errorType, [NotNull] IReadOnlyCollection<TItem> items, [NotNull] AppendItemStringDelegate<TItem> appendContent, [NotNull] GetResultIdDelegate<TItem> getResultId)
    {
      return new BundleError<TItem>(error, errorType, items, appendContent, getResultId);
    }
  }

  internal class BundleError<TItem>
  {
    public BundleError([NotNull] string message, ErrorType errorType, [NotNull] IReadOnlyCollection<TItem> items, [NotNull] AppendItemStringDelegate<TItem> appendContent, [NotNull] GetResultIdDelegate<TItem> getResultId)
    {
      // Items and both callbacks are checked before any property is assigned.
      Precondition.ParameterNotNull(items, "items");
      Precondition.ParameterNotNull(appendContent, "appendContent");
      Precondition.ParameterNotNull(getResultId, "getResultId");

      Message = message;
      Items = items;
      ErrorType = errorType;
      AppendContent = appendContent;
      GetResultId = getResultId;
    }

    [NotNull]
    public string Message { get; }

    [NotNull]
    public IReadOnlyCollection<TItem> Items { get; }

    public ErrorType ErrorType { get; }

    [NotNull]
    public AppendItemStringDelegate<TItem> AppendContent { get; }

    [NotNull]
    public GetResultIdDelegate<TItem> GetResultId { get; }
  }
}
