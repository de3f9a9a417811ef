using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components
{
    /// <summary>
    /// Factory that lets the item type be inferred from the arguments instead of written out.
    /// </summary>
    internal static class BundleError
    {
        /// <exception cref="ArgumentNullException">
        /// A <see langword="null"/> value is passed to an argument
        /// for which <see langword="null"/> is not a valid value.
        /// </exception>
        public static BundleError<TItem> Create<TItem>(string error, ErrorType errorType,
                                                       IReadOnlyCollection<TItem> items,
                                                       AppendItemStringDelegate<TItem> appendContent,
                                                       GetResultIdDelegate<TItem> getResultId)
        {
            return new BundleError<TItem>(error, errorType, items, appendContent, getResultId);
        }
    }

    /// <summary>
    /// One failure covering one or more items, with delegates that describe each item and give its
    /// result id for error delivery.
    /// </summary>
    internal class BundleError<TItem>
    {
        /// <exception cref="ArgumentNullException">
        /// A <see langword="null"/> value is passed to an argument
        /// for which <see langword="null"/> is not a valid value.
        /// </exception>
        public BundleError(string message, ErrorType errorType,
                           IReadOnlyCollection<TItem> items,
                           AppendItemStringDelegate<TItem> appendContent,
                           GetResultIdDelegate<TItem> getResultId)
        {
            // The message is not checked, so it may be null; items and both delegates are
            // required.
            Precondition.ParameterNotNull(items, nameof(items));
            Precondition.ParameterNotNull(appendContent, nameof(appendContent));
            Precondition.ParameterNotNull(getResultId, nameof(getResultId));

            Message = message;
            Items = items;
            ErrorType = errorType;
            AppendContent = appendContent;
            GetResultId = getResultId;
        }

        public string Message { get; }
        public IReadOnlyCollection<TItem> Items { get; }
        public ErrorType ErrorType { get; }
        public AppendItemStringDelegate<TItem> AppendContent { get; }
        public GetResultIdDelegate<TItem> GetResultId { get; }
    }
}
