/*
 * Optional starting state for opening the map: position, distance, waste type, filter and custom
 * data id, each nullable or a string.
 */
namespace ObraLor.DTOs
{
    public class OpenMapDto
    {
        public double? InitialLatitude { get; set; }
        public double? InitialLongitude { get; set; }
        public double? DistanceFromCenter { get; set; }
        public string InitialWasteTypeId { get; set; }
        public string InitialFilter { get; set; }
        public string CustomDataId { get; set; }
    }
}
