/*
 * Receives the outcome of cloning tokens: OnTokensCloned gets the resulting token list, and
 * OnError gets the error code, message, source and categories. Only OnError allows a null
 * RequestGuid.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Requests;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal
{
    internal interface ICloneHandler
    {
        void OnTokensCloned(CorrelationID cid, [NotNull] RequestGuid requestGuid, IList<string> tokens);

        void OnError(
            CorrelationID cid,
            [CanBeNull] RequestGuid requestGuid,
            int errorCode,
            string errorMessage,
            string errorSource,
            string category,
            string subcategory);
    }
}
