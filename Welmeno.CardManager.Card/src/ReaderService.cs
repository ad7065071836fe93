/*
 * Queries PC/SC for the reader list and for a snapshot of one reader and the card in it.
 * GetReaderInfo opens a user-scope context and reads the reader state without waiting. It then
 * connects exclusively or shared, as configured, and reads the reader attributes and the ATR.
 * RecognizeCard turns the ATR into a card name, card module, module path and version, detected
 * family and type, and a support verdict from the configured families. Tolerated card-side
 * failures only leave the ReaderInfo partly filled, every result carries a diagnostic message
 * built from the last caught code, and both handles are disposed in finally.
 */
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Logging;
using Welmeno.CardManager.Card.Setting;
using Welmeno.CardManager.Card.Util;
using Welmeno.CardManager.Card.Win32;
using Welmeno.CardManager.Card.Win32.PCSC;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Welmeno.CardManager.Card
{
    public class ReaderService : IReaderService
    {
        private readonly ILog _log;

        public ReaderService()
        {
            _log = LogManager.GetLogger<ReaderService>();
        }

        /// <summary>
        /// Returns the raw reader names from a user-scope context that lives only for the listing
        /// call; failures propagate to the caller.
        /// </summary>
        public string[] GetReaderNames(CancellationToken cancellationToken)
        {
            _log.Entry("GetReaderNames() <=");
            string[] readers = null;

            try
            {
                using (var hContext = Winscard.SCardEstablishContext(CardScope.SCARD_SCOPE_USER))
                {
                    readers = Winscard.SCardListReaders(hContext);
                }
            }
            finally
            {
                // Runs in finally so the list is logged even when listing throws; a null or empty
                // result is shown as (none).
                _log.Debug(() =>
                {
                    var b = new StringBuilder("Readers:");
                    if (readers == null || readers.Length == 0)
                    {
                        b.Append(" (none)");
                    }
                    else
                    {
                        foreach (var item in readers)
                        {
                            b.AppendFormat("{0}  {1}", Environment.NewLine, item);
                        }
                    }
                    return b.ToString();
                });
            }

            _log.Exit("GetReaderNames() =>");
            return readers;
        }

        /// <summary>
        /// Returns a ReaderInfo even when the card is shared elsewhere, unresponsive, removed or
        /// lacks a feature. Other PC/SC errors and cancellation propagate after the handles are
        /// released. A null or empty reader name is rejected before any PC/SC call.
        /// </summary>
        public ReaderInfo GetReaderInfo(string readerName, CancellationToken cancellationToken)
        {
            _log.EntryFormat("GetReaderInfo() <= {0}: {1}", "readerName", readerName);

            if (string.IsNullOrEmpty(readerName))
            {
                throw new ArgumentNullException("readerName");
            }

            var readerInfo = new ReaderInfo();
            SafeCardContext hContext = null;
            SafeCardHandle hCard = null;
            // Stays 0 unless a tolerated WinscardException is caught, and becomes the code shown
            // in PcscDiagMessage.
            var hResult = 0;
            // Set when the ATR came from the status query and the card was recognized early, so
            // RecognizeCard runs at most once.
            var cardRecognized = false;

            try
            {
                readerInfo.Name = readerName;
                // The communication type is fixed: every reader here is reached through PC/SC.
                readerInfo.CommunicationType = "PC/SC";

                // Exclusive mode needs no transaction around the attribute reads; only shared mode
                // brackets them with Begin/EndTransaction below.
                var dwShareMode = AssemblyConfig.CardExclusiveConnection ?
                    CardShareMode.SCARD_SHARE_EXCLUSIVE : CardShareMode.SCARD_SHARE_SHARED;

                // Either T=0 or T=1 is accepted; the negotiated protocol comes back in
                // dwActiveProtocol.
                var dwPreferredProtocols = CardProtocol.SCARD_PROTOCOL_T0 | CardProtocol.SCARD_PROTOCOL_T1;
                CardProtocol dwActiveProtocol;
                byte[] atr = null;

                // Establish context
                hContext = Winscard.SCardEstablishContext(CardScope.SCARD_SCOPE_USER);

                // Get reader state
                var readerStates = new[]
                {
                    new SCARD_READERSTATE {szReader = readerName}
                };

                // A zero timeout makes this a query of the current state rather than a wait for a
                // change.
                Winscard.SCardGetStatusChange(hContext, 0, readerStates);

                // The early path needs a present, non-mute card with a non-empty ATR, and copies
                // only the first cbAtr bytes; for example, cbAtr 19 keeps 19 bytes of rgbAtr.
                // Otherwise atr stays null and is read from the connected card later.
                if (readerStates[0].dwEventState.HasFlag(CardState.SCARD_STATE_CHANGED) &&
                    readerStates[0].dwEventState.HasFlag(CardState.SCARD_STATE_PRESENT) &&
                    !readerStates[0].dwEventState.HasFlag(CardState.SCARD_STATE_MUTE) &&
                    readerStates[0].cbAtr > 0)
                {
                    atr = readerStates[0].rgbAtr.Take((int)readerStates[0].cbAtr).ToArray();
                    RecognizeCard(readerInfo, hContext, atr);
                    cardRecognized = true;
                }

                // Cancellation is checked only between steps; an OperationCanceledException skips
                // the catch below but still passes through finally.
                cancellationToken.ThrowIfCancellationRequested();

                // Connect
                hCard = Winscard.SCardConnect(hContext, readerName, dwShareMode,
                    dwPreferredProtocols, out dwActiveProtocol);

                cancellationToken.ThrowIfCancellationRequested();

                // In shared mode the card is held in a transaction for the attribute reads.
                if (dwShareMode == CardShareMode.SCARD_SHARE_SHARED)
                {
                    Winscard.SCardBeginTransaction(hCard);
                }

                // Fallback when the status query gave no usable ATR.
                if (atr == null)
                {
                    atr = Winscard.SCardGetAttribAsBytes(hContext, hCard, CardAttributeId.SCARD_ATTR_ATR_STRING);
                }

                GetReaderAttributes(readerInfo, hContext, hCard);

                if (dwShareMode == CardShareMode.SCARD_SHARE_SHARED)
                {
                    Winscard.SCardEndTransaction(hCard, hCard.DisconnectDisposition);
                }

                // A card found only after connecting is recognized after the transaction has
                // ended.
                if (!cardRecognized)
                {
                    RecognizeCard(readerInfo, hContext, atr);
                }
            }
            catch (WinscardException ex)
            {
                // Kept so the diagnostic message reports the tolerated error.
                hResult = ex.HResult;

                // These four codes mean the card is in use, lacks a feature, is unresponsive or is
                // gone. They are logged and the partly filled ReaderInfo is returned; any other
                // code is rethrown unchanged.
                switch (ex.HResult)
                {
                    case Win32Error.SCARD_E_SHARING_VIOLATION:
                    case Win32Error.SCARD_E_UNSUPPORTED_FEATURE:
                    case Win32Error.SCARD_W_UNRESPONSIVE_CARD:
                    case Win32Error.SCARD_W_REMOVED_CARD:
                        _log.Warn(ex.ToString());
                        break;

                    default:
                        throw;
                }
            }
            finally
            {
                // Built on every path. With hResult 0 it reads "0 - <system text>."; a negative
                // code prints as hex, so SCARD_E_SHARING_VIOLATION gives "0x8010000B - <system
                // text>.".
                var win32Ex = new Win32Exception(hResult);
                readerInfo.PcscDiagMessage = string.Format("{0} - {1}.",
                    hResult < 0 ? ("0x" + hResult.ToString("X8")) : hResult.ToString(),
                    win32Ex.Message);

                // The card handle is released before the context it was connected through.
                if (hCard != null)
                {
                    hCard.Dispose();
                }

                if (hContext != null)
                {
                    hContext.Dispose();
                }

                _log.Debug(() =>
                {
                    var b = new StringBuilder("ReaderInfo:");
                    b.AppendFormat("{0}  Name:              {1}", Environment.NewLine, readerInfo.Name);
                    b.AppendFormat("{0}  IsCardPresent:     {1}", Environment.NewLine, readerInfo.IsCardPresent);
                    b.AppendFormat("{0}  IsCardSupported:   {1}", Environment.NewLine, readerInfo.IsCardSupported);
                    b.AppendFormat("{0}  CardFamily:        {1}", Environment.NewLine, readerInfo.CardFamily);
                    b.AppendFormat("{0}  CardType:          {1}", Environment.NewLine, readerInfo.CardType);
                    b.AppendFormat("{0}  CardAtr:           {1}", Environment.NewLine, readerInfo.CardAtr);
                    b.AppendFormat("{0}  CardName:          {1}", Environment.NewLine, readerInfo.CardName);
                    b.AppendFormat("{0}  CardModuleName:    {1}", Environment.NewLine, readerInfo.CardModuleName);
                    b.AppendFormat("{0}  CardModulePath:    {1}", Environment.NewLine, readerInfo.CardModulePath);
                    b.AppendFormat("{0}  CardModuleVersion: {1}", Environment.NewLine, readerInfo.CardModuleVersion);
                    b.AppendFormat("{0}  CommunicationType: {1}", Environment.NewLine, readerInfo.CommunicationType);
                    b.AppendFormat("{0}  ChannelId:         {1}", Environment.NewLine, readerInfo.ChannelId);
                    b.AppendFormat("{0}  VendorName:        {1}", Environment.NewLine, readerInfo.VendorName);
                    b.AppendFormat("{0}  VendorIfdType:     {1}", Environment.NewLine, readerInfo.VendorIfdType);
                    b.AppendFormat("{0}  VendorIfdVersion:  {1}", Environment.NewLine, readerInfo.VendorIfdVersion);
                    b.AppendFormat("{0}  PcscDiagMessage:   {1}", Environment.NewLine, readerInfo.PcscDiagMessage);
                    return b.ToString();
                });
            }

            _log.Exit("GetReaderInfo() =>");
            return readerInfo;
        }

        /// <summary>
        /// All four reads share one try, so the first failure leaves that attribute and every later
        /// one unset; the failure is only logged, never rethrown.
        /// </summary>
        private void GetReaderAttributes(ReaderInfo readerInfo, SafeCardContext context, SafeCardHandle card)
        {
            try
            {
                readerInfo.ChannelId = ChannelIdToString(
                    Winscard.SCardGetAttribAsDword(context, card, CardAttributeId.SCARD_ATTR_CHANNEL_ID));

                readerInfo.VendorName = Winscard.SCardGetAttribAsString(context, card, CardAttributeId.SCARD_ATTR_VENDOR_NAME);
                readerInfo.VendorIfdType = Winscard.SCardGetAttribAsString(context, card, CardAttributeId.SCARD_ATTR_VENDOR_IFD_TYPE);

                readerInfo.VendorIfdVersion = VendorIfdVersionToString(
                    Winscard.SCardGetAttribAsDword(context, card, CardAttributeId.SCARD_ATTR_VENDOR_IFD_VERSION));
            }
            catch (Exception ex)
            {
                _log.Warn(ex.ToString());
            }
        }

        /// <summary>
        /// Marks the card present and stores its ATR before any lookup, so an ATR with no name from
        /// SCardListCards still reports a present card with only the ATR filled. The first matching
        /// name drives the module lookup. ERROR_FILE_NOT_FOUND from these steps stops filling the
        /// remaining fields without failing the call; other WinscardExceptions propagate.
        /// </summary>
        private void RecognizeCard(ReaderInfo readerInfo, SafeCardContext context, byte[] atr)
        {
            readerInfo.IsCardPresent = true;
            readerInfo.CardAtr = new ATR(atr);
            var cardNames = Winscard.SCardListCards(context, atr);

            if (cardNames.Length > 0)
            {
                try
                {
                    readerInfo.CardName = cardNames[0]; // First matching card
                    readerInfo.CardModuleName = Winscard.SCardGetCardTypeProviderName(context,
                        readerInfo.CardName, CardProviderId.SCARD_PROVIDER_CARD_MODULE);
                    // Both helpers return null instead of throwing. A module that cannot be loaded
                    // leaves path and version empty, while family, type and support are still
                    // computed.
                    readerInfo.CardModulePath = GetCardModulePath(readerInfo.CardModuleName);
                    readerInfo.CardModuleVersion = GetCardModuleVersion(readerInfo.CardModulePath);
                    readerInfo.CardFamily = DetectCard.GetFamily(readerInfo.CardName,
                        readerInfo.CardModuleName, readerInfo.Name);
                    readerInfo.CardType = DetectCard.GetType(readerInfo.CardName,
                        readerInfo.CardModuleName, readerInfo.Name);
                    readerInfo.IsCardSupported = IsCardSupported(readerInfo);
                }
                catch (WinscardException ex)
                {
                    if (ex.HResult != Win32Error.ERROR_FILE_NOT_FOUND)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the module by name and asks the loader for its file path; the handle is freed on
        /// leaving the using block. With a 512-character buffer, a return of 0 is a failure and a
        /// return at or above the capacity is treated as a truncated path. Any failure is logged
        /// and yields null.
        /// </summary>
        private string GetCardModulePath(string cardModuleName)
        {
            string cardModulePath = null;

            try
            {
                using (var hModule = Win32Native.LoadLibrary(cardModuleName))
                {
                    if (hModule.IsInvalid)
                    {
                        throw new Win32ExceptionEx(Marshal.GetLastWin32Error());
                    }

                    var sb = new StringBuilder(512);
                    var ret = Win32Native.GetModuleFileName(hModule, sb, sb.Capacity);

                    if (ret == 0 || ret >= sb.Capacity)
                    {
                        throw new Win32ExceptionEx(Marshal.GetLastWin32Error());
                    }

                    cardModulePath = sb.ToString();
                }
            }
            catch (Exception ex)
            {
                _log.Warn(ex.ToString());
            }

            return cardModulePath;
        }

        /// <summary>
        /// Reads FileVersion from the module file's version resource; any failure is logged as a
        /// warning and yields null.
        /// </summary>
        private string GetCardModuleVersion(string cardModulePath)
        {
            string cardModuleVersion = null;

            try
            {
                var fvi = FileVersionInfo.GetVersionInfo(cardModulePath);
                cardModuleVersion = fvi.FileVersion;
            }
            catch (Exception ex)
            {
                _log.Warn(ex.ToString());
            }

            return cardModuleVersion;
        }

        /// <summary>
        /// Adds one result per configured family flag and returns true if any is true;
        /// FirstOrDefault gives false when none is. A zero setting adds true, so any card passes.
        /// Example: with the setting Eop|ProIdPlus, a ProIdPlus card gives [false, true] and so
        /// true, while an MsVirtualCard card gives [false, false] and so false.
        /// </summary>
        private bool IsCardSupported(ReaderInfo readerInfo)
        {
            var configCardFamilies = AssemblyConfig.CardFamily;
            var resultList = new List<bool>();

            _log.Debug(() => $"Allowed card families: {configCardFamilies}");

            if ((int)configCardFamilies == 0)
            {
                resultList.Add(true);
            }

            if (configCardFamilies.HasFlag(CardFamily.Eop))
            {
                resultList.Add(readerInfo.CardFamily == CardFamily.Eop);
            }

            if (configCardFamilies.HasFlag(CardFamily.ProIdPlus))
            {
                resultList.Add(readerInfo.CardFamily == CardFamily.ProIdPlus);
            }

            if (configCardFamilies.HasFlag(CardFamily.MsVirtualCard))
            {
                resultList.Add(readerInfo.CardFamily == CardFamily.MsVirtualCard);
            }

            if (configCardFamilies.HasFlag(CardFamily.MsWindowsHello))
            {
                resultList.Add(readerInfo.CardFamily == CardFamily.MsWindowsHello);
            }

            return resultList.FirstOrDefault(x => x);
        }

        /// <summary>
        /// The top byte is major, the next byte minor and the low 16 bits the build: 0x01020003
        /// gives "1.2.3".
        /// </summary>
        private string VendorIfdVersionToString(uint version)
        {
            return string.Format("{0}.{1}.{2}", version >> 24, (version >> 16) & 0xFF, version & 0xFFFF);
        }

        /// <summary>
        /// The high word selects the channel type and the low word is the port: 0x00200001 gives
        /// "USB 1". An unknown type, including one with several type bits set, prints the whole
        /// value as eight hex digits: 0x00030002 gives "0x00030002".
        /// </summary>
        private string ChannelIdToString(uint channelId)
        {
            string channelIdStr;
            var dev = (int)(channelId >> 16);
            var port = (int)(channelId & 0xFFFF);

            switch (dev)
            {
                case 0x0001:
                    channelIdStr = string.Format("COM {0}", port);
                    break;

                case 0x0002:
                    channelIdStr = string.Format("LPT {0}", port);
                    break;

                case 0x0004:
                    channelIdStr = string.Format("PS/2 {0}", port);
                    break;

                case 0x0008:
                    channelIdStr = string.Format("SCSI {0}", port);
                    break;

                case 0x0010:
                    channelIdStr = string.Format("IDE {0}", port);
                    break;

                case 0x0020:
                    channelIdStr = string.Format("USB {0}", port);
                    break;

                case 0x0040:
                    channelIdStr = string.Format("PCMCIA {0}", port);
                    break;

                case 0x0080:
                    channelIdStr = string.Format("TPM {0}", port);
                    break;

                case 0x0100:
                    channelIdStr = string.Format("NFC {0}", port);
                    break;

                case 0x0200:
                    channelIdStr = string.Format("UICC {0}", port);
                    break;

                case 0x0400:
                    channelIdStr = string.Format("NGC {0}", port);
                    break;

                case 0x0800:
                    channelIdStr = string.Format("EMBEDDEDSE {0}", port);
                    break;

                default:
                    channelIdStr = string.Format("0x{0:X8}", channelId);
                    break;
            }

            return channelIdStr;
        }
    }
}
