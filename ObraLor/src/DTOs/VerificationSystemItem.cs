namespace ObraLor.DTOs
{
    /// <summary>
    /// Data sent by a verification at a synorio or pickup manager, including the scanned QR
    /// value and an optional photo.
    /// </summary>
    public class VerificationSystemItem
    {
        public string VerificationSystemId { get; set; }
        public string SynoRioId { get; set; }
        public string SynoRioLabel { get; set; }
        public string SynoRioAddress { get; set; }
        public double SynoRioLat { get; set; }
        public double SynoRioLong { get; set; }
        public string WastePickupManagerId { get; set; }
        public bool IsSynoRio { get; set; }
        public bool IsWastePickupManager { get; set; }
        /// <summary>
        /// The user's own position, null when unknown.
        /// </summary>
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public string CurrentAddress { get; set; }
        public string CardId { get; set; }
        public string QRValue { get; set; }
        public byte[] Photo { get; set; }
        public VirtualCardPointsAssignmentItem VirtualCardPointsAssignmentItem { get; set; }
    }
}
