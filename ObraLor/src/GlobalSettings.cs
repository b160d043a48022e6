/*
 * Gathers the app's shared settings in one static holder: location request settings, text and
 * photo limits, topic strings for view-model-to-view and user-notice messages, preference, session
 * and cache keys, backend configuration paths, and cache lifetimes. Most values are compile-time
 * constants. Three static readonly paths are built once, during type initialization, from the
 * country code or localization returned by LocalizationHelper. Those paths stay fixed for the rest
 * of the process, so a later change of device language or region does not reach them. The class
 * keeps no per-instance state; other code reads its members through the type name.
 */
using System;
using System.Linq;
using Xamarin.Essentials;
using RenraLin.Helpers;

namespace ObraLor
{
    /// <summary>
    /// Holds only const and static members, so an instance would carry nothing. A const is copied
    /// into each compiled caller, so changing one means rebuilding every assembly that reads it,
    /// while a static readonly value is read at run time. Reading a const never triggers type
    /// initialization, but reading any static field does, and that is when the LocalizationHelper
    /// calls below run.
    /// </summary>
    public class GlobalSettings
    {
        //------------------------------------
        //  Global constants
        //------------------------------------

        public const GeolocationAccuracy GPS_ACCURACY = GeolocationAccuracy.Best;
        /// <summary>
        /// Static readonly rather than const because C# cannot make a TimeSpan a compile-time
        /// constant; the same applies to every TimeSpan setting in this class.
        /// </summary>
        public static readonly TimeSpan GPS_TIMEOUT = TimeSpan.FromSeconds(10);

        /// <summary>
        /// The name suggests an unlimited lifetime, but the value is a finite 3650 days, about ten
        /// years, so an entry stored with it still gets an expiry date.
        /// </summary>
        public static readonly TimeSpan CACHE_INFINITE_EXPIREIN = TimeSpan.FromDays(3650);

        public const int MINIMUM_TEXT_LENGTH = 3;
        /// <summary>
        /// Readonly fixes only the array reference; its elements can still be overwritten, and
        /// every reader would see the change. If passed to string.Split, the text "Alpha-Beta/Gamma
        /// Delta" gives four parts, one for each break at a space, hyphen or slash.
        /// </summary>
        public static readonly char[] CITY_SEPARATORS = { ' ', '-', '/' };
        public const int DEBUG_COUNT_THRESHOLD = 6;

        public const int CUSTOM_PHOTO_SIZE = 20;
        public const int COMPRESSION_QUALITY = 92;

        public const double ADDRESS_DISTANCE_FROM_CENTER = 0.5;
        public const double DISTANCE_FROM_CENTER = 2;
        public const double LATITUDEDEGREES_OFFSET = 0.012;

        //------------------------------------
        //  ViewModelToView Message subscriptions
        //------------------------------------

        //RichDialogContent
        public const string VIEWMODELTOVIEW_MESSAGE_TOPIC = "ViewModelToViewMessage";
        /// <summary>
        /// Each TYPE string below is a separate value from the topic above. Only the string value
        /// travels with a message, not the constant's name, so values within this group must stay
        /// distinct.
        /// </summary>
        public const string VIEWMODELTOVIEW_MESSAGE_TYPE_RICHDIALOG = "RichDialog";

        public const string VIEWMODELTOVIEW_MESSAGE_TYPE_LOADSYNORIOS = "LoadSynoRios";

        public const string VIEWMODELTOVIEW_MESSAGE_TYPE_LOADNEWSYNORIO = "LoadNewSynoRio";

        public const string VIEWMODELTOVIEW_MESSAGE_TYPE_FADEOUTWRONGWASTETYPELABEL = "FadeOutWrongWasteTypeLabel";

        public const string VIEWMODELTOVIEW_MESSAGE_TYPE_CLOSEWASTEPICKUPMANAGERSPANEL = "CloseWastePickupManagersPanel";
        public const string VIEWMODELTOVIEW_MESSAGE_TYPE_SHOWWASTEPICKUPMANAGERSPANEL = "ShowWastePickupManagersPanel";

