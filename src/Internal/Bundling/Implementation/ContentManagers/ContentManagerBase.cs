/*
 * Base for content managers that turn bundling failures into asynchronous result events.
 * Subclasses supply EncodeRequests and Include, and they report outcomes through
 * RaiseOnResultEvent. HandleBundleErrors logs each failed group, builds one result per failed item
 * from that group's message, and then hands the whole set to AsyncDispatcher. OnResult is
 * therefore raised later with SEND_FAILURE and no request guid, not during the HandleBundleErrors
 * call. ContentManagerErrorHelper formats connectivity strings for error text.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Talrotrolp.Bravelor.Internal.Bundling.Components;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components;
using System.Collections.Generic;
using System.Text;
using JetBrains.Annotations;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using Talrotrolp.Bravelor.Internal.Infrastructure.Threading;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.ContentManagers
{
    internal abstract class ContentManagerBase<TContent, TResult> :
        IContentManager<TContent, TResult>
        where TResult : class
    {
        protected Logger Logger { get; }
        protected IAsyncDispatcher AsyncDispatcher { get; }
        protected IRequestSplitter RequestSplitter { get; }

        protected ContentManagerBase(IRequestSplitter requestSplitter, IAsyncDispatcher asyncDispatcher, LoggerCreator loggerCreator)
        {
            RequestSplitter = requestSplitter ?? throw new ArgumentNullException(nameof(requestSplitter));
            AsyncDispatcher = asyncDispatcher ?? throw new ArgumentNullException(nameof(asyncDispatcher));
            // GetType() returns the concrete subclass, so each derived manager logs under its own
            // class name rather than under the base name.
            Logger = loggerCreator.Create(GetType().Name);
        }

        public event EventHandler<ResultEventArgs<TResult>> OnResult;

        public abstract IReadOnlyCollection<EncodedRequestWithHandler> EncodeRequests();

        public abstract void Include(TContent content, long resultId);

        protected void HandleBundleErrors<TItem>(IEnumerable<BundleError<TItem>> errors)
        {
            Precondition.ParameterNotNull(errors, nameof(errors));
            // All failed items from every group are collected here so that a single event carries
            // them together. For example, groups of three and two items give five entries.
            var results = Wrapper.Set<ResultIdAndResult<TResult>>();
            foreach (var groupEntry in errors)
            {
                // Each group is logged before its items are collected, so a group with no items is
                // still logged even though it adds no result.
                LogError(groupEntry);
                foreach (var entry in groupEntry.Items)
                {
                    var id = groupEntry.GetResultId(entry);
                    results.Add(new ResultIdAndResult<TResult>(id, groupEntry.Message));
                }
            }

            // When no group had any items, nothing is dispatched and no event is raised.
            if (results.Count < 1)
            {
                return;
            }

            DispatchBundleErrors(results);
        }

        protected void RaiseOnResultEvent(PlatformProxy.RequestResult status, Infrastructure.Collections.IReadOnlySet<ResultIdAndResult<TResult>> results, [CanBeNull] RequestGuid guid)
        {
            Precondition.ParameterNotNull(results, nameof(results));
            // The null-conditional invoke means raising with no subscribers simply does nothing.
            OnResult?.Invoke(this, new ResultEventArgs<TResult>(status, results, guid));
        }

        /// <summary>
        /// Builds a bracketed, comma-separated block in which each item is written by the caller's
        /// delegate. For items a and b the text is "[", then a followed by ",", then b, then "]"
        /// with blank lines around it. With no items the result is just the brackets.
        /// </summary>
        private static string DumpContent<TItem>(IEnumerable<TItem> items, AppendItemStringDelegate<TItem> appendContent)
        {
            var sb = new StringBuilder();
            sb.AppendLine("[");
            var first = true;
            foreach (var item in items)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    sb.AppendLine(",");
                }

                appendContent(sb, item);
            }

            sb.AppendLine(Environment.NewLine + "]" + Environment.NewLine);
            return sb.ToString();
        }

        private void LogError<TItem>(BundleError<TItem> error)
        {
            Precondition.ParameterNotNull(error, nameof(error));
            // The level check comes first so that the item dump, which walks every item, is only
            // built when error logging is enabled.
            if (Logger.IsLoggable(TraceLevel.Error))
            {
                var dump = DumpContent<TItem>(error.Items, error.AppendContent);
                Logger.Error("Failed to bundle {0}:{1}{2}due to {3}:{4}{5}",
                             typeof(TContent), Environment.NewLine, dump,
                             error.ErrorType, Environment.NewLine, error.Message);
            }
        }

        private void DispatchBundleErrors(Infrastructure.Collections.IReadOnlySet<ResultIdAndResult<TResult>> results)
        {
            Precondition.ParameterNotNull(results, nameof(results));
            // The event is raised through the dispatcher, so subscribers run after
            // HandleBundleErrors has returned. The results set is captured by the closure and
            // passed on as it is.
            AsyncDispatcher.Dispatch(() =>
            {
                const PlatformProxy.RequestResult status = PlatformProxy.RequestResult.SEND_FAILURE;
                RaiseOnResultEvent(status, results, null);
            });
        }
    }

    internal static class ContentManagerErrorHelper
    {
        public static string DumpConnectivity(IEnumerable<string> connectivity)
        {
            Precondition.ParameterNotNull(connectivity, nameof(connectivity));
            // Each entry is quoted and indented, and entries are joined with a comma and a
            // newline. An empty sequence gives an empty string.
            return string.Join("," + Environment.NewLine,
                 connectivity.Select(x => $"                \"{x}\""));
        }
    }
}
