/*
 * A key that pairs a service name with a registration-parts value. Equality and hashing cover both
 * fields, so pairs match by value.
 */
namespace Talrotrolp.Bravelor.Internal.ServiceManagement.Implementation.Components
{
    internal class NameOptionPair
    {
        public NameOptionPair(ServiceName serviceName, int registrationParts)
        {
            ServiceName = serviceName;
            RegistrationParts = registrationParts;
        }

        /// <summary>
        /// Both properties are settable. Changing either one while the pair is a key in a hashed
        /// collection changes its hash, and it can then no longer be found there.
        /// </summary>
        public ServiceName ServiceName { get; set; }
        public int RegistrationParts { get; set; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            if (obj is NameOptionPair)
            {
                var other = (NameOptionPair)obj;
                return ServiceName.Equals(other.ServiceName) && RegistrationParts == other.RegistrationParts;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Adding the part count to the name's hash means pairs whose sums coincide collide,
            // but Equals still tells them apart.
            return ServiceName.GetHashCode() + RegistrationParts;
        }
    }
}
