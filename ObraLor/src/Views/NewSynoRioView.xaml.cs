using ObraLor.Abstractions.Services;
using ObraLor.ViewModels;
using RenraLin.CustomRenders.Map;
using RenraLin.DTOs;
using RenraLin.Helpers;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using LocalizedStrings = ObraLor.Resources.Localization.AppResources;

namespace ObraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewSynoRioView
	{       
		public NewSynoRioView (ILoggingService loggingService = null) : base(loggingService)
		{
            InitializeComponent ();
            // Start on the configured initial position before any spot is loaded.
            checkSynoRioMap.MoveMapToRegion(LocalSettings.MAP_INITIAL_POSITION, GlobalSettings.DISTANCE_FROM_CENTER, 0, 0);
        }

        #region OVERRIDED METHODS

        public override async System.Threading.Tasks.Task<bool> ProcessMessageFromViewModel
            (ViewModelToViewMessage message)
        {
            // Let the base view handle the message first; only an unhandled "LoadNewSynoRio" is
            // treated here, so base handling of the same type wins.
            var handled = await base.ProcessMessageFromViewModel(message);
            if (!handled && message.MessageType == "LoadNewSynoRio")
            {
                if (message.Content is SynoRioViewModel synoRio)
                {
                    checkSynoRioMap.MoveMapToRegion(synoRio.Latitude, synoRio.Longitude, GlobalSettings.ADDRESS_DISTANCE_FROM_CENTER, 0, 0);
                }
                // Marked handled even when Content is not a SynoRioViewModel, so the message
                // stops here without moving the map.
                handled = true;
            }
            return handled;
        }

        private void Pin_MarkerClicked(object sender, PinClickedEventArgs e)
        {
            // Tapping a pin never opens its info window.
            e.HideInfoWindow = true;
        }
        #endregion
    }
}
