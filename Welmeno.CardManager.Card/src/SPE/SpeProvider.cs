/*
 * Drives PIN entry on a PC/SC 1.0 pinpad reader through a card handle. It probes the reader once
 * in the constructor, then chooses either the direct verify/modify commands or a start, poll,
 * finish sequence. Execute raises a Start event and repeats single attempts while the card returns
 * a retryable PIN error, raising a Restart event before each retry. It always ends with a Finish
 * event. On the start/finish path, key presses are polled and reported as KeyPress events. A
 * cancel request set through the delegate carried by the Start event turns the finish call into an
 * abort.
 */
using System;
using System.Threading;
using Welmeno.CardManager.Card.Logging;
using Welmeno.CardManager.Card.Setting;
using Welmeno.CardManager.Card.Win32;
using Welmeno.CardManager.Card.Win32.KSP;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Card.Win32.PCSC;

namespace Welmeno.CardManager.Card.SPE
{
    internal class SpeProvider
    {
        private static readonly ILog _log = LogManager.GetLogger<SpeProvider>();

        private SafeCardHandle          _cardHandle;
        /// <summary>
        /// IsFeatureSupported is called without the card handle, so it relies on the GetFeatures
        /// call made earlier on this same instance.
        /// </summary>
        private Pcsc10Util              _spe = new Pcsc10Util();
        protected      SpeEventDelegate _speEventDelegate;
        /// <summary>
        /// Set only by IsPinpadReader. HasDisplay selects the direct path, KeyPress enables key
        /// polling, and Cancel allows an abort.
        /// </summary>
        protected      SpeHwCapabilities _speHwCapabilities;
        /// <summary>
        /// Holds 0 or 1 and is read and written only through Interlocked, so a request made from an
        /// event handler is seen by the polling loop.
        /// </summary>
        protected      int              _speCancelRequest;
        /// <summary>
        /// Bound once to SetSpeCancelRequest and handed to listeners inside each StartSpeEvent.
        /// </summary>
        protected      readonly SpeCancelRequestDelegate _speCancelRequestDelegate;

