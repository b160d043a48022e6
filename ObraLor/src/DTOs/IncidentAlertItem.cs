/*
 * Describes the target of an incident alert: id, label, address and coordinates, with flags for a
 * SynoRio or a waste pickup manager.
 */
namespace ObraLor.DTOs
{
    public class IncidentAlertItem
    {
        public bool IsSynoRio { get; set; }
        public bool IsWastePickupManager { get; set; }
        public string Id { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
