/*
 * Holds pack URIs for the application's images, grouped into title banners, common images, status
 * icons and tree node icons, nearly all inside the Welmeno.CardManager.UI assembly. Most images
 * come as three members: a const string path, a const string key, and a static readonly Uri built
 * from that path. Users of a const get its value inlined at compile time, so only reading a Uri
 * field runs a class's static initializer, and that initializer builds every Uri field of the
 * class at once. Paths are not checked against real files, so a missing image shows up only when
 * something loads it.
 */
using System;

namespace Welmeno.CardManager.Resources
{
    /// <summary>
    /// Each key here equals the name of its path constant; for example, CardImageKey is
    /// "CardImage". TreeImages gives different values to keys with the same member names, so the
    /// class name has to qualify them.
    /// </summary>
    public static class TitleImages
    {
        /// <summary>
        /// In this pack URI form, "application:,,," is the application authority, and
        /// "Welmeno.CardManager.UI;component" selects a resource compiled into that named assembly,
        /// followed by the path of the file inside it.
        /// </summary>
        public const string GeneralImage = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/TitleGeneral.png";
        public const string GeneralImageKey = "GeneralImage";

        public const string CardReaderImage = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/TitleCardReader.png";
        public const string CardReaderImageKey = "CardReaderImage";

        public const string IssueImage = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/TitleIssue.png";
        public const string IssueImageKey = "IssueImage";

        public const string CalculatorImage = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/TitleCalculator.png";
        public const string CalculatorImageKey = "CalculatorImage";

        /// <summary>
        /// Uses TitleIssue.png, the same file as IssueImage, so both titles show one picture, and
        /// replacing that file changes both.
        /// </summary>
        public const string DiagnosticsImage = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/TitleIssue.png";
        public const string DiagnosticsImageKey = "DiagnosticsImage";

        public const string CardImage = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/TitleCard.png";
        public const string CardImageKey = "CardImage";

        public const string AboutImage = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/TitleAbout.png";
        public const string AboutImageKey = "AboutImage";

        public const string KeyImage = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/TitleKey.png";
        public const string KeyImageKey = "KeyImage";

        public const string PinObjectImage = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/TitlePinObject.png";
        public const string PinObjectImageKey = "PinObjectImage";

        public const string CertificateImage = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/TitleCertificate.png";
        public const string CertificateImageKey = "CertificateImage";

        public const string AboutLogoImage = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/TitleAboutLogo.png";
        public const string AboutLogoImageKey = "AboutLogoImage";

        /// <summary>
        /// Also resolves to TitleIssue.png, so it shares its picture with IssueImage and
        /// DiagnosticsImage.
        /// </summary>
        public const string ReportImage = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/TitleIssue.png";
        public const string ReportImageKey = "ReportImage";

        public const string SettingsImage = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/TitleSettings.png";
        public const string SettingsImageKey = "SettingsImage";

        /// <summary>
        /// Resolves to TitlePinObject.png, the same file as PinObjectImage.
        /// </summary>
        public const string LockImage = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/TitlePinObject.png";
        public const string LockImageKey = "LockImage";

        /// <summary>
        /// These are built from the constants above when TitleImages is first initialized. A path
        /// that Uri cannot parse as absolute makes that first access throw
        /// TypeInitializationException, and the class then stays unusable for the rest of the
        /// process.
        /// </summary>
        public static readonly Uri GeneralImageUri = new(GeneralImage, UriKind.Absolute);
        public static readonly Uri CardReaderImageUri = new(CardReaderImage, UriKind.Absolute);
        public static readonly Uri IssueImageUri = new(IssueImage, UriKind.Absolute);
        public static readonly Uri CalculatorImageUri = new(CalculatorImage, UriKind.Absolute);
        public static readonly Uri DiagnosticsImageUri = new(DiagnosticsImage, UriKind.Absolute);
        public static readonly Uri CardImageUri = new(CardImage, UriKind.Absolute);
        public static readonly Uri AboutImageUri = new(AboutImage, UriKind.Absolute);
        public static readonly Uri KeyImageUri = new(KeyImage, UriKind.Absolute);
        public static readonly Uri PinObjectImageUri = new(PinObjectImage, UriKind.Absolute);
        public static readonly Uri CertificateImageUri = new(CertificateImage, UriKind.Absolute);
        public static readonly Uri AboutLogoImageUri = new(AboutLogoImage, UriKind.Absolute);
        public static readonly Uri ReportImageUri = new(ReportImage, UriKind.Absolute);
        public static readonly Uri SettingsImageUri = new(SettingsImage, UriKind.Absolute);
        public static readonly Uri LockImageUri = new(LockImage, UriKind.Absolute);
    }

