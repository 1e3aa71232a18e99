/*
 * Wraps the Common.asmx SOAP endpoint found under HostUrl. Each call maps the app's
 * CommonCredentials onto the proxy's Credentials type, creates and disposes its own proxy, and
 * runs the blocking SOAP call on a pool thread with Task.Run so the caller's thread stays free.
 * The reply is then mapped back into a local model. Exceptions from the proxy are not caught here,
 * so they reach the awaiting caller.
 */
using System.Threading.Tasks;
using NormeTix.WebServices;

namespace NormeTix.Droid.WebServices
{
    public class CommonWsService : ICommonWsService
    {
        /// <summary>
        /// Base address to which Common.asmx is appended on every call; it must be set before any
        /// method runs.
        /// </summary>
        public string HostUrl { get; set; }

        public async Task<ChangePasswordResult> ChangePassword(CommonCredentials credentials, string newPasswordHash)
        {
            using (var common = new CommonWS.Common(UrlUtility.UrlCombine(HostUrl, "Common.asmx")))

            {
                CommonWS.PasswordChangeResult result = null;
                var creds = new CommonWS.Credentials
                {
                    userId = credentials.UserId,
                    user = credentials.Username,
                    pwHash = credentials.PasswordHash,
                    refreshToken = credentials.RefreshToken,
                    accessToken = credentials.AccessToken,
                    scheme = credentials.TokenScheme,
                    deviceId = credentials.DeviceId
                };
                // The pool-thread lambda writes result, and it is read only after the await, so
                // the full reply is visible here.
                await Task.Run(() => { result = common.ChangePassword(creds, newPasswordHash); });

                // A null reply from the service gives null, not an empty ChangePasswordResult.
                return result == null
                    ? null
                    : new ChangePasswordResult { ResultCode = result.ResultCode, ResultMessage = result.ResultMessage };
            }
        }

        /// <summary>
        /// Sends the credentials for checking and returns the credentials the service sends back,
        /// which may carry new tokens. A null reply gives null.
        /// </summary>
        public async Task<CommonCredentials> CheckAuthorisation(CommonCredentials credentials)
        {
            using (var common = new CommonWS.Common(UrlUtility.UrlCombine(HostUrl, "Common.asmx")))
            {
                var creds = new CommonWS.Credentials
                {
                    userId = credentials.UserId,
                    user = credentials.Username,
                    pwHash = credentials.PasswordHash,
                    refreshToken = credentials.RefreshToken,
                    accessToken = credentials.AccessToken,
                    scheme = credentials.TokenScheme,
                    deviceId = credentials.DeviceId
                };
                CommonWS.Credentials result = null;
                await Task.Run(() => { result = common.CheckAuthorisation(creds); });

                return result != null
                    ? new CommonCredentials
                    {
                        DeviceId = result.deviceId,
                        PasswordHash = result.pwHash,
                        RefreshToken = result.refreshToken,
                        AccessToken = result.accessToken,
                        Username = result.user,
                        TokenScheme = result.scheme,
                        UserId = result.userId
                    }
                    : null;
            }
        }
    }
}
