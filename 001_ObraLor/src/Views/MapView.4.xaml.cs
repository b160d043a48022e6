using ObraLor.Resources;
using ObraLor.Resources.Localization;
using ObraLor.Services;
using ObraLor.Services.Impl;
using ObraLor.Util;
using ObraLor.ViewModels;
using RenraLin;
using RenraLin.Cache;
using RenraLin.Client;
using RenraLin.Constants;
using RenraLin.Controls;
using RenraLin.LocationProvider;
using RenraLin.Logging;
using RenraLin.Models;
using LegacyModels = RenraLin.Legacy.Models;
using MvvmHelpers;
using Rg.Plugins.Popup.Extensions;
using ObraLor.Views.Base;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xamanimation;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using RenraLin.Client.Backend;
using Syncfusion.DataSource;
using LocalUserCredential = RenraLin.Models.UserCredential;
using ModelClose = RenraLin.Models.Close;
using ModelOpened = RenraLin.Models.Opened;
using RenraLin.Client;
using ObraLor.CustomViewElements;
using ObraLor.LocalCache;

namespace ObraLor.Views {
	public partial class MapView : SynoRioBaseView<MapViewModel> {
		private async void OpenWazeRoutingAsync(object sender, EventArgs e) {
			// The loader stays visible for the whole using block and is released even when an
			// exception is caught.
			using (new ActivityIndicatorScope(customLoader, true)) {
				try {
					// Without a selected spot with non-empty coordinates the handler does nothing,
					// and the loader just flashes.
					if (wastePickupManager != null && !string.IsNullOrEmpty(wastePickupManager.Coordinates)) {
						var coordinates = GetWasetPickupCoordinates();
						// ToString() follows the current culture, which may use a comma as the
						// decimal separator. Commas are swapped for dots so the "lat,lng" pair
						// keeps a single comma between the two numbers; the same applies to every
						// routing URL below.
						var uri = new Uri($"waze://?ll={coordinates.Lat.ToString().Replace(",", ".")},{coordinates.Lng.ToString().Replace(",", ".")}&navigate=yes");
						// Tries the Waze app scheme first. TryOpenAsync returns false rather than
						// throwing when no app handles it, so that case goes to the web link.
						var launched = await Launcher.TryOpenAsync(uri);
						if (!launched) {
							// %2C is the URL-encoded comma between latitude and longitude in the
							// web form of the link.
							var url = $"https://www.waze.com/ul?ll={coordinates.Lat.ToString().Replace(",", ".")}%2C{coordinates.Lng.ToString().Replace(",", ".")}&navigate=yes&zoom=17";
							await AppLauncher.LaunchUriAsync(url);
						}
					}
				} catch (Exception exc) {
					await DisplayAlert(TranslateExtension.ErrorTitle, TranslateExtension.ErrorInternetConnection, SynoRioResources.Cancel);
					Microsoft.AppCenter.Crashes.Crashes.TrackError(exc);
				}
			}
		}

		private async void OpenMHGRoutingAsync(object sender, EventArgs e) {
			using (new ActivityIndicatorScope(customLoader, true)) {
				try {
					if (wastePickupManager != null && !string.IsNullOrEmpty(wastePickupManager.Coordinates)) {
						var coordinates = GetWasetPickupCoordinates();
						var url = $"https://www.google.com/maps/dir/?api=1&destination={coordinates.Lat.ToString().Replace(",", ".")},{coordinates.Lng.ToString().Replace(",", ".")}&travelmode=walking";
						await AppLauncher.LaunchUriAsync(url);
					}
				} catch {
					await DisplayAlert(TranslateExtension.ErrorTitle, TranslateExtension.ErrorInternetConnection, SynoRioResources.Cancel);
				}
			}
		}

		private async void OpenMGRoutingAsync(object sender, EventArgs e) {
			using (new ActivityIndicatorScope(customLoader, true)) {
				try {
					if (wastePickupManager != null && !string.IsNullOrEmpty(wastePickupManager.Coordinates)) {
						var coordinates = GetWasetPickupCoordinates();
						var url = $"https://www.google.com/maps/search/?api=1&query={coordinates.Lat.ToString().Replace(",", ".")},{coordinates.Lng.ToString().Replace(",", ".")}";
						await AppLauncher.LaunchUriAsync(url);
					}
				} catch {
					await DisplayAlert(TranslateExtension.ErrorTitle, TranslateExtension.ErrorInternetConnection, SynoRioResources.Cancel);
				}
			}
		}

