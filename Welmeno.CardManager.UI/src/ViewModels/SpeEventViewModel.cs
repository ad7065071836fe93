/*
 * Bindable state for a PIN-entry dialog. It has three PIN rows (authentication PIN, new PIN and
 * repeated new PIN), and each row has its own visibility, label, name, value and arrow flag. It
 * also carries remaining-attempt text, an image, a mode and fixed image URIs. The Cancel command
 * calls CancelRequestDelegate and is enabled only while CanCancelInput is true. CloseDialog closes
 * the window through Host. The caller must therefore set CancelRequestDelegate and Host before the
 * user can cancel or the dialog is closed; without the delegate, Cancel does nothing.
 */
using System;
using Welmeno.CardManager.Card.SPE;
using Welmeno.CardManager.Commands;
using Welmeno.CardManager.Views;

namespace Welmeno.CardManager.ViewModels
{
    public class SpeEventViewModel : ViewModelBase, ISpeEventViewModel
    {
        public SpeEventViewModel()
            : base()
        {
            // Creating the command in the constructor means CancelCommand is non-null before any
            // view binds to it.
            InitializeCommands();
        }

        private void InitializeCommands()
        {
            // Cancel performs the action. CanCancel is the enable predicate, which reads
            // CanCancelInput each time the command is queried.
            CancelCommand = new RelayCommand(Cancel, CanCancel);
        }

        private string windowTitle;

