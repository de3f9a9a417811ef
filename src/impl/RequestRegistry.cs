/*
 * Maps server request ids to their RequestHandle, and every operation runs under a lock on the
 * registry itself.
 */
using System.Collections;
using Talrotrolp.Bravelor.Internal.Requests.Implementation.Components;

namespace Talrotrolp.Bravelor.impl {
    internal class RequestRegistry {
        public RequestRegistry() {
            d_activeRequestsMap = new Hashtable();
        }

        public void registerRequest(long requestId,
                                    RequestHandle requestHandle) {
            lock (this) {
                // Registering an id already present replaces the earlier handle.
                d_activeRequestsMap[requestId] = requestHandle;
            }
        }

        public RequestHandle findRequest(long requestId) {
            lock (this) {
                return (RequestHandle)d_activeRequestsMap[requestId];
            }
        }

        /// <summary>
        /// Returns null when the id isn't registered; the Remove is then a no-op.
        /// </summary>
        public RequestHandle removeRequest(long requestId) {
            lock (this) {
                RequestHandle requestHandle =
                    (RequestHandle)d_activeRequestsMap[requestId];
                d_activeRequestsMap.Remove(requestId);

                return requestHandle;
            }
        }

        public ArrayList getRequests() {
            lock (this) {
                // Returns a separate list of the handles, so callers can iterate it outside the
                // lock while the registry changes.
                ArrayList activeRequests = new ArrayList();
                activeRequests.AddRange(d_activeRequestsMap.Values);

                return activeRequests;
            }
        }

        private Hashtable d_activeRequestsMap;
    }
}
