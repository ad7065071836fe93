/*
 * Passes false and true, in that order, to the BooleanConverter base for bool targets.
 */
using System.Windows;

namespace Welmeno.CardManager.Converters
{
    public sealed class InverseBooleanConverter : BooleanConverter<bool>
    {
        public InverseBooleanConverter()
            : base(false, true)
        {
        }
    }
}
