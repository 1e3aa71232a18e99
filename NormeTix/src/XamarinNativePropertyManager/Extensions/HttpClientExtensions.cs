/*
 * Adds PATCH support to HttpClient: the given content is wrapped in a request built with the
 * method name "PATCH" and the URI, then sent through SendAsync.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace XamarinNativePropertyManager.Extensions
{
    public static class HttpClientExtensions
    {
        public static Task<HttpResponseMessage> PatchAsync<T>(this HttpClient client, Uri requestUri, T value) where T : HttpContent
        {
            var httpRequestMessage = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri)
            {
                Content = value
            };

            return client.SendAsync(httpRequestMessage);
        }
    }
}
