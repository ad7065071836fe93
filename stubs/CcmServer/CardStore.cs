// Replaces the card management (CCM) server's card records: the cards synchronized to the stand-in, held in memory.
using System.Collections.Concurrent;

namespace CcmServer;

/// <summary>
/// The cards taken by <c>CardSynchronized</c>, one per CLN; a later synchronization of the same card replaces it.
/// </summary>
public sealed class CardStore
{
    private readonly ConcurrentDictionary<string, SyncedCard> _cards = new();

    /// <summary>The card last synchronized under this CLN, or null.</summary>
    public SyncedCard? Find(string cln) => _cards.TryGetValue(cln, out var card) ? card : null;

    internal void Put(SyncedCard card) => _cards[card.Cln] = card;
}

/// <summary>A card as the client sent it.</summary>
public sealed record SyncedCard(string Cln, string? Label, IReadOnlyList<SyncedContainer> Containers);

/// <summary>A key container as the client sent it; the certificate only when the client sent one.</summary>
public sealed record SyncedContainer(short ContainerNumber, string? ContainerName, byte[]? CmsCertificate);
