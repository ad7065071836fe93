/*
 * Lists the five application languages as enum values, CS through PL.
 */
namespace Welmeno.CardManager
{
    public enum ApplicationLangParameter
    {
        CS, 
        EN,
        SK, 
        DE, 
        PL
    }
}
