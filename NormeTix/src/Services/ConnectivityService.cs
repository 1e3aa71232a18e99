/*
 * Asks an injected platform implementation for the device's connection type and checks whether
 * Xamarin.Essentials reports internet access. A failure in the implementation is logged as
 * Critical, to both server and local logs, and becomes an Unknown result instead of an exception.
 * Every log entry uses the same "Connectivity" key and keyword list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross;
using Xamarin.Essentials;

namespace NormeTix.Services
{
    public class ConnectivityService : IConnectivityService
    {
        public const string LogKey = "Connectivity";

        private readonly ILogService _logService;
        private readonly IConnectivityServiceImplementation _connectivityServiceImplementation;
        /// <summary>
        /// Single-entry keyword list passed with every log call so these entries can be filtered by
        /// LogKey.
        /// </summary>
        private readonly List<string> LogKeyList = new List<string> { LogKey };

        public ConnectivityService(ILogService logService, IConnectivityServiceImplementation connectivityServiceImplementation)
        {
            _logService = logService;
            _connectivityServiceImplementation = connectivityServiceImplementation;
        }

        public ConnectivityType GetConnectivityType()
        {
            try
            {
                return _connectivityServiceImplementation.GetConnectivityType();
            }
            catch (Exception ex)
            {
                // Resolved from the container only when a failure occurs, to supply LastUsedHost
                // for the server log.
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                _logService.AddServerAndLocalLog(LogLevel.Critical, LogKey, "Failed to determine device's connectivity type", ex, fullSyncService.LastUsedHost, true, keywords: LogKeyList);
                return ConnectivityType.Unknown;
            }
        }

        public async Task<bool> IsInternetAvailable()
        {
            // Only Internet and ConstrainedInternet count as available; any other access level is
            // logged at Debug and returns false. No request is sent to any host.
            if (!new[] { NetworkAccess.Internet, NetworkAccess.ConstrainedInternet }.Contains(Connectivity.NetworkAccess))
            {
                await _logService.AddLog(LogLevel.Debug, LogKey, "Bailing from IsInternetAvailable as network access is not Internet or constrained Internet", keywords: LogKeyList);
                return false;
            }

            return true;
        }
    }
}
