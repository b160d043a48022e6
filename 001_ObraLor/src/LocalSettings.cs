using ObraLor.DTOs;
using ObraLor.Resources.Localization;
using Xamarin.Forms.Maps;

namespace ObraLor
{
    /// <summary>
    /// Settings of this build of the app: the JSON resources it reads, the info dialog, the
    /// map's initial position and the names of the display alerts the view models send.
    /// </summary>
    public class LocalSettings
    {
        public const string CITYPOSITIONS_DATASOURCE = "https://spots-realtime-db.example/resources/citypositions.json";
        public const string CITYPOSITIONS_METADATASOURCE = "https://spots-realtime-db.example/resources/citypositions.metadata.json";

        public const string WASTEPICKUPMANAGERS_DATASOURCE = "https://spots-realtime-db.example/resources/wastepickupmanagers.json";
        public const string WASTEPICKUPMANAGERS_METADATASOURCE = "https://spots-realtime-db.example/resources/wastepickupmanagers.metadata.json";

        public static readonly RichDialogDto INFO_MESSAGE = new RichDialogDto
        {
            Title = AppResources.AppTitle,
            Body = "Find where to recycle each kind of waste near you, save your favourite places and collect points with your virtual card."
        };

        public static readonly Position MAP_INITIAL_POSITION = new Position(40.4168, -3.7038);

        // Display alert names, as registered in DIService.
        public const string GPSConnectionRequired = nameof(GPSConnectionRequired);
        public const string GPSConnectionFailed = nameof(GPSConnectionFailed);
        public const string LocationPermissionRequested = nameof(LocationPermissionRequested);
        public const string CameraRequired = nameof(CameraRequired);
        public const string CameraFailed = nameof(CameraFailed);
        public const string CameraPermissionRequested = nameof(CameraPermissionRequested);
        public const string WasteTypeRecognitionServiceNotAvailable = nameof(WasteTypeRecognitionServiceNotAvailable);
        public const string WasteTypeRecognitionServiceFailed = nameof(WasteTypeRecognitionServiceFailed);
        public const string WasteTypeNotExists = nameof(WasteTypeNotExists);
    }
}
