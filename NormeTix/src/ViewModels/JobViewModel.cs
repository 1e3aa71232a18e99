/*
 * Drives the job list screen and an embedded map of jobs. The constructor stores injected
 * services, builds the map child view model and its event hooks, subscribes to sync messages and
 * builds the sort menu. Prepare then runs a fixed order of steps: it reads navigation arguments,
 * initialises the map, loads permissions, asset types and sort options, and loads jobs with either
 * the given filter or one built from settings. A newer Prepare call cancels an older one through a
 * shared TaskCancel, and the older run stops at its next check. Map events are attached only after
 * the first job load.
 */
using Acr.UserDialogs;
using NormeTix.Data.DataServices.AssetLocationAssets;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.CompaniesAndUsers;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.InspectionTypes;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Data.DataServices.Location;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.DataServices.Roads;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.Settings;
using static NormeTix.DatabaseValue;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using JobType = NormeTix.Models.JobType;
using Unit = NormeTix.Models.Unit;

namespace NormeTix.ViewModels
{
    public partial class JobViewModel : MvxViewModel<JobViewModelArguments, JobViewModelResult>, IClosableViewModel, IViewModelWithMap
    {
        private readonly IAppInfoService _appInfoService;
        private readonly IAssetLocationAssetService _assetLocationAssetService;
        private readonly IAssetTypeService _assetTypeService;
        private readonly IAssetService _assetService;
        private readonly ICompanyContractService _companyContractService;
        private readonly IContractService _contractService;
        private readonly IReadableRepositoryAsync<ContractAssetType> _contractAssetTypeRepository;
        private readonly ICrashReportingService _crashReportingService;
        private readonly IDbSettingService _dbSettingsService;
        private readonly IFullSyncService _fullSyncService;
        private readonly IJobForListService _jobForListService;
        private readonly ILocationService _locationService;
        private readonly ILocationTrackingService _locationTrackingService;
        private readonly ILogService _logService;
        private readonly IMapService _mapService;
        private readonly IMvxMessenger _messenger;
        private readonly IMvxNavigationService _navigationService;
        private readonly IWritableRepositoryAsync<Job> _jobRepository;
        private readonly ISettingsService _settingsService;
        private readonly ISurveillanceInspectionService _surveillanceInspectionService;
        private readonly IUploadSyncService _uploadSyncService;
        private readonly IUserDialogs _userDialogService;
        private readonly IInspectionTypeService _inspectionTypeService;
        private readonly IInspectionService _inspectionService;
        private readonly IPermissionsService _permissionsService;
        private readonly IWritableRepositoryAsync<ContractSetting> _contractSettingRepository;
        private readonly IReadableRepositoryAsync<ContractInspectionType> _contractInspectionTypeRepository;
        private readonly IPhotoService _photoService;
        private readonly IFileSystem _fileSystem;
        private readonly IFileService _fileService;
        private readonly IReadableRepositoryAsync<ContractJobType> _contractJobTypeRepository;
        private readonly IReadableRepositoryAsync<JobType> _jobTypeRepository;
        private readonly IReadableRepositoryAsync<Company> _companyRepository;
        private readonly IReadableRepositoryAsync<Road> _roadRepository;
        private readonly IPointService _pointService;
        private readonly IJobLocationService _jobLocationService;
        private readonly MvxSubscriptionToken _syncMessage;
        /// <summary>
        /// Single-item key list passed with each log entry this class writes, so all its entries
        /// carry the "Job" key.
        /// </summary>
        private readonly List<string> LogKeyList = new List<string> { LogKey };
        /// <summary>
        /// Map event subscriptions held as add/remove pairs, so Prepare can detach and reattach
        /// them as a group and never leave a handler attached twice.
        /// </summary>
        private readonly List<IHandler> _handlers = new List<IHandler>();
        /// <summary>
        /// Guards the swap of _cancelPrepare, so two overlapping Prepare runs cannot both keep a
        /// live token.
        /// </summary>
        private readonly object _cancelPrepareLocker = new object();
        private const string LogKey = "Job";
        private const JobForListSortOrder _defaultSortOrder = JobForListSortOrder.ResponseTime;
        //Filtering
        private TaskCancel _cancelPrepare;
        private JobAndCapitalWorkFilter _filter;
        private JobAndCapitalWorkFilter _searchFilter;
        private JobAndCapitalWorkFilter _listAppliedFilter;

