/*
 * Tracks endpoint-selection handles, each bound to an identity (possibly null) and a service code,
 * and lets callers ask each handle for the next connection context to try. The selector owns all
 * per-handle state in HandleData records. These are indexed by handle, by service code and by
 * identity, with null identities kept in a separate set, and every public and handle operation
 * takes the single lock. Handles are thin forwarders that pass themselves back to the selector, so
 * a disposed or unknown handle is answered with InvalidHandle or false. Connection and
 * service-availability notifications reset or drop each handle's cached domain list and raise
 * WakeupEvent for handles that had been left waiting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using Talrotrolp.Bravelor.Internal.Infrastructure.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Routing.Implementation
{
    internal class EndpointSelector : IEndpointSelector
    {
        /// <summary>
        /// Raised by ConnectionUp or an availability update with the set of handles that were
        /// waiting and have just been woken; it is raised while the lock is held, so handlers run
        /// under it.
        /// </summary>
        public event EventHandler<WakeupEventArgs> WakeupEvent;

        public int HandleCount
        {
            get
            {
                lock (key)
                {
                    return handleData.Count;
                }
            }
        }

        private readonly IServiceAvailabilityMap serviceAvailability;

        /// <summary>
        /// Primary registry; a handle counts as valid only while it is a key here.
        /// </summary>
        private readonly Dictionary<Handle, HandleData> handleData = new Dictionary<Handle, HandleData>();
        /// <summary>
        /// These indexes hold the same HandleData objects as handleData and must be updated
        /// together with it under the lock; HandleData equality is by its Handle reference, so each
        /// handle appears at most once per set.
        /// </summary>
        private readonly Dictionary<uint, HashSet<HandleData>> handlesPerService = new Dictionary<uint, HashSet<HandleData>>();
        private readonly Dictionary<AbstractIdentity, HashSet<HandleData>> handlesPerIdentity = new Dictionary<AbstractIdentity, HashSet<HandleData>>();
        /// <summary>
        /// Dictionary keys can't be null, so handles with a null identity are kept here instead of
        /// in handlesPerIdentity.
        /// </summary>
        private readonly HashSet<HandleData> nullIdentityHandles = new HashSet<HandleData>();

        /// <summary>
        /// Guards all the collections above and every HandleData reached through them.
        /// </summary>
        private readonly object key = new object();

        public EndpointSelector(IServiceAvailabilityMap serviceAvailability)
        {
            this.serviceAvailability = serviceAvailability;
        }

        /// <summary>
        /// Registers a fresh handle in all three indexes; its HandleData starts with no
        /// eliminations and no cached domains, which are loaded on the first query.
        /// </summary>
        public IEndpointSelectorHandle CreateHandle(AbstractIdentity identity, uint serviceCode)
        {
            lock (key)
            {
                var handle = new Handle(this);
                var data = new HandleData(this, serviceAvailability, identity, serviceCode, handle);

                handleData[handle] = data;
                handlesPerService.AddToSet(serviceCode, data);

                if (identity == null)
                {
                    nullIdentityHandles.Add(data);
                }
                else
                {
                    handlesPerIdentity.AddToSet(identity, data);
                }

                return handle;
            }
        }

        /// <summary>
        /// Treats a new connection as a clean slate: every handle forgets its eliminations and
        /// cached domains, and those that were waiting are woken and reported together in one
        /// event. For example, with three handles of which two were waiting, the event carries
        /// those two.
        /// </summary>
        public void ConnectionUp()
        {
            lock (key)
            {
                var woken = Wrapper.Set<IEndpointSelectorHandle>();
                foreach (var data in handleData.Values)
                {
                    // Reset comes before the wake so that a woken caller's next GetEndpoint
                    // reloads domains without the old eliminations.
                    data.Reset();

                    if (WakeHandleData(data))
                    {
                        woken.Add(data.Handle);
                    }
                }

                if (woken.Count > 0)
                {
                    WakeupEvent.NullCheck(x => x.Invoke(this, new WakeupEventArgs(woken)));
                }
            }
        }

        /// <summary>
        /// Drops only the cached domain lists so the next query reloads them; eliminated domains
        /// and points of presence are kept, and no handle is woken.
        /// </summary>
        public void ConnectionDown(ConnectionContext connectionContext)
        {
            lock (key)
            {
                foreach (var data in handleData.Values)
                {
                    data.ResetDomains();
                }
            }
        }

        /// <summary>
        /// Clears the eliminations and cached domains of every handle without waking any of them or
        /// raising the event.
        /// </summary>
        public void ResetAll()
        {
            lock (key)
            {
                foreach (var data in handleData.Values)
                {
                    data.Reset();
                }
            }
        }

        /// <summary>
        /// Only handles of the given service are touched, and a service with no handles returns at
        /// once. Becoming available resets and wakes like ConnectionUp, limited to that service;
        /// becoming unavailable only drops cached domains and keeps the eliminations.
        /// </summary>
        public void ServiceAvailabilityUpdate(ConnectionContext connectionContext, uint serviceCode, bool available)
        {
            lock (key)
            {
                if (!handlesPerService.TryGetValue(serviceCode, out var data))
                {
                    return;
                }

                if (available)
                {
                    var woken = Wrapper.Set<IEndpointSelectorHandle>();

                    foreach (var item in data)
                    {
                        item.Reset();

                        if (WakeHandleData(item))
                        {
                            woken.Add(item.Handle);
                        }
                    }

                    if (woken.Count > 0)
                    {
                        WakeupEvent.NullCheck(x => x.Invoke(this, new WakeupEventArgs(woken)));
                    }
                }
                else
                {
                    foreach (var item in data)
                    {
                        item.ResetDomains();
                    }
                }
            }
        }

        /// <summary>
        /// Returns zero when no set exists for the service code.
        /// </summary>
        public int GetHandlesPerService(uint serviceCode)
        {
            lock (key)
            {
                if (handlesPerService.TryGetValue(serviceCode, out var handles))
                {
                    return handles.Count;
                }

                return 0;
            }
        }

        /// <summary>
        /// A null identity is counted from its separate set rather than looked up in the
        /// dictionary.
        /// </summary>
        public int GetHandlesPerIdentity(AbstractIdentity identity)
        {
            lock (key)
            {
                if (identity == null)
                {
                    return nullIdentityHandles.Count;
                }

                if (handlesPerIdentity.TryGetValue(identity, out var handles))
                {
                    return handles.Count;
                }

                return 0;
            }
        }

        #region Private Static Functions
        /// <summary>
        /// Returns true only for a handle that was waiting, after clearing its waiting flag;
        /// handles that are not waiting are left alone and not reported.
        /// </summary>
        private static bool WakeHandleData(HandleData data)
        {
            Precondition.ParameterNotNull(data, nameof(data));

            if (!data.IsWaiting)
            {
                return false;
            }

            data.WakeUp();
            return true;
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Called from Handle.Dispose; removes the record from every index using the identity and
        /// service code stored in it. A handle that is not registered, such as one already
        /// destroyed, is ignored.
        /// </summary>
        private void DestroyHandle(Handle handle)
        {
            Precondition.ParameterNotNull(handle, nameof(handle));

            lock (key)
            {
                if (handleData.TryGetValue(handle, out var data))
                {
                    var serviceCode = data.ServiceCode;
                    var identity = data.Identity;

                    handlesPerService.RemoveFromSet(serviceCode, data, true);

                    if (identity == null)
                    {
                        nullIdentityHandles.Remove(data);
                    }
                    else
                    {
                        handlesPerIdentity.RemoveFromSet(identity, data, true);
                    }

                    handleData.Remove(handle);
                }
            }
        }

        /// <summary>
        /// Copies the handle's state, including its eliminations, onto a new handle registered
        /// alongside it. If the handle is no longer registered, the same handle is returned rather
        /// than a new one.
        /// </summary>
        private Handle CloneHandle(Handle handle)
        {
            Precondition.ParameterNotNull(handle, nameof(handle));

            lock (key)
            {
                if (!handleData.TryGetValue(handle, out var data))
                {
                    return handle;
                }

                var newData = new HandleData(data, new Handle(this));

                // RegisterData adds into the existing sets directly; they exist because the source
                // record, with the same service code and identity, is still registered.
                RegisterData(newData);

                return newData.Handle;
            }
        }

        /// <summary>
        /// An unregistered handle gets InvalidHandle and a null context; otherwise its record
        /// chooses the endpoint.
        /// </summary>
        private EndpointSelectorStatus GetEndpoint(Handle handle, out ConnectionContext connectionContext)
        {
            Precondition.ParameterNotNull(handle, nameof(handle));

            lock (key)
            {
                if (!handleData.TryGetValue(handle, out var data))
                {
                    connectionContext = null;
                    return EndpointSelectorStatus.InvalidHandle;
                }

                return data.GetEndpoint(out connectionContext);
            }
        }

        /// <summary>
        /// Uses the same lookup as GetEndpoint; the record fills a HashSetList that is handed out
        /// through the read-only interface.
        /// </summary>
        private EndpointSelectorStatus GetConnectivity(Handle handle, out IReadOnlySetList<string> connectivity)
        {
            Precondition.ParameterNotNull(handle, nameof(handle));

            lock (key)
            {
                if (!handleData.TryGetValue(handle, out var data))
                {
                    connectivity = null;
                    return EndpointSelectorStatus.InvalidHandle;
                }

                var result = data.GetConnectivity(out var locality);

                connectivity = locality;

                return result;
            }
        }

        /// <summary>
        /// Returns false only when the handle is unknown; it returns true even if the context
        /// matched no current member and nothing was eliminated.
        /// </summary>
        private bool EliminateEndpoint(Handle handle, ConnectionContext connectionContext)
        {
            Precondition.ParameterNotNull(handle, nameof(handle));

            lock (key)
            {
                if (!handleData.TryGetValue(handle, out var data))
                {
                    return false;
                }

                data.EliminateEndpoint(connectionContext);
                return true;
            }
        }

        /// <summary>
        /// Like EliminateEndpoint, but it rules out the whole domain that contains the context.
        /// </summary>
        private bool EliminateRoutingDomain(Handle handle, ConnectionContext connectionContext)
        {
            Precondition.ParameterNotNull(handle, nameof(handle));

            lock (key)
            {
                if (!handleData.TryGetValue(handle, out var data))
                {
                    return false;
                }

                data.EliminateRoutingDomain(connectionContext);
                return true;
            }
        }

        /// <summary>
        /// An unknown handle reports that it is not waiting.
        /// </summary>
        private bool IsWaiting(Handle handle)
        {
            Precondition.ParameterNotNull(handle, nameof(handle));

            lock (key)
            {
                if (!handleData.TryGetValue(handle, out var data))
                {
                    return false;
                }

                return data.IsWaiting;
            }
        }

        private bool IsValid(Handle handle)
        {
            lock (key)
            {
                return handle != null && handleData.ContainsKey(handle);
            }
        }

        /// <summary>
        /// Must be called with the lock held. Unlike CreateHandle, it indexes straight into sets
        /// that must already exist, so a missing service code or identity key would throw
        /// KeyNotFoundException.
        /// </summary>
        void RegisterData(HandleData data)
        {
            handleData[data.Handle] = data;
            handlesPerService[data.ServiceCode].Add(data);

            var identity = data.Identity;

            if (identity == null)
            {
                nullIdentityHandles.Add(data);
            }
            else
            {
                handlesPerIdentity[identity].Add(data);
            }
        }
        #endregion

        /// <summary>
        /// Public face of a HandleData: it holds no state but its parent and forwards each call
        /// with itself as the key, so the selector can tell whether it is still registered.
        /// </summary>
        private sealed class Handle : DisposableBase, IEndpointSelectorHandle
        {
            private readonly EndpointSelector parent;

            public Handle(EndpointSelector parent)
            {
                this.parent = parent;
            }

            public bool IsWaiting => parent.IsWaiting(this);

            public bool IsValid => parent.IsValid(this);

            public EndpointSelectorStatus GetEndpoint(out ConnectionContext connectionContext)
            {
                return parent.GetEndpoint(this, out connectionContext);
            }

            public EndpointSelectorStatus GetConnectivity(out IReadOnlySetList<string> connectivity)
            {
                return parent.GetConnectivity(this, out connectivity);
            }

            public bool EliminateEndpoint(ConnectionContext connectionContext)
            {
                return parent.EliminateEndpoint(this, connectionContext);
            }

            public bool EliminateRoutingDomain(ConnectionContext connectionContext)
            {
                return parent.EliminateRoutingDomain(this, connectionContext);
            }

            public IEndpointSelectorHandle Clone()
            {
                return parent.CloneHandle(this);
            }

            /// <summary>
            /// Unregisters from the selector before base disposal; afterwards IsValid is false and
            /// queries return InvalidHandle or false.
            /// </summary>
            protected override void Dispose(bool isDisposing)
            {
                parent.DestroyHandle(this);

                base.Dispose(isDisposing);
            }
        }

        /// <summary>
        /// Per-handle selection state: the cached prioritized domain list and hope flag from the
        /// availability map, plus the domains and points of presence the caller has ruled out.
        /// </summary>
        private class HandleData : IEquatable<HandleData>
        {
            private readonly EndpointSelector parent;
            private readonly HashSet<string> eliminatedDomains;
            private readonly HashSet<PointOfPresenceId> eliminatedPops;
            private readonly IServiceAvailabilityMap serviceAvailability;

            private IReadOnlyList<Domain> available;
            /// <summary>
            /// Set through the out parameter together with available; it decides between Wait and
            /// Hopeless when no candidate is left.
            /// </summary>
            private bool hope;

            public HandleData(EndpointSelector parent, IServiceAvailabilityMap serviceAvailability,
                AbstractIdentity identity, uint serviceCode, Handle handle)
            {
                this.parent = parent;
                this.Identity = identity;
                this.serviceAvailability = serviceAvailability;
                this.ServiceCode = serviceCode;

                this.Handle = handle;

                eliminatedDomains = new HashSet<string>();
                eliminatedPops = new HashSet<PointOfPresenceId>();
            }

            /// <summary>
            /// Copy constructor for cloning: the cached domain list reference is shared, while the
            /// elimination sets are copied so that later eliminations on either handle don't affect
            /// the other.
            /// </summary>
            public HandleData(HandleData data, Handle handle)
            {
                parent = data.parent;
                Identity = data.Identity;
                serviceAvailability = data.serviceAvailability;
                ServiceCode = data.ServiceCode;
                Handle = handle;
                hope = data.hope;
                IsWaiting = data.IsWaiting;
                available = data.available;
                eliminatedDomains = new HashSet<string>(data.eliminatedDomains);
                eliminatedPops = new HashSet<PointOfPresenceId>(data.eliminatedPops);
            }

            public Handle Handle { get; }

            public uint ServiceCode { get; }

            public AbstractIdentity Identity { get; }

            public bool IsWaiting { get; private set; }

            /// <summary>
            /// Walks the domains in the map's priority order and returns the first member whose
            /// domain and point of presence are both not eliminated. Example: with domains A{p1,p2}
            /// and B{p3} and p1 eliminated, it returns p2's context. With A and p3 eliminated
            /// nothing remains, so the handle is marked waiting and the result is Wait if hope is
            /// true, otherwise Hopeless.
            /// </summary>
            public EndpointSelectorStatus GetEndpoint(out ConnectionContext ctx)
            {
                LoadDomains();

                foreach (var domain in available)
                {
                    if (eliminatedDomains.Contains(domain.Name))
                    {
                        continue;
                    }

                    foreach (var member in domain.Members)
                    {
                        if (eliminatedPops.Contains(member.PointOfPresenceId))
                        {
                            continue;
                        }

                        ctx = member.ConnectionContext;
                        return EndpointSelectorStatus.TryThis;
                    }
                }

                IsWaiting = true;
                ctx = null;

                if (hope)
                {
                    return EndpointSelectorStatus.Wait;
                }
                else
                {
                    return EndpointSelectorStatus.Hopeless;
                }
            }

            /// <summary>
            /// Collects the identifiers of all non-eliminated points of presence across usable
            /// domains, deduplicated by the HashSetList. The result is TryThis if any were found,
            /// otherwise Wait or Hopeless according to hope.
            /// </summary>
            public EndpointSelectorStatus GetConnectivity(out HashSetList<string> connectivity)
            {
                connectivity = new HashSetList<string>();

                LoadDomains();

                foreach (var domain in available)
                {
                    if (eliminatedDomains.Contains(domain.Name))
                    {
                        continue;
                    }

                    foreach (var member in domain.Members)
                    {
                        if (eliminatedPops.Contains(member.PointOfPresenceId))
                        {
                            continue;
                        }

                        connectivity.Add(member.PointOfPresenceId.PointOfPresenceIdentifier);
                    }
                }

                if (connectivity.Count > 0)
                {
                    return EndpointSelectorStatus.TryThis;
                }

                if (hope)
                {
                    return EndpointSelectorStatus.Wait;
                }
                else
                {
                    return EndpointSelectorStatus.Hopeless;
                }
            }

            /// <summary>
            /// A context not found in any current domain is ignored; loading first makes the search
            /// run over the same list GetEndpoint uses.
            /// </summary>
            public void EliminateEndpoint(ConnectionContext ctx)
            {
                LoadDomains();

                if (FindConnectionContext(ctx, available, out var domain, out var member))
                {
                    eliminatedPops.Add(member.PointOfPresenceId);
                }
            }

            public void EliminateRoutingDomain(ConnectionContext ctx)
            {
                LoadDomains();

                if (FindConnectionContext(ctx, available, out var domain, out var member))
                {
                    eliminatedDomains.Add(domain.Name);
                }
            }

            /// <summary>
            /// Full reset: clears both elimination sets and the cached domains, whereas
            /// ResetDomains alone keeps the eliminations.
            /// </summary>
            public void Reset()
            {
                eliminatedDomains.Clear();
                eliminatedPops.Clear();
                ResetDomains();
            }

            public void ResetDomains()
            {
                available = null;
            }

            public void WakeUp()
            {
                IsWaiting = false;
            }

            public override bool Equals(object obj)
            {
                return ObjectEx.EqualsClass(this, obj);
            }

            /// <summary>
            /// Equality and hash follow only the Handle reference, so a record and its clone, which
            /// share every other field, are still distinct entries in the sets.
            /// </summary>
            public bool Equals(HandleData other)
            {
                if (other is null)
                {
                    return false;
                }

                return ReferenceEquals(Handle, other.Handle);
            }

            public override int GetHashCode()
            {
                return HashCode<HandleData>.Hash(Handle);
            }

            /// <summary>
            /// Pairs every member with its domain and takes the first member, in priority order,
            /// whose ConnectionContext equals ctx. FirstOrDefault yields null when nothing matches,
            /// which is reported as false with both outputs null.
            /// </summary>
            private static bool FindConnectionContext(ConnectionContext ctx, IEnumerable<Domain> domains, out Domain domainResult, out DomainEndpoint memberResult)
            {
                var result = domains.SelectMany(
                        domain => domain.Members,
                        (domain, member) => new { domain, member })
                    .Where(a => a.member.ConnectionContext.Equals(ctx))
                    .Select(a => new { a.domain, a.member })
                    .FirstOrDefault();

                if (result is null)
                {
                    domainResult = null;
                    memberResult = null;
                    return false;
                }
                else
                {
                    domainResult = result.domain;
                    memberResult = result.member;
                    return true;
                }
            }

            /// <summary>
            /// Fetches the domain list and hope flag only when none is cached; they stay until
            /// ResetDomains clears available, so map changes reach this handle only after a reset.
            /// </summary>
            private void LoadDomains()
            {
                if (available == null)
                {
                    available = serviceAvailability.GetPrioritizedRoutingDomains(ServiceCode, Identity, out hope);
                }
            }
        }
    }
}
