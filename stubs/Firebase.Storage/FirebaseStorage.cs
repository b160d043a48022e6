// Stand-in for Firebase.Storage (FirebaseStorage.net): a bucket is the folder storage/<bucket>
// under the store folder (OBRALOR_STORES); a file's address is its file:// URL.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ObraLor.Stubs;

namespace Firebase.Storage
{
    public class FirebaseStorageOptions
    {
        public Func<Task<string>> AuthTokenAsyncFactory { get; set; }
    }

    public class FirebaseStorage
    {
        readonly string bucket;

        /// <summary>
        /// The options are ignored here, so AuthTokenAsyncFactory is never called, while the
        /// library calls it to attach an auth token to its requests.
        /// </summary>
        public FirebaseStorage(string storageBucket, FirebaseStorageOptions options = null)
        {
            bucket = storageBucket;
        }

        public FirebaseStorageReference Child(string childRoot) => new FirebaseStorageReference(bucket + "/" + childRoot);
    }

    public class FirebaseStorageReference
    {
        readonly string path;

        internal FirebaseStorageReference(string path)
        {
            this.path = path;
        }

        public FirebaseStorageReference Child(string name) => new FirebaseStorageReference(path + "/" + name);

        string FilePath => StoreFolder.PathOf("storage", path);

        /// <summary>Stores the stream and returns the stored file's address.</summary>
        public async Task<string> PutAsync(Stream stream, CancellationToken cancellationToken)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            using (var file = File.Create(FilePath))
                await stream.CopyToAsync(file, 81920, cancellationToken);
            return new Uri(FilePath).AbsoluteUri;
        }

        public Task<string> GetDownloadUrlAsync()
        {
            if (!File.Exists(FilePath))
                throw new FileNotFoundException("No stored file", FilePath);
            return Task.FromResult(new Uri(FilePath).AbsoluteUri);
        }

        public Task DeleteAsync()
        {
            File.Delete(FilePath);
            return Task.CompletedTask;
        }
    }
}
