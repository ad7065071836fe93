namespace Welmeno.CardManager.Services.Issues
{
    /// <summary>
    /// Informace pro řešení problému.
    /// </summary>
    public class IssueResolveInfo
    {
        /// <summary>
        /// Získá nebo nastaví prioritu.
        /// </summary>
        public IssueResolvePriority Priority { get; set; }

        /// <summary>
        /// Získá nebo nastaví typ.
        /// </summary>
        public IssueResolveType Type { get; set; }

        /// <summary>
        /// Získá nebo nastaví zprávu.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Získá nebo nastaví hodnotu určující, jestli se zobrazuje jen v pohledu s rozšířenými informacemi.
        /// </summary>
        public bool ExtendedViewVisibleOnly { get; set; }
    }
}
