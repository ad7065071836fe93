namespace Welmeno.CardManager.Services.Diagnostics
{
    /// <summary>
    /// Úloha diagnostiky registrace karet.
    /// </summary>
    [Aspects.LoggingAspect]
    public class CardsRegisteredDiagnosticsTask : IDiagnosticsTask
    {
        /// <summary>
        /// Služba poskytující informace o registraci karet.
        /// </summary>
        private readonly IRegCardsInfoService regCardsInfoService;

        /// <summary>
        /// Inicializuje novou instanci.
        /// </summary>
        /// <param name="regCardsInfoService">Služba poskytující informace o registraci karet.</param>
        /// <exception cref="ArgumentNullException">Instance <paramref name="regCardsInfoService" /> nemůže být prázdná.</exception>
        public CardsRegisteredDiagnosticsTask(IRegCardsInfoService regCardsInfoService)
        {
            Guard.ThrowIfNull(regCardsInfoService, nameof(regCardsInfoService));

            this.regCardsInfoService = regCardsInfoService;
            this.Logger = NullLogger.Instance;
        }

        /// <inheritdoc />
        public ILogger Logger { get; set; }

        /// <inheritdoc />
        public IEnumerable<DiagnosticsInfo> GetDiagnostics(CancellationToken cancellationToken)
        {
            var ret = new List<DiagnosticsInfo>();

            var cardTexts = this.regCardsInfoService.GetCardText(false);
            // A null or empty result gives an empty list rather than null, so callers can
            // enumerate without checks.
            if (cardTexts == null || !cardTexts.Any())
            {
                return ret;
            }

            // One entry per card text, each holding a single "Card" item. When there are info
            // lines, the value starts with a newline so they render below the label. For example,
            // lines "A" and "B" give newline, "A", newline, "B", and no lines give an empty
            // string. RegCardInfos must not be null, or Any() throws ArgumentNullException.
            ret.AddRange(cardTexts.Select(c => new DiagnosticsInfo { Type = DiagnosticsType.CardsRegistered, Items = new List<DiagnosticsItem> { new DiagnosticsItem { Name = "Card", Value = (c.RegCardInfos.Any() ? Environment.NewLine : string.Empty) + string.Join(Environment.NewLine, c.RegCardInfos) } } }));
            return ret;
        }
    }

    /// <summary>
    /// Informace o souboru registrovaném v registru.
    /// </summary>
    public class RegFileAttr
    {
        /// <summary>
        /// Název
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Popisný název
        /// </summary>
        public string FriendlyName { get; set; }

        /// <summary>
        /// Umístění
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// Indikuje, zda soubor existuje
        /// </summary>
        public bool FileExist { get; set; }

        /// <summary>
        /// Verze
        /// </summary>
        public string FileVersion { get; set; }

        /// <summary>
        /// Podpis
        /// </summary>
        public string FileSignatureState { get; set; }
    }

    /// <summary>
    /// Informace o kartě v registru.
    /// </summary>
    public class RegCardInfo
    {
        /// <summary>
        /// Název karty
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Informace o souboru s ovladačem karty
        /// </summary>
        public RegFileAttr Driver { get; set; }

        /// <summary>
        /// Atribut ATR
        /// </summary>
        public string Atr { get; set; }

        /// <summary>
        /// Atribut Maskovaný ATR
        /// </summary>
        public string AtrMask { get; set; }

        /// <summary>
        /// Poskytovatel kryptografického prostředí modulu karty
        /// </summary>
        public string CryptoProvider { get; set; }

        /// <summary>
        /// Poskytovatel prostředí pro storage klíčů
        /// </summary>
        public string ScKeyStorageProvider { get; set; }
    }

    /// <summary>
    /// Popis všech karet v registru.
    /// </summary>
    public class RegCardText
    {
        /// <summary>
        /// Seznam textů pro jednotlivá karty.
        /// </summary>
        public List<string> RegCardInfos { get; set; }
    }

    /// <summary>
    /// Informace o souboru (lomítka a čárky)
    /// </summary>
    public class RegFileInfo
    {
        /// <summary>
        /// Cesty
        /// </summary>
        public string FilePaths { get; set; }

        /// <summary>
        /// Verze
        /// </summary>
        public string FileVersions { get; set; }

        /// <summary>
        /// Stavy podpisu
        /// </summary>
        public string FileSignatureStates { get; set; }
    }

    /// <summary>
    /// Popis souboru (lomítka a čárky)
    /// </summary>
    public class RegFileText
    {
        /// <summary>
        /// Cesty
        /// </summary>
        public string FilePaths { get; set; }

        /// <summary>
        /// Verze
        /// </summary>
        public string FileVersions { get; set; }

        /// <summary>
        /// Stav podpisu
        /// </summary>
        public string FileSignatureStates { get; set; }
    }

    /// <summary>
    /// Informace o PKCS#11 modulech v registru.
    /// </summary>
    public class RegPkcsInfo
    {
        /// <summary>
        /// Informace o modulu č.1
        /// </summary>
        public RegFileAttr Module1 { get; set; }

        /// <summary>
        /// Informace o modulu č.2
        /// </summary>
        public RegFileAttr Module2 { get; set; }
    }
}
