/*
 * Lets a WPF binding treat a value as selected when it equals the parameter, and writes the
 * parameter back only when the target becomes true.
 */
using System;
using System.Windows.Data;

namespace CyreNix
{
    public class ComparisonConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value?.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Equals(value, true) ? parameter : Binding.DoNothing;
        }
    }
}