        public const string VIEWMODELTOVIEW_MESSAGE_TYPE_CLOSEFILTEROPTIONSPANEL = "CloseFilterOptionsPanel";

        public const string VIEWMODELTOVIEW_MESSAGE_TYPE_LOADMAPOPTIONS = "LoadMapOptions";

        public const string VIEWMODELTOVIEW_MESSAGE_TYPE_ADDEDFAV = "AddedFav";
        public const string VIEWMODELTOVIEW_MESSAGE_TYPE_FAVPERMISSIONS = "FavPermissions";
        public const string VIEWMODELTOVIEW_MESSAGE_TYPE_FAVADDFIRSTTIME = "FavAddFirstTime";
        public const string VIEWMODELTOVIEW_MESSAGE_TYPE_FASTMODE_FIRSTTIME = "FastModeFirstTime";

        public const string VIEWMODELTOVIEW_MESSAGE_TYPE_WASTETYPERECOGNITIONSERVICE_SHOWRESULTS = "WasteTypeRecognitionServiceShowResults";

        public const string VIEWMODELTOVIEW_MESSAGE_TYPE_CITIESAUTOCOMPLETE_LOADWITHCITY = "CitiesAutocompleteLoadWithCity";
        public const string VIEWMODELTOVIEW_MESSAGE_TYPE_REFRESHUI = "RefreshUI";

        //------------------------------------
        //  Advertisement subscriptions
        //------------------------------------

        public const string MAP_ITEMS_LOADED_MESSAGE_TOPIC = "MapItemsLoaded";

        //------------------------------------
        //  InformUser subscriptions
        //------------------------------------
        public const string NEW_ITEM_FIELDS_REQUIRED_MESSAGE_TOPIC = "NewItemFieldsRequired";
        public const string FIELDS_REQUIRED_MESSAGE_TOPIC = "FieldsRequired";
        public const string NAME_GOOGLEACCOUNT_DESIRED_MESSAGE_TOPIC = "NameGoogleAccountDesired";
        public const string WRONG_ADDRESS_MESSAGE_TOPIC = "WrongAddress";
        public const string INTERNET_CONNECTION_REQUIRED_MESSAGE_TOPIC = "InternetConnectionRequired";
        public const string WASTETYPES_NOTLOADED_MESSAGE_TOPIC = "WasteTypesNotLoaded";
        public const string WASTETYPE_NOTEXISTS_MESSAGE_TOPIC = "WasteTypeNotExists";
        public const string GPS_CONNECTION_REQUIRED_MESSAGE_TOPIC = "GPSConnectionRequired";
        public const string GPS_CONNECTION_FAILED_MESSAGE_TOPIC = "GPSConnectionFailed";
        public const string NEW_ITEM_SAVED_MESSAGE_TOPIC = "NewItemSaved";
        public const string LOCATION_PERMISSION_REQUESTED_MESSAGE_TOPIC = "LocationPermissionRequested";
        public const string FAV_PERMISSIONS_REQUESTED_MESSAGE_TOPIC = "FavPermissionsRequested";
        public const string CAMERA_PERMISSION_REQUESTED_MESSAGE_TOPIC = "CameraPermissionRequested";
        public const string CAMERA_REQUIRED_MESSAGE_TOPIC = "CameraRequired";
        public const string CAMERA_FAILED_MESSAGE_TOPIC = "CameraFailed";
        public const string WASTETYPERECOGNITIONSERVICE_FIRSTTIME_MESSAGE_TOPIC = "WasteTypeRecognitionServiceFirstTime";
        public const string WASTETYPERECOGNITIONSERVICE_NOTAVAILABLE_MESSAGE_TOPIC = "WasteTypeRecognitionServiceNotAvailable";
        public const string WASTETYPERECOGNITIONSERVICE_FAILED_MESSAGE_TOPIC = "WasteTypeRecognitionServiceFailed";
        /// <summary>
        /// The value reads "NoCategoryRecognized" while the name says NOTCATEGORYRECOGNIZED; any
        /// comparison sees only the value.
        /// </summary>
        public const string WASTETYPERECOGNITIONSERVICE_NOTCATEGORYRECOGNIZED_MESSAGE_TOPIC = "WasteTypeRecognitionServiceNoCategoryRecognized";
        public const string NEWSYNORIO_NOTAVAILABLE_MESSAGE_TOPIC = "NewSynoRioNotAvailable";
        public const string CO2CALCULATOR_LOADFAILED_MESSAGE_TOPIC = "CO2CalculatorLoadFailed";
        public const string CO2CALCULATOR_NOTAVAILABLE_MESSAGE_TOPIC = "CO2CalculatorNotAvailable";
        public const string CO2CALCULATOR_ZERORESULT_MESSAGE_TOPIC = "CO2CalculatorZeroResult";

