namespace Talrotrolp.Bravelor.Internal.ZeroFootprint
{
  /// <summary>
  ///   Represents a task in Platform which hosts the ZFP service.
  /// </summary>
  internal class ZfpTask
  {
    /// <summary>
    /// Each port is paired with a task name; GetZfpTask picks one of the two by remote.
    /// </summary>
    public static readonly ZfpTask BpipeTask = new ZfpTask("zfbpipeclient", 8194);
    public static readonly ZfpTask PlatformTask = new ZfpTask("zfplatformclient", 8196);

    public ZfpTask(string name, int port)
    {
      Name = name;
      Port = port;
    }

    public string Name { get; }
    public int Port { get; }
  }
}
