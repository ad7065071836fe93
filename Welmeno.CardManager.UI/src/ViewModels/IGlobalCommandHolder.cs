/*
 * Gathers the application-wide commands that views bind to. Most take as their parameter the
 * navigation tree item they act on. RegisterCertificateCommand takes a certificate view model
 * instead, and ImportCaCertificateFromFileCommand takes a card view model. Exit, cancel-busy,
 * refresh and about are untyped RelayCommands with no item parameter. Each command is get-only, so
 * holders supply them once and bindings cannot replace them.
 */
using Welmeno.CardManager.Commands;

namespace Welmeno.CardManager.ViewModels;

public interface IGlobalCommandHolder
{
    RelayCommand<INavigationTreeViewModel> SetSelectedItemCommand { get; }

    RelayCommand<INavigationTreeViewModel> ChangePinObjectCommand { get; }

    RelayCommand<INavigationTreeViewModel> UnblockPinObjectCommand { get; }

    RelayCommand<INavigationTreeViewModel> InitializePinObjectCommand { get; }

    RelayCommand ExitAppCommand { get; }

    RelayCommand CancelBusyOperationCommand { get; }

    RelayCommand RefreshCommand { get; }

    RelayCommand AboutCommand { get; }

    RelayCommand<INavigationTreeViewModel> ImportCertificateFromWindowsCommand { get; }

    RelayCommand<CertificateInfoViewModel> RegisterCertificateCommand { get; }

    RelayCommand<CardInfoViewModel> ImportCaCertificateFromFileCommand { get; }

    RelayCommand<INavigationTreeViewModel> DeleteCaCertificateCommand { get; }

    RelayCommand<INavigationTreeViewModel> ExportCaCertificateCommand { get; }

    RelayCommand<INavigationTreeViewModel> SetDefaultContainerCommand { get; }

    RelayCommand<INavigationTreeViewModel> UnsetDefaultContainerCommand { get; }
}
