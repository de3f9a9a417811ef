/*
 * Source of SOCKS settings: supplied by the user, or internal.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Utilities
{
  internal enum SocksConfigProvider
  {
    User,
    Internal
  }
}
