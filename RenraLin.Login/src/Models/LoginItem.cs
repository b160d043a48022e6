namespace RenraLin.Login.Models
{
    /// <summary>
    /// JSON body sent to the login endpoint; property names become the JSON field names.
    /// </summary>
    public class LoginItem
    {
        public string Email { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string GoogleIdToken { get; set; }

        public string Provider { get; set; }

        public bool PasswordRecovery { get; set; }

        public bool SendEmailVerification { get; set; }
    }
}
