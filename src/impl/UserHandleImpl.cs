using System;
using System.Collections.Generic;
using System.Diagnostics;
using Talrotrolp.Bravelor.impl.infr.msg.authorization;
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.infr.msg.options;
using Talrotrolp.Bravelor.impl.infr.util;

namespace Talrotrolp.Bravelor.impl {
    /// <summary>
    /// Represents an identity of an authorized user.
    /// </summary>
    /// <remarks>An identity contains user's authorization information, such
    /// as EIDs and authorized services. An identity can be created by
    /// <see cref="Session"/> with
    /// <see cref="Session.createIdentity()"/>. Also a single user may have
    /// several identities, authorized independently.  Identity objects are
    /// created by a Session and must be authorized with one or more services
    /// before use.</remarks>
    /// <seealso cref="Identity"/>
    ///
    internal class UserHandleImpl : UserHandle, Identity {
        /// <summary>
        /// The top two bits of the bpuid carry the seat type; shifting a long by 62 leaves 0 or 1
        /// for a non-negative bpuid, and -1 or -2 when the top bit is set, which falls to
        /// INVALID_SEAT.
        /// </summary>
        private const int SEAT_TYPE_SHIFT = 62;
        private const int OLD_SEAT_TYPE = 0;
        private const int NEW_SEAT_TYPE = 1;
        /// <summary>
        /// Option id shared by the seat-type option built from the bpuid and the V3 user info
        /// payload; replaceIdentity removes one option of this id before appending a new one.
        /// </summary>
        private const int SEAT_TYPE_OPTION = 13;
        private const int AUTHORIZATION_TOKEN_OPTION = 4;

        // Fields
        private long d_bpuid;   // Permission Unit I
        /// <summary>
        /// Set once in the constructor; clearAuthorization leaves it unchanged.
        /// </summary>
        private int d_identityId;  // unique id of this UserHandle
        private bool d_isAuthorized;
        private Privileges d_consumerPrivileges;
        private Privileges d_producerPrivileges;
        /// <summary>
        /// Null until setAuthorization runs and again after clearAuthorization; appendIdentity then
        /// appends no options in non-V3 mode.
        /// </summary>
        private MessageOption[] d_authorizationMessageOptions;
        private bool d_isV3;
        private SeatType d_seatType;
        /// <summary>
        /// Keyed per connection; the value is the payload sent as the user info option on that
        /// connection in V3 mode.
        /// </summary>
        private Dictionary<ConnectionContext, byte[]> d_platformAuthorizations;

        /// <summary>
        /// Creates an instance having the specified identity id
        /// </summary>
        /// <param name="identityId">Unique id for this identity</param>
        public UserHandleImpl(int identityId)
        {
            d_identityId = identityId;
            d_platformAuthorizations = new Dictionary<ConnectionContext, byte[]>();
            // Sets every authorization field to its cleared state, so a new identity starts
            // unauthorized with empty privileges and INVALID_SEAT.
            clearAuthorization();
        }

        /// <summary>
        /// Provides authorization for service with specified
        /// <code>serviceId</code> using authorization event
        /// </summary>
        /// <param name = "token">Permissioning Authorization Token</param>
        /// <param name = "privileges">response of authorization request</param>
        /// <returns>one of Results code</returns>
        public int setAuthorization(AuthorizationResponseControl token,
                AuthorizationResponsePrivileges privileges)
        {
            lock (this) {
                // A missing bpuid becomes 0, which gives the BPS seat type because its top two
                // bits are zero.
                d_bpuid = privileges.bpuid() ?? 0;
                setSeatType(d_bpuid);
                d_isAuthorized = true;
                byte[] bpuidBytes = new byte[8];
                for (int i = 0; i < 8; ++i) {
                    // Big-endian layout: byte 0 holds the top 8 bits. For bpuid
                    // 0x4000000000000001, byte 0 is 0x40 and byte 7 is 0x01.
                    bpuidBytes[i] = (byte)(d_bpuid >> (56 - 8 * i));
                }
                // The last argument, 2, is the length in words, matching the 8 bpuid bytes at 4
                // bytes per word.
                MessageOption seatTypeOption = new RawOption(SEAT_TYPE_OPTION, bpuidBytes, 2);
                // The seat-type option is always included and, when the token is non-null, is
                // placed ahead of the token, so the bpuid precedes the token in the prolog.
                d_authorizationMessageOptions = token.authorizationToken() == null ? new MessageOption[] {
                    seatTypeOption
                } : new MessageOption[] {
                    seatTypeOption,
                    new MessageOptionAuthorizationToken(token.authorizationToken())
                };
                // Privileges are added to whatever is already held; earlier entries are not
                // cleared here.
                d_consumerPrivileges.addEntitlements(privileges.consumerEids());
                d_consumerPrivileges.addServices(privileges.consumerServices());
                // logIds returns at once unless verbose tracing is on, so these calls cost little
                // otherwise.
                logIds(d_bpuid, "Add consumer eids:", privileges.consumerEids());
                logIds(d_bpuid, "Add services:", privileges.consumerServices());
            }
            return 0;
        }

