/*
 * Holds one user's authorization state behind a single ReaderWriterLock. That state is the
 * authorization option copied from each connection's prolog, the BPUID parsed from it, consumer
 * and producer privilege sets, and an optional token. SetConnectionAuthorization marks the user
 * authorized, and SetPermissions and AddPermissions fill the privilege sets. The service and
 * entitlement queries read those sets only while the authorized flag is set. ReplaceIdentity
 * writes the stored option for a connection, plus the token when not on a virtual circuit, into an
 * outgoing prolog. Clear resets everything, while FailConnectionAuthorization drops one connection
 * and both flags.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using System.Globalization;
using System.Threading;

namespace Talrotrolp.Bravelor.Internal.Authorization.Implementation
{
    /// <summary>
    /// UserHandleImpl is an implementation of UserHandle. See the UserHandle interface for a detailed description of its Contract.
    /// </summary>
    internal class UserHandleImpl : AbstractIdentity, UserHandle, Identity
    {
        private static readonly Logger Logger = LoggerCreator.CreateUnscoped(nameof(UserHandleImpl));
        /// <summary>
        /// Passed to the base as an invariant-culture string, so 42 becomes "42", and returned
        /// unchanged by ServerIdentity.
        /// </summary>
        private readonly int serverIdentity;

        /// <summary>
        /// Maps each connection to option 13 copied from its prolog. A key being present is what
        /// IsAuthorized(connection) reports and what AppendIdentity writes back.
        /// </summary>
        private readonly Dictionary<ConnectionContext, RawOption> platformAuthorizations;
        /// <summary>
        ///  Guards the state of this identity.
        /// </summary>
        private readonly ReaderWriterLock @lock;

        /// <summary>
        /// Set by SetConnectionAuthorization and cleared by FailConnectionAuthorization and Clear.
        /// RemoveConnectionAuthorization leaves it set even when no connections remain.
        /// </summary>
        private bool isAuthorized;

        /// <summary>
        /// Set only by SetPermissions; AddPermissions leaves it unchanged.
        /// </summary>
        private bool isPermissioned;

        /// <summary>
        /// The authorization token set during user-authentication. <br/>
        /// It is appended to the prolog only for connections that are not part of a virtual circuit.
        /// </summary>
        private MessageOptionAuthorizationToken v2EncryptedAuthInfo;

        /// <summary>
        /// Never null after construction, because the constructor calls Clear; AddPermissions and
        /// the queries dereference these sets without a check.
        /// </summary>
        private UserHandleImplPrivileges consumerPrivileges;
        private UserHandleImplPrivileges producerPrivileges;
        /// <summary>
        /// Not reset by Clear, so its value survives a Clear.
        /// </summary>
        private bool isVirtualCircuit;
        /// <summary>
        /// Comes from the most recent connection's option and may be null when parsing fails;
        /// SeatType maps null to INVALID_SEAT.
        /// </summary>
        private Bpuid bpuid;

        public UserHandleImpl(int serverIdentity) : base(serverIdentity.ToString(CultureInfo.InvariantCulture))
        {
            this.platformAuthorizations = new Dictionary<ConnectionContext, RawOption>();
            this.@lock = new ReaderWriterLock();

            this.serverIdentity = serverIdentity;
            this.isVirtualCircuit = false;
            // Clear creates the empty privilege sets, so it must run before any method that reads
            // them.
            this.Clear();
        }

        public bool UseAuthStatusEvents { get; set; }

        public void SetTokenData(int tokenType, byte[] token)
        {
            using (new ThreadingUtil.WriterLockGuard(this.@lock))
            {
                // Replaces any earlier token; only AppendIdentity writes it into prologs.
                this.v2EncryptedAuthInfo = new MessageOptionAuthorizationToken(tokenType, token);
            }
        }

        public void SetConnectionAuthorization(ConnectionContext connection, MessageProlog prolog)
        {
            using (new ThreadingUtil.WriterLockGuard(this.@lock))
            {
                // Option 13 is the same number ReplaceIdentity removes before appending this
                // identity again.
                RawOption rawOption = prolog.FindRawOption(13);
                if (rawOption == null)
                {
                    // Without that option nothing changes: the connection is not recorded and the
                    // authorized flag keeps its previous value.
                    return;
                }

                // A connection seen again has its stored option overwritten.
                this.platformAuthorizations[connection] = rawOption;
                this.isAuthorized = true;

                // This may return null (issue with parsing)
                this.bpuid = Bpuid.load(rawOption);
                // The parsed value replaces any earlier one even when it is null, so a later
                // failed parse drops a previously parsed BPUID.
                if (this.bpuid == null)
                {
                    Logger.Warning("Failed to parse BPUID from option");
                }
            }
        }

        public void SetPermissions(
            IList<uint> consumerServices,
            IList<uint> consumerServiceCatalogIds,
            IList<int> consumerEids,
            IList<uint> publishServices,
            IList<uint> publishServiceCatalogIds,
            IList<int> publishEids)
        {
            using (new ThreadingUtil.WriterLockGuard(this.@lock))
            {
                // Fresh sets discard all earlier privileges, whereas AddPermissions merges into
                // the existing ones; null lists are skipped by the Add methods.
                this.consumerPrivileges = new UserHandleImplPrivileges();
                this.consumerPrivileges.AddServiceIds(consumerServices);
                this.consumerPrivileges.AddServiceCatalogIds(consumerServiceCatalogIds);
                this.consumerPrivileges.AddEntitlementIds(consumerEids);

                this.producerPrivileges = new UserHandleImplPrivileges();
                this.producerPrivileges.AddServiceIds(publishServices);
                this.producerPrivileges.AddServiceCatalogIds(publishServiceCatalogIds);
                this.producerPrivileges.AddEntitlementIds(publishEids);

                this.isPermissioned = true;
            }
        }

        public void AddPermissions(
            IList<uint> consumerServices,
            IList<uint> consumerServiceCatalogIds,
            IList<int> consumerEids,
            IList<uint> publishServices,
            IList<uint> publishServiceCatalogIds,
            IList<int> publishEids)
        {
            using (new ThreadingUtil.WriterLockGuard(this.@lock))
            {
                // Adds to the current sets without touching isPermissioned, so calling this before
                // SetPermissions grants privileges while IsPermissioned stays false.
                this.consumerPrivileges.AddServiceIds(consumerServices);
                this.consumerPrivileges.AddServiceCatalogIds(consumerServiceCatalogIds);
                this.consumerPrivileges.AddEntitlementIds(consumerEids);

                this.producerPrivileges.AddServiceIds(publishServices);
                this.producerPrivileges.AddServiceCatalogIds(publishServiceCatalogIds);
                this.producerPrivileges.AddEntitlementIds(publishEids);
            }
        }

        /// <summary>
        /// Remove the given connection from this identity.
        /// </summary>
        /// <param name="connection">The ConnectionContext in question.</param>
        public override void RemoveConnectionAuthorization(ConnectionContext connection)
        {
            using (new ThreadingUtil.WriterLockGuard(this.@lock))
            {
                // Drops only the stored option for this connection; isAuthorized and the
                // privileges stay, unlike in FailConnectionAuthorization.
                this.platformAuthorizations.Remove(connection);
            }
        }

        /// <summary>
        /// Remove the given connection from this identity as it has failed to authorize.  As
        /// a result, this identity will consider itself to no longer be authorized.
        /// </summary>
        /// <param name="connection">The ConnectionContext indicating the connection that has
        ///         failed to authorize.</param>
        public override void FailConnectionAuthorization(ConnectionContext connection)
        {
            using (new ThreadingUtil.WriterLockGuard(this.@lock))
            {
                this.platformAuthorizations.Remove(connection);
                // The privilege sets are kept, but every service and entitlement query returns
                // false until SetConnectionAuthorization runs again, because each one tests
                // isAuthorized first.
                this.isAuthorized = false;
                this.isPermissioned = false;
            }
        }

        /// <summary>
        /// Set whether this user is part of a virtual circuit.
        /// </summary>
        /// <param name="isVirtualCircuit">True if the user is part of a virtual circuit.</param>
        public void SetVirtualCircuit(bool isVirtualCircuit)
        {
            using (new ThreadingUtil.ReaderLockGuard(this.@lock))
            {
                this.isVirtualCircuit = isVirtualCircuit;
            }
        }

        public override void Clear()
        {
            using (new ThreadingUtil.WriterLockGuard(this.@lock))
            {
                this.isAuthorized = false;
                this.bpuid = null;
                this.isPermissioned = false;
                this.consumerPrivileges = new UserHandleImplPrivileges();
                this.producerPrivileges = new UserHandleImplPrivileges();
                this.v2EncryptedAuthInfo = null;
                // Forgetting every connection means AppendIdentity adds nothing to prologs until
                // SetConnectionAuthorization runs again.
                this.platformAuthorizations.Clear();
            }
        }

        public bool HasEntitlements(int[] entitlements, Service service)
        {
            // Null means the missing entitlement ids are not collected.
            return this.HasEntitlements(entitlements, service, null);
        }

        public bool HasEntitlements(int[] entitlements, Service service, List<int> failedEntitlements)
        {
            if (entitlements == null)
            {
                throw new System.ArgumentNullException(nameof(entitlements));
            }

            if (service == null)
            {
                throw new System.ArgumentNullException(nameof(service));
            }

            // Only ServiceImpl supplies the service id and catalog id used below; any other
            // Service implementation is rejected with ArgumentException.
            var impl = service as ServiceImpl;
            if (impl == null)
            {
                throw new System.ArgumentException("Not a valid Service object", nameof(service));
            }

            // Always checks the consumer side, because isConsumer keeps its default of true.
            return this.HasEntitlements(entitlements, impl.GetServiceId(), impl.ServiceCatalogId, failedEntitlements);
        }

        public bool HasEntitlements(Element entitlements, Service service)
        {
            return this.HasEntitlements(entitlements, service, null);
        }

        public bool HasEntitlements(Element entitlements, Service service, List<int> failedEntitlements)
        {
            if (entitlements == null)
            {
                throw new System.ArgumentNullException(nameof(entitlements));
            }

            if (service == null)
            {
                throw new System.ArgumentNullException(nameof(service));
            }

            var impl = service as ServiceImpl;
            if (impl == null)
            {
                throw new System.ArgumentException("Not a valid Service object", nameof(service));
            }

            return this.HasEntitlements(
                entitlements,
                impl.GetServiceId(),
                impl.ServiceCatalogId,
                failedEntitlements);
        }

        public bool IsPermissioned()
        {
            using (new ThreadingUtil.ReaderLockGuard(this.@lock))
            {
                return this.isPermissioned;
            }
        }

        public override bool IsAuthorized()
        {
            using (new ThreadingUtil.ReaderLockGuard(this.@lock))
            {
                return this.isAuthorized;
            }
        }

        public override bool IsAuthorized(ConnectionContext connection)
        {
            using (new ThreadingUtil.ReaderLockGuard(this.@lock))
            {
                // Reflects only whether the connection has a stored option, regardless of the
                // isAuthorized flag.
                return this.platformAuthorizations.ContainsKey(connection);
            }
        }

        public bool IsAuthorized(Service service)
        {
            if (service == null)
            {
                throw new System.ArgumentNullException(nameof(service));
            }

            var impl = service as ServiceImpl;
            if (impl == null)
            {
                throw new System.ArgumentException("Not a valid Service object", nameof(service));
            }

            // Checks only the service id against consumer privileges, even when the service has a
            // catalog id.
            return this.IsServiceAuthorized(impl.GetServiceId());
        }

        public bool IsServiceAuthorized(uint serviceId, bool isConsumer = true)
        {
            using (new ThreadingUtil.ReaderLockGuard(this.@lock))
            {
                if (!this.isAuthorized)
                {
                    return false;
                }

                // The privilege set lets service ids without bit 27 set pass even when they are
                // not listed; see UserHandleImplPrivileges.IsServiceAuthorized.
                return (isConsumer ? this.consumerPrivileges : this.producerPrivileges).IsServiceAuthorized(serviceId);
            }
        }

        public bool IsServiceCatalogIdAuthorized(uint serviceCatalogId, bool isConsumer = true)
        {
            using (new ThreadingUtil.ReaderLockGuard(this.@lock))
            {
                if (!this.isAuthorized)
                {
                    return false;
                }

                return (isConsumer ? this.consumerPrivileges : this.producerPrivileges).IsServiceCatalogIdAuthorized(
                    serviceCatalogId);
            }
        }

        public bool IsAuthorizedToConsume(uint serviceId)
        {
            using (new ThreadingUtil.ReaderLockGuard(this.@lock))
            {
                // Unlike IsServiceAuthorized this requires the exact id to be listed: with an
                // empty consumer set, service 5 passes IsServiceAuthorized but fails here.
                return this.isAuthorized && this.consumerPrivileges.IsPresent(serviceId);
            }
        }

        public override bool IsAuthorizedToProvide(uint serviceId)
        {
            using (new ThreadingUtil.ReaderLockGuard(this.@lock))
            {
                // Same exact membership test, against the producer set.
                return this.isAuthorized && this.producerPrivileges.IsPresent(serviceId);
            }
        }

        public bool IsVirtualCircuit()
        {
            using (new ThreadingUtil.ReaderLockGuard(this.@lock))
            {
                return this.isVirtualCircuit;
            }
        }

        public SeatType SeatType
        {
            get
            {
                using (new ThreadingUtil.ReaderLockGuard(this.@lock))
                {
                    // seatType() is cast straight to the SeatType enum; with no BPUID the result
                    // is INVALID_SEAT.
                    return this.bpuid == null ? SeatType.INVALID_SEAT : (SeatType)this.bpuid.seatType();
                }
            }
        }

        public Bpuid Bpuid
        {
            get
            {
                using (new ThreadingUtil.ReaderLockGuard(this.@lock))
                {
                    return this.bpuid;
                }
            }
        }

        public int ServerIdentity
        {
            get
            {
                using (new ThreadingUtil.ReaderLockGuard(this.@lock))
                {
                    return this.serverIdentity;
                }
            }
        }

        /// <summary>
        /// Check if the user has appropriate entitlements for the specified service and entitlements.
        /// </summary>
        public bool HasEntitlements(
            int[] entitlements,
            uint serviceId,
            uint? serviceCatalogId,
            List<int> failedEntitlements,
            bool isConsumer = true)
        {
            using (new ThreadingUtil.ReaderLockGuard(this.@lock))
            {
                // isConsumer picks the set that supplies both the service check and the
                // entitlements.
                var privileges = isConsumer ? this.consumerPrivileges : this.producerPrivileges;
                // A catalog id is checked only when the caller passes one and the chosen set holds
                // any catalog ids; otherwise the service id is checked. Example: catalog id 7
                // against catalog set {7} passes even if the service id is unlisted. Catalog id 7
                // against an empty catalog set falls back to the service id.
                bool isAuthorized = serviceCatalogId != null && privileges.HasServiceCatalogIds
                    ? this.IsServiceCatalogIdAuthorized(serviceCatalogId.Value, isConsumer)
                    : this.IsServiceAuthorized(serviceId, isConsumer);

                // Both checks must pass; an empty entitlement array passes as soon as the service
                // check does.
                return isAuthorized && privileges.HasEntitlements(entitlements, failedEntitlements);
            }
        }

        /// <summary>
        /// Check if the user has appropriate entitlements for the specified service and entitlements.
        /// </summary>
        public bool HasEntitlements(
            Element entitlements,
            uint serviceId,
            uint? serviceCatalogId,
            List<int> failedEntitlements,
            bool isConsumer = true)
        {
            using (new ThreadingUtil.ReaderLockGuard(this.@lock))
            {
                var privileges = isConsumer ? this.consumerPrivileges : this.producerPrivileges;
                // Same selection rule as the int[] overload above, with entitlements read from the
                // Element.
                var isAuthorized = serviceCatalogId != null && privileges.HasServiceCatalogIds
                    ? this.IsServiceCatalogIdAuthorized(serviceCatalogId.Value, isConsumer)
                    : this.IsServiceAuthorized(serviceId, isConsumer);

                return isAuthorized && privileges.HasEntitlements(entitlements, failedEntitlements);
            }
        }

        /// <summary>
        /// Replace the authorization (and if needed permission) identity in the given prolog.
        /// </summary>
        /// <param name="prolog">The MessageProlog object being updated with this identity.</param>
        /// <param name="connection">The ConnectionContext associated with the prolog.</param>
        public override void ReplaceIdentity(MessageProlog prolog, ConnectionContext connection)
        {
            // Removing options 13 and 4 first keeps options already in the prolog from staying
            // next to the ones AppendIdentity adds.
            prolog.RemoveOption(13);
            prolog.RemoveOption(4);
            this.AppendIdentity(prolog, connection);
        }

        /// <summary>
        /// Append this user identity to the given prolog.
        /// </summary>
        /// <param name="prolog">The MessageProlog object being updated with this identity.</param>
        /// <param name="connection">The ConnectionContext associated with the prolog.</param>
        private void AppendIdentity(MessageProlog prolog, ConnectionContext connection)
        {
            RawOption platformAuthorization;
            // The lock is released before the prolog is touched and taken again afterwards, so the
            // token check may see state that changed in between.
            using (var readLock = new ThreadingUtil.ReaderLockGuard(this.@lock))
            {
                if (!this.platformAuthorizations.TryGetValue(connection, out platformAuthorization))
                {
                    // For an unknown connection the prolog ends up with neither option, since
                    // ReplaceIdentity has already removed them.
                    return;
                }
            }

            prolog.AppendOption(platformAuthorization);

            using (var readLock = new ThreadingUtil.ReaderLockGuard(this.@lock))
            {
                // The token follows the platform authorization and is added only if SetTokenData
                // has run since the last Clear.
                if (!this.isVirtualCircuit && this.v2EncryptedAuthInfo != null)
                {
                    prolog.AppendOption(this.v2EncryptedAuthInfo);
                }
            }
        }
    }
}
