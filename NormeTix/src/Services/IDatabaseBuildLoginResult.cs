/*
 * Login result carrying a password hash, a refresh token and an access token.
 */
namespace NormeTix.Services
{
    public interface IDatabaseBuildLoginResult
    {
        string PasswordHash { get; set; }
        string RefreshToken { get; set; }
        string AccessToken { get; set; }
    }
}