    /// <summary>
    /// Only the light bulb and file images get a key and a Uri here. The hourglass and both logo
    /// entries exist only as path strings, so callers that need a Uri must build it themselves.
    /// </summary>
    public static class CommonImages
    {
        public const string HourglassImage = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Hourglass.png";
        public const string LogoImage = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/LogoEop.png";
        /// <summary>
        /// This path names the Welmeno.CardManager.UI.ProId assembly rather than
        /// Welmeno.CardManager.UI. The image only resolves when that assembly is loaded with the
        /// application.
        /// </summary>
        public const string LogoSmallImage = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/LogoSmall.png";
        public const string LightBulbImage = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Bulb.png";
        public const string LightBulbImageKey = "LightBulbImage";
        /// <summary>
        /// Unlike the other common images, this one lives in the Images/Icons subfolder, next to
        /// the status and tree icons.
        /// </summary>
        public const string FileImage = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/File.png";
        public const string FileImageKey = "FileImage";
        public static readonly Uri LightBulbImageUri = new(LightBulbImage, UriKind.Absolute);
        public static readonly Uri FileImageUri = new(FileImage, UriKind.Absolute);
    }

    /// <summary>
    /// Holds the icons for success, warning and error states. The constants marked obsolete carry
    /// exactly the same strings as SuccessImage, WarningImage and ErrorImage, so moving a caller to
    /// the newer names does not change which file it loads.
    /// </summary>
    public class StatusImages
    {
        [System.Obsolete]
        public const string Success = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/Success.png";
        public const string SuccessImage = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/Success.png";
        public const string SuccessImageKey = "SuccessImage";
        [System.Obsolete]
        public const string Warning = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/Warning.png";
        public const string WarningImage = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/Warning.png";
        public const string WarningImageKey = "WarningImage";
        [System.Obsolete]
        public const string Error = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/Error.png";
        public const string ErrorImage = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/Error.png";
        public const string ErrorImageKey = "ErrorImage";
        /// <summary>
        /// Uri fields exist only for the newer names, and building them runs in the StatusImages
        /// static initializer, which also covers the obsolete constants' class.
        /// </summary>
        public static readonly Uri SuccessImageUri = new(SuccessImage, UriKind.Absolute);
        public static readonly Uri WarningImageUri = new(WarningImage, UriKind.Absolute);
        public static readonly Uri ErrorImageUri = new(ErrorImage, UriKind.Absolute);
    }

    /// <summary>
    /// Icons for tree nodes, with paths and keys in the first set of regions and the matching Uri
    /// fields in a second, parallel set under the same region names. Adding an icon therefore takes
    /// entries in both halves. Keys here drop the "Image" suffix that TitleImages keys carry.
    /// </summary>
    public static class TreeImages
    {
        #region Overlays
        public const string DefaultKeyOverlay = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/DefaultKeyOverlay.png";
        public const string DefaultKeyOverlayImageKey = "DefaultKeyOverlay";
        #endregion

        #region Card Reader
        public const string CardReader = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/CardReader.png";
        public const string CardReaderImageKey = "CardReader";
        public const string CardReaderEmpty = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/CardReaderEmpty.png";
        public const string CardReaderEmptyImageKey = "CardReaderEmpty";
        public const string CardReaderError = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/CardReaderError.png";
        public const string CardReaderErrorImageKey = "CardReaderError";
        #endregion

        #region Card
        public const string Card = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/Card.png";
        /// <summary>
        /// Holds "Card", while TitleImages.CardImageKey holds "CardImage", so a lookup with the
        /// wrong class's key finds a different entry or none.
        /// </summary>
        public const string CardImageKey = "Card";
        public const string CardError = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/CardError.png";
        public const string CardErrorImageKey = "CardError";
        #endregion

        #region PIN Object
        public const string PinObject = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/PinObject.png";
        /// <summary>
        /// Holds "PinObject", while TitleImages.PinObjectImageKey holds "PinObjectImage".
        /// </summary>
        public const string PinObjectImageKey = "PinObject";
        public const string PinObjectNotInitialized = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/PinObjectNotInitialized.png";
        public const string PinObjectNotInitializedImageKey = "PinObjectNotInitialized";
        public const string PinObjectBlocked = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/PinObjectBlocked.png";
        public const string PinObjectBlockedImageKey = "PinObjectBlocked";
        #endregion

