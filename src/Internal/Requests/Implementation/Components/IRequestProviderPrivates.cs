/*
 * Lets internal components cancel several outstanding requests at once, identified by their
 * correlation ids.
 */
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.Internal.Requests.Implementation.Components
{
    internal interface IRequestProviderPrivates
    {
        void CancelRequest(System.Collections.Generic.IList<CorrelationID> correlators);
        
    }
}
