/*
 * Data shapes for the third-party info call: a request that wraps a Credentials object, and a
 * reply with two string fields.
 */
namespace NormeTix.WebServices.Models
{
    public class GetThirdPartyInfoRequest
    {
        public Credentials creds { get; set; }
    }

    public class ThirdPartyInfo
    {
        public string AutoPilot { get; set; }
        public string Documents { get; set; }
    }

    public class Credentials
    {
        public int? userId { get; set; }
        public string user { get; set; }
        public string pwHash { get; set; }
        public string deviceId { get; set; }
        public string refreshToken { get; set; }
        public string accessToken { get; set; }
        public string scheme { get; set; }
    }
}
