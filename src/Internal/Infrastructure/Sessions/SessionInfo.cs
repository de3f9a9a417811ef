/*
 * Holds what one session learned about its connection: local and peer endpoints, protocol and
 * application versions, product type, asid values, encryption state and a table of named features,
 * each with a list of string values. Callers fill it through the setters and addFeature, then read
 * it back through the accessor methods. A feature asked for by ConnectionProperty is first turned
 * into its key string, and the point-of-presence id falls back to a second key. VersionNumber
 * stores four unsigned 16-bit parts and uses checked conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;

using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Sessions
{
    using Compression = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Compression;

    internal class SessionInfo
    {
        /// <summary>
        /// Names the feature keys that can be looked up through getFeatures and GetSingleFeature.
        /// </summary>
        public enum ConnectionProperty
        {
			e_LOCAL_IP_ADDRESS,
            e_CLUSTER_INFO_SUPPORTED,
            e_SUBMGMT_SUPPORTED,
            e_POINT_OF_PRESENCE_ID,
            e_APIPLUS_SUPPORTED,
            e_ALIVE_REQUEST_SUPPORTED,
            e_KEEPALIVE_SEND_INTERVAL,
            RdpAuthSupported,
            AikEnabled,
            AikRequiredLevel
		};

        public VersionNumber d_appVersion;   // Version of API application
        public VersionNumber d_protocolVersion;  // Version of wire protocol
        public EndPoint d_localAddress;
        public EndPoint d_peerAddress;
        public int d_asid;
        public int d_asidSn;
        public ProductType d_productType;

        /// <summary>
        /// Maps each property to the key its values are stored under. The names do not always
        /// match: e_POINT_OF_PRESENCE_ID reads "ROUTER_ID".
        /// </summary>
        private static string ToString (ConnectionProperty property)
        {
            switch (property)
            {
                case ConnectionProperty.e_LOCAL_IP_ADDRESS: return "LOCAL_IPADDRESS";
                case ConnectionProperty.e_CLUSTER_INFO_SUPPORTED: return "CLUSTER_INFO_SUPPORTED";
                case ConnectionProperty.e_SUBMGMT_SUPPORTED: return "SUBMGMT_SUPPORTED";
                case ConnectionProperty.e_POINT_OF_PRESENCE_ID: return "ROUTER_ID";
                case ConnectionProperty.e_APIPLUS_SUPPORTED: return "APIPLUS_SUPPORTED";
                case ConnectionProperty.e_ALIVE_REQUEST_SUPPORTED: return "ALIVE_REQUEST_SUPPORTED";
                case ConnectionProperty.e_KEEPALIVE_SEND_INTERVAL: return "KEEPALIVE_SEND_INTERVAL";
                case ConnectionProperty.RdpAuthSupported: return "RDPAUTH_SUPPORTED";
                case ConnectionProperty.AikEnabled: return "AIK_ENABLED";
                case ConnectionProperty.AikRequiredLevel: return "AIK_REQUIRED_LEVEL";
            }

            // Reached only for values outside the listed members.
            return null;
        }

        public Messages.Compression compression { get; set; }

        /// <summary>
        /// Feature key to its values, each value already trimmed by addFeature; filled only through
        /// addFeature.
        /// </summary>
        private Dictionary<string, List<string>> d_features = new Dictionary<string, List<string>>();

        /// <summary>
        /// A new session reads as unencrypted with an empty cipher description until these
        /// properties are set.
        /// </summary>
        public SessionInfo() 
		{
            EncryptionStatus = EncryptionStatus.Clear;
            CipherDescription = string.Empty;
		}

        public EncryptionStatus EncryptionStatus { get; set; }

        public string CipherDescription { get; set; }

        public EndPoint localAddress()
		{
			return d_localAddress;
		}

        public EndPoint peerAddress()
		{
			return d_peerAddress;
		}

        public ProductType productType()
        {
			return d_productType;
		}

        public VersionNumber protocolVersion()
        {
			return d_protocolVersion;
		}

        public VersionNumber appVersion()
        {
			return d_appVersion;
		}

        public int asid() 
		{
			return d_asid;
		}

        public int asidSn() 
		{
			return d_asidSn;
		}

        [JetBrains.Annotations.CanBeNull]
        public IReadOnlyList<string> getFeatures(ConnectionProperty property)
        {
            // If "ROUTER_ID" has no entry, point-of-presence falls back to "CLUSTER_INSTANCE_ID".
            // For example, values added only under CLUSTER_INSTANCE_ID are still returned. No
            // other property has a fallback.
            var features = getFeatures(ToString(property));
            if (features == null && property == ConnectionProperty.e_POINT_OF_PRESENCE_ID)
                features = getFeatures("CLUSTER_INSTANCE_ID");
            return features;
        }

        [JetBrains.Annotations.CanBeNull]
        public IReadOnlyList<string> getFeatures(string key)
        {
            List<string> ret;
            // Returns null for a key never added. Otherwise it returns the stored list itself, so
            // later addFeature calls for that key show through it.
            if (!d_features.TryGetValue(key, out ret))
                return null;
            return ret;
        }

        [JetBrains.Annotations.CanBeNull]
        public string GetSingleFeature(ConnectionProperty property)
        {
            var ret = getFeatures(property);
            if (ret == null)
                return null;
            // Null both when the key is absent and when its list is empty. Otherwise it returns
            // the first value added; the Trim repeats the one addFeature already did.
            return ret.FirstOrDefault()?.Trim();
        }

        public void setLocalAddress(EndPoint address)
        {
			d_localAddress = address;
        }

        public void setPeerAddress(EndPoint address)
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

        public void addFeature(string key, string value)
        {
            // A null value throws at Trim before anything is stored.
            d_features.AddToList(key, value.Trim());
        }
    }

    /// <summary>
    /// Each part is kept as a ushort. Both the short setters and the int constructor go through
    /// Convert.ToUInt16, which throws OverflowException for negatives: Major = -1 throws. The
    /// constructor also throws above 65535.
    /// </summary>
    internal sealed class VersionNumber
    {
        private ushort d_major, d_minor, d_patch, d_build;

        /// <summary>
        /// These setters have no getter; the parts are read through major(), minor(), patch() and
        /// build().
        /// </summary>
        public short Major { set { d_major = Convert.ToUInt16(value); } }
        public short Minor { set { d_minor = Convert.ToUInt16(value); } }
        public short Patch { set { d_patch = Convert.ToUInt16(value); } }
        public short Build { set { d_build = Convert.ToUInt16(value); } }

        public VersionNumber()
        {
            d_major = d_minor = d_patch = d_build = 0;
        }

        public VersionNumber(int major, int minor, int patch, int build)
        {
            d_major = Convert.ToUInt16(major);
            d_minor = Convert.ToUInt16(minor);
            d_patch = Convert.ToUInt16(patch);
            d_build = Convert.ToUInt16(build);
        }

        public ushort major()
        {
            return d_major;
        }

        public ushort minor()
        {
            return d_minor;
        }

        public ushort patch()
        {
            return d_patch;
        }

        public ushort build()
        {
            return d_build;
        }
    }
}
