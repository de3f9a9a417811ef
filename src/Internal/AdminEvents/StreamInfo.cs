/*
 * Immutable value that describes a stream by id, endpoint and optional server id. Equality and
 * hashing cover all three fields, so two instances built from the same strings compare equal and
 * hash alike.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.AdminEvents
{
    internal class StreamInfo : IEquatable<StreamInfo>
    {
        /// <summary>
        /// Id and endpoint go through Precondition.ParameterNotNull; serverId is not checked and
        /// may be null, which Equals handles.
        /// </summary>
        public StreamInfo([NotNull] string id, [NotNull] string endpoint, string serverId)
        {
            Precondition.ParameterNotNull(id, nameof(id));
            Precondition.ParameterNotNull(endpoint, nameof(endpoint));

            Id = id;
            Endpoint = endpoint;
            ServerId = serverId;
        }

        public string Id { get; }
        public string Endpoint { get; }
        public string ServerId { get; }

        public override bool Equals(object other)
        {
            // Any argument that is not a StreamInfo becomes null through the as cast and therefore
            // compares unequal.
            return Equals(other as StreamInfo);
        }
        public bool Equals(StreamInfo other)
        {
            if (other == null) { return false; }
            if (ReferenceEquals(this, other)) { return true; }

            // ServerId needs its own null branch because it alone may be null, so two null server
            // ids match; Id and Endpoint are non-null from the constructor.
            return Id.EqualsOrdinal(other.Id)
                   && Endpoint.EqualsOrdinal(other.Endpoint)
                   && (ServerId == null ? other.ServerId == null : ServerId.EqualsOrdinal(other.ServerId));
        }

        public override int GetHashCode()
        {
            // Hashes the same three fields that Equals compares, so equal instances produce equal
            // hash codes.
            return HashCode<StreamInfo>
                .Hash(Id)
                .Hash(Endpoint)
                .Hash(ServerId);
        }
    }
}
