using System;
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.Internal.Authorization.Implementation
{
    /// <summary>
    /// This class is tied directly to its identity and contains a list of
    /// user identity requests that are visible to a user.
    /// </summary>
    internal class UserVisibleRequests
    {
        private readonly UserHandleImpl identity;
        /// <summary>
        /// True means a startup authorization success is still expected on that connection.
        /// Connections never added read as not pending.
        /// </summary>
        private readonly Dictionary<ConnectionContext, bool> connectionsToAuthorizeForSuccess;
        private AuthorizationSuccessParts authSuccessParts;
        private CorrelationID activeRequestCid;
        private List<AuthRequestContext> requests;
        private AuthCredentialType authCredentialType;

        /// <summary>
        /// Populate the user visible request information with the provided identity.
        /// </summary>
        /// <param name="identity">The identity whose requests are tracked.</param>
        /// <param name="initialConnections">A list of connections for which this identity is expected to provide a startup authorization success.</param>
        public UserVisibleRequests(UserHandleImpl identity, IList<ConnectionContext> initialConnections)
        {
            this.identity = identity;
            this.authSuccessParts = null;
            this.activeRequestCid = null;
            this.requests = new List<AuthRequestContext>();
            this.authCredentialType = AuthCredentialType.None;

            // The capacity is sized from the initial list. A duplicate connection in the list
            // makes Add throw.
            this.connectionsToAuthorizeForSuccess = new Dictionary<ConnectionContext, bool>(initialConnections.Count);
            foreach (var initialConnection in initialConnections)
            {
                this.connectionsToAuthorizeForSuccess.Add(initialConnection, true);
            }
        }

        /// <summary>
        /// Get the identity related to the object.
        /// </summary>
        public UserHandleImpl Identity => this.identity;

        /// <summary>
        /// Get or set the multi-part authentication success information.
        /// </summary>
        public AuthorizationSuccessParts AuthSuccessParts
        {
            get { return this.authSuccessParts; }
            set { this.authSuccessParts = value; }
        }

        /// <summary>
        /// Get the active request id.
        /// </summary>
        public CorrelationID ActiveRequestCid => this.activeRequestCid;

        /// <summary>
        /// Get or set the request context represented by the active request id -- and also which credential type
        /// (user or app) to use.
        /// </summary>
        public AuthRequestContext ActiveRequestContext
        {
            get { return this.activeRequestCid == null ? null : this.GetRequestByCid(this.activeRequestCid); }

            set
            {
                // Throws when given null, so the active request can be cleared only through
                // ClearActiveRequest. A request holding a token uses User credentials; one without
                // uses App credentials.
                this.activeRequestCid = value.Cid;
                this.authCredentialType = value.HasToken() ? AuthCredentialType.Token : AuthCredentialType.NonToken;
            }
        }

        /// <summary>
        /// Get or set the collection of requests associated with the identity.
        /// </summary>
        public List<AuthRequestContext> Requests
        {
            get { return this.requests; }
            set { this.requests = value; }
        }

        /// <summary>
        /// Which credential type to use for sending pending user info responses to the authentication service.
        /// </summary>
        public AuthCredentialType CredentialType
        {
            get { return this.authCredentialType; }
            set { this.authCredentialType = value; }
        }

        /// <summary>
        /// Retrieve the request with the specified correlation identifier.
        /// </summary>
        /// <param name="cid">The correlation identifier to locate the desired request.</param>
        /// <returns>The AuthRequestContext object corresponding to the specified cid, or null if it is not found.</returns>
        public AuthRequestContext GetRequestByCid(CorrelationID cid)
        {
            // Returns the first match, so a duplicate cid shadows later entries.
            int idx = this.requests.FindIndex(arg => cid.Equals(arg.Cid));
            if (idx >= 0)
            {
                return this.requests[idx];
            }

            return null;
        }

        /// <summary>
        /// Clear out the information in this object.
        /// </summary>
        public void Clear()
        {
            // Only the active request and the request list are reset. The credential type, the
            // success parts and the pending connections keep their values.
            this.ClearActiveRequest();
            this.requests.Clear();
        }

        /// <summary>
        /// Clear out the active request correlation identifier.
        /// </summary>
        public void ClearActiveRequest()
        {
            this.activeRequestCid = null;
        }

        /// <summary>
        /// Remove the request with the specified correlation identifier.
        /// </summary>
        /// <param name="cid">The correlation identifier associated with the request that should be removed.</param>
        /// <returns>The AuthRequestContext object corresponding to the specified cid that was removed, or
        ///         null if no object was removed.</returns>
        public AuthRequestContext RemoveRequestByCid(CorrelationID cid)
        {
            AuthRequestContext removedContext = null;

            int idx = this.requests.FindIndex(arg => cid.Equals(arg.Cid));
            if (idx >= 0)
            {
                removedContext = this.requests[idx];
                this.requests.RemoveAt(idx);
            }

            return removedContext;
        }

        /// <summary>
        /// Treated exactly like completion: a connection that drops stops being awaited. An unknown
        /// connection is added as not pending.
        /// </summary>
        public void ConnectionDown(ConnectionContext ctx)
        {
            if (ctx != null)
            {
                this.connectionsToAuthorizeForSuccess[ctx] = false;
            }
        }

        public void AuthorizationComplete(ConnectionContext ctx)
        {
            if (ctx != null)
            {
                this.connectionsToAuthorizeForSuccess[ctx] = false;
            }
        }

        /// <summary>
        /// A null ctx would make TryGetValue throw, unlike ConnectionDown and
        /// AuthorizationComplete, which ignore null.
        /// </summary>
        public bool IsStartupAuthorizationPending(ConnectionContext ctx)
        {
            return this.connectionsToAuthorizeForSuccess.TryGetValue(ctx, out var pending) && pending;
        }

        public int NumConnectionsPendingStartupAuthorization()
        {
            var num = 0;
            foreach (var pending in this.connectionsToAuthorizeForSuccess.Values)
            {
                if (pending)
                {
                    ++num;
                }
            }
            return num;
        }

        public bool AllInitialConnectionsAuthorized()
        {
            // True when there are no initial connections, or when every one is completed or down.
            return !this.connectionsToAuthorizeForSuccess.ContainsValue(true);
        }
    }
}
