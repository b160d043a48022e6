namespace ObraLor.DTOs
{
    /// <summary>
    /// Virtual card assigner structure
    /// </summary>
    public class VirtualCardPointsAssigner
    {
        /// <summary>
        /// User name
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Provider Id or null
        /// </summary>
        public string ProviderId { get; set; }
        /// <summary>
        /// Indicates if the assigner is disabled
        /// </summary>
        public bool? IsDisable { get; set; }
    }


}
