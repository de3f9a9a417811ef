/*
 * Builds ConnectionAuthorizer instances that share the factory's request provider, codec and
 * logger creator. The caller supplies the per-connection context, retry factory, identity and
 * callbacks. Each authorizer is kept in a list until its DisposableInstance release action removes
 * and disposes it, and Dispose disposes those still in the list.
 */
using System.Collections.Generic;

using Talrotrolp.Bravelor.Internal.Infrastructure;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;
using Talrotrolp.Bravelor.Internal.RdpAuthorization.Implementation;
using Talrotrolp.Bravelor.Internal.Requests;

using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Aik.Implementation {
    internal class ConnectionAuthorizerFactory : IConnectionAuthorizerFactory {
        private readonly IRequestProvider requestProvider;
        private readonly IAuthorizationMessageCodec codec;
        private readonly LoggerCreator loggerCreator;
        private readonly List<ConnectionAuthorizer> instances = new List<ConnectionAuthorizer>();

        /// <summary>
        /// The loggerCreator is not checked here; each authorizer calls Create and
        /// NewForSubComponents on it.
        /// </summary>
        public ConnectionAuthorizerFactory(IRequestProvider requestProvider, IAuthorizationMessageCodec codec, LoggerCreator loggerCreator) {
            Precondition.ParameterNotNull(requestProvider, "requestProvider");
            Precondition.ParameterNotNull(codec, "codec");
            this.requestProvider = requestProvider;
            this.codec = codec;
            this.loggerCreator = loggerCreator;
        }

        /// <summary>
        /// The ConnectionAuthorizer constructor checks its arguments and creates its own retry from
        /// backoffRetryFactory. If a check throws, nothing is added to the list.
        /// </summary>
        public DisposableInstance<IConnectionAuthorizer> CreateInstance(ConnectionContext connection, IBackOffRetryFactory backoffRetryFactory,
                                                                        RdpIdentity rdpIdentity, ConnectionAuthorizerSuccessCallback successCallback,
                                                                        ConnectionAuthorizerFailureCallback failureCallback) {
            ConnectionAuthorizer newInstance = new ConnectionAuthorizer(requestProvider, codec, connection,
                                                                        backoffRetryFactory, rdpIdentity, successCallback,
                                                                        failureCallback, loggerCreator);
            // Each authorizer is a new object, so the list never holds duplicates.
            instances.Add(newInstance);
            return new DisposableInstance<IConnectionAuthorizer>(newInstance, () => ReleaseInstance(newInstance));
        }

        public void Dispose() {
            foreach (ConnectionAuthorizer instance in instances) {
                instance.Dispose();
            }
        }

        private void ReleaseInstance(ConnectionAuthorizer instance) {
            instances.Remove(instance);
            instance.Dispose();
        }
    }
}
