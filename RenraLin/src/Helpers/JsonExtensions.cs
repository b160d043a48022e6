/*
 * Newtonsoft.Json shortcuts as extension methods. Null input maps to null or default instead of
 * throwing, and FromJson also swallows parse errors, logging them when it is given a logging
 * service. The URI variants add percent-encoding around ToJson and FromJson, and IsValidJson
 * checks the first character before parsing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RenraLin.Logging.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RenraLin.Helpers
{
    public static class JsonExtensions
    {
        public static string ToJson(this object @object)
        {
            if (@object == null)
            {
                return null;
            }
            return JsonConvert.SerializeObject(@object);
        }

        public static T FromJson<T>(this string json, ILoggingService loggingService = null)
        {
            if (json == null)
            {
                return default(T);
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception ex)
            {
                // The error is logged only when a logger is passed; the caller just gets
                // default(T), null for a class.
                loggingService?.LogException(ex, null);
                return default(T);
            }
        }

        public static string ToJsonAndUriEscape(this object @object)
        {
            if (@object == null)
            {
                return null;
            }
            // Percent-encodes the whole JSON so it can sit in a URI component: {"a":1} becomes
            // %7B%22a%22%3A1%7D.
            return Uri.EscapeDataString(@object.ToJson());
        }

        public static T FromJsonAndUriUnescape<T>(this string json)
        {
            if (json == null)
            {
                return default(T);
            }
            // No logger is passed, so malformed input silently gives default(T).
            return Uri.UnescapeDataString(json).FromJson<T>();
        }

        public static IEnumerable<T> LoadFromJsonResource<T>(this Stream stream)
        {
            if (stream == null)
            {
                return Enumerable.Empty<T>();
            }

            // Disposing the readers also closes the passed stream; the content must be a top-level
            // JSON array.
            using (var sr = new StreamReader(stream))
            using (var reader = new JsonTextReader(sr))
            {
                var serializer = new JsonSerializer();
                return serializer.Deserialize<IEnumerable<T>>(reader);
            }
        }

        public static bool IsValidJson(this string src)
        {
            // Quick reject before parsing: a leading space, as in " {}", returns false even though
            // the JSON is well formed.
            if (string.IsNullOrWhiteSpace(src) || (src[0] != '{' && src[0] != '['))
            {
                return false;
            }

            try
            {
                var token = JToken.Parse(src);
                return token.Type == JTokenType.Object || token.Type == JTokenType.Array;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
