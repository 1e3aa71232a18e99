// Stand-in for Dropbox.Api: a client for an access token (the app makes no calls through it).
namespace Dropbox.Api
{
    public class DropboxClient
    {
        public DropboxClient(string oauth2AccessToken, DropboxClientConfig config)
        {
        }
    }
}
