// Stand-in for Xamarin.Essentials' Preferences and SecureStorage: each store is one JSON file of
// string values in the folder OBRALOR_DATA names (default <LocalApplicationData>/ObraLor).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly FileStore store = new FileStore("preferences.json");

        public static void Set(string key, string value) => store.Set(key, value);

        public static string Get(string key, string defaultValue) => store.Get(key) ?? defaultValue;

        public static bool ContainsKey(string key) => store.Get(key) != null;

        public static void Remove(string key) => store.Remove(key);
    }

    public static class SecureStorage
    {
        static readonly FileStore store = new FileStore("securestorage.json");

        /// <summary>
        /// Unlike Xamarin.Essentials, which encrypts the value with the platform's key store and
        /// throws ArgumentNullException for a null value or blank key, this stub writes the value
        /// as plain text and accepts null.
        /// </summary>
        public static Task SetAsync(string key, string value)
        {
            store.Set(key, value);
            return Task.CompletedTask;
        }

        public static Task<string> GetAsync(string key) => Task.FromResult(store.Get(key));

        public static bool Remove(string key) => store.Remove(key);
    }

    class FileStore
    {
        readonly string fileName;

        public FileStore(string fileName) => this.fileName = fileName;

        string Path
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("OBRALOR_DATA");
                if (string.IsNullOrEmpty(folder))
                    folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ObraLor");
                return System.IO.Path.Combine(folder, fileName);
            }
        }

        Dictionary<string, string> Read(string path) => File.Exists(path)
            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
            : new Dictionary<string, string>();

        public string Get(string key)
        {
            lock (this)
                return Read(Path).TryGetValue(key, out var value) ? value : null;
        }

        public void Set(string key, string value)
        {
            lock (this)
            {
                var path = Path;
                var values = Read(path);
                values[key] = value;
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(values));
            }
        }

        public bool Remove(string key)
        {
            lock (this)
            {
                var path = Path;
                var values = Read(path);
                if (!values.Remove(key))
                    return false;
                File.WriteAllText(path, JsonConvert.SerializeObject(values));
                return true;
            }
        }
    }
}
