/*
 * Fetches two encrypted storage links, one for photos and one for documents, from the remote API.
 * It decrypts them with keys derived from the device ID and caches them with expiry times read
 * from their query strings. RefreshThirdPartyInfo lets only one refresh run at a time and skips
 * the remote call while the photo link has more than 15 minutes left. After a successful refresh
 * it publishes a ThirdPartyInfoMessage. The URI getters refresh on demand, then return whatever is
 * cached, which can be null or old if the refresh fails.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NormeTix.LocalModels;
using NormeTix.WebServices;
using NormeTix.WebServices.Models;
using MvvmCross;
using MvvmCross.Plugin.Messenger;

namespace NormeTix.Services
{
    public class ThirdPartyInfoService : IThirdPartyInfoService
    {
        private readonly IEncryptionService _encryptionService;
        private readonly ILogService _logService;
        private readonly IMvxMessenger _messenger;
        private readonly IRemoteApiService _remoteApiService;
        private readonly IVersionInformationService _versionInformationService;

        /// <summary>
        /// One slot, so concurrent callers wait for a running refresh instead of fetching the links
        /// again.
        /// </summary>
        private readonly SemaphoreSlim _getTokenSemaphore = new SemaphoreSlim(1, 1);

        private Uri _photoUri;
        private Uri _documentUri;
        private DateTime? _photoExpiry;
        private DateTime? _documentExpiry;

        public ThirdPartyInfoService(IEncryptionService encryptionService, ILogService logService,
            IMvxMessenger messenger, IRemoteApiService remoteApiService,
            IVersionInformationService versionInformationService)
        {
            _encryptionService = encryptionService;
            _logService = logService;
            _messenger = messenger;
            _remoteApiService = remoteApiService;
            _versionInformationService = versionInformationService;
        }

        public async Task<ThirdPartyInfoStatus> RefreshThirdPartyInfo(string host = null)
        {
            var acquired = false;
            try
            {
                // Waits at most one minute; if the previous refresh left a photo expiry more than
                // 15 minutes away, the waiting caller returns Unchanged below.
                acquired = await _getTokenSemaphore.WaitAsync(new TimeSpan(0, 1, 0));
                if (!acquired)
                {
                    return ThirdPartyInfoStatus.UnableToRefresh;
                }

                // An expiry 20 minutes ahead returns Unchanged; one 10 minutes ahead goes on to
                // fetch new links.
                if (_photoUri != null && _documentUri != null && _photoExpiry.HasValue)
                {
                    var timeTillExpiry = _photoExpiry - DateTime.UtcNow;

                    // Check if we've got more than 15 minutes until the token expires
                    if (timeTillExpiry > new TimeSpan(0, 15, 0))
                    {
                        return ThirdPartyInfoStatus.Unchanged;
                    }
                }

                // Without an explicit host, the version information URL is used, and a blank URL
                // aborts.
                if (host == null)
                {
                    var versionInfo = await _versionInformationService.GetVersionInformation();
                    if (string.IsNullOrWhiteSpace(versionInfo?.Url))
                    {
                        return ThirdPartyInfoStatus.UnableToRefresh;
                    }

                    host = versionInfo.Url;
                }

                var pwHash = SecureStorage.Instance.GetValue("Password", null);
                var requestData = new GetThirdPartyInfoRequest
                {
                    creds = new Credentials
                    {
                        user = App.UserName,
                        pwHash = pwHash,
                        deviceId = Constants.DeviceInfo.DeviceId
                    }
                };

                const CommonApi.Function url = CommonApi.Function.GetThirdPartyInfo;
                var showError = true;

                var requestInfo =
                    await _remoteApiService.MakeCall<GetThirdPartyInfoRequest, ThirdPartyInfo>(
                        CommonApi.GetUrl(host, url), RemoteApiCallMethod.Post,
                        requestData, showError);

                // Gives up when the call returned nothing or both encrypted values are missing.
                if ((requestInfo?.AutoPilot == null) && (requestInfo?.Documents == null))
                {
                    return ThirdPartyInfoStatus.UnableToRefresh;
                }

                // Photo and document use different keys, GetKey(1) and GetKey(2); a decryption or
                // URI failure goes to the catch block.
                _photoUri = new Uri(_encryptionService.SimpleDecryptWithPassword(requestInfo.AutoPilot, GetKey(1)));
                _documentUri = new Uri(_encryptionService.SimpleDecryptWithPassword(requestInfo.Documents, GetKey(2)));

                var photoParams = System.Web.HttpUtility.ParseQueryString(_photoUri.Query);
                var docParams = System.Web.HttpUtility.ParseQueryString(_documentUri.Query);

                // The se parameter holds the expiry, parsed with the current culture and converted
                // to UTC; a missing or unparseable value leaves the expiry null, so every getter
                // call refreshes again.
                var photoTime = photoParams["se"];
                var docTime = docParams["se"];

                _photoExpiry = photoTime != null && DateTime.TryParse(photoTime, out var pt)
                    ? pt.ToUniversalTime()
                    : (DateTime?)null;
                _documentExpiry = docTime != null && DateTime.TryParse(docTime, out var dt)
                    ? dt.ToUniversalTime()
                    : (DateTime?)null;

                _messenger.Publish(new ThirdPartyInfoMessage(this)
                {
                    Refreshed = true,
                });

                return ThirdPartyInfoStatus.Refreshed;
            }
            catch (Exception ex)
            {
                // The failure is logged against the host last used by full sync, and the method
                // then returns UnableToRefresh.
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();

                await _logService.AddServerAndLocalLog(LogLevel.Critical, "ThirdPartyInfoService", "Unable to get token", ex,
                    fullSyncService.LastUsedHost, false);
            }
            finally
            {
                // Releases only after a successful wait, so a timed-out caller never releases a
                // slot it does not hold.
                if (acquired)
                {
                    _getTokenSemaphore.Release();
                }
            }

            return ThirdPartyInfoStatus.UnableToRefresh;
        }

        public async Task<Uri> GetPhotoUri()
        {
            // Uses the same 15-minute margin; the refresh result is ignored, so the old link or
            // null can be returned.
            if (_photoUri == null || !_photoExpiry.HasValue || _photoExpiry - DateTime.UtcNow < new TimeSpan(0, 15, 0))
            {
                await RefreshThirdPartyInfo();
            }

            return _photoUri;
        }

        public async Task<Uri> GetDocumentUri()
        {
            if (_documentUri == null || !_documentExpiry.HasValue || _documentExpiry - DateTime.UtcNow < new TimeSpan(0, 15, 0))
            {
                await RefreshThirdPartyInfo();
            }

            return _documentUri;
        }

        /// <summary>
        /// Reads the cached UTC expiry without refreshing; it is null before the first refresh.
        /// </summary>
        public DateTime? GetPhotoExpiry()
        {
            return _photoExpiry;
        }

        public DateTime? GetDocumentExpiry()
        {
            return _documentExpiry;
        }

        /// <summary>
        /// Hashes the UTF-8 device ID with SHA-256, then rehashes the 32-byte digest until
        /// hashCount passes are done, and any count below 2 gives one pass. The digest is returned
        /// as lowercased Base64; for example, hashCount 2 hashes the first digest once more.
        /// </summary>
        private string GetKey(int hashCount)
        {
            // For the first hash, start with the string for the id ...
            var sha256 = SHA256.Create();
            var result = sha256.ComputeHash(Encoding.UTF8.GetBytes(Constants.DeviceInfo.DeviceId));
            for (var i = 1; i < hashCount; ++i)
            {
                // ... for subsequent hashes, start with the result of the last one
                result = sha256.ComputeHash(result);
            }
            return Convert.ToBase64String(result).ToLower();
        }

        public class ThirdPartyInfoMessage : MvxMessage
        {
            public ThirdPartyInfoMessage(object sender) : base(sender)
            {

            }
            
            public bool Refreshed { get; set; }
        }


    }
}
