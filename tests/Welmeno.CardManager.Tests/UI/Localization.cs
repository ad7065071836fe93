using Welmeno.CardManager.Services;

namespace Welmeno.CardManager.Tests.UI;

/// <summary>
/// The texts 008 shows, from its StringResources (the program's LocalizationService also reads a
/// WPF resource dictionary first, which needs WPF at run time).
/// </summary>
internal sealed class Localization : ILocalizationService
{
    public string Get(string key) => GetLocalizedText(key);
    public string GetLocalizedText(string key) => Resources.StringResources.ResourceManager.GetString(key) ?? key;
    public string GetLocalizedText(string key, object arg0) => GetLocalizedText(key, new[] { arg0 });
    public string GetLocalizedText(string key, object arg0, object arg1) => GetLocalizedText(key, new[] { arg0, arg1 });
    public string GetLocalizedText(string key, object arg0, object arg1, object arg2) => GetLocalizedText(key, new[] { arg0, arg1, arg2 });
    public string GetLocalizedText(string key, params object[] args) => string.Format(GetLocalizedText(key), args);
}
