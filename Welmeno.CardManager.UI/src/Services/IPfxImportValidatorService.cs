/*
 * Validates a Pfx against a given card before import; the method returns void.
 */
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Util;

namespace Welmeno.CardManager.Services
{
    public interface IPfxImportValidatorService
    {
        void EnsureCanImportPfx(CardInfo cardInfo, Pfx pfx);
    }
}