        /// <summary>
        /// Sets the specified authorization for the specified user.
        /// </summary>
        /// <param name="consumerServices">authorized services with which
        /// the user can recieve the messages</param>
        /// <param name="consumerEids">entitlement IDs the user can recieve
        /// messages</param>
        /// <param name="publishServices">authorized services with which
        /// the user can send messages</param>
        /// <param name="publishEids">entitlement IDs the user can send
        /// messages</param>
        public void setPermissions(IList<int> consumerServices,
                                   IList<int> consumerEids,
                                   IList<int> publishServices,
                                   IList<int> publishEids)
        {
            // Only adds privileges; it does not set d_isAuthorized, so the checks that require it
            // still fail until authorization is set.
            lock (this) {
                d_consumerPrivileges.addServices(consumerServices);
                d_consumerPrivileges.addEntitlements(consumerEids);
                d_producerPrivileges.addServices(publishServices);
                d_producerPrivileges.addEntitlements(publishEids);
            }
        }

        /// <summary>
        /// Updates this object with the specified privileges and updates
        /// stats.
        /// </summary>
        /// <param name="isReset">
        /// <code>true</code> if this object needs to be cleared of existing
        /// state before adding new privileges; <code>false</code> if new
        /// privileges are to be added to the existing privileges
        /// </param>
        /// <param name="eids">authorized entitlement IDs which user can
        /// recieve the messages</param>
        /// <param name="services">authorized services which user can
        /// recieve the messages</param>
        public void updatePrivileges(bool isReset,
                                     IList<int> eids,
                                     IList<int> services)
        {
            lock (this) {
                if (isReset) {
                    // A reset replaces only the consumer privileges; producer privileges and the
                    // authorized flag are kept.
                    d_consumerPrivileges = new Privileges();
                }

                d_consumerPrivileges.addEntitlements(eids);
                d_consumerPrivileges.addServices(services);

                if (Logger.isLoggable(TraceLevel.Verbose)) {
                    string clear = isReset ? " Clear all. " : "";
                    logIds(d_bpuid, clear + "Add consumer eids: ", eids);
                    logIds(d_bpuid, clear + "Add services: ", services);
                }
            }
        }

        /// <summary>
        /// Provides authorization for service via platform service
        /// </summary>
        /// <param name = "ctx">connection context.</param>
        /// <param name = "payload">User UUID</param>
        /// <returns>none</returns>
        public void setConnectionAuthorization(ConnectionContext ctx, byte[] payload)
        {
            lock (this) {
                d_platformAuthorizations[ctx] = payload;
                // A single authorized connection is enough to mark the whole identity as
                // authorized.
                d_isAuthorized = true;
            }
        }

        /// <summary>
        /// Fails Platform authorization for connection
        /// </summary>
        /// <param name = "ctx">connection context that failed authorization</param>
        /// <returns>none</returns>
        public void failConnectionAuthorization(ConnectionContext ctx)
        {
            lock (this) {
                d_platformAuthorizations.Remove(ctx);
                if (d_platformAuthorizations.Count == 0) {
                    // The identity drops to unauthorized only when no authorized connection is
                    // left, whatever it was authorized through.
                    d_isAuthorized = false;
                }
            }
        }

        /// <summary>
        /// Removes authorized state for connection
        /// </summary>
        /// <param name = "ctx">connection context losing authority</param>
        /// <returns>none</returns>
        public void removeConnectionAuthorization(ConnectionContext ctx)
        {
            lock (this) {
                // Unlike failConnectionAuthorization, this leaves d_isAuthorized unchanged even
                // when the last connection is removed.
                d_platformAuthorizations.Remove(ctx);
            }
        }

