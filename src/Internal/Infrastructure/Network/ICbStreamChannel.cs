/*
 * A channel that also exposes a Stream, which can be replaced through its setter.
 */
using System.IO;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network
{
  internal interface ICbStreamChannel : ICbChannel
  {
    Stream Stream { get; set; }
  }
}
