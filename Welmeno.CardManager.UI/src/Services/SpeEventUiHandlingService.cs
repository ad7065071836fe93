/*
 * Mirrors secure PIN entry events from a card reader in a PIN pad dialog. HandleSpeEvent
 * dispatches on the event type: a start event creates, initializes and shows a fresh view model,
 * and key presses update masked input fields. A restart resets the fields and shows why the entry
 * failed, and a finish closes the dialog. The speEventViewModel field is the state shared by all
 * handlers; it is set on start and cleared on finish, so every other event expects a start event
 * before it. Every change to the view model goes through the dispatcher.
 */
namespace Welmeno.CardManager.Services
{
    using System;
    using System.Threading.Tasks;

    using Welmeno.CardManager.Card.SPE;
    using Welmeno.CardManager.Card.Info;
    using Welmeno.CardManager.Extensions;
    using Welmeno.CardManager.ViewModels;
    using Welmeno.CardManager.Views;

    public class SpeEventUiHandlingService : ISpeEventUiHandlingService
    {
        private readonly ISpeEventViewModelProvider speEventViewModelProvider;

        private readonly IDispatcherProvider dispatcherProvider;

        private readonly INavigationService navigationService;

        private readonly ILocalizationService _loc;

        /// <summary>
        /// View model of the dialog for the entry in progress; null before the first start event
        /// and after a finish.
        /// </summary>
        private ISpeEventViewModel speEventViewModel;

        public SpeEventUiHandlingService(
            ISpeEventViewModelProvider speEventViewModelProvider,
            IDispatcherProvider dispatcherProvider,
            INavigationService navigationService, ILocalizationService localizationService)
        {
            Guard.ThrowIfNull(speEventViewModelProvider, nameof(speEventViewModelProvider));
            Guard.ThrowIfNull(dispatcherProvider, nameof(dispatcherProvider));
            Guard.ThrowIfNull(navigationService, nameof(navigationService));
            ArgumentNullException.ThrowIfNull(localizationService, nameof(localizationService));

            this.speEventViewModelProvider = speEventViewModelProvider;
            this.dispatcherProvider = dispatcherProvider;
            this.navigationService = navigationService;
            this._loc = localizationService;
        }

        public void HandleSpeEvent(SpeEventBase speEvent, PinInfo pinInfo, PinInfo authPinInfo)
        {
            // The start event is handed to Task.Run, so HandleSpeEvent returns without waiting for
            // the dialog to be created. The other events call the dispatcher directly from the
            // calling thread. Event types not listed here are ignored.
            if (speEvent is StartSpeEvent startEvent)
            {
                Task.Run(
                    () =>
                    {
                        this.ShowPinPadChangeView(startEvent, pinInfo, authPinInfo);
                    });
            }
            else if (speEvent is RestartSpeEvent restartEvent)
            {
                this.HandleRestartSpeEvent(restartEvent, pinInfo, authPinInfo);
            }
            else if (speEvent is KeyPressSpeEvent keyPressEvent)
            {
                this.HandleKeyPressSpeEvent(keyPressEvent, pinInfo, authPinInfo);
            }
            else if (speEvent is FinishSpeEvent finishEvent)
            {
                this.HandleFinishSpeEvent(finishEvent, pinInfo, authPinInfo);
            }
        }

        private void HandleFinishSpeEvent(FinishSpeEvent finishEvent, PinInfo pinInfo, PinInfo authPinInfo)
        {
            this.dispatcherProvider.GetDispatcher().Invoke(
                () =>
                {
                    // Clearing the field after closing lets ShowNextMessageAfterDelay see that the
                    // dialog is gone and discard its pending message.
                    this.speEventViewModel.CloseDialog();
                    this.speEventViewModel = null;
                });
        }

        private void HandleRestartSpeEvent(RestartSpeEvent restartEvent, PinInfo pinInfo, PinInfo authPinInfo)
        {
            this.dispatcherProvider.GetDispatcher().Invoke(
                () =>
                {
                    this.RestartView(restartEvent, pinInfo, authPinInfo);
                });
        }

