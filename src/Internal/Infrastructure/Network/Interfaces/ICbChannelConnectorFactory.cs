/*
 * Builds a connector for one server address and a given write high-water mark.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces
{
  internal interface ICbChannelConnectorFactory
  {
    ICbChannelConnector Create(ServerAddressImpl address, int writeHighWatermark);
  }
}
