/*
 * Callback interface through which the reply to a sent request is delivered.
 */
using System.Diagnostics.CodeAnalysis;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using RequestResult = Talrotrolp.Bravelor.Internal.Platform.Interfaces.PlatformProxy.RequestResult;

namespace Talrotrolp.Bravelor.Internal.Requests
{
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global",
        Justification = "Class is used in the productive code.")]
    internal interface IResponseHandler
    {
        /// <summary>
        /// Receives the platform proxy's RequestResult together with the reply's prolog, its
        /// payload buffer and the RequestGuid of the request.
        /// </summary>
        void OnResponse( RequestResult result, MessageProlog prolog, ByteBuffer payload, RequestGuid guid );
    }
}
