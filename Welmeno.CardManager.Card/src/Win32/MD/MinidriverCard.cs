using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Logging;

namespace Welmeno.CardManager.Card.Win32.MD
{
    /// <summary>Represents an ID card that supports the Microsoft Windows minidriver model.</summary>
    /// <remarks>
    /// <para>
    /// See the <a href="https://docs.microsoft.com/en-us/windows/desktop/seccrypto/smart-card-minidriver-interface-reference">Microsoft Minidriver Interface
    /// Reference</a> for the details of the minidriver model.
    /// </para>
    /// </remarks>
    public class MinidriverCard : IDisposable
    {
        /// <summary>
        /// A static constructor runs once per process, before the first instance is created, so the
        /// encoding provider is registered before any minidriver call marshals strings. The
        /// registration affects the whole process.
        /// </summary>
        static MinidriverCard()
        {
            // .NET Core defaults to omitting code pages that are not part of the Unicode Consortium, which prevents multi-byte string marshaling.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>The logger.</summary>
        private readonly ILog _log;

        /// <summary>True if this object has been disposed.</summary>
        private bool _isDisposed;

        /// <summary>The smart card reader name.</summary>
        private readonly string _readerName;

        /// <summary>The reader card ATR</summary>
        private readonly byte[] _cardAtr;

        /// <summary>The card name.</summary>
        private readonly string _cardName;

        /// <summary>The card family.</summary>
        private readonly CardFamily _cardFamily;

        /// <summary>The card type.</summary>
        private readonly CardType _cardType;

        /// <summary>The minidriver name.</summary>
        private readonly string _cardModuleName;

        /// <summary>The minidriver module.</summary>
        private MinidriverModule _module;

        /// <summary>Initializes a new instance of the <see cref="MinidriverCard"/> class.</summary>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="readerName"/> == <see langword="null"/> or empty<br/>
        /// <paramref name="cardAtr"/> == <see langword="null"/><br/>
        /// <paramref name="cardName"/> == <see langword="null"/> or empty<br/>
        /// <paramref name="cardModuleName"/> == <see langword="null"/> or empty
        /// </exception>
        /// <exception cref="Win32ExceptionEx"><paramref name="cardModuleName"/> could not be loaded as a <c>Minidriver</c> DLL.</exception>
        public MinidriverCard(string readerName, byte[] cardAtr, string cardName, string cardModuleName, CardFamily cardFamily = CardFamily.Unknown, CardType cardType = CardType.Unknown)
        {
            // The logger is obtained before the argument checks so that the entry line is logged
            // even when validation throws.
            _log = LogManager.GetLogger<MinidriverCard>();

            _log.EntryFormat(".ctor() <= {0}: {1}", "cardName", cardName);
            if (string.IsNullOrEmpty(readerName)) { throw new ArgumentNullException("readerName"); }
            // An empty ATR is rejected as well as a null one. Both cases throw
            // ArgumentNullException, as with the empty strings.
            if (cardAtr == null || cardAtr.Length == 0) { throw new ArgumentNullException("cardAtr"); }
            if (string.IsNullOrEmpty(cardName)) { throw new ArgumentNullException("cardName"); }
            if (string.IsNullOrEmpty(cardModuleName)) { throw new ArgumentNullException("cardModuleName"); }
            _readerName = readerName;
            // The ATR is copied so that later changes to the caller's array cannot alter what is
            // passed to new minidriver contexts.
            _cardAtr = (byte[])cardAtr.Clone();
            _cardName = cardName;
            _cardFamily = cardFamily;
            _cardType = cardType;
            _cardModuleName = cardModuleName;
            // The module is loaded last, so a failed argument check never leaves a library loaded.
            // If loading fails, the constructor throws and there is no instance to dispose.
            _module = MinidriverModule.Create(_cardModuleName);
            _log.Exit(".ctor() =>");
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            _log.Entry("Dispose() <=");
            // The flag is set before the module is released so that later calls raise
            // ObjectDisposedException instead of a null reference. A second Dispose does nothing
            // more, because _module is already null.
            _isDisposed = true;
            if (_module != null)
            {
                _module.Dispose();
                _module = null;
            }

            _log.Exit("Dispose() =>");
            GC.SuppressFinalize(this);
        }

        /// <summary>Throws an <c>ObjectDisposedException</c> if the object is disposed.</summary>
        /// <exception cref="ObjectDisposedException">The reader is disposed.</exception>
        private void ThrowIfDisposed()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException("MinidriverCard");
            }
        }

