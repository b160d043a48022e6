/*
 * Static extension helpers shared by pages, view models and repositories for alerts, location
 * permissions, resolving which CustomDataConfig applies, Google ID tokens and a language query
 * parameter. Alert helpers look up a DisplayAlertMessage in the DI container by key and do nothing
 * if none is registered. CustomDataConfig resolution first tries the provider named by the stored
 * virtual card points session, then falls back to the region config for the device's country or
 * "Global". Every resolver turns a config marked IsDisable into null, so callers only ever get an
 * enabled config or null.
 */
using Unity;
using ObraLor.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Plugin.GoogleClient;
using Plugin.GoogleClient.Shared;
using FFImageLoading;
using RenraLin.Helpers;
using RenraLin.DTOs;
using RenraLin.ViewModels;
using ObraLor.Abstractions.Repositories;
using ObraLor.DTOs;
using ObraLor.Models;

namespace ObraLor.Helpers
{
    public static class Utils
    {
        /// <summary>
        /// Built lazily by GetLanguageParam and then reused, so the language code it holds is the
        /// one current at the first call.
        /// </summary>
        static Dictionary<string, string> _languageParam;

        public static async Task DisplayAlert(this Page page, string messageType)
        {
            // messageType is the DI registration key, and an unregistered key means no alert is
            // shown rather than an error.
            var displayAlertMessage = DIService.Instance.Get<DisplayAlertMessage>(messageType);
            if (displayAlertMessage != null) await page.DisplayAlert(displayAlertMessage.Title, displayAlertMessage.Message, displayAlertMessage.Cancel);
        }

        /// <summary>
        /// Lists the recognised categories by descending confidence, one "Id - Confidence" line
        /// each. A null Categories yields a null array, which string.Join rejects with an
        /// exception.
        /// </summary>
        public static Task DisplayImageRecognitionResults(this Page page, RenraLin.ImageRecognition.Models.ImageRecognitionResult result)
        {
            var categoriesSorted = result?.Categories?.OrderByDescending(ks => ks.Confidence).Select(ks => $"{ks.Id} - {ks.Confidence}").ToArray();

            var resultsAsString = string.Join(Environment.NewLine, categoriesSorted);
            return page.DisplayAlert("Image Recognition Results", resultsAsString, "Ok");
        }

        public static void SendDisplayAlertMessageToView(this BaseViewModel baseViewModel, string messageType)
        {
            // Same lookup as the page overload, but the message goes to the view model to pass on
            // to its view instead of being shown directly.
            var displayAlertMessage = DIService.Instance.Get<DisplayAlertMessage>(messageType);
            if (displayAlertMessage != null) baseViewModel.SendDisplayAlertMessage(displayAlertMessage);
        }

        /// Request geolocation permissions.
        public static async Task<bool> RequestLocationPermissions(bool isAlways = false)
        {
            try
            {
                // The cast gives both branches of the conditional the common BasePermission type.
                // isAlways false asks for when-in-use access, true for always access.
                var permissionStatus = await CheckAndRequestPermissionAsync(!isAlways ? new Permissions.LocationWhenInUse() as Permissions.BasePermission
                                                                                        : new Permissions.LocationAlways());
                return permissionStatus == PermissionStatus.Granted;
            }
            catch
            {
                return false;
            }
        }

        /// Request a specified permission.
        public static async Task<PermissionStatus> CheckAndRequestPermissionAsync<T>(T permission)
                where T : Permissions.BasePermission
        {
            var status = await permission.CheckStatusAsync();
            // The request runs only when the permission is not already granted, so an already
            // granted permission never triggers a prompt.
            if (status != PermissionStatus.Granted) status = await permission.RequestAsyncInternal();
            return status;
        }

        static async Task<PermissionStatus> RequestAsyncInternal<TPermission>(this TPermission permission)
                where TPermission : Permissions.BasePermission
        {
            // On iOS 14 or later the request is started without awaiting it, and the result is
            // read by polling CheckStatusAsync instead.
            if (Device.RuntimePlatform == Device.iOS && DeviceInfo.Version.Major >= 14)
            {
                permission.RequestAsync();

                PermissionStatus status;

                // Polls every 50 ms for as long as the status is still Unknown, then returns the
                // first other status it sees.
                while ((status = await permission.CheckStatusAsync()) == PermissionStatus.Unknown)
                {
                    await Task.Delay(50);
                }

                return status;
            }

            return await permission.RequestAsync();
        }

