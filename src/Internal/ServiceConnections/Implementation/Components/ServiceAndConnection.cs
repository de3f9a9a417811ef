/*
 * Pairs a service with a connection context and compares pairs by value. Two pairs are equal when
 * both members are equal under object.Equals, which also treats two nulls as equal.
 */
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal.ServiceConnections.Implementation.Components
{
    internal class ServiceAndConnection : System.IEquatable<ServiceAndConnection>
    {
        public ServiceAndConnection(ServiceImpl service, ConnectionContext ctx)
        {
            Service = service;
            Connection = ctx;
        }

        public ServiceImpl Service { get; }

        public ConnectionContext Connection { get; }

        public bool Equals(ServiceAndConnection other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Equals(Service, other.Service) && Equals(Connection, other.Connection);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An exact runtime type match is required, so an instance of a subclass never equals a
            // base instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ServiceAndConnection)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null member counts as 0. Example: with a Service hash of 1 and a Connection
                // hash of 2, the result is (1 * 397) ^ 2 = 399.
                return ((Service != null ? Service.GetHashCode() : 0) * 397) ^ (Connection != null ? Connection.GetHashCode() : 0);
            }
        }
    }
}
