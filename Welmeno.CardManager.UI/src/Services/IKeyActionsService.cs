using System;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using Welmeno.CardManager.Card;
using Welmeno.CardManager.Card.Info;

namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Key actions: test, delete, export the public key, and set or unset the default container.
    /// </summary>
    public interface IKeyActionsService
    {
        // ReSharper disable UnusedMember.Global
        void HandleException(Window owner, string messagePrefix, Exception exc);
        /// <summary>
        /// The suffix overloads add text after the message from the exception.
        /// </summary>
        void HandleException(Window owner, string messagePrefix, string messageSuffix, Exception exc);
        void HandleException(Window owner, string messagePrefix, System.ComponentModel.Win32Exception exc, MessageBoxImage messageBoxImage = MessageBoxImage.Error);
        void HandleException(Window owner, string messagePrefix, string messageSuffix, System.ComponentModel.Win32Exception exc, MessageBoxImage messageBoxImage = MessageBoxImage.Error);
        void HandleException(Window owner, string messagePrefix, CardException exc, MessageBoxImage messageBoxImage = MessageBoxImage.Error);
        void HandleException(Window owner, string messagePrefix, string messageSuffix, CardException exc, MessageBoxImage messageBoxImage = MessageBoxImage.Error);
        void HandleException(Window owner, ApplicationException exc, MessageBoxImage messageBoxImage = MessageBoxImage.Error);
        void HandleException(Window owner, string message, ApplicationException exc, MessageBoxImage messageBoxImage = MessageBoxImage.Error);
        // ReSharper restore UnusedMember.Global

        /// <summary>
        /// Determines whether key test operation is allowed
        /// </summary>
        bool CanTestKey(KeyInfo keyInfo);

        /// <summary>
        /// Tests key
        /// </summary>
        Task TestKeyAsync(ReaderInfo readerInfo, KeyInfo keyInfo);

        /// <summary>
        /// Determines whether key delete operation is allowed
        /// </summary>
        bool CanDeleteKey(KeyInfo keyInfo);

        /// <summary>
        /// Deletes key.
        /// </summary>
        Task DeleteKeyAsync(ReaderInfo readerInfo, KeyInfo keyInfo);

        /// <summary>
        /// Determines whether key export to file operation is allowed
        /// </summary>
        bool CanExportPublicKeyToFile(KeyInfo keyInfo);

        /// <summary>
        /// Exports public key.
        /// </summary>
        Task<string> ExportPublicKeyToFileAsync(ReaderInfo readerInfo, KeyInfo keyInfo);

        /// <summary>
        /// Determines whether key default container set operation is allowed
        /// </summary>
        bool CanSetDefaultContainer(KeyInfo keyInfo);

        /// <summary>
        /// Sets the default container of a key (Key ID)
        /// </summary>
        Task SetDefaultContainerAsync(ReaderInfo readerInfo, KeyInfo keyInfo, PinInfo pinInfo, SecureString password = null);

        /// <summary>
        /// Determines whether key default container unset operation is allowed
        /// </summary>
        bool CanUnsetDefaultContainer(KeyInfo keyInfo);

        /// <summary>
        /// Unsets the default container of a key (Key ID)
        /// </summary>
        Task UnsetDefaultContainerAsync(ReaderInfo readerInfo, KeyInfo keyInfo, PinInfo pinInfo, SecureString password = null);

        /// <summary>
        /// Prompts user for the Pin
        /// </summary>
        /// <param name="pinInfo">PIN info (used to determine maximum length of PIN).</param>
        /// <returns>SecureString with PIN or null if user cancelled PIN prompt.</returns>
        SecureString GetPinPassword(PinInfo pinInfo);
    }
}
