/*
 * Runs the start screen of the app. It loads the known locations and the user's favourites, and
 * the user can then pick a location, use the GPS position, or start a camera-based fast mode that
 * leads to waste types, a map, a CO2 calculator or a virtual card. Commands are created on first
 * use and are gated on IsLoading and NextEnabled. Property setters raise change events for the
 * computed flags AddFavEnabled, EmptyFavVisible and CityDisabled, which have no backing fields.
 * Adding or removing a favourite also adds or removes province and region entries, notification
 * subscriptions and banner items. The view is driven by typed ViewModelToViewMessage messages and
 * answers through public methods such as RegisterForFavPermissions and AddCurrentLoctaionToFav.
 */
using MvvmHelpers.Commands;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Threading.Tasks;
using ObraLor.Models;
using ObraLor.Services;
using Xamarin.Essentials;
using ObraLor.Helpers;
using ObraLor.DTOs;
using System.Collections.Generic;
using System;
using ObraLor.Resources.Localization;
using RenraLin.ViewModels;
using ObraLor.Abstractions.Repositories;
using ObraLor.Abstractions.Services;
using RenraLin.Services.Diagnostics.Abstraction;
using Newtonsoft.Json;
using RenraLin.Services.Favourites.Model;
using RenraLin.Services.Favourites.Abstractions;
using RenraLin.DTOs;
using RenraLin.Helpers;
using Location = ObraLor.DTOs.Location;

namespace ObraLor.ViewModels
{
    /// <summary>
    /// InitializeAsync has to run before the favourite and location members are used, because
    /// FavItems and LocationList stay null until LoadFavs and LoadLocations assign them.
    /// </summary>
    public class MainViewModel : BaseViewModel
    {
        /// <summary>
        /// Provides the full list of selectable locations, which is used both for the city list and
        /// for matching a GPS position.
        /// </summary>
        readonly IJsonArrayResourceRepository<SynoRioLocation> _locationRepository;
        readonly IFavsService<SynoRioLocation> _favsService;
        readonly INotificationService _notificationService;
        readonly IWasteTypeRecognitionService _wasteTypeRecognitionService;
        readonly ISynoRioConfigRepository _synoRioConfigRepository;
        readonly IVirtualCardService _virtualCardService;
        /// <summary>
        /// This is the only dependency that may be null, so every logging call below goes through
        /// the null-conditional operator.
        /// </summary>
        readonly ILoggingService _loggingService;
        readonly IDebugService _debugService;

        ObservableCollection<SynoRioLocation> _locationList;
        ObservableCollection<FavItem<SynoRioLocation>> _favItems;
        ICommand _nextCommand;
        ICommand _useCurrentLocationCommand;
        ICommand _infoCommand;
        ICommand _addFavCommand;
        ICommand _deleteFavCommand;
        ICommand _selectFavCommand;
        ICommand _fastModeCommand;
        ICommand _openCO2CalculatorCommand;
        ICommand _openVirtualCardCommand;
        /// <summary>
        /// Holds whether a location is chosen. The GPS and fast mode flows clear it while they run
        /// and restore it afterwards.
        /// </summary>
        bool _nextEnabled;
        /// <summary>
        /// This stored flag is only part of CityDisabled, which is also true while loading.
        /// </summary>
        bool _cityDisabled;
        string _cityWatermark;
        SynoRioLocation _selectedLocation;

        /// <summary>
        /// Resolves every dependency from the DI container and passes them by position, so
        /// debugService comes before loggingService, which is not the order of the fields.
        /// </summary>
        public MainViewModel():
            this(DIService.Instance.Get<IJsonArrayResourceRepository<SynoRioLocation>>(),
                 DIService.Instance.Get<IFavsService<SynoRioLocation>>(),
                 DIService.Instance.Get<INotificationService>(),
                 DIService.Instance.Get<IWasteTypeRecognitionService>(),
                 DIService.Instance.Get<ISynoRioConfigRepository>(),
                 DIService.Instance.Get<IVirtualCardService>(),
                 DIService.Instance.Get<IDebugService>(),
                 DIService.Instance.Get<ILoggingService>()
            )
        { }

