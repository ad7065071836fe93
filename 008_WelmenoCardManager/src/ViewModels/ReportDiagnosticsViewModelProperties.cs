using System;
using System.ComponentModel;
using Welmeno.CardManager.Services;

namespace Welmeno.CardManager.ViewModels
{
    /// <summary>
    /// Holds the bindable texts and the file details of the diagnostics report view. Each setter
    /// raises PropertyChanged only when the value really changes.
    /// </summary>
    public class ReportDiagnosticsViewModelProperties : INotifyPropertyChanged
    {
        private string atl;

        #region ViewTitle
        public string ViewTitle
        {
            get { return atl; }
            set
            {
                // Uses ordinal comparison, so a change in letter case alone still counts as a new
                // value and notifies the view.
                if (string.Equals(atl, value, StringComparison.Ordinal))
                {
                    return;
                }

                atl = value;
                RaisePropertyChanged(nameof(ViewTitle));
            }
        }
        #endregion



        private string atm;

        #region CancelButtonText
        public string CancelButtonText
        {
            get { return atm; }
            set
            {
                if (string.Equals(atm, value, StringComparison.Ordinal))
                {
                    return;
                }

                atm = value;
                RaisePropertyChanged(nameof(CancelButtonText));
            }
        }
        #endregion



        private string atn;

        #region SendDiagnosticsButtonText
        public string SendDiagnosticsButtonText
        {
            get { return atn; }
            set
            {
                if (string.Equals(atn, value, StringComparison.Ordinal))
                {
                    return;
                }

                atn = value;
                RaisePropertyChanged(nameof(SendDiagnosticsButtonText));
            }
        }
        #endregion



        private ReportFilesProperties ato;

        #region ReportFilesProperties
        public ReportFilesProperties ReportFilesProperties
        {
            get { return ato; }
            set
            {
                // Uses object.Equals, which means reference equality unless ReportFilesProperties
                // overrides Equals. Changing fields inside the same instance raises nothing here.
                if (object.Equals(ato, value))
                {
                    return;
                }

                ato = value;
                RaisePropertyChanged(nameof(ReportFilesProperties));
            }
        }
        #endregion


        /// <inheritdoc />
        public event PropertyChangedEventHandler? PropertyChanged = delegate { };

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
