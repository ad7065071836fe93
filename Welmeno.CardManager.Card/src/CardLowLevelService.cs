/*
 * Wraps one card in one reader behind a MinidriverCard and exposes serial-number reads, a
 * capability query, recycle operations and a challenge request, each run inside a
 * MinidriverTransaction. The constructor validates the reader information and builds the card.
 * Callers must then obtain a transaction from CreateMinidriverTransaction. The service remembers
 * only the Id of the most recently created transaction, and every card operation rejects any other
 * transaction, so only the latest one is usable. Every method except Dispose checks disposal
 * first, either directly or through the overload it delegates to.
 */
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Logging;
using Welmeno.CardManager.Card.Win32.MD;
using System;
using System.Linq;

namespace Welmeno.CardManager.Card
{
    /// <summary>
    /// Service layer for smartcard manipulation at low level.
    /// </summary>
    public class CardLowLevelService : ICardLowLevelService, IDisposable
    {
        private readonly ILog _log = LogManager.GetLogger<CardLowLevelService>();
        /// <summary>
        /// Set only by Dispose and never cleared, so once disposed every guarded method throws
        /// ObjectDisposedException.
        /// </summary>
        private bool _isDisposed = false;

        /// <summary>
        /// These six values are copied from the validated readerInfo and stay fixed for the
        /// service's lifetime. _cardType alone decides which capability builder GetCardOperations
        /// uses.
        /// </summary>
        private readonly string _readerName;
        private readonly ATR _cardAtr;
        private readonly string _cardName;
        private readonly CardFamily _cardFamily;
        private readonly CardType _cardType;
        private readonly string _cardModuleName;

        /// <summary>
        /// Owned by this service: it is disposed and set to null in Dispose.
        /// </summary>
        private MinidriverCard _card;
        /// <summary>
        /// Id of the last transaction handed out; until the first one is created it holds the
        /// default 0.
        /// </summary>
        private int _minidriverTransactionId;

        /// <summary>
        /// Initializes a new instance of the <see cref="CardLowLevelService"/> class.
        /// </summary>
        /// <param name="readerInfo">Smartcard reader information from CardConnectionService.</param>
        public CardLowLevelService(ReaderInfo readerInfo)
        {
            _log.EntryFormat(".ctor() <= {0}: {1}", nameof(readerInfo), readerInfo);

            // Checks run in a fixed order and each one throws before any field is assigned or the
            // card is built. For example, a reader with no card fails with "Card not present."
            // even if its name is also empty.
            if (readerInfo == null)
            {
                throw new ArgumentNullException(nameof(readerInfo));
            }

            if (!readerInfo.IsCardPresent)
            {
                throw new ArgumentOutOfRangeException(nameof(readerInfo), "Card not present.");
            }

            if (!readerInfo.IsCardSupported)
            {
                throw new ArgumentOutOfRangeException(nameof(readerInfo), "Card not supported.");
            }

            if (string.IsNullOrEmpty(readerInfo.Name))
            {
                throw new ArgumentOutOfRangeException(nameof(readerInfo), "Reader name not specified.");
            }

            if (readerInfo.CardAtr == null)
            {
                throw new ArgumentOutOfRangeException(nameof(readerInfo), "Card ATR not specified.");
            }

            if (string.IsNullOrEmpty(readerInfo.CardName))
            {
                throw new ArgumentOutOfRangeException(nameof(readerInfo), "Card name not specified.");
            }

            if (string.IsNullOrEmpty(readerInfo.CardModuleName))
            {
                throw new ArgumentOutOfRangeException(nameof(readerInfo), "Card module name not specified.");
            }

            _readerName = readerInfo.Name;
            _cardAtr = readerInfo.CardAtr;
            _cardName = readerInfo.CardName;
            _cardFamily = readerInfo.CardFamily;
            _cardType = readerInfo.CardType;
            _cardModuleName = readerInfo.CardModuleName;

            // The card is built last, from the raw ATR bytes, so a constructor that throws leaves
            // nothing needing disposal.
            _card = new MinidriverCard(_readerName, _cardAtr.RawValue, _cardName, _cardModuleName, _cardFamily, _cardType);

            _log.Exit(".ctor() =>");
        }

