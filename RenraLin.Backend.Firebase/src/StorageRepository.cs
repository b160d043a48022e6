/*
 * Wraps a Firebase Storage client to upload, locate and delete files addressed as path/key, with
 * an optional auth token supplied per request through a factory. A blank path or key returns null
 * or does nothing, without making a request.
 */
using RenraLin.Backend.Firebase.Abstractions;
using Firebase.Storage;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace RenraLin.Backend.Firebase
{
    public class StorageRepository : IStorageRepository
    {
	    FirebaseStorage _storage;

	    /// <summary>
	    /// Wraps accessKey in a factory; the factory is non-null even when accessKey is null, so
	    /// this constructor always configures auth options.
	    /// </summary>
	    public StorageRepository(string storageEndpoint, string accessKey = null) : this(storageEndpoint,
	        () => Task.FromResult(accessKey))
	    {

	    }

	    public StorageRepository(string storageEndpoint, Func<Task<string>> authTokenAsyncFactory = null)
	    {
		    if (string.IsNullOrEmpty(storageEndpoint))
			    throw new ArgumentNullException(nameof(storageEndpoint));

		    if (authTokenAsyncFactory == null)
		    {
			    _storage = new FirebaseStorage(storageEndpoint);
		    }
		    else
		    {
			    _storage = new FirebaseStorage(storageEndpoint, new FirebaseStorageOptions
			    {
				    AuthTokenAsyncFactory = authTokenAsyncFactory
			    });
		    }
	    }

        public async Task<string> GetStorageUrlAsync(string path, string key)
        {
            if (string.IsNullOrWhiteSpace(path) || string.IsNullOrWhiteSpace(key))
                return null;

            // Any failure, including a missing file, yields null, so callers cannot tell the cases
            // apart.
            try
            {
                var url = await _storage
                    .Child(path)
                    .Child(key)
                    .GetDownloadUrlAsync();
                return url;

            }
            catch
            {
                return null;
            }
        }

        public async Task<string> SaveStorageAsync(string path, string key, Stream storage, CancellationToken token = default)
        {
            if (string.IsNullOrWhiteSpace(path) || string.IsNullOrWhiteSpace(key))
                return null;
            // Awaits the upload and returns the string it produces; the token can cancel the
            // upload.
            return await _storage
               .Child(path)
               .Child(key)
               .PutAsync(storage, token);
        }

        public async Task DeleteStorageAsync(string path, string key)
        {
            if (string.IsNullOrWhiteSpace(path) || string.IsNullOrWhiteSpace(key))
                return;
            // Unlike in GetStorageUrlAsync, errors from the delete are not caught and reach the
            // caller.
            await _storage.Child(path).Child(key).DeleteAsync();
        }
    }
}
