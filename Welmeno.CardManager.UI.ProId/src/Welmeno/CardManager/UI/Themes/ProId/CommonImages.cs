/*
 * Holds pack URIs for shared images in the Welmeno.CardManager.UI.ProId assembly, each as a string
 * constant plus a matching Uri.
 */
using System;
using System.Windows;

namespace Welmeno.CardManager.UI.Themes.ProId
{
    public static class CommonImages
    {
        public const string LightBulbImage = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/Bulb.png";
        public static readonly Uri LightBulbImageUri = new Uri(LightBulbImage);

        public const string FileImage = "pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Images/Icons/File.png";
        /// <summary>
        /// Holds the text "FileImage", the constant's name, not its path.
        /// </summary>
        public const string FileImageKey = nameof(FileImage);
        public static readonly Uri FileImageUri = new Uri(FileImage);
    }
}
