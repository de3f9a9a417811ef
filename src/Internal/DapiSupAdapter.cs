using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal
{
    /// <summary>
    /// Starts the local terminal connection service through a native helper library and may rewrite
    /// the server endpoint to the port it reports; every failure is logged and the endpoint passed
    /// in is returned unchanged.
    /// </summary>
    internal class DapiSupAdapter
    {
        private const int START_BBCOMM_TIMEOUT_SECS = 15;

        private static readonly Logger s_logger =
            Logger.getLogger("bravelor.DapiSupAdapter");

        /// <summary>
        /// There is a 32-bit and a 64-bit helper library exporting the same entry points; only the
        /// one matching the process bitness can be loaded, so callers go through the wrappers
        /// below.
        /// </summary>
        [DllImport("blpdapisup.dll",
            EntryPoint = "blpdapisup_getDefaultBbcommPort",
            CallingConvention = CallingConvention.Cdecl)]
        private static extern int blpdapisup_getDefaultBbcommPort();

        [DllImport("blpdapisup.dll",
            EntryPoint = "blpdapisup_startBbcomm",
            CallingConvention = CallingConvention.Cdecl)]
        private static extern int blpdapisup_startBbcomm(Int32 timeoutSeconds);

        [DllImport("blpdapisup_64.dll",
            EntryPoint = "blpdapisup_getDefaultBbcommPort",
            CallingConvention = CallingConvention.Cdecl)]
        private static extern int blpdapisup_getDefaultBbcommPort64();

        [DllImport("blpdapisup_64.dll",
            EntryPoint = "blpdapisup_startBbcomm",
            CallingConvention = CallingConvention.Cdecl)]
        private static extern int blpdapisup_startBbcomm64(Int32 timeoutSeconds);

        private static bool is64Bit()
        {
            // Pointer size is 8 only in a 64-bit process, which selects the "_64" library.
            return 8 == IntPtr.Size;
        }

        private static int getDefaultBbcommPort()
        {
            if (is64Bit()) {
                return blpdapisup_getDefaultBbcommPort64();
            }

            return blpdapisup_getDefaultBbcommPort();
        }

        private static int startBbcomm(int timeoutSeconds)
        {
            if (is64Bit()) {
                return blpdapisup_startBbcomm64(timeoutSeconds);
            }

            return blpdapisup_startBbcomm(timeoutSeconds);
        }

        /// <summary>
        /// Builds the text logged when the helper library is not found: the library name for this
        /// bitness, the directories searched, PATH and where this assembly was loaded from.
        /// </summary>
        private static string generateLibraryLoadingDiagnostics() {
            String dllName = null;
            if (is64Bit()) {
                dllName = "blpdapisup_64.dll";
            }
            else {
                dllName = "blpdapisup.dll";
            }

            // The leading null concatenates as an empty string, so the expression starts with the
            // first literal.
            return null
                + "Failed to load the library: '"
                + dllName + "', the following paths were searched:\n"
                + "\tApplication path: '"
                + System.IO.Path.GetDirectoryName(
                    Process.GetCurrentProcess().MainModule.FileName
                    ) + "'\n"
                + "\tCurrent directory path: '"
                + Directory.GetCurrentDirectory() + "'\n"
                + "\tSystem path: '"
                + Environment.SystemDirectory + "'\n"
                + "\tWindows path: '"
                + Environment.GetEnvironmentVariable("windir") + "'\n"
                + "PATH envrionment variable: '"
                + Environment.GetEnvironmentVariable("PATH") + "'\n\n\n"
                + "bravelor library is loaded from: '"
                + Assembly.GetExecutingAssembly().Location + "'\n"
                ;
        }

        public static IPEndPoint startBbcommIfNeeded(
                SessionOptions.ClientModeType clientMode,
                IPEndPoint server)
        {
            // Stays Off unless a mode below raises it, so a missing library is silent in SAPI
            // mode, Info in AUTO mode and Warning in DAPI mode.
            var logLevel = TraceLevel.Off; // The message will be logged only
                                           // in error conditions.
            try {
                bool isLocalHost = IPAddress.IsLoopback(server.Address);

                switch (clientMode) {
                case SessionOptions.ClientModeType.AUTO: {
                    logLevel = TraceLevel.Info;

                    // We are making a decision to avoid calls into
                    // blpapidapsup.dll on AUTO mode with server !=
                    // localhost, because of:
                    //
                    // (1) blpapidapsup.dll must be free from any BRAVELOR-3.X
                    // dependency. blpapidapsup.dll relies on
                    // blpapibbcclient.dll that uses
                    // bravelorBbc_Connect/bravelorBbc_Request functions to
                    // convert the request to V1.0 API, while bravelor.dll
                    // invokes convert and send requests using a generic
                    // bravelorBbc_Senderand bravelorBbc_Receiver interfaces. It
                    // creates a circular dependency, which might cause more
                    // troubles in future.
                    //
                    // (2) Keeping libraries, which are also used by V1.0
                    // API, small is a good thing. This adapter gets in the
                    // way, and BBCOMM client start routine provided here
                    // could be used only in specific scenario (127.0.0.1:
                    // 18194 destination)

                    if (isLocalHost
                            && getDefaultBbcommPort() == server.Port)
                    {
                        // A positive return is taken as the port the service listens on; zero or a
                        // negative value means it did not start.
                        int bbCommPort = startBbcomm(START_BBCOMM_TIMEOUT_SECS);
                        if (0 < bbCommPort) {
                            // There is no need to replacing the host, keeping
                            // 127.0.0.1:18194. The host can be either
                            // 127.0.0.1, or [::1] - IPv6 equivalent for
                            // 127.0.0.1 and 18194 is guaranteed by the
                            // outside "if" condition.
                            // IPAddress.IsLoopback(server.Adress) identifies
                            // 127.0.0.1.
                            server = new IPEndPoint(server.Address, bbCommPort);
                        }
                        else {
                            s_logger.error("Fail to start bbcomm.");
                        }
                    }
                }
                    break;
                // DAPI mode always tries to start the service; on success the endpoint keeps a
                // loopback host, so a remote server is replaced by IPAddress.Loopback with the
                // returned port.
                case SessionOptions.ClientModeType.DAPI: {
                    logLevel = TraceLevel.Warning;

                    int bbCommPort = startBbcomm(START_BBCOMM_TIMEOUT_SECS);
                    if (0 < bbCommPort) {
                        server = isLocalHost ?
                            new IPEndPoint(server.Address, bbCommPort) :
                            new IPEndPoint(IPAddress.Loopback, bbCommPort);
                    }
                    else {
                        s_logger.error("Fail to start bbcomm.");
                    }
                }
                    break;
                case SessionOptions.ClientModeType.SAPI:
                    break;
                }
            }
            catch (DllNotFoundException) {
                // The diagnostics are logged at the mode's level, so a missing library is not
                // treated as an error here.
                s_logger.log(logLevel, generateLibraryLoadingDiagnostics());

                // Ok, it doesn't look harmful and doesn't deserve an
                // error/assert clutter.
            }
            catch (Exception e) {
                // Log the most obviuos message
                s_logger.error("Fail to start bbcomm: " + e.Message);
            }

            // Either the original endpoint or one pointing at the started service's port.
            return server;
        }
    }
}
