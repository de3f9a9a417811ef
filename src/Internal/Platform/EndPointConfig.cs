/*
 * Immutable description of one endpoint: an id, an IP address, a port and an optional SOCKS port.
 * Equality, hashing and the text form all use all four fields. A static helper turns a list of
 * these configs into point-of-presence ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Platform
{
    internal class EndPointConfig : IEquatable<EndPointConfig>
    {
        public EndPointConfig(string id, string ipAddress, int port, int? socksPort = null)
        {
            Id = id;
            IpAddress = ipAddress;
            Port = port;
            SocksPort = socksPort;
        }

        public string Id { get; }

        public string IpAddress { get; }

        public int Port { get; }

        public int? SocksPort { get; }

        /// <summary>
        /// Keeps the order and length of the input list. Only Id is carried over; the address and
        /// ports are dropped.
        /// </summary>
        public static List<PointOfPresenceId> ToPopIds(List<EndPointConfig> endPointConfigs)
        {
            return endPointConfigs.Select(endPointConfig => new PointOfPresenceId(endPointConfig.Id)).ToList();
        }

        public override bool Equals(object obj)
        {
            return ObjectEx.EqualsClass(this, obj);
        }

        public bool Equals(EndPointConfig other)
        {
            // SocksPort compares as a nullable, so two missing SOCKS ports are equal, but a
            // missing port and a set port are not.
            return !(other == null) && Id == other.Id && IpAddress == other.IpAddress && Port == other.Port && SocksPort == other.SocksPort;
        }

        public override int GetHashCode()
        {
            return (int)HashCode<EndPointConfig>
                .Hash<string>(Id)
                .Hash<string>(IpAddress)
                .Hash<int>(Port)
                .Hash<int?>(SocksPort);
        }

        public override string ToString()
        {
            // With Id "a", IpAddress "h", Port 443 and SocksPort 1080 the result is
            // "a|h:443/1080"; with no SocksPort it is "a|h:443".
            var socksPortString = SocksPort.HasValue ? $"/{SocksPort}" : string.Empty;
            return $"{Id}|{IpAddress}:{Port}{socksPortString}";
        }
    }
}