        public MainViewModel(
            IJsonArrayResourceRepository<SynoRioLocation> locationRepository,
            IFavsService<SynoRioLocation> favsService,
            INotificationService notificationService,
            IWasteTypeRecognitionService wasteTypeRecognitionService,
            ISynoRioConfigRepository synoRioConfigRepository,
            IVirtualCardService virtualCardService,
            IDebugService debugService,
            ILoggingService loggingService
        )
        {
            // Each required service is checked here so that a missing registration fails at
            // construction rather than at the first command.
            _locationRepository = locationRepository ?? throw new ArgumentNullException(nameof(locationRepository));
            _favsService = favsService ?? throw new ArgumentNullException(nameof(favsService));
            _notificationService = notificationService ?? throw new ArgumentNullException(nameof(notificationService));
            _wasteTypeRecognitionService = wasteTypeRecognitionService ?? throw new ArgumentNullException(nameof(wasteTypeRecognitionService));
            _synoRioConfigRepository = synoRioConfigRepository ?? throw new ArgumentNullException(nameof(synoRioConfigRepository));
            _debugService = debugService ?? throw new ArgumentNullException(nameof(debugService));
            _virtualCardService = virtualCardService ?? throw new ArgumentNullException(nameof(virtualCardService));
            // Stored without a check; a null logger only turns logging off.
            _loggingService = loggingService;
        }

        public ObservableCollection<SynoRioLocation> LocationList
        {
            get => _locationList;
            set
            {
                _locationList = value;
                OnPropertyChanged(nameof(LocationList));
            }
        }

        public ObservableCollection<FavItem<SynoRioLocation>> FavItems
        {
            get => _favItems;
            set
            {
                _favItems = value;
                OnPropertyChanged(nameof(FavItems));
                // EmptyFavVisible and AddFavEnabled are computed from FavItems, so replacing the
                // collection must announce them as well.
                OnPropertyChanged(nameof(EmptyFavVisible));
                OnPropertyChanged(nameof(AddFavEnabled));
            }
        }

        public SynoRioLocation SelectedLocation
        {
            get => _selectedLocation;
            set
            {
                _selectedLocation = value;
                // Choosing or clearing a location is what turns Next on or off, and the
                // NextEnabled setter in turn refreshes AddFavEnabled.
                NextEnabled = _selectedLocation != null;
                OnPropertyChanged(nameof(SelectedLocation));
            }
        }

        public override bool IsLoading
        {
            get => base.IsLoading;
            set
            {
                // AddFavEnabled and CityDisabled both read IsLoading, so every change to it must
                // re-announce them.
                base.IsLoading = value;
                OnPropertyChanged(nameof(AddFavEnabled));
                OnPropertyChanged(nameof(CityDisabled));
            }
        }

        public bool NextEnabled
        {
            get => _nextEnabled;
            set
            {
                _nextEnabled = value;
                OnPropertyChanged(nameof(NextEnabled));
                OnPropertyChanged(nameof(AddFavEnabled));
            }
        }

        public bool CityDisabled
        {
            // The city picker is locked during any loading even when _cityDisabled is false; the
            // setter below raises only its own name, and IsLoading raises it separately.
            get => _cityDisabled || IsLoading;
            set
            {
                _cityDisabled = value;
                OnPropertyChanged(nameof(CityDisabled));
            }
        }

        public string CityWatermark
        {
            get => _cityWatermark;
            set
            {
                _cityWatermark = value;
                OnPropertyChanged(nameof(CityWatermark));
            }
        }

        public bool AddFavEnabled
        {
            get
            {
                // True only when nothing is loading, a location is selected, and no favourite
                // marked IsFav has the selected Id. The && short-circuit means SelectedLocation.Id
                // is read only when NextEnabled is true. When FavItems is null, Any ?? false gives
                // false, so the negation allows adding.
                return (!IsLoading && NextEnabled &&
                    !(FavItems?.Any(f => f.IsFav && f.Item.Id == SelectedLocation.Id) ?? false)
                );
            }
        }

        public bool EmptyFavVisible
        {
            // True when FavItems is null or has no items.
            get =>
                (!(FavItems?.Any() ?? false));
        }

        /// <summary>
        /// Each command is built once on first access and cached in its field. The lambda passed
        /// next to the action is the can-execute test, and continueOnCapturedContext true keeps the
        /// code after an await on the captured context.
        /// </summary>
        public ICommand UseCurrentLocationCommand => _useCurrentLocationCommand ??
            (_useCurrentLocationCommand = new AsyncCommand(ExecuteUseCurrentLocationCommand, _ => !IsLoading, continueOnCapturedContext: true));

        public ICommand FastModeCommand => _fastModeCommand ??
         (_fastModeCommand = new AsyncCommand(ExecuteFastModeCommand, _ => !IsLoading, continueOnCapturedContext: true));

        public ICommand InfoCommand => _infoCommand ??
            (_infoCommand = new AsyncCommand(ExecuteInfoCommand, _ => !IsLoading));

