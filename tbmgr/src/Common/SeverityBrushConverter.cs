/*
 * Maps a NotificationRepository.SecurityLevel binding value to a brush: Poor to red, Medium to
 * yellow, and any other level or null to gray; converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using tbmgr.Model;

namespace tbmgr.Common
{
    public class SeverityBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // A non-null value that does not unbox to SecurityLevel throws
                // InvalidCastException.
                if ((NotificationRepository.SecurityLevel)value == NotificationRepository.SecurityLevel.Poor)
                {
                    return new SolidColorBrush(Colors.Red);
                }
                else if ((NotificationRepository.SecurityLevel)value == NotificationRepository.SecurityLevel.Medium)
                {
                    return new SolidColorBrush(Colors.Yellow);
                }
                else
                {
                    return new SolidColorBrush(Colors.Gray);
                }
            }
            return new SolidColorBrush(Colors.Gray);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Throwing here limits the converter to one-way bindings.
            throw new NotSupportedException();
        }
    }
}
