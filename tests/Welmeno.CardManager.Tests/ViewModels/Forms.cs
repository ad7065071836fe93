using System.Reflection;
using System.Runtime.CompilerServices;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Services;

namespace Welmeno.CardManager.Tests.ViewModels;

/// <summary>
/// What the validators are handed: the dialog's view model with the values the user typed, PINs of a card, the texts.
/// </summary>
internal static class Forms
{
    /// <summary>
    /// The PIN length rules of the program's PinActionsService; GetMinLength/GetMaxLength read only the PinInfo
    /// they get, so the service is taken without its window-bound collaborators.
    /// </summary>
    public static readonly IPinActionsService PinActions =
        (IPinActionsService)RuntimeHelpers.GetUninitializedObject(typeof(PinActionsService));

    public static readonly ILocalizationService Texts = new KeyTexts();

    public static PinInfo Pin(int? min = 4, int? max = 8, PinType type = PinType.PIN, CardFamily family = CardFamily.WinMSPS) =>
        new(new CardInfo { Family = family }) { Type = type, MinPinLength = min, MaxPinLength = max };

    /// <summary>
    /// The dialog view models reach the WPF dispatcher from their constructors and setters, so the form is built
    /// without them: the validators read only the backing fields of the properties they check.
    /// </summary>
    public static T Form<T>(params (string Field, object? Value)[] values)
    {
        var form = (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
        foreach (var (field, value) in values)
        {
            typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(form, value);
        }

        return form;
    }

    /// <summary>Answers each text with its key, so a test sees which text the code chose.</summary>
    private sealed class KeyTexts : ILocalizationService
    {
        public string Get(string key) => key;
        public string GetLocalizedText(string key) => key;
        public string GetLocalizedText(string key, object arg0) => key;
        public string GetLocalizedText(string key, object arg0, object arg1) => key;
        public string GetLocalizedText(string key, object arg0, object arg1, object arg2) => key;
        public string GetLocalizedText(string key, params object[] args) => key;
    }
}
