/*
 * Runs the main tabbed screen. It builds the tab list from the user's permissions, tracks which
 * tab is selected and keeps an unread-notification count. Initialize sets up crash reporting from
 * database settings and picks which App.Locator view models become tabs. It gives each of those a
 * back-reference to this instance, then fills Tabs in one replacement, counts unread notifications
 * with a permission-based filter and runs any follow-up for the stored token scheme. Every tab
 * switch goes through ChangeSelectedIndex, which raises TabChangedEvent and can reload the new tab
 * and clear the previous tab's map. Messenger count messages update the badge, and dashboard
 * navigation requests switch tabs only while the view is showing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.NotificationJobInspections;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Owns the tab collection and the selected index. Tab view models are handed this instance
    /// through their HomeViewModel property when they are added.
    /// </summary>
    public class HomeViewModel : MvxViewModel
    {
        private readonly IAppInfoService _appInfoService;
        private readonly ICrashReportingService _crashReportingService;
        private readonly ILogService _logService;
        private readonly IPushNotificationService _pushNotificationService;
        private readonly IPermissionsService _permissionsService;
        private INotificationJobInspectionService _notificationService;
        private readonly IAssetTypeService _assetTypeService;
        private readonly IMvxMessenger _messenger;
        private readonly IDbSettingService _dbSettingService;
        private readonly IFullSyncService _fullSyncService;
        private readonly IWritableRepositoryAsync<SystemUser> _systemUserRepository;
        private readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// Also used as the Title of the dashboard tab built in Initialize.
        /// </summary>
        public const String LogKey = "Home";

        /// <summary>
        /// Passed as the only key on the debug log calls in this class.
        /// </summary>
        List<String> LogKeyList = new List<String>() { LogKey };

        /// <summary>
        /// Filled only by Initialize, through ReplaceWith. Every change to it raises a ShowTabBar
        /// change through the handler set in the constructor.
        /// </summary>
        public readonly MvxObservableCollection<Tab> Tabs = new MvxObservableCollection<Tab>();
        /// <summary>
        /// Pairs a title and an icon name with the view model shown in that tab.
        /// </summary>
        public class Tab
        {
            public String Title { get; set; }
            public String Icon { get; set; }
            public IMvxViewModel ViewModel { get; set; }
        }

        public HomeViewModel(IAppInfoService appInfoService,
                             ICrashReportingService crashReportingService,
                             ILogService logService,
                             IPushNotificationService pushNotificationService,
                             INotificationJobInspectionService notificationService,
                             IPermissionsService permissionsService,
                             IAssetTypeService assetTypeService,
                             IMvxMessenger messenger,
                             IDbSettingService dbSettingService,
                             IFullSyncService fullSyncService,
                             IWritableRepositoryAsync<SystemUser> systemUserRepository,
                             IMvxNavigationService navigationService)
        {
            _appInfoService = appInfoService;
            _crashReportingService = crashReportingService;
            _logService = logService;
            _pushNotificationService = pushNotificationService;
            _notificationService = notificationService;
            _permissionsService = permissionsService;
            _assetTypeService = assetTypeService;
            _messenger = messenger;
            _dbSettingService = dbSettingService;
            _fullSyncService = fullSyncService;
            _systemUserRepository = systemUserRepository;
            _navigationService = navigationService;

            // ShowTabBar is computed from Tabs.Count, so it has no backing field to raise its own
            // change and needs this handler to refresh bindings.
            Tabs.CollectionChanged += (sender, e) =>
            {
                RaisePropertyChanged(() => ShowTabBar);
            };

            // The token is kept in a field because the MvvmCross messenger holds subscriptions
            // weakly by default, and a collected token would end the subscription.
            _notificationMessage = _messenger.Subscribe<NotificationMessage>(OnNotificationMessage);

            _crashReportingService.RecordAction(nameof(HomeViewModel));

            _logService.AddLog(LogLevel.Debug, nameof(HomeViewModel), "Constructor", LogKeyList);
        }

        /// <summary>
        /// Holds the notification subscription; see the constructor.
        /// </summary>
        private readonly MvxSubscriptionToken _notificationMessage;

        /// <summary>
        /// Raised by ChangeSelectedIndex after the index changes, carrying the newly selected view
        /// model and its index.
        /// </summary>
        public event EventHandler<HomeViewModelTabChangedEventArgs> TabChangedEvent;


        /// <summary>
        /// Reacts to the static CheckForNotifications flag by downloading only the "Notification"
        /// table. It then clears the flag, so later foregrounds skip the download until the flag is
        /// set again.
        /// </summary>
        public void AppForegrounded()
        {
            if (PushNotificationService.CheckForNotifications)
            {
                _fullSyncService.DownloadSingleTable("Notification", false, false);
                PushNotificationService.CheckForNotifications = false;
            }
        }

        /// <summary>
        /// The base initialization runs first. Everything after it sits in one try block, so a
        /// failure at any step leaves Tabs as it was at that point and ends with the user alert and
        /// a critical log.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();

            try
            {
                await _logService.AddLog(LogLevel.Debug, nameof(HomeViewModel), nameof(Initialize), LogKeyList);

                _crashReportingService.DeviceId = CurrentDeviceInfo.DeviceId;
                _crashReportingService.Environment = _appInfoService?.Version ?? "";
                _crashReportingService.UserId = App.UserID;
                // The current depth is both the default passed to the lookup and the fallback for
                // a null result, so a missing setting leaves the depth unchanged.
                _crashReportingService.NumberOfActionsToRecord = await _dbSettingService.GetIntValue("Crash Reporting Action Depth", _crashReportingService.NumberOfActionsToRecord) ?? _crashReportingService.NumberOfActionsToRecord;
                // A missing keyword setting passes an empty string rather than null.
                _crashReportingService.SetVerboseKeywords(await _dbSettingService.GetStringValue("Crash Reporting Verbose Keywords") ?? "");

                _crashReportingService.RecordAction($"{nameof(HomeViewModel)} - {nameof(Initialize)}", nameof(HomeViewModel));

                // The dashboard tab is always first and Alerts is always last, with
                // permission-dependent tabs between them. For example, a user with inspection
                // access and one allowed asset type but no job or capital-work access gets Home,
                // Inspections, Assets, Alerts: four tabs.
                List<Tab> temp = new List<Tab>
                {
                    new Tab
                    {
                        Title = LogKey,
                        Icon = "home",
                        ViewModel = App.Locator.DashboardViewModel
                    }
                };

                App.Locator.DashboardViewModel.HomeViewModel = this;

                // The Jobs tab appears if either jobs or capital works may be viewed, so the two
                // checks are combined below.
                Boolean jobsAllowed = await _permissionsService.IsUserAllowedByUsersCompany("Job", "Device - View", false);
                Boolean capitalWorksAllowed = await _permissionsService.IsUserAllowedByUsersCompany("Capital Work", "Device - View", false);
                Boolean inspectionsAllowed = await _permissionsService.IsUserAllowedByUsersCompany("Inspection", "Device - View", false);

                Boolean assetsAllowed = false;
                // Assets is allowed once any active asset type passes the company and user check.
                // The loop stops at the first match, and no active types means no Assets tab.
                List<AssetType> assetTypes = await _assetTypeService.WhereAsync(assetType => assetType.Status == (int)DatabaseValue.Status.Active);
                foreach (AssetType assetType in assetTypes)
                {
                    if (await _permissionsService.IsCompanyAndUserAllowed(assetType.CompanyID.GetValueOrDefault(), null, null,
                                                                     "Device - View", true, false, nameof(AssetType),
                                                                     assetType._id))
                    {
                        assetsAllowed = true;
                        break;
                    }
                }

                // Read once, defaulting to true, and copied into each tab view model added below
                // except the dashboard.
                Boolean syncWhenBrowsingLists = await _dbSettingService.GetBooleanValue("Sync When Browsing Lists", true);

                // Each added view model receives this instance and the shared list-sync setting at
                // the time its tab is added.
                if (jobsAllowed || capitalWorksAllowed)
                {
                    temp.Add(new Tab
                    {
                        Title = "Jobs",
                        Icon = "jobicon",
                        ViewModel = App.Locator.JobViewModel
                    });
                    App.Locator.JobViewModel.HomeViewModel = this;
                    App.Locator.JobViewModel.SyncWhenBrowsingLists = syncWhenBrowsingLists;
                }

                if (inspectionsAllowed)
                {
                    temp.Add(new Tab
                    {
                        Title = "Inspections",
                        Icon = "inspectionicon",
                        ViewModel = App.Locator.InspectionViewModel
                    });
                    App.Locator.InspectionViewModel.HomeViewModel = this;
                    App.Locator.InspectionViewModel.SyncWhenBrowsingLists = syncWhenBrowsingLists;
                }

                if (assetsAllowed)
                {
                    temp.Add(new Tab
                    {
                        Title = "Assets",
                        Icon = "asseticon",
                        ViewModel = App.Locator.AssetViewModel
                    });
                    App.Locator.AssetViewModel.HomeViewModel = this;
                    App.Locator.AssetViewModel.SyncWhenBrowsingLists = syncWhenBrowsingLists;
                }

                temp.Add(new Tab
                {
                    Title = "Alerts",
                    Icon = "alert",
                    ViewModel = App.Locator.AlertViewModel
                });
                App.Locator.AlertViewModel.HomeViewModel = this;
                App.Locator.AlertViewModel.SyncWhenBrowsingLists = syncWhenBrowsingLists;

                // Replacing the whole list at once means observers see the final tab set rather
                // than each addition.
                Tabs.ReplaceWith(temp);

                // Counted after the tabs are set. Later changes arrive through
                // OnNotificationMessage.
                UnreadNotifications = await _notificationService.GetCount(await GetUnreadNotificationFilter());

                _pushNotificationService.SetupForNotifications();

                // The stored token scheme picks a follow-up. A null or unlisted value does
                // nothing.
                switch (SecureStorage.Instance.GetValue("TokenScheme", null))
                {

                    // Prompt for Apple authentication token confirmation if needed.
                    // Confirmation is required if a user registered an account using Sign in with Apple and attempted to
                    //  login with NormeTix credentials.
                    case "Apple":
                        // Asks the bound view to show the confirmation prompt; no payload is
                        // passed.
                        _confirmAuthenticationInteraction.Raise(null);
                        break;

                    // Prompt for password expiration change if user logged in with NormeTix credentials and the password
                    // is expired.
                    case "NormeTix":
                        // A missing user or a false ChangePassword flag skips the password prompt.
                        SystemUser user = await _systemUserRepository.FindAsync(App.UserID);
                        if (user?.ChangePassword ?? false)
                        {
                            // Initialize waits here until the password screen returns a result.
                            // RemainUntilAuthenticated and SkipLocalCurrentPasswordCheck are
                            // passed as set here.
                            ManageMyInformationViewModelResult result =
                                await _navigationService.Navigate<ManageMyInformationViewModel, ManageMyInformationViewModelArguments, ManageMyInformationViewModelResult>
                                (new ManageMyInformationViewModelArguments
                                {
                                    Mode = ManageMyInformationViewModelPasswordMode.ChangePasswordOnLogin,
                                    RemainUntilAuthenticated = true,
                                    SkipLocalCurrentPasswordCheck = true
                                });

                            // The flag is cleared and saved only on a reported success. A null or
                            // failed result keeps it set, so the prompt comes back on the next
                            // Initialize.
                            if (result?.Success ?? false)
                            {
                                user.ChangePassword = false;
                                await _systemUserRepository.InsertOrUpdateAsync(user);
                            }
                        }
                        break;
                }

                // Logs how many tabs ended up visible.
                await _logService.AddLog(LogLevel.Debug, nameof(HomeViewModel),
                                         $"{nameof(Initialize)} finished, tabs: {Tabs.Count}", LogKeyList);

            }
            catch (Exception e)
            {
                // The alert is awaited before the critical log, which is sent both locally and to
                // the last host the sync service used.
                await Mvx.IoCProvider.Resolve<IUserDialogs>().AlertAsync("We were unable to setup NormeTix properly, please completely close the application and start again.  If this problem persists, please try to send in your diagnostic information from the menu.", "NormeTix");
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(HomeViewModel), "Initialize failed.", e, _fullSyncService.LastUsedHost);
            }
        }

        /// <summary>
        /// Each restriction is set to true only when the user lacks the matching "view others"
        /// permission. Otherwise it stays null, which applies no restriction. For example, a user
        /// without "View Jobs Assigned To Others" gets JobAssignedToCurrentUser = true. If any
        /// permission lookup fails, every restriction is applied.
        /// </summary>
        private async Task<INotificationJobInspectionFilter> GetUnreadNotificationFilter()
        {
            // The four lookups run in sequence. If any one throws, the partial results are dropped
            // and the catch builds a fully restricted filter.
            try
            {
                // Read = false limits the count to unread notifications.
                var filter = new NotificationJobInspectionFilter
                {
                    Read = false
                };

                Boolean permission = await _permissionsService
                                           .IsUserAllowedByUsersCompany("Job", "Device - View Jobs Assigned To Other Companies");
                // permission is a plain Boolean, so this yields true when the permission is denied
                // and null when it is granted. The same pattern repeats for the other three
                // lookups.
                Boolean? jobAssignedToMyCompanyOnly = permission == false ? true : (Boolean?)null;

                permission = await _permissionsService
                                   .IsUserAllowedByUsersCompany("Job", "Device - View Jobs Assigned To Others");
                Boolean? jobsAssignedToMeOnly = permission == false ? true : (Boolean?)null;

                permission = await _permissionsService
                                   .IsUserAllowedByUsersCompany("Inspection",
                                                                "Device - View Inspections Assigned To Other Companies");
                Boolean? inspectionsAssignedToMyCompanyOnly = permission == false ? true : (Boolean?)null;

                permission = await _permissionsService
                                   .IsUserAllowedByUsersCompany("Inspection", "Device - View Inspections Assigned To Others");
                Boolean? inspectionsAssignedToMeOnly = permission == false ? true : (Boolean?)null;

                filter.JobAssignedToCurrentCompany = jobAssignedToMyCompanyOnly;
                filter.JobAssignedToCurrentUser = jobsAssignedToMeOnly;
                filter.InspectionUserInCurrentCompany = inspectionsAssignedToMyCompanyOnly;
                filter.InspectionUserIsCurrentUser = inspectionsAssignedToMeOnly;

                return filter;
            }
            catch (Exception e)
            {
                // Records the failure for crash reporting before logging the exception.
                _crashReportingService.RecordAction($"{nameof(HomeViewModel)} - GetUnreadNotificationFilter failed",
                                                    nameof(HomeViewModel));
                await _logService.AddLog(LogLevel.Critical, nameof(HomeViewModel), "Failed to load permissions", e);

                // Applies all four restrictions, which gives the narrowest unread count.
                var filter = new NotificationJobInspectionFilter
                {
                    Read = false,
                    JobAssignedToCurrentCompany = true,
                    JobAssignedToCurrentUser = true,
                    InspectionUserInCurrentCompany = true,
                    InspectionUserIsCurrentUser = true
                };

                return filter;
            }
        }

        /// <summary>
        /// Lets a view write a debug log entry under the Home key through a binding.
        /// </summary>
        public ICommand AddDebugLogCommand => new MvxAsyncCommand<String>(AddDebugLog);

        /// <summary>
        /// Only stored and change-notified here.
        /// </summary>
        Boolean _isTopScreen;
        public Boolean IsTopScreen
        {
            get => _isTopScreen;
            set => SetProperty(ref _isTopScreen, value);
        }

        #region IMvxViewModel Methods

        /// <summary>
        /// Saves only the selected tab index, as JSON under the "Stasis" key that ReloadFromBundle
        /// reads back.
        /// </summary>
        protected override void SaveStateToBundle(IMvxBundle bundle)
        {
            base.SaveStateToBundle(bundle);

            _crashReportingService.RecordAction($"{nameof(HomeViewModel)} - SaveStateToBundle", nameof(HomeViewModel));

            _logService.AddLog(LogLevel.Debug, nameof(HomeViewModel), nameof(SaveStateToBundle), LogKeyList);

            var jsonSerializer = Mvx.IoCProvider.Resolve<IMvxJsonConverter>();
            var stateBundle = new StasisBundle
            {
                SelectedTab = SelectedTabIndex
            };
            bundle.Data["Stasis"] = jsonSerializer.SerializeObject(stateBundle);
        }

        protected override void ReloadFromBundle(IMvxBundle state)
        {
            base.ReloadFromBundle(state);

            _crashReportingService.RecordAction($"{nameof(HomeViewModel)} - ReloadFromBundle", nameof(HomeViewModel));

            _logService.AddLog(LogLevel.Debug, nameof(HomeViewModel), nameof(ReloadFromBundle), LogKeyList);

            var jsonSerializer = Mvx.IoCProvider.Resolve<IMvxJsonConverter>();
            var extra = jsonSerializer.DeserializeObject<StasisBundle>(state.Data["Stasis"]);
            // Writes the backing field directly, bypassing ChangeSelectedIndex, so restoring
            // raises no TabChangedEvent, reload or property change. A null deserialized bundle
            // gives tab 0.
            _selectedTabIndex = extra?.SelectedTab ?? 0;

            _logService.AddLog(LogLevel.Debug, nameof(HomeViewModel), $"{nameof(ReloadFromBundle)} finished",
                               LogKeyList);
        }

        /// <summary>
        /// Dashboard navigation requests are handled only between ViewAppearing and
        /// ViewDisappearing, which add and remove the same handler as a pair.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();

            App.Locator.DashboardViewModel.HomeNavigationRequest += HomeViewModelNavigationRequest;
        }

        /// <summary>
        /// Removes the handler added in ViewAppearing, so navigation requests are ignored while the
        /// screen is hidden.
        /// </summary>
        public override void ViewDisappearing()
        {
            base.ViewDisappearing();

            App.Locator.DashboardViewModel.HomeNavigationRequest -= HomeViewModelNavigationRequest;
        }

        #endregion

        /// <summary>
        /// The JSON shape saved in the bundle. A new field here must also be set in
        /// SaveStateToBundle and read in ReloadFromBundle.
        /// </summary>
        private class StasisBundle
        {
            public Int32 SelectedTab { get; set; }
        }

        /// <summary>
        /// Requests location permission only when it is not already Granted. The outcome of the
        /// request is not examined.
        /// </summary>
        public async Task CheckLocationPermission()
        {
            await _logService.AddLog(LogLevel.Debug, nameof(HomeViewModel), nameof(CheckLocationPermission), LogKeyList);

            PermissionStatus status = await DevicePermissions.Instance.CheckPermissionStatusAsync<LocationPermission>();
            if (status != PermissionStatus.Granted)
                await DevicePermissions.Instance.RequestPermissionAsync<LocationPermission>();

            await _logService.AddLog(LogLevel.Debug, nameof(HomeViewModel), $"{nameof(CheckLocationPermission)} finished",
                               LogKeyList);
        }

        /// <summary>
        /// Indexes Tabs directly, so it needs a non-empty Tabs and a selected index inside its
        /// range.
        /// </summary>
        public Boolean IsAlertTabSelected()
        {
            return Tabs[_selectedTabIndex].ViewModel is AlertViewModel;
        }

        /// <summary>
        /// Indexes at or above Tabs.Count are ignored. Otherwise the change is notified and
        /// TabChangedEvent is raised. With reload true, the new tab is refreshed and then the
        /// previous tab's map is saved and cleared. With reload false, the method stops after the
        /// event. If the new index equals the old one with reload true, the same tab is refreshed
        /// and its own map is cleared.
        /// </summary>
        public async Task ChangeSelectedIndex(Int32 selectedIndex, Boolean reload)
        {
            if (selectedIndex >= Tabs.Count)
                return;

            // Captured before the update so the previous tab's map can be handled after the new
            // tab is prepared.
            Int32 previousIndex = _selectedTabIndex;

            _selectedTabIndex = selectedIndex;
            // Bindings see the new index before TabChangedEvent subscribers run.
            await RaisePropertyChanged(() => SelectedTabIndex);

            // Raise a TabChangedEvent event to any views watching
            TabChangedEvent?.Invoke(this,
                                    new HomeViewModelTabChangedEventArgs
                                    {
                                        SelectedViewModel = Tabs[_selectedTabIndex].ViewModel,
                                        Index = _selectedTabIndex
                                    });

            if (!reload)
                return;

            // Need to refresh the grid
            switch (Tabs[_selectedTabIndex].ViewModel)
            {
                case DashboardViewModel dashboardViewModel:
                    dashboardViewModel.Prepare();
                    break;

                case JobViewModel jobViewModel:
                    jobViewModel.Prepare(null);
                    break;

                case InspectionViewModel inspectionViewModel:
                    await inspectionViewModel.UpdateSyncSettings();
                    inspectionViewModel.Prepare(null);
                    break;

                case AssetViewModel assetViewModel:
                    await assetViewModel.UpdateSyncSettings();
                    assetViewModel.Prepare(null);
                    break;

                case AlertViewModel alertViewModel:
                    await alertViewModel.UpdateSyncSettings();
                    alertViewModel.Prepare();
                    await alertViewModel.Initialize();
                    break;
            }

            // Runs only on the reload path. The camera is saved before the map is cleared.
            if (Tabs[previousIndex].ViewModel is IViewModelWithMap viewModel)
            {
                await viewModel.SaveMapCamera();
                viewModel.ClearMap();
            }
        }

        /// <summary>
        /// Setting from a binding always reloads the tab and does not wait for the change to
        /// finish. The getter returns the stored index even while a change is still running.
        /// </summary>
        public Int32 SelectedTabIndex
        {
            get => _selectedTabIndex;
            set => ChangeSelectedIndex(value, true).DoNotAwait();
        }

        // ReSharper disable once UnusedMember.Global
        public IMvxViewModel SelectedViewModel => Tabs.Count > SelectedTabIndex ? Tabs[SelectedTabIndex].ViewModel : null;
        /// <summary>
        /// Written only by ChangeSelectedIndex and ReloadFromBundle.
        /// </summary>
        private Int32 _selectedTabIndex;

        /// <summary>
        /// False before Initialize fills Tabs. After a successful Initialize there are at least two
        /// tabs (dashboard and Alerts), so it is true.
        /// </summary>
        public Boolean ShowTabBar => Tabs.Count > 1;
        /// <summary>
        /// Set by Initialize and by count-update messages.
        /// </summary>
        public Int32 UnreadNotifications
        {
            get => _unreadNotifications;
            set => SetProperty(ref _unreadNotifications, value);
        }
        private Int32 _unreadNotifications;

        /// <summary>
        /// Selects the first tab whose view model is a T. It returns true once the change has
        /// started, not when it finishes. It returns false when no tab matches, for example when
        /// permissions hid the Jobs tab.
        /// </summary>
        public Boolean ChangeToTabByViewModelType<T>(Boolean reload)
        {
            for(var i = 0; i < Tabs.Count; i++)
            {
                if (Tabs[i].ViewModel is T)
                {
                    ChangeSelectedIndex(i, reload).DoNotAwait();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only the Job and Inspection destinations switch tabs, both without reload. Other
        /// destinations are ignored.
        /// </summary>
        private void HomeViewModelNavigationRequest(object sender, HomeViewModelNavigationRequestEventArgs e)
        {
            switch (e.DestinationViewModel)
            {
                case HomeViewModelNavigationRequestEventArgs.Destination.Job:
                    ChangeToTabByViewModelType<JobViewModel>(false);
                    break;

                case HomeViewModelNavigationRequestEventArgs.Destination.Inspection:
                    ChangeToTabByViewModelType<InspectionViewModel>(false);
                    break;
            }
        }

        /// <summary>
        /// Messages of other types are only logged. A count-update message with no count sets the
        /// badge to 0.
        /// </summary>
        private void OnNotificationMessage(NotificationMessage message)
        {
            _crashReportingService.RecordAction($"{nameof(HomeViewModel)} - {nameof(OnNotificationMessage)}", nameof(HomeViewModel));

            _logService.AddLog(LogLevel.Debug, nameof(HomeViewModel), nameof(OnNotificationMessage), LogKeyList);

            if (message.NotificationMessageType == NotificationMessage.MessageType.NotificationCountUpdated)
                UnreadNotifications = message.NotificationCount.GetValueOrDefault();

            _logService.AddLog(LogLevel.Debug, nameof(HomeViewModel), $"{nameof(OnNotificationMessage)} finished",
                               LogKeyList);
        }

        /// <summary>
        /// Raised by Initialize for the "Apple" token scheme. Views bind to it through
        /// ConfirmAuthenticationInteraction.
        /// </summary>
        private readonly MvxInteraction<TrueFalseInteraction> _confirmAuthenticationInteraction = new MvxInteraction<TrueFalseInteraction>();
        public IMvxInteraction<TrueFalseInteraction> ConfirmAuthenticationInteraction => _confirmAuthenticationInteraction;

        ///<Summary>
        ///    Handles the output of the confirmation window that appears when an exception with token scheme
        ///    'Apple' is thrown when trying to login. The logging requires the normetix service from the 
        ///    container because it's possible that this view model won't exist after the login window is
        ///    opened, since that view is changing the root window, which messes with the view model that 
        ///    raised the window in the first place.
        ///</Summary>
        public void AppleAuthenticationConfirmationFailed(String log)
        {
            _crashReportingService.RecordAction($"{nameof(HomeViewModel)} - {nameof(AppleAuthenticationConfirmationFailed)}",
                                                nameof(HomeViewModel));

            _logService.AddLog(LogLevel.Debug, nameof(HomeViewModel), nameof(AppleAuthenticationConfirmationFailed), LogKeyList);

            // Resolved at call time instead of using the injected sync service, for the reason
            // given in the summary.
            var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
            _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(HomeViewModel), log, fullSyncService.LastUsedHost,
                                             false, null, null);
            
            // Both stored tokens are removed after the critical log call has been started.
            SecureStorage.Instance.DeleteKey("RefreshToken");
            SecureStorage.Instance.DeleteKey("AccessToken");
        }

        /// <summary>
        /// Backs AddDebugLogCommand, logging the given text at debug level under the Home key.
        /// </summary>
        private async Task AddDebugLog(String log)
        {
            await _logService.AddLog(LogLevel.Debug, nameof(HomeViewModel), log, LogKeyList);
        }
    }
}
