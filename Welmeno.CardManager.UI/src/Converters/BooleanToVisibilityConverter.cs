/*
 * Supplies Visibility.Visible and Visibility.Collapsed, in that order, as the two values of the
 * BooleanConverter base.
 */
using System.Windows;

namespace Welmeno.CardManager.Converters
{
    public sealed class BooleanToVisibilityConverter : BooleanConverter<Visibility>
    {
        public BooleanToVisibilityConverter()
            : base(Visibility.Visible, Visibility.Collapsed)
        {
        }
    }
}