        /// <summary>
        /// Reset any previously set authorization of this user
        /// </summary>
        public void clearAuthorization()
        {
            lock (this) {
                d_isAuthorized = false;
                d_bpuid = 0;
                d_consumerPrivileges = new Privileges();
                d_producerPrivileges = new Privileges();
                d_authorizationMessageOptions = null;
                d_seatType = SeatType.INVALID_SEAT;
                d_platformAuthorizations.Clear();

                if (Logger.isLoggable(TraceLevel.Verbose)) {
                   s_logger.verbose("bpuid: " + d_bpuid + " clear authorization");
                }
            }
        }

        /// <summary>
        /// Resets permissioning statistics so far accumulated. This
        /// method is for internal use only.
        /// </summary>
        /// <returns>statistics for this object. Return null if the
        /// underlying privilege object cannot provide any stats.</returns>
        public PermissioningStats resetPermissioningStats()
        {
            lock (this) {
                // Privileges.isStatEmpty always returns true, so this method returns null as
                // written.
                if (d_consumerPrivileges.isStatEmpty()) {
                    return null;
                }

                PermissioningStats permissioningStats =
                        new PermissioningStats();
                permissioningStats.setBpuid(d_bpuid);
                d_consumerPrivileges.resetStats(permissioningStats);
                return permissioningStats;
            }
        }

        public MessageOption[] getAuthorizationOptions()
        {
            lock (this) {
                return d_authorizationMessageOptions;
            }
        }

        /// <summary>
        /// Checks if the user is authorized to use the specified
        /// service.
        /// </summary>
        /// <param name="service">service to check for
        /// authorization</param>
        /// <returns>True if the user is authorized;False otherwise</returns>
        public bool IsAuthorized(Service service)
        {
            if (service == null) {
                // A null service is reported as an ArgumentException rather than an
                // ArgumentNullException.
                throw new ArgumentException("Null authorization service");
            }

            // The cast throws InvalidCastException for any Service that is not a ServiceImpl.
            return isAuthorized(((ServiceImpl)service).serviceId());
        }

        /// <summary>
        /// Checks, without generating an authorization event, that the
        /// user has all the specified entitlements for the specified
        /// service.
        /// </summary>
        /// <param name="entitlements"> entitlements to look for</param>
        /// <param name="service">service to check for entitlements</param>
        /// <returns>True if the user has the entitlements;false otherwise
        ///          </returns>
        public bool HasEntitlements(int[] entitlements, Service service)
        {
            return HasEntitlements(entitlements, service, null);
        }

        /// <summary>
        /// The method has same behavior as
        /// <code>HasEntitlements(int[], Service)</code>. If there's any
        /// missing entitlement, the method appends the missing entitlements
        /// to the List parameter <code>failedEntitlements</code>.
        /// </summary>
        /// <param name="entitlements">entitlements to look for</param>
        /// <param name="svc">the service to be checked against</param>
        /// <param name="failedEntitlements">if this is non-null and if
        /// the function returns false, any failed entitlements will appended
        /// to this list</param>
        /// <returns>True if the user has the entitlements;false otherwise
        ///          </returns>
        public bool HasEntitlements(int[] entitlements,
                                           Service svc,
                                           List<int> failedEntitlements)
        {
            // The cast happens before the null check; a null svc casts to null and is rejected
            // below.
            ServiceImpl service = (ServiceImpl)svc;
            if (entitlements== null || service == null) {
                throw new ArgumentException(
                        "Null entitlement or service");
            }

            return hasEntitlements(entitlements,
                                   service.serviceId(),
                                   failedEntitlements);
        }

        /// <summary>
        /// Checks, without generating an authorization event, that the
        /// user has all the specified entitlements for the specified
        /// service.
        /// </summary>
        /// <param name="entitlements">array element holding the
        ///        entitlements to look for</param>
        /// <param name="service">service to construct request on.</param>
        /// <returns>True if the user has the entitlements;false otherwise
        ///          </returns>
        public bool HasEntitlements(Element entitlements, Service service)
        {
            return HasEntitlements(entitlements, service, null);
        }

        /// <summary>
        /// The method has same behavior as
        /// <code>HasEntitlements(Element, Service)</code>. If there's any
        /// missing entitlement, the method appends the missing entitlements
        /// to the List parameter <code>failedEntitlements</code>.
        /// </summary>
        /// <seealso cref="HasEntitlements(Element, Service)"/>
        public bool HasEntitlements(Element entitlements,
                                           Service svc,
                                           List<int> failedEntitlements)
        {
            ServiceImpl service = (ServiceImpl)svc;
            if (service == null) {
                throw new ArgumentException("Null service");
            }

            return hasEntitlements(entitlements,
                                   service.serviceId(),
                                   failedEntitlements);
        }

