/*
 * Encryption levels Clear, Verified and Encrypted; Clear is the zero default value.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Sessions
{
  internal enum EncryptionStatus
  {
    Clear,
    Verified,
    Encrypted
  }
}
