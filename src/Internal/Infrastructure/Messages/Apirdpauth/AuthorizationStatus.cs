/*
 * Two-valued authorization outcome; SUCCESS is 0, so a default-initialized value reads as success.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apirdpauth
{
  internal enum AuthorizationStatus
  {
    SUCCESS = 0,
    REJECTED = 1,
  }
}
