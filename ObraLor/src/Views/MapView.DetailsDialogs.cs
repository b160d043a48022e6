/*
 * Builds the dialog data shown for two kinds of tapped map items, synorio entries and waste pickup
 * managers, and holds the share handlers their share buttons call. Each builder fills a
 * RichDialogParameter with a title, body, image and a row of image buttons. Whether each button is
 * enabled is decided once, when the dialog is built, while each button's lambda reads the item
 * again when it is tapped. Button actions hand off to Xamarin.Essentials platform services
 * (dialer, email, browser, maps, share) and then log the matching event through _loggingService.
 * Incident-alert, verification and CO2 actions go to IncidentAlertHandler,
 * VerificationSystemHandler and the view model instead.
 */
using ObraLor.Models;
using ObraLor.ViewModels;
using ObraLor.Views.Base;
using RenraLin.Controls;
using RenraLin.Helpers;
using RenraLin.Services;
using Syncfusion.SfAutoComplete.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using static Syncfusion.SfAutoComplete.XForms.AutoComplete;

namespace ObraLor.Views
{
    public partial class MapView : SynoRioBaseView<MapViewModel>
    {

        /// <summary>
        /// Builds the details dialog for a tapped synorio. Each action button is disabled when
        /// the data it needs is missing. The share button is disabled when there is no share
        /// message template, so ShareSynoRio only runs when one is configured.
        /// </summary>
        private async Task<RichDialogParameter> GetSynoRioDialogParameter(SynoRioViewModel synoRio, TranslationsConfig translationsConfig, bool hasCO2Calculator, GeneralPreferences generalPreferences)
        {
            // The formatted body is awaited before the parameter is created, so the returned
            // object is already complete. translationsConfig is used only for this body.
            var details = await synoRio.SynoRioDetailsToFormattedString(translationsConfig);

            // The footer link always reports against the fixed GlobalSettings incident id, while
            // the alert button further down uses the item's own IncidentAlertId. An empty or null
            // ImageLink leaves the image unlinked. A non-empty ImageLink must be an absolute URI,
            // because the Uri constructor throws UriFormatException on a relative or malformed
            // string, and building the dialog would then fail.
            var parameter = new RichDialogParameter
            {
                Title = ObraLor.Resources.Localization.AppResources.ShowSynoRioDetailsTitle,
                BodyTitle = synoRio.Label,
                Body = details,
                ImageSourceUrl = synoRio.Image,
                ImageLink = !string.IsNullOrEmpty(synoRio.ImageLink) ? new Uri(synoRio.ImageLink) : null,
                ImageViewerEnabled = synoRio.ImageViewerEnabled,
                LinkText = ObraLor.Resources.Localization.AppResources.ShowSynoRioDetailsLinkText,
                LinkActionAsync = () => IncidentAlertHandler(synoRio.ToIncidentAlertItem(), GlobalSettings.SYNORIO_WRONDATA_INCIDENTALERTID),
                ImageActionButtons = new List<ImageActionButton>
                {
                    new ImageActionButton{ Image = ObraLor.Resources.SynoRioResources.CallIcon, IsDisable = string.IsNullOrWhiteSpace(synoRio.PhoneNumber), Action = () => {
                            // This button uses the synchronous Action slot because
                            // PhoneDialer.Open returns nothing to await. The number is read when
                            // the button is tapped, not when the dialog is built.
                            PhoneDialer.Open(synoRio.PhoneNumber);
                            // The event is logged after Open returns, so an exception from the
                            // dialer skips the call event.
                            _loggingService.LogCallEvent(synoRio.SynoRioItem);
                        }} ,
                    new ImageActionButton{ Image = ObraLor.Resources.SynoRioResources.EmailIcon, IsDisable = string.IsNullOrWhiteSpace(synoRio.Email), ActionAsync = async () => {
                            // The two nulls are the subject and body, so the composer opens with
                            // only the recipient filled in.
                            await Email.ComposeAsync(null, null, synoRio.Email);
                            // The email event is logged only once ComposeAsync completes without
                            // throwing.
                            _loggingService.LogEmailEvent(synoRio.SynoRioItem);
                        } },
                    new ImageActionButton{ Image = ObraLor.Resources.SynoRioResources.BrowserIcon, IsDisable = string.IsNullOrWhiteSpace(synoRio.Url), ActionAsync = async () => {
                            // Only a null Url skips both the launch and the log. Any other value
                            // goes straight to the Uri constructor.
                            if(synoRio.Url !=null)
                            {
                                await Xamarin.Essentials.Launcher.OpenAsync(new Uri(synoRio.Url));
                                // The visit event follows the awaited launch, so a failed launch
                                // is not logged.
                                _loggingService.LogVisitUrlEvent(synoRio.SynoRioItem);
                            }

                        } },
                    new ImageActionButton{ Image = ObraLor.Resources.SynoRioResources.NavigateIcon, IsDisable = synoRio.NavigateDisabled, ActionAsync = async () => {
                            // The label becomes the destination name shown by the maps app.
                            // NavigationMode.Default asks the app for directions rather than only
                            // a pin.
                            var options = new MapLaunchOptions { NavigationMode = NavigationMode.Default, Name = synoRio.Label };

                            await Xamarin.Essentials.Map.OpenAsync(synoRio.Latitude, synoRio.Longitude, options);
                            _loggingService.LogNavigationEvent(synoRio.SynoRioItem);
                        } },
                    new ImageActionButton{ Image = ObraLor.Resources.SynoRioResources.CalculatorIcon, IsDisable = synoRio.CO2Disabled || !hasCO2Calculator, ActionAsync = async () => await ViewModel.ShowCO2CalculatorPage(synoRio.Label, synoRio.SocialMediaAccount) },
                    new ImageActionButton{ Image = ObraLor.Resources.SynoRioResources.AlertIcon, IsDisable =string.IsNullOrEmpty(synoRio.SynoRioItem.IncidentAlertId), ActionAsync = () => IncidentAlertHandler(synoRio.ToIncidentAlertItem(), synoRio.SynoRioItem.IncidentAlertId)},
                    new ImageActionButton{ Image = ObraLor.Resources.SynoRioResources.QRCodeIcon, IsDisable =string.IsNullOrEmpty(synoRio.SynoRioItem.VerificationSystemId), ActionAsync = () => VerificationSystemHandler(new DTOs.VerificationSystemItem() { VerificationSystemId = synoRio.SynoRioItem.VerificationSystemId, SynoRioId = synoRio.Id, SynoRioLabel = synoRio.Label, SynoRioAddress = synoRio.Address, SynoRioLat = synoRio.Latitude, SynoRioLong = synoRio.Longitude, IsSynoRio = true })},
                    new ImageActionButton{ Image = ObraLor.Resources.SynoRioResources.ShareIcon, IsDisable = generalPreferences.ShareRecyclingSpotMessage?.Any() != true, ActionAsync = async() => await ShareSynoRio(synoRio, generalPreferences) } }
            };

            // This method only builds the parameter. Showing the dialog and running the button
            // actions happen wherever the caller passes the result.
            return parameter;
        }

