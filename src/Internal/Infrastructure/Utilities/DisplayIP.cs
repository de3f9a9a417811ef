/*
 * Finds the IPv4 address of the client that is displaying the current Windows session, using the
 * WFAPI and Terminal Services (WTS) session-information calls. GetDisplayIP first reads the WTS
 * client protocol type and returns null for a console session. Otherwise it asks WFAPI for the
 * client address and falls back to the WTS client address. Each query marshals a native buffer
 * into a struct, keeps only address family 2 (IPv4) and frees the buffer with the matching free
 * function. Failures and exceptions are logged and become null rather than being thrown.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using Talrotrolp.Bravelor.Internal.Logging;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Utilities
{
    // This class attempts to detect the 'display IP' used in session identities
    // for permissioning purposes, by querying the Citrix (WFAPI) and Terminal
    // Services (WTSAPI) session information of the current session.

    // ReSharper disable InconsistentNaming

    internal class DisplayIP
    {
        private static readonly Logging.Logger Logger = LoggerCreator.CreateUnscoped(nameof(DisplayIP));

        //
        // Public interface
        //
        public enum IpAddressType
        {
            /// <summary>
            /// GetDisplayIP(IpAddressType) handles only the last two values; ADDR_UNKNOWN and
            /// ADDR_LOCAL reach its default branch, which logs a warning and returns null.
            /// </summary>
            ADDR_UNKNOWN,
            ADDR_LOCAL,
            ADDR_WTS_QUERYSESSIONINFORMATION,   // R+ only
            ADDR_WF_QUERYSESSIONINFORMATION     // Citrix only
        }


        //
        // WTSAPI (Terminal Services, used with R+)
        //

        // IntPtr.Zero is the local server - in R+ we're always running on the local server
        // so unless this changes this will always be WTS_CURRENT_SERVER_HANDLE
        private static readonly IntPtr WTS_CURRENT_SERVER_HANDLE = IntPtr.Zero;
        /// <summary>
        /// Passed as the session id to mean the caller's own session; it has all bits set, the same
        /// bits as WF_CURRENT_SESSION's -1 as an int.
        /// </summary>
        private const uint WTS_CURRENT_SESSION = 0xFFFFFFFF;

        /// <summary>
        /// Protocol type values read back from WTSClientProtocolType; only console is compared
        /// against here.
        /// </summary>
        private const short WTS_PROTOCOL_TYPE_CONSOLE = 0;
        private const short WTS_PROTOCOL_TYPE_RDP = 2;

        /// <summary>
        /// PtrToStructure fills bAddress with exactly 20 bytes because of SizeConst, so the copy of
        /// bytes 2..5 below never runs past the array.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WTS_CLIENT_ADDRESS
        {
            public int iAddressFamily;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] bAddress;
        }


        //
        // WFAPI (Citrix, used with R3)
        //

        // IntPtr.Zero is the local server - in R3 we're always running on the local server
        // so unless this changes this will always be WTS_CURRENT_SERVER_HANDLE
        private static IntPtr WF_CURRENT_SERVER = IntPtr.Zero;
        /// <summary>
        /// The same all-ones session id as WTS_CURRENT_SESSION, typed as int to match the
        /// WFQuerySessionInformation delegate.
        /// </summary>
        private const int WF_CURRENT_SESSION = -1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WF_CLIENT_ADDRESS
        {
            public int AddressFamily;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] Address;
        }
        /// <summary>
        /// This field must stay declared above the two delegate fields: static initialisers run in
        /// textual order, and if it were declared after them they would read false and always bind
        /// the 64-bit exports.
        /// </summary>
        private static readonly bool is32Bit = IntPtr.Size == 4;
        private static readonly WFQuerySessionInformation wfQuerySessionInformation = InitializeWFQuerySessionInformation();
        private static readonly WFFreeMemory wfFreeMemory = InitializeWFFreeMemory();

        /// <summary>
        /// The 32-bit and 64-bit exports share this signature, so GetCitrixAddress calls one
        /// delegate without branching on bitness.
        /// </summary>
        private delegate bool WFQuerySessionInformation(
            IntPtr hServer,
            int iSessionId,
            NativeMethods.WfInfoClass Info,
            out IntPtr ppBuffer,
            out int pBytesReturned);

        private delegate void WFFreeMemory(IntPtr pMemory);

        private static WFQuerySessionInformation InitializeWFQuerySessionInformation()
        {
            return is32Bit ? new WFQuerySessionInformation(NativeMethods.WFQuerySessionInformation32) : new WFQuerySessionInformation(NativeMethods.WFQuerySessionInformation64);
        }
        private static WFFreeMemory InitializeWFFreeMemory()
        {
            return is32Bit ? new WFFreeMemory(NativeMethods.WFFreeMemory32) : new WFFreeMemory(NativeMethods.WFFreeMemory64);
        }

        /// <summary>
        /// Returns the WFAPI client address as IPv4, or null when the call fails, throws or reports
        /// another family. Example: family 2 with Address bytes 0,0,10,0,0,5,... copies 10,0,0,5
        /// and gives 10.0.0.5.
        /// </summary>
        private static IPAddress GetCitrixAddress()
        {
            // Four bytes make new IPAddress build an IPv4 address; the array is only used once
            // bGoodAddress is set.
            byte[] bAddr = new byte[4]; // optimistic initialization
            bool bGoodAddress = false;

            try
            {
                IntPtr Buffer = IntPtr.Zero;
                int iReturned = 0;
                // The buffer is allocated by the native call and is freed only on this success
                // branch.
                if (wfQuerySessionInformation(WF_CURRENT_SERVER,
                    WF_CURRENT_SESSION,
                    NativeMethods.WfInfoClass.WFClientAddress,
                    out Buffer,
                    out iReturned))
                {
                    try
                    {
                        var clientAddress = (WF_CLIENT_ADDRESS)Marshal.PtrToStructure(Buffer, typeof(WF_CLIENT_ADDRESS));

                        if (clientAddress.AddressFamily == 2)      //IPv4
                        {
                            Array.Copy(clientAddress.Address, 2, bAddr, 0, 4);  //copy 4 bytes starting from byte 2 (skip the padding byte)
                            bGoodAddress = true;
                        }
                        else
                        {
                            Logger.Verbose("WFAPI detected a non-IPv4 address.");
                        }
                    }
                    finally
                    {
                        // Runs even if PtrToStructure throws. The free function is bound by the
                        // same pointer-size test as the query, so the two always match.
                        wfFreeMemory(Buffer);
                    }
                }
                else
                {
                    Logger.Warning("WFAPI call failed.");
                }
            }
            // propagate ThreadAbortException
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown; the result then depends only on whether
                // bGoodAddress was already set.
                Logger.Info("Failed to get Citrix IP", e);
            }

            if (bGoodAddress)
            {
                var ip = new IPAddress(bAddr);
                Logger.Info("WFAPI detected display IP address {0}", ip);
                return ip;
            }
            return null;
        }

        /// <summary>
        /// Reads the session's protocol type as a 16-bit value. It returns -1 when the query fails
        /// or throws, and because -1 is not the console value 0, GetDisplayIP then goes on to query
        /// addresses.
        /// </summary>
        private static short GetRDPProtocolType()
        {
            short PType = -1;

            try
            {
                IntPtr Buffer;
                uint iReturned;
                if (NativeMethods.WTSQuerySessionInformation(
                    WTS_CURRENT_SERVER_HANDLE,
                    WTS_CURRENT_SESSION,
                    NativeMethods.WtsInfoClass.WTSClientProtocolType,
                    out Buffer,
                    out iReturned))
                {
                    try
                    {
                        // Only the first two bytes of the returned buffer are read.
                        PType = Marshal.ReadInt16(Buffer);

                    }
                    finally
                    {
                        NativeMethods.WTSFreeMemory(Buffer);
                    }
                }
                else
                {
                    Logger.Warning("WTSQuerySessionInformation failed for WTSClientProtocolType");
                }
            }
            // propagate ThreadAbortException
            catch (Exception e)
            {
                Logger.Info("Call to WTSQuerySessionInformation failed", e);
            }
            return PType;
        }

        /// <summary>
        /// Follows the same steps as GetCitrixAddress, but uses WTSQuerySessionInformation,
        /// WTS_CLIENT_ADDRESS and WTSFreeMemory.
        /// </summary>
        private static IPAddress GetRDPAddress()
        {
            byte[] bAddr = new byte[4]; // optimistic initialization
            bool bGoodAddress = false;

            try
            {
                IntPtr Buffer;
                uint iReturned;
                if (NativeMethods.WTSQuerySessionInformation(
                    WTS_CURRENT_SERVER_HANDLE,
                    WTS_CURRENT_SESSION,
                    NativeMethods.WtsInfoClass.WTSClientAddress,
                    out Buffer,
                    out iReturned))
                {
                    try
                    {
                        var clientAddress = (WTS_CLIENT_ADDRESS)Marshal.PtrToStructure(Buffer, typeof(WTS_CLIENT_ADDRESS));

                        if (clientAddress.iAddressFamily == 2)      //IPv4
                        {
                            Array.Copy(clientAddress.bAddress, 2, bAddr, 0, 4);  //copy 4 bytes starting from byte 2 (skip the padding byte)
                            bGoodAddress = true;
                        }
                        else
                        {
                            Logger.Verbose("WTS API detected a non-IPv4 address");
                        }
                    }
                    finally
                    {
                        // Frees the WTS buffer even when marshalling throws; a WTS buffer must go
                        // to WTSFreeMemory, not to the WFAPI free function.
                        NativeMethods.WTSFreeMemory(Buffer);
                    }
                }
                else
                {
                    Logger.Warning("WTSQuerySessionInformation failed for WTSClientAddress");
                }
            }
            // propagate ThreadAbortException
            catch (Exception e)
            {
                Logger.Info("Call to WTSQuerySessionInformation failed", e);
            }
            if (bGoodAddress)
            {
                var ip = new IPAddress(bAddr);
                Logger.Info("WTS API detected display IP address {0}", ip);
                return ip;
            }
            return null;
        }
        /// <summary>
        /// Returns null for a console session, and also when neither API reports an IPv4 client
        /// address.
        /// </summary>
        public static IPAddress GetDisplayIP()
        {
            // A console session returns null at once, before Citrix or the WTS client address is
            // queried.
            if (GetRDPProtocolType() == WTS_PROTOCOL_TYPE_CONSOLE)
            {
                Logger.Verbose("WTS API did not detect a remote display.");
                return null;
            }

            // WFAPI is asked first, and the WTS address is queried only when it returns null, so
            // when both report IPv4 the WFAPI address wins.
            IPAddress addressCheck = GetCitrixAddress();
            if (addressCheck != null)
            {
                Logger.Verbose("Detected remote display using WFAPI.");
            }
            else
            {
                addressCheck = GetRDPAddress();
                if (addressCheck != null)
                {
                    Logger.Verbose("Detected remote display using WTSAPI.");
                }
            }
            if (addressCheck != null)
            {
                Logger.Info("Detected remote display at '{0}'", addressCheck);
            }
            else
            {
                Logger.Verbose("Neither WFAPI nor WTS API detected a remote display");
            }
            return addressCheck;
        }
       
        /// <summary>
        /// Queries only the API chosen by type, with no fallback to the other one.
        /// </summary>
        public static IPAddress GetDisplayIP(IpAddressType type)
        {
            switch (type)
            {
                case IpAddressType.ADDR_WTS_QUERYSESSIONINFORMATION:
                    // Returns GetRDPAddress's result directly, so a null from that call is not
                    // logged here.
                    if (GetRDPProtocolType() != WTS_PROTOCOL_TYPE_CONSOLE)
                    {
                        return GetRDPAddress();
                    }
                    Logger.Verbose("WTS API did not detect a remote display.");
                    break;

                case IpAddressType.ADDR_WF_QUERYSESSIONINFORMATION:
                    // Unlike the WTS branch and the parameterless overload, this branch does not
                    // check for a console session first.
                    return GetCitrixAddress();

                default:
                    Logger.Warning("GetDisplayIP for invalid type {0}", type);
                    break;
            }
            return null;
        }
    }
}
