using JetBrains.Annotations;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Requests
{
    /// <summary>
    /// A representation of an incoming request identifier for a request
    /// from a connection on a specific contextId
    /// </summary>
    internal class IncomingRequestID
    {
        /// <summary>
        /// initializes an incoming request identifier
        /// </summary>
        /// <param name="connection">session connection</param>
        /// <param name="contextId">transaction contex</param>
        public IncomingRequestID([NotNull] ConnectionContext connection, long contextId)
        {
            Precondition.ParameterNotNull(connection, nameof(connection));

            Connection = connection;
            ContextId  = contextId;
        }

        /// <summary>
        /// gets the connection
        /// </summary>
        public ConnectionContext Connection { get; }

        /// <summary>
        /// gets the context identifier
        /// </summary>
        public long ContextId { get; }

        /// <summary>
        /// generates a hash-code for an object
        /// </summary>
        /// <returns>hash-code</returns>
        public override int GetHashCode()
        {
            int    prime  = 31;
            int    result = 1;
            result = prime * result + ((Connection == null) ? 0 : Connection.GetHashCode());
            // Folds the 64-bit id into 32 bits; example: ContextId 0x100000001 gives 1 ^ 1 = 0, so
            // ids differing only this way collide in the hash but still compare unequal.
            result = prime * result + (int) (ContextId ^ (ContextId >> 32));
            return result;
        }

        /// <summary>
        /// determines if object is equal to current
        /// </summary>
        /// <param name="obj">object to compare</param>
        /// <returns>true if objects are equal, false otherwise</returns>
        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }
            if (obj == null)
            {
                return false;
            }
            // Exact type match, so an instance of a derived type never equals a base instance.
            if (GetType() != obj.GetType())
            {
                return false;
            }
            IncomingRequestID other = (IncomingRequestID) obj;
            // The constructor rejects a null connection; the null branches only matter for
            // instances made another way.
            if (Connection == null)
            {
                if (other.Connection != null)
                {
                    return false;
                }
            }
            else if (!Connection.Equals(other.Connection))
            {
                return false;
            }
            if (ContextId != other.ContextId)
            {
                return false;
            }
            return true;
        }
    }
}
