// Shared by the stand-ins for the backend stores (Firebase.Database, Firebase.Storage,
// Google.Cloud.Firestore, Microsoft.WindowsAzure.MobileServices): the folder that replaces the
// remote servers. OBRALOR_STORES names it; the default is stubs/Data of the checkout.
using System;
using System.IO;

namespace ObraLor.Stubs
{
    static class StoreFolder
    {
        public static string Root
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("OBRALOR_STORES");
                if (!string.IsNullOrEmpty(folder))
                    return folder;
                for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                    if (File.Exists(Path.Combine(dir.FullName, "ObraLor.sln")))
                        return Path.Combine(dir.FullName, "stubs", "Data");
                throw new DirectoryNotFoundException("Set OBRALOR_STORES: no ObraLor.sln above " + AppContext.BaseDirectory);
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
