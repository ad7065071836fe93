using System.Runtime.InteropServices;
using Welmeno.CardManager.Infrastructure;

namespace Welmeno.CardManager.Services.Diagnostics
{
    /// <summary>
    /// Služba pro práci s třídami zařízení.
    /// </summary>
    [Aspects.LoggingAspect]
    public class DeviceClassService : IDeviceClassService
    {
        /// <summary>
        /// Služba pro práci s registry.
        /// </summary>
        private readonly IRegistryService registryService;

        /// <summary>
        /// Název HIVE v registru (místní počítač).
        /// </summary>
        private const string HiveMachineName = "LocalMachine";

        /// <summary>
        /// Název HIVE v registru (uživatel).
        /// </summary>
        private const string HiveUserName = "CurrentUser";

        /// <summary>
        /// Inicializuje novou instanci.
        /// </summary>
        /// <param name="registryService">Služba pro práci s registry.</param>
        /// <exception cref="ArgumentNullException">Instance <paramref name="registryService" /> nemůže být prázdná.</exception>
        public DeviceClassService(IRegistryService registryService)
        {
            Guard.ThrowIfNull(registryService, nameof(registryService));

            this.registryService = registryService;
            this.Logger = NullLogger.Instance;
        }

        /// <inheritdoc />
        public ILogger Logger { get; set; }

        /// <inheritdoc />
        public List<Device> GetSmartCardsConnected()
            => this.Load(SetupApi.GUID_DEVCLASS.GUID_DEVCLASS_SMARTCARDREADER, true);

        /// <summary>
        /// Načte informace o připojených zařízeních.
        /// </summary>
        /// <param name="classId">ID třídy zařízení.</param>
        /// <param name="present">Příznak, že se mají hledat jen aktuálně připojená.</param>
        /// <returns>Seznam zařízení.</returns>
        private List<Device> Load(Guid classId, bool present)
        {
            var ret = new List<Device>();

            // The two flag values differ only in bit 0x2, which is set when only currently present
            // devices are wanted.
            uint flags = present ? 0x12u : 0x10u;

            var hDevInfo = SetupApi.SetupApiNative.SetupDiGetClassDevs(ref classId, null, IntPtr.Zero, flags);
            // The same size allocates the instance ID buffer and is passed to CM_Get_Device_ID, so
            // the two must change together.
            int bufferSize = 256;
            var instanceId = PointerUtil.CreatePointer(bufferSize);
            try
            {
                var deviceData = new SetupApi.SP_DEVINFO_DATA();
                // cbSize must hold the structure size before enumeration, or SetupDiEnumDeviceInfo
                // rejects the structure.
                deviceData.cbSize = PointerUtil.GetSize<SetupApi.SP_DEVINFO_DATA>();

                int memberIndex = 0;
                // Enumeration ends at the first index for which the call returns false. The index
                // is advanced first, so a skipped device still moves the loop on.
                while (SetupApi.SetupApiNative.SetupDiEnumDeviceInfo(hDevInfo, memberIndex, ref deviceData))
                {
                    memberIndex++;
                    uint result = SetupApi.SetupApiNative.CM_Get_Device_ID((uint)deviceData.DevInst, instanceId, bufferSize, 0);
                    // A device whose instance ID cannot be read is left out of the result
                    // entirely.
                    if (result == 0)
                    {
                        var item = new Device();
                        item.DeviceName = this.GetString(this.GetRegistryPropertyValues(hDevInfo, ref deviceData, SetupApi.SetupDiGetDeviceRegistryPropertyEnum.SPDRP_DEVICEDESC));
                        item.DeviceId = this.GetString(this.GetRegistryPropertyValues(hDevInfo, ref deviceData, SetupApi.SetupDiGetDeviceRegistryPropertyEnum.SPDRP_HARDWAREID));
                        item.ClassId = this.GetString(this.GetRegistryPropertyValues(hDevInfo, ref deviceData, SetupApi.SetupDiGetDeviceRegistryPropertyEnum.SPDRP_CLASSGUID));
                        item.DriverReference = this.GetString(this.GetRegistryPropertyValues(hDevInfo, ref deviceData, SetupApi.SetupDiGetDeviceRegistryPropertyEnum.SPDRP_DRIVER));
                        item.Service = this.GetString(this.GetRegistryPropertyValues(hDevInfo, ref deviceData, SetupApi.SetupDiGetDeviceRegistryPropertyEnum.SPDRP_SERVICE));

                        // When the driver's class key exists, its values overwrite the description
                        // and hardware ID already read from SetupAPI.
                        string keyDevice = @"SYSTEM\ControlSet001\Control\Class\" + item.DriverReference;
                        if (this.registryService.ExistKey(HiveMachineName, keyDevice))
                        {
                            item.DeviceName = this.registryService.GetValue(HiveMachineName, keyDevice, "DriverDesc");
                            item.DeviceId = this.registryService.GetValue(HiveMachineName, keyDevice, "MatchingDeviceId");
                            item.ProviderName = this.registryService.GetValue(HiveMachineName, keyDevice, "ProviderName");
                            item.DriverVersion = this.registryService.GetValue(HiveMachineName, keyDevice, "DriverVersion");
                            item.InfFile = this.registryService.GetValue(HiveMachineName, keyDevice, "InfPath");
                            item.DriverDate = this.registryService.GetValue(HiveMachineName, keyDevice, "DriverDate");
                        }

                        // The service key only supplies the driver image path. Without it,
                        // DriverFile stays unset.
                        string keyService = @"SYSTEM\CurrentControlSet\Services\" + item.Service;
                        if (this.registryService.ExistKey(HiveMachineName, keyService))
                        {
                            item.DriverFile = this.registryService.GetValue(HiveMachineName, keyService, "ImagePath");
                        }

                        ret.Add(item);
                    }
                }
            }
            finally
            {
                // The device list is released only for a non-zero handle. The instance ID buffer
                // is freed in every case, including when enumeration throws.
                if (hDevInfo != IntPtr.Zero)
                {
                    SetupApi.SetupApiNative.SetupDiDestroyDeviceInfoList(hDevInfo);
                }
                PointerUtil.DestroyPointer(instanceId);
            }
            return ret;
        }

