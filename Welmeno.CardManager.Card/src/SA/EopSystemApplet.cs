using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Logging;
using Welmeno.CardManager.Card.Setting;
using Welmeno.CardManager.Card.SPE;
using Welmeno.CardManager.Card.Util;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Card.Win32.PCSC;

namespace Welmeno.CardManager.Card.SA;

//******************************************************************************

/// <summary>
/// System applet of the eOP card, which holds the card-wide IOK and DOK (PIN_ID.SA_ROLE_IOK and
/// PIN_ID.SA_ROLE_DOK). Talks ISO 7816-4 to the applet: VERIFY without data reads a code's state
/// and try counter, CHANGE REFERENCE DATA changes a code, RESET RETRY COUNTER unblocks the IOK with
/// the DOK. Codes are sent as ASCII digits padded with 0xFF to the maximum length, as the SSCD
/// applet takes them; on a PIN-pad reader they are typed on the pad (secure PIN entry).
/// </summary>
public class EopSystemApplet : IDisposable
{
  private static readonly ILog _log = LogManager.GetLogger<EopSystemApplet>();
  private bool _isDisposed = false;

  /// <summary>
  /// AID of the system applet that SelectApplet selects.
  /// </summary>
  private static readonly byte[] _aidSystemApplet = { 0xA0, 0x00, 0x00, 0x00, 0x28, 0x80, 0x10, 0x37, 0x01, 0x01 };

  /// <summary>
  /// Reference data numbers (P2 of VERIFY, CHANGE REFERENCE DATA and RESET RETRY COUNTER).
  /// </summary>
  private const byte _iokReference = 0x01;
  private const byte _dokReference = 0x02;

  /// <summary>
  /// Both codes are 4 to 10 digits. The IOK blocks after 3 wrong entries, the DOK after 10.
  /// </summary>
  private const int _iokMaxTryLimit = 3;
  private const int _dokMaxTryLimit = 10;
  private const int _pinMinLength = 4;
  private const int _pinMaxLength = 10;

  /// <summary>
  /// Reference data not usable: the code has not been set yet.
  /// </summary>
  private const ushort _swReferenceDataNotUsable = 0x6984;

  //****************************************************************************

  /// <summary>
  /// The PC/SC connection, its transaction and the APDU chaining are the SSCD applet's: both
  /// applets sit on the same card.
  /// </summary>
  private EopSscdApplet _connection;

  //****************************************************************************

  private EopSystemApplet()
  {
  } // EopSystemApplet

  //****************************************************************************

  public static EopSystemApplet Create(string readerName, bool keepAliveTransaction = false, SpeEventDelegate speEventDelegate = null)
  {
    var instance = new EopSystemApplet();
    instance._connection = EopSscdApplet.Create(readerName, keepAliveTransaction, speEventDelegate);
    return instance;
  } // Create

  //****************************************************************************

  public void Dispose()
  {
    _isDisposed = true;

    _connection?.Dispose();
    _connection = null;

    GC.SuppressFinalize(this);
  } // Dispose

  //****************************************************************************

  private void ThrowIfDisposed()
  {
    if (_isDisposed)
      throw new ObjectDisposedException("EopSystemApplet");
  } // ThrowIfDisposed

  //****************************************************************************

  public void SelectApplet()
  {
    ThrowIfDisposed();

    _connection.Select(_aidSystemApplet);
  } // SelectApplet

  //****************************************************************************

  public DokState GetDokState()
  {
    var swValue = GetReferenceStatus(_dokReference);
    return new DokState { IsInitialized = IsInitialized(swValue), IsBlocked = IsBlocked(swValue) };
  } // GetDokState

  public IokState GetIokState()
  {
    var swValue = GetReferenceStatus(_iokReference);
    return new IokState { IsInitialized = IsInitialized(swValue), IsBlocked = IsBlocked(swValue) };
  } // GetIokState

  public int? GetDokTryLimit() => GetTryLimit(GetReferenceStatus(_dokReference), _dokMaxTryLimit);

  public int? GetIokTryLimit() => GetTryLimit(GetReferenceStatus(_iokReference), _iokMaxTryLimit);