        /// <summary>
        /// Formats the localized share template, appends the social media account when there is
        /// one, opens the system share sheet and then logs the share.
        /// </summary>
        private async Task ShareSynoRio(SynoRioViewModel synoRio, GeneralPreferences generalPreferences)
        {
            // The placeholders are {0} label, {1} address and {2} the name of the view model's
            // currently selected waste type, all read at tap time. For example, the template "{0},
            // {1}: {2}" with label "Depot A", address "Main St 5" and waste type "Glass" gives
            // "Depot A, Main St 5: Glass". A template that uses an index above 2 makes
            // string.Format throw FormatException.
            var message = string.Format(LocalizationHelper.GetLocalizedText(generalPreferences.ShareRecyclingSpotMessage), synoRio.Label, synoRio.Address, ViewModel.SelectedWasteType.Name);

            if (!string.IsNullOrEmpty(synoRio.SocialMediaAccount))
            {
                // Continuing the example, account "@depot" gives "Depot A, Main St 5: Glass -
                // @depot". A null or empty account adds nothing.
                message += $" - {synoRio.SocialMediaAccount}";
            }

            // RequestAsync returns no result, so the event that follows is logged whether or not
            // anything was actually sent.
            await Share.RequestAsync(new ShareTextRequest { Text = message });
            _loggingService.LogShareSynoRioEvent(synoRio.SynoRioItem);
        }

