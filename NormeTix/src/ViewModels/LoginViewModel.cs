/*
 * Drives the sign-in screen in two modes. A full sign-in asks the build service to log in, then
 * follows that build only through its events. On a successful completion it looks the user up in
 * the new database, saves the session to settings and secure storage, loads company data and opens
 * home. Switch-user mode, also used as the lock screen, hands the credentials to the user login
 * service and acts on its result. IsBusy blocks a second attempt from the moment one starts until
 * it succeeds or fails.
 */
using Acr.UserDialogs;
using NormeTix.Data.Repository;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;
using NormeTix.Settings;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// The sign-in screen. A first sign-in builds this device's database from the server and then
    /// opens home. In switch-user mode, which is also the lock screen, the user changes within the
    /// database the device already holds.
    /// </summary>
    public class LoginViewModel : MvxViewModel<LoginArguments, LoginResult>
    {
        /// <summary>
        /// Source name for every log entry written here.
        /// </summary>
        private const string LogName = "Login";
        /// <summary>
        /// Token scheme passed for username and password sign-ins, as against the Microsoft scheme
        /// constant.
        /// </summary>
        private const string PasswordTokenScheme = "NormeTix";

        private readonly IAppInfoService _appInfoService;
        private readonly IDatabaseBuildService _dbBuildService;
        private readonly IDeviceRegionService _deviceRegionService;
        private readonly ILogService _logService;
        private readonly IMvxNavigationService _navigationService;
        private readonly IOAuthService _oauthService;
        private readonly ISettingsService _settingsService;
        private readonly IReadableRepositoryAsync<SystemUser> _systemUserRepository;
        private readonly IUserDialogs _userDialogService;
        private readonly IUserLoginService _userLoginService;

        /// <summary>
        /// Home screen under this one, if any; it stays null when the lock screen was opened at
        /// start-up, and SwitchUser then opens home itself.
        /// </summary>
        private HomeViewModel _homeViewModel;
        private string _loginUsername;
        private string _loginTokenScheme;
        /// <summary>
        /// Kept from Login so that CompleteLogin, run later from the completion event, can store
        /// the password hash and tokens the server returned.
        /// </summary>
        private IDatabaseBuildLoginResult _loginResult;
        /// <summary>
        /// Set once home has been requested. It makes NavigateToHome run only once and lets
        /// ViewStoppedCommand drop the build event handlers.
        /// </summary>
        private bool _navigatedToHome;

        public LoginViewModel(IAppInfoService appInfoService, IDatabaseBuildService dbBuildService, IDeviceRegionService deviceRegionService,
            ILogService logService, IMvxNavigationService navigationService, IOAuthService oauthService, ISettingsService settingsService,
            IReadableRepositoryAsync<SystemUser> systemUserRepository, IUserDialogs userDialogService, IUserLoginService userLoginService)
        {
            _appInfoService = appInfoService;
            _dbBuildService = dbBuildService;
            _deviceRegionService = deviceRegionService;
            _logService = logService;
            _navigationService = navigationService;
            _oauthService = oauthService;
            _settingsService = settingsService;
            _systemUserRepository = systemUserRepository;
            _userDialogService = userDialogService;
            _userLoginService = userLoginService;

            // The build reports back only through these events; this view model has its own
            // build service, so it hears only its own sign-in.
            _dbBuildService.DatabaseBuildStatusUpdate += DatabaseBuild_StatusUpdate;
            _dbBuildService.DatabaseBuildProgressUpdate += DatabaseBuild_ProgressUpdate;
            _dbBuildService.DatabaseBuildDatabaseExtracted += DatabaseBuild_DatabaseExtracted;
            _dbBuildService.DatabaseBuildComplete += DatabaseBuild_Complete;
        }

        public override void Prepare(LoginArguments parameter)
        {
            // A null parameter leaves both modes off and no home or user list, which gives a plain
            // full sign-in.
            SwitchUserMode = parameter?.SwitchUserMode ?? false;
            Locked = parameter?.Locked ?? false;
            _homeViewModel = parameter?.HomeViewModel;
            AllPreviousUsers = parameter?.PreviousUsers;

            // A device locked when the app started has no session loaded yet; the locked user is
            // the current one, as AppStart would have restored it.
            if (Locked && App.UserID == 0)
            {
                App.UserID = _settingsService.UserId;
                App.UserName = _settingsService.UserName;
                App.CompanyID = _settingsService.CompanyId;
            }
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Switching offers the users who have worked on this device before.
            if (SwitchUserMode && AllPreviousUsers == null)
            {
                // RecentUserIDs is a comma-separated list; an empty or non-numeric entry becomes
                // 0, so "12,,x" gives [12, 0, 0].
                var recentUserIds = (_settingsService.RecentUserIDs ?? "").Split(',').Select(id => int.TryParse(id, out var parsed) ? parsed : 0).ToList();
                AllPreviousUsers = await _systemUserRepository.WhereAsync(user => recentUserIds.Contains(user._id));
            }
        }

        #region Properties

        public bool SwitchUserMode { get; private set; }
        public bool Locked { get; private set; }
        public List<SystemUser> AllPreviousUsers { get; private set; }

        /// <summary>
        /// Set by the view while it is in the background, so a build that completes then waits
        /// for the view to return before opening home.
        /// </summary>
        public bool Suspended { get; set; }

        private bool _buildCompleted;
        public bool BuildCompleted
        {
            get { return _buildCompleted; }
            set { SetProperty(ref _buildCompleted, value); }
        }

        private string _username;
        public string Username
        {
            get { return _username; }
            set { SetProperty(ref _username, value); }
        }

        private string _password;
        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        private string _status;
        public string Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }

        private string _progress;
        public string Progress
        {
            get { return _progress; }
            set { SetProperty(ref _progress, value); }
        }

        public string Version => "Version " + _appInfoService.Version;

        public string Copyright => $"Copyright @ NormeTix Pty Ltd. 2013 - {DateTime.Now.Year}";

        /// <summary>
        /// Set by the view; lets a full login wait until this screen has left the top.
        /// </summary>
        public Func<Task<bool>> WaitUntilNotTopmost { get; set; }

        #endregion

        #region Commands

        public IMvxAsyncCommand LoginCommand => new MvxAsyncCommand(LoginCommandAction);

        private async Task LoginCommandAction()
        {
            if (IsBusy)
                return;

            // A whitespace-only username is refused but a password is refused only when empty,
            // because only the username is trimmed.
            if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrEmpty(Password))
            {
                await _userDialogService.AlertAsync("Please enter your username and password.");
                return;
            }

            // Switching passes the password as typed, while a full sign-in sends only its hash.
            if (SwitchUserMode)
                await SwitchUser(Username.Trim(), Password, null, null, PasswordTokenScheme);
            else
                await Login(Username.Trim(), HashUtility.ConvertStringToMD5(Password), null, null, PasswordTokenScheme);
        }

        public IMvxCommand LoginWithMicrosoftCommand => new MvxCommand(() =>
        {
            // Ignored while an attempt is running; the service reports back through the two
            // callbacks below.
            if (!IsBusy)
                _oauthService.Authenticate(MicrosoftSignedIn, MicrosoftSignInFailed, true);
        });

        private async Task MicrosoftSignedIn(Xamarin.Auth.Account account)
        {
            var refreshToken = account.Properties["refresh_token"];
            var accessToken = account.Properties["access_token"];

            if (SwitchUserMode)
                await SwitchUser(account.Username, null, refreshToken, accessToken, Constants.TokenSchemeMicrosoft);
            else
                await Login(account.Username, null, refreshToken, accessToken, Constants.TokenSchemeMicrosoft);
        }

        private async Task MicrosoftSignInFailed()
        {
            await _userDialogService.AlertAsync("We were unable to sign you in with your Microsoft account, please try again.", "Unable to sign in");
        }

        public IMvxAsyncCommand CloseCommand => new MvxAsyncCommand(async () =>
        {
            // The lock screen stays until someone signs in.
            if (!Locked)
                await _navigationService.Close(this, new LoginResult { Changed = false });
        });

        public IMvxAsyncCommand NavigateToHomeCommand => new MvxAsyncCommand(NavigateToHome);

        /// <summary>
        /// The region decides which server the sign-in asks.
        /// </summary>
        public IMvxAsyncCommand CopyrightTapCommand => new MvxAsyncCommand(async () =>
        {
            // Lists the region enum's names; any choice that does not parse as one of them, such
            // as the cancel button, leaves the region unchanged.
            var choice = await _userDialogService.ActionSheetAsync($"Region (now {_deviceRegionService.GetCurrentRegion()})", "Cancel", null, null, Enum.GetNames(typeof(StringsRegion)));
            if (Enum.TryParse(choice, out StringsRegion region))
                _deviceRegionService.SetCurrentRegion(region);
        });

        /// <summary>
        /// Once home is open this screen no longer follows the build.
        /// </summary>
        public IMvxCommand ViewStoppedCommand => new MvxCommand(() =>
        {
            // Handlers stay attached until home has been requested, so a view stopped mid-build,
            // for example by going to the background, still hears the completion event.
            if (_navigatedToHome)
            {
                _dbBuildService.DatabaseBuildStatusUpdate -= DatabaseBuild_StatusUpdate;
                _dbBuildService.DatabaseBuildProgressUpdate -= DatabaseBuild_ProgressUpdate;
                _dbBuildService.DatabaseBuildDatabaseExtracted -= DatabaseBuild_DatabaseExtracted;
                _dbBuildService.DatabaseBuildComplete -= DatabaseBuild_Complete;
            }
        });

        #endregion

        #region Sign-in

        /// <summary>
        /// Starts the build of this device's database. A refusal or an unreachable server arrives
        /// as a failed DatabaseBuildComplete carrying the message to show.
        /// </summary>
        private async Task Login(string username, string passwordHash, string refreshToken, string accessToken, string tokenScheme)
        {
            // BuildCompleted is cleared so a second sign-in does not show the previous one as
            // finished. IsBusy stays true past this method and is cleared by the completion event.
            IsBusy = true;
            BuildCompleted = false;
            Status = "Signing in";
            Progress = null;
            // Kept for CompleteLogin, which looks the user up by this name and stores this scheme.
            _loginUsername = username;
            _loginTokenScheme = tokenScheme;

            try
            {
                _loginResult = await _dbBuildService.Login(username, passwordHash, refreshToken, accessToken, tokenScheme);
            }
            catch (Exception ex)
            {
                // The build never started, so no completion event will come to clear IsBusy.
                IsBusy = false;
                await _logService.AddLog(LogLevel.Critical, LogName, "Login failed", ex);
                await _userDialogService.AlertAsync("We were unable to contact NormeTix at this time, please check your Internet connection and try again.", "No NormeTix connection");
                return;
            }

            // A null result is taken to mean no build is under way, so nothing else would clear
            // IsBusy.
            if (_loginResult == null)
                IsBusy = false;
        }

        private async Task SwitchUser(string username, string password, string refreshToken, string accessToken, string tokenScheme)
        {
            IsBusy = true;
            Status = "Switching user";
            SwitchAppUserResult result;
            try
            {
                // The progress callback turns counts into a percentage: 3 of 4 shows "75%".
                result = await _userLoginService.SwitchAppUser(username, password, refreshToken, accessToken, null, tokenScheme,
                    progress => Progress = $"{progress.CurrentProgress * 100 / progress.MaxProgress}%");
            }
            catch (Exception ex)
            {
                await _logService.AddLog(LogLevel.Critical, LogName, "Switch user failed", ex);
                await _userDialogService.AlertAsync("We were unable to switch user at this time, please try again.", "Unable to switch user");
                // Failed matches no case below, so after the alert the screen simply stays open.
                result = SwitchAppUserResult.Failed;
            }
            finally
            {
                // Runs before the result is handled, so the confirmation and navigation below
                // happen with the screen no longer busy.
                IsBusy = false;
            }

            switch (result)
            {
                // An unlock re-enters the current user, so the result reports Changed as true only
                // for Success.
                case SwitchAppUserResult.Success:
                case SwitchAppUserResult.UnlockScreen:
                    await LoadSession();
                    // A lock screen opened at start-up has no home under it.
                    if (_homeViewModel == null && Locked)
                        await NavigateToHome();
                    else
                        await _navigationService.Close(this, new LoginResult { Changed = result == SwitchAppUserResult.Success });
                    break;

                case SwitchAppUserResult.ForceFullLogin:
                    // The logout runs only if the user agrees, since it first clears this device's
                    // data.
                    if (await _userDialogService.ConfirmAsync("This user needs a full login, which removes all NormeTix data from this device first. Continue?", "Full login needed", "Continue", "Cancel"))
                        await _userLoginService.LogoutUser(WaitUntilNotTopmost, _homeViewModel, this, true);
                    break;
            }
        }

        private void DatabaseBuild_StatusUpdate(object dbBuild, DatabaseBuildStatusEventArgs e)
        {
            Status = e.CurrentStatus;
        }

        private void DatabaseBuild_ProgressUpdate(object dbBuild, DatabaseBuildProgressEventArgs e)
        {
            // Joins the parts that are present: 40 and "Downloading" give "40% Downloading", a
            // null percentage gives just the message, and a null message gives "40%".
            Progress = $"{(e.Percentage == null ? "" : e.Percentage + "%")}{(e.Percentage == null || e.Message == null ? "" : " ")}{e.Message}";
        }

        private void DatabaseBuild_DatabaseExtracted(object dbBuild, DatabaseBuildDatabaseExtractedEventArgs e)
        {
            // Map layers start downloading while the build finishes.
            var cloudService = Mvx.IoCProvider.Resolve<ICloudService>();
            cloudService.QueueCustomMapLayers(false, true);
            cloudService.DownloadQueuedAndLiveUrls(e.HostUrl).DoNotAwait();
        }

        private void DatabaseBuild_Complete(object dbBuild, DatabaseBuildCompleteEventArgs e)
        {
            // A failed build carries its own message; clearing IsBusy lets the user try again.
            if (!e.Success)
            {
                IsBusy = false;
                _userDialogService.Alert(e.ErrorMessage, "Something went wrong");
                return;
            }

            // The event handler cannot await, so CompleteLogin runs unobserved. The continuation
            // runs only if it throws and then logs and alerts. A user missing from the database is
            // reported inside CompleteLogin and does not reach this continuation.
            CompleteLogin().ContinueWith(async task =>
            {
                IsBusy = false;
                await _logService.AddLog(LogLevel.Critical, LogName, "Completing the login failed", task.Exception);
                await _userDialogService.AlertAsync("We were unable to open your downloaded database.  Please close and reopen the application.  If this problem continues, please contact support.", "Something went wrong");
            }, TaskContinuationOptions.OnlyOnFaulted).DoNotAwait();
        }

        /// <summary>
        /// Keeps the session where AppStart reads it back on the next start, then opens home.
        /// </summary>
        private async Task CompleteLogin()
        {
            // Both sides are lower-cased so the lookup ignores case: "JSmith" finds "jsmith".
            var username = _loginUsername.ToLower();
            var user = await _systemUserRepository.FindAsync(systemUser => systemUser.Name.ToLower() == username);
            if (user == null)
            {
                IsBusy = false;
                await _logService.AddLog(LogLevel.Critical, LogName, $"User {_loginUsername} is not in the built database");
                await _userDialogService.AlertAsync("Your user could not be found in the downloaded data, please contact support.", "Something went wrong");
                return;
            }

            // Each value is set in memory and in settings together, so the Prepare restore and
            // later starts read the same session.
            App.UserID = _settingsService.UserId = user._id;
            App.UserName = _settingsService.UserName = user.Name;
            App.CompanyID = _settingsService.CompanyId = user.CompanyID;

            var secureValues = new Dictionary<string, string>
            {
                { Constants.SecureUsername, user.Name },
                { Constants.SecurePassword, _loginResult?.PasswordHash },
                { Constants.SecureRefreshToken, _loginResult?.RefreshToken },
                { Constants.SecureAccessToken, _loginResult?.AccessToken },
                { Constants.SecureTokenScheme, _loginTokenScheme }
            };
            foreach (var secureValue in secureValues)
            {
                // A value this sign-in lacks is deleted rather than left behind from an earlier
                // one, so stored tokens always match the last sign-in.
                if (secureValue.Value == null)
                    SecureStorage.Instance.DeleteKey(secureValue.Key);
                else
                    SecureStorage.Instance.SetValue(secureValue.Key, secureValue.Value);
            }

            // LoadSession must follow the App assignments above, because it loads terminology for
            // App.CompanyID.
            await LoadSession();
            IsBusy = false;
            // Set only after the session is loaded, so a view returning from the background finds
            // everything ready when it opens home.
            BuildCompleted = true;

            // A view in the background opens home when it returns.
            if (!Suspended)
                await NavigateToHome();
        }

        private async Task LoadSession()
        {
            // Terminology is loaded and awaited, as are company settings, while the storage check
            // is started without waiting.
            await Mvx.IoCProvider.Resolve<ITerminologyService>().LoadTerminology(App.CompanyID);
            Mvx.IoCProvider.Resolve<IAutoPilotService>().ConfirmStorageExists().DoNotAwait();
            await DatabaseModificationViewModel.LoadCompanySettings();
        }

        private async Task NavigateToHome()
        {
            // Both a returning view and CompleteLogin may call this; only the first call
            // navigates.
            if (_navigatedToHome)
                return;
            _navigatedToHome = true;

            // This screen is closed before home opens, so home is not stacked over the sign-in
            // screen.
            await _navigationService.Close(this);
            await _navigationService.Navigate<HomeViewModel>();
        }

        #endregion
    }
}
