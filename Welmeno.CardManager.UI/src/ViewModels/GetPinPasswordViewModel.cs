/*
 * Backs the PIN entry dialog for the PinInfo it is given. The view pushes its typed PIN through
 * HarvestPasswordCommand, which copies it into Password and refreshes a tri-state status and its
 * text. Every ErrorsChanged event from the validation layer triggers the same refresh. OK is
 * enabled while no errors are recorded; it stores the view's password and closes the host with OK,
 * and Cancel closes it with Cancel. Host must be set before OK or Cancel runs.
 */
namespace Welmeno.CardManager.ViewModels;

using System;
using System.Linq;
using System.Security;
using System.Windows;
using Commands;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Views;
using Services;
using ViewModels;

public class GetPinPasswordViewModel : ViewModelBase, IGetPinPasswordViewModel
{
    private readonly ILocalizationService localizationService;
    private string windowTitle;
    private PinInfo pinInfo;
    /// <summary>
    /// Null means nothing has been entered yet. True means the entered PIN has no errors, and false
    /// means it has some.
    /// </summary>
    private bool? canUsePassword;
    /// <summary>
    /// Holds either the first error message for Password or a localized hint when there are no
    /// errors.
    /// </summary>
    private string canUsePasswordText;
    private RelayCommand<object> okCommand;
    private RelayCommand<object> harvestPasswordCommand;
    private RelayCommand cancelCommand;
    private SecureString password;
    private IDialogViewHost host;

    #region Contracts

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
            this.RaisePropertyChanged();
        }
    }

    public PinInfo PinInfo
    {
        get => pinInfo;
        set
        {
            if (Equals(pinInfo, value))
            {
                return;
            }

            pinInfo = value;
            this.RaisePropertyChanged();
        }
    }

    public bool? CanUsePassword
    {
        get => canUsePassword;
        set
        {
            if (Equals(canUsePassword, value))
            {
                return;
            }

            canUsePassword = value;
            this.RaisePropertyChanged();
        }
    }
    
    public string CanUsePasswordText
    {
        get => canUsePasswordText;
        set
        {
            if (string.Equals(canUsePasswordText, value, StringComparison.Ordinal))
            {
                return;
            }

            canUsePasswordText = value;
            this.RaisePropertyChanged();
        }
    }

    public RelayCommand<object> OkCommand
    {
        get => okCommand;
        set
        {
            if (Equals(okCommand, value))
            {
                return;
            }

            okCommand = value;
            this.RaisePropertyChanged();
        }
    }

    public RelayCommand<object> HarvestPasswordCommand
    {
        get => harvestPasswordCommand;
        set
        {
            if (Equals(harvestPasswordCommand, value))
            {
                return;
            }

            harvestPasswordCommand = value;
            this.RaisePropertyChanged();
        }
    }

    public RelayCommand CancelCommand
    {
        get => cancelCommand;
        set
        {
            if (Equals(cancelCommand, value))
            {
                return;
            }

            cancelCommand = value;
            this.RaisePropertyChanged();
        }
    }

    public SecureString Password
    {
        get => password;
        private set
        {
            if (Equals(password, value))
            {
                return;
            }

            password = value;
            this.RaisePropertyChanged();
        }
    }

    public GetPinPasswordViewModel(ILocalizationService localizationService)
    {
        Guard.ThrowIfNull(localizationService, nameof(localizationService));
        this.localizationService = localizationService;

        this.InitializeCommands();

        // Subscribed in the constructor so the status text follows every change of validation
        // state, not only the changes that come from harvests.
        this.ErrorsChanged += this.GetPinPasswordViewModel_ErrorsChanged;
    }

    private void GetPinPasswordViewModel_ErrorsChanged(object sender, System.ComponentModel.DataErrorsChangedEventArgs e)
    {
        UpdateCanUsePasswordText();
    }

    private void InitializeCommands()
    {
        this.HarvestPasswordCommand = new RelayCommand<object>(this.ExecuteHarvestPassword);
        this.OkCommand = new RelayCommand<object>(this.GetPassword, this.CanGetPassword);
        this.CancelCommand = new RelayCommand(() => this.Host.CloseWindow(MessageBoxResult.Cancel));

        this.RegisterCommand(nameof(this.HarvestPasswordCommand), () => this.HarvestPasswordCommand);
        this.RegisterCommand(nameof(this.OkCommand), () => this.OkCommand);
        this.RegisterCommand(nameof(this.CancelCommand), () => this.CancelCommand);
    }

    private void UpdateCanUsePasswordText()
    {
        // An empty or missing PIN is treated as undecided rather than invalid. Example: after
        // harvesting 5 characters with no errors, CanUsePassword becomes true; after the box is
        // cleared it becomes null whatever the errors are.
        if (Password == null || Password.Length == 0)
        {
            this.CanUsePassword = null;
        }
        else
        {
            this.CanUsePassword = !this.HasErrors;
        }

        // HasErrors covers every property, but the text is taken only from Password's errors.
        // FirstOrDefault yields null when Password itself has none.
        if (this.HasErrors)
        {
            this.CanUsePasswordText = this.GetErrors(nameof(this.Password)).OfType<string>().FirstOrDefault();
        }
        else
        {
            this.CanUsePasswordText = this.localizationService.GetLocalizedText("GetPinPasswordView_UpdateCanUsePassword");
        }
    }

    private void ExecuteHarvestPassword(object parameter)
    {
        if (parameter is IHavePassword pinDialog)
        {
            // SecureString.Copy gives the view model its own instance, held apart from the
            // control's live one.
            this.Password = pinDialog.Password.Copy();

            this.UpdateCanUsePasswordText();
            // Raised after the text update so OK's CanExecute, which reads HasErrors, can be
            // checked again against the new PIN.
            this.RaiseCanExecuteChanged();
        }
    }

    private bool CanGetPassword(object parameter)
    {
        // Only the parameter's type is checked; its password is not inspected. Any parameter that
        // is not an IHavePassword keeps OK disabled.
        if (parameter is IHavePassword pinDialog)
        {
            return !this.HasErrors;
        }

        return false;
    }

    private void GetPassword(object parameter)
    {
        if (parameter is IHavePassword pinDialog)
        {
            // Unlike the harvest, OK stores the view's own SecureString, replacing the earlier
            // copy, and then closes with OK.
            this.Password = pinDialog.Password;
            this.Host.CloseWindow(MessageBoxResult.OK);
        }
    }

    public IDialogViewHost Host
    {
        get => host;
        set
        {
            if (Equals(host, value))
            {
                return;
            }

            host = value;
            this.RaisePropertyChanged();
        }
    }

    #endregion
}
