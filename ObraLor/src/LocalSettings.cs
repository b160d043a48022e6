using System;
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
        /// <summary>Where the JSON resources are downloaded from: OBRALOR_RESOURCES, by default the local server.</summary>
        public static readonly string RESOURCES_BASEADDRESS = Environment.GetEnvironmentVariable("OBRALOR_RESOURCES") ?? "http://127.0.0.1:5080/resources/";

        public static readonly string CITYPOSITIONS_DATASOURCE = RESOURCES_BASEADDRESS + "citypositions.json";
        public static readonly string CITYPOSITIONS_METADATASOURCE = RESOURCES_BASEADDRESS + "citypositions.metadata.json";

        public static readonly string WASTEPICKUPMANAGERS_DATASOURCE = RESOURCES_BASEADDRESS + "wastepickupmanagers.json";
        public static readonly string WASTEPICKUPMANAGERS_METADATASOURCE = RESOURCES_BASEADDRESS + "wastepickupmanagers.metadata.json";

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