        /// <summary>
        /// Vrátí hodnotu jako seznam textů oddělených mezerou.
        /// </summary>
        /// <param name="propertyValues">Seznam textů.</param>
        /// <returns>Text.</returns>
        private string GetString(string[] propertyValues)
        {
            // Multi-string values are joined with "; ". For example, ["A", "B"] gives "A; B", and
            // null gives an empty string.
            var ret = propertyValues == null ? string.Empty : string.Join("; ", propertyValues);
            ret = ret ?? string.Empty;

            return ret;
        }

        /// <summary>
        /// Vrátí hodnotu z registru zařízení dle zadaného typu.
        /// </summary>
        /// <param name="hDevInfo">Ukazatel na zařízení.</param>
        /// <param name="deviceData">Informace o zařízení.</param>
        /// <param name="propertyType">Typ hodnoty.</param>
        /// <returns>Seznam hodnot.</returns>
        private string[] GetRegistryPropertyValues(IntPtr hDevInfo, ref SetupApi.SP_DEVINFO_DATA deviceData, SetupApi.SetupDiGetDeviceRegistryPropertyEnum propertyType)
        {
            // A value larger than 256 bytes makes the call return false. The property then comes
            // back as null and ends up as an empty string.
            int bufLen = 256;
            var buffer = new byte[bufLen];
            bool result = SetupApi.SetupApiNative.SetupDiGetDeviceRegistryProperty(hDevInfo, ref deviceData, (uint)propertyType, out _, buffer, (uint)bufLen, out _);

            if (result)
            {
                // The bus type GUID is binary data, so it is converted to text rather than read as
                // a multi-string.
                if (propertyType == SetupApi.SetupDiGetDeviceRegistryPropertyEnum.SPDRP_BUSTYPEGUID)
                {
                    return new[] { PointerUtil.GetGuid(buffer) };
                }

                return PointerUtil.GetStringArray(buffer);
            }

            return null;
        }

        /// <summary>
        /// Vrátí číslo verze ovladače.
        /// </summary>
        /// <param name="driverVersion">Číslo verze ovladače v numerické podobě.</param>
        /// <returns>Číslo verze ovladače jako řetězec.</returns>
        private string GetDriverVersion(ulong driverVersion)
        {
            var ul = new SetupApi.ULARGE_INTEGER();
            ul.QuadPart = driverVersion;

            return $"{SetupApi.SetupApiNative.HIWORD(ul.HighPart)}.{SetupApi.SetupApiNative.LOWORD(ul.HighPart)}.{SetupApi.SetupApiNative.HIWORD(ul.LowPart)}.{SetupApi.SetupApiNative.LOWORD(ul.LowPart)}";
        }

