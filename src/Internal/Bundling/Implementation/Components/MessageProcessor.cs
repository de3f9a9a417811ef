/*
 * Handles a TResponse for a RequestPart, given the platform request status. The RequestGuid may be
 * null. TResult must be a reference type, and TResultItem must implement IPartResult.
 */
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components
{
    internal delegate void MessageProcessor<TResponse, TResult, TResultItem>(
        PlatformProxy.RequestResult status,
        TResponse response,
        RequestPart<TResult, TResultItem> requestPart,
        [CanBeNull] RequestGuid guid)
        where TResult : class
        where TResultItem : IPartResult;
}
