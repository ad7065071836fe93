/*
 * P/Invoke declarations and structs for listing the devices of a setup class and reading their
 * properties. A caller gets a device information set from SetupDiGetClassDevs and walks it with
 * SetupDiEnumDeviceInfo, using indexes from 0 upward until the call returns false. It reads
 * registry and device properties for each SP_DEVINFO_DATA and passes that device's DevInst to
 * CM_Get_Device_ID for the instance path. Finally it releases the set with
 * SetupDiDestroyDeviceInfoList.
 */
using System;
using System.Runtime.InteropServices;

namespace Welmeno.CardManager.Services.Diagnostics
{
    /// <summary>
    /// Declarations of the Windows SetupAPI (setupapi.dll, cfgmgr32.dll) used to list devices.
    /// </summary>
    public static class SetupApi
    {
        /// <summary>
        /// Device setup classes.
        /// </summary>
        public static class GUID_DEVCLASS
        {
            /// <summary>
            /// Setup class of smart card readers, passed as classGuid to SetupDiGetClassDevs.
            /// </summary>
            public static readonly Guid GUID_DEVCLASS_SMARTCARDREADER = new Guid("50dd5230-ba8a-11d1-bf5d-0000f805f530");
        }

        /// <summary>
        /// SP_DEVINFO_DATA: one device of a device information set.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SP_DEVINFO_DATA
        {
            /// <summary>
            /// Must hold Marshal.SizeOf&lt;SP_DEVINFO_DATA&gt;() before the first
            /// SetupDiEnumDeviceInfo call: 28 bytes in a 32-bit process and 32 in a 64-bit one,
            /// because Reserved is pointer-sized and aligned.
            /// </summary>
            public int cbSize;
            public Guid ClassGuid;
            /// <summary>
            /// Device instance handle, the dnDevInst argument of CM_Get_Device_ID.
            /// </summary>
            public int DevInst;
            public IntPtr Reserved;
        }

        /// <summary>
        /// DEVPROPKEY: identifies a device property.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DEVPROPKEY
        {
            public Guid fmtid;
            public uint pid;
        }

        /// <summary>
        /// ULARGE_INTEGER: a 64-bit value read as two 32-bit halves.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct ULARGE_INTEGER
        {
            [FieldOffset(0)]
            public ulong QuadPart;

            /// <summary>
            /// Overlaps the low four bytes of QuadPart on little-endian Windows, e.g. QuadPart
            /// 0x0000000200000001 reads as LowPart 1 and HighPart 2.
            /// </summary>
            [FieldOffset(0)]
            public uint LowPart;

            [FieldOffset(4)]
            public uint HighPart;
        }

        /// <summary>
        /// Properties read by SetupDiGetDeviceRegistryProperty (SPDRP_*).
        /// </summary>
        public enum SetupDiGetDeviceRegistryPropertyEnum : uint
        {
            SPDRP_DEVICEDESC = 0x00000000,
            SPDRP_HARDWAREID = 0x00000001,
            SPDRP_SERVICE = 0x00000004,
            SPDRP_CLASSGUID = 0x00000008,
            SPDRP_DRIVER = 0x00000009,
            SPDRP_BUSTYPEGUID = 0x00000013
        }

        /// <summary>
        /// The SetupAPI and configuration manager calls.
        /// </summary>
        public static class SetupApiNative
        {
            /// <summary>
            /// Returns INVALID_HANDLE_VALUE (-1) rather than zero on failure, so the result must be
            /// checked against that before use.
            /// </summary>
            [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, string enumerator, IntPtr hwndParent, uint flags);

            [DllImport("setupapi.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool SetupDiEnumDeviceInfo(IntPtr deviceInfoSet, int memberIndex, ref SP_DEVINFO_DATA deviceInfoData);

            [DllImport("setupapi.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

            /// <summary>
            /// Can be called with a null buffer and size 0 to learn requiredSize, then again with a
            /// buffer of that size.
            /// </summary>
            [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool SetupDiGetDeviceRegistryProperty(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, uint property, out uint propertyRegDataType, byte[] propertyBuffer, uint propertyBufferSize, out uint requiredSize);

            [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool SetupDiGetDeviceProperty(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, ref DEVPROPKEY propertyKey, out uint propertyType, IntPtr propertyBuffer, int propertyBufferSize, out int requiredSize, int flags);

            /// <summary>
            /// Overload for GUID-typed properties: the value lands directly in a Guid, with
            /// propertyBufferSize 16.
            /// </summary>
            [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool SetupDiGetDeviceProperty(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, ref DEVPROPKEY propertyKey, out uint propertyType, out Guid propertyBuffer, int propertyBufferSize, out int requiredSize, int flags);

            [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool SetupDiGetClassDescription(ref Guid classGuid, IntPtr classDescription, int classDescriptionSize, out int requiredSize);

            /// <summary>
            /// Returns a CONFIGRET (0 on success) instead of setting the last error; bufferLen
            /// counts characters, not bytes.
            /// </summary>
            [DllImport("cfgmgr32.dll", CharSet = CharSet.Unicode, EntryPoint = "CM_Get_Device_IDW")]
            public static extern uint CM_Get_Device_ID(uint dnDevInst, IntPtr buffer, int bufferLen, int ulFlags);

            /// <summary>
            /// The high 16 bits of the value.
            /// </summary>
            public static ushort HIWORD(uint value) => (ushort)(value >> 16);

            /// <summary>
            /// The low 16 bits of the value.
            /// </summary>
            public static ushort LOWORD(uint value) => (ushort)(value & 0xFFFF);
        }
    }
}
