/*
 * Outcome of a connect attempt: success, failure or timeout, with Success as the zero default.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network
{
  internal enum CbChannelConnectorStatus
  {
    Success,
    Failure,
    Timeout
  }
}
