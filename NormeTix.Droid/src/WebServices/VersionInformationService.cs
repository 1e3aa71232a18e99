/*
 * Each method builds a new Information SOAP proxy against the region URL from the device region
 * service and runs the blocking call on a pool thread through Task.Run. It then copies the reply
 * into the nested VersionInformation or Environment types. Every exception inside that work is
 * logged at Critical level under this class's name and turned into a null result, so callers must
 * treat null as the only error signal. The region service, app info service and log service come
 * from the constructor and are read on each call.
 */
using System;
using NormeTix.Droid.VersionInformationWS;
using NormeTix.Services;
using NormeTix.WebServices;
using System.Collections.Generic;
using System.Threading.Tasks;
using Information = NormeTix.Droid.VersionInformationWS.Information;

namespace NormeTix.Droid.WebServices
{
    /// <summary>
    /// Queries the version information service at the region-specific URL. Each call catches and
    /// logs its errors and returns null, so null means either failure or no data.
    /// </summary>
    public class VersionInformationService : IVersionInformationService
    {
        readonly IAppInfoService _appInfoService;
        readonly IDeviceRegionService _deviceRegionService;
        readonly ILogService _logService;
        
        /// <summary>
        /// These default dialog texts are public static fields rather than constants, so they can
        /// be reassigned at run time and every reader sees the change.
        /// </summary>
        public static string DefaultMustUpdateTitle = "Critical Update Available";
        public static string DefaultMustUpdateMessage = "There is a new version of Asset Vision available, you must update to be able to send and receive data.";
        public static string DefaultOptionalUpdateTitle = "Update Available";
        public static string DefaultOptionalUpdateMessage = "There is a new version of Asset Vision available, please update when possible.";
        public static string DefaultMaintenanceTitle = "Maintenance";
        public static string DefaultMaintenanceMessage = "The Asset Vision server is undergoing maintenance.\nCommunication with the server will resume shortly.";
        public static string DefaultNoSuchVersionTitle = "Communication Error";
        public static string DefaultNoSuchVersionMessage = "Your version of Asset Vision could not be found, if this problem continues, please contact your administrator";

        /// <summary>
        /// Holds the result of GetVersionInformation, which fills HelpUrl, Message, Url and
        /// UpdateUrl and leaves AllowedUsers null.
        /// </summary>
        public class VersionInformation : IVersionInformation
        {
            public string HelpUrl { get; set; }
            public string Message { get; set; }
            public string Url { get; set; }
            public string UpdateUrl { get; set; }
            public string AllowedUsers { get; set; }
            /// <summary>
            /// Starts at the enum's default value and keeps it when SetVersionStatusFromWS receives
            /// a status it does not map.
            /// </summary>
            public DatabaseValue.VersionStatus VersionStatus { get; set; }

            /// <summary>
            /// Maps the service enum to the local status. OnlyActiveForAllowedUsers is treated as
            /// maintenance mode; unmapped values leave VersionStatus unchanged.
            /// </summary>
            public void SetVersionStatusFromWS(VersionStatuses status)
            {
                switch (status)
                {
                    case VersionStatuses.Active:
                        VersionStatus = DatabaseValue.VersionStatus.Active;
                        break;
                    case VersionStatuses.MustUpdate:
                        VersionStatus = DatabaseValue.VersionStatus.MustUpdate;
                        break;
                    case VersionStatuses.NoSuchVersion:
                        VersionStatus = DatabaseValue.VersionStatus.NoSuchVersion;
                        break;
                    case VersionStatuses.OnlyActiveForAllowedUsers:
                        VersionStatus = DatabaseValue.VersionStatus.OnlyActiveForAllowedUsers;
                        break;
                    case VersionStatuses.OptionalUpdate:
                        VersionStatus = DatabaseValue.VersionStatus.OptionalUpdate;
                        break;
                    default:
                        break;
                }
            }
        };

