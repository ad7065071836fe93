/*
 * Bundles the card service, its open minidriver transaction and the challenge bytes so that a
 * later remote unblock runs on the transaction the challenge was read in.
 */
using Welmeno.CardManager.Card;

namespace Welmeno.CardManager.Services;

/// <summary>
/// Encapsulates challenge data for PIN unblock operation.
/// </summary>
public class ChallengeSession : IDisposable
{
    public ICardService CardService { get; private set; }
    public MinidriverTransaction Transaction { get; private set; }
    public byte[] Challenge { get; private set; }

    public ChallengeSession(ICardService cardService, MinidriverTransaction transaction, byte[] challenge)
    {
        CardService = cardService;
        Transaction = transaction;
        Challenge = challenge;
    }

    public void Dispose()
    {
        // Transaction may be null and is skipped; otherwise it is released before the card service
        // that created it.
        Transaction?.Dispose();
        CardService.Dispose();
        Challenge = null;
    }
}
