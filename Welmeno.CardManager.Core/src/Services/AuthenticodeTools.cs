using System;
using System.Runtime.InteropServices;

namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Checks Authenticode signatures of files through WinVerifyTrust.
    /// </summary>
    internal static class AuthenticodeTools
    {
        /// <summary>
        /// Wins the verify trust.
        /// </summary>
        /// <param name="hWnd">The h WND.</param>
        /// <param name="pgActionID">The pg action ID.</param>
        /// <param name="pWinTrustData">The p win trust data.</param>
        /// <returns></returns>
        [DllImport("Wintrust.dll", PreserveSig = true, SetLastError = false)]
        private static extern uint WinVerifyTrust(IntPtr hWnd, IntPtr pgActionID, IntPtr pWinTrustData);

        /// <summary>
        /// Verifies the signature of the specified file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>The verification result code; zero if the file is signed by a trusted party</returns>
        private static uint WinVerifyTrust(string fileName)
        {
            // The action ID is passed by pointer, so it is marshaled into an unmanaged buffer
            // below.
            Guid wintrust_action_generic_verify_v2 = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");
            uint result;

            // fileInfo is disposed only after WinVerifyTrust returns, so any subject buffer it
            // owns stays valid for the call.
            using (WintrustFileInfo fileInfo = new WintrustFileInfo(fileName, Guid.Empty))
            {
                // Buffers are sized to the marshaled Guid and WintrustData. They are freed when
                // the using blocks end, also if the call throws.
                using (UnmanagedPointer guidPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid))), AllocMethod.HGlobal))
                using (UnmanagedPointer wvtDataPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WintrustData))), AllocMethod.HGlobal))
                {
                    WintrustData data = new WintrustData(fileInfo);
                    // copy the memory blocks over, just before making the call
                    IntPtr _guidPtr = guidPtr;
                    IntPtr _wvtDataPtr = wvtDataPtr;
                    Marshal.StructureToPtr(wintrust_action_generic_verify_v2, _guidPtr, true);
                    // Marshaled just before the call so the unmanaged copy reflects the final
                    // field values.
                    Marshal.StructureToPtr(data, _wvtDataPtr, true);

                    // call the function
                    result = WinVerifyTrust(IntPtr.Zero, _guidPtr, _wvtDataPtr);

                    // No cleanup required, Owned unmanaged memory wrappers are auto-destructing
                }
            }

            return result;
        }

        /// <summary>
        /// Determines whether the specified file is signed by a trusted party.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>True if the file is signed by a trusted party, otherwise false</returns>
        public static bool IsTrusted(string fileName)
        {
            // Any nonzero result, whatever its cause, counts as untrusted.
            return WinVerifyTrust(fileName) == 0;
        }
    }
}
