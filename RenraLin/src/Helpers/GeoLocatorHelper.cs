/*
 * Wraps Xamarin.Essentials geolocation and Xamarin.Forms.Maps geocoding. GetPositionAsync checks
 * location permission, and requests it if needed, before reading the device position; it reports
 * each kind of failure through optional callbacks and returns null. Address lookups share one
 * lazily created Geocoder and retry once on a "grpc failed" error. A Haversine distance and a (0,
 * 0) validity check complete the coordinate helpers.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace RenraLin.Helpers
{
    public static class GeoLocatorHelper
    {
        /// <summary>
        /// Created on the first geocoding call and shared by all later calls.
        /// </summary>
        private static Lazy<Geocoder> _geocoder = new Lazy<Geocoder>();

        /// <summary>
        /// Returns null on any failure and calls at most one callback: permission denied, location
        /// feature unsupported or disabled, or no position or another error; timeoutSeconds bounds
        /// the position request.
        /// </summary>
        public static async Task<Location> GetPositionAsync(Action gpsRequiredAction = null, Action gpsFailedAction = null, Action gpsPermissionsRequiredAction = null,
                                                            GeolocationAccuracy accuracy = GeolocationAccuracy.Best, double timeoutSeconds = 10)
        {
            Location location = null;

            try
            {
                var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                if (status != PermissionStatus.Granted)
                {
                    // Requests only when not already granted, so once permission is granted,
                    // repeated calls skip the request.
                    status = await RequestAsyncInternal<Permissions.LocationWhenInUse>();
                }

                if (status == PermissionStatus.Granted)
                {
                    location = await Geolocation.GetLocationAsync(new GeolocationRequest(accuracy, TimeSpan.FromSeconds(timeoutSeconds)));
                    if (location == null)
                    {
                        gpsFailedAction?.Invoke();
                    }
                }
                else
                {
                    gpsPermissionsRequiredAction?.Invoke();
                }
            }
            catch (Exception ex) when (ex is FeatureNotSupportedException || ex is FeatureNotEnabledException)
            {
                // Reached when the device lacks location support or it is switched off.
                gpsRequiredAction?.Invoke();
            }
            catch
            {
                // Any other error is treated as a failed position read.
                gpsFailedAction?.Invoke();
            }

            return location;
        }

        private static async Task<PermissionStatus> RequestAsyncInternal<TPermission>() where TPermission : Permissions.BasePermission, new()
        {
            // On iOS 14 or later the request is started without awaiting it, and the status is
            // polled every 50 ms until it leaves Unknown; on other platforms the request's own
            // result is returned.
            if (Device.RuntimePlatform == Device.iOS && DeviceInfo.Version.Major >= 14)
            {
                Permissions.RequestAsync<TPermission>();

                var status = PermissionStatus.Unknown;
                while ((status = await Permissions.CheckStatusAsync<TPermission>()) == PermissionStatus.Unknown)
                {
                    await Task.Delay(50);
                }

                return status;
            }
            else
            {
                return await Permissions.RequestAsync<TPermission>();
            }
        }

        /// <summary>
        /// Takes degrees and returns metres: (0, 0) to (0, 1) gives a of about 7.615e-5 and c of
        /// about 2 × 6371071 × 0.0087266, roughly 111,195 m.
        /// </summary>
        public static double GetHaversineDistance(double lat1, double long1, double lat2, double long2)
        {
            double R = 6371071;  // Radius of the earth in m
            
            // The order lat1 - lat2 does not matter, because the half-angle sine is squared.
            double dLat = (lat1 * (Math.PI / 180)) - (lat2 * (Math.PI / 180));
            double dLon = (long2 * (Math.PI / 180)) - (long1 * (Math.PI / 180));

            double R_lat_1 = lat1 * (Math.PI / 180);
            double R_lat_2 = lat2 * (Math.PI / 180);

            double a = Math.Pow(Math.Sin(dLat / 2), 2) +
                        Math.Pow(Math.Sin(dLon / 2), 2)
                        * Math.Cos(R_lat_1) * Math.Cos(R_lat_2);

            var c = 2 * R * Math.Asin(Math.Sqrt(a));

            return c;
        }

        public static async Task<Position?> GetGeoPosition(string address)
        {
            // A blank address returns null without calling the geocoder; otherwise the first match
            // is returned, or null if there is none.
            if (string.IsNullOrWhiteSpace(address)) { return null; }

            var positions = await GetGeoPositionFromAddressAsync(address);
            return positions?.FirstOrDefault();
        }

        public static async Task<System.Collections.Generic.IEnumerable<Position>> GetGeoPositionFromAddressAsync(string address)
        {
            System.Collections.Generic.IEnumerable<Position> positions;

            int errorStatus = 0;

            try
            {
                positions = await _geocoder.Value.GetPositionsForAddressAsync(address);
            }
            catch (Exception ex) when (ex.Message == "grpc failed")
            {
                // Only a message of exactly "grpc failed" is marked for one retry; any other error
                // returns null.
                errorStatus = 1;
                positions = null;
            }
            catch
            {
                positions = null;
            }

            if (errorStatus == 1)   // Retry
            {
                // The retry sits outside the try block, so a second failure propagates to the
                // caller.
                positions = await _geocoder.Value.GetPositionsForAddressAsync(address);
            }

            return positions;
        }

        public static async Task<System.Collections.Generic.IEnumerable<string>> GetAddressesForPositionAsync(Position position)
        {
            return await _geocoder.Value.GetAddressesForPositionAsync(position);
        }

        public static bool CheckIsValidGeoPosition(double latitude, double longitude)  // Note: Both latitude and longitude are 0.0 if the information cannot be obtained
        {
            // Only exactly (0, 0) is rejected; (0, 5) is accepted.
            return !(latitude == 0 && longitude == 0);
        }
    }
}
