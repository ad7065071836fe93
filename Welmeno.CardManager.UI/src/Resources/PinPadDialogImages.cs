namespace Welmeno.CardManager.Resources
{
    /// <summary>
    /// Pack URIs for images in the Welmeno.CardManager.UI assembly; each path must match an image
    /// built into that assembly as a resource, or the image will not load.
    /// </summary>
    public static class PinPadDialogImages
    {
        public const string Arrow = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/Arrow.png";
        public const string PinPad = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/PinPad.png";
        public const string PinPadDialogOk = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/PinPadDialogOk.png";
        public const string PinPadDialogError = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/PinPadDialogError.png";
        public const string LogoEop = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/LogoEop.png";
    }
}
