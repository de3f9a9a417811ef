using Talrotrolp.Bravelor.Internal;

namespace Talrotrolp.Bravelor
{
    /// <summary>
    /// A set of options used to customize service registration.
    /// </summary>
    public class ServiceRegistrationOptions
    {
        /// <summary>
        /// Constants used with <see cref="PartsToRegister"/>.
        /// </summary>
        public class RegistrationParts
        {
            /// <summary>
            /// Values are single bits, so parts are combined with bitwise OR into PartsToRegister,
            /// for example 0x2 | 0x4 = 0x6 for publishing plus operations.
            /// </summary>
            public const int PART_DEFAULT = 0x1;

            public const int PART_PUBLISHING = 0x2;
            public const int PART_OPERATIONS = 0x4;
            public const int PART_SUBSCRIBER_RESOLUTION = 0x8;
            public const int PART_PUBLISHER_RESOLUTION = 0x10;
        }

        /// <summary>
        /// Higher numbers mean higher priority: 0 is lowest and 0x7fffffff, int.MaxValue, is
        /// highest, with medium at about half.
        /// </summary>
        public enum ServiceRegistrationPriority
        {
            PRIORITY_LOW = 0 /*!< No priority. */,
            PRIORITY_MEDIUM = 0x3fffffff,
            PRIORITY_HIGH = 0x7fffffff /*!< Highest priority. */
        };

        public ServiceRegistrationOptions()
        {
            d_impl = new ServiceRegistrationOptionsImpl();
        }

        public string GroupId
        {
            get
            {
                return d_impl.GroupId;
            }
            set
            {
                d_impl.GroupId = value;
            }
        }

        /// <summary>
        /// Set the priority of this service registration. Negative priorities are
        /// ignored. This priority will be used for both the operations and
        /// publishing services.
        /// </summary>
        public int ServicePriority
        {
            get { return d_impl.PublishingPriority; }
            // Negative values are ignored without an error, and the previous priority stays in
            // place.
            set
            {
                if (value >= 0)
                {
                    // Publishing and operations always get the same value; the getter reads only
                    // the publishing one.
                    d_impl.PublishingPriority = value;
                    d_impl.OperationsPriority = value;
                }
            }
        }

        /// <summary>
        /// Stored as given without validation; expects a bitwise OR of RegistrationParts constants.
        /// </summary>
        public int PartsToRegister
        {
            get
            {
                return d_impl.PartsToRegister;
            }
            set
            {
                d_impl.PartsToRegister = value;
            }
        }

        /// <summary>
        /// Returns the live options object, so changes made after registering still reach that
        /// object.
        /// </summary>
        internal ServiceRegistrationOptionsImpl impl()
        {
            return d_impl;
        }

        /// <summary>
        /// Adds a range of sub service codes to be activated with the specified
        /// priority when the service is registered.
        /// </summary>
        public void AddActiveSubServiceCodeRange(int begin, int end, int priority)
        {
            // Ranges accumulate on each call and are applied when the service is registered.
            d_impl.Add(begin, end, priority);
        }

        /// <summary>
        /// Removes all active Sub Service ranges
        /// </summary>
        void RemoveAllActiveSubServiceCodeRanges()
        {
            d_impl.RemoveAllActiveSubServiceCodeRanges();
        }

        private ServiceRegistrationOptionsImpl d_impl;
    }
}
