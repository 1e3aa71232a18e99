namespace NormeTix.WebServices
{
    /// <summary>
    /// The credentials the Common web service takes and gives back; any field may be null.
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
