// Stand-in for MonkeyCache.FileStore (not served): a file cache with expiry. Each entry is a JSON
// file holding its expiry and its data, in a folder per ApplicationId under this machine's local
// application data.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MonkeyCache.FileStore
{
    public class Barrel
    {
        static Barrel current;

        public static string ApplicationId { get; set; }

        public static Barrel Current => current ?? (current = new Barrel());

        readonly object locker = new object();

        string Folder
        {
            get
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    ApplicationId ?? throw new InvalidOperationException("Barrel.ApplicationId must be set"), "MonkeyCache");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        string PathOf(string key)
        {
            using (var md5 = MD5.Create())
                return Path.Combine(Folder, string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(key)).Select(b => b.ToString("x2"))) + ".json");
        }

        JObject Read(string key)
        {
            var file = PathOf(key);
            lock (locker)
                return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : null;
        }

        public bool IsExpired(string key)
        {
            var entry = Read(key);
            return entry == null || entry.Value<DateTime>("ExpiresUtc") < DateTime.UtcNow;
        }

        public T Get<T>(string key)
        {
            var entry = Read(key);
            return entry == null ? default : JsonConvert.DeserializeObject<T>(entry.Value<string>("Data"));
        }

        public void Add<T>(string key, T data, TimeSpan expireIn)
        {
            var entry = new JObject
            {
                ["Key"] = key,
                ["ExpiresUtc"] = DateTime.UtcNow.Add(expireIn),
                ["Data"] = JsonConvert.SerializeObject(data),
            };
            lock (locker)
                File.WriteAllText(PathOf(key), entry.ToString());
        }

        public void Empty(params string[] key)
        {
            lock (locker)
                foreach (var k in key)
                    File.Delete(PathOf(k));
        }

        public void EmptyAll()
        {
            lock (locker)
                foreach (var file in Directory.GetFiles(Folder, "*.json"))
                    File.Delete(file);
        }
    }
}
