namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces
{
  /// <summary>
  /// Filled in by a read callback: how many bytes it used, and how many it needs before it is
  /// called again. A NumNeeded of 0 or less ends the read request.
  /// </summary>
  internal class ReadCompletionStatus
  {
    public int NumNeeded { get; set; }
    public int NumConsumed { get; set; }
  }
}
