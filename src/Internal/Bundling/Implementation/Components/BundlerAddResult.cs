/*
 * Pairs the result id given to an added item with the connection it went to; HasConnection is
 * false when the connection passed in was null.
 */
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components
{
  internal class BundlerAddResult
  {
    public BundlerAddResult([CanBeNull] ConnectionContext connection, long resultId)
    {
      Connection = connection;
      ResultId = resultId;
    }

    [CanBeNull]
    public ConnectionContext Connection { get; }

    public long ResultId { get; }

    public bool HasConnection
    {
      get { return Connection != null; }
    }
  }
}
