/*
 * Runs a map screen that loads spots and waste pickup managers for the region the map shows, and
 * reacts to the view model's messages. A load can come from a message carrying a location, from
 * the visible region drifting too far from the last loaded one, or from recovering the connection;
 * each load records its region in _currentCoordinates for the next drift check. Tapping a pin or
 * selecting a manager opens a details dialog. Two panels, the managers list and the filter
 * options, slide in and out with shared fade and translate animations. Incident alerts and
 * verification systems are dispatched from per-item configuration.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamanimation;
using System.Linq;
using System.Collections.Generic;
using System;
using ObraLor.ViewModels;
using ObraLor.Views.Base;
using ObraLor.Helpers;
using ObraLor.Resources.Localization;
using ObraLor.Models;
using RenraLin.Helpers;
using RenraLin.Controls;
using RenraLin.DTOs;
using ObraLor.DTOs;
using ObraLor.Abstractions.Services;
using System.Globalization;
using RenraLin.Logging.Abstractions;
using System.ComponentModel;
using Xamarin.Essentials;
using System.Threading.Tasks;
using Xamarin.Forms.GoogleMaps;

namespace ObraLor.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MapView : SynoRioBaseView<MapViewModel>
	{
		/// <summary>
		/// Xamanimation takes durations as strings. This value is shared by the show and close
		/// animations of both the managers panel and the filter panel.
		/// </summary>
		private const string WASTEPICKUPMANAGERSPANEL_TRANSITION_DURATION = "250";

		/// <summary>
		/// Null until the first LoadSynoRios completes, so map moves before any load trigger
		/// nothing.
		/// </summary>
		private BoundingCoordinates _currentCoordinates = default(BoundingCoordinates);
		private bool _isReloadingSynoRios = false;

		/// <summary>
		/// Keeps a region change that arrives while the filter panel is closing from starting a
		/// second close.
		/// </summary>
		private bool _isClosingFilterOptionsPanel = false;
		private bool _disableChipClicked = false;
		private bool _isFirstFilterSelectionChanged = true;

		public MapView(ObraLor.Abstractions.Services.ILoggingService loggingService = null) : base(loggingService)
		{
			InitializeComponent();
			// Each list cell's template receives this view as a parent value.
			wastePickupManagersList.ItemTemplate = new DataTemplate(new WastePickupManagerTemplate { parentValues = new object[] { this } }.LoadDataTemplate);
			synoRioMap.UiSettings.ZoomControlsEnabled = false;
			synoRioMap.PropertyChanged += SynoRioMap_PropertyChanged;
			// Init does not await the permission check it starts, so the constructor returns
			// before location permissions are known.
			TaskHelper.SafeFireAndForget(Init(), null);
		}

		private async Task Init()
		{
			TaskHelper.SafeFireAndForget(CheckLocationPermissionsForMap(), null);
		}

		private void SynoRioMap_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			TaskHelper.SafeFireAndForget(SynoRioMapPropertyChangedHandler(e.PropertyName), null);
		}

		private async Task SynoRioMapPropertyChangedHandler(string propertyName)
		{
			// Reacts only to VisibleRegion changes while the map is shown and after a first load
			// has set _currentCoordinates. _isReloadingSynoRios keeps region changes that arrive
			// during a load from starting a second one.
			if (!_isReloadingSynoRios && synoRioMap.IsVisible && propertyName == "VisibleRegion" && synoRioMap.VisibleRegion != null && _currentCoordinates != null)
			{
				var region = MapHelper.CalculateBoundingCoordinates(synoRioMap.VisibleRegion);

				// Reloads only when the new region has drifted more than half the loaded region's
				// size. For example, with Size 2, a distance of 0.8 keeps the loaded spots, while
				// a distance of 1.5 reloads.
				if (_currentCoordinates.Distance(region) > (_currentCoordinates.Size / 2))
				{
					// The flag is cleared even when LoadSynoRios throws, so later map moves load again.
					_isReloadingSynoRios = true;
					try
					{
						await LoadSynoRios(region);
					}
					finally
					{
						_isReloadingSynoRios = false;
					}
				}

				// Any qualifying region change, whether or not it reloaded, also closes an open
				// filter panel.
				if (filterOptionsPanel.IsVisible && !_isClosingFilterOptionsPanel)
				{
					_isClosingFilterOptionsPanel = true;
					await CloseFilterOptionsPanel();
					_isClosingFilterOptionsPanel = false;
				}
			}
		}

		private MapViewModel MapViewModel
		{
			get
			{
				// Throws ArgumentNullException instead of returning null when no view model is
				// bound.
				return ViewModel ?? throw new ArgumentNullException("MapViewModel");
			}
		}

		private async Task MoveMapToRegionAndLoadItems(Position position, double? distanceFromCenter = null)
		{
			var region = await MoveMapToRegion(position, distanceFromCenter);
			var items = await LoadSynoRios(region);
			// A spot opens its details only if its coordinates equal the requested position
			// exactly.
			var item = items?.FirstOrDefault(i => i.Longitude == position.Longitude && i.Latitude == position.Latitude);
			if (item != null)
			{
				await ShowSynoRioDetails(item);
			}
		}

		private async Task<BoundingCoordinates> MoveMapToRegion(Position position, double? distanceFromCenter = null)
		{
			if (!synoRioMap.IsVisible)
			{
				synoRioMap.IsVisible = true;
			}

			// On Android only, it waits 10 ms after the visibility change before moving the map.
			// Other platforms move at once.
			if (Device.RuntimePlatform == Device.Android)
			{
				await Task.Delay(10);
			}

			MapSpan mapSpan;

			if (distanceFromCenter != null)
			{
				// For example, a distanceFromCenter of 5 passes 5 and 0.03 to MapHelper. Without a
				// distance, the global default is used.
				var latitude = 0.006 * distanceFromCenter.Value;
				mapSpan = MapHelper.MoveMapToRegion(synoRioMap, position, distanceFromCenter.Value, latitude);
			}
			else
			{
				mapSpan = MapHelper.MoveMapToRegion(synoRioMap, position, GlobalSettings.DISTANCE_FROM_CENTER);
			}

			// The returned bounds come from the span requested, not from the map's VisibleRegion,
			// which may not have updated yet.
			return MapHelper.CalculateBoundingCoordinates(mapSpan);
		}

		private async Task<List<SynoRioViewModel>> LoadSynoRios(BoundingCoordinates coordinates)
		{
			var result = await MapViewModel.LoadSynoRiosAndWastePickupManagers(coordinates);
			// _currentCoordinates is set only after the load finishes, so the drift check in
			// SynoRioMapPropertyChangedHandler always compares against the region whose spots
			// were last loaded.
			_currentCoordinates = coordinates;
			return result;
		}

		public override async Task<bool> ProcessMessageFromViewModel(ViewModelToViewMessage message)
		{
			var result = await base.ProcessMessageFromViewModel(message);

			switch (message.MessageType)
			{
				case ViewModelToViewMessageType.LoadSynoRios:
					// If the content is a Location, the map moves there and loads around it. Any
					// other content reloads the region currently visible.
					if (message.Content is ObraLor.DTOs.Location location)
					{
						Position position = new Position(location.Latitude, location.Longitude);
						await MoveMapToRegionAndLoadItems(position, location.DistanceFromCenter);
					}
					else
					{
						await RefreshCurrentView();
					}
					// Messages handled here report true. Other message types keep the base class's
					// result.
					result = true;
					break;
				case ViewModelToViewMessageType.FadeOutWrongWasteTypeLabel:
					// Fades the label out while sliding it up by its HeightRequest over 1000 ms,
					// then hides it.
					await Task.WhenAll
					(
						wasteTypeWrongSelection.Animate(new FadeToAnimation { Duration = "1000", Opacity = 0 }),
						wasteTypeWrongSelection.Animate(new TranslateToAnimation { Duration = "1000", TranslateY = -wasteTypeWrongSelection.HeightRequest })
					);
					wasteTypeWrongSelection.IsVisible = false;
					result = true;
					break;
				case ViewModelToViewMessageType.CloseWastePickupManagersPanel:
					await CloseWastePickupManagersPanel();
					result = true;
					break;
				case ViewModelToViewMessageType.ShowWastePickupManagersPanel:
					await ShowWastePickupManagersPanel();
					result = true;
					break;
				case ViewModelToViewMessageType.CloseFilterOptionsPanel:
					await CloseFilterOptionsPanel();
					result = true;
					break;
			}

			return result;
		}

		/// <summary>
		/// Tapping a pin and tapping its info window both lead to the same handler.
		/// </summary>
		private void Pin_Clicked(object sender, PinClickedEventArgs e)
		{
			PinClickedHandler(e.Pin);
		}

		private void Pin_Clicked(object sender, InfoWindowClickedEventArgs e)
		{
			PinClickedHandler(e.Pin);
		}

		private void PinClickedHandler(Pin pin)
		{
			// synoRio is null when the pin's BindingContext is not a SynoRioViewModel. The
			// logging call dereferences it, so every pin on this map is expected to carry one.
			var synoRio = pin.BindingContext as SynoRioViewModel;
			TaskHelper.SafeFireAndForget(ShowSynoRioDetails(synoRio));

			if (filterOptionsPanel.IsVisible)
			{
				TaskHelper.SafeFireAndForget(CloseFilterOptionsPanel());
			}

			_loggingService.LogSeeSynoRioDetailsEvent(synoRio.SynoRioItem);
		}

		private async Task ShowSynoRioDetails(SynoRioViewModel synoRio)
		{
			// All three values are fetched before the dialog opens, and the lambda captures them
			// to build the dialog parameter when ShowDialog calls it.
			bool hasCO2Calculator = await base.ViewModel.WasteTypeHasCO2Calculator();
			TranslationsConfig translationsConfig = await base.ViewModel.GetTranslationsConfig();
			GeneralPreferences generalPreferences = await ViewModel.GeneralPreferences();

			TaskHelper.SafeFireAndForget(synoRioDialog.ShowDialog(this, () => GetSynoRioDialogParameter(synoRio, translationsConfig, hasCO2Calculator, generalPreferences), true, _loggingService));
		}

		private async Task IncidentAlertHandler(IncidentAlertItem item, string incidentAlertId)
		{
			var incidentAlertConfig = await ViewModel.GetIncidentAlertConfig(incidentAlertId);
			// The service counts as unavailable when there is no configuration, when it is
			// disabled, or when it has no invocation value.
			if (incidentAlertConfig == null || (incidentAlertConfig.IsDisable == true) || string.IsNullOrWhiteSpace(incidentAlertConfig.InvokationValue))
			{
				await Utils.DisplayAlert(this, "ServiceNotAvailable");
				return;
			}
			string reason = null;
			// With display actions, the user must choose one. Choosing Cancel or getting a blank
			// result ends the flow with no alert sent.
			if (incidentAlertConfig.DisplayActions?.Any() == true)
			{
				var displayActionsResult = await DisplayActionSheet(AppResources.IncidentAlertDisplayActionsTitle, AppResources.Cancel, null, incidentAlertConfig.DisplayActions.GetLocalizedObject().ToArray());
				if (displayActionsResult == AppResources.Cancel || string.IsNullOrWhiteSpace(displayActionsResult))
				{
					return;
				}
				reason = displayActionsResult;
			}

			if (incidentAlertConfig.DisplayPromptAction?.Any() == true)
			{
				var displayPrompAction = incidentAlertConfig.DisplayPromptAction.GetLocalizedObject();

				// The prompt appears when no action was chosen or when the chosen action equals
				// the trigger value. For example, with actions A and B and trigger B, picking A
				// sends A as the reason, and picking B asks for free text instead.
				if (reason == null || reason == displayPrompAction.DisplayActionTriggerValue)
				{
					reason = await DisplayPromptAsync(AppResources.IncidentAlertDisplayActionsTitle, displayPrompAction.Title, AppResources.Ok, AppResources.Cancel);
					if (string.IsNullOrWhiteSpace(reason))
					{
						await Utils.DisplayAlert(this, "IncidentAlertEmptyReason");
						return;
					}
				}
			}

			// Email takes priority over website, and website over business rule. If none is
			// flagged, nothing is sent after the dialogs.
			if (incidentAlertConfig.IsEmail == true)
			{
				// Subject placeholders {0} and {1} take the item's Id and Label. The body adds the
				// address, latitude, longitude and reason as {2} to {5}. Coordinates use the
				// invariant culture, so 41.38 is never written as 41,38.
				string subject = string.Format(incidentAlertConfig.EmailSubject.GetLocalizedText(), item.Id, item.Label);
				string body = string.Format(incidentAlertConfig.EmailBody.GetLocalizedText(), item.Id, item.Label, item.Address, item.Latitude.ToString(CultureInfo.InvariantCulture), item.Longitude.ToString(CultureInfo.InvariantCulture), reason);
				await Email.ComposeAsync(subject, body, incidentAlertConfig.InvokationValue);
				// The event is logged once ComposeAsync returns. The business-rule branch logs
				// nothing here.
				_loggingService.LogWarningAlertSentEvent(incidentAlertConfig.Id);
			}
			else if (incidentAlertConfig.IsWebsite == true)
			{
				// The website target is a format string that takes the same arguments as the
				// e-mail body, the texts escaped for a link.
				await Launcher.OpenAsync(string.Format(incidentAlertConfig.InvokationValue, Uri.EscapeDataString(item.Id ?? ""), Uri.EscapeDataString(item.Label ?? ""), Uri.EscapeDataString(item.Address ?? ""), item.Latitude.ToString(CultureInfo.InvariantCulture), item.Longitude.ToString(CultureInfo.InvariantCulture), Uri.EscapeDataString(reason ?? "")));
				_loggingService.LogWarningAlertSentEvent(incidentAlertConfig.Id);
			}
			else if (incidentAlertConfig.IsBusinessRule == true)
			{
				await ViewModel.InvokeIncidentAlertBusinessRule(incidentAlertConfig, item, reason);
			}
		}

		private async Task VerificationSystemHandler(VerificationSystemItem item)
		{
			var verificationSystemConfig = await ViewModel.GetVerificationSystemConfig(item.VerificationSystemId);
			// Uses the same availability rule as incident alerts, with the endpoint in place of
			// the invocation value.
			if (verificationSystemConfig == null || (verificationSystemConfig.IsDisable == true) || string.IsNullOrWhiteSpace(verificationSystemConfig.Endpoint))
			{
				await Utils.DisplayAlert(this, "ServiceNotAvailable");
				return;
			}
			await ViewModel.InvokeVerificationSystem(verificationSystemConfig, item);
		}

		private async Task ShowWastePickupManagerDetails(WastePickupManagerViewModel wastePickupManager)
		{
			bool hasCO2Calculator = await base.ViewModel.WasteTypeHasCO2Calculator();
			TranslationsConfig translationsConfig = await base.ViewModel.GetTranslationsConfig();
			GeneralPreferences generalPreferences = await ViewModel.GeneralPreferences();

			TaskHelper.SafeFireAndForget(synoRioDialog.ShowDialog(this, () => GetWastePickupManagerDialogParameter(wastePickupManager, translationsConfig, hasCO2Calculator, generalPreferences), true, _loggingService));
		}

		private async Task CheckLocationPermissionsForMap()
		{
			// The map's own-location layer follows the result of the permission check.
			synoRioMap.MyLocationEnabled = await Utils.CheclLocationPermissions();
		}

		private void WasteTypeWrongSelection_Tapped(object sender, EventArgs e)
		{
			// Tapping the wrong-selection warning opens the waste type dropdown.
			wasteTypes.IsDropDownOpen = true;
		}

		private async Task RefreshCurrentView()
		{
			// VisibleRegion is null until the map has a region, and in that case no load happens.
			if (synoRioMap.VisibleRegion != null)
			{
				await LoadSynoRios(MapHelper.CalculateBoundingCoordinates(synoRioMap.VisibleRegion));
			}
		}

		protected override async Task InitializeAfterRecoveringConnection()
		{
			await RefreshCurrentView();
		}

		private void WastePickupManagers_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			TaskHelper.SafeFireAndForget(WastePickupManagersSelectionChangedHandler());
		}

		private async Task WastePickupManagersSelectionChangedHandler()
		{
			if (wastePickupManagersList.SelectedItem is WastePickupManagerViewModel wastePickupManager)
			{
				TaskHelper.SafeFireAndForget(ShowWastePickupManagerDetails(wastePickupManager));
				_loggingService.LogSeeWastePickupManagerDetailsEvent(wastePickupManager.Model);
			}
			// Clearing the selection lets the same manager be picked again later. The clear raises
			// this handler once more with no selection, which skips the details.
			await Task.Delay(100); //Wait a bit to avoid rough animation when closing details
			wastePickupManagersList.SelectedItem = null;
		}

		private void CloseWastePickupManagersPanel_Tapped(object sender, EventArgs e)
		{
			TaskHelper.SafeFireAndForget(CloseWastePickupManagersPanel());
		}

		private async Task CloseWastePickupManagersPanel()
		{
			if (wastePickupManagersPanel.IsVisible)
			{
				await Task.WhenAll
				(
					wastePickupManagersPanel.Animate(new FadeToAnimation { Duration = WASTEPICKUPMANAGERSPANEL_TRANSITION_DURATION, Opacity = 0 }),
					wastePickupManagersPanel.Animate(new TranslateToAnimation { Duration = WASTEPICKUPMANAGERSPANEL_TRANSITION_DURATION, TranslateY = wastePickupManagersPanel.Height })
				);
				wastePickupManagersPanel.IsVisible = false;
			}
		}

		private async Task ShowWastePickupManagersPanel()
		{
			if (!wastePickupManagersPanel.IsVisible)
			{
				// Two or more managers get 0.4, and one or none get 0.25. This is used as the
				// panel's height in its layout bounds, at x 0 and y 1 with width 1.
				double height = MapViewModel.WastePickupManagers != null && MapViewModel.WastePickupManagers.Count > 1 ? 0.4 : 0.25;
				AbsoluteLayout.SetLayoutBounds(wastePickupManagersPanel, new Rectangle(0, 1, 1, height));

				// The panel becomes visible before the fade-in so the animation can be seen. The
				// close methods hide it only after their animation ends.
				wastePickupManagersPanel.IsVisible = true;

				await Task.WhenAll
				(
					wastePickupManagersPanel.Animate(new FadeToAnimation { Duration = WASTEPICKUPMANAGERSPANEL_TRANSITION_DURATION, Opacity = 1 }),
					wastePickupManagersPanel.Animate(new TranslateToAnimation { Duration = WASTEPICKUPMANAGERSPANEL_TRANSITION_DURATION, TranslateY = 0 })
				);
			}
		}

		private void WastePickupManagersAvailableButton_Clicked(object sender, EventArgs e)
		{
			// Acts as a toggle. The show and close methods each check visibility again, so a
			// repeated tap during an animation does nothing.
			if (wastePickupManagersPanel.IsVisible)
			{
				TaskHelper.SafeFireAndForget(CloseWastePickupManagersPanel());
			}
			else
			{
				TaskHelper.SafeFireAndForget(ShowWastePickupManagersPanel());
			}
		}

		private void FilterOptionsAvailableButton_Clicked(object sender, EventArgs e)
		{
			if (!filterOptionsPanel.IsVisible)
			{
				TaskHelper.SafeFireAndForget(ShowFilterOptionsPanel());
			}
			else
			{
				TaskHelper.SafeFireAndForget(CloseFilterOptionsPanel());
			}
		}

		private void CloseFilterOptionsPanel_Tapped(object sender, EventArgs e)
		{
			TaskHelper.SafeFireAndForget(CloseFilterOptionsPanel());
		}

		private async Task ShowFilterOptionsPanel()
		{
			if (!filterOptionsPanel.IsVisible)
			{
				filterOptionsPanel.IsVisible = true;
				await Task.WhenAll
				(
					filterOptionsPanel.Animate(new FadeToAnimation { Duration = WASTEPICKUPMANAGERSPANEL_TRANSITION_DURATION, Opacity = 1 }),
					filterOptionsPanel.Animate(new TranslateToAnimation { Duration = WASTEPICKUPMANAGERSPANEL_TRANSITION_DURATION, TranslateX = 0 })
				);
			}
		}

		private async Task CloseFilterOptionsPanel()
		{
			if (filterOptionsPanel.IsVisible)
			{
				await Task.WhenAll
				(
					filterOptionsPanel.Animate(new FadeToAnimation { Duration = WASTEPICKUPMANAGERSPANEL_TRANSITION_DURATION, Opacity = 0 }),
					filterOptionsPanel.Animate(new TranslateToAnimation { Duration = WASTEPICKUPMANAGERSPANEL_TRANSITION_DURATION, TranslateX = filterOptionsPanel.Width })
				);
				filterOptionsPanel.IsVisible = false;
			}
		}

		private void FilterOptions_SelectionChanged(object sender, Syncfusion.Buttons.XForms.SfChip.SelectionChangedEventArgs e)
		{
			// The chip selection arguments are passed on to the asynchronous handler, and any
			// exception is handled by SafeFireAndForget.
			TaskHelper.SafeFireAndForget(FilterOptions_SelectionChangedHandler(e));
		}
	}
}
