/*
 * Manages session changes on the device: logging a user out, switching to another user already
 * held in the local database, and registering or unregistering the device with the server. Before
 * each server call, the code fetches version information and points the injected web service's
 * shared HostUrl at its Url. SwitchAppUser checks the login and the switch with the server and
 * uploads pending changes. It then releases the current user's registration through
 * UnregisterThisDevice, takes one for the new user through RegisterDevice, and replaces the stored
 * credentials and app-wide user state. Several steps read the current user's password and tokens
 * from SecureStorage, so the point at which they are overwritten matters. LogoutUser stops
 * syncing, closes views, wipes local data, unregisters the device and deletes the stored
 * credentials.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.DeviceInfo;
using Acr.UserDialogs;
using NormeTix.Settings;
using System.Net.Http;
using NormeTix.WebServices;
using System.IO.Compression;
using MvvmCross;
using MvvmCross.Navigation;
using NormeTix.ViewModels;
using MvvmCross.ViewModels;
using Plugin.Permissions.Abstractions;
using NetTopologySuite.Geometries;
using MvvmCross.Plugin.Location;
using Plugin.Permissions;

using Models = NormeTix.Models;
using Plugin.Media.Abstractions;
using NormeTix.LocalModels;
using NormeTix.Data.Repository;
using Plugin.FirebasePushNotification;

namespace NormeTix.Services
{
    /// <summary>
    /// User login service. Provides services to log a user in or out.
    /// </summary>
    /// <seealso cref="AssetVision.Services.IUserLoginService" />
    public class UserLoginService : IUserLoginService
    {
        /// <summary>
        /// The application information services
        /// </summary>
        private readonly IAppInfoService
            _appInfoService;
        /// <summary>
        /// The cache service
        /// </summary>
        private readonly ICacheService
            _cacheService;
        /// <summary>
        /// Injected with the other dependencies.
        /// </summary>
        private readonly IConnectivityService
            _connectivityService;
        /// <summary>
        /// The database build service
        /// </summary>
        private readonly IDatabaseBuildService
            _dbBuild;
        /// <summary>
        /// The device region service
        /// </summary>
        private readonly IDeviceRegionService
            _deviceRegionService;
        /// <summary>
        /// The navigation service
        /// </summary>
        private readonly IMvxNavigationService
            _navigationService;
        /// <summary>
        /// The oauth service
        /// </summary>
        private readonly IOAuthService
            _oauthService;
        /// <summary>
        /// The settings service
        /// </summary>
        private readonly ISettingsService
            _settingsService;
        /// <summary>
        /// The user dialog service
        /// </summary>
        private readonly IUserDialogs
            _userDialogService;
        /// <summary>
        /// The version information service
        /// </summary>
        private readonly IVersionInformationService
            _versionInformationService;
        /// <summary>
        /// The common web service
        /// </summary>
        private readonly ICommonWsService
            _commonWsService;
        /// <summary>
        /// Web service used for login, device registration and unregistration. Its HostUrl is set
        /// from the version information before each use in this class.
        /// </summary>
        private readonly IDatabaseBuildWsService
            _databaseBuildWsService;
        /// <summary>
        /// The credential failure service
        /// </summary>
        private readonly ICredentialFailureService
            _credentialFailureService;

        /// <summary>
        /// The system user repository
        /// </summary>
        private readonly IReadableRepositoryAsync<Models.SystemUser>
            _systemUserRepository;
        /// <summary>
        /// The system user contract repository
        /// </summary>
        private readonly IReadableRepositoryAsync<Models.SystemUserContract>
            _systemUserContractRepository;
        /// <summary>
        /// Writes logs to the server and locally. Every call made here is fire-and-forget through
        /// TaskExtensions.DoNotAwait.
        /// </summary>
        private readonly ILogService
            _logService;
        /// <summary>
        /// The crash reporting service
        /// </summary>
        private readonly ICrashReportingService
            _crashReportingService;
        /// <summary>
        /// The download synchronize service
        /// </summary>
        private readonly IFullSyncService
            _downloadSyncService;
        /// <summary>
        /// The upload synchronize service
        /// </summary>
        private readonly IUploadSyncService
            _uploadSyncService;
        /// <summary>
        /// The cloud service
        /// </summary>
        private readonly ICloudService
            _cloudService;
        /// <summary>
        /// The file service
        /// </summary>
        private readonly IFileService
            _fileService;
        /// <summary>
        /// The push notification service
        /// </summary>
        private readonly IPushNotificationService
            _pushNotificationService;

        /// <summary>
        /// Stores each injected dependency in its field and calls none of them.
        /// </summary>
        public UserLoginService(
            IAppInfoService appInfoService,
            ICacheService cacheService,
            IConnectivityService connectivityService,
            IDatabaseBuildService dbBuild,
            IDeviceRegionService deviceRegionService,
            IMvxNavigationService navigationService,
            IOAuthService oauthService,
            ISettingsService settingsService,
            IUserDialogs userDialogService,
            IVersionInformationService versionInformationService,
            ICommonWsService commonWsService,
            IDatabaseBuildWsService databaseBuildWsService,
            ICredentialFailureService credentialFailureService,
            IReadableRepositoryAsync<Models.SystemUser> systemUserRepository,
            IReadableRepositoryAsync<Models.SystemUserContract> systemUserContractRepository,
            ILogService logService,
            ICrashReportingService crashReportingService,
            IFullSyncService downloadSyncService,
            IUploadSyncService uploadSyncService,
            ICloudService cloudService,
            IFileService fileService,
            IPushNotificationService pushNotificationService)
        {
            this._appInfoService = appInfoService;
            this._cacheService = cacheService;
            this._connectivityService = connectivityService;
            this._dbBuild = dbBuild;
            this._deviceRegionService = deviceRegionService;
            this._navigationService = navigationService;
            this._oauthService = oauthService;
            this._settingsService = settingsService;
            this._userDialogService = userDialogService;
            this._versionInformationService = versionInformationService;
            this._commonWsService = commonWsService;
            this._databaseBuildWsService = databaseBuildWsService;
            this._credentialFailureService = credentialFailureService;
            this._systemUserRepository = systemUserRepository;
            this._systemUserContractRepository = systemUserContractRepository;
            this._logService = logService;
            this._crashReportingService = crashReportingService;
            this._downloadSyncService = downloadSyncService;
            this._uploadSyncService = uploadSyncService;
            this._cloudService = cloudService;
            this._fileService = fileService;
            this._pushNotificationService = pushNotificationService;
        }


        /// <summary>
        /// Returns false without a server call when no version information or Url is available.
        /// Otherwise it returns the web service's answer. The password and tokens sent come from
        /// SecureStorage whatever userName is passed, so the call only matches when storage still
        /// holds that user's credentials.
        /// </summary>
        public async Task<bool>
            UnregisterThisDevice(string userName)
        {
            var verInfo = await _versionInformationService.GetVersionInformation();
            if (verInfo != null && verInfo.Url != null)
            {
                // HostUrl is state on the shared web service instance, so it is set again right
                // before this call.
                _databaseBuildWsService.HostUrl = verInfo.Url;
                return await _databaseBuildWsService.UnregisterDevice(userName,
                    SecureStorage.Instance.GetValue("Password"),
                    SecureStorage.Instance.GetValue("RefreshToken"),
                    SecureStorage.Instance.GetValue("AccessToken"),
                    SecureStorage.Instance.GetValue("TokenScheme"),
                    Constants.DeviceInfo.DeviceId);
            }
            else
                return false;
        }

        /// <summary>
        /// Logs out the user.
        /// </summary>
        /// <param name="waitUntilNotTopmost">A function to execute to logout the user.</param>
        /// <param name="homeViewModel">The home view model holding the current userName we want to check against.</param>
        /// <param name="currentViewModel">The current view model.</param>
        public async Task LogoutUser(
            Func<Task<bool>> waitUntilNotTopmost,
            HomeViewModel homeViewModel,
            MvxViewModel currentViewModel,
            bool navigateToLoginScreen = true)
        {
            // Becomes false only in the catch below, and the failure alert depends on it.
            var success = true;

            // Show the view modal
            using (NormeTix.Extensions.UserDialogExtensions.LoadingWithCatch(_userDialogService, "Cleaning up...", null))
            {
                // Both sync services are stopped before anything is cleared, so no sync keeps
                // working against tables and folders that are about to be removed. These calls and
                // the queue cancel below sit outside the try, so an exception here reaches the
                // caller with no alert.
                await _downloadSyncService.Stop(true);
                await _uploadSyncService.Stop(true);
                
                _cloudService.CancelDownloadQueue();

                // A failure at any step from here on skips every later step, including the
                // credential deletion and the navigation.
                try
                {
                    // Try closing the current view
                    if (currentViewModel != null)
                        await _navigationService.Close(currentViewModel);

                    if (waitUntilNotTopmost != null)
                    {
                        // The result of the delegate is ignored; the code only waits for it to
                        // finish.
                        await waitUntilNotTopmost();
                    }

                    // After the HomeViewModel is closed
                    // Ensure we have no dashboard models left over
                    App.Locator.DashboardViewModel?.ClearAll();

                    // Close HomeViewModel
                    if (homeViewModel != null)
                        await _navigationService.Close(homeViewModel);

                    // Clears the locator's view models after both closes, so nothing still on
                    // screen is dropped first.
                    App.Locator.ClearAllViewModels();

                    await _cloudService.ClearQueue();

                    _settingsService.Clear();
                    _cacheService.ClearCache();
                    // The connection is closed before DeleteDatabase below removes the database
                    // file.
                    await SQLiteConnection.Close();

                    // Use the file service to properly delete the database
                    // during user logout as Android won't do it for us.
                    _fileService.DeleteDatabase();

                    // use the file service to delete all the folders
                    // used by the application rather than let Android
                    // decide what to do where.
                    await _fileService.DeleteAllFolders();
                    
                    // The credentials are read here because the unregister call below needs them,
                    // and they are deleted right after it.
                    string email = SecureStorage.Instance.GetValue("Username");
                    string password = SecureStorage.Instance.GetValue("Password");
                    string refreshToken = SecureStorage.Instance.GetValue("RefreshToken");
                    string accessToken = SecureStorage.Instance.GetValue("AccessToken");
                    string tokenScheme = SecureStorage.Instance.GetValue("TokenScheme");
                    string deviceId = Constants.DeviceInfo.DeviceId;
                    
                    // With no version information the unregister is skipped, but the local
                    // credentials are still deleted below.
                    var verInfo = await _versionInformationService.GetVersionInformation();
                    if (verInfo != null && verInfo.Url != null)
                    {
                        _databaseBuildWsService.HostUrl = verInfo.Url;
                        // The returned result is ignored, so a refused unregister does not count
                        // as a logout failure.
                        await _databaseBuildWsService.UnregisterDevice(email, password, refreshToken, accessToken, tokenScheme, deviceId);
                    }
                    
                    SecureStorage.Instance.DeleteKey("Username");
                    SecureStorage.Instance.DeleteKey("Password");
                    SecureStorage.Instance.DeleteKey("RefreshToken");
                    SecureStorage.Instance.DeleteKey("AccessToken");
                    SecureStorage.Instance.DeleteKey("TokenScheme");
                    
                    // Resets the crash reporter's identity so later reports are not tied to the
                    // user who logged out.
                    _crashReportingService.DeviceId = "";
                    _crashReportingService.Environment = "";
                    _crashReportingService.RecordAction("LogoutUser");
                    _crashReportingService.UserId = 0;
                    
                    if (navigateToLoginScreen)
                        await _navigationService.Navigate<LoginViewModel>();
                }
                catch (Exception ex)
                {
                    // Only the exception message is logged. The alert below is shown after the
                    // loading dialog has been disposed by the end of the using block.
                    success = false;
                    _crashReportingService.AddLog("LogoutUser failed with " + ex.Message);
                }
            }

            if (!success)
            {
                await _userDialogService.AlertAsync(
                    "Your account could not be fully removed, please try closing the application and reopening it. If this problem persists, please contact support.",
                    "Unable to clean up");
            }
        }

        /// <summary>
        /// Switches the app to another user held in this device's database. The password is hashed
        /// here. A user this database does not hold, or that the server won't let share it, needs
        /// a full login (ForceFullLogin). On a locked device the same user unlocks it again
        /// (UnlockScreen). Otherwise the current user's changes are uploaded first, the licence
        /// moves to the new user and their credentials replace the stored ones.
        /// </summary>
        public async Task<SwitchAppUserResult> SwitchAppUser(string userName, string password, string refreshToken = null, string accessToken = null,
            string emailHidden = null, string tokenScheme = null, Action<SwitchAppProgress> progressAction = null, bool uploadFirst = true,
            SynchronisationCredentials credentials = null)
        {
            // A sign-in that hides the email gives no user name of its own.
            userName = string.IsNullOrEmpty(userName) ? emailHidden : userName;
            // A null password stays null and is sent as such, which leaves login to the refresh
            // token, access token and token scheme.
            var passwordHash = password == null ? null : Extras.HashUtility.ConvertStringToMD5(password);
            // Progress goes out as 0, 20, 40, 60, 80 and 100 as the switch passes each stage.
            // Early returns stop the sequence partway through.
            progressAction?.Invoke(new SwitchAppProgress { CurrentProgress = 0 });

            // This Url is used for the login, the switch check, the failure logs and
            // UnregisterThisDevice.
            var verInfo = await _versionInformationService.GetVersionInformation();
            if (verInfo?.Url == null)
            {
                await _userDialogService.AlertAsync("We were unable to contact NormeTix at this time, please check your Internet connection and try again.", "No NormeTix connection");
                return SwitchAppUserResult.Failed;
            }

            // The version gate of a sync holds for the user switched to.
            if (await _downloadSyncService.GetUrlAndHandleVersionInformation(new SynchronisationCredentials { User = userName }) == null)
                return SwitchAppUserResult.Failed;

            // Both web services share the same host for the rest of the switch.
            _databaseBuildWsService.HostUrl = verInfo.Url;
            _commonWsService.HostUrl = verInfo.Url;

            // Checks the entered credentials with the server before any local state changes.
            if (!await _databaseBuildWsService.LoginAsync(userName, passwordHash, refreshToken, accessToken, tokenScheme, Constants.DeviceInfo.DeviceId))
            {
                await _userDialogService.AlertAsync("That username/password combination doesn't match any in our system, please check your details and try again.");
                return SwitchAppUserResult.Failed;
            }

            progressAction?.Invoke(new SwitchAppProgress { CurrentProgress = 20 });

            // Both users are looked up in the local database. A user it does not hold cannot be
            // switched to here.
            var newUser = await _systemUserRepository.FindAsync(su => su.Name == userName);
            // The settings keep the user through a locked restart, when App.UserID is not set.
            var currentUser = await _systemUserRepository.FindAsync(_settingsService.UserId);
            // Used only for the upload of pending changes. When no credentials are passed, it
            // falls back to what the download sync service holds.
            credentials = credentials ?? _downloadSyncService.GetCredentials();

            if (newUser == null || currentUser == null)
                return SwitchAppUserResult.ForceFullLogin;

            // Locking gave up the licence, so the same user takes it back to unlock.
            if (_settingsService.DeviceLocked && newUser._id == currentUser._id)
            {
                // RegisterDevice's failure paths read the stored credentials, which at this point
                // still belong to the current user.
                var reregistered = await RegisterDevice(userName, passwordHash, currentUser, refreshToken, accessToken, tokenScheme);
                if (reregistered == SwitchAppUserResult.Success)
                {
                    _settingsService.DeviceLocked = false;
                    App.UserID = currentUser._id;
                    App.UserName = currentUser.Name;
                    App.CompanyID = currentUser.CompanyID;
                }

                // On success the caller gets UnlockScreen rather than Success; any failure result
                // from RegisterDevice is passed through unchanged.
                return reregistered == SwitchAppUserResult.Success ? SwitchAppUserResult.UnlockScreen : reregistered;
            }

            // Asked with the new user's credentials, which were just checked; a locked device no
            // longer holds the current user's licence.
            var newCredentials = new SynchronisationCredentials
            {
                UserId = newUser._id,
                User = userName,
                PasswordHash = passwordHash,
                RefreshToken = refreshToken,
                AccessToken = accessToken,
                TokenScheme = tokenScheme,
                DeviceId = Constants.DeviceInfo.DeviceId
            };

            try
            {
                // CanSwitchUsers runs on the thread pool. A false answer sends the user to a full
                // login, while an exception is handled as a connection failure below.
                if (!await Task.Run(() => _downloadSyncService.CanSwitchUsers(newCredentials, currentUser._id, newUser._id, verInfo.Url)))
                    return SwitchAppUserResult.ForceFullLogin;
            }
            catch (Exception ex)
            {
                // The log is written without waiting for it, so the alert appears at once.
                TaskExtensions.DoNotAwait(_logService.AddServerAndLocalLog(LogLevel.Critical, "Switch User Error", "Unable to check the switch with the server", ex, verInfo.Url));
                await _userDialogService.AlertAsync("We were unable to contact NormeTix at this time, please check your Internet connection and try again.", "No NormeTix connection");
                return SwitchAppUserResult.Failed;
            }

            // Marks the switch as in progress. The upload failure below and RegisterDevice's
            // failure paths clear it again; the flag is also cleared near the end once the switch
            // completes.
            _settingsService.StartedUserSwitching = true;

            // Locking has already uploaded the changes.
            if (uploadFirst && !_settingsService.DeviceLocked)
            {
                // allowRebuild is false so the upload does not rebuild the database in the middle
                // of a switch. Any result other than Success == true, including null, aborts the
                // switch.
                var uploadResult = await _uploadSyncService.UploadAsync(credentials: credentials, allowRebuild: false);
                if (uploadResult?.Success != true)
                {
                    _settingsService.StartedUserSwitching = false;
                    TaskExtensions.DoNotAwait(_logService.AddServerAndLocalLog(LogLevel.Critical, "Switch User Error", "Unable to complete upload sync", verInfo.Url));
                    await _userDialogService.AlertAsync("We weren't able to upload pending data before switching, please contact support if this error continues.");
                    return SwitchAppUserResult.Failed;
                }
            }

            progressAction?.Invoke(new SwitchAppProgress { CurrentProgress = 40 });

            // The current user's licence is released so the new user can take this device.
            if (!_settingsService.DeviceLocked)
                await UnregisterThisDevice(currentUser.Name);

            // If registration fails, RegisterDevice re-registers the current user with the
            // still-unchanged stored credentials, so the device returns to that user.
            var registrationResult = await RegisterDevice(userName, passwordHash, currentUser, refreshToken, accessToken, tokenScheme);
            if (registrationResult != SwitchAppUserResult.Success)
                return registrationResult;

            progressAction?.Invoke(new SwitchAppProgress { CurrentProgress = 60 });

            // From here on the switch is committed. The new user name and credentials replace the
            // old ones in secure storage.
            SecureStorage.Instance.SetValue("Username", userName);
            // A value that is null for the new user deletes the key, so no password or token of
            // the previous user is left behind. For example, a token sign-in with no password
            // removes the stored password.
            SetOrDeleteSecureValue("Password", passwordHash);
            SetOrDeleteSecureValue("RefreshToken", refreshToken);
            SetOrDeleteSecureValue("AccessToken", accessToken);
            SetOrDeleteSecureValue("TokenScheme", tokenScheme);

            // App, settings and crash reporting all get the new identity, so later lookups through
            // either App or the settings agree.
            App.UserID = newUser._id;
            App.UserName = newUser.Name;
            App.CompanyID = newUser.CompanyID;
            _settingsService.UserId = newUser._id;
            _settingsService.UserName = newUser.Name;
            _settingsService.CompanyId = newUser.CompanyID;
            _crashReportingService.UserId = newUser._id;
            AddSystemUserIdToSwitchUserList(newUser._id);
            // Cleared after the identity changes so no cached data of the previous user remains.
            _cacheService.ClearCache();
            // Notifications are kept only for the current user, as on a change of role, and all of
            // the new user's are downloaded again, those this device last wrote among them.
            await Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<Models.Notification>>().DeleteWhereAsync(n => n.SystemUserID != newUser._id);
            await _downloadSyncService.DownloadSingleTableAsync(nameof(Models.Notification), true, includeRowsModifiedByThisDevice: true);

            progressAction?.Invoke(new SwitchAppProgress { CurrentProgress = 80 });

            // Both flags are cleared only after every step above has succeeded.
            _settingsService.DeviceLocked = false;
            _settingsService.StartedUserSwitching = false;
            // Starts a sync for the new user.
            _downloadSyncService.Sync(false);

            progressAction?.Invoke(new SwitchAppProgress { CurrentProgress = 100 });
            return SwitchAppUserResult.Success;
        }

        /// <summary>
        /// A null value deletes the key instead of storing null, so a missing credential never
        /// leaves an older one in place.
        /// </summary>
        private static void SetOrDeleteSecureValue(string key, string value)
        {
            if (value == null)
                SecureStorage.Instance.DeleteKey(key);
            else
                SecureStorage.Instance.SetValue(key, value);
        }

        /// <summary>
        /// Registers the device and returns the outcome of the registration.
        /// </summary>
        public async Task<SwitchAppUserResult> RegisterDevice(string userName, string passwordHash, Models.SystemUser currentUser, string refreshToken = null, string accessToken = null, string tokenScheme = null)
        {
            // The device details are sent with the login so the server can count this device
            // against the user's licences.
            var registrationResult = await _databaseBuildWsService.RegisterDeviceAsync(userName, passwordHash, refreshToken, accessToken, tokenScheme, Constants.DeviceInfo.DeviceId, Constants.DeviceInfo.Model, Constants.DeviceInfo.Platform, Constants.DeviceInfo.OsVersion);
            switch (registrationResult)
            {
                // Each of the three failure cases below does the same thing. It logs without
                // waiting, alerts the user, re-registers currentUser with the credentials in
                // SecureStorage, clears StartedUserSwitching, and returns UnexpectedFailure if
                // that re-registration worked or FailedToReRegisterUser if it did not. currentUser
                // must therefore be non-null whenever registration can fail.
                case RegistrationResponse.TooManyDevicesForUser:
                    TaskExtensions.DoNotAwait(
                        _logService.AddServerAndLocalLog(LogLevel.Critical, $"Switch User Error",
                            $"User has used all of their licences",
                            _databaseBuildWsService.HostUrl
                        ));
                    await _userDialogService.AlertAsync("All of the licenses for this user are in use. Please logout from the other devices.");
                    //reregister the current user
                    var recache = await _databaseBuildWsService.RegisterDeviceAsync(currentUser.Name,SecureStorage.Instance.GetValue("Password"), SecureStorage.Instance.GetValue("RefreshToken"), SecureStorage.Instance.GetValue("AccessToken"),
                    SecureStorage.Instance.GetValue("TokenScheme"), Constants.DeviceInfo.DeviceId, Constants.DeviceInfo.Model, Constants.DeviceInfo.Platform, Constants.DeviceInfo.OsVersion);
                    _settingsService.StartedUserSwitching = false;
                    // UnexpectedFailure here means the new user was refused but the previous user
                    // is registered again.
                    return recache == RegistrationResponse.Success ? SwitchAppUserResult.UnexpectedFailure : SwitchAppUserResult.FailedToReRegisterUser;

                case RegistrationResponse.AuthenticaionFailure:
                    TaskExtensions.DoNotAwait(
                        _logService.AddServerAndLocalLog(LogLevel.Critical, $"Switch User Error",
                            $"Invalid credentials, though strange they got this far",
                            _databaseBuildWsService.HostUrl
                        ));
                    await _userDialogService.AlertAsync("That username/password combination doesn't match any in our system, please check your details and try again.");
                    //re register the current user
                    var recache2 = await _databaseBuildWsService.RegisterDeviceAsync(currentUser.Name, SecureStorage.Instance.GetValue("Password"), SecureStorage.Instance.GetValue("RefreshToken"), SecureStorage.Instance.GetValue("AccessToken"),
                        SecureStorage.Instance.GetValue("TokenScheme"), Constants.DeviceInfo.DeviceId, Constants.DeviceInfo.Model, Constants.DeviceInfo.Platform, Constants.DeviceInfo.OsVersion);
                    _settingsService.StartedUserSwitching = false;
                    return recache2 == RegistrationResponse.Success ? SwitchAppUserResult.UnexpectedFailure : SwitchAppUserResult.FailedToReRegisterUser;
                    
                //This should never happen as the user will be a client, but other api's may return this result
                case RegistrationResponse.SuccessWithChangePassword:
                    TaskExtensions.DoNotAwait(
                        _logService.AddServerAndLocalLog(LogLevel.Critical, $"Switch User Error",
                            $"User needs to change their password, currently unhandled during login",
                            _databaseBuildWsService.HostUrl
                        ));

                    await _userDialogService.AlertAsync(
                        $"Please login to the website to confirm your details and change your password first. ");
                    //re register the current user
                    var recache3 = await _databaseBuildWsService.RegisterDeviceAsync(currentUser.Name, SecureStorage.Instance.GetValue("Password"), SecureStorage.Instance.GetValue("RefreshToken"), SecureStorage.Instance.GetValue("AccessToken"),
                        SecureStorage.Instance.GetValue("TokenScheme"), Constants.DeviceInfo.DeviceId, Constants.DeviceInfo.Model, Constants.DeviceInfo.Platform, Constants.DeviceInfo.OsVersion);
                    _settingsService.StartedUserSwitching = false;
                    return recache3 == RegistrationResponse.Success ? SwitchAppUserResult.UnexpectedFailure : SwitchAppUserResult.FailedToReRegisterUser;
                // Success and any response not listed above both count as a successful
                // registration.
                case RegistrationResponse.Success:
                default:
                    return SwitchAppUserResult.Success;
            }
        }

        /// <summary>
        /// RecentUserIDs is a comma-separated list of user ids. The id is appended at the end
        /// unless it is already present. For example, "3,7" with 5 becomes "3,7,5", while "3,7"
        /// with 7 stays "3,7".
        /// </summary>
        public void AddSystemUserIdToSwitchUserList(int systemUserId)
        {
            // With null settings, splitting the empty string gives one empty piece, which fails to
            // parse, so the list starts empty.
            var savedIDs = _settingsService.RecentUserIDs ?? string.Empty;
            var userIDs = new List<int>();

            foreach (var idString in savedIDs.Split(','))
            {
                int id;
                // Pieces that do not parse as integers are dropped, so the rewritten string holds
                // only valid ids.
                if (int.TryParse(idString, out id))
                    userIDs.Add(id);
            }

            if (!userIDs.Contains(systemUserId))
                userIDs.Add(systemUserId);

            // The list is written back whole even when nothing was added.
            _settingsService.RecentUserIDs = string.Join(",", userIDs);
        }
    }
}
