/*
 * Which of three SPE inputs is current: AuthPin, NewPin or NewPin2.
 */
namespace Welmeno.CardManager.ViewModels
{
    public enum ActualSpeInput
    {
        AuthPin,
        NewPin,
        NewPin2
    }
}
