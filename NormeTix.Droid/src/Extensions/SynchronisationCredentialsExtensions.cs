/*
 * Copies credentials field by field between the local SynchronisationCredentials model and the
 * synchronisation web service's Credentials proxy type, in both directions. The fields covered are
 * user id, user name, password hash, refresh and access tokens, token scheme and device id.
 */
using NormeTix.LocalModels;
using NormeTix.WebServices;
using NormeTix.Droid.SynchronisationWS;

namespace NormeTix.Droid.Extensions
{
    public static class SynchronisationCredentialsExtensions
    {
        /// <summary>
        /// The argument is dereferenced directly, so a null instance throws instead of yielding
        /// null; the same holds for the reverse mapping below.
        /// </summary>
        public static Credentials GetWebserviceCredentials(this SynchronisationCredentials credentials)
        {
            return new Credentials
            {
                userId = credentials.UserId,
                user = credentials.User,
                pwHash = credentials.PasswordHash,
                refreshToken = credentials.RefreshToken,
                accessToken = credentials.AccessToken,
                scheme = credentials.TokenScheme,
                deviceId = credentials.DeviceId,
            };
        }

        public static SynchronisationCredentials GetSynchronisationCredentials(this Credentials credentials)
        {
            return new SynchronisationCredentials
            {
                UserId = credentials.userId,
                User = credentials.user,
                PasswordHash = credentials.pwHash,
                RefreshToken = credentials.refreshToken,
                AccessToken = credentials.accessToken,
                TokenScheme = credentials.scheme,
                DeviceId = credentials.deviceId
            };
        }


    }
}
