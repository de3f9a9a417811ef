/*
 * Reports initial setup as a connection result plus error information.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;


namespace Talrotrolp.Bravelor.Internal.Platform.Interfaces
{
  internal delegate void InitialSetupCallback(PlatformProxy.ConnectionResult result, ErrorInfo errorInfo);
}
