using System;
using System.Globalization;
using System.Windows.Data;

namespace MainUI.Views.Converters
{
    /// <summary>
    /// Checks a radio button when the bound enum value is the one the button stands for (the converter parameter), and sets that value when it is checked.
    /// </summary>
    public class EnumBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unchecking returns DoNothing, so only the button that becomes checked writes the
            // source.
            return value is true ? parameter : Binding.DoNothing;
        }
    }
}
