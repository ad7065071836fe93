using System;

namespace Welmeno.CardManager.Themes
{
    /// <summary>
    /// Registry of available skins
    /// </summary>
    public static class SkinRegistry
    {
        /// <summary>
        /// The eOrder and Plug Skin
        /// </summary>
        public static readonly Uri EopSkin = new(@"pack://application:,,,/Welmeno.CardManager.UI;component/Resources/AppResources.xaml");
        /// <summary>
        /// The Prov Skin
        /// </summary>
        public static readonly Uri ProIdSkin = new(@"pack://application:,,,/Welmeno.CardManager.UI.ProId;component/Themes/AppResources.xaml");
    }
}
