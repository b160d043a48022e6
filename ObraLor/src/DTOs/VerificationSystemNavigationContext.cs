/*
 * Data passed when navigating into verification: the verification item and config, the assigner's
 * name, and the card's id, email, password and Google id token.
 */
using ObraLor.Models;

namespace ObraLor.DTOs
{
    public class VerificationSystemNavigationContext
    {
        public VerificationSystemItem VerificationSystemItem { get; set; }
        public string AssignerName { get; set; }
        public VerificationSystemConfig VerificationSystemConfig { get; set; }
        public string CardId { get; set; }
        public string CardEmail { get; set; }
        public string CardPassword { get; set; }
        public string CardGoogleIdToken { get; set; }
    }
}
