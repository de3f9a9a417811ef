/*
 * Base for an identity keyed by an ID string, whose subclasses decide whether it is authorized
 * overall, on a given connection and for a service code, and how a connection's authorization is
 * replaced, removed, failed or cleared.
 */
namespace Talrotrolp.Bravelor.Internal.Authorization
{
    using Infrastructure.Messages;

    internal abstract class AbstractIdentity
    {
        public abstract void ReplaceIdentity(MessageProlog prolog, ConnectionContext ctx);
        public abstract bool IsAuthorized();
        public abstract bool IsAuthorized(ConnectionContext ctx);
        public abstract bool IsAuthorizedToProvide(uint serviceCode);
        public abstract void RemoveConnectionAuthorization(ConnectionContext ctx);
        public abstract void FailConnectionAuthorization(ConnectionContext ctx);
        public abstract void Clear();

        protected AbstractIdentity(string identityId)
        {
            IdentityId = identityId;
        }

        public string IdentityId { get; }

        /// <summary>
        /// Returns true when there is no identity or it is not authorized at all, so only an
        /// authorized identity is checked against the connection.
        /// </summary>
        public static bool IsAuthorizedOnConnection(AbstractIdentity identity, ConnectionContext ctx) =>
            identity == null || !identity.IsAuthorized() || identity.IsAuthorized(ctx);
    }
}
