/*
 * Exposes app-wide images, a banner, a control template, colours and map markers as static
 * properties, each built on first request and kept in a private static field. The image getters
 * load embedded PNG resources through this class's assembly. The banner, template and colours come
 * from Application.Current.Resources, so the application and its resource dictionary must exist
 * before first access. GetCustomMapIcon turns a CustomMapConfig into a map marker, built either
 * from base64 image data chosen by screen density or from a hex colour, and caches the outcome per
 * config Id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObraLor.Models;
using RenraLin.Banner.Control;
using RenraLin.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace ObraLor.Resources
{
    /// <summary>
    /// All members are static, so the class holds no instance state and every cache field lives as
    /// long as the process.
    /// </summary>
    public class SynoRioResources
    {
        #region variables
        public static ImageSource SynoRioImage
        {
            get
            {
                // Each getter uses the same coalesce-then-assign pattern: the resource is loaded
                // only while the field is null, and once it is set, later calls return the same
                // ImageSource instance.
                var image = _synoRioImage ??
                       ImageSource.FromResource("ObraLor.Resources.Images.synoRioAlpha.png", typeof(SynoRioResources));

                _synoRioImage = image;
                return image;
            }
        }

        public static ImageSource NavigateIcon
        {
            get
            {
                var image = _navigateImage ??
                       ImageSource.FromResource("ObraLor.Resources.Images.Navigate.png", typeof(SynoRioResources));

                _navigateImage = image;
                return image;
            }
        }

        public static ImageSource BrowserIcon
        {
            get
            {
                var image = _browserIcon ??
                       ImageSource.FromResource("ObraLor.Resources.Images.Browser.png", typeof(SynoRioResources));

                _browserIcon = image;
                return image;
            }
        }

        public static ImageSource CalculatorIcon
        {
            get
            {
                var image = _calculatorIcon ??
                       ImageSource.FromResource("ObraLor.Resources.Images.Calculator.png", typeof(SynoRioResources));

                _calculatorIcon = image;
                return image;
            }
        }

        public static Banner Banner
        {
            get
            {
                // Requires "SynoRioBanner" to be present in application resources; a missing key
                // throws on first access and nothing is cached.
                var banner = _banner ?? (Banner)Application.Current.Resources["SynoRioBanner"];
                _banner = banner;
                return banner;
            }
        }

        public static ControlTemplate SynoRioTemplate
        {
            get
            {
                // Cached like the banner; the cast also throws if the entry exists but is not a
                // ControlTemplate.
                var template = _synoRioTemplate ?? (ControlTemplate)Application.Current.Resources["SynoRioTemplate"];
                _synoRioTemplate = template;
                return template;
            }
        }

        /// <summary>
        /// Unlike its neighbours, this colour is not cached, so each read looks up the resource
        /// again and reflects any later change to that dictionary entry.
        /// </summary>
        public static Color AccentBackgroundColor => (Color)Application.Current.Resources["AccentBackgroundColor"];

        public static ImageSource CallIcon
        {
            get
            {
                var image = _callIcon ??
                       ImageSource.FromResource("ObraLor.Resources.Images.Call.png", typeof(SynoRioResources));

                _callIcon = image;
                return image;
            }
        }

        public static ImageSource EmailIcon
        {
            get
            {
                var image = _emailIcon ??
                       ImageSource.FromResource("ObraLor.Resources.Images.Email.png", typeof(SynoRioResources));

                _emailIcon = image;
                return image;
            }
        }

        public static ImageSource LocationIcon
        {
            get
            {
                var image = _locationIcon ??
                       ImageSource.FromResource("ObraLor.Resources.Images.Location.png", typeof(SynoRioResources));

                _locationIcon = image;
                return image;
            }
        }

        public static ImageSource AlertIcon
        {
            get
            {
                var image = _alertIcon ??
                       ImageSource.FromResource("ObraLor.Resources.Images.Alert.png", typeof(SynoRioResources));

                _alertIcon = image;
                return image;
            }
        }

        public static ImageSource ShareIcon
        {
            get
            {
                var image = _shareIcon ??
                       ImageSource.FromResource("ObraLor.Resources.Images.Share.png", typeof(SynoRioResources));

                _shareIcon = image;
                return image;
            }
        }

        public static ImageSource QRCodeIcon
        {
            get
            {
                var image = _qrCodeIcon ??
                       ImageSource.FromResource("ObraLor.Resources.Images.QRCode.png", typeof(SynoRioResources));

                _qrCodeIcon = image;
                return image;
            }
        }

        public static ImageSource HelpIcon
        {
            get
            {
                var image = _helpIcon ??
                       ImageSource.FromResource("ObraLor.Resources.Images.Help.png", typeof(SynoRioResources));

                _helpIcon = image;
                return image;
            }
        }

        public static ImageSource FilterIcon
        {
            get
            {
                var image = _filterIcon ??
                       ImageSource.FromResource("ObraLor.Resources.Images.Filter.png", typeof(SynoRioResources));

                _filterIcon = image;
                return image;
            }
        }

        public static ImageSource FilterAppliedIcon
        {
            get
            {
                var image = _filterAppliedIcon ??
                       ImageSource.FromResource("ObraLor.Resources.Images.FilterApplied.png", typeof(SynoRioResources));

                _filterAppliedIcon = image;
                return image;
            }
        }

        public static BitmapDescriptor MapIcon
        {
            get
            {
                // The marker is tinted with the "AccentColor" resource as it stands at first
                // access. Because the descriptor is then cached, a later change to that resource
                // does not recolour it.
                var image = _mapIcon ?? BitmapDescriptorFactory.DefaultMarker((Color)Application.Current.Resources["AccentColor"]);
                _mapIcon = image;
                return image;
            }
        }

        /// <summary>
        /// Returns null without touching the cache when the config or its Id is null. A cached
        /// entry, including a cached null, is returned as is, so a config whose image failed to
        /// decode is not retried for the same Id.
        /// </summary>
        public static BitmapDescriptor GetCustomMapIcon(CustomMapConfig customMapConfig)
        {
            BitmapDescriptor customMapIcon = null;

            if (customMapConfig?.Id != null && !_customMapIcons.TryGetValue(customMapConfig.Id, out customMapIcon))
            {
                // Image data takes precedence over Color, so a config carrying both uses the
                // image.
                if (customMapConfig?.Image?.Any() == true)
                {
                    // The display density is rounded to a whole number to form the lookup key, so
                    // a density of 2.625 gives "density_3". Math.Round uses banker's rounding by
                    // default, so 2.5 gives "density_2".
                    var key = $"density_{Math.Round(DeviceDisplay.MainDisplayInfo.Density)}";

                    if (customMapConfig.Image.TryGetValue(key, out var image))
                    {
                        // The entry is decoded as base64 image bytes. Null is passed as the
                        // fallback value, so a bad string or an undecodable image leaves the
                        // marker null.
                        customMapIcon = Helper.ReturnDefaultOnException(() => 
                            BitmapDescriptorFactory.FromStream(new MemoryStream(Convert.FromBase64String(image))), null);
                    }
                    else
                    {
                        // When there is no entry for this density, the first entry the dictionary
                        // enumerates is used, whatever density it was made for.
                        customMapIcon = Helper.ReturnDefaultOnException(() =>
                            BitmapDescriptorFactory.FromStream(new MemoryStream(
                                Convert.FromBase64String(customMapConfig.Image.First().Value))), null);
                    }
                }
                else if (!string.IsNullOrEmpty(customMapConfig?.Color))
                {
                    // Color must be a hex string that Color.FromHex accepts; null is the fallback
                    // if building the marker throws.
                    customMapIcon = Helper.ReturnDefaultOnException(() =>
                        BitmapDescriptorFactory.DefaultMarker(Color.FromHex(customMapConfig.Color)), null);
                }

                // The result is stored even when it is null, which happens when neither the image
                // nor the colour produced a marker.
                _customMapIcons[customMapConfig.Id] = customMapIcon;
            }

            return customMapIcon;
        }
        #endregion

        #region members
        private static ImageSource _synoRioImage;
        private static ImageSource _navigateImage;
        private static ImageSource _browserIcon;
        private static ImageSource _calculatorIcon;
        private static Banner _banner;
        private static ControlTemplate _synoRioTemplate;
        private static ImageSource _callIcon;
        private static ImageSource _emailIcon;
        private static ImageSource _locationIcon;
        private static ImageSource _alertIcon;
        private static ImageSource _shareIcon;
        private static ImageSource _qrCodeIcon;
        private static ImageSource _helpIcon;
        private static ImageSource _filterIcon;
        private static ImageSource _filterAppliedIcon;
        private static BitmapDescriptor _mapIcon;
        /// <summary>
        /// Keyed by CustomMapConfig.Id. Entries are never removed, so a changed config that keeps
        /// the same Id keeps its first marker.
        /// </summary>
        private static Dictionary<string, BitmapDescriptor> _customMapIcons = new Dictionary<string, BitmapDescriptor>();
        #endregion
    }
}
