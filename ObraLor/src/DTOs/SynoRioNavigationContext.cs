/*
 * Carries the state for navigating to SynoRio results: area names, location, waste type, custom
 * data, filter, distance and recognition result. ToString and GetLogItem reduce the context to the
 * same five fields.
 */
using ObraLor.Helpers;
using ObraLor.Models;
using RenraLin.Helpers;

namespace ObraLor.DTOs
{
    public class SynoRioNavigationContext
    {
        public string Region { get; set; }
        public string Province { get; set; }
        public string City { get; set; }
        public Location Location { get; set; }
        public WasteType WasteType { get; set; }
        public CustomDataConfig CustomDataConfig { get; set; }
        public string InitialFilter { get; set; }
        public double? DistanceFromCenter { get; set; }
        public string SynoRioLabel { get; set; }
        public string SynoRioSocialMediaAccount { get; set; }
        public WasteTypeRecognitionResult WasteTypeRecognitionResult { get; set; }

        /// <summary>
        /// Location and WasteType are cloned, but WasteTypeRecognitionResult and CustomDataConfig
        /// are shared by reference, so changes to them through the copy reach the original. The
        /// nested location loses its DistanceFromCenter, while the context's own value is copied.
        /// </summary>
        public SynoRioNavigationContext Clone()
        {
            return new SynoRioNavigationContext
            {
                Region = Region,
                Province = Province,
                City = City,
                DistanceFromCenter = DistanceFromCenter,
                Location = Location?.Clone(),
                WasteType = WasteType?.Clone(),
                SynoRioLabel = SynoRioLabel,
                SynoRioSocialMediaAccount = SynoRioSocialMediaAccount,
                WasteTypeRecognitionResult = WasteTypeRecognitionResult,
                CustomDataConfig = CustomDataConfig,
                InitialFilter = InitialFilter
            };
        }

        /// <summary>
        /// Serializes only the type id, the area names and a coordinates string via ToJson; a null
        /// Location gives Coordinates null.
        /// </summary>
        public override string ToString()
        {
            return new
            {
                TypeId = WasteType?.Id, 
                Region, 
                Province, 
                City, 
                Coordinates = Location != null ? ConvertHelper.ToCoordinatesString(Location.Latitude, Location.Longitude) : null
            }.ToJson();
        }

        /// <summary>
        /// Same shape as ToString, but returned as an object rather than as JSON text.
        /// </summary>
        public object GetLogItem()
        {
            return 
               new
               {
                    TypeId = WasteType?.Id,
                    Region,
                    Province,
                    City,
                    Coordinates = Location != null ? ConvertHelper.ToCoordinatesString(Location.Latitude, Location.Longitude) : null
                };
        }
    }
}
