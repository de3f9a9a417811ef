/*
 * Starts authorization for an aik string, reporting the outcome through an
 * RdpAuthorizationCallback.
 */
using Talrotrolp.Bravelor.Internal.RdpAuthorization;

namespace Talrotrolp.Bravelor.Internal.Aik
{
    internal interface IAikAuthManager
    {
        void Start(string aik, RdpAuthorizationCallback callback);
    }
}
