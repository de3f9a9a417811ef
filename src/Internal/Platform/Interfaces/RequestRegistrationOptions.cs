/*
 * Whether a request is registered; REGISTER_REQUEST is the zero default.
 */
namespace Talrotrolp.Bravelor.Internal.Platform.Interfaces
{
  internal enum RequestRegistrationOptions
  {
    REGISTER_REQUEST,
    NO_REGISTER_REQUEST
  }
}
