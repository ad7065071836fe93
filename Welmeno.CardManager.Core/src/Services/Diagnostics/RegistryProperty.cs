namespace Welmeno.CardManager.Services.Diagnostics
{
    /// <summary>
    /// Popisuje vlastnost v registru zařízení.
    /// </summary>
    public class RegistryProperty
    {
        /// <summary>
        /// Získá nebo nastaví typ vlastnosti.
        /// </summary>
        public SetupApi.SetupDiGetDeviceRegistryPropertyEnum Type { get; set; }

        /// <summary>
        /// Získá nebo nastaví název vlastnosti.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Získá nebo nastaví hodnoty vlastnosti.
        /// </summary>
        public string[] Values { get; set; }
    }

    /// <summary>
    /// Třída zařízení.
    /// </summary>
    public class DeviceClass
    {
        /// <summary>
        /// Získá nebo nastaví ID.
        /// </summary>
        public Guid ClassId { get; set; }

        /// <summary>
        /// Získá nebo nastaví popis.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Získá nebo nastaví zařízení ve třídě.
        /// </summary>
        public List<Device> Devices { get; set; } = new List<Device>();
    }

    /// <summary>
    /// Popisuje zařízení.
    /// </summary>
    public class Device
    {
        /// <summary>
        /// Získá nebo nastaví název zařízení.
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// Získá nebo nastaví ID zařízení.
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// Získá nebo nastaví ID třídy zařízení.
        /// </summary>
        public string ClassId { get; set; }

        /// <summary>
        /// Získá nebo nastaví jméno providera.
        /// </summary>
        public string ProviderName { get; set; }

        /// <summary>
        /// Získá nebo nastaví verzi ovladače.
        /// </summary>
        public string DriverVersion { get; set; }

        /// <summary>
        /// Získá nebo nastaví datum ovladače.
        /// </summary>
        public string DriverDate { get; set; }

        /// <summary>
        /// Získá nebo nastaví odkaz na ovladač.
        /// </summary>
        public string DriverReference { get; set; }

        /// <summary>
        /// Získá nebo nastaví strukturovaný informační soubor.
        /// </summary>
        public string InfFile { get; set; }

        /// <summary>
        /// Získá nebo nastaví službu zařízení.
        /// </summary>
        public string Service { get; set; }

        /// <summary>
        /// Získá nebo nastaví cestu k ovladači.
        /// </summary>
        public string DriverFile { get; set; }
    }
}
