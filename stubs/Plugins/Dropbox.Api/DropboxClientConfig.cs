// Stand-in for Dropbox.Api: a client's settings.
using System.Net.Http;

namespace Dropbox.Api
{
    public class DropboxClientConfig
    {
        public HttpClient HttpClient { get; set; }
    }
}
