using ObraLor.Models;
using RenraLin.Login.Models;

namespace ObraLor.DTOs
{
    /// <summary>
    /// Virtual card session structure for the current session
    /// </summary>
    public class VirtualCardSession
    {
        /// <summary>
        /// Virtual card
        /// </summary>
        public VirtualCard VirtualCard { get; set; }

        /// <summary>
        /// Login result
        /// </summary>
        public LoginResult LoginResult { get; set; }

        /// <summary>
        /// Virtual card password or null
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// True when the session came from a Google sign-in, not a password.
        /// </summary>
        public bool IsGoogleLogin { get; set; }
    }
}
