namespace Welmeno.CardManager.Services.Diagnostics
{
    /// <summary>
    /// Úloha diagnostiky.
    /// </summary>
    public interface IDiagnosticsTask
    {
        /// <summary>
        /// Vrátí zjištěné informace.
        /// </summary>
        IEnumerable<DiagnosticsInfo> GetDiagnostics(CancellationToken cancellationToken);
    }

    /// <summary>
    /// Poskytovatel úloh diagnostiky.
    /// </summary>
    public interface IDiagnosticsTaskProvider
    {
        /// <summary>
        /// Vrátí všechny úlohy.
        /// </summary>
        IEnumerable<IDiagnosticsTask> GetTasks();
    }

    /// <summary>
    /// Služba poskytující informace o kartách a souborech registrovaných v registru.
    /// </summary>
    public interface IRegCardsInfoService
    {
        List<RegCardInfo> GetCardInfo(bool onlySupported);

        List<RegCardText> GetCardText(bool onlySupported);

        RegFileText GetMiniDriverText();

        RegFileText GetPkcs11Text();
    }

    /// <summary>
    /// Služba pro práci s třídami zařízení.
    /// </summary>
    public interface IDeviceClassService
    {
        /// <summary>
        /// Vrátí připojené čtečky čipových karet.
        /// </summary>
        List<Device> GetSmartCardsConnected();
    }

    /// <summary>
    /// Druh diagnostiky; pořadí členů je pořadí oddílů ve zprávě.
    /// </summary>
    public enum DiagnosticsType
    {
        System,
        ApplicationInformation,
        SystemInformation,
        NetInformation,
        Cryptography,
        Reader,
        Card,
        Certificate,
        ReadersConnected,
        ReaderConnected = ReadersConnected,
        DriversRegistered,
        CardsRegistered
    }

    /// <summary>
    /// Bitness of a library file.
    /// </summary>
    public enum BitsEnum
    {
        x86,
        x64
    }

    /// <summary>
    /// eOP library kinds; the member name is part of the file name (see FileTypes).
    /// </summary>
    public enum EopFileTypeEnum
    {
        eop,
        eop2v1
    }

    /// <summary>
    /// ProID library kinds; the member name is part of the file name (see FileTypes).
    /// </summary>
    public enum ProIdFileTypeEnum
    {
        proid,
        proidq,
        proidqs,
        proidng,
        kb,
        kbq
    }

    /// <summary>
    /// PKCS#11 proxy library kinds; the member name is part of the file name (see FileTypes).
    /// </summary>
    public enum ProxyFileTypeEnum
    {
        mo
    }
}
