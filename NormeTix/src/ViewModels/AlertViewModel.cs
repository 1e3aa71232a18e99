/*
 * Drives a notification list screen: it loads notifications through filters the user picks, opens
 * the job or inspection an alert points to, and marks alerts as read. Prepare builds the filter
 * options and may start a sync. Initialize then adds a role option, restores the stored filter and
 * loads the list. Later reloads all go through LoadAlerts with the shared _alertFilter field: when
 * an option is picked, an alert is opened, all alerts are marked read, or a sync that downloaded
 * notifications finishes. Unread counts are published on the messenger, and sync messages from the
 * same messenger drive the progress properties.
 */
using NormeTix.Data.DataServices.NotificationJobInspections;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.Settings;
using NormeTix.ViewLogic.Enumerations;
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MvvmCross.Base;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Navigated to with AlertViewModelArguments and typed to return an AlertViewModelResult. The
    /// overload of Prepare that takes the arguments does nothing with them, so all setup happens in
    /// the parameterless Prepare and in Initialize.
    /// </summary>
    public class AlertViewModel : MvxViewModel<AlertViewModelArguments, AlertViewModelResult>
    {
        /// <summary>
        /// Collaborators come in through the constructor and are never reassigned. The protected
        /// ones are also reachable from subclasses.
        /// </summary>
        private readonly IReadableRepositoryAsync<Asset> _assetRepository;
        private readonly ICrashReportingService _crashReportingService;
        private readonly IDbSettingService _dbSettingsService;
        protected readonly IFullSyncService _fullSyncService;
        private readonly IReadableRepositoryAsync<Inspection> _inspectionRepository;
        private readonly IReadableRepositoryAsync<Job> _jobRepository;
        private readonly ILogService _logService;
        private readonly IMvxMessenger _messenger;
        protected readonly IMvxNavigationService _navigationService;
        private readonly INotificationJobInspectionService _notificationService;
        private readonly IPermissionsService _permissionsService;
        private readonly IPushNotificationService _pushNotificationService;
        private readonly ISettingsService _settingsService;
        private readonly IReadableRepositoryAsync<SystemUser> _systemUserRepository;
        protected readonly ITerminologyService _termService;
        private readonly IUserDialogs _userDialogService;

        /// <summary>
        /// Keeping the token in a field keeps the SyncMessage subscription alive, because an
        /// MvvmCross messenger subscription ends once its token is disposed or collected.
        /// </summary>
        private MvxSubscriptionToken _syncMessage;

        public AlertViewModel(
            IReadableRepositoryAsync<Asset> assetRepository,
            ICrashReportingService crashReportingService,
            IDbSettingService dbSettingsService,
            IFullSyncService fullSyncService,
            IReadableRepositoryAsync<Inspection> inspectionRepository,
            IReadableRepositoryAsync<Job> jobRepository,
            ILogService logService,
            IMvxMessenger messenger,
            IMvxNavigationService navigationService,
            INotificationJobInspectionService notificationService,
            IPermissionsService permissionsService,
            IPushNotificationService pushNotificationService,
            ISettingsService settingsService,
            IReadableRepositoryAsync<SystemUser> systemUserRepository,
            ITerminologyService termService,
            IUserDialogs userDialogService
        )
        {
            _assetRepository = assetRepository;
            _crashReportingService = crashReportingService;
            _dbSettingsService = dbSettingsService;
            _fullSyncService = fullSyncService;
            _inspectionRepository = inspectionRepository;
            _jobRepository = jobRepository;
            _logService = logService;
            _messenger = messenger;
            _navigationService = navigationService;
            _notificationService = notificationService;
            _permissionsService = permissionsService;
            _pushNotificationService = pushNotificationService;
            _settingsService = settingsService;
            _systemUserRepository = systemUserRepository;
            _termService = termService;
            _userDialogService = userDialogService;

            // Subscribing in the constructor means sync messages are handled from creation onward,
            // before Prepare or Initialize have run.
            _syncMessage = _messenger.Subscribe<SyncMessage>(OnSyncMessage);

            var alertFilter = _settingsService.AlertFilter;

            // Starting value only. LoadFilter reads the stored setting again after Initialize may
            // have replaced an unusable role filter.
            _alertFilter = (NotificationFilter)alertFilter;
        }

        /// <summary>
        /// Controls whether LoadAlerts wraps its work in a loading dialog. It starts as true; when
        /// false, the list is reloaded without any dialog.
        /// </summary>
        public bool IsVisible { get; set; } = true;

        public override void Prepare()
        {
            // Reads the property's current value, which stays false unless UpdateSyncSettings
            // finished before Prepare ran. So the "Sync When Browsing Lists" setting only takes
            // effect if it was loaded first.
            if (SyncWhenBrowsingLists)
            {
                SyncStarting = true;
                // The sync started here differs from the toolbar sync in StartSyncCommandAction
                // only in its second argument. SyncStarting is set first so the UI shows "Starting
                // sync" until progress messages clear it.
                _fullSyncService.Sync(true, true);
            }

            // Fetched before the first LoadAlerts call, because each AlertItemViewModel is built
            // with this term. MvvmCross runs Prepare before Initialize.
            _etsTerm = _termService.GetTerminology(TerminologyKey.ETS);

            // Setup Filter option list
            FilterOptionsViewModel = new OptionViewModel()
            {
                Title = "Filter Notifications",
                OptionsList = [
                    new()
                    {
                        // Each option's Tag holds a NotificationFilter value. LoadFilter matches
                        // the stored integer setting against it, and the selection handler reads
                        // it back as the filter to apply.
                        Name = "All Notifications",
                        Tag = NotificationFilter.AllNotifications
                    },
                    new()
                    {
                        Name = "My Notifications",
                        Tag = NotificationFilter.MyNotifications
                    },
                    new()
                    {
                        Name = "Unread Notifications",
                        Tag = NotificationFilter.UnreadNotifications
                    }
                ]
            };
            // Picking an option persists the filter and reloads the list through
            // FilterOptionsViewModel_OptionSelected.
            FilterOptionsViewModel.OptionSelected += FilterOptionsViewModel_OptionSelected;
        }

        public override void Prepare(AlertViewModelArguments parameter)
        {
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            // User role filter
            var roleId = await _dbSettingsService.GetIntValue("RoleID");
            _roleId = roleId;
            if (roleId != null)
            {
                var role = await _systemUserRepository.FindAsync(roleId.Value);
                // Inserting at index 2 orders the options as All, My, role, Unread. The role
                // option only exists when a RoleID setting is present.
                FilterOptionsViewModel.OptionsList.Insert(2, new()
                {
                    Name = (role != null ? role.ToString() : "My Role ") + " Notifications",
                    Tag = NotificationFilter.RoleNotifications
                });
            }
            else if (_settingsService.AlertFilter == (int)NotificationFilter.RoleNotifications)
            {
                _settingsService.AlertFilter = (int)NotificationFilter.MyNotifications;
            }

            // LoadFilter must finish first: it sets _alertFilter from the possibly corrected
            // setting, and the next line loads with that value.
            await LoadFilter();
            await LoadAlerts("Loading...", _alertFilter);
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // Hide notifications button when in alerts view
            _pushNotificationService.HideGoToAlertsButton = true;
        }

        public override void ViewDisappearing()
        {
            base.ViewDisappearing();
            // Hide notifications button if not in alerts view
            _pushNotificationService.HideGoToAlertsButton = false;
        }

        private void FilterOptionsViewModel_OptionSelected(object sender, OptionViewModelOptionSelectedEventArgs e)
        {
            // Only options whose Tag is a NotificationFilter change anything. A null selection or
            // any other tag type is ignored.
            if (e.SelectedOption?.Tag is NotificationFilter alertFilter)
            {
                _alertFilter = alertFilter;
                _settingsService.AlertFilter = (int)alertFilter;
                // Not awaited, so the handler returns at once. The reload uses the default
                // "Loading..." message.
                LoadAlerts(alertFilter: alertFilter).DoNotAwait();
            }
        }

        protected async Task LoadFilter()
        {
            // Runs on a thread-pool thread. It refreshes _alertFilter from the setting and marks
            // the matching option as selected.
            await Task.Run(() =>
            {
                var alertFilter = _settingsService.AlertFilter;
                _alertFilter = (NotificationFilter)alertFilter;
                // The stored integer is compared with each option's tag. For example, a stored 2
                // selects the option whose NotificationFilter has the integer value 2. If nothing
                // matches, no option is selected.
                var filterOption = FilterOptionsViewModel?.OptionsList?.FirstOrDefault(option => (int)option.Tag == alertFilter);
                if (filterOption != null)
                    filterOption.Selected = true;
                else
                {
                    var filterOptionDefault = FilterOptionsViewModel?.OptionsList?.FirstOrDefault(option => (int)option.Tag == (int)_alertFilter);

                    if (filterOptionDefault != null)
                        filterOptionDefault.Selected = true;
                }
            });
        }

        /// <summary>
        /// Rebuilds AlertList from the notification service. The chosen filter decides which extra
        /// filters are sent, and a permission filter always goes with them. Callers pass
        /// _alertFilter, except the option handler, which passes the newly picked value.
        /// </summary>
        protected async Task LoadAlerts(
            string loadingMessage = "Loading...",
            NotificationFilter alertFilter = NotificationFilter.AllNotifications
        )
        {
            // Kept as a local function so the same body can run inside or outside the loading
            // dialog, depending on IsVisible.
            async Task LoadAlertsAction()
            {
                // Get Filters
                var filters = new List<INotificationJobInspectionFilter>();
                var currentUserPermissionsFilter = await GetPermissionFilter();

                // A null permission result means no restriction, so an empty filter object is used
                // instead. The My and Role cases can then set SystemUserId on it without a null
                // check.
                var permissionFilter = currentUserPermissionsFilter ?? new NotificationJobInspectionFilter();

                // AllNotifications has no case: filters stays empty and only the permission filter
                // applies.
                switch (alertFilter)
                {
                    case NotificationFilter.MyNotifications:
                        // All settings whose names start with "Notification" are loaded in one
                        // query. The individual toggles are then picked from that list in memory.
                        var settings = await _dbSettingsService.SettingRepository.WhereAsync(s => s.Name.StartsWith("Notification"));

                        // A toggle that is missing from the settings counts as disabled, because
                        // of the "?? false" fallback.
                        var notificationJobAssignedAllowed = settings.FirstOrDefault(x => x.Name == "Notification_NewJobAssignedToUser")?.Value.ToBoolean() ?? false;
                        var notificationJobReassignedAllowed = settings.FirstOrDefault(x => x.Name == "Notification_ExistingJobAssignedToUser")?.Value.ToBoolean() ?? false;
                        var notificationJobStatusUpdatedAllowed = settings.FirstOrDefault(x => x.Name == "Notification_ProvisionalApproval")?.Value.ToBoolean() ?? false;
                        var notificationNewEtsCreatedAllowed = settings.FirstOrDefault(x => x.Name == "Notification_NewETSCreated")?.Value.ToBoolean() ?? false;
                        var notificationHazardCreatedAllowed = settings.FirstOrDefault(x => x.Name == "Notification_NewHazardCreated")?.Value.ToBoolean() ?? false;
                        var notificationFlaggedByAnotherAllowed = settings.FirstOrDefault(x => x.Name == "Notification_FlaggedByAnotherUser")?.Value.ToBoolean() ?? false;
                        var notificationUpdateCreatedAllowed = settings.FirstOrDefault(x => x.Name == "Notification_UpdateCreatedByUser")?.Value.ToBoolean() ?? false;
                        var notificationJobCompleteCreatedAllowed = settings.FirstOrDefault(x => x.Name == "Notification_CompleteCreatedByUser")?.Value.ToBoolean() ?? false;
                        var notificationAssetInspectionAllowed = settings.FirstOrDefault(s => s.Name == "Notification_AssetInspectionAssigned")?.Value.ToBoolean() ?? false;

                        // Filter on assigned inspection types : Notification_InspectionTypeAssigned
                        List<int> inspectionTypeIds = new List<int>();
                        // The chosen inspection types are stored as SettingList rows under this
                        // setting. Each active row whose Value is not "0" contributes its
                        // RecordID. For example, active rows (RecordID 3, Value "1") and (RecordID
                        // 5, Value "0") give [3].
                        var inspectionTypeSetting = settings.FirstOrDefault(s => s.Name == "Notification_InspectionTypeAssigned");
                        if (inspectionTypeSetting != null)
                        {
                            // Get SettingList entries for the inspection type setting
                            var settingLists = await _dbSettingsService.SettingListRepository.WhereAsync(sl =>
                                sl.SettingID == inspectionTypeSetting._id && sl.Status == (int)DatabaseValue.Status.Active && sl.Value != "0"
                            );

                            if (settingLists != null)
                            {
                                inspectionTypeIds.AddRange(settingLists.Select(sl => sl.RecordID));
                            }
                        }

                        // Every date-limited filter below uses the same cutoff, seven days before
                        // the current UTC time, converted to Unix time. A notification created
                        // eight days ago fails all of them.
                        DateTime nowTz = DateTime.UtcNow;
                        DateTime dateFilter = nowTz.AddDays(-7);

                        // Each enabled toggle adds its own filter. They share unread, active and
                        // the seven-day cutoff, and differ in the record they need (job or
                        // inspection) and in their ActiveActions and ActivityType values, which
                        // are passed on unchanged.
                        if (notificationJobAssignedAllowed)
                        {
                            filters.Add(new NotificationJobInspectionFilter()
                            {
                                Read = false,
                                CreatedAfter = TimeUtility.UnixTimeFromDate(dateFilter),
                                Status = (int)DatabaseValue.Status.Active,
                                JobIdNotNull = true,
                                ActiveActions = [ 1, 8 ]
                            });
                        }

                        if (notificationJobReassignedAllowed)
                        {
                            filters.Add(new NotificationJobInspectionFilter()
                            {
                                Read = false,
                                CreatedAfter = TimeUtility.UnixTimeFromDate(dateFilter),
                                Status = (int)DatabaseValue.Status.Active,
                                JobIdNotNull = true,
                                ActiveActions = [ 2, 8 ]
                            });
                        }

                        if (notificationJobStatusUpdatedAllowed)
                        {
                            filters.Add(new NotificationJobInspectionFilter()
                            {
                                Read = false,
                                CreatedAfter = TimeUtility.UnixTimeFromDate(dateFilter),
                                Status = (int)DatabaseValue.Status.Active,
                                JobIdNotNull = true,
                                ActivityType = (int)DatabaseValue.NotificationActivityType.Provisional,
                                ActiveActions = [ 4 ]
                            });
                        }

                        // Same as the job filters, but it also requires an ETS id.
                        if (notificationNewEtsCreatedAllowed)
                        {
                            filters.Add(new NotificationJobInspectionFilter()
                            {
                                Read = false,
                                CreatedAfter = TimeUtility.UnixTimeFromDate(dateFilter),
                                Status = (int)DatabaseValue.Status.Active,
                                JobIdNotNull = true,
                                EtsIdNotNull = true,
                                ActiveActions = [ 1 ]
                            });
                        }

                        if (notificationFlaggedByAnotherAllowed)
                        {
                            filters.Add(new NotificationJobInspectionFilter()
                            {
                                Read = false,
                                CreatedAfter = TimeUtility.UnixTimeFromDate(dateFilter),
                                Status = (int)DatabaseValue.Status.Active,
                                JobIdNotNull = true,
                                ActiveActions = [ 32 ]
                            });
                        }

                        if (notificationUpdateCreatedAllowed)
                        {
                            filters.Add(new NotificationJobInspectionFilter()
                            {
                                Read = false,
                                CreatedAfter = TimeUtility.UnixTimeFromDate(dateFilter),
                                Status = (int)DatabaseValue.Status.Active,
                                JobIdNotNull = true,
                                ActiveActions = [ 2, 128 ]
                            });
                        }

                        if (notificationJobCompleteCreatedAllowed)
                        {
                            filters.Add(new NotificationJobInspectionFilter()
                            {
                                Read = false,
                                CreatedAfter = TimeUtility.UnixTimeFromDate(dateFilter),
                                Status = (int)DatabaseValue.Status.Active,
                                JobIdNotNull = true,
                                ActiveActions = [ 16, 128 ]
                            });
                        }

                        // This filter and the one after it require an inspection id instead of a
                        // job id.
                        if (notificationAssetInspectionAllowed)
                        {
                            filters.Add(new NotificationJobInspectionFilter()
                            {
                                Read = false,
                                CreatedAfter = TimeUtility.UnixTimeFromDate(dateFilter),
                                Status = (int)DatabaseValue.Status.Active,
                                InspectionIdNotNull = true,
                                ActiveActions = [ 8 ],
                            });
                        }

                        // Only added when the SettingList query produced at least one inspection
                        // type id.
                        if (inspectionTypeIds.Any())
                        {
                            filters.Add(new NotificationJobInspectionFilter()
                            {
                                Read = false,
                                CreatedAfter = TimeUtility.UnixTimeFromDate(dateFilter),
                                Status = (int)DatabaseValue.Status.Active,
                                InspectionIdNotNull = true,
                                InspectionTypeIds = inspectionTypeIds,
                                ActiveActions = [ 8 ],
                            });
                        }

                        // Added whatever the toggles say, so in My Notifications,
                        // inspection-form-assigned notifications from the last seven days are
                        // always requested.
                        filters.Add(new NotificationJobInspectionFilter()
                        {
                            Read = false,
                            CreatedAfter = TimeUtility.UnixTimeFromDate(dateFilter),
                            Status = (int)DatabaseValue.Status.Active,
                            InspectionIdNotNull = true,
                            ActivityType = (int)DatabaseValue.NotificationActivityType.InspectionFormAssigned
                        });

                        if (filters.Count == 0)
                        {
                            filters.Add(new NotificationJobInspectionFilter()
                            {
                                SuppressResults = true
                            });
                        }

                        // Limits the My Notifications results to the signed-in user through the
                        // permission filter, whichever user-visibility restrictions it already
                        // carries.
                        permissionFilter.SystemUserId = App.UserID;
                        break;
                    case NotificationFilter.RoleNotifications:
                        // The Role option puts the stored RoleID into SystemUserId, or 0 if the
                        // setting is missing.
                        permissionFilter.SystemUserId = await _dbSettingsService.GetIntValue("RoleID", 0);
                        break;
                    case NotificationFilter.UnreadNotifications:
                        // Unread has no date cutoff and no SystemUserId, so it covers every active
                        // unread notification the permission filter allows.
                        filters.Add(new NotificationJobInspectionFilter()
                        {
                            Read = false,
                            Status = (int)DatabaseValue.Status.Active
                        });
                        break;
                }

                // The list of filters and the single permission filter are passed separately. How
                // they are combined is up to the notification service.
                var alerts = await _notificationService.GetNotificationsForList(filters, permissionFilter);

                // If the service returns null, AlertList becomes null rather than an empty list.
                AlertList = alerts?.Select(notification => AlertItemViewModel.FromNotification(
                        notification,
                        _etsTerm,
                        _roleId.HasValue
                    )).ToList();
            };

            // The loading dialog scope is disposed when the load ends, so the dialog closes even
            // if the load throws.
            if (IsVisible)
            {
                using (_userDialogService.LoadingWithCatch(loadingMessage))
                {
                    await LoadAlertsAction();
                }
            }
            else
            {
                await LoadAlertsAction();
            }
        }

        /// <summary>
        /// Returns null when the user may see jobs and inspections of other users and companies, in
        /// which case the caller falls back to an unrestricted filter. When the permission check
        /// throws, every restriction is applied. Each restriction is either true or null, never
        /// false, so a null means "do not restrict".
        /// </summary>
        private async Task<INotificationJobInspectionFilter> GetPermissionFilter()
        {
            try
            {
                var isUsersCompanyOnly = await _permissionsService.IsUserAllowedByUsersCompany("Job", "Device - View Jobs Assigned To Other Companies", true);
                // The permission answer is turned into a restriction. Not allowed gives true
                // (restrict), allowed gives null (no restriction). For example, a user who may not
                // view other companies' jobs gets JobAssignedToCurrentCompany = true.
                var jobAssignedToMyCompanyOnly = !isUsersCompanyOnly ? true : (bool?)null;

                var isMe = await _permissionsService.IsUserAllowedByUsersCompany("Job", "Device - View Jobs Assigned To Others", true);
                var jobsAssignedToMeOnly = !isMe ? true : (bool?)null;

                isUsersCompanyOnly = await _permissionsService.IsUserAllowedByUsersCompany("Inspection", "Device - View Inspections Assigned To Other Companies", true);
                var inspectionsAssignedToMyCompanyOnly = !isUsersCompanyOnly ? true : (bool?)null;

                isMe = await _permissionsService.IsUserAllowedByUsersCompany("Inspection", "Device - View Inspections Assigned To Others", true);
                var inspectionsAssignedToMe = !isMe ? true : (bool?)null;

                // A filter is returned as soon as any one of the four restrictions applies.
                // Unrestricted checks stay null inside it.
                if (jobAssignedToMyCompanyOnly != null || jobsAssignedToMeOnly != null ||
                    inspectionsAssignedToMyCompanyOnly != null || inspectionsAssignedToMe != null)
                {
                    return new NotificationJobInspectionFilter()
                    {
                        JobAssignedToCurrentCompany = jobAssignedToMyCompanyOnly,
                        JobAssignedToCurrentUser = jobsAssignedToMeOnly,
                        InspectionUserInCurrentCompany = inspectionsAssignedToMyCompanyOnly,
                        InspectionUserIsCurrentUser = inspectionsAssignedToMe
                    };
                }

                return null;
            }
            catch (Exception e)
            {
                // The failure is recorded both as a crash-reporting action and as a critical log
                // entry before the most restrictive filter is returned.
                _crashReportingService.RecordAction("AlertViewModel - GetPermissionFilter failed", "AlertViewModel");
                await _logService.AddLog(LogLevel.Critical, "AlertViewModel", "Failed to load permissions", e);
                return new NotificationJobInspectionFilter()
                {
                    JobAssignedToCurrentCompany = true,
                    JobAssignedToCurrentUser = true,
                    InspectionUserInCurrentCompany = true,
                    InspectionUserIsCurrentUser = true
                };
            }
        }

        /// <summary>
        /// Checks for unread notifications first, asks the user to confirm, marks everything read,
        /// publishes the new unread count and reloads the list with the current filter.
        /// </summary>
        public async Task MarkAllAsRead()
        {
            // Confirm that there are notification to mark
            var unreadNotificationsFilter = new List<INotificationJobInspectionFilter>
            {
                new NotificationJobInspectionFilter() { Read = false, Status = (int)DatabaseValue.Status.Active }
            };

            // The null permission filter means this check looks at every active unread
            // notification, not just those visible under the user's permissions or the selected
            // filter.
            var unreadNotifications = await _notificationService.GetNotificationsForList(unreadNotificationsFilter, null);

            if (unreadNotifications.Count > 0)
            {
                var userConfirmed = await _userDialogService.ConfirmAsync(
                    "Are you sure you want to mark all Notifications as read?", null, "Yes", "No");

                if (userConfirmed)
                {
                    await _notificationService.MarkAllAsRead();
                    // The published count is read again from the service rather than assumed to be
                    // zero. Subscribers receive whatever is still unread after MarkAllAsRead.
                    _messenger.Publish(new NotificationMessage(this)
                    {
                        NotificationMessageType = NotificationMessage.MessageType.NotificationCountUpdated,
                        NotificationCount = await _notificationService.GetCount(new NotificationJobInspectionFilter()
                        {
                            Read = false, Status = (int)DatabaseValue.Status.Active
                        })
                    });
                    
                    // Reloads with the filter currently selected, so the view keeps its option.
                    await LoadAlerts("Loading...", _alertFilter);
                }
            }
            else
            {
                await _userDialogService.AlertAsync("There were no unread alerts found");
            }
        }

        /// <summary>
        /// Each of these expression-bodied properties builds a new command object every time it is
        /// read.
        /// </summary>
        public ICommand ReadAllCommand
            => new MvxAsyncCommand(MarkAllAsRead);

        public ICommand SettingsCommand
            => new MvxCommand(ShowSettings);

        public ICommand StartSyncCommand
            => new MvxCommand(StartSyncCommandAction);

        public ICommand OpenAlertCommand
            => new MvxAsyncCommand<AlertItemViewModel>(OpenAlertCommandAction);

        /// <summary>
        /// Passed to the menu screen when ShowSettings navigates there.
        /// </summary>
        public HomeViewModel HomeViewModel { get; set; }

        public string Title { get => _title; set => SetProperty(ref _title, value); }
        public OptionViewModel FilterOptionsViewModel { get => _sortOptionsViewModel; set => SetProperty(ref _sortOptionsViewModel, value); }

        public List<AlertItemViewModel> AlertList { get => _alertList; set => SetProperty(ref _alertList, value); }

        /// <summary>
        /// Setting the progress also raises the change for SyncProgressPercentage, because that
        /// value is derived from it and has no setter of its own.
        /// </summary>
        public float? SyncProgress { get => _syncProgress; set { SetProperty(ref _syncProgress, value); RaisePropertyChanged(() => SyncProgressPercentage); } }
        /// <summary>
        /// Truncates rather than rounds. A progress of 0.425 gives 42, and a null progress gives
        /// null.
        /// </summary>
        public int? SyncProgressPercentage => SyncProgress != null ? (int)(SyncProgress * 100) : (int?)null;
        public bool SyncStarting { get => _syncStarting; set => SetProperty(ref _syncStarting, value); }
        /// <summary>
        /// Fixed text shown while SyncStarting is true.
        /// </summary>
        public string SyncMessage { get => "Starting sync"; }

        public bool ShowToolbar => false;

        /// <summary>
        /// Filled by UpdateSyncSettings and read by Prepare to decide whether opening the screen
        /// starts a sync.
        /// </summary>
        public bool SyncWhenBrowsingLists { get => _syncWhenBrowsingLists; set => SetProperty(ref _syncWhenBrowsingLists, value); }

        protected NotificationFilter _alertFilter;
        /// <summary>
        /// Set when a sync delivers a Notification record. SyncMessageFinished reads it to decide
        /// whether to reload, then clears it.
        /// </summary>
        private bool _notificationChangedAfterSync;
        protected string _etsTerm;
        /// <summary>
        /// Null when no RoleID setting exists. Only whether it has a value is passed to each alert
        /// item.
        /// </summary>
        private int? _roleId;
        private string _title;
        private OptionViewModel _sortOptionsViewModel;
        private List<AlertItemViewModel> _alertList;
        private float? _syncProgress;
        private bool _syncStarting;
        private bool _syncWhenBrowsingLists;

        private void ShowSettings()
        {
            // Opens the menu and hands it the HomeViewModel this screen holds.
            _navigationService.Navigate<MenuViewModel, MenuViewModelArguments>(new MenuViewModelArguments() { HomeViewModel = HomeViewModel });
        }

        private void StartSyncCommandAction()
        {
            SyncStarting = true;
            // The manual sync command sets SyncStarting so the starting message appears before the
            // first progress message arrives.
            _fullSyncService.Sync(true, false);
        }

        /// <summary>
        /// Follows a chain of job editor results. A linked-job request opens a new linked job. An
        /// OpenJobUniqueID opens that job. Each new editor's result is handled the same way, until
        /// a result asks for neither or an opened job comes back unchanged. The last result in the
        /// chain is returned.
        /// </summary>
        private async Task<EditJobTabViewModelResult> HandleAddEditJobResult(EditJobTabViewModelResult result)
        {
            if (result?.CreateLinkedJob == true)
            {
                // The asset type id becomes 0 when null. The job's unique id is passed both as the
                // linked job and as the job to copy from, and MadeSafe counts only when it is
                // true.
                EditJobTabViewModelResult linkedResult =
                await AddLinkedJob(
                    new List<int> { result.AssetTypeID.GetValueOrDefault(0) },
                    true,
                    result?.JobID,
                    result?.JobUniqueID,
                    result?.JobUniqueID,
                    result?.MadeSafe == true
                );

                // Recursing lets the linked job's own result ask for yet another linked job or an
                // open request.
                return await HandleAddEditJobResult(linkedResult);
            }
            else if (result?.OpenJobUniqueID != null)
            {
                var openNewActivityArgs = new EditJobTabViewModelArguments
                {
                    JobUniqueID = result.OpenJobUniqueID,
                    ContractID = result.ContractID,
                    AllowSubRegisterToTriggerUpload = false
                };
                var openResult = await _navigationService.Navigate<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(openNewActivityArgs);
                // An opened job that was not changed ends the chain. The method then returns the
                // result that asked for it, not openResult.
                if (openResult?.Changed == true)
                {
                    return await HandleAddEditJobResult(openResult);
                }
            }
            return result;
        }

        /// <summary>
        /// Opens the job editor in linked-job creation mode and returns whatever result the editor
        /// sends back.
        /// </summary>
        private async Task<EditJobTabViewModelResult> AddLinkedJob(List<int> assetTypeIds, bool allowHazard = true, int? jobIdLinkedJob = null, string jobUniqueIdLinkedJob = null, string copyFromJobUniqueId = null, bool makingSafe = false)
        {
            var arguments = new EditJobTabViewModelArguments
            {
                AssetTypeIDs = assetTypeIds,
                AllowHazard = allowHazard,
                JobIDLinkedJob = jobIdLinkedJob,
                JobUniqueIDLinkedJob = jobUniqueIdLinkedJob,
                CopyFromJobUniqueID = copyFromJobUniqueId,
                CreatingLinkedJob = true,
                MakingSafe = makingSafe
            };
            var result = await _navigationService.Navigate<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(arguments);
            return result;
        }

        /// <summary>
        /// Opens the record behind an alert, preferring a job when a job id or unique id is
        /// present, and otherwise an inspection. It then marks the alert read, publishes the new
        /// unread count and reloads. Returning early because the record is missing skips all three
        /// of those steps.
        /// </summary>
        private async Task OpenAlertCommandAction(AlertItemViewModel item)
        {
            if (item != null)
            {
                // The job is looked up by id first. Only if that finds nothing, and a unique id
                // exists, is it looked up by UniqueID.
                if (item.JobId != null || !string.IsNullOrEmpty(item.JobUniqueId))
                {
                    // Does job exist?
                    var job = await _jobRepository.FindAsync(item.JobId) ?? (!string.IsNullOrEmpty(item.JobUniqueId) ? await _jobRepository.FindAsync(j => j.UniqueID == item.JobUniqueId) : null);
                    if (job == null)
                    {
                        // The message depends on whether a sync is already running, so the user is
                        // told to wait or to start a sync.
                        if (_fullSyncService.IsSyncing())
                        {
                            await _userDialogService.AlertAsync("This job hasn't yet downloaded to your device. Please wait for the current sync to finish and try again.");
                        }
                        else
                        {
                            await _userDialogService.AlertAsync("This job hasn't yet downloaded to your device. Please perform a sync to download the job and try again.");
                        }                        
                        return;
                    }

                    // JobID comes from the job found locally. The unique id comes from the alert.
                    var args = new EditJobTabViewModelArguments
                    {
                        JobID = job._id,
                        JobUniqueID = item.JobUniqueId,
                        FromAlert = true
                    };
                    var result = await _navigationService.Navigate<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(args);
                    // The chain of follow-up editors is handled, but its final result is not used
                    // here.
                    await HandleAddEditJobResult(result);
                }
                else if (item.InspectionId != null)
                {

                    Inspection inspection = null;
                    Asset asset = null;
                    InspectionType inspectionType = null;
                    string failMessage = null;

                    // All three lookups run under one loading dialog. A failure is only recorded
                    // in failMessage, so the alert appears after the dialog has closed.
                    using (_userDialogService.LoadingWithCatch("Loading..."))
                    {
                        inspection = await _inspectionRepository.FindAsync(item.InspectionId);

                        if (inspection == null)
                        {
                            failMessage = "That record was not found on your device. Please complete a full synchronisation of your data and try again.";
                        }
                        else
                        {
                            asset = await _assetRepository.FindAsync(inspection.AssetID);

                            // The inspection type repository is resolved from the IoC container at
                            // this point rather than injected.
                            inspectionType = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<InspectionType>>().FindAsync(inspection.InspectionTypeID);
                        }
                    }

                    // Only a missing inspection sets failMessage. A missing asset or inspection
                    // type just leaves the matching arguments null.
                    if (failMessage != null)
                    {
                        await _userDialogService.AlertAsync(failMessage);
                        return;
                    }
                    else
                    {
                        // AssetTypeIDs is a one-item array when the asset and its type are known,
                        // otherwise null. The category is converted to the nullable enum only when
                        // the inspection type has one.
                        var args = new EditInspectionTabViewModelArguments
                        {                            
                            InspectionGroupID = inspection.InspectionGroupID,
                            InspectionID = inspection._id,
                            AssetTypeIDs = asset?.AssetTypeID != null ? [asset.AssetTypeID] : null,
                            JobID = inspection.JobID,
                            CapitalWorkID = inspection.CapitalWorkID,
                            ContractID = inspection.ContractID,
                            InspectionType = inspectionType ?? null,
                            InspectionTypeCategory = inspectionType?.Category == null ? (DatabaseValue.InspectionTypeCategory?)null : (DatabaseValue.InspectionTypeCategory)inspectionType.Category,
                            FromAlert = true
                        };
                        await _navigationService.Navigate<EditInspectionTabViewModel, EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>(args);
                    }
                }
            }

            // Mark as read
            await _notificationService.MarkAsRead(item.ID);

            // This runs for every alert, including ones with no job or inspection reference, which
            // are marked read without opening anything.
            _messenger.Publish(new NotificationMessage(this)
            {
                NotificationMessageType = NotificationMessage.MessageType.NotificationCountUpdated,
                NotificationCount = await _notificationService.GetCount(new NotificationJobInspectionFilter()
                {
                    Read = false, Status = (int)DatabaseValue.Status.Active
                })
            });

            await LoadAlerts("Loading...", _alertFilter);
        }

        /// <summary>
        /// Other message types, if any, are ignored.
        /// </summary>
        private void OnSyncMessage(SyncMessage syncMessage)
        {
            switch (syncMessage.SyncMessageType)
            {
                case LocalModels.SyncMessage.MessageType.Progress:
                    SyncMessageProgress(syncMessage.ProgressDetails);
                    break;

                case LocalModels.SyncMessage.MessageType.Alert:
                    SyncMessageAlert(syncMessage.AlertDetails);
                    break;

                case LocalModels.SyncMessage.MessageType.RecordDownloaded:
                    SyncMessageRecordDownloaded(syncMessage.RecordDownloadDetails);
                    break;

                case LocalModels.SyncMessage.MessageType.Finished:
                    SyncMessageFinished();
                    break;
            }
        }

        private void SyncMessageProgress(SyncMessage.SyncMessageProgress progress)
        {
            // A TotalSteps of 0 gives a null progress instead of a division. Step 3 of 12 gives
            // 0.25.
            SyncProgress = progress.TotalSteps == 0 ? (float?)null : (float)progress.CurrentStep / progress.TotalSteps;
            // Clears the starting flag once progress passes zero and never sets it again. For
            // example, step 0 of 10 keeps it, step 1 of 10 clears it, and a null progress also
            // clears it because a lifted comparison with null is false.
            SyncStarting = SyncStarting && SyncProgress <= 0;
        }

        private void SyncMessageAlert(SyncMessage.SyncAlert alert)
        {
            // Only error alerts reset the progress display. Other alerts leave it unchanged.
            if (alert.Error == true)
            {
                SyncProgress = null;
                SyncStarting = false;
            }
        }

        private void SyncMessageRecordDownloaded(SyncMessage.SyncRecordDownload recordDownload)
        {
            // The switch is used only for its side effect. A downloaded Notification sets the
            // flag, and any other record type leaves it as it is.
            var _ = recordDownload.Item switch
            {
                Notification => _notificationChangedAfterSync = true,
                _ => false
            };
        }
        /// <summary>
        /// Reloads once per finished sync, and only if notifications were downloaded during it.
        /// </summary>
        private void SyncMessageFinished()
        {
            if (_notificationChangedAfterSync)
            {
                // The refresh after a sync reuses _alertFilter, so the list matches the selected
                // filter option.
                LoadAlerts("Refreshing list after sync...", _alertFilter).DoNotAwait();
            }
            // Cleared whether or not a reload happened, so the next sync starts with no pending
            // change.
            _notificationChangedAfterSync = false;
        }

        public async Task UpdateSyncSettings()
        {
            // Falls back to true when the setting is missing. Prepare only uses the value if this
            // has completed before it runs.
            SyncWhenBrowsingLists = await _dbSettingsService.GetBooleanValue("Sync When Browsing Lists", true);
        }
    }
}
