/*
 * Holds a user's synchronisation sign-in state: user id and name, password hash, access and
 * refresh tokens with their scheme, and device id.
 */
namespace NormeTix.LocalModels
{
    public class SynchronisationCredentials
    {
        public int? UserId { get; set; }
        public string User { get; set; }
        public string PasswordHash { get; set; }
        public string RefreshToken { get; set; }
        public string AccessToken { get; set; }
        public string TokenScheme { get; set; }
        public string DeviceId { get; set; }
    }
}
