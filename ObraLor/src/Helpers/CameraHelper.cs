/*
 * Takes photos and scans QR codes with the device camera, and reports outcomes through optional
 * callbacks and a return value instead of throwing. TakePhoto and CheckPhotoPermission follow the
 * same sequence: initialize the media plugin, confirm a camera that can take photos, then check
 * and if needed request permissions. TakePhoto needs both camera and storage-read permission,
 * while CheckPhotoPermission needs only camera. ScanQR uses CheckPhotoPermission as its gate, then
 * runs a QR-only scanner whose preview resolution comes from
 * SelectLowestResolutionMatchingDisplayAspectRatio.
 */
using ObraLor.Abstractions.Services;
using ObraLor.Resources.Localization;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using ZXing;
using ZXing.Mobile;

namespace ObraLor.Helpers
{
    public static class CameraHelper
    {
        /// <summary>
        /// Returns the saved photo's path, or null in every other case: no camera
        /// (cameraRequiredAction), a permission not granted (cameraPermissionsRequiredAction), no
        /// file from the capture (cameraFailedAction), or an exception (logged only).
        /// </summary>
        public static async Task<string> TakePhoto(
            Action cameraRequiredAction = null,
            Action cameraFailedAction = null,
            Action cameraPermissionsRequiredAction = null,
            ILoggingService loggingService = null,
            int customPhotoSize = GlobalSettings.CUSTOM_PHOTO_SIZE,
            int compressionQuality = GlobalSettings.COMPRESSION_QUALITY)
        {
            string path = null;
            try
            {
                // Initialize has to complete before IsCameraAvailable and IsTakePhotoSupported are
                // read.
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    cameraRequiredAction?.Invoke();
                    return null;
                }

                PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Camera>();
                PermissionStatus storageStatus = await Permissions.CheckStatusAsync<Permissions.StorageRead>();

                // Both permissions are requested again whenever either one is missing, so the user
                // may be prompted for one that was already granted.
                if (status != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
                {
                    status = await Permissions.RequestAsync<Permissions.Camera>();
                    storageStatus = await Permissions.RequestAsync<Permissions.StorageRead>();
                }

                // Both must be granted; for example, camera granted with storage denied still goes
                // to cameraPermissionsRequiredAction and returns null.
                if (status == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
                {
                    //Store just resized image
                    var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        PhotoSize = PhotoSize.Custom,
                        CustomPhotoSize = customPhotoSize,
                        CompressionQuality = compressionQuality,
                    });

                    path = file?.Path;
                    if (path == null)
                    {
                        cameraFailedAction?.Invoke();
                    }
                }
                else
                {
                    cameraPermissionsRequiredAction?.Invoke();
                }

            }
            catch (Exception ex)
            {
                // Nothing after path gets a non-null value can throw, so this branch always ends
                // with the method returning null.
                loggingService?.LogException(ex);
            }

            return path;
        }

        /// <summary>
        /// Checks only the camera permission, not storage, and turns every failure, including an
        /// exception, into false.
        /// </summary>
        public static async Task<bool> CheckPhotoPermission(
             Action cameraRequiredAction = null,
             Action cameraPermissionsRequiredAction = null,
             ILoggingService loggingService = null)
        {
            try
            {
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    cameraRequiredAction?.Invoke();
                    return false;
                }

                PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Camera>();

                if (status != PermissionStatus.Granted)
                {
                    status = await Permissions.RequestAsync<Permissions.Camera>();
                }

                if (status == PermissionStatus.Granted)
                {
                    return true;
                }
                else
                {
                    cameraPermissionsRequiredAction?.Invoke();
                    return false;
                }

            }
            catch (Exception ex)
            {
                loggingService?.LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the decoded QR text, or null when permission fails or the scan yields no result.
        /// No logging service is passed, so a failure in the permission check only shows as null,
        /// and exceptions from the scanner itself reach the caller.
        /// </summary>
        public static async Task<string> ScanQR(
             Action cameraRequiredAction = null,
             Action cameraPermissionsRequiredAction = null)
        {
            if (await CheckPhotoPermission(cameraRequiredAction, cameraPermissionsRequiredAction))
            {

                // Limiting the formats to QR_CODE makes the scanner ignore other barcode types.
                var options = new MobileBarcodeScanningOptions
                {
                    PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.QR_CODE },
                    CameraResolutionSelector = SelectLowestResolutionMatchingDisplayAspectRatio
                };

                var scanner = new MobileBarcodeScanner()
                {
                    TopText = AppResources.AssignPointsQRPlaceText
                };

                var result = await scanner.Scan(options);
                return result?.Text;
            }
            return null;
        }

        /// <summary>
        /// Returns null when no resolution's aspect ratio is within 0.1 of the display's.
        /// </summary>
        public static CameraResolution SelectLowestResolutionMatchingDisplayAspectRatio(List<CameraResolution> availableResolutions)
        {
            CameraResolution result = null;
            double aspectTolerance = 0.1;
            // In both orientations this picks the display's long side as the height, so the target
            // ratio is long side over short side, matching camera resolutions listed as width over
            // height.
            var displayOrientationHeight = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait
                ? DeviceDisplay.MainDisplayInfo.Height
                : DeviceDisplay.MainDisplayInfo.Width;
            var displayOrientationWidth = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait
                ? DeviceDisplay.MainDisplayInfo.Width
                : DeviceDisplay.MainDisplayInfo.Height;
            // Example: a 1080x1920 portrait display gives targetRatio ≈ 1.778 and targetHeight
            // 1920; 640x480 (1.333) is filtered out, and between 1280x720 and 1920x1080 the latter
            // wins because |1080−1920| = 840 is less than |720−1920| = 1200.
            var targetRatio = displayOrientationHeight / displayOrientationWidth;
            var targetHeight = displayOrientationHeight;
            var minDiff = Double.MaxValue;
            // Of the matches, the one whose height is closest to the target height wins; on a tie
            // the first in list order is kept.
            foreach (var r in availableResolutions.Where(r => Math.Abs(((double)r.Width / r.Height) - targetRatio) < aspectTolerance))
            {
                if (Math.Abs(r.Height - targetHeight) < minDiff)
                {
                    minDiff = Math.Abs(r.Height - targetHeight);
                    result = r;
                }
            }

            return result;
        }
    }
}
