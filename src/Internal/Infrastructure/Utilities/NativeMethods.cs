using System;
using System.Linq;
using System.Runtime.InteropServices;


namespace Talrotrolp.Bravelor.Internal.Infrastructure.Utilities
{
  /// <summary>
  /// The native declarations must match the exported signatures exactly; a mismatch corrupts the
  /// stack or fails at call time.
  /// </summary>
  internal static class NativeMethods
  {
    /// <summary>
    /// Members are passed to native code by ordinal, so their order must not change.
    /// </summary>
    public enum WfInfoClass
    {
      WFVersion = 0,       // Windows Framework Version
      WFInitialProgram,    // Initial Program from Citrix INI file
      WFWorkingDirectory,  // Working Directory from Citrix INI file
      WFOEMId,             // OEM Id from Citrix INI file.
      WFSessionId,         // Session ID
      WFUserName,          // User name
      WFWinStationName,    // Window Station Name (RDP-TCP#6)
      WFDomainName,        // Domain Name
      WFConnectState,      // Connection state
      WFClientBuildNumber, // Client Build Number
      WFClientName,        // Client Name
      WFClientDirectory,   // Client Directory
      WFClientProductId,   // Client Product Id
      WFClientHardwareId,  // Client Hardware Id
      WFClientAddress,     // Client Address
      WFClientDisplay,     // Client Display
      WFClientCache,       // Client Cache capabilities
      WFClientDrives,      // Client Drive letters
      WFICABufferLength,   // ICABufferLength setting from the server.
      WFLicenseEnabler,    // Software license enabler.
      RESERVED2,           // Reserved for future use
      WFApplicationName,   // Published application name.
      WFVersionEx,         // Version of Windows Framework (Wfapi) WF_VERSION_INFOEX
      WFClientInfo,        // WF_CLIENT_INFO
      WFUserInfo,          // WF_USER_INFO
      WFAppInfo,           // WF_APP_INFO
      WFClientLatency,     // Latency between server and client
      WFSessionTime        // (idle time) * 10 for XPe
    };

    /// <summary>
    /// The ordinals must match the native information classes, so never reorder or insert members.
    /// </summary>
    public enum WtsInfoClass
    {
      WTSInitialProgram,
      WTSApplicationName,
      WTSWorkingDirectory,
      WTSOEMId,
      WTSSessionId,
      WTSUserName,
      WTSWinStationName,
      WTSDomainName,
      WTSConnectState,
      WTSClientBuildNumber,
      WTSClientName,
      WTSClientDirectory,
      WTSClientProductId,
      WTSClientHardwareId,
      WTSClientAddress,
      WTSClientDisplay,
      WTSClientProtocolType,
      WTSIdleTime,
      WTSLogonTime,
      WTSIncomingBytes,
      WTSOutgoingBytes,
      WTSIncomingFrames,
      WTSOutgoingFrames,
      WTSClientInfo,
      WTSSessionInfo
    }

    /// <summary>
    /// With SetLastError, Marshal.GetLastWin32Error gives the cause when this returns false. Free
    /// the buffer with WTSFreeMemory.
    /// </summary>
    [DllImport("wtsapi32.dll", SetLastError = true)]
    public static extern bool WTSQuerySessionInformation(
        IntPtr hServer,
        uint sessionId,
        WtsInfoClass wtsInfoClass,
        out IntPtr ppBuffer,
        out uint pBytesReturned);

    /// <summary>
    /// Frees only buffers that WTSQuerySessionInformation allocated.
    /// </summary>
    [DllImport("wtsapi32.dll", ExactSpelling = true)]
    public static extern void WTSFreeMemory(
        IntPtr memory);

    /// <summary>
    /// Pair the 32-bit and 64-bit free with the query from the same DLL; mixing the DLLs frees
    /// memory with the wrong allocator.
    /// </summary>
    [DllImport("wfapi.dll", EntryPoint = "WFFreeMemory")]
    public static extern void WFFreeMemory32(IntPtr pMemory);

    [DllImport("wfapi64.dll", EntryPoint = "WFFreeMemory")]
    public static extern void WFFreeMemory64(IntPtr pMemory);

    /// <summary>
    /// Uses the ANSI entry point, so string buffers hold single-byte text.
    /// </summary>
    [DllImport("wfapi.dll", EntryPoint = "WFQuerySessionInformationA")]
    public static extern bool WFQuerySessionInformation32(IntPtr hServer,
                                                          int iSessionId,
                                                          WfInfoClass Info,
                                                          out IntPtr ppBuffer,
                                                          out int pBytesReturned);

    /// <summary>
    /// Loads only in a 64-bit process, since a process cannot load a DLL of the other bitness.
    /// </summary>
    [DllImport("wfapi64.dll", EntryPoint = "WFQuerySessionInformationA")]
    public static extern bool WFQuerySessionInformation64(IntPtr hServer,
                                                          int iSessionId,
                                                          WfInfoClass Info,
                                                          out IntPtr ppBuffer,
                                                          out int pBytesReturned);

  #region Native Calls
    /// <summary>
    /// Cdecl must match the native export, or the stack becomes unbalanced after the call.
    /// </summary>
    [DllImport("blpdapisup.dll", 
               CallingConvention=CallingConvention.Cdecl)]
    public static extern int blpdapisup_getDefaultBbcommPort();

    /// <summary>
    /// The timeout is in seconds, not milliseconds like the channel calls; the int result is a
    /// native status.
    /// </summary>
    [DllImport("blpdapisup.dll",
        CallingConvention = CallingConvention.Cdecl)]
    public static extern int blpdapisup_startBbcomm(int timeoutSeconds);

    //JALTETRADll functions for 64 Bit BRAVELOR DLL
    [DllImport("blpdapisup_64.dll", EntryPoint = "blpdapisup_getDefaultBbcommPort",
      CallingConvention = CallingConvention.Cdecl)]
    public static extern int blpdapisup_getDefaultBbcommPort64();

    /// <summary>
    /// Same export as above from the 64-bit DLL; choose it by process bitness.
    /// </summary>
    [DllImport("blpdapisup_64.dll", EntryPoint = "blpdapisup_startBbcomm",
      CallingConvention = CallingConvention.Cdecl)]
    public static extern int blpdapisup_startBbcomm64(int timeoutSeconds);
  #endregion

  }

}
