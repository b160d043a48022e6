/*
 * Builds one process-wide Unity container and fills it once, on the first read of Instance, with
 * the app's cache, local and remote repositories, services and named alert messages, then hands
 * out resolved objects through the Get overloads. The Lazy field runs the private constructor,
 * whose Initialize registers the cache service first, then repositories, services and alerts;
 * building the JSON repositories resolves the cache straight away, so the cache has to be
 * registered before them. Type registrations are resolved by Unity only when first requested, so a
 * repository registration may name a service that is registered later in the sequence. After
 * construction, Instance also registers the DIService itself as IDIService, so objects the
 * container builds later can take it as a dependency. Callers read alerts and keyed repositories
 * by string name and can override constructor parameters by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObraLor.Repositories;
using ObraLor.Models;
using RenraLin.Backend.Firebase.Abstractions;
using ObraLor.Abstractions.Repositories;
using Unity;
using Unity.Injection;
using Unity.Resolution;
using ObraLor.Abstractions.Services;
using RenraLin.Services.Navigation.Abstractions;
using System.Net.Http;
using ZXing;
using RenraLin.Services.Favourites.Abstractions;
using RenraLin.Login.Abstractions;
using ObraLor.ViewModels;
using RenraLin.Translations.Abstractions;
using RenraLin.Cache.Abstractions;
using Unity.Lifetime;
using RenraLin.DTOs;
using ObraLor.Helpers;
using ObraLor.Resources.Localization;
using ObraLor.Views;
using Microsoft.WindowsAzure.MobileServices;
using RenraLin.Backend.Firebase;
using MobileServiceClient = Microsoft.WindowsAzure.MobileServices.MobileServiceClient;
using RenraLin.Backend.Azure;
using RenraLin.Backend.Azure.Abstractions;
using RenraLin.Services.Diagnostics.Abstraction;
using RenraLin.ImageRecognition.Abstractions;

namespace ObraLor.Services
{
    /// <summary>
    /// Holds no instance state of its own: the container and the lazy singleton are static fields,
    /// so every call through any reference reaches the same registrations. The constructor is
    /// private, so Instance is the only way to obtain the object.
    /// </summary>
    public class DIService : IDIService
    {   
        #region Constants

        /// <summary>
        /// Represents the key name for the Firebase banner repository.
        /// </summary>
        private const string BANNER_REPOSITORY_KEY = "Banner";

        /// <summary>
        /// Represents the key name for the Firebase config repository.
        /// </summary>
        private const string CONFIG_REPOSITORY_KEY = "Config";

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DIService"/> class.
        /// </summary>
        private DIService()
        {
            // Runs once, from the Lazy factory, because that factory is the only caller of the
            // private constructor; running Initialize a second time would register every type and
            // instance again over the current entries.
            this.Initialize();
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets the single instance for <see cref="DIService"/> class.
        /// </summary>
        public static IDIService Instance
        {
            // The first read builds the DIService and then adds it to the container. Later reads
            // skip the registration and return the cached value.
            get
            {
                // IsValueCreated is false only until the first Value read, so this branch is where
                // the container learns about the DIService itself.
                if (_instance.IsValueCreated is false)
                {
                    // Reading Value runs the private constructor, so the container is already
                    // filled by Initialize when the object comes back here.
                    var diService = _instance.Value;

                    // IDIService is not registered before this line, so nothing resolved inside
                    // Initialize can take it as a dependency; only later resolves can receive it.
                    RegisterDIService(diService);

                    // This is the same object Value now caches, so both branches return one
                    // instance.
                    return diService;
                }

                // Later reads return the cached object without touching the container.
                return _instance.Value;
            }
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Order matters here. The cache service is registered first because RegisterRepositories
        /// calls Resolve&lt;ICacheService&gt;() directly while building the JSON repositories.
        /// Without that registration the resolve would fail at that point, during container setup.
        /// </summary>
        private void Initialize()
        {
            // ContainerControlledLifetimeManager keeps one CacheService for the container's life,
            // so every repository built below receives the same cache object. Its constructor gets
            // a fixed key name string and the timeout taken from GlobalSettings.
            _container.RegisterType<ICacheService, RenraLin.Cache.CacheService>(new ContainerControlledLifetimeManager(),
                new InjectionConstructor(
                    /* Key name */    "com.jalbevik.obralor",
                    /* Cache time */  GlobalSettings.CONFIG_CACHE_TIMEOUT));

            // Repositories are registered before services. Registrations that depend on services,
            // such as the config repository's IDebugService parameter, resolve those only when the
            // repository is first resolved, which is after RegisterServices has run.
            this.RegisterRepositories();
            // Registers navigation, logging, favourites, debug, notification, virtual card, login,
            // translation and waste type recognition services.
            this.RegisterServices();
            // Alert messages come last. They read their AppResources strings once, here, so their
            // text follows the resource culture in effect when the container is first built.
            this.RegisterDisplayAlerts();
        }

        /// <summary>
        /// Static because the static Instance getter calls it with the freshly built object.
        /// </summary>
        private static void RegisterDIService(IDIService diService)
        {
            // RegisterInstance with a container-controlled manager makes every
            // Resolve<IDIService>() return this same object.
            _container.RegisterInstance(diService, new ContainerControlledLifetimeManager());
        }

        /// <summary>
        /// Pairs each service interface with an implementation and passes fixed constructor
        /// arguments through InjectionConstructor. The navigation map keys pages by view model
        /// type. Each factory returns a new page every time it is invoked and passes null for that
        /// page's constructor arguments. Logging is registered three times: under the library
        /// interface, the LoggingService registration replaces BaseLoggingService, and the
        /// unqualified ILoggingService also maps to LoggingService. FavsService receives the
        /// unqualified ILoggingService through a ResolvedParameter, together with the preference
        /// name Favs.
        /// </summary>
        private void RegisterServices()
        {
            // Registering NavigationService
            var pagesByKey = new Dictionary<Type, Func<Xamarin.Forms.Page>>
            {
                [typeof(WasteTypesViewModel)]   = () => new WasteTypesView(),
                [typeof(MapViewModel)]          = () => new MapView(null),
                [typeof(MainViewModel)]         = () => new MainView(null, null),
                [typeof(NewSynoRioViewModel)] = () => new NewSynoRioView(null),
                [typeof(CO2CalculatorViewModel)] = () => new CO2CalculatorView(),
                [typeof(VirtualCardViewModel)]  = () => new VirtualCardParentView(null),
                [typeof(AssignPointsViewModel)] = () => new AssignPointsParentView()
            };

            // NavigationService receives the pagesByKey dictionary itself, so a view model type
            // missing from it has no page factory here. The other registrations in this method use
            // ContainerControlledLifetimeManager, so each interface resolves to one shared object.
            // The debug service gets GlobalSettings.DEBUG_COUNT_THRESHOLD as its only constructor
            // argument.
            _container.RegisterType<INavigationService, RenraLin.Services.Navigation.NavigationService>(
                new ContainerControlledLifetimeManager(),
            new InjectionConstructor(
                    pagesByKey));

            // Registering LoggingService
            _container.RegisterType<RenraLin.Logging.Abstractions.ILoggingService, RenraLin.Logging.BaseLoggingService>(
                new ContainerControlledLifetimeManager());

            // Registering LoggingService
            _container.RegisterType<ILoggingService, LoggingService>(new ContainerControlledLifetimeManager());

            // This registers the same interface and name as the BaseLoggingService registration
            // above. Unity keeps the last registration for a type and name, so resolving
            // RenraLin.Logging.Abstractions.ILoggingService returns LoggingService. The
            // Firebase repositories receive it through their ResolvedParameter.
            _container.RegisterType<RenraLin.Logging.Abstractions.ILoggingService, LoggingService>(new ContainerControlledLifetimeManager());

            // Registering FavsService
            _container.RegisterType<IFavsService<SynoRioLocation>, RenraLin.Services.Favourites.FavsService<SynoRioLocation>>(
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(
                    /* loggingService      */ new ResolvedParameter<ILoggingService>(),
                    /* favsPreference      */ "Favs"));

            // Registering DebugService
            _container.RegisterType<IDebugService, RenraLin.Services.Diagnostics.DebugService>(
                    new ContainerControlledLifetimeManager(),
                new InjectionConstructor(
                    GlobalSettings.DEBUG_COUNT_THRESHOLD));

            // Registering NotificationService
            _container.RegisterType<INotificationService, NotificationService>(
                    new ContainerControlledLifetimeManager());

            // Registering VirtualCardService
            _container.RegisterType<IVirtualCardService, VirtualCardService>(
                    new ContainerControlledLifetimeManager());

            //Registering LoginService
            _container.RegisterType<RenraLin.Login.Abstractions.ILoginService, RenraLin.Login.Services.LoginService>(
                    new ContainerControlledLifetimeManager());

            // Login is registered under two interfaces. The library's ILoginService maps to the
            // library LoginService, and ObraLor's ILoginService maps to the app's LoginService.
            // Each registration has its own lifetime manager and implementation type, so they are
            // separate objects.
            _container.RegisterType<ObraLor.Abstractions.Services.ILoginService, LoginService>(
                    new ContainerControlledLifetimeManager());

            // Registering TranslationsService
            _container.RegisterType<RenraLin.Translations.Abstractions.ITranslationsService, RenraLin.Translations.Services.TranslationsService>(
                    new ContainerControlledLifetimeManager());

            // Same split as login: the library and app translation interfaces map to different
            // implementations, and each is kept as its own container-controlled instance.
            _container.RegisterType<ObraLor.Abstractions.Services.ITranslationsService, TranslationsService>(
                    new ContainerControlledLifetimeManager());

            // Registering Waste type recognition services
            this.RegisterWasteTypeRecognitionServices();
        }

        /// <summary>
        /// Builds the local JSON repositories eagerly with new and registers them as instances. It
        /// then registers the backend, Firebase database and SynoRio repositories as types that
        /// Unity constructs on first resolve. Three DatabaseRepository registrations share
        /// IDatabaseRepository and differ only by name and URI. The Banner and Config names come
        /// from the class constants, so the registrations and the ResolvedParameter lookups use
        /// identical keys. The VirtualCard registration has no lifetime manager, so each resolve
        /// builds a new DatabaseRepository, while Banner and Config are kept as single instances.
        /// </summary>
        private void RegisterRepositories()
        {
            // Registering JsonArrayResourceRepository
            IJsonArrayResourceRepository<SynoRioLocation> cityPositionsArrayResourceRepository = new JsonArrayResourceRepository<SynoRioLocation>(
                /* name             */ "CityPositions",
                /* dataSource       */ LocalSettings.CITYPOSITIONS_DATASOURCE,
                /* metadataSource   */ LocalSettings.CITYPOSITIONS_METADATASOURCE,
                /* cacheService     */ _container.Resolve<ICacheService>(),
                /* orderByFunction  */ locations => locations?.OrderBy(l => l.City)?.ToList(),
                /* isSingleInstance */ true);

            // RegisterInstance makes the container hand out this same object on every resolve. It
            // is also passed to any constructor that asks for
            // IJsonArrayResourceRepository<SynoRioLocation>.
            _container.RegisterInstance(cityPositionsArrayResourceRepository, new ContainerControlledLifetimeManager());

            // Name, data source and metadata source are null here, unlike the city positions
            // repository. No ordering function or single-instance flag is passed, so the
            // constructor's defaults apply.
            IJsonArrayResourceRepository<WastePickupManager> wasteManagerArrayResourceRepository = new JsonArrayResourceRepository<WastePickupManager>(
                /* name             */ null,
                /* dataSource       */ null,
                /* metadataSource   */ null,
                /* cacheService     */ _container.Resolve<ICacheService>());

            // Each JSON repository is keyed by its closed generic interface. The
            // WastePickupManager, WasteType and SynoRioItem instances therefore get separate
            // registrations and do not overwrite each other or the SynoRioLocation one.
            _container.RegisterInstance(wasteManagerArrayResourceRepository, new ContainerControlledLifetimeManager());

            // Built here rather than by the container, so the ResolvedParameter for
            // IJsonArrayResourceRepository<WasteType> in the SynoRioConfigRepository registration
            // receives this exact object.
            IJsonArrayResourceRepository<WasteType> wasteTypeArrayResourceRepository = new JsonArrayResourceRepository<WasteType>(
                /* name             */ null,
                /* dataSource       */ null,
                /* metadataSource   */ null,
                /* cacheService     */ _container.Resolve<ICacheService>());

            // After this instance registration, every resolve of
            // IJsonArrayResourceRepository<WasteType> returns the object created just above.
            _container.RegisterInstance(wasteTypeArrayResourceRepository, new ContainerControlledLifetimeManager());
            
            // This is the local SynoRioItem source that SynoRioRepository receives below, next to
            // the backend repository for the same item type.
            IJsonArrayResourceRepository<SynoRioItem> synoRioItemArrayResourceRepository = new JsonArrayResourceRepository<SynoRioItem>(
                /* name             */ null,
                /* dataSource       */ null,
                /* metadataSource   */ null,
                /* cacheService     */ _container.Resolve<ICacheService>());

            // Registered as an instance, so SynoRioRepository's ResolvedParameter gets this object
            // rather than a new repository.
            _container.RegisterInstance(synoRioItemArrayResourceRepository, new ContainerControlledLifetimeManager());

            // A single-object repository rather than an array one. Like the others it gets null
            // name and sources and the shared cache service.
            IJsonResourceRepository<CO2CalculatorConfig> co2CalculatorConfigResourceRepository = new JsonResourceRepository<CO2CalculatorConfig>(
                /* name             */ null,
                /* dataSource       */ null,
                /* metadataSource   */ null,
                /* cacheService     */ _container.Resolve<ICacheService>());

            // SynoRioConfigRepository receives this instance through its
            // IJsonResourceRepository<CO2CalculatorConfig> parameter.
            _container.RegisterInstance(co2CalculatorConfigResourceRepository, new ContainerControlledLifetimeManager());

            // Same shape as the CO2 calculator configuration repository, closed over
            // WasteTypeRecognitionConfig instead.
            IJsonResourceRepository<WasteTypeRecognitionConfig> wasteTypeRecognitionConfigResourceRepository = new JsonResourceRepository<WasteTypeRecognitionConfig>(
                /* name             */ null,
                /* dataSource       */ null,
                /* metadataSource   */ null,
                /* cacheService     */ _container.Resolve<ICacheService>());

            // Last of the local instances, so all six JSON repositories exist before any container
            // type that depends on them can be resolved.
            _container.RegisterInstance(wasteTypeRecognitionConfigResourceRepository, new ContainerControlledLifetimeManager());

            // Registering SynoRioRepository
            var backendClientLazy = new RenraLin.Helpers.AsyncLazy<IMobileServiceClient>(async () =>
            {
                // This runs only when the lazy value is first requested, not while this method
                // runs. That deferral is why it can resolve ISynoRioConfigRepository, which is
                // registered further down this method.
                var configRepository = _container.Resolve<ISynoRioConfigRepository>();
                // The backend endpoint comes from the general preferences that the config
                // repository loads, so the client cannot be built until that configuration has
                // been read.
                var appPreferences = await configRepository.GetGeneralPreferencesAsync();
                // If the preferences come back null, the ?. operator passes a null endpoint to
                // MobileServiceClient. A new HttpClientHandler is created for each client this
                // factory builds.
                return new MobileServiceClient(appPreferences?.BackendEndpoint, new HttpClientHandler());
            });

            // This is an open generic registration. Resolving IBackendRepository<SynoRioItem>
            // closes BackendRepository<> over SynoRioItem and passes the single backendClientLazy
            // object to its constructor. With no lifetime manager, each resolve creates a new
            // repository, but all of them hold that same lazy object.
            _container.RegisterType(typeof(IBackendRepository<>), typeof(BackendRepository<>),
                new InjectionConstructor(
                    backendClientLazy));

            // The backend repository and the local JSON repository are both closed over
            // SynoRioItem, so this repository reads the same item type from either source.
            _container.RegisterType<ISynoRioRepository, SynoRioRepository>(new ContainerControlledLifetimeManager(),
                new InjectionConstructor(
                    new ResolvedParameter<IBackendRepository<SynoRioItem>>(),
                    new ResolvedParameter<IJsonArrayResourceRepository<SynoRioItem>>(),
                    new ResolvedParameter<ISynoRioConfigRepository>()));

            // Registering Firebase RealTimeDatabase for Virtual Card
            _container.RegisterType<IDatabaseRepository, DatabaseRepository>(
                "VirtualCard",
                new InjectionConstructor(
                    /* URI          */ "https://spots-realtime-db.example/virtualcards",
                    /* accessKey    */ null,
                    /* loggingService */ new ResolvedParameter<RenraLin.Logging.Abstractions.ILoggingService>()));

            // Registering Firebase RealTimeDatabase for Banner
            _container.RegisterType<IDatabaseRepository, DatabaseRepository>(
                BANNER_REPOSITORY_KEY,
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(
                    /* URI          */ "https://spots-realtime-db.example/banner",
                    /* accessKey    */ null,
                    /* loggingService */ new ResolvedParameter<RenraLin.Logging.Abstractions.ILoggingService>()));

            // Registering Firebase RealTimeDatabase for Config
            _container.RegisterType<IDatabaseRepository, DatabaseRepository>(
                CONFIG_REPOSITORY_KEY,
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(
                    /* URI          */ "https://spots-realtime-db.example/config",
                    /* accessKey    */ null,
                    /* loggingService */ new ResolvedParameter<RenraLin.Logging.Abstractions.ILoggingService>()));

            // Registering SynoRioBannerRepository
            _container.RegisterType<ISynoRioBannerRepository, SynoRioBannerRepository>(
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(
                    new ResolvedParameter<IDatabaseRepository>(BANNER_REPOSITORY_KEY)));

            // Registering SynoRioConfigRepository
            _container.RegisterType<ISynoRioConfigRepository, SynoRioConfigRepository>(
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(
                    new ResolvedParameter<IDatabaseRepository>(CONFIG_REPOSITORY_KEY),
                    new ResolvedParameter<IJsonArrayResourceRepository<WasteType>>(),
                    new ResolvedParameter<IJsonResourceRepository<CO2CalculatorConfig>>(),
                    new ResolvedParameter<IJsonResourceRepository<WasteTypeRecognitionConfig>>(),
                    new ResolvedParameter<ICacheService>(),
                    new ResolvedParameter<IDebugService>()));
        }

        /// <summary>
        /// Called at the end of RegisterServices. Both registrations are container-controlled, and
        /// neither supplies an InjectionConstructor, so Unity chooses the constructors of the
        /// Imagga ImageRecognitionService and of WasteTypeRecognitionService and resolves their
        /// parameters itself.
        /// </summary>
        private void RegisterWasteTypeRecognitionServices()
        {
            // Registering Waste type image recognition service
            _container.RegisterType<IImageRecognitionService, RenraLin.ImageRecognition.Imagga.Services.ImageRecognitionService>(
                    new ContainerControlledLifetimeManager());

            
            // Registering Waste type recognition service
            _container.RegisterType<IWasteTypeRecognitionService, WasteTypeRecognitionService>(
                    new ContainerControlledLifetimeManager());
        }

        /// <summary>
        /// Every DisplayAlertMessage is registered as a named instance of the same type, so the
        /// string key is the only thing that tells them apart. A caller reads one with
        /// Get&lt;DisplayAlertMessage&gt;(key), which returns default for a key that is not
        /// registered. Each message uses AppResources.Ok as its cancel text.
        /// </summary>
        private void RegisterDisplayAlerts()
        {
            // Registering display alerts
            var internetConnectionRequiredAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.InternetDisplayAlertTitle,
                Message = AppResources.InternetDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // The lookup key must match exactly. For example,
            // Get<DisplayAlertMessage>("InternetConnectionRequired") returns this object, while
            // "InternetconnectionRequired" is not a registered name and yields default.
            _container.RegisterInstance("InternetConnectionRequired", internetConnectionRequiredAlertMessage, new ContainerControlledLifetimeManager());

            var newItemFieldsRequiredAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.NewItemFieldsRequiredTitle,
                Message = AppResources.NewItemFieldsRequiredMessage,
                Cancel = AppResources.Ok
            };
            // This key is separate from the later "FieldsRequired" registration; both exist and
            // carry different resource strings.
            _container.RegisterInstance("NewItemFieldsRequired", newItemFieldsRequiredAlertMessage, new ContainerControlledLifetimeManager());

            var wrongAddressAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.WrongAddressTitle,
                Message = AppResources.WrongAddressMessage,
                Cancel = AppResources.Ok
            };
            _container.RegisterInstance("WrongAddress", wrongAddressAlertMessage, new ContainerControlledLifetimeManager());

            var gpsConnectionRequiredAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.GpsRequiredDisplayAlertTitle,
                Message = AppResources.GpsRequiredDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // The key is spelled "GPS" in capitals, while the resource names use "Gps"; callers
            // must use the key spelling.
            _container.RegisterInstance("GPSConnectionRequired", gpsConnectionRequiredAlertMessage, new ContainerControlledLifetimeManager());

            var gpsConnectionFailedAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.GpsFailedDisplayAlertTitle,
                Message = AppResources.GpsFailedDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Same capitalised "GPS" key spelling as the registration above.
            _container.RegisterInstance("GPSConnectionFailed", gpsConnectionFailedAlertMessage, new ContainerControlledLifetimeManager());

            var locationPermissionRequestedAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.LocationPermissionRequestedDisplayTitle,
                Message = AppResources.LocationPermissionRequestedDisplayMessage,
                Cancel = AppResources.Ok
            };
            _container.RegisterInstance("LocationPermissionRequested", locationPermissionRequestedAlertMessage, new ContainerControlledLifetimeManager());

            var cameraPermissionRequestedAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.CameraPermissionRequestedDisplayAlertTitle,
                Message = AppResources.CameraPermissionRequestedDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // The camera alerts use three keys: permission requested, required and failed, each
            // backed by its own title and message resources.
            _container.RegisterInstance("CameraPermissionRequested", cameraPermissionRequestedAlertMessage, new ContainerControlledLifetimeManager());

            var cameraRequiredAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.CameraRequiredDisplayAlertTitle,
                Message = AppResources.CameraRequiredDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Registered under "CameraRequired", separate from the permission alert above.
            _container.RegisterInstance("CameraRequired", cameraRequiredAlertMessage, new ContainerControlledLifetimeManager());

            var cameraFailedAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.CameraFailedDisplayAlertTitle,
                Message = AppResources.CameraFailedDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            _container.RegisterInstance("CameraFailed", cameraFailedAlertMessage, new ContainerControlledLifetimeManager());

            var wasteTypeRecognitionServiceFirstTimeAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.FastModeFirstTimeDisplayAlertTitle,
                Message = AppResources.FastModeFirstTimeDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Its title and message come from the FastModeFirstTime resources, but callers look it
            // up by this WasteTypeRecognitionServiceFirstTime key.
            _container.RegisterInstance("WasteTypeRecognitionServiceFirstTime", wasteTypeRecognitionServiceFirstTimeAlertMessage, new ContainerControlledLifetimeManager());

            var wasteTypeRecognitionServiceNotAvailableAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.ImageRecognitionServiceNotAvailableDisplayAlertTitle,
                Message = AppResources.ImageRecognitionServiceNotAvailableDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // The three waste type recognition keys from here on draw their text from the
            // ImageRecognitionService resources, not from resources named after the key.
            _container.RegisterInstance("WasteTypeRecognitionServiceNotAvailable", wasteTypeRecognitionServiceNotAvailableAlertMessage, new ContainerControlledLifetimeManager());

            var wasteTypeRecognitionServiceFailedAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.ImageRecognitionServiceFailedDisplayAlertTitle,
                Message = AppResources.ImageRecognitionServiceFailedDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Registered as "WasteTypeRecognitionServiceFailed", with text from the
            // ImageRecognitionServiceFailed resources.
            _container.RegisterInstance("WasteTypeRecognitionServiceFailed", wasteTypeRecognitionServiceFailedAlertMessage, new ContainerControlledLifetimeManager());

            var wasteTypeRecognitionServiceNoCategoryRecognizedAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.ImageRecognitionServiceNoCategoryRecognizedDisplayAlertTitle,
                Message = AppResources.ImageRecognitionServiceNoCategoryRecognizedDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Registered as "WasteTypeRecognitionServiceNoCategoryRecognized", with text from the
            // ImageRecognitionServiceNoCategoryRecognized resources.
            _container.RegisterInstance("WasteTypeRecognitionServiceNoCategoryRecognized", wasteTypeRecognitionServiceNoCategoryRecognizedAlertMessage, new ContainerControlledLifetimeManager());

            var favPermissionRequestedAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.FavPermissionsRequestedDisplayAlertTitle,
                Message = AppResources.FavPermissionsRequestedDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // The key is plural, "FavPermissionsRequested", matching the resource names rather
            // than the local variable name.
            _container.RegisterInstance("FavPermissionsRequested", favPermissionRequestedAlertMessage, new ContainerControlledLifetimeManager());

            var newSynoRioNotAvailableAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.NewSynoRioNotAvailableDisplayAlertTitle,
                Message = AppResources.NewSynoRioNotAvailableDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Registered as "NewSynoRioNotAvailable", backed by the NewSynoRioNotAvailable title
            // and message resources.
            _container.RegisterInstance("NewSynoRioNotAvailable", newSynoRioNotAvailableAlertMessage, new ContainerControlledLifetimeManager());

            var co2CalculatorLoadFailedAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.Co2CalculatorLoadFailedDisplayAlertTitle,
                Message = AppResources.Co2CalculatorLoadFailedDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // The CO2 calculator keys use "CO2" in capitals, while their resource names use "Co2".
            _container.RegisterInstance("CO2CalculatorLoadFailed", co2CalculatorLoadFailedAlertMessage, new ContainerControlledLifetimeManager());

            var co2CalculatorNotAvailableAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.Co2CalculatorNotAvailableDisplayAlertTitle,
                Message = AppResources.Co2CalculatorNotAvailableDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Registered as "CO2CalculatorNotAvailable", with the same capitalised key spelling as
            // the alert above.
            _container.RegisterInstance("CO2CalculatorNotAvailable", co2CalculatorNotAvailableAlertMessage, new ContainerControlledLifetimeManager());

            var co2CalculatorZeroResultAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.Co2CalculatorZeroResultDisplayAlertTitle,
                Message = AppResources.Co2CalculatorZeroResultDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Registered as "CO2CalculatorZeroResult", with the same capitalised key spelling.
            _container.RegisterInstance("CO2CalculatorZeroResult", co2CalculatorZeroResultAlertMessage, new ContainerControlledLifetimeManager());

            var fieldsRequiredAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.FieldsRequiredDisplayAlertTitle,
                Message = AppResources.FieldsRequiredDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Registered as "FieldsRequired", the generic counterpart of the NewItemFieldsRequired
            // key.
            _container.RegisterInstance("FieldsRequired", fieldsRequiredAlertMessage, new ContainerControlledLifetimeManager());

            var serviceNotAvailableAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.ServiceNotAvailableDisplayAlertTitle,
                Message = AppResources.ServiceNotAvailableDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // "ServiceNotAvailable" and "ServiceFailed" are the general service alerts, each with
            // its own title resource.
            _container.RegisterInstance("ServiceNotAvailable", serviceNotAvailableAlertMessage, new ContainerControlledLifetimeManager());

            var serviceFailedAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.ServiceFailedDisplayAlertTitle,
                Message = AppResources.ServiceFailedDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Registered as "ServiceFailed", paired with the ServiceNotAvailable alert above.
            _container.RegisterInstance("ServiceFailed", serviceFailedAlertMessage, new ContainerControlledLifetimeManager());

            var loginFailedAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.LoginFailedDisplayAlertTitle,
                Message = AppResources.LoginFailedDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Registered as "LoginFailed", with the LoginFailed title and message resources.
            _container.RegisterInstance("LoginFailed", loginFailedAlertMessage, new ContainerControlledLifetimeManager());

            var virtualCardCreatedAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.VirtualCardCreatedDisplayAlertTitle,
                Message = AppResources.VirtualCardCreatedDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // The virtual card keys start here. Each has its own title and message resources
            // except where noted below.
            _container.RegisterInstance("VirtualCardCreated", virtualCardCreatedAlertMessage, new ContainerControlledLifetimeManager());

            var virtualCardDisabledAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.VirtualCardDisabledDisplayAlertTitle,
                Message = AppResources.VirtualCardDisabledDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Registered as "VirtualCardDisabled".
            _container.RegisterInstance("VirtualCardDisabled", virtualCardDisabledAlertMessage, new ContainerControlledLifetimeManager());

            var virtualCardInvalidUserIdAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.VirtualCardInvalidUserIdDisplayAlertTitle,
                Message = AppResources.VirtualCardInvalidUserIdDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Registered as "VirtualCardInvalidUserId".
            _container.RegisterInstance("VirtualCardInvalidUserId", virtualCardInvalidUserIdAlertMessage, new ContainerControlledLifetimeManager());

            var virtualCardPointsProviderIsDisabledAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.VirtualCardPointsProvidersDisableDisplayAlertTitle,
                Message = AppResources.VirtualCardPointsProvidersDisableDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // The key "VirtualCardPointsProviderDisabled" differs from its resource names, which
            // read PointsProvidersDisable.
            _container.RegisterInstance("VirtualCardPointsProviderDisabled", virtualCardPointsProviderIsDisabledAlertMessage, new ContainerControlledLifetimeManager());

            var virtualCardRedeemPointsEmptyAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.VirtualCardRedeemPointsDisplayAlertTitle,
                Message = AppResources.VirtualCardRedeemPointsEmptyDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // The title is the general RedeemPoints title, while the message is the
            // RedeemPointsEmpty one.
            _container.RegisterInstance("VirtualCardRedeemPointsEmpty", virtualCardRedeemPointsEmptyAlertMessage, new ContainerControlledLifetimeManager());

            var virtualCardUseTermsAcceptanceRequiredAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.VirtualCardUseTermsAcceptanceDisplayAlertTitle,
                Message = AppResources.VirtualCardUseTermsAcceptanceDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // The key is "VirtualCardUseTermsAcceptance", without the "Required" found in the
            // local variable name.
            _container.RegisterInstance("VirtualCardUseTermsAcceptance", virtualCardUseTermsAcceptanceRequiredAlertMessage, new ContainerControlledLifetimeManager());

            var virtualCardPasswordsNotEqualsAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.VirtualCardSignInFailedDisplayAlertTitle,
                Message = AppResources.VirtualCardPasswordsNotEqualsDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Shows the sign-in failure title with the passwords-not-equal message.
            _container.RegisterInstance("VirtualCardPasswordsNotEquals", virtualCardPasswordsNotEqualsAlertMessage, new ContainerControlledLifetimeManager());

            var virtualCardPasswordRecoverySucceededAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.VirtualCardPasswordRecoverySucceededDisplayAlertTitle,
                Message = AppResources.VirtualCardPasswordRecoverySucceededDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Registered as "VirtualCardPasswordRecoverySucceeded".
            _container.RegisterInstance("VirtualCardPasswordRecoverySucceeded", virtualCardPasswordRecoverySucceededAlertMessage, new ContainerControlledLifetimeManager());

            var virtualCardInvalidEmailAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.VirtualCardInvalidEmailDisplayAlertTitle,
                Message = AppResources.VirtualCardInvalidEmailDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Registered as "VirtualCardInvalidEmail".
            _container.RegisterInstance("VirtualCardInvalidEmail", virtualCardInvalidEmailAlertMessage, new ContainerControlledLifetimeManager());

            var maxFavsReachedDisplayAlertAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.MaxFavsReachedDisplayAlertTitle,
                Message = AppResources.MaxFavsReachedDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Registered as "MaxFavsReached".
            _container.RegisterInstance("MaxFavsReached", maxFavsReachedDisplayAlertAlertMessage, new ContainerControlledLifetimeManager());

            var incidentAlertEmptyReasonAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.IncidentAlertErrorDisplayAlertTitle,
                Message = AppResources.IncidentAlertEmptyReasonDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // The four incident alerts share IncidentAlertErrorDisplayAlertTitle and differ only
            // in their message.
            _container.RegisterInstance("IncidentAlertEmptyReason", incidentAlertEmptyReasonAlertMessage, new ContainerControlledLifetimeManager());

            var incidentAlertEmptyPhotoAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.IncidentAlertErrorDisplayAlertTitle,
                Message = AppResources.IncidentAlertEmptyPhotoDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Uses the shared incident error title with the empty-photo message.
            _container.RegisterInstance("IncidentAlertEmptyPhoto", incidentAlertEmptyPhotoAlertMessage, new ContainerControlledLifetimeManager());

            var incidentAlertEmptyLocationAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.IncidentAlertErrorDisplayAlertTitle,
                Message = AppResources.IncidentAlertEmptyLocationDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Uses the shared incident error title with the empty-location message.
            _container.RegisterInstance("IncidentAlertEmptyLocation", incidentAlertEmptyLocationAlertMessage, new ContainerControlledLifetimeManager());

            var incidentAlertEmptyVirtualCardAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.IncidentAlertErrorDisplayAlertTitle,
                Message = AppResources.IncidentAlertEmptyVirtualCardDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Uses the shared incident error title with the empty-virtual-card message; this is
            // the last of the four incident alerts.
            _container.RegisterInstance("IncidentAlertEmptyVirtualCard", incidentAlertEmptyVirtualCardAlertMessage, new ContainerControlledLifetimeManager());

            var verificationSystemEmptyPhotoAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.VerificationSystemErrorDisplayAlertTitle,
                Message = AppResources.VerificationSystemEmptyPhotoDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // The verification system alerts share VerificationSystemErrorDisplayAlertTitle.
            _container.RegisterInstance("VerificationSystemEmptyPhoto", verificationSystemEmptyPhotoAlertMessage, new ContainerControlledLifetimeManager());

            var verificationSystemEmptyLocationAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.VerificationSystemErrorDisplayAlertTitle,
                Message = AppResources.VerificationSystemEmptyLocationDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Uses the shared verification system title with the empty-location message.
            _container.RegisterInstance("VerificationSystemEmptyLocation", verificationSystemEmptyLocationAlertMessage, new ContainerControlledLifetimeManager());

            var verificationSystemEmptyVirtualCardAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.VerificationSystemErrorDisplayAlertTitle,
                Message = AppResources.VerificationSystemEmptyVirtualCardDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Uses the shared verification system title with the empty-virtual-card message.
            _container.RegisterInstance("VerificationSystemEmptyVirtualCard", verificationSystemEmptyVirtualCardAlertMessage, new ContainerControlledLifetimeManager());

            var verificationSystemAssignPointsSessionNotLoadedAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.VerificationSystemErrorDisplayAlertTitle,
                Message = AppResources.AssignPointsSessionNotLoadedDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Reuses the AssignPointsSessionNotLoaded message under the verification system title.
            // The AssignPointsSessionNotLoaded key below shows the same message under the assign
            // points title.
            _container.RegisterInstance("VerificationSystemAssignPointsSessionNotLoaded", verificationSystemAssignPointsSessionNotLoadedAlertMessage, new ContainerControlledLifetimeManager());

            var virtualCardNotRegisteredAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.VirtualCardNotRegisteredDisplayAlertTitle,
                Message = AppResources.VirtualCardNotRegisteredDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Registered as "VirtualCardNotRegistered", with its own title and message.
            _container.RegisterInstance("VirtualCardNotRegistered", virtualCardNotRegisteredAlertMessage, new ContainerControlledLifetimeManager());

            var assignPointsSessionNotLoadedAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.AssignPointsErrorDisplayAlertTitle,
                Message = AppResources.AssignPointsSessionNotLoadedDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // The assign points alerts from here share AssignPointsErrorDisplayAlertTitle and
            // differ only in their message.
            _container.RegisterInstance("AssignPointsSessionNotLoaded", assignPointsSessionNotLoadedAlertMessage, new ContainerControlledLifetimeManager());

            var assignPointsVerificationDifferentProvidersAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.AssignPointsErrorDisplayAlertTitle,
                Message = AppResources.AssignPointsVerificationDifferentProvidersDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Uses the shared assign points title with the different-providers message.
            _container.RegisterInstance("AssignPointsVerificationDifferentProviders", assignPointsVerificationDifferentProvidersAlertMessage, new ContainerControlledLifetimeManager());

            var assignPointsEmptyPointsAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.AssignPointsErrorDisplayAlertTitle,
                Message = AppResources.AssignPointsEmptyPointsDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Uses the shared assign points title with the empty-points message.
            _container.RegisterInstance("AssignPointsEmptyPoints", assignPointsEmptyPointsAlertMessage, new ContainerControlledLifetimeManager());

            var assignPointsConfigurationChangedAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.AssignPointsErrorDisplayAlertTitle,
                Message = AppResources.AssignPointsConfigurationChangedDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Uses the shared assign points title with the configuration-changed message.
            _container.RegisterInstance("AssignPointsConfigurationChanged", assignPointsConfigurationChangedAlertMessage, new ContainerControlledLifetimeManager());

            var assignPointsConfigurationNotLoadedAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.AssignPointsErrorDisplayAlertTitle,
                Message = AppResources.AssignPointsConfigurationNotLoadedDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Uses the shared assign points title with the configuration-not-loaded message.
            _container.RegisterInstance("AssignPointsConfigurationNotLoaded", assignPointsConfigurationNotLoadedAlertMessage, new ContainerControlledLifetimeManager());

            var assignPointsProviderNotLoadedAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.AssignPointsErrorDisplayAlertTitle,
                Message = AppResources.AssignPointsProviderNotLoadedDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Uses the shared assign points title with the provider-not-loaded message.
            _container.RegisterInstance("AssignPointsProviderNotLoaded", assignPointsProviderNotLoadedAlertMessage, new ContainerControlledLifetimeManager());

            var assignPointsProviderIsDisabledAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.AssignPointsErrorDisplayAlertTitle,
                Message = AppResources.AssignPointsProviderIsDisabledDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Uses the shared assign points title with the provider-disabled message.
            _container.RegisterInstance("AssignPointsProviderIsDisabled", assignPointsProviderIsDisabledAlertMessage, new ContainerControlledLifetimeManager());

            var wasteTypesNotLoadedAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.ErrorDisplayAlertTitle,
                Message = AppResources.WasteTypesNotLoadedDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // The remaining alerts share the generic ErrorDisplayAlertTitle.
            _container.RegisterInstance("WasteTypesNotLoaded", wasteTypesNotLoadedAlertMessage, new ContainerControlledLifetimeManager());

            var wasteTypeNotExistsAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.ErrorDisplayAlertTitle,
                Message = AppResources.WasteTypeNotExistsDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Uses the generic error title with the waste-type-not-exists message.
            _container.RegisterInstance("WasteTypeNotExists", wasteTypeNotExistsAlertMessage, new ContainerControlledLifetimeManager());

            var synoRioItemNotLoadedAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.ErrorDisplayAlertTitle,
                Message = AppResources.SynoRioItemNotLoadedDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Uses the generic error title with the SynoRioItem-not-loaded message.
            _container.RegisterInstance("SynoRioItemNotLoaded", synoRioItemNotLoadedAlertMessage, new ContainerControlledLifetimeManager());

            var emptyQRCodeAlertMessage = new DisplayAlertMessage
            {
                Title = AppResources.ErrorDisplayAlertTitle,
                Message = AppResources.EmptyQRCodeDisplayAlertMessage,
                Cancel = AppResources.Ok
            };
            // Last registration of Initialize. When this method returns, the constructor finishes
            // and Instance goes on to register the DIService itself.
            _container.RegisterInstance("EmptyQRCode", emptyQRCodeAlertMessage, new ContainerControlledLifetimeManager());
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Gets a service registered for the specified type.
        /// </summary>
        /// <typeparam name="T">Type of service required.</typeparam>
        /// <returns>Implementation of required service if any.</returns>
        public T Get<T>()
        {
            // Resolves the unnamed registration for T. Unlike Get<T>(string), it does not check
            // IsRegistered first, so a missing registration is left to Unity's own Resolve
            // behaviour.
            return _container.Resolve<T>();
        }

        /// <summary>
        /// Named lookup, used for alert messages and other keyed registrations. A call with a
        /// single string argument binds here rather than to the params overloads, because this
        /// signature matches without expanding a params array.
        /// </summary>
        public T Get<T>(string name)
        {
            // IsRegistered checks this exact name for T, so an unknown key never reaches Resolve.
            if (!_container.IsRegistered<T>(name))
            {
                // default(T) is null for reference types and a zeroed value for value types, so
                // callers must handle that result for unknown names.
                return default(T);
            }

            // Only reached for a registered name, so this returns the registration made under that
            // name, such as a shared alert instance.
            return _container.Resolve<T>(name);
        }

        /// <summary>
        /// Resolves the unnamed registration while replacing named constructor arguments. For
        /// example, the pair ("id", 5) becomes ParameterOverride("id", 5), so a constructor
        /// parameter called id receives 5 instead of a value supplied by the container.
        /// </summary>
        public T Get<T>(params KeyValuePair<string, object>[] constructorParameters)
        {
            // A null array falls back to the plain overload. An empty array is not null, so it
            // goes on to Resolve with no overrides.
            if (constructorParameters == null)
            {
                return Get<T>();
            }

            // Each pair's Key must match a constructor parameter name, since ParameterOverride
            // matches by name; the Value is passed as given.
            return _container.Resolve<T>(constructorParameters.Select(e => new ParameterOverride(e.Key, e.Value)).ToArray());
        }

        /// <summary>
        /// With a null array this defers to Get&lt;T&gt;(string), which returns default for an
        /// unknown name. With a non-null array it calls Resolve directly, without that registration
        /// check.
        /// </summary>
        public T Get<T>(string name, params KeyValuePair<string, object>[] constructorParameters)
        {
            if (constructorParameters == null)
            {
                // Passes the name alone, so the IsRegistered check in Get<T>(string) applies on
                // this path.
                return Get<T>(name);
            }

            // Combines the named registration with by-name constructor overrides built the same
            // way as in the unnamed overload.
            return _container.Resolve<T>(name, constructorParameters.Select(e => new ParameterOverride(e.Key, e.Value)).ToArray());
        }

        #endregion
        #region Private Fields

        /// <summary>
        /// The factory runs on the first Value read, which only the Instance getter performs. By
        /// then type initialization has already assigned _container, even though that field is
        /// declared after this one. A Lazy&lt;T&gt; created with only a factory uses its default
        /// thread-safety mode, so the constructor runs once even if several threads read Value.
        /// </summary>
        static Lazy<DIService> _instance = new Lazy<DIService>(() => new DIService());
        /// <summary>
        /// One container shared by every caller of this class. It is readonly and never replaced,
        /// and all registrations and resolves above go through it.
        /// </summary>
        static readonly IUnityContainer _container = new UnityContainer();

        #endregion
    }
}
