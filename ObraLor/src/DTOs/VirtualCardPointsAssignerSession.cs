using ObraLor.Models;

namespace ObraLor.DTOs
{
    /// <summary>
    /// Virtual card session structure for the current session
    /// </summary>
    public class VirtualCardPointsAssignerSession
    {
        /// <summary>
        /// Virtual card assigner
        /// </summary>
        public VirtualCardPointsAssigner VirtualCardPointsAssigner { get; set; }

        /// <summary>
        /// Virtual card password or null
        /// </summary>
        public string Password { get; set; }
    }
}
