/*
 * Converter that shows the bound value as text, falling back to the binding parameter when the
 * value is null or empty.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RenraLin.Converters
{
    public class NullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var stringValue = System.Convert.ToString(value);
            // Example: a null value with parameter "-" yields "-"; the value 5 yields "5".
            return !string.IsNullOrEmpty(stringValue) ? stringValue : System.Convert.ToString(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
