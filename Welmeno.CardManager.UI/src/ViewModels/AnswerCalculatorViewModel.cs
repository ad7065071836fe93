/*
 * Computes a card challenge answer. The hex key and hex challenge are converted to bytes and
 * passed to Minidriver.TripleDesEncryptChallenge, and the result is shown as hex in groups of four
 * characters; any exception becomes an error string instead of propagating. Inputs are checked
 * separately by ValidateInputs, which strips spaces, requires exactly 48 and 16 hex digits and
 * stores the outcome in IsValid. The key can also be loaded from a text file through a WinForms
 * open dialog. Change notification is implemented here directly, and its initial handler keeps the
 * two logging flags consistent.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;

using Castle.Core.Logging;

using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Commands;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.Views;

using Application = System.Windows.Application;
using MessageBox = System.Windows.Forms.MessageBox;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;

namespace Welmeno.CardManager.ViewModels
{
    /// <summary>
    /// Implements INotifyPropertyChanged itself instead of using a base view model, so every setter
    /// goes through InvokePropertyChanged.
    /// </summary>
    public class AnswerCalculatorViewModel
         : INotifyPropertyChanged, IAnswerCalculatorViewModel
    {
        #region Fields
        private readonly IMainWindowContext mainWindowContext;
        private readonly ILocalizationService localizationService;
        #endregion

        #region Constructor

        public AnswerCalculatorViewModel(
            IMainWindowContext mainWindowContext,
            ILocalizationService localizationService)
        {
            Guard.ThrowIfNull(mainWindowContext, nameof(mainWindowContext));
            Guard.ThrowIfNull(localizationService, nameof(localizationService));

            this.mainWindowContext = mainWindowContext;
            this.localizationService = localizationService;

            // Starts with the no-op logger so CalculateAnswer can log errors before a real logger
            // is assigned.
            this.Logger = NullLogger.Instance; // Set logger default value
            // Must run after both fields are set, because it reads both services; the main window
            // must already exist since its title is copied.
            this.InitializeProperties();
        }

        #endregion

        #region Properties

        public string TitleImage
        {
            get { return "GeneralImage"; }
        }

        private string viewTitle;
        public string ViewTitle
        {
            get
            {
                return viewTitle;
            }
            set
            {
                if (string.Equals(viewTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                viewTitle = value;
                this.InvokePropertyChanged(nameof(ViewTitle));
            }
        }


        /// <summary>
        /// Turning this off also clears LogDebug and disables it, through the handler attached to
        /// PropertyChanged below.
        /// </summary>
        private bool logInfo;
        public bool LogInfo
        {
            get
            {
                return logInfo;
            }
            set
            {
                if (logInfo == value)
                {
                    return;
                }

                logInfo = value;
                this.InvokePropertyChanged(nameof(LogInfo));
            }
        }


        private bool logDebug;
        public bool LogDebug
        {
            get
            {
                return logDebug;
            }
            set
            {
                if (logDebug == value)
                {
                    return;
                }

                logDebug = value;
                this.InvokePropertyChanged(nameof(LogDebug));
            }
        }


        private bool logDebugEnabled;
        public bool LogDebugEnabled
        {
            get
            {
                return logDebugEnabled;
            }
            // Setter is internal; otherwise the value changes only as a side effect of LogInfo.
            internal set
            {
                if (logDebugEnabled == value)
                {
                    return;
                }

                logDebugEnabled = value;
                this.InvokePropertyChanged(nameof(LogDebugEnabled));
            }
        }


        private bool isCommitButtonVisible;
        /// <summary>
        /// Gets the commit button visibility.
        /// </summary>
        public bool IsCommitButtonVisible
        {
            get
            {
                return isCommitButtonVisible;
            }
            set
            {
                if (isCommitButtonVisible == value)
                {
                    return;
                }

                isCommitButtonVisible = value;
                this.InvokePropertyChanged(nameof(IsCommitButtonVisible));
            }
        }


        private bool isCancelButtonVisible;
        /// <summary>
        /// Gets the cancel button visibility.
        /// </summary>
        public bool IsCancelButtonVisible
        {
            get
            {
                return isCancelButtonVisible;
            }
            set
            {
                if (isCancelButtonVisible == value)
                {
                    return;
                }

                isCancelButtonVisible = value;
                this.InvokePropertyChanged(nameof(IsCancelButtonVisible));
            }
        }


        private string closeButtonText;
        public string CloseButtonText
        {
            get
            {
                return closeButtonText;
            }
            set
            {
                if (string.Equals(closeButtonText, value, StringComparison.Ordinal))
                {
                    return;
                }

                closeButtonText = value;
                this.InvokePropertyChanged(nameof(CloseButtonText));
            }
        }


        private string closeButtonHelpText;
        public string CloseButtonHelpText
        {
            get
            {
                return closeButtonHelpText;
            }
            set
            {
                if (string.Equals(closeButtonHelpText, value, StringComparison.Ordinal))
                {
                    return;
                }

                closeButtonHelpText = value;
                this.InvokePropertyChanged(nameof(CloseButtonHelpText));
            }
        }


        private RelayCommand closeButtonCommand;
        public RelayCommand CloseButtonCommand
        {
            get
            {
                return closeButtonCommand;
            }
            set
            {
                if (Equals(closeButtonCommand, value))
                {
                    return;
                }

                closeButtonCommand = value;
                this.InvokePropertyChanged(nameof(CloseButtonCommand));
            }
        }


        private RelayCommand keyFromFileCommand;
        public RelayCommand KeyFromFileCommand
        {
            get
            {
                return keyFromFileCommand;
            }
            set
            {
                if (Equals(keyFromFileCommand, value))
                {
                    return;
                }

                keyFromFileCommand = value;
                this.InvokePropertyChanged(nameof(KeyFromFileCommand));
            }
        }


        /// <summary>
        /// The event starts with this handler attached, so later subscribers are combined with it
        /// and the event stays non-null unless the handler is removed; it reacts only to LogInfo
        /// changes on this type.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate (object o, PropertyChangedEventArgs e)
        {
            AnswerCalculatorViewModel me = o as AnswerCalculatorViewModel;

            if (me is null || e.PropertyName != nameof(LogInfo))
            {
                return;
            }

            // Worked case: LogInfo going from true to false clears LogDebug, whose notification
            // passes through here and is ignored, then sets LogDebugEnabled to false; false to
            // true only sets LogDebugEnabled to true and leaves LogDebug off.
            if (!me.LogInfo)
            {
                me.LogDebug = false;
            }

            me.LogDebugEnabled = me.LogInfo;
        };
        #endregion Properties


        #region Methods

        #region IAnswerCalculator implementation

        private ILogger logger;
        public ILogger Logger
        {
            get
            {
                return logger;
            }
            set
            {
                if (Equals(logger, value))
                {
                    return;
                }

                logger = value;
                this.InvokePropertyChanged(nameof(Logger));
            }
        }

        private string windowTitle;
        public string WindowTitle
        {
            get
            {
                return windowTitle;
            }
            set
            {
                if (string.Equals(windowTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                windowTitle = value;
                this.InvokePropertyChanged(nameof(WindowTitle));
            }
        }


        private IDialogViewHost host;
        public IDialogViewHost Host
        {
            get
            {
                return host;
            }
            set
            {
                if (Equals(host, value))
                {
                    return;
                }

                host = value;
                this.InvokePropertyChanged(nameof(Host));
            }
        }


        private bool isValid;
        public bool IsValid
        {
            get
            {
                return isValid;
            }
            set
            {
                if (isValid == value)
                {
                    return;
                }

                isValid = value;
                this.InvokePropertyChanged(nameof(IsValid));
            }
        }


        private string keyValue;
        public string KeyValue
        {
            get
            {
                return keyValue;
            }
            set
            {
                if (string.Equals(keyValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                keyValue = value;
                this.InvokePropertyChanged(nameof(KeyValue));
            }
        }


        private string challengeValue;
        public string ChallengeValue
        {
            get
            {
                return challengeValue;
            }
            set
            {
                if (string.Equals(challengeValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                challengeValue = value;
                this.InvokePropertyChanged(nameof(ChallengeValue));
            }
        }


        private string answerValue;
        public string AnswerValue
        {
            get
            {
                return answerValue;
            }
            set
            {
                if (string.Equals(answerValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                answerValue = value;
                this.InvokePropertyChanged(nameof(AnswerValue));
            }
        }

        private void InitializeProperties() {
            this.ViewTitle = this.localizationService.GetLocalizedText("AnswerCalculatorView_Title");
            // Copied once, so later changes to the main window title are not reflected here.
            this.WindowTitle = this.mainWindowContext.MainWindow.Title;
            this.IsCommitButtonVisible = true;
            this.IsCancelButtonVisible = true;
            // Neither command gets a can-execute predicate, so both stay available.
            this.CloseButtonCommand = new RelayCommand(this.CloseView);
            this.KeyFromFileCommand = new RelayCommand(this.KeyImport);
        }

        private void CalculateAnswerInternal()
        {
            // Uses the currently bound KeyValue and ChallengeValue as inputs.
            this.CalculateAnswer(this.KeyValue, this.ChallengeValue);
        }

        public void CalculateAnswer(string keyValue, string challengeValue)
        {
            try
            {
                // Clearing first means a repeated calculation with the same result still raises
                // change notifications for AnswerValue.
                this.AnswerValue = string.Empty;
                // No normalisation happens here: the hex text goes to HexConverter unchanged,
                // unlike ValidateInputs, which removes spaces before checking.
                byte[] key = Converters.HexConverter.Convert(keyValue);
                byte[] rgbPadding = Converters.HexConverter.Convert(challengeValue);
                byte[] bytes = Minidriver.TripleDesEncryptChallenge(key, rgbPadding);
                // Dashes in the hex text returned by ConvertBack are removed before grouping.
                this.AnswerValue = this.FormatAnswerValue(Converters.HexConverter.ConvertBack(bytes).Replace("-", string.Empty));
            }
            catch (Exception e)
            {
                // Any failure, including a conversion error from malformed hex, ends up as an
                // Error: message in AnswerValue and is logged instead of rethrown.
                this.AnswerValue = "Error: " + e.Message;
                this.Logger.Error(e.Message, e);
            }
        }

        /// <summary>
        /// Example: 0123456789ABCDEF becomes 0123 4567 89AB CDEF with a trailing space; a length
        /// not divisible by four leaves a short last group with no space after it, and null, empty
        /// or whitespace input gives an empty string.
        /// </summary>
        private string FormatAnswerValue(string unformattedValue)
        {
            if (string.IsNullOrWhiteSpace(unformattedValue)) return string.Empty;

            int step = 0;
            StringBuilder builder = new StringBuilder();
            foreach (char c in unformattedValue)
            {
                builder.Append(c);
                step++;

                if (step == 4)
                {
                    builder.Append(" ");
                    step = 0;
                }
            }

            return builder.ToString();
        }

        private void CloseView()
        {
            // Host must have been assigned by the hosting dialog before this command runs; the
            // window closes with Cancel as its result.
            this.Host.CloseWindow(MessageBoxResult.Cancel);
        }

        private void KeyImport() {
            // WinForms dialog; ShowDialog blocks until the user closes it.
            var fn = new OpenFileDialog {
                InitialDirectory = "C:\\",
                Title = "Browse Text Files",
                CheckFileExists = true,
                CheckPathExists = true,
                DefaultExt = "txt",
                Filter = "txt files (*.txt)|*.txt",
                FilterIndex = 2,
                RestoreDirectory = true,
                ReadOnlyChecked = true,
                ShowReadOnly = true
            };

            // Only an OK result with an existing file replaces KeyValue; cancelling leaves the
            // current key unchanged.
            if ( fn.ShowDialog() == System.Windows.Forms.DialogResult.OK && System.IO.File.Exists(fn.FileName)) {
                var txt = System.IO.File.ReadAllText(fn.FileName);
                // The whole file is read and only space characters are removed, so a key written
                // in spaced groups becomes one contiguous string.
                this.KeyValue = txt?.Replace(" ",string.Empty);
            }
        }

        /// <summary>
        /// Nothing to prepare on navigation; the context is ignored.
        /// </summary>
        public void Run(NavigationContext args)
        {
            return;
        }

        public bool QueryStop()
        {
            // The view is always allowed to stop.
            return true;
        }

        public void Stop()
        {
            return;
        }

        public bool ValidateInputs(string key, string challenge, out bool keyIsValid, out bool challengeIsValid)
        {
            // Both patterns are anchored only at the start, so the length comparisons below are
            // what enforce exactly 48 and 16 digits.
            var keyFormatVal = "^[0-9a-fA-F]{48}";
            var challengeFormatVal = "^[0-9a-fA-F]{16}";

            var keyRegex = new Regex(keyFormatVal);
            var challengeRegex = new Regex(challengeFormatVal);

            // Spaces are removed before both checks, and null is treated as an empty string, which
            // fails. Example: 49 hex digits match the pattern on their first 48 but fail the
            // length test.
            keyIsValid = keyRegex.IsMatch(key?.Replace(" ", string.Empty) ?? string.Empty) && key?.Replace(" ", string.Empty).Length == 48;
            challengeIsValid = challengeRegex.IsMatch(challenge?.Replace(" ", string.Empty) ?? string.Empty) && challenge?.Replace(" ", string.Empty).Length == 16;

            // The result is stored in IsValid, raising a change only when it flips, and is also
            // returned; the out values tell which input failed.
            this.IsValid = (keyIsValid && challengeIsValid);
            return this.IsValid;
        }

        protected void InvokePropertyChanged(string propertyName)
        {
            // Copying to a local keeps the null check and the call on the same delegate instance.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion properties

        #endregion methods
    }
}
