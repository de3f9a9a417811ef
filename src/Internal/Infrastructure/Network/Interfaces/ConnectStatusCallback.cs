/*
 * Receives a connect outcome along with the resulting stream channel and error details.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces
{
  internal delegate void ConnectStatusCallback(CbChannelConnectorStatus status, ICbStreamChannel channel, ErrorInfo error);
}