		private async void OpenChroniconRoutingAsync(object sender, EventArgs e) {
			using (new ActivityIndicatorScope(customLoader, true)) {
				try {
					if (wastePickupManager != null && !string.IsNullOrEmpty(wastePickupManager.Coordinates)) {
						var coordinates = GetWasetPickupCoordinates();
						var url = $"https://www.google.com/maps/search/?api=1&query={coordinates.Lat.ToString().Replace(",", ".")},{coordinates.Lng.ToString().Replace(",", ".")}";
						await AppLauncher.LaunchUriAsync(url);
					}
				} catch {
					await DisplayAlert(TranslateExtension.ErrorTitle, TranslateExtension.ErrorInternetConnection, SynoRioResources.Cancel);
				}
			}
		}

		private async void OpenAppleMapsRoutingAsync(object sender, EventArgs e) {
			using (new ActivityIndicatorScope(customLoader, true)) {
				try {
					if (wastePickupManager != null && !string.IsNullOrEmpty(wastePickupManager.Coordinates)) {
						var coordinates = GetWasetPickupCoordinates();
						var url = $"http://maps.apple.com/?ll={coordinates.Lat.ToString().Replace(",", ".")},{coordinates.Lng.ToString().Replace(",", ".")}";
						await AppLauncher.LaunchUriAsync(url);
					}
				} catch {
					await DisplayAlert(TranslateExtension.ErrorTitle, TranslateExtension.ErrorInternetConnection, SynoRioResources.Cancel);
				}
			}
		}

		private async void OpenGoogleRoutingAsync(object sender, EventArgs e) {
			// Walking mode matches the travelmode=walking used in the Google Maps directions link.
			Xamarin.Essentials.MapLaunchOptions options = new Xamarin.Essentials.MapLaunchOptions {
				NavigationMode = Xamarin.Essentials.NavigationMode.Walking,
			};
			await Xamarin.Essentials.Map.OpenAsync(GetWasetPickupCoordinates().Lat, GetWasetPickupCoordinates().Lng, options);
		}

		private void RefreshMapData(object sender, EventArgs e) {
			// Nothing is reloaded until at least one manager has been loaded.
			if (listWastePickupManagers.Count == 0)
				return;

			HideInfoFrame(null, null);

			// oldLocation and currentPosition both move to the map center, so the reload treats
			// the current view as the new reference point.
			oldLocation = currentMapCenter;
			currentPosition = currentMapCenter;
			CleanGoogleMapAndReloadData();
		}

		private void GeoSearchValueChanged(object sender, Syncfusion.XForms.ComboBox.ValueChangedEventArgs e) {
			if (e.Value != null) {
				// Casts each item to Location and matches by Name, so a selected value with no
				// matching entry makes First throw.
				Location location = (Location)geositesList.First(d => ((Location)d).Name == (string)e.Value);

				StartLocationLoading();
				currentMapCenter = location.Center.AsPosition();
				// oldLocation is set before RefreshMapData, so the reload starts from the chosen
				// site and not the previous center.
				oldLocation = location.Center.AsPosition();
				RefreshMapData(null, null);
				RefreshLocation(null, null);

				// The suggestions are cleared after one pick, so the combo box starts empty for
				// the next search.
				geositesList = new List<GeoSite>();
				GeoSitesComboBox.ItemsSource = null;
			}
		}

		private void RefreshLocation(object sender, EventArgs e) {
			// loading is reset before the camera moves to the new center.
			loading = false;
			ChangeMap(currentMapCenter, zoom, true);
			StopLocationLoading();
		}

		private bool IsUserConnected() {
			return oauthManager.HasLoggedIn();
		}

		private static DataTemplate CreateSearchItemTemplate() {
			return new DataTemplate(() => {
				var icon = new FFImageLoading.Forms.CachedImage {
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.Center
				};
				// Binding paths are relative to each item. The label below reads "Item.Name", so
				// the item must expose an Item with a Name.
				icon.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "Icon");

				var name = new Xamarin.Forms.Label {
					Margin = new OnIdiom<Thickness> { Phone = new Thickness(0), Tablet = new Thickness(5, 0, 0, 0) },
					FontSize = new OnIdiom<double> {
						Phone = Device.GetNamedSize(NamedSize.Default, typeof(Xamarin.Forms.Label)),
						Tablet = Device.GetNamedSize(NamedSize.Medium, typeof(Xamarin.Forms.Label))
					},
					HorizontalOptions = LayoutOptions.StartAndExpand,
					LineBreakMode = LineBreakMode.TailTruncation,
					MaxLines = 1,
					VerticalOptions = LayoutOptions.Center,
					VerticalTextAlignment = TextAlignment.Center
				};
				name.SetBinding(Xamarin.Forms.Label.TextProperty, "Item.Name");

				return new StackLayout {
					Padding = new Thickness(5),
					Orientation = StackOrientation.Horizontal,
					Children = { icon, name }
				};
			});
		}