  public int GetDokMaxTryLimit() => _dokMaxTryLimit;

  public int GetIokMaxTryLimit() => _iokMaxTryLimit;

  public int GetDokMinLength() => _pinMinLength;

  public int GetIokMinLength() => _pinMinLength;

  public int GetDokMaxLength() => _pinMaxLength;

  public int GetIokMaxLength() => _pinMaxLength;

  //****************************************************************************

  /// <summary>
  /// Changes the IOK or DOK. With both values null the codes are typed on the PIN pad.
  /// </summary>
  public CardAuthStatus ChangePin(PinInfo pinInfo, byte[] oldPinData, byte[] newPinData, out int attemptsRemaining, nint hwndParent)
  {
    ThrowIfDisposed();

    _log.EntryFormat($"{nameof(ChangePin)}() <= {{0}}: {{1}}", nameof(pinInfo), pinInfo);

    if (pinInfo == null)
      throw new ArgumentNullException(nameof(pinInfo));

    var reference = GetReference(pinInfo);
    var maxLength = pinInfo.MaxPinLength ?? _pinMaxLength;
    // 0x24 CHANGE REFERENCE DATA, P1 0x00: the data is the current code followed by the new one.
    var header = new byte[] { 0x00, 0x24, 0x00, reference };

    ushort swValue;
    if (oldPinData == null && newPinData == null)
    {
      swValue = ExecuteSpe(hwndParent, SpeMode.Change, pinInfo, pinInfo, header, maxLength);
    }
    else
    {
      swValue = _connection.Transmit(BuildApdu(header, oldPinData, maxLength, newPinData, maxLength), out _);
    }

    var cardAuthStatus = GetCardAuthStatus(swValue, pinInfo.TryLimit ?? -1, out attemptsRemaining);
    LogExit(nameof(ChangePin), cardAuthStatus, attemptsRemaining);
    return cardAuthStatus;
  } // ChangePin

  //****************************************************************************

  /// <summary>
  /// Unblocks the IOK with the DOK and sets its new value. With both values null the codes are
  /// typed on the PIN pad.
  /// </summary>
  public CardAuthStatus UnblockPin(PinInfo unblockPinInfo, byte[] unblockPinData, PinInfo newPinInfo, byte[] newPinData, out int attemptsRemaining, nint hwndParent)
  {
    ThrowIfDisposed();

    _log.EntryFormat($"{nameof(UnblockPin)}() <= {{0}}: {{1}}, {{2}}: {{3}}",
      nameof(unblockPinInfo), unblockPinInfo, nameof(newPinInfo), newPinInfo);

    if (unblockPinInfo == null)
      throw new ArgumentNullException(nameof(unblockPinInfo));

    if (newPinInfo == null)
      throw new ArgumentNullException(nameof(newPinInfo));

    if (unblockPinInfo.Id != PIN_ID.SA_ROLE_DOK || newPinInfo.Id != PIN_ID.SA_ROLE_IOK)
      throw new ArgumentOutOfRangeException(nameof(newPinInfo), "Combination of PINs not allowed.");

    var unblockMaxLength = unblockPinInfo.MaxPinLength ?? _pinMaxLength;
    var newMaxLength = newPinInfo.MaxPinLength ?? _pinMaxLength;
    // 0x2C RESET RETRY COUNTER, P1 0x00: the data is the resetting code followed by the new code.
    var header = new byte[] { 0x00, 0x2C, 0x00, GetReference(newPinInfo) };

    ushort swValue;
    if (unblockPinData == null && newPinData == null)
    {
      swValue = ExecuteSpe(hwndParent, SpeMode.Unblock, unblockPinInfo, newPinInfo, header, unblockMaxLength, newMaxLength);
    }
    else
    {
      swValue = _connection.Transmit(BuildApdu(header, unblockPinData, unblockMaxLength, newPinData, newMaxLength), out _);
    }

    // A wrong entry counts against the DOK, so its counter is the one reported.
    var cardAuthStatus = GetCardAuthStatus(swValue, unblockPinInfo.TryLimit ?? -1, out attemptsRemaining);
    LogExit(nameof(UnblockPin), cardAuthStatus, attemptsRemaining);
    return cardAuthStatus;
  } // UnblockPin

