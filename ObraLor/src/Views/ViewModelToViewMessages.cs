/*
 * Gives the views short names for message-type strings defined in GlobalSettings, grouped by the
 * view that handles them. Each constant equals its GlobalSettings counterpart, so a view
 * subscribing with a name here receives what a view model sends under the GlobalSettings value.
 */
namespace ObraLor.Views
{
    /// <summary>
    /// Message types MainView handles; the view models send the same strings.
    /// </summary>
    public static class ViewModelToViewMessages
    {
        /// <summary>
        /// Because these are const, every GlobalSettings source must be const too. Replacing one
        /// with its own literal breaks the match with what the view models send, unless both sides
        /// change together.
        /// </summary>
        public const string RichDialog = GlobalSettings.VIEWMODELTOVIEW_MESSAGE_TYPE_RICHDIALOG;
        public const string AddedFav = GlobalSettings.VIEWMODELTOVIEW_MESSAGE_TYPE_ADDEDFAV;
        public const string FavPermissions = GlobalSettings.VIEWMODELTOVIEW_MESSAGE_TYPE_FAVPERMISSIONS;
        public const string FavAddFirstTime = GlobalSettings.VIEWMODELTOVIEW_MESSAGE_TYPE_FAVADDFIRSTTIME;
        public const string FastModeFirstTime = GlobalSettings.VIEWMODELTOVIEW_MESSAGE_TYPE_FASTMODE_FIRSTTIME;
        public const string WasteTypeRecognitionServiceShowResults = GlobalSettings.VIEWMODELTOVIEW_MESSAGE_TYPE_WASTETYPERECOGNITIONSERVICE_SHOWRESULTS;
        public const string CitiesAutocompleteLoadWithCity = GlobalSettings.VIEWMODELTOVIEW_MESSAGE_TYPE_CITIESAUTOCOMPLETE_LOADWITHCITY;
    }

    /// <summary>
    /// Message types MapView handles; the view model sends the same strings.
    /// </summary>
    public static class ViewModelToViewMessageType
    {
        public const string LoadSynoRios = GlobalSettings.VIEWMODELTOVIEW_MESSAGE_TYPE_LOADSYNORIOS;
        public const string FadeOutWrongWasteTypeLabel = GlobalSettings.VIEWMODELTOVIEW_MESSAGE_TYPE_FADEOUTWRONGWASTETYPELABEL;
        public const string CloseWastePickupManagersPanel = GlobalSettings.VIEWMODELTOVIEW_MESSAGE_TYPE_CLOSEWASTEPICKUPMANAGERSPANEL;
        public const string ShowWastePickupManagersPanel = GlobalSettings.VIEWMODELTOVIEW_MESSAGE_TYPE_SHOWWASTEPICKUPMANAGERSPANEL;
        public const string CloseFilterOptionsPanel = GlobalSettings.VIEWMODELTOVIEW_MESSAGE_TYPE_CLOSEFILTEROPTIONSPANEL;
    }
}