        private void HandleKeyPressSpeEvent(KeyPressSpeEvent keyPressEvent, PinInfo pinInfo, PinInfo authPinInfo)
        {
            this.dispatcherProvider.GetDispatcher().Invoke(
                () =>
                {
                    // Only the count of entered digits reaches the view. Digits append a mask
                    // character, Back removes one, Clear empties the active field and Enter moves
                    // to the next field. Other key types are ignored.
                    switch (keyPressEvent.Key)
                    {
                        case SpeKeyPressType.KeyEnter:
                            this.ChangeActualInput(authPinInfo);
                            break;
                        case SpeKeyPressType.KeyClear:
                            this.ClearAllKeys();
                            break;
                        case SpeKeyPressType.KeyBack:
                            this.ClearLastKey();
                            break;
                        case SpeKeyPressType.KeyDigit:
                            this.ValidKey();
                            break;
                    }
                });
        }

        /// <summary>
        /// Advances the active field to the next ActualSpeInput value; from NewPin2 it returns to
        /// AuthPin.
        /// </summary>
        private void ChangeActualInput(PinInfo authPinInfo)
        {
            if (this.speEventViewModel.ActualInput == ActualSpeInput.NewPin2)
            {
                //// fix for misssing KeyClear event
                this.speEventViewModel.ActualInput = ActualSpeInput.AuthPin;
            }
            else
            {
                this.speEventViewModel.ActualInput += 1;
            }

            // The arrows marking the active field appear only for readers without their own
            // display, and only on the field now active. Moving from AuthPin to NewPin on such a
            // reader hides the first arrow and shows the second.
            this.speEventViewModel.AuthPinArrowVisible = this.speEventViewModel.ReaderWithoutDisplay && this.speEventViewModel.ActualInput == ActualSpeInput.AuthPin;
            this.speEventViewModel.NewPinArrowVisible = this.speEventViewModel.ReaderWithoutDisplay && this.speEventViewModel.ActualInput == ActualSpeInput.NewPin;
            this.speEventViewModel.NewPin2ArrowVisible = this.speEventViewModel.ReaderWithoutDisplay && this.speEventViewModel.ActualInput == ActualSpeInput.NewPin2;
        }

        private void ClearLastKey()
        {
            switch (this.speEventViewModel.ActualInput)
            {
                case ActualSpeInput.AuthPin:
                    // Drops the last mask character of the active field, so "***" becomes "**",
                    // and a single "*" becomes empty.
                    this.speEventViewModel.AuthPinValue = this.speEventViewModel.AuthPinValue.Length > 1 ? this.speEventViewModel.AuthPinValue.Substring(0, this.speEventViewModel.AuthPinValue.Length - 1) : string.Empty;
                    break;
                case ActualSpeInput.NewPin:
                    this.speEventViewModel.NewPinValue = this.speEventViewModel.NewPinValue.Length > 1 ? this.speEventViewModel.NewPinValue.Substring(0, this.speEventViewModel.NewPinValue.Length - 1) : string.Empty;
                    break;
                case ActualSpeInput.NewPin2:
                    this.speEventViewModel.NewPin2Value = this.speEventViewModel.NewPin2Value.Length > 1 ? this.speEventViewModel.NewPin2Value.Substring(0, this.speEventViewModel.NewPin2Value.Length - 1) : string.Empty;
                    break;
            }
        }

        private void ClearAllKeys()
        {
            // Empties only the active field; the other two keep their masks.
            switch (this.speEventViewModel.ActualInput)
            {
                case ActualSpeInput.AuthPin:
                    this.speEventViewModel.AuthPinValue = string.Empty;
                    break;
                case ActualSpeInput.NewPin:
                    this.speEventViewModel.NewPinValue = string.Empty;
                    break;
                case ActualSpeInput.NewPin2:
                    this.speEventViewModel.NewPin2Value = string.Empty;
                    break;
            }
        }

        private void ValidKey()
        {
            // Appends one "*" to the active field per digit key, so the view shows how many digits
            // were typed without showing them.
            switch (this.speEventViewModel.ActualInput)
            {
                case ActualSpeInput.AuthPin:
                    this.speEventViewModel.AuthPinValue += "*";
                    break;
                case ActualSpeInput.NewPin:
                    this.speEventViewModel.NewPinValue += "*";
                    break;
                case ActualSpeInput.NewPin2:
                    this.speEventViewModel.NewPin2Value += "*";
                    break;
            }
        }

        private void ShowPinPadChangeView(StartSpeEvent startEvent, PinInfo pinInfo, PinInfo authPinInfo)
        {
            this.dispatcherProvider.GetDispatcher().Invoke(
                () =>
                {
                    // Each start event gets a new view model from the provider. It is fully
                    // initialized before the dialog is shown, so the dialog never appears with
                    // default values.
                    this.speEventViewModel = this.speEventViewModelProvider.GetModel();
                    this.InitializeView(this.speEventViewModel, startEvent, pinInfo, authPinInfo);
                    this.navigationService.ShowDialog<SpeEventView, ISpeEventViewModel>(this.speEventViewModel, false);
                });
        }