        //Banner
        public const string OPENSYNORIO_MESSAGE_TOPIC = "OpenSynoRio";
        public const string OPENBANNERITEM_MESSAGE_TOPIC = "OpenBannerItem";
        public const string OPENIAM_MESSAGE_TOPIC = "OpenIAM";


        //Login
        public const string SERVICE_NOTAVAILABLE_MESSAGE_TOPIC = "ServiceNotAvailable";
        public const string SERVICE_FAILED_MESSAGE_TOPIC = "ServiceFailed";
        public const string LOGIN_FAILED_MESSAGE_TOPIC = "LoginFailed";
        public const string LOGIN_EMAILNOTVERIFIED_MESSAGE_TOPIC = "LoginEmailNotVerified";

        //VirtualCard
        public const string VIRTUALCARD_CREATED_MESSAGE_TOPIC = "VirtualCardCreated";
        public const string VIRTUALCARD_DISABLED_MESSAGE_TOPIC = "VirtualCardDisabled";
        public const string VIRTUALCARD_NOTREGISTERED_MESSAGE_TOPIC = "VirtualCardNotRegistered";
        public const string VIRTUALCARD_NOTEXISTS_MESSAGE_TOPIC = "VirtualCardNotExists";
        public const string VIRTUALCARD_INVALIDUSERID_MESSAGE_TOPIC = "VirtualCardInvalidUserId";
        public const string VIRTUALCARD_POINTSPROVIDERDISABLED_MESSAGE_TOPIC = "VirtualCardPointsProviderDisabled";
        public const string VIRTUALCARD_REDEEMPOINTSEMPTY_MESSAGE_TOPIC = "VirtualCardRedeemPointsEmpty";
        public const string VIRTUALCARD_USETERMSACCEPTANCE_MESSAGE_TOPIC = "VirtualCardUseTermsAcceptance";
        public const string VIRTUALCARD_VIRTUALCARDPASSWORDSNOTEQUALS_MESSAGE_TOPIC = "VirtualCardPasswordsNotEquals";
        public const string VIRTUALCARD_VIRTUALCARDPASSWORDRECOVERYSUCCEEDED_MESSAGE_TOPIC = "VirtualCardPasswordRecoverySucceeded";
        public const string VIRTUALCARD_INVALIDEMAIL_MESSAGE_TOPIC = "VirtualCardInvalidEmail";
        public const string MAXFAVSREACHED_MESSAGE_TOPIC = "MaxFavsReached";

        // Incident alert
        public const string INCIDENTALERTEMPTYREASON_MESSAGE_TOPIC = "IncidentAlertEmptyReason";
        public const string INCIDENTALERTEMPTYPHOTO_MESSAGE_TOPIC = "IncidentAlertEmptyPhoto";
        public const string INCIDENTALERTEMPTYLOCATION_MESSAGE_TOPIC = "IncidentAlertEmptyLocation";
        public const string INCIDENTALERTEMPTYVIRTUALCARD_MESSAGE_TOPIC = "IncidentAlertEmptyVirtualCard";

        // Verification system
        public const string VERIFICATIONSYSTEMEMPTYPHOTO_MESSAGE_TOPIC = "VerificationSystemEmptyPhoto";
        public const string VERIFICATIONSYSTEMEMPTYLOCATION_MESSAGE_TOPIC = "VerificationSystemEmptyLocation";
        public const string VERIFICATIONSYSTEMEMPTYVIRTUALCARD_MESSAGE_TOPIC = "VerificationSystemEmptyVirtualCard";
        public const string VERIFICATIONSYSTEMASSIGNPOINTSSESSIONNOTLOADED_MESSAGE_TOPIC = "VerificationSystemAssignPointsSessionNotLoaded";

