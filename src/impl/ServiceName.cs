/*
 * Wraps a service name so that equality and hashing ignore letter case, while ToString returns the
 * text exactly as passed in.
 */
using System;

namespace Talrotrolp.Bravelor.impl
{
    /// <summary>
    /// It's a wrapper around service name which ignore the case of the 
    /// service name 
    /// </summary>
    internal class ServiceName
    {
        string              d_serviceName;
        Name                d_canonicalServiceName;

        public ServiceName(string serviceName)
        {
            d_serviceName = serviceName;
            // Lowercasing first means names differing only in case pass the same input to
            // Name.GetName, which keeps Equals and GetHashCode consistent. A null name fails here
            // in ToLower.
            d_canonicalServiceName = Name.GetName(serviceName.ToLower());
        }

        public override string ToString()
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
                ServiceName serviceName = (ServiceName)obj;
                return d_canonicalServiceName.Equals(
                                            serviceName.d_canonicalServiceName);
            }
            else if (obj is String)
            {
                string canonicalName = (string)obj;
                // Against a raw string, both sides are upper-cased before comparing, so the
                // string's case does not matter.
                return d_canonicalServiceName.ToString().ToUpper().Equals(
                                                    canonicalName.ToUpper());
            }
            return false;
        }

        public override int GetHashCode()
        {
            return d_canonicalServiceName.GetHashCode();
        }
    }
}
