/*
 * Chooses the first page, refreshes configuration in the background, and turns notification
 * contexts, OpenIAM messages and banner taps into navigation to the map or into an external link.
 * Lifecycle callbacks start and stop the banner and toggle IsAppInFocus. The message handlers
 * registered in OnStart act only while that flag is true. A notification context stored in
 * NotificationService.LastNotificationContext is consumed either when focus returns or when the
 * "OpenSynoRio" message arrives. OpenSynoRio and OpenMap each resolve a waste type from the config
 * repository and build a SynoRioNavigationContext for MapViewModel, or show an alert when no
 * matching type is loaded.
 */
using Com.OneSignal;
using RenraLin.Banner.Models;
using RenraLin.Cache.Abstractions;
using RenraLin.Helpers;
using RenraLin.Services.Navigation.Abstractions;
using RenraLin.Views.Abstractions;
using ObraLor.Abstractions.Repositories;
using ObraLor.Abstractions.Services;
using ObraLor.DTOs;
using ObraLor.Models;
using ObraLor.Resources.Localization;
using ObraLor.Services;
using ObraLor.ViewModels;
using ObraLor.Views;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace ObraLor
{
    public partial class App : Application
    {
        /// <summary>
        /// Assigned in the constructor after the first background tasks have been started. Every
        /// use goes through ?., so a null service only skips the logging and never throws.
        /// </summary>
        private ILoggingService _loggingService;
        /// <summary>
        /// False until OnStart sets it. The banner, OpenIAM and OpenSynoRio handlers all check it
        /// before doing anything.
        /// </summary>
        private bool _isAppInFocus = false;
        // Both paths that take the shared notification context check, copy and clear it under this lock.
        private static readonly object _notificationContextLock = new object();

        public App()
        {
            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

            InitializeComponent();
            // Runs before the refresh starts, so a change of UI culture empties the cache before
            // any configuration is fetched again.
            ClearCacheIfLocalizationHasChanged();
            if (CheckTutorialLaunch())
            {
                MainPage = new TutorialView();
                RegisterForTutorialLaunch();
            }
            else
            {
                // Neither task is awaited, so the constructor returns at once. The data refresh
                // and the navigation to MainViewModel run alongside each other.
                TaskHelper.SafeFireAndForget(RefreshData());
                TaskHelper.SafeFireAndForget(DIService.Instance.Get<INavigationService>().NavigateToAsync<MainViewModel>());
            }
            _loggingService = DIService.Instance.Get<ILoggingService>();

            // Exceptions raised inside any SafeFireAndForget task are handed to this callback and
            // logged.
            TaskHelper.SetGlobalOnExceptionForSafeFireAndForgetMethod((exception) =>
            {
                _loggingService?.LogException(exception);
            });
        }

        /// <summary>
        /// Each set to true checks for a stored context whose IsOpened is true and opens it.
        /// Setting false only records the state, so a stored context waits there until focus
        /// returns.
        /// </summary>
        private bool IsAppInFocus
        {
            get
            {
                return _isAppInFocus;
            }
            set
            {
                _isAppInFocus = value;

                if (_isAppInFocus)
                {
                    lock (_notificationContextLock)
                    {
                        if (NotificationService.LastNotificationContext?.IsOpened == true)
                        {
                            // Take a copy and clear the shared context before opening it, so a later
                            // "OpenSynoRio" message or another focus change cannot open the same
                            // notification a second time.
                            var notificationContext = NotificationService.LastNotificationContext.Clone();
                            NotificationService.LastNotificationContext = null;

                            // The setter can run off the UI thread, so navigation is posted to the
                            // main thread. The 500 ms delay is passed on to OpenSynoRio.
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                TaskHelper.SafeFireAndForget(OpenSynoRio(notificationContext, 500));
                            });
                        }
                    }
                }
            }
        }

        protected override void OnStart()
        {
            // Analytics and crash reporting start only when no debugger is attached.
            if (!Debugger.IsAttached)
            {
                AppCenter.Start("android={Your Android App secret here};" +
                "ios={Your iOS App secret here};",
                typeof(Analytics), typeof(Crashes));
            }

            TaskHelper.SafeFireAndForget(BannerService.Instance.StartBanner());

            var notificationService = DIService.Instance.Get<INotificationService>();
            // Each subscription is removed before it is added again. Otherwise a repeated OnStart
            // would leave two handlers, and each would open the same item.
            MessagingCenter.Unsubscribe<INotificationService>(notificationService, "OpenSynoRio");
            MessagingCenter.Subscribe<INotificationService>(notificationService, "OpenSynoRio", (source) =>
            {
                TaskHelper.SafeFireAndForget(ExecuteOpenSynoRioMessage());
            });

            MessagingCenter.Unsubscribe<INotificationService, NotificationIAMContext>(notificationService, "OpenIAM");
            MessagingCenter.Subscribe<INotificationService, NotificationIAMContext>(notificationService, "OpenIAM", (source, context) =>
            {
                TaskHelper.SafeFireAndForget(ExecuteOpenIAM(context));
            });

            MessagingCenter.Unsubscribe<BannerService, BannerItem>(BannerService.Instance, "OpenBannerItem");
            MessagingCenter.Subscribe<BannerService, BannerItem>(BannerService.Instance, "OpenBannerItem", (source, bannerItem) =>
            {
                TaskHelper.SafeFireAndForget(ExecuteOpenBannerItemMessage(bannerItem));
            });

            // Set last, once the handlers exist, so an opened context stored before startup is
            // navigated to at this point.
            IsAppInFocus = true;
        }

        /// <summary>
        /// Nothing is taken while the app is out of focus. An opened context is then left for the
        /// IsAppInFocus setter, and one that is not opened waits for the next message.
        /// </summary>
        private async Task ExecuteOpenSynoRioMessage()
        {
            // The delay comes before the lock, so the focus check sees the state as it is after
            // the 500 ms.
            await Task.Delay(500);
            lock (_notificationContextLock)
            {
                if (IsAppInFocus && NotificationService.LastNotificationContext != null)
                {
                    var notificationContext = NotificationService.LastNotificationContext.Clone();
                    NotificationService.LastNotificationContext = null;
                    // A context with IsOpened true goes straight to navigation after a further 500
                    // ms. Any other context first asks the user through an alert.
                    if (notificationContext.IsOpened)
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            TaskHelper.SafeFireAndForget(OpenSynoRio(notificationContext, 500));
                        });
                    }
                    else
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            TaskHelper.SafeFireAndForget(OpenSynoRioDisplayAlert(notificationContext));
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Only items with IsMapLink true lead anywhere. MapInitialLatLong gives latitude at index
        /// 0 and longitude at index 1. A null array leaves both null, and OpenMap then uses the
        /// initial map position.
        /// </summary>
        private async Task ExecuteOpenBannerItemMessage(BannerItem item)
        {
            if (IsAppInFocus && item.IsMapLink == true)
            {
                var openMapDto = new OpenMapDto() 
                { 
                    InitialWasteTypeId = item.MapInitialWasteTypeId, 
                    InitialLatitude = item.MapInitialLatLong?[0], 
                    InitialLongitude = item.MapInitialLatLong?[1], 
                    DistanceFromCenter = item.MapDistanceFromCenter,
                    InitialFilter = item.MapInitialFilter,
                    CustomDataId = item.CustomDataId
                };

                // Awaits OpenMap's completion on the main thread, where its alerts and navigation
                // take place.
                await MainThread.InvokeOnMainThreadAsync(() => OpenMap(openMapDto));
            }
        }

        private async Task ExecuteOpenIAM(NotificationIAMContext context)
        {
            if (IsAppInFocus && context.Type == NotificationIAMContextType.OpenMap)
            {
                // The as cast yields null when Content is not an OpenMapDto, and OpenMap treats a
                // null dto as all defaults.
                var openMapDto = context.Content as OpenMapDto;
                await MainThread.InvokeOnMainThreadAsync(() => OpenMap(openMapDto));
            }
        }

        private async Task OpenSynoRioDisplayAlert(NotificationContext notificationContext)
        {
            // When IsJustInfo is true the accept button is null, so only Ok is offered. Otherwise
            // picking the see option makes DisplayAlert return true, and the target opens with no
            // delay.
            if (await (MainPage as NavigationPage).CurrentPage.DisplayAlert(
                notificationContext.Title,
                notificationContext.Message,
                notificationContext.IsJustInfo ? null : AppResources.OpenSynoRioDisplayAlertSeeOption,
                AppResources.Ok))
            {
                await OpenSynoRio(notificationContext);
            }
        }

        /// <summary>
        /// The target is chosen in this order: a SynoRioId is loaded and the item's position and
        /// type are used; otherwise latitude and longitude, both present, are used with the
        /// context's waste type; otherwise a non-empty Url is opened. A context with none of these
        /// does nothing and logs no opened event.
        /// </summary>
        private async Task OpenSynoRio(NotificationContext notificationContext, int? delay = null)
        {
            if (delay != null)
            {
                await Task.Delay((int)delay);
            }

            // The finally below clears the loading state on every exit, including the returns
            // after the alerts and any exception thrown by the repositories.
            if (!string.IsNullOrEmpty(notificationContext.SynoRioId))
            {
                try
                {
                    (((MainPage as NavigationPage).CurrentPage) as IBaseView)?.SetLoading(true);
                    var synoRioItemRepository = DIService.Instance.Get<ISynoRioRepository>();
                    SynoRioItem synoRio = await synoRioItemRepository.GetItemByIdAsync(notificationContext.SynoRioId);
                    (((MainPage as NavigationPage).CurrentPage) as IBaseView)?.SetLoading(false);

                    if (synoRio != null)
                    {
                        var synoRioConfigRepository = DIService.Instance.Get<ISynoRioConfigRepository>();
                        List<WasteType> wasteTypes = await synoRioConfigRepository.GetWasteTypesAsync();
                        // A null or empty list stops here with an alert. This is why the lookups
                        // below run only on a non-empty list.
                        if (wasteTypes == null || !wasteTypes.Any())
                        {
                            await Helpers.Utils.DisplayAlert(((MainPage as NavigationPage).CurrentPage), "WasteTypesNotLoaded");
                            return;
                        }

                        // The item's Type must equal a loaded waste type Id. If it matches none,
                        // the WasteTypeNotExists alert is shown and nothing is navigated.
                        WasteType wasteType = wasteTypes.FirstOrDefault(w => w.Id == synoRio.Type);
                        if (wasteType == null)
                        {
                            await Helpers.Utils.DisplayAlert(((MainPage as NavigationPage).CurrentPage), "WasteTypeNotExists");
                            return;
                        }

                        SynoRioNavigationContext navigationContext = new SynoRioNavigationContext()
                        {
                            Location = new DTOs.Location()
                            {
                                Latitude = synoRio.Latitude,
                                Longitude = synoRio.Longitude
                            },
                            WasteType = wasteType
                        };

                        await DIService.Instance.Get<INavigationService>().NavigateToAsync<MapViewModel>(navigationContext);

                        // The opened event is logged only after the map navigation has been
                        // awaited.
                        _loggingService?.LogNotificationOpenedEvent(notificationContext.Id);
                    }
                    else
                    {
                        await Helpers.Utils.DisplayAlert(((MainPage as NavigationPage).CurrentPage), "SynoRioItemNotLoaded");
                    }
                }
                finally
                {
                    (((MainPage as NavigationPage).CurrentPage) as IBaseView)?.SetLoading(false);
                }

            }
            else if (notificationContext.Latitude != null && notificationContext.Longitude != null)
            {

                var synoRioConfigRepository = DIService.Instance.Get<ISynoRioConfigRepository>();
                List<WasteType> wasteTypes = await synoRioConfigRepository.GetWasteTypesAsync();
                if (wasteTypes == null || !wasteTypes.Any())
                {
                    await Helpers.Utils.DisplayAlert(((MainPage as NavigationPage).CurrentPage), "WasteTypesNotLoaded");
                    return;
                }

                // With no WasteTypeId, the "others" type is used, or the first type when that one
                // is absent; First cannot throw because emptiness was checked above. A given id
                // that is not in the list yields null and the alert below.
                WasteType wasteType = string.IsNullOrEmpty(notificationContext.WasteTypeId)
                    ? wasteTypes.FirstOrDefault(w => w.Id == GlobalSettings.WASTETYPE_OTHERS_ID) ?? wasteTypes.First()
                    : wasteTypes.FirstOrDefault(w => w.Id == notificationContext.WasteTypeId);

                if (wasteType == null)
                {
                    await Helpers.Utils.DisplayAlert(((MainPage as NavigationPage).CurrentPage), "WasteTypeNotExists");
                    return;
                }

                SynoRioNavigationContext navigationContext = new SynoRioNavigationContext()
                {
                    Location = new DTOs.Location()
                    {
                        Latitude = notificationContext.Latitude.Value,
                        Longitude = notificationContext.Longitude.Value
                    },
                    WasteType = wasteType
                };

                await DIService.Instance.Get<INavigationService>().NavigateToAsync<MapViewModel>(navigationContext);

                _loggingService?.LogNotificationOpenedEvent(notificationContext.Id);
            }
            else if (!string.IsNullOrEmpty(notificationContext.Url))
            {
                // The Uri is built before OpenLink's try, so only launcher errors are logged
                // there.
                await OpenLink(new Uri(notificationContext.Url));

                _loggingService?.LogNotificationOpenedEvent(notificationContext.Id);
            }
        }

        /// <summary>
        /// Opens the map with the given values. A null dto, or any null or empty value in it,
        /// falls back to the map's defaults: the initial map position, the waste type with id "10"
        /// (or the first), no filter and the default custom data. The waste type is looked up
        /// among those of the custom data, as the map loads them.
        /// </summary>
        private async Task OpenMap(OpenMapDto openMapDto)
        {
            var synoRioConfigRepository = DIService.Instance.Get<ISynoRioConfigRepository>();
            CustomDataConfig customDataConfig = null;
            // A missing or unknown CustomDataId, or a null dictionary, leaves customDataConfig
            // null. That value goes both to the waste type lookup and to the navigation context.
            if (!string.IsNullOrEmpty(openMapDto?.CustomDataId))
            {
                (await synoRioConfigRepository.GetCustomDataConfigsAsync())?.TryGetValue(openMapDto.CustomDataId, out customDataConfig);
            }

            // Waste types are fetched for the chosen custom data, so an InitialWasteTypeId must
            // exist among that data's types.
            List<WasteType> wasteTypes = await synoRioConfigRepository.GetWasteTypesAsync(false, false, customDataConfig);
            if (wasteTypes == null || !wasteTypes.Any())
            {
                await Helpers.Utils.DisplayAlert(((MainPage as NavigationPage).CurrentPage), "WasteTypesNotLoaded");
                return;
            }

            WasteType wasteType = string.IsNullOrEmpty(openMapDto?.InitialWasteTypeId)
                ? wasteTypes.FirstOrDefault(w => w.Id == GlobalSettings.WASTETYPE_OTHERS_ID) ?? wasteTypes.First()
                : wasteTypes.FirstOrDefault(w => w.Id == openMapDto.InitialWasteTypeId);

            if (wasteType == null)
            {
                await Helpers.Utils.DisplayAlert(((MainPage as NavigationPage).CurrentPage), "WasteTypeNotExists");
                return;
            }

            SynoRioNavigationContext navigationContext = new SynoRioNavigationContext()
            {
                Location = new DTOs.Location()
                {
                    Latitude = openMapDto?.InitialLatitude ?? LocalSettings.MAP_INITIAL_POSITION.Latitude,
                    Longitude = openMapDto?.InitialLongitude ?? LocalSettings.MAP_INITIAL_POSITION.Longitude
                },
                DistanceFromCenter = openMapDto?.DistanceFromCenter,
                WasteType = wasteType,
                InitialFilter = string.IsNullOrEmpty(openMapDto?.InitialFilter) ? null : openMapDto.InitialFilter,
                CustomDataConfig = customDataConfig
            };

            await DIService.Instance.Get<INavigationService>().NavigateToAsync<MapViewModel>(navigationContext);
        }

        /// <summary>
        /// A null uri does nothing. Any exception from Launcher.OpenAsync is logged and not
        /// rethrown, so OpenSynoRio goes on to log the opened event.
        /// </summary>
        private async Task OpenLink(Uri uri)
        {
            try
            {
                if (uri != null)
                {
                    await Launcher.OpenAsync(uri);
                }
            }
            catch (Exception exception)
            {
                _loggingService?.LogException(exception);
            }
        }

        protected override void OnSleep()
        {
            // Stopping the banner and clearing focus makes all three message handlers ignore input
            // until OnResume.
            BannerService.Instance.StopBanner();
            IsAppInFocus = false;
        }

        protected override void OnResume()
        {
            TaskHelper.SafeFireAndForget(BannerService.Instance.StartBanner());
            // Setting focus true here also opens any opened context that was stored while the app
            // slept.
            IsAppInFocus = true;
        }

        protected override void CleanUp()
        {
            // The banner is cleaned up before the base class runs its own clean-up.
            BannerService.Instance.CleanUpBanner();
            base.CleanUp();
        }

        private bool CheckTutorialLaunch()
        {
            return false;
        }

        public void RegisterForTutorialLaunch()
        {
            // Arguments are value then key, as in ClearCacheIfLocalizationHasChanged. This stores
            // "TRUE" under "TutorialLaunchChecked".
            PreferencesHelper.SetObject("TRUE", "TutorialLaunchChecked");
        }

        /// <summary>
        /// Keeps the last UI culture name under "Localization". For example, a stored "en-US" with
        /// a current culture of "de-DE" clears all cache entries and stores "de-DE". On the first
        /// run the name is only stored and nothing is cleared.
        /// </summary>
        public void ClearCacheIfLocalizationHasChanged()
        {
            if (PreferencesHelper.ContainsKey("Localization"))
            {
                if (PreferencesHelper.GetObject<string>("Localization") != CultureInfo.CurrentUICulture.Name)
                {
                    DIService.Instance.Get<ICacheService>().ClearAll();
                    PreferencesHelper.SetObject(CultureInfo.CurrentUICulture.Name, "Localization");
                }
            }
            else
            {
                PreferencesHelper.SetObject(CultureInfo.CurrentUICulture.Name, "Localization");
            }
        }

        /// <summary>
        /// Each call is awaited in turn, so an exception in one skips all that follow it. The waste
        /// types are fetched last, after the other configurations and the item repository's WarmUp.
        /// </summary>
        private async Task RefreshData()
        {
            var synoRioConfigRepository = DIService.Instance.Get<ISynoRioConfigRepository>();
            await synoRioConfigRepository.GetCustomMapConfigsAsync(true);
            await synoRioConfigRepository.GetCustomDataConfigsAsync(true);
            await synoRioConfigRepository.GetRegionCustomDataConfigsAsync(true);
            await synoRioConfigRepository.GetVirtualCardConfigAsync(true);
            await DIService.Instance.Get<ISynoRioRepository>().WarmUp();
            await synoRioConfigRepository.GetWasteTypesAsync(true);
        }
    }
}
