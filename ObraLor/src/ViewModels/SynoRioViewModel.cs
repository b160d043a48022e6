using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using ObraLor.DTOs;
using ObraLor.Helpers;
using ObraLor.Models;
using ObraLor.Resources;

namespace ObraLor.ViewModels
{
    /// <summary>
    /// Wraps one SynoRioItem for the map and detail views; position and icon are computed once at
    /// construction and never change afterwards.
    /// </summary>
    public class SynoRioViewModel
    {
        private readonly SynoRioItem _synoRio;
        private readonly Position _position;
        private readonly BitmapDescriptor _icon;

        /// <summary>
        /// synoRio must not be null, since its coordinates are read here; a null customMapConfig
        /// is passed straight on to GetCustomMapIcon.
        /// </summary>
        public SynoRioViewModel(SynoRioItem synoRio, CustomMapConfig customMapConfig = null)
        {
            _synoRio = synoRio;
            _position = new Position(synoRio.Latitude, synoRio.Longitude);
            _icon = SynoRioResources.GetCustomMapIcon(customMapConfig);
        }

        public SynoRioItem SynoRioItem => _synoRio;

        public string Id => _synoRio.Id;

        /// <summary>
        /// A null Label falls back to the address; an empty Label is kept as it is.
        /// </summary>
        public string Label => _synoRio.Label ?? _synoRio.Address;

        public string Address => _synoRio.Address;

        public string Description => _synoRio.Description;

        public string Image => _synoRio.Image;

        public string Url => _synoRio.Url;

        public string PhoneNumber => _synoRio.PhoneNumber;

        public string Email => _synoRio.Email;

        public double Latitude => _synoRio.Latitude;

        public double Longitude => _synoRio.Longitude;

        public Position Position => _position;

        public Xamarin.Forms.Maps.Position MapsPosition => new Xamarin.Forms.Maps.Position(Latitude, Longitude);

        public BitmapDescriptor Icon => _icon;

        public string SocialMediaAccount => _synoRio.SocialMediaAccount;

        /// <summary>
        /// Disabled unless CO2Enabled is explicitly true, and CO2Disabled == true wins over it:
        /// with both null, or both true, the calculator stays disabled.
        /// </summary>
        public bool CO2Disabled => _synoRio.CO2Disabled == true || !(_synoRio.CO2Enabled == true);

        /// <summary>
        /// A null flag counts as not disabled, so navigation is on by default.
        /// </summary>
        public bool NavigateDisabled => _synoRio.NavigateDisabled ?? false;

        public string ImageLink => _synoRio.ImageLink;

        /// <summary>
        /// A null flag counts as off, so the image viewer must be enabled explicitly.
        /// </summary>
        public bool ImageViewerEnabled => _synoRio.ImageViewerEnabled ?? false;

        public Task<FormattedString> SynoRioDetailsToFormattedString(TranslationsConfig translationsConfig = null)
        {
            // A combination of itemid|language to avoid issues when changing language.
            var itemId = $"{Id}|{RenraLin.Helpers.LocalizationHelper.GetCurrentLanguageCode()}";
            return ObraLor.Helpers.ViewModelsHelper.GetDetailsToFormattedString(Address, Description,
                                                     SynoRioItem.DescriptionIsLocalizedText, SynoRioItem.DescriptionHasLocalizedText,
                                                     translationsConfig, itemId);
        }

        /// <summary>
        /// Copies only identity and location, flagged as a synorio, so an incident can be
        /// reported against this point.
        /// </summary>
        public IncidentAlertItem ToIncidentAlertItem()
        {
            return new IncidentAlertItem
            {
                Id = Id,
                Label = Label,
                Address = Address,
                Latitude = Latitude,
                Longitude = Longitude,
                IsSynoRio = true
            };
        }
    }
}
