namespace ObraLor.DTOs
{
    /// <summary>
    /// Virtual card structure (item) for add and remove points providers operation
    /// </summary>
    public class VirtualCardAddRemovePointsProviderItem
    {
        /// <summary>
        /// User Id
        /// </summary>
        public string UserId { get; set; }
        /// <summary>
        /// Provider Id
        /// </summary>
        public string ProviderId { get; set; }
        /// <summary>
        /// Card Id
        /// </summary>
        public string CardId { get; set; }
        /// <summary>
        /// GetLogItem leaves out UserId and GoogleIdToken; only CardId and ProviderId are logged.
        /// </summary>
        public string GoogleIdToken { get; set; }
        public object GetLogItem()
        {
            return new
            {
                CardId,
                ProviderId
            };
        }
    }
}