		private static DataTemplate CreatePinItemTemplate() {
			return new DataTemplate(() => {
				// Every pin property is bound, so the items must expose Address, Icon, Label and
				// Position.
				var pin = new Xamarin.Forms.GoogleMaps.Pin();
				pin.SetBinding(Xamarin.Forms.GoogleMaps.Pin.AddressProperty, "Address");
				pin.SetBinding(Xamarin.Forms.GoogleMaps.Pin.IconProperty, "Icon");
				pin.SetBinding(Xamarin.Forms.GoogleMaps.Pin.LabelProperty, "Label");
				pin.SetBinding(Xamarin.Forms.GoogleMaps.Pin.PositionProperty, "Position");
				return pin;
			});
		}

		private async Task<RichDialogParameter> CreateSynoRioRichDialogParameterAsync() {
			return new RichDialogParameter {
				Title = AppResources.ShowSynoRioDetailsTitle,
				BodyTitle = this.wastePickupManager.Name,
				Body = await this.wastePickupManager.GetDetailsToFormattedString(this.translationsConfig),
				ImageSourceUrl = this.wastePickupManager.Image,
				ImageViewerEnabled = this.wastePickupManager.ImageViewerEnabled,
				ImageLink = !string.IsNullOrEmpty(this.wastePickupManager.ImageLink) ? new Uri(this.wastePickupManager.ImageLink) : null,
				ImageActionButtons = new List<ImageActionButton> {
					new ImageActionButton {
						Image = SynoRioResources.CallIcon,
						IsDisable = string.IsNullOrWhiteSpace(this.wastePickupManager.PhoneNumber),
						Action = this.OpenPhoneCall
					} ,
					new ImageActionButton {
						Image = SynoRioResources.EmailIcon,
						IsDisable = string.IsNullOrWhiteSpace(this.wastePickupManager.Email),
						ActionAsync = this.OpenEmailClientAsync
					},
					new ImageActionButton {
						Image = SynoRioResources.BrowserIcon,
						IsDisable = string.IsNullOrWhiteSpace(this.wastePickupManager.Url),
						ActionAsync = this.OpenBrowserAsync
					},
					new ImageActionButton {
						Image = SynoRioResources.CalculatorIcon,
						IsDisable = this.wastePickupManager.CO2Disabled || !this.hasCO2Calculator,
						ActionAsync = this.ShowCO2CalculatorAsync
					},
					new ImageActionButton {
						Image = SynoRioResources.AlertIcon,
						IsDisable = string.IsNullOrEmpty(this.wastePickupManager.Model.IncidentAlertId),
						ActionAsync = this.ShowIncidentModalAsync
					},
					new ImageActionButton {
						Image = SynoRioResources.QRCodeIcon,
						IsDisable = string.IsNullOrEmpty(this.wastePickupManager.Model.VerificationSystemId),
						ActionAsync = this.ShowVerificationQRCodeAsync
					},
					new ImageActionButton
					{
						Image = SynoRioResources.ShareIcon,
						IsDisable = this.generalPreferences.ShareRecyclingSpotMessage == null || !this.generalPreferences.ShareRecyclingSpotMessage.Any(),
						ActionAsync = this.ShareSpotAsync
					}
				}
			};
		}

		private async void OnMapItemClickAsync(object sender, Syncfusion.DataSource.Events.GroupTapEventArgs e) {
			// The tapped group's key is the manager itself; it becomes the spot that every dialog
			// button acts on.
			this.wastePickupManager = (WastePickupManager)((CollectionViewGroup)e.Item).Key;

			// When there is no Model but there is an Id, a stub spot carrying only that Id is
			// attached, so the dialog's Model-based checks and lookups have an object to read.
			if (this.wastePickupManager.Model == null && !string.IsNullOrWhiteSpace(this.wastePickupManager.Id)) {
				this.wastePickupManager.Model = new RecyclingSpot().With(m => m.Id = this.wastePickupManager.Id);
			}

			await PopupNavigation.Instance.PushAsync(new RichDialog(
				await CreateSynoRioRichDialogParameterAsync()));
		}

		/// <summary>
		/// Open phone call
		/// </summary>
		private async void OpenPhoneCall() {

			// The call is started only after phone permission is granted; on refusal the handler
			// returns silently.
			bool isPermissionGranted = await this.Dependency.Resolve<IPermissionsService>().TryRequestPhonePermissionAsync();

			if (!isPermissionGranted) {
				return;
			}

			ViewModel.PhoneCall(this.wastePickupManager?.PhoneNumber);
		}

