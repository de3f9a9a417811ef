/*
 * Declares callbacks for indexed resolution results, each with a resolved topic, and for an
 * overall completion result.
 */
using Talrotrolp.Bravelor.Internal;

#pragma warning disable IDE1006 // Naming Styles

namespace Talrotrolp.Bravelor.impl.intf
{
    interface ResolutionRequestCallbacks
    {
        void onResolutionResult(int index, DetailedResult result, string resolvedTopic);
        void onResolutionComplete(DetailedResult result);
    }
}
