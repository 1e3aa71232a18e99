/*
 * Builds the state behind a dashboard screen: counts of jobs per job type, capital works, ETS,
 * overdue jobs, inspections, surveillance inspections, inspection form modules and timesheet sums,
 * plus commands that open the matching filtered lists. ViewCreated runs a fixed sequence that
 * loads users, visible contracts, job type rows, saved settings and permissions, and then the
 * counts. That sequence fills private fields such as exclusion ids, permission flags,
 * company/contract pairs, shift times and the form assignee map, and every later filter builder
 * reads them. Job counts go through GetBaseJobFilter plus a per-card change inside SetJobCount,
 * and inspection counts go through GetBaseInspectionFilter inside SetInspectionCount. The list
 * commands build the same filters, so an opened list matches the number shown. Role changes, range
 * pickers and sync messages update that shared state and recompute only the counts they affect.
 */
using Acr.UserDialogs;
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.Companies;
using NormeTix.Data.DataServices.CompaniesAndUsers;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.InspectionList;
using NormeTix.Data.DataServices.InspectionTypes;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.DataServices.TimesheetItems;
using NormeTix.Data.DataServices.Users;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.Settings;
using NormeTix.ViewModels.DropDown;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Pluralize.NET;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Dashboard screen state. It holds counts for jobs, capital works, ETS, inspections,
    /// surveillance, form modules and timesheets, using permissions, the assumed role and saved
    /// filters, and opens the matching filtered lists.
    /// </summary>
    public class DashboardViewModel : MvxViewModel
    {
        /// <summary>
        /// Source name attached to the log entries this view model writes through the log service.
        /// </summary>
        private static readonly string LogName = nameof(DashboardViewModel);

        /// <summary>
        /// Injected services and repositories are assigned once in the constructor and never
        /// reassigned. Several other services (photo, file, image, image picker, full sync, asset
        /// type repository) are resolved from the IoC container at the point of use instead.
        /// </summary>
        private readonly IAssetTypeService _assetTypeService;
        private readonly ICompanyService _companyService;
        private readonly ICompanyContractService _companyContractService;
        private readonly IContractService _contractService;
        private readonly IReadableRepositoryAsync<ContractCustomJobFilter> _contractCustomJobFilterRepository;
        private readonly IReadableRepositoryAsync<ContractJobType> _contractJobTypeRepository;
        private readonly IReadableRepositoryAsync<ContractSetting> _contractSettingRepository;
        private readonly IReadableRepositoryAsync<CustomJobFilter> _customJobFilterRepository;
        private readonly IReadableRepositoryAsync<JobType> _jobTypeRepository;
        private readonly ICrashReportingService _crashReportingService;
        private readonly IDbSettingService _dbSettingService;
        private readonly IInspectionForListService _inspectionForListService;
        private readonly IInspectionTypeService _inspectionTypeService;
        private readonly IJobForListService _jobForListService;
        private readonly ILogService _logService;
        private readonly IMvxMessenger _messenger;
        private readonly IMvxNavigationService _navigationService;
        private readonly IWritableRepositoryAsync<Notification> _notificationRepository;
        private readonly IPermissionsService _permissionsService;
        private readonly IWritableRepositoryAsync<Photo> _photoRepository;
        private readonly ISettingsService _settingsService;
        private readonly ITerminologyService _termService;
        private readonly ITimesheetItemService _timesheetItemService;
        private readonly IReadableRepositoryAsync<TimesheetType> _timesheetTypeRepository;
        private readonly IUserService _userService;
        private readonly IUserDialogs _userDialogService;
        private readonly ICompanyOrSystemUserService _companyOrUserService;

        /// <summary>
        /// True while ViewCreated runs its load sequence. The three range commands return early
        /// while it is set, so a range picked during the first load does not start a second round
        /// of counts alongside it.
        /// </summary>
        private bool _loading;

        /// <summary>
        /// The user's saved job list filter, loaded in LoadSettingsAndPermissions. Counts never
        /// query with it directly. They build fresh filters and read only its assignee ids (job
        /// user, job company, capital work user and company) as overrides or fallbacks.
        /// SetCurrentRoleAndFiltering writes the role id into it.
        /// </summary>
        private readonly JobAndCapitalWorkFilter _jobAndCapitalWorkFilter = new JobAndCapitalWorkFilter();
        /// <summary>
        /// The saved inspection list filter. Only its AssignedUserID and AssignedCompanyId feed the
        /// dashboard's inspection counts, and the role logic may replace AssignedUserID.
        /// </summary>
        private readonly InspectionFilter _inspectionFilter = new InspectionFilter();
        /// <summary>
        /// Maps each activity type to its row position, filled in the constructor.
        /// GetJobTypeCountViewModels indexes it directly, so it must hold every activity type that
        /// a top-level job type can carry.
        /// </summary>
        private Dictionary<DatabaseValue.ActivityType, int> _activityTypeSortOrder = new Dictionary<DatabaseValue.ActivityType, int>();

        /// <summary>
        /// Holding the token keeps the subscription alive. MvvmCross messenger subscriptions end
        /// once their token is no longer referenced.
        /// </summary>
        private readonly MvxSubscriptionToken _syncMessageSubscription;

        /// <summary>
        /// A public delegate field rather than an event. Job list and inspection list navigation
        /// invoke it after preparing the destination. SetJobSectionCounts copies its current value
        /// into each section, so sections built earlier keep the handler they were given.
        /// </summary>
        public EventHandler<HomeViewModelNavigationRequestEventArgs> HomeNavigationRequest;

        /// <summary>
        /// Raised by SetProfilePicturePath when the photo file name is unchanged, so the view can
        /// reload an image whose file was overwritten under the same name.
        /// </summary>
        public EventHandler ReloadProfileImage;

        /// <summary>
        /// Maps an inspection type id to the company or user chosen as that form card's assignee. A
        /// missing key means all users. It is rebuilt from the saved setting in
        /// LoadSettingsAndPermissions and kept in step with that setting by
        /// FormFilterAssignedCompanyOrUserChanged.
        /// </summary>
        private readonly Dictionary<int, CompanyOrSystemUser> _formFilterAssignedCompaniesOrUsers = new Dictionary<int, CompanyOrSystemUser>();

        /// <summary>
        /// Contract, council and asset ids to exclude, read from the "Preferred ..." settings and
        /// passed as the Not...Ids of the filters. _notContractIds being null is how
        /// SetNonJobTypeCounts detects that settings have not been loaded yet.
        /// </summary>
        private List<int> _notContractIds;
        private List<int> _notCouncilIds;
        private List<int> _notAssetIds;
        /// <summary>
        /// Ids of the contracts returned for this company and user with non-preferred contracts
        /// filtered out. These ids scope the job type rows, the surveillance and module inspection
        /// types, and the timesheet queries. The field stays null if LoadContractData fails before
        /// assigning it.
        /// </summary>
        private List<int> _visibleContractIds;

        /// <summary>
        /// Shift start and end times from settings, null when absent. Every call to
        /// FromToDate.ForValues receives them together with the range.
        /// </summary>
        private TimeSpan? _shiftStart;
        private TimeSpan? _shiftEnd;

        /// <summary>
        /// Surveillance inspection types that passed both permission checks in
        /// LoadSurveillanceData. The surveillance filters are built from this list.
        /// </summary>
        private List<InspectionType> _surveillanceInspectionTypes;
        /// <summary>
        /// User ids allowed as assumed roles, rebuilt on each LoadPermissions run from the "Allow
        /// Assumed Roles" setting. ChangeRole and the CanChangeRole check both query role users
        /// against this list.
        /// </summary>
        private List<int> _allowedRoleIDs = new List<int>();

        /// <summary>
        /// Restrictions derived from negated permissions. They stay null until LoadPermissions
        /// runs, and every reader compares them with == true, so null behaves like "not
        /// restricted".
        /// </summary>
        private bool? _jobAssignedToMyCompanyOnly;
        private bool? _inspectionsAssignedToMyCompanyOnly;
        private bool? _capitalWorkAssignedToMyCompanyOnly;
        private bool? _jobsAssignedToMeOnly;
        /// <summary>
        /// When set, job counts follow the chosen assignee even without a role. It starts false and
        /// is read from settings in LoadSettingsAndPermissions.
        /// </summary>
        private bool _jobCountsFilteredByUser;
        /// <summary>
        /// Starts true, so inspection counts taken before LoadSettingsAndPermissions runs are
        /// filtered to the chosen assignee or the current user. The setting read later defaults to
        /// false.
        /// </summary>
        private bool _inspectionCountsFilteredByUser = true;

        private bool? _inspectionsAssignedToMeOnly;
        private bool? _capitalWorkAssignedToMeOnly;

        /// <summary>
        /// Read at the start of each SetNonJobTypeCounts run. While it is false, every ETS count
        /// and ETS list command adds the open-job type filter.
        /// </summary>
        private bool _countCompleteEts;

        /// <summary>
        /// Company and contract pairs that inter-company permission branches allow viewing, one
        /// list per record kind. Each is null when the permission service returns null and is
        /// passed into filters as-is.
        /// </summary>
        private List<CompanyIdContractId> _jobCompanyIdContractIds;
        private List<CompanyIdContractId> _inspectionCompanyIdContractIds;
        private List<CompanyIdContractId> _capitalWorkCompanyIdContractIds;
        private List<CompanyIdContractId> _capitalWorkTaskCompanyIdContractIds;

        /// <summary>
        /// When true (the default), the scheduled inspection count drops its start date bound, so
        /// incomplete inspections planned before the range are still counted.
        /// </summary>
        private bool _overdueScheduledInspectionCount;

        /// <summary>
        /// The source for the newest SetNonJobTypeCounts run. The next run cancels it before
        /// replacing it.
        /// </summary>
        private CancellationTokenSource _setAllCountsCancellationToken;

        /// <summary>
        /// Passed to the settings menu when it opens. No code in this class assigns it.
        /// </summary>
        public HomeViewModel HomeViewModel { get; set; }

        private string _companyName;
        /// <summary>
        /// Returns "-" only while the field is null. SetUserAndCompanyInfo stores an empty string
        /// when the company is missing, so the dash shows only before the first load or after a
        /// failed one.
        /// </summary>
        public string CompanyName
        {
            get => _companyName ?? "-";
            set => SetProperty(ref _companyName, value);
        }

        private string _userFullName;
        /// <summary>
        /// Same null-to-dash rule as CompanyName. A missing user record produces an empty string
        /// rather than a dash.
        /// </summary>
        public string UserFullName
        {
            get => _userFullName ?? "-";
            set => SetProperty(ref _userFullName, value);
        }

        private string _userInitials;
        /// <summary>
        /// Empty while a profile photo exists. Otherwise it holds the first letters of the first
        /// and last names.
        /// </summary>
        public string UserInitials
        {
            get => _userInitials;
            set => SetProperty(ref _userInitials, value);
        }

        private string _userProfilePicturePath;
        /// <summary>
        /// Holds a file name made of the photo id and extension, for example "42.jpg", not a
        /// directory path. Null means there is no photo, and only then does SetUserAndCompanyInfo
        /// fill UserInitials.
        /// </summary>
        public string UserProfilePictureFilename
        {
            get => _userProfilePicturePath;
            set => SetProperty(ref _userProfilePicturePath, value);
        }

        private bool _canChangeRole = true;

        /// <summary>
        /// Starts true and is set in LoadPermissions to whether at least one allowed, active role
        /// user exists in this company.
        /// </summary>
        public bool CanChangeRole
        {
            get => _canChangeRole;
            set => SetProperty(ref _canChangeRole, value);
        }

        private string _currentRoleName;
        /// <summary>
        /// Null means no assumed role. CurrentRoleSelected and NoRoleSelected derive from it, so
        /// the setter raises both. Several filter builders branch on these flags to choose the
        /// assignee.
        /// </summary>
        public string CurrentRoleName
        {
            get => _currentRoleName;
            set
            {
                SetProperty(ref _currentRoleName, value);
                RaisePropertyChanged(() => CurrentRoleSelected);
                RaisePropertyChanged(() => NoRoleSelected);
            }
        }

        public bool CurrentRoleSelected => CurrentRoleName != null;
        public bool NoRoleSelected => CurrentRoleName == null;

        private JobAssignedColumnHeader _assignedColumnHeader;
        /// <summary>
        /// Always replaced with a new object rather than changed in place, so SetProperty sees a
        /// different reference and notifies the view.
        /// </summary>
        public JobAssignedColumnHeader AssignedColumnHeader
        {
            get => _assignedColumnHeader;
            set => SetProperty(ref _assignedColumnHeader, value);
        }

        /// <summary>
        /// Role true shows that a role drives the column. When Role is false or null, Initials show
        /// a separately chosen assignee, or nothing.
        /// </summary>
        public class JobAssignedColumnHeader
        {
            public bool? Role { get; set; }
            public string Initials { get; set; }
        }

        private bool _showUnassignedJobCounts = true;
        /// <summary>
        /// Set in LoadPermissions from the right to view jobs assigned to others. It also gates the
        /// unassigned capital works and ETS cards, hence the extra notifications.
        /// </summary>
        public bool ShowUnassignedJobCounts
        {
            get => _showUnassignedJobCounts;
            set
            {
                SetProperty(ref _showUnassignedJobCounts, value);
                RaisePropertyChanged(() => ShowCapitalWorksUnassigned);
                RaisePropertyChanged(() => ShowEtsUnassigned);
            }
        }

        private bool _showFlaggedJobCounts = true;
        /// <summary>
        /// Starts true and gates the ETS flagged card together with ShowEtsCounts.
        /// </summary>
        public bool ShowFlaggedJobCounts
        {
            get => _showFlaggedJobCounts;
            set
            {
                SetProperty(ref _showFlaggedJobCounts, value);
                RaisePropertyChanged(() => ShowEtsFlagged);
            }
        }

        /// <summary>
        /// The displayed job type rows. The overdue, scheduled overdue and ETS open-job filters
        /// iterate this collection, so they use whatever rows UpdateJobTypeCounts last swapped in.
        /// Before that the collection is empty.
        /// </summary>
        private MvxObservableCollection<JobTypeCountViewModel> _jobTypeCounts = new MvxObservableCollection<JobTypeCountViewModel>();
        public MvxObservableCollection<JobTypeCountViewModel> JobTypeCounts
        {
            get => _jobTypeCounts;
            set => SetProperty(ref _jobTypeCounts, value);
        }

        private string _capitalWorksCountAssigned;
        /// <summary>
        /// Counts are strings so they can show "-" while a query runs, the number when it finishes,
        /// or stay at "-" when the query fails.
        /// </summary>
        public string CapitalWorksAssignedCount
        {
            get => _capitalWorksCountAssigned;
            set => SetProperty(ref _capitalWorksCountAssigned, value);
        }

        private string _capitalWorksCount;
        public string CapitalWorksCount
        {
            get => _capitalWorksCount;
            set => SetProperty(ref _capitalWorksCount, value);
        }

        private bool _showCapitalWorksCounts;
        /// <summary>
        /// Set from the capital work "Device - View" permission in LoadPermissions.
        /// </summary>
        public bool ShowCapitalWorksCounts
        {
            get => _showCapitalWorksCounts;
            set
            {
                SetProperty(ref _showCapitalWorksCounts, value);
                RaisePropertyChanged(() => ShowCapitalWorksUnassigned);
            }
        }

        /// <summary>
        /// Derived flag. Both source setters raise its change.
        /// </summary>
        public bool ShowCapitalWorksUnassigned => ShowCapitalWorksCounts && ShowUnassignedJobCounts;

        private string _etsCountAssigned;
        /// <summary>
        /// The ETS getters return "-" for null, while the capital works and job counts have no such
        /// fallback. ClearAll stores "", which the getter returns as-is.
        /// </summary>
        public string EtsAssignedCount
        {
            get => _etsCountAssigned ?? "-";
            set => SetProperty(ref _etsCountAssigned, value);
        }

        private string _etsCount;
        public string EtsCount
        {
            get => _etsCount ?? "-";
            set => SetProperty(ref _etsCount, value);
        }

        private string _etsFlaggedCount;
        public string EtsFlaggedCount
        {
            get => _etsFlaggedCount ?? "-";
            set => SetProperty(ref _etsFlaggedCount, value);
        }

        private bool _showEtsCounts;
        /// <summary>
        /// Set in LoadContractData from the "ShowETS" contract setting.
        /// </summary>
        public bool ShowEtsCounts
        {
            get => _showEtsCounts;
            set
            {
                SetProperty(ref _showEtsCounts, value);
                RaisePropertyChanged(() => ShowEtsUnassigned);
                RaisePropertyChanged(() => ShowEtsFlagged);
            }
        }

        public bool ShowEtsUnassigned => ShowEtsCounts && ShowUnassignedJobCounts;
        public bool ShowEtsFlagged => ShowEtsCounts && ShowFlaggedJobCounts;

        private string _overdueCount;
        /// <summary>
        /// Unlike other counts, this one is null while its query runs, because SetOverdueCount asks
        /// SetJobCount for a null placeholder.
        /// </summary>
        public string OverdueCount
        {
            get => _overdueCount;
            set => SetProperty(ref _overdueCount, value);
        }

        private string _scheduledOverdueCount;
        /// <summary>
        /// Same null placeholder rule as OverdueCount.
        /// </summary>
        public string ScheduledOverdueCount
        {
            get => _scheduledOverdueCount;
            set => SetProperty(ref _scheduledOverdueCount, value);
        }

        private RangeValue _inspectionRange;
        /// <summary>
        /// Supplies the date bounds for the scheduled, created and completed inspection counts and
        /// their lists. It is restored from settings in LoadSettingsAndPermissions and changed
        /// through InspectionRangeCommand.
        /// </summary>
        public RangeValue InspectionRange
        {
            get => _inspectionRange;
            set
            {
                SetProperty(ref _inspectionRange, value);
                RaisePropertyChanged(() => InspectionRangeTitle);
            }
        }

        /// <summary>
        /// Null until a range has been set.
        /// </summary>
        public string InspectionRangeTitle => _inspectionRange?.TitleText;

        private RangeValue _surveillanceRange;
        /// <summary>
        /// Supplies the date bounds for the three surveillance counts and their lists. It is
        /// changed only through SurveillanceRangeCommand or the settings restore.
        /// </summary>
        public RangeValue SurveillanceRange
        {
            get => _surveillanceRange;
            set
            {
                SetProperty(ref _surveillanceRange, value);
                RaisePropertyChanged(() => SurveillanceRangeTitle);
            }
        }

        public string SurveillanceRangeTitle => _surveillanceRange?.TitleText;

        private string _jobScheduledCount;
        public string JobScheduledCount
        {
            get => _jobScheduledCount;
            set => SetProperty(ref _jobScheduledCount, value);
        }

        private string _jobCreatedCount;
        public string JobCreatedCount
        {
            get => _jobCreatedCount;
            set => SetProperty(ref _jobCreatedCount, value);
        }

        private string _jobCompletedCount;
        public string JobCompletedCount
        {
            get => _jobCompletedCount;
            set => SetProperty(ref _jobCompletedCount, value);
        }

        private string _inspectionScheduledCount;
        public string InspectionScheduledCount
        {
            get => _inspectionScheduledCount;
            set => SetProperty(ref _inspectionScheduledCount, value);
        }

        private string _inspectionCreatedCount;
        public string InspectionCreatedCount
        {
            get => _inspectionCreatedCount;
            set => SetProperty(ref _inspectionCreatedCount, value);
        }

        private string _inspectionCompletedCount;
        public string InspectionCompletedCount
        {
            get => _inspectionCompletedCount;
            set => SetProperty(ref _inspectionCompletedCount, value);
        }

        private string _surveillanceTerm;
        /// <summary>
        /// The configured term for surveillance, set in LoadSurveillanceData.
        /// </summary>
        public string SurveillanceTerm
        {
            get => _surveillanceTerm;
            set => SetProperty(ref _surveillanceTerm, value);
        }

        private bool _showSurveillance;
        /// <summary>
        /// False until LoadSurveillanceData finds at least one permitted surveillance type.
        /// ClearAll also resets it to false.
        /// </summary>
        public bool ShowSurveillance
        {
            get => _showSurveillance;
            set => SetProperty(ref _showSurveillance, value);
        }

        private string _surveillanceScheduledCount;
        public string SurveillanceScheduledCount
        {
            get => _surveillanceScheduledCount;
            set => SetProperty(ref _surveillanceScheduledCount, value);
        }

        private string _surveillanceCreatedCount;
        public string SurveillanceCreatedCount
        {
            get => _surveillanceCreatedCount;
            set => SetProperty(ref _surveillanceCreatedCount, value);
        }

        private string _surveillanceCompletedCount;
        public string SurveillanceCompletedCount
        {
            get => _surveillanceCompletedCount;
            set => SetProperty(ref _surveillanceCompletedCount, value);
        }

        /// <summary>
        /// The key is "U" plus the user id, or "C" plus the company id. This is the same prefix
        /// format that is saved under "Inspection Form Assigned Filter" and parsed back in
        /// LoadSettingsAndPermissions.
        /// </summary>
        public TextDropDownFilterViewModel<string, CompanyOrSystemUser> CompanyOrUserTextFilterViewModel { get; }
            = new TextDropDownFilterViewModel<string, CompanyOrSystemUser>(
                u => u.Company == null ? $"U{u.SystemUser?._id}" : $"C{u.Company._id}");

        public TextDropDownFilterViewModel<int, SystemUser> SystemUserTextFilterViewModel { get; }
            = new TextDropDownFilterViewModel<int, SystemUser>(u => u._id);

        private List<CompanyOrSystemUser> _companiesAndUsers;
        /// <summary>
        /// Filled by LoadUsers with "All users" first and the current user next. Form cards take a
        /// copy of this list when they are created, so later reloads do not change existing cards.
        /// </summary>
        public List<CompanyOrSystemUser> CompaniesAndUsers
        {
            get => _companiesAndUsers;
            set
            {
                SetProperty(ref _companiesAndUsers, value);
                RaisePropertyChanged(() => CompaniesAndUsersArray);
            }
        }

        /// <summary>
        /// A new array is built on every read, and it is null while the list is null.
        /// </summary>
        public CompanyOrSystemUser[] CompaniesAndUsersArray => CompaniesAndUsers?.ToArray();

        /// <summary>
        /// The form module cards. SetInspectionTypeModulesCounts reuses existing entries by
        /// inspection type id before replacing the whole contents.
        /// </summary>
        private MvxObservableCollection<InspectionTypeFormViewModel> _inspectionTypeForms = new MvxObservableCollection<InspectionTypeFormViewModel>();
        public MvxObservableCollection<InspectionTypeFormViewModel> InspectionTypeForms
        {
            get => _inspectionTypeForms;
            set => SetProperty(ref _inspectionTypeForms, value);
        }

        /// <summary>
        /// The all-jobs section followed by one section per custom job filter, rebuilt on every
        /// SetJobSectionCounts call.
        /// </summary>
        private MvxObservableCollection<DashboardJobSectionViewModel> _dashboardJobSections = new MvxObservableCollection<DashboardJobSectionViewModel>();
        public MvxObservableCollection<DashboardJobSectionViewModel> DashboardJobSections
        {
            get => _dashboardJobSections;
            set => SetProperty(ref _dashboardJobSections, value);
        }

        private string _timesheetCardTitle;
        /// <summary>
        /// For example "My Timesheets" when the configured timesheet term is "Timesheet".
        /// </summary>
        public string TimesheetCardTitle
        {
            get => _timesheetCardTitle;
            set => SetProperty(ref _timesheetCardTitle, value);
        }

        private bool _showTimesheetCounts;
        /// <summary>
        /// False when the card setting is off or no timesheet type qualifies. UpdateTimesheetCounts
        /// sets it to true only after building the rows.
        /// </summary>
        public bool ShowTimesheetCounts
        {
            get => _showTimesheetCounts;
            set => SetProperty(ref _showTimesheetCounts, value);
        }

        /// <summary>
        /// Headers count too, so any sum row makes this true. Neither flag raises its own change,
        /// so UpdateTimesheetCounts raises both after replacing the rows.
        /// </summary>
        public bool AnyTimesheetsDuringPeriod => TimesheetCounts.Any();
        public bool NotAnyTimesheetsDuringPeriod => !AnyTimesheetsDuringPeriod;


        /// <summary>
        /// Header and row view models for the timesheet card, in display order: a header, then the
        /// rows of that group.
        /// </summary>
        private ThreadSafeObservableCollection<ITimesheetCountViewModel> _timesheetCounts = new ThreadSafeObservableCollection<ITimesheetCountViewModel>();
        public ThreadSafeObservableCollection<ITimesheetCountViewModel> TimesheetCounts
        {
            get => _timesheetCounts;
            set => SetProperty(ref _timesheetCounts, value);
        }

        private RangeValue _timesheetRange;
        public RangeValue TimesheetRange
        {
            get => _timesheetRange;
            set
            {
                SetProperty(ref _timesheetRange, value);
                RaisePropertyChanged(() => TimesheetRangeTitle);
            }
        }

        public string TimesheetRangeTitle => _timesheetRange?.TitleText;

        /// <summary>
        /// Looks up the ETS term from the container on every read. The value is not cached.
        /// </summary>
        public string EtsTerm => Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.ETS);

        /// <summary>
        /// Every read returns a new array of new RangeValue objects. The Custom picker writes dates
        /// into the instance it receives, and those dates do not carry over to the next read.
        /// </summary>
        public RangeValue[] RangeValues => new[]
        {
            RangeValue.FromDateDuration(DateDuration.Today),
            RangeValue.FromDateDuration(DateDuration.Shift),
            RangeValue.FromDateDuration(DateDuration.ThisWeek),
            RangeValue.FromDateDuration(DateDuration.ThisMonth),
            RangeValue.FromDateDuration(DateDuration.NextWeek),
            RangeValue.FromDateDuration(DateDuration.Custom)
        };

        /// <summary>
        /// Stores the dependencies, sets the row order of the activity types and subscribes to sync
        /// messages. No data is loaded until ViewCreated.
        /// </summary>
        public DashboardViewModel(IAssetTypeService assetTypeService, ICompanyService companyService, ICompanyContractService companyContractService,
            ICompanyOrSystemUserService companyOrUserService, IContractService contractService, IReadableRepositoryAsync<ContractCustomJobFilter> contractCustomJobFilterRepository,
            IReadableRepositoryAsync<ContractJobType> contractJobTypeRepository, IReadableRepositoryAsync<ContractSetting> contractSettingRepository,
            IReadableRepositoryAsync<CustomJobFilter> customJobFilterRepository, IReadableRepositoryAsync<JobType> jobTypeRepository,
            ICrashReportingService crashReportingService, IDbSettingService dbSettingService, IInspectionForListService inspectionForListService,
            IInspectionTypeService inspectionTypeService, IJobForListService jobForListService, ILogService logService, IMvxMessenger messenger,
            IMvxNavigationService navigationService, IWritableRepositoryAsync<Notification> notificationRepository, IPermissionsService permissionsService,
            IWritableRepositoryAsync<Photo> photoRepository, ISettingsService settingsService, ITerminologyService termService,
            ITimesheetItemService timesheetItemService, IReadableRepositoryAsync<TimesheetType> timesheetTypeRepository, IUserService userService,
            IUserDialogs userDialogService)
        {
            _assetTypeService = assetTypeService;
            _companyService = companyService;
            _companyContractService = companyContractService;
            _companyOrUserService = companyOrUserService;
            _contractService = contractService;
            _contractCustomJobFilterRepository = contractCustomJobFilterRepository;
            _contractJobTypeRepository = contractJobTypeRepository;
            _contractSettingRepository = contractSettingRepository;
            _customJobFilterRepository = customJobFilterRepository;
            _jobTypeRepository = jobTypeRepository;
            _crashReportingService = crashReportingService;
            _dbSettingService = dbSettingService;
            _inspectionForListService = inspectionForListService;
            _inspectionTypeService = inspectionTypeService;
            _jobForListService = jobForListService;
            _logService = logService;
            _messenger = messenger;
            _navigationService = navigationService;
            _notificationRepository = notificationRepository;
            _permissionsService = permissionsService;
            _photoRepository = photoRepository;
            _settingsService = settingsService;
            _termService = termService;
            _timesheetItemService = timesheetItemService;
            _timesheetTypeRepository = timesheetTypeRepository;
            _userService = userService;
            _userDialogService = userDialogService;

            _crashReportingService.RecordAction("DashboardViewModel");

            // The values are OrderBy keys for the job type rows. Lower numbers are listed first.
            _activityTypeSortOrder.Add(DatabaseValue.ActivityType.Routine, 0);
            _activityTypeSortOrder.Add(DatabaseValue.ActivityType.Hazard, 1);
            _activityTypeSortOrder.Add(DatabaseValue.ActivityType.Provisional, 2);
            _activityTypeSortOrder.Add(DatabaseValue.ActivityType.PreApproved, 3);
            _activityTypeSortOrder.Add(DatabaseValue.ActivityType.Programmed, 4);

            _syncMessageSubscription = _messenger.Subscribe<SyncMessage>(OnSyncMessage);
        }

        /// <summary>
        /// Steps run in order because each depends on the previous one: users, then contracts, then
        /// job type rows, then settings and permissions, then the counts.
        /// </summary>
        public override async void ViewCreated()
        {
            base.ViewCreated();

            _crashReportingService.RecordAction("DashboardViewModel - ViewCreated", nameof(DashboardViewModel));

            // Blocks the three range commands until the last load step below has finished.
            _loading = true;

            await _logService.AddLog(LogLevel.Verbose, LogName, "ViewCreated called");

            // Users load first so that saved form assignee filters can be resolved against
            // CompaniesAndUsers.
            await LoadUsers();

            await LoadContractData();

            // The rows are built before settings load because LoadSettingsAndPermissions builds
            // the saved per-type filters from them.
            var jobTypeCounts = await GetJobTypeCountViewModels();

            await LoadSettingsAndPermissions(jobTypeCounts);

            // User and company info is loaded after settings so that the role header set during
            // settings is already in place. ViewAppeared loads this info again on every
            // appearance.
            await SetUserAndCompanyInfo();

            // Counts need the permission flags, company/contract pairs and assignee from the
            // settings step, so they run after it.
            await UpdateJobTypeCounts(jobTypeCounts);

            // The timesheet card needs _visibleContractIds and the restored TimesheetRange, both
            // loaded above.
            await UpdateTimesheetCounts();

            // Surveillance types load last. Until then ShowSurveillance is false and the
            // surveillance type list is null.
            await LoadSurveillanceData();

            // Re-enables the range commands after every step has finished.
            _loading = false;
        }

        /// <summary>
        /// Runs each time the screen appears. It refreshes user info and re-applies the saved role
        /// to the filters and the header, but recomputes no counts itself.
        /// </summary>
        public override async void ViewAppeared()
        {
            base.ViewAppeared();

            await SetUserAndCompanyInfo();

            // A role removed or deactivated elsewhere is dropped from settings here, before the
            // user acts on this screen.
            await SetCurrentRoleAndFiltering();

            // Opening locks on forms are reset each time the screen appears so every form can be
            // opened again.
            InspectionTypeForms.ToList().ForEach(form => form.ResetOpeningLock());
        }

        /// <summary>
        /// Loads the company name, the profile photo and the user's name. An exception is logged,
        /// and properties set before the failing step keep their new values.
        /// </summary>
        private async Task SetUserAndCompanyInfo()
        {
            try
            {
                // Cleared first so initials from an earlier user or photo state do not show beside
                // a new photo.
                UserInitials = string.Empty;

                var company = await _companyService.Repository.FindAsync(_settingsService.CompanyId);
                CompanyName = company?.Name ?? "";

                // Only an Active photo row whose source is this user's SystemUser record counts as
                // the profile picture.
                var photo = await _photoRepository.FindAsync(photo => photo.SourceTableID == App.UserID &&
                    photo.SourceTableName == "SystemUser" && photo.Status == (int)DatabaseValue.Status.Active);

                // Sets or clears UserProfilePictureFilename. The initials logic below depends on
                // the result.
                SetProfilePicturePath(photo);

                var photoService = Mvx.IoCProvider.Resolve<IPhotoService>();
                // If the photo record exists but its file is missing, the file is downloaded and
                // the image bindings are refreshed when it finishes.
                if (!UserProfilePictureFilename.IsNullOrEmpty() && !photoService.PhotoExists(photo))
                {
                    // A null second argument is passed. The callback refreshes both image bindings
                    // whatever the download result.
                    await photoService.DownloadPhoto(photo, null, result =>
                    {
                        RaisePropertyChanged(() => UserProfilePictureFilename);
                        RaisePropertyChanged(() => UserInitials);
                    });
                }

                // A missing user record leaves both names empty, so UserFullName becomes "" and
                // the initials stay empty.
                var systemUser = await _userService.Repository.FindAsync(App.UserID);

                // For example "Ann" and "" give "Ann", and "" and "Lee" give "Lee", with no stray
                // space.
                var firstName = systemUser?.Firstname ?? "";
                var lastName = systemUser?.Lastname ?? "";
                // A space is added only when both names exist, for example "Ann Lee", or just
                // "Ann".
                UserFullName = $"{firstName}{(firstName != "" && lastName != "" ? " " : "")}{lastName}";

                // Initials are shown only when there is no profile photo, for example "AL".
                if (UserProfilePictureFilename == null)
                    UserInitials = $"{(systemUser?.Firstname?.Length > 0 ? systemUser?.Firstname.Substring(0, 1) : "")}{(systemUser?.Lastname?.Length > 0 ? systemUser?.Lastname.Substring(0, 1) : "")}";
            }
            catch (Exception ex)
            {
                // Failures are logged as critical and not shown to the user.
                await _logService.AddLog(LogLevel.Critical, LogName, "Failed to load user and company info", ex);
            }
        }

        /// <summary>
        /// Updates the displayed file name from a photo row. A null photo clears the file name but
        /// does not rebuild initials. SetUserAndCompanyInfo does that after calling here.
        /// </summary>
        public void SetProfilePicturePath(Photo profilePhoto)
        {
            _crashReportingService.RecordAction("DashboardViewModel - SetProfilePicturePath", nameof(DashboardViewModel));

            if (profilePhoto == null)
            {
                UserProfilePictureFilename = null;
                return;
            }

            // Initials are cleared whenever a photo exists, so the photo shows instead.
            UserInitials = string.Empty;

            // For example, photo id 42 with extension ".jpg" gives "42.jpg".
            var newPath = $"{profilePhoto._id}{profilePhoto.FileExtension}";

            // Setting the same path again would not raise a change, so the image is reloaded
            // explicitly to pick up a replaced file.
            if (newPath == UserProfilePictureFilename)
            {
                // Raising the change by hand is needed here because SetProperty skips equal
                // values.
                RaisePropertyChanged(() => UserProfilePictureFilename);
                ReloadProfileImage?.Invoke(this, new EventArgs());
            }
            else
            {
                // A new name raises the change through SetProperty.
                UserProfilePictureFilename = newPath;
            }
        }




        /// <summary>
        /// Blanks the displayed names and most counts and hides surveillance. OverdueCount,
        /// ScheduledOverdueCount, the surveillance counts, the timesheet rows and the loaded
        /// settings fields are left as they are.
        /// </summary>
        public void ClearAll()
        {
            CompanyName = "";
            UserFullName = "";
            UserInitials = "";
            CapitalWorksAssignedCount = "";
            CapitalWorksCount = "";
            EtsAssignedCount = "";
            EtsFlaggedCount = "";
            JobScheduledCount = "";
            JobCreatedCount = "";
            JobCompletedCount = "";
            InspectionScheduledCount = "";
            InspectionCreatedCount = "";
            InspectionCompletedCount = "";
            EtsCount = "";

            ShowSurveillance = false;

            // The rows stay in place with their ids and filters. Only their three count strings
            // are emptied.
            if (JobTypeCounts != null)
            {
                foreach (var jobTypeCountViewModel in JobTypeCounts)
                {
                    jobTypeCountViewModel.TotalCount = string.Empty;
                    jobTypeCountViewModel.AssignedCount = string.Empty;
                    jobTypeCountViewModel.FlaggedCount = string.Empty;
                }
            }
        }

        /// <summary>
        /// Sets ShowEtsCounts, the visible contract ids and the contract exclusion list. Any
        /// failure is logged and the fields keep their earlier values.
        /// </summary>
        public async Task LoadContractData()
        {
            _crashReportingService.RecordAction("DashboardViewModel - LoadContractData", nameof(DashboardViewModel));

            try
            {
                // Read before the contract query, so ETS card visibility is set even if that query
                // fails.
                await LoadContractSetting("ShowETS", show => ShowEtsCounts = show);

                // FilterOutNotPreferred removes non-preferred contracts from this visible list.
                // _notContractIds separately supplies the exclusion ids that filters use.
                var contracts = await _contractService.GetContracts(new ContractFilter
                {
                    CompanyId = App.CompanyID,
                    UserId = App.UserID,
                    FilterOutNotPreferred = true
                });

                // Only the ids are kept. The contract objects are not stored.
                _visibleContractIds = contracts.Select(contract => contract._id).ToList();
                // The default is "0" when the setting is absent.
                _notContractIds = await _dbSettingService.GetIDList("Preferred Contracts", "0");
            }
            catch (Exception exception)
            {
                // The crash report action comes first, then the error log.
                _crashReportingService.RecordAction("DashboardViewModel - LoadContractData failed", nameof(DashboardViewModel));

                await _logService.AddLog(LogLevel.Critical, LogName, "Failed to load contract settings", exception);
            }
        }

        /// <summary>
        /// Looks up active contract setting rows by name and passes the combined result to the
        /// setter. With no rows, the setter receives false.
        /// </summary>
        private async Task LoadContractSetting(string setting, Action<bool> showProperty)
        {
            _crashReportingService.RecordAction("DashboardViewModel - LoadContractSetting", nameof(DashboardViewModel));

            var rows = await _contractSettingRepository.WhereAsync(cs => cs.Name == setting && cs.Status == (int)DatabaseValue.Status.Active);
            // The setting is on if any active row parses as true. Missing or unparsable values
            // count as false.
            showProperty(rows.Any(row =>
            {
                // bool.TryParse ignores case and surrounding whitespace, so " True " counts as
                // true and "yes" counts as false.
                bool.TryParse(row.Value ?? "false", out var show);
                return show;
            }));
        }

        /// <summary>
        /// Builds one row per top-level active job type linked to a visible contract. It does not
        /// compute counts; UpdateJobTypeCounts does that.
        /// </summary>
        public async Task<List<JobTypeCountViewModel>> GetJobTypeCountViewModels()
        {
            _crashReportingService.RecordAction("DashboardViewModel - GetJobTypeCountViewModels", nameof(DashboardViewModel));

            // This needs _visibleContractIds from LoadContractData, so ViewCreated loads contract
            // data before building job type rows.
            var contractJobTypesList = await _contractJobTypeRepository.WhereAsync(cjt => _visibleContractIds.Contains(cjt.ContractID) &&
                cjt.Status == (int)DatabaseValue.Status.Active);

            // Distinct, because several contracts can link the same job type.
            var jobTypeIDs = contractJobTypesList.ConvertAll(cjt => cjt.JobTypeID).Distinct().ToList();
            // Only active job types are kept, so an inactive child or hazard-linked type adds
            // nothing to any row.
            var jobTypes = await _jobTypeRepository.WhereAsync(cjt => cjt.Status == (int)DatabaseValue.Status.Active && jobTypeIDs.Contains(cjt._id));

            var jobTypeCounts = new List<JobTypeCountViewModel>();
            // All active companies are loaded once to find abbreviations for duplicate names.
            var companies = await _companyService.Repository.WhereAsync(c => c.Status == (int)DatabaseValue.Status.Active);

            foreach (var jobType in jobTypes)
            {
                // Only top-level job types get a dashboard row. Child types are folded into their
                // parent's FilteringJobTypeIDs in the else branch below.
                if (!jobType.ParentJobTypeID.HasValue)
                {
                    // At most one row is added per job type id.
                    var jobTypeCount = jobTypeCounts.Find(jtc => jtc.JobTypeID == jobType._id);
                    if (jobTypeCount == null)
                    {
                        var filteringJobTypeIDs = new List<int>() { jobType._id };
                        // A Hazard type counts the jobs of the types that point to it through
                        // HazardJobTypeID, not its own id. If no type points to it, it gets no
                        // row.
                        if ((DatabaseValue.ActivityType)jobType.ActivityType == DatabaseValue.ActivityType.Hazard)
                        {
                            // For example, a Hazard type 5 with visible types 8 and 9 whose
                            // HazardJobTypeID is 5 gets FilteringJobTypeIDs [8, 9]. The search is
                            // limited to jobTypes, so only visible active types are found.
                            filteringJobTypeIDs = jobTypes.Where(jt => jt.HazardJobTypeID == jobType._id).ToList()
                                .ConvertAll(jt => jt._id);

                            if (!filteringJobTypeIDs.Any())
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // Children are found only among visible active types. A row's ids are
                            // its own id plus those children, for example [3, 11, 12].
                            var childJobTypes = jobTypes.Where(jt => jt.ParentJobTypeID == jobType._id).ToList();
                            filteringJobTypeIDs.AddRange(childJobTypes.ConvertAll(jt => jt._id));
                        }

                        // Names are compared case-insensitively, ignoring trailing spaces. When
                        // two visible types share a name, each is labelled with its company
                        // abbreviation, for example "Potholes (ABC)".
                        var moreThanOne = jobTypes.Any(jt => jt._id != jobType._id && jt.Name.ToLower().TrimEnd() == jobType.Name.ToLower().TrimEnd());
                        // A null abbreviation is concatenated as empty text, giving a label such
                        // as "Potholes ()".
                        var companyAbbreviation = companies.Find(c => c._id == jobType.CompanyID)?.Abbreviation;

                        // The row holds no counts yet. They stay null until UpdateJobTypeCounts
                        // sets them.
                        jobTypeCount = new JobTypeCountViewModel()
                        {
                            JobTypeID = jobType._id,
                            FilteringJobTypeIDs = filteringJobTypeIDs,
                            ActivityType = (DatabaseValue.ActivityType)jobType.ActivityType,
                            IconColour = jobType.Colour,
                            SortOrder = _activityTypeSortOrder[(DatabaseValue.ActivityType)jobType.ActivityType],
                            Name = jobType.Name + (moreThanOne ? " (" + companyAbbreviation + ")" : string.Empty)
                        };

                        jobTypeCounts.Add(jobTypeCount);
                    }
                }
            }

            // Rows are ordered by activity type in this sequence: Routine, Hazard, Provisional,
            // PreApproved, Programmed.
            jobTypeCounts = jobTypeCounts.OrderBy(jt => jt.SortOrder).ToList();

            // OrderBy is stable, so rows of the same activity type keep the order the repository
            // returned.
            return jobTypeCounts;
        }

        /// <summary>
        /// Rows are swapped in only after all three counts for every type are computed.
        /// </summary>
        public async Task UpdateJobTypeCounts(List<JobTypeCountViewModel> jobTypeCounts)
        {
            // Each row's three queries run one after another, and rows are processed in list
            // order. The list passed in holds new row objects, so the screen keeps showing the old
            // rows meanwhile.
            foreach (var jobTypeCountViewModel in jobTypeCounts)
            {
                await SetAssignedCountForJobType(jobTypeCountViewModel);

                await SetFlaggedCountForJobType(jobTypeCountViewModel);

                await SetTotalCountForJobType(jobTypeCountViewModel);
            }

            // From here on, the overdue and ETS filters that iterate JobTypeCounts see the new
            // rows.
            JobTypeCounts.ReplaceWith(jobTypeCounts);
        }

        /// <summary>
        /// Loads exclusion lists, count settings, the saved job and inspection list filters,
        /// permissions, shift times, the three card ranges and the form assignee map.
        /// SetNonJobTypeCounts also calls it without rows when _notContractIds is still null.
        /// </summary>
        public async Task LoadSettingsAndPermissions(List<JobTypeCountViewModel> jobTypeCounts = null)
        {
            _crashReportingService.RecordAction("DashboardViewModel - LoadSettingsAndPermissions", nameof(DashboardViewModel));

            try
            {
                // Nothing is loaded while the database is closed. The fields keep their previous
                // values.
                var dbOpen = SQLiteConnection.IsOpen;
                if (!dbOpen)
                    return;

                // Called without rows, the currently shown rows are reused.
                if (jobTypeCounts == null)
                {
                    jobTypeCounts = JobTypeCounts.ToList();
                }

                // Councils are excluded only from job filters. Assets are excluded from both job
                // and inspection filters.
                _notCouncilIds = await _dbSettingService.GetIDList("Preferred Councils", "0");
                _notAssetIds = await _dbSettingService.GetIDList("Preferred Assets", "0");

                // Defaults to true when the setting is absent.
                _overdueScheduledInspectionCount = await _dbSettingService.GetBooleanValue("Overdue Scheduled Inspection Count", true);

                // Both default to false, which replaces the inspection flag's initial true.
                _jobCountsFilteredByUser = await _dbSettingService.GetBooleanValue("Dashboard Job Counts Filtered By User", false);
                _inspectionCountsFilteredByUser = await _dbSettingService.GetBooleanValue("Dashboard Inspection Counts Filtered By User", false);

                // One sub-filter per row, carrying the user's saved per-type list options. These
                // seed only the saved list filter. The counts build their own fixed sub-filters.
                var jobTypeFilters = new List<JobTypeSubFilter>();
                foreach (var jobTypeCount in jobTypeCounts)
                {
                    jobTypeFilters.Add(new JobTypeSubFilter
                    {
                        JobTypeIDs = jobTypeCount.FilteringJobTypeIDs,
                        ActivityType = jobTypeCount.ActivityType,
                        ShowSubmitted = jobTypeCount.ActivityType == DatabaseValue.ActivityType.Provisional ?
                            _settingsService.GetShowSubmittedJobsForJobTypeID(jobTypeCount.JobTypeID, _settingsService.GetDefaultSubmittedSetting()) : (bool?)null,

                        ShowApproved = jobTypeCount.ActivityType == DatabaseValue.ActivityType.Provisional ?
                            _settingsService.GetShowApprovedJobsForJobTypeID(jobTypeCount.JobTypeID, _settingsService.GetDefaultApprovedSetting()) : (bool?)null,

                        ShowFuture = jobTypeCount.ActivityType == DatabaseValue.ActivityType.Provisional ?
                            _settingsService.GetShowFutureJobsForJobTypeID(jobTypeCount.JobTypeID, _settingsService.GetDefaultFutureSetting()) : (bool?)null,

                        ShowOpen = jobTypeCount.ActivityType != DatabaseValue.ActivityType.Provisional ?
                            _settingsService.GetShowOpenJobsForJobTypeID(jobTypeCount.JobTypeID, _settingsService.GetDefaultOpenSettingForActivityType(jobTypeCount.ActivityType)) : (bool?)null,

                        ShowCompleted = _settingsService.GetShowCompletedJobsForJobTypeID(jobTypeCount.JobTypeID, _settingsService.GetDefaultCompletedSettingForActivityType(jobTypeCount.ActivityType)),

                        ShowNoAction = _settingsService.GetShowNoActionJobsForJobTypeID(jobTypeCount.JobTypeID, _settingsService.GetDefaultNoActionSettingForActivityType(jobTypeCount.ActivityType))
                    });
                }


                // Submitted, approved and future options apply only to Provisional types, and open
                // only to the other types. Completed and no-action apply to all types.
                _jobAndCapitalWorkFilter.LoadFromSettings(_settingsService, jobTypeFilters);

                // A saved assignee user shows their initials in the header. Role keeps its
                // previous value, and an unknown user id leaves the header unchanged.
                if (_jobAndCapitalWorkFilter.JobAssignedToUserId.HasValue)
                {
                    var assignedUser = await _userService.Repository.FindAsync(_jobAndCapitalWorkFilter.JobAssignedToUserId);
                    if (assignedUser != null)
                    {
                        // For example Ann Lee gives "AL", and an empty first name gives just "L".
                        AssignedColumnHeader = new JobAssignedColumnHeader
                        {
                            Role = AssignedColumnHeader?.Role,
                            Initials = $"{(string.IsNullOrEmpty(assignedUser.Firstname) ? "" : assignedUser.Firstname[0].ToString())}{(string.IsNullOrEmpty(assignedUser.Lastname) ? "" : assignedUser.Lastname[0].ToString())}"
                        };
                    }
                }

                // Only active asset types that allow inspections seed the saved inspection filter.
                var assetRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetType>>();
                var assetTypes = await assetRepository.WhereAsync(assetType => assetType.AllowInspections && assetType.Status == (int)DatabaseValue.Status.Active);

                await _inspectionFilter.LoadFromSettings(_settingsService, assetTypes, null);

                // This runs after both LoadFromSettings calls. A role that LoadPermissions applies
                // through SetCurrentRoleAndFiltering is therefore what remains in the filters.
                await LoadPermissions();

                // Null when the settings are absent.
                _shiftStart = await _dbSettingService.GetTimeSpan("ShiftStart");
                _shiftEnd = await _dbSettingService.GetTimeSpan("ShiftEnd");

                // The stored int is cast back to a DateDuration. Custom ranges also restore their
                // saved start and end dates.
                InspectionRange = RangeValue.FromDateDuration((DateDuration)_settingsService.DashboardInspectionDuration);

                // The title depends on StartDate and EndDate, which raise nothing when set
                // directly on the RangeValue.
                if (InspectionRange.Duration == DateDuration.Custom)
                {
                    InspectionRange.StartDate = _settingsService.DashboardInspectionStartDate;
                    InspectionRange.EndDate = _settingsService.DashboardInspectionEndDate;
                    await RaisePropertyChanged(() => InspectionRangeTitle);
                }

                // The surveillance and timesheet ranges are restored in the same way as the
                // inspection range.
                SurveillanceRange = RangeValue.FromDateDuration((DateDuration)_settingsService.DashboardSurveillanceDuration);
                if (SurveillanceRange.Duration == DateDuration.Custom)
                {
                    SurveillanceRange.StartDate = _settingsService.DashboardSurveillanceStartDate;
                    SurveillanceRange.EndDate = _settingsService.DashboardSurveillanceEndDate;
                    await RaisePropertyChanged(() => SurveillanceRangeTitle);
                }

                TimesheetRange = RangeValue.FromDateDuration((DateDuration)_settingsService.DashboardTimesheetDuration);

                if (TimesheetRange.Duration == DateDuration.Custom)
                {
                    TimesheetRange.StartDate = _settingsService.DashboardTimesheetStartDate;
                    TimesheetRange.EndDate = _settingsService.DashboardTimesheetEndDate;
                    await RaisePropertyChanged(() => TimesheetRangeTitle);
                }

                // Entries with an empty value, as saved when a form is reset to all users, have no
                // prefix and are skipped below.
                var formFilterAssigneds = await _dbSettingService.GetIdValueList("Inspection Form Assigned Filter");

                // The map is rebuilt from settings on every call, so an in-memory change survives
                // only if it was also saved.
                _formFilterAssignedCompaniesOrUsers.Clear();
                foreach (var formFilter in formFilterAssigneds)
                {
                    var isUser = false;
                    var companyOrUserIDString = string.Empty;

                    // Saved values look like "C12" for company 12 or "U7" for user 7. A value with
                    // neither prefix leaves the id string empty and is skipped below.
                    if (formFilter.Value.StartsWith("C"))
                    {
                        // TrimStart removes every leading "C", so "C12" gives "12".
                        isUser = false;
                        companyOrUserIDString = formFilter.Value.TrimStart('C');
                    }

                    if (formFilter.Value.StartsWith("U"))
                    {
                        isUser = true;
                        companyOrUserIDString = formFilter.Value.TrimStart('U');
                    }

                    // An entry is kept only if it has an inspection type ID, a numeric id, and a
                    // match in CompaniesAndUsers. LoadUsers must therefore run first, or every
                    // saved form filter is dropped.
                    if (formFilter.ID.HasValue && !companyOrUserIDString.IsNullOrEmpty() && int.TryParse(companyOrUserIDString, out var companyOrUserID))
                    {
                        var companyOrUser = CompaniesAndUsers?.FirstOrDefault(u =>
                        {
                            if (isUser && u.SystemUser?._id == companyOrUserID)
                            {
                                return true;
                            }

                            if (!isUser && u.Company?._id == companyOrUserID)
                            {
                                return true;
                            }

                            return false;
                        });

                        // A later entry for the same inspection type id overwrites an earlier one.
                        if (companyOrUser != null)
                            _formFilterAssignedCompaniesOrUsers[formFilter.ID.Value] = companyOrUser;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure leaves fields set before the throw at their new values and the rest at
                // their old ones.
                _crashReportingService.RecordAction("DashboardViewModel - LoadSettingsAndPermissions failed", nameof(DashboardViewModel));

                await _logService.AddLog(LogLevel.Critical, LogName, "Failed to load settings on dashboard", ex);
            }
        }

        /// <summary>
        /// Fills the restriction flags, the company/contract pairs, the unassigned and capital
        /// works card visibility, the allowed role list and CanChangeRole. It returns with nothing
        /// changed while the database is closed.
        /// </summary>
        private async Task LoadPermissions()
        {
            _crashReportingService.RecordAction("DashboardViewModel - LoadPermissions", nameof(DashboardViewModel));

            try
            {
                var dbOpen = SQLiteConnection.IsOpen;
                if (!dbOpen)
                    return;

                // Each permission here is stored negated. A flag that is true means the list is
                // restricted to the user's company or to the user.
                _jobAssignedToMyCompanyOnly = !await _permissionsService.IsUserAllowedByUsersCompany("Job", "Device - View Jobs Assigned To Other Companies");

                // App.CompanyID is the user's company, and the second argument is null for every
                // such call here.
                var jobInterCompanyPermissions = await _permissionsService.GetInterCompanyPermissionsForAction(App.CompanyID, null, "Job", "Device - View Jobs Assigned To Other Companies");
                // Only allowed branches are kept as company/contract pairs that may be viewed
                // across companies. A null permission result leaves the list null.
                _jobCompanyIdContractIds = jobInterCompanyPermissions?.Where(branch => branch.Allowed).ToList()
                    .ConvertAll(branch => new CompanyIdContractId
                    {
                        CompanyId = branch.CompanyId,
                        ContractId = branch.ContractId
                    });

                var viewNotAssignedToUserAllowed = await _permissionsService.IsUserAllowedByUsersCompany("Job", "Device - View Jobs Assigned To Others");
                // The same permission answer sets the unassigned card visibility, and its negation
                // sets the "only my jobs" restriction.
                ShowUnassignedJobCounts = viewNotAssignedToUserAllowed;

                _jobsAssignedToMeOnly = !viewNotAssignedToUserAllowed;

                // Inspections follow the same pattern as jobs: a company-only flag,
                // company/contract pairs and an "only mine" flag.
                _inspectionsAssignedToMyCompanyOnly = !await _permissionsService.IsUserAllowedByUsersCompany("Inspection", "Device - View Inspections Assigned To Other Companies");

                var inspectionInterCompanyPermissions = await _permissionsService.GetInterCompanyPermissionsForAction(App.CompanyID, null, "Inspection", "Device - View Inspections Assigned To Other Companies");
                _inspectionCompanyIdContractIds = inspectionInterCompanyPermissions?.Where(branch => branch.Allowed).ToList()
                    .ConvertAll(branch => new CompanyIdContractId
                    {
                        CompanyId = branch.CompanyId,
                        ContractId = branch.ContractId
                    });

                var inspectionViewNotAssignedToUserAllowed = await _permissionsService.IsUserAllowedByUsersCompany("Inspection", "Device - View Inspections Assigned To Others");
                _inspectionsAssignedToMeOnly = !inspectionViewNotAssignedToUserAllowed;

                _capitalWorkAssignedToMyCompanyOnly = !await _permissionsService.IsUserAllowedByUsersCompany("Capital Work", "Device - View Capital Work Assigned To Other Companies");

                var capitalWorkInterCompanyPermissions = await _permissionsService.GetInterCompanyPermissionsForAction(App.CompanyID, null, "Capital Work", "Device - View Capital Work Assigned To Other Companies");
                _capitalWorkCompanyIdContractIds = capitalWorkInterCompanyPermissions?.Where(branch => branch.Allowed).ToList()
                    .ConvertAll(branch => new CompanyIdContractId
                    {
                        CompanyId = branch.CompanyId,
                        ContractId = branch.ContractId
                    });

                // Capital work tasks get company/contract pairs only, with no company-only or
                // "only mine" flag of their own.
                var capitalWorkTaskInterCompanyPermissions = await _permissionsService.GetInterCompanyPermissionsForAction(App.CompanyID, null, "Capital Work Task", "Device - View Capital Work Tasks Assigned To Other Companies");
                _capitalWorkTaskCompanyIdContractIds = capitalWorkTaskInterCompanyPermissions?.Where(branch => branch.Allowed).ToList()
                    .ConvertAll(branch => new CompanyIdContractId
                    {
                        CompanyId = branch.CompanyId,
                        ContractId = branch.ContractId
                    });

                // Capital works have no card visibility tied to this answer, only the "only mine"
                // restriction.
                var capitalWorkViewNotAssignedToUserAllowed = await _permissionsService.IsUserAllowedByUsersCompany("Capital Work", "Device - View Capital Work Assigned To Others");
                _capitalWorkAssignedToMeOnly = !capitalWorkViewNotAssignedToUserAllowed;

                // Capital works cards show only with the capital work "Device - View" permission.
                var capitalWorksViewAllowed = await _permissionsService.IsUserAllowedByUsersCompany("Capital Work", "Device - View", false);
                ShowCapitalWorksCounts = capitalWorksViewAllowed;

                var allowAssumedRolesSettings = await _dbSettingService.GetIdValueList("Allow Assumed Roles");

                // Cleared before refilling, so a role removed from the setting drops out on the
                // next load.
                _allowedRoleIDs.Clear();
                foreach (var row in allowAssumedRolesSettings)
                {
                    // Only rows whose value is exactly "true" and that carry an ID add an allowed
                    // role.
                    if (row.Value == "true")
                    {
                        if (row.ID.HasValue)
                            _allowedRoleIDs.Add(row.ID.Value);
                    }
                }

                // Role users are user rows with Role set, in this company, in the allowed list and
                // Active. ChangeRole runs the same query to build its menu.
                var userList = await _userService.Repository.WhereAsync(u => u.Role == true && u.CompanyID == App.CompanyID && _allowedRoleIDs.Contains(u._id) && u.Status == (int)DatabaseValue.Status.Active);
                // A null result counts as no roles.
                var hasRoles = userList != null && userList.Any();

                // A role that was selected earlier but is no longer in the "Allow Assumed Roles"
                // list is cleared and the filtering is recomputed.
                if (CurrentRoleSelected)
                {
                    // The stored role id is read from settings because CurrentRoleName holds only
                    // a display name.
                    var roleIdNullable = await _dbSettingService.GetIntValue("RoleID");
                    if (roleIdNullable.HasValue)
                    {
                        var selectedRoleId = roleIdNullable.Value;
                        if (!_allowedRoleIDs.Contains(selectedRoleId))
                        {
                            await _dbSettingService.DeleteValue("RoleID");
                            // SetCurrentRoleAndFiltering then finds no RoleID and returns the
                            // filters to no role, except for assignees the user chose separately.
                            await SetCurrentRoleAndFiltering();
                        }
                    }
                }

                // Role changing is offered only when at least one active role user of this company
                // is allowed.
                CanChangeRole = hasRoles;
            }
            catch (Exception ex)
            {
                _crashReportingService.RecordAction("DashboardViewModel - LoadPermissions failed", nameof(DashboardViewModel));

                await _logService.AddLog(LogLevel.Critical, LogName, "Failed to load permissions", ex);
            }
        }

        /// <summary>
        /// Builds the assignee choices for the form cards. It has no try/catch, so exceptions reach
        /// the caller. OnSyncMessage wraps its call, ViewCreated does not.
        /// </summary>
        private async Task LoadUsers()
        {
            _crashReportingService.RecordAction("DashboardViewModel - LoadUsers", nameof(DashboardViewModel));

            var filter = new CompanyOrSystemUserFilter
            {
                HasAdministrator = true,
                ShowMyCompany = true,
                ShowSelfIfNotShowInList = true
            };

            // The filter options are passed through to the service unchanged.
            var list = await _companyOrUserService.GetCompaniesOrUsers(filter);

            // The current user is moved to the front. After "All users" is inserted at index 0
            // below, the order is: All users, me, then everyone else.
            var me = list.FirstOrDefault(companyOrUser => companyOrUser.SystemUser?._id == App.UserID);
            // If the current user is not in the list, the order is simply "All users" followed by
            // the service's order.
            if (me != null)
            {
                // For example [Bob, Me, Cy] becomes [Me, Bob, Cy], and after the insert below [All
                // users, Me, Bob, Cy].
                list.Remove(me);
                list.Insert(0, me);
            }

            // The "All users" entry has no SystemUser and a Company whose id is left at its
            // default. FormFilterAssignedCompanyOrUserChanged relies on that shape to recognise
            // it.
            var allUsers = new CompanyOrSystemUser
            {
                SystemUserVisibleToCurrentUser = true,
                Company = new Company()
                {
                    Name = "All users"
                },
            };

            list.Insert(0, allUsers);
            // Setting the property refreshes CompaniesAndUsersArray. Existing form cards keep
            // their earlier copy.
            CompaniesAndUsers = list;
        }

        /// <summary>
        /// Loads the surveillance term and the surveillance inspection types of visible contracts
        /// that the user may view. It returns early with nothing changed while the database is
        /// closed.
        /// </summary>
        public async Task LoadSurveillanceData()
        {
            _crashReportingService.RecordAction("DashboardViewModel - LoadSurveillanceData", nameof(DashboardViewModel));

            try
            {
                var dbOpen = SQLiteConnection.IsOpen;
                if (!dbOpen)
                    return;

                SurveillanceTerm = _termService.GetTerminology(TerminologyKey.Surveillance);

                // Only types on the visible contracts are candidates.
                var inspectionTypes = await _inspectionTypeService.GetSurveillanceInspectionTypes(_visibleContractIds);

                // A new list replaces the old one, so types that have lost permission drop out.
                _surveillanceInspectionTypes = new List<InspectionType>();
                foreach (var inspectionType in inspectionTypes)
                {
                    // First check: the user's company allows "Device - View" on this inspection
                    // type record.
                    var isAllowed = await _permissionsService.IsUserAllowedByUsersCompany(null, "Device - View", false, "InspectionType", inspectionType._id);
                    if (isAllowed)
                    {
                        // Second check, used only for types owned by another company, as tested
                        // below.
                        var interCompanyPermissions = await _permissionsService.GetInterCompanyPermissionsForAction(App.CompanyID, null, null, "Device - View", true, "InspectionType", inspectionType._id);

                        // A type owned by another company is kept only if at least one
                        // inter-company branch allows viewing it.
                        if (inspectionType.CompanyID != App.CompanyID
                            && !interCompanyPermissions.Any(branch => branch.Allowed))
                        {
                            continue;
                        }

                        // Types owned by the user's company pass on the first check alone.
                        _surveillanceInspectionTypes.Add(inspectionType);
                    }
                }

                // The surveillance card shows only if at least one type passed both permission
                // checks.
                ShowSurveillance = _surveillanceInspectionTypes.Count > 0;
            }
            catch (Exception ex)
            {
                _crashReportingService.RecordAction("DashboardViewModel - LoadSurveillanceData failed", nameof(DashboardViewModel));

                await _logService.AddLog(LogLevel.Critical, LogName, "Failed to load surveillance data on dashboard", ex);
            }
        }

        /// <summary>
        /// Lets the user pick an image, creates or updates the profile Photo row, writes the
        /// resized image file, then updates the displayed file name. Errors are logged and shown in
        /// an alert.
        /// </summary>
        private async Task UserProfilePictureChange()
        {
            _crashReportingService.RecordAction("DashboardViewModel - UserProfilePictureChange", nameof(DashboardViewModel));

            try
            {
                var result = await Mvx.IoCProvider.Resolve<IImagePickerService>().GetImage(80);

                // Cancelling ends silently, with nothing logged or saved.
                if (result.Cancelled)
                {
                    return;
                }

                // An image that is not cancelled but has no streams is logged, an alert is shown,
                // and nothing is saved.
                if (result.ImageStreams.IsNullOrEmpty())
                {
                    await _logService.AddLog(LogLevel.Critical, nameof(DashboardViewModel), "Failed to add profile image, but not cancelled.");

                    _userDialogService.Alert($"We weren't able to add your new profile picture.  Please try again.",
                        "Unable to change profile");
                    return;
                }

                // Reusing the existing active row keeps its _id, so the file name stays the same
                // and SetProfilePicturePath reloads the image through ReloadProfileImage.
                var photo = await _photoRepository.FindAsync(p => p.SourceTableName == "SystemUser" && p.SourceTableID == App.UserID &&
                    p.Status == (int)DatabaseValue.Status.Active);

                if (photo == null)
                {
                    // A new row gets a fresh UniqueID and the ".jpg" extension. CreatedDate uses
                    // TimeUtility.UnixTimeLocal, while Modified uses TimeUtility.UnixTime.
                    photo = new Photo
                    {
                        CreatedDate = TimeUtility.UnixTimeLocal,
                        CreatedUserID = App.UserID,
                        FileExtension = ".jpg",
                        Modified = TimeUtility.UnixTime,
                        ModifiedUserID = App.UserID,
                        SourceTableID = App.UserID,
                        SourceTableName = "SystemUser",
                        Status = (int)DatabaseValue.Status.Active,
                        UniqueID = Guid.NewGuid().ToString()
                    };
                }
                else
                {
                    // For an existing row, only Modified is refreshed.
                    photo.Modified = TimeUtility.UnixTime;
                }
                // The row count returned decides whether files are written.
                var count = await _photoRepository.InsertOrUpdateAsync(photo);

                // Image files are written only when the photo row was saved, because the file name
                // uses its _id.
                if (count > 0)
                {
                    var fileService = Mvx.IoCProvider.Resolve<IFileService>();
                    var imageService = Mvx.IoCProvider.Resolve<IImageService>();

                    // For example, row id 42 gives "42.jpg", the same name SetProfilePicturePath
                    // builds.
                    var filename = $"{photo._id}{photo.FileExtension}";
                    var fullSizePath = fileService.GetImagePath(ImageType.FullSize, filename);
                    var thumbnailPath = fileService.GetImagePath(ImageType.Thumbnails, filename);

                    foreach (var stream in result.ImageStreams)
                    {
                        // Every stream is resized to avatar limits and written to the same
                        // full-size path, so the last stream is the one kept.
                        var bytes = imageService.ResizeImage(stream, Constants.MaxAvatarImageWidth, Constants.MaxAvatarImageHeight);
                        await imageService.SaveImage(fullSizePath, bytes);
                    }
                }

                // Called whether or not the save wrote any rows.
                SetProfilePicturePath(photo);
            }
            catch (Exception ex)
            {
                await _logService.AddLog(LogLevel.Critical, "EditJobViewModel", "Unable to save image.", ex);

                _userDialogService.Alert($"We weren't able to save your image.  Please reopen the job and try again.",
                    "Unable to save image");
            }
        }

        /// <summary>
        /// Assigned count of open jobs for one type row.
        /// </summary>
        private async Task SetAssignedCountForJobType(JobTypeCountViewModel jobTypeCountViewModel)
        {
            // The base row filter already sets the current user as assignee under the "only mine"
            // restriction. This callback replaces that with the chosen assignee, or the current
            // user when none is chosen. The false argument makes the placeholder "-".
            await SetJobCount(value => jobTypeCountViewModel.AssignedCount = value, filter =>
            {
                // Assigned counts use the filter's chosen assignee, or the current user when none
                // is set.
                filter.JobAssignedToUserId = _jobAndCapitalWorkFilter.JobAssignedToUserId ?? App.UserID;
            }, false, jobTypeCountViewModel);
        }

        /// <summary>
        /// Flagged count for one type row.
        /// </summary>
        private async Task SetFlaggedCountForJobType(JobTypeCountViewModel jobTypeCountViewModel)
        {
            // The assignee from the base row filter stays in place, so under the "only mine"
            // restriction the query has both an assignee condition and a flag condition.
            await SetJobCount(value =>
                jobTypeCountViewModel.FlaggedCount = value, filter =>
                {
                    SetFlaggedFilterInFilter(filter);
                    // When the user is restricted to their own jobs or company, assigned and
                    // flagged are combined with AND, so flagged jobs outside that scope are not
                    // counted.
                    filter.UseAndForAssignedToAndFlagged = _jobsAssignedToMeOnly == true || _jobAssignedToMyCompanyOnly == true;
                }, false,
                jobTypeCountViewModel);
        }

        /// <summary>
        /// Total count for one type row, with no assignee added.
        /// </summary>
        private async Task SetTotalCountForJobType(JobTypeCountViewModel jobTypeCountViewModel)
        {
            // With no extra options, the count uses the base row filter alone. That filter still
            // carries the current user as assignee when the "only mine" restriction is on.
            await SetJobCount(value =>
                jobTypeCountViewModel.TotalCount = value, null, false, jobTypeCountViewModel);
        }

        /// <summary>
        /// Shows a menu of allowed role users, saves or clears RoleID, applies the role to the
        /// filters, recomputes counts and prunes notifications. Any error is logged and shown in an
        /// alert.
        /// </summary>
        public async Task ChangeRole()
        {
            try
            {
                // The same query as in LoadPermissions, so the menu matches CanChangeRole.
                var systemUsers = await _userService.Repository.WhereAsync(u => u.Role == true && u.CompanyID == App.CompanyID && _allowedRoleIDs.Contains(u._id) && u.Status == (int)DatabaseValue.Status.Active);
                // Sorted by Name before the "No Role" entry is put in front.
                var list = systemUsers?.OrderBy(u => u.Name).ToList();

                // Ids -1 and -2 are markers for "No Role" and "Cancel". Real user ids are never
                // compared against them.
                list.Insert(0, new SystemUser { Firstname = "No Role", Lastname = "", _id = -1 });

                // The chosen SystemUser object itself is returned, so its _id identifies the
                // marker entries.
                var selectedRole = await _userDialogService.ActionSheetAsync("Select Role", new SystemUser { Firstname = "Cancel", Lastname = "", _id = -2 }, actions: list.ToArray());
                if (selectedRole._id == -2)
                {
                    return;
                }

                // "No Role" removes the setting instead of storing -1.
                if (selectedRole._id == -1)
                {
                    await _dbSettingService.DeleteValue("RoleID");
                }
                else
                {
                    // Any real role is saved by user id for SetCurrentRoleAndFiltering to read.
                    await _dbSettingService.SetIntValue("RoleID", selectedRole._id);
                }

                // Switching role clears both "separate from role" flags, so
                // SetCurrentRoleAndFiltering then replaces the job and inspection assignee with
                // the new role.
                _settingsService.ShowJobsAssignedToUserIDSeparateFromRole = false;
                _settingsService.InspectionAssignedUserIdSeparateFromRole = false;

                // Reads the RoleID just saved and pushes it into the filters and header before any
                // count is taken.
                await SetCurrentRoleAndFiltering();

                // Recomputes the overdue, capital works, ETS, section, inspection, surveillance
                // and form counts under the new assignee.
                await SetNonJobTypeCounts();

                // Notifications are kept only for the current user and the chosen role. With "No
                // Role" the id -1 matches no user, so only the user's own notifications remain.
                var idsForAlerts = new List<int>() { App.UserID, selectedRole._id };
                await _notificationRepository.DeleteWhereAsync(n => !idsForAlerts.Contains(n.SystemUserID));

                // The job type rows are rebuilt after the role changes so that their assigned and
                // flagged counts follow the new assignee.
                var list2 = await GetJobTypeCountViewModels();
                // New row objects replace the old ones, and their assigned and flagged counts use
                // the new assignee.
                await UpdateJobTypeCounts(list2);
            }
            catch (Exception ex)
            {
                await _logService.AddLog(LogLevel.Critical, "EditJobViewModel", "Unable to change user role.", ex);

                _userDialogService.Alert($"We weren't able to change your role.  Please close NormeTix and try again, then report this issue using the diagnostics option in the settings section..",
                    "Unable to change role");
            }
        }

        /// <summary>
        /// Reads the saved role, drops it if the user is not Active, writes it into settings and
        /// the in-memory filters where allowed, and updates the role name and header. It recomputes
        /// no counts; its callers do that.
        /// </summary>
        private async Task SetCurrentRoleAndFiltering()
        {
            try
            {
                // Null means no role has been saved.
                var roleId = await _dbSettingService.GetIntValue("RoleID");

                if (roleId.HasValue)
                {
                    // An unknown id makes user null, which also fails the Active test below.
                    var user = await _userService.Repository.FindAsync(roleId);
                    // A saved role whose user is missing or not Active is treated as no role and
                    // removed from settings.
                    var woRoleNotApproved = user?.Status != (int)DatabaseValue.Status.Active;
                    if (woRoleNotApproved)
                    {
                        roleId = null;
                        await _dbSettingService.DeleteValue("RoleID");
                    }
                }

                // The role overrides the job and capital work assignee only while the user has not
                // picked an assignee separately from the role. The company assignee is cleared at
                // the same time.
                if (!_settingsService.ShowJobsAssignedToUserIDSeparateFromRole)
                {
                    // With no role, roleId is null here, so the saved job assignee becomes null as
                    // well.
                    _settingsService.ShowJobsAssignedToCompanyID = null;
                    _settingsService.ShowJobsAssignedToUserID = roleId;

                    // Capital work follows the job assignee under the same flag.
                    _jobAndCapitalWorkFilter.JobAssignedToUserId = roleId;
                    _jobAndCapitalWorkFilter.CapitalWorkAssignedToUserId = roleId;
                }

                // The same rule applies to inspections, with their own "separate from role" flag.
                if (!_settingsService.InspectionAssignedUserIdSeparateFromRole)
                {
                    // Inspections have their own flag, so a separately chosen inspection assignee
                    // survives a role change to jobs only when that flag is set.
                    _settingsService.InspectionAssignedCompanyId = null;
                    _settingsService.InspectionAssignedUserId = roleId;

                    _inspectionFilter.AssignedUserID = roleId;
                }

                // With no role, the header keeps its initials only while the job filter still has
                // an assignee, which happens only when one was chosen separately from the role.
                if (roleId == null)
                {
                    CurrentRoleName = null;
                    AssignedColumnHeader = new JobAssignedColumnHeader
                    {
                        Role = false,
                        Initials = _jobAndCapitalWorkFilter.JobAssignedToUserId == null ? null : AssignedColumnHeader?.Initials
                    };
                }
                else
                {
                    // With a role, the header shows the role marker and no initials.
                    AssignedColumnHeader = new JobAssignedColumnHeader
                    {
                        Role = true,
                        Initials = null
                    };

                    // An unknown user leaves CurrentRoleName at its previous value.
                    var assignedUser = await _userService.Repository.FindAsync(roleId);
                    if (assignedUser != null)
                    {
                        CurrentRoleName = assignedUser.ToString();
                    }
                }
            }
            catch (Exception exception)
            {
                // This failure goes to the server log through AddServerLog, with the full sync
                // service's last host.
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerLog(LogLevel.Critical, LogName, "Failed to set current role and filtering", exception, fullSyncService.LastUsedHost);
            }
        }

        /// <summary>
        /// Refreshes every count that is not tied to a job type row, in a fixed order. A newer call
        /// stops an older one between steps.
        /// </summary>
        public async Task SetNonJobTypeCounts()
        {
            // Refreshes every count not tied to a job type row, checking for cancellation between
            // steps. It returns with nothing changed while the database is closed.
            _crashReportingService.RecordAction("DashboardViewModel - SetNonJobTypeCounts", nameof(DashboardViewModel));

            try
            {
                var dbOpen = SQLiteConnection.IsOpen;
                if (!dbOpen)
                    return;

                // Each call replaces the previous token source and cancels it. An older run still
                // looping through the steps below stops at its next IsCancellationRequested check,
                // so only the newest run keeps writing counts.
                _setAllCountsCancellationToken?.Cancel();

                // This run checks only its own source. A later call cancels it through the field,
                // and this local keeps pointing at the source that call cancelled.
                var cancellationToken = new CancellationTokenSource();
                // The field now points at this run. A later call cancels it through the field,
                // while this run keeps the reference in the local variable.
                _setAllCountsCancellationToken = cancellationToken;

                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // If settings were never loaded (contract exclusions still null), they are loaded
                // first. SetJobSectionCounts needs _notContractIds.
                if (_notContractIds == null)
                {
                    await LoadSettingsAndPermissions();
                }

                // Read on every run, so a changed setting applies on the next refresh.
                _countCompleteEts = await _dbSettingService.GetBooleanValue("Count Completed ETS");

                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // The overdue count is set to null and the created and completed counts to "-"
                // before recomputing, so stale numbers are not shown.
                OverdueCount = null;
                // ScheduledOverdueCount is not reset here. SetScheduledOverdueCount sets it to
                // null through SetJobCount.
                JobCreatedCount = JobCompletedCount = "-";

                // Each step awaits its query before the next starts, so counts fill in one at a
                // time. A cancelled run stops between steps and leaves the remaining counts to the
                // newer run.
                await SetOverdueCount();

                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // Scheduled overdue uses a planned completion cut-off at the end of yesterday,
                // while the plain overdue count uses the Overdue flag.
                await SetScheduledOverdueCount();

                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // Capital works counts come after both overdue counts.
                await SetCapitalWorksCountAssigned();

                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                await SetCapitalWorksCount();

                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // The three ETS counts are split: assigned and flagged run here, and the total
                // runs later.
                await SetEtsCountAssigned();

                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                await SetEtsFlaggedCount();

                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // Sections are rebuilt from scratch and each one initialises itself.
                await SetJobSectionCounts();

                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // Inspection counts use the current InspectionRange.
                await SetInspectionScheduledCount();

                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                await SetInspectionCreatedCount();

                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                await SetInspectionCompletedCount();

                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // The ETS total runs after the inspection counts.
                await SetEtsCount();

                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // Surveillance counts use the surveillance types found by LoadSurveillanceData. If
                // that has not run, the type list is null.
                await SetSurveillanceScheduledCount();

                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                await SetSurveillanceCreatedCount();

                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                await SetSurveillanceCompletedCount();

                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // Form module cards come last. Each card's counts are awaited inside.
                await SetInspectionTypeModulesCounts();
            }
            catch (Exception exception)
            {
                // An exception ends the run at the failing step. Counts set before it keep their
                // values.
                _crashReportingService.RecordAction("DashboardViewModel - SetNonJobTypeCounts failed", nameof(DashboardViewModel));

                await _logService.AddLog(LogLevel.Critical, LogName, "Failed to load counts", exception);
            }
        }

        /// <summary>
        /// Builds the base filter shared by every job count and job list. It excludes non-preferred
        /// contracts, councils and assets, applies the permission restrictions, and counts
        /// top-level jobs only.
        /// </summary>
        private JobAndCapitalWorkFilter GetBaseJobFilter(JobTypeCountViewModel jobTypeCount, bool applyUserFilterIfEnabled)
        {
            // A fresh filter on every call, so callers can change it freely. The exclusion lists
            // and pair lists are passed by reference, not copied.
            var filter = new JobAndCapitalWorkFilter()
            {
                NotContractIds = _notContractIds,
                NotCouncilIds = _notCouncilIds,
                NotAssetIds = _notAssetIds,
                JobAssignedToMyCompanyOnly = _jobAssignedToMyCompanyOnly,
                JobCompanyIdContractIds = _jobCompanyIdContractIds,
                JobAssignedToUserId = _jobsAssignedToMeOnly == true ? App.UserID : (int?)null,
                CapitalWorkAssignedToMyCompanyOnly = _capitalWorkAssignedToMyCompanyOnly,
                CapitalWorkCompanyIdContractIds = _capitalWorkCompanyIdContractIds,
                CapitalWorkTasksCompanyIdContractIds = _capitalWorkTaskCompanyIdContractIds,
                CapitalWorkAssignedToUserId = _capitalWorkAssignedToMeOnly == true ? App.UserID : (int?)null,
                HasParentId = false
            };

            // Only the job sections pass true. All count queries and list commands pass false.
            if (applyUserFilterIfEnabled)
            {
                SetUserFilteringInFilter(filter);
            }

            // A row turns the filter into a single sub-filter for that row's ids.
            if (jobTypeCount != null)
            {
                // A per-type count includes open, submitted and approved jobs. Completed,
                // no-action and future jobs are excluded regardless of the user's saved list
                // settings.
                filter.JobTypeFilters = new List<JobTypeSubFilter>()
                {
                    new JobTypeSubFilter
                    {
                        JobTypeIDs = jobTypeCount.FilteringJobTypeIDs,
                        ActivityType = jobTypeCount.ActivityType,
                        ShowOpen = true,
                        ShowCompleted = false,
                        ShowNoAction = false,
                        ShowSubmitted = true,
                        ShowApproved = true,
                        ShowFuture = false
                    }
                };
            }
            else
            {
                // Without a job type, the filter spans every job type and every capital work
                // state. Callers narrow it down afterwards.
                filter.ShowAllJobTypes = true;
                filter.ShowCapitalWorksOpen = true;
                filter.ShowCapitalWorksInProgress = true;
                filter.ShowCapitalWorksCompleted = true;
            }

            return filter;
        }

        /// <summary>
        /// The shared path for every job count: a placeholder value, then a background query with a
        /// new base filter plus the caller's changes, then the count as text.
        /// </summary>
        private async Task SetJobCount(Action<string> propertySet,
            Action<JobAndCapitalWorkFilter> filterOptions = null, bool useNullInsteadOfDash = false, JobTypeCountViewModel jobTypeCount = null)
        {
            // Overdue counts start as null and all other counts start as "-" while the query runs.
            if (useNullInsteadOfDash)
            {
                // Only the overdue counts pass true.
                propertySet(null);
            }
            else
            {
                propertySet("-");
            }

            try
            {
                // The query runs off the UI thread, and the count is written back from that
                // background thread.
                await Task.Run(async () =>
                {
                    // User filtering is not applied here. The overdue filters apply it themselves,
                    // and the per-type counts set their own assignee.
                    var filter = GetBaseJobFilter(jobTypeCount, false);
                    // Runs after the base filter is built, so it can overwrite any base field,
                    // such as the assignee.
                    filterOptions?.Invoke(filter);

                    // For example, a count of 12 is shown as "12".
                    var count = await _jobForListService.GetCount(filter);
                    propertySet(count.ToString());
                });
            }
            catch (Exception exception)
            {
                // On failure the count stays at its placeholder value ("-" or null).
                await _logService.AddLog(LogLevel.Critical, LogName, "Failed to load count", exception);
            }
        }

        /// <summary>
        /// Sets both the job and capital work assignee on a job filter. It is called from the
        /// overdue filters and from GetBaseJobFilter when user filtering is on.
        /// </summary>
        private void SetUserFilteringInFilter(JobAndCapitalWorkFilter filter)
        {
            // The order of checks matters. Without the right to see others' jobs, and with no
            // role, counts are always the user's own. Otherwise, a role or the "filtered by user"
            // setting uses the chosen assignee, falling back to the user. In every other case
            // there is no assignee filter.
            if ((_jobsAssignedToMeOnly == true) && NoRoleSelected)
            {
                // For example, a user who may not see others' jobs and has no role always gets
                // their own id, even when another assignee is saved.
                filter.JobAssignedToUserId = App.UserID;
            }
            else if (_jobCountsFilteredByUser || CurrentRoleSelected)
            {
                // With a role, the filter's assignee is the role id set by
                // SetCurrentRoleAndFiltering, unless the user chose an assignee separately.
                filter.JobAssignedToUserId = _jobAndCapitalWorkFilter.JobAssignedToUserId ?? App.UserID;
            }
            else
            {
                // An explicit null clears any assignee the base filter set.
                filter.JobAssignedToUserId = null;
            }

            // Capital work follows the same order, but the "only mine" restriction applies even
            // while a role is selected.
            if (_capitalWorkAssignedToMeOnly == true)
            {
                // Unlike jobs, this check does not look at the role.
                filter.CapitalWorkAssignedToUserId = App.UserID;
            }
            else if (_jobCountsFilteredByUser || CurrentRoleSelected)
            {
                // The capital work assignee mirrors the job rule.
                filter.CapitalWorkAssignedToUserId = _jobAndCapitalWorkFilter.CapitalWorkAssignedToUserId ?? App.UserID;
            }
            else
            {
                filter.CapitalWorkAssignedToUserId = null;
            }
        }

        /// <summary>
        /// Sets exactly one of the two flag conditions on the filter.
        /// </summary>
        private void SetFlaggedFilterInFilter(JobAndCapitalWorkFilter filter)
        {
            // With a chosen assignee, flags are counted for that user; otherwise they are counted
            // for the current user.
            if (_jobAndCapitalWorkFilter.JobAssignedToUserId.HasValue)
            {
                // For example, a chosen assignee id 7 sets FlaggedToUserId to 7, and FlaggedToMe
                // stays unset.
                var flaggedToUserId = _jobAndCapitalWorkFilter.JobAssignedToUserId.Value;
                filter.FlaggedToUserId = flaggedToUserId;
            }
            else
            {
                filter.FlaggedToMe = true;
            }
        }

        /// <summary>
        /// Same filter as CapitalWorksAssignedCommand, so the opened list matches this count.
        /// </summary>
        private async Task SetCapitalWorksCountAssigned()
        {
            await SetJobCount(value => CapitalWorksAssignedCount = value, filter =>
            {
                filter.ShowCapitalWorksOpen =
                    filter.ShowCapitalWorksInProgress =
                        filter.ShowCapitalWorksCompleted = true;

                // Capital works are counted for the chosen capital work assignee, or for the
                // current user when none is chosen.
                filter.CapitalWorkAssignedToUserId = _jobAndCapitalWorkFilter.CapitalWorkAssignedToUserId ?? App.UserID;
                // With ShowAllJobTypes off and no job type sub-filters set, the filter keeps only
                // the three capital work states.
                filter.ShowAllJobTypes = false;
            });
        }

        /// <summary>
        /// Counts all capital works in any state within the permission scope, with no assignee
        /// added beyond the base restrictions.
        /// </summary>
        private async Task SetCapitalWorksCount()
        {
            await SetJobCount(value => CapitalWorksCount = value, filter =>
            {
                filter.ShowAllJobTypes = false;
                filter.ShowCapitalWorksOpen = filter.ShowCapitalWorksInProgress = filter.ShowCapitalWorksCompleted = true;
            });
        }

        /// <summary>
        /// ETS counts include completed jobs only when "Count Completed ETS" is on.
        /// </summary>
        private async Task SetEtsCountAssigned()
        {
            await SetJobCount(value => EtsAssignedCount = value, filter =>
            {
                // Each ETS count sets the Ets flag on a base filter that otherwise spans all job
                // types.
                filter.Ets = true;
                filter.JobAssignedToUserId = _jobAndCapitalWorkFilter.JobAssignedToUserId ?? App.UserID;
                // Capital work states are turned off, so ETS counts cover jobs only.
                filter.ShowCapitalWorksOpen = filter.ShowCapitalWorksInProgress = filter.ShowCapitalWorksCompleted = false;

                // While _countCompleteEts is true, ShowAllJobTypes stays true and completed ETS
                // jobs are included.
                if (!_countCompleteEts)
                {
                    AddOpenJobFilter(filter);
                }
            });
        }

        /// <summary>
        /// Same filter as EtsFlaggedCommand.
        /// </summary>
        private async Task SetEtsFlaggedCount()
        {
            await SetJobCount(value => EtsFlaggedCount = value, filter =>
            {
                filter.Ets = true;
                SetFlaggedFilterInFilter(filter);
                // Same AND rule as the per-type flagged counts.
                filter.UseAndForAssignedToAndFlagged = _jobsAssignedToMeOnly == true || _jobAssignedToMyCompanyOnly == true;
                filter.ShowCapitalWorksOpen = filter.ShowCapitalWorksInProgress = filter.ShowCapitalWorksCompleted = false;

                if (!_countCompleteEts)
                {
                    AddOpenJobFilter(filter);
                }
            });
        }

        /// <summary>
        /// The ETS total has no assignee or flag condition beyond the base restrictions.
        /// </summary>
        private async Task SetEtsCount()
        {
            await SetJobCount(value => EtsCount = value, filter =>
            {
                filter.Ets = true;
                filter.ShowCapitalWorksOpen = filter.ShowCapitalWorksInProgress = filter.ShowCapitalWorksCompleted = false;

                if (!_countCompleteEts)
                {
                    AddOpenJobFilter(filter);
                }
            });
        }

        /// <summary>
        /// Limits the filter to open, submitted and approved jobs of the types currently shown as
        /// rows. If JobTypeCounts is empty, the list of type filters is empty.
        /// </summary>
        private void AddOpenJobFilter(JobAndCapitalWorkFilter filter)
        {
            // Replaces any sub-filters already present rather than adding to them.
            filter.ShowAllJobTypes = false;
            filter.JobTypeFilters = new List<JobTypeSubFilter>();
            // Uses the rows on screen, not a newly built list.
            foreach (var jobTypeCount in JobTypeCounts)
            {
                var jobTypeFilter = new JobTypeSubFilter
                {
                    JobTypeIDs = jobTypeCount.FilteringJobTypeIDs,
                    ActivityType = jobTypeCount.ActivityType,
                    ShowOpen = true,
                    ShowCompleted = false,
                    ShowNoAction = false,
                    ShowSubmitted = true,
                    ShowApproved = true,
                    ShowFuture = false
                };
                filter.JobTypeFilters.Add(jobTypeFilter);
            }
        }

        /// <summary>
        /// The true argument makes the placeholder null rather than "-".
        /// </summary>
        private async Task SetOverdueCount()
        {
            await SetJobCount(value => OverdueCount = value, BaseFilterToOverdueFilter, true);
        }

        /// <summary>
        /// Covers overdue open jobs of the shown types and open or in-progress capital works. It
        /// keeps the chosen company assignee, then applies user filtering last so that user
        /// filtering decides the final assignee.
        /// </summary>
        private void BaseFilterToOverdueFilter(JobAndCapitalWorkFilter filter)
        {
            filter.JobTypeFilters = new List<JobTypeSubFilter>();

            foreach (var jobTypeCount in JobTypeCounts)
            {
                var jobTypeFilter = new JobTypeSubFilter
                {
                    JobTypeIDs = jobTypeCount.FilteringJobTypeIDs,
                    ActivityType = jobTypeCount.ActivityType,
                    ShowOpen = true,
                    ShowCompleted = false,
                    ShowNoAction = false,
                    ShowSubmitted = true,
                    ShowApproved = true,
                    ShowFuture = false
                };

                filter.JobTypeFilters.Add(jobTypeFilter);
            }

            // Completed capital works keep the base filter's true value here, while the scheduled
            // overdue filter sets them to false.
            filter.ShowCapitalWorksOpen = true;
            filter.ShowCapitalWorksInProgress = true;

            // ShowAllJobTypes stays true from the base filter while the sub-filters are also set.
            filter.Overdue = true;

            // Company assignees come from the saved list filter fields, not from settings.
            filter.JobAssignedToCompanyId = _jobAndCapitalWorkFilter.JobAssignedToCompanyId;
            filter.CapitalWorkAssignedToCompanyId = _jobAndCapitalWorkFilter.CapitalWorkAssignedToCompanyId;

            SetUserFilteringInFilter(filter);
        }

        /// <summary>
        /// Uses a null placeholder, like the plain overdue count.
        /// </summary>
        private async Task SetScheduledOverdueCount()
        {
            await SetJobCount(value => ScheduledOverdueCount = value, BaseFilterToScheduledOverdueFilter, true);
        }

        /// <summary>
        /// Same as the overdue filter, except that the cut-off is planned completion before today
        /// and completed capital works are explicitly excluded.
        /// </summary>
        private void BaseFilterToScheduledOverdueFilter(JobAndCapitalWorkFilter filter)
        {
            // Sub-filters are built the same way as in the plain overdue filter.
            filter.JobTypeFilters = new List<JobTypeSubFilter>();

            foreach (var jobTypeCount in JobTypeCounts)
            {
                var jobTypeFilter = new JobTypeSubFilter
                {
                    JobTypeIDs = jobTypeCount.FilteringJobTypeIDs,
                    ActivityType = jobTypeCount.ActivityType,
                    ShowOpen = true,
                    ShowCompleted = false,
                    ShowNoAction = false,
                    ShowSubmitted = true,
                    ShowApproved = true,
                    ShowFuture = false
                };

                filter.JobTypeFilters.Add(jobTypeFilter);
            }

            filter.ShowCapitalWorksOpen = true;
            filter.ShowCapitalWorksInProgress = true;

            // Set to false explicitly because the base filter turned completed capital works on.
            filter.ShowCapitalWorksCompleted = false;

            // The upper bound is the last millisecond before today starts, so only planned
            // completion dates up to the end of yesterday count. For example, at any time on the
            // 10th the bound is 23:59:59.999 on the 9th.
            filter.PlannedCompletionTo = DateTime.Today.AddMilliseconds(-1).ToLong();

            filter.JobAssignedToCompanyId = _jobAndCapitalWorkFilter.JobAssignedToCompanyId;
            filter.CapitalWorkAssignedToCompanyId = _jobAndCapitalWorkFilter.CapitalWorkAssignedToCompanyId;

            SetUserFilteringInFilter(filter);
        }

        /// <summary>
        /// The base for inspection counts and inspection lists. The surveillance helpers later
        /// replace its categories and clear its assignees.
        /// </summary>
        private InspectionFilter GetBaseInspectionFilter()
        {
            // Plain inspection counts exclude form, surveillance, container and parented-module
            // types, which have their own cards.
            var filter = new InspectionFilter
            {
                AllAssetTypes = true,
                NotInspectionTypeCategories = new List<DatabaseValue.InspectionTypeCategory>
                {
                    DatabaseValue.InspectionTypeCategory.Form,
                    DatabaseValue.InspectionTypeCategory.Surveillance,
                    DatabaseValue.InspectionTypeCategory.Container,
                    DatabaseValue.InspectionTypeCategory.ParentedModule
                },
                NotContractIds = _notContractIds,
                NotAssetIds = _notAssetIds,
                AssignedToMyCompany = _inspectionsAssignedToMyCompanyOnly,
                CompanyIdContractIds = _inspectionCompanyIdContractIds,
                AssignedCompanyId = _inspectionsAssignedToMeOnly == true ? null : _inspectionFilter.AssignedCompanyId
            };

            // The company assignee is set first, to null under the "only mine" restriction. User
            // filtering then sets AssignedUserID, so a filter can carry both a company and a user.
            SetUserFilteringInFilter(filter);

            return filter;
        }

        /// <summary>
        /// Only AssignedUserID is set. The company assignee is left as GetBaseInspectionFilter set
        /// it.
        /// </summary>
        private void SetUserFilteringInFilter(InspectionFilter filter)
        {
            // This applies the same precedence to inspections, using the inspection setting and
            // the inspection assignee.
            if ((_inspectionsAssignedToMeOnly == true) && NoRoleSelected)
            {
                // For example, without the right to see others' inspections and with no role, the
                // count is always the user's own.
                filter.AssignedUserID = App.UserID;
            }
            else if (_inspectionCountsFilteredByUser || CurrentRoleSelected)
            {
                filter.AssignedUserID = _inspectionFilter.AssignedUserID ?? App.UserID;
            }
            else
            {
                filter.AssignedUserID = null;
            }
        }

        /// <summary>
        /// The inspection equivalent of SetJobCount. The base filter is built first, then the async
        /// change is awaited, then the sync change runs, then the count is taken. Surveillance
        /// passes only the async change, and plain inspections pass only the sync one.
        /// </summary>
        private async Task SetInspectionCount(Action<string> propertySet,
            Func<InspectionFilter, Task> asyncFilterOptions, Action<InspectionFilter> filterOptions)
        {
            // Always "-" while loading. There is no null option for inspections.
            propertySet("-");

            try
            {
                await Task.Run(async () =>
                {
                    // Built inside Task.Run, so the filter and query both run off the UI thread.
                    var filter = GetBaseInspectionFilter();

                    if (asyncFilterOptions != null)
                    {
                        await asyncFilterOptions(filter);
                    }

                    // Runs after the async change, so it can overwrite what that change set.
                    filterOptions?.Invoke(filter);

                    var count = await _inspectionForListService.GetCount(filter);
                    propertySet(count.ToString());
                });
            }
            catch (Exception exception)
            {
                await _logService.AddLog(LogLevel.Critical, LogName, "Failed to load count, SetInspectionCount with async", exception);
            }
        }

        private async Task SetInspectionScheduledCount()
        {
            await SetInspectionCount(value => InspectionScheduledCount = value, null, InspectionFilterToScheduledFilter);
        }

        /// <summary>
        /// Also used by InspectionScheduledCommand, so the opened list has the same bounds.
        /// </summary>
        private void InspectionFilterToScheduledFilter(InspectionFilter filter)
        {
            var dates = FromToDate.ForValues(InspectionRange, false, _shiftStart, _shiftEnd);

            // With "Overdue Scheduled Inspection Count" on, the start bound is left open, so
            // incomplete inspections scheduled before the range are also counted.
            if (!_overdueScheduledInspectionCount)
            {
                filter.PlannedDateFrom = dates.FromDate;
            }

            // The end bound always applies. For example, with a This Week range and the overdue
            // setting on, an incomplete inspection planned last month is still counted.
            filter.PlannedDateTo = dates.ToDate;

            // Only incomplete inspections count as scheduled.
            filter.Completed = false;
        }

        private async Task SetInspectionCreatedCount()
        {
            await SetInspectionCount(value => InspectionCreatedCount = value, null, InspectionFilterToCreatedFilter);
        }

        /// <summary>
        /// Also used by InspectionCreatedCommand.
        /// </summary>
        private void InspectionFilterToCreatedFilter(InspectionFilter filter)
        {
            // Created and completed ranges pass true to ForValues, while scheduled ranges pass
            // false.
            var dates = FromToDate.ForValues(InspectionRange, true, _shiftStart, _shiftEnd);
            // Completion state is not filtered, so created inspections are counted whether or not
            // they are complete.
            filter.CreatedDateFrom = dates.FromDate;
            filter.CreatedDateTo = dates.ToDate;
        }

        private async Task SetInspectionCompletedCount()
        {
            await SetInspectionCount(value => InspectionCompletedCount = value, null, InspectionFilterToCompletedFilter);
        }

        /// <summary>
        /// Also used by InspectionCompletedCommand.
        /// </summary>
        private void InspectionFilterToCompletedFilter(InspectionFilter filter)
        {
            var dates = FromToDate.ForValues(InspectionRange, true, _shiftStart, _shiftEnd);
            // Completed is not set, so the completed-date bounds alone select the inspections.
            filter.CompletedDateFrom = dates.FromDate;
            filter.CompletedDateTo = dates.ToDate;
        }

        private async Task SetSurveillanceScheduledCount()
        {
            await SetInspectionCount(value => SurveillanceScheduledCount = value, SurveillanceFilterToScheduledFilter, null);
        }

        /// <summary>
        /// Unlike the plain scheduled filter, the planned start bound always applies here, so the
        /// overdue setting has no effect on surveillance.
        /// </summary>
        private async Task SurveillanceFilterToScheduledFilter(InspectionFilter filter)
        {
            var dates = FromToDate.ForValues(SurveillanceRange, false, _shiftStart, _shiftEnd);

            // The conversion does not touch date fields, so the bounds set after it stay in place.
            await InspectionFilterToSurveillanceFilter(filter);
            filter.PlannedDateFrom = dates.FromDate;
            filter.PlannedDateTo = dates.ToDate;
            // Only incomplete surveillance inspections count as scheduled.
            filter.Completed = false;
        }

        private async Task SetSurveillanceCreatedCount()
        {
            await SetInspectionCount(value => SurveillanceCreatedCount = value, SurveillanceFilterToCreatedFilter, null);
        }

        /// <summary>
        /// The date bounds here use the surveillance range, not the inspection range.
        /// </summary>
        private async Task SurveillanceFilterToCreatedFilter(InspectionFilter filter)
        {
            var dates = FromToDate.ForValues(SurveillanceRange, true, _shiftStart, _shiftEnd);

            await InspectionFilterToSurveillanceFilter(filter);
            filter.CreatedDateFrom = dates.FromDate;
            filter.CreatedDateTo = dates.ToDate;
        }

        private async Task SetSurveillanceCompletedCount()
        {
            await SetInspectionCount(value => SurveillanceCompletedCount = value, SurveillanceFilterToCompletedFilter, null);
        }

        /// <summary>
        /// Also used by SurveillanceCompletedCommand through NavigateToInspectionList.
        /// </summary>
        private async Task SurveillanceFilterToCompletedFilter(InspectionFilter filter)
        {
            var dates = FromToDate.ForValues(SurveillanceRange, true, _shiftStart, _shiftEnd);

            await InspectionFilterToSurveillanceFilter(filter);
            filter.CompletedDateFrom = dates.FromDate;
            filter.CompletedDateTo = dates.ToDate;
        }

        /// <summary>
        /// Turns a base inspection filter into a surveillance filter. It drops the assignee and
        /// asset type filters and restricts the filter to the permitted surveillance inspection
        /// types loaded in LoadSurveillanceData.
        /// </summary>
        private async Task InspectionFilterToSurveillanceFilter(InspectionFilter filter)
        {
            filter.NotInspectionTypeCategories = new List<DatabaseValue.InspectionTypeCategory>()
            {
                DatabaseValue.InspectionTypeCategory.Asset,
                DatabaseValue.InspectionTypeCategory.Form,
                DatabaseValue.InspectionTypeCategory.Container,
                DatabaseValue.InspectionTypeCategory.ParentedModule
            };
            // The base filter excluded Surveillance. Here Asset is excluded instead, and
            // Surveillance is required explicitly.
            filter.InspectionTypeCategory = DatabaseValue.InspectionTypeCategory.Surveillance;
            // Asset type filters do not apply to surveillance.
            filter.AssetTypeFilters = null;

            // Surveillance counts ignore any user or company assignee.
            filter.AssignedUserID = null;
            filter.AssignedCompanyId = null;

            // AllAssetTypes is turned off to match the cleared asset type filters.
            filter.AllAssetTypes = false;

            // The types come from _surveillanceInspectionTypes, which LoadSurveillanceData filled.
            await filter.LoadSurveillanceInspectionTypeFilters(_surveillanceInspectionTypes, _settingsService, true, true, true);
        }

        /// <summary>
        /// Builds or refreshes one card per module inspection type on visible contracts that the
        /// user may view, then replaces the card list in name order. Cards whose type is no longer
        /// returned are dropped by the replace.
        /// </summary>
        private async Task SetInspectionTypeModulesCounts()
        {
            _crashReportingService.RecordAction("DashboardViewModel - SetInspectionTypeModulesCounts", nameof(DashboardViewModel));

            var inspectionTypes = await _inspectionTypeService.GetModuleInspectionTypes(_visibleContractIds);

            var types = new List<InspectionTypeFormViewModel>();

            // Read once per run and passed to new cards. Reused cards keep the values they were
            // built with.
            var syncWhenBrowsingLists = await _dbSettingService.GetBooleanValue("Sync When Browsing Lists", true);
            var syncWhenDataUpdated = await _dbSettingService.GetBooleanValue("Sync When Data Updated", true);

            // Types are handled one at a time, and each card's counts are awaited before the next
            // type.
            foreach (var inspectionType in inspectionTypes)
            {
                // A form already on screen is reused so its state is kept. Only its category and
                // counts are refreshed.
                var existing = InspectionTypeForms?.FirstOrDefault(f => f.InspectionTypeId == inspectionType._id);
                // Reused cards skip the permission checks that new cards go through below.
                if (existing != null)
                {
                    // Category.Value is read directly, so every module type must have a category.
                    existing.OpenFilter.InspectionTypeCategory = (DatabaseValue.InspectionTypeCategory)inspectionType.Category.Value;
                    existing.CompletedFilter.InspectionTypeCategory = (DatabaseValue.InspectionTypeCategory)inspectionType.Category.Value;

                    // Counts are refreshed with the card's current filters, including its existing
                    // assignee.
                    await existing.UpdateCounts();
                    types.Add(existing);

                    continue;
                }

                // The ACL item name is obtained from the permissions service using the inspection
                // type name.
                var aclItem = _permissionsService.GetInspectionFormAclItem(inspectionType.Name);

                // Same two-step permission check as surveillance types, but with this form's ACL
                // item.
                var isAllowed = await _permissionsService.IsUserAllowedByUsersCompany(aclItem, "Device - View", false, "InspectionType", inspectionType._id);
                if (isAllowed)
                {
                    var interCompanyPermissions = await _permissionsService.GetInterCompanyPermissionsForAction(App.CompanyID, null, aclItem, "Device - View", true, "InspectionType", inspectionType._id);

                    // Same inter-company rule as surveillance: another company's form needs an
                    // allowed branch.
                    if (inspectionType.CompanyID != App.CompanyID
                        && !interCompanyPermissions.Any(branch => branch.Allowed))
                    {
                        continue;
                    }

                    // Only allowed branches become company/contract pairs. A null permission
                    // result leaves the pairs null.
                    var permittedCompanyIdContractIds = interCompanyPermissions?.Where(branch => branch.Allowed).ToList()
                        .ConvertAll(branch => new CompanyIdContractId
                        {
                            CompanyId = branch.CompanyId,
                            ContractId = branch.ContractId
                        });

                    // A saved assignee for this form sets both filters. Without one, the form
                    // counts for all users.
                    var companyOrUser = _formFilterAssignedCompaniesOrUsers.ContainsKey(inspectionType._id) ? _formFilterAssignedCompaniesOrUsers[inspectionType._id] : null;

                    // The open and completed filters differ only in Completed. Both are scoped to
                    // this type, its asset type, the permitted pairs and the excluded contracts,
                    // but not to excluded assets.
                    var openFilter = new InspectionFilter
                    {
                        InspectionTypeCategory = (DatabaseValue.InspectionTypeCategory)inspectionType.Category.Value,
                        AssignedCompanyId = companyOrUser?.Company?._id,
                        AssignedUserID = companyOrUser?.SystemUser?._id,
                        InspectionTypeID = inspectionType._id,
                        AssetTypeID = inspectionType.AssetTypeID,
                        Completed = false,
                        CompanyIdContractIds = permittedCompanyIdContractIds,
                        NotContractIds = _notContractIds
                    };

                    // A separate object from the open filter, so assignee changes in
                    // SetInspectionTypeFormCount set both explicitly.
                    var completedFilter = new InspectionFilter
                    {
                        InspectionTypeCategory = (DatabaseValue.InspectionTypeCategory)inspectionType.Category.Value,
                        AssignedCompanyId = companyOrUser?.Company?._id,
                        AssignedUserID = companyOrUser?.SystemUser?._id,
                        InspectionTypeID = inspectionType._id,
                        AssetTypeID = inspectionType.AssetTypeID,
                        Completed = true,
                        CompanyIdContractIds = permittedCompanyIdContractIds,
                        NotContractIds = _notContractIds
                    };

                    // For a user assignee the label is first and last name, for example "Ann Lee".
                    // For a company it is the company name.
                    var form = new InspectionTypeFormViewModel(_inspectionForListService, _navigationService, inspectionType._id, openFilter, completedFilter, syncWhenBrowsingLists, syncWhenDataUpdated)
                    {
                        InspectionTypeName = inspectionType?.Name ?? "Unknown",
                        FilterAssignedCompanyOrUser = companyOrUser == null ? "All users" : (companyOrUser.Company == null ? $"{companyOrUser.SystemUser?.Firstname} {companyOrUser.SystemUser?.Lastname}" : companyOrUser.Company.Name),
                        CompaniesAndUsers = CompaniesAndUsers?.ToList() ?? new List<CompanyOrSystemUser>()
                    };
                    // An assignee picked on the card comes back to
                    // FormFilterAssignedCompanyOrUserChanged, which saves it and refreshes the
                    // card.
                    form.AssignedCompanyOrUserChanged = user => FormFilterAssignedCompanyOrUserChanged(form, user);
                    // The first counts are loaded before the card is added to the list.
                    await form.UpdateCounts();
                    types.Add(form);
                }
            }

            // Forms are listed alphabetically by name.
            types = types.OrderBy(type => type.InspectionTypeName).ToList();
            // One replacement for all cards, after every count has been computed.
            InspectionTypeForms.ReplaceWith(types);
        }

        /// <summary>
        /// Re-applies the map's assignee to both of a card's filters, recounts and relabels it,
        /// then redraws its row if it is on screen.
        /// </summary>
        private async Task SetInspectionTypeFormCount(InspectionTypeFormViewModel form)
        {
            // A missing key clears both assignees, which means all users.
            var filterCompanyOrUser = _formFilterAssignedCompaniesOrUsers.ContainsKey(form.InspectionTypeId) ? _formFilterAssignedCompaniesOrUsers[form.InspectionTypeId] : null;
            form.OpenFilter.AssignedCompanyId = filterCompanyOrUser?.Company?._id;
            form.OpenFilter.AssignedUserID = filterCompanyOrUser?.SystemUser?._id;
            form.CompletedFilter.AssignedCompanyId = filterCompanyOrUser?.Company?._id;
            form.CompletedFilter.AssignedUserID = filterCompanyOrUser?.SystemUser?._id;
            await form.UpdateCounts();
            // The label is set after the counts load.
            form.FilterAssignedCompanyOrUser = filterCompanyOrUser == null ? "All users" : (filterCompanyOrUser.Company == null ? $"{filterCompanyOrUser.SystemUser?.Firstname} {filterCompanyOrUser.SystemUser?.Lastname}" : filterCompanyOrUser.Company.Name);

            // Removing and re-inserting at the same index forces the list to redraw this row with
            // the new label and counts.
            var index = InspectionTypeForms.IndexOf(form);
            // A card not in the list still gets new filters and counts, but no redraw.
            if (index < 0)
            {
                // not currently shown on dashboard
                return;
            }

            // The row keeps its position.
            InspectionTypeForms.Remove(form);
            InspectionTypeForms.Insert(index, form);
        }

        /// <summary>
        /// Saves or clears a form card's assignee in settings and in the map, then refreshes the
        /// card.
        /// </summary>
        public async Task FormFilterAssignedCompanyOrUserChanged(InspectionTypeFormViewModel form, CompanyOrSystemUser selectedCompanyOrUser)
        {
            // Only the "All users" entry built in LoadUsers has a Company with the default id 0
            // and no SystemUser. Picking it removes the saved filter for this form instead of
            // saving an assignee.
            if (selectedCompanyOrUser.Company != null && selectedCompanyOrUser.Company._id == 0 && selectedCompanyOrUser.SystemUser == null)
            {
                _formFilterAssignedCompaniesOrUsers.Remove(form.InspectionTypeId);
                // An empty value is saved rather than deleting the entry.
                // LoadSettingsAndPermissions skips it because it has no prefix.
                await _dbSettingService.SetIdListValue("Inspection Form Assigned Filter", form.InspectionTypeId, "");
            }
            else if (selectedCompanyOrUser.Company != null)
            {
                // A Company is checked before a SystemUser, so an entry with both is saved as a
                // company.
                await _dbSettingService.SetIdListValue("Inspection Form Assigned Filter", form.InspectionTypeId, $"C{selectedCompanyOrUser.Company._id}");
                _formFilterAssignedCompaniesOrUsers[form.InspectionTypeId] = selectedCompanyOrUser;
            }
            else if (selectedCompanyOrUser.SystemUser != null)
            {
                await _dbSettingService.SetIdListValue("Inspection Form Assigned Filter", form.InspectionTypeId, $"U{selectedCompanyOrUser.SystemUser._id}");
                _formFilterAssignedCompaniesOrUsers[form.InspectionTypeId] = selectedCompanyOrUser;
            }

            // A selection with neither a Company nor a SystemUser saves nothing, but the card is
            // still refreshed from the unchanged map.
            await SetInspectionTypeFormCount(form);
        }

        /// <summary>
        /// Builds one section per custom job filter linked to a preferred contract, puts the
        /// all-jobs section first, and initialises each section in display order.
        /// </summary>
        public async Task SetJobSectionCounts()
        {
            _crashReportingService.RecordAction("DashboardViewModel - SetJobSectionCounts", nameof(DashboardViewModel));

            // This needs _notContractIds to be loaded. Only custom filters linked to a preferred
            // contract are shown.
            var contractJobFilters = await _contractCustomJobFilterRepository.WhereAsync(cjf => !_notContractIds.Contains(cjf.ContractID));
            // A filter linked to several preferred contracts appears several times in this id
            // list, but the Contains query below returns each filter once.
            var customJobFilterIDs = contractJobFilters.ConvertAll(cjf => cjf.CustomJobFilterID);
            // The filters come back in repository order.
            var jobFilters = await _customJobFilterRepository.WhereAsync(jf => customJobFilterIDs.Contains(jf._id));

            // Both settings default to true and are passed to every section unchanged.
            var noActionCompletedCount = await _dbSettingService.GetBooleanValue("No Action Completed Count", true);
            var overdueScheduledJobCount = await _dbSettingService.GetBooleanValue("Overdue Scheduled Job Count", true);

            // Each section rebuilds the base filter with user filtering on every evaluation, so a
            // role change applies without rebuilding the section.
            DashboardJobSections.ReplaceWith(jobFilters.ConvertAll(jf => new DashboardJobSectionViewModel(_jobForListService, _settingsService, _userDialogService, jf,
                () => GetBaseJobFilter(null, true), noActionCompletedCount, overdueScheduledJobCount, _shiftStart, _shiftEnd)
            {
                HomeNavigationRequest = HomeNavigationRequest
            }));

            // All jobs section at start
            var section = new DashboardJobSectionViewModel(_jobForListService, _settingsService, _userDialogService, null,
                () => GetBaseJobFilter(null, true), noActionCompletedCount, overdueScheduledJobCount, _shiftStart, _shiftEnd)
            {
                HomeNavigationRequest = HomeNavigationRequest
            };
            // The section with no custom filter (all jobs) is always placed first.
            DashboardJobSections.Insert(0, section);

            // Sections initialise one after another.
            foreach (var dashboardJobSectionViewModel in DashboardJobSections)
            {
                await dashboardJobSectionViewModel.InitializeSection();
            }
        }

        /// <summary>
        /// Builds the timesheet card for the current user from the permitted types, the card's date
        /// range and grouped sums.
        /// </summary>
        public async Task UpdateTimesheetCounts()
        {
            // While the card setting is off, the card is hidden and TimesheetCounts keeps its
            // previous rows.
            var show = await _dbSettingService.GetBooleanValue("Show Timesheet Card on Dashboard");
            if (!show)
            {
                ShowTimesheetCounts = false;
                return;
            }

            // Headers and rows are collected here first, so the screen list is replaced once.
            var countVms = new List<ITimesheetCountViewModel>();

            // Already filtered by permission and by the card setting.
            var showingTimesheetTypes = await GetTimesheetTypesForCard();
            // With no types configured or permitted, the card is hidden rather than shown empty.
            if (showingTimesheetTypes.IsNullOrEmpty())
            {
                ShowTimesheetCounts = false;
                return;
            }

            var pluralizer = new Pluralizer();
            // The title uses the plural of the configured timesheet term, for example "My
            // Timesheets".
            TimesheetCardTitle = $"My {pluralizer.Pluralize(_termService.GetTerminology(TerminologyKey.Timesheet))}";

            // Uses TimesheetRange, or today when no range is set.
            var dates = GetFromToDatesForTimesheets();

            // Scoped to visible contracts and the permitted card types. The creator and date
            // bounds are set below.
            var filter = new TimesheetItemFilter
            {
                ContractIds = _visibleContractIds,
                TimesheetTypeIds = showingTimesheetTypes?.Select(at => at._id).ToList()
            };
            // The same unix-time bounds are captured by the tap actions, so the opened list
            // matches the counts.
            filter.TimesheetCreatedDateFrom = dates.FromDate.AsUnixTime();
            filter.TimesheetCreatedDateTo = dates.ToDate.AsUnixTime();
            filter.TimesheetCreatedUserID = App.UserID;

            // Rows are grouped under headers in the order this call returns them.
            var sums = await _timesheetItemService.GetTimesheetItemSums(filter);
            // Null, so the first row always starts a header.
            string currentType = null;
            foreach (var sum in sums)
            {
                // A type name gets the company abbreviation only when the same name appears in the
                // sums under a different abbreviation. A new header is added each time this label
                // differs from the previous row's, so rows for one label form a single group only
                // if they arrive consecutively.
                var type =  sum.TimesheetTypeName + (sums.Any(s => s.TimesheetTypeName == sum.TimesheetTypeName && s.CompanyAbbreviation != sum.CompanyAbbreviation) ? " (" + sum.CompanyAbbreviation + ")" : "");

                // For example, sums "Labour" (ABC), "Labour" (XYZ) and "Plant" (ABC) give the
                // labels "Labour (ABC)", "Labour (XYZ)" and "Plant".
                if (currentType != type)
                {
                    countVms.Add(new TimesheetCountHeaderViewModel{
                        Section = type,
                        TapAction = new MvxAsyncCommand(async () =>
                        {
                            // The header's tap opens the list for the type of the first row in its
                            // group, across all assets, for the card's date range.
                            await NavigateToTimesheetList(sum.TimesheetTypeID, null, filter.TimesheetCreatedDateFrom, filter.TimesheetCreatedDateTo);
                        })
                    });
                    // Rows with this label that follow go under the same header.
                    currentType = type;
                }

                // Without a unit name, hours-and-minutes and time-span types show "Hours". Other
                // types show no unit. A blank asset code becomes an empty title.
                countVms.Add(new TimesheetCountViewModel
                {
                    Title = string.IsNullOrWhiteSpace(sum.AssetCode) ? "" : sum.AssetCode,
                    Quantity = sum.TotalQuantity,
                    Minutes = sum.TotalMinutes,
                    Unit = sum.UnitName ?? (sum.TimesheetTypeType == (int)DatabaseValue.TimesheetTypeType.HoursMinutes || sum.TimesheetTypeType == (int)DatabaseValue.TimesheetTypeType.TimeSpan ? "Hours" : ""),
                    TapAction = new MvxAsyncCommand(async () =>
                    {
                        // A row's tap narrows the list to that row's asset. AssetID may be null,
                        // which opens the whole type.
                        await NavigateToTimesheetList(sum.TimesheetTypeID, sum.AssetID, filter.TimesheetCreatedDateFrom, filter.TimesheetCreatedDateTo);
                    })
                });
            }

            // The card is shown even when there are no sums. NotAnyTimesheetsDuringPeriod then
            // drives the empty state.
            ShowTimesheetCounts = true;
            TimesheetCounts.ReplaceWith(countVms);
            // Both derived flags are raised explicitly after the replace.
            await RaisePropertyChanged(() => AnyTimesheetsDuringPeriod);
            await RaisePropertyChanged(() => NotAnyTimesheetsDuringPeriod);

        }

        /// <summary>
        /// Returns the types the card may show: those listed in the card setting that have no asset
        /// type, or whose asset type is a resource type the user may add to timesheets.
        /// </summary>
        private async Task<List<TimesheetType>> GetTimesheetTypesForCard()
        {
            // Active resource asset types, grouped by name, so each name needs only one permitted
            // type.
            var assetTypesGroupedByName = (await _assetTypeService.Repository.WhereAsync(at => at.Category == (int)DatabaseValue.AssetTypeCategory.Resource &&
                at.Status == (int)DatabaseValue.Status.Active)).GroupBy(assetType => assetType.Name);

            var canViewResourceTypes = new List<AssetType>();

            // Each name contributes at most one asset type id, the first permitted type in its
            // group.
            foreach (var assetType in assetTypesGroupedByName)
            {
                var canView = false;
                foreach (var at in assetType.ToList())
                {
                    // Within each group of same-named resource types, the first type the user may
                    // add to a timesheet is enough to include that name.
                    canView = await _permissionsService.IsCompanyAndUserAllowed(at.CompanyID.GetValueOrDefault(), null, null, "Device - Add to Timesheet", true, false, "AssetType", at._id);
                    // Later types with the same name are not checked once one passes.
                    if (canView)
                    {
                        canViewResourceTypes.Add(at);
                        break;
                    }
                }
            }

            // Cast to int? so Contains can be compared with the nullable AssetTypeID in the query.
            var canViewResourceTypeIds = canViewResourceTypes.Select(at => (int?)at._id).ToList();

            // The default "-1" is used when the setting is absent. The card then shows only types
            // listed in this setting.
            var showingTimesheetTypes = await _dbSettingService.GetIDList("Timesheet Types for Timesheet Card", "-1");

            // Types without an asset type are always eligible.
            var r = await _timesheetTypeRepository.WhereAsync(tt => tt.AssetTypeID == null || canViewResourceTypeIds.Contains(tt.AssetTypeID));

            // The card setting is applied in memory after the repository query.
            return r.Where(tt => showingTimesheetTypes.Contains(tt._id)).ToList();
        }

        /// <summary>
        /// Opens the timesheet list for the visible contracts and the current user, optionally
        /// narrowed to one type and one asset, with the given creation range. A null type or asset
        /// means all.
        /// </summary>
        private async Task NavigateToTimesheetList(int? timesheetTypeId, int? assetId, DateTime? createdFrom, DateTime? createdTo)
        {
            await _navigationService.Navigate<TimesheetListActivityViewModel, TimesheetListViewModelArguments, TimesheetListViewModelResult>(new TimesheetListViewModelArguments
            {
                ContractIds = _visibleContractIds,
                AssetIds = assetId == null ? null : new List<int>{assetId.Value},
                TimesheetTypeId = timesheetTypeId,
                CreatedDateFrom = createdFrom,
                CreatedDateTo = createdTo,
                CreatedUserId = App.UserID
            });
        }

        /// <summary>
        /// Resolves the timesheet card's range into from/to dates, with the shift times passed
        /// along.
        /// </summary>
        private FromToDate GetFromToDatesForTimesheets()
        {
            // TimesheetRange is null until LoadSettingsAndPermissions restores it.
            if (TimesheetRange != null)
            {
                return FromToDate.ForValues(TimesheetRange, false, _shiftStart, _shiftEnd);
            }

            // Without a range, the timesheet card defaults to today.
            return FromToDate.ForValues(new RangeValue { Duration = DateDuration.Today }, false, _shiftStart, _shiftEnd);
        }

        /// <summary>
        /// Each read of a command property creates a new command. This one opens the job list with
        /// the same filter the row's assigned count used, so the list matches the number.
        /// </summary>
        public ICommand AssignedCommandForJobType => new MvxCommand<JobTypeCountViewModel>(jobTypeCount =>
        {
            NavigateToJobList(filter =>
            {
                filter.JobAssignedToUserId = _jobAndCapitalWorkFilter.JobAssignedToUserId ?? App.UserID;
            }, jobTypeCount, false);
        });

        /// <summary>
        /// Matches SetFlaggedCountForJobType, including the AND rule.
        /// </summary>
        public ICommand FlaggedCommandForJobType => new MvxCommand<JobTypeCountViewModel>(jobTypeCount =>
        {
            NavigateToJobList(filter =>
            {
                SetFlaggedFilterInFilter(filter);
                filter.UseAndForAssignedToAndFlagged = _jobsAssignedToMeOnly == true || _jobAssignedToMyCompanyOnly == true;
            }, jobTypeCount, false);
        });

        /// <summary>
        /// Matches SetTotalCountForJobType: the base row filter only.
        /// </summary>
        public ICommand TotalCommandForJobType => new MvxCommand<JobTypeCountViewModel>(jobTypeCount =>
        {
            NavigateToJobList(null, jobTypeCount, false);
        });

        /// <summary>
        /// Matches SetCapitalWorksCountAssigned.
        /// </summary>
        public ICommand CapitalWorksAssignedCommand => new MvxCommand(() =>
        {
            NavigateToJobList(filter =>
            {
                filter.ShowCapitalWorksOpen =
                    filter.ShowCapitalWorksInProgress =
                        filter.ShowCapitalWorksCompleted = true;

                filter.CapitalWorkAssignedToUserId = _jobAndCapitalWorkFilter.CapitalWorkAssignedToUserId ?? App.UserID;

                filter.ShowAllJobTypes = false;
            }, null, false);
        });

        /// <summary>
        /// Matches SetCapitalWorksCount.
        /// </summary>
        public ICommand CapitalWorksCommand => new MvxCommand(() =>
        {
            NavigateToJobList(filter =>
            {
                filter.ShowCapitalWorksOpen = filter.ShowCapitalWorksInProgress = filter.ShowCapitalWorksCompleted = true;
                filter.ShowAllJobTypes = false;
            }, null, false);
        });

        /// <summary>
        /// Matches SetEtsCountAssigned. _countCompleteEts holds the value read by the last
        /// SetNonJobTypeCounts run.
        /// </summary>
        public ICommand EtsAssignedCommand => new MvxCommand(() =>
        {
            NavigateToJobList(filter =>
            {
                filter.JobAssignedToUserId = _jobAndCapitalWorkFilter.JobAssignedToUserId ?? App.UserID;
                filter.Ets = true;
                filter.ShowCapitalWorksOpen = filter.ShowCapitalWorksInProgress = filter.ShowCapitalWorksCompleted = false;

                if (!_countCompleteEts)
                {
                    AddOpenJobFilter(filter);
                }
            }, null, false);
        });

        /// <summary>
        /// Matches SetEtsFlaggedCount.
        /// </summary>
        public ICommand EtsFlaggedCommand => new MvxCommand(() =>
        {
            NavigateToJobList(filter =>
            {
                SetFlaggedFilterInFilter(filter);
                filter.UseAndForAssignedToAndFlagged = _jobsAssignedToMeOnly == true || _jobAssignedToMyCompanyOnly == true;
                filter.Ets = true;
                filter.ShowCapitalWorksOpen = filter.ShowCapitalWorksInProgress = filter.ShowCapitalWorksCompleted = false;

                if (!_countCompleteEts)
                {
                    AddOpenJobFilter(filter);
                }
            }, null, false);
        });

        /// <summary>
        /// Matches SetEtsCount.
        /// </summary>
        public ICommand EtsCommand => new MvxCommand(() =>
        {
            NavigateToJobList(filter =>
            {
                filter.Ets = true;
                filter.ShowCapitalWorksOpen = filter.ShowCapitalWorksInProgress = filter.ShowCapitalWorksCompleted = false;

                if (!_countCompleteEts)
                {
                    AddOpenJobFilter(filter);
                }
            }, null, false);
        });

        /// <summary>
        /// Passing true applies user filtering in the base filter, and BaseFilterToOverdueFilter
        /// applies it again with the same inputs. The second call decides the result.
        /// </summary>
        public ICommand OverdueCommand => new MvxCommand(() =>
        {
            NavigateToJobList(BaseFilterToOverdueFilter, null, true);
        });

        /// <summary>
        /// Same double user filtering as the overdue command.
        /// </summary>
        public ICommand ScheduledOverdueCommand => new MvxCommand(() =>
        {
            NavigateToJobList(BaseFilterToScheduledOverdueFilter, null, true);
        });

        /// <summary>
        /// The form card and the chosen assignee, delivered together by the view's command
        /// parameter.
        /// </summary>
        public class FormAssignedFilterCommandArguments
        {
            public InspectionTypeFormViewModel Form { get; set; }
            public CompanyOrSystemUser SelectedCompanyOrSystemUser { get; set; }
        }

        public MvxAsyncCommand<FormAssignedFilterCommandArguments> FormAssignedFilterCommand => new MvxAsyncCommand<FormAssignedFilterCommandArguments>(async arguments =>
        {
            // Incomplete arguments are ignored, and nothing is saved.
            if (arguments == null || arguments.Form == null || arguments.SelectedCompanyOrSystemUser == null)
            {
                return;
            }

            await FormFilterAssignedCompanyOrUserChanged(arguments.Form, arguments.SelectedCompanyOrSystemUser);
        });

        /// <summary>
        /// The inspection list commands reuse the count filter methods, so each list matches its
        /// card's number.
        /// </summary>
        public ICommand InspectionScheduledCommand => new MvxAsyncCommand(() => NavigateToInspectionList(null, InspectionFilterToScheduledFilter));

        public ICommand InspectionCreatedCommand => new MvxAsyncCommand(() => NavigateToInspectionList(null, InspectionFilterToCreatedFilter));

        public ICommand InspectionCompletedCommand => new MvxAsyncCommand(() => NavigateToInspectionList(null, InspectionFilterToCompletedFilter));

        /// <summary>
        /// Surveillance commands pass the async filter, so NavigateToInspectionList awaits it
        /// before navigating.
        /// </summary>
        public ICommand SurveillanceScheduledCommand => new MvxAsyncCommand(() => NavigateToInspectionList(SurveillanceFilterToScheduledFilter, null));

        public ICommand SurveillanceCreatedCommand => new MvxAsyncCommand(() => NavigateToInspectionList(SurveillanceFilterToCreatedFilter, null));

        public ICommand SurveillanceCompletedCommand => new MvxAsyncCommand(() => NavigateToInspectionList(SurveillanceFilterToCompletedFilter, null));

        /// <summary>
        /// Opens every type and asset for the card's current range.
        /// </summary>
        public ICommand TimesheetViewAllCommand => new MvxAsyncCommand(async () =>
        {
            var dates = GetFromToDatesForTimesheets();

            await NavigateToTimesheetList(null, null, dates.FromDate.AsUnixTime(), dates.ToDate.AsUnixTime());
        });

        /// <summary>
        /// Builds the job filter, prepares the job list with it, then asks the home screen to
        /// switch to the job tab.
        /// </summary>
        private void NavigateToJobList(Action<JobAndCapitalWorkFilter> filterOptions, JobTypeCountViewModel jobTypeCount, bool applyUserFilterIfEnabled)
        {
            _crashReportingService.RecordAction("DashboardViewModel - NavigateToJobList", nameof(DashboardViewModel));

            // A fresh filter, so changes here do not touch any count's filter.
            var filter = GetBaseJobFilter(jobTypeCount, applyUserFilterIfEnabled);

            // Runs after the base filter, as in SetJobCount.
            filterOptions?.Invoke(filter);

            // The job list is prepared before the navigation event is raised, so it opens with
            // this filter and filtering locked.
            App.Locator.JobViewModel.Prepare(new JobViewModelArguments
            {
                Filter = filter,
                AllowFilter = false
            });

            // The destination is the job tab of the home screen.
            var eventArgs = new HomeViewModelNavigationRequestEventArgs
            {
                DestinationViewModel = HomeViewModelNavigationRequestEventArgs.Destination.Job
            };

            // With no handler attached, the list is prepared but nothing switches to it.
            HomeNavigationRequest?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Builds the inspection filter and either opens the surveillance screen or prepares the
        /// inspection tab and asks the home screen to switch to it.
        /// </summary>
        private async Task NavigateToInspectionList(Func<InspectionFilter, Task> asyncFilterOptions, Action<InspectionFilter> filterOptions)
        {
            _crashReportingService.RecordAction("DashboardViewModel - NavigateToInspectionList", nameof(DashboardViewModel));

            // The same base as the counts, so the list matches the card.
            var filter = GetBaseInspectionFilter();

            // Surveillance changes are awaited before any sync change.
            if (asyncFilterOptions != null)
            {
                await asyncFilterOptions(filter);
            }

            filterOptions?.Invoke(filter);

            // With the overdue setting on, the scheduled inspection filter has only an end bound,
            // and that still selects this sort.
            InspectionForListSortOrder? initialSort = null;
            // Lists opened from a date-bounded scheduled count sort by scheduled date.
            if (filter.PlannedDateFrom.HasValue || filter.PlannedDateTo.HasValue)
            {
                initialSort = InspectionForListSortOrder.ScheduledDate;
            }

            // Surveillance opens a separate inspection screen with form options and sync settings.
            // Other inspections switch the home tab.
            if (filter.InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Surveillance)
            {
                // Surveillance opens as a new screen. The sync settings are read at the moment of
                // navigation.
                await _navigationService.Navigate<InspectionViewModel, InspectionViewModelArguments>(new InspectionViewModelArguments
                {
                    Filter = filter,
                    AllowFilter = false,
                    InitialSort = initialSort,
                    InspectionForms = true,
                    SyncWhenBrowsingLists = await _dbSettingService.GetBooleanValue("Sync When Browsing Lists", true),
                    SyncWhenDataUpdated = await _dbSettingService.GetBooleanValue("Sync When Data Updated", true)
                });
            }
            else
            {
                // Plain inspections reuse the home screen's inspection tab and are prepared before
                // the switch request.
                App.Locator.InspectionViewModel.Prepare(new InspectionViewModelArguments
                {
                    Filter = filter,
                    AllowFilter = false,
                    InitialSort = initialSort
                });

                HomeNavigationRequest?.Invoke(this, new HomeViewModelNavigationRequestEventArgs
                {
                    DestinationViewModel = HomeViewModelNavigationRequestEventArgs.Destination.Inspection
                });
            }
        }

        /// <summary>
        /// Navigation starts without being awaited.
        /// </summary>
        private void ShowSettings()
        {
            _navigationService.Navigate<MenuViewModel, MenuViewModelArguments>(new MenuViewModelArguments
            {
                HomeViewModel = HomeViewModel
            });
        }

        /// <summary>
        /// Every read creates a new command. The settings menu receives HomeViewModel.
        /// </summary>
        public ICommand SettingsCommand => new MvxCommand(ShowSettings);

        public ICommand ChangeRoleCommand => new MvxAsyncCommand(ChangeRole);

        public ICommand UserProfilePictureChangeCommand => new MvxAsyncCommand(UserProfilePictureChange);

        /// <summary>
        /// Runs for every message from the messenger. Only a downloaded SystemUser table with at
        /// least one row reloads the assignee list. Existing form cards keep their earlier user
        /// lists.
        /// </summary>
        private async void OnSyncMessage(SyncMessage message)
        {
            if (message.SyncMessageType == SyncMessage.MessageType.TableDownloaded)
            {
                // Users are reloaded only when the sync downloaded at least one SystemUser row.
                if (message.TableDownloadedDetails?.Table == "SystemUser" && message.TableDownloadedDetails.ItemCount > 0)
                {
                    try
                    {
                        // LoadUsers has no catch of its own, so its errors are caught here.
                        await LoadUsers();
                    }
                    catch (Exception exception)
                    {
                        // Logged both to the server and locally, with the full sync service's last
                        // host.
                        var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();

                        await _logService.AddServerAndLocalLog(LogLevel.Critical, LogName, "Failed to reload user list after users downloaded during sync", exception, fullSyncService.LastUsedHost);
                    }
                }
            }
        }

        /// <summary>
        /// Applies a picked inspection range. For Custom it asks for dates and gives up if either
        /// prompt is cancelled. It then recomputes the three inspection counts and saves the
        /// duration.
        /// </summary>
        public IMvxAsyncCommand<RangeValue> InspectionRangeCommand => new MvxAsyncCommand<RangeValue>(async value =>
        {
            // Range selections are ignored while ViewCreated is still loading.
            if (_loading)
            {
                return;
            }

            // For Custom, the chosen dates are saved before the range is applied and counts are
            // recomputed.
            if (value.Duration == DateDuration.Custom)
            {
                // The current dates are offered as prompt defaults. The picker saves both dates to
                // settings once both are chosen.
                await ShowCardDatePicker(value, InspectionRange.StartDate, InspectionRange.EndDate, 
                    startDate => _settingsService.DashboardInspectionStartDate = startDate, 
                    endDate => _settingsService.DashboardInspectionEndDate = endDate);

                // A Custom option from a fresh RangeValues array has no dates, so a cancelled
                // prompt returns here and the previous range stays in place.
                if (!value.StartDate.HasValue || !value.EndDate.HasValue)
                {
                    return;
                }

                await RaisePropertyChanged(() => InspectionRangeTitle);
            }

            // Set before the counts, because the filter methods read InspectionRange.
            InspectionRange = value;
            await SetInspectionScheduledCount();
            await SetInspectionCreatedCount();
            await SetInspectionCompletedCount();

            // The duration is saved last. Custom dates were already saved by the picker.
            _settingsService.DashboardInspectionDuration = (int)value.Duration;
        });

        /// <summary>
        /// Same flow as the inspection range, for the three surveillance counts.
        /// </summary>
        public IMvxAsyncCommand<RangeValue> SurveillanceRangeCommand => new MvxAsyncCommand<RangeValue>(async value =>
        {
            if (_loading)
            {
                return;
            }

            // Custom surveillance dates are saved to their own settings.
            if (value.Duration == DateDuration.Custom)
            {
                await ShowCardDatePicker(value, SurveillanceRange.StartDate, SurveillanceRange.EndDate, 
                    startDate => _settingsService.DashboardSurveillanceStartDate = startDate, 
                    endDate => _settingsService.DashboardSurveillanceEndDate = endDate);

                if (!value.StartDate.HasValue || !value.EndDate.HasValue)
                {
                    return;
                }

                await RaisePropertyChanged(() => SurveillanceRangeTitle);
            }

            // Set before the counts, because the surveillance filters read SurveillanceRange.
            SurveillanceRange = value;
            await SetSurveillanceScheduledCount();
            await SetSurveillanceCreatedCount();
            await SetSurveillanceCompletedCount();

            // Only the duration is saved here.
            _settingsService.DashboardSurveillanceDuration = (int)value.Duration;
        });

        /// <summary>
        /// Same flow, except that it rebuilds the whole timesheet card.
        /// </summary>
        public IMvxAsyncCommand<RangeValue> TimesheetRangeCommand => new MvxAsyncCommand<RangeValue>(async value =>
        {
            if (_loading)
            {
                return;
            }

            if (value.Duration == DateDuration.Custom)
            {
                await ShowCardDatePicker(value, TimesheetRange.StartDate, TimesheetRange.EndDate,
                    startDate => _settingsService.DashboardTimesheetStartDate = startDate,
                    endDate => _settingsService.DashboardTimesheetEndDate = endDate);

                if (!value.StartDate.HasValue || !value.EndDate.HasValue)
                {
                    return;
                }

                await RaisePropertyChanged(() => TimesheetRangeTitle);
            }

            // Set before the rebuild, because GetFromToDatesForTimesheets reads TimesheetRange.
            TimesheetRange = value;
            // The card is rebuilt entirely, including the permitted type lookup.
            await UpdateTimesheetCounts();
            // Saved after the rebuild, as for the other ranges.
            _settingsService.DashboardTimesheetDuration = (int)value.Duration;
        });

        /// <summary>
        /// Asks for a start date, then an end date, writes both into the given RangeValue and saves
        /// them through the callbacks.
        /// </summary>
        private async Task ShowCardDatePicker(RangeValue rangeValue, DateTime? currentStart, DateTime? currentEnd, Action<DateTime?> saveStart, Action<DateTime?> saveEnd)
        {
            // The current start date is the prompt's default.
            var startResult = await _userDialogService.DatePromptAsync(new DatePromptConfig { Title = "Select a Start Date", SelectedDate = currentStart });
            // Cancelling either prompt keeps the range's previous dates and saves nothing.
            if (!startResult.Ok)
            {
                return;
            }

            // The end date cannot be earlier than the chosen start.
            var endResult = await _userDialogService.DatePromptAsync(new DatePromptConfig { Title = "Select an End Date", SelectedDate = currentEnd, MinimumDate = startResult.SelectedDate });
            // Cancelling the end prompt also leaves the start unsaved, because both are assigned
            // only below.
            if (!endResult.Ok)
            {
                return;
            }

            // Time parts are dropped so the range covers whole days.
            rangeValue.StartDate = startResult.Value.Date;
            // For example, a start picked as 3 March 14:20 is stored as 3 March 00:00.
            saveStart?.Invoke(rangeValue.StartDate);
            rangeValue.EndDate = endResult.Value.Date;
            // The end date is stored at midnight too.
            saveEnd?.Invoke(rangeValue.EndDate);
        }
    }
}
