/*
 * Builds a content manager group from a fixed set of shared services. Each Resolve call creates
 * one new RequestSplitter and hands it, together with the stored encoder, decoder, dispatcher and
 * logger creator, to six managers covering subscription, unsubscription, resubscription,
 * resolve-and-route, route and open requests. Release disposes a group only when it implements
 * IDisposable.
 */
using System;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.ContentManagers;
using Talrotrolp.Bravelor.Internal.Infrastructure.DependencyInjection;
using Talrotrolp.Bravelor.Internal.Infrastructure.Threading;
using Talrotrolp.Bravelor.Internal.Logging;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components
{
    internal class ContentManagerGroupFactory : ITypedFactory<IContentManagerGroup>
    {
        private readonly IRequestContentEncoder requestContentEncoder;
        private readonly IResponseContentDecoder responseContentDecoder;
        private readonly IAsyncDispatcher asyncDispatcher;
        private readonly LoggerCreator loggerCreator;

        /// <summary>
        /// Dependencies are stored here without null checks; managers such as
        /// UnsubscriptionRequestContentManager throw ArgumentNullException later, when Resolve
        /// passes them a null encoder or decoder.
        /// </summary>
        public ContentManagerGroupFactory(IRequestContentEncoder requestContentEncoder,
                                          IResponseContentDecoder responseContentDecoder,
                                          IAsyncDispatcher asyncDispatcher,
                                          LoggerCreator loggerCreator)
        {
            this.requestContentEncoder = requestContentEncoder;
            this.responseContentDecoder = responseContentDecoder;
            this.asyncDispatcher = asyncDispatcher;
            this.loggerCreator = loggerCreator;
        }

        public IContentManagerGroup Resolve()
        {
            // This splitter is shared by the six managers of this group only, and every resolved
            // group gets its own instance.
            var requestSplitter = new RequestSplitter();

            // The argument order fixes which manager fills which constructor slot of
            // ContentManagerGroup, so reordering these lines changes that mapping.
            return new ContentManagerGroup(
                new SubscriptionRequestContentManager(requestContentEncoder, responseContentDecoder, requestSplitter,
                                                      asyncDispatcher, loggerCreator),
                new UnsubscriptionRequestContentManager(requestContentEncoder, responseContentDecoder, requestSplitter,
                                                        asyncDispatcher, loggerCreator),
                new ResubscriptionRequestContentManager(requestContentEncoder, responseContentDecoder, requestSplitter,
                                                        asyncDispatcher, loggerCreator),
                new ResolveAndRouteRequestContentManager(requestContentEncoder, responseContentDecoder, requestSplitter,
                                                         asyncDispatcher, loggerCreator),
                new RouteRequestContentManager(requestContentEncoder, responseContentDecoder, requestSplitter,
                                               asyncDispatcher, loggerCreator),
                new OpenRequestContentManager(requestContentEncoder, responseContentDecoder, requestSplitter,
                                              asyncDispatcher, loggerCreator));
        }

        public void Release(IContentManagerGroup instance)
        {
            // A group that is not IDisposable is left as is, so Release does nothing for it.
            if (instance is IDisposable disposable)
            {
                disposable.Dispose();
            }
        }
    }
}
