/*
 * PIN operations checked by IsActionAllowed and listed by allowed-action providers.
 */
namespace Welmeno.CardManager.Services
{
    public enum PinAction
    {
        Initialize,
        Unblock,
        Change
    }
}
