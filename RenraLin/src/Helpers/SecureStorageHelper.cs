/*
 * Uses the same JSON-under-joined-key scheme as the preferences helper, but backed by
 * Xamarin.Essentials SecureStorage, whose reads and writes are asynchronous. BuildKey joins the
 * key parts with "_".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace RenraLin.Helpers
{
    public static class SecureStorageHelper
    {
        public static string BuildKey(params string[] values)
        {
            if (values == null || values.Any() != true)
            {
                return null;
            }
            return string.Join("_", values);
        }

        /// <summary>
        /// Not async, so a null item or an empty key list throws at the call rather than through
        /// the returned task.
        /// </summary>
        public static Task SetObject<T>(T item, params string[] keys) where T : class
        {
            var key = BuildKey(keys);

            if (key == null || item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            return SecureStorage.SetAsync(key, JsonConvert.SerializeObject(item));
        }

        public static Task<T> GetObject<T>(params string[] keys) where T : class
        {
            return GetObjectInternal(json => JsonConvert.DeserializeObject<T>(json), keys);
        }

        public static Task<object> GetObject(Type type, params string[] keys)
        {
            return GetObjectInternal(json => JsonConvert.DeserializeObject(json, type), keys);
        }

        /// <summary>
        /// Because this method is async, a missing key surfaces as a faulted task, unlike in
        /// SetObject.
        /// </summary>
        private static async Task<T> GetObjectInternal<T>(Func<string, T> deserializeObjectFunc, params string[] keys) where T : class
        {
            var key = BuildKey(keys);

            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            var json = await SecureStorage.GetAsync(key);
            // For an absent key GetAsync gives null, and so does this method.
            if (json != null)
            {
                return deserializeObjectFunc(json);
            }

            return null;
        }

        public static void Remove(params string[] keys)
        {
            var key = BuildKey(keys);

            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            // Removal is synchronous; there is nothing to await.
            SecureStorage.Remove(key);
        }
    }
}
