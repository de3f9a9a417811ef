/*
 * Decides which endpoint a session should connect to, first starting a local bbcomm process
 * through a native library when the client mode calls for it. startBbcommIfNeeded picks a branch
 * from the client mode and calls the private wrappers. Each wrapper picks the 32-bit or 64-bit
 * library by pointer size. Any failure, including a native call that throws, is logged and the
 * caller's endpoint is returned unchanged.
 */
using System;
using System.Runtime.InteropServices;
using System.Net;
using Talrotrolp.Bravelor.impl.infr.util;

namespace Talrotrolp.Bravelor.impl
{
    class DapiSupAdapter
    {
        /// <summary>
        /// Seconds given to the native start call; the AUTO and DAPI branches pass the same value.
        /// </summary>
        private const int START_BBCOMM_TIMEOUT_SECS = 15;
        static public IPEndPoint startBbcommIfNeeded(
                SessionOptions.ClientModeType clientMode,
                IPEndPoint server)
        {
            try {
                bool isLoopback = IPAddress.IsLoopback(server.Address);
                switch (clientMode) {
                    case SessionOptions.ClientModeType.AUTO: {
                        // The && short-circuits, so the default port is queried only for loopback
                        // servers, and an AUTO session with a remote server never calls into the
                        // native library.
                        if (isLoopback && getDefaultBbcommPort() ==
                            server.Port) {
                            // Auto start bbcomm
                            int bbcommPort =
                                startBbcomm(START_BBCOMM_TIMEOUT_SECS);
                            // A result of zero or less counts as a failed start, so server keeps
                            // its original port.
                            if (0 < bbcommPort) {
                                // Dynamic in-proc
                                server = new IPEndPoint(server.Address, bbcommPort);
                            }
                            else {
                                s_logger.error("Fail to start bbcomm.");
                            }
                        }
                        break;
                    }
                    case SessionOptions.ClientModeType.DAPI: {
                        int bbcommPort = startBbcomm(START_BBCOMM_TIMEOUT_SECS);
                        if (0 < bbcommPort) {
                            // A non-loopback server is replaced by IPAddress.Loopback with the
                            // returned port, while a loopback address is kept and only the port
                            // changes.
                            if (!isLoopback) {
                                // Dynamic out-proc
                                server = new IPEndPoint(IPAddress.Loopback, bbcommPort);
                            }
                            else {
                                // Dynamic in-proc
                                server = new IPEndPoint(server.Address, bbcommPort);
                            }
                        }
                        else {
                            s_logger.error("Fail to start bbcomm.");
                        }
                        break;
                    }
                }
            } catch (Exception ex) {
                // Catches anything thrown inside the try, such as a failure to load the native
                // library or a null server. The method then returns the argument it was given.
                s_logger.error("Fail to start bbcomm: " + ex.Message);
            }
            return server;
        }
        [DllImport("blpdapisup.dll")]
        private static extern int blpdapisup_getDefaultBbcommPort();
        [DllImport("blpdapisup.dll")]
        private static extern int blpdapisup_startBbcomm(int timeoutSeconds);
        [DllImport("blpdapisup_64.dll", EntryPoint="blpdapisup_getDefaultBbcommPort")]
        private static extern int blpdapisup_getDefaultBbcommPort64();
        [DllImport("blpdapisup_64.dll", EntryPoint="blpdapisup_startBbcomm")]
        private static extern int blpdapisup_startBbcomm64(int timeoutSeconds);

        private static int getDefaultBbcommPort()
        {
            // An 8-byte IntPtr means a 64-bit process, which needs the 64-bit library; the
            // EntryPoint settings bind both libraries to the same function names.
            if (IntPtr.Size == 8) {
                return blpdapisup_getDefaultBbcommPort64();
            }
            else {
                return blpdapisup_getDefaultBbcommPort();
            }
        }

        private static int startBbcomm(int timeoutSeconds)
        {
            if (IntPtr.Size == 8) {
                return blpdapisup_startBbcomm64(timeoutSeconds);
            }
            else {
                return blpdapisup_startBbcomm(timeoutSeconds);
            }
        }
        private static Logger s_logger =
            Logger.getLogger("bravelor.DapiSupAdapter");
    }
}
