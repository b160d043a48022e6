namespace ObraLor.DTOs
{
    /// <summary>
    /// Virtual card points assignment result
    /// </summary>
    public class VirtualCardPointsAssignmentResult : VirtualCardServiceResult
    {
        /// <summary>
        /// Card user
        /// </summary>
        public string CardUser { get; set; }

        /// <summary>
        /// Old points count
        /// </summary>
        public int OldPointsCount { get; set; }

        /// <summary>
        /// New points count
        /// </summary>
        public int NewPointsCount { get; set; }
    }
}
