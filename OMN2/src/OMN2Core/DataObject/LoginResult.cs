/*
 * Holds the token and numeric user id from a login.
 */
namespace OMN2Core.DataObject
{
    public class LoginResult
    {
        public string Token { get; set; }
        public int UserId { get; set; }
    }
}
