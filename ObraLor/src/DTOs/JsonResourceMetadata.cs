/*
 * Wraps data of type T together with a string read from the JSON key downloadTokens.
 */
using Newtonsoft.Json;

namespace ObraLor.DTOs
{
    public class JsonResourceMetadata<T>
    {
		[JsonProperty("downloadTokens")]
        public string DownloadTokens { get; set; }
        public T Data { get; set; }
    }
}
