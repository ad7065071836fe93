using System;
using Welmeno.CardManager.Card.SPE;
using Welmeno.CardManager.Commands;
using Welmeno.CardManager.Views;

namespace Welmeno.CardManager.ViewModels
{
    /// <summary>
    /// View model of the dialog shown while PINs are typed on a reader with its own keypad. It
    /// exposes the label, value, visibility and arrow flags for the authentication PIN and two
    /// new-PIN fields, plus the attempts-remaining text and a cancel action.
    /// </summary>
    public class SpeEventViewModel : ViewModelBase, ISpeEventViewModel
    {
        public SpeEventViewModel()
            : base()
        {
            InitializeCommands();
        }

        private void InitializeCommands()
        {
            // CanCancel reads CanCancelInput. Changing CanCancelInput does not by itself re-query
            // the command, so the button state follows it only when CanExecute is evaluated again.
            CancelCommand = new RelayCommand(Cancel, CanCancel);
        }

        private string atu;

        #region WindowTitle
        public string WindowTitle
        {
            get { return atu; }
            set
            {
                if (string.Equals(atu, value, StringComparison.Ordinal))
                {
                    return;
                }

                atu = value;
                RaisePropertyChanged(nameof(WindowTitle));
            }
        }
        #endregion

        private string atv;

        #region InstructionText
        public string InstructionText
        {
            get { return atv; }
            set
            {
                if (string.Equals(atv, value, StringComparison.Ordinal))
                {
                    return;
                }

                atv = value;
                RaisePropertyChanged(nameof(InstructionText));
            }
        }
        #endregion

        #region LogoEopImage
        /// <summary>
        /// Pack URI of an image embedded as a resource in the UI assembly. It is constant, so it
        /// has no setter and raises no change notice.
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

        private string atw;

        #region AttemptsRemainingImage
        public string AttemptsRemainingImage
        {
            get { return atw; }
            set
            {
                if (string.Equals(atw, value, StringComparison.Ordinal))
                {
                    return;
                }

                atw = value;
                RaisePropertyChanged(nameof(AttemptsRemainingImage));
            }
        }
        #endregion

        private ActualSpeInput atx;

        #region ActualInput
        public ActualSpeInput ActualInput
        {
            get { return atx; }
            set
            {
                // SpeMode and ActualSpeInput are compared with ==, which is value equality for
                // enums or any type that overloads it.
                if (atx == value)
                {
                    return;
                }

                atx = value;
                RaisePropertyChanged(nameof(ActualInput));
            }
        }
        #endregion

        private bool aty;

        #region ReaderWithoutDisplay
        public bool ReaderWithoutDisplay
        {
            get { return aty; }
            set
            {
                if (aty == value)
                {
                    return;
                }

                aty = value;
                RaisePropertyChanged(nameof(ReaderWithoutDisplay));
            }
        }
        #endregion

        /// <summary>
        /// The authentication PIN field starts out visible, like both new-PIN fields below, so the
        /// dialog shows all three until the caller hides the ones not needed.
        /// </summary>
        private bool aua = true;

        #region AuthPinVisible
        public bool AuthPinVisible
        {
            get { return aua; }
            set
            {
                if (aua == value)
                {
                    return;
                }

                aua = value;
                RaisePropertyChanged(nameof(AuthPinVisible));
            }
        }
        #endregion

        private string auc;

        #region AuthPinValue
        public string AuthPinValue
        {
            get { return auc; }
            set
            {
                if (string.Equals(auc, value, StringComparison.Ordinal))
                {
                    return;
                }

                auc = value;
                RaisePropertyChanged(nameof(AuthPinValue));
            }
        }
        #endregion

        private string atz;

        #region AuthPinName
        public string AuthPinName
        {
            get { return atz; }
            set
            {
                if (string.Equals(atz, value, StringComparison.Ordinal))
                {
                    return;
                }

                atz = value;
                RaisePropertyChanged(nameof(AuthPinName));
            }
        }
        #endregion

        private string aub;

        #region AuthPinLabel
        public string AuthPinLabel
        {
            get { return aub; }
            set
            {
                if (string.Equals(aub, value, StringComparison.Ordinal))
                {
                    return;
                }

                aub = value;
                RaisePropertyChanged(nameof(AuthPinLabel));
            }
        }
        #endregion

        private bool aud;

        #region AuthPinArrowVisible
        public bool AuthPinArrowVisible
        {
            get { return aud; }
            set
            {
                if (aud == value)
                {
                    return;
                }

                aud = value;
                RaisePropertyChanged(nameof(AuthPinArrowVisible));
            }
        }
        #endregion

        private bool auf = true;

        #region NewPinVisible
        public bool NewPinVisible
        {
            get { return auf; }
            set
            {
                if (auf == value)
                {
                    return;
                }

                auf = value;
                RaisePropertyChanged(nameof(NewPinVisible));
            }
        }
        #endregion

        private string aug;

        #region NewPinLabel
        public string NewPinLabel
        {
            get { return aug; }
            set
            {
                if (string.Equals(aug, value, StringComparison.Ordinal))
                {
                    return;
                }

                aug = value;
                RaisePropertyChanged(nameof(NewPinLabel));
            }
        }
        #endregion

        private string auh;

        #region NewPinValue
        public string NewPinValue
        {
            get { return auh; }
            set
            {
                if (string.Equals(auh, value, StringComparison.Ordinal))
                {
                    return;
                }

                auh = value;
                RaisePropertyChanged(nameof(NewPinValue));
            }
        }
        #endregion

