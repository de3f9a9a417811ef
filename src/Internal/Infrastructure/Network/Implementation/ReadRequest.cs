using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network.Implementation
{
    /// <summary>
    /// A queued read: how many bytes it still waits for, whether its timeout already fired, and
    /// the callback that receives the data.
    /// </summary>
    internal sealed class ReadRequest
    {
        public ReadRequest(int numBytes, ReadCallback readCb)
        {
            NumNeeded = numBytes;
            ReadCb = readCb;
        }

        public int NumNeeded { get; set; }

        public bool IsExpired { get; set; }

        public ReadCallback ReadCb { get; }
    }
}
