/*
 * Chooses and opens the first screen at app start-up. It runs once, because a static flag makes
 * later calls return at once. Before choosing, it renames a leftover temp folder and fills in the
 * device ID that analytics then uses. A user with a database, a stored user ID, no user switch in
 * progress and no lock goes to the database patch screen or to home; a locked device goes to login
 * in switch-user mode; any other case goes to plain login. On iOS each step is awaited in turn; on
 * other platforms the loads and navigations run in the background.
 */
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Data.Repository;
using NormeTix.ViewModels;
using System;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.IO;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using NormeTix.Settings;

namespace NormeTix
{
    public class AppStart : MvxAppStart
    {
        /// <summary>
        /// This flag is static, so it is shared by every AppStart instance. It is set before the
        /// first await, so a second call during start-up returns straight away. Nothing shown
        /// resets it.
        /// </summary>
        public static bool NavigatedToFirstViewModel { get; set; }

        readonly IAnalyticsService _analyticsService;
        private readonly IDbSettingService _dbSettingsService;
        private readonly IFileService _fileService;
        private readonly ISettingsService _settingsService;

        public AppStart(IMvxApplication application, IAnalyticsService analyticsService, IDbSettingService dbSettingsService,
            IFileService fileService,
            IMvxNavigationService navigationService, ISettingsService settingsService)
            : base(application, navigationService)
        {
            _analyticsService = analyticsService;
            _fileService = fileService;
            _settingsService = settingsService;
            _dbSettingsService = dbSettingsService;
        }

