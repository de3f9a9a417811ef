/*
 * Identifies a stream by its numeric handle so requests can be compared and hashed: two instances
 * are equal exactly when their StreamHandle values match, and the hash is built from that same
 * handle, which keeps Equals and GetHashCode consistent.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Bundling.Content
{
    internal class CloseContent : IEquatable<CloseContent>
    {
        public CloseContent(long streamHandle)
        {
            StreamHandle = streamHandle;
        }

        public long StreamHandle { get; }

        public override bool Equals(object obj)
        {
            return this.EqualsClass(obj);
        }

        public bool Equals(CloseContent other)
        {
            if (other == null)
            {
                return false;
            }
            return StreamHandle == other.StreamHandle;
        }

        public override int GetHashCode()
        {
            return (int) HashCode<CloseContent>.Hash(StreamHandle);
        }
    }
}
