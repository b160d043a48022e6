/*
 * Declares file storage by path and key: uploading a stream, resolving a download URL and
 * deleting; StorageRepository implements it.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace RenraLin.Backend.Firebase.Abstractions
{
    public interface IStorageRepository
    {	        
	    Task<string> GetStorageUrlAsync(string path, string key);

        Task<string> SaveStorageAsync(string path, string key, Stream storage, CancellationToken token = default(CancellationToken));

        Task DeleteStorageAsync(string path, string key);
    }
}
