/*
 * Specific and neutral culture names for each language SetupLanguage can apply; the neutral name
 * is tried only when the specific culture is not found.
 */
namespace Welmeno.CardManager;

#region KONSTANTY

public class CultureInfoStrings
{
    public const string CzechSpecific = "cs-CZ";
    public const string CzechNeutral = "cs";

    public const string EnglishSpecific = "en-US";
    public const string EnglishNeutral = "en";

    public const string SlovakSpecific = "sk-SK";
    public const string SlovakNeutral = "sk";

    public const string GermanSpecific = "de-DE";
    public const string GermanNeutral = "de";

    public const string PolishSpecific = "pl-PL";
    public const string PolishNeutral = "pl";
}

#endregion
