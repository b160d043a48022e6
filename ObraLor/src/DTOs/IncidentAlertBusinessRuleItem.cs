/*
 * Plain data carrier with no logic; the SynoRio coordinates are required doubles, while the
 * current position is optional.
 */
namespace ObraLor.DTOs
{
    /// <summary>
    /// Payload for an incident alert about a synorio or a waste pickup manager.
    /// </summary>
    public class IncidentAlertBusinessRuleItem
    {
        public string IncidentAlertId { get; set; }
        public string ItemId { get; set; }
        public string SynoRioLabel { get; set; }
        public string SynoRioAddress { get; set; }
        public double SynoRioLat { get; set; }
        public double SynoRioLong { get; set; }
        /// <summary>
        /// Nullable, unlike SynoRioLat and SynoRioLong, so the current position may be absent from
        /// a report.
        /// </summary>
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public string CurrentAddress { get; set; }
        public string CardId { get; set; }
        public string IncidentAlertReason { get; set; }
        public byte[] Photo { get; set; }
        /// <summary>
        /// Two independent flags; nothing in this type keeps them mutually exclusive.
        /// </summary>
        public bool IsSynoRio { get; set; }
        public bool IsWastePickupManager { get; set; }
    }
}
