using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Compatibility.Utilities.Concurrent.Atomic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using Talrotrolp.Bravelor.Internal.Infrastructure.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Routing.Implementation {
    /// <summary>
    /// A class to create and administer handles which are a logical construct representing the effort to determine a 
    /// domain and point of presence to use for a connection. The endpoint selector evaluates each handle and a 
    /// service availability map to determine the set of feasible endpoints. It determines the endpoint to attempt to
    /// connect to if any are feasible or indicates that it may become feasible by pausing or indicates that is is
    /// clearly infeasible to provide the endpoint. Note that the definition of feasible in this context is subject to
    /// modification by the caller depending on their specific set of requirements. The caller soliciting the service
    /// is also responsible for destroying handles.
    /// <p>
    /// The endpoint selector attempts to balance the distribution of connections across points of presence within a
    /// routing domain and across routing domains. Because it is not guaranteed that the service availability status
    /// that is available in many cases is up to date or that a connection context succesfully connects, it is still
    /// possible that load is not actually evenly distributed.
    /// </p>
    /// <p>
    /// A normal usage pattern is for the caller to create a handle for a service code and retain that handle. When
    /// endpoints are needed, the handle is asked for either the endpoint itself, or status regarding whether it has
    /// an endpoint or is expected to soon. If the endpoint status is provided, it should be returned with the next
    /// clean connection even if unsuccessful. It is imperitive for performance reasons that if handles are reused that
    /// every connection returned to tno the selector be clean.
    /// </p>
    /// </summary>
    internal class EndpointSelector : IEndpointSelector {
        #region Data Structures

        /// <summary>
        /// A clearly defined opqaque handle that the calling code can use to represent a service and routing
        /// constraint.
        /// </summary>
        private sealed class Handle : DisposableBase, IEndpointSelectorHandle {
            /// <summary>
            /// The selector that created this handle. All operations go through it, so they share
            /// its lock and state.
            /// </summary>
            private readonly EndpointSelector parent;
            public Handle(EndpointSelector parent) {
                this.parent = parent;
            }

            public bool IsWaiting => parent.IsWaiting(this);

            public bool IsValid => parent.IsValid(this);

            public EndpointSelectorStatus GetEndpoint(out ConnectionContext connectionContext) => parent.GetEndpoint(this, out connectionContext);

            public EndpointSelectorStatus GetConnectivity(out
                IReadOnlySetList<string> connectivity) => parent.GetConnectivity(this, out connectivity);

            public bool EliminateEndpoint(ConnectionContext connectionContext) => parent.EliminateEndpoint(this, connectionContext);

            public bool EliminateRoutingDomain(ConnectionContext connectionContext) => parent.EliminateRoutingDomain(this, connectionContext);

            public IEndpointSelectorHandle Clone() => parent.CloneHandle(this);

            /// <summary>
            /// Deregisters on every dispose path, whether or not isDisposing is set. DestroyHandle
            /// ignores handles it no longer knows, so disposing twice is harmless.
            /// </summary>
            protected override void Dispose(bool isDisposing) {
                parent.DestroyHandle(this);
                base.Dispose(isDisposing);
            }
        }

        /// <summary>
        /// Per-handle selection state. It has no lock of its own. Every member must be called with
        /// the parent's key held.
        /// </summary>
        private class HandleData : IEquatable<HandleData> {
            private readonly EndpointSelector parent;
            private readonly HashSet<string> eliminatedDomains;
            private readonly HashSet<PointOfPresenceId> eliminatedPops;
            private readonly IServiceAvailabilityMap serviceAvailability;
            /// <summary>
            /// Shared with every handle of the same selector. Successive GetEndpoint calls from any
            /// handle therefore rotate through the endpoints together.
            /// </summary>
            private readonly JaltetraAtomicInteger nextEndpointIndex;
            /// <summary>
            /// Null means the prioritized domains must be fetched again. The next LoadDomains also
            /// refreshes hope.
            /// </summary>
            private IReadOnlyList<Domain> available;
            private bool hope;

            public HandleData(EndpointSelector parent,
                IServiceAvailabilityMap serviceAvailability,
                AbstractIdentity identity,
                uint serviceCode,
                Handle handle,
                JaltetraAtomicInteger nextEndpointIndex) {
                this.parent = parent;
                this.Identity = identity;
                this.serviceAvailability = serviceAvailability;
                this.ServiceCode = serviceCode;
                this.Handle = handle;
                this.nextEndpointIndex = nextEndpointIndex;
                this.eliminatedDomains = new HashSet<string>();
                this.eliminatedPops = new HashSet<PointOfPresenceId>();
            }

            /// <summary>
            /// Copy for a cloned handle. The elimination sets are copied, so later eliminations on
            /// one handle do not affect the other. The counter and the cached domain list are
            /// shared.
            /// </summary>
            public HandleData(HandleData data, Handle handle) {
                this.parent = data.parent;
                this.Identity = data.Identity;
                this.serviceAvailability = data.serviceAvailability;
                this.ServiceCode = data.ServiceCode;
                this.Handle = handle;
                this.nextEndpointIndex = data.nextEndpointIndex;
                this.hope = data.hope;
                this.IsWaiting = data.IsWaiting;
                this.available = data.available;
                this.eliminatedDomains = new HashSet<string>(data.eliminatedDomains);
                this.eliminatedPops = new HashSet<PointOfPresenceId>(data.eliminatedPops);
            }

            public Handle Handle { get; }

            public uint ServiceCode { get; }

            public AbstractIdentity Identity { get; }

            public bool IsWaiting { get; private set; }

            public EndpointSelectorStatus GetEndpoint(out ConnectionContext ctx) => SelectEndpoint(true, out ctx);

            public EndpointSelectorStatus CheckEndpoints() => SelectEndpoint(false, out var _);

            /// <summary>
            /// Domains are tried in the order the availability map returns them. The first domain
            /// with a non-eliminated point of presence wins, even if later domains have more. With
            /// advanceIndex false the shared counter is only read, so CheckEndpoints does not shift
            /// the rotation.
            /// </summary>
            public EndpointSelectorStatus SelectEndpoint(bool advanceIndex, out ConnectionContext ctx) {
                LoadDomains();
                foreach (var entry in available) {
                    if (!eliminatedDomains.Contains(entry.Name)) {
                        var list = new List<DomainEndpoint>();
                        foreach (var candidate in entry.Members) {
                            if (!eliminatedPops.Contains(candidate.PointOfPresenceId)) {
                                list.Add(candidate);
                            }
                        }

                        if (!list.IsNullOrEmpty()) {
                            // Only a domain with at least one remaining member gets here, so
                            // list.Count is at least 1 for FloorMod.
                            var index = advanceIndex ? nextEndpointIndex.getAndAdd(1) : nextEndpointIndex.get();
                            // The counter starts from a random, possibly negative value. FloorMod
                            // keeps the index within 0..Count-1.
                            var selected = list[FloorMod(index, list.Count)];
                            ctx = selected.ConnectionContext;
                            return EndpointSelectorStatus.TryThis;
                        }
                    }
                }

                // If there are no endpoints available, waiting is implied. Any active connections would be 
                // returned with a provided context.
                IsWaiting = true;
                ctx = null;
                // hope comes from the same availability query that filled available. Wait means
                // the map expects the service may become reachable, and Hopeless means it does
                // not.
                return hope ? EndpointSelectorStatus.Wait : EndpointSelectorStatus.Hopeless;
            }

            /// <summary>
            /// Same filtering as SelectEndpoint, but it lists every remaining point of presence and
            /// leaves IsWaiting untouched. A handle queried only this way is never woken.
            /// </summary>
            public EndpointSelectorStatus GetConnectivity(out HashSetList<string> connectivity) {
                connectivity = new HashSetList<string>();
                LoadDomains();
                foreach (var entry in available) {
                    if (!eliminatedDomains.Contains(entry.Name)) {
                        foreach (var candidate in entry.Members) {
                            if (!eliminatedPops.Contains(candidate.PointOfPresenceId)) {
                                connectivity.Add(candidate.PointOfPresenceId.PointOfPresenceIdentifier);
                            }
                        }
                    }
                }

                if (connectivity.Count > 0) {
                    return EndpointSelectorStatus.TryThis;
                }

                // Do property consider there to be waiting pending for this handle because this method is not normally
                // used as the backing for getting an endpoint.
                return hope ? EndpointSelectorStatus.Wait : EndpointSelectorStatus.Hopeless;
            }

            /// <summary>
            /// Eliminates by point of presence id, so that point is skipped in every domain, not
            /// only the one where the context was found. A context not in the current domain list
            /// is ignored.
            /// </summary>
            public void EliminateEndpoint(ConnectionContext ctx) {
                LoadDomains();
                if (FindConnectionContext(ctx, available, out var _, out var member)) {
                    eliminatedPops.Add(member.PointOfPresenceId);
                }
            }

            /// <summary>
            /// Eliminates by domain name. An unknown context changes nothing.
            /// </summary>
            public void EliminateRoutingDomain(ConnectionContext ctx) {
                LoadDomains();
                if (FindConnectionContext(ctx, available, out var domain, out var _)) {
                    eliminatedDomains.Add(domain.Name);
                }
            }

            /// <summary>
            /// Clears both elimination sets and the cached domains. IsWaiting is left for the
            /// caller to clear.
            /// </summary>
            public void Reset() {
                this.eliminatedDomains.Clear();
                this.eliminatedPops.Clear();
                ResetDomains();
            }

            /// <summary>
            /// Keeps eliminations but forces a fresh availability query on the next call.
            /// </summary>
            public void ResetDomains() {
                this.available = null;
            }

            public void WakeUp() {
                IsWaiting = false;
            }

            public override bool Equals(object obj) => ObjectEx.EqualsClass(this, obj);
            public bool Equals(HandleData other) {
                if (other == null) {
                    return false;
                }

                // Identity is the handle reference. A clone with identical state is still a
                // separate member of the per-service and per-identity sets.
                return object.ReferenceEquals(Handle, other.Handle);
            }

            public override int GetHashCode() => (int)HashCode<HandleData>.Hash(Handle);

            private static bool FindConnectionContext(
                ConnectionContext ctx,
                IEnumerable<Domain> domains,
                out Domain domainResult,
                out DomainEndpoint memberResult) {
                // Returns the first match in priority order. If a context appears in several
                // domains, only the first domain is reported.
                var result = domains
                    .SelectMany(domain => domain.Members, (domain, member) => new Tuple<Domain, DomainEndpoint>(domain, member))
                    .Where(a => a.Item2.ConnectionContext.Equals(ctx))
                    .Select(a => new Tuple<Domain, DomainEndpoint>(a.Item1, a.Item2))
                    .FirstOrDefault();

                if (result == null) {
                    domainResult = null;
                    memberResult = null;
                    return false;
                }

                domainResult = result.Item1;
                memberResult = result.Item2;
                return true;
            }

            private void LoadDomains() {
                if (available == null) {
                    available = serviceAvailability.GetPrioritizedRoutingDomains(ServiceCode, Identity, out hope);
                }
            }
        }

        #endregion Data Structures

        /// <summary>
        /// All collections below are guarded by key.
        /// </summary>
        private readonly Dictionary<Handle, HandleData> handleData = new Dictionary<Handle, HandleData>();
        /// <summary>
        /// Per-service index, so availability updates touch only the handles for that service code.
        /// </summary>
        private readonly Dictionary<uint, HashSet<HandleData>> handlesPerService = new Dictionary<uint, HashSet<HandleData>>();
        private readonly Dictionary<AbstractIdentity, HashSet<HandleData>> handlesPerIdentity = new Dictionary<AbstractIdentity, HashSet<HandleData>>();
        /// <summary>
        /// Handles without an identity are kept apart because Dictionary does not accept null keys.
        /// </summary>
        private readonly HashSet<HandleData> nullIdentityHandles = new HashSet<HandleData>();
        private readonly IServiceAvailabilityMap serviceAvailability;
        private readonly JaltetraAtomicInteger nextEndpointIndex;
        private readonly object key = new object();

        /// <summary>
        /// Constructor taking the service availability map.
        /// </summary>
        public EndpointSelector(IServiceAvailabilityMap serviceAvailability)
            : this(serviceAvailability, GenerateRandomStart()) {
        }

        /// <summary>
        /// initialEndpointIndex sets the first rotation position.
        /// </summary>
        public EndpointSelector(IServiceAvailabilityMap serviceAvailability, int initialEndpointIndex) {
            this.serviceAvailability = serviceAvailability;
            nextEndpointIndex = new JaltetraAtomicInteger(initialEndpointIndex);
        }

        /// <summary>
        /// An event raised when a connection no longer waiting can make progress, i.e. selection of an endpoint is
        /// ready but in the waiting state. The event exposes the <see cref="IEndpointSelectorHandle"/> objects that may
        /// be unblocked. Clients should respond by asking for an endpoint if applicable. Multilple events may be
        /// received for some handles.
        /// </summary>
        public event EventHandler<WakeupEventArgs> WakeupEvent;

        /// <summary>
        /// The number of active endpoint selector handles.
        /// </summary>
        public int HandleCount {
            get {
                lock (key) {
                    return handleData.Count;
                }
            }
        }

        /// <summary>
        /// Create a new handle for a service code.
        /// </summary>
        /// <param name="identity">The <see cref="AbstractIdentity"/> to check for access. Can be <c>null</c> if
        /// authorization is not required for the service.</param>
        /// <param name="serviceCode">The numerical service identifier.</param>
        /// <returns>A new handle for the given service code.</returns>
        public IEndpointSelectorHandle CreateHandle(AbstractIdentity identity, uint serviceCode) {
            // A handle is registered in handleData, the per-service index and one identity index.
            // DestroyHandle must remove it from the same three places.
            lock (key) {
                var handle = new Handle(this);
                var data = new HandleData(this, serviceAvailability, identity, serviceCode, handle, nextEndpointIndex);
                handleData[handle] = data;

                handlesPerService.AddToSet(serviceCode, data);

                if (identity == null) {
                    nullIdentityHandles.Add(data);
                }
                else {
                    handlesPerIdentity.AddToSet(identity, data);
                }

                return handle;
            }
        }

        /// <summary>
        /// Signal that a publish connection has been reestablished and potentially connections to services are now
        /// possible.
        /// </summary>
        public void ConnectionUp() {
            lock (key) {
                // Only handles that were waiting are reported. Every handle is reset regardless.
                var woken = Wrapper.Set<IEndpointSelectorHandle>();
                foreach (var data in handleData.Values) {
                    data.Reset();
                    if (WakeHandleData(data)) {
                        woken.Add(data.Handle);
                    }
                }

                if (woken.Count > 0) {
                    // The event is raised while key is held. Handlers may call back into this
                    // selector on the same thread, but other threads block until handlers return.
                    WakeupEvent.NullCheck(x => x(this, new WakeupEventArgs(woken)));
                }
            }
        }

        /// <summary>
        /// Signal that a publish connection has gone down and potentially connections to services are no longer
        /// possible until a connection is reestablished. Generally the connectionContext to which pending handles can
        /// retry should be saved as available until a new connectionUp call or availability status is returned.
        /// </summary>
        /// <param name="connectionContext">The connection context that went down.</param>
        public void ConnectionDown(ConnectionContext connectionContext) {
            lock (key) {
                foreach (var data in handleData.Values) {
                    // Eliminations survive. Handles are not woken, so a waiting handle stays
                    // waiting until ConnectionUp or an availability update.
                    data.ResetDomains();
                }
            }
        }

        /// <summary>
        /// Reset all state except which routing domains should not be tried.
        /// </summary>
        public void ResetAll() {
            lock (key) {
                foreach (var data in handleData.Values) {
                    // Clears eliminations and cached domains for every handle, but wakes no handle
                    // and raises no event.
                    data.Reset();
                }
            }
        }

        /// <summary>
        /// Update the availability for a service/identity pair. This should generally not be called without an
        /// enclosing call to <see cref="ConnectionDown"/> and <see cref="ConnectionUp"/> to manage eliminated routing
        /// domains and retry correctly, but individual handles can also be reset with <see cref="ResetAll"/> or
        /// <see cref="IEndpointSelectorHandle.DeleteEliminations"/>.
        /// </summary>
        public void ServiceAvailabilityUpdate(ConnectionContext connectionContext, uint serviceCode, bool available) {
            lock (key) {
                // A service code with no handles is ignored.
                if (handlesPerService.TryGetValue(serviceCode, out var handles)) {
                    if (available) {
                        // The backing code should reset regions eliminated in the availability update before calling
                        // this or a full connection down/up cycle should have occurred.
                        var woken = Wrapper.Set<IEndpointSelectorHandle>();
                        foreach (var data in handles) {
                            // A reported return of availability is treated as a fresh start for
                            // these handles: eliminations are dropped before waking.
                            data.Reset();
                            if (WakeHandleData(data)) {
                                woken.Add(data.Handle);
                            }
                        }

                        if (woken.Count > 0) {
                            WakeupEvent.NullCheck(x => x(this, new WakeupEventArgs(woken)));
                        }
                    }
                    else {
                        // Individual handles can be eliminated, though that will not update any server availability.
                        // This is for for elimination at the domain level, so the entire context has to be cleared as
                        // pending for retry.
                        foreach (var data in handles) {
                            // Eliminations are kept. Only the cached domain list is dropped, so
                            // the next request re-queries availability.
                            data.ResetDomains();
                        }
                    }
                }
            }
        }

        public int GetHandlesPerService(uint serviceCode) {
            lock (key) {
                if (handlesPerService.TryGetValue(serviceCode, out var result)) {
                    return result.Count;
                }
                else {
                    return 0;
                }
            }
        }

        public int GetHandlesPerIdentity(AbstractIdentity identity) {
            lock (key) {
                if (identity == null) {
                    return nullIdentityHandles.Count;
                }

                if (handlesPerIdentity.TryGetValue(identity, out var result)) {
                    return result.Count;
                }
                else {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Determine the status of a handle without actually indicating if it should connect to anything.
        /// </summary>
        /// <param name="handle">The handle to check status on.</param>
        /// <returns>The status of the handle.</returns>
        public EndpointSelectorStatus CheckEndpoints(IEndpointSelectorHandle handle) {
            handle.ParameterNotNull(nameof(handle));
            lock (key) {
                // The cast throws InvalidCastException for an IEndpointSelectorHandle
                // implementation other than Handle. A Handle from another selector yields
                // InvalidHandle. A peek can still mark the handle as waiting.
                if (handleData.TryGetValue((Handle)handle, out var result)) {
                    return result.CheckEndpoints();
                } else {
                    return EndpointSelectorStatus.InvalidHandle;
                }
            }
        }

        // Must be called with the key mutex.
        private static bool WakeHandleData(HandleData data) {
            // Returns true only when the handle was waiting, which limits the wakeup event to
            // handles that asked and found nothing.
            data.ParameterNotNull(nameof(data));
            if (data.IsWaiting) {
                data.WakeUp();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Non-negative remainder for y &gt; 0, e.g. FloorMod(-7, 3): -7 % 3 is -1, and (-1 + 3) %
        /// 3 is 2.
        /// </summary>
        private static int FloorMod(int x, int y) => ((x % y) + y) % y;

        /// <summary>
        /// Random start, so separate selector instances do not all begin at the same endpoint. The
        /// hash may be negative.
        /// </summary>
        private static int GenerateRandomStart() => Guid.NewGuid().GetHashCode();

        private void DestroyHandle(Handle handle) {
            handle.ParameterNotNull(nameof(handle));
            lock (key) {
                // Unknown handles are ignored, which makes repeated destroys no-ops.
                if (handleData.TryGetValue(handle, out var data)) {
                    var service = data.ServiceCode;
                    var identity = data.Identity;

                    handlesPerService.RemoveFromSet(service, data, true);
                    if (identity == null) {
                        nullIdentityHandles.Remove(data);
                    }
                    else {
                        handlesPerIdentity.RemoveFromSet(identity, data, true);
                    }

                    handleData.Remove(handle);
                }
            }
        }

        private Handle CloneHandle(Handle handle) {
            handle.ParameterNotNull(nameof(handle));
            lock (key) {
                if (!handleData.TryGetValue(handle, out var data)) {
                    // An unknown or destroyed handle is returned as is rather than cloned. The
                    // result can be invalid, so callers may need IsValid.
                    return handle;
                }

                var replacement = new Handle(this);
                var cloned = new HandleData(data, replacement);

                // The clone keeps the source's waiting flag and eliminations, so it can be woken
                // like the original.
                RegisterData(cloned);

                return cloned.Handle;
            }
        }

        private EndpointSelectorStatus GetEndpoint(Handle handle, out ConnectionContext connectionContext) {
            handle.ParameterNotNull(nameof(handle));
            lock (key) {
                if (!handleData.TryGetValue(handle, out var data)) {
                    connectionContext = null;
                    return EndpointSelectorStatus.InvalidHandle;
                }

                return data.GetEndpoint(out connectionContext);
            }
        }

        private EndpointSelectorStatus GetConnectivity(Handle handle, out IReadOnlySetList<string> connectivity) {
            handle.ParameterNotNull(nameof(handle));
            lock (key) {
                if (!handleData.TryGetValue(handle, out var data)) {
                    connectivity = null;
                    return EndpointSelectorStatus.InvalidHandle;
                }
                var result = data.GetConnectivity(out var connectivitySet);
                connectivity = connectivitySet;
                return result;
            }
        }

        private bool EliminateEndpoint(Handle handle, ConnectionContext connectionContext) {
            handle.ParameterNotNull(nameof(handle));
            lock (key) {
                if (!handleData.TryGetValue(handle, out var data)) {
                    return false;
                }

                // Returns true whenever the handle is known, even if the context matched nothing.
                data.EliminateEndpoint(connectionContext);
            }

            return true;
        }

        private bool EliminateRoutingDomain(Handle handle, ConnectionContext connectionContext) {
            handle.ParameterNotNull(nameof(handle));
            lock (key) {
                if (!handleData.TryGetValue(handle, out var data)) {
                    return false;
                }

                data.EliminateRoutingDomain(connectionContext);
            }

            return true;
        }

        private bool IsWaiting(Handle handle) {
            handle.ParameterNotNull(nameof(handle));
            lock (key) {
                if (!handleData.TryGetValue(handle, out var data)) {
                    // An unknown handle reports not waiting.
                    return false;
                }

                return data.IsWaiting;
            }
        }

        private bool IsValid(Handle handle) {
            lock (key) {
                // Null yields false instead of throwing, unlike the other handle operations.
                return handle == null ? false : handleData.ContainsKey(handle);
            }
        }

        /// <summary>
        /// Caller must hold key. The indexers assume the source handle's sets already exist. That
        /// holds because the source is still registered under the same lock.
        /// </summary>
        private void RegisterData(HandleData data) {
            handleData[data.Handle] = data;

            var service = data.ServiceCode;
            var identity = data.Identity;

            handlesPerService[service].Add(data);
            if (identity == null) {
                nullIdentityHandles.Add(data);
            }
            else {
                handlesPerIdentity[identity].Add(data);
            }
        }
    }
}
