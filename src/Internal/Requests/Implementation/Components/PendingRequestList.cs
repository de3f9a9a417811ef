/*
 * Indexes pending requests two ways, by RequestId and by the service code in each request's
 * prolog, and Add and Remove update both dictionaries together. Example: add A (id1, code 7) and
 * then B (id2, code 7). Remove(id1) leaves list [B], so Get(7) returns B, and RemoveRequests(7)
 * returns [B] and empties both maps. The class takes no locks of its own.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Authorization.Implementation;
using Talrotrolp.Bravelor.Internal.Infrastructure;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Name = Talrotrolp.Bravelor.Name;

using Talrotrolp.Bravelor.Internal.ServiceImplementation;

using CorrelationId = Talrotrolp.Bravelor.CorrelationID;
using Talrotrolp.Bravelor.Internal.ServiceConnections.Implementation.Components;

namespace Talrotrolp.Bravelor.Internal.Requests.Implementation.Components
{
    internal class PendingRequestList
    {
        /// <summary>
        /// Contains a mapping of RequestId to PendingRequest for all sre pending requests.
        /// </summary>
        private readonly Dictionary<RequestId, PendingRequest> pendingRequests;
        /// <summary>
        /// Contains a list of pending requests for a given service code.
        /// </summary>
        private readonly Dictionary<uint, List<PendingRequest>> serviceCodeRequestMap;
        /// <summary>
        /// Initializes a new instance of the PendingRequestList class.
        /// </summary>
        public PendingRequestList()
        {
            pendingRequests = new Dictionary<RequestId, PendingRequest>();
            serviceCodeRequestMap = new Dictionary<uint, List<PendingRequest>>();
        }
        /// <summary>
        /// Adds a pending request to the list.
        /// </summary>
        /// <param name="request">Request to add</param>
        public void Add(PendingRequest request)
        {
            // The indexer is used instead of Add, so an id that is already present is overwritten
            // instead of throwing.
            pendingRequests[request.RequestId] = request;
            // The service code comes from the prolog, so a request with a null Prolog cannot be
            // added.
            var serviceCode = request.Prolog.ServiceCode;
            List<PendingRequest> requestList;
            // The per-code list is created the first time a service code is seen.
            if (!serviceCodeRequestMap.TryGetValue(serviceCode, out requestList))
            {
                requestList = new List<PendingRequest>();
                serviceCodeRequestMap[serviceCode] = requestList;
            }
            requestList.Add(request);
        }

        public PendingRequest Remove(RequestId requestId)
        {
            PendingRequest request;
            if (!pendingRequests.TryGetValue(requestId, out request))
            {
                return null;
            }
            pendingRequests.Remove(requestId);
            var serviceCode = request.Prolog.ServiceCode;
            // This uses the indexer without a check, which relies on Add having created a list for
            // every code it filed a request under.
            List<PendingRequest> requestList = serviceCodeRequestMap[serviceCode];
            requestList.Remove(request);
            // Empty lists are dropped so that Contains reports only codes that still have
            // requests.
            if (requestList.Count == 0)
            {
                serviceCodeRequestMap.Remove(serviceCode);
            }
            return request;
        }
        /// <summary>
        /// Removes every request for the code from both maps and returns the removed list itself in
        /// insertion order. It returns null, not an empty sequence, when the code is unknown.
        /// </summary>
        public IEnumerable<PendingRequest> RemoveRequests(uint serviceCode)
        {
            if (!serviceCodeRequestMap.TryGetValue(serviceCode, out var requestList))
            {
                return null;
            }
            serviceCodeRequestMap.Remove(serviceCode);
            foreach (PendingRequest pendingRequest in requestList)
            {
                pendingRequests.Remove(pendingRequest.RequestId);
            }
            return requestList;
        }
        public PendingRequest Get(RequestId requestId)
        {
            if (!pendingRequests.TryGetValue(requestId, out var request))
            {
                return null;
            }
            return request;
        }
        /// <summary>
        /// Returns the earliest-added request still filed under the code. It returns null both when
        /// the code is unknown and when its list is empty.
        /// </summary>
        public PendingRequest Get(uint serviceCode)
        {

            List<PendingRequest> requestList;
            if (!serviceCodeRequestMap.TryGetValue(serviceCode, out requestList))
            {
                return null;
            }
            if (requestList.Count == 0)
            {
                return null;
            }
            return requestList[0];
        }
        /// <summary>
        /// This is true only while at least one request for the code remains, because Remove drops
        /// empty lists and RemoveRequests drops the key.
        /// </summary>
        public bool Contains(uint serviceCode)
        {
            return serviceCodeRequestMap.ContainsKey(serviceCode);
        }
    }
}