        /// <summary>
        /// SelectedLocation is read when the command runs, not when the command is built, so the
        /// latest choice is used.
        /// </summary>
        public ICommand NextCommand => _nextCommand ??
            (_nextCommand = new AsyncCommand(async () =>
            {
                await ExecuteNextCommand(SelectedLocation);
            },
            _ => !IsLoading && NextEnabled,
            ex => { _loggingService?.LogException(ex); },
            true));

        public ICommand AddFavCommand => _addFavCommand ??
            (_addFavCommand = new AsyncCommand(ExecuteAddFavCommand, _ => AddFavEnabled,
                ex => { _loggingService?.LogException(ex); }));

        public ICommand DeleteFavCommand => _deleteFavCommand ??
            (_deleteFavCommand = new AsyncCommand<FavItem<SynoRioLocation>>(ExecuteDeleteFavCommand, _ => !IsLoading,
                ex => { _loggingService?.LogException(ex); }));

        /// <summary>
        /// Navigates with the location stored in the tapped favourite, using the same path as Next
        /// but without needing a selection.
        /// </summary>
        public ICommand SelectFavCommand => _selectFavCommand ??
            (_selectFavCommand = new AsyncCommand<FavItem<SynoRioLocation>>(async f =>
            {
                await ExecuteNextCommand(f.Item);
            }, _ => !IsLoading,
            ex => { _loggingService?.LogException(ex); }));

        /// <summary>
        /// This command and the virtual card command have no can-execute test, so they stay
        /// available while loading. Their own checks decide whether to open.
        /// </summary>
        public ICommand OpenCO2CalculatorCommand => _openCO2CalculatorCommand ??
            (_openCO2CalculatorCommand = new AsyncCommand(ExecuteCO2CalculatorCommand,
                onException: ex => { _loggingService?.LogException(ex); }));

        public ICommand OpenVirtualCardCommand => _openVirtualCardCommand ??
            (_openVirtualCardCommand = new AsyncCommand(ExecuteVirtualCardCommand,
                onException: ex => { _loggingService?.LogException(ex); }));

        /// <summary>
        /// Shared by Next and by favourite selection. The target page receives region, province,
        /// city, coordinates and DistanceFromCenter copied from the chosen location.
        /// </summary>
        private async Task ExecuteNextCommand(SynoRioLocation synoRioLocation)
        {
            // Offline use stops here with an alert and no navigation.
            if (!ConnectivityHelper.IsConnected)
            {
                SendDisplayAlertMessage(DIService.Instance.Get<DisplayAlertMessage>("InternetConnectionRequired"));
                return;
            }

            await NavigationService.NavigateToAsync<WasteTypesViewModel>(
                new SynoRioNavigationContext()
                {
                    Region = synoRioLocation.Region,
                    Province = synoRioLocation.Province,
                    City = synoRioLocation.City,
                    Location = new Location()
                    {
                        Latitude = synoRioLocation.Latitude,
                        Longitude = synoRioLocation.Longitude
                    },
                    DistanceFromCenter = synoRioLocation.DistanceFromCenter
                }
            );
        }

        private async Task ExecuteAddFavCommand()
        {
            // The permission prompt follows only a successful add. AddFav returns false for
            // address favourites, so those never trigger it.
            if (await AddFav(SelectedLocation))
                CheckFavPermissions();
        }

