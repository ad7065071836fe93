using System;
using System.Runtime.InteropServices;

namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// WINTRUST_DATA for WinVerifyTrust: verifies one file, without UI and without revocation checks.
    /// The file information is copied to unmanaged memory, which the finalizer frees.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal sealed class WintrustData
    {
        private const uint WTD_UI_NONE = 2;
        private const uint WTD_REVOKE_NONE = 0;
        private const uint WTD_CHOICE_FILE = 1;
        private const uint WTD_STATEACTION_IGNORE = 0;

        public uint cbStruct;
        public IntPtr pPolicyCallbackData;
        public IntPtr pSIPClientData;
        public uint dwUIChoice;
        public uint fdwRevocationChecks;
        public uint dwUnionChoice;
        public IntPtr pFile;
        public uint dwStateAction;
        public IntPtr hWVTStateData;
        public IntPtr pwszURLReference;
        public uint dwProvFlags;
        public uint dwUIContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="WintrustData" /> class.
        /// </summary>
        /// <param name="fileInfo">The file to verify.</param>
        public WintrustData(WintrustFileInfo fileInfo)
        {
            cbStruct = (uint)Marshal.SizeOf(typeof(WintrustData));
            dwUIChoice = WTD_UI_NONE;
            fdwRevocationChecks = WTD_REVOKE_NONE;
            dwUnionChoice = WTD_CHOICE_FILE;
            dwStateAction = WTD_STATEACTION_IGNORE;
            pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WintrustFileInfo)));
            Marshal.StructureToPtr(fileInfo, pFile, false);
        }

        ~WintrustData()
        {
            if (pFile != IntPtr.Zero)
            {
                Marshal.DestroyStructure(pFile, typeof(WintrustFileInfo));
                Marshal.FreeHGlobal(pFile);
                pFile = IntPtr.Zero;
            }
        }
    }
}
