// Shared by the stand-ins for the backend stores (Firebase.Database, Firebase.Storage,
// Google.Cloud.Firestore, Microsoft.WindowsAzure.MobileServices) and by stubs/Backend: the folder
// that replaces the remote servers. OBRALOR_STORES names it; the default is the working copy
// <LocalApplicationData>/ObraLor/stores, which on first use gets the files of the checkout's
// stubs/Data that it lacks.
using System;
using System.IO;

namespace ObraLor.Stubs
{
    static class StoreFolder
    {
        static readonly object locker = new object();
        static bool seeded;

        public static string Root
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("OBRALOR_STORES");
                if (!string.IsNullOrEmpty(folder))
                    return folder;
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ObraLor", "stores");
                lock (locker)
                {
                    if (!seeded)
                        Seed(folder);
                    seeded = true;
                }
                return folder;
            }
        }

        static void Seed(string folder)
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "ObraLor.sln")))
                dir = dir.Parent;
            var seeds = dir == null ? null : Path.Combine(dir.FullName, "stubs", "Data");
            if (seeds == null || !Directory.Exists(seeds))
                return;
            foreach (var file in Directory.GetFiles(seeds, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(folder, file.Substring(seeds.Length + 1));
                if (File.Exists(target))
                    continue;
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        /// <summary>The path under the store folder for a kind of store and the parts of an address.</summary>
        public static string PathOf(string kind, params string[] parts)
        {
            var path = Path.Combine(Root, kind);
            foreach (var part in parts)
                foreach (var segment in part.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                    path = Path.Combine(path, segment);
            return path;
        }
    }
}
