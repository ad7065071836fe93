/*
 * Gives pack URIs for success, warning and error icons, each as a const string and a Uri built
 * once; unlike the other image holders here this class is not static, though every member is
 * static or constant.
 */
using System;

namespace Welmeno.CardManager.UI.Themes.ProId
{
    public class StatusImages
    {
        public const string SuccessImage = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/Icons/Success.png";
        public static readonly Uri SuccessImageUri = new Uri(SuccessImage);

        public const string WarningImage = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/Icons/Warning.png";
        public static readonly Uri WarningImageUri = new Uri(WarningImage);

        public const string ErrorImage = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/Icons/Error.png";
        public static readonly Uri ErrorImageUri = new Uri(ErrorImage);
    }
}
