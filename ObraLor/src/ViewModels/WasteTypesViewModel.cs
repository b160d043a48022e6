/*
 * Drives the waste type list screen. On initialization it loads waste types from the config
 * repository into Items, or clears the selection when they are already loaded. Picking an item, or
 * a successful camera recognition, stores the chosen waste type and any recognition result in the
 * shared navigation context and then navigates to the map. Info dialogs, for a single type or for
 * the whole list, go to the view as RichDialog messages, and alerts are sent by message key.
 * IsLoading is set during recognition and gates the list info command.
 */
using ObraLor.Abstractions.Repositories;
using ObraLor.Abstractions.Services;
using ObraLor.DTOs;
using ObraLor.Helpers;
using ObraLor.Services;
using RenraLin.DTOs;
using RenraLin.Helpers;
using RenraLin.Services.Diagnostics.Abstraction;
using RenraLin.ViewModels;
using MvvmHelpers.Commands;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ObraLor.ViewModels
{
    public class WasteTypesViewModel : BaseViewModel
    {
        private WasteTypeViewModel _selectedItem;
        private ICommand _openWasteTypeRecognitionCommand;
        private ICommand _openWasteTypeInfoCommand;

        private readonly ISynoRioConfigRepository _synoRioConfigRepository;
        private readonly IWasteTypeRecognitionService _wasteTypeRecognitionService;
        private readonly IDebugService _debugService;
        private readonly ILoggingService _loggingService;

        /// <summary>
        /// Resolves all four dependencies from the DIService singleton and passes them to the main
        /// constructor.
        /// </summary>
        public WasteTypesViewModel()
            : this(DIService.Instance.Get<ISynoRioConfigRepository>(),DIService.Instance.Get<IWasteTypeRecognitionService>(), DIService.Instance.Get<IDebugService>(), DIService.Instance.Get<ILoggingService>())
        {
        }

        public WasteTypesViewModel(ISynoRioConfigRepository synoRioConfigRepository, IWasteTypeRecognitionService wasteTypeRecognitionService, IDebugService debugService, ILoggingService loggingService)
        {
            _synoRioConfigRepository = synoRioConfigRepository ?? throw new ArgumentNullException(nameof(synoRioConfigRepository));
            _wasteTypeRecognitionService = wasteTypeRecognitionService ?? throw new ArgumentNullException(nameof(wasteTypeRecognitionService));
            _debugService = debugService ?? throw new ArgumentNullException(nameof(debugService));
            // Unlike the other dependencies, logging may be null; every use goes through ?. so a
            // missing logger just skips logging.
            _loggingService = loggingService;
        }

        /// <summary>
        /// Throws ArgumentNullException when NavigationContext is null or not a
        /// SynoRioNavigationContext, so every navigation path here needs that context type to be
        /// set first.
        /// </summary>
        private SynoRioNavigationContext SynoRioNavigationContext
            => NavigationContext as SynoRioNavigationContext ??
               throw new ArgumentNullException(nameof(SynoRioNavigationContext));

        /// <summary>
        /// Built on first access and cached; the onException handler only logs.
        /// </summary>
        public ICommand OpenWasteTypeRecognitionCommand => _openWasteTypeRecognitionCommand ??
                                                           (_openWasteTypeRecognitionCommand = new AsyncCommand(
                                                               ExecuteWasteTypeRecognitionCommand,
                                                               onException: ex => _loggingService?.LogException(ex)));

        /// <summary>
        /// The tapped WasteTypeViewModel arrives as the command parameter.
        /// </summary>
        public ICommand OpenWasteTypeInfoCommand => _openWasteTypeInfoCommand ??
                                                           (_openWasteTypeInfoCommand = new Command<WasteTypeViewModel>(
                                                               ExecuteOpenWasteTypeInfoCommand));

        private void ExecuteOpenWasteTypeInfoCommand(WasteTypeViewModel wasteTypeViewModel)
        {
            // Types whose HasInfo is null or false open no dialog.
            if (wasteTypeViewModel.Item.HasInfo != true)
            {
                return;
            }

            // An empty or null link URL becomes a null Uri, so the dialog gets no link for it.
            SendMessageToView(new ViewModelToViewMessage
            {
                MessageType = "RichDialog",
                Content = new RichDialogDto
                {
                    Title = wasteTypeViewModel.Item.InfoTitle,
                    Body = wasteTypeViewModel.Item.InfoBody,
                    LinkText = wasteTypeViewModel.Item.InfoLinkText,
                    LinkUri = !string.IsNullOrEmpty(wasteTypeViewModel.Item.InfoLinkUrl) ? new Uri(wasteTypeViewModel.Item.InfoLinkUrl) : null,
                    ImageUrl = wasteTypeViewModel.Item.InfoImageUrl,
                    ImageLinkUri = !string.IsNullOrEmpty(wasteTypeViewModel.Item.InfoImageLinkUrl) ? new Uri(wasteTypeViewModel.Item.InfoImageLinkUrl) : null
                }
            });
        }

        /// <summary>
        /// CanExecute is false while IsLoading is true, so the list info dialog can't open during
        /// recognition.
        /// </summary>
        public ICommand InfoCommand => _infoCommand ?? (_infoCommand = new AsyncCommand(ExecuteInfoCommand,
                                          _ => !IsLoading, onException: ex => _loggingService?.LogException(ex)));
        private ICommand _infoCommand;

        private async Task ExecuteInfoCommand()
        {
            var preferences = await _synoRioConfigRepository.GetGeneralPreferencesAsync();
            // The dialog is sent only when the localized WasteTypesHasInfo value is true; false or
            // null does nothing.
            if (LocalizationHelper.GetLocalizedObject(preferences.WasteTypesHasInfo) == true)
            {
                var wasteTypesInfo = LocalizationHelper.GetLocalizedObject(preferences.WasteTypesInfo);

                SendMessageToView(new ViewModelToViewMessage
                {
                    MessageType = "RichDialog",
                    Content = new RichDialogDto
                    {
                        Title = wasteTypesInfo.Title,
                        Body = wasteTypesInfo.Body,
                        LinkText = wasteTypesInfo.LinkText,
                        LinkUri = !string.IsNullOrEmpty(wasteTypesInfo.LinkUrl) ? new Uri(wasteTypesInfo.LinkUrl) : null,
                        ImageUrl = wasteTypesInfo.ImageUrl,
                        ImageLinkUri = !string.IsNullOrEmpty(wasteTypesInfo.ImageLinkUrl) ? new Uri(wasteTypesInfo.ImageLinkUrl) : null
                    }
                });
            }
        }

        /// <summary>
        /// Replacing the whole collection raises PropertyChanged so the bound list rebinds.
        /// </summary>
        public ObservableCollection<WasteTypeViewModel> Items { get => _items; set { _items = value; OnPropertyChanged(); } }

        public WasteTypeViewModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                // A non-null value starts navigation without awaiting it and without raising
                // PropertyChanged; only null notifies the view, which is how InitializeAsync
                // clears a highlighted row.
                if (_selectedItem != null) // launch when user press item in the list
                {
                    TaskHelper.SafeFireAndForget(WasteTypeSelectedHandler(_selectedItem.Item));
                }
                else // launch when user press back button in the flyout menu
                {
                    OnPropertyChanged();
                }
            }
        }

        private ObservableCollection<WasteTypeViewModel> _items;

        public async Task ExecuteWasteTypeRecognitionCommand()
        {
            try
            {
                // Set before the connectivity check; the finally block resets it on every exit,
                // including the early return.
                IsLoading = true;
                if (!ConnectivityHelper.IsConnected)
                {
                    Utils.SendDisplayAlertMessageToView(this, "InternetConnectionRequired");
                    return;
                }

                // The six callbacks are passed positionally, so their order must match the
                // service's parameter order; each one only shows an alert with its own message
                // key.
                var result = await _wasteTypeRecognitionService.RecognizeWasteType(
                    () => { Utils.SendDisplayAlertMessageToView(this, "WasteTypeRecognitionServiceNotAvailable"); },
                    () => { Utils.SendDisplayAlertMessageToView(this, "WasteTypeRecognitionServiceFailed"); },
                    () => { Utils.SendDisplayAlertMessageToView(this, "CameraRequired"); },
                    () => { Utils.SendDisplayAlertMessageToView(this, "CameraFailed"); },
                    () => { Utils.SendDisplayAlertMessageToView(this, "CameraPermissionRequested"); },
                    () => { Utils.SendDisplayAlertMessageToView(this, "WasteTypeNotExists"); });

                // A null result, or one without a waste type, ends the command without navigating.
                if (result?.WasteType != null)
                {
                    // Raw recognition results are shown only when debug is on both in the app and
                    // in the recognition config.
                    if (_debugService.IsDebugOn && result.WasteTypeRecognitionConfig?.DebugModeOn == true)
                    {
                        SendMessageToView(new ViewModelToViewMessage
                        {
                            MessageType = "WasteTypeRecognitionServiceShowResults",
                            Content = result.ImageRecognitionResult
                        });
                    }

                    // Cleared before navigating because the finally block runs only after
                    // navigation completes.
                    IsLoading = false;
                    await WasteTypeSelectedHandler(result.WasteType, result);
                }
            }
            catch (ArgumentOutOfRangeException ex)
            {
                // The service throws this for a recognised category that no mapping knows.
                _loggingService?.LogException(ex);
                Utils.SendDisplayAlertMessageToView(this, "WasteTypeRecognitionServiceNoCategoryRecognized");
            }
            catch (Exception ex)
            {
                // Other failures are only logged, with no alert to the user.
                _loggingService?.LogException(ex);
            }
            finally
            {
                IsLoading = false;
            }
        }

        private async Task WasteTypeSelectedHandler(Models.WasteType wasteType,
            WasteTypeRecognitionResult wasteTypeRecognitionResult = null)
        {
            // The shared context is changed in place; a manual pick passes a null result, which
            // clears any result left over from an earlier recognition.
            SynoRioNavigationContext.WasteType = wasteType;
            SynoRioNavigationContext.WasteTypeRecognitionResult = wasteTypeRecognitionResult;
            await NavigationService.NavigateToAsync<MapViewModel>(SynoRioNavigationContext);
            // Logged after navigation completes, with the context already updated.
            _loggingService?.LogSelectionEvent(SynoRioNavigationContext);
        }

        private async Task LoadWasteTypes()
        {
            try
            {
                var wasteTypes = await _synoRioConfigRepository.GetWasteTypesAsync();
                // Leaves Items unchanged, so a later InitializeAsync tries the load again.
                if (wasteTypes == null || !wasteTypes.Any())
                {
                    Utils.SendDisplayAlertMessageToView(this, "WasteTypesNotLoaded");
                    return;
                }

                var viewModelItems = wasteTypes.Select(i => new WasteTypeViewModel(i));
                // Builds a new collection rather than changing the old one, so the Items setter
                // notifies the view once.
                Items = new ObservableCollection<WasteTypeViewModel>(viewModelItems);
            }
            catch (Exception ex)
            {
                _loggingService?.LogException(ex);
                Utils.SendDisplayAlertMessageToView(this, "WasteTypesNotLoaded");
            }
        }

        public override async Task InitializeAsync()
        {
            // Loads only when nothing is loaded yet; otherwise returning to the page just clears
            // the selection.
            if (Items == null || !Items.Any())
            {
                await LoadWasteTypes();
            }
            else
            {
                // Setting null raises PropertyChanged without navigating, so the row highlight is
                // cleared.
                SelectedItem = null;
            }

            // Runs base initialization only after loading or clearing has finished.
            await base.InitializeAsync();
        }
    }
}