        private void InitializeView(
            ISpeEventViewModel speEventViewModel,
            StartSpeEvent startEvent,
            PinInfo pinInfo,
            PinInfo authPinInfo)
        {
            speEventViewModel.ActualInput = ActualSpeInput.AuthPin;
            speEventViewModel.SpeMode = startEvent.Mode;
            // The entry fields and arrows follow this flag: a reader without a display gets them
            // in the dialog, while a reader with its own display leaves them hidden. The Cancel
            // capability decides whether the user can cancel, through the delegate carried by the
            // event.
            speEventViewModel.ReaderWithoutDisplay = !startEvent.Capabilities.HasFlag(SpeHwCapabilities.Display);
            speEventViewModel.CanCancelInput = startEvent.Capabilities.HasFlag(SpeHwCapabilities.Cancel);
            speEventViewModel.CancelRequestDelegate = startEvent.SpeCancelRequest;

            var readerWithoutDisplay = speEventViewModel.ReaderWithoutDisplay;
            speEventViewModel.AuthPinName = startEvent.AuthPinName.ToString();
            speEventViewModel.NewPinName = startEvent.NewPinName.ToString();

            speEventViewModel.InstructionText = this._loc.GetLocalizedText("EnterCodeOnReaderKeypad");

            // A null TryLimit hides the attempts line. With tries 3 the text is the localized
            // "NumberOfAttempts" followed by 3, and with tries 1 or less the last-attempt message
            // is shown. An unknown card shows an unknown count instead.
            if (authPinInfo.TryLimit is int tries)
            {
                if (authPinInfo.Card.IsUnknownCard())
                {
                    speEventViewModel.AttemptsRemainingText = this._loc.GetLocalizedText("NumberOfAttempts") + " " + this._loc.GetLocalizedText("Unknown ");
                }
                else
                {
                    speEventViewModel.AttemptsRemainingText = tries > 1 ? $"{_loc.Get("NumberOfAttempts")} {tries}" : this._loc.GetLocalizedText("LastAttemptRemaining");
                }

                speEventViewModel.AttemptsRemainingTextVisible = true;
                speEventViewModel.AttemptsRemainingImage = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/PinPadDialogOk.png";
            }
            else
            {
                speEventViewModel.AttemptsRemainingTextVisible = false;
            }

            speEventViewModel.AuthPinArrowVisible = readerWithoutDisplay;
            speEventViewModel.NewPinArrowVisible = false;
            speEventViewModel.NewPin2ArrowVisible = false;

            // Verification shows only the current PIN field; Change and Unlock also show the two
            // new PIN fields. Modes not listed here leave labels and field visibility untouched.
            switch (startEvent.Mode)
            {
                case SpeMode.Verification:
                    speEventViewModel.WindowTitle = $"{_loc.Get("Verification")} {startEvent.NewPinName}";
                    speEventViewModel.AuthPinLabel = $"{_loc.Get("Current")} {startEvent.AuthPinName}";
                    speEventViewModel.AuthPinVisible = readerWithoutDisplay;
                    speEventViewModel.NewPinVisible = false;
                    speEventViewModel.NewPin2Visible = false;
                    break;
                case SpeMode.Change:
                    speEventViewModel.WindowTitle = $"{_loc.Get("Change")} {startEvent.NewPinName}";
                    speEventViewModel.AuthPinLabel = $"{_loc.Get("Verification")}  {startEvent.AuthPinName}";
                    speEventViewModel.NewPinLabel = $"{_loc.Get("New")} {startEvent.NewPinName}";
                    speEventViewModel.NewPin2Label = $"{_loc.Get("New")} {startEvent.NewPinName} ({_loc.Get("again")})";
                    speEventViewModel.AuthPinVisible = readerWithoutDisplay;
                    speEventViewModel.NewPinVisible = readerWithoutDisplay;
                    speEventViewModel.NewPin2Visible = readerWithoutDisplay;
                    break;
                case SpeMode.Unlock:
                    speEventViewModel.WindowTitle = $"{_loc.Get("Unlocking")} {startEvent.NewPinName}";
                    speEventViewModel.AuthPinLabel = $"{startEvent.AuthPinName}";
                    speEventViewModel.NewPinLabel = $"{_loc.Get("New")} {startEvent.NewPinName}";
                    speEventViewModel.NewPin2Label = $"{_loc.Get("New")} {startEvent.NewPinName} ({_loc.Get("again")})";
                    speEventViewModel.AuthPinVisible = readerWithoutDisplay;
                    speEventViewModel.NewPinVisible = readerWithoutDisplay;
                    speEventViewModel.NewPin2Visible = readerWithoutDisplay;
                    break;
            }
        }