        public int _listPageSize = 100;
        private object _loadingMoreJobsLock = new object();
        private bool _loadingMoreJobs;
        private bool _jobsChangedViaEdit;
        private bool _jobsChangedViaSync;
        /// <summary>
        /// Rank for each activity type, filled in the constructor from Routine (0) through
        /// Programmed (4); a type not added here has no entry.
        /// </summary>
        private readonly Dictionary<ActivityType, int> _activityTypeSortOrder = new Dictionary<ActivityType, int>();
        private List<int> _notContractIds;
        private List<int> _notCouncilIds;
        private List<int> _notAssetIds;
        private List<JobTypeSubFilter> _jobTypeFilters;

        private bool _jobAllowedToViewOtherCompanies = true;
        private bool _jobAllowedToViewOthers = true;
        private List<IInterCompanyPermission> _jobAllowedToViewOtherCompaniesInterCompany;
        private bool _capitalWorksAllowedToViewOtherCompanies = true;
        private bool _capitalWorksAllowedToViewOthers = true;
        private List<IInterCompanyPermission> _capitalWorksAllowedToViewOtherCompaniesInterCompany;
        private List<IInterCompanyPermission> _capitalWorksTasksAllowedToViewOtherCompaniesInterCompany;
        /// <summary>
        /// Filled by LoadPermissions with one entry per preferred contract id; a contract defaults
        /// to showing priority unless its active ShowPriority setting parses as false.
        /// </summary>
        private readonly Dictionary<int, bool> _showPriorityForContract = new Dictionary<int, bool>();

        private readonly List<int> _downloadingThumbnailIndexes = new List<int>();
        private readonly object _downloadThumbnailIndexLocker = new object();

        private TaskCancel _currentLoadJobs;

        public bool IsVisible { get; set; } = true;

        private int _maxJobsToLoad = 1000;
        private readonly int _jobBoundsBufferPercentage = 15;
        private readonly int _jobBoundsBufferMetresMinimum = 1000;
        private readonly int _jobBoundsBufferMetresMaximum = 5000;
        private readonly int _jobBoundsReloadDistancePercentage = 10;
        private long _utmZone = -1;
        private bool _allowViewInspectionsOnAsset;
        private bool _allowViewJobsOnAsset;

        private readonly object _minLatLocker = new object();
        private readonly object _minLongLocker = new object();
        private readonly object _maxLatLocker = new object();
        private readonly object _maxLongLocker = new object();
        private bool _loadingJobsForMap;
        private Polygon _jobsLoadedForBounds;
        private Polygon _pendingLoadForBounds;
        private ProjNet.CoordinateSystems.Transformations.ICoordinateTransformation _transformToUtm;
        private ProjNet.CoordinateSystems.Transformations.ICoordinateTransformation _transformFromUtm;
        private TaskCancel _loadJobsCancel;
        private object _loadJobsCancelLocker = new object();
        private int? _lastSuccessfulJobCount;
        private bool _mapTooManyJobs;
        private int? _jobCountForMap;
        private bool _jobBoundsCantBeCreated;

        public int ListPage { get; set; }
        public event EventHandler ShowSortOptions;
        public event EventHandler<EventArgs> ReturnedFromSimilarJobs;
        public Func<Task> WaitUntilTopmost { get; set; }