        /// <summary>
        /// Returns true if user operates in V3 mode
        /// </summary>
        public bool isV3()
        {
            lock (this) {
                return d_isV3;
            }
        }

        /// <summary>
        /// Sets whether the user operates in V3 mode
        /// </summary>
        /// <param name="isV3">True to enable V3 mode</param>
        public void setV3(bool isV3)
        {
            lock (this) {
                d_isV3 = isV3;
            }
        }

        /// <summary>
        /// The seat type for this identity, based on the BPUID
        /// </summary>
        public SeatType SeatType
        {
            get { return d_seatType; }
        }

        /// <summary>
        /// Sets the <code>seatType</code> of this identity based on the
        /// specified <code>bpuid</code>.
        /// </summary>
        /// <param name="bpuid">Used to determine the Seat Type</param>
        private void setSeatType(long bpuid)
        {
            // An arithmetic shift, so the result ranges from -2 to 1 and only 0 and 1 map to known
            // seat types.
            int seatType = (int)(bpuid >> SEAT_TYPE_SHIFT);

            switch (seatType) {
                case OLD_SEAT_TYPE:
                        d_seatType = SeatType.BPS;
                        break;
                case NEW_SEAT_TYPE:
                        d_seatType = SeatType.NONBPS;
                        break;
                default:
                        d_seatType = SeatType.INVALID_SEAT;
                        break;
             }
        }

        /// <summary>
        /// Sets the authorization seat type. This method is for internal use
        /// only
        /// </summary>
        /// <param name="seatType">seat type</param>
        public void setSeatTypeVC(int seatType)
        {
            // Takes the seat type value directly, unlike setSeatType, which derives it from the
            // bpuid.
            lock (this) {
                switch (seatType) {
                case OLD_SEAT_TYPE:
                    d_seatType = SeatType.BPS;
                    break;
                case NEW_SEAT_TYPE:
                    d_seatType = SeatType.NONBPS;
                    break;
                default:
                    d_seatType = SeatType.INVALID_SEAT;
                    break;
                }
            }
        }

        /// <summary>
        /// Sets the authorization status
        /// </summary>
        /// <param name="isAuthorized">True to indicate that the user
        ///         is authorized; false otherwise</param>
        public void setAuthorized( bool isAuthorized)
        {
            lock (this) {
                this.d_isAuthorized = isAuthorized;
            }
        }

        /// <summary>
        /// Returns whether the user is authorized(). Returns true if the
        /// user's seat has been authorized via a generic authorization service
        /// </summary>
        public bool isAuthorized()
        {
            lock (this) {
                return d_isAuthorized;
            }
        }

        /// <summary>
        /// Returns whether the user is authorized(). True if the user's seat
        /// has been authorized via a platform service associate with the
        /// connection represented by <code>ctx</code>.
        /// </summary>
        /// <param name = "ctx">The connection context asked about</param>
        public bool isAuthorized(ConnectionContext ctx)
        {
            lock (this) {
                return d_platformAuthorizations.ContainsKey(ctx);
            }
        }

        /// <summary>
        /// Return the user BPUID associated with this user
        /// </summary>
        public long bpuid()
        {
            lock (this) {
                return d_bpuid;
            }
        }

