/*
 * Declares what a certificate detail screen binds to: serial, issuer, subject, the validity
 * window, whether the certificate is on the card or registered in Windows, fingerprint and raw
 * bytes, plus show, register and unregister commands. It inherits the Run, QueryStop and Stop
 * lifecycle.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using Welmeno.CardManager.Commands;
using Welmeno.CardManager.Views;

namespace Welmeno.CardManager.ViewModels;

public interface ICertificateDetailViewModel : IRunnableViewModel
{
    CertificateInfoViewModel Context { get; set; }
    string SerialNumber { get; set; }
    string Issuer { get; set; }
    string Subject { get; set; }
    DateTime ValidFrom { get; set; }
    DateTime ValidTo { get; set; }
    /// <summary>
    /// Get-only, unlike the settable ValidFrom and ValidTo, so callers cannot assign it directly.
    /// </summary>
    string Validity { get; }
    bool IsImportedOnCard { get; set; }
    bool IsRegisteredInWindows { get; set; }
    string Fingerprint { get; set; }
    byte[] RawCertificate { get; set; }
    RelayCommand ShowCertificateCommand { get; set; }
    RelayCommand RegisterCertificateCommand { get; set; }
    RelayCommand UnregisterCertificateCommand { get; set; }
}
