/*
 * Declares the client's calls to the DatabaseBuild web service, each awaited as a Task: checking a
 * login, registering and unregistering the device, building and deleting a server-side database
 * named by its file name, clearing a forced rebuild, reading build information and sending an id
 * through UpdateGcmId.
 */
using System.Threading.Tasks;
using NormeTix.LocalModels;

namespace NormeTix.WebServices
{
    /// <summary>
    /// The DatabaseBuild web service: login check, device registration and the server-side
    /// database build. HostUrl must be set before any call.
    /// </summary>
    public interface IDatabaseBuildWsService
    {
        string HostUrl { get; set; }
        /// <summary>
        /// Every call but GetBuildInformation carries the same credential set: user name, password
        /// (named passwordHash in two calls), refresh and access tokens with their scheme, and the
        /// device id.
        /// </summary>
        Task<bool> LoginAsync(string user, string pass, string refreshToken, string accessToken, string tokenScheme, string deviceId);
        Task<RegistrationResponse> RegisterDeviceAsync(string user, string pass, string refreshToken, string accessToken, string tokenScheme, string deviceId, string model, string platform, string os);
        Task<string> CreateDatabaseAsync(string user, string pass, string refreshToken, string accessToken, string tokenScheme, string deviceId, string databasefilename);
        Task<bool> DeleteDatabaseAsync(string user, string pass, string refreshToken, string accessToken, string tokenScheme, string deviceId, string databasefilename);
        Task<bool> UnregisterDevice(string user, string pass, string refreshToken, string accessToken, string tokenScheme, string deviceId);
        Task<bool> ClearForceRebuild(string user, string passwordHash, string refreshToken, string accessToken, string tokenScheme, string deviceId);
        Task<BuildInformation> GetBuildInformation(string deviceId, string buildName, string identifier);
        Task<bool> UpdateGcmId(string id, string user, string passwordHash, string refreshToken, string accessToken, string tokenScheme, string deviceId);
    }
}
