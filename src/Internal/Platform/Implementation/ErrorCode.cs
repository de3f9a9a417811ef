using Talrotrolp.Bravelor.Internal.Platform.Interfaces;

namespace Talrotrolp.Bravelor.Internal.Platform.Implementation
{
  /// <summary>
  /// Int results of starting and stopping a platform connection and of starting session
  /// creation: 0 is success, and callers treat any other value as failure. InvalidState is the
  /// platform layer's code of the same name.
  /// </summary>
  internal static class ErrorCode
  {
    public const int Success = 0;
    public const int InvalidState = PlatformProxy.InvalidState;
  }
}
