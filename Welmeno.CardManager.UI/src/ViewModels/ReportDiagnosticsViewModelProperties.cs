/*
 * Bindable texts and report-file settings for the report-diagnostics view. The three strings are
 * compared ordinally before they are stored. The ReportFilesProperties object is compared with
 * object.Equals. A setter fires PropertyChanged only when the stored value really changes, so
 * bindings are not refreshed by repeated identical assignments.
 */
using System;
using System.ComponentModel;
using Welmeno.CardManager.Services;

namespace Welmeno.CardManager.ViewModels
{
    public class ReportDiagnosticsViewModelProperties : INotifyPropertyChanged
    {
        private string viewTitle;

        #region ViewTitle
        public string ViewTitle
        {
            get { return viewTitle; }
            set
            {
                // Ordinal comparison is case-sensitive, so changing "Cancel" to "cancel" does
                // raise a notification. Two nulls count as equal, so null replaced by null does
                // not.
                if (string.Equals(viewTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                viewTitle = value;
                RaisePropertyChanged(nameof(ViewTitle));
            }
        }
        #endregion



        private string cancelButtonText;

        #region CancelButtonText
        public string CancelButtonText
        {
            get { return cancelButtonText; }
            set
            {
                if (string.Equals(cancelButtonText, value, StringComparison.Ordinal))
                {
                    return;
                }

                cancelButtonText = value;
                RaisePropertyChanged(nameof(CancelButtonText));
            }
        }
        #endregion



        private string sendDiagnosticsButtonText;

        #region SendDiagnosticsButtonText
        public string SendDiagnosticsButtonText
        {
            get { return sendDiagnosticsButtonText; }
            set
            {
                if (string.Equals(sendDiagnosticsButtonText, value, StringComparison.Ordinal))
                {
                    return;
                }

                sendDiagnosticsButtonText = value;
                RaisePropertyChanged(nameof(SendDiagnosticsButtonText));
            }
        }
        #endregion



        private ReportFilesProperties reportFilesProperties;

        #region ReportFilesProperties
        public ReportFilesProperties ReportFilesProperties
        {
            get { return reportFilesProperties; }
            set
            {
                // object.Equals uses ReportFilesProperties' own Equals if that type overrides it,
                // otherwise reference identity. Replacing the object with an instance that
                // compares equal keeps the old reference and raises nothing.
                if (object.Equals(reportFilesProperties, value))
                {
                    return;
                }

                reportFilesProperties = value;
                RaisePropertyChanged(nameof(ReportFilesProperties));
            }
        }
        #endregion


        /// <inheritdoc />
        public event PropertyChangedEventHandler? PropertyChanged = delegate { };

        /// <summary>
        /// Shared by every setter here. The event is initialised with an empty delegate, so
        /// invoking it with no subscribers does nothing.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
