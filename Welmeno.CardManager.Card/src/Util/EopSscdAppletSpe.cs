/*
 * Runs the two-step pinpad exchange that unblocks the PUK with the IOK and reports progress
 * through SPE events. Execute raises a start event, loops over the two entry blocks and raises a
 * finish event even when an exception escapes. With an event delegate present, a wrong or badly
 * sized entry raises a restart event and begins a new round from the first block. Without one, a
 * failed first step or any second-step result ends the loop.
 */
using Welmeno.CardManager.Card.Logging;
using Welmeno.CardManager.Card.SPE;
using Welmeno.CardManager.Card.Setting;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Card.Win32.PCSC;

namespace Welmeno.CardManager.Card.Util;

//******************************************************************************

public partial class EopSscdApplet
{
  ///******************************************************************************

  private class UnblockPukByIokSpeProvider : SpeProvider
  {
    internal UnblockPukByIokSpeProvider(SafeCardHandle cardHandle, SpeEventDelegate speEventDelegate)
      : base(cardHandle, speEventDelegate)
    {
    } // UnblockPukByIokSpeProvider

    internal ushort Execute(nint hwndParent, PinLanguageId pinLanguageId, PinName authPinName, PinName newPinName, int maxAttempts,
      SpeMode speMode, Pcsc10SpeData speData1, Pcsc10SpeData speData2)
    {
      // Clears any earlier cancel request before entry starts.
      Interlocked.Exchange(ref _speCancelRequest, 0);

      StatusWord swValue;

      var startSpeEvent = new StartSpeEvent(speMode, authPinName, newPinName, maxAttempts, hwndParent, pinLanguageId, _speHwCapabilities, _speCancelRequestDelegate);
      InvokeSpeEvent(startSpeEvent);
      try
      {
        for (; ; )
        {
          _log.Debug("Unblock PUK by IOK - part 1");
          swValue = Execute(speData1, false);

          if (_speEventDelegate != null)
          {
            // A wrong IOK with a non-zero low nibble restarts the round and reports that many
            // attempts left. With no attempts left, the status word falls through and ends the
            // loop.
            if (((ushort)swValue & 0xFFF0) == (ushort)Iso7816.StatusWords.SW_VERIFY_FAIL_MASK &&
              (ushort)swValue >= (ushort)Iso7816.StatusWords.SW_VERIFY_FAIL_MASK + 1)
            {
              var restartSpeEvent = new RestartSpeEvent(WrongPinStatus.IncorrectEntry, (ushort)swValue & 0x0F);
              InvokeSpeEvent(restartSpeEvent);
              continue; // wrong PIN
            }
            if (swValue == StatusWord.SW_SPE_VALIDATION_BOUNDARY)
            {
              var restartSpeEvent = new RestartSpeEvent(WrongPinStatus.EntryTooShortOrLong, 0);
              InvokeSpeEvent(restartSpeEvent);
              continue; // too short or long new PIN
            }
          }

          // Any other failure of step one, such as a cancel, timeout or lock, ends the loop, and
          // its status word is returned for mapping.
          if (swValue != StatusWord.SW_SUCCESS)
            break;

          _log.Debug("Unblock PUK by IOK - part 2");

          // Po zadání IOK je na SC nutno stisknout Enter / OK
          if (_speHwCapabilities.HasFlag(SpeHwCapabilities.KeyPress))
          {
            // Raised before the second entry only when the hardware reports KeyPress capability.
            var keyPressSpeEvent = new KeyPressSpeEvent(SpeKeyPressType.NextEntry);
            InvokeSpeEvent(keyPressSpeEvent);
          }

          swValue = Execute(speData2, false);

          if (_speEventDelegate == null)
            break;

          // A verify failure in step two is logged as an invalid SPUK and thrown, not retried.
          if (((ushort)swValue & 0xFFF0) == (ushort)Iso7816.StatusWords.SW_VERIFY_FAIL_MASK)
          {
            _log.ErrorFormat($"Unexpected card response - Invalid SPUK (SW: 0x{swValue:X4}).");
            throw new WinscardException(unchecked((int)0x8010001F));
          }
          // A mismatch restarts from step one, so the user enters the IOK again as well as the new
          // PUK.
          if (swValue == StatusWord.SW_SPE_NOT_MATCH)
          {
            var restartSpeEvent = new RestartSpeEvent(WrongPinStatus.EntriesNotMatch, 0);
            InvokeSpeEvent(restartSpeEvent);
            continue; // Nová a potvrzovací nová hodnota "nejsou stejné"
          }
          if (swValue == StatusWord.SW_SPE_VALIDATION_BOUNDARY)
          {
            var restartSpeEvent = new RestartSpeEvent(WrongPinStatus.EntryTooShortOrLong, 0);
            InvokeSpeEvent(restartSpeEvent);
            continue; // too short or long new PIN
          }
          break;
        }
      }
      finally
      {
        // Always raised, whether the loop ended normally or by an exception.
        var finishSpeEvent = new FinishSpeEvent();
        InvokeSpeEvent(finishSpeEvent);
      }

      return (ushort)swValue;
    } // Execute
  } // UnblockPukByIokSpeProvider

  //****************************************************************************
} // EopSscdApplet

//******************************************************************************
