/*
 * Picks the text or object for the current UI culture from maps keyed by culture name. Each lookup
 * tries the full name, such as "de-CH", then the two-letter language, "de", then falls back to the
 * first stored entry. A string may hold plain text or a JSON object of such entries, and plain
 * text passes through unchanged.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Essentials;

namespace RenraLin.Helpers
{
    public static class LocalizationHelper
    {
        public static string GetLocalizedText(this string json)
        {
            return json.GetLocalizedText(out _, out _);
        }

        /// <summary>
        /// isLocalizedText tells whether json looked like a JSON object or array; hasLocalizedText
        /// tells whether a culture key matched. Null json returns null with both false.
        /// </summary>
        public static string GetLocalizedText(this string json, out bool isLocalizedText, out bool hasLocalizedText)
        {
            if (json.IsValidJson())
            {
                isLocalizedText = true;

                // An array such as "[1]" fails to deserialize here and yields null, so the result
                // is null while isLocalizedText is true.
                var localizedText = json.FromJson<Dictionary<string, string>>();
                string text = null;

                if (localizedText?.TryGetValue(GetCurrentLocalization(), out text) == true ||
                    localizedText?.TryGetValue(GetCurrentLanguageCode(), out text) == true)
                {
                    hasLocalizedText = true;
                    return text;
                }

                hasLocalizedText = false;

                // With no match, returns whichever value the dictionary enumerates first, or null
                // when it is empty.
                return localizedText?.Values?.FirstOrDefault();
            }
            else
            {
                isLocalizedText = false;
                hasLocalizedText = false;
                return json;
            }
        }

        public static string GetLocalizedText(this Dictionary<string, string> texts)
        {
            if (texts == null)
            {
                return null;
            }

            string text = null;

            if (texts?.TryGetValue(GetCurrentLocalization(), out text) == true ||
                texts?.TryGetValue(GetCurrentLanguageCode(), out text) == true)
            {
                return text;
            }

            return texts?.Values?.FirstOrDefault();
        }

        /// <summary>
        /// A null or empty map gives default(T), so First() below cannot throw.
        /// </summary>
        public static T GetLocalizedObject<T>(this Dictionary<string, T> localizedObjects)
        {
            if (localizedObjects?.Any() != true)
            {
                return default(T);
            }

            var localizedValue = default(T);
            if (localizedObjects.TryGetValue(LocalizationHelper.GetCurrentLocalization(), out localizedValue) ||
                localizedObjects.TryGetValue(LocalizationHelper.GetCurrentLanguageCode(), out localizedValue))
            {
                return localizedValue;
            }

            return localizedObjects.Values.First();
        }

        public static string GetCurrentLocalization()
        {
            return CultureInfo.CurrentUICulture.Name;
        }

        public static string GetCurrentCountryCode()
        {
            // Takes the part after the last dash: "en-US" gives "US", while "en" comes back whole.
            return CultureInfo.CurrentUICulture.Name.Split('-').Last();
        }

        public static string GetCurrentLanguageCode()
        {
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }

        public static bool IsConfiguredLanguageCode(params string[] configuredLanguages)
        {
            if (configuredLanguages == null)
            {
                return false;
            }

            return configuredLanguages.Any(l => l == GetCurrentLanguageCode());
        }

        public static bool IsDefaultLanguageCode(params string[] defaultLocalizations)
        {
            if (defaultLocalizations == null)
            {
                return false;
            }

            // Only the language part of each entry is compared: "de-AT" matches a current language
            // of "de".
            return defaultLocalizations.Any(l => l.Split('-').First() == GetCurrentLanguageCode());
        }
    }
}