        // Assign points
        public const string ASSIGNPOINTSSESSIONNOTLOADED_MESSAGE_TOPIC = "AssignPointsSessionNotLoaded";
        public const string ASSIGNPOINTSVERIFICATIONDIFFERENTPROVIDERS_MESSAGE_TOPIC = "AssignPointsVerificationDifferentProviders";
        public const string ASSIGNPOINTSEMPTYPOINTS_MESSAGE_TOPIC = "AssignPointsEmptyPoints";
        public const string ASSIGNPOINTSCONFIGURATIONCHANGED_MESSAGE_TOPIC = "AssignPointsConfigurationChanged";
        public const string ASSIGNPOINTSCONFIGURATIONNOTLOADED_MESSAGE_TOPIC = "AssignPointsConfigurationNotLoaded";
        public const string ASSIGNPOINTSPROVIDERNOTLOADED_MESSAGE_TOPIC = "AssignPointsProviderNotLoaded";
        public const string ASSIGNPOINTSPROVIDERISDISABLED_MESSAGE_TOPIC = "AssignPointsProviderIsDisabled";

        // Qr code reading
        public const string SYNORIOITEMNOTLOADED_MESSAGE_TOPIC = "SynoRioItemNotLoaded";
        public const string EMPTYQRCODE_MESSAGE_TOPIC = "EmptyQRCode";

        //------------------------------------
        //  Shared preferences
        //------------------------------------

        public const string FAV_PERMISSIONS_CHECKED = "FavPermissionsChecked";
        /// <summary>
        /// Preference keys are plain strings, so two settings given the same text would read and
        /// overwrite one entry in any store keyed by that text.
        /// </summary>
        public const string FAV_ADDFIRSTTIME_CHECKED = "FavAddFirstTimeChecked";
        public const string TUTORIAL_LAUNCH_CHECKED = "TutorialLaunchChecked";

        //------------------------------------
        //  VirtualCard 
        //------------------------------------
        public const string VIRTUALCARD_SESSION = "VirtualCardSession";
        public const string VIRTUALCARD_POINTSASSIGNER_SESSION = "VirtualCardPointsAssignerSession";
        public const string VIRTUALCARD_REPOSITORY_KEY = "VirtualCard";
        public const string VIRTUALCARD_CTOR_ACCESSKEY_PARAM = "accessKey";
        public const string VIRTUALCARD_FIRSTCREATED_KEY = "VirtualCardFirstCreated";

        public const string BANNER_LASTITEM_PREFERENCE = "BannerLastItem";
        public const string FAVS_PREFERENCE = "Favs";
        /// <summary>
        /// Same text as WASTETYPERECOGNITIONSERVICE_FIRSTTIME_MESSAGE_TOPIC. One is a preference
        /// key and the other a message topic, and a lookup keyed only by text could not tell them
        /// apart.
        /// </summary>
        public const string WASTETYPERECOGNITIONSERVICE_FIRSTTIME_PREFERENCE = "WasteTypeRecognitionServiceFirstTime";

        /// <summary>
        /// Upper-case text. A default string comparison with == or string.Equals is ordinal and
        /// case-sensitive, so "true" or "True" would not equal it.
        /// </summary>
        public const string TRUE_TOKEN = "TRUE";
        public const string GOOGLE_IDTOKEN_TOKENTYPE = "GoogleIdToken";
        public const string LANGUAGE_PARAM = "lang";

        //------------------------------------
        //  Spot configuration
        //------------------------------------
        
        public const string SYNORIO_WRONDATA_INCIDENTALERTID = "synoriowrongdata";

        //------------------------------------
        //  Cache keys
        //------------------------------------