		/// <summary>
		/// Open browser from external links
		/// </summary>
		private async Task OpenBrowserAsync() {
			var logHelper = new LogHelper<MapView>(this.Dependency.Resolve<Microsoft.Extensions.Logging.ILogger<MapView>>());
			try {
				// A URL no app can open ends the action silently, with no message to the user.
				if (!await Launcher.CanOpenAsync(this.wastePickupManager?.Url)) {
					return;
				}

				await AppLauncher.LaunchUriAsync(this.wastePickupManager.Url, LaunchOptions.External);
			} catch (WebException wex) {
				// Errors are only logged; the user sees no alert from this action.
				logHelper.LogError($"WebException Error {wex.Status.ToString()} while trying to load url {this.wastePickupManager?.Url}.");
			} catch (Exception ex) {
				logHelper.LogError($"Exception Error {ex.StackTrace.ToString()} while trying to load url {this.wastePickupManager?.Url}.");
			}
		}

		/// <summary>
		/// Open email client
		/// </summary>
		private async Task OpenEmailClientAsync() {
			// With no e-mail set, this launches a bare "mailto:", but the dialog disables the
			// button in that case.
			await AppLauncher.LaunchUriAsync($"mailto:{this.wastePickupManager?.Email}");
		}

		private async Task ShowCO2CalculatorAsync() {
			// Guards against the calculator being unavailable even if the button was reached.
			if (!this.hasCO2Calculator) {
				return;
			}

			// The calculator gets the general preferences read fresh from the cache, not the copy
			// held in generalPreferences.
			var page = new SushiCO2Calculator(this.cache.GetObject<GeneralPreferences>(CacheKeys.GeneralPreferences));
			await App.Current.MainPage.Navigation.PushModalAsync(page);
		}

		private async Task ShowIncidentModalAsync() {
			// With no spot, Model or IncidentAlertId, nothing is fetched or shown.
			if (this.wastePickupManager != null && this.wastePickupManager.Model != null && this.wastePickupManager.Model.IncidentAlertId != null) {
				var service = this.Dependency.Resolve<ISynoRioIncidentAlertDetailService>();
				var incident = await service.GetAsync(this.wastePickupManager.Model.IncidentAlertId);
				if (incident == null) {
					// The error is suppressed while the view model is in a transaction.
					if (ViewModel != null && !ViewModel.IsInTransaction) {
						await DisplayAlert(TranslateExtension.ErrorTitle, TranslateExtension.ErrorInternetConnection, TranslateExtension.CRClose);
					}
				} else {
					var page = new IncidentAlertModal(this.wastePickupManager, this.Dependency.Resolve<ISynoRioLanguageResolver>(), this.translationsConfig);
					await App.Current.MainPage.Navigation.PushModalAsync(page);
				}
			} else {
				return;
			}
		}

		private async Task ShowVerificationQRCodeAsync() {
			var page = new VerificationModal(this.wastePickupManager, this.translationsConfig);
			await App.Current.MainPage.Navigation.PushModalAsync(page);
		}

		private void CloseAlertMessage() {
			// The flag is persisted in Preferences, so it remains set after the app restarts.
			Preferences.Set(CacheKeys.AppAlertAlreadyOpenedForUser, true);
			AlertMessage.IsVisible = false;
		}

		private async Task ShareSpotAsync() {
			var messageToShare = this.generalPreferences.ShareRecyclingSpotMessage.GetTranslation(TranslateExtension.CultureInfo);

			string translatedWasteName = string.Empty;

			if(this.wastePickupManager != null) {
				// WasteTypes is accessed with ?., so the awaited value must not be null.
				translatedWasteName = await this.wastePickupManager.WasteTypes?.GetTranslatedValues();
			}
			var titleToShare = $"{messageToShare} {translatedWasteName},";

			var detailsToShare = await this.wastePickupManager.GetDetailsToFormattedString(this.translationsConfig);
			// Address and timetable are found by matching label text in the formatted details.
			// Changing those labels where the details are built changes what gets shared here.
			var address = detailsToShare.Spans.FirstOrDefault(fs => fs.Text.Contains("Adresse :")).Text;
			var timeTable = detailsToShare.Spans.FirstOrDefault(fs => fs.Text.Contains("Horaire :")).Text;

			// Each part goes on its own line, with a blank line before the hosting URL.
			var bodyToShare = $"{this.wastePickupManager.Name}\n{address}\n{timeTable}\n\n{environment.HostingUrl}";

			Share.RequestAsync(new ShareTextRequest
			{
				Title = titleToShare,
				Subject = string.Empty,
				Text = bodyToShare
			});
		}
	}
}
