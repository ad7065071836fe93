/*
 * Picks the next PinInfo to unblock on a card, given a PIN.
 */
using Welmeno.CardManager.Card.Info;

namespace Welmeno.CardManager.Services
{
    public interface IUnblockPinObjectChainService
    {
        PinInfo GetNextPinInfoToUnblock(CardInfo card, PinInfo pin);
    }
}
