/*
 * Runs the waste-type recognition flow: it checks the recognition and login settings, takes a
 * photo, logs in for a token, sends the photo to an image recognition service, and maps the most
 * confident category onto one of the configured waste types. Every failure along the way invokes
 * an optional caller-supplied callback and returns null, except an unmapped category, which
 * throws. SaveResult later sends a returned result back to the configured backend endpoint.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ObraLor.Abstractions.Repositories;
using ObraLor.Abstractions.Services;
using ObraLor.DTOs;
using ObraLor.Helpers;
using RenraLin.ImageRecognition.Abstractions;
using RenraLin.ImageRecognition.Models;

namespace ObraLor.Services
{
    public class WasteTypeRecognitionService : IWasteTypeRecognitionService
    {
        #region members
        private readonly ISynoRioConfigRepository _synoRioConfigRepository;
        private readonly IImageRecognitionService _imageRecognitionService;
        private readonly ILoginService _loginService;
        private readonly ILoggingService _loggingService;
        #endregion

        #region constructors
        /// <summary>
        /// The config repository, recognition service and login service are required. The logging
        /// service may be null, and each use of it is guarded by a null-conditional call.
        /// </summary>
        public WasteTypeRecognitionService(ISynoRioConfigRepository synoRioConfigRepository, IImageRecognitionService imageRecognitionService,
            ILoginService loginService, ILoggingService loggingService)
        {
            _synoRioConfigRepository = synoRioConfigRepository ?? throw new ArgumentNullException(nameof(synoRioConfigRepository));
            _imageRecognitionService = imageRecognitionService ?? throw new ArgumentNullException(nameof(imageRecognitionService));
            _loginService = loginService ?? throw new ArgumentNullException(nameof(loginService));
            _loggingService = loggingService;
        }
        #endregion

        #region public interface
        public async Task<WasteTypeRecognitionResult> RecognizeWasteType(Action recognitionServiceNotAvailableAction = null,
            Action recognitionServiceFailed = null, Action cameraRequiredAction = null, Action cameraFailedAction = null,
            Action cameraPermissionsRequiredAction = null, Action wasteTypeNotExistsAction = null)
        {
            // Both configuration checks run before the camera opens, so the user is never asked
            // for a photo when the service cannot run.
            var config = await _synoRioConfigRepository.GetWasteTypeRecognitionConfigAsync();

            if (config == null || config.IsDisable == true || config.WasteTypeMappings == null || 
                config.Provider == null || config.BackendEndpoint == null)
            {
                recognitionServiceNotAvailableAction?.Invoke();
                return null;
            }

            var loginConfig = await _synoRioConfigRepository.GetLoginConfigAsync();

            if (loginConfig?.BackendEndpoint == null || loginConfig.ExpireIn == null)
            {
                recognitionServiceNotAvailableAction?.Invoke();
                return null;
            }

            var imagePath = await CameraHelper.TakePhoto(cameraRequiredAction, cameraFailedAction, cameraPermissionsRequiredAction);

            // Returns null without invoking any of this method's own callbacks; the camera
            // callbacks are only passed to CameraHelper.TakePhoto.
            if (imagePath == null)
                return null;

            // Login happens only after a photo exists, and its TokenId is passed to the
            // recognition call below.
            var loginResult = await _loginService.Login(loginConfig.BackendEndpoint, loginConfig.ExpireIn.Value, 
                new RenraLin.Login.Models.LoginItem {Provider = loginConfig.Provider});

            if (loginResult?.Success != true)
            {
                recognitionServiceFailed?.Invoke();

                if (loginResult?.Error != null)
                    _loggingService?.LogException(new InvalidOperationException(loginResult.Error));

                return null;
            }

            var result = await _imageRecognitionService.GetResult(imagePath, config.Provider, 
                    config.BackendEndpoint, loginResult.TokenId, config.Preferences);

            if (result == null || !result.Success)
            {
                recognitionServiceFailed?.Invoke();

                if (result?.Error != null)
                    _loggingService?.LogException(new InvalidOperationException(result.Error));

                return null;
            }

            var wasteTypeResult = new WasteTypeRecognitionResult();
            wasteTypeResult.ImageRecognitionResult = result;
            wasteTypeResult.WasteTypeRecognitionConfig = config;

            var category = result.GetMostConfidentCategory();

            var wasteTypes = await _synoRioConfigRepository.GetWasteTypesAsync();

            if (!wasteTypes.Any())
            {
                recognitionServiceFailed?.Invoke();
                return null;
            }

            // This is the default choice before the category is examined: the waste type whose Id
            // equals WASTETYPE_OTHERS_ID, or the first one if none matches. It stays in place when
            // no category is returned or when its confidence is below the threshold, for example
            // 0.45 against a threshold of 0.6.
            wasteTypeResult.WasteType = wasteTypes.FirstOrDefault(w => w.Id == GlobalSettings.WASTETYPE_OTHERS_ID) ?? wasteTypes.First();

            if (category != null && category.Confidence >= result.ConfidenceThreshold)
            {
                // Subcategory matches are tried first. When no mapping matches, FirstOrDefault
                // yields a default element whose Key is null, which sends control to the category
                // match below.
                var wasteTypeId = config.WasteTypeMappings.FirstOrDefault(e => e.Value.Subcategories.Contains(category.Id)).Key;

                if (wasteTypeId != null)
                {
                    // A mapped Id that is absent from the waste type list leaves WasteType null,
                    // which triggers wasteTypeNotExistsAction below.
                    wasteTypeResult.WasteType = wasteTypes.FirstOrDefault(w => w.Id == wasteTypeId);
                }
                else
                {
                    wasteTypeId = config.WasteTypeMappings.FirstOrDefault(e => e.Value.Category == category.Id).Key;

                    // Unlike every other failure, an unmapped category throws to the caller
                    // instead of invoking a callback; the caller shows it as no category
                    // recognised.
                    if (wasteTypeId == null)
                        throw new ArgumentOutOfRangeException($"Waste Type Recognition category or subcategory {category.Id} not recognized");

                    wasteTypeResult.WasteType = wasteTypes.FirstOrDefault(w => w.Id == wasteTypeId);
                }
            }

            if (wasteTypeResult?.WasteType == null)
            {
                wasteTypeNotExistsAction?.Invoke();
                return null;
            }

            _loggingService?.LogUseWasteTypeRecognition(wasteTypeResult);

            return wasteTypeResult;
        }

        /// <summary>
        /// Does nothing when the result lacks its recognition data or backend endpoint. A failed
        /// save is never reported to the caller; it is logged only when an error message is
        /// present.
        /// </summary>
        public async Task SaveResult(WasteTypeRecognitionResult result)
        {
            if (result?.ImageRecognitionResult == null || result?.WasteTypeRecognitionConfig?.BackendEndpoint == null)
                return;

            var saveResult = await _imageRecognitionService.SaveResult(result.ImageRecognitionResult, result.WasteTypeRecognitionConfig.BackendEndpoint);

            if (saveResult == null || !saveResult.Success)
            {
                if (saveResult?.Error != null)
                    _loggingService?.LogException(new InvalidOperationException(saveResult.Error));
            }
        }
        #endregion
    }
}
