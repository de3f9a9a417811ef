/*
 * Decides which endpoint a session should connect to, starting the local bbcomm process through
 * the blpdapisup native library when the client mode calls for it. The process bitness picks the
 * 32- or 64-bit native entry point, and StartBbcommIfNeeded returns either the given server or a
 * rewritten endpoint carrying the port the started process reports. A missing native DLL is not
 * fatal: it is logged with search-path diagnostics at a level tied to the mode, and the original
 * endpoint is returned.
 */
using System;
using System.Net;
using System.IO;
using System.Reflection;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;

using static Talrotrolp.Bravelor.Internal.Infrastructure.Utilities.NativeMethods;

namespace Talrotrolp.Bravelor.Internal.Dapi
{
    /// <summary>
    /// <see cref="IDapiSupAdapter" /> implementation using blpdapisup.dll.
    /// </summary>
    internal class DapiSupAdapter : IDapiSupAdapter
    {
        /// <summary>
        /// Seconds passed to the native start call in both the AUTO and DAPI paths.
        /// </summary>
        private const int START_BBCOMM_TIMEOUT_SECS = 15;
        private static readonly Logger Logger = LoggerCreator.CreateUnscoped("DapiSupAdapter");

        /// <summary>
        /// Figure out if we are 64 bit or not.
        /// </summary>
        /// <returns><c>True</c> or <c>False</c></returns>
        static private bool is64Bit()
        {
            // Reflects the process bitness, not the operating system's: a 32-bit process on 64-bit
            // Windows gets 4 here and uses the 32-bit entry points.
            return IntPtr.Size == 8;
        }

        static private int getDefaultBbcommPort()
        {
            if (is64Bit())
            {
                return blpdapisup_getDefaultBbcommPort64();
            }
            else
            {
                // libblpdapisup 32 bit version
                return blpdapisup_getDefaultBbcommPort();
            }
        }

        static private int startBbcomm(int timeoutSeconds)
        {
            if (is64Bit())
            {
                return blpdapisup_startBbcomm64(timeoutSeconds);
            }
            else
            {
                // libblpdapisup 32 bit version
                return blpdapisup_startBbcomm(timeoutSeconds);
            }
        }

        /// <summary>
        /// Only builds the text; it is called from the DllNotFoundException handler when the log
        /// level allows, and names the DLL file matching the process bitness.
        /// </summary>
        static private String generateLibraryLoadingDiagnostics()
        {
            // supportDLL is then name of the library that we searched for.
            String supportDLL = null;

            // figure out the library that was searched for.
            if (is64Bit())
            {
                supportDLL = "blpdapisup_64.dll";
            }
            else
            {
                // libblpdapisup 32 bit version
                supportDLL = "blpdapisup.dll";
            }

            return "Failed to load the library: '" + supportDLL + "', the following paths were searched:\n" +
                    "\tApplication path: '" + System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName) +
                        "'\n" +
                    "\tCurrent directory path: '" + System.IO.Directory.GetCurrentDirectory() + "'\n" +
                    "\tSystem path: '" + Environment.SystemDirectory + "'\n" +
                    "\tWindows path: '" + Environment.GetEnvironmentVariable("windir") + "'\n" +
                    "PATH envrionment variable: '" + Environment.GetEnvironmentVariable("PATH") + "'\n" +
                    "\n\n" +
                    "bravelor library is loaded from: '" + System.Reflection.Assembly.GetExecutingAssembly().Location +
                        "'\n";
        }

        public IPEndPoint StartBbcommIfNeeded(SessionOptions.ClientModeType clientMode, IPEndPoint server)
        {
            // Stays Off in SAPI mode, where no native call is made; the switch in the DLL handler
            // has no Off case, so nothing is logged at that level.
            var traceLevel = System.Diagnostics.TraceLevel.Off;
            try
            {
                // A null server throws here and lands in the general catch, which logs and returns
                // null.
                bool isLocal = IPAddress.IsLoopback(server.Address);
                switch (clientMode)
                {
                    case SessionOptions.ClientModeType.AUTO:
                        {
                            // AUTO only starts bbcomm for a loopback server on the port the native
                            // library reports as default, and logs a missing DLL at Info.
                            traceLevel = System.Diagnostics.TraceLevel.Info;

                            // Starting bbcomm in AUTO mode only if
                            // the server is a local host and running on default port.
                            if (isLocal && (getDefaultBbcommPort() == server.Port))
                            {
                                int port = startBbcomm(START_BBCOMM_TIMEOUT_SECS);
                                // A result of zero or less is treated as a failed start and the
                                // endpoint is left unchanged.
                                if (port > 0)
                                {
                                    server = new IPEndPoint(server.Address, port);
                                }
                                else
                                {
                                    Logger.Error("Failed to start bbcomm.");
                                }
                            }
                            break;
                        }
                    case SessionOptions.ClientModeType.DAPI:
                        {
                            // DAPI starts bbcomm whatever the server is, and logs a missing DLL at
                            // Warning.
                            traceLevel = System.Diagnostics.TraceLevel.Warning;

                            int port = startBbcomm(START_BBCOMM_TIMEOUT_SECS);
                            if (port > 0)
                            {
                                if (isLocal)
                                {
                                    server = new IPEndPoint(server.Address, port);
                                }
                                else
                                {
                                    server = new IPEndPoint(IPAddress.Loopback, port);
                                }
                            }
                            else
                            {
                                Logger.Error("Failed to start bbcomm.");
                            }
                            break;
                        }
                    // SAPI leaves the endpoint as given and never touches the native library.
                    case SessionOptions.ClientModeType.SAPI:
                        break;
                }
            }
            catch (DllNotFoundException)
            {
                if (Logger.IsLoggable(traceLevel))
                {
                    String log = generateLibraryLoadingDiagnostics();

                    // Log the diagnostics at the level chosen for the client mode.
                    switch (traceLevel)
                    {
                        case System.Diagnostics.TraceLevel.Warning:
                            {
                                Logger.Warning(log);
                                break;
                            }
                        case System.Diagnostics.TraceLevel.Info:
                            {
                                Logger.Info(log);
                                break;
                            }
                    }
                }
            }
            catch (Exception e)
            {
                // Any other failure, including a null server, is logged and the current endpoint
                // value is still returned.
                Logger.Error("Failed to start bbcomm: ", e);
            }
            return server;
        }

    }
}
