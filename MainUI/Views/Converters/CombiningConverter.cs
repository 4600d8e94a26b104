/*
 * One-way converter that chains two converters, passing the first one's output to the second.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MainUI.Views.Converters
{
    public class CombiningConverter : IValueConverter
    {
        public IValueConverter Converter1
        {
            get;
            set;
        }

        public IValueConverter Converter2
        {
            get;
            set;
        }

        /// <summary>
        /// Both Converter1 and Converter2 must be set before binding, and both receive the same
        /// target type, parameter and culture. For example, two BoolInverterConverters turn true
        /// into false and then back into true.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var v1 = Converter1.Convert(value, targetType, parameter, culture);
            return Converter2.Convert(v1, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
