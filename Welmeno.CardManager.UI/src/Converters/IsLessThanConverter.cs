/*
 * Binding converter that reports whether a bound value is less than the converter parameter, with
 * both read as integers. Input that cannot be converted is logged and treated as false, and the
 * converter works one way only.
 */
using System;
using System.Windows.Data;
using Castle.Core.Logging;
using Welmeno.CardManager.Infrastructure;
using Welmeno.CardManager.Resources;

namespace Welmeno.CardManager.Converters
{
    public class IsLessThanConverter : IValueConverter
    {
        private ILogger Logger;

        /// <summary>
        /// In design mode no service locator is used and a no-op logger is set; otherwise the
        /// logger comes from ServiceLocator.
        /// </summary>
        public IsLessThanConverter()
        {
            if (DesignHelper.IsInDesignMode())
            {
                this.Logger = NullLogger.Instance;
                return;
            }

            this.Logger = ServiceLocator.Instance?.Resolve<ILogger>();
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A missing value or parameter answers false rather than throwing.
            if (value == null || parameter == null)
            {
                return false;
            }

            int convertedValue;
            int convertedParameter;
            try
            {
                // Strings are parsed with the binding culture: value "3" with parameter "5" gives
                // true, and a fractional double is rounded, so 4.5 becomes 4.
                convertedValue = System.Convert.ToInt32(value, culture);
                convertedParameter = System.Convert.ToInt32(parameter, culture);
            }
            catch (Exception ex)
            {
                Logger.Error($"Can not convert value: '{value}' or parameter: {parameter} to integer", ex);
                return false;
            }

            return convertedValue < convertedParameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
