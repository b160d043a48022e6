/*
 * Converter that reports whether the bound value is null or empty as text, optionally inverted by
 * the binding parameter.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RenraLin.Converters
{
    public class IsNullOrEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // XOR with the parameter: value "" gives true with no parameter and false with
            // parameter "True".
            return string.IsNullOrEmpty(System.Convert.ToString(value)) ^ System.Convert.ToBoolean(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
