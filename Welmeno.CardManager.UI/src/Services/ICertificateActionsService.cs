using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using Welmeno.CardManager.Card;
using Welmeno.CardManager.Card.Info;

namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Certificate actions: show, register, import, export and delete, each with a Can check.
    /// </summary>
    public interface ICertificateActionsService
    {
        bool CanShowCertificate(CertificateInfo certificateInfo);
        void ShowCertificate(CertificateInfo certificateInfo);

        bool CanShowCaCertificate(CaCertificateInfo certificateInfo);
        void ShowCaCertificate(CaCertificateInfo certificateInfo);

        /// <summary>
        /// Overloads pick the message format by exception type; the image sets the message box
        /// icon.
        /// </summary>
        void HandleException(ApplicationException exc, MessageBoxImage messageBoxImage = MessageBoxImage.Error);
        void HandleException(string messagePrefix, Exception exc);
        void HandleException(string messagePrefix, Win32Exception exc, MessageBoxImage messageBoxImage = MessageBoxImage.Error);
        void HandleException(string messagePrefix, CardException exc, MessageBoxImage messageBoxImage = MessageBoxImage.Error);

        /// <summary>
        /// Determines whether certificate register operation is allowed
        /// </summary>
        /// <param name="readerInfo">Reader info object</param>
        /// <param name="certificateInfo">Certificate info object</param>
        bool CanRegisterCertificate(ReaderInfo readerInfo, CertificateInfo certificateInfo);

        /// <summary>
        /// Registers a certificate in a storage. Requires administrator rights.
        /// </summary>
        Task RegisterCertificateAsync(ReaderInfo readerInfo, CertificateInfo certificateInfo);

        /// <summary>
        /// Determines whether unregister certificate operation is allowed
        /// </summary>
        /// <param name="readerInfo">Reader info object</param>
        /// <param name="certificateInfo">Certificate info object</param>
        bool CanUnregisterCertificate(ReaderInfo readerInfo, CertificateInfo certificateInfo);

        /// <summary>
        /// Unregisters a certificate from the storage. Requires administrator rights.
        /// </summary>
        Task UnregisterCertificateAsync(ReaderInfo readerInfo, CertificateInfo certificateInfo);

        /// <summary>
        /// Determines whether certificate import from file operation is allowed
        /// </summary>
        /// <param name="readerInfo">Reader info object</param>
        /// <param name="keyInfo">Key info object</param>
        bool CanImportCertificateFromFile(ReaderInfo readerInfo, KeyInfo keyInfo);

        /// <summary>
        /// Select the certificate file to import.
        /// </summary>
        /// <returns>Nullable - selected file name and null if no file was selected</returns>
        string SelectFileNameForCertificateImport();

        /// <summary>
        /// Import certificate from file
        /// </summary>
        Task<string> ImportCertificateFromFileAsync(ReaderInfo readerInfo, KeyInfo keyInfo, string fileName);

        /// <summary>
        /// Error reporting for certificate import from a file, kept apart from the general
        /// HandleException overloads.
        /// </summary>
        void HandleImportCertificateFromFileException(CardException exc);
        void HandleImportCertificateFromFileException(Win32Exception exc);

        /// <summary>
        /// Determines whether certificate export to file operation is allowed
        /// </summary>
        /// <param name="readerInfo">Reader info object</param>
        /// <param name="certificateInfo">Certificate info object</param>
        bool CanExportCertificateToFile(ReaderInfo readerInfo, CertificateInfo certificateInfo);

        /// <summary>
        /// Export certificate to file
        /// </summary>
        Task<string> ExportCertificateToFileAsync(ReaderInfo readerInfo, CertificateInfo certificateInfo);

        /// <summary>
        /// Determines whether CA certificate export to file operation is allowed
        /// </summary>
        /// <param name="readerInfo">Reader info object</param>
        /// <param name="certificateInfo">CA certificate info object</param>
        bool CanExportCaCertificateToFile(ReaderInfo readerInfo, CaCertificateInfo certificateInfo);

        /// <summary>
        /// Export CA certificate to file
        /// </summary>
        Task<string> ExportCaCertificateToFileAsync(ReaderInfo readerInfo, CaCertificateInfo certificateInfo);

        /// <summary>
        /// Determines whether certificate delete operation is allowed
        /// </summary>
        /// <param name="readerInfo">Reader info object</param>
        /// <param name="certificateInfo">Certificate info object</param>
        bool CanDeleteCertificate(ReaderInfo readerInfo, CertificateInfo certificateInfo);

        /// <summary>
        /// Delete certificate
        /// </summary>
        Task DeleteCertificateAsync(ReaderInfo readerInfo, CertificateInfo certificateInfo);

        /// <summary>
        /// Determines whether CA certificate delete operation is allowed
        /// </summary>
        /// <param name="readerInfo">Reader info object</param>
        /// <param name="certificateInfo">CA certificate info object</param>
        bool CanDeleteCaCertificate(ReaderInfo readerInfo, CaCertificateInfo certificateInfo);

        /// <summary>
        /// Delete CA certificate
        /// </summary>
        Task DeleteCaCertificateAsync(ReaderInfo readerInfo, CaCertificateInfo certificateInfo, PinInfo pinInfo, System.Security.SecureString password = null);

        /// <summary>
        /// Determines whether certificate import from Windows operation is allowed
        /// </summary>
        /// <param name="readerInfo">Reader info object</param>
        /// <param name="certificateInfo">Certificate info object</param>
        bool CanImportCertificateFromWindows(ReaderInfo readerInfo, CertificateInfo certificateInfo);

        /// <summary>
        /// Import certificate to card from Windows
        /// </summary>
        Task ImportCertificateFromWindowsAsync(ReaderInfo readerInfo, CertificateInfo certificateInfo);
    }
}
