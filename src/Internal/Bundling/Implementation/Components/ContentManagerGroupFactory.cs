/*
 * Builds content manager groups for the dependency injection container. Each Resolve call creates
 * a new group of six managers: subscription, unsubscription, resubscription, resolve-and-route,
 * route and open. All six share the encoder, decoder, dispatcher and logger creator held by this
 * factory. Release disposes a group if it implements IDisposable and does nothing otherwise.
 */
using System;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.ContentManagers;
using Talrotrolp.Bravelor.Internal.Infrastructure.DependencyInjection;
using Talrotrolp.Bravelor.Internal.Infrastructure.Threading;
using Talrotrolp.Bravelor.Internal.Logging;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components
{
  internal class ContentManagerGroupFactory : ITypedFactory<IContentManagerGroup>
  {
    [NotNull]
    private readonly IAsyncDispatcher asyncDispatcher;

    [NotNull]
    private readonly LoggerCreator loggerCreator;

    [NotNull]
    private readonly IRequestContentEncoder requestContentEncoder;

    [NotNull]
    private readonly IResponseContentDecoder responseContentDecoder;

    public ContentManagerGroupFactory([NotNull] IRequestContentEncoder requestContentEncoder, [NotNull] IResponseContentDecoder responseContentDecoder, [NotNull] IAsyncDispatcher asyncDispatcher, [NotNull] LoggerCreator loggerCreator)
    {
      this.requestContentEncoder = requestContentEncoder;
      this.responseContentDecoder = responseContentDecoder;
      this.asyncDispatcher = asyncDispatcher;
      this.loggerCreator = loggerCreator;
    }

    public IAsyncDispatcher AsyncDispatcher => asyncDispatcher;

    public IContentManagerGroup Resolve()
    {
      // Each group gets one splitter, shared by its six managers. Because every Resolve call
      // creates a new one, two groups never share a splitter.
      var requestSplitter = new RequestSplitter();

      return new ContentManagerGroup(
          new SubscriptionRequestContentManager(requestContentEncoder, responseContentDecoder, requestSplitter, asyncDispatcher, loggerCreator),
          new UnsubscriptionRequestContentManager(requestContentEncoder, responseContentDecoder, requestSplitter, asyncDispatcher, loggerCreator),
          new ResubscriptionRequestContentManager(requestContentEncoder, responseContentDecoder, requestSplitter, asyncDispatcher, loggerCreator),
          new ResolveAndRouteRequestContentManager(requestContentEncoder, responseContentDecoder, requestSplitter, asyncDispatcher, loggerCreator),
          new RouteRequestContentManager(requestContentEncoder, responseContentDecoder, requestSplitter, asyncDispatcher, loggerCreator),
          new OpenRequestContentManager(requestContentEncoder, responseContentDecoder, requestSplitter, asyncDispatcher, loggerCreator)
          );
    }

    public void Release(IContentManagerGroup instance)
    {
      // The as cast yields null for a group that is not disposable, and the null-conditional call
      // then skips Dispose.
      var disposable = instance as IDisposable;

      disposable?.Dispose();
    }
  }
}
