/*
 * Maps a ReaderInfoStatusType to an image reference string: Info and Warning return pack URIs of
 * icons in this assembly, and Error returns the name ErrorImage.
 */
using System;
using System.Windows.Data;
using Welmeno.CardManager.Resources;
using Welmeno.CardManager.ViewModels;

namespace Welmeno.CardManager.Converters
{
    public class ReaderInfoStatusTypeToImageConverter : IValueConverter
    {
        /// <summary>
        /// Unlike the certificate status converter there is no design-mode shortcut, so a null
        /// value throws here as well.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                throw new InvalidOperationException("value is null");
            }

            // A value of another type fails this cast; enum values outside the three cases fall
            // through to the exception below.
            var status = (ReaderInfoStatusType)value;
            switch (status)
            {
                case ReaderInfoStatusType.Info:
                    return "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/Success.png";

                case ReaderInfoStatusType.Warning:
                    return "pack://application:,,,/Welmeno.CardManager.UI;component/Images/Icons/Warning.png";

                case ReaderInfoStatusType.Error:
                    return "ErrorImage";

            }

            throw new ArgumentOutOfRangeException($"Unsupported {nameof(ReaderInfoStatusType)}: {status}");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Passes the string back unchanged.
            return value;
        }
    }
}