        private bool _navigateBackButton;
        private bool _disableMapTab;
        private bool _mapShowing;
        private bool _similarJobs;
        private string _multiSelectHeaderTitle;
        private string _multiSelectConfirmText;
        private bool _multiSelect;
        private string _inspectionUniqueId;
        private int? _inspectionId;
        private int? _linkedJobID;
        private string _linkedJobUniqueID;
        private bool _filterSearchEnabled;
        private List<JobListItemViewModel> _jobsList;
        private int? _jobCount;
        private string _infoText;
        private JobForListSortOrder _sortOrder;
        private OptionViewModel _sortOptionsViewModel;
        private bool _addNewJobEnabled;
        private bool _useAllAssetTypes;
        private bool _showingAssetList;
        private MvxObservableCollection<AssetTypeGroupedByName> _assetTypes = new MvxObservableCollection<AssetTypeGroupedByName>();
        private int? _similarJobsSourceJobId;
        private bool _allowReopenCompletedJob;
        private float? _syncProgress;
        private bool _syncStarting;
        private bool _searchApplied;
        private string _jobListTitle;
        private bool _syncWhenBrowsingLists;
        private bool _syncWhenDataUpdated;
        private bool _isTablet;

        /// <summary>
        /// Only stores dependencies and builds child objects; no data is loaded here, and job
        /// loading waits for Prepare.
        /// </summary>
        public JobViewModel(IAppInfoService appInfoService,
            IAssetLocationService assetLocationService,
            IAssetLocationAssetService assetLocationAssetService,
            IAssetTypeService assetTypeService,
            IAssetService assetService,
            ICompanyContractService companyContractRepository,
            IContractService contractService,
            IReadableRepositoryAsync<ContractAssetType> contractAssetTypeRepository,
            ICrashReportingService crashReportingService,
            IFullSyncService fullSyncService,
            ILocationService locationService,
            ILocationTrackingService locationTrackingService,
            ILogService logService,
            IJobForListService jobForListService,
            IMapService mapService,
            IMvxMessenger messenger,
            IMvxNavigationService navigationService,
            IWritableRepositoryAsync<Job> jobRepository,
            IDbSettingService dbSettingService,
            ISettingsService settingsService,
            ISurveillanceInspectionService surveillanceInspectionService,
            IUploadSyncService uploadSyncService,
            IUserDialogs userDialogService,
            IInspectionTypeService inspectionTypeRepository,
            IInspectionService inspectionService,
            IPermissionsService permissionsService,
            IWritableRepositoryAsync<ContractSetting> contractSettingRepository,
            IReadableRepositoryAsync<ContractInspectionType> contractInspectionTypeRepository,
            IPhotoService photoService,
            IFileSystem fileSystem,
            IFileService fileService,
            IReadableRepositoryAsync<JobType> jobTypeRepository,
            IReadableRepositoryAsync<ContractJobType> contractJobTypeRepository,
            IReadableRepositoryAsync<Company> companyRepository,
            IReadableRepositoryAsync<AssetConditionalStyling> assetConditionalStylingRepository,
            IReadableRepositoryAsync<Road> roadRepository,
            IPointService pointService,
            IJobLocationService jobLocationService)
        {
            _appInfoService = appInfoService;
            _assetLocationAssetService = assetLocationAssetService;
            _assetTypeService = assetTypeService;
            _assetService = assetService;
            _contractService = contractService;
            _contractAssetTypeRepository = contractAssetTypeRepository;
            _crashReportingService = crashReportingService;
            _dbSettingsService = dbSettingService;
            _fullSyncService = fullSyncService;
            _locationService = locationService;
            _locationTrackingService = locationTrackingService;
            _jobForListService = jobForListService;
            _jobRepository = jobRepository;
            _logService = logService;
            _mapService = mapService;
            _messenger = messenger;
            _navigationService = navigationService;
            _settingsService = settingsService;
            _surveillanceInspectionService = surveillanceInspectionService;
            _uploadSyncService = uploadSyncService;
            _userDialogService = userDialogService;
            _inspectionTypeService = inspectionTypeRepository;
            _inspectionService = inspectionService;
            _permissionsService = permissionsService;
            _contractSettingRepository = contractSettingRepository;
            _contractInspectionTypeRepository = contractInspectionTypeRepository;
            _photoService = photoService;
            _fileSystem = fileSystem;
            _fileService = fileService;
            _companyContractService = companyContractRepository;
            _jobTypeRepository = jobTypeRepository;
            _contractJobTypeRepository = contractJobTypeRepository;
            _companyRepository = companyRepository;
            _roadRepository = roadRepository;
            _pointService = pointService;
            _jobLocationService = jobLocationService;

            // Lower numbers rank first, so Routine (0) comes before Hazard (1) and Programmed (4)
            // comes last.
            _activityTypeSortOrder.Add(ActivityType.Routine, 0);
            _activityTypeSortOrder.Add(ActivityType.Hazard, 1);
            _activityTypeSortOrder.Add(ActivityType.Provisional, 2);
            _activityTypeSortOrder.Add(ActivityType.PreApproved, 3);
            _activityTypeSortOrder.Add(ActivityType.Programmed, 4);

            _crashReportingService.RecordAction("JobViewModel");

            // The embedded map gets null for several dependencies and false for its last argument,
            // and keep-awake is switched off for it.
            MapViewModel = new MapViewModel(assetService.Repository, assetLocationService, assetLocationAssetService,
                contractAssetTypeRepository, crashReportingService, null, null, null, dbSettingService, null, null,
                Mvx.IoCProvider.Resolve<IHardwareService>(), locationTrackingService, logService, null, messenger, navigationService,
                settingsService, userDialogService, assetTypeService, permissionsService, assetConditionalStylingRepository, contractService, false)
            {
                AllowKeepAwake = false
            };
            // Gives this map instance its own name, separate from other maps in the app.
            MapViewModel.MapName = "JobOuterMap";
            // These pairs are only built here and are not attached yet; Prepare attaches them
            // after the first job load.
            _handlers.Add(new Handler<EventHandler<MapViewModelOpenItemCommandEventArgs>>(MapViewModel_ItemSelected
                , handler => MapViewModel.ItemSelected += handler
                , handler => MapViewModel.ItemSelected -= handler));
            _handlers.Add(new Handler<EventHandler>(MapViewModel_CurrentBoundsUpdated
                , handler => MapViewModel.CurrentBoundsUpdated += handler
                , handler => MapViewModel.CurrentBoundsUpdated -= handler));
            // The returned token is kept in a field because MvvmCross messenger subscriptions are
            // weak by default and are dropped once the token is collected.
            _syncMessage = _messenger.Subscribe<SyncMessage>(OnSyncMessage);
            // Each option's Tag carries the JobForListSortOrder it selects. The chainage and
            // priority labels come from the terminology service. The priority label falls back to
            // an empty string if the terminology lookup returns null.
            SortOptionsViewModel = new OptionViewModel
            {
                Title = "Sort by",
                OptionsList = new List<OptionItemViewModel>()
                {
                    new OptionItemViewModel() {Name = "Response Date", Tag = JobForListSortOrder.ResponseTime},
                    new OptionItemViewModel() {Name = "Created Date", Tag = JobForListSortOrder.CreatedDate},
                    new OptionItemViewModel() {Name = "Proximity", Tag = JobForListSortOrder.Proximity},
                    new OptionItemViewModel() {Name = "Asset, " + Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Chainage) + " " + Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Forward), Tag = JobForListSortOrder.ChainageForward},
                    new OptionItemViewModel() {Name = "Asset, " + Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Chainage) + " " + Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Reverse), Tag = JobForListSortOrder.ChainageReverse},
                    new OptionItemViewModel() {Name = Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Priority) ?? "", Tag = JobForListSortOrder.Priority},
                    new OptionItemViewModel() {Name = "Scheduled Date", Tag = JobForListSortOrder.ScheduledStart},
                    new OptionItemViewModel() {Name = "Most Recently Modified", Tag = JobForListSortOrder.ModifiedDate},
                }
            };
            // Selecting an option is reported through this event rather than by reading the list
            // afterwards.
            SortOptionsViewModel.OptionSelected += SortOptionsViewModel_OptionSelected;
        }

        /// <summary>
        /// Declared async void as an override, so the caller cannot await it or see its exceptions;
        /// every failure is caught below, logged and shown as an alert.
        /// </summary>
        public override async void Prepare(JobViewModelArguments parameter)
        {
            try
            {
                // Clearing the filter makes a run without a filter argument rebuild it from
                // settings, rather than reuse the filter from an earlier Prepare.
                _filter = null;
                await _logService.AddLog(LogLevel.Debug, nameof(JobViewModel), nameof(Prepare), LogKeyList);
                await UpdateSyncSettings();
                // A device that is not reported as small is treated as a tablet.
                IsTablet = !await _appInfoService.IsSmallDevice();
                // The new token replaces the old one under the lock, and the old token is
                // cancelled first. Example: if Prepare is called twice in quick succession, the
                // first run sees Cancelled at its next check and returns before loading jobs.
                var cancelPrepare = new TaskCancel();
                lock (_cancelPrepareLocker)
                {
                    _cancelPrepare?.Cancel();
                    _cancelPrepare = cancelPrepare;
                }

                // With no parameter, viewing jobs and inspections on an asset is allowed and the
                // back-button mode is off.
                _allowViewJobsOnAsset = parameter?.AllowViewJobsOnAsset ?? true;
                _allowViewInspectionsOnAsset = parameter?.AllowViewInspectionsOnAsset ?? true;
                _navigateBackButton = parameter?.NavigateBackButton ?? false;

                // Placeholder text shown while the remaining steps run.
                InfoText = "Loading...";

                MultiSelectHeaderTitle = parameter?.MultiSelectHeaderTitle;
                MultiSelectConfirmText = parameter?.MultiSelectConfirmText;
                MultiSelect = parameter?.MultiSelect ?? false;
                SimilarJobs = parameter?.SimilarJobs ?? false;
                SimilarJobsSourceJobId = parameter?.SimilarJobsSourceJobId;
                InspectionUniqueId = parameter?.InspectionUniqueId;
                InspectionId = parameter?.InspectionId;
                LinkedJobID = parameter?.LinkedJobID;
                LinkedJobUniqueID = parameter?.LinkedJobUniqueID;
                DisableMapTab = parameter?.DisableMapTab ?? false;
                // Example: LinkedJobID 42 gives the title "Jobs Linked To 42"; with no linked job
                // the title is "Jobs".
                JobListTitle = LinkedJobID == null ? "Jobs" : $"Jobs Linked To {LinkedJobID}";
                await SetMaximumJobCount();


                // The map is initialised before custom layers load. The layer load is not awaited,
                // so the rest of Prepare goes on without waiting for it.
                await MapViewModel.Initialize();
                MapViewModel.LoadCustomLayers().DoNotAwait();
                MapViewModel.ShowAssetsOption = true;
                MapViewModel.ShowFollowMeOption = true;
                // The saved camera is restored only when no inspection was passed; when one is
                // passed, ShowInspectionOnMap runs near the end of this method instead.
                if (InspectionUniqueId == null && InspectionId == null) await MapViewModel.LoadCameraSetting(LogKey);

                // First cancellation check, placed after the slow map setup.
                if (cancelPrepare.Cancelled) return;

                // Sync flags are only overwritten when arguments are given; otherwise the current
                // values stay.
                if (parameter != null)
                {
                    SyncWhenBrowsingLists = parameter.SyncWhenBrowsingLists;
                    SyncWhenDataUpdated = parameter.SyncWhenDataUpdated;
                }

                // The full sync is started without awaiting it; SyncStarting is raised first so
                // the view can show that a sync is under way.
                if (SyncWhenBrowsingLists)
                {
                    SyncStarting = true;
                    _fullSyncService.Sync(true, true, null, true);
                }

                // Permissions load before the job list, since they set whether adding jobs is
                // enabled and which contracts show priority.
                await LoadPermissions(parameter);
                FilterSearchEnabled = parameter?.AllowFilter ?? true;
                if (cancelPrepare.Cancelled) return;

                await LoadAssetTypes();
                SetSortOrderOptions();
                if (cancelPrepare.Cancelled) return;

                // An explicit filter argument takes precedence. Otherwise the filter is built from
                // settings and permissions, and the rebuilt _filter is then used for loading.
                if (parameter?.Filter != null)
                    await LoadJobs(parameter.Filter, "Loading jobs...", true);
                else
                {
                    await LoadFilteringFromSettingsAndPermissions();
                    await LoadJobs(_filter, "Loading jobs...", true);
                }

                if (cancelPrepare.Cancelled) return;

                // The map's handlers are joined once the filter is loaded, as a map reload reads
                // it; removing first keeps each one joined once.
                _handlers.ForEach(handler => handler.RemoveHandler());
                _handlers.ForEach(handler => handler.AddHandler());

                // Any search state left from an earlier visit is cleared once jobs are loaded.
                SearchApplied = false;

                // Runs when either form of inspection id is present, which is the same case in
                // which the saved camera was skipped.
                if (InspectionUniqueId != null || InspectionId != null)
                    await ShowInspectionOnMap(InspectionUniqueId, InspectionId);

                // Reads the "Add Jobs From Any Asset Type" setting, which is off when the setting
                // is missing.
                UseAllAssetTypes = await _dbSettingsService.GetBooleanValue("Add Jobs From Any Asset Type", false);

                await _logService.AddLog(LogLevel.Debug, nameof(JobViewModel), nameof(Prepare) + " finished", LogKeyList);
            }
            catch (Exception e)
            {
                // The failure is logged both to the server and locally at Critical level, with the
                // last sync host, and then a generic alert is shown.
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(JobViewModel), "Failed in " + nameof(Prepare), e, _fullSyncService.LastUsedHost);
                await _userDialogService.AlertAsync("Unable to load the job list properly, please try again.", "Asset Vision");
            }
        }

        /// <summary>
        /// Sets the reopen and add flags and fills _showPriorityForContract for the user's
        /// preferred contracts.
        /// </summary>
        private async Task LoadPermissions(JobViewModelArguments parameter)
        {
            //Device - Reopen Completed
            var allowReopenCompletedJob = await _permissionsService.IsUserAllowedByUsersCompany(LogKey, "Device - Reopen Completed");
            // Read from the user's company permission "Device - Reopen Completed".
            AllowReopenCompletedJob = allowReopenCompletedJob;

            //Device - Create
            var contracts = await _contractService.GetContracts(new ContractFilter { CompanyId = App.CompanyID, UserId = App.UserID, FilterOutNotPreferred = true });
            var contractIds = contracts.Select(contract => contract._id).ToList();
            var allowAdd = await _permissionsService.IsUserAllowedByUsersCompany(LogKey, "Device - Create");
            // Adding needs both the argument (true when the parameter or value is missing) and the
            // "Device - Create" permission. Example: AllowAdd false hides adding even when the
            // permission is granted.
            AddNewJobEnabled = (parameter?.AllowAdd ?? true) && allowAdd;

            //PriorityNumbers
            var priorityDisplays = await _contractSettingRepository.WhereAsync(setting =>
                setting.Name == "ShowPriority" && setting.Status == (int)Status.Active);

            // Writes by indexer, so a repeated contract id overwrites its entry rather than
            // throwing.
            foreach (var contractId in contractIds)
            {
                // If a contract has more than one active setting, the first match is used; the
                // null-conditional also covers a null result from the query.
                var visibleSetting = priorityDisplays?.FirstOrDefault(setting => setting.ContractID == contractId)?.Value;
                // A contract with no setting defaults to "true", which means priority is shown.
                if (visibleSetting == null) visibleSetting = "true";
                // bool.TryParse ignores case, so "False" gives false. Example: a missing setting
                // gives true, "false" gives false, and "yes" fails to parse and falls to the else
                // branch below.
                if (bool.TryParse(visibleSetting, out var visibleBoolean))
                {
                    _showPriorityForContract[contractId] = visibleBoolean;
                }
                else
                {
                    // Unparseable values show priority, which matches the default for a missing
                    // setting.
                    _showPriorityForContract[contractId] = true;
                }
            }
        }

        /// <summary>
        /// Location tracking is started each time the view appears, not once in Prepare, so it also
        /// restarts when returning to this screen.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();
            _locationTrackingService.Start();
        }
    }
}
