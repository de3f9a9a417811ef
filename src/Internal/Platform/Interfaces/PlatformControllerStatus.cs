/*
 * Connection states up, down or terminated; CONNECTION_UP is the zero default.
 */
namespace Talrotrolp.Bravelor.Internal.Platform.Interfaces
{
  internal enum PlatformControllerStatus
  {
    CONNECTION_UP,
    CONNECTION_DOWN,
    CONNECTION_TERMINATED
  }
}
