namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Překlad OID na čitelný název.
    /// </summary>
    public interface IOidTranslatorService
    {
        /// <summary>
        /// Vrátí čitelný název OID, nebo OID samotné, pokud název nezná.
        /// </summary>
        string ToFriendlyName(string oid);
    }
}