        /// <summary>
        /// Runs after a failed entry: all three fields are emptied, input returns to the current
        /// PIN field, and the attempts line switches to the error icon.
        /// </summary>
        private void RestartView(RestartSpeEvent restartEvent, PinInfo pinInfo, PinInfo authPinInfo)
        {
            this.speEventViewModel.ActualInput = ActualSpeInput.AuthPin;
            this.speEventViewModel.AuthPinValue = string.Empty;
            this.speEventViewModel.NewPinValue = string.Empty;
            this.speEventViewModel.NewPin2Value = string.Empty;

            var remainingAttempts = restartEvent.RemainingAttempts;

            this.speEventViewModel.AttemptsRemainingTextVisible = true;
            this.speEventViewModel.AuthPinArrowVisible = this.speEventViewModel.ReaderWithoutDisplay;
            this.speEventViewModel.NewPinArrowVisible = false;
            this.speEventViewModel.NewPin2ArrowVisible = false;
            this.speEventViewModel.AttemptsRemainingTextVisible = true;
            this.speEventViewModel.AttemptsRemainingImage = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/PinPadDialogError.png";

            // For InvalidPin with 2 remaining attempts, the text reads "Incorrect <PIN name>!
            // <NumberOfAttempts> 2"; at 1 or fewer it names the last attempt instead. Mismatch and
            // length errors replace the line only briefly and then restore the previous text. Any
            // other status hides the line.
            switch (restartEvent.WrongStatus)
            {
                case WrongPinStatus.InvalidPin:
                    if (authPinInfo.Card.IsUnknownCard())
                    {
                        this.speEventViewModel.AttemptsRemainingText = $"{_loc.Get("Incorrect")} {this.speEventViewModel.AuthPinName}! {_loc.Get("NumberOfAttempts")} {this._loc.GetLocalizedText("Unknown ")}";
                    }
                    else
                    {
                        this.speEventViewModel.AttemptsRemainingText = remainingAttempts > 1 ? $"{_loc.Get("Incorrect")} {this.speEventViewModel.AuthPinName}! {_loc.Get("NumberOfAttempts")} {remainingAttempts}" : $"{_loc.Get("Incorrect")} {this.speEventViewModel.AuthPinName}! {this._loc.GetLocalizedText("LastAttemptRemaining")}";
                    }

                    break;
                case WrongPinStatus.NotMatch:
                    // The current text is saved first so the earlier attempts message returns
                    // after 2.5 seconds.
                    string currTextEd = this.speEventViewModel.AttemptsRemainingText;
                    this.speEventViewModel.AttemptsRemainingText = string.Format(this._loc.Get("NewEnteredValues_doNotMatch"), this.speEventViewModel.NewPinName);
                    ShowNextMessageAfterDelay(currTextEd);
                    break;
                case WrongPinStatus.Invalid:
                    string currText = this.speEventViewModel.AttemptsRemainingText;
                    this.speEventViewModel.AttemptsRemainingText = this._loc.Get("EnteredValueIsTooShortLong");
                    ShowNextMessageAfterDelay(currText);

                    break;
                default:
                    this.speEventViewModel.AttemptsRemainingTextVisible = false;
                    break;
            }
        }

        /// <summary>
        /// Async void: exceptions are not observable by the caller. ConfigureAwait(true) resumes on
        /// the UI context, so the property is set on the dispatcher thread. If the dialog finished
        /// or was replaced during the delay, the message is dropped.
        /// </summary>
        private async void ShowNextMessageAfterDelay(string message)
        {
            // The view model is captured before waiting so that the check after the delay can
            // compare it by reference with the current field.
            var viewModel = this.speEventViewModel;
            await Task.Delay(2500).ConfigureAwait(true);
            if (viewModel != null && this.speEventViewModel == viewModel)
            {
                viewModel.AttemptsRemainingText = message;
            }
        }
    }
}
