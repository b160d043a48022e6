/*
 * Collects the fields of one new synorio and turns them into a single item that is either
 * previewed on the map or saved through the repository. GetSynoRioItem builds the item once and
 * keeps it in _cachedSynoRioItem. The Label, Address, Description, Latitude and Longitude setters
 * clear that cache, so the next check or save rebuilds it and geocodes the address again.
 * InitializeAsync must run first with a SynoRioNavigationContext, because item building, save and
 * cancel read that context. SearchingCurrentLocation and IsSaving block re-entry and drive the two
 * enabled-state properties.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using MvvmHelpers.Commands;
using RenraLin.ViewModels;
using ObraLor.Abstractions.Repositories;
using ObraLor.Services;
using ObraLor.Abstractions.Services;
using ObraLor.DTOs;
using ObraLor.Models;
using ObraLor.Helpers;
using RenraLin.Helpers;
using RenraLin.DTOs;
using System.Collections.ObjectModel;

namespace ObraLor.ViewModels
{
    /// <summary>
    /// Screen for creating one synorio; the address is resolved to coordinates, previewed on the
    /// map as a single item, then saved and the page navigates back.
    /// </summary>
    public class NewSynoRioViewModel : BaseViewModel
    {
        private readonly ISynoRioRepository _synoRioRepository;
        private readonly ILoggingService _loggingService;

        /// <summary>
        /// Set only in InitializeAsync, and only when the navigation context has this type.
        /// GetSynoRioItem reads its WasteType, and save and cancel hand it back when navigating.
        /// </summary>
        private SynoRioNavigationContext _synoRioNavigationContext;

        private string _typeName;
        private string _label;
        private string _description;
        private string _address;
        private double _latitude;
        private double _longitude;
        private bool _searchingCurrentLocation;
        private bool _isSaving;
        /// <summary>
        /// Item last built by GetSynoRioItem. It is reused as-is until one of the fields it was
        /// built from changes, which sets it back to null.
        /// </summary>
        private SynoRioItem _cachedSynoRioItem;

        private ICommand _saveCommand;
        private ICommand _cancelCommand;
        private ICommand _takeGeoCodesCommand;
        private ICommand _takeAddressCommand;
        private ICommand _checkAddressCommand;

        private ObservableCollection<SynoRioViewModel> _mapItems;

        public NewSynoRioViewModel() : this(
            DIService.Instance.Get<ISynoRioRepository>(),
            DIService.Instance.Get<ILoggingService>())
        {
        }

        public NewSynoRioViewModel(ISynoRioRepository synoRioRepository, ILoggingService loggingService)
        {
            _synoRioRepository = synoRioRepository ?? throw new ArgumentNullException(nameof(synoRioRepository));
            // The logging service may be null; every call on it is null-conditional.
            _loggingService = loggingService;
        }

        public string TypeName
        {
            get => _typeName;
            set
            {
                if (_typeName != value)
                {
                    _typeName = value;
                    OnPropertyChanged(nameof(TypeName));
                }
            }
        }

        public string Label
        {
            get => _label;
            set
            {
                if (_label != value)
                {
                    _label = value;
                    // Dropping the cached item forces the next check or save to rebuild it from
                    // the current field values.
                    _cachedSynoRioItem = null;
                    OnPropertyChanged(nameof(Label));
                }
            }
        }

        public string Address
        {
            get => _address;
            set
            {
                if (_address != value)
                {
                    _address = value;
                    _cachedSynoRioItem = null;
                    OnPropertyChanged(nameof(Address));
                    // CheckAddressEnabled depends on the address length, so bound controls are
                    // told to re-read it as well.
                    OnPropertyChanged(nameof(CheckAddressEnabled));
                }
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                if (_description != value)
                {
                    _description = value;
                    _cachedSynoRioItem = null;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }

        public double Latitude
        {
            get => _latitude;
            set
            {
                if (_latitude != value)
                {
                    _latitude = value;
                    _cachedSynoRioItem = null;
                    OnPropertyChanged(nameof(Latitude));
                }
            }
        }

        public double Longitude
        {
            get => _longitude;
            set
            {
                if (_longitude != value)
                {
                    _longitude = value;
                    _cachedSynoRioItem = null;
                    OnPropertyChanged(nameof(Longitude));
                }
            }
        }

        public bool SearchingCurrentLocation
        {
            get => _searchingCurrentLocation;
            set
            {
                if (_searchingCurrentLocation != value)
                {
                    _searchingCurrentLocation = value;
                    OnPropertyChanged(nameof(SearchingCurrentLocation));
                    OnPropertyChanged(nameof(CheckAddressEnabled));
                    OnPropertyChanged(nameof(TakeAddressEnabled));
                }
            }
        }

        public bool IsSaving
        {
            get => _isSaving;
            set
            {
                if (_isSaving != value)
                {
                    _isSaving = value;
                    // Mirrors the flag into the base IsLoading so the shared busy indicator
                    // follows the save.
                    IsLoading = _isSaving;
                    OnPropertyChanged(nameof(IsSaving));
                    OnPropertyChanged(nameof(CheckAddressEnabled));
                    OnPropertyChanged(nameof(TakeAddressEnabled));
                }
            }
        }

        public ObservableCollection<SynoRioViewModel> MapItems
        {
            get => _mapItems;
            set
            {
                _mapItems = value;
                OnPropertyChanged(nameof(MapItems));
            }
        }

        /// <summary>
        /// A null address, an address shorter than GlobalSettings.MINIMUM_TEXT_LENGTH, or any
        /// running location search or save disables the check.
        /// </summary>
        public bool CheckAddressEnabled => !SearchingCurrentLocation && !IsSaving && Address != null && Address.Length >= GlobalSettings.MINIMUM_TEXT_LENGTH;

        public bool TakeAddressEnabled => !SearchingCurrentLocation && !IsSaving;

        /// <summary>
        /// Each command is created on first access and then reused. Exceptions thrown inside it go
        /// to the logger instead of propagating.
        /// </summary>
        public ICommand SaveCommand => _saveCommand ?? (_saveCommand = new AsyncCommand(
            ExecuteSaveCommand,
            onException: ex => _loggingService?.LogException(ex)));

        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new AsyncCommand(
            ExecuteCancelCommand,
            onException: ex => _loggingService?.LogException(ex)));

        public ICommand TakeGeoCodesCommand => _takeGeoCodesCommand ?? (_takeGeoCodesCommand = new AsyncCommand(
            ExecuteTakeGeoCodesCommand,
            onException: ex => _loggingService?.LogException(ex)));

        public ICommand TakeAddressCommand => _takeAddressCommand ?? (_takeAddressCommand = new AsyncCommand(
            ExecuteTakeAddressCommand,
            onException: ex => _loggingService?.LogException(ex)));

        /// <summary>
        /// A lambda is used because ExecuteCheckAddressCommand has an optional parameter, so the
        /// method group does not match the parameterless delegate.
        /// </summary>
        public ICommand CheckAddressCommand => _checkAddressCommand ?? (_checkAddressCommand = new AsyncCommand(
            () => ExecuteCheckAddressCommand(),
            onException: ex => _loggingService?.LogException(ex)));

        private async Task ExecuteSaveCommand()
        {
            // A second save started while one is running does nothing.
            if (!IsSaving)
            {
                try
                {
                    IsSaving = true;

                    // Without a cached item this geocodes Address first. On failure it has already
                    // shown an alert and returns null, so nothing is saved and the page stays
                    // open.
                    var synoRioItem = await GetSynoRioItem();

                    if (synoRioItem != null)
                    {
                        await _synoRioRepository.AddOrUpdateItemAsync(synoRioItem);

                        // The saved item's coordinates are written into the Location of the cloned
                        // context, which is then passed back to the previous page.
                        var synoRioNavigationContext = _synoRioNavigationContext.Clone();
                        synoRioNavigationContext.Location.Latitude = synoRioItem.Latitude;
                        synoRioNavigationContext.Location.Longitude = synoRioItem.Longitude;

                        // Cleared before navigating so the page is not busy during the transition.
                        // The finally block sets the same value again, and the setter ignores it.
                        IsSaving = false;

                        // Navigate to previous context location
                        await NavigationService.NavigateBackAsync(synoRioNavigationContext);

                        // The event is logged only after a successful save and navigation.
                        _loggingService?.LogNewSynoRioEvent(synoRioItem);
                    }
                }
                finally
                {
                    IsSaving = false;
                }
            }
        }

        private async Task ExecuteCancelCommand()
        {
            if (!IsSaving)
            {
                // Navigate to previous context
                await NavigationService.NavigateBackAsync(_synoRioNavigationContext);
            }
        }

        /// <summary>
        /// Returns true only when the device is online, the address resolved to a position, and
        /// that position passes the validity check. Every other path shows an alert and returns
        /// false.
        /// </summary>
        private async Task<bool> ExecuteTakeGeoCodesCommand()
        {
            bool result = false;

            if (!ConnectivityHelper.IsConnected)
            {
                SendDisplayAlertMessage(DIService.Instance.Get<DisplayAlertMessage>("InternetConnectionRequired"));
                return result;
            }

            // Get geo-coordinates for address
            var position = await GeoLocatorHelper.GetGeoPosition(Address);

            // Check geo-coordinates
            if (!position.HasValue)
            {
                Utils.SendDisplayAlertMessageToView(this, "GPSConnectionFailed");
                return result;
            }

            // Store geo-coordinates
            Latitude = position.Value.Latitude;
            // Both setters clear the cached item.
            Longitude = position.Value.Longitude;

            // Check geo-coordinates
            var isGeoPosition = GeoLocatorHelper.CheckIsValidGeoPosition(Latitude, Longitude);

            // When the check fails, the rejected coordinates stay in Latitude and Longitude, but
            // the false result keeps GetSynoRioItem from building an item.
            if (!isGeoPosition)
            {
                SendDisplayAlertMessage(DIService.Instance.Get<DisplayAlertMessage>("WrongAddress"));
            }
            else
            {
                // The first reverse-geocoded address replaces the typed text. If the lookup
                // returns no address, or no list, the typed text is kept.
                var address = (await GeoLocatorHelper.GetAddressesForPositionAsync(position.Value))?.FirstOrDefault();

                if (address == null)
                {
                    address = Address;
                }

                // This also clears the cached item, which GetSynoRioItem rebuilds right after
                // this call returns.
                Address = address;

                result = true;
            }

            return result;
        }

        private async Task ExecuteTakeAddressCommand()
        {
            // Prevents a second location search from starting while one is still running.
            if (SearchingCurrentLocation)
            {
                return;
            }

            try
            {
                SearchingCurrentLocation = true;

                var position = await GeoLocatorHelper.GetPositionAsync(
                    () => Utils.SendDisplayAlertMessageToView(this, "GPSConnectionRequired"),
                    () => Utils.SendDisplayAlertMessageToView(this, "GPSConnectionFailed"),
                    () => Utils.SendDisplayAlertMessageToView(this, "LocationPermissionRequested"),
                    GeolocationAccuracy.Best,
                    10d);

                if (position != null)
                { 
                    var address = await GetAddress(position.Latitude, position.Longitude);

                    if (address != null)
                    {
                        // Coordinates are stored only when the position also reverse-geocodes to
                        // an address. A multi-line address is then joined into one line with ", ".
                        // The map refresh that follows passes getGeoCodes false, so the device
                        // coordinates are used instead of geocoding the address again.
                        Latitude = position.Latitude;
                        Longitude = position.Longitude;

                        // Get one line address
                        Address = address.Replace(Environment.NewLine, ", ");

                        // Refresh map
                        await ExecuteCheckAddressCommand(getGeoCodes: false);
                    }
                }
            }
            finally
            {
                // Runs even when the position lookup throws, so the check and take-address
                // controls are re-enabled.
                SearchingCurrentLocation = false;
            }
        }

        /// <summary>
        /// getGeoCodes true resolves Address to coordinates before building the item. False builds
        /// it from the current Latitude and Longitude.
        /// </summary>
        private async Task ExecuteCheckAddressCommand(bool getGeoCodes = true)
        {
            // Null when the address is empty or geocoding failed; the alert is already shown.
            var synoRioItem = await GetSynoRioItem(getGeoCodes);

            if (synoRioItem == null)
            {
                return;
            }

            var synoRioViewModel = new SynoRioViewModel(synoRioItem, null);

            // The first successful check creates the collection with one entry. Later checks
            // overwrite index 0, so the map always shows exactly one item.
            if (MapItems == null)
            {
                MapItems = new ObservableCollection<SynoRioViewModel>();
                MapItems.Add(synoRioViewModel);
            }
            else
            {
                MapItems[0] = synoRioViewModel;
            }

            // Besides updating MapItems, the item is also sent to the view as a separate
            // "LoadNewSynoRio" message.
            SendSynoRioToView(synoRioItem);
        }

        private async Task<SynoRioItem> GetSynoRioItem(bool getGeoCodes = true)
        {
            // A blank or whitespace-only address also clears the cache, so a later call cannot
            // return an item built from an earlier address.
            if(string.IsNullOrWhiteSpace(Address))
            {
                SendDisplayAlertMessage(DIService.Instance.Get<DisplayAlertMessage>("NewItemFieldsRequired"));
                _cachedSynoRioItem = null;
                return null;
            }

            // Example: checking the address and then saving with no edits in between returns the
            // item built during the check, so the save does no second geocoding lookup.
            if (_cachedSynoRioItem == null)
            {
                var geoCodesTaken = true;

                if (getGeoCodes)
                {
                    geoCodesTaken = await ExecuteTakeGeoCodesCommand();
                }
                
                if (geoCodesTaken)
                {
                    // The type id comes from the navigation context's WasteType. Building the item
                    // needs InitializeAsync to have stored that context.
                    _cachedSynoRioItem = new SynoRioItem
                    {
                        Type = _synoRioNavigationContext.WasteType.Id,
                        Label = Label,
                        Address = Address,
                        Description = Description,
                        Latitude = Latitude,
                        Longitude = Longitude
                    };
                }
            }

            return _cachedSynoRioItem;
        }

        private void SendSynoRioToView(SynoRioItem synoRioItem)
        {
            if (synoRioItem != null)
            {
                var message = new ViewModelToViewMessage
                {
                    MessageType = "LoadNewSynoRio",
                    Content = new SynoRioViewModel(synoRioItem, null)
                };

                SendMessageToView(message);
            }
        }

        private async Task<string> GetAddress(double latitude, double longitude)
        {
            // Invalid coordinates give null without a lookup. Otherwise the result is the first
            // reverse-geocoded address, or null when there is none.
            bool isGeoPosition = GeoLocatorHelper.CheckIsValidGeoPosition(latitude, longitude);

            if (!isGeoPosition)
            {
                return null;
            }

            return (await GeoLocatorHelper.GetAddressesForPositionAsync(new Position(latitude, longitude))).FirstOrDefault();
        }

        #region .: Lifecicle :.

        public override Task InitializeAsync()
        {
            // A context of any other type leaves _synoRioNavigationContext null.
            if (NavigationContext is SynoRioNavigationContext synoRioNavigationContext)
            {
                if (synoRioNavigationContext.WasteType == null)
                {
                    // A synorio context without a waste type is rejected here, so the item's Type
                    // can be taken from it later.
                    throw new InvalidOperationException("No waste type present");
                }

                TypeName = synoRioNavigationContext.WasteType.Name;
                _synoRioNavigationContext = synoRioNavigationContext;
            }

            return base.InitializeAsync();
        }

        #endregion
    }
}
