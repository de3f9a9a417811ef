/*
 * Handles a response together with a caller-supplied memento and the platform request status. The
 * response must implement IEncodable, and the RequestGuid may be null.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components
{
    internal delegate void ResultHandler<TMemento, TResponse>(
        PlatformProxy.RequestResult status,
        TMemento memento,
        TResponse response,
        [CanBeNull] RequestGuid guid)
        where TResponse : IEncodable;
}
