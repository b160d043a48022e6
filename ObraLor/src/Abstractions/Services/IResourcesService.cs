/*
 * Contract that looks up a raw resource by name and returns its content as a Stream.
 */
using System.IO;

namespace ObraLor.Abstractions.Services
{
    public interface IResourcesService
    {
        Stream GetRawResourceByName(string resourceName);
    }
}
