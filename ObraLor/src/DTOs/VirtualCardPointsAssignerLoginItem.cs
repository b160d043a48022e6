namespace ObraLor.DTOs
{
    /// <summary>
    /// Virtual card assigner structure (item) for login service
    /// </summary>
    internal class VirtualCardPointsAssignerLoginItem
    {
        /// <summary>
        /// User name
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// User password
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// Provider Id or null
        /// </summary>
        public string ProviderId { get; set; }
    }
}
