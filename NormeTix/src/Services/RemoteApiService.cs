/*
 * Sends a request body as JSON to a URL by GET or POST and turns a successful response into a
 * `TResult`, optionally unwrapping a top-level "d" property first. A non-success status or any
 * thrown exception is logged as critical, both locally and to the server, with the sync service's
 * last used host. The method then returns null instead of throwing, so callers must check for
 * null.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using NormeTix.LocalModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NormeTix.Services;

public class RemoteApiService(ILogService logService) : IRemoteApiService
{
    /// <summary>
    /// When `httpClient` is null, a new client is created for this call. When `responseInDProperty`
    /// is true, the JSON text is expected to be an object with a "d" property.
    /// </summary>
    public async Task<TResult> MakeCall<TRequest, TResult>(string url, RemoteApiCallMethod method, TRequest body, bool responseInDProperty = true, HttpClient? httpClient = null)
        where TResult : class
    {
        try
        {
            // The body is serialized for every call, but only the POST branch sends it.
            var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            var client = httpClient ?? new HttpClient();

            HttpResponseMessage? response = null;
            var uriToCall = new Uri(url);

            switch (method)
            {
                case RemoteApiCallMethod.Get:
                {
                    response = await client.GetAsync(uriToCall);
                    break;
                }
                case RemoteApiCallMethod.Post:
                {
                    response = await client.PostAsync(uriToCall, content);
                    break;
                }
            }

            if (response.IsSuccessStatusCode)
            {
                var responseContent = await response.Content.ReadAsStringAsync();

                // For example, `{"d":{"Id":5}}` with `responseInDProperty` true re-serializes the
                // inner object and deserializes `{"Id":5}` into `TResult`.
                if (responseInDProperty)
                {
                    var jObject = JObject.Parse(responseContent);
                    return JsonConvert.DeserializeObject<TResult>(jObject["d"].ToString());
                }

                return JsonConvert.DeserializeObject<TResult>(responseContent);
            }

            // The sync service is resolved from the MvvmCross IoC container only at failure time,
            // to add `LastUsedHost` to the log entry.
            var syncService = MvvmCross.Mvx.IoCProvider.Resolve<IFullSyncService>();

            await logService.AddServerAndLocalLog(LogLevel.Critical, nameof(RemoteApiService),
                $"Unsuccessful call to {url}, result {response?.StatusCode} / {response?.ReasonPhrase}", syncService.LastUsedHost);
        }
        catch (Exception ex)
        {
            var syncService = MvvmCross.Mvx.IoCProvider.Resolve<IFullSyncService>();

            await logService.AddServerAndLocalLog(LogLevel.Critical, nameof(RemoteApiService), $"Failed to call to {url}", ex, syncService.LastUsedHost);
        }

        // `TResult` is constrained to a class, so `default` is null here.
        return default;
    }
}
