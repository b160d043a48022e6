/*
 * Card creation details: name, email, password and a Google id token.
 */
namespace ObraLor.DTOs
{
    public class VirtualCardItem
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string GoogleIdToken { get; set; }
    }
}
