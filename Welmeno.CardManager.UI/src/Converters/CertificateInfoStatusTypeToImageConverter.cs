/*
 * Maps a CertificateInfoStatusType to an image name string for bindings: Success gives
 * SuccessImage, while Info and Error both give ErrorImage.
 */
using System;
using System.Windows.Data;
using Welmeno.CardManager.Resources;
using Welmeno.CardManager.ViewModels;

namespace Welmeno.CardManager.Converters
{
    [ValueConversion(typeof (string), typeof (Uri))]
    public class CertificateInfoStatusTypeToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // At design time the value is not examined and the success name is returned, so the
            // designer renders without data.
            if (DesignHelper.IsInDesignMode()) return "SuccessImage";

            // A null value, and through the cast below a value of any other type, throws instead
            // of producing a fallback.
            if (value == null)
            {
                throw new InvalidOperationException("value is null");
            }

            var status = (CertificateInfoStatusType)value;
            switch (status)
            {
                case CertificateInfoStatusType.Success:
                    return "SuccessImage";

                case CertificateInfoStatusType.Info:
                case CertificateInfoStatusType.Error:
                    return "ErrorImage";
            }

            // Reached only for enum values outside the three handled cases.
            throw new ArgumentOutOfRangeException($"Unsupported {nameof(CertificateInfoStatusType)}: {status}");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns the image name unchanged; nothing turns it back into a status.
            return value;
        }
    }
}
