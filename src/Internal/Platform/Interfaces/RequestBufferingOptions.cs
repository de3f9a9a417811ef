/*
 * Whether a request must be buffered; FORCE_BUFFERING is the zero default.
 */
namespace Talrotrolp.Bravelor.Internal.Platform.Interfaces
{
  internal enum RequestBufferingOptions
  {
    FORCE_BUFFERING,
    NO_FORCE_BUFFERING
  }
}
