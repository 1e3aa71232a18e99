/*
 * Opens a URL in a browser, first in the requested launch mode and then in SystemPreferred if that
 * throws. If the retry also throws, the second exception is logged as critical to the server and
 * local logs, with the sync service's last used host, instead of being rethrown.
 */
using System.Threading.Tasks;
using NormeTix.Services;
using MvvmCross;
using Xamarin.Essentials;

namespace NormeTix.Extras
{
    public static class BrowserUtility
    {
        public static async Task OpenAsync( string url, BrowserLaunchMode browserLaunchMode )
        {
            try
            {
                await Browser.OpenAsync( url, browserLaunchMode );
            }
            catch ( System.Exception )
            {
                // The first exception is dropped, and only a failure of the SystemPreferred retry
                // reaches the log.
                try
                {
                    await Browser.OpenAsync( url, BrowserLaunchMode.SystemPreferred );
                }
                catch ( System.Exception ex )
                {
                    var syncService = Mvx.IoCProvider.Resolve<IFullSyncService>();

                    await Mvx.IoCProvider.Resolve<ILogService>()
                        .AddServerAndLocalLog( LogLevel.Critical, "Open Browser Error", "Failed to Open Browser:", ex, syncService.LastUsedHost );
                }
            }
        }
    }
}
