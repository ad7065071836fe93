using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Welmeno.CardManager.Themes
{
    /// <summary>
    /// This class enables dynamic skin switching. It supports both runtime and design-time.
    /// </summary>
    public static class SkinManager
    {
        /// <summary>
        /// Current active skin
        /// </summary>
        public static Uri CurrentSkin = null;

        #region Skin URI changed callback

        /// <summary>
        /// Gets the design skin.
        /// </summary>
        /// <param name="obj">The object.</param>
        public static Uri GetDesignSkin(DependencyObject obj)
        {
            return (Uri)obj.GetValue(DesignSkinProperty);
        }

        /// <summary>
        /// Sets the design skin.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="value">The value.</param>
        public static void SetDesignSkin(DependencyObject obj, Uri value)
        {
            obj.SetValue(DesignSkinProperty, value);
        }

        /// <summary>
        /// The design skin property
        /// </summary>
        public static readonly DependencyProperty DesignSkinProperty =
            DependencyProperty.RegisterAttached("DesignSkin", typeof(Uri), typeof(SkinManager),
                new UIPropertyMetadata(OnDesignSkinUriChanged));

        /// <summary>
        /// Called when design skin URI is changed.
        /// </summary>
        private static void OnDesignSkinUriChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // This callback is only applicable to a Window element, or a UserControl element.
            if (!(d is Window) && !(d is UserControl)) return;

            // Only the designer gets the skin merged here; at runtime this callback does nothing.
            if (!IsInDesignMode()) return;

            // Determine whether the source skin has already been added.
            var window = (ContentControl)d;
            // Both Window and UserControl derive from ContentControl, so this cast cannot fail
            // after the type check above.
            var newUri = (Uri)e.NewValue;
            var existSkinDict = window.Resources.MergedDictionaries.FirstOrDefault(i => i.Source == newUri);

            // A dictionary with the same Source is already merged, so setting the property again
            // adds no duplicate.
            if (existSkinDict != null) return;

            window.Resources.MergedDictionaries.Add(new Resources.SharedResourceDictionary { Source = newUri });
        }

        /// <summary>
        /// Determines whether this instance is in design mode.
        /// </summary>
        /// <returns>
        /// <c>true</c> if this instance is in design mode; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsInDesignMode()
        {
            // The designer overrides the default metadata of IsInDesignModeProperty; at runtime
            // the default stays false.
            var typeDescriptor = DependencyPropertyDescriptor.FromProperty(DesignerProperties.IsInDesignModeProperty,
                typeof(DependencyObject));

            return (bool)typeDescriptor.Metadata.DefaultValue;
        }

        #endregion
    }
}
