/*
 * Builds CardInfo objects directly with the Card and Pin helpers and passes them to the card-rule
 * services, with no reader involved. The unblock chain, PIN actions and blocked-PIN tests depend
 * only on the card's family and its Pins list. The PFX tests build a Pfx without parsing one: the
 * object is created without running its constructor and only its key's algorithm and length are
 * set through reflection. The retry test runs the default policy over a delegate that counts its
 * calls.
 */
using System.Runtime.CompilerServices;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Util;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Card.Win32.PCSC;
using Welmeno.CardManager.Extensions;
using Welmeno.CardManager.Services;
using Xunit;

namespace Welmeno.CardManager.Tests.UI;

/// <summary>
/// Rules 008 applies to the card data read from a card: which PIN to unblock next, whether a PFX
/// fits the card, which actions a PIN offers, when a PIN counts as blocked, and which errors a card
/// read is retried after.
/// </summary>
public class CardRulesTests
{
    /// <summary>
    /// Pins and KeyContainers start empty so the tests can fill them; the family defaults to
    /// PKCS15.
    /// </summary>
    private static CardInfo Card(CardFamily family = CardFamily.PKCS15) =>
        new() { Family = family, Type = CardType.MCOS304, SerialNumber = "1234", Pins = new(), KeyContainers = new() };

    /// <summary>
    /// The PIN adds itself to the card's Pins, which is the list the services read, and it counts
    /// as initialized so that only IsBlocked varies.
    /// </summary>
    private static PinInfo Pin(CardInfo card, PinType type, bool blocked)
    {
        var pin = new PinInfo(card) { Type = type, IsInitialized = true, IsBlocked = blocked };
        card.Pins.Add(pin);
        return pin;
    }

    /// <summary>
    /// Example: the second row starts from a valid PUK with a valid PIN and a blocked QPIN, so QPIN
    /// is expected next; in the last row a blocked PUK gives null even though both other PINs are
    /// blocked.
    /// </summary>
    [Theory]
    // start, its state, then PIN and QPIN states ("-" = not on the card); expected next PIN to unblock
    [InlineData(PinType.PUK, false, "blocked", "blocked", PinType.PIN)]
    [InlineData(PinType.PUK, false, "valid", "blocked", PinType.QPIN)]
    [InlineData(PinType.PUK, false, "valid", "valid", null)]
    [InlineData(PinType.PIN, false, "valid", "blocked", PinType.QPIN)]
    [InlineData(PinType.QPIN, false, "blocked", "valid", PinType.PIN)]
    [InlineData(PinType.QPIN, false, "-", "valid", null)]
    [InlineData(PinType.PUK, true, "blocked", "blocked", null)]
    public void UnblockChainOffersTheNextBlockedPin(PinType start, bool startBlocked, string pin, string qpin, PinType? expected)
    {
        var card = Card();
        // Pins are added in the order PUK, PIN, QPIN; in every row whose start is PIN or QPIN,
        // that PIN is present and replaces this null.
        PinInfo startPin = start == PinType.PUK ? Pin(card, PinType.PUK, startBlocked) : null!;
        if (pin != "-") { var p = Pin(card, PinType.PIN, pin == "blocked"); if (start == PinType.PIN) startPin = p; }
        if (qpin != "-") { var q = Pin(card, PinType.QPIN, qpin == "blocked"); if (start == PinType.QPIN) startPin = q; }

        var next = new UnblockPinObjectChainService().GetNextPinInfoToUnblock(card, startPin);

        // A null result from the service compares equal to an expected null.
        Assert.Equal(expected, next?.Type);
    }