        /// <summary>
        /// The credentials are passed unchanged to GetEnvironmentsV3, and the whole call, including
        /// proxy creation, runs on a pool thread.
        /// </summary>
        public async Task<List<IEnvironment>> GetEnvironments(string username, string password, string refreshToken, string tokenScheme)
        {
            return await Task.Run(() =>
            {
                try
                {
                    // The URL is fetched on each call, so a region change takes effect on the next
                    // request. A null response makes the Success check throw, which the catch
                    // below logs and turns into null.
                    var response = new Information(_deviceRegionService.GetServerStringsUrl()) { Timeout = Constants.WebServiceTimeout }.GetEnvironmentsV3(username, password, refreshToken, tokenScheme);

                    var environments = new List<IEnvironment>();

                    // When Success is false the result is an empty list, not null; null is
                    // returned only when an exception occurs.
                    if (response.Success) foreach (var item in response.Environments) environments.Add(new Environment { Name = item.Name, Code = item.Code, DropboxPath = item.DropboxPath });

                    return environments;
                }
                catch (Exception e)
                {
                    // Returning null here lets callers tell a transport or server failure apart
                    // from an unsuccessful response, which yields an empty list.
                    _logService.AddLog(LogLevel.Critical, nameof(VersionInformationService), "Unable to get environments list", e);
                    return null;
                }
            });
        }

        /// <summary>
        /// Returns null both when the server has no record for this version and when the call
        /// fails; only the failure is logged.
        /// </summary>
        public async Task<IVersionInformation> GetVersionInformation()
        {
            return await Task.Run(() =>
            {
                try
                {
                    // The server looks up the version by application name, app version and current
                    // user, so allowed-user handling depends on App.UserName being set.
                    var version = new Information(_deviceRegionService.GetServerStringsUrl()) { Timeout = Constants.WebServiceTimeout }.GetInformationForVersion(Application.ApplicationName, _appInfoService.Version, App.UserName);

                    if (version == null) return null;

                    // The server's WhatsNewUrl becomes UpdateUrl and its URL becomes Url; the
                    // other fields keep their names.
                    var returnValue = new VersionInformation
                    {
                        HelpUrl = version.HelpUrl,
                        Message = version.Message,
                        UpdateUrl = version.WhatsNewUrl,
                        Url = version.URL
                    };

                    // The status is set after construction because it must go through the enum
                    // mapping, not a direct copy.
                    returnValue.SetVersionStatusFromWS(version.VersionStatus);

                    return returnValue;
                }
                catch (Exception e)
                {
                    _logService.AddLog(LogLevel.Critical, nameof(VersionInformationService), "Unable to get version information.", e);
                    return null;
                }
            });
        }

        /// <summary>
        /// Looks up a single environment by code. It returns null when the server reports failure,
        /// when no environment matches, or when an exception occurs.
        /// </summary>
        public async Task<IEnvironment> GetEnvironmentInfo(string code)
        {
            return await Task.Run(() =>
            {
                try
                {
                    // A null response or a null Environments array makes the check below throw, so
                    // those cases are logged as errors rather than returned quietly as null.
                    var response = new Information(_deviceRegionService.GetServerStringsUrl()) { Timeout = Constants.WebServiceTimeout }.GetEnvironmentInfo(code);

                    // Only the first environment returned is used.
                    if (response.Success && response.Environments.Length > 0)
                    {
                        // Only Name, Code and DropboxPath are copied into the local Environment.
                        return new Environment { Name = response.Environments[0].Name, Code = response.Environments[0].Code, DropboxPath = response.Environments[0].DropboxPath };
                    }

                    return null;

                }
                catch (Exception e)
                {
                    _logService.AddLog(LogLevel.Critical, nameof(VersionInformationService), "Unable to get environment info", e);
                    return null;
                }
            });
        }

        /// <summary>
        /// The three services are stored without null checks, and each one is first used inside a
        /// method's try block.
        /// </summary>
        public VersionInformationService(IAppInfoService appInfoService, IDeviceRegionService deviceRegionService, ILogService logService)
        {
            _appInfoService = appInfoService;
            _deviceRegionService = deviceRegionService;
            _logService = logService;
        }

        /// <summary>
        /// A plain data holder built by GetEnvironments and GetEnvironmentInfo from the service's
        /// environment records.
        /// </summary>
        public class Environment : IEnvironment
        {
            public string Name { get; set; }
            public string Code { get; set; }
            public string DropboxPath { get; set; }
        }
    }
}
