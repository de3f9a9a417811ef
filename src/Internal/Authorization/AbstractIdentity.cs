/*
 * Defines an identity whose authorization is tracked both as a whole and per connection, and which
 * can be replaced, cleared or failed on a given connection. A static helper combines the overall
 * and per-connection checks.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;

namespace Talrotrolp.Bravelor.Internal.Authorization
{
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

		public static bool IsAuthorizedOnConnection(AbstractIdentity identity, ConnectionContext ctx)
		{
			// This passes for a null identity or one with no overall authorization. An authorized
			// identity passes only if it is also authorized on ctx.
			return identity == null || !identity.IsAuthorized() || identity.IsAuthorized(ctx);
		}
	}
}