    /// <summary>
    /// GetUninitializedObject skips the constructors, so Windows never parses anything, and the
    /// key's length is fixed at 2048 bits in every case.
    /// </summary>
    private static Pfx RsaPfx(uint keyLength)
    {
        // A PFX is parsed by Windows (crypt32); the validator reads only its key's algorithm and length.
        var key = (PrivateKeyBlob)RuntimeHelpers.GetUninitializedObject(typeof(PrivateKeyBlob));
        typeof(PrivateKeyBlob).GetProperty(nameof(PrivateKeyBlob.Algorithm))!.SetValue(key, "RSA");
        typeof(PrivateKeyBlob).GetProperty(nameof(PrivateKeyBlob.KeyLength))!.SetValue(key, keyLength);
        var pfx = (Pfx)RuntimeHelpers.GetUninitializedObject(typeof(Pfx));
        typeof(Pfx).GetProperty(nameof(Pfx.Key))!.SetValue(pfx, key);
        return pfx;
    }

    /// <summary>
    /// A container the PFX can go into: generation and import are supported and it is empty.
    /// </summary>
    private const KeyContainerFlags Free = KeyContainerFlags.Key_Generation_Supported | KeyContainerFlags.Key_Import_Supported | KeyContainerFlags.Empty;

    /// <summary>
    /// A 2048-bit key fits a 4096 container only when Key_Generation_Specify_Length is set;
    /// otherwise, or with ECC, the "nepodporuje" message is expected, and a container that is not
    /// empty or holds a key gives "obsazeny".
    /// </summary>
    [Theory]
    [InlineData("RSA", 2048u, Free, null)]
    [InlineData("RSA", 4096u, Free | KeyContainerFlags.Key_Generation_Specify_Length, null)]
    [InlineData("RSA", 4096u, Free, "nepodporuje")]
    [InlineData("ECC", 2048u, Free, "nepodporuje")]
    [InlineData("RSA", 2048u, Free & ~KeyContainerFlags.Empty, "obsazeny")]
    [InlineData("RSA", 2048u, (Free & ~KeyContainerFlags.Empty) | KeyContainerFlags.Key_Exists, "obsazeny")]
    public void PfxImportNeedsAFreeContainerOfTheKeysAlgorithmAndLength(string algorithm, uint length, KeyContainerFlags flags, string? error)
    {
        var card = Card();
        card.KeyContainers.Add(new KeyContainerInfo(card, 0) { Algorithm = algorithm, Length = length, Flags = flags });

        // Record.Exception returns null when nothing is thrown, which is the passing case for rows
        // without an expected error.
        var thrown = Record.Exception(() => new PfxImportValidatorService().EnsureCanImportPfx(card, RsaPfx(2048)));

        if (error == null) Assert.Null(thrown);
        else Assert.Contains(error, Assert.IsType<ApplicationException>(thrown).Message);
    }

    [Fact]
    public void PfxImportIsNotCheckedOnAnUnknownCard()
    {
        // No assertion: the test passes as long as no exception is thrown for the Undefined
        // family.
        new PfxImportValidatorService().EnsureCanImportPfx(Card(CardFamily.Undefined), RsaPfx(2048));
    }

    [Fact]
    public void APinTypeMissingFromTheFamilysTableHasNoActions()
    {
        var card = Card(CardFamily.EopV2);

        // The EopV2 family is given an AdminPin, a type its table has no entry for.
        Assert.Empty(new PinTypeActionsProvider().GetAllowedPinActions(card, Pin(card, PinType.AdminPin, blocked: false)));
    }

    [Fact]
    public void ABlockedWinMspsAdminPinNoPsPinMayUnblockIsBlocked()
    {
        var card = Card(CardFamily.WinMSPS);

        // A blocked Admin PIN on a WinMSPS card must be reported as blocked.
        Assert.True(card.GetIsPinBlocked(Pin(card, PinType.Admin, blocked: true)));
    }

    [Fact]
    public void OnlyPcscErrorsAreRetried()
    {
        // A PC/SC error retried is part of CardReadingTests; any other error ends the read at once.
        var policy = new RetryPolicyProvider().GetDefaultRetryPolicy<CardInfo, WinscardException>();
        var calls = 0;

        // The policy retries only WinscardException, so an InvalidOperationException must reach
        // the caller after a single call.
        Assert.Throws<InvalidOperationException>(() => policy.Execute(() => { calls++; throw new InvalidOperationException(); }));
        Assert.Equal(1, calls);
    }
}
