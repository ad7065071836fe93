/*
 * Supplies an ICardService for a given reader, either alone or together with a SpeEventDelegate
 * for that service.
 */
using Welmeno.CardManager.Card;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.SPE;

namespace Welmeno.CardManager.Services
{
    public interface ICardServiceProvider
    {
        ICardService GetCardService(ReaderInfo reader);
        ICardService GetCardService(ReaderInfo reader, SpeEventDelegate speDelegate);
    }
}
