/*
 * A map screen's view model. It starts from a SynoRioNavigationContext that holds a location and a
 * waste type, and from that it lists map items, filter options and waste pickup managers for given
 * bounding coordinates. InitializeAsync resolves the custom data config, applies any initial
 * filter and loads the waste types. It then sends the view a "LoadSynoRios" message, and loading
 * goes through the public methods that take BoundingCoordinates. FilterApplied is shared state
 * that drives the item query, the filter option list and the pickup manager filter. The same class
 * also gathers card session, photo and location, in that order, before invoking incident alert and
 * verification services. It also runs a timed window in which a waste type change is saved as a
 * correction of an image recognition result.
 */
using ObraLor.Abstractions.Repositories;
using ObraLor.Abstractions.Services;
using ObraLor.DTOs;
using ObraLor.Helpers;
using ObraLor.Models;
using ObraLor.Resources;
using ObraLor.Resources.Localization;
using ObraLor.Services;
using RenraLin.DTOs;
using RenraLin.Helpers;
using RenraLin.ViewModels;
using MvvmHelpers.Commands;
using Plugin.GoogleClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ObraLor.ViewModels
{
    /// <summary>
    /// Bound view model for the map page. Every member reads the current waste type and location
    /// through SynoRioNavigationContext, so that context must be set before any loading method
    /// runs.
    /// </summary>
    public class MapViewModel : BaseViewModel
    {
        private readonly ISynoRioRepository _synoRioRepository;
        private readonly ISynoRioConfigRepository _synoRioConfigRepository;
        private readonly IWasteTypeRecognitionService _wasteTypeRecognitionService;
        private readonly ILoggingService _loggingService;
        private readonly IJsonArrayResourceRepository<WastePickupManager> _wastePickupManagerRepository;

        /// <summary>
        /// The context the map was last loaded for. InitializeAsync compares its Location with the
        /// current context to decide whether to ask the view for a reload.
        /// </summary>
        private SynoRioNavigationContext _currentSynoRioContext;
        /// <summary>
        /// Resolved in InitializeAsync, either from the navigation context or from the config
        /// repository. It is passed to the item and waste type queries and chooses the pickup
        /// manager data source, and it is null until InitializeAsync has run.
        /// </summary>
        private CustomDataConfig _customDataConfig;

        private ICommand _newItemCommand;
        private ICommand _refreshCommand;

        private ObservableCollection<SynoRioViewModel> _mapItems;
        private ObservableCollection<WastePickupManagerViewModel> _wastePickupManagers;
        private string _typeName;
        private bool _wasteTypeWrongSelectionVisible;
        /// <summary>
        /// True only while the wrong-recognition correction window is open. The timer, a waste type
        /// selection and FinalizeAsync each check and clear it, so the fade-out message is sent at
        /// most once per window.
        /// </summary>
        private bool _isInsideCorrectionThreshold;
        private bool _wastePickupManagersAvailable;

        private List<WasteTypeViewModel> _wasteTypes;

        private bool _filterOptionsAvailable;
        private ObservableCollection<FilterOption> _filterOptions;
        private FilterOption _selectedFilterOption;
        private string _filterApplied;

        private WasteTypeViewModel _selectedWasteType;

        private bool _isLoadingMap;
        /// <summary>
        /// Items from the most recent load made with no filter. Filter options are built from
        /// these, so the full option list stays visible while a filter narrows the shown items.
        /// </summary>
        private List<SynoRioItem> _mapItemsWithoutFilter;

        /// <summary>
        /// Parameterless constructor that resolves every dependency from DIService.Instance.
        /// </summary>
        public MapViewModel() : this(DIService.Instance.Get<ISynoRioRepository>(), DIService.Instance.Get<ISynoRioConfigRepository>(), DIService.Instance.Get<IWasteTypeRecognitionService>(), DIService.Instance.Get<IJsonArrayResourceRepository<WastePickupManager>>(), DIService.Instance.Get<ILoggingService>())
        {
        }

        /// <summary>
        /// Every dependency except the logging service is required and throws ArgumentNullException
        /// when null. The logging service is stored as given.
        /// </summary>
        public MapViewModel(ISynoRioRepository synoRioRepository, ISynoRioConfigRepository synoRioConfigRepository, IWasteTypeRecognitionService wasteTypeRecognitionService, IJsonArrayResourceRepository<WastePickupManager> wastePickupManagerRepository, ILoggingService loggingService)
        {
            _synoRioRepository = synoRioRepository ?? throw new ArgumentNullException(nameof(synoRioRepository));
            _synoRioConfigRepository = synoRioConfigRepository ?? throw new ArgumentNullException(nameof(synoRioConfigRepository));
            _wasteTypeRecognitionService = wasteTypeRecognitionService ?? throw new ArgumentNullException(nameof(wasteTypeRecognitionService));
            _wastePickupManagerRepository = wastePickupManagerRepository ?? throw new ArgumentNullException(nameof(wastePickupManagerRepository));
            _loggingService = loggingService;
        }

        #region Properties

        /// <summary>
        /// Re-reads the base NavigationContext on each access. It throws ArgumentException when
        /// that context is not a SynoRioNavigationContext, and this includes the case where no
        /// context is set.
        /// </summary>
        public SynoRioNavigationContext SynoRioNavigationContext
        {
            get => NavigationContext as SynoRioNavigationContext ?? throw new ArgumentException("wrong navigation context");
        }

        public string TypeName
        {
            get => _typeName;
            set
            {
                _typeName = value;
                OnPropertyChanged();
            }
        }

        public bool WasteTypeWrongSelectionVisible
        {
            get => _wasteTypeWrongSelectionVisible;
            set
            {
                _wasteTypeWrongSelectionVisible = value;
                OnPropertyChanged();
            }
        }

        public bool WastePickupManagersAvailable
        {
            get => _wastePickupManagersAvailable;
            set
            {
                _wastePickupManagersAvailable = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<SynoRioViewModel> MapItems
        {
            get => _mapItems;
            set
            {
                _mapItems = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<WastePickupManagerViewModel> WastePickupManagers
        {
            get => _wastePickupManagers;
            set
            {
                _wastePickupManagers = value;
                OnPropertyChanged();
            }
        }

        public List<WasteTypeViewModel> WasteTypes
        {
            get => _wasteTypes;
            set
            {
                _wasteTypes = value;
                OnPropertyChanged();
            }
        }

        public bool FilterOptionsAvailable
        {
            get => _filterOptionsAvailable;
            set
            {
                _filterOptionsAvailable = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<FilterOption> FilterOptions
        {
            get => _filterOptions;
            set
            {
                _filterOptions = value;
                OnPropertyChanged();
            }
        }

        public FilterOption SelectedFilterOption
        {
            get => _selectedFilterOption;
            set
            {
                _selectedFilterOption = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Null means no filter is active. The setter also raises a change for FilterIcon because
        /// that property is derived from this value.
        /// </summary>
        public string FilterApplied
        {
            get => _filterApplied;
            set
            {
                _filterApplied = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(FilterIcon));
            }
        }

        public ImageSource FilterIcon
        {
            // The plain filter icon when no filter is set, the applied-filter icon otherwise.
            get => FilterApplied == null ? SynoRioResources.FilterIcon : SynoRioResources.FilterAppliedIcon;
        }

        /// <summary>
        /// Assigning a non-null waste type outside initialization runs WasteTypeSelectedHandler
        /// before the property change is raised, so a reload is requested as a side effect of the
        /// binding.
        /// </summary>
        public WasteTypeViewModel SelectedWasteType
        {
            get => _selectedWasteType;
            set
            {
                _selectedWasteType = value;
                if (_selectedWasteType != null && !IsInitializing)
                {
                    WasteTypeSelectedHandler(_selectedWasteType.Item);
                }
                OnPropertyChanged();
            }
        }

        public bool IsLoadingMap
        {
            get => _isLoadingMap;
            set
            {
                _isLoadingMap = value;
                OnPropertyChanged();
            }
        }

        public bool IsFilterApplied
        {
            get => FilterApplied != null;
        }

        /// <summary>
        /// Created on first access and reused after that. Exceptions thrown by
        /// ExecuteNewItemCommand go to the logging service instead of propagating.
        /// </summary>
        public ICommand NewItemCommand => _newItemCommand ?? (_newItemCommand = new AsyncCommand(ExecuteNewItemCommand, onException: (ex) => _loggingService?.LogException(ex)));

        /// <summary>
        /// Refreshing only asks the view to reload. The view decides which coordinates to load.
        /// </summary>
        public ICommand RefreshCommand => _refreshCommand ?? (_refreshCommand = new MvvmHelpers.Commands.Command(ExecuteRefreshCommand));

        #endregion

        #region Methods

        /// <summary>
        /// Loads items and then pickup managers for the given bounds and returns the item view
        /// models. When offline it shows an alert and returns null without touching IsLoadingMap.
        /// The finally clears IsLoadingMap even if a load throws.
        /// </summary>
        public async Task<List<SynoRioViewModel>> LoadSynoRiosAndWastePickupManagers(BoundingCoordinates boundingCoor)
        {
            if (!ConnectivityHelper.IsConnected)
            {
                Utils.SendDisplayAlertMessageToView(this, "InternetConnectionRequired");
                return null;
            }

            try
            {
                IsLoadingMap = true;

                // If LoadSynoRios fails it returns null rather than throwing, so pickup managers
                // still load.
                var mapItems = await LoadSynoRios(boundingCoor);
                // Runs after the item load finishes. Both loaders catch their own exceptions, so
                // an item failure does not stop this call.
                await LoadWastePickupManagers(boundingCoor);

                // Null when the bounds were null or the item load failed.
                return mapItems;
            }
            finally
            {
                IsLoadingMap = false;
            }
        }

        /// <summary>
        /// Same loading sequence as LoadSynoRiosAndWastePickupManagers, used after the filter
        /// changes. The caller gets nothing back; the results arrive through the bound properties.
        /// </summary>
        public async Task ApplyFilter(BoundingCoordinates boundingCoor)
        {
            // Same offline handling as LoadSynoRiosAndWastePickupManagers: alert and return, with
            // no loading flag set.
            if (!ConnectivityHelper.IsConnected)
            {
                Utils.SendDisplayAlertMessageToView(this, "InternetConnectionRequired");
                return;
            }

            try
            {
                IsLoadingMap = true;

                await LoadSynoRios(boundingCoor);
                await LoadWastePickupManagers(boundingCoor);
            }
            finally
            {
                IsLoadingMap = false;
            }
        }

        /// <summary>
        /// Queries items for the bounds, the current waste type, FilterApplied and the custom
        /// config, and then rebuilds FilterOptions and MapItems. Example: an unfiltered load
        /// returns items tagged {glass, paper} and {paper}, so the options are glass and paper. A
        /// later load with FilterApplied "glass" keeps those same options, with glass marked
        /// IsApplying. Any exception is logged and the method returns null.
        /// </summary>
        private async Task<List<SynoRioViewModel>> LoadSynoRios(BoundingCoordinates boundingCoor)
        {
            try
            {
                // Null bounds clear the items and filter options, and the method returns without
                // querying.
                if (boundingCoor == null)
                {
                    MapItems = null;
                    FilterOptions = null;
                    return null;
                }

                var items = await _synoRioRepository.GetItemsByTypeAndBoundingCoordinatesAsync(boundingCoor, SynoRioNavigationContext.WasteType, FilterApplied, _customDataConfig);

                // Save map items without filter the first time, just to show filter options.
                if (FilterApplied == null)
                {
                    // Stored only on unfiltered loads, so filtered results never shrink the option
                    // source. A null result stores null.
                    _mapItemsWithoutFilter = items?.ToList();
                }

                // Flattens the tags of all stored items. An item with a null TagList adds nothing,
                // and if there was no unfiltered load yet the list starts empty.
                var filterOptions = _mapItemsWithoutFilter?.SelectMany(i => i.TagList ?? new HashSet<string>())?.ToList() ?? new List<string>();

                // If a filter is applied, the filter option must be shown in order to be unselected.
                if (FilterApplied != null)
                {
                    // The applied filter must appear as an option even when no stored item carries
                    // that tag. This covers a filter taken from the previous screen before any
                    // unfiltered load, which gives a single option.
                    filterOptions.Add(FilterApplied);
                }

                // Distinct drops repeated tags using ordinary string equality. IsInitialFilter is
                // true on every option when no unfiltered load has happened yet.
                FilterOptions = new ObservableCollection<FilterOption>(filterOptions.Distinct().Select(f => new FilterOption { Value = f, IsApplying = FilterApplied != null && FilterApplied == f, IsInitialFilter = _mapItemsWithoutFilter == null }));
                var filterOptionsAvailableOldValue = FilterOptionsAvailable;
                // The old value is kept so that the panel is closed only on a change from
                // available to unavailable.
                FilterOptionsAvailable = FilterOptions?.Any() == true;

                // If the filter options were previously available and now are not, then collapse the filter options panel.
                if (filterOptionsAvailableOldValue && !FilterOptionsAvailable)
                {
                    SendMessageToView(new ViewModelToViewMessage { MessageType = "CloseFilterOptionsPanel" });
                }

                // Selects the option that matches FilterApplied, or null when no filter is set.
                SelectedFilterOption = FilterOptions?.FirstOrDefault(f => f.IsApplying);

                // Map of custom map configs keyed by CustomMapId, looked up for each item below.
                var customMapConfigs = await _synoRioConfigRepository.GetCustomMapConfigsAsync();
                var mapItems = items?.Select(i =>
                {
                    CustomMapConfig customMapConfig = null;
                    // An item with no CustomMapId, or with an id missing from the map, gets a view
                    // model with a null config.
                    if (!string.IsNullOrEmpty(i.CustomMapId))
                    {
                        if ((customMapConfigs?.TryGetValue(i.CustomMapId, out customMapConfig) ?? false))
                        {
                            return new SynoRioViewModel(i, customMapConfig);
                        }
                    }

                    return new SynoRioViewModel(i, null);
                }).ToList();

                MapItems = new ObservableCollection<SynoRioViewModel>(mapItems);
                return mapItems;
            }
            catch (Exception ex)
            {
                // Properties already assigned before the failure keep their new values.
                _loggingService?.LogException(ex);
                return null;
            }
        }

        /// <summary>
        /// Loads all pickup managers from the chosen source and keeps those to show for the current
        /// bounds, waste type and filter. It sends open or close panel messages only when
        /// availability changes. Null bounds clear the list.
        /// </summary>
        private async Task LoadWastePickupManagers(BoundingCoordinates boundingCoor)
        {
            try
            {
                if (boundingCoor == null)
                {
                    WastePickupManagers = null;
                    return;
                }

                IEnumerable<WastePickupManager> wastePickupManagers;
                // A custom data config with its own pickup manager source uses a context key such
                // as "WastePickupManagers|{id}". Otherwise the LocalSettings sources are used
                // under the plain key "WastePickupManagers".
                if (_customDataConfig?.WastePickupManagersDataSource != null)
                {
                    var context = $"WastePickupManagers|{_customDataConfig.Id}";
                    wastePickupManagers = await _wastePickupManagerRepository.GetAllItemsAsync(context, _customDataConfig.WastePickupManagersDataSource, _customDataConfig.WastePickupManagersMetadataSource);
                }
                else
                {
                    wastePickupManagers = await _wastePickupManagerRepository.GetAllItemsAsync(nameof(WastePickupManagers), LocalSettings.WASTEPICKUPMANAGERS_DATASOURCE, LocalSettings.WASTEPICKUPMANAGERS_METADATASOURCE);
                }

                // A manager is kept when it is not disabled, admits the current waste type id,
                // carries the applied filter tag when a filter is set, and has at least one
                // service point within that point's own DistanceThreshold of the bounds center.
                // Null collections count as no match. Example: a point 3.2 from the center with a
                // threshold of 5 qualifies the manager. Results are ordered by Order.
                var shownManagers = wastePickupManagers.Where(w => w.IsDisable != true && (w.AdmittedWasteTypeIds?.Contains(SynoRioNavigationContext.WasteType.Id) ?? false) && (FilterApplied == null || (w.Tags?.Contains(FilterApplied) ?? false)) && (w.ServicePoints?.Any(s => GeoLocatorHelper.GetHaversineDistance(s.Latitude, s.Longitude, boundingCoor.CenterLat, boundingCoor.CenterLong) <= s.DistanceThreshold) ?? false)).OrderBy(w => w.Order).ToList();

                WastePickupManagers = new ObservableCollection<WastePickupManagerViewModel>(shownManagers.Select(i => new WastePickupManagerViewModel(i)));

                // The previous availability is compared with the new one so that a panel message
                // is sent only on a transition, not on every load.
                var wastePickupManagersAvailableOldValue = WastePickupManagersAvailable;
                WastePickupManagersAvailable = WastePickupManagers?.Any() == true;

                // If the WastePickupManagers were previously available and now are not, then collapse the WastePickupManagers panel.
                if (wastePickupManagersAvailableOldValue && !WastePickupManagersAvailable)
                {
                    SendMessageToView(new ViewModelToViewMessage { MessageType = "CloseWastePickupManagersPanel" });
                }
                else if (!wastePickupManagersAvailableOldValue && WastePickupManagersAvailable)
                {
                    // If the WastePickupManagers were unavailable and now are available expand the Waste Pickup Managers panel.
                    SendMessageToView(new ViewModelToViewMessage { MessageType = "ShowWastePickupManagersPanel" });
                }
            }
            catch (Exception ex)
            {
                // After a failure the list becomes null, but WastePickupManagersAvailable keeps
                // its last value and no panel message is sent.
                _loggingService?.LogException(ex);
                WastePickupManagers = null;
            }
        }

        /// <summary>
        /// Checks connectivity and then the general preferences before opening the new-item page.
        /// The current navigation context object is passed on to that page.
        /// </summary>
        public async Task ExecuteNewItemCommand()
        {
            if (!ConnectivityHelper.IsConnected)
            {
                Utils.SendDisplayAlertMessageToView(this, "InternetConnectionRequired");
                return;
            }

            if (await IsNewItemDisabled())
            {
                Utils.SendDisplayAlertMessageToView(this, "NewSynoRioNotAvailable");
                return;
            }

            await NavigationService.NavigateToAsync<NewSynoRioViewModel>(SynoRioNavigationContext);
        }

        /// <summary>
        /// Null preferences, or a NewSynoRioDisable that is not true, leave new items enabled.
        /// </summary>
        public async Task<bool> IsNewItemDisabled()
        {
            var preferences = await _synoRioConfigRepository.GetGeneralPreferencesAsync();

            return preferences?.NewSynoRioDisable == true;
        }

        /// <summary>
        /// Unlike the message sent from InitializeAsync, this one has no Content. It only asks the
        /// view to reload.
        /// </summary>
        private void ExecuteRefreshCommand()
        {
            var message = new ViewModelToViewMessage { MessageType = "LoadSynoRios" };
            SendMessageToView(message);
        }

        /// <summary>
        /// True only when a config exists, is not disabled, and has a calculator group for the
        /// current waste type id.
        /// </summary>
        public async Task<bool> WasteTypeHasCO2Calculator()
        {
            var config = await _synoRioConfigRepository.GetCO2CalculatorConfigAsync();

            return config != null && config.IsDisable != true && (config.CO2CalculatorGroups?.Any(g => g.WasteTypeId == SynoRioNavigationContext.WasteType.Id) ?? false);
        }

        public async Task<TranslationsConfig> GetTranslationsConfig()
        {
            return await _synoRioConfigRepository.GetTranslationConfigAsync();
        }

        public async Task<GeneralPreferences> GeneralPreferences()
        {
            return await _synoRioConfigRepository.GetGeneralPreferencesAsync();
        }

        /// <summary>
        /// A blank id returns null without querying the repository.
        /// </summary>
        public async Task<IncidentAlertConfig> GetIncidentAlertConfig(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return null;
            }

            return await _synoRioConfigRepository.GetIncidentAlertConfigAsync(id);
        }

        /// <summary>
        /// A blank id returns null without querying the repository.
        /// </summary>
        public async Task<VerificationSystemConfig> GetVerificationSystemConfig(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return null;
            }

            return await _synoRioConfigRepository.GetVerificationSystemConfigAsync(id);
        }

        /// <summary>
        /// Gathers what the config asks for, in this order: virtual card session and optional
        /// Google token, then a photo, then the device location and its address. It then posts one
        /// business rule item to the config's invocation value. Each missing requirement shows an
        /// alert and ends the method. The finally clears IsLoading on every exit, early returns
        /// included.
        /// </summary>
        public async Task InvokeIncidentAlertBusinessRule(IncidentAlertConfig incidentAlertConfig, IncidentAlertItem item, string reason)
        {
            try
            {
                string cardId = null;
                string cardEmail = null;
                string cardPassword = null;
                string cardGoogleIdToken = null;

                // Card credentials stay null unless the config requires a virtual card login, and
                // they are then sent as null to the service.
                if (incidentAlertConfig.VirtualCardLoginNeeded == true)
                {
                    var session = await SecureStorageHelper.GetObject<VirtualCardSession>(nameof(VirtualCardSession));
                    cardId = session?.VirtualCard?.Id;
                    cardEmail = session?.VirtualCard?.User?.Email;
                    cardPassword = session?.Password;

                    // A missing session or card ends the flow with an alert whose accept action
                    // clears loading and opens the virtual card screen.
                    if (cardId == null)
                    {
                        var alertMessage = new DisplayAlertMessage
                        {
                            Title = AppResources.IncidentAlertErrorDisplayAlertTitle,
                            Message = AppResources.IncidentAlertEmptyVirtualCardDisplayAlertMessage,
                            Cancel = AppResources.Ok,
                            Accept = AppResources.VirtualCardScreenTitle,
                            AcceptAction = async () =>
                            {
                                IsLoading = false;
                                await NavigationService.NavigateToAsync<VirtualCardViewModel>();
                            }
                        };

                        SendDisplayAlertMessage(alertMessage);

                        return;
                    }

                    // The session is non-null here because cardId came from it.
                    if (session.IsGoogleLogin)
                    {
                        // Get Google token Id.
                        cardGoogleIdToken = await Utils.GetGoogleIdToken(CrossGoogleClient.Current);

                        // A Google login without a token shows the same alert as a missing card.
                        if (cardGoogleIdToken == null)
                        {
                            var alertMessage = new DisplayAlertMessage
                            {
                                Title = AppResources.IncidentAlertErrorDisplayAlertTitle,
                                Message = AppResources.IncidentAlertEmptyVirtualCardDisplayAlertMessage,
                                Cancel = AppResources.Ok,
                                Accept = AppResources.VirtualCardScreenTitle,
                                AcceptAction = async () =>
                                {
                                    IsLoading = false;
                                    await NavigationService.NavigateToAsync<VirtualCardViewModel>();
                                }
                            };

                            SendDisplayAlertMessage(alertMessage);

                            return;
                        }
                    }
                }

                byte[] photo = null;
                if (incidentAlertConfig.PhotoNeeded == true)
                {
                    // The three callbacks show the camera-required, camera-failed and
                    // permission-requested alerts. A null path means no photo was taken.
                    var photoPath = await CameraHelper.TakePhoto(() => Utils.SendDisplayAlertMessageToView(this, "CameraRequired"), () => Utils.SendDisplayAlertMessageToView(this, "CameraFailed"), () => Utils.SendDisplayAlertMessageToView(this, "CameraPermissionRequested"));
                    if (photoPath == null)
                    {
                        Utils.SendDisplayAlertMessageToView(this, "IncidentAlertEmptyPhoto");
                        return;
                    }

                    // Reads the whole image into memory so that it can travel inside the request
                    // item.
                    photo = File.ReadAllBytes(photoPath);
                }

                // Loading is shown only from here on. The finally resets it.
                IsLoading = true;
                string currentLocation = null;
                Xamarin.Essentials.Location position = null;
                if (incidentAlertConfig.GeoLocationNeeded == true)
                {
                    position = await GeoLocatorHelper.GetPositionAsync(() => Utils.SendDisplayAlertMessageToView(this, "GPSConnectionRequired"), () => Utils.SendDisplayAlertMessageToView(this, "GPSConnectionFailed"), () => Utils.SendDisplayAlertMessageToView(this, "LocationPermissionRequested"));

                    if (position == null)
                    {
                        Utils.SendDisplayAlertMessageToView(this, "IncidentAlertEmptyLocation");
                        return;
                    }

                    var addresses = await GeoLocatorHelper.GetAddressesForPositionAsync(new Position(position.Latitude, position.Longitude));
                    // Uses the first resolved address, or null. The coordinates are still sent
                    // when no address is found.
                    currentLocation = addresses?.FirstOrDefault();
                }

                // Combines the reported item's own position and labels with the reporter's
                // position, address, card, reason and photo. Position fields stay null when
                // geolocation was not required.
                var businessRuleItem = new IncidentAlertBusinessRuleItem()
                {
                    IncidentAlertId = incidentAlertConfig.Id,
                    ItemId = item.Id,
                    SynoRioLabel = item.Label,
                    SynoRioAddress = item.Address,
                    SynoRioLat = item.Latitude,
                    SynoRioLong = item.Longitude,
                    Latitude = position?.Latitude,
                    Longitude = position?.Longitude,
                    CurrentAddress = currentLocation,
                    CardId = cardId,
                    IncidentAlertReason = reason,
                    Photo = photo,
                    IsSynoRio = item.IsSynoRio,
                    IsWastePickupManager = item.IsWastePickupManager
                };

                // The callbacks raise the ServiceNotAvailable alert, an alert showing the returned
                // error text, and the ServiceFailed alert, in that order of arguments.
                var result = await ServiceInvokationHelper.ServiceInvoke<IncidentAlertBusinessRuleItem, ServiceInvokeResult>(incidentAlertConfig.InvokationValue, null, businessRuleItem, Utils.GetLanguageParam(), cardEmail, cardPassword, cardGoogleIdToken, "GoogleIdToken", () => Utils.SendDisplayAlertMessageToView(this, "ServiceNotAvailable"), (error) =>
                {
                    var alertMessage = new DisplayAlertMessage
                    {
                        Title = AppResources.ServiceFailedDisplayAlertTitle,
                        Message = error,
                        Cancel = AppResources.Ok
                    };

                    SendDisplayAlertMessage(alertMessage);
                }, () => Utils.SendDisplayAlertMessageToView(this, "ServiceFailed"));

                // A success message is shown only when the service returned text, but the sent
                // event is logged on every success.
                if (result?.Success == true)
                {
                    if (result?.Message != null)
                    {
                        var alertMessage = new DisplayAlertMessage
                        {
                            Title = AppResources.IncidentAlertSucceededTitle,
                            Message = result.Message,
                            Cancel = AppResources.Ok
                        };

                        SendDisplayAlertMessage(alertMessage);
                    }
                    _loggingService.LogWarningAlertSentEvent(incidentAlertConfig.Id);
                }
            }
            catch (Exception ex)
            {
                // Any exception during the flow ends in the ServiceFailed alert and a log entry.
                Utils.SendDisplayAlertMessageToView(this, "ServiceFailed");
                _loggingService?.LogException(ex);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Gathers card session, photo and location in the same order as the incident alert flow
        /// and writes them onto the caller's item. It then either scans a QR code and calls the
        /// endpoint directly, or opens the assign-points page with everything gathered.
        /// </summary>
        public async Task InvokeVerificationSystem(VerificationSystemConfig verificationSystemConfig, VerificationSystemItem item)
        {
            try
            {
                string cardId = null;
                string cardEmail = null;
                string cardPassword = null;
                string cardGoogleIdToken = null;
                string assignerName = null;

                if (verificationSystemConfig.VirtualCardLoginNeeded == true)
                {
                    var session = await SecureStorageHelper.GetObject<VirtualCardSession>(nameof(VirtualCardSession));
                    cardId = session?.VirtualCard?.Id;
                    cardEmail = session?.VirtualCard?.User?.Email;
                    cardPassword = session?.Password;
                    // The card holder's name is only passed on through the assign-points
                    // navigation context.
                    assignerName = session?.VirtualCard?.User?.Name;

                    // A missing session or card ends the flow with an alert offering the virtual
                    // card screen.
                    if (cardId == null)
                    {
                        var alertMessage = new DisplayAlertMessage
                        {
                            Title = AppResources.VerificationSystemErrorDisplayAlertTitle,
                            Message = AppResources.VerificationSystemEmptyVirtualCardDisplayAlertMessage,
                            Cancel = AppResources.Ok,
                            Accept = AppResources.VirtualCardScreenTitle,
                            AcceptAction = async () =>
                            {
                                IsLoading = false;
                                await NavigationService.NavigateToAsync<VirtualCardViewModel>();
                            }
                        };

                        SendDisplayAlertMessage(alertMessage);

                        return;
                    }

                    if (session.IsGoogleLogin)
                    {
                        // Get Google token Id.
                        cardGoogleIdToken = await Utils.GetGoogleIdToken(CrossGoogleClient.Current);

                        // A Google login without a token ends the flow with the same alert as a
                        // missing card.
                        if (cardGoogleIdToken == null)
                        {
                            var alertMessage = new DisplayAlertMessage
                            {
                                Title = AppResources.VerificationSystemErrorDisplayAlertTitle,
                                Message = AppResources.VerificationSystemEmptyVirtualCardDisplayAlertMessage,
                                Cancel = AppResources.Ok,
                                Accept = AppResources.VirtualCardScreenTitle,
                                AcceptAction = async () =>
                                {
                                    IsLoading = false;
                                    await NavigationService.NavigateToAsync<VirtualCardViewModel>();
                                }
                            };

                            SendDisplayAlertMessage(alertMessage);

                            return;
                        }
                    }
                }

                byte[] photo = null;
                if (verificationSystemConfig.PhotoNeeded == true)
                {
                    // A null path means no photo was taken, and the flow stops with an alert.
                    var photoPath = await CameraHelper.TakePhoto(() => Utils.SendDisplayAlertMessageToView(this, "CameraRequired"), () => Utils.SendDisplayAlertMessageToView(this, "CameraFailed"), () => Utils.SendDisplayAlertMessageToView(this, "CameraPermissionRequested"));
                    if (photoPath == null)
                    {
                        Utils.SendDisplayAlertMessageToView(this, "VerificationSystemEmptyPhoto");
                        return;
                    }

                    photo = File.ReadAllBytes(photoPath);
                }

                IsLoading = true;
                string currentLocation = null;
                Xamarin.Essentials.Location position = null;
                if (verificationSystemConfig.GeoLocationNeeded == true)
                {
                    position = await GeoLocatorHelper.GetPositionAsync(() => Utils.SendDisplayAlertMessageToView(this, "GPSConnectionRequired"), () => Utils.SendDisplayAlertMessageToView(this, "GPSConnectionFailed"), () => Utils.SendDisplayAlertMessageToView(this, "LocationPermissionRequested"));

                    if (position == null)
                    {
                        Utils.SendDisplayAlertMessageToView(this, "VerificationSystemEmptyLocation");
                        return;
                    }

                    var addresses = await GeoLocatorHelper.GetAddressesForPositionAsync(new Position(position.Latitude, position.Longitude));
                    // Uses the first resolved address, or null when none is found.
                    currentLocation = addresses?.FirstOrDefault();
                }

                // These values are written onto the item object that was passed in, so the
                // caller's object carries them after the call.
                item.Latitude = position?.Latitude;
                item.Longitude = position?.Longitude;
                item.CardId = cardId;
                item.Photo = photo;
                item.CurrentAddress = currentLocation;

                if (verificationSystemConfig.JustScanNeeded == true)
                {
                    // The two callbacks show the camera-required and permission-requested alerts.
                    // An empty or null code stops the flow.
                    var barcode = await CameraHelper.ScanQR(() => Utils.SendDisplayAlertMessageToView(this, "CameraRequired"), () => Utils.SendDisplayAlertMessageToView(this, "CameraPermissionRequested"));

                    if (string.IsNullOrEmpty(barcode))
                    {
                        Utils.SendDisplayAlertMessageToView(this, "EmptyQRCode");
                        return;
                    }

                    item.QRValue = barcode;

                    string email = null;
                    string password = null;
                    string googleIdToken = null;

                    // Card login uses the card credentials and any Google token. Otherwise the
                    // points-assigner session signs the request, with the email built as
                    // "ProviderId:UserName" (for example "p1:u1") and no Google token.
                    if (verificationSystemConfig.VirtualCardLoginNeeded == true)
                    {
                        email = cardEmail;
                        password = cardPassword;
                        googleIdToken = cardGoogleIdToken;
                    }
                    else
                    {
                        var assignerSession = await Utils.GetVirtualCardPointsAssignerSession();
                        // Without a loaded points-assigner session the request cannot be signed,
                        // so the flow stops with an alert.
                        if (assignerSession?.VirtualCardPointsAssigner == null)
                        {
                            Utils.SendDisplayAlertMessageToView(this, "VerificationSystemAssignPointsSessionNotLoaded");
                            return;
                        }

                        email = $"{assignerSession.VirtualCardPointsAssigner.ProviderId}:{assignerSession.VirtualCardPointsAssigner.UserName}";
                        password = assignerSession.Password;
                    }

                    var result = await ServiceInvokationHelper.ServiceInvoke<VerificationSystemItem, ServiceInvokeResult>(verificationSystemConfig.Endpoint, null, item, Utils.GetLanguageParam(), email, password, googleIdToken, "GoogleIdToken", () => Utils.SendDisplayAlertMessageToView(this, "ServiceNotAvailable"), (error) =>
                    {
                        var alertMessage = new DisplayAlertMessage
                        {
                            Title = AppResources.ServiceFailedDisplayAlertTitle,
                            Message = error,
                            Cancel = AppResources.Ok
                        };

                        SendDisplayAlertMessage(alertMessage);
                    }, () => Utils.SendDisplayAlertMessageToView(this, "ServiceFailed"));

                    // Loading is cleared before any result alert is shown.
                    IsLoading = false;
                    if (result?.Success == true)
                    {
                        if (result?.Message != null)
                        {
                            var alertMessage = new DisplayAlertMessage
                            {
                                Title = AppResources.VerificationSystemDisplayAlertTitle,
                                Message = result?.Message,
                                Cancel = AppResources.Ok
                            };

                            SendDisplayAlertMessage(alertMessage);
                        }
                        // The sent event is logged on every success, whether or not a message was
                        // shown.
                        _loggingService.LogVerificationSystemSentEvent(verificationSystemConfig.Id);
                    }
                }
                else
                {
                    // Passes the config, the filled item and all card credentials, so the
                    // assign-points page does not need to repeat the session or Google steps.
                    var navigationContext = new VerificationSystemNavigationContext
                    {
                        VerificationSystemConfig = verificationSystemConfig,
                        VerificationSystemItem = item,
                        AssignerName = assignerName,
                        CardId = cardId,
                        CardEmail = cardEmail,
                        CardPassword = cardPassword,
                        CardGoogleIdToken = cardGoogleIdToken
                    };

                    // Loading is cleared before navigating away.
                    IsLoading = false;
                    await NavigationService.NavigateToAsync<AssignPointsViewModel>(navigationContext);
                }
            }
            catch (Exception ex)
            {
                Utils.SendDisplayAlertMessageToView(this, "ServiceFailed");
                _loggingService?.LogException(ex);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Writes the label and social media account onto the shared navigation context object and
        /// passes that same object to the calculator page, so these values remain on this view
        /// model's context too.
        /// </summary>
        public async Task ShowCO2CalculatorPage(string label, string socialMediaAccount)
        {
            var context = SynoRioNavigationContext;
            context.SynoRioLabel = label;
            context.SynoRioSocialMediaAccount = socialMediaAccount;
            await NavigationService.NavigateToAsync<CO2CalculatorViewModel>(context);
        }

        /// <summary>
        /// Stores the chosen type on the context, requests a reload, and logs the selection. If the
        /// correction window is still open, it closes the window and saves the choice in the
        /// background.
        /// </summary>
        private void WasteTypeSelectedHandler(WasteType wasteType)
        {
            // Must happen before the reload request, because item queries and pickup manager
            // filtering read the waste type from the context.
            SynoRioNavigationContext.WasteType = wasteType;

            ExecuteRefreshCommand();

            // Log Event
            _loggingService?.LogSelectionEvent(SynoRioNavigationContext);

            // Save as corrected
            if (_isInsideCorrectionThreshold)
            {
                _isInsideCorrectionThreshold = false;
                SendMessageToView(new ViewModelToViewMessage { MessageType = "FadeOutWrongWasteTypeLabel" });
                // Fire and forget, so a failed save never blocks or alerts the user.
                TaskHelper.SafeFireAndForget(SaveWrongWasteTypeRecognitionResult(wasteType));
            }
        }

        private async Task SaveWrongWasteTypeRecognitionResult(WasteType rightWasteType)
        {
            // The task faults with KeyNotFoundException if the chosen waste type has no entry in
            // WasteTypeMappings, and NullReferenceException if the recognition result or config is
            // null. The caller fires and forgets this task, so neither error reaches the user.
            var wrongCategory = SynoRioNavigationContext.WasteTypeRecognitionResult.WasteTypeRecognitionConfig.WasteTypeMappings[rightWasteType.Id].Category;
            // The category mapped from the chosen waste type is recorded as the correction on the
            // stored recognition result. Example: choosing a type whose mapping category is
            // "plastic" saves "plastic" as the correction.
            SynoRioNavigationContext.WasteTypeRecognitionResult.ImageRecognitionResult.Correction = wrongCategory;

            await _wasteTypeRecognitionService.SaveResult(SynoRioNavigationContext.WasteTypeRecognitionResult);
        }

        /// <summary>
        /// Fetches the waste types for the custom config and wraps each one in a view model. It
        /// runs only while WasteTypes is null or empty.
        /// </summary>
        private async Task LoadWasteTypes()
        {
            var wasteTypes = await _synoRioConfigRepository.GetWasteTypesAsync(false, false, _customDataConfig);

            // If no waste types come back, the list is left as it was and an alert is shown. On a
            // first load, InitializeAsync then selects none.
            if (wasteTypes == null || !wasteTypes.Any())
            {
                Utils.SendDisplayAlertMessageToView(this, "WasteTypesNotLoaded");
                return;
            }

            // Replaces the whole list, which raises a change for the picker.
            WasteTypes = wasteTypes.Select(i => new WasteTypeViewModel(i)).ToList();
        }

        /// <summary>
        /// Runs each time the page appears. It requires a location, resolves the custom config,
        /// applies any carried filter on first entry, loads waste types if needed, and asks the
        /// view for a reload only when there are no items, no previous context, or the location has
        /// changed.
        /// </summary>
        public async override Task InitializeAsync()
        {
            if (SynoRioNavigationContext.Location == null)
            {
                // Without a location the map has nothing to center on, so initialization fails at
                // once.
                throw new InvalidOperationException("No location present");
            }

            // A config supplied by the navigation context takes precedence. Otherwise one is
            // fetched from the repository.
            _customDataConfig = SynoRioNavigationContext.CustomDataConfig ?? await Utils.GetCustomDataConfig(_synoRioConfigRepository);

            // Any filter carried over from the previous screen is applied before the first load,
            // so the first query is already filtered. Coming back keeps the filter the user chose.
            if (IsFirstInitializing)
            {
                FilterApplied = SynoRioNavigationContext.InitialFilter;
            }

            // If _wasteTypes is null, then this is the first time this page is loaded.
            if (_wasteTypes == null || !_wasteTypes.Any())
            {
                await LoadWasteTypes();
            }

            // If _mapItems is null then this is the first time this page is loaded,
            // or this page was loaded from another location.
            if (_mapItems == null || !_mapItems.Any() || _currentSynoRioContext == null || !_currentSynoRioContext.Location.Equals(SynoRioNavigationContext.Location))
            {
                // Remembered so that a later return to the page with the same location skips the
                // reload.
                _currentSynoRioContext = SynoRioNavigationContext;
                // SelectedWasteType is assigned while IsInitializing is set, so its setter skips
                // WasteTypeSelectedHandler. The view's LoadSynoRios message below does the
                // loading instead. If WasteTypes never loaded, none is selected.
                SelectedWasteType = WasteTypes?.FirstOrDefault(w => w.Item.Id == SynoRioNavigationContext.WasteType.Id);

                if (IsFirstInitializing)
                {
                    // The wrong-selection label is shown only when the previous screen passed a
                    // recognition result.
                    WasteTypeWrongSelectionVisible = SynoRioNavigationContext.WasteTypeRecognitionResult != null;

                    // A null threshold means no correction window, so later selections are not
                    // saved as corrections.
                    var correctionThreshold = SynoRioNavigationContext.WasteTypeRecognitionResult?.WasteTypeRecognitionConfig?.CorrectionThreshold;
                    if (correctionThreshold != null)
                    {
                        _isInsideCorrectionThreshold = true;
                        // Example: a threshold of 10 closes the window after 10 seconds unless a
                        // selection or FinalizeAsync closed it first. Returning false makes the
                        // timer fire only once.
                        Device.StartTimer(TimeSpan.FromSeconds(correctionThreshold.Value), () =>
                        {
                            if (_isInsideCorrectionThreshold)
                            {
                                _isInsideCorrectionThreshold = false;
                                SendMessageToView(new ViewModelToViewMessage { MessageType = "FadeOutWrongWasteTypeLabel" });
                            }
                            return false;
                        });
                    }
                }

                // Content gives the view the center and DistanceFromCenter it needs to frame the
                // map before it loads items.
                var message = new ViewModelToViewMessage
                {
                    MessageType = "LoadSynoRios",
                    Content = new DTOs.Location { Latitude = SynoRioNavigationContext.Location.Latitude, Longitude = SynoRioNavigationContext.Location.Longitude, DistanceFromCenter = SynoRioNavigationContext.DistanceFromCenter }
                };

                SendMessageToView(message);
            }

            await base.InitializeAsync();
        }

        /// <summary>
        /// Leaving the page closes any open correction window, so a later waste type change is not
        /// saved as a correction.
        /// </summary>
        public override Task FinalizeAsync()
        {
            if (_isInsideCorrectionThreshold)
            {
                _isInsideCorrectionThreshold = false;
                SendMessageToView(new ViewModelToViewMessage { MessageType = "FadeOutWrongWasteTypeLabel" });
            }

            return base.FinalizeAsync();
        }

        #endregion
    }
}
