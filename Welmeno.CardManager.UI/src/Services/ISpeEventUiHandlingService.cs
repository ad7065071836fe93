/*
 * Handles an SPE event in the UI, given a PIN and an auth PIN.
 */
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.SPE;

namespace Welmeno.CardManager.Services
{
    public interface ISpeEventUiHandlingService
    {
        void HandleSpeEvent(SpeEventBase speEvent, PinInfo pinInfo, PinInfo authPinInfo);
    }
}
