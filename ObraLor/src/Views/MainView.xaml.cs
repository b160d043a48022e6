/*
 * Code-behind for a view where the user types a place into an autocomplete box. Typed text is
 * matched against known locations, and on completion either the first filtered match or a geocoded
 * address becomes the view model's selected location. Editing the text away from that city clears
 * the selection again. Tapping a favourite row flashes it briefly. Tapping the logo counts toward
 * debug mode and, once it is on, opens a banner debug menu. Async work is started through
 * TaskHelper.SafeFireAndForget, so constructors and event handlers never await it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ObraLor.Abstractions.Services;
using ObraLor.Controls;
using ObraLor.Helpers;
using ObraLor.Models;
using ObraLor.Resources;
using ObraLor.Services;
using ObraLor.ViewModels;
using RenraLin.Controls;
using RenraLin.DTOs;
using RenraLin.Helpers;
using RenraLin.Logging.Abstractions;
using RenraLin.Services.Diagnostics.Abstraction;
using Xamarin.Forms;

namespace ObraLor.Views
{
	public partial class MainView
	{
		readonly IDebugService _debugService;

		public MainView(ObraLor.Abstractions.Services.ILoggingService loggingService = default, IDebugService debugService = default) : base(
			loggingService)
		{
			InitializeComponent();

			autocomplete.Filter = MyFilter;

			// Falls back to the instance registered with DIService when no debug service is passed
			// in.
			_debugService = debugService ?? DIService.Instance.Get<IDebugService>();

			TaskHelper.SafeFireAndForget(Init());
		}

		async Task Init()
		{
		}

		public bool MyFilter(string search, object item)
		{
			// Blank searches and those shorter than GlobalSettings.MINIMUM_TEXT_LENGTH match
			// nothing, so no suggestions appear until enough is typed.
			if (string.IsNullOrWhiteSpace(search) || search.Length < GlobalSettings.MINIMUM_TEXT_LENGTH) return false;

			// The cast assumes every item in the source is a SynoRioLocation.
			var location = (SynoRioLocation) item;

			// A separator counts only after the first character. Then the whole search may match
			// anywhere in City. Otherwise it must start one of the CitySplitted words. Both checks
			// ignore case and diacritics. For example, "san" would match a word "Santos" but not
			// "Lausanne", where it sits at index 3.
			if (search.IndexOfAny(GlobalSettings.CITY_SEPARATORS) > 0)
				return CultureInfo.InvariantCulture.CompareInfo.IndexOf(location.City, search,
						   CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >=
				       0;
			return location.CitySplitted.Any(w =>
				CultureInfo.InvariantCulture.CompareInfo.IndexOf(w, search,
					CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) == 0);
		}

		void SfAutoComplete_Completed(object sender, EventArgs e)
		{
			TaskHelper.SafeFireAndForget(AutoComplete_CompletedHandler());
		}

		async Task AutoComplete_CompletedHandler()
		{
			if (string.IsNullOrWhiteSpace(autocomplete.Text)) return;

			// The top filtered suggestion is taken even when it is not an exact match; geocoding
			// runs only if the list is empty.
			var selectedLocation = autocomplete.FilteredItems?.Cast<SynoRioLocation>()?.FirstOrDefault();

			if (selectedLocation != null)
			{
				// SelectedLocation is set before Text so autocomplete_ValueChanged sees Text equal
				// to City and keeps the selection.
				ViewModel.SelectedLocation = selectedLocation;
				autocomplete.Text = selectedLocation.City;
				autocomplete.SelectedItem = selectedLocation;

				autocomplete.Unfocus();
			}
			else
			{
				try
				{
					// The box stays disabled during the lookup, and finally re-enables it on every
					// path, including the early returns and exceptions.
					autocomplete.IsEnabled = false;

					var selectedPosition = await GeoLocatorHelper.GetGeoPosition(autocomplete.Text);

					if (!selectedPosition.HasValue)
					{
						await Utils.DisplayAlert(this, "GPSConnectionFailed");

						return;
					}

					if (!GeoLocatorHelper.CheckIsValidGeoPosition(selectedPosition.Value.Latitude,
						selectedPosition.Value.Longitude))
					{
						await Utils.DisplayAlert(this, "WrongAddress");

						return;
					}

					var addresses = await GeoLocatorHelper.GetAddressesForPositionAsync(selectedPosition.Value);

					// City takes the first reverse-geocoded address, or the typed text when the
					// lookup gives none or null; addresses get a fixed DistanceFromCenter.
					selectedLocation = new SynoRioLocation
					{
						City = addresses?.FirstOrDefault() ?? autocomplete.Text,
						Latitude = selectedPosition.Value.Latitude,
						Longitude = selectedPosition.Value.Longitude,
						IsAddress = true,
						DistanceFromCenter = GlobalSettings.ADDRESS_DISTANCE_FROM_CENTER
					};

					ViewModel.SelectedLocation = selectedLocation;
					autocomplete.Text = selectedLocation.City;

					autocomplete.Unfocus();
				}
				finally
				{
					autocomplete.IsEnabled = true;
				}
			}
		}

		void autocomplete_ValueChanged(object sender, Syncfusion.SfAutoComplete.XForms.ValueChangedEventArgs e)
		{
			// Any edit that makes the text differ from the selected city drops the selection; null
			// text leaves it alone.
			if (ViewModel.SelectedLocation != null && autocomplete.Text != null &&
			    autocomplete.Text != ViewModel.SelectedLocation.City) ViewModel.SelectedLocation = null;
		}

		async void FavCity_Tapped(object sender, EventArgs e)
		{
			var row = (VisualElement) ((VisualElement) sender).Parent;
			// The original colour is saved so the 100 ms flash can restore whatever background the
			// row had; a tap during the flash leaves it to the first one.
			if (row.BackgroundColor == SynoRioResources.AccentBackgroundColor)
				return;
			var previousColor = row.BackgroundColor;

			row.BackgroundColor = SynoRioResources.AccentBackgroundColor;

			await Task.Delay(100);

			row.BackgroundColor = previousColor;
		}

		void Logo_Tapped(object sender, EventArgs e)
		{
			// While debug is off, each tap increments the counter, and the tap that turns it on
			// shows an alert and reruns Init.
			if (!_debugService.IsDebugOn)
			{
				_debugService.IncrementCount();

				if (_debugService.IsDebugOn)
				{
					TaskHelper.SafeFireAndForget(DisplayAlert("Debug mode", "Debug mode on", "Ok"));
					TaskHelper.SafeFireAndForget(Init());
				}
			}
			else
			{
				TaskHelper.SafeFireAndForget(infoDialog.ShowDialog(this,
					() => Task.FromResult(new RichDialogParameter
					{
						Title = "Debug menu",
						TextActionButtons = new List<TextActionButton>
						{
							new TextActionButton
							{
								// Reload calls StartBanner with true, while Start calls it with
								// false.
								Text = "Reload banner",
								Action = () => TaskHelper.SafeFireAndForget(BannerService.Instance.StartBanner(true))
							},
							new TextActionButton
							{
								Text = "Stop banner",
								Action = () => BannerService.Instance.StopBanner()
							},
							new TextActionButton
							{
								Text = "Start banner",
								Action = () => TaskHelper.SafeFireAndForget(BannerService.Instance.StartBanner(false))
							},
							new TextActionButton
							{
								Text = "Clear banner cache",
								Action = () => BannerService.Instance.ClearCache()
							}
						}
					}), false, _loggingService));
			}
		}
	}
}