  //****************************************************************************

  private static byte GetReference(PinInfo pinInfo)
  {
    switch (pinInfo.Id)
    {
      case PIN_ID.SA_ROLE_IOK:
        return _iokReference;
      case PIN_ID.SA_ROLE_DOK:
        return _dokReference;
      default:
        throw new ArgumentOutOfRangeException(nameof(pinInfo), "Unrecognized system applet PIN.");
    }
  } // GetReference

  /// <summary>
  /// VERIFY without data: the card answers with the code's state and does not count a try.
  /// </summary>
  private ushort GetReferenceStatus(byte reference)
  {
    ThrowIfDisposed();

    return _connection.Transmit(new byte[] { 0x00, 0x20, 0x00, reference }, out _);
  } // GetReferenceStatus

  private static bool IsVerifyFail(ushort swValue) => (swValue & 0xFFF0) == (ushort)Iso7816.StatusWords.SW_VERIFY_FAIL_MASK;

  private static bool? IsInitialized(ushort swValue)
  {
    if (swValue == _swReferenceDataNotUsable)
      return false;

    if (swValue == (ushort)Iso7816.StatusWords.SW_SUCCESS || swValue == StatusWord.SW_PIN_BLOCKED || IsVerifyFail(swValue))
      return true;

    return null;
  } // IsInitialized

  private static bool? IsBlocked(ushort swValue)
  {
    if (swValue == StatusWord.SW_PIN_BLOCKED || swValue == StatusWord.SW_WRONG_PIN)
      return true;

    if (swValue == (ushort)Iso7816.StatusWords.SW_SUCCESS || swValue == _swReferenceDataNotUsable || IsVerifyFail(swValue))
      return false;

    return null;
  } // IsBlocked

  /// <summary>
  /// 63Cx gives x tries; a blocked code has none; a code already verified in this session has its
  /// counter reset to the maximum.
  /// </summary>
  private static int? GetTryLimit(ushort swValue, int maxTryLimit)
  {
    if (IsVerifyFail(swValue))
      return swValue & 0x0F;

    if (swValue == StatusWord.SW_PIN_BLOCKED)
      return 0;

    if (swValue == (ushort)Iso7816.StatusWords.SW_SUCCESS)
      return maxTryLimit;

    return null;
  } // GetTryLimit

  /// <summary>
  /// Maps the status word of a change or unblock as UnblockPukByIokSpe of the SSCD applet does.
  /// </summary>
  private static CardAuthStatus GetCardAuthStatus(ushort swValue, int tryLimit, out int attemptsRemaining)
  {
    attemptsRemaining = 0;

    if (IsVerifyFail(swValue) || swValue == StatusWord.SW_PIN_BLOCKED)
    {
      if (IsVerifyFail(swValue))
        attemptsRemaining = swValue & 0x0F;

      return attemptsRemaining == 0 ? CardAuthStatus.Blocked : CardAuthStatus.WrongEntry;
    }

    if (swValue == StatusWord.SW_SPE_NOT_MATCH || swValue == StatusWord.SW_SPE_VALIDATION_BOUNDARY)
    {
      // A mismatch or a length error costs no try.
      attemptsRemaining = tryLimit;
      return CardAuthStatus.WrongEntry;
    }

    if (swValue == StatusWord.SW_SPE_CANCEL || swValue == StatusWord.SW_SPE_CANCEL_BY_APP)
      return CardAuthStatus.CancelByUser;

    if (swValue == StatusWord.SW_SPE_TIMEOUT)
      return CardAuthStatus.CancelByTimeout;

    if (swValue == StatusWord.SW_SPE_INVALID_PARAMETER)
    {
      _log.ErrorFormat($"Unexpected card response - {"SW_SPE_INVALID_PARAMETER"} (SW: 0x{swValue:X4}).");
      throw new WinscardException(WinscardError.SCARD_E_UNEXPECTED);
    }

    if (swValue != StatusWord.SW_SUCCESS)
      throw new ApduException(swValue);

    return CardAuthStatus.OK;
  } // GetCardAuthStatus

