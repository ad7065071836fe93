/*
 * Backs a dialog that asks for a PFX password. The OK command takes the password from its
 * parameter, stores it in Password and closes the host window with OK, while Cancel closes it with
 * Cancel. The title is localized once at construction, and both commands are created and
 * registered by name there. Host must be assigned before either command runs, since both close
 * through it.
 */
namespace Welmeno.CardManager.ViewModels;

using System;
using System.Security;
using System.Windows;
using Commands;
using Welmeno.CardManager.Views;
using Services;

public class GetPfxPasswordViewModel : ViewModelBase, IGetPfxPasswordViewModel
{
    private readonly ILocalizationService localizationService;
    private string windowTitle;
    private RelayCommand<object> okCommand;
    private RelayCommand cancelCommand;
    /// <summary>
    /// Holds the dialog's SecureString reference as given; it stays null unless OK runs.
    /// </summary>
    private SecureString password;
    private IDialogViewHost host;

    public GetPfxPasswordViewModel(ILocalizationService localizationService)
    {
        Guard.ThrowIfNull(localizationService, nameof(localizationService));
        this.localizationService = localizationService;
        this.WindowTitle = localizationService.GetLocalizedText("GetPfxPasswordView_Title");
        this.InitializeCommands();
    }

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

    private void InitializeCommands()
    {
        this.OkCommand = new RelayCommand<object>(this.UsePassword, this.CanUsePassword);
        // Cancel leaves Password untouched, so callers tell the outcome from the MessageBoxResult
        // rather than from Password.
        this.CancelCommand = new RelayCommand(() => this.Host.CloseWindow(MessageBoxResult.Cancel));

        this.RegisterCommand(nameof(this.OkCommand), () => this.OkCommand);
        this.RegisterCommand(nameof(this.CancelCommand), () => this.CancelCommand);
    }

    /// <summary>
    /// The parameter is expected to be a view implementing IHavePassword. Any other parameter, or a
    /// null password, keeps OK disabled. An empty but non-null password still enables it.
    /// </summary>
    private bool CanUsePassword(object parameter)
    {
        if (parameter is IHavePassword pinDialog)
        {
            return pinDialog.Password != null;
        }

        return false;
    }

    private void UsePassword(object parameter)
    {
        if (parameter is IHavePassword pinDialog)
        {
            // The password is stored before the window closes, so it can be read once the dialog
            // returns.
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
