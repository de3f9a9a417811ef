using Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.ContentManagers
{
    /// <summary>
    /// A content manager that can also fill one open request incrementally: Add returns a sealed
    /// request when the content no longer fits, else null; EncodeAndClear seals what is open.
    /// </summary>
    internal interface IRoutableContentManager<TContent, TResult> : IContentManager<TContent, TResult>
        where TResult : class
    {
        EncodedRequestWithHandler Add(TContent content, long resultId);

        EncodedRequestWithHandler EncodeAndClear();
    }
}
