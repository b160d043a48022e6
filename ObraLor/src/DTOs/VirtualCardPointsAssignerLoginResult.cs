namespace ObraLor.DTOs
{
    /// <summary>
    /// Virtual card assigner result of the login service
    /// </summary>
    public class VirtualCardPointsAssignerLoginResult : VirtualCardServiceResult
    {
        /// <summary>
        /// Null when the login did not succeed.
        /// </summary>
        public VirtualCardPointsAssigner VirtualCardPointsAssigner { get; set; }
    }
}
