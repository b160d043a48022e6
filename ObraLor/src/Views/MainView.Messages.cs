/*
 * Handles messages the main view model sends to its view by dispatching on the message type to
 * show rich dialogs, alerts or image-recognition results, scroll the favourites strip or set the
 * chosen city. The base view gets the first chance at every message, and only the types it
 * declines reach the switch here. The favourites dialog built for the first-time message calls
 * back into the view model through OnAddCurrentLocationToFav, which closes that same dialog when a
 * location is added.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using FFImageLoading;

using ObraLor.Controls;
using ObraLor.DTOs;
using ObraLor.Models;
using ObraLor.Services;
using ObraLor.Helpers;
using ObraLor.ViewModels;
using ObraLor.Views.Base;
using System.Collections.Generic;
using RenraLin.DTOs;
using RenraLin;
using RenraLin.Controls;
using RenraLin.Helpers;
using ObraLor.Resources;

namespace ObraLor.Views
{
    public partial class MainView: SynoRioBaseView<MainViewModel>
    {
        /// <summary>
        /// Runs as the location button's action in the first-time favourites dialog. The dialog is
        /// hidden only when the view model returns a location, so on a null result it stays open
        /// and the user can try again.
        /// </summary>
        async Task OnAddCurrentLocationToFav()
        {
            var loc = await ViewModel.AddCurrentLoctaionToFav(true);
            if (loc != null)
            {
                await favDialog.HideDialog(true);
            }
        }

        /// <summary>
        /// Returns true when the message was handled here or by the base view, and false for any
        /// type not listed in the switch.
        /// </summary>
        public override async Task<bool> ProcessMessageFromViewModel(ViewModelToViewMessage message)
        {
            if (await base.ProcessMessageFromViewModel(message))
                return true;
            switch (message.MessageType)
            {
                case ViewModelToViewMessages.RichDialog:
                    // The content is cast with "as", so a message without an InfoMessage shows no
                    // dialog but still counts as handled.
                    var infoMessage = message.Content as InfoMessage;
                    if (infoMessage != null)
                    {
                        // Both values are fetched before the dialog is built, so the buttons use
                        // the state read at this moment. For example, the points button stays
                        // disabled even if points assignment becomes enabled while the dialog is
                        // open.
                        var pointsAssigmentDisable = await ViewModel.IsPointsAssigmentDisabled();
                        var preferences = await ViewModel.GetPreferences();

                        await infoDialog.ShowDialog(
                            this,
                            () => Task.FromResult(
                                new RichDialogParameter()
                                {
                                    Title = infoMessage.RichDialog.Title,
                                    Body = infoMessage.RichDialog.Body,
                                    ImageSourceUrl = infoMessage.RichDialog.ImageUrl,
                                    ImageLink = infoMessage.RichDialog.ImageLinkUri,
                                    LinkText = infoMessage.RichDialog.LinkText,
                                    Link = infoMessage.RichDialog.LinkUri,
                                    ImageActionButtons = new List<ImageActionButton>
                                    {
                                        new ImageActionButton
                                        {
                                            // The dialog gets four action buttons, in this order:
                                            // email, share, points assignment and help.
                                            Image = SynoRioResources.EmailIcon,
                                            ActionAsync = async()=>
                                            {
                                                // Opens the mail composer with no subject or body,
                                                // addressed only to the fixed support recipient.
                                                await Xamarin.Essentials.Email.ComposeAsync(null, null, "info@support.example");
                                            }
                                        },
                                        new ImageActionButton
                                        {
                                            Image = SynoRioResources.ShareIcon,
                                            ActionAsync = async ()=>
                                            {
                                                // When there is no share text, or it is only
                                                // whitespace, the share button does nothing.
                                                if (!string.IsNullOrWhiteSpace(infoMessage.ShareMessage))
                                                    await Share.RequestAsync(new ShareTextRequest { Text = infoMessage.ShareMessage });
                                            }
                                        },
                                        new ImageActionButton
                                        {
                                            Image = SynoRioResources.QRCodeIcon,
                                            IsDisable = pointsAssigmentDisable,
                                            ActionAsync = ViewModel.ShowPointsAssigmentPage
                                        },
                                        new ImageActionButton
                                        {
                                            Image = SynoRioResources.HelpIcon,
                                            ActionAsync = async ()=>{
                                                // When the localized help URL is null, the tutorial
                                                // view is pushed onto the main page's navigation
                                                // stack instead of opening a browser.
                                                var helpURL = LocalizationHelper.GetLocalizedText(preferences.HelpUrl);
                                                if (helpURL != null)
                                                    await Launcher.OpenAsync(new Uri(helpURL));
                                                else
                                                    await Application.Current.MainPage.Navigation.PushAsync(new TutorialView());
                                            }
                                        },
                                    }
                                }),
                            false,
                            _loggingService);
                    }
                    break;
                // Children may be null, hence the null-conditional, and an empty strip means
                // nothing is scrolled.
                case ViewModelToViewMessages.AddedFav:
                    var lastFav = favs.Children?.LastOrDefault();
                    if (lastFav != null)
                    {
                        // The short delay gives the newly added favourite time to be laid out
                        // before the scroll targets it.
                        await Task.Delay(100);
                        await favsScroll.ScrollToAsync(lastFav, ScrollToPosition.MakeVisible, true);
                    }
                    break;
                case ViewModelToViewMessages.FavPermissions:
                    // The alert is awaited, so registration for the permissions starts only after
                    // the user dismisses it.
                    await this.DisplayAlert("FavPermissionsRequested");
                    await ViewModel.RegisterForFavPermissions();
                    break;
                case ViewModelToViewMessages.FavAddFirstTime:                
                    // Unlike the RichDialog case, the body here is passed as HTML, and AvoidHide
                    // comes from the DTO.
                    var rdd = message.Content as RichDialogDto;
                    if (rdd!=null)
                    {
                        await favDialog.ShowDialog(
                            this,
                            () => Task.FromResult(
                                new RichDialogParameter()
                                {
                                    Title = rdd.Title,
                                    BodyHtml = rdd.Body,
                                    LinkText = rdd.LinkText,
                                    Link = rdd.LinkUri,
                                    AvoidHide = rdd.AvoidHide,
                                    ImageActionButtons = new List<ImageActionButton>
                                    {
                                        new ImageActionButton {
                                            // This is the dialog's only button, and it adds the
                                            // current location through OnAddCurrentLocationToFav.
                                            Image = SynoRioResources.LocationIcon,
                                            ActionAsync = OnAddCurrentLocationToFav,
                                        },
                                    }
                                }),
                            false,
                            _loggingService
                            );
                    }
                    break;

                case ViewModelToViewMessages.FastModeFirstTime:
                    await this.DisplayAlert("WasteTypeRecognitionServiceFirstTime");
                    // Registration is recorded before fast mode starts. The command is fired
                    // without awaiting, so this handler returns without waiting for it to finish.
                    ViewModel.RegisterForIsFastModeFirstTime();
                    TaskHelper.SafeFireAndForget(ViewModel.ExecuteFastModeCommand());
                    break;

                case ViewModelToViewMessages.WasteTypeRecognitionServiceShowResults:
                    // Content of any other type is ignored, but the message still counts as
                    // handled.
                    if (message.Content is RenraLin.ImageRecognition.Models.ImageRecognitionResult result)
                    {
                        await this.DisplayImageRecognitionResults(result);
                    }
                    break;

                case ViewModelToViewMessages.CitiesAutocompleteLoadWithCity:
                    var newLocation = message.Content as SynoRioLocation;
                    if (newLocation != null)
                    {
                        // The same location is set on both the control and the view model. The
                        // drop-down is then closed and focus removed, so the suggestion list does
                        // not stay open over the chosen city.
                        autocomplete.SelectedItem = newLocation;
                        ViewModel.SelectedLocation = newLocation;
                        autocomplete.IsDropDownOpen = false;
                        autocomplete.Unfocus();
                    }
                    break;

                default:
                    // Returning false tells the caller that neither this view nor its base handled
                    // the message.
                    return false;
            }
            // Every listed case reaches this return, even when its content was missing or of the
            // wrong type.
            return true;
        }
    }
}
