/*
 * Passes Collapsed and Visible to the BooleanConverter base, the reverse of the order
 * BooleanToVisibilityConverter uses.
 */
using System.Windows;

namespace Welmeno.CardManager.Converters
{
    public sealed class BooleanToVisibilityInverseConverter : BooleanConverter<Visibility>
    {
        public BooleanToVisibilityInverseConverter()
            : base(Visibility.Collapsed, Visibility.Visible)
        {
        }
    }
}