        internal SpeProvider(SafeCardHandle cardHandle, SpeEventDelegate speEventDelegate)
        {
            if (cardHandle == null)
            {
                throw new ArgumentNullException("cardHandle");
            }

            _cardHandle = cardHandle;

            _speEventDelegate = speEventDelegate;

            _speCancelRequestDelegate = SetSpeCancelRequest;

            // Probing runs last, so the capabilities are set before any Execute. An unsupported
            // reader makes construction fail instead of producing a provider that cannot run SPE.
            if (!IsPinpadReader())
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Checks PCSC 1.0 make SPE protocol.
        /// </summary>
        /// <returns>True if SPE protocol is supported, otherwise false.</returns>
        private bool IsPinpadReader()
        {
            bool isSupport = false;

            // LCD Display flag
            bool isLcdDisplay = false;

            // Get Key Pressed flag
            bool isKeyPressed = false;

            // CM_IOCTL_CANCEL flag
            bool isCmCancel = false;

            // Reset first so that an unsupported reader ends with no flags at all.
            _speHwCapabilities = SpeHwCapabilities.None;

            // Check Make SPE features.
            try
            {
                _spe.GetFeatures(_cardHandle);
            }
            catch (WinscardException ex)
            {
                // Null pCb Buffer is too small. 
                // But MakeSPE feature ID is correctly acquired.
                _log.Warn(ex.ToString());
            }

            // Check if it is possible to perform SPE change for IFD pin properties.
            bool supportsLangId;
            // A nonzero LcdLayout in the IFD PIN properties is taken to mean the reader has a
            // display.
            isLcdDisplay = _spe.IfdPinProperties(_cardHandle, out supportsLangId).LcdLayout != 0;

            if (isLcdDisplay)
            {
                // PCSC10 Direct(not FDK: FinalControl Key ), LCD-display card reader.
                isSupport = _spe.IsFeatureSupported(Pcsc10Features.VerifyPinDirect) &&
                            _spe.IsFeatureSupported(Pcsc10Features.ModifyPinDirect);
            }
            else
            {
                // PCSC10 Start/Finish(FDK: FinalControl Key NONE), no display card reader.
                isSupport = _spe.IsFeatureSupported(Pcsc10Features.VerifyPinStart) &&
                            _spe.IsFeatureSupported(Pcsc10Features.VerifyPinFinish) &&
                            _spe.IsFeatureSupported(Pcsc10Features.ModifyPinStart) &&
                            _spe.IsFeatureSupported(Pcsc10Features.ModifyPinFinish);

                if (isSupport)
                {
                    // GetKeyPressed option feature is supported.
                    isKeyPressed = _spe.IsFeatureSupported(Pcsc10Features.GetKeyPressed);

                    // CM_IOCTL_CANCEL IOCTL is supported.
                    isCmCancel = _spe.IsFeatureSupported(Pcsc10Features.Abort);
                }
                else
                {
                    // PCSC10 Direct(FDK: FinalControl Key ). (No display)
                    isSupport = _spe.IsFeatureSupported(Pcsc10Features.VerifyPinDirect) &&
                                _spe.IsFeatureSupported(Pcsc10Features.ModifyPinDirect);
                    // A reader without an LCD that offers only the direct commands is still
                    // flagged HasDisplay, so Execute routes it to ExecuteWithDisplay. Such a
                    // reader never gets KeyPress or Cancel.
                    if (isSupport)
                    {
                        isLcdDisplay = true;
                    }
                }
            }

            if (isSupport)
            {
                if (isLcdDisplay)
                {
                    _speHwCapabilities |= SpeHwCapabilities.HasDisplay;
                }

                if (isKeyPressed)
                {
                    _speHwCapabilities |= SpeHwCapabilities.KeyPress;
                }

                if (isCmCancel)
                {
                    _speHwCapabilities |= SpeHwCapabilities.Cancel;
                }
            }

            return isSupport;
        }

        private void SetSpeCancelRequest()
        {
            // Requests are ignored when the reader cannot abort, so the polling loop never sees a
            // request it has no way to act on.
            if (_speHwCapabilities.HasFlag(SpeHwCapabilities.Cancel))
            {
                Interlocked.Exchange(ref _speCancelRequest, 1);
            }
        }

        protected void InvokeSpeEvent(SpeEventBase speEvent)
        {
            // Handlers run synchronously on the thread calling Execute. With no delegate, events
            // are dropped.
            if (_speEventDelegate != null)
            {
                _speEventDelegate(speEvent);
            }
        }

        /// <summary>
        /// Execute PCSC 1.0 Make SPE protocol.
        /// </summary>
        /// <param name="hwndParent">Window handle of application.</param>
        /// <param name="pinLanguageId">PIN Language ID.</param>
        /// <param name="authPinName">UserPIN or CardAppsPIN</param>
        /// <param name="newPinName">Only change PIN authPinName same vale.</param>
        /// <param name="maxAttempts">SPE EntryAttempts value.</param>
        /// <param name="speMode">SPE Mode(Verify or ChangeSPE)</param>
        /// <param name="speData">PCSC 1.0 Make SPE follow data.</param>
        /// <returns>Response card status of PCSC protocol return value</returns>
        internal ushort Execute(IntPtr hwndParent, PinLanguageId pinLanguageId, PinName authPinName, PinName newPinName,
                                                        int maxAttempts, SpeMode speMode, Pcsc10SpeData speData)
        {
            // Clears any request left over from an earlier run so it cannot abort this one.
            Interlocked.Exchange(ref _speCancelRequest, 0);

            StatusWord wRet;

            var speEvent = new StartSpeEvent(speMode, authPinName, newPinName, maxAttempts, hwndParent, 
                pinLanguageId, _speHwCapabilities, _speCancelRequestDelegate);

            InvokeSpeEvent(speEvent);

            try
            {
                do
                {
                    // A zero InsertionOffsetNew in speData selects verify; any other value selects
                    // modify.
                    wRet = Execute(speData, speData.InsertionOffsetNew == 0);

                    // Without a listener, nobody can be told to re-enter the PIN, so only one
                    // attempt is made.
                    if (_speEventDelegate == null)
                    {
                        // Not mediates communication for tracking of SPE

                        break;
                    }
                    // Retries while the masked status reports a failed verification and the
                    // counter bits are nonzero. For example, if those bits hold 2, the Restart
                    // event carries RemainingAttempts 2 and another attempt starts. At 0 the loop
                    // stops and that status is returned.
                    if ((wRet & StatusWord.SW_Check_PIN_VERIFICATION_NOT_SUCCESSFUL_MASK) ==
                        StatusWord.SW_Check_PIN_VERIFICATION_NOT_SUCCESSFUL &&
                        (wRet & StatusWord.SW_REMAINING_COUNTER) > 0)
                    {
                        // Reenter PIN code
                        var restartEvent = new RestartSpeEvent(WrongPinStatus.IncorrectEntry, (int)wRet & (int)StatusWord.SW_REMAINING_COUNTER);
                        InvokeSpeEvent(restartEvent);
                    }
                    else if (wRet == StatusWord.SW_Change_PIN_NO_MATCH)
                    {
                        // Reenter PIN code
                        var restartEvent = new RestartSpeEvent(WrongPinStatus.EntriesNotMatch, 0);
                        // Mismatch and length errors report 0 remaining attempts, because no
                        // counter is taken from these status words.
                        InvokeSpeEvent(restartEvent);
                    }
                    else if (wRet == StatusWord.SW_Change_PIN_TOO_SHORT_OR_LONG)
                    {
                        // Reenter PIN code
                        var restartEvent = new RestartSpeEvent(WrongPinStatus.EntryTooShortOrLong, 0);
                        InvokeSpeEvent(restartEvent);
                    }
                    else
                    {
                        // Any other status, success included, ends the loop and is returned
                        // unchanged.
                        break;
                    }
                }
                while (true);
            }
            finally
            {
                // Placed in finally so listeners receive Finish even when a reader call throws.
                var finishEvent = new FinishSpeEvent();
                InvokeSpeEvent(finishEvent);
            }
            return (ushort)wRet;
        }

        /// <summary>
        /// Execute PCSC 1.0 Make SPE protocol.
        /// </summary>
        /// <param name="speData">PCSC 1.0 Make SPE follow data.</param>
        /// <param name="isVerifySpe">Indicates whether PIN change SPE.</param>
        /// <returns>Response card status of PCSC protocol return value.</returns>
        protected StatusWord Execute(Pcsc10SpeData speData, bool isVerifySpe)
        {
            StatusWord st;

            // HasDisplay was set by the probe, either for an LCD reader or for the direct-only
            // fallback.
            if (_speHwCapabilities.HasFlag(SpeHwCapabilities.HasDisplay))
            {
                st = ExecuteWithDisplay(speData, isVerifySpe);
            }
            else
            {
                st = ExecuteWithoutDisplay(speData, isVerifySpe);
            }

            return st;
        }

        private StatusWord ExecuteWithDisplay(Pcsc10SpeData speData, bool isVerifySpe)
        {
            // The reader handles entry and confirmation itself, so this path raises no key events
            // and cannot be cancelled.
            return isVerifySpe ? (StatusWord)_spe.VerifyPinDirect(_cardHandle, speData) :
                                 (StatusWord)_spe.ModifyPinDirect(_cardHandle, speData);
        }

        private StatusWord ExecuteWithoutDisplay(Pcsc10SpeData speData, bool isVerifySpe)
        {
            StatusWord retVal;
            bool cancelRequest = false;
            // A NumberMessage of 0xFF means the default: one entry for verify and three for
            // modify. For example, modify with 0xFF gives maxInput 3. The first two ValidKey
            // presses raise editCnt to 2 and then 3, and the third press ends polling.
            int maxInput = speData.NumberMessage != 0xFF ? speData.NumberMessage : isVerifySpe ? 1 : 3;
            // editCnt numbers the entry in progress, starting at 1. curKeyEditCount counts the
            // characters accepted in that entry.
            int editCnt = 1, curKeyEditCount = 0;

            if (isVerifySpe)
            {
                _spe.VerifyPinStart(_cardHandle, speData);
            }
            else
            {
                _spe.ModifyPinStart(_cardHandle, speData);
            }

            // Without KeyPress capability, no polling happens and the finish call directly follows
            // the start call.
            if (_speHwCapabilities.HasFlag(SpeHwCapabilities.KeyPress))
            {
                // Wait for key presses.
                while (true)
                {
                    // Polls roughly every 50 ms between GetKeyPressed calls.
                    Thread.Sleep(50);

                    if (_speHwCapabilities.HasFlag(SpeHwCapabilities.Cancel) && 
                        Interlocked.CompareExchange(ref _speCancelRequest, 0, 1) == 1)
                    {
                        cancelRequest = true;

                        break;
                    }

                    byte key = _spe.GetKeyPressed(_cardHandle);

                    // Null means no key was pressed since the last poll.
                    if (key == (int)SpeKeyPressType.Null)
                    {
                        continue;
                    }
                    // UpperCaseKey is dropped once the count equals PINMaxExtraDigit, and ClearKey
                    // is dropped on an empty entry. This keeps the count between 0 and that
                    // maximum, and dropped keys raise no event.
                    if ((key == (int)SpeKeyPressType.UpperCaseKey &&
                        curKeyEditCount == speData.PINMaxExtraDigit))
                    {
                        continue;
                    }
                    if ((key == (int)SpeKeyPressType.ClearKey && curKeyEditCount == 0))
                    {
                        continue;
                    }

                    // UpperCaseKey adds one and ClearKey removes one. BackspaceKey empties the
                    // current entry, and ValidKey before the last entry starts the next one.
                    if (key == (int)SpeKeyPressType.UpperCaseKey)
                    {
                        curKeyEditCount++;
                    }
                    else if (key == (int)SpeKeyPressType.ClearKey)
                    {
                        curKeyEditCount--;
                    }
                    else if (key == (int)SpeKeyPressType.BackspaceKey)
                    {
                        curKeyEditCount = 0;
                    }
                    else if (key == (int)SpeKeyPressType.ValidKey && editCnt < maxInput)
                    {
                        curKeyEditCount = 0;
                        editCnt++;
                    }
                    else
                    {
                        // ValidKey on the last entry, or any other key, ends polling. That final
                        // key raises no KeyPress event.
                        break;
                    }
                    var keyEvent = new KeyPressSpeEvent((SpeKeyPressType)key);
                    InvokeSpeEvent(keyEvent);
                }
            }

            // A consumed cancel request sends Abort instead of the finish command. Either result
            // becomes the returned status.
            retVal = !cancelRequest ? (isVerifySpe ? (StatusWord)_spe.VerifyPinFinish(_cardHandle) : 
                                                     (StatusWord)_spe.ModifyPinFinish(_cardHandle))
                                    : (StatusWord)_spe.Abort(_cardHandle);

            return retVal;
        }
    }
}