        #region WindowTitle
        public string WindowTitle
        {
            get { return windowTitle; }
            set
            {
                if (string.Equals(windowTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                windowTitle = value;
                RaisePropertyChanged(nameof(WindowTitle));
            }
        }
        #endregion

        private string instructionText;

        #region InstructionText
        public string InstructionText
        {
            get { return instructionText; }
            set
            {
                if (string.Equals(instructionText, value, StringComparison.Ordinal))
                {
                    return;
                }

                instructionText = value;
                RaisePropertyChanged(nameof(InstructionText));
            }
        }
        #endregion

        #region LogoEopImage
        /// <summary>
        /// The pack URI addresses an image inside this application's assembly. It is constant, so
        /// the property below has no setter and raises no notification.
        /// </summary>
        private const string UriLogoEopImage = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/LogoEop.png";

        public string LogoEopImage
        {
            get { return UriLogoEopImage; }
        }
        #endregion

        #region ArrowImage
        private const string UriArrowImage = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/Arrow.png";

        public string ArrowImage
        {
            get { return UriArrowImage; }
        }
        #endregion

        #region PinPadImage
        private const string UriPinPadImage = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/PinPad.png";

        public string PinPadImage
        {
            get { return UriPinPadImage; }
        }
        #endregion

        /// <summary>
        /// Unlike the three fixed images, this image path is settable and notifies, so callers can
        /// swap it as the attempt count changes.
        /// </summary>
        private string attemptsRemainingImage;

        #region AttemptsRemainingImage
        public string AttemptsRemainingImage
        {
            get { return attemptsRemainingImage; }
            set
            {
                if (string.Equals(attemptsRemainingImage, value, StringComparison.Ordinal))
                {
                    return;
                }

                attemptsRemainingImage = value;
                RaisePropertyChanged(nameof(AttemptsRemainingImage));
            }
        }
        #endregion

        /// <summary>
        /// The stored value is compared with ==, so whether a reassignment notifies depends on
        /// ActualSpeInput's equality.
        /// </summary>
        private ActualSpeInput actualInput;

        #region ActualInput
        public ActualSpeInput ActualInput
        {
            get { return actualInput; }
            set
            {
                if (actualInput == value)
                {
                    return;
                }

                actualInput = value;
                RaisePropertyChanged(nameof(ActualInput));
            }
        }
        #endregion

        private bool readerWithoutDisplay;

        #region ReaderWithoutDisplay
        public bool ReaderWithoutDisplay
        {
            get { return readerWithoutDisplay; }
            set
            {
                if (readerWithoutDisplay == value)
                {
                    return;
                }

                readerWithoutDisplay = value;
                RaisePropertyChanged(nameof(ReaderWithoutDisplay));
            }
        }
        #endregion

        /// <summary>
        /// Starts true, as do newPinVisible and newPin2Visible, so all three PIN rows show until a
        /// caller hides them. The arrow flags and the attempts-text flag start false.
        /// </summary>
        private bool authPinVisible = true;

        #region AuthPinVisible
        public bool AuthPinVisible
        {
            get { return authPinVisible; }
            set
            {
                if (authPinVisible == value)
                {
                    return;
                }

                authPinVisible = value;
                RaisePropertyChanged(nameof(AuthPinVisible));
            }
        }
        #endregion

        /// <summary>
        /// Holds the value shown in the authentication PIN row. Ordinal comparison means only an
        /// exact change notifies.
        /// </summary>
        private string authPinValue;

        #region AuthPinValue
        public string AuthPinValue
        {
            get { return authPinValue; }
            set
            {
                if (string.Equals(authPinValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                authPinValue = value;
                RaisePropertyChanged(nameof(AuthPinValue));
            }
        }
        #endregion

        private string authPinName;

        #region AuthPinName
        public string AuthPinName
        {
            get { return authPinName; }
            set
            {
                if (string.Equals(authPinName, value, StringComparison.Ordinal))
                {
                    return;
                }

                authPinName = value;
                RaisePropertyChanged(nameof(AuthPinName));
            }
        }
        #endregion

        private string authPinLabel;

        #region AuthPinLabel
        public string AuthPinLabel
        {
            get { return authPinLabel; }
            set
            {
                if (string.Equals(authPinLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                authPinLabel = value;
                RaisePropertyChanged(nameof(AuthPinLabel));
            }
        }
        #endregion

        /// <summary>
        /// Starts false, so no arrow points at the authentication row until a caller sets it.
        /// </summary>
        private bool authPinArrowVisible;

        #region AuthPinArrowVisible
        public bool AuthPinArrowVisible
        {
            get { return authPinArrowVisible; }
            set
            {
                if (authPinArrowVisible == value)
                {
                    return;
                }

                authPinArrowVisible = value;
                RaisePropertyChanged(nameof(AuthPinArrowVisible));
            }
        }
        #endregion

        /// <summary>
        /// The new-PIN row repeats the authentication row's pattern: a visibility flag, a label, a
        /// value, a name and an arrow flag.
        /// </summary>
        private bool newPinVisible = true;

        #region NewPinVisible
        public bool NewPinVisible
        {
            get { return newPinVisible; }
            set
            {
                if (newPinVisible == value)
                {
                    return;
                }

                newPinVisible = value;
                RaisePropertyChanged(nameof(NewPinVisible));
            }
        }
        #endregion

        private string newPinLabel;

        #region NewPinLabel
        public string NewPinLabel
        {
            get { return newPinLabel; }
            set
            {
                if (string.Equals(newPinLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                newPinLabel = value;
                RaisePropertyChanged(nameof(NewPinLabel));
            }
        }
        #endregion

        private string newPinValue;

        #region NewPinValue
        public string NewPinValue
        {
            get { return newPinValue; }
            set
            {
                if (string.Equals(newPinValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                newPinValue = value;
                RaisePropertyChanged(nameof(NewPinValue));
            }
        }
        #endregion

        private string newPinName;

        #region NewPinName
        public string NewPinName
        {
            get { return newPinName; }
            set
            {
                if (string.Equals(newPinName, value, StringComparison.Ordinal))
                {
                    return;
                }

                newPinName = value;
                RaisePropertyChanged(nameof(NewPinName));
            }
        }
        #endregion

        private bool newPinArrowVisible;

        #region NewPinArrowVisible
        public bool NewPinArrowVisible
        {
            get { return newPinArrowVisible; }
            set
            {
                if (newPinArrowVisible == value)
                {
                    return;
                }

                newPinArrowVisible = value;
                RaisePropertyChanged(nameof(NewPinArrowVisible));
            }
        }
        #endregion

        /// <summary>
        /// The third row, for the repeated new PIN, has the same five fields as the other two rows
        /// and is visible by default.
        /// </summary>
        private bool newPin2Visible = true;

        #region NewPin2Visible
        public bool NewPin2Visible
        {
            get { return newPin2Visible; }
            set
            {
                if (newPin2Visible == value)
                {
                    return;
                }

                newPin2Visible = value;
                RaisePropertyChanged(nameof(NewPin2Visible));
            }
        }
        #endregion

        private string newPin2Label;

        #region NewPin2Label
        public string NewPin2Label
        {
            get { return newPin2Label; }
            set
            {
                if (string.Equals(newPin2Label, value, StringComparison.Ordinal))
                {
                    return;
                }

                newPin2Label = value;
                RaisePropertyChanged(nameof(NewPin2Label));
            }
        }
        #endregion

        private string newPin2Value;

        #region NewPin2Value
        public string NewPin2Value
        {
            get { return newPin2Value; }
            set
            {
                if (string.Equals(newPin2Value, value, StringComparison.Ordinal))
                {
                    return;
                }

                newPin2Value = value;
                RaisePropertyChanged(nameof(NewPin2Value));
            }
        }
        #endregion

        private bool newPin2ArrowVisible;

        #region NewPin2ArrowVisible
        public bool NewPin2ArrowVisible
        {
            get { return newPin2ArrowVisible; }
            set
            {
                if (newPin2ArrowVisible == value)
                {
                    return;
                }

                newPin2ArrowVisible = value;
                RaisePropertyChanged(nameof(NewPin2ArrowVisible));
            }
        }
        #endregion

        /// <summary>
        /// Text for the remaining-attempts line. It shows only when AttemptsRemainingTextVisible is
        /// true, and that flag starts false.
        /// </summary>
        private string attemptsRemainingText;

        #region AttemptsRemainingText
        public string AttemptsRemainingText
        {
            get { return attemptsRemainingText; }
            set
            {
                if (string.Equals(attemptsRemainingText, value, StringComparison.Ordinal))
                {
                    return;
                }

                attemptsRemainingText = value;
                RaisePropertyChanged(nameof(AttemptsRemainingText));
            }
        }
        #endregion

        private bool attemptsRemainingTextVisible;

        #region AttemptsRemainingTextVisible
        public bool AttemptsRemainingTextVisible
        {
            get { return attemptsRemainingTextVisible; }
            set
            {
                if (attemptsRemainingTextVisible == value)
                {
                    return;
                }

                attemptsRemainingTextVisible = value;
                RaisePropertyChanged(nameof(AttemptsRemainingTextVisible));
            }
        }
        #endregion

        /// <summary>
        /// CancelCommand has a public setter; assigning a different command replaces the Cancel and
        /// CanCancel pair wired in InitializeCommands.
        /// </summary>
        private RelayCommand? cancelCommand;

        #region CancelCommand
        public RelayCommand? CancelCommand
        {
            get { return cancelCommand; }
            set
            {
                if (object.Equals(cancelCommand, value))
                {
                    return;
                }

                cancelCommand = value;
                RaisePropertyChanged(nameof(CancelCommand));
            }
        }
        #endregion

        /// <summary>
        /// If no delegate has been assigned, the null-conditional makes cancelling a no-op.
        /// </summary>
        private void Cancel()
        {
            CancelRequestDelegate?.Invoke();
        }

        /// <summary>
        /// CanCancel simply mirrors the flag, so enabling the Cancel button means setting
        /// CanCancelInput to true.
        /// </summary>
        private bool CanCancel()
        {
            return CanCancelInput;
        }

        /// <summary>
        /// Starts false, so Cancel is disabled until a caller allows it. The setter raises only
        /// CanCancelInput's PropertyChanged, not the command's CanExecuteChanged.
        /// </summary>
        private bool canCancelInput;

        #region CanCancelInput
        public bool CanCancelInput
        {
            get { return canCancelInput; }
            set
            {
                if (canCancelInput == value)
                {
                    return;
                }

                canCancelInput = value;
                RaisePropertyChanged(nameof(CanCancelInput));
            }
        }
        #endregion

        /// <summary>
        /// Delegate equality compares target, method and invocation list. Assigning a new lambda
        /// instance that captures a different target counts as a change and notifies.
        /// </summary>
        private SpeCancelRequestDelegate? cancelRequestDelegate;

        #region CancelRequestDelegate
        public SpeCancelRequestDelegate? CancelRequestDelegate
        {
            get { return cancelRequestDelegate; }
            set
            {
                if (object.Equals(cancelRequestDelegate, value))
                {
                    return;
                }

                cancelRequestDelegate = value;
                RaisePropertyChanged(nameof(CancelRequestDelegate));
            }
        }
        #endregion

        /// <summary>
        /// Host is required by CloseDialog. It stays null until a caller assigns it.
        /// </summary>
        private IDialogViewHost? host;

        #region Host
        public IDialogViewHost? Host
        {
            get { return host; }
            set
            {
                if (object.Equals(host, value))
                {
                    return;
                }

                host = value;
                RaisePropertyChanged(nameof(Host));
            }
        }
        #endregion

        public void Restart(RestartSpeEvent restartEvent)
        {
        }

        private string text;

        #region Text
        public string Text
        {
            get { return text; }
            set
            {
                if (string.Equals(text, value, StringComparison.Ordinal))
                {
                    return;
                }

                text = value;
                RaisePropertyChanged(nameof(Text));
            }
        }
        #endregion

        /// <summary>
        /// SpeMode is compared with ==, so setting the same mode twice raises only one
        /// notification.
        /// </summary>
        private SpeMode speMode;

        #region SpeMode
        public SpeMode SpeMode
        {
            get { return speMode; }
            set
            {
                if (speMode == value)
                {
                    return;
                }

                speMode = value;
                RaisePropertyChanged(nameof(SpeMode));
            }
        }
        #endregion

        /// <summary>
        /// These explicit interface implementations return the constant URIs, and their setters
        /// discard the value. Callers working through the interface therefore cannot change the
        /// images.
        /// </summary>
        string ISpeEventViewModel.LogoEopImage 
        { 
            get { return LogoEopImage; }
            set { }
        }

        string ISpeEventViewModel.ArrowImage 
        { 
            get { return ArrowImage; }
            set { }
        }

        string ISpeEventViewModel.PinPadImage
        { 
            get { return PinPadImage; }
            set { }
        }

        /// <summary>
        /// The null-forgiving operator only silences the compiler. If Host is null, this throws
        /// NullReferenceException. The window is always closed with MessageBoxResult.OK.
        /// </summary>
        public void CloseDialog()
        {
            Host!.CloseWindow(System.Windows.MessageBoxResult.OK);
        }
    }
}