        public const string GENERALPREFERENCES_CACHE_KEY = "GeneralPreferences";
        public const string LOGINRESULT_CACHE_KEY = "LoginResult";
        public const string LOCALIZATION_CACHE_KEY = "Localization";
        public const string CO2CALCULATORCONFIG_CACHE_KEY = "CO2CalculatorConfig";
        public const string TRANSLATIONSCONFIG_CACHE_KEY = "TranslationsConfig";
        public const string WASTETYPES_CACHE_KEY = "WasteTypesConfig";
        public const string INCIDENTALERT_CACHE_KEY = "IncidentAlert";
        public const string VIRTUALCARD_POINTSPROVIDERS_CACHE_KEY = "VirtualCardPointsProvidersConfig";

        //------------------------------------
        //  Resources
        //------------------------------------

        public const string LOCATIONS_RESOURCE_NAME = "CityPositions";
        public const string WASTEPICKUPMANAGERS_RESOURCE_NAME = "WastePickupManagers";
        public const string WASTETYPE_RESOURCE_NAME = "WasteTypes";
        public const string SYNORIOITEMS_RESOURCE_NAME = "SynoRioItems";


        //------------------------------------
        //  Waste types
        //------------------------------------
        public const string WASTETYPE_OTHERS_ID = "10"; //others

        //------------------------------------
        //  CO2 global Calculator
        //------------------------------------
        public const string CO2CALCULATOR_RESOURCE_NAME = "CO2Calculator";


        //------------------------------------
        //  WasteType recognition
        //------------------------------------
        public const string WASTETYPERECOGNITION_RESOURCE_NAME = "WasteTypeRecognition";

        //------------------------------------
        //  Multi-environment settings
        //------------------------------------

        public const string CONFIG_BACKEND_GENERALPREFERENCES_PATH = "generalpreferences";
        public const string CONFIG_BACKEND_WASTETYPERECOGNITION_PATH = "wastetyperecognition";
        public const string CONFIG_BACKEND_INCIDENTALERT_PATH = "incidentalert";
        public const string CONFIG_BACKEND_VERIFICATIONSYSTEM_PATH = "verificationsystem";

        public const string CONFIG_BACKEND_CUSTOMMAP_PATH = "custommap";

        public const string CONFIG_BACKEND_CUSTOMDATA_PATH = "customdata";
        public const string CONFIG_BACKEND_GEOLOCATED_CUSTOMDATA_PATH = "customdata_geolocated";
        public const string CONFIG_BACKEND_REGION_CUSTOMDATA_PATH = "customdata_region";
        public const string CONFIG_BACKEND_GLOBAL_REGION_CUSTOMDATA_KEY = "Global";

        public const string CONFIG_BACKEND_LOGIN_PATH = "login";
        public const string CONFIG_BACKEND_TRANSLATIONS_PATH = "translations";
        
        public const string CONFIG_BACKEND_VIRTUALCARD_PATH = "virtualcard";
        /// <summary>
        /// Written out in full rather than built from CONFIG_BACKEND_VIRTUALCARD_PATH, so editing
        /// that path leaves this one unchanged; the two must be kept in step by hand.
        /// </summary>
        public const string CONFIG_BACKEND_VIRTUALCARD_POINTS_PROVIDERS_PATH = "virtualcard/pointsproviders";
        public const string CONFIG_BACKEND_VIRTUALCARD_ADDPOINTSPROVIDER_ENDPOINT_RESOURCE = "addpointsprovider";
        public const string CONFIG_BACKEND_VIRTUALCARD_REMOVEPOINTSPROVIDER_ENDPOINT_RESOURCE = "removepointsprovider";
        public const string CONFIG_BACKEND_VIRTUALCARD_POINTSASSIGNERLOGIN_ENDPOINT_RESOURCE = "pointsassignerlogin";
        public const string CONFIG_BACKEND_VIRTUALCARD_POINTSASSIGNMENT_ENDPOINT_RESOURCE = "pointsassignment";

