/*
 * Redeem request with card, provider and Google token; GetLogItem returns only the card and
 * provider ids.
 */
namespace ObraLor.DTOs
{
    public class VirtualCardRedeemPointsItem
    {
        public string CardId { get; set; }
        public string ProviderId { get; set; }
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
