/*
 * Two paths turn a response prolog and payload into results. One handles subscription management
 * responses tied to a RequestPart; the other handles responses whose results are keyed in a
 * dictionary.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.ContentManagers;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation
{
    internal interface IResponseContentDecoder
    {
        /// <summary>
        /// The new() constraint lets an implementation construct a TResponse itself. processMessage
        /// is the MessageProcessor that takes that response type along with the request part.
        /// </summary>
        void ProcessSubscriptionManagementResponse<TResponse, TResult, TResultItem>(
            RequestPart<TResult, TResultItem> requestPart,
            PlatformProxy.RequestResult status,
            MessageProlog prolog,
            ByteBuffer payload,
            RequestGuid guid,
            MessageProcessor<TResponse, TResult, TResultItem> processMessage)
            where TResponse : IEncodable, new()
            where TResult : class
            where TResultItem : IPartResult;

        /// <summary>
        /// Both handlers are typed on the same dictionary: it is the memento for ResultHandler and
        /// the result id map for DeliverErrorHandler.
        /// </summary>
        void ProcessResponse<TResponse, TKey, TValue>(
            Dictionary<TKey, TValue> resultIdMap,
            ResultHandler<Dictionary<TKey, TValue>, TResponse> resultHandler,
            DeliverErrorHandler<Dictionary<TKey, TValue>> deliverNullHandler,
            PlatformProxy.RequestResult status,
            MessageProlog prolog,
            ByteBuffer payload,
            RequestGuid guid)
            where TResponse : IEncodable, new();
    }
}
