/*
 * Carries the outcome of a platform request to event handlers: a status, a non-null set of result
 * IDs paired with their results, and the request GUID, which may be null. The values are fixed at
 * construction and exposed read-only, with a text form for logging.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Bundling.Components
{
    internal class
        ResultEventArgs<T> : EventArgs where T : class
    {
        public ResultEventArgs(
            PlatformProxy.RequestResult status,
            [NotNull] IReadOnlySet<ResultIdAndResult<T>> results,
            [CanBeNull] RequestGuid guid)
        {
            Status = status;
            Results = results;
            RequestGuid = guid;
        }

        public PlatformProxy.RequestResult Status { get; }

        [NotNull]
        public IReadOnlySet<ResultIdAndResult<T>> Results { get; }

        [CanBeNull]
        public RequestGuid RequestGuid { get; }

        /// <summary>
        /// Builds a single line, e.g. two results a and b give Status = 'X' RequestId = 'Y' Results
        /// = { 'a'  'b' } , with a double space between entries. A null GUID prints as empty
        /// quotes, and an empty set prints Results = {} .
        /// </summary>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();

            stringBuilder.Append($"Status = '{Status}' ");
            stringBuilder.Append($"RequestId = '{RequestGuid}' ");

            stringBuilder.Append("Results = {");
            foreach (var ridAndResult in Results)
            {
                stringBuilder.Append($" '{ridAndResult}' ");
            }

            stringBuilder.Append("} ");

            return stringBuilder.ToString();
        }
    }
}
