/*
 * Opens a PC/SC connection to the card in a named reader, selects an applet by AID and drives a
 * pinpad-based unblock of the PUK using the IOK. Create establishes the context and connects; in
 * shared mode it also begins a transaction that lasts until Dispose ends it. SelectApplet and
 * UnblockPukByIokSpe first check that the object is not disposed. UnblockPukByIokSpe generates a
 * random SPUK, builds two secure PIN entry blocks around it, hands them to the nested provider and
 * maps the final status word to a CardAuthStatus. Select and Transmit send raw APDUs over the
 * stored handle and active protocol.
 */
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Logging;
using Welmeno.CardManager.Card.Setting;
using Welmeno.CardManager.Card.SPE;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Card.Win32.PCSC;

namespace Welmeno.CardManager.Card.Util;

//******************************************************************************

public partial class EopSscdApplet : IDisposable
{
  private static readonly ILog _log = LogManager.GetLogger<EopSscdApplet>();
  /// <summary>
  /// Byte length of the random SPUK; the same value also fills the second entry block's PIN block
  /// field and insertion offsets, and its bits 0x0F pick the attempt count out of a status word.
  /// </summary>
  private const int _spukLength = 15;
  private bool _isDisposed = false;

  /// <summary>
  /// AID that SelectApplet passes to Select.
  /// </summary>
  private static readonly byte[] _aidSscd3 = { 0xA0, 0x00, 0x00, 0x00, 0x28, 0x80, 0x10, 0x37, 0x02, 0x02 };

  //****************************************************************************

  private readonly CardShareMode _cardShareMode = AssemblyConfig.CardExclusiveConnection ? CardShareMode.SCARD_SHARE_EXCLUSIVE : CardShareMode.SCARD_SHARE_SHARED;
  /// <summary>
  /// Dispose releases the handle before the context and nulls each one, so a second Dispose skips
  /// both.
  /// </summary>
  private SafeCardContext _cardContext;
  internal SafeCardHandle _cardHandle;
  /// <summary>
  /// Protocol negotiated by SCardConnect and passed to every SCardTransmit.
  /// </summary>
  private CardProtocol _activeProtocol;
  internal SpeEventDelegate _speEventDelegate;
  /// <summary>
  /// Started only in shared mode when Create is asked to keep the transaction alive; Dispose stops
  /// it before ending the transaction.
  /// </summary>
  private readonly KeepAliveTransactionThread _keepAliveTransactionThread = new();

  //****************************************************************************

  private EopSscdApplet()
  {
  } // EopSscdApplet

  //****************************************************************************

  public static EopSscdApplet Create(string readerName, bool keepAliveTransaction = false, SpeEventDelegate speEventDelegate = null)
  {
    // Rejects a null or empty reader name before any native resource is acquired.
    if (string.IsNullOrEmpty(readerName))
      throw new ArgumentNullException(nameof(readerName));

    var instance = new EopSscdApplet();
    try
    {
      instance._cardContext = Winscard.SCardEstablishContext(CardScope.SCARD_SCOPE_USER);

      instance._cardHandle = Winscard.SCardConnect(instance._cardContext, readerName,
        instance._cardShareMode, CardProtocol.SCARD_PROTOCOL_Tx, out instance._activeProtocol);

      // An exclusive connection, chosen by AssemblyConfig.CardExclusiveConnection, gets no
      // transaction; only a shared one is wrapped in one.
      if (instance._cardShareMode == CardShareMode.SCARD_SHARE_SHARED)
      {
        Winscard.SCardBeginTransaction(instance._cardHandle);
        if (keepAliveTransaction)
        {
          instance._keepAliveTransactionThread.Start(instance._cardHandle);
        }
      }

      instance._speEventDelegate = speEventDelegate;

    }
    catch (Exception)
    {
      // Dispose copes with a partly built instance: whatever handle or context exists is released,
      // and then the original exception is rethrown.
      instance.Dispose();
      throw;
    }

    return instance;
  } // Create

