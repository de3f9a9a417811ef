/*
 * Pairs the parts of a successful authorization with the user requests it should be reported to.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.Internal.Authorization.Implementation
{
    internal class SuccessInfo
    {
        public SuccessInfo(AuthorizationSuccessParts successParts, ICollection<AuthRequestContext> userRequests)
        {
            Precondition.ParameterNotNull(userRequests, nameof(userRequests));
            SuccessParts = successParts;
            // Copies the collection into a new list, so later changes to the caller's collection
            // do not affect this one; successParts is stored as given and may be null.
            UserRequests = new List<AuthRequestContext>(userRequests);
        }

        public AuthorizationSuccessParts SuccessParts { get; }
        public List<AuthRequestContext> UserRequests { get; }
    }
}
