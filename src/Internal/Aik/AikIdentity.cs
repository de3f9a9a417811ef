/*
 * Represents an AIK as an RDP identity that carries one claim, and also acts as a prolog appender
 * so outgoing prologs carry this identity. IsEnabled decides for each session whether AIK
 * authorization applies. It reads the session's AIK flag, and if that flag is absent it falls back
 * to the RDP authorization feature. When the flag is present it also requires a readable required
 * level no higher than the one supported here.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apirdpauth;
using Talrotrolp.Bravelor.Internal.Infrastructure.Sessions;
using Talrotrolp.Bravelor.Internal.Logging;
using Talrotrolp.Bravelor.Internal.RdpAuthorization.Implementation;

namespace Talrotrolp.Bravelor.Internal.Aik
{
    internal class AikIdentity : RdpIdentity, Infrastructure.Messages.PrologAppender.IPrologAppender
    {
        /// <summary>
        /// Feature values are compared with this string by ordinal comparison, so any other value,
        /// or a missing one, counts as disabled.
        /// </summary>
        private const string FeatureEnabled = "1";
        /// <summary>
        /// Highest required level IsEnabled accepts: a session that requires 1 or 2 passes, and one
        /// that requires 3 is rejected.
        /// </summary>
        private const int AikSupportLevel = 2;
        private readonly Logger logger;

        /// <summary>
        /// The AIK goes to the base identity as its only claim, under the ClaimKeys.Aik key.
        /// </summary>
        public AikIdentity(string aik, LoggerCreator loggerCreator)
            : base(new List<UserClaim> {new UserClaim {key = ClaimKeys.Aik, value = aik}})
        {
            this.logger = loggerCreator.Create(nameof(AikIdentity));
        }

        /// <summary>
        /// Delegates to the inherited ReplaceIdentity, passing the connection through unchanged.
        /// </summary>
        public void AppendToProlog(MessageProlog prolog, ConnectionContext ctx)
        {
            this.ReplaceIdentity(prolog, ctx);
        }

        public override bool IsEnabled(ConnectionContext ctx, SessionInfo sessionInfo)
        {
            // Without session info there are no features to inspect, so AIK is treated as off.
            if (sessionInfo == null)
            {
                return false;
            }

            var aikFeatureValue = sessionInfo.GetSingleFeature(SessionInfo.ConnectionProperty.AikEnabled);

            if (aikFeatureValue == null) // Feature not present. Fall back to RDP logic.
            {
                this.logger.Info("{0} not received, falling back on {1} on {2}", SessionInfo.ConnectionProperty.AikEnabled, SessionInfo.ConnectionProperty.RdpAuthSupported, ctx);
                // In this branch the result depends only on RdpAuthSupported being "1", and the
                // required-level check below is skipped.
                return IsFeatureEnabled(sessionInfo, SessionInfo.ConnectionProperty.RdpAuthSupported);
            }

            if (!FeatureEnabled.EqualsOrdinal(aikFeatureValue))
            {
                this.logger.Info("AIK support is disabled by the endpoint {0}.", ctx);
                return false;
            }

            // AIK support is enabled. Now make sure our support-level is sufficient
            var reqLevelString = sessionInfo.GetSingleFeature(SessionInfo.ConnectionProperty.AikRequiredLevel);
            // int.TryParse also returns false for null, so a session that enables AIK but sends no
            // required level is rejected here.
            if (!int.TryParse(reqLevelString, out int aikRequiredLevel))
            {
                this.logger.Info("Unexpected value for feature {0}: '{1}' on {2}", SessionInfo.ConnectionProperty.AikRequiredLevel, reqLevelString, ctx);
                return false;
            }

            // Example: a required level of 2 equals AikSupportLevel and passes, while 3 exceeds it
            // and returns false.
            if (aikRequiredLevel > AikSupportLevel)
            {
                this.logger.Warning("AIK support is not functioning correctly because the required AIK support level is {0}, but this SDK only has AIK support level {1} on {2}", aikRequiredLevel, AikSupportLevel, ctx);
                return false;
            }

            this.logger.Info("AIK support is enabled and in-use at support level {0} {1}", aikRequiredLevel, ctx);

            return true;
        }

        private static bool IsFeatureEnabled(SessionInfo sessionInfo, SessionInfo.ConnectionProperty property)
        {
            var featureValue = sessionInfo.GetSingleFeature(property);
            return FeatureEnabled.EqualsOrdinal(featureValue);
        }
    }
}
