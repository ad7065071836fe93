/*
 * Culture name constants in specific and neutral pairs for five languages; the English specific
 * constant lacks the Specific suffix the others use.
 */
namespace SyncCCM.Models;

public class CultureInfoStrings
{
    public const string CzechSpecific = "cs-CZ";
    public const string CzechNeutral = "cs";
    public const string English = "en-US";
    public const string EnglishNeutral = "en";
    public const string SlovakSpecific = "sk-SK";
    public const string SlovakNeutral = "sk";
    public const string GermanSpecific = "de-DE";
    public const string GermanNeutral = "de";
    public const string PolishSpecific = "pl-PL";
    public const string PolishNeutral = "pl";
}