  //****************************************************************************

  public void Dispose()
  {
    // Set first, so any later SelectApplet or UnblockPukByIokSpe call throws
    // ObjectDisposedException.
    _isDisposed = true;

    if (_cardHandle != null)
    {
      try
      {
        // Stopping the keep-alive thread or ending the transaction may fail; the failure is only
        // logged as a warning, and the handle and context are still released.
        if (_cardShareMode == CardShareMode.SCARD_SHARE_SHARED)
        {
          _keepAliveTransactionThread.Stop();
          Winscard.SCardEndTransaction(_cardHandle, _cardHandle.DisconnectDisposition);
        }
      }
      catch (Exception exc)
      {
        _log.Warn(exc.ToString());
        // ignored
        // Transakci lze ukončit pouze v případě, že se provádí v aktuální chvíli.
      }

      _cardHandle.Dispose();
      _cardHandle = null;
    }

    if (_cardContext != null)
    {
      _cardContext.Dispose();
      _cardContext = null;
    }

    GC.SuppressFinalize(this);
  } // Dispose

  //****************************************************************************

  private void ThrowIfDisposed()
  {
    if (_isDisposed)
      throw new ObjectDisposedException("EopSscdApplet");
  } // ThrowIfDisposed

  //****************************************************************************

  public void SelectApplet()
  {
    ThrowIfDisposed();

    Select(_aidSscd3);
  } // SelectApplet

  //****************************************************************************

