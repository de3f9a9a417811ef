/*
 * Delivers an error string together with the platform request status and the result id map. The
 * RequestGuid may be null.
 */
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.ContentManagers
{
    internal delegate void DeliverErrorHandler<TMemento>(
        PlatformProxy.RequestResult status,
        TMemento resultIdMap,
        [CanBeNull] RequestGuid guid,
        string error);
}
