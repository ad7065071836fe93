using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using Welmeno.CardManager.Card;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.SPE;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.ViewModels;

namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// PIN length limits, the rules for allowed actions, and the change, unblock and initialize
    /// operations.
    /// </summary>
    public interface IPinActionsService
    {
        void HandleException(Window owner, string messagePrefix, Exception exc);
        void HandleException(Window owner, string messagePrefix, Win32Exception exc, MessageBoxImage messageBoxImage = MessageBoxImage.Error);
        void HandleException(Window owner, string messagePrefix, CardException exc, MessageBoxImage messageBoxImage = MessageBoxImage.Error);
        void HandleException(Window owner, ApplicationException exc, MessageBoxImage messageBoxImage = MessageBoxImage.Error);

        /// <summary>
        /// Length bounds for PIN entry, read from the PIN info.
        /// </summary>
        int GetMinLength(PinInfo pinInfo);
        int GetMaxLength(PinInfo pinInfo);
        bool IsActionAllowed(CardInfo cardInfo, PinInfo pinInfo, PinAction type);
        PinInfo GetPinObjectInfo(CardInfo cardInfo, PinType pinType);
        PinInfoViewModel GetPinObjectInfoViewModel(CardInfoViewModel cardInfo, PinType pinType);
        bool CanChangePinObject(CardInfo cardInfo, PinInfo pinInfo);
        /// <summary>
        /// retryCount is passed on to the operation; the SPE overload handles PIN pad events.
        /// </summary>
        Task<ChangePinResult> ChangePinAsync(ReaderInfo readerInfo, PinInfo pinInfo, byte[] oldPinData, byte[] newPinData, int retryCount);
        Task<ChangePinResult> ChangePinAsync(ReaderInfo readerInfo, PinInfo pinInfo, byte[] oldPinData, byte[] newPinData, int retryCount, SpeEventDelegate speDelegate);

        /// <summary>
        /// Determines whether remote unblock PIN object operation is allowed
        /// </summary>
        /// <param name="cardInfo">card info object</param>
        /// <param name="pinInfo">PIN info object</param>
        bool CanRemoteUnblockPinObject(CardInfo cardInfo, PinInfo pinInfo);

        /// <summary>
        /// Generates challenge
        /// </summary>
        Task<ChallengeSession> GenerateChallenge(ReaderInfo readerInfo, CardInfo cardInfo, PinInfo pinInfo);

        /// <summary>
        /// Remote unblocks a Pin
        /// </summary>
        Task<UnblockPinResult> RemoteUnblockPinAsync(ChallengeSession session, PinInfo unblockPinInfo, byte[] cryptogram, PinInfo newPinInfo, byte[] newPinData);

        /// <summary>
        /// Determines whether unblock PIN object operation is allowed
        /// </summary>
        /// <param name="cardInfo">card info object</param>
        /// <param name="unblockedPinObject">unblocked PIN info object</param>
        bool CanUnblockPinObject(CardInfo cardInfo, PinInfo unblockedPinObject);

        /// <summary>
        /// Unblocks a Pin
        /// </summary>
        Task<UnblockPinResult> UnblockPinAsync(ReaderInfo readerInfo, PinInfo unblockingPin, byte[] unblockingPinValue, PinInfo unblockedPin,
            byte[] unblockedPinValue, int retryCount);

        /// <summary>
        /// Unblocks a Pin
        /// </summary>
        Task<UnblockPinResult> UnblockPinAsync(ReaderInfo readerInfo, PinInfo unblockingPin, byte[] unblockingPinValue, PinInfo unblockedPin,
            byte[] unblockedPinValue, int retryCount, SpeEventDelegate speDelegate);

        /// <summary>
        /// Initializes a Pin
        /// </summary>
        Task<ChangePinResult> InitializePinAsync(ReaderInfo readerInfo, PinInfo pinInfo, byte[] oldPinData, byte[] newPinData, int retryCount, SpeEventDelegate speDelegate);

        /// <summary>
        /// Determines whether initialize PIN object operation is allowed
        /// </summary>
        /// <param name="cardInfo">card info object</param>
        /// <param name="pinInfo">PIN info object</param>
        bool CanInitializePinObject(CardInfo cardInfo, PinInfo pinInfo);

        /// <summary>
        /// Checks the result of a PIN verify against the remaining attempts and PIN type.
        /// </summary>
        void ValidatePinVerifyResult(CardAuthStatus status, int attemptRemaining, PinType pinType);
    }
}
