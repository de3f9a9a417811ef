/*
 * Error codes start at 1; no member is 0, so a default ErrorCode matches no named code.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apirdpauth
{
  internal enum ErrorCode
  {
    ERROR = 1,
    INPUT_ERROR = 2,
    DB_ERROR = 3,
    APRE_ERROR = 4,
    DCSS_ERROR = 5,
  }
}
