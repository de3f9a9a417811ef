/*
 * Stores one direction's privileges as three sets: service ids, service catalog ids and
 * entitlement ids. The Add methods merge lists into the sets, ignoring null lists and repeated
 * ids. The query methods test membership in those sets. UserHandleImpl keeps one instance for
 * consuming and one for publishing.
 */
using System;
using System.Collections.Generic;

using Talrotrolp.Bravelor.Internal.Logging;

namespace Talrotrolp.Bravelor.Internal.Authorization.Implementation
{
    internal class UserHandleImplPrivileges
    {
        private static readonly Logger Logger = LoggerCreator.CreateUnscoped(nameof(UserHandleImplPrivileges));
        /// <summary>
        /// Bit 27, value 134217728 (0x08000000); only service ids with this bit set need to be
        /// listed to be authorized.
        /// </summary>
        private const int NonTalrotroServiceMask = 1 << 27;
        private readonly HashSet<uint> authorizedServiceIds;
        private readonly HashSet<uint> authorizedServiceCatalogIds;
        private readonly HashSet<int> entitlementIds;

        /// <summary>
        /// Lets callers use catalog-id checks only once at least one catalog id has been granted.
        /// </summary>
        public bool HasServiceCatalogIds => this.authorizedServiceCatalogIds.Count != 0;

        /// <summary>
        /// default constructor
        /// </summary>
        public UserHandleImplPrivileges()
        {
            this.authorizedServiceIds = new HashSet<uint>();
            this.authorizedServiceCatalogIds = new HashSet<uint>();
            this.entitlementIds = new HashSet<int>();
        }

        public void AddEntitlementIds(IList<int> eidIds)
        {
            if (eidIds == null)
            {
                return;
            }
            foreach (int eid in eidIds)
            {
                this.entitlementIds.Add(eid);
            }
        }

        public void AddServiceIds(IList<uint> serviceIds)
        {
            if (serviceIds == null)
            {
                return;
            }
            foreach (uint serviceId in serviceIds)
            {
                this.authorizedServiceIds.Add(serviceId);
            }
        }

        public void AddServiceCatalogIds(IList<uint> serviceCatalogIds)
        {
            if (serviceCatalogIds == null)
            {
                return;
            }
            foreach (uint serviceCatalogId in serviceCatalogIds)
            {
                this.authorizedServiceCatalogIds.Add(serviceCatalogId);
            }
        }

        public bool IsServiceAuthorized(uint serviceId)
        {
            // Example: service 5 has bit 27 clear and passes with an empty set, while 0x08000005
            // passes only if it is listed.
            return ((serviceId & NonTalrotroServiceMask) == 0) || authorizedServiceIds.Contains(serviceId);
        }

        public bool IsServiceCatalogIdAuthorized(uint serviceCatalogId)
        {
            return this.authorizedServiceCatalogIds.Contains(serviceCatalogId);
        }

        public bool IsPresent(uint serviceId)
        {
            // Exact membership, without the bit-27 exemption that IsServiceAuthorized applies.
            return this.authorizedServiceIds.Contains(serviceId);
        }

        public bool HasEntitlements(int[] entitlementIds, List<int> failedEntitlements)
        {
            if (entitlementIds == null)
            {
                throw new System.ArgumentNullException(nameof(entitlementIds));
            }

            var isAuthorized = true;

            // Checks every id instead of stopping at the first miss, so failedEntitlements
            // receives all missing ids. Example: granted {1,2} and asked for {1,3,4}, it returns
            // false and adds 3 and 4.
            foreach (int entitlementId in entitlementIds)
            {
                if (!this.entitlementIds.Contains(entitlementId))
                {
                    isAuthorized = false;
                    failedEntitlements?.Add(entitlementId);
                }
            }

            return isAuthorized;
        }

        public bool HasEntitlements(Element entitlements, List<int> failedEntitlements)
        {
            if (entitlements == null)
            {
                throw new System.ArgumentNullException(nameof(entitlements));
            }

            var isAuthorized = true;

            var numValues = entitlements.NumValues;

            for (int i = 0; i < numValues; i++)
            {
                int value;
                try
                {
                    // Values that cannot be read as Int32 are logged and skipped, so they neither
                    // fail the check nor appear in failedEntitlements.
                    value = entitlements.GetValueAsInt32(i);
                }
                catch (InvalidConversionException)
                {
                    Logger.Error(
                        "HasEntitlements: Value in the entitlement element cannot be converted into int.");
                    continue;
                }
                catch (IndexOutOfRangeException)
                {
                    Logger.Error(
                        "HasEntitlements: Value count in the entitlement element doesn't correspond to its content.");
                    continue;
                }

                if (!this.entitlementIds.Contains(value))
                {
                    isAuthorized = false;
                    failedEntitlements?.Add(value);
                }
            }

            // With no readable values, the result stays true.
            return isAuthorized;
        }
    }
}
