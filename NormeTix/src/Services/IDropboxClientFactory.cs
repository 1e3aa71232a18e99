/*
 * Creates Dropbox clients from a token, optionally with a client configuration.
 */
using Dropbox.Api;

namespace NormeTix.Services
{
    public interface IDropboxClientFactory
    {
        DropboxClient GetClient(string token);
        DropboxClient GetClient(string token, DropboxClientConfig config);
    }
}
