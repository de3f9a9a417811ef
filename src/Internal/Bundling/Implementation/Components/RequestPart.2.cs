/*
 * Holds one part of a request: its topic group, the result items tied to that part and the handler
 * used to deliver an error result for it.
 */
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components
{
    internal class RequestPart<TResult, TResultItem> where TResultItem : IPartResult where TResult : class
    {
        public RequestPart(RequestGroup group, IReadOnlyList<TResultItem> resultItems,
                           PartResultHandler<TResult> deliverErrorHandler)
        {
            Group = group;
            ResultItems = resultItems;
            DeliverErrorHandler = deliverErrorHandler;
        }

        public RequestGroup Group { get; }

        public IReadOnlyList<TResultItem> ResultItems { get; }

        public PartResultHandler<TResult> DeliverErrorHandler { get; }
    }
}