        /// <summary>
        /// Vrátí datum verze ovladače.
        /// </summary>
        /// <param name="driverDate">Datum verze ovladače.</param>
        /// <returns>Datum verze ovladače jako řetězec.</returns>
        private string GetDriverDate(System.Runtime.InteropServices.ComTypes.FILETIME driverDate)
        {
            // The low part is cast to uint so its sign bit does not spill into the high half. The
            // date is read as UTC and formatted with the current culture's short date pattern.
            long fileTime = ((long)driverDate.dwHighDateTime << 32) + (uint)driverDate.dwLowDateTime;
            return DateTime.FromFileTimeUtc(fileTime).ToShortDateString();
        }

        /// <summary>
        /// Vrátí popis třídy zařízení.
        /// </summary>
        /// <param name="classId">ID třídy zařízení.</param>
        /// <returns>Popis třídy zařízení.</returns>
        /// <exception cref="System.ComponentModel.Win32Exception">Selhalo se získání popisu třídy zařízení.</exception>
        private string GetClassDescription(Guid classId)
        {
            // Get the description length
            SetupApi.SetupApiNative.SetupDiGetClassDescription(ref classId, IntPtr.Zero, 0, out var cardDescSize);
            // The first call only asks for the length in characters. Zero means the class has no
            // description.
            if (cardDescSize == 0)
            {
                return null;
            }

            // Get the description
            var cardDescBuffer = Marshal.AllocCoTaskMem(cardDescSize * 2);
            try
            {
                if (!SetupApi.SetupApiNative.SetupDiGetClassDescription(ref classId, cardDescBuffer, cardDescSize, out cardDescSize))
                {
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                }

                // The reported length includes the terminating null, which is dropped here.
                return Marshal.PtrToStringUni(cardDescBuffer, cardDescSize - 1);
            }
            finally
            {
                Marshal.FreeCoTaskMem(cardDescBuffer);
            }
        }

        /// <summary>
        /// Vrátí textovou hodnotu vlastnosti zařízení.
        /// </summary>
        /// <param name="hDevInfo">Ukazatel na zařízení.</param>
        /// <param name="data">Informace o zařízení.</param>
        /// <param name="pk">Klíč.</param>
        /// <returns>Textová hodnota.</returns>
        /// <exception cref="System.ComponentModel.Win32Exception">Selhalo se získání vlastnosti zařízení.</exception>
        private string GetStringProperty(IntPtr hDevInfo, ref SetupApi.SP_DEVINFO_DATA data, SetupApi.DEVPROPKEY pk)
        {
            // This call only obtains the value's size in bytes. Zero means the property is absent.
            SetupApi.SetupApiNative.SetupDiGetDeviceProperty(hDevInfo, ref data, ref pk, out _, IntPtr.Zero, 0, out int len, 0);
            if (len == 0)
            {
                return null;
            }

            var buffer = Marshal.AllocCoTaskMem(len);

            try
            {
                if (!SetupApi.SetupApiNative.SetupDiGetDeviceProperty(hDevInfo, ref data, ref pk, out _, buffer, len, out len, 0))
                {
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                }

                // The byte count is halved to UTF-16 characters and the terminating null dropped.
                // For example, 10 bytes give 4 characters.
                return Marshal.PtrToStringUni(buffer, len / 2 - 1);
            }
            finally
            {
                Marshal.FreeCoTaskMem(buffer);
            }
        }

        /// <summary>
        /// Vrátí hodnotu typu GUID vlastnosti zařízení.
        /// </summary>
        /// <param name="hDevInfo">Ukazatel na zařízení.</param>
        /// <param name="data">Informace o zařízení.</param>
        /// <param name="pk">Klíč.</param>
        /// <returns>Hodnota typu GUID.</returns>
        /// <exception cref="System.ComponentModel.Win32Exception">Selhalo se získání vlastnosti zařízení.</exception>
        private Guid GetGuidProperty(IntPtr hDevInfo, ref SetupApi.SP_DEVINFO_DATA data, SetupApi.DEVPROPKEY pk)
        {
            SetupApi.SetupApiNative.SetupDiGetDeviceProperty(hDevInfo, ref data, ref pk, out _, out Guid value, Marshal.SizeOf(typeof(Guid)), out _, 0);
            return value;
        }
    }
}
