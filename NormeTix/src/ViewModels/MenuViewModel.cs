/*
 * Backs the settings menu screen: it builds the list of menu entries, shows who is signed in and
 * the last sync times, and runs the lock, switch-user and logout flows. Initialize picks which
 * entries appear from the stored token scheme, the platform and two company permissions, then
 * loads the user name, company name, sync labels and AutoPilot status. Lock and switch user both
 * go through OpenLoginScreen, which relies on the arguments stored by Prepare. A changed user
 * returns the home view to its dashboard tab before the menu closes. If a push notification alert
 * is showing, that step waits until a message reports the alert hidden.
 */
using Acr.UserDialogs;
using NormeTix.Data;
using NormeTix.Data.DataServices.Companies;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.DataServices.Sync;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;
using NormeTix.Settings;
using NormeTix.ViewLogic.Enumerations;
using AutoMapper;
using static NormeTix.DatabaseValue;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Plugin.WebBrowser;
using MvvmCross.ViewModels;
using Plugin.SecureStorage.Abstractions;
using Plugin.SecureStorage;
using SkiaSharp;
using ExifLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using static ExifLib.ExifReader;
using static System.Net.WebRequestMethods;
using Xamarin.Essentials;
using NormeTix.WebServices;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Takes the home view model through its arguments. Switching user or locking the device uses
    /// it to reset the home screen to its dashboard tab.
    /// </summary>
    public class MenuViewModel : MvxViewModel<MenuViewModelArguments, MenuViewModelResult>, IClosableViewModel
    {
        /// <summary>
        /// Set from outside and handed unchanged to the login service on logout. It stays null if
        /// nothing assigns it.
        /// </summary>
        public Func<Task<bool>> WaitUntilNotTopmost { get; set; }

        private readonly IAppInfoService _appInfoService;
        private readonly IAutoPilotService _autoPilotService;
        private readonly ICompanyService _companyService;
        private readonly ICrashReportingService _crashReportingService;
        private readonly IDatabaseBuildWsService _databaseBuildWSService;
        private readonly IDeviceRegionService _deviceRegionService;
        private readonly IFullSyncService _downloadSyncService;
        private readonly IFileService _fileService;
        private readonly IFlicService _flicService;
        private readonly IWritableRepositoryAsync<Inspection> _inspectionRepository;
        private readonly IMvxMessenger _messenger;
        private readonly IMvxNavigationService _navigationService;
        private readonly IWritableRepositoryAsync<Job> _jobRepository;
        private readonly IWritableRepositoryAsync<JobComment> _jobCommentRepository;
        private readonly IPermissionsService _permissionsService;
        private readonly IWritableRepositoryAsync<Photo> _photoRepository;
        private readonly ISettingsService _settingsService;
        private readonly IReadableRepositoryAsync<Timesheet> _timesheetRepository;
        private readonly IWritableRepositoryAsync<SystemUser> _userRepository;
        private readonly IUploadSyncService _uploadSyncService;
        private readonly IUserDialogs _userDialogService;
        private readonly IConnectivityService _connectivityService;
        private readonly IUserLoginService _userLoginService;
        private readonly IDbSettingService _dbSettingService;
        private readonly ILogService _logService;

        private readonly ScreenOnToken _screenOnToken;
        /// <summary>
        /// Set by Prepare and read by the lock, switch-user and logout flows. Those flows read its
        /// HomeViewModel without a null check, so Prepare must have run with a non-null argument
        /// first.
        /// </summary>
        private MenuViewModelArguments _parameter;

        public EventHandler LoggingOut;

        /// <summary>
        /// The messenger holds subscriptions weakly by default and drops one once its token is
        /// collected. Keeping the tokens in fields keeps both handlers subscribed for as long as
        /// this view model lives.
        /// </summary>
        private readonly MvxSubscriptionToken _pushNotificationMessage;
        private readonly MvxSubscriptionToken _autoPilotUploadedMessage;

        private string _userName;
        private string _companyName;
        private string _lastUpload;
        private string _lastDownload;
        private string _autoPilotStatus;
        private string _loadingTitle;
        private string _loadingMessage;
        private string _progress;
        private bool _showLoading;
        /// <summary>
        /// Starts as an empty list, so bindings see no entries, rather than null, until Initialize
        /// assigns the real list.
        /// </summary>
        private List<MenuModel> _menuItems = new List<MenuModel>();
        private bool _toolbarEnabled = true;
        /// <summary>
        /// Defaults to true until Initialize reads the stored setting, which falls back to false
        /// when the setting is absent.
        /// </summary>
        private bool _onlyUploadAutopilotOnWifi = true;

        public MenuViewModel(IAppInfoService appInfoService, IAutoPilotService autoPilotService, ICompanyService companyService, ICrashReportingService crashReportingService, IDatabaseBuildWsService databaseBuildWSService, IDeviceRegionService deviceRegionService, IWritableRepositoryAsync<Inspection> inspectionRepository, IMvxMessenger messenger, IMvxNavigationService navigationService, IWritableRepositoryAsync<Job> jobRepository, IWritableRepositoryAsync<JobComment> jobCommentRepository, IPermissionsService permissionsService, IWritableRepositoryAsync<Photo> photoRepository, ISettingsService settingsService, IReadableRepositoryAsync<Timesheet> timesheetRepository, IWritableRepositoryAsync<SystemUser> userRepository, IUploadSyncService uploadSyncService, IUserDialogs userDialogService, IConnectivityService connectivityService, IUserLoginService userLoginService, IDbSettingService dbSettingService, ILogService logService)
        {
            _appInfoService = appInfoService;
            _autoPilotService = autoPilotService;
            _navigationService = navigationService;
            _companyService = companyService;
            _crashReportingService = crashReportingService;
            _databaseBuildWSService = databaseBuildWSService;
            _deviceRegionService = deviceRegionService;

            // TryResolve leaves the service null when no implementation is registered. The one
            // later use goes through a null-conditional call for that reason.
            _flicService = Mvx.IoCProvider.TryResolve<IFlicService>(out _flicService) ? _flicService : null;

            _inspectionRepository = inspectionRepository;
            _messenger = messenger;
            _navigationService = navigationService;
            _jobRepository = jobRepository;
            _jobCommentRepository = jobCommentRepository;
            _permissionsService = permissionsService;
            _photoRepository = photoRepository;
            _settingsService = settingsService;
            _timesheetRepository = timesheetRepository;
            _userRepository = userRepository;
            _uploadSyncService = uploadSyncService;
            _userDialogService = userDialogService;
            _connectivityService = connectivityService;
            _userLoginService = userLoginService;
            _dbSettingService = dbSettingService;
            _logService = logService;

            // Records this view model's creation with the crash reporting service before the
            // message subscriptions are made.
            _crashReportingService.RecordAction("MenuViewModel");

            // Both handlers run on whatever thread publishes the message, and both update state
            // that the screen is bound to.
            _pushNotificationMessage = _messenger.Subscribe<PushNotificationMessage>(PushNotificationMessageReceived);
            _autoPilotUploadedMessage = _messenger.Subscribe<AutoPilotUploadedMessage>(AutoPilotUploadedMessageReceived);
        }

        /// <summary>
        /// Navigation calls this before Initialize, so the stored arguments are in place by the
        /// time any command can run.
        /// </summary>
        public override void Prepare(MenuViewModelArguments parameter)
        {
            base.Prepare();
            _parameter = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            // Entries appear in the order they are added here. User Preferences is always first,
            // Support and Online Help always last, and the optional entries sit between them.
            var menuItems = new List<MenuModel>
            {
                new MenuModel
                {
                    Title = "User Preferences",
                    Description = "Configure NormeTix to suit your needs",
                    Image = SettingItemIcon.JobDetailManagement,
                    Navigate = JobDetailManagementViewCommand
                }
            };

            // Change Password only applies to local accounts. It shows when no refresh token is
            // stored, or when the stored scheme is "NormeTix". Tokens from any other scheme hide
            // it.
            if (LocalModels.SecureStorage.Instance.GetValue("RefreshToken", null) == null || LocalModels.SecureStorage.Instance.GetValue("TokenScheme", null) == "NormeTix")
            {
                menuItems.Add(new MenuModel
                {
                    Title = "Change Password",
                    Description = "Change your NormeTix password",
                    Image = SettingItemIcon.ManageMyInformation,
                    Navigate = ManageMyInformationViewCommand
                });
            }

            menuItems.AddRange(new[]
            {
                new MenuModel
                {
                    Title = "Areas of Operation",
                    Description = "Filter out locations and assets from lists",
                    Image = SettingItemIcon.AreasOfOperation,
                    Navigate = SetAreaOperationViewCommand
                },
                new MenuModel
                {
                    Title = "Notifications",
                    Description = "Types of alerts you want to receive",
                    Image = SettingItemIcon.Notifications,
                    Navigate = SetNotificationViewCommand
                }
            });

            // The CoPilot and AutoPilot entries are offered only on iOS. On other platforms the
            // permission checks are skipped entirely.
            if (_appInfoService.Platform == Services.Platform.iOS)
            {
                // The permission is checked under two spellings of its name, and either one grants
                // access. The second query only runs when the first returns false.
                bool coPilotAllowed = await _permissionsService.IsUserAllowedByUsersCompany("Job", "Device - CoPilot");
                if (!coPilotAllowed)
                {
                    coPilotAllowed = await _permissionsService.IsUserAllowedByUsersCompany("Job", "Device - Co Pilot");
                }
                if (coPilotAllowed)
                {
                    menuItems.Add(new MenuModel
                    {
                        Title = "NormeTix CoPilot",
                        Description = "Setup and configure CoPilot and External Buttons",
                        Image = SettingItemIcon.Flic,
                        Navigate = CoPilotCommand
                    });

                    // The button service is initialised only when the CoPilot entry is shown. When
                    // no service is registered, the call is skipped.
                    _flicService?.Initialise(true);
                }

                bool canSeeAutoPilot = await _permissionsService.IsUserAllowedByUsersCompany("Inspection", "Device - AutoPilot");
                if (!canSeeAutoPilot)
                {
                    canSeeAutoPilot = await _permissionsService.IsUserAllowedByUsersCompany("Inspection", "Device - Auto Pilot");
                }
                if (canSeeAutoPilot)
                {
                    menuItems.Add(new MenuModel
                    {
                        Title = "NormeTix AutoPilot",
                        Description = "Setup and configure AutoPilot",
                        Image = SettingItemIcon.AutoPilot,
                        Navigate = AutoPilotCommand
                    });
                }
            }

            menuItems.Add(new MenuModel
            {
                Title = "Support",
                Description = "Contact NormeTix Support",
                Image = SettingItemIcon.Support,
                Navigate = SupportViewCommand
            });

            menuItems.Add(new MenuModel
            {
                Title = "Online Help",
                Description = "View Help Documentation",
                Image = SettingItemIcon.Help,
                Navigate = HelpViewCommand
            });

            // The finished list is assigned once, so the screen gets a single change notification
            // rather than one per entry.
            MenuItems = menuItems;

            SystemUser user = await _userRepository.FindAsync(App.UserID);
            // If no user record is found, both parts concatenate as empty strings, so UserName
            // becomes a single space rather than null.
            UserName = user?.Firstname + " " + user?.Lastname;

            Company company = await _companyService.Repository.FindAsync(App.CompanyID);
            CompanyName = company?.Name ?? "";

            // The stored Wi-Fi setting must be loaded before the status line is built, because the
            // status text depends on it.
            bool onlyUpload = await _dbSettingService.GetBooleanValue("Only Upload Autopilot on Wifi", false);
            OnlyUploadAutopilotOnWifi = onlyUpload;

            await UpdateSyncTimes();
            // Passing null is fine because the handler never reads its message. It just rebuilds
            // the AutoPilot status text from current service state.
            AutoPilotUploadedMessageReceived(null);

            // Started without awaiting, so Initialize finishes and the screen shows while pending
            // AutoPilot images are still being checked.
            TaskExtensions.DoNotAwait(_autoPilotService.CheckForPendingAutoPilotImages());
        }

        /// <summary>
        /// The labels show "..." while loading. Each stored sync value is truncated to a long,
        /// converted with AsUnixTime, shifted to local time and formatted with the company date and
        /// time formats. A value of 1.9 is formatted as 1. A missing value shows "Unknown".
        /// </summary>
        private async Task UpdateSyncTimes()
        {
            LastUpload = "Last upload: ...";
            LastDownload = "Last download: ...";

            double? lastDownload = null;
            double? lastUpload = null;

            try
            {
                // Resolved at call time from the container rather than injected through the
                // constructor.
                var syncService = Mvx.IoCProvider.Resolve<ISyncService>();

                lastDownload = await syncService.GetEarliestLastSync();

                LastDownload = "Last download: " +
                               (lastDownload.HasValue
                                    ? ((long)lastDownload.Value).AsUnixTime().ToLocalTime().ToString(CompanySettings.DateFormat + " " + CompanySettings.TimeFormat)
                                    : "Unknown");

                // The upload time is only read after the download label is set. If the download
                // lookup throws, lastUpload is still null and the catch block marks both labels
                // Unknown.
                lastUpload = await syncService.GetEarliestLastUploadSync();
                LastUpload = "Last upload: " +
                             (lastUpload.HasValue
                                  ? ((long)lastUpload.Value).AsUnixTime().ToLocalTime().ToString(CompanySettings.DateFormat + " " + CompanySettings.TimeFormat)
                                  : "Unknown");
            }
            catch (Exception error)
            {
                // The inner try stops a failure while writing the log from escaping the catch
                // block and leaving both labels stuck at "...".
                try
                {
                    await Mvx.IoCProvider.Resolve<ILogService>()?.AddLog(LogLevel.Critical, "Menu error", "Unable to set last sync times", error);
                }
                catch (Exception) { }

                // Only labels whose value was never read are reset to Unknown. A value that was
                // already read keeps whatever label was set for it.
                if (lastDownload == null)
                {
                    LastDownload = "Last download: Unknown";
                }

                if (lastUpload == null)
                {
                    LastUpload = "Last upload: Unknown";
                }
            }
        }

        /// <summary>
        /// Each read of this property builds a new command instance. The same holds for the other
        /// command properties in this class.
        /// </summary>
        public IMvxCommand CloseCommand => new MvxAsyncCommand(CloseCommandAction);

        public async Task CloseCommandAction()
        {
            await _navigationService.Close(this);
        }

        /// <summary>
        /// Opens password change in its plain mode. The user can leave without authenticating,
        /// unlike the forced change used after switching user.
        /// </summary>
        public IMvxAsyncCommand ManageMyInformationViewCommand => new MvxAsyncCommand(NavigateToSetManageMyInformationCommandAction);

        private async Task NavigateToSetManageMyInformationCommandAction()
        {
            ManageMyInformationViewModelArguments arg = new ManageMyInformationViewModelArguments
            {
                Mode = ManageMyInformationViewModelPasswordMode.ChangePassword,
                RemainUntilAuthenticated = false,
            };

            await _navigationService.Navigate<ManageMyInformationViewModel, ManageMyInformationViewModelArguments>(arg);
        }

        public IMvxCommand LockDeviceUserCommand => new MvxAsyncCommand(LockDeviceCommandAction);

        /// <summary>
        /// The device is unlocked only after two steps succeed in order: pending data uploads, then
        /// the device is unregistered with the stored credentials and device id. If either step
        /// fails, the failure is logged, an alert is shown and the method returns. The device keeps
        /// its current user and the login screen never opens.
        /// </summary>
        private async Task LockDeviceCommandAction()
        {
            if (await _userDialogService.ConfirmAsync("Are you sure you want to lock the device? This will perform an upload first."))
            {
                // Upload any local data first
                using (_userDialogService.LoadingWithCatch("Uploading Data..."))
                {
                    var uploadResult = await _uploadSyncService.UploadAsync();

                    // A null result counts as a failure just like an unsuccessful one.
                    if (uploadResult?.Success != true)
                    {
                        // The log write is not awaited, so the alert is not held up by sending the
                        // log to the server.
                        TaskExtensions.DoNotAwait(_logService.AddServerAndLocalLog(LogLevel.Critical, "Lock Device Error",
                                                                                   "Unable to complete upload sync", _databaseBuildWSService.HostUrl, true));

                        await _userDialogService.AlertAsync("We weren't able to upload pending data before switching, please contact support if this error continues.");

                        return;
                    }

                    // The user record is dereferenced without a check, so the current user must
                    // exist locally at this point.
                    var systemUser = await _userRepository.FindAsync(su => su._id == App.UserID);

                    // De-register this device
                    var result = await _databaseBuildWSService.UnregisterDevice(systemUser.Name, LocalModels.SecureStorage.Instance.GetValue("Password", null),
                        LocalModels.SecureStorage.Instance.GetValue("RefreshToken", null), LocalModels.SecureStorage.Instance.GetValue("AccessToken", null),
                        LocalModels.SecureStorage.Instance.GetValue("TokenScheme", null), Constants.DeviceInfo.DeviceId);

                    if (!result)
                    {
                        TaskExtensions.DoNotAwait(_logService.AddServerAndLocalLog(LogLevel.Critical, "Lock Device Error", "Unable to deregister device", _databaseBuildWSService.HostUrl, true));

                        await _userDialogService.AlertAsync("We weren't able to upload pending data before switching, please contact support if this error continues.");

                        return;
                    }
                }

                // This runs outside the using block, so the loading dialog is dismissed before the
                // login screen opens.
                await OpenLoginScreen(true);
            }
        }

        public IMvxCommand SwitchUserCommand => new MvxAsyncCommand(SwitchUserCommandAction);

        private async Task SwitchUserCommandAction()
        {
            await OpenLoginScreen(false);
        }

        /// <summary>
        /// Marks the device locked or unlocked and records the current user in the switch-user list
        /// before showing login. When locking, the menu closes first. When switching, it stays open
        /// underneath. Only a login result with Changed set leads to the name refresh and the
        /// return to the dashboard. A cancelled or unchanged login leaves everything as it was.
        /// </summary>
        private async Task OpenLoginScreen(bool locked)
        {
            _settingsService.DeviceLocked = locked;

            _userLoginService.AddSystemUserIdToSwitchUserList(App.UserID);

            if (locked)
            {
                await _navigationService.Close(this);
            }

            var arg = new LoginArguments
            {
                SwitchUserMode = true,
                Locked = locked,
                HomeViewModel = _parameter.HomeViewModel
            };

            // The call waits here until the login screen closes and returns its result, which may
            // be null.
            var newUserActive = await _navigationService.Navigate<LoginViewModel, LoginArguments, LoginResult>(arg);

            // If they changed, and they didn't cancel out of login
            if (newUserActive?.Changed ?? false)
            {
                var systemUser = await _userRepository.FindAsync(App.UserID);
                UserName = systemUser?.Firstname + " " + systemUser?.Lastname;

                // Change back to the dashboard, and close the menu
                await SetHomeViewModelToDashboardAndClose(_parameter.HomeViewModel);
            }
        }

        /// <summary>
        /// These two fields are shared with the push notification handler. The flag says whether an
        /// alert is on screen, and the action holds the one deferred dashboard reset to run once
        /// the alert is gone.
        /// </summary>
        private bool _notificationAlertShowing = false;
        private Action _pendingNotificationAlertClose = null;

        /// <summary>
        /// Does nothing when there is no home view model, and the menu then stays open. While an
        /// alert is showing, the call is stored instead of run. Only one call is kept, so a later
        /// deferral replaces an earlier one.
        /// </summary>
        private async Task SetHomeViewModelToDashboardAndClose(HomeViewModel homeViewModel)
        {
            if (homeViewModel != null)
            {
                // We'll close these one by one when this alert closes
                if (_notificationAlertShowing)
                {
                    // The deferred action calls this method again, so the alert flag and the home
                    // view model are checked afresh when it finally runs.
                    _pendingNotificationAlertClose = async () => { await SetHomeViewModelToDashboardAndClose(homeViewModel); };
                    return;
                }

                //hack fix to solve error when switching tabs in homeviewmodel in android where your stuck in login
                if (CurrentDeviceInfo.Platform == DevicePlatform.Android)
                    await Task.Delay(200);

                // Set the tabbed page back to the first view model
                homeViewModel.ChangeToTabByViewModelType<DashboardViewModel>(true);

                // Close Menu
                await _navigationService.Close(this);

                // Runs only after the menu has closed, so any forced password screen opens over
                // the home view rather than the menu.
                await CheckForChangePasswordForCurrentUser();
            }
        }

        /// <summary>
        /// Applies only to the same token scheme that shows the Change Password entry. It refreshes
        /// the current user's record, then checks its ChangePassword flag. If the flag is set, the
        /// user must complete a password change before the flag is cleared and saved locally.
        /// </summary>
        private async Task CheckForChangePasswordForCurrentUser()
        {
            if (LocalModels.SecureStorage.Instance.GetValue("TokenScheme", null) == "NormeTix")
            {
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();

                // A running full sync (a switched user's download) brings SystemUser first; the
                // single-table download would cancel it.
                if (!fullSyncService.IsSyncing())
                    await fullSyncService.DownloadSingleTableAsync("SystemUser", true, new List<FieldValue>
                    {
                        new FieldValue()
                        {
                            // Limits the single-table download to the row whose ID matches the
                            // current user.
                            Field = "ID",
                            IntValue = App.UserID
                        }
                    });

                SystemUser currentUser = await _userRepository.FindAsync(App.UserID);

                if (currentUser?.ChangePassword ?? false)
                {
                    var result = await _navigationService.Navigate<ManageMyInformationViewModel, ManageMyInformationViewModelArguments, ManageMyInformationViewModelResult>(
                                                                             new ManageMyInformationViewModelArguments
                                                                             {
                                                                                 Mode = ManageMyInformationViewModelPasswordMode.ChangePasswordOnLogin,
                                                                                 RemainUntilAuthenticated = true,
                                                                                 SkipLocalCurrentPasswordCheck = true
                                                                             });

                    // A failed or cancelled change leaves the flag set locally, so the next check
                    // prompts again.
                    if (result?.Success == true)
                    {
                        currentUser.ChangePassword = false;
                        await _userRepository.InsertOrUpdateAsync(currentUser);
                    }
                }
            }
        }

        /// <summary>
        /// Only a change from showing to hidden runs the pending action. A repeated "hidden"
        /// message does nothing. The pending action is cleared before it runs, so it runs only
        /// once.
        /// </summary>
        private void PushNotificationMessageReceived(PushNotificationMessage message)
        {
            // Every "showing" message sets the flag, even when it is already set. No pending
            // action runs for these messages.
            if (message.AlertShowing)
            {
                _notificationAlertShowing = true;
            }
            else if (_notificationAlertShowing && !message.AlertShowing)
            {
                _notificationAlertShowing = false;

                // The field is cleared before the action runs. If the action defers itself again,
                // its new pending action is not wiped out afterwards.
                var pendingAction = _pendingNotificationAlertClose;
                _pendingNotificationAlertClose = null;
                pendingAction?.Invoke();
            }
        }

        /// <summary>
        /// The message argument is never read, so callers pass null to force a refresh. There are
        /// three outcomes: uploading with a count, waiting with a count, or empty text when nothing
        /// is pending. With 3 images waiting, no upload running, a non-Wi-Fi connection and the
        /// Wi-Fi-only setting on, the text reads "There are 3 pending AutoPilot images waiting for
        /// upload to commence, you must be on Wi-Fi to upload."
        /// </summary>
        private void AutoPilotUploadedMessageReceived(AutoPilotUploadedMessage message)
        {
            int count = _autoPilotService.GetPendingCount();

            // The connectivity service is resolved from the container on each call, rather than
            // read from the injected field.
            var connectivityService = Mvx.IoCProvider.Resolve<IConnectivityService>();
            var connectivityType = connectivityService.GetConnectivityType();
            bool isWifi = connectivityType == ConnectivityType.Wifi;

            if (_autoPilotService.AreTherePendingUploads())
            {
                if (_autoPilotService.Uploading)
                {
                    AutoPilotStatus = $"AutoPilot images are uploading, {count} remaining.";
                }
                else
                {
                    var mustBeOnWifiSoon = string.Empty;

                    // The Wi-Fi warning is added only when both conditions hold. On Wi-Fi, or with
                    // the setting off, the waiting message has no suffix.
                    if (!isWifi && OnlyUploadAutopilotOnWifi)
                    {
                        mustBeOnWifiSoon = ", you must be on Wi-Fi to upload";
                    }

                    AutoPilotStatus = $"There are {count} pending AutoPilot images waiting for upload to commence{mustBeOnWifiSoon}.";
                }
            }
            else
            {
                AutoPilotStatus = "";
            }
        }

        /// <summary>
        ///     This method returns the count of unsynchronised records that would be lost if the user logged out or
        ///     reset sync.
        /// </summary>
        /// <returns></returns>
        private async Task<string> GetUnsynchronisedRecordsMessage()
        {
            var message = new StringBuilder();

            var unsentAutoPilotPhotos = _autoPilotService.AreTherePendingUploads();

            int unsynchronisedJobs = await _jobRepository
                                              .CountAsync(job => job.LastSync == null || job.Modified > job.LastSync);

            int unsynchronisedComments = await _jobCommentRepository
                                                   .CountAsync(comment => comment.LastSync == null || comment.Modified > comment.LastSync);

            int unsynchronisedPhotos = await _photoRepository
                                               .CountAsync(photo => photo.LastSync == null || photo.Modified > photo.LastSync);

            int unsynchronisedInspections = await _inspectionRepository
                                                  .CountAsync(inspection => inspection.LastSync == null || inspection.Modified > inspection.LastSync);

            int unsynchronisedTimesheets = await _timesheetRepository
                                                 .CountAsync(timesheet => timesheet.LastSync == null || timesheet.Modified > timesheet.LastSync);

            if (unsentAutoPilotPhotos || unsynchronisedJobs > 0 || unsynchronisedComments > 0 ||
                unsynchronisedPhotos > 0 || unsynchronisedInspections > 0 || unsynchronisedTimesheets > 0)
            {
                // The line breaks are added only when at least one item will follow.
                message.Append("\n\n");

                var messageItems = new List<string>();
                if (unsentAutoPilotPhotos)
                {
                    messageItems.Add("AutoPilot data");
                }
                if (unsynchronisedJobs > 0)
                {
                    // The plural "s" is added for any count other than 1. A count of 1 gives "1
                    // job" and a count of 2 gives "2 jobs".
                    messageItems.Add($"{unsynchronisedJobs} job{(unsynchronisedJobs != 1 ? "s" : "")}");
                }
                if (unsynchronisedComments > 0)
                {
                    messageItems.Add($"{unsynchronisedComments} comment{(unsynchronisedComments != 1 ? "s" : "")}");
                }
                if (unsynchronisedPhotos > 0)
                {
                    messageItems.Add($"{unsynchronisedPhotos} photo{(unsynchronisedPhotos != 1 ? "s" : "")}");
                }
                if (unsynchronisedInspections > 0)
                {
                    messageItems.Add($"{unsynchronisedInspections} inspection{(unsynchronisedInspections != 1 ? "s" : "")}");
                }
                if (unsynchronisedTimesheets > 0)
                {
                    messageItems.Add($"{unsynchronisedTimesheets} timesheet{(unsynchronisedTimesheets != 1 ? "s" : "")}");
                }

                // Items before the last two are followed by ", ", the second-to-last by " and ",
                // and the last by nothing. Counts of 1 job, 2 photos and 3 timesheets give "1 job,
                // 2 photos and 3 timesheets". A single item appears alone.
                for (int i = 0; i < messageItems.Count; i++)
                {
                    message.Append(messageItems[i]);

                    if (i < messageItems.Count - 2)
                    {
                        message.Append(", ");
                    }
                    else if (i < messageItems.Count - 1)
                    {
                        message.Append(" and ");
                    }
                }
            }

            return message.ToString();
        }

        public IMvxCommand LogoutCommand => new MvxAsyncCommand(LogoutCommandAction);

        /// <summary>
        /// The prompt warns that logging out removes local data and lists any unsynchronised
        /// records. The user must confirm by typing the word yes. The login service then carries
        /// out the logout with the home view model and this menu.
        /// </summary>
        private async Task LogoutCommandAction()
        {
            var message = new StringBuilder();
            message.Append("Logging out removes all NormeTix data from this device. ");

            //Check for any unsynched stuff that would be lost.
            string unsync = await GetUnsynchronisedRecordsMessage();
            // The returned text is empty when nothing is pending, so the warning about lost data
            // only appears when something would actually be lost.
            if (!string.IsNullOrWhiteSpace(unsync))
            {
                message.Append("\n\n" + unsync + " will be lost!\n\n");
            }

            message.Append("Type YES and press Logout if you're sure you want to do this.");

            var answer = await _userDialogService.PromptAsync(message.ToString(), "Are you sure?");

            // The typed text is lower-cased but not trimmed, so "YES" and "Yes" are accepted while
            // " yes" is rejected.
            if (!answer.Ok || answer.Text.ToLower() != "yes")
            {
                return;
            }

            await _userLoginService.LogoutUser(WaitUntilNotTopmost, _parameter.HomeViewModel, this, true);
        }

        public IMvxAsyncCommand CoPilotCommand => new MvxAsyncCommand(CoPilotCommandAction);
        private async Task CoPilotCommandAction()
        {
            // Devices whose OS major version is below 11 get an alert and no navigation. The
            // AutoPilot command applies the same check.
            if (DeviceInfo.Version.Major < 11)
            {
                await _userDialogService.AlertAsync("NormeTix CoPilot requires iOS 10 or greater.  Please update your device and try again!");
                return;
            }

            await _navigationService.Navigate<CoPilotSettingsViewModel>();
        }

        public IMvxAsyncCommand AutoPilotCommand => new MvxAsyncCommand(AutoPilotCommandAction);
        private async Task AutoPilotCommandAction()
        {
            if (DeviceInfo.Version.Major < 11)
            {
                await _userDialogService.AlertAsync("NormeTix AutoPilot requires iOS 10 or greater.  Please update your device and try again!");
                return;
            }

            await _navigationService.Navigate<AutoPilotSettingsViewModel>();
        }

        public IMvxAsyncCommand RegionTappedCommand => new MvxAsyncCommand(RegionTapped);
        /// <summary>
        /// Maps the current region to a phrase for the alert. Any region other than the two listed
        /// reads as "an unknown" region.
        /// </summary>
        private async Task RegionTapped()
        {
            string currentRegion;
            switch (_deviceRegionService.GetCurrentRegion())
            {
                case StringsRegion.Australia:
                    currentRegion = "the Australian";
                    break;
                case StringsRegion.US:
                    currentRegion = "the US";
                    break;
                default:
                    currentRegion = "an unknown";
                    break;
            }
            var message = $"You are currently logged into {currentRegion} region";
            await _userDialogService.AlertAsync(message, "NormeTix");
        }

        private void OpenAppStore()
        {
            // Opens the store page through the web browser plugin, so it leaves the app rather
            // than using the in-app browser.
            Mvx.IoCProvider.Resolve<IMvxWebBrowserTask>().ShowWebPage(_appInfoService.AppStoreUrl);
        }

        public IMvxCommand OpenAppStoreCommand => new MvxCommand(OpenAppStore);

        /// <summary>
        /// SetProperty raises a change only when the value differs. For lists that means a
        /// different instance, so changing items inside the current list would not notify the
        /// screen.
        /// </summary>
        public List<MenuModel> MenuItems
        {
            get => _menuItems;
            set => SetProperty(ref _menuItems, value);
        }

        public string UserName
        {
            get => _userName;
            set => SetProperty(ref _userName, value);
        }

        public string CompanyName
        {
            get => _companyName;
            set => SetProperty(ref _companyName, value);
        }

        /// <summary>
        /// Computed on each read with no change notification, so it only refreshes when the screen
        /// reads it again.
        /// </summary>
        public string Version => "Version " + _appInfoService.Version;

        /// <summary>
        /// The end year is taken from the current date each time the property is read.
        /// </summary>
        public string Copyright => $"Copyright @ NormeTix Pty Ltd. 2013 - {DateTime.Now.Year}";

        public string LastUpload
        {
            get => _lastUpload;
            set => SetProperty(ref _lastUpload, value);
        }

        public string LastDownload
        {
            get => _lastDownload;
            set => SetProperty(ref _lastDownload, value);
        }

        public string AutoPilotStatus
        {
            get => _autoPilotStatus;
            set => SetProperty(ref _autoPilotStatus, value);
        }

        /// <summary>
        /// Unlike the SetProperty-backed properties, this setter raises a change on every
        /// assignment, even when the value is the same. LoadingMessage and ShowLoading behave the
        /// same way.
        /// </summary>
        public string LoadingTitle
        {
            get => _loadingTitle;
            set
            {
                _loadingTitle = value;
                RaisePropertyChanged(() => LoadingTitle);
            }
        }

        public string LoadingMessage
        {
            get => _loadingMessage;
            set
            {
                _loadingMessage = value;
                RaisePropertyChanged(() => LoadingMessage);
            }
        }

        public string Progress
        {
            get => _progress;
            set => SetProperty(ref _progress, value);
        }

        public bool ShowLoading
        {
            get => _showLoading;
            set
            {
                _showLoading = value;
                RaisePropertyChanged(() => ShowLoading);
            }
        }

        public bool ToolbarEnabled
        {
            get => _toolbarEnabled;
            set => SetProperty(ref _toolbarEnabled, value);
        }

        public bool OnlyUploadAutopilotOnWifi
        {
            get => _onlyUploadAutopilotOnWifi;
            set => SetProperty(ref _onlyUploadAutopilotOnWifi, value);
        }

        /// <summary>
        /// The flag file name is asked of the region service on every read.
        /// </summary>
        public string RegionImageFileName => _deviceRegionService.GetCurrentRegionFlagFileName();

        /// <summary>
        /// Navigate returns a task that this synchronous command does not await. The command
        /// returns before the settings screen opens.
        /// </summary>
        public MvxCommand SettingViewCommand => new MvxCommand(() => _navigationService.Navigate<SettingViewModel>());

        /// <summary>
        /// The preferences screen may change the Wi-Fi-only setting. After it closes, the setting
        /// is reloaded and the AutoPilot status rebuilt so the warning text matches.
        /// </summary>
        public IMvxAsyncCommand JobDetailManagementViewCommand => new MvxAsyncCommand(async () =>
        {
            await _navigationService.Navigate<UserPreferenceViewModel, UserPreferenceViewModelArguments, UserPreferenceViewModelResult>(new UserPreferenceViewModelArguments());

            OnlyUploadAutopilotOnWifi = await _dbSettingService.GetBooleanValue("Only Upload Autopilot on Wifi", false);
            AutoPilotUploadedMessageReceived(null);
        });

        public IMvxAsyncCommand SetAreaOperationViewCommand => new MvxAsyncCommand(async () =>
        {
            await _navigationService.Navigate<SetAreaOperationViewModel>();
        });

        public IMvxAsyncCommand SetNotificationViewCommand => new MvxAsyncCommand(async () =>
        {
            await _navigationService.Navigate<SetNotificationViewModel>();
        });

        public IMvxAsyncCommand SupportViewCommand => new MvxAsyncCommand(async () =>
        {
            await _navigationService.Navigate<SupportViewModel>();
        });

        public IMvxAsyncCommand HelpViewCommand => new MvxAsyncCommand(async () =>
        {
            // Connectivity is checked first, and offline users get an alert instead of an empty
            // browser page.
            if (await _connectivityService.IsInternetAvailable())
            {
                // The help page is requested with a POST. A single named value is passed to the
                // browser view model through its Properties dictionary.
                var arguments = new BrowserViewModelArguments
                {
                    URL = "https://support.helpdesk.example",
                    Method = HttpMethod.Post,
                    Title = "Online Help"
                };

                var properties = new Dictionary<string, string>();
                properties.Add("NormeTix_Secret_Key", "YOUR_HELP_SECRET_KEY");
                arguments.Properties = properties;

                await _navigationService.Navigate<BrowserViewModel, BrowserViewModelArguments>(arguments);
            }
            else
            {
                // The non-async Alert is used here, so the command finishes without waiting for
                // the alert to be dismissed.
                _userDialogService.Alert("You're currently offline, the help documentation is only available online.  You'll need to reconnect to the internet to view it.");
            }
        });

        /// <summary>
        /// Each entry carries the command it was given in Initialize. Tapping an entry runs that
        /// command with a null parameter, which the navigation commands do not use.
        /// </summary>
        public IMvxCommand ItemClickedCommand => new MvxAsyncCommand<MenuModel>(async menuItem =>
        {
            await menuItem.Navigate.ExecuteAsync(null);
        });
    }
}
