/*
 * String constants naming the warning and OK button style resource keys.
 */
namespace Welmeno.CardManager.Resources
{
    public static class ControlResources
    {
        public const string WarningButtonStyleKey = "WarningButtonStyle";
        public const string OkButtonStyleKey = "OkButtonStyle";
    }
}
