/*
 * Wraps a service name so that equality and hashing ignore letter case, while ToString still
 * returns the spelling given. A ServiceName equals another ServiceName with the same canonical
 * Name. It also equals a string that matches after both sides are upper-cased, so "svc/Alpha"
 * equals "SVC/ALPHA".
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;

namespace Talrotrolp.Bravelor.Internal
{
    class ServiceName
    {
        private readonly String d_serviceName;
        private readonly Name d_canonicalServiceName;

        public ServiceName(String serviceName)
        {
            this.d_serviceName = serviceName;
            // A null serviceName throws NullReferenceException at this call.
            this.d_canonicalServiceName = Name.GetName(serviceName.ToUpperInvariant());
        }

        public override String ToString()
        {
            return d_serviceName;
        }

        public override bool Equals(Object obj)
        {
            if (this == obj)
            {
                return true;
            }
            if (obj is ServiceName)
            {
                ServiceName other = (ServiceName)obj;
                return d_canonicalServiceName.Equals(other.d_canonicalServiceName);
            }
            var otherString = obj as String;
            return otherString != null
                   && d_canonicalServiceName.ToString().ToUpperInvariant()
                                           .EqualsOrdinal(otherString.ToUpperInvariant());
        }

        public override int GetHashCode()
        {
            return d_canonicalServiceName.GetHashCode();
        }
    }
}
