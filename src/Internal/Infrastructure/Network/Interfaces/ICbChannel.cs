/*
 * Byte channel contract: reads return a ReadStatus and also deliver results through a
 * ReadCallback, with TimedRead adding a timeout. Writes accept one buffer or an array of buffers,
 * optionally with a per-call high-water mark alongside the WriteHighWatermark property, and the
 * channel exposes its local and remote endpoints.
 */
using System.Net;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces
{
  internal interface ICbChannel
  {
    int WriteHighWatermark { get; set; }
    ReadStatus Read(int numBytes, ReadCallback readCb);
    ReadStatus TimedRead(int numBytes, long timeOut, ReadCallback readCb);
    WriteStatus Write(ByteBuffer data);
    WriteStatus Write(ByteBuffer data, int highWaterMark);
    WriteStatus Write(ByteBuffer[] data);
    WriteStatus Write(ByteBuffer[] data, int highWaterMark);
    void Close();
    EndPoint LocalAddress();
    EndPoint RemoteAddress();
  }
}
