/*
 * Wraps a waste pickup manager model for binding, passing most of its fields straight through.
 * Nullable flags and the aspect text are turned into plain values for the view. It also builds
 * formatted details text through a shared helper, using a translations key made from the id and
 * the current language. It can also turn the manager into an incident alert item that carries its
 * coordinates.
 */
using System.Threading.Tasks;
using ObraLor.DTOs;
using ObraLor.Helpers;
using ObraLor.Models;
using Xamarin.Forms;

namespace ObraLor.ViewModels
{
    public class WastePickupManagerViewModel
    {
        private readonly WastePickupManager _wastePickupManager;

        public WastePickupManagerViewModel(WastePickupManager wastePickupManager)
        {
            _wastePickupManager = wastePickupManager;
        }

        public WastePickupManager Model => _wastePickupManager;

        public string Id => _wastePickupManager.Id;
        public string Name => _wastePickupManager.Name;
        public string Address => _wastePickupManager.Address;
        public string Summary => _wastePickupManager.Summary;
        public string SynoRioId => _wastePickupManager.SynoRioId;
        public string Description => _wastePickupManager.Description;
        public string Image => _wastePickupManager.Image;
        /// <summary>
        /// A null flag on the model counts as false.
        /// </summary>
        public bool ImageViewerEnabled => _wastePickupManager.ImageViewerEnabled ?? false;
        /// <summary>
        /// Enum.TryParse is case-sensitive here, so an aspect name that doesn't match exactly, or a
        /// null one, falls back to AspectFit.
        /// </summary>
        public Aspect ImageAspect => System.Enum.TryParse(_wastePickupManager.ImageAspect, out Aspect imageAspect)
            ? imageAspect : Aspect.AspectFit;

        public string ImageLink => _wastePickupManager.ImageLink;
        public string Url => _wastePickupManager.Url;
        public string PhoneNumber => _wastePickupManager.PhoneNumber;
        public string Email => _wastePickupManager.Email;
        public string SocialMediaAccount => _wastePickupManager.SocialMediaAccount;
        /// <summary>
        /// True unless the model flag is exactly true, so a null CO2Enabled counts as disabled.
        /// </summary>
        public bool CO2Disabled => _wastePickupManager.CO2Enabled != true;

        public Task<FormattedString> GetDetailsToFormattedString(TranslationsConfig translationsConfig = null)
        {
            // For id 42 and language code en this gives WastePickupManager|42|en, so the key
            // differs per manager and per language.
            var translationsId = $"WastePickupManager|{Id}|{RenraLin.Helpers.LocalizationHelper.GetCurrentLanguageCode()}";

            return ViewModelsHelper.GetDetailsToFormattedString(
                Address,
                Description,
                Model.DescriptionIsLocalizedText,
                Model.DescriptionHasLocalizedText,
                translationsConfig,
                translationsId);
        }

        /// <summary>
        /// Copies the identity, label, address and coordinates, and always sets
        /// IsWastePickupManager to true for items built here.
        /// </summary>
        public IncidentAlertItem ToIncidentAlertItem()
        {
            return new IncidentAlertItem
            {
                Id = Id,
                Label = Name,
                Address = Address,
                Latitude = _wastePickupManager.Latitude,
                Longitude = _wastePickupManager.Longitude,
                IsWastePickupManager = true
            };
        }
    }
}
