namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Localized texts by resource key; the overloads with arguments format the text with them.
    /// </summary>
    public interface ILocalizationService
    {
        string Get(string key);

        string GetLocalizedText(string key);

        string GetLocalizedText(string key, object arg0);

        string GetLocalizedText(string key, object arg0, object arg1);

        string GetLocalizedText(string key, object arg0, object arg1, object arg2);

        string GetLocalizedText(string key, params object[] args);
    }
}
