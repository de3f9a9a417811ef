/*
 * Delivers a read-only set of result id and result pairs with the platform request status. T must
 * be a reference type, and the RequestGuid may be null.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components
{
    internal delegate void PartResultHandler<T>(
        PlatformProxy.RequestResult status,
        IReadOnlySet<ResultIdAndResult<T>> results,
        [CanBeNull] RequestGuid guid)
        where T : class;
}
