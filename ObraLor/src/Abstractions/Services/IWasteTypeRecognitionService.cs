/*
 * Contract for recognizing a waste type and for saving the outcome. Recognition takes optional
 * callbacks for an unavailable or failing recognition service, a camera that is required, fails or
 * lacks permissions, and a waste type that does not exist.
 */
using System.Threading.Tasks;
using ObraLor.DTOs;

namespace ObraLor.Abstractions.Services
{
    public interface IWasteTypeRecognitionService
    {
        /// <summary>
        /// Getting a waste type and a image recognition result 
        /// </summary>
        Task<WasteTypeRecognitionResult> RecognizeWasteType(
            System.Action recognitionServiceNotAvailableAction = null,
            System.Action recognitionServiceFailed = null,
            System.Action cameraRequiredAction = null,
            System.Action cameraFailedAction = null,
            System.Action cameraPermissionsRequiredAction = null,
            System.Action wasteTypeNotExistsAction = null);

        /// <summary>
        /// Accepts a result of the kind that RecognizeWasteType returns.
        /// </summary>
        Task SaveResult(WasteTypeRecognitionResult result);
    }
}
