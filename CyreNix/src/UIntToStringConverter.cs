/*
 * Shows a uint as text in a WPF binding and parses edited text back; text that doesn't parse as a
 * uint becomes 0.
 */
using System;
using System.Windows.Data;

namespace CyreNix
{
    public class UIntToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            return value.ToString();
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            uint ret;
            uint.TryParse((string)value, out ret);
            return ret;
        }
    }
}
