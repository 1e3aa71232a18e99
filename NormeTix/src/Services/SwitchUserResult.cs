/*
 * Carries a refresh token, an access token and their token scheme together as one result.
 */
namespace NormeTix.Services
{
    public class SwitchUserResult
    {
        public string RefreshToken { get; set; }
        public string AccessToken { get; set; }
        public string TokenScheme { get; set; }
    }
}
