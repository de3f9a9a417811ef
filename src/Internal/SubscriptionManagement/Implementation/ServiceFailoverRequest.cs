/*
 * Records a set of subscriptions together with the identity, held as UserHandle, the operation
 * type and the user options to use for them. It stores the given lists themselves, not copies, so
 * later changes to those lists show through.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;

namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation
{
    internal class ServiceFailoverRequest
    {
        public ServiceFailoverRequest(
            IList<SubscriptionInfo> subscriptionInfos,
            AbstractIdentity userHandle,
            OpType opType,
            IList<MessageOption> userOptionsList)
        {
            this.SubscriptionInfos = subscriptionInfos;
            this.UserHandle = userHandle;
            this.OpType = opType;
            this.UserOptionsList = userOptionsList;
        }

        public IList<SubscriptionInfo> SubscriptionInfos { get; }

        public AbstractIdentity UserHandle { get; }

        public OpType OpType { get; }

        public IList<MessageOption> UserOptionsList { get; }
    }
}