        /// <summary>
        /// Throws NotSupportedException when the minidriver does not export CardGetKOVData.
        /// </summary>
        public byte[] CardGetKOVData(byte[] keyBlob, uint flags)
        {
            ThrowIfDisposed();
            return _module.CardGetKOVData(keyBlob, flags);
        }

        /// <summary>Creates a new <see cref="Minidriver"/> context.</summary>
        /// <param name="keepAliveTransaction">
        /// If set, calls to the minidriver will result in an additional command being transmitted to the card in order to keep the transaction open.
        /// </param>
        /// <returns>A new <see cref="Minidriver"/> context.</returns>
        /// <exception cref="MinidriverException">Reader connection could not be established.</exception>
        public Minidriver CreateMinidriverContext(bool keepAliveTransaction = false)
        {
            ThrowIfDisposed();
            // Each call opens a new context on the shared module. The contexts depend on the
            // library that Dispose releases.
            return Minidriver.Create(_module, _readerName, _cardAtr, _cardName, keepAliveTransaction);
        }

        /// <summary>Get the smart card serial number.</summary>
        /// <param name="md">Minidriver context.</param>
        /// <param name="fullSerialNumber">Full serial number as a hex string.</param>
        /// <returns>Card serial number as a hex string.</returns>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1119:StatementMustNotUseUnnecessaryParenthesis", Justification = "Reviewed.")]
        public string GetCardSerialNumber(Minidriver md, out string fullSerialNumber)
        {
            ThrowIfDisposed();
            if (md == null)
            {
                throw new ArgumentNullException("md");
            }

            byte[] serialNumber;
            try
            {
                // Only the "feature not supported" result falls back to the GUID. Every other
                // minidriver error propagates to the caller.
                serialNumber = md.GetSerialNumber();
            }
            catch (MinidriverException ex)
            {
                // 0x80100022: The smart card does not support the requested feature.
                if (ex.HResult != unchecked((int)0x80100022))
                {
                    throw;
                }

                _log.WarnFormat("{0}() {1}", "GetSerialNumber", ex.Message);
                // On this fallback the card GUID stands in for the serial number, so the trimming
                // below applies to GUID bytes.
                serialNumber = md.GetGuid();
            }

            // Produces two upper-case hex characters per byte with no separators. For example,
            // {0x0A, 0xFF} becomes "0AFF".
            fullSerialNumber = BitConverter.ToString(serialNumber).Replace("-", string.Empty).ToUpperInvariant();

            string cardSerialNumber;
            // Only these two families are trimmed. Every other family returns the full hex string
            // unchanged.
            if (_cardFamily == CardFamily.ProIdPlus || _cardFamily == CardFamily.Eop)
            {
                // 32 hex characters correspond to a 16-byte value.
                if (fullSerialNumber.Length == 32)
                {
                    // When the first byte is 0xF0, the second byte is the number of hex characters
                    // to skip, not a byte count. For example, 0x18 skips 24 characters and keeps
                    // the last 8. A value above 32 makes Substring throw
                    // ArgumentOutOfRangeException.
                    if (serialNumber[0] == 0xF0)
                    {
                        cardSerialNumber = fullSerialNumber.Substring(serialNumber[1]);
                    }
                    else
                    {
                        // Keeps the last 16 characters, which are the last 8 bytes.
                        cardSerialNumber = fullSerialNumber.Substring(16);
                    }
                }
                else if (fullSerialNumber.Length > 16)
                {
                    // For other lengths above 16, the last 16 characters are kept. For example, a
                    // 40-character string yields characters 24 to 39.
                    cardSerialNumber = fullSerialNumber.Substring(fullSerialNumber.Length - 16);
                }
                else
                {
                    // A value of 16 characters or fewer is returned as is.
                    cardSerialNumber = fullSerialNumber;
                }
            }
            else
            {
                cardSerialNumber = fullSerialNumber;
            }

            return cardSerialNumber;
        }

        /// <summary>Get the 24-bytes smart card serial number.</summary>
        /// <param name="md">Minidriver context.</param>
        /// <returns>Card 24 bytes serial number as a hex string.</returns>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1119:StatementMustNotUseUnnecessaryParenthesis", Justification = "Reviewed.")]
        public string GetCardSerialNumber24(Minidriver md)
        {
            ThrowIfDisposed();
            if (md == null)
            {
                throw new ArgumentNullException("md");
            }

            // This method has no GUID fallback and no family trimming. Any error from
            // GetSerialNumber24 propagates.
            return BitConverter.ToString(md.GetSerialNumber24()).Replace("-", string.Empty).ToUpperInvariant();
        }
    }
}
