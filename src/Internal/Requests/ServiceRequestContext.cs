/*
 * Request context that also carries the operation being invoked, while every other argument is
 * handed to RequestContext.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Requests
{
  internal class ServiceRequestContext : RequestContext
  {
    /// <summary>
    /// Set once in the constructor and not null afterwards.
    /// </summary>
    [NotNull]
    public OperationImpl Operation { get; }

    public ServiceRequestContext
    (
      [NotNull] CorrelationID cid, 
      [NotNull] MessageProlog requestProlog, 
      [NotNull] ConnectionContext connection, 
      [NotNull] OperationImpl operation, 
      [NotNull] ServiceImpl service, 
      [NotNull] RequestGuid requestGuid
    ) : base(cid, requestProlog, connection, service, requestGuid)
    {
      // Rejects a null operation before it is stored.
      Precondition.ParameterNotNull(operation, nameof(operation));
      Operation = operation;
    }
  }
}