  public CardAuthStatus UnblockPukByIokSpe(PinInfo unblockPinInfo, PinInfo newPinInfo, out int attemptsRemaining, nint hwndParent)
  {
    ThrowIfDisposed();

    _log.EntryFormat($"{nameof(UnblockPukByIokSpe)}() <= {{0}}: {{1}}, {{2}}: {{3}}",
      nameof(unblockPinInfo), unblockPinInfo, nameof(newPinInfo), newPinInfo);

    if (unblockPinInfo == null)
      throw new ArgumentNullException(nameof(unblockPinInfo));

    if (newPinInfo == null)
      throw new ArgumentNullException(nameof(newPinInfo));

    // Only the IOK may authorize and only the PUK may be replaced, and neither may be a system
    // applet PIN.
    if (unblockPinInfo.IsSystemAppletPin || unblockPinInfo.Type != PinType.IOK)
      throw new ArgumentOutOfRangeException(nameof(unblockPinInfo), "Unrecognized SSCD applet PIN.");

    if (newPinInfo.IsSystemAppletPin || newPinInfo.Type != PinType.PUK)
      throw new ArgumentOutOfRangeException(nameof(newPinInfo), "Unrecognized SSCD applet PIN.");

    // Compared with true so that an unknown (null) pinpad capability is rejected as well.
    if (unblockPinInfo.Card.IsPinpadSupported != true)
      throw new NotSupportedException();

    var speProvider = new UnblockPukByIokSpeProvider(_cardHandle, _speEventDelegate);

    var speMode = SpeMode.Unblock;
    var pinLanguageId = AssemblyConfig.PinLanguageId;
    var authPinName = unblockPinInfo.Name;
    var newPinName = newPinInfo.Name;
    // -1 when the try limit is unknown; the provider gets it, and it is returned as
    // attemptsRemaining on new-PIN entry errors.
    var maxAttempts = unblockPinInfo.TryLimit ?? -1;

    // A fresh SPUK links the two steps: the first block sends it to the card with the entered IOK,
    // and the second presents it together with the new PUK.
    var spuk = GetRandomSpuk();
    var unblockSpukByIokSpeData = GetUnblockSpukByIokSpeData(pinLanguageId, unblockPinInfo, spuk);
    var unblockPukBySpukSpeData = GetUnblockPukBySpukSpeData(pinLanguageId, spuk, newPinInfo);

    var cardAuthStatus = CardAuthStatus.OK;
    attemptsRemaining = 0;

    // The provider may run several entry rounds; only the last status word comes back here.
    var swValue = speProvider.Execute(hwndParent, pinLanguageId, authPinName, newPinName, maxAttempts, speMode, unblockSpukByIokSpeData, unblockPukBySpukSpeData);

    // A verify-failure status word puts its low four bits into attemptsRemaining, while 0x6983
    // leaves it at 0. Zero gives SystemPinLocked and anything else gives WrongPin; for example, a
    // low nibble of 2 gives WrongPin with 2 attempts left.
    if (((ushort)swValue & 0xFFF0) == (ushort)Iso7816.StatusWords.SW_VERIFY_FAIL_MASK || swValue == 0x6983)
    {
      if (((ushort)swValue & 0xFFF0) == (ushort)Iso7816.StatusWords.SW_VERIFY_FAIL_MASK)
        attemptsRemaining = (int)swValue & _spukLength;

      cardAuthStatus = attemptsRemaining == 0 ? CardAuthStatus.SystemPinLocked : CardAuthStatus.WrongPin;
    }
    else if (swValue == StatusWord.SW_SPE_NOT_MATCH || swValue == StatusWord.SW_SPE_VALIDATION_BOUNDARY)
    {
      _log.Debug(swValue == StatusWord.SW_SPE_NOT_MATCH ?
        "Modify PIN operation failed because two “new PIN” entries do not match." :
        "User entered too short or too long PIN regarding MIN/MAX PIN Length.");
      // New-PIN entry errors report maxAttempts as the remaining count.
      attemptsRemaining = maxAttempts;
      cardAuthStatus = CardAuthStatus.WrongEntry;
    }
    else if (swValue == StatusWord.SW_SPE_CANCEL || swValue == 0x6480)
    {
      cardAuthStatus = CardAuthStatus.CancelByUser;
    }
    else if (swValue == 0x6400)
    {
      cardAuthStatus = CardAuthStatus.CancelByTimeout;
    }
    else if (swValue == StatusWord.SW_SPE_INVALID_PARAMETER)
    {
      // Invalid SPE parameters are logged and raised as a WinscardException with a fixed code
      // rather than as an ApduException.
      _log.ErrorFormat($"Unexpected card response - {"SW_SPE_INVALID_PARAMETER"} (SW: 0x{(ushort)swValue:X4}).");
      throw new WinscardException(unchecked((int)0x8010001F));
    }
    else if (swValue != StatusWord.SW_SUCCESS)
    {
      // Any other status word except success throws, so OK is returned only when the card reported
      // success.
      throw new ApduException((ushort)swValue);
    }

    // Success and cancellations are logged at exit level; wrong, locked and wrong-entry results
    // are logged as errors together with the attempt count.
    switch (cardAuthStatus)
    {
      case CardAuthStatus.OK:
      case CardAuthStatus.CancelByUser:
      case CardAuthStatus.CancelByTimeout:
        _log.ExitFormat($"{nameof(UnblockPukByIokSpe)}() => {{0}}", cardAuthStatus);
        break;
      default:
        _log.ErrorFormat($"{nameof(UnblockPukByIokSpe)}() => {{0}}, {{1}}: {{2}}", cardAuthStatus, nameof(attemptsRemaining), attemptsRemaining);
        break;
    }
    return cardAuthStatus;
  } // UnblockPukByIokSpe

  //****************************************************************************

  private byte[] GetRandomSpuk()
  {
    return Crypt.GetRandomNonZeroBytes(_spukLength);
  } // GetRandomSpuk

