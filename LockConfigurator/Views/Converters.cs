using System;
using System.Globalization;
using System.Windows.Data;
using LockConfigurator.Models;

namespace LockConfigurator.Views
{
    /// <summary>
    /// Shows a card UID as hex text, e.g. "04A1B2C3"; null stays null.
    /// </summary>
    public class ByteArrayToHexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Util.Converters.ByteArrayToString(value as byte[]);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Shows seconds since 1970-01-01 UTC as local date and time.
    /// </summary>
    public class UnixSecondsToLocalTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is long secs ? new TimeContext(secs).ToString() : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