        #region Key Container
        public const string KeyContainer = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/KeyContainer.png";
        public const string KeyContainerImageKey = "KeyContainer";
        public const string KeyContainerCertificate = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/KeyContainerCertificate.png";
        public const string KeyContainerCertificateImageKey = "KeyContainerCertificate";
        public const string KeyContainerEmpty = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/KeyContainerEmpty.png";
        public const string KeyContainerEmptyImageKey = "KeyContainerEmpty";
        public const string KeyContainerWindows = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/KeyContainerWindows.png";
        public const string KeyContainerWindowsImageKey = "KeyContainerWindows";
        #endregion

        #region Certificates
        public const string Certificate = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/Certificate.png";
        /// <summary>
        /// Holds "Certificate", while TitleImages.CertificateImageKey holds "CertificateImage"; the
        /// same split applies to CardReaderImageKey in both classes.
        /// </summary>
        public const string CertificateImageKey = "Certificate";
        public const string CertificateError = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/CertificateError.png";
        public const string CertificateErrorImageKey = "CertificateError";
        public const string CertificateRoot = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/CertificateRoot.png";
        public const string CertificateRootImageKey = "CertificateRoot";
        public const string CertificateRootError = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/CertificateRootError.png";
        public const string CertificateRootErrorImageKey = "CertificateRootError";
        public const string CertificateUnknown = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/CertificateUnknown.png";
        public const string CertificateUnknownImageKey = "CertificateUnknown";
        #endregion

        #region Overlays
        /// <summary>
        /// Built from DefaultKeyOverlay in the first Overlays region; each Uri is built from the
        /// path constant with the matching name minus the ImageUri suffix.
        /// </summary>
        public static readonly Uri DefaultKeyOverlayImageUri = new(DefaultKeyOverlay, UriKind.Absolute);
        #endregion

        #region Card Reader
        /// <summary>
        /// The Uri field names add "Image" where the path constants lack it, so CardReaderImageUri
        /// here comes from CardReader.
        /// </summary>
        public static readonly Uri CardReaderImageUri = new(CardReader, UriKind.Absolute);
        public static readonly Uri CardReaderEmptyImageUri = new(CardReaderEmpty, UriKind.Absolute);
        public static readonly Uri CardReaderErrorImageUri = new(CardReaderError, UriKind.Absolute);
        #endregion

        #region Card
        /// <summary>
        /// TitleImages also has a CardImageUri, but that one points to TitleCard.png, while this
        /// one points to Icons/Card.png, so the two names resolve to different files.
        /// </summary>
        public static readonly Uri CardImageUri = new(Card, UriKind.Absolute);
        public static readonly Uri CardErrorImageUri = new(CardError, UriKind.Absolute);
        #endregion

        #region PIN Object
        public static readonly Uri PinObjectImageUri = new(PinObject, UriKind.Absolute);
        public static readonly Uri PinObjectNotInitializedImageUri = new(PinObjectNotInitialized, UriKind.Absolute);
        public static readonly Uri PinObjectBlockedImageUri = new(PinObjectBlocked, UriKind.Absolute);
        #endregion

        #region Key Container
        /// <summary>
        /// The four key container states each map to their own file, so callers pick one of these
        /// Uris per node instead of combining images.
        /// </summary>
        public static readonly Uri KeyContainerImageUri = new(KeyContainer, UriKind.Absolute);
        public static readonly Uri KeyContainerCertificateImageUri = new(KeyContainerCertificate, UriKind.Absolute);
        public static readonly Uri KeyContainerEmptyImageUri = new(KeyContainerEmpty, UriKind.Absolute);
        public static readonly Uri KeyContainerWindowsImageUri = new(KeyContainerWindows, UriKind.Absolute);
        #endregion

        #region Certificates
        /// <summary>
        /// Shares its name with TitleImages.CertificateImageUri, which points to
        /// TitleCertificate.png instead of Icons/Certificate.png.
        /// </summary>
        public static readonly Uri CertificateImageUri = new(Certificate, UriKind.Absolute);
        public static readonly Uri CertificateErrorImageUri = new(CertificateError, UriKind.Absolute);
        public static readonly Uri CertificateRootImageUri = new(CertificateRoot, UriKind.Absolute);
        public static readonly Uri CertificateRootErrorImageUri = new(CertificateRootError, UriKind.Absolute);
        /// <summary>
        /// This is the last field built by the TreeImages static initializer; a bad path anywhere
        /// in this class makes the first read of any of these Uris fail.
        /// </summary>
        public static readonly Uri CertificateUnknownImageUri = new(CertificateUnknown, UriKind.Absolute);
        #endregion
    }
}