        /// <summary>
        /// Stores the location as a favourite and mirrors it in FavItems. For non-address locations
        /// it also stores province and region entries, subscribes to notifications and adds banner
        /// items. It returns true only for a stored non-address favourite. FavItems must already be
        /// loaded, because Count is read directly.
        /// </summary>
        public async Task<bool> AddFav(SynoRioLocation synoRioLocation)
        {
            var preferences = await _synoRioConfigRepository.GetGeneralPreferencesAsync();

            // A null MaxFavsCount means there is no limit. For example, with a limit of 5 and 5
            // items already present, the user gets an alert and nothing is stored.
            if (preferences.MaxFavsCount.HasValue && FavItems.Count >= preferences.MaxFavsCount.Value)
            {
                Utils.SendDisplayAlertMessageToView(this, nameof(AppResources.MaxFavsReached));
                return false;
            }

            bool result = false;
            // The favourite's key is the location Id. The province and region entries below reuse
            // the same location object under ProvinceId or RegionId.
            var favItem = new FavItem<SynoRioLocation>(synoRioLocation, synoRioLocation.Id);
            // The local list and the change events are updated only after the service accepts the
            // item.
            if (await _favsService.AddFav(favItem))
            {
                FavItems.Add(favItem);
                OnPropertyChanged(nameof(FavItems));
                OnPropertyChanged(nameof(AddFavEnabled));
                OnPropertyChanged(nameof(EmptyFavVisible));

                // Address favourites stay stored and shown, but they skip the province and region
                // entries, subscriptions and banners, and result stays false.
                if (!favItem.Item.IsAddress)
                {
                    var favsToAdd = new List<string>();
                    favsToAdd.Add(favItem.Id);
                    // The new item is already in FavItems, so its own Id is excluded; otherwise it
                    // would always match itself. For example, if favourite A is already in
                    // province P, adding B in P finds A, so no second province entry is stored.
                    bool favCreated = !string.IsNullOrEmpty(favItem.Item.Province) && !FavItems.Any(i => i.Item.Province == favItem.Item.Province && i.Id != favItem.Id);
                    if (favCreated)
                        favCreated = await _favsService.AddFav(new FavItem<SynoRioLocation>(synoRioLocation, favItem.Item.ProvinceId));
                    if (favCreated)
                        favsToAdd.Add(favItem.Item.ProvinceId);

                    // Same rule as the province step: a region entry is stored only for the first
                    // favourite in that region.
                    favCreated = !string.IsNullOrEmpty(favItem.Item.Region) && !FavItems.Any(i => i.Item.Region == favItem.Item.Region && i.Id != favItem.Id);
                    if (favCreated)
                        favCreated = await _favsService.AddFav(new FavItem<SynoRioLocation>(synoRioLocation, favItem.Item.RegionId));
                    if (favCreated)
                        favsToAdd.Add(favItem.Item.RegionId);

                    // The subscription call is not awaited, so a slow or failing subscription does
                    // not delay or undo the add. The list holds the location id plus any province
                    // and region ids that were newly stored.
                    TaskHelper.SafeFireAndForget(_notificationService.AddFavSubscriptions(favsToAdd));

                    BannerService.Instance.AddLocalizedBannerItems(favsToAdd.ToArray());

                    result = true;
                }

                // The view is told of every successful store, whether or not the item is an
                // address.
                SendMessageToView(new ViewModelToViewMessage() { MessageType = "AddedFav" });
            }
            return result;
        }

        void CheckFavPermissions()
        {
            // check permissions
            if (!PreferencesHelper.ContainsKey("FavPermissionsChecked"))
            {
                // check preconditions
                // check if there is some favourites
                if (FavItems?.Any(f => !f.Item.IsAddress) ?? false)
                {
                    // send a message in order to view could ask for location permissions
                    SendMessageToView(new ViewModelToViewMessage() { MessageType = "FavPermissions" });
                }
            }
        }

        /// <summary>
        /// Guards within this instance so the first-time dialog is sent at most once, even if
        /// InitializeAsync runs again before the stored key FavAddFirstTimeChecked is written.
        /// </summary>
        bool favAddFirstTimeMessageSent = false;

