/*
 * Receives the deserialized login reply: identity and token fields plus outcome flags.
 */
namespace RenraLin.Login.Models
{
    public class LoginResult
    {
        public string UserId { get; set; }
        public string TokenId { get; set; }
        public int TokenIdExpiresIn { get; set; }

        public bool Success { get; set; }
        /// <summary>
        /// The login service logs this when Success is not true.
        /// </summary>
        public string Error { get; set; }
        public bool IsCustomError { get; set; }
        public bool IsEmailNotVerified { get; set; }
    }
}
