/*
 * Lists pack URIs of the tree icons in the Images/Icons folder of the Welmeno.CardManager.UI.ProId
 * assembly, internal to this assembly. Each entry pairs a const string with a static readonly Uri
 * whose name adds ImageUri to the constant's name, so CardReaderEmpty pairs with
 * CardReaderEmptyImageUri. Entries come in groups: card reader, card, PIN object, key container
 * and certificate, each with variants such as Empty, Error, Blocked or NotInitialized. In the pack
 * syntax, application:,,, names the running application, the next segment is the assembly short
 * name, and ;component is followed by the file path inside that assembly's resources.
 */
using System;

namespace Welmeno.CardManager.UI.Themes.ProId
{
    internal static class TreeImages
    {
        /// <summary>
        /// The only entry outside the five groups, with no variants of its own.
        /// </summary>
        public const string DefaultKeyOverlay = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/Icons/DefaultKeyOverlay.png";
        public static readonly Uri DefaultKeyOverlayImageUri = new Uri(DefaultKeyOverlay);

        /// <summary>
        /// Reader icons come as three separate files: plain, Empty and Error.
        /// </summary>
        public const string CardReader = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/Icons/CardReader.png";
        public static readonly Uri CardReaderImageUri = new Uri(CardReader);

        public const string CardReaderEmpty = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/Icons/CardReaderEmpty.png";
        public static readonly Uri CardReaderEmptyImageUri = new Uri(CardReaderEmpty);

        public const string CardReaderError = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/Icons/CardReaderError.png";
        public static readonly Uri CardReaderErrorImageUri = new Uri(CardReaderError);

        /// <summary>
        /// Card icons have two files: plain and Error.
        /// </summary>
        public const string Card = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/Icons/Card.png";
        public static readonly Uri CardImageUri = new Uri(Card);

        public const string CardError = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/Icons/CardError.png";
        public static readonly Uri CardErrorImageUri = new Uri(CardError);

        /// <summary>
        /// PIN object icons come in three files: plain, NotInitialized and Blocked.
        /// </summary>
        public const string PinObject = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/Icons/PinObject.png";
        public static readonly Uri PinObjectImageUri = new Uri(PinObject);

        public const string PinObjectNotInitialized = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/Icons/PinObjectNotInitialized.png";
        public static readonly Uri PinObjectNotInitializedImageUri = new Uri(PinObjectNotInitialized);

        public const string PinObjectBlocked = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/Icons/PinObjectBlocked.png";
        public static readonly Uri PinObjectBlockedImageUri = new Uri(PinObjectBlocked);

        /// <summary>
        /// Key container icons come in four files: plain, Certificate, Empty and Windows.
        /// </summary>
        public const string KeyContainer = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/Icons/KeyContainer.png";
        public static readonly Uri KeyContainerImageUri = new Uri(KeyContainer);

        public const string KeyContainerCertificate = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/Icons/KeyContainerCertificate.png";
        public static readonly Uri KeyContainerCertificateImageUri = new Uri(KeyContainerCertificate);

        public const string KeyContainerEmpty = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/Icons/KeyContainerEmpty.png";
        public static readonly Uri KeyContainerEmptyImageUri = new Uri(KeyContainerEmpty);

        public const string KeyContainerWindows = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/Icons/KeyContainerWindows.png";
        public static readonly Uri KeyContainerWindowsImageUri = new Uri(KeyContainerWindows);

        /// <summary>
        /// Certificate icons come in five files: plain, Error, Root, RootError and Unknown.
        /// </summary>
        public const string Certificate = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/Icons/Certificate.png";
        public static readonly Uri CertificateImageUri = new Uri(Certificate);

        public const string CertificateError = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/Icons/CertificateError.png";
        public static readonly Uri CertificateErrorImageUri = new Uri(CertificateError);

        public const string CertificateRoot = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/Icons/CertificateRoot.png";
        public static readonly Uri CertificateRootImageUri = new Uri(CertificateRoot);

        public const string CertificateRootError = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/Icons/CertificateRootError.png";
        public static readonly Uri CertificateRootErrorImageUri = new Uri(CertificateRootError);

        /// <summary>
        /// Like every Uri field here, this one is built on the first read of any Uri field in the
        /// class; a bad string would throw there rather than on later reads.
        /// </summary>
        public const string CertificateUnknown = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/Icons/CertificateUnknown.png";
        public static readonly Uri CertificateUnknownImageUri = new Uri(CertificateUnknown);
    }
}
