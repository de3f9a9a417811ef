/*
 * Managers that take request content under a long result id and encode it as
 * EncodedRequestWithHandler items. The generic form adds a typed OnResult event.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Bundling.Components;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.ContentManagers
{
    internal interface IContentManager
    {
        IReadOnlyCollection<EncodedRequestWithHandler> EncodeRequests();
    }

    internal interface IContentManager<TContent, TResult> : IContentManager
        where TResult : class
    {
        event EventHandler<ResultEventArgs<TResult>> OnResult;

        void Include(TContent content, long resultId);
    }
}
