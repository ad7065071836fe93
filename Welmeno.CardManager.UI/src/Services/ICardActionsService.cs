using System;
using System.ComponentModel;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using Welmeno.CardManager.Card;
using Welmeno.CardManager.Card.Info;

namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Key and CA certificate import from files, plus the error reporting for those operations.
    /// </summary>
    public interface ICardActionsService
    {
        /// <summary>
        /// Determines whether key import from file operation is allowed
        /// </summary>
        /// <param name="readerInfo">Reader info object</param>
        /// <param name="cardInfo">Card info object</param>
        bool CanImportKey(ReaderInfo readerInfo, CardInfo cardInfo);

        /// <summary>
        /// Select the file to import key from.
        /// </summary>
        /// <returns>Nullable - selected file name and null if no file was selected</returns>
        string SelectFileNameForKeyImport();

        /// <summary>
        /// Select the certificate file to import.
        /// </summary>
        /// <returns>Nullable - selected file name and null if no file was selected</returns>
        string SelectFileNameForCertificateImport();

        /// <summary>
        /// Get password for temporary pfx file from user 
        /// </summary>
        /// <returns></returns>
        SecureString GetPfxPassword();

        /// <summary>
        /// Prompts user for the Pin. User may cancel PIN prompt (see return value).
        /// </summary>
        /// <param name="pinInfo">PIN info (used to determine maximum length of PIN).</param>
        /// <returns>SecureString with PIN or null if user cancelled PIN prompt.</returns>
        SecureString GetPinPassword(PinInfo pinInfo);

        /// <summary>
        /// Import key pair for DS from file
        /// </summary>
        Task<KeyInfo> ImportKeyFromFile(ReaderInfo readerInfo, CardInfo cardInfo, string fileName, SecureString pfxPassword);

        /// <summary>
        /// Determines whether CA certificate import from file operation is allowed
        /// </summary>
        /// <param name="readerInfo">Reader info object</param>
        /// <param name="cardInfo">Card info object</param>
        bool CanImportCaCertificateFromFile(ReaderInfo readerInfo, CardInfo cardInfo);

        /// <summary>
        /// Import CA certificate from file
        /// </summary>
        Task<CaCertificateInfo> ImportCaCertificateFromFileAsync(ReaderInfo readerInfo, CardInfo cardInfo, string fileName, SecureString password = null);

        /// <summary>
        /// Overloads pick the message format by exception type; the image sets the message box
        /// icon.
        /// </summary>
        void HandleException(ApplicationException exc, MessageBoxImage messageBoxImage = MessageBoxImage.Error);
        void HandleException(string messagePrefix, Exception exc);
        void HandleException(string messagePrefix, Win32Exception exc, MessageBoxImage messageBoxImage = MessageBoxImage.Error);
        void HandleException(string messagePrefix, CardException exc, MessageBoxImage messageBoxImage = MessageBoxImage.Error);

        /// <summary>
        /// Error reporting for key import from a file, kept apart from the general HandleException
        /// overloads.
        /// </summary>
        void HandleImportKeyFromFileException(CardException exc);
        void HandleImportKeyFromFileException(Win32Exception exc);
    }
}
