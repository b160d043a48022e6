/*
 * Value converter that negates a bool in both directions, so a two-way binding stays consistent.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RenraLin.Converters
{
    public class BooleanNegationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing requires a bool; a null or a value of another type throws.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
