/*
 * Declares the card service the UI drives for one reader. A caller first reads the card with
 * GetCardInfo, then passes the PinInfo, KeyInfo, CertificateInfo and CaCertificateInfo objects
 * from that result into the other methods. Most key and certificate operations come in two forms:
 * one taking a parent window handle and an optional context message, the other taking the PIN as a
 * string. The methods from CreateMinidriverTransaction down instead work inside a
 * MinidriverTransaction the caller creates first and passes to each call. Being IDisposable, the
 * service is disposed by its owner when done.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Threading;
using Welmeno.CardManager.Card.Info;

namespace Welmeno.CardManager.Card
{
    /// <summary>
    /// Card service of one reader: reads the card and runs the PIN, key and certificate operations.
    /// </summary>
    public interface ICardService : IDisposable
    {
        CardInfo GetCardInfo(CancellationToken cancellationToken);
        /// <summary>
        /// The excludeCertificates overload lets a caller skip reading certificates;
        /// ReloadCertificates takes an existing CardInfo and returns nothing, so it works on that
        /// object.
        /// </summary>
        CardInfo GetCardInfo(bool excludeCertificates, CancellationToken cancellationToken);
        void ReloadCertificates(CardInfo cardInfo, CancellationToken cancellationToken);

        CardAuthStatus SetPinProperty(KeyInfo keyInfo, string pin);
        /// <summary>
        /// PIN operations report the outcome as a CardAuthStatus value and hand back the tries left
        /// through attemptsRemaining.
        /// </summary>
        CardAuthStatus ChangePin(PinInfo pinInfo, byte[] oldPinData, byte[] newPinData, int retryCount, out int attemptsRemaining, IntPtr hwndParent);
        CardAuthStatus UnblockPin(PinInfo unblockPinInfo, byte[] unblockPinData, PinInfo newPinInfo, byte[] newPinData, int retryCount, out int attemptsRemaining, IntPtr hwndParent);

        void RegisterCertificateIntoWindows(CertificateInfo certificateInfo);
        void UnregisterCertificateFromWindows(CertificateInfo certificateInfo);
        void DeleteCertificate(CertificateInfo certificateInfo, IntPtr hwndParent, string useContextMessage = null);
        void ImportCertificateFromWindows(CertificateInfo certificateInfo, IntPtr hwndParent, string useContextMessage = null);
        void ImportCertificate(KeyInfo keyInfo, byte[] data, IntPtr hwndParent, string useContextMessage = null);
        byte[] ExportCertificate(CertificateInfo certificateInfo);
        byte[] ExportCaCertificate(CaCertificateInfo caCertificateInfo);

        byte[] ExportPublicKey(KeyInfo keyInfo);
        void DeleteKey(KeyInfo keyInfo, IntPtr hwndParent, string useContextMessage = null);
        /// <summary>
        /// The two ImportPfx overloads differ only in how the PIN is supplied: a window for a
        /// prompt, or the PIN string; each returns a KeyInfo.
        /// </summary>
        KeyInfo ImportPfx(CardInfo cardInfo, byte[] data, SecureString password, string keyName, IntPtr hwndParent, string useContextMessage = null);
        KeyInfo ImportPfx(CardInfo cardInfo, byte[] data, SecureString password, string keyName, string pin);
        KeyInfo ImportKey(CardInfo cardInfo, CngKey key, bool onlySigning, string keyName, IntPtr hwndParent, string useContextMessage = null);
        KeyInfo ImportKey(CardInfo cardInfo, CngKey key, bool onlySigning, string keyName, string pin);
        void TestKey(KeyInfo keyInfo, IntPtr hwndParent, string useContextMessage = null);
        KeyInfo GenerateKey(CardInfo cardInfo, CngAlgorithm algorithm, uint keyLength, uint legacyKeySpec, string keyName, IntPtr hwndParent, string useContextMessage = null);
        KeyInfo GenerateKey(CardInfo cardInfo, CngAlgorithm algorithm, uint keyLength, uint legacyKeySpec, string keyName, string pin);
        /// <summary>
        /// Unlike GenerateKey, this returns a CngKey and hands a KeyInfo back through the out
        /// parameter keyInfo.
        /// </summary>
        CngKey GenerateKeyForArchiving(CardInfo cardInfo, CngAlgorithm algorithm, uint keyLength, bool onlySigning, string keyName, IntPtr hwndParent, out KeyInfo keyInfo, string useContextMessage = null);
        CngKey GenerateKeyForArchiving(CardInfo cardInfo, CngAlgorithm algorithm, uint keyLength, bool onlySigning, string keyName, string pin, out KeyInfo keyInfo);
        byte[] GetKeyOriginProof(KeyInfo keyInfo);
        AsnEncodedData GetKeyOriginProofEx(KeyInfo keyInfo);
        /// <summary>
        /// The result is nullable, so a caller must handle null as well as true and false.
        /// </summary>
        bool? GetForceKeyOriginProofMode();
        void SetForceKeyOriginProofMode(bool enable);
        byte[] SignHash(KeyInfo keyInfo, byte[] hashValue, object paddingInfo, IntPtr hwndParent, string useContextMessage = null);
        bool VerifySignature(KeyInfo keyInfo, byte[] signature, byte[] hashValue, object paddingInfo);
        CngKey GetCngKey(KeyInfo keyInfo);

        /// <summary>
        /// Callers pass the transaction this returns into every method below it; keepAlive defaults
        /// to false.
        /// </summary>
        MinidriverTransaction CreateMinidriverTransaction(bool keepAlive = false);
        byte[] GetChallenge(MinidriverTransaction transaction, PinInfo pinInfo);
        CardAuthStatus RemoteChangePin(MinidriverTransaction transaction, PinInfo pinInfo, byte[] oldPinData, byte[] newPinData, int retryCount, out int attemptsRemaining, IntPtr hwndParent);
        CardAuthStatus RemoteUnblockPin(MinidriverTransaction transaction, PinInfo unblockPinInfo, byte[] unblockPinData, PinInfo newPinInfo, byte[] newPinData, int retryCount, out int attemptsRemaining, IntPtr hwndParent);
        /// <summary>
        /// This overload takes a cryptogram and UnblockFlag in place of the unblock PIN data and
        /// retry count.
        /// </summary>
        CardAuthStatus RemoteUnblockPin(MinidriverTransaction transaction, PinInfo unblockPinInfo, byte[] cryptogram, PinInfo newPinInfo, byte[] newPinData, UnblockFlag flags, out int attemptsRemaining, IntPtr window);
        CardAuthStatus VerifyPin(MinidriverTransaction transaction, PinInfo pinInfo, byte[] pinData, out int attemptsRemaining, IntPtr hwndParent);
        void SetDefaultContainer(MinidriverTransaction transaction, KeyInfo keyInfo, bool state);
        CaCertificateInfo ImportCaCertificate(MinidriverTransaction transaction, CardInfo cardInfo, byte[] data);
        void DeleteCaCertificate(MinidriverTransaction transaction, CaCertificateInfo caCertificateInfo);
    }
}