        public const string CONFIG_BACKEND_CO2CALCULATOR_BASEPATH = "co2calculator";
        /// <summary>
        /// Built once, when the type initializes. A country code of "ES" gives "co2calculator/ES",
        /// and concatenation with a null code gives "co2calculator/". The code is never read again,
        /// so a later region change does not reach this path. If GetCurrentCountryCode throws, type
        /// initialization fails, and every later read of a static field of GlobalSettings throws
        /// TypeInitializationException.
        /// </summary>
        public static readonly string CONFIG_BACKEND_CO2CALCULATOR_PATH = "co2calculator/" + LocalizationHelper.GetCurrentCountryCode();
        /// <summary>
        /// Repeats the base path as a literal rather than building on
        /// CONFIG_BACKEND_CO2CALCULATOR_BASEPATH, so the two must be edited together. "Default" is
        /// a fixed segment that does not depend on the country code.
        /// </summary>
        public const string CONFIG_BACKEND_CO2CALCULATOR_DEFAULTPATH = "co2calculator/Default";
        
        public const string CONFIG_BACKEND_WASTETYPES_BASEPATH = "wastetypes";
        /// <summary>
        /// Built like the CO2 path above, once and from the same country code: "ES" gives
        /// "wastetypes/ES" and null gives "wastetypes/". It shares the same failure on a throwing
        /// call.
        /// </summary>
        public static readonly string CONFIG_BACKEND_WASTETYPES_PATH = "wastetypes/" + LocalizationHelper.GetCurrentCountryCode();
        public const string CONFIG_BACKEND_WASTETYPES_DEFAULTPATH = "wastetypes/Default";

        //-------------------------------------
        //  Banner configuration
        //-------------------------------------
        public const string BANNER_BACKEND_BANNERITEMSPATH = "items";
        public const string BANNER_BACKEND_BANNERITEMALL = "All";
        public const string BANNER_BACKEND_BANNERITEMGEOLOCATED = "GeoLocated";
        /// <summary>
        /// Joins the values of BANNER_BACKEND_BANNERITEMSPATH and BANNER_BACKEND_BANNERITEMGLOBAL
        /// by hand as a literal, so a change to either of them is not carried into it.
        /// </summary>
        public const string BANNER_BACKEND_BANNERITEMGLOBALPATH = "items/Global";
        /// <summary>
        /// Same text as CONFIG_BACKEND_GLOBAL_REGION_CUSTOMDATA_KEY, but a separate constant, so
        /// changing one leaves the other as it was.
        /// </summary>
        public const string BANNER_BACKEND_BANNERITEMGLOBAL = "Global";
        /// <summary>
        /// Must stay declared above BANNER_BACKEND_BANNERITEMLOCALIZEDPATH. Static field
        /// initializers run in textual order, so placed after it this array would still be null
        /// when that path's initializer ran, and Any would throw ArgumentNullException, surfacing
        /// as TypeInitializationException. The field is not readonly, but the localized path is
        /// already fixed from the contents seen at initialization.
        /// </summary>
        public static string[] BANNER_BACKEND_DEFAULTLOCALIZATIONS = { "es-ES", "ca-ES", "eu-ES", "gl-ES" };
        /// <summary>
        /// A localization listed above, such as "ca-ES", gives plain "items", the same as
        /// BANNER_BACKEND_BANNERITEMSPATH. Any other value, such as "en-GB", gives "items/en-GB".
        /// The match uses == and is therefore case-sensitive, so "ES-es" would not match. A null
        /// localization matches nothing and gives "items/". GetCurrentLocalization is called once
        /// for each element checked, and once more when the path is built.
        /// </summary>
        public static readonly string BANNER_BACKEND_BANNERITEMLOCALIZEDPATH = BANNER_BACKEND_DEFAULTLOCALIZATIONS.Any(i => i == LocalizationHelper.GetCurrentLocalization()) ? "items" : "items/" + LocalizationHelper.GetCurrentLocalization();

        //------------------------------------
        //  Cache settings
        //------------------------------------

        public static readonly TimeSpan CONFIG_CACHE_TIMEOUT = TimeSpan.FromDays(1);

        //------------------------------------
        //  Translations
        //------------------------------------

        public static string[] CONFIGURED_LANGUAGES = { "en", "es", "ca", "eu", "gl", "bg" };

        /// <summary>
        /// Translations are kept thirty times as long as the one-day CONFIG_CACHE_TIMEOUT used for
        /// other configuration.
        /// </summary>
        public static readonly TimeSpan TRANSLATIONS_CACHE_TIMEOUT = TimeSpan.FromDays(30);
    }
}
