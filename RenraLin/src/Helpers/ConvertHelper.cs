/*
 * Formats and parses coordinates with the invariant culture, so the decimal separator is a point
 * whatever the device language.
 */
using System.Globalization;

namespace RenraLin.Helpers
{
    public static class ConvertHelper
    {
        public static string ToCoordinatesString(double latitude, double longitude)
        {
            // Example: 47.5 and 8.25 give "47.5,8.25", so the comma stays unambiguous as the
            // separator.
            return latitude.ToString(CultureInfo.InvariantCulture) + "," + longitude.ToString(CultureInfo.InvariantCulture);
        }

        public static bool ToCoordinateValue(this string coordString, out double coordValue)
        {
            coordValue = 0;

            if (string.IsNullOrWhiteSpace(coordString))
            {
                return false;
            }

            // Float style allows a sign, a decimal point and an exponent but no thousands
            // separator: "8.25" parses, while "8,25" fails and leaves 0.
            return double.TryParse(coordString, NumberStyles.Float, CultureInfo.InvariantCulture, out coordValue);
        }
    }
}