  /// <summary>
  /// The pinpad asks for the IOK once and inserts it at data offset 0. The APDU is an ISO 7816
  /// RESET RETRY COUNTER with P2 0x8F, and its data is MaxPinLength bytes of 0xFF for the PIN
  /// followed by the SPUK. Example: MaxPinLength 10 gives a 30-byte APDU with Lc 25 and the SPUK at
  /// 15..29. A null minimum or maximum length throws InvalidOperationException.
  /// </summary>
  private Pcsc10SpeData GetUnblockSpukByIokSpeData(PinLanguageId pinLanguageId, PinInfo unblockPinInfo, byte[] spuk)
  {
    Pcsc10SpeData unblockSpukByIokSpeData = new();
    unblockSpukByIokSpeData.FormatString = 0x82;
    unblockSpukByIokSpeData.PINBlockString = 0x0A;
    unblockSpukByIokSpeData.PINLengthFormat = 0x10;
    unblockSpukByIokSpeData.InsertionOffsetOld = 0x00;
    unblockSpukByIokSpeData.InsertionOffsetNew = 0x00;
    unblockSpukByIokSpeData.PINMinExtraDigit = (byte)unblockPinInfo.MinPinLength;
    unblockSpukByIokSpeData.PINMaxExtraDigit = (byte)unblockPinInfo.MaxPinLength;
    unblockSpukByIokSpeData.ConfirmPIN = 0x00;
    unblockSpukByIokSpeData.EntryValidationCondition = 0x02;
    unblockSpukByIokSpeData.NumberMessage = 0x01;
    unblockSpukByIokSpeData.LangId = (ushort)(pinLanguageId == PinLanguageId.Czech ? 0x0405 : 0x0409); // CZE : ENG
    unblockSpukByIokSpeData.MsgIndex1 = 0x00;

    unblockSpukByIokSpeData.Apdu = new byte[5 + unblockPinInfo.MaxPinLength.Value + spuk.Length];
    unblockSpukByIokSpeData.Apdu[0] = 0x00;
    unblockSpukByIokSpeData.Apdu[1] = 0x2C;
    unblockSpukByIokSpeData.Apdu[2] = 0x00;
    unblockSpukByIokSpeData.Apdu[3] = 0x8F;
    unblockSpukByIokSpeData.Apdu[4] = (byte)(unblockSpukByIokSpeData.Apdu.Length - 5);
    for (int i = 5; i < unblockSpukByIokSpeData.Apdu.Length; i++)
    {
      unblockSpukByIokSpeData.Apdu[i] = 0xFF;
    }
    spuk.CopyTo(unblockSpukByIokSpeData.Apdu, 5 + unblockPinInfo.MaxPinLength.Value);

    return unblockSpukByIokSpeData;
  } // GetUnblockSpukByIokSpeData

