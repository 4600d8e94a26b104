/*
 * Two-way WPF converter that negates a bool in both directions, so a binding that round-trips
 * returns the original value.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MainUI.Views.Converters
{
    public class BoolInverterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                var b = (bool)value;
                return !b;
            }

            // A null or non-bool input gives false, not true.
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                var b = (bool)value;
                return !b;
            }

            return false;
        }
    }
}
