/*
 * Client for the DatabaseBuild.asmx and Common.asmx SOAP services at HostUrl, covering login
 * checks, device registration and unregistration, cloud database and image package requests, build
 * status queries, clearing a forced rebuild, and the UpdateGcmId call. Each method builds a fresh
 * proxy with Constants.WebServiceTimeout, sends the caller's user, password hash, tokens, scheme
 * and device id as Credentials, and disposes the proxy when it returns. Failures become return
 * values instead of exceptions: false, null, AuthenticaionFailure or the exception message. A
 * successful registration or unregistration also sets or clears the registered user name in the
 * settings service.
 */
using System;
using NormeTix.Settings;
using NormeTix.WebServices;
using System.Threading.Tasks;
using System.Web.Services.Protocols;
using NormeTix.Droid.DatabaseBuildWS;
using NormeTix.LocalModels;
using NormeTix.Services;
using MvvmCross;
using FileInfo = NormeTix.Droid.DatabaseBuildWS.FileInfo;
using RegistrationResponse = NormeTix.LocalModels.RegistrationResponse;
using BuildInformation = NormeTix.LocalModels.BuildInformation;
using BuildStatus = NormeTix.LocalModels.BuildStatus;

namespace NormeTix.Droid.WebServices
{
    public class DatabaseBuildWsService : IDatabaseBuildWsService
    {
        /// <summary>
        /// Injected settings store. It is written with the user name after a plain Success
        /// registration and set to null after a successful unregistration.
        /// </summary>
        readonly ISettingsService _settingsService;
        public DatabaseBuildWsService(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        /// <summary>
        /// Base address that each endpoint file name is combined with through
        /// UrlUtility.UrlCombine; set it before calling any method.
        /// </summary>
        public string HostUrl { get; set; }

        /// <summary>
        /// Asks Common.asmx to check the password and tokens. Any exception, including a timeout or
        /// a bad HostUrl, yields false.
        /// </summary>
        public async Task<bool> LoginAsync(string user, string pass, string refreshToken, string accessToken, string tokenScheme, string deviceId)
        {
            try
            {
                using (var commonWs = new CommonWS.Common(UrlUtility.UrlCombine(HostUrl, "Common.asmx")))
                {
                    commonWs.Timeout = Constants.WebServiceTimeout;
                    // Awaiting inside the using block keeps the proxy alive until the pool-thread
                    // call has finished, and only then disposes it.
                    return await Task.Run(() => commonWs.CheckPassword(new CommonWS.Credentials { user = user, pwHash = pass, deviceId = deviceId, refreshToken = refreshToken, accessToken = accessToken, scheme = tokenScheme }));
                }
            }
            catch (Exception) { return false; }
        }

        public async Task<RegistrationResponse> RegisterDeviceAsync(string user, string pass, string refreshToken, string accessToken, string tokenScheme, string deviceId, string model, string platform, string os)
        {
            try
            {
                using (var dbBuild = new DatabaseBuild(UrlUtility.UrlCombine(HostUrl, "DatabaseBuild.asmx")))
                {
                    dbBuild.Timeout = Constants.WebServiceTimeout;

                    // This await completes on the calling context, so the synchronous SOAP call
                    // below is run on a pool thread to keep that thread free.
                    await Task.Delay(10);

                    var response = await Task.Run(() => dbBuild.RegisterDevice(
                        new Credentials { user = user, pwHash = pass, deviceId = deviceId, refreshToken = refreshToken, accessToken = accessToken, scheme = tokenScheme },
                        model, platform, os));
                    // Only a plain Success stores the user name. SuccessWithChangePassword still
                    // reports success to the caller but leaves the setting unchanged.
                    if (response == DatabaseBuildWS.RegistrationResponse.Success) _settingsService.RegisteredUserName = user;

                    // Maps the service enum onto the local enum one to one. Any value not listed
                    // here is reported as AuthenticaionFailure.
                    switch (response)
                    {
                        case DatabaseBuildWS.RegistrationResponse.Success:
                            return LocalModels.RegistrationResponse.Success;
                        case DatabaseBuildWS.RegistrationResponse.TooManyDevicesForUser:
                            return LocalModels.RegistrationResponse.TooManyDevicesForUser;
                        case DatabaseBuildWS.RegistrationResponse.AuthenticaionFailure:
                            return LocalModels.RegistrationResponse.AuthenticaionFailure;
                        case DatabaseBuildWS.RegistrationResponse.SuccessWithChangePassword:
                            return LocalModels.RegistrationResponse.SuccessWithChangePassword;
                        default:
                            return LocalModels.RegistrationResponse.AuthenticaionFailure;
                    }
                }
            }
            catch (Exception)
            {
                // Network, timeout and SOAP errors also return AuthenticaionFailure, so they give
                // the same value as rejected credentials.
                return LocalModels.RegistrationResponse.AuthenticaionFailure;
            }
        }

        /// <summary>
        /// Asks the server to build the named database in the cloud, sending the file id together
        /// with the app version from IAppInfoService. It returns the service's string reply, or the
        /// exception message on any failure, so both outcomes arrive as plain strings.
        /// </summary>
        public async Task<string> CreateDatabaseAsync(string user, string pass, string refreshToken, string accessToken, string tokenScheme, string deviceId, string databasefilename)
        {
            try
            {
                using (var dbBuild = new DatabaseBuild(UrlUtility.UrlCombine(HostUrl, "DatabaseBuild.asmx")))
                {
                    dbBuild.Timeout = Constants.WebServiceTimeout;

                    await Task.Delay(10);

                    // Resolved from the MvvmCross container on every call. If resolution throws,
                    // the catch below turns that into the returned message.
                    var appInfo = Mvx.IoCProvider.Resolve<IAppInfoService>();

                    // Despite the name, the proxy method is synchronous, so it is run on a pool
                    // thread and its result is returned.
                    return await Task.Run(() => dbBuild.CreateDatabaseInCloudAsync(
                        new Credentials { user = user, pwHash = pass, deviceId = deviceId, refreshToken = refreshToken, accessToken = accessToken, scheme = tokenScheme },
                        new FileInfo { id = databasefilename, AppVersion = appInfo.Version }));
                }
            }
            catch (SoapException e) { return e.Message; }
            catch (Exception e) { return e.Message; }
        }

        /// <summary>
        /// Requests deletion of the named cloud database with the same credentials and version
        /// payload. It returns the service's boolean answer, or false on any exception.
        /// </summary>
        public async Task<bool> DeleteDatabaseAsync(string user, string pass, string refreshToken, string accessToken, string tokenScheme, string deviceId, string databasefilename)
        {
            try
            {
                using (var dbBuild = new DatabaseBuild(UrlUtility.UrlCombine(HostUrl, "DatabaseBuild.asmx")))
                {
                    dbBuild.Timeout = Constants.WebServiceTimeout;

                    await Task.Delay(10);

                    var appInfo = Mvx.IoCProvider.Resolve<IAppInfoService>();

                    return dbBuild.DeleteDatabaseFromCloudAsync(
                        new Credentials { user = user, pwHash = pass, deviceId = deviceId, refreshToken = refreshToken, accessToken = accessToken, scheme = tokenScheme },
                        new FileInfo { id = databasefilename, AppVersion = appInfo.Version });
                }
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Requests an image package for the given file name and returns the service's string reply
        /// or the exception message, in the same way as CreateDatabaseAsync.
        /// </summary>
        public async Task<string> CreateImagePackageAsync(string user, string pass, string refreshToken, string accessToken, string tokenScheme, string deviceId, string imageFileName)
        {
            try
            {
                using (var dbBuild = new DatabaseBuild(UrlUtility.UrlCombine(HostUrl, "DatabaseBuild.asmx")))
                {
                    dbBuild.Timeout = Constants.WebServiceTimeout;

                    await Task.Delay(10);

                    var appInfo = Mvx.IoCProvider.Resolve<IAppInfoService>();

                    // ReSharper disable once StringLiteralTypo
                    return dbBuild.CreateImagePackageASync(
                        new Credentials { user = user, pwHash = pass, deviceId = deviceId, refreshToken = refreshToken, accessToken = accessToken, scheme = tokenScheme },
                        new FileInfo { id = imageFileName, AppVersion = appInfo.Version });
                }
            }
            catch (SoapException e) { return e.Message; }
            catch (Exception e) { return e.Message; }
        }

        /// <summary>
        /// Unregisters the device. A true reply clears the stored registered user name; a false
        /// reply or any exception returns false and leaves the setting as it was.
        /// </summary>
        public async Task<bool> UnregisterDevice(string user, string pass, string refreshToken, string accessToken, string tokenScheme, string deviceId)
        {
            try
            {
                using (var dbBuild = new DatabaseBuild(UrlUtility.UrlCombine(HostUrl, "DatabaseBuild.asmx")))
                {
                    dbBuild.Timeout = Constants.WebServiceTimeout;

                    await Task.Delay(10);

                    if (dbBuild.UnregisterDevice(new Credentials { user = user, pwHash = pass, deviceId = deviceId, refreshToken = refreshToken, accessToken = accessToken, scheme = tokenScheme }))
                    {
                        _settingsService.RegisteredUserName = null;

                        return true;
                    }

                    return false;
                }
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Calls ClearForceRebuild on the service. Its reply, if it has one, is not read, so true
        /// means only that the call finished without throwing.
        /// </summary>
        public async Task<bool> ClearForceRebuild(string user, string passwordHash, string refreshToken, string accessToken, string tokenScheme, string deviceId)
        {
            try
            {
                // Written inside the pool-thread lambda and read after the await, so the final
                // value is visible when it is returned.
                var success = false;

                // ReSharper disable once InvertIf
                using (var dbBuild = new DatabaseBuild(UrlUtility.UrlCombine(HostUrl, "DatabaseBuild.asmx")))
                {
                    dbBuild.Timeout = Constants.WebServiceTimeout;

                    // The inner catch handles errors from the SOAP call itself; the outer catch
                    // covers failures outside the lambda, such as building the proxy.
                    await Task.Run(() =>
                    {
                        try
                        {
                            dbBuild.ClearForceRebuild(new Credentials { user = user, pwHash = passwordHash, deviceId = deviceId, refreshToken = refreshToken, accessToken = accessToken, scheme = tokenScheme });
                            success = true;
                        }
                        catch
                        {
                            success = false;
                        }
                    });
                }

                return success;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Fetches build progress for the device. The proxy takes identifier before buildName,
        /// which is the reverse of this method's parameter order. It returns null when the service
        /// replies null or anything throws.
        /// </summary>
        public async Task<BuildInformation> GetBuildInformation(string deviceId, string buildName, string identifier)
        {
            try
            {
                // The timeout is set in the object initializer, so it applies before the call
                // runs.
                using (var buildWs = new DatabaseBuild(UrlUtility.UrlCombine(HostUrl, "DatabaseBuild.asmx")) { Timeout = Constants.WebServiceTimeout })
                {
                    return await Task.Run(() =>
                    {
                        var response = buildWs.GetBuildInformation(deviceId, identifier, buildName);

                        if (response == null) return null;

                        // Copies each reply field across. BuildStatus is cast from the service
                        // enum to the local nullable enum by numeric value, so the two enums must
                        // share underlying values.
                        return new BuildInformation
                        {
                            Found = response.Found,
                            Name = response.Name,
                            DeviceID = response.DeviceID,
                            CurrentMessage = response.CurrentMessage,
                            CurrentProgress = response.CurrentProgress,
                            TotalProgress = response.TotalProgress,
                            StartDate = response.StartDate,
                            FinishDate = response.FinishDate,
                            DownloadURL = response.DownloadURL,
                            BuildStatus = (BuildStatus?)response.BuildStatus
                        };
                    });
                }
            }
            catch (Exception)
            {

                // Any exception, including a timeout, is reported as null, the same as a null
                // reply.
                return null;
            }
        }

        /// <summary>
        /// Passes id to the service's UpdateGcmId together with the credentials. Like
        /// ClearForceRebuild, it returns true once the call finishes without throwing and false
        /// otherwise.
        /// </summary>
        public async Task<bool> UpdateGcmId(string id, string user, string passwordHash, string refreshToken, string accessToken, string tokenScheme, string deviceId)
        {
            try
            {
                var success = false;

                // ReSharper disable once InvertIf
                using (var dbBuild = new DatabaseBuild(UrlUtility.UrlCombine(HostUrl, "DatabaseBuild.asmx")))
                {
                    dbBuild.Timeout = Constants.WebServiceTimeout;

                    await Task.Run(() =>
                    {
                        try
                        {
                            dbBuild.UpdateGcmId(new Credentials { user = user, pwHash = passwordHash, deviceId = deviceId, refreshToken = refreshToken, accessToken = accessToken, scheme = tokenScheme }, id);
                            success = true;
                        }
                        catch
                        {
                            success = false;
                        }
                    });
                }

                return success;
            }
            catch
            {
                return false;
            }
        }
    }
}
