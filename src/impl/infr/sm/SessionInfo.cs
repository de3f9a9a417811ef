namespace Talrotrolp.Bravelor.impl.infr.sm
{
    using System;

    using System.Collections.Generic;

    using Talrotrolp.Bravelor.impl.infr.msg;

    /// <summary>
    /// Holds details of one connected session. The fields are public and are also written directly,
    /// so the setters are not the only way values change.
    /// </summary>
    internal class SessionInfo
    {
        /// <summary>
        /// Each feature key maps to an ordered list of values; a key can hold duplicate values.
        /// </summary>
        private Dictionary<string, IList<string>> d_features =
            new Dictionary<string, IList<String>>();
        public VersionNumber      d_appVersion;
        public VersionNumber      d_protocolVersion;
        public System.Net.EndPoint        d_localAddress;
        public System.Net.EndPoint        d_peerAddress;
        // d_asid is a unique identifier for this session
        public int                 d_asid;
        // d_asidSn differentiates between applications running in different
        // user sessions with the same d_asid due to tab switching
        public int                 d_asidSn;
        public ProductType        d_productType;

        /// <summary>
        /// Returns the local address for the session.
        /// </summary>
        /// <returns></returns>
        public System.Net.EndPoint localAddress()
        {
            return d_localAddress;
        }

        /// <summary>
        /// Returns the peer address for the session.
        /// </summary>
        /// <returns></returns>
        public System.Net.EndPoint peerAddress()
        {
            return d_peerAddress;
        }

        /// <summary>
        /// Returns the product name.
        /// </summary>
        /// <returns></returns>
        public ProductType productType()
        {
            return d_productType;
        }

        /// <summary>
        /// Returns the protocol version for the session.
        /// </summary>
        /// <returns></returns>
        public VersionNumber protocolVersion()
        {
            return d_protocolVersion;
        }

        /// <summary>
        /// Returns the application version for the session.
        /// </summary>
        /// <returns></returns>
        public VersionNumber appVersion()
        {
            return d_appVersion;
        }

        /// <summary>
        /// Returns the Application Session ID
        /// </summary>
        /// <returns></returns>
        public int asid()
        {
            return d_asid;
        }

        /// <summary>
        /// Returns the Application Session ID Sequence Number
        /// </summary>
        /// <returns></returns>
        public int asidSn()
        {
            return d_asidSn;
        }

        /// <summary>
        /// Returns null, not an empty enumerator, for an unknown key, so callers must check for
        /// null before iterating.
        /// </summary>
        public IEnumerator<string> getFeatures(string key)
        {
            IList<string> val = null;
            if (!d_features.TryGetValue(key, out val))
            {
                return null;
            }
            // The enumerator walks the live list, so calling addFeature for the same key during
            // iteration invalidates it.
            return val.GetEnumerator();
        }

        public void setLocalAddress(System.Net.EndPoint address)
        {
            d_localAddress = address;
        }

        public void setPeerAddress(System.Net.EndPoint address)
        {
            d_peerAddress = address;
        }

        public void setProductType(ProductType type)
        {
            d_productType = type;
        }

        public void setProtocolVersion(VersionNumber version)
        {
            d_protocolVersion = version;
        }

        /// <summary>
        /// The first value for a key creates its list; later values are appended in call order.
        /// </summary>
        public void addFeature(string key, string value)
        {
            IList<string> list = null;
            if (!d_features.TryGetValue(key, out list))
            {
                list = new List<string>();
                d_features.Add(key, list);
            }

            list.Add(value);
        }
    };
}
