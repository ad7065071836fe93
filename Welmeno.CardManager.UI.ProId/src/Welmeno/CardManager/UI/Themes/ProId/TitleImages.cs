/*
 * Lists pack URIs of title images, internal to this assembly, each as a const string usable where
 * constants are required, such as attribute arguments, and a static readonly Uri built from it.
 * Constants are inlined at their use sites, so reading one never runs the type initializer; only
 * the first read of a Uri field does. A malformed string would make the Uri constructor throw
 * there, surfacing as a TypeInitializationException. The Uri constructor does not check that the
 * file exists, so a wrong path fails only when the image is loaded.
 */
using System;

namespace Welmeno.CardManager.UI.Themes.ProId
{
    internal static class TitleImages
    {
        public const string GeneralImage = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/TitleGeneral.png";
        public static readonly Uri GeneralImageUri = new Uri(GeneralImage);

        public const string CardReaderImage = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/TitleCardReader.png";
        public static readonly Uri CardReaderImageUri = new Uri(CardReaderImage);

        public const string IssueImage = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/TitleIssue.png";
        public static readonly Uri IssueImageUri = new Uri(IssueImage);

        public const string CalculatorImage = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/TitleCalculator.png";
        public static readonly Uri CalculatorImageUri = new Uri(CalculatorImage);

        /// <summary>
        /// Points at the same TitleIssue.png as IssueImage, so both titles show one picture.
        /// </summary>
        public const string DiagnosticsImage = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/TitleIssue.png";
        public static readonly Uri DiagnosticsImageUri = new Uri(DiagnosticsImage);

        public const string CardImage = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/TitleCard.png";
        public static readonly Uri CardImageUri = new Uri(CardImage);

        public const string AboutImage = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/TitleAbout.png";
        public static readonly Uri AboutImageUri = new Uri(AboutImage);

        public const string KeyImage = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/TitleKey.png";
        public static readonly Uri KeyImageUri = new Uri(KeyImage);

        public const string PinObjectImage = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/TitlePinObject.png";
        public static readonly Uri PinObjectImageUri = new Uri(PinObjectImage);

        public const string CertificateImage = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/TitleCertificate.png";
        public static readonly Uri CertificateImageUri = new Uri(CertificateImage);

        public const string AboutWomanImage = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/TitleAboutWoman.png";
        /// <summary>
        /// The Uri field drops the word Image from its name: AboutWomanUri, not AboutWomanImageUri.
        /// </summary>
        public static readonly Uri AboutWomanUri = new Uri(AboutWomanImage);

        /// <summary>
        /// Also resolves to TitleIssue.png, the file behind IssueImage and DiagnosticsImage.
        /// </summary>
        public const string ReportImage = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/TitleIssue.png";
        public static readonly Uri ReportImageUri = new Uri(ReportImage);

        public const string SettingsImage = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/TitleSettings.png";
        public static readonly Uri SettingsImageUri = new Uri(IssueImage);

        /// <summary>
        /// Resolves to TitlePinObject.png, the file behind PinObjectImage.
        /// </summary>
        public const string LockImage = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/TitlePinObject.png";
        public static readonly Uri LockImageUri = new Uri(LockImage);

        public const string AboutLogoImage = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/TitleAboutLogo.png";
        public static readonly Uri AboutLogoImageUri = new Uri(AboutLogoImage);
    }
}
