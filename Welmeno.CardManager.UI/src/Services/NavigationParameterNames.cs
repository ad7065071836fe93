/*
 * Constant navigation parameter names: InitPin, ChangePin, UnblockedPin and UnblockedByPin; each
 * value equals its constant's name.
 */
namespace Welmeno.CardManager.Services
{
    public static class NavigationParameterNames
    {
        public const string InitPin = "InitPin";
        public const string UnblockedPin = "UnblockedPin";
        public const string UnblockedByPin = "UnblockedByPin";
        public const string ChangePin = "ChangePin";
    }
}
