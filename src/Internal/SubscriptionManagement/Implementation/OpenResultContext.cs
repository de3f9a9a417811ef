/*
 * Bundles the connection, the shared open context and the data set context for one open result;
 * OpType is read through the shared context rather than stored, so it always matches that context.
 */
namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation
{
    internal class OpenResultContext
    {
        public OpenResultContext(ConnectionContext ctx, SharedOpenContext sharedContext, DataSetContext dataSetContext)
        {
            this.ConnectionContext = ctx;
            this.SharedContext = sharedContext;
            this.DataSetContext = dataSetContext;
        }

        public ConnectionContext ConnectionContext { get; }

        public OpType OpType => this.SharedContext.OpType;

        public SharedOpenContext SharedContext { get; }

        public DataSetContext DataSetContext { get; }
    }
}
