namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Služba pro uživatelské předvolby.
    /// </summary>
    public interface IUserPreferencesService
    {
        /// <summary>
        /// Načte uložené předvolby, nebo výchozí.
        /// </summary>
        UserPreferences GetPreferences();

        /// <summary>
        /// Uloží předvolby a použije jejich nastavení logování.
        /// </summary>
        void SavePreferences(UserPreferences preferences);

        /// <summary>
        /// Použije nastavení logování z předvoleb.
        /// </summary>
        void ApplyNewLogLevelSettings(UserPreferences preferences);
    }
}
