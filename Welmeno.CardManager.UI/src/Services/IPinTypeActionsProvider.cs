/*
 * Lists which PinAction values are allowed for a given PIN on a card.
 */
using System.Collections.Generic;
using Welmeno.CardManager.Card.Info;

namespace Welmeno.CardManager.Services
{
    public interface IPinTypeActionsProvider
    {
        IEnumerable<PinAction> GetAllowedPinActions(CardInfo cardInfo, PinInfo pinInfo);
    }
}
