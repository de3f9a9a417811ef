/*
 * Holds the options for registering a service: the parts to register as bit flags, a group id
 * capped at 64 characters, and separate publishing and operations priorities. It also keeps a set
 * of sub-service code ranges with priorities. Parts are combined with OR, so flags set through
 * AddPartsToRegister or Merge stay set. Merge copies the publishing settings and ranges only when
 * the other options include the publishing part, and the operations priority only when they
 * include the operations part. Range differences can be computed against another instance and
 * applied back through a SubServiceCodeUpdate.
 */
using System;
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.Internal {
    class ServiceRegistrationOptionsImpl {
        public sealed class ServiceRegistrationOptionsImplUtil {
            public static string GenerateUniqueGroupId() {
                // Guid.ToString gives the 36-character hyphenated form, which fits within
                // MaxGroupIdSize of 64.
                return Guid.NewGuid().ToString();
            }
        }

        public const int DefaultPriority = Int32.MaxValue;
        public const int MaxGroupIdSize = 64;

        /// <summary>
        /// Each part is its own bit: Default 1, Publishing 2, Operation 4, SubscriberResolve 8 and
        /// PublisherResolve 16. A PartsToRegister of 3 therefore means default plus publishing.
        /// </summary>
        public const int PartDefault = 1 << 0;
        public const int PartPublishing = 1 << 1;
        public const int PartOperation = 1 << 2;
        public const int PartSubscriberResolve = 1 << 3;
        public const int PartPublisherResolve = 1 << 4;

        public const int MinSubServiceCodeRange = 0;
        /// <summary>
        /// 16777215 is 2^24 - 1, the largest end that Add accepts.
        /// </summary>
        public const int MaxSubServiceCodeRange = 16777215;
        public const int MinSubServiceCodePriority = 0;

        private readonly SubServiceCodeEntrySet activeSubServiceCodeRanges;
        private String groupId;
        private int publishingPriority;
        private int operationsPriority;

        public ServiceRegistrationOptionsImpl() {
            groupId = null;
            publishingPriority = DefaultPriority;
            operationsPriority = DefaultPriority;
            // A new instance registers only the default part, with both priorities at
            // Int32.MaxValue and no group id.
            PartsToRegister = PartDefault;
            activeSubServiceCodeRanges = new SubServiceCodeEntrySet();
        }

        public ServiceRegistrationOptionsImpl(ServiceRegistrationOptionsImpl other) {
            groupId = other.groupId;
            publishingPriority = other.publishingPriority;
            operationsPriority = other.operationsPriority;
            PartsToRegister = other.PartsToRegister;
            // A new set object is built from the other's, so adding or clearing ranges here does
            // not touch the other instance's set object.
            activeSubServiceCodeRanges = new SubServiceCodeEntrySet(other.activeSubServiceCodeRanges);
        }

        public int PartsToRegister {
            get; set;
        }

        public String GroupId {
            get {
                return groupId;
            }
            set {
                if (value != null) {
                    // A 70-character value keeps only its first 64 characters, and null clears the
                    // id.
                    if (value.Length > MaxGroupIdSize) {
                        groupId = value.Substring(0, MaxGroupIdSize);
                    } else {
                        groupId = value;
                    }
                } else {
                    groupId = null;
                }
            }
        }

        public int PublishingPriority {
            get {
                return publishingPriority;
            }
            set {
                publishingPriority = value;
            }
        }

        public int OperationsPriority {
            get {
                return operationsPriority;
            }
            set {
                operationsPriority = value;
            }
        }

        public bool HasDefaultPart {
            get {
                return (PartsToRegister & PartDefault) != 0;
            }
        }

        public bool HasPublishingPart {
            get {
                return (PartsToRegister & PartPublishing) != 0;
            }
        }

        public bool HasOperationsPart {
            get {
                return (PartsToRegister & PartOperation) != 0;
            }
        }

        public void AddPartsToRegister(int parts) {
            PartsToRegister |= parts;
        }

        public void Merge(ServiceRegistrationOptionsImpl other) {
            AddPartsToRegister(other.PartsToRegister);
            if (other.HasPublishingPart) {
                PublishingPriority = other.PublishingPriority;
                // The group id and ranges travel with the publishing part. Ranges from other are
                // added to the existing ones rather than replacing them.
                groupId = other.groupId;
                foreach (SubServiceCodeEntry subServiceCodeEntry in other.activeSubServiceCodeRanges) {
                    activeSubServiceCodeRanges.Add(subServiceCodeEntry);
                }
            }
            if (other.HasOperationsPart) {
                operationsPriority = other.operationsPriority;
            }
        }

        public void Add(int begin, int end, int newPriority) {
            // Add(10, 5, 0) throws because end is below begin. Add(0, 16777215, 3) is accepted,
            // and begin equal to end is allowed.
            if (begin < 0 || end > MaxSubServiceCodeRange || end < begin) {
                throw new System.ArgumentException("Invalid sub-service code range specified");
            }
            if (newPriority < 0) {
                throw new System.ArgumentException("Invalid sub-service code priority specified");
            }
            activeSubServiceCodeRanges.Add(new SubServiceCodeEntry(begin, end, newPriority));
        }

        /// <summary>
        /// Returns the live set rather than a new one, so changes the caller makes to it affect
        /// this object.
        /// </summary>
        public SubServiceCodeEntrySet ActiveSubServiceCodeRanges() {
            return activeSubServiceCodeRanges;
        }

        public void RemoveAllActiveSubServiceCodeRanges() {
            activeSubServiceCodeRanges.Clear();
        }

        public bool HasActiveSubServiceCodeRanges() {
            return !activeSubServiceCodeRanges.IsEmpty();
        }

        public SubServiceCodeUpdate ComputeServiceCodeDiff(ServiceRegistrationOptionsImpl other) {
            return activeSubServiceCodeRanges.ComputeChanges(other.activeSubServiceCodeRanges);
        }

        public void ApplyChanges(SubServiceCodeUpdate sscUpdate) {
            // Active codes are added before inactive ones are removed, so the removal is applied
            // last.
            activeSubServiceCodeRanges.Add(sscUpdate.GetActiveCodes());
            activeSubServiceCodeRanges.Remove(sscUpdate.GetInactiveCodes());
        }

        public SubServiceCodeUpdate AsSubServiceCodeUpdate() {
            var activeSscs = new List<SubServiceCodeEntry>();
            activeSscs.AddRange(activeSubServiceCodeRanges.ActiveRanges());
            // The update lists the current active ranges and passes null for the inactive list.
            return new SubServiceCodeUpdate(activeSscs, null);
        }
    }
}