        /// <summary>
        /// This is the pickup-manager counterpart of the synorio dialog. It has no navigation
        /// button and no formatted body. The CO2 button depends only on the waste type, because no
        /// per-item CO2 flag is read here.
        /// </summary>
        private async Task<RichDialogParameter> GetWastePickupManagerDialogParameter(WastePickupManagerViewModel wastePickupManager, TranslationsConfig translationsConfig, bool hasCO2Calculator, GeneralPreferences generalPreferences)
        {
            // Reuses the synorio title and link-text resources. The body title comes from
            // Description, while the CO2 and share actions use Name.
            var parameter = new RichDialogParameter
            {
                Title = ObraLor.Resources.Localization.AppResources.ShowSynoRioDetailsTitle,
                BodyTitle = wastePickupManager.Description,
                Body = null,
                ImageSourceUrl = wastePickupManager.Image,
                ImageLink = null,
                LinkText = ObraLor.Resources.Localization.AppResources.ShowSynoRioDetailsLinkText,
                LinkActionAsync = () => IncidentAlertHandler(wastePickupManager.ToIncidentAlertItem(), wastePickupManager.Model?.IncidentAlertId),
                ImageActionButtons = new List<ImageActionButton>
                {
                    new ImageActionButton{ Image = ObraLor.Resources.SynoRioResources.CallIcon, IsDisable = string.IsNullOrWhiteSpace(wastePickupManager.PhoneNumber), Action = () => {
                            PhoneDialer.Open(wastePickupManager.PhoneNumber);
                            // Call, email and visit events for managers are logged against Model,
                            // the underlying item, rather than against the view model.
                            _loggingService.LogWastePickupManagerCallEvent(wastePickupManager.Model);
                        }} ,
                    new ImageActionButton{ Image = ObraLor.Resources.SynoRioResources.EmailIcon, IsDisable = string.IsNullOrWhiteSpace(wastePickupManager.Email), ActionAsync = async () => {
                            // As in the synorio dialog, only the recipient is filled in.
                            await Email.ComposeAsync(null, null, wastePickupManager.Email);
                            _loggingService.LogWastePickupManagerEmailEvent(wastePickupManager.Model);
                        } },
                    new ImageActionButton{ Image = ObraLor.Resources.SynoRioResources.BrowserIcon, IsDisable = string.IsNullOrWhiteSpace(wastePickupManager.Url), ActionAsync = async () => {
                            // Only a null Url skips the launch; whitespace is excluded solely by
                            // the disabled state.
                            if(wastePickupManager.Url !=null)
                            {
                                await Launcher.OpenAsync(new Uri(wastePickupManager.Url));
                                // Logged only after the awaited browser launch completes.
                                _loggingService.LogWastePickupManagerVisitUrlEvent(wastePickupManager.Model);
                            }

                        } },
                    new ImageActionButton{ Image = ObraLor.Resources.SynoRioResources.CalculatorIcon, IsDisable = !hasCO2Calculator, ActionAsync = async () => await ViewModel.ShowCO2CalculatorPage(wastePickupManager.Name, wastePickupManager.SocialMediaAccount) },
                    new ImageActionButton{ Image = ObraLor.Resources.SynoRioResources.AlertIcon, IsDisable =string.IsNullOrEmpty(wastePickupManager.Model.IncidentAlertId), ActionAsync = () => IncidentAlertHandler(wastePickupManager.ToIncidentAlertItem(), wastePickupManager.Model.IncidentAlertId)},
                    new ImageActionButton{ Image = ObraLor.Resources.SynoRioResources.QRCodeIcon, IsDisable =string.IsNullOrEmpty(wastePickupManager.Model.VerificationSystemId), ActionAsync = () => VerificationSystemHandler(new DTOs.VerificationSystemItem() { VerificationSystemId = wastePickupManager.Model.VerificationSystemId, WastePickupManagerId = wastePickupManager.Model.Id, IsWastePickupManager = true })},
                    new ImageActionButton{ Image = ObraLor.Resources.SynoRioResources.ShareIcon, IsDisable = generalPreferences.ShareRecyclingSpotMessage?.Any() != true, ActionAsync = async() => await ShareWastePickupManager(wastePickupManager, generalPreferences) } }
            };

            // As with the synorio builder, the caller decides when the dialog is shown.
            return parameter;
        }

        /// <summary>
        /// Follows the same share-sheet flow as ShareSynoRio, but logs through the pickup-manager
        /// share event with the underlying Model.
        /// </summary>
        private async Task ShareWastePickupManager(WastePickupManagerViewModel wastePickupManager, GeneralPreferences generalPreferences)
        {
            // Uses the same template and placeholder order as ShareSynoRio, with the manager's
            // Name in place of the label.
            var message = string.Format(LocalizationHelper.GetLocalizedText(generalPreferences.ShareRecyclingSpotMessage), wastePickupManager.Name, wastePickupManager.Address, ViewModel.SelectedWasteType.Name);

            if (!string.IsNullOrEmpty(wastePickupManager.SocialMediaAccount))
            {
                // With account "@team", a formatted message "Crew B, Dock 2: Glass" becomes "Crew
                // B, Dock 2: Glass - @team".
                message += $" - {wastePickupManager.SocialMediaAccount}";
            }

            await Share.RequestAsync(new ShareTextRequest { Text = message });
            // Logged once RequestAsync completes, and skipped if the share request throws.
            _loggingService.LogShareWastePickupManager(wastePickupManager.Model);
        }
    }
}
