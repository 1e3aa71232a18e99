namespace NormeTix.WebServices
{
    /// <summary>
    /// Credentials sent to and returned by the Common web service: a password hash or tokens with
    /// their scheme.
    /// </summary>
    public class CommonCredentials
    {
        public int? UserId { get; set; }
        public string Username { get; set; }
        public string PasswordHash { get; set; }
        public string RefreshToken { get; set; }
        public string AccessToken { get; set; }
        public string TokenScheme { get; set; }
        public string DeviceId { get; set; }
    }
}