        private string aue;

        #region NewPinName
        public string NewPinName
        {
            get { return aue; }
            set
            {
                if (string.Equals(aue, value, StringComparison.Ordinal))
                {
                    return;
                }

                aue = value;
                RaisePropertyChanged(nameof(NewPinName));
            }
        }
        #endregion

        private bool aui;

        #region NewPinArrowVisible
        public bool NewPinArrowVisible
        {
            get { return aui; }
            set
            {
                if (aui == value)
                {
                    return;
                }

                aui = value;
                RaisePropertyChanged(nameof(NewPinArrowVisible));
            }
        }
        #endregion

        private bool auj = true;

        #region NewPin2Visible
        public bool NewPin2Visible
        {
            get { return auj; }
            set
            {
                if (auj == value)
                {
                    return;
                }

                auj = value;
                RaisePropertyChanged(nameof(NewPin2Visible));
            }
        }
        #endregion

        private string auk;

        #region NewPin2Label
        public string NewPin2Label
        {
            get { return auk; }
            set
            {
                if (string.Equals(auk, value, StringComparison.Ordinal))
                {
                    return;
                }

                auk = value;
                RaisePropertyChanged(nameof(NewPin2Label));
            }
        }
        #endregion

        private string aul;

        #region NewPin2Value
        public string NewPin2Value
        {
            get { return aul; }
            set
            {
                if (string.Equals(aul, value, StringComparison.Ordinal))
                {
                    return;
                }

                aul = value;
                RaisePropertyChanged(nameof(NewPin2Value));
            }
        }
        #endregion

        private bool aum;

        #region NewPin2ArrowVisible
        public bool NewPin2ArrowVisible
        {
            get { return aum; }
            set
            {
                if (aum == value)
                {
                    return;
                }

                aum = value;
                RaisePropertyChanged(nameof(NewPin2ArrowVisible));
            }
        }
        #endregion

        private string aun;

        #region AttemptsRemainingText
        public string AttemptsRemainingText
        {
            get { return aun; }
            set
            {
                if (string.Equals(aun, value, StringComparison.Ordinal))
                {
                    return;
                }

                aun = value;
                RaisePropertyChanged(nameof(AttemptsRemainingText));
            }
        }
        #endregion

        private bool auo;

        #region AttemptsRemainingTextVisible
        public bool AttemptsRemainingTextVisible
        {
            get { return auo; }
            set
            {
                if (auo == value)
                {
                    return;
                }

                auo = value;
                RaisePropertyChanged(nameof(AttemptsRemainingTextVisible));
            }
        }
        #endregion

        private RelayCommand? aup;

        #region CancelCommand
        public RelayCommand? CancelCommand
        {
            get { return aup; }
            set
            {
                if (object.Equals(aup, value))
                {
                    return;
                }

                aup = value;
                RaisePropertyChanged(nameof(CancelCommand));
            }
        }
        #endregion

        /// <summary>
        /// Does nothing when no cancel delegate is set. The dialog itself is not closed here, which
        /// is left to whoever handles the request.
        /// </summary>
        private void Cancel()
        {
            CancelRequestDelegate?.Invoke();
        }

        /// <summary>
        /// Decides whether the cancel command may run. It simply mirrors CanCancelInput, which
        /// defaults to false, so cancel stays disabled until a caller allows it.
        /// </summary>
        private bool CanCancel()
        {
            return CanCancelInput;
        }

        private bool auq;

        #region CanCancelInput
        public bool CanCancelInput
        {
            get { return auq; }
            set
            {
                if (auq == value)
                {
                    return;
                }

                auq = value;
                RaisePropertyChanged(nameof(CanCancelInput));
            }
        }
        #endregion

        private SpeCancelRequestDelegate? aur;

        #region CancelRequestDelegate
        public SpeCancelRequestDelegate? CancelRequestDelegate
        {
            get { return aur; }
            set
            {
                if (object.Equals(aur, value))
                {
                    return;
                }

                aur = value;
                RaisePropertyChanged(nameof(CancelRequestDelegate));
            }
        }
        #endregion

        private IDialogViewHost? aus;

        #region Host
        public IDialogViewHost? Host
        {
            get { return aus; }
            set
            {
                if (object.Equals(aus, value))
                {
                    return;
                }

                aus = value;
                RaisePropertyChanged(nameof(Host));
            }
        }
        #endregion

        /// <summary>
        /// Restart requests are accepted but change nothing in this view model.
        /// </summary>
        public void Restart(RestartSpeEvent restartEvent)
        {
        }

        private string aut;

        #region Text
        public string Text
        {
            get { return aut; }
            set
            {
                if (string.Equals(aut, value, StringComparison.Ordinal))
                {
                    return;
                }

                aut = value;
                RaisePropertyChanged(nameof(Text));
            }
        }
        #endregion

        private SpeMode auu;

        #region SpeMode
        public SpeMode SpeMode
        {
            get { return auu; }
            set
            {
                if (auu == value)
                {
                    return;
                }

                auu = value;
                RaisePropertyChanged(nameof(SpeMode));
            }
        }
        #endregion

        /// <summary>
        /// The interface requires setters for the image paths, but these images are fixed
        /// resources, so any value assigned through the interface is ignored.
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
        /// Host must be set before this is called, or the null-forgiving access throws
        /// NullReferenceException. The dialog closes with OK.
        /// </summary>
        public void CloseDialog()
        {
            Host!.CloseWindow(System.Windows.MessageBoxResult.OK);
        }
    }
}