        /// <summary>
        /// Moves an older capitalised temp folder onto the current lowercase path. Example: if
        /// TempFolder is "/x/files/app", the last segment is "app" and the capitalised path is
        /// "/x/files/App". If that path exists, it is moved to "/x/files/apps" and then to
        /// "/x/files/app". Any exception is swallowed, so a failed move never stops start-up.
        /// </summary>
        private void UpdateTempFolderLocation()
        {
            // Handle migrating the app to Xamarin.Essentials, which uses a lowercase directory path based on the app name
            // This app has always been in AssetVision, so the temp folder has never been lowercase until now
            try
            {
                if (_fileService.TempFolder != null)
                {
                    var directorySplit = new DirectoryInfo(_fileService.TempFolder).DirectorySplit().ToList();
                    var tempDirectoryName = directorySplit[directorySplit.Count - 1];
                    // This is only true when the first character changes under ToUpper. A name
                    // that is already capitalised, or starts with a digit or symbol, skips the
                    // move.
                    if (tempDirectoryName[0] != tempDirectoryName.ToUpper()[0])
                    {
                        // If there is no separator this gives -1, so the Substring is empty and
                        // the capitalised path is just the folder name.
                        var lastIndexOf = _fileService.TempFolder.LastIndexOfAny(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
                        var upperTempFolder = _fileService.TempFolder.Substring(0, lastIndexOf + 1) + tempDirectoryName.ToUpper()[0] + tempDirectoryName.Substring(1);
                        if (Directory.Exists(upperTempFolder))
                        {
                            // Going through a name with "s" added lets a rename that differs only
                            // by letter case succeed on file systems that ignore case. If the
                            // lowercase folder already exists, the move throws and the catch below
                            // ignores it.
                            Directory.Move(upperTempFolder, _fileService.TempFolder + "s");
                            Directory.Move(_fileService.TempFolder + "s", _fileService.TempFolder);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // We don't really care if this fails yet
            }
        }

        protected override async Task NavigateToFirstViewModel(object hint = null)
        {
            if (NavigatedToFirstViewModel)
                return;
            NavigatedToFirstViewModel = true;
            var appInfoService = Mvx.IoCProvider.Resolve<IAppInfoService>();
            var logService = Mvx.IoCProvider.Resolve<ILogService>();

            // Handle migrating the app to Xamarin.Essentials, which uses a lowercase directory path based on the app name
            // This app has always been in AssetVision, so the temp folder has never been lowercase until now
            UpdateTempFolderLocation();

            // Handle unique device ID based on Android ID, iOS ID for app vendor (like an IMEI for iOS)
            DeviceInfoStrings.PopulateDeviceId();
            // PopulateDeviceId must run first, because the analytics user ID is read from
            // Constants.DeviceInfo.DeviceId.
            _analyticsService.SetUserId(Constants.DeviceInfo.DeviceId);

            // A locked device fails this test even when a stored user exists, and it falls through
            // to the locked branch below.
            if (_fileService.DatabaseExists && _settingsService.UserId != 0 && !_settingsService.StartedUserSwitching && !_settingsService.DeviceLocked)
            {
                App.UserID = _settingsService.UserId;
                App.UserName = _settingsService.UserName;
                App.CompanyID = _settingsService.CompanyId;
                // This is the default until the stored "Log Level" is read. On non-iOS platforms
                // it stays 4 until the background task finishes.
                App.LogLevel = 4;

                if (appInfoService.Platform == Platform.iOS)
                {
                    // If no stored value exists, the null result falls back to 4.
                    App.LogLevel = await _dbSettingsService.GetIntValue("Log Level") ?? 4;
                    logService.SetKeywords(await _dbSettingsService.GetStringValue("Log Keys"));
                }
                else
                {
                    // Reading the settings in the background keeps start-up from blocking. Log
                    // calls made before it finishes use the default level and no keywords.
                    Task.Run(async () =>
                    {
                        App.LogLevel = await _dbSettingsService.GetIntValue("Log Level") ?? 4;
                        logService.SetKeywords(await _dbSettingsService.GetStringValue("Log Keys"));
                    }).DoNotAwait();
                }

                //check if patch is needed
                if (_settingsService.DatabaseVersion < DatabaseValue.Version)
                {
                    // A stored database version below the current one sends the user to the patch
                    // screen instead of home.
                    var arguments = new DatabaseModificationArguments { Modification = DatabaseModification.Patch };
                    if (appInfoService.Platform == Platform.iOS)
                    {
                        await NavigationService.Navigate<DatabaseModificationViewModel, DatabaseModificationArguments>(arguments);
                    }
                    else
                    {
                        NavigationService.Navigate<DatabaseModificationViewModel, DatabaseModificationArguments>(arguments).DoNotAwait();
                    }
                }
                else
                {
                    if (appInfoService.Platform == Platform.iOS)
                    {
                        // Need to wait for this to work for iOS
                        await Mvx.IoCProvider.Resolve<ITerminologyService>().LoadTerminology(App.CompanyID);
                        // Terminology and company settings are awaited before home is shown, so
                        // the home screen sees the company's formats.
                        await SetCompanySettingsFromCompany();
                        await NavigationService.Navigate<HomeViewModel>();
                    }
                    else
                    {
                        // These three calls start together and are not awaited, so home can appear
                        // before the terminology and company formats are applied.
                        Mvx.IoCProvider.Resolve<ITerminologyService>().LoadTerminology(App.CompanyID).DoNotAwait();
                        Task.Run(async () => { await SetCompanySettingsFromCompany(); }).DoNotAwait();
                        NavigationService.Navigate<HomeViewModel>().DoNotAwait();
                    }
                }
            }
            else if (_settingsService.DeviceLocked)
            {
                // Switch-user mode with Locked set is used only when the device lock is on. This
                // navigation is not awaited on any platform.
                NavigationService.Navigate<LoginViewModel, LoginArguments>(new LoginArguments { SwitchUserMode = true, Locked = true }).DoNotAwait();
            }
            else
            {
                if (appInfoService.Platform == Platform.iOS)
                {
                    await NavigationService.Navigate<LoginViewModel>();
                }
                else
                {
                    NavigationService.Navigate<LoginViewModel>().DoNotAwait();
                }
            }
        }

        /// <summary>
        /// Copies the company's display formats into CompanySettings. A missing company or a null
        /// field keeps the current value. The default coordinate is replaced only when both
        /// latitude and longitude are present.
        /// </summary>
        private async Task SetCompanySettingsFromCompany()
        {
            var company = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Company>>().FindAsync(App.CompanyID);
            CompanySettings.CurrencySymbol = company?.FormatCurrencySymbol ?? CompanySettings.CurrencySymbol;
            CompanySettings.DateFormat = company?.FormatDate ?? CompanySettings.DateFormat;
            CompanySettings.TimeFormat = company?.FormatTime ?? CompanySettings.TimeFormat;
            CompanySettings.DefaultCoordinate = company?.DefaultLatitude != null && company?.DefaultLongitude != null
                ? new MvvmCross.Plugin.Location.MvxCoordinates()
                {
                    Latitude = company.DefaultLatitude.Value,
                    Longitude = company.DefaultLongitude.Value
                }
                : CompanySettings.DefaultCoordinate;
        }
    }
}
