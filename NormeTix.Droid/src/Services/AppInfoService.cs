/*
 * Supplies Android-specific app details to shared code: the platform, app name, version text,
 * build number, a store address and a narrow-screen check. The constructor computes the version
 * once through RefreshVersion. RefreshVersion reads the package's version name and appends the
 * environment from the settings service, which it resolves through the MvvmCross IoC container.
 * Build, by contrast, is read from the package manager on every access.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Xamarin.Essentials;
using NormeTix.Services;
using NormeTix.Settings;
using MvvmCross;

namespace NormeTix.Droid.Services
{
    public class AppInfoService : IAppInfoService
    {
        public NormeTix.Services.Platform Platform
        {
            get { return NormeTix.Services.Platform.Android; }
        }

        public string Name
        {
            get { return Application.ApplicationName; }
        }

        /// <summary>
        /// Version is cached, so it stays stale after an environment change until RefreshVersion is
        /// called again.
        /// </summary>
        public string Version { get; private set; }

        public string Build
        {
            // VersionCode from the current package's info is turned into text and re-queried on
            // each get.
            get { return global::Android.App.Application.Context.ApplicationContext.PackageManager.GetPackageInfo(global::Android.App.Application.Context.ApplicationContext.PackageName, 0).VersionCode.ToString(); }
        }

        public string AppStoreUrl
        {
            get { return "https://play.google.com/store/apps/details?id=com.example.assetvision.AssetVision_Android"; }
        }

        string _versionEnvironment = "";

        public AppInfoService()
        {
            RefreshVersion();
        }

        public void RefreshVersion()
        {
            // The service is resolved at call time, so ISettingsService must be registered before
            // this service is constructed.
            var settingsService = Mvx.IoCProvider.Resolve<ISettingsService>();

            _versionEnvironment = settingsService.Environment ?? "";

            string version = global::Android.App.Application.Context.ApplicationContext.PackageManager.GetPackageInfo(
                global::Android.App.Application.Context.ApplicationContext.PackageName, 0).VersionName;

            // For example, version name "2.1" with environment "UAT" gives "2.1 UAT", while a null
            // or empty environment leaves "2.1".
            if (!String.IsNullOrEmpty(_versionEnvironment))
            {
                version += " " + _versionEnvironment;
            }

            Version = version;
        }

        public async Task<bool> IsSmallDevice()
        {
            // The display information is read on the main thread, and its result is handed back to
            // the awaiting caller.
            return await MainThread.InvokeOnMainThreadAsync(() =>
            {
                var display = DeviceDisplay.MainDisplayInfo;

                // Pixels divided by density give dp: 1200 px at density 2.0 is 600 dp, which
                // counts as small because the test is inclusive.
                var widthInDp = display.Width / display.Density;

                return widthInDp <= 600; // 600 substantially arbitrary to trigger for 7" devices only
            });
        }
    }
}
