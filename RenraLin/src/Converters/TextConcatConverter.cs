/*
 * Converter that wraps the bound value's text in Prefix and Suffix, substituting Default for an
 * empty value, or returning an empty string when NotVisibleIfEmpty is set.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RenraLin.Converters
{
    public class TextConcatConverter : IValueConverter
    {
        public string Prefix { get; set; }

        public string Suffix { get; set; }

        public string Default { get; set; }

        public bool NotVisibleIfEmpty { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var stringValue = System.Convert.ToString(value);

            // This check wins over Default, so not even Prefix or Suffix is shown.
            if (NotVisibleIfEmpty && string.IsNullOrEmpty(stringValue))
            {
                return string.Empty;
            }

            var textValue = string.IsNullOrEmpty(stringValue) ? Default : stringValue;

            // With Prefix "(" and Suffix ")", "5" gives "(5)" and an empty value with Default
            // "n/a" gives "(n/a)"; a null Default gives "()".
            return Prefix + textValue + Suffix;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