        public static async Task<bool> CheclLocationPermissions()
        {
            try
            {
                var statusLocationInUse = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                // Wrapping the always-permission check means an exception there returns the enum's
                // default value instead of aborting the whole check.
                var statusLocationAlways = await new Func<Task<PermissionStatus>>(Permissions.CheckStatusAsync<Permissions.LocationAlways>).ReturnDefaultOnExceptionAsync();
                // Either grant is enough, so when-in-use access alone returns true.
                return (statusLocationInUse == PermissionStatus.Granted || statusLocationAlways == PermissionStatus.Granted);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Catches every exception from the delegate and returns defaultValue, which is default(T)
        /// unless the caller passes one.
        /// </summary>
        public static async Task<T> ReturnDefaultOnExceptionAsync<T>(this Func<Task<T>> action, T defaultValue = default)
        {
            try
            {
                return await action();
            }
            catch
            {
                return defaultValue;
            }
        }

        public static Task<VirtualCardPointsAssignerSession> GetVirtualCardPointsAssignerSession()
        {
            // The session is stored as an object under a key equal to the type's name.
            return SecureStorageHelper.GetObject<VirtualCardPointsAssignerSession>(nameof(VirtualCardPointsAssignerSession));
        }

        public static async Task<CustomDataConfig> GetCustomDataConfig(this ISynoRioConfigRepository synoRioConfigRepository, bool checkIsDisable = true, bool refreshProvider = true)
        {
            CustomDataConfig customDataConfig;

            var currentVirtualCardPointsAssignerSession = await GetVirtualCardPointsAssignerSession();

            // With checkIsDisable true, a missing session or an assigner marked disabled goes
            // straight to the regional config.
            if (checkIsDisable && (currentVirtualCardPointsAssignerSession == null || currentVirtualCardPointsAssignerSession?.VirtualCardPointsAssigner?.IsDisable == true))
            {
                customDataConfig = null;
            }
            else
            {
                customDataConfig = await GetCustomDataConfigFromVirtualCardPointsProvider(synoRioConfigRepository,
                                                                                          currentVirtualCardPointsAssignerSession?.VirtualCardPointsAssigner?.ProviderId,
                                                                                          checkIsDisable, refreshProvider);
            }

            // The region lookup is the last resort, and it can still return null if no matching or
            // enabled region config exists.
            if (customDataConfig == null) customDataConfig = await GetCustomDataConfigFromRegion(synoRioConfigRepository);

            return customDataConfig;
        }

        static async Task<CustomDataConfig> GetCustomDataConfigFromCurrentLocation(this ISynoRioConfigRepository synoRioConfigRepository)
        {
            CustomDataConfig customDataConfig = default;

            // Without a granted location permission no position is read, and the method returns
            // null.
            if (await CheclLocationPermissions())
            {
                var position = await GeoLocatorHelper.GetPositionAsync(null, null, null, GlobalSettings.GPS_ACCURACY, GlobalSettings.GPS_TIMEOUT.TotalSeconds);

                if (position != null && GeoLocatorHelper.CheckIsValidGeoPosition(position.Latitude, position.Longitude))
                {
                    var customDataConfigs = await synoRioConfigRepository.GetGeoLocatedCustomDataConfigsAsync(false);

                    // Picks the first config that has at least one geolocation point whose
                    // haversine distance to the current position is within that point's own
                    // DistanceThreshold.
                    customDataConfig = customDataConfigs?.FirstOrDefault(i => i.GeoLocationPoints != null &&
                                                                                i.GeoLocationPoints.Any(p => GeoLocatorHelper.GetHaversineDistance(p.Latitude,
                                                                                                                                                   p.Longitude,
                                                                                                                                                   position.Latitude,
                                                                                                                                                   position.Longitude) <= p.DistanceThreshold));
                }
            }

            return customDataConfig?.IsDisable != true ? customDataConfig : null;
        }

        static async Task<CustomDataConfig> GetCustomDataConfigFromRegion(this ISynoRioConfigRepository synoRioConfigRepository)
        {
            CustomDataConfig customDataConfig = default;

            var customDataConfigs = await synoRioConfigRepository.GetRegionCustomDataConfigsAsync(false);

            // The != true test catches both a null dictionary and a missing country code. For
            // example, a country code absent from the dictionary falls back to the "Global" entry.
            if (customDataConfigs?.TryGetValue(LocalizationHelper.GetCurrentCountryCode(), out customDataConfig) != true)
                customDataConfigs?.TryGetValue("Global", out customDataConfig);

            return customDataConfig?.IsDisable != true ? customDataConfig : null;
        }

        public static async Task<CustomDataConfig> GetCustomDataConfigFromVirtualCardPointsProvider(this ISynoRioConfigRepository synoRioConfigRepository,
                                                                                                    string providerId,
                                                                                                    bool checkIsDisable = true,
                                                                                                    bool refreshProvider = true)
        {
            CustomDataConfig customDataConfig = default;

            // A null or empty providerId skips every repository call and returns null.
            if (!string.IsNullOrEmpty(providerId))
            {
                var virtualCardPointsAssignerProvider = await synoRioConfigRepository.GetVirtualCardPointsProviderConfigAsync(providerId, refreshProvider);

                // A provider with no CustomDataId gives nothing. The provider's IsDisable flag is
                // honoured only when checkIsDisable is true.
                if (!string.IsNullOrEmpty(virtualCardPointsAssignerProvider?.CustomDataId) && (!checkIsDisable || virtualCardPointsAssignerProvider?.IsDisable != true))
                {
                    var customDataConfigs = await synoRioConfigRepository.GetCustomDataConfigsAsync(false);

                    // ContainsKey guards the indexer, which would throw on a missing key.
                    if (customDataConfigs?.ContainsKey(virtualCardPointsAssignerProvider.CustomDataId) == true)
                    {
                        customDataConfig = customDataConfigs[virtualCardPointsAssignerProvider.CustomDataId];
                    }
                }
            }

            // The config's own IsDisable flag is applied whatever checkIsDisable says, so a
            // disabled config is still returned as null.
            return customDataConfig?.IsDisable != true ? customDataConfig : null;
        }

        public static async Task<string> GetGoogleIdToken(this IGoogleClientManager googleClientManager)
        {
            // The silent login runs only for a user who is already logged in, so the IdToken read
            // afterwards comes from that session. A user who is not logged in gets null at once.
            if (googleClientManager.IsLoggedIn)
            {
                await googleClientManager.SilentLoginAsync();
            }
            else
            {
                return null;
            }

            return googleClientManager.IdToken;
        }

        public static Dictionary<string, string> GetLanguageParam()
        {
            // Cached after the first call, so every caller shares one dictionary, and a language
            // change after that is not picked up.
            if (_languageParam == null) _languageParam = new Dictionary<string, string>
            {
                { "lang", LocalizationHelper.GetCurrentLanguageCode() }
            };

            return _languageParam;
        }
    }
}
