/*
 * Posts an image to a caller-given URL along with its file name, provider, user token and
 * preferences, and returns the deserialized recognition result. A second call PUTs a result back
 * to another URL. Each call builds a new RestClient, logs failures through the optional logging
 * service and returns null instead of throwing. SaveResult only accepts a result that has an
 * attached ImageRecognitionItem, which GetResult sets on success.
 */
using RenraLin.ImageRecognition.Abstractions;
using RenraLin.ImageRecognition.Models;
using RenraLin.Logging.Abstractions;
using RestSharp;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace RenraLin.ImageRecognition.Imagga.Services
{
    public class ImageRecognitionService : IImageRecognitionService
    {
        private readonly ILoggingService _loggingService;

        public ImageRecognitionService(ILoggingService loggingService)
        {
            _loggingService = loggingService;
        }

        public async Task<ImageRecognitionResult> GetResult(string imagePath, string provider, string requestUrl, string userToken, Dictionary<string, string> preferences = null)
        {
            try
            {
                // Only the path, provider and URL are required; userToken and preferences may be
                // null.
                if (imagePath == null || provider == null || requestUrl == null) return null;

                var imageItem = new ImageRecognitionItem
                {
                    Provider = provider,
                    Image = File.ReadAllBytes(imagePath),
                    ImageName = Path.GetFileName(imagePath),
                    UserToken = userToken,
                    Preferences = preferences
                };

                var client = new RestClient(requestUrl);
                var request = new RestRequest(Method.POST);
                request.AddJsonBody(imageItem);
                var response = await client.ExecuteAsync<ImageRecognitionResult>(request);

                if (!response.IsSuccessful)
                {
                    _loggingService?.LogException(response.ErrorException);
                    return null;
                }

                var result = response.Data;
                // Attaching the request item lets SaveResult accept this result later and send the
                // image data back with it.
                result.ImageRecognitionItem = imageItem;
                return result;
            }
            catch(System.Exception e)
            {
                // Any exception, such as a missing or unreadable file, is logged and turned into
                // null.
                _loggingService?.LogException(e);
                return null;
            }
        }

        public async Task<ImageRecognitionResult> SaveResult(ImageRecognitionResult result, string requestUrl)
        {
            try
            {
                // Unlike GetResult, this does not null-check requestUrl.
                if (result?.ImageRecognitionItem == null) return null;

                var client = new RestClient(requestUrl);
                var request = new RestRequest(Method.PUT);
                request.AddJsonBody(result);
                var response = await client.ExecuteAsync<ImageRecognitionResult>(request);

                if (!response.IsSuccessful)
                {
                    _loggingService?.LogException(response.ErrorException);
                    return null;
                }                

                // Returns the deserialized response body, not the instance that was passed in.
                return response.Data;
            }
            catch (System.Exception e)
            {
                _loggingService?.LogException(e);
                return null;
            }
        }
    }
}
