/*
 * Holds the five commands of the report-diagnostics view and resolves them by name through
 * GetCommand. Every command property starts null, and nothing here creates one, so another object
 * must assign them. The name map stores getters rather than command objects, so a lookup returns
 * whatever command is assigned at call time. Each setter raises PropertyChanged only when the
 * value actually changes, and RaiseCanExecuteChanged forwards the re-query to each command that is
 * assigned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Welmeno.CardManager.Commands;
using Welmeno.CardManager.Views;

namespace Welmeno.CardManager.ViewModels
{
    public class ReportDiagnosticsViewModelCommands : INotifyPropertyChanged, INamedCommandResolver
    {
        /// <summary>
        /// Maps each command property name to a getter that reads the property. Storing getters
        /// instead of commands matters because all commands are null at construction; a later
        /// assignment is seen by GetCommand without rebuilding the map.
        /// </summary>
        private IDictionary<string, Func<System.Windows.Input.ICommand>> commandByNames;

        public ReportDiagnosticsViewModelCommands()
        {
            // Must run in the constructor because GetCommand reads commandByNames without a null
            // check.
            InitializeCommands();
        }

        /// <inheritdoc />
        public event PropertyChangedEventHandler? PropertyChanged = delegate { };

        private void InitializeCommands()
        {
            // Keys come from nameof, so renaming a property renames its key too. The lambdas are
            // evaluated only when GetCommand invokes them.
            commandByNames = new Dictionary<string, Func<System.Windows.Input.ICommand>>
            {
                {nameof(CancelButtonCommand), () => CancelButtonCommand}, 
                {nameof(SendDiagnosticsCommand), () => SendDiagnosticsCommand}, 
                {nameof(OpenFileCommand), () => OpenFileCommand}, 
                {nameof(OpenDiagnosticFileCommand), () => OpenDiagnosticFileCommand}, 
                {nameof(OpenOperationalFileCommand), () => OpenOperationalFileCommand}, 
            };
        }

        /// <summary>
        /// The null-conditional calls skip any command that has not been assigned, so this is safe
        /// to call before any command exists.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            CancelButtonCommand?.RaiseCanExecuteChanged();
            SendDiagnosticsCommand?.RaiseCanExecuteChanged();
            OpenFileCommand?.RaiseCanExecuteChanged();
            OpenDiagnosticFileCommand?.RaiseCanExecuteChanged();
            OpenOperationalFileCommand?.RaiseCanExecuteChanged();
        }
        
        private RelayCommand? cancelButtonCommand;

        #region CancelButtonCommand
        public RelayCommand? CancelButtonCommand
        {
            get { return cancelButtonCommand; }
            set
            {
                // The static Equals treats two nulls as equal and otherwise uses the command's own
                // Equals. Assigning the same command again therefore raises no notification.
                if (Equals(cancelButtonCommand, value))
                {
                    return;
                }

                cancelButtonCommand = value;
                RaisePropertyChanged(nameof(CancelButtonCommand));
            }
        }
        #endregion

        private AsyncRelayCommand? sendDiagnosticsCommand;

        #region SendDiagnosticsCommand
        public AsyncRelayCommand? SendDiagnosticsCommand
        {
            get { return sendDiagnosticsCommand; }
            set
            {
                if (Equals(sendDiagnosticsCommand, value))
                {
                    return;
                }

                sendDiagnosticsCommand = value;
                RaisePropertyChanged(nameof(SendDiagnosticsCommand));
            }
        }
        #endregion

        private RelayCommand<string>? openFileCommand;

        #region OpenFileCommand
        public RelayCommand<string>? OpenFileCommand
        {
            get { return openFileCommand; }
            set
            {
                if (Equals(openFileCommand, value))
                {
                    return;
                }

                openFileCommand = value;
                RaisePropertyChanged(nameof(OpenFileCommand));
            }
        }
        #endregion

        private RelayCommand? openDiagnosticFileCommand;

        #region OpenDiagnosticFileCommand
        public RelayCommand? OpenDiagnosticFileCommand
        {
            get { return openDiagnosticFileCommand; }
            set
            {
                if (Equals(openDiagnosticFileCommand, value))
                {
                    return;
                }

                openDiagnosticFileCommand = value;
                RaisePropertyChanged(nameof(OpenDiagnosticFileCommand));
            }
        }
        #endregion

        private RelayCommand? openOperationalFileCommand;

        #region OpenOperationalFileCommand
        public RelayCommand? OpenOperationalFileCommand
        {
            get { return openOperationalFileCommand; }
            set
            {
                if (Equals(openOperationalFileCommand, value))
                {
                    return;
                }

                openOperationalFileCommand = value;
                RaisePropertyChanged(nameof(OpenOperationalFileCommand));
            }
        }
        #endregion

        /// <summary>
        /// Returns the command currently assigned under the exact, case-sensitive property name.
        /// For example, "OpenFileCommand" returns null if that property was never set. A name
        /// absent from the map throws ArgumentOutOfRangeException.
        /// </summary>
        public System.Windows.Input.ICommand GetCommand(string name)
        {
            // A null or empty name is handed to the guard before the dictionary is touched, so the
            // lookup never sees a null key.
            Guard.ThrowIfNullOrEmpty(name, nameof(name));
            if (!commandByNames.ContainsKey(name))
            {
                throw new ArgumentOutOfRangeException("Unknown command name - " + name);
            }

            return commandByNames[name].Invoke();
        }

        /// <summary>
        /// PropertyChanged starts with an empty delegate, so it is non-null unless it is explicitly
        /// cleared; the null-conditional covers that case.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
