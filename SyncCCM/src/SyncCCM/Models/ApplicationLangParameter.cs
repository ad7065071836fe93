/*
 * Five language codes with fixed explicit numbers, starting from zero.
 */
namespace SyncCCM.Models;

public enum ApplicationLangParameter
{
    CS = 0,
    EN = 1,
    SK = 2,
    DE = 3,
    PL = 4
}
