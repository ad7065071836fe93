/*
 * Contract for a key detail screen tied to a KeyInfoViewModel. It exposes the key name, algorithm
 * group and algorithm, an optional linked certificate, and commands to test, delete or export the
 * key, import a certificate, or set the default container.
 */
using Welmeno.CardManager.Commands;
using Welmeno.CardManager.Views;

namespace Welmeno.CardManager.ViewModels;

public interface IKeyDetailViewModel : IRunnableViewModel
{
    KeyInfoViewModel Context { get; set; }

    string ViewTitle { get; set; }

    string Name { get; set; }

    string AlgorithmGroup { get; }

    string Algorithm { get; }
        
    /// <summary>
    /// KeyPurpose, Length and Certificate are nullable, so any binding to them must handle a
    /// missing value.
    /// </summary>
    string? KeyPurpose { get; }

    uint? Length { get; }

    CertificateInfoViewModel? Certificate { get; }

    bool IsCertificateSectionVisible { get; }
    RelayCommand TestKeyCommand { get; }
    RelayCommand ImportCertificateFromFileCommand { get; }
    RelayCommand DeleteKeyCommand { get; }
    RelayCommand ExportPublicKeyToFileCommand { get; }
    RelayCommand ShowCertificateFromKeyCommand { get; }
    RelayCommand ImportCertificateFromWindowsCommand { get; }
    RelayCommand SetDefaultContainerCommand { get; }
}
