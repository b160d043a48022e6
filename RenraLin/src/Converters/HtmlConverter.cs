/*
 * Turns any bound value into its string form and HTML-encodes it for display; the reverse
 * direction is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using System.Web;

namespace RenraLin.Converters
{
    public class HtmlConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var stringValue = System.Convert.ToString(value);
            // Null or empty input yields null, not an empty string; otherwise "a<b" becomes
            // "a&lt;b".
            if (string.IsNullOrEmpty(stringValue))
            {
                return null;
            }

            return HttpUtility.HtmlEncode(stringValue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
