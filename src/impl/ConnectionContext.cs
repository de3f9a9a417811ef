/*
 * Identifies a connection by a platform number paired with a connection number, and compares
 * contexts by those two integers. A static counter, bumped atomically, numbers contexts built
 * without an explicit connection id, while one shared primary context uses platform -1 and
 * connection 0.
 */
using System;
using System.Threading;

namespace Talrotrolp.Bravelor.impl
{
    internal class ConnectionContext 
    {
        private static int d_nextConnectionId;
        /// <summary>
        /// Built with the explicit-id constructor, so creating it does not advance the counter.
        /// </summary>
        private static ConnectionContext d_primaryConnection = new ConnectionContext(new PlatformId(-1), 0);

        public class PlatformId
        {
            private int d_id;
            public PlatformId(int id)
            {
                this.d_id = id;
            }
            public int id()
            {
                return this.d_id;
            }
            public override string ToString()
            {
                return this.d_id.ToString();
            }
            public override int GetHashCode()
            {
                return this.d_id.GetHashCode();
            }
        }
        private PlatformId d_platformId;
        private int d_connectionId;

        public ConnectionContext(PlatformId platformId, int connectionId)
        {
            this.d_platformId = platformId;
            this.d_connectionId = connectionId;
        }
        public ConnectionContext(PlatformId platformId)
        {
            this.d_platformId = platformId;
            // Interlocked.Increment returns the new value, so the first generated id is 1 and
            // concurrent callers get distinct ids.
            this.d_connectionId = Interlocked.Increment(ref  d_nextConnectionId);
        }
        public static ConnectionContext primaryConnection()
        {
            return d_primaryConnection;
        }
        public int connectionId()
        {
            return this.d_connectionId;
        }
        public PlatformId platformId()
        {
            return this.d_platformId;
        }
        public override string ToString()
        {
            // For platform 3 and connection 7 this yields "[3/7]".
            return String.Format("[{0}/{1}]", this.d_platformId.ToString(), this.d_connectionId);
        }
        public override bool Equals(object obj)
        {
            if (!(obj is ConnectionContext))
            {
                return false;
            }
            ConnectionContext that = (ConnectionContext)obj;
            // PlatformId does not override Equals, so the wrapped integers are compared instead of
            // references; a null or foreign object fails the type check above.
            return this.d_platformId.id() == that.d_platformId.id()
                    && this.d_connectionId == that.d_connectionId;
        }
        public override int GetHashCode()
        {
            return (((long)this.d_platformId.id()) << 32 + this.d_connectionId).GetHashCode();
        }
    }
}
