/*
 * Names the source of an address value: unknown (zero), the local IP, or one of two
 * session-information queries.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.ApiTokens
{
  internal enum AddressType
  {
    UNKNOWN = 0,
    LOCAL_IP = 1,
    WTS_QUERYSESSIONINFORMATION = 2,
    WF_QUERYSESSIONINFORMATION = 3,
  }
}
