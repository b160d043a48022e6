/*
 * Stores objects as JSON strings in Xamarin.Essentials Preferences under a key joined from several
 * parts. Every entry point builds the key with BuildKey and throws ArgumentNullException when no
 * parts are given; reads return null when the key is absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace RenraLin.Helpers
{
    public static class PreferencesHelper
    {
        public static string BuildKey(params string[] values)
        {
            if (values == null || values.Any() != true)
            {
                return null;
            }
            // ("user", "42") gives "user_42"; parts are not escaped, so ("a_b") and ("a", "b")
            // share one key.
            return string.Join("_", values);
        }

        public static void SetObject<T>(T item, params string[] keys) where T : class
        {
            var key = BuildKey(keys);

            if (key == null || item == null)
            {
                // An empty key list and a null item both throw here, each reported under the item
                // parameter name.
                throw new ArgumentNullException(nameof(item));
            }

            Preferences.Set(key, JsonConvert.SerializeObject(item));
        }

        public static T GetObject<T>(params string[] keys) where T : class
        {
            return GetObjectInternal(json => JsonConvert.DeserializeObject<T>(json), keys);
        }

        /// <summary>
        /// Non-generic variant for types known only at run time; the lambda captures type.
        /// </summary>
        public static object GetObject(Type type, params string[] keys)
        {
            return GetObjectInternal(json => JsonConvert.DeserializeObject(json, type), keys);
        }

        private static T GetObjectInternal<T>(Func<string, T> deserializeObjectFunc, params string[] keys) where T : class
        {
            var key = BuildKey(keys);

            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            // The cast selects the string overload of Preferences.Get, so an absent key yields
            // null.
            var json = Preferences.Get(key, (string)null);
            if (json != null)
            {
                return deserializeObjectFunc(json);
            }

            return null;
        }

        public static bool ContainsKey(params string[] keys)
        {
            var key = BuildKey(keys);

            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            return Preferences.ContainsKey(key);
        }

        public static void Remove(params string[] keys)
        {
            var key = BuildKey(keys);

            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            Preferences.Remove(key);
        }
    }
}