        /// <summary>
        /// Returns the UserInfo option to be passed to the server
        /// </summary>
        /// <returns>byte content</returns>
        public byte[] userInfoOption(ConnectionContext ctx)
        {
            lock (this) {
                byte[] uuid;
                if (d_platformAuthorizations.TryGetValue(ctx, out uuid)) {
                    return uuid;
                }
                else {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns the unqiue identifier associated with this UserHandle
        /// </summary>
        public int identityId()
        {
            lock (this) {
                return d_identityId;
            }
        }

        /// <summary>
        /// This method is for internal use only.
        /// </summary>
        /// <remarks>Returns whether jaltetra user is authorized(bb or platform
        /// currently).</remarks>
        public bool isAuthorized(int serviceId)
        {
            lock (this) {
                // Needs both the authorized flag and either a service id without the non-Jaltetra bit
                // or an explicitly added service.
                return d_isAuthorized &&
                       d_consumerPrivileges.isJaltetraOrAuthorized(serviceId);
            }
        }

        /// <summary>
        /// Returns whether authorized to consume messages from the specified
        /// <code>serviceId</code>
        /// </summary>
        public bool isAuthorizedToConsume(int serviceId)
        {
            lock (this) {
                // Does not check d_isAuthorized, unlike isAuthorizedToProvide; only explicitly
                // added services pass, with no Jaltetra-service exception.
                return d_consumerPrivileges.isAuthorized(serviceId);
            }
        }

        /// <summary>
        /// Returns whether authorized to produce messages for the
        /// specified <code>serviceId</code>
        /// </summary>
        public bool isAuthorizedToProvide(int serviceId)
        {
            lock (this) {
               return d_isAuthorized && d_producerPrivileges.isAuthorized(serviceId);
            }
        }

        /// <summary>
        /// Checks that the user has all specified entitlements for the
        /// specified service. This method is for internal use only.
        /// </summary>
        /// <returns><code>true</code> if the user has all the entitlements;
        /// <code>false</code> if any one of them is missing
        /// </returns>
        public bool hasEntitlements(int[] entitlements,
                                           int serviceId,
                                           List<int> failedEntitlements)
        {
            lock (this) {
                if (d_isAuthorized) {
                    return d_consumerPrivileges.hasEntitlements(entitlements,
                                                                serviceId,
                                                                failedEntitlements);
                }
                return false;
            }
        }

        /// <summary>
        /// Checks that the user has all specified entitlements for the
        /// specified service. This method is for internal use only.
        /// </summary>
        /// <returns><code>true</code> if the user has all the entitlements;
        /// <code>false</code> if any one of them is missing
        /// </returns>
        public bool hasEntitlements(Element entitlements,
                                           int serviceId,
                                           List<int> failedEntitlements)
        {
            lock (this) {
                if (d_isAuthorized) {
                    return d_consumerPrivileges.hasEntitlements(entitlements,
                                                                serviceId,
                                                                failedEntitlements);
                }

                return false;
            }
        }

        /// <summary>
        /// Holds sets of service ids and entitlement ids; the dictionary values are always 0 and
        /// only the keys matter. Adding a duplicate id overwrites its entry.
        /// </summary>
        private class Privileges {
            private Dictionary<int, int> d_entitlements;
            private Dictionary<int, int> d_authorizedServices;

            public Privileges() {
                d_authorizedServices = new Dictionary<int, int>();
                d_entitlements = new Dictionary<int, int>();
            }

            /// <summary>
            /// Reset statistics held by this object and stores it in
            /// <code>stats</code>. If the Privilege object does not hold
            /// anything the method will return an empty stats.
            /// </summary>
            public void resetStats(PermissioningStats stats) {
            }

            // Add entitlement
            public void addEntitlements(IList<int> eidsArray) {
                for (int i = 0, count = eidsArray.Count; i < count; ++i) {
                    d_entitlements[eidsArray[i]] = 0;
                }
            }

            // Add services
            public void addServices(IList<int> services) {
                for (int i = 0, count = services.Count; i < count; ++i) {
                    d_authorizedServices[services[i]] = 0;
                }
            }

            /// <summary>
            ///  Returns true if this object holds empty stats
            /// </summary>
            public bool isStatEmpty() {
                // Always true, so no statistics are reported.
                return true;
            }

            // Check if the service has been authorized
            public bool isJaltetraOrAuthorized(int serviceId) {
                return isJaltetraService(serviceId) ||
                         d_authorizedServices.ContainsKey(serviceId);
            }

            // Check if the service has been authorized
            public bool isAuthorized(int serviceId) {
                return d_authorizedServices.ContainsKey(serviceId);
            }

            // Check if service is authorized AND user has supplied entitlement
            public bool hasEntitlements(int[] entitlements,
                                               int serviceId,
                                               List<int> failedEntitlements) {
                if (!isJaltetraOrAuthorized(serviceId)) {
                    return false;
                }

                bool result = true;
                // Does not stop at the first miss, so every missing id reaches failedEntitlements.
                // An empty array returns true once the service check passes.
                for (int i = 0; i < entitlements.Length; i++) {
                    int eid = entitlements[i];
                    if (!d_entitlements.ContainsKey(eid)) {
                        result = false;
                        if (failedEntitlements != null) {
                            failedEntitlements.Add(eid);
                        }
                    }
                }
                return result;
            }

            // Check if service is authorized AND user has supplied entitlement
            public bool hasEntitlements(Element entitlements,
                                               int serviceId,
                                               List<int> failedEntitlements)
            {

                if (entitlements == null) {
                    throw new ArgumentException("Null entitlements");
                }
                // A service that is not authorized reports every requested id as failed, unlike
                // the int[] overload, which reports none.
                if (!isJaltetraOrAuthorized(serviceId)) {
                    if (failedEntitlements != null) {
                        addFailedEntitlements(failedEntitlements,
                                              entitlements);
                    }
                    return false;
                }

                bool result = true;

                try {
                    for (int i = 0, count = entitlements.NumValues; i < count; i++) {
                        int eid = entitlements.GetValueAsInt32(i);
                        if (!d_entitlements.ContainsKey(eid)) {
                            result = false;
                            if (failedEntitlements != null) {
                                failedEntitlements.Add(eid);
                            }
                        }
                    }
                    return result;
                }
                catch (InvalidConversionException) {
                }
                catch (IndexOutOfRangeException) {
                }
                return false;
            }

            private static void addFailedEntitlements(List<int> failedEids, int[] eids) {
                failedEids.AddRange(eids);
            }

            private static void addFailedEntitlements(List<int> failedEids, Element eids) {
                for (int i = 0, count = eids.NumValues; i < count; ++i) {
                    // A value that cannot be converted is skipped while the remaining ids are
                    // still collected.
                    try {
                        int eid = eids.GetValueAsInt32(i);
                        failedEids.Add(eid);
                    }
                    catch (InvalidConversionException) {
                    }
                    catch (IndexOutOfRangeException) {
                    }
                }
            }

            private const int NON_JALTETRA_SVC_MASK = 0x08000000;

            // Check if old authorization service mechanism was used
            private static bool isJaltetraService(int serviceId) {
                // Service ids with bit 0x08000000 clear are treated as Jaltetra services and pass
                // without being in the authorized set. For example, 0x08000001 must be added
                // explicitly, while 0x00000001 passes.
                return (serviceId & NON_JALTETRA_SVC_MASK) == 0;
            }
        } // class Privileges

        static readonly Logger s_logger = Logger.getLogger("bravelor.UserHandleImpl");

        private static void logIds(long bpuid, string message, IList<int> ids) {
            if (!Logger.isLoggable(TraceLevel.Verbose)) {
                return;
            }
            System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
            strBuilder.Append("bpuid: ");
            strBuilder.Append(bpuid);
            strBuilder.Append(" ");
            strBuilder.Append(message);
            strBuilder.Append(" ");
            for (int i = 0, count = ids.Count; i < count; ++i) {
               strBuilder.Append(ids[i]);
               if (i != count - 1) {
                   strBuilder.Append(", ");
               }
            }
            s_logger.verbose(strBuilder.ToString());
        }

        public void replaceIdentity(MessageProlog prolog, ConnectionContext ctx) {
            // Removing both options first keeps a reused prolog from carrying two identities;
            // removeOption drops only the first match of each id and corrects the header sizes.
            prolog.removeOption(SEAT_TYPE_OPTION);
            prolog.removeOption(AUTHORIZATION_TOKEN_OPTION);
            appendIdentity(prolog, ctx);
        }

        /// <summary>
        /// Reads d_isV3 without taking the lock, while the helper calls it makes take the lock
        /// themselves.
        /// </summary>
        private void appendIdentity(MessageProlog prolog, ConnectionContext ctx) {
            // Set bpuid first and then authorization token (if it is an
            // authentication server)
            if (d_isV3) {
                // In V3 mode, only the payload for this connection is sent; a connection with no
                // entry adds no identity option.
                byte[] uuidPayload = userInfoOption(ctx);
                if (uuidPayload != null) {
                    RawOption rawOption = new RawOption(
                        SEAT_TYPE_OPTION,
                        uuidPayload,
                        uuidPayload.Length / 4
                    );
                    prolog.appendOption(rawOption);
                }
            } else {
                MessageOption[] authorizationMessageOptions = getAuthorizationOptions();
                if (null != authorizationMessageOptions) {
                    foreach(MessageOption authorizationMessageOption in authorizationMessageOptions) {
                        prolog.appendOption(authorizationMessageOption);
                    }
                }
            }
        }
    }
}
