/*
 * Tracks the authorization of one identity across connections. It keeps a map of authorized
 * connections and their privileges, plus an overall authorized flag, and guards both with one
 * lock. The constructor passes a new GUID string to the base and wraps the identity id in a single
 * infrastructure claim. ReplaceIdentity puts that claim on outgoing message prologs. The overall
 * flag is set by SetAuthorized and cleared by a connection failure or by Clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apimsg;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apirdpauth;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Infrastructure.Sessions;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.RdpAuthorization.Implementation
{
    internal class RdpIdentity : AbstractIdentity
    {
        private readonly Dictionary<ConnectionContext, Privileges> connections = new Dictionary<ConnectionContext, Privileges>();

        private readonly object mutex = new object();

        private bool isAuthorized;

        /// <summary>
        /// The claims are copied with ToList, so later changes to the caller's list do not reach
        /// this identity.
        /// </summary>
        public RdpIdentity(List<UserClaim> userClaims)
            : base(Guid.NewGuid().ToString())
        {
            Precondition.ParameterNotNull(userClaims, nameof(userClaims));
            UserClaims = userClaims.ToList();
            var claim = new Claim
            {
                key = "sdk:identity-id",
                value = IdentityId,
            };
            var infrastructureClaims = new List<Claim>
            {
                claim,
            };
            InfrastructureClaimsOption = new InfrastructureClaimsOption(infrastructureClaims);
        }

        public InfrastructureClaimsOption InfrastructureClaimsOption { get; }

        public List<UserClaim> UserClaims { get; }

        public void SetAuthorization(ConnectionContext ctx, Privileges privileges)
        {
            Precondition.ParameterNotNull(ctx, nameof(ctx));
            lock (mutex)
            {
                // Dictionary.Add throws if the connection is already present, so a connection must
                // be removed or cleared before it is authorized again.
                connections.Add(ctx, privileges);
            }
        }

        public override void ReplaceIdentity(MessageProlog prolog, ConnectionContext ctx)
        {
            Precondition.ParameterNotNull(prolog, nameof(prolog));
            Precondition.ParameterNotNull(ctx, nameof(ctx));
            // The prolog is left unchanged only when the identity is authorized overall and this
            // connection is not in the map. If the identity is not yet authorized, or the
            // connection is in the map, the claims are swapped.
            if (IsAuthorized() && !IsAuthorized(ctx))
            {
                return;
            }

            // Existing claims are removed first, so the prolog carries this identity's claim in
            // place of any claims it already had.
            prolog.RemoveOption(OptionType.CLAIMS);
            prolog.AppendOption(InfrastructureClaimsOption);
        }

        public override bool IsAuthorized()
        {
            lock (mutex)
            {
                return isAuthorized;
            }
        }

        public override bool IsAuthorized(ConnectionContext ctx)
        {
            Precondition.ParameterNotNull(ctx, nameof(ctx));
            lock (mutex)
            {
                return connections.ContainsKey(ctx);
            }
        }

        public override bool IsAuthorizedToProvide(uint serviceCode)
        {
            // Every service code is accepted, whatever its value.
            return true;
        }

        public override void RemoveConnectionAuthorization(ConnectionContext ctx)
        {
            Precondition.ParameterNotNull(ctx, nameof(ctx));
            lock (mutex)
            {
                connections.Remove(ctx);
            }
        }

        public override void FailConnectionAuthorization(ConnectionContext ctx)
        {
            Precondition.ParameterNotNull(ctx, nameof(ctx));
            // Only the null check uses ctx. A failure on one connection drops every authorized
            // connection and resets the overall flag.
            lock (mutex)
            {
                connections.Clear();
                isAuthorized = false;
            }
        }

        public override void Clear()
        {
            lock (mutex)
            {
                connections.Clear();
                isAuthorized = false;
            }
        }

        /// <summary>
        /// By default every identity is enabled. ReleasableIdentity.TrySkipAuthorization treats
        /// true as "do not skip authorization".
        /// </summary>
        public virtual bool IsEnabled(ConnectionContext ctx, SessionInfo sessionInfo)
        {
            return true;
        }

        public virtual void SetAuthorized()
        {
            lock (mutex)
            {
                isAuthorized = true;
            }
        }

        public override string ToString()
        {
            return IdentityId;
        }
    }
}