        /// <summary>
        /// Performs task associated with freeing unmanaged object.
        /// </summary>
        public void Dispose()
        {
            _log.Entry("Dispose() <=");

            // The flag is set before the card is released, so later calls throw
            // ObjectDisposedException instead of hitting a null _card.
            _isDisposed = true;

            // The null check makes a second Dispose harmless, because the first call already set
            // _card to null.
            if (_card != null)
            {
                _card.Dispose();
                _card = null;
            }

            _log.Exit("Dispose() =>");

            GC.SuppressFinalize(this);
        }

        private void ThrowIfDisposed()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(CardLowLevelService));
            }
        }

        /// <summary>
        /// Creates a minidriver transaction.
        /// </summary>
        /// <param name="keepAlive">Flag for keep transaction alive.</param>
        /// <returns>Return a new instance of the <see cref="MinidriverTransaction"/>.</returns>
        public MinidriverTransaction CreateMinidriverTransaction(bool keepAlive = false)
        {
            ThrowIfDisposed();

            // keepAlive is passed through unchanged; the transaction is bound to this service's
            // card.
            var transaction = new MinidriverTransaction(_card, keepAlive);

            // Overwrites the previous Id, so earlier transactions stop passing
            // ThrowIfInvalidMinidriverTransaction. They are not disposed here.
            _minidriverTransactionId = transaction.Id;

            return transaction;
        }

        private void ThrowIfInvalidMinidriverTransaction(MinidriverTransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException(nameof(transaction));
            }

            // Example: if transaction A has Id 5 and a later transaction B has Id 6, passing A
            // throws ArgumentException "Invalid transaction id 5, expected id 6."
            if (transaction.Id != _minidriverTransactionId)
            {
                throw new ArgumentException(string.Format("Invalid transaction id {0}, expected id {1}.", transaction.Id, _minidriverTransactionId), nameof(transaction));
            }
        }

        /// <summary>
        /// Gets a card serial number.
        /// </summary>
        /// <param name="transaction"><see cref="MinidriverTransaction"/>.</param>
        /// <returns>
        /// Return a card serial number.
        /// </returns>
        public string GetCardSerialNumber(MinidriverTransaction transaction)
        {
            // Receives the full serial number, which this overload drops.
            string _;

            return GetCardSerialNumber(transaction, out _);
        }

        /// <summary>
        /// Gets a card serial number.
        /// </summary>
        /// <param name="transaction"><see cref="MinidriverTransaction"/>.</param>
        /// <param name="fullSerialNumber">Return a full serial number. May be null, if the card does not support.</param>
        /// <returns>
        /// Return a card serial number.
        /// </returns>
        public string GetCardSerialNumber(MinidriverTransaction transaction, out string fullSerialNumber)
        {
            ThrowIfDisposed();

            _log.Entry("GetCardSerialNumber() <=");

            ThrowIfInvalidMinidriverTransaction(transaction);

            // Reads through the transaction's minidriver rather than opening a new session; the
            // result and full serial are both logged on exit.
            var result = _card.GetCardSerialNumber(transaction.MD, out fullSerialNumber);

            _log.ExitFormat("GetCardSerialNumber() => {0}, {1}: {2}", result, nameof(fullSerialNumber), fullSerialNumber);

            return result;
        }

        /// <summary>
        /// Gets a short serial number (3 bytes).
        /// </summary>
        /// <param name="transaction"><see cref="MinidriverTransaction"/>.</param>
        /// <returns>
        /// Return a short serial number.
        /// </returns>
        public string GetCardSerialNumber24(MinidriverTransaction transaction)
        {
            ThrowIfDisposed();

            _log.Entry("GetCardSerialNumber24() <=");

            ThrowIfInvalidMinidriverTransaction(transaction);

            // Same transaction rules as the full serial read, but returns only the short form from
            // the card.
            var result = _card.GetCardSerialNumber24(transaction.MD);

            _log.ExitFormat("GetCardSerialNumber24() => {0}", result);

            return result;
        }

        /// <summary>
        /// Gets the possible card operations.
        /// </summary>
        /// <param name="transaction"><see cref="MinidriverTransaction"/>.</param>
        /// <returns>
        /// Card operations is a <see cref="CardOperations"/> flags.
        /// </returns>
        public CardOperations GetCardOperations(MinidriverTransaction transaction)
        {
            ThrowIfDisposed();

            _log.Entry("GetCardOperations() <=");

            ThrowIfInvalidMinidriverTransaction(transaction);

            CardOperations operations;

            // The builder is chosen by the card type captured at construction. Any type not listed
            // yields None without touching the card.
            switch (_cardType)
            {
                case CardType.ProIdPlus:
                    operations = GetCardOperationsForProIdPlus(transaction);
                    break;
                case CardType.ProIdPlusQ:
                    operations = GetCardOperationsForProIdPlusQ();
                    break;
                case CardType.ProIdPlusNG:
                    operations = GetCardOperationsForProIdPlusNG(transaction);
                    break;
                default:
                    operations = CardOperations.None;
                    break;
            }

            // Only these three flags survive, whatever the builder returned. For example,
            // ProIdPlusQ returns PinVerify|PinChange|PinUnblock|ClearContent, none of which is in
            // the mask, so the result is None. A ProIdPlus card with an admin key and the REINIT
            // feature builds
            // PinInit|PinVerify|PinChange|PinUnblock|ChallengeRequest|PinUnblockAdminResponse|RecycleAdminResponse,
            // which is reduced to ChallengeRequest|RecycleAdminResponse.
            operations &= CardOperations.ChallengeRequest |
                          CardOperations.RecycleAdminResponse |
                          CardOperations.RecycleNoAuth;

            _log.ExitFormat("GetCardOperations() => {0}", operations);

            return operations;
        }

        private CardOperations GetCardOperationsForProIdPlus(MinidriverTransaction transaction)
        {
            var md = transaction.MD;

            // The PIN list, the feature flags and the card type are read from the card through the
            // transaction's minidriver. The reads happen in that order before any flag is
            // computed.
            var hasAdminKey = HasAdminKey(md);
            var features = md.ReadCardFeatures();
            var type = md.ReadCardType();

            // Baseline for this type is the four PIN flags; each later check only adds flags and
            // never removes one.
            CardOperations operations = CardOperations.PinInit |
                                        CardOperations.PinVerify |
                                        CardOperations.PinChange |
                                        CardOperations.PinUnblock;

            if (hasAdminKey)
            {
                operations |= CardOperations.ChallengeRequest | CardOperations.PinUnblockAdminResponse;
            }

            if (features.HasFlag(CUSTOM_CP_CARD_FEATUTE.CUSTOM_CP_CARD_FEATUTE_REINIT))
            {
                operations |= CardOperations.RecycleAdminResponse;
            }

            if (features.HasFlag(CUSTOM_CP_CARD_FEATUTE.CUSTOM_CP_CARD_FEATUTE_REINIT_NO_AUTHENTICATION))
            {
                operations |= CardOperations.RecycleNoAuth;
            }

            // Only admin-type cards get a device flag: SetupDevice when REINIT_DIV_CLN is present,
            // otherwise AddDevice. Both are cleared by the mask in GetCardOperations.
            if (type == CUSTOM_CP_CARD_TYPE.CUSTOM_CP_CARD_TYPE_ADMIN)
            {
                operations |= features.HasFlag(CUSTOM_CP_CARD_FEATUTE.CUSTOM_CP_CARD_FEATUTE_REINIT_DIV_CLN) ?
                    CardOperations.SetupDevice : CardOperations.AddDevice;
            }

            return operations;
        }

        private CardOperations GetCardOperationsForProIdPlusQ()
        {
            return CardOperations.PinVerify |
                   CardOperations.PinChange |
                   CardOperations.PinUnblock |
                   CardOperations.ClearContent;
        }

        private CardOperations GetCardOperationsForProIdPlusNG(MinidriverTransaction transaction)
        {
            var md = transaction.MD;

            var hasAdminKey = HasAdminKey(md);
            var features = md.ReadCardFeatures();
            md.ReadCardType();

            // Compared with ProIdPlus, this baseline has no PinInit and adds ClearContent. This
            // builder never adds RecycleNoAuth or the device flags.
            CardOperations operations = CardOperations.PinVerify |
                                        CardOperations.PinChange |
                                        CardOperations.PinUnblock |
                                        CardOperations.ClearContent;

            if (hasAdminKey)
            {
                operations |= CardOperations.ChallengeRequest | CardOperations.PinUnblockAdminResponse;
            }

            if (features.HasFlag(CUSTOM_CP_CARD_FEATUTE.CUSTOM_CP_CARD_FEATUTE_REINIT))
            {
                operations |= CardOperations.RecycleAdminResponse;
            }

            return operations;
        }

        /// <summary>
        /// True when at least one PIN on the card has the challenge-response secret type. A card
        /// reporting no PINs yields false.
        /// </summary>
        private bool HasAdminKey(Minidriver md)
        {
            // Reads the PIN list from the card on every call; nothing is cached between calls.
            var pins = md.GetPins();
            return pins.Any(x => x.Info.PinType == SECRET_TYPE.ChallengeResponsePinType);
        }

        /// <summary>
        /// Recycle device without authentication (VerifyPin only).
        /// </summary>
        /// <param name="transaction"><see cref="MinidriverTransaction"/>.</param>
        public void RecycleNoAuth(MinidriverTransaction transaction)
        {
            ThrowIfDisposed();

            _log.Entry("RecycleNoAuth() <=");

            ThrowIfInvalidMinidriverTransaction(transaction);

            // Runs the minidriver's no-authentication reinit directly. No capability check is made
            // here, so callers are expected to consult GetCardOperations for RecycleNoAuth first.
            transaction.MD.ReinitNoAuth();

            _log.Exit("RecycleNoAuth() =>");
        }

        /// <summary>
        /// Recycle using PIN Unblock.
        /// </summary>
        /// <param name="transaction"><see cref="MinidriverTransaction"/>.</param>
        /// <param name="pinId"><see cref="PIN_ID"/>.</param>
        /// <param name="response">Admin response.</param>
        public void RecycleAdminResponse(MinidriverTransaction transaction, PIN_ID pinId, byte[] response)
        {
            ThrowIfDisposed();

            _log.EntryFormat("RecycleAdminResponse() <= {0}: {1}", nameof(pinId), pinId);

            ThrowIfInvalidMinidriverTransaction(transaction);

            var md = transaction.MD;
            // The response is verified as an AdminKey against the given PIN id. The
            // remaining-attempt count is not used afterwards.
            var result = md.VerifyPin(pinId, PinType.AdminKey, response, out var attemptsRemaining);

            // Each failed status is turned into a MinidriverException carrying the matching smart
            // card status code: wrong entry, blocked, or cancelled (both user and timeout). OK,
            // and any status not listed here, proceed to Reinit.
            switch (result)
            {
                case CardAuthStatus.WrongEntry:
                    throw new MinidriverException((int)CardCommunicationStatus.SCARD_W_WRONG_CHV);
                case CardAuthStatus.Blocked:
                    throw new MinidriverException((int)CardCommunicationStatus.SCARD_W_CHV_BLOCKED);
                case CardAuthStatus.CancelByUser:
                case CardAuthStatus.CancelByTimeout:
                    throw new MinidriverException((int)CardCommunicationStatus.SCARD_W_CANCELLED_BY_USER);
                case CardAuthStatus.OK:
                default:
                    md.Reinit();
                    break;
            }

            _log.Exit("RecycleAdminResponse() =>");
        }

        /// <summary>
        /// Challenge request.
        /// </summary>
        /// <param name="transaction"><see cref="MinidriverTransaction"/>.</param>
        /// <param name="pinId"><see cref="PIN_ID"/>.</param>
        /// <returns>
        /// Challenge as a byte array.
        /// </returns>
        public byte[] ChallengeRequest(MinidriverTransaction transaction, PIN_ID pinId)
        {
            ThrowIfDisposed();

            _log.EntryFormat("ChallengeRequest() <= {0}: {1}", nameof(pinId), pinId);

            ThrowIfInvalidMinidriverTransaction(transaction);

            // The challenge bytes come straight from the minidriver for the given PIN id and are
            // returned unchanged. The service does not store them, and they are not written to the
            // log.
            var result = transaction.MD.GetChallenge(pinId);

            _log.Exit("ChallengeRequest() =>");

            return result;
        }
    }
}
