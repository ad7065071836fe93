/*
 * Supplies Visible and Hidden, in that order, to the BooleanConverter base; unlike Collapsed,
 * Hidden still reserves layout space.
 */
using System.Windows;

namespace Welmeno.CardManager.Converters
{
    public sealed class BooleanToVisibilityHiddenConverter : BooleanConverter<Visibility>
    {
        public BooleanToVisibilityHiddenConverter()
            : base(Visibility.Visible, Visibility.Hidden)
        {
        }
    }
}
