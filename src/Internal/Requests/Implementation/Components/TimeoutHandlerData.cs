/*
 * Bundles an async context tracker, a user request and an optional request guid. Only the tracker
 * is checked for null, so UserRequest and RequestGuid may be null.
 */
using JetBrains.Annotations;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Requests.Implementation.Components
{
    internal class TimeoutHandlerData
    {
        public TimeoutHandlerData(AsyncContextTracker tracker,
                                  UserRequest userRequest,
                                  [CanBeNull] RequestGuid guid)
        {
            Precondition.ParameterNotNull(tracker, nameof(tracker));

            Tracker = tracker;
            UserRequest = userRequest;
            RequestGuid = guid;
        }

        public AsyncContextTracker Tracker { get; }
        public UserRequest UserRequest { get; }
        public RequestGuid RequestGuid { get; }
    }
}
