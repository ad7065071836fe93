namespace Welmeno.CardManager.Services.Diagnostics
{
    /// <summary>
    /// Informace pro diagnostiku.
    /// </summary>
    public class DiagnosticsInfo
    {
        /// <summary>
        /// Získá nebo nastaví typ.
        /// </summary>
        public DiagnosticsType Type { get; set; }

        /// <summary>
        /// Získá nebo nastaví položky.
        /// </summary>
        public IEnumerable<DiagnosticsItem> Items { get; set; }
    }

    /// <summary>
    /// Položka pro diagnostiku.
    /// </summary>
    public class DiagnosticsItem
    {
        /// <summary>
        /// Získá nebo nastaví název.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Získá nebo nastaví hodnotu.
        /// </summary>
        public string Value { get; set; }
    }
}