  private static void LogExit(string method, CardAuthStatus cardAuthStatus, int attemptsRemaining)
  {
    switch (cardAuthStatus)
    {
      case CardAuthStatus.OK:
      case CardAuthStatus.CancelByUser:
      case CardAuthStatus.CancelByTimeout:
        _log.ExitFormat($"{method}() => {{0}}", cardAuthStatus);
        break;
      default:
        _log.ErrorFormat($"{method}() => {{0}}, {{1}}: {{2}}", cardAuthStatus, nameof(attemptsRemaining), attemptsRemaining);
        break;
    }
  } // LogExit

  //****************************************************************************

  /// <summary>
  /// Header, then each code as ASCII digits padded with 0xFF to its maximum length.
  /// </summary>
  private static byte[] BuildApdu(byte[] header, byte[] firstPinData, int firstMaxLength, byte[] secondPinData, int secondMaxLength)
  {
    if (firstPinData == null || firstPinData.Length == 0)
      throw new ArgumentNullException(nameof(firstPinData));

    if (secondPinData == null || secondPinData.Length == 0)
      throw new ArgumentNullException(nameof(secondPinData));

    if (firstPinData.Length > firstMaxLength || secondPinData.Length > secondMaxLength)
      throw new ArgumentOutOfRangeException(nameof(secondPinData), "PIN too long.");

    var apdu = new byte[5 + firstMaxLength + secondMaxLength];
    header.CopyTo(apdu, 0);
    apdu[4] = (byte)(firstMaxLength + secondMaxLength);
    for (int i = 5; i < apdu.Length; i++)
    {
      apdu[i] = 0xFF;
    }
    firstPinData.CopyTo(apdu, 5);
    secondPinData.CopyTo(apdu, 5 + firstMaxLength);

    return apdu;
  } // BuildApdu

  /// <summary>
  /// Lets the PIN pad fill in both codes of the command: the first at offset 0, the second after
  /// the first's maximum length, the second entered twice.
  /// </summary>
  private ushort ExecuteSpe(nint hwndParent, SpeMode speMode, PinInfo authPinInfo, PinInfo newPinInfo, byte[] header, int firstMaxLength, int? secondMaxLength = null)
  {
    var pinLanguageId = AssemblyConfig.PinLanguageId;
    var newMaxLength = secondMaxLength ?? firstMaxLength;

    Pcsc10SpeData speData = new();
    speData.FormatString = 0x82;
    speData.PINBlockString = (byte)firstMaxLength;
    speData.PINLengthFormat = 0x10;
    speData.InsertionOffsetOld = 0x00;
    speData.InsertionOffsetNew = (byte)firstMaxLength;
    speData.PINMinExtraDigit = (byte)(newPinInfo.MinPinLength ?? _pinMinLength);
    speData.PINMaxExtraDigit = (byte)newMaxLength;
    speData.ConfirmPIN = 0x03;
    speData.EntryValidationCondition = 0x02;
    speData.NumberMessage = 0x03;
    speData.LangId = (ushort)(pinLanguageId == PinLanguageId.Czech ? 0x0405 : 0x0409); // CZE : ENG
    speData.MsgIndex1 = 0x00;
    speData.MsgIndex2 = 0x01;
    speData.MsgIndex3 = 0x02;

    speData.Apdu = new byte[5 + firstMaxLength + newMaxLength];
    header.CopyTo(speData.Apdu, 0);
    speData.Apdu[4] = (byte)(speData.Apdu.Length - 5);
    for (int i = 5; i < speData.Apdu.Length; i++)
    {
      speData.Apdu[i] = 0xFF;
    }

    var speProvider = new SpeProvider(_connection._cardHandle, _connection._speEventDelegate);
    return speProvider.Execute(hwndParent, pinLanguageId, authPinInfo.Name, newPinInfo.Name,
      authPinInfo.TryLimit ?? -1, speMode, speData);
  } // ExecuteSpe
} // EopSystemApplet

//******************************************************************************
