/*
 * Builds Dropbox API clients from an access token, either with a fresh HttpClient per call or with
 * a configuration the caller supplies.
 */
using System.Net.Http;

using Dropbox.Api;

namespace NormeTix.Services 
{
	public class DropboxClientFactory : IDropboxClientFactory
	{
		public DropboxClient GetClient(string token) 
		{
			return new DropboxClient(token, new DropboxClientConfig 
			{
				HttpClient = new HttpClient(new HttpClientHandler())
			});
		}

		public DropboxClient GetClient(string token, DropboxClientConfig config) 
		{
			return new DropboxClient(token, config);
		}
	}
}
