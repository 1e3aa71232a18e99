/*
 * Credentials a sign-in ends with: the password hash and the tokens, refreshed where the server
 * sent new ones.
 */
namespace NormeTix.Services
{
    public class DatabaseBuildLoginResult : IDatabaseBuildLoginResult
    {
        public string PasswordHash { get; set; }
        public string RefreshToken { get; set; }
        public string AccessToken { get; set; }
    }
}