        /// <summary>
        /// Sends the first-time favourites dialog only when all of these hold: no stored key, no
        /// non-address favourite, not turned off globally, not turned off for the running app
        /// version, and a localized body exists.
        /// </summary>
        async Task CheckFavAddFirstTime()
        {
            var preferences = await _synoRioConfigRepository.GetGeneralPreferencesAsync();

            if (!favAddFirstTimeMessageSent && !PreferencesHelper.ContainsKey("FavAddFirstTimeChecked"))
            {
                if (!(FavItems?.Any(f => !f.Item.IsAddress) ?? false))
                {
                    // A null preferences object or a null flag counts as not disabled; only an
                    // explicit true suppresses the dialog.
                    if (preferences?.FavAddFirstTimeDisable is null || preferences.FavAddFirstTimeDisable != true)
                    {
                        // For example, if FavAddFirstTimeDisableForVersion equals
                        // VersionTracking.CurrentVersion, the dialog is skipped for this version
                        // only.
                        if (string.IsNullOrEmpty(preferences?.FavAddFirstTimeDisableForVersion) || preferences.FavAddFirstTimeDisableForVersion != VersionTracking.CurrentVersion)
                        {
                            if (preferences?.FavAddFirstTimeBody?.Any() ?? false)
                            {
                                SendMessageToView(new ViewModelToViewMessage()
                                {
                                    MessageType = "FavAddFirstTime",
                                    Content = new RichDialogDto()
                                    {
                                        Title = AppResources.FavouritesLabel,
                                        Body = preferences.FavAddFirstTimeBody.GetLocalizedText(),
                                        AvoidHide = preferences.FavAddFirstTimeAvoidHide ?? false,
                                        LinkText = preferences.FavAddFirstTimeLinkText.GetLocalizedText(),
                                        LinkUri = !string.IsNullOrEmpty(preferences.FavAddFirstTimeLinkUrl?.GetLocalizedText()) ?
                                                    new Uri(preferences.FavAddFirstTimeLinkUrl.GetLocalizedText()) : null
                                    }
                                });
                                favAddFirstTimeMessageSent = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks for location permissions, registers for location and push notifications, and writes
        /// the key that stops CheckFavPermissions from prompting again.
        /// </summary>
        public async Task RegisterForFavPermissions()
        {
            // check if background geolocalization permission
            var preferences = await _synoRioConfigRepository.GetGeneralPreferencesAsync();
            // A missing RequestAlwaysLocationPermission setting counts as false, so only the
            // foreground permission is requested. If the background request is refused, the code
            // retries with foreground only.
            var requestGranted = await Utils.RequestLocationPermissions(preferences.RequestAlwaysLocationPermission.GetValueOrDefault());
            // if not granted at least, request only foreground
            if (!requestGranted)
                requestGranted = await Utils.RequestLocationPermissions(false);

            // Location registration depends on a grant, while push registration always happens.
            if (requestGranted)
                _notificationService.RegisterForLocation();
            _notificationService.RegisterForPushNotifications();

            // remember permission checked
            PreferencesHelper.SetObject<string>("TRUE", "FavPermissionsChecked");
        }

        /// <summary>
        /// Does the reverse of AddFav: it removes the favourite, then removes province and region
        /// entries that no remaining favourite still needs, along with their subscriptions and
        /// banners.
        /// </summary>
        async Task ExecuteDeleteFavCommand(FavItem<SynoRioLocation> favItem)
        {
            if (await _favsService.RemoveFav(favItem))
            {
                FavItems.Remove(favItem);
                OnPropertyChanged(nameof(FavItems));
                OnPropertyChanged(nameof(AddFavEnabled));
                OnPropertyChanged(nameof(EmptyFavVisible));

                if (!favItem.Item.IsAddress)
                {
                    var favsToDelete = new List<string>();
                    favsToDelete.Add(favItem.Id);
                    // The item has already been removed from FavItems, so no Id exclusion is
                    // needed. For example, if another favourite remains in the same province, the
                    // province entry is kept.
                    bool favDeleted = !string.IsNullOrEmpty(favItem.Item.Province) && !FavItems.Any(i => i.Item.Province == favItem.Item.Province);
                    if (favDeleted)
                        favDeleted = await _favsService.RemoveFav(favItem.Item.ProvinceId);
                    if (favDeleted)
                        favsToDelete.Add(favItem.Item.ProvinceId);

                    favDeleted = !string.IsNullOrEmpty(favItem.Item.Region) && !FavItems.Any(i => i.Item.Region == favItem.Item.Region);
                    if (favDeleted)
                        favDeleted = await _favsService.RemoveFav(favItem.Item.RegionId);
                    if (favDeleted)
                        favsToDelete.Add(favItem.Item.RegionId);

                    // Unsubscribing is not awaited, like subscribing in AddFav.
                    TaskHelper.SafeFireAndForget(_notificationService.RemoveFavSubscriptions(favsToDelete));

                    BannerService.Instance.RemoveLocalizedBannerItems(favsToDelete.ToArray());
                }
            }
        }

        /// <summary>
        /// Combines the fixed INFO_MESSAGE dialog with the localized share text. The share text is
        /// null when preferences or ShareMessage is missing.
        /// </summary>
        async Task ExecuteInfoCommand()
        {
            var message = new ViewModelToViewMessage()
            {
                MessageType = "RichDialog"
            };
            var infoMessage = new InfoMessage()
            {
                RichDialog = LocalSettings.INFO_MESSAGE
            };
            var preferences = await _synoRioConfigRepository.GetGeneralPreferencesAsync();
            infoMessage.ShareMessage = preferences?.ShareMessage?.GetLocalizedText();
            message.Content = infoMessage;

            SendMessageToView(message);
        }

        async Task ExecuteUseCurrentLocationCommand()
        {
            // The current Next state is saved so the finally block can restore it after the button
            // was forced off during the lookup.
            var previousNextEnabled = NextEnabled;
            try
            {
                IsLoading = true;
                NextEnabled = false;

                // The early return still passes through finally, which clears loading and restores
                // NextEnabled.
                if (!ConnectivityHelper.IsConnected)
                {
                    SendDisplayAlertMessage(DIService.Instance.Get<DisplayAlertMessage>("InternetConnectionRequired"));
                    return;
                }

                // Each callback shows its own alert; when any of them fires, position is expected
                // to come back null and nothing further happens.
                var position = await GeoLocatorHelper.GetPositionAsync(
                    gpsRequiredAction: () => { Utils.SendDisplayAlertMessageToView(this, nameof(LocalSettings.GPSConnectionRequired)); },
                    gpsFailedAction: () => { Utils.SendDisplayAlertMessageToView(this, nameof(LocalSettings.GPSConnectionFailed)); },
                    gpsPermissionsRequiredAction: () => { Utils.SendDisplayAlertMessageToView(this, nameof(LocalSettings.LocationPermissionRequested)); }
                );

                if (position != null)
                {
                    var bestLocation = await GetSynoRioLocation(position);
                    if (bestLocation != null)
                        BannerService.Instance.AddLocalizedBannerItems(bestLocation.Id);

                    // The view is sent the matched location even when it is null, so it can fill
                    // or clear the city autocomplete.
                    SendMessageToView(new ViewModelToViewMessage()
                    {
                        MessageType = "CitiesAutocompleteLoadWithCity",
                        Content = bestLocation
                    });
                    // Changes the value that finally restores, so that after navigation Next
                    // reflects whether a city was matched rather than the state before the lookup.
                    previousNextEnabled = bestLocation != null;
                    // Loading is cleared before navigating so the screen is not left locked while
                    // the next page opens.
                    IsLoading = false;

                    // Navigation carries only the raw GPS coordinates, not the matched city.
                    await NavigationService.NavigateToAsync<WasteTypesViewModel>(
                        new SynoRioNavigationContext()
                        {
                            Location = new Location()
                            {
                                Latitude = position.Latitude,
                                Longitude = position.Longitude
                            }
                        }
                    );
                }
            }
            catch (Exception e)
            {
                _loggingService?.LogException(e);
            }
            finally
            {
                IsLoading = false;
                NextEnabled = previousNextEnabled;
            }
        }

        /// <summary>
        /// When the repository has any locations, it returns the one nearest to the position by
        /// haversine distance. For example, between cities 3 km and 10 km away, it picks the 3 km
        /// one. Only an empty repository falls through to a reverse geocode lookup.
        /// </summary>
        async Task<SynoRioLocation> GetSynoRioLocation(Xamarin.Essentials.Location position)
        {
            var locations = (await _locationRepository.GetAllItemsAsync()).ToList();
            if (locations.Any())
                return locations.OrderBy(
                        c => GeoLocatorHelper.GetHaversineDistance(c.Latitude, c.Longitude, position.Latitude, position.Longitude)
                    ).First();

            var geoLocationService = DependencyService.Get<IGeoLocationService>();
            var location = await geoLocationService.GetLocationForPositionAsync(position.Latitude, position.Longitude);
            // A geocoded result with a city is merged into LocationList, which must already be
            // loaded. An entry with the same Id gets the new coordinates and is returned in place
            // of the lookup result; otherwise the result is appended.
            if (location != null && !string.IsNullOrEmpty(location.City))
            {
                var existingLoc = LocationList.FirstOrDefault<SynoRioLocation>(l => l.Id == location.Id);

                if (existingLoc != null)
                {
                    existingLoc.Latitude = location.Latitude;
                    existingLoc.Longitude = location.Longitude;
                    location = existingLoc;
                }
                else
                {
                    LocationList.Add(location);
                }
            }
            // A lookup result without a city is still returned, just not added to the list.
            return location;
        }

        /// <summary>
        /// Returns the location that became a favourite, or null when offline, when there is no
        /// position or no match, when AddFav returns false (limit reached or address), or on any
        /// exception.
        /// </summary>
        public async Task<SynoRioLocation> AddCurrentLoctaionToFav(bool isFirstTime = false)
        {
            try
            {
                IsLoading = true;

                if (!ConnectivityHelper.IsConnected)
                {
                    SendDisplayAlertMessage(DIService.Instance.Get<DisplayAlertMessage>("InternetConnectionRequired"));
                    return null;
                }

                var position = await GeoLocatorHelper.GetPositionAsync(
                                      gpsRequiredAction: () => { Utils.SendDisplayAlertMessageToView(this, nameof(LocalSettings.GPSConnectionRequired)); },
                                      gpsFailedAction: () => { Utils.SendDisplayAlertMessageToView(this, nameof(LocalSettings.GPSConnectionFailed)); },
                                      gpsPermissionsRequiredAction: () => { Utils.SendDisplayAlertMessageToView(this, nameof(LocalSettings.LocationPermissionRequested)); }
                                        );
                SynoRioLocation synoRioLocation = null;

                if (position != null)
                {
                    synoRioLocation = await GetSynoRioLocation(position);
                    if (synoRioLocation != null)
                    {
                        if (await AddFav(synoRioLocation))
                        {
                            await RegisterForFavPermissions();
                            // Writing this key stops CheckFavAddFirstTime from offering the dialog
                            // again.
                            if (isFirstTime)
                                PreferencesHelper.SetObject<string>("TRUE", "FavAddFirstTimeChecked");
                        }
                        else
                            synoRioLocation = null;
                    }
                }
                return synoRioLocation;
            }
            catch (Exception e)
            {
                _loggingService?.LogException(e);
                return null;
            }
            finally
            {
                // Runs on every exit path, including the early and null returns.
                IsLoading = false;
            }
        }

        /// <summary>
        /// The first call only asks the view to explain the feature. Until
        /// RegisterForIsFastModeFirstTime stores its key, every call stops at that message.
        /// </summary>
        public async Task ExecuteFastModeCommand()
        {
            var previousNextEnabled = NextEnabled;
            try
            {
                IsLoading = true;
                NextEnabled = false;

                if (!ConnectivityHelper.IsConnected)
                {
                    Utils.SendDisplayAlertMessageToView(this, "InternetConnectionRequired");
                    return;
                }

                if (IsFastModeFirstTime)
                {
                    SendMessageToView(new ViewModelToViewMessage()
                    { MessageType = "FastModeFirstTime" });
                }
                else
                {
                    var position = await GeoLocatorHelper.GetPositionAsync(
                                    gpsRequiredAction: () => { Utils.SendDisplayAlertMessageToView(this, nameof(LocalSettings.GPSConnectionRequired)); },
                                    gpsFailedAction: () => { Utils.SendDisplayAlertMessageToView(this, nameof(LocalSettings.GPSConnectionFailed)); },
                                    gpsPermissionsRequiredAction: () => { Utils.SendDisplayAlertMessageToView(this, nameof(LocalSettings.LocationPermissionRequested)); }
                        );

                    if (position != null)
                    {
                        // Each callback reports one failure kind; navigation happens only when a
                        // waste type comes back.
                        var wasteTypeRecognitionResult = await _wasteTypeRecognitionService.RecognizeWasteType(
                                recognitionServiceNotAvailableAction: () => { Utils.SendDisplayAlertMessageToView(this, nameof(LocalSettings.WasteTypeRecognitionServiceNotAvailable)); },
                                recognitionServiceFailed: () => { Utils.SendDisplayAlertMessageToView(this, nameof(LocalSettings.WasteTypeRecognitionServiceFailed)); },
                                cameraRequiredAction: () => { Utils.SendDisplayAlertMessageToView(this, nameof(LocalSettings.CameraRequired)); },
                                cameraFailedAction: () => { Utils.SendDisplayAlertMessageToView(this, nameof(LocalSettings.CameraFailed)); },
                                cameraPermissionsRequiredAction: () => { Utils.SendDisplayAlertMessageToView(this, nameof(LocalSettings.CameraPermissionRequested)); },
                                wasteTypeNotExistsAction: () => { Utils.SendDisplayAlertMessageToView(this, nameof(LocalSettings.WasteTypeNotExists)); }
                        );
                        if (wasteTypeRecognitionResult?.WasteType != null)
                        {
                            // Raw recognition results are shown only when the debug service and
                            // the recognition config both turn debug on.
                            if (_debugService.IsDebugOn && wasteTypeRecognitionResult.WasteTypeRecognitionConfig?.DebugModeOn == true)
                                SendMessageToView(new ViewModelToViewMessage()
                                { MessageType = "WasteTypeRecognitionServiceShowResults", Content = wasteTypeRecognitionResult.ImageRecognitionResult });

                            var synoRioNavigationContext = new SynoRioNavigationContext()
                            {
                                WasteType = wasteTypeRecognitionResult.WasteType,
                                Location = new Location()
                                {
                                    Latitude = position.Latitude,
                                    Longitude = position.Longitude
                                },
                                WasteTypeRecognitionResult = wasteTypeRecognitionResult
                            };

                            // Loading is cleared before navigation, and the selection event is
                            // logged after the map page has been reached.
                            IsLoading = false;
                            await NavigationService.NavigateToAsync<MapViewModel>(synoRioNavigationContext);
                            _loggingService?.LogSelectionEvent(synoRioNavigationContext);
                        }
                    }
                }
            }
            catch (ArgumentOutOfRangeException e)
            {
                // The service throws this for a recognised category that no mapping knows.
                _loggingService?.LogException(e);
                Utils.SendDisplayAlertMessageToView(this, "WasteTypeRecognitionServiceNoCategoryRecognized");
            }
            catch (Exception e)
            {
                _loggingService?.LogException(e);
            }
            finally
            {
                IsLoading = false;
                NextEnabled = previousNextEnabled;
            }
        }

        /// <summary>
        /// Checks connectivity first and then the remote disable flag, and shows a different alert
        /// for each.
        /// </summary>
        public async Task ExecuteCO2CalculatorCommand()
        {
            if (!ConnectivityHelper.IsConnected)
            {
                Utils.SendDisplayAlertMessageToView(this, "InternetConnectionRequired");
                return;
            }

            if (await IsCO2CalculatorDisabled())
            {
                Utils.SendDisplayAlertMessageToView(this, "CO2CalculatorNotAvailable");
                return;
            }

            await NavigationService.NavigateToAsync<CO2CalculatorViewModel>();
        }

        public async Task ExecuteVirtualCardCommand()
        {
            if (!ConnectivityHelper.IsConnected)
            {
                Utils.SendDisplayAlertMessageToView(this, "InternetConnectionRequired");
                return;
            }

            if (await IsVirtualCardDisabled())
            {
                Utils.SendDisplayAlertMessageToView(this, "ServiceNotAvailable");
                return;
            }

            await NavigationService.NavigateToAsync<VirtualCardViewModel>();
        }

        public async Task<bool> IsCO2CalculatorDisabled()
        {
            var config = await _synoRioConfigRepository.GetCO2CalculatorConfigAsync();
            // A missing config or a null IsDisable counts as enabled.
            return config?.IsDisable == true;
        }

        public Task<bool> IsVirtualCardDisabled()
        {
            return _virtualCardService.IsVirtualCardServiceDisable();
        }

        /// <summary>
        /// Points assignment is off when the virtual card is off, when its own flag is true, or
        /// when the disable-for-version string equals the running version. For example, a non-empty
        /// version string other than the current version leaves it on.
        /// </summary>
        public async Task<bool> IsPointsAssigmentDisabled()
        {
            var virtualCardDisabled = await IsVirtualCardDisabled();
            var config = await _synoRioConfigRepository.GetVirtualCardConfigAsync();
            return virtualCardDisabled ||
                (config != null && config.PointsAssignmentIsDisable == true) ||
                (!string.IsNullOrEmpty(config?.PointsAssignmentDisableForVersion) && config.PointsAssignmentDisableForVersion == VersionTracking.CurrentVersion);
        }

        public Task<GeneralPreferences> GetPreferences()
        { return _synoRioConfigRepository.GetGeneralPreferencesAsync(); }

        public Task ShowPointsAssigmentPage()
        { return NavigationService.NavigateToAsync<AssignPointsViewModel>(); }

        /// <summary>
        /// Only the presence of the key is checked; the stored "TRUE" value is never read.
        /// </summary>
        bool IsFastModeFirstTime
        { get { return !PreferencesHelper.ContainsKey("WasteTypeRecognitionServiceFirstTime"); } }

        public void RegisterForIsFastModeFirstTime()
        { PreferencesHelper.SetObject<string>("TRUE", "WasteTypeRecognitionServiceFirstTime"); }

        /// <summary>
        /// Replaces the whole list and picks the watermark by emptiness. A failure is logged and
        /// leaves LocationList as it was, which may be null.
        /// </summary>
        async Task LoadLocations()
        {
            try
            {
                var locations = await _locationRepository.GetAllItemsAsync();
                LocationList = new ObservableCollection<SynoRioLocation>(locations.ToList());
                CityWatermark = locations.Any() ? AppResources.CityDropdownWatermark : AppResources.EmptyCityDropdownWatermark;
            }
            catch (Exception e)
            {
                _loggingService?.LogException(e);
            }
        }

        async Task LoadFavs()
        {
            try
            {
                // Duplicates are removed with a comparer built on Item.Id. The province and region
                // entries that AddFav stores wrap the same location, so they share that key with
                // the location's own entry.
                var favs = (await _favsService.GetFavs()).Distinct(new FieldEqualityComparer<FavItem<SynoRioLocation>,string>(i => i.Item.Id)).ToList();
                FavItems = new ObservableCollection<FavItem<SynoRioLocation>>(favs);
                OnPropertyChanged(nameof(EmptyFavVisible));
            }
            catch (Exception e)
            {
                _loggingService?.LogException(e);
            }
        }

        public async override Task InitializeAsync()
        {
            // An empty list is loaded again on every initialization, but favourites are loaded
            // only while FavItems is still null.
            if (LocationList == null || !LocationList.Any())
                await LoadLocations();

            if (FavItems == null)
                await LoadFavs();

            // The permission prompt and the first-time dialog both read FavItems, so they come
            // after the loads.
            CheckFavPermissions();

            await CheckFavAddFirstTime();

            await base.InitializeAsync();
        }
    }
}
