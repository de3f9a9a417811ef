/*
 * Delegate for reporting success, passing Privileges and the RequestGuid identifying the request.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apirdpauth;
using Talrotrolp.Bravelor.Internal.Requests;

namespace Talrotrolp.Bravelor.Internal.Aik
{
    internal delegate void ConnectionAuthorizerSuccessCallback(Privileges privileges, RequestGuid guid);
}