  /// <summary>
  /// Here the SPUK leads the data, and the new PUK, asked twice (ConfirmPIN 1, two messages), is
  /// inserted right after it at offset 15. Example: MaxPinLength 8 gives 28 bytes with Lc 23, the
  /// SPUK at 5..19 and the PIN area at 20..27.
  /// </summary>
  private Pcsc10SpeData GetUnblockPukBySpukSpeData(PinLanguageId pinLanguageId, byte[] spuk, PinInfo newPinInfo)
  {
    Pcsc10SpeData unblockPukBySpukSpeData = new();
    unblockPukBySpukSpeData.FormatString = 0x82;
    unblockPukBySpukSpeData.PINBlockString = _spukLength;
    unblockPukBySpukSpeData.PINLengthFormat = 0x10;
    unblockPukBySpukSpeData.InsertionOffsetOld = _spukLength;
    unblockPukBySpukSpeData.InsertionOffsetNew = _spukLength;
    unblockPukBySpukSpeData.PINMinExtraDigit = (byte)newPinInfo.MinPinLength;
    unblockPukBySpukSpeData.PINMaxExtraDigit = (byte)newPinInfo.MaxPinLength;
    unblockPukBySpukSpeData.ConfirmPIN = 0x01;
    unblockPukBySpukSpeData.EntryValidationCondition = 0x02;
    unblockPukBySpukSpeData.NumberMessage = 0x02;
    unblockPukBySpukSpeData.LangId = (ushort)(pinLanguageId == PinLanguageId.Czech ? 0x0405 : 0x0409); // CZE : ENG
    unblockPukBySpukSpeData.MsgIndex1 = 0x01;
    unblockPukBySpukSpeData.MsgIndex2 = 0x02;

    unblockPukBySpukSpeData.Apdu = new byte[5 + spuk.Length + newPinInfo.MaxPinLength.Value];
    unblockPukBySpukSpeData.Apdu[0] = 0x00;
    unblockPukBySpukSpeData.Apdu[1] = 0x2C;
    unblockPukBySpukSpeData.Apdu[2] = 0x00;
    unblockPukBySpukSpeData.Apdu[3] = 0x82;
    unblockPukBySpukSpeData.Apdu[4] = (byte)(unblockPukBySpukSpeData.Apdu.Length - 5);
    for (int i = 5; i < unblockPukBySpukSpeData.Apdu.Length; i++)
    {
      unblockPukBySpukSpeData.Apdu[i] = 0xFF;
    }
    spuk.CopyTo(unblockPukBySpukSpeData.Apdu, 5);

    return unblockPukBySpukSpeData;
  } // GetUnblockPukBySpukSpeData

  /// <summary>
  /// Builds an ISO 7816 SELECT by name (P1 0x04) whose P2 0x0C asks for no response data. Any
  /// status word other than success throws ApduException.
  /// </summary>
  internal void Select(byte[] aid)
  {
    var apduCommand = new byte[5 + aid.Length];
    apduCommand[0] = 0x00;
    apduCommand[1] = 0xA4;
    apduCommand[2] = 0x04;
    apduCommand[3] = 0x0C;
    apduCommand[4] = (byte)aid.Length;
    aid.CopyTo(apduCommand, 5);

    byte[] apduResponse;
    var swValue = Transmit(apduCommand, out apduResponse);
    if (swValue != (ushort)Iso7816.StatusWords.SW_SUCCESS)
    {
      throw new ApduException(swValue);
    }
  }// Select

  /// <summary>
  /// Follows ISO 7816 response chaining. SW1 0x61 stores the data without its two status bytes and
  /// sends GET RESPONSE with Le set to SW2. SW1 0x6C resends the command with Le set to SW2. Any
  /// other status word ends the loop, so the returned bytes end with the final status word.
  /// </summary>
  internal ushort Transmit(byte[] apduCommand, out byte[] apduResponse)
  {
    using (var writer = new MemoryStream(320))
    {
      byte[] buffer = new byte[320];
      var statusWord = (StatusWord)0xFFFF;
      uint apduResponseLength;
      for (; ; )
      {
        // Reset on every pass because SCardTransmit overwrites it with the received length.
        apduResponseLength = (uint)buffer.Length;
        statusWord = (StatusWord)Winscard.SCardTransmit(_cardHandle, _activeProtocol, apduCommand, buffer, ref apduResponseLength);

        if (statusWord.SW1 == 0x61)
        {
          writer.Write(buffer, 0, (int)apduResponseLength - 2);
          apduCommand = new byte[] { 0x00, 0xC0, 0x00, 0x00, statusWord.SW2 };
        }
        else if (statusWord.SW1 == 0x6C)
        {
          // Cloned so the caller's command array is not modified.
          apduCommand = (byte[])apduCommand.Clone();
          apduCommand[4] = statusWord.SW2;
        }
        else
        {
          break;
        }
        continue;
      }
      // The final chunk is written with its status bytes included, unlike the chained chunks
      // before it.
      writer.Write(buffer, 0, (int)apduResponseLength);

      apduResponse = writer.ToArray();
      return (ushort)statusWord;
    }
  } // Transmit
} // EopSscdApplet

//******************************************************************************
