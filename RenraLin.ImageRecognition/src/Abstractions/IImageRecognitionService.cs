/*
 * Declares the contract for sending an image to a recognition endpoint and for sending a result
 * back to a second endpoint.
 */
using RenraLin.ImageRecognition.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RenraLin.ImageRecognition.Abstractions
{
    public interface IImageRecognitionService
    {
        Task<ImageRecognitionResult> GetResult(string imagePath, string provider, string requestUrl, string userToken, Dictionary<string, string> preferences = null);

        Task<ImageRecognitionResult> SaveResult(ImageRecognitionResult result, string requestUrl);
    }
}
