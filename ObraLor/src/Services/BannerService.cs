/*
 * Manages a banner carousel. It collects banner items from a repository, keyed by favourite
 * locations, a general "All" key, the nearest known location and the device position, and hands
 * them to SynoRioResources.Banner. StartBanner, AddLocalizedBannerItems and
 * RemoveLocalizedBannerItems all go through StartBannerInternal, which picks the final list and
 * initialises the banner. The static fields _bannerLoaded and _bannerLastItem are shared across
 * calls: the first records whether a full load succeeded, and the second holds the resume point
 * that StopBanner saves to preferences and StartBanner restores. Connectivity changes reload the
 * banner when the device connects and mark it unloaded when it goes offline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using ObraLor.Abstractions.Repositories;
using ObraLor.Abstractions.Services;
using ObraLor.Helpers;
using ObraLor.Models;
using ObraLor.Resources;
using RenraLin.Banner.Models;
using RenraLin.Cache.Abstractions;
using RenraLin.Helpers;
using RenraLin.Services.Favourites.Abstractions;
using FFImageLoading;
using FFImageLoading.Config;
using MvvmHelpers.Commands;
using Xamarin.Essentials;
using Xamarin.Forms;
using Location = Xamarin.Essentials.Location;

namespace ObraLor.Services
{
    /// <summary>
    /// CalriLin banner service.
    /// </summary>
    public class BannerService
    {
        /// <summary>
        /// Most recently displayed item. The displayed command sets it, and every Banner.Start call
        /// receives it so the carousel resumes at that item.
        /// </summary>
        static BannerItem _bannerLastItem;
        /// <summary>
        /// Set only from the result of a full start. Going offline resets it, so the next
        /// connection or StartBanner call fetches items again instead of only restarting.
        /// </summary>
        static bool _bannerLoaded = false;

        readonly ISynoRioBannerRepository _synoRioBannerRepository;
        readonly IJsonArrayResourceRepository<SynoRioLocation> _locationRepository;
        readonly ILoggingService _loggingService;
        readonly ICacheService _cache;
        readonly IFavsService<SynoRioLocation> _favsService;
        ICommand _bannerItemClickedCommand;
        ICommand _bannerItemDisplayedCommand;

        /// <summary>
        /// The lazy Instance is the only construction path. Four dependencies are required, but the
        /// logging service may be null, which is why every log call uses the null-conditional
        /// operator.
        /// </summary>
        private BannerService(IFavsService<SynoRioLocation> favsService,
            ISynoRioBannerRepository synoRioBannerRepository,
            IJsonArrayResourceRepository<SynoRioLocation> locationRepository,
            ICacheService cache,
            ILoggingService loggingService)
        {
            _synoRioBannerRepository = synoRioBannerRepository ?? throw new ArgumentNullException(nameof(synoRioBannerRepository));
            _locationRepository = locationRepository ?? throw new ArgumentNullException(nameof(locationRepository));
            _favsService = favsService ?? throw new ArgumentNullException(nameof(favsService));
            _cache = cache ?? throw new ArgumentNullException(nameof(cache));
            _loggingService = loggingService;

            // Runs once per instance. It subscribes to connectivity changes and replaces the
            // global image loader configuration.
            Init();
        }

        void Init()
        {
            // The subscription stays in place until CleanUpBanner removes it.
            ConnectivityHelper.ConnectivityChanged += ConnectivityHelper_ConnectivityChanged;

            // Initializes image loading service
            ImageService.Instance.Initialize(new Configuration()
            {
                HttpClient = BuildImageHttpClient()
            });
        }

        /// <summary>
        /// Used only for image downloads, with a fixed user agent string and a default handler.
        /// </summary>
        HttpClient BuildImageHttpClient()
        {
            var handler = new HttpClientHandler();
            var httpClient = new HttpClient(handler);
            httpClient.DefaultRequestHeaders.UserAgent.TryParseAdd("BannerService");
            return httpClient;
        }
        
        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static BannerService Instance => _instance.Value;

        /// <summary>
        /// Command that gets triggered when a banner item is clicked
        /// </summary>
        public ICommand BannerItemClickedCommand => 
            _bannerItemClickedCommand ?? (_bannerItemClickedCommand = new AsyncCommand<BannerItem>(ExecuteBannerItemClickedCommand));

        /// <summary>
        /// A link URL takes precedence: when set, it opens externally even if IsMapLink is also
        /// true. The "OpenBannerItem" message goes out only when LinkUrl is null and IsMapLink is
        /// true. Items with neither do nothing and log nothing. Any exception, such as a malformed
        /// LinkUrl rejected by the Uri constructor or a launcher failure, is logged and swallowed,
        /// so the command never faults.
        /// </summary>
        async Task ExecuteBannerItemClickedCommand(BannerItem item)
        {
            try
            {
                if (item.LinkUrl != null)
                {
                    // It might be a text link or an image link
                    await Launcher.OpenAsync(new Uri(item.LinkUrl));                    
                    // Logged only after OpenAsync returns, so a failed launch records no click.
                    _loggingService?.LogBannerItemClickedEvent(new SynoRioBannerItem(item));
                }
                else if (item.IsMapLink == true)
                {
                    // Send internal message to open a new map detail
                    MessagingCenter.Send<BannerService, BannerItem>(Instance, "OpenBannerItem", item);
                    _loggingService?.LogBannerItemClickedEvent(new SynoRioBannerItem(item));
                }
            }
            catch (Exception ex)
            {
                _loggingService?.LogException(ex);
            }
        }


        /// <summary>
        /// Command that gets triggered when a banner item is displayed in the Carousel
        /// </summary>
        public ICommand BannerItemDisplayedCommand =>
            _bannerItemDisplayedCommand ?? (_bannerItemDisplayedCommand = new MvvmHelpers.Commands.Command<BannerItem>(ExecuteBannerItemDisplayedCommand));

        /// <summary>
        /// Only countable items are logged, but every displayed item becomes the resume point,
        /// whether or not it is countable.
        /// </summary>
        void ExecuteBannerItemDisplayedCommand(BannerItem item)
        {            
            if (item.IsDisplayedCountable == true)
            {
                _loggingService?.LogBannerItemDisplayedEvent(new SynoRioBannerItem(item));
            }

            _bannerLastItem = item;
        }

        /// <summary>
        /// The event handler cannot await, so the start runs fire-and-forget. After a disconnect,
        /// _bannerLoaded is false, so reconnecting triggers a full fetch rather than a plain
        /// restart.
        /// </summary>
        void ConnectivityHelper_ConnectivityChanged(object sender, EventArgs e)
        {
            if (ConnectivityHelper.IsConnected)
            {
                TaskHelper.SafeFireAndForget(StartBanner());
            }
            else
            {
                _bannerLoaded = false;
            }
        }

        /// <summary>
        /// Starts the banner.
        /// </summary>
        /// <returns>The start.</returns>
        /// <param name="reload">If set to <c>true</c> reload.</param>
        public async Task StartBanner(bool reload = false)
        {
            // With no item shown yet, restores the last one saved by StopBanner, so the carousel
            // can resume where it left off. It may be null after CleanUpBanner.
            _bannerLastItem = _bannerLastItem ?? PreferencesHelper.GetObject<BannerItem>("BannerLastItem");

            // For example, the first call finds _bannerLoaded false and fetches with a restart. A
            // later call with reload false skips fetching and restarts whatever the banner already
            // holds.
            if (
                !_bannerLoaded || 
                reload)
            {
                // If the fetch returns nothing or throws, the flag stays false, so the next call
                // tries again.
                _bannerLoaded = await StartBannerInternal(() => GetBannerItems(), true);
            }
            else
            {
                TaskHelper.SafeFireAndForget(SynoRioResources.Banner.Start(_bannerLastItem));
            }
        }

        /// <summary>
        /// Adds the localized banner items.
        /// </summary>
        /// <param name="localizedValues">Localized values.</param>
        public void AddLocalizedBannerItems(params string[] localizedValues)
        {
            // Fetches items for the given keys without geolocation. Union puts the new items first
            // and appends current items not already present. The restart flag is IsRunning, so a
            // stopped banner is reinitialised but not started.
            TaskHelper.SafeFireAndForget(StartBannerInternal(async () =>
            {
                var currentBannerItems = SynoRioResources.Banner.Source;
                var bannerItems = await GetLocalizedBannerItems(geoLocation: null, localizedValues);
                if (currentBannerItems != null)
                {
                    bannerItems = bannerItems.Union(currentBannerItems).ToList();
                }
                return bannerItems;
            }, SynoRioResources.Banner.IsRunning));
        }

        /// <summary>
        /// Removes the localized banner items.
        /// </summary>
        /// <param name="localizedValues">Localized values.</param>
        public void RemoveLocalizedBannerItems(params string[] localizedValues)
        {
            // Drops current items whose Localized value matches any given value. With null values
            // the current items stay as they are. If nothing remains, or there is no current
            // source, it falls back to a full GetBannerItems fetch.
            TaskHelper.SafeFireAndForget(StartBannerInternal(() =>
            {
                var currentBannerItems = SynoRioResources.Banner.Source;
                var cleanedBannerItems = currentBannerItems?.ToList();
                if (currentBannerItems != null && localizedValues != null)
                {
                    var localizedItemsToDelete = new HashSet<string>(localizedValues);
                    cleanedBannerItems = currentBannerItems.Where(b => !localizedItemsToDelete.Contains(b.Localized)).ToList();
                }

                if ((cleanedBannerItems == null || !cleanedBannerItems.Any()))
                {
                    return GetBannerItems();
                }

                return Task.FromResult(cleanedBannerItems);
            }, SynoRioResources.Banner.IsRunning));
        }

        /// <summary>
        /// With restart set, it stops the banner, waits 500 ms, then loads. The finally block
        /// starts the banner again with _bannerLastItem, even after an empty result or an
        /// exception. A null or empty list leaves Init uncalled and returns false.
        /// </summary>
        async Task<bool> StartBannerInternal(Func<Task<List<BannerItem>>> bannerItemsFunc, bool restart = false)
        {
            var result = false;
            try
            {
                if (restart)
                {
                    SynoRioResources.Banner.Stop();
                    await Task.Delay(500);
                }

                var bannerItems = await bannerItemsFunc.Invoke();
                if (bannerItems != null && bannerItems.Any())
                {
                    // Specifically insert fixed item in the top if any - always overriden
                    if (bannerItems.Any(i => i.IsFixed == true))
                    {
                        // Only one fixed item survives: the one with the highest priority, where
                        // null counts as 0. For example, fixed items with priorities null, 3 and 5
                        // reduce to the priority-5 item alone. OrderByDescending is stable, so on
                        // a tie the earliest item wins.
                        var fixedItem = bannerItems
                            .Where(i => i.IsFixed == true)
                            .OrderByDescending(i => i.Priority.GetValueOrDefault())
                            .FirstOrDefault();
                        bannerItems = new List<BannerItem>() { fixedItem };
                    }

                    SynoRioResources.Banner.Init(bannerItems, _cache, _loggingService);
                    result = true;
                }
            }
            catch (Exception ex)
            {
                _loggingService?.LogException(ex);
            }
            finally
            {
                if (restart)
                {
                    TaskHelper.SafeFireAndForget(SynoRioResources.Banner.Start(_bannerLastItem));
                }
            }
            return result;
        }

        /// <summary>
        /// Keys are added in the order favourites, "All", nearest location, then its province and
        /// region ids. That order later sets the display order.
        /// </summary>
        async Task<List<BannerItem>> GetBannerItems()
        {
            // Get values to search
            List<string> values = new List<string>();
            // Favourite locations
            IEnumerable<string> favouriteLocations = (await _favsService.GetFavs()).Select(f => f.Id);
            values.AddRange(favouriteLocations);
            // Always load general banners
            values.Add("All");

            Location position = null;
            // Nearby location
            if (await Utils.CheclLocationPermissions())
            {
                position = await GeoLocatorHelper.GetPositionAsync();
                // The position is used only when one was obtained and it passes the coordinate
                // validity check.
                if (position != null && GeoLocatorHelper.CheckIsValidGeoPosition(position.Latitude, position.Longitude))
                {
                    var locations = (await _locationRepository.GetAllItemsAsync()).ToList();
                    if (locations.Any())
                    {
                        // Picks the stored location nearest to the device by haversine distance.
                        // First cannot fail here because Any was checked just above.
                        var location = locations.OrderBy(c => GeoLocatorHelper.GetHaversineDistance(c.Latitude, c.Longitude, position.Latitude, position.Longitude)).First();
                        values.Add(location.Id);
                        // The province and region ids are added only when their names are
                        // non-empty.
                        if (!string.IsNullOrEmpty(location.Province))
                        {
                            values.Add(location.ProvinceId);
                        }
                        if (!string.IsNullOrEmpty(location.Region))
                        {
                            values.Add(location.RegionId);
                        }
                    }
                    else
                    {
                        // With no stored locations, it falls back to reverse geocoding. The
                        // result's id is added only when it has a non-empty city.
                        var location = await DependencyService.Get<IGeoLocationService>().GetLocationForPositionAsync(position.Latitude, position.Longitude);
                        if (!string.IsNullOrEmpty(location?.City))
                        {
                            values.Add(location.Id);
                        }
                    }
                }
            }

            // A non-null position adds one more fetch for "GeoLocated" items. Distinct then
            // removes repeated items.
            return (await GetLocalizedBannerItems(position, values.ToArray())).Distinct().ToList();
        }

        /// <summary>
        /// Fetches run concurrently, but Task.WhenAll returns results in task order, so the key
        /// order is kept and geolocated items come last. If any fetch throws, the whole call throws
        /// to the caller's catch. With no values and no location, it returns an empty list.
        /// </summary>
        async Task<List<BannerItem>> GetLocalizedBannerItems(Location geoLocation, params string[] localizedValues)
        {
            List<Task<List<BannerItem>>> fetchTasks = new List<Task<List<BannerItem>>>();
            // In the same order of localizedValues because it will define its priority in the banner
            if (localizedValues != null && localizedValues.Any())
            {
                fetchTasks.AddRange(localizedValues.Select(l => GetBannerItemsInternal(l)));
            }

            // If there is a geolocation, add it the last
            if (geoLocation != null)
            {
                fetchTasks.Add(GetBannerItemsInternal("GeoLocated", geoLocation));
            }

            return (await Task.WhenAll(fetchTasks)).SelectMany(i => i).ToList();
        }

        async Task<List<BannerItem>> GetBannerItemsInternal(string localizedValue, Location geoLocation = null)
        {
            var items = (await _synoRioBannerRepository.GetLocalizedActiveItemsAsync(localizedValue)).ToList();
            // Global items are queried only when the localized query finds none for this key.
            if (!items.Any())
            {
                items = (await _synoRioBannerRepository.GetGlobalLocalizedActiveItemsAsync(localizedValue)).ToList();
            }

            if (geoLocation != null)
            {
                // Geo located banners which are in the threshold defined
                items = items.Where(i =>
                {
                    var points = i.GeoLocationPoints;
                    return points?.Any(p => GeoLocatorHelper.GetHaversineDistance(p.Latitude, p.Longitude, geoLocation.Latitude, geoLocation.Longitude) <= p.DistanceThreshold) == true;
                }).ToList();
            }

            return items.Select(i => i.ConvertToBannerItem()).ToList();
        }

        /// <summary>
        /// Stops the banner.
        /// </summary>
        public void StopBanner()
        {
            // Saved only when an item exists, so a null resume point never overwrites one already
            // saved.
            if (_bannerLastItem != null)
            {
                PreferencesHelper.SetObject(_bannerLastItem, "BannerLastItem");
            }

            SynoRioResources.Banner.Stop();
        }

        /// <summary>
        /// Cleans up banner.
        /// </summary>
        public void CleanUpBanner()
        {
            // Unlike StopBanner, this forgets the resume point both in storage and in memory, and
            // detaches the connectivity handler.
            PreferencesHelper.Remove("BannerLastItem");
            _bannerLastItem = null;
            SynoRioResources.Banner.Stop();
            ConnectivityHelper.ConnectivityChanged -= ConnectivityHelper_ConnectivityChanged;
        }

        /// <summary>
        /// Clears the cache.
        /// </summary>
        public void ClearCache()
        {
            // Delegates cache clearing entirely to the shared banner resource.
            SynoRioResources.Banner.ClearCache();
        }

        /// <summary>
        /// The lazy value is thread-safe, so one instance is created, on the first Instance access,
        /// and its dependencies are resolved from DIService at that moment.
        /// </summary>
        static Lazy<BannerService> _instance = new Lazy<BannerService>(() =>
        {
            return new BannerService(
                DIService.Instance.Get<IFavsService<SynoRioLocation>>(),
                DIService.Instance.Get<ISynoRioBannerRepository>(),
                DIService.Instance.Get<IJsonArrayResourceRepository<SynoRioLocation>>(),
                DIService.Instance.Get<ICacheService>(),
                DIService.Instance.Get<ILoggingService>());
        }, true);
    }
}
