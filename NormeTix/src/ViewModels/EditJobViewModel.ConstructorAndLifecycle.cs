/*
 * Sets up the job editing view model and drives its lifecycle. The constructor stores every
 * injected service and repository in a field. It then subscribes to sync messages and builds the
 * child view models: workflow, mini map, asset hierarchy and two proximity filters. It also wires
 * their events back into this view model. Field initializers give the default state that the rest
 * of the class reads and changes. Navigation calls Prepare and Prepare(parameter) to start
 * location tracking and capture the arguments. ViewAppearing and ViewDisappearing stop and restart
 * tracking and run a deferred action once. LoadUserPermissions asks the permissions service about
 * each capability for the job's location and records every answer twice: once in the bindable
 * property and once in a backing field.
 */
using System.Linq.Expressions;
using MvvmCross.IoC;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

using Acr.UserDialogs;

using static NormeTix.Constants;
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.Activities;
using NormeTix.Data.DataServices.ActivityCategories;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.AssetHierarchyItems;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.AssetWithContractRoads;
using NormeTix.Data.DataServices.Classifications;
using NormeTix.Data.DataServices.CompaniesAndUsers;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.ContractReferences;
using NormeTix.Data.DataServices.Councils;
using NormeTix.Data.DataServices.InterventionAssetTypeWithActivities;
using NormeTix.Data.DataServices.Interventions;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Data.DataServices.JobTaskLogs;
using NormeTix.Data.DataServices.Location;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.DataServices.Regions;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.DataServices.TimesheetItems;
using NormeTix.Data.DataServices.TimesheetTypesWithCompany;
using NormeTix.Data.Repository;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.Settings;
using NormeTix.ViewModels.DropDown;

using AutoMapper;

using static NormeTix.DatabaseValue;

using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using JobType = NormeTix.Models.JobType;
using Unit = NormeTix.Models.Unit;

namespace NormeTix.ViewModels {
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler {
        /// <summary>
        /// Receives every dependency through injection so the container decides the
        /// implementations. Most parameters are only copied to fields. The asset hierarchy,
        /// contract asset hierarchy and hierarchy level repositories are not stored; they are
        /// handed straight to the AssetHierarchyViewModel built below.
        /// </summary>
        public EditJobViewModel(
            IActivityService activityService,
            IActivityCategoryService activityCategoryService,
            IAssetService assetService,
            IReadableRepositoryAsync<AssetHierarchyItemAsset> assetHierarchyItemAssetRepository,
            IAssetHierarchyItemService assetHierarchyItemService,
            IReadableRepositoryAsync<AssetHierarchyLevel> assetHierarchyLevelRepository,
            IReadableRepositoryAsync<AssetHierarchy> assetHierarchyRepository,
            IAssetLocationService assetLocationService,
            IReadableRepositoryAsync<AssetReferenceItem> assetReferenceItemRepository,
            IAssetWithContractRoadService assetWithContractRoadService,
            IAssetTypeService assetTypeService,
            IWritableRepositoryAsync<AssetTypeParent> assetTypeParentRepository,
            IBarcodeScannerService barcodeScannerService,
            IClassificationService classificationService,
            ICompanyContractService companyContractService,
            ICompanyOrSystemUserService companyOrSystemUserService,
            IReadableRepositoryAsync<CompanyRate> companyRateRepository,
            IContractService contractService,
            IContractAdministratorService contractAdministratorService,
            IReadableRepositoryAsync<ContractAssetHierarchy> contractAssetHierarchyRepository,
            IReadableRepositoryAsync<ContractAsset> contractAssetRepository,
            IReadableRepositoryAsync<ContractAssetType> contractAssetTypeRepository,
            IReadableRepositoryAsync<ContractJobType> contractJobTypeRepository,
            IContractReferenceService contractReferenceService,
            IReadableRepositoryAsync<ContractRoad> contractRoadRepository,
            ICouncilService councilService,
            IWritableRepositoryAsync<CouncilRoad> councilRoadRepository,
            IReadableRepositoryAsync<ContractSetting> contractSettingRepository,
            ICrashReportingService crashReportingService,
            IDbSettingService dbSettingService,
            IFileService fileService,
            IWritableRepositoryAsync<Flag> flagRepository,
            IReadableRepositoryAsync<HazardResponse> hazardResponseRepository,
            IImageService imageService,
            IImagePickerService imagePickerService,
            IWritableRepositoryAsync<Inspection> inspectionRepository,
            IWritableRepositoryAsync<InspectionAction> inspectionActionRepository,
            IWritableRepositoryAsync<InspectionTask> inspectionTaskRepository,
            IInterventionService interventionService,
            IReadableRepositoryAsync<InterventionAssetType> interventionAssetTypeRepository,
            IInterventionAssetTypeWithActivityService interventionAssetTypeWithActivityService,
            IWritableRepositoryAsync<JobAction> jobActionRepository,
            IWritableRepositoryAsync<JobActionReferenceItem> jobActionReferenceItemRepository,
            IJobTaskLogService jobTaskLogService,
            IWritableRepositoryAsync<Job> jobRepository,
            IWritableRepositoryAsync<JobAsset> jobAssetRepository,
            IWritableRepositoryAsync<JobComment> jobCommentRepository,
            IJobForListService jobForListService,
            IWritableRepositoryAsync<JobLog> jobLogRepository,
            IReadableRepositoryAsync<JobType> jobTypeRepository,
            ILocationService locationService,
            ILocationTrackingService locationTrackingService,
            ILogService logService,
            IMediaService mediaService,
            IMvxMessenger messenger,
            IMvxNavigationService navigationService,
            IPermissionsService permissionsService,
            IPhotoService photoService,
            IPointService pointService,
            IReadableRepositoryAsync<PublicHolidayContract> publicHolidayContractRepository,
            IReadableRepositoryAsync<PublicHoliday> publicHolidayRepository,
            IReadableRepositoryAsync<Reference> referenceRepository,
            IReadableRepositoryAsync<ReferenceItem> referenceItemRepository,
            IRegionService regionService,
            IWritableRepositoryAsync<Response> responseRepository,
            IReadableRepositoryAsync<RoadCarriageway> roadCarriagewayRepository,
            IReadableRepositoryAsync<NormeTix.Models.Road> roadRepository,
            IWritableRepositoryAsync<RoadClass> roadClassRepository,
            ISettingsService settingService,
            IWritableRepositoryAsync<SystemUser> systemUserRepository,
            IWritableRepositoryAsync<SystemUserContract> systemUserContractRepository,
            IWritableRepositoryAsync<SystemUserCouncil> systemUserCouncilRepository,
            ITaskService taskService,
            Services.ITerminologyService termService,
            ITimesheetItemService timesheetItemService,
            ITimesheetTypeWithCompanyService timesheetTypeService,
            IWritableRepositoryAsync<Unit> unitRepository,
            IUploadSyncService uploadSyncService,
            IUserDialogs userDialogService,
            IWorkflowItemHistoryService workflowItemHistoryService,
            IReadableRepositoryAsync<WorkflowItem> workflowItemRepository
            ) {

            // Plain field assignments. Two parameters are stored under shorter names:
            // systemUserContractRepository goes to _userContractRepository and
            // systemUserCouncilRepository goes to _userCouncilRepository.
            _activityService = activityService;
            _activityCategoryService = activityCategoryService;
            _assetHierarchyItemAssetRepository = assetHierarchyItemAssetRepository;
            _assetHierarchyItemService = assetHierarchyItemService;
            _assetReferenceItemRepository = assetReferenceItemRepository;
            _assetWithContractRoadService = assetWithContractRoadService;
            _assetTypeService = assetTypeService;
            _assetTypeParentRepository = assetTypeParentRepository;
            _assetService = assetService;
            _assetLocationService = assetLocationService;
            _barcodeScannerService = barcodeScannerService;
            _classificationService = classificationService;
            _companyContractService = companyContractService;
            _companyOrSystemUserService = companyOrSystemUserService;
            _companyRateRepository = companyRateRepository;
            _contractAdministratorService = contractAdministratorService;
            _contractAssetRepository = contractAssetRepository;
            _contractAssetTypeRepository = contractAssetTypeRepository;
            _contractJobTypeRepository = contractJobTypeRepository;
            _contractReferenceService = contractReferenceService;
            _contractRoadRepository = contractRoadRepository;
            _councilRoadRepository = councilRoadRepository;
            _contractService = contractService;
            _contractSettingRepository = contractSettingRepository;
            _councilService = councilService;
            _crashReportingService = crashReportingService;
            _dbSettingService = dbSettingService;
            _flagRepository = flagRepository;
            _hazardResponseRepository = hazardResponseRepository;
            _imageService = imageService;
            _imagePickerService = imagePickerService;
            _inspectionRepository = inspectionRepository;
            _jobActionRepository = jobActionRepository;
            _jobTaskLogService = jobTaskLogService;
            _jobActionReferenceItemRepository = jobActionReferenceItemRepository;
            _inspectionTaskRepository = inspectionTaskRepository;
            _inspectionActionRepository = inspectionActionRepository;
            _interventionService = interventionService;
            _interventionAssetTypeRepository = interventionAssetTypeRepository;
            _interventionAssetTypeWithActivityService = interventionAssetTypeWithActivityService;
            _jobAssetRepository = jobAssetRepository;
            _jobCommentRepository = jobCommentRepository;
            _jobForListService = jobForListService;
            _jobLogRepository = jobLogRepository;
            _jobRepository = jobRepository;
            _locationService = locationService;
            _locationTrackingService = locationTrackingService;
            _logService = logService;
            _jobTypeRepository = jobTypeRepository;
            _mediaService = mediaService;
            _messenger = messenger;
            _navigationService = navigationService;
            _fileService = fileService;
            _permissionsService = permissionsService;
            _photoService = photoService;
            _pointService = pointService;
            _publicHolidayContractRepository = publicHolidayContractRepository;
            _publicHolidayRepository = publicHolidayRepository;
            _regionService = regionService;
            _responseRepository = responseRepository;
            _roadRepository = roadRepository;
            _roadClassRepository = roadClassRepository;
            _referenceRepository = referenceRepository;
            _referenceItemRepository = referenceItemRepository;
            _roadCarriagewayRepository = roadCarriagewayRepository;
            _settingService = settingService;
            _systemUserRepository = systemUserRepository;
            _taskService = taskService;
            _termService = termService;
            _timesheetItemService = timesheetItemService;
            _timesheetTypeService = timesheetTypeService;
            _unitRepository = unitRepository;
            _uploadSyncService = uploadSyncService;
            _userContractRepository = systemUserContractRepository;
            _userCouncilRepository = systemUserCouncilRepository;
            _userDialogService = userDialogService;
            _workflowItemHistoryService = workflowItemHistoryService;
            _workflowItemRepository = workflowItemRepository;

            // Logs an action named after this view model with the crash reporting service, so
            // reports show that the edit job screen was created.
            _crashReportingService.RecordAction(nameof(EditJobViewModel));
            // The MvvmCross messenger holds weak references by default. The returned token must be
            // kept in a field, or the subscription can be collected and OnSyncMessage stops being
            // called.
            _syncMessageSubscription = _messenger.Subscribe<SyncMessage>(OnSyncMessage);

            // Built through the IoC container so WorkflowViewModel gets its own dependencies
            // resolved. Its Changed event is routed to a handler on this view model.
            WorkflowViewModel = Mvx.IoCConstruct<WorkflowViewModel>();
            WorkflowViewModel.Changed += WorkflowViewModel_Changed;

            // The mini map offers follow-me but does not keep that choice between uses. The
            // MapName set on the next line identifies this particular map instance.
            MapViewModel = new MapViewModel() { ShowFollowMeOption = true, RememberFollowMe = false, NavigateEnabled = true };
            MapViewModel.MapName = "JobDetailMiniMap";
            // When the user drags a map item, the asset type lookup and intervention check start
            // without being awaited. The drag event returns at once and the work finishes in the
            // background.
            MapViewModel.ItemDragged += (sender, e) => tryGetAssetTypeAndTryDetermineIntervention(e).DoNotAwait();

            // Built directly from the injected repositories, single-select and collapsible.
            AssetHierarchyViewModel = new AssetHierarchyViewModel(assetHierarchyRepository, contractAssetHierarchyRepository,
                assetHierarchyLevelRepository, assetHierarchyItemService.Repository,
                dbSettingService, contractService, permissionsService, false, true);
            // Choosing a different hierarchy item makes the current asset list stale, so the
            // handler clears it and the selected asset.
            AssetHierarchyViewModel.HierarchyItemSelected += AssetHierarchyViewModel_HierarchyItemSelected;
            // TasksVisible depends on whether TaskGroups has content. Every add, remove or reset
            // raises its change notification so bindings re-evaluate it.
            TaskGroups.CollectionChanged += (sender, e) => {
                RaisePropertyChanged(() => TasksVisible);
            };

            SetupSimilarJobs();

            // Two separate instances so the asset and parent asset dropdowns filter by proximity
            // independently, though they share the same services and messenger.
            AssetProximityFilterViewModel = new AssetWithContractRoadProximityDropDownFilterViewModel(_assetWithContractRoadService, _dbSettingService, _locationTrackingService, _messenger);
            ParentAssetProximityFilterViewModel = new AssetWithContractRoadProximityDropDownFilterViewModel(_assetWithContractRoadService, _dbSettingService, _locationTrackingService, _messenger);

            // The title joins the terminology term with its unit in brackets. Only the unit is
            // trimmed: a term "Distance Past" with unit " m " gives "Distance Past (m)".
            string distancePastTerm = _termService.GetTerminology(TerminologyKey.DistancePast);
            string distancePastUnit = _termService.GetTerminology(TerminologyKey.DistancePastUnit);
            DistancePastTitle = distancePastTerm + " (" + distancePastUnit.Trim() + ")";

            // Auto-property initializers run before the constructor body, so both text filter view
            // models already exist here. Each callback copies that filter's own typed Text into
            // the filter's TextSearch when the filter is applied.
            AssetTextFilterViewModel.ApplyFilter = filter => {
                filter.TextSearch = AssetTextFilterViewModel.Text;
            };
            ParentAssetTextFilterViewModel.ApplyFilter = filter => {
                filter.TextSearch = ParentAssetTextFilterViewModel.Text;
            };
        }

        /// <summary>
        /// Reacts to a hierarchy selection by emptying Assets and clearing SelectedAsset, so no
        /// asset from the previous hierarchy item stays selected.
        /// </summary>
        private void AssetHierarchyViewModel_HierarchyItemSelected(object sender, EventArgs e) {
            Assets.Clear();
            SelectedAsset = null;
        }

        /// <summary>
        /// Asset and parent asset text filters key their items by AssetWithContractRoadID, the same
        /// key type as the proximity filters built in the constructor.
        /// </summary>
        public TextDropDownFilterViewModel<int, AssetWithContractRoad, AssetWithContractRoadFilter> AssetTextFilterViewModel { get; } = new TextDropDownFilterViewModel<int, AssetWithContractRoad, AssetWithContractRoadFilter>(t => t.AssetWithContractRoadID);
        public TextDropDownFilterViewModel<int, AssetWithContractRoad, AssetWithContractRoadFilter> ParentAssetTextFilterViewModel { get; } = new TextDropDownFilterViewModel<int, AssetWithContractRoad, AssetWithContractRoadFilter>(t => t.AssetWithContractRoadID);
        /// <summary>
        /// Start and end point filters key points by their _id; each filter keeps its own text and
        /// results.
        /// </summary>
        public TextDropDownFilterViewModel<int, Point> StartPointTextFilterViewModel { get; } = new TextDropDownFilterViewModel<int, Point>(t => t._id);
        public TextDropDownFilterViewModel<int, Point> EndPointTextFilterViewModel { get; } = new TextDropDownFilterViewModel<int, Point>(t => t._id);

        private MvxObservableCollection<OverviewItem> _overviewItems = new MvxObservableCollection<OverviewItem>();

        /// <summary>
        /// Starts as true, so hazard interventions are allowed unless other code turns this off.
        /// </summary>
        private bool _allowHazardIntervention = true;

        private List<InterventionAssetTypeWithActivity> _applicableInterventionAssetTypes = new List<InterventionAssetTypeWithActivity>();

        private List<ActivityCategory> _activityCategories = new List<ActivityCategory>();
        private List<Activity> _activities = new List<Activity>();
        private List<Intervention> _interventions = new List<Intervention>();

        private bool _showingCurrentIntervention = true;

        private MvxObservableCollection<EditJobViewHistoricalItemViewModel> _interventionHistory = new MvxObservableCollection<EditJobViewHistoricalItemViewModel>();

        /// <summary>
        /// Starts as true, so quantity is calculated unless other code turns this off.
        /// </summary>
        private bool _shouldCalculateQuantity = true;

        private bool _showingCurrentQuantity = true;

        private MvxObservableCollection<EditJobViewHistoricalItemViewModel> _quantityHistory = new MvxObservableCollection<EditJobViewHistoricalItemViewModel>();

        // The state of the RoadHasReverseCarriageWay setting when the ContractRoad was selected.
        private bool _contractRoadHasBothDirections = true;

        /// <summary>
        /// Ten seconds, used as the display time for long toasts.
        /// </summary>
        private TimeSpan _longToastTime = new TimeSpan(days: 0, hours: 0, minutes: 0, seconds: 10);

        // A map to connect which carriageway is associated with an asset
        public Dictionary<int, Carriageway> _defaultCarriagewaysForAssets = new Dictionary<int, Carriageway>();

        /// <summary>
        /// Starts as true, so setting chainage waits first unless other code turns this off.
        /// </summary>
        private bool _delayBeforeSettingChainage = true;

        /// <summary>
        /// This prop is a hook to disable the use current location button
        /// so the user can't set the location.
        /// </summary>
        private bool _useCurrentLocationEnabled = true;

        private List<Council> _councils = new List<Council>();

        private bool _useCouncil = true;

        private List<AssetType> _parentAssetTypes = new List<AssetType>();

        /// <summary>
        /// Public lists that stay separate from the filtered dropdown contents and hold the full
        /// candidate asset and parent asset sets.
        /// </summary>
        public List<AssetWithContractRoad> ParentAssetsUnderlying = new List<AssetWithContractRoad>();
        public List<AssetWithContractRoad> AssetsUnderlying = new List<AssetWithContractRoad>();

        /// <summary>
        /// Value 0 is Forward and value 1 is Reverse. Field initializers run before the constructor
        /// stores _termService, so the descriptions come from the IoC container's terminology
        /// service, resolved once per entry.
        /// </summary>
        public List<EnumerationModel> Carriageways { get; set; } = new List<EnumerationModel>() {
                new EnumerationModel() { Value = 0, Description = Mvx.IoCProvider.Resolve<Services.ITerminologyService>().GetTerminology(TerminologyKey.Forward) },
                new EnumerationModel() { Value = 1, Description = Mvx.IoCProvider.Resolve<Services.ITerminologyService>().GetTerminology(TerminologyKey.Reverse) },
            };

        private List<Point> _points = new List<Point>();
        private List<Point> _startPoints = new List<Point>();
        private List<Point> _endPoints = new List<Point>();

        private List<RoadCarriageway> _roadCarriageways = new List<RoadCarriageway>();

        private List<AssetTypeGroupedByName> _assetTypes = new List<AssetTypeGroupedByName>();

        // These two props control whether all the button in the view are disabled. This is to hide them for PushingJobView
        // as PushingJobView uses the same view 'EditJobView' as Pothole and Floc.
        private bool _confirmSaveEnabled = true;
        public bool _madeSafeDisplayed = true;

        private bool _showCreateLinkedJob = true;
        private bool _createLinkedJobEnabled = true;

        /// <summary>
        /// State for creating a linked child job: its interventions, whether its quantity is
        /// calculated, and its company rates.
        /// </summary>
        private List<InterventionAndActivity> _childJobInterventions = new List<InterventionAndActivity>();
        private bool _childJobShouldCalculateQuantity = true;
        private List<CompanyRate> _childJobCompanyRates = new List<CompanyRate>();

        /// <summary>
        /// Offers two completion modes for child jobs, Complete and NoAction, in that order.
        /// </summary>
        public List<ChildJobCompletionMode> ChildJobCompletionModes = new List<ChildJobCompletionMode> {
            new ChildJobCompletionMode { Mode = SaveMode.Complete },
            new ChildJobCompletionMode { Mode = SaveMode.NoAction },
        };

        /// <summary>
        /// Default text for the control that opens the linked child job.
        /// </summary>
        private string _openChildJobText = "Open the linked job for editing";

        /// <summary>
        /// Thread-safe collection of the child jobs to complete.
        /// </summary>
        private ThreadSafeObservableCollection<JobToCompleteViewModel> _childJobsToComplete = new ThreadSafeObservableCollection<JobToCompleteViewModel>();

        private List<CompanyOrSystemUser> _companiesAndUsers = new List<CompanyOrSystemUser>();

        /// <summary>
        /// The key prefix keeps companies and users apart even when their ids match. Company 5
        /// gives "C5" and user 5 gives "U5". An entry with no company is treated as a user; if
        /// SystemUser is also null the key is just "U".
        /// </summary>
        public TextDropDownFilterViewModel<string, CompanyOrSystemUser> CompanyOrUserTextFilterViewModel { get; } = new TextDropDownFilterViewModel<string, CompanyOrSystemUser>(u => {
            if(u.Company == null) {
                return $"U{u.SystemUser?._id}";
            }
            return $"C{u.Company._id}";
        });

        private List<Region> _regions = new List<Region>();

        private List<Contract> _contracts = new List<Contract>();

        private bool _showingFlags = true;

        /// <summary>
        /// Readonly default range for searching linked assets; the value is fixed for the view
        /// model's lifetime.
        /// </summary>
        private readonly int _defaultLinkedAssetSearchRange = 1000;

        /// <summary>
        /// Starts as true, so changing the asset alters the linked assets unless other code turns
        /// this off.
        /// </summary>
        private bool _alterLinkedAssetsOnAssetChange = true;
        /// <summary>
        /// Starts as true, so setting the distance past creates the automatic job assets unless
        /// other code turns this off.
        /// </summary>
        private bool _distancePastTriggersCreateAutomaticJobAssets = true;

        /// <summary>
        /// Readonly, so the list instance never changes; only its contents are added or removed.
        /// </summary>
        private readonly List<int> _alertJustShownForJobAsset = new List<int>();

        private ThreadSafeObservableCollection<LinkedAssetViewModel> _displayedLinkedAssets = new ThreadSafeObservableCollection<LinkedAssetViewModel>();

        /// <summary>
        /// The assets returned from the server for the selected <c>_assetLocation</c>.
        /// <para>
        /// Used to create the <c>_linkedAssets</c> viewmodel list.
        /// </para>
        /// </summary>
        private List<AssetCore> _nearbyLinkableAssets = new List<AssetCore>();

        /// <summary>
        /// The viewmodel list based on the assets in <c>_nearbyLinkableAssets</c>.
        /// <para>
        /// It is a viewmodel version of these assets, with a CanLink value which is set to true for assets
        /// that are linked via the parent job of this job, when the job is created via
        /// a primary job action (Create child job for asset hierarchy level selected when reporting a job is a
        /// primary job action, just like Patching is).
        /// </para>
        /// <para>
        /// This list is used to build the <c>DisplayedLinkedAssets</c> list.
        /// </para>
        /// </summary>
        private List<LinkedAssetViewModel> _linkedAssets = new List<LinkedAssetViewModel>();

        /// <summary>
        /// A cache of ContractAsset objects used for linked assets cost calculation.
        /// </summary>
        private List<ContractAsset> _linkedContractAssets = new List<ContractAsset>();

        /// <summary>
        /// Linked asset filter items are keyed by their ID through the ICheckableViewModel
        /// interface.
        /// </summary>
        public TextDropDownFilterViewModel<int, ICheckableViewModel> LinkedAssetTextFilterViewModel { get; } = new TextDropDownFilterViewModel<int, ICheckableViewModel>(vm => vm.ID);

        private MvxObservableCollection<JobListItem> _linkedJobs = new MvxObservableCollection<JobListItem>();

        /// <summary>
        /// Readonly list of TaskCancel handles for asset location population; the list instance is
        /// fixed and only its entries change.
        /// </summary>
        private readonly List<TaskCancel> _cancelPopulateAssetLocations = new List<TaskCancel>();

        private List<EditJobMapItemViewModel> _jobLocations = new List<EditJobMapItemViewModel>();

        /// <summary>
        /// Photos for each stage (before, during, after) are kept in two lists: one for photos from
        /// the parent job and one for this job's own photos. All six lists are readonly.
        /// </summary>
        private readonly List<IPhoto> _photosBeforeFromParent = new List<IPhoto>();
        private readonly List<IPhoto> _photosDuringFromParent = new List<IPhoto>();
        private readonly List<IPhoto> _photosAfterFromParent = new List<IPhoto>();
        private readonly List<IPhoto> _photosBefore = new List<IPhoto>();
        private readonly List<IPhoto> _photosDuring = new List<IPhoto>();
        private readonly List<IPhoto> _photosAfter = new List<IPhoto>();

        private bool _showingAddPhoto = true;

        /// <summary>
        /// A 1000 ms timer that starts disabled. A System.Timers.Timer raises Elapsed on a
        /// thread-pool thread, not the UI thread.
        /// </summary>
        private System.Timers.Timer similarJobCounter = new System.Timers.Timer() {
            Interval = 1000, //ms
            Enabled = false,
        };

        /// <summary>
        /// Range for the similar jobs search, starting at 100.
        /// </summary>
        private int _similarJobsRange = 100;

        private bool _showingSimilarJobs = true;

        private MvxObservableCollection<EditJobViewHistoricalItemViewModel> _commentHistory = new MvxObservableCollection<EditJobViewHistoricalItemViewModel>();

        private bool _showingCurrentComments = true;

        /// <summary>
        /// The job status colour starts as black.
        /// </summary>
        private System.Drawing.Color _jobStatusColour = Colour.Black;

        private bool _showPriority = true;

        private MvxObservableCollection<EditJobViewHistoricalItemViewModel> _priorityHistory = new MvxObservableCollection<EditJobViewHistoricalItemViewModel>();

        private List<Priority> _priorities = new List<Priority>();

        private bool _showingCurrentPriority = true;

        private MvxObservableCollection<EditJobViewHistoricalItemViewModel> _jobHistory = new MvxObservableCollection<EditJobViewHistoricalItemViewModel>();

        private ThreadSafeObservableCollection<TaskGroupViewModel> _taskGroups = new ThreadSafeObservableCollection<TaskGroupViewModel>();

        private List<JobListItem> _childJobs = new List<JobListItem>();

        /// <summary>
        /// Used to disable automatically setting the use current location - this will be set back to true manually i.e. if the user clicks 'use current location' button.
        /// </summary>
        private bool _allowAutomaticUseCurrentLocation = true;

        /// <summary>
        /// A dedicated object used as a lock target, so locking it shares no monitor with other
        /// code.
        /// </summary>
        private object _applyContractReferenceValuesLocker = new object();

        /// <summary>
        /// Set from the navigation arguments in Prepare(parameter); it defaults to true when no
        /// value is given.
        /// </summary>
        private bool _allowRebuildPrompt = true;

        private readonly List<JobAction> _downloadedJobActions = new List<JobAction>();

        private bool _tasksAllExpanded = true;

        /// <summary>
        /// Set by ViewDisappearing so ViewAppearing knows tracking was stopped and must be
        /// restarted.
        /// </summary>
        private bool _locationTrackingStopped;

        /// <summary>
        /// Hides the overview and starts location tracking as soon as the view model is prepared,
        /// before any view appears.
        /// </summary>
        public override void Prepare() {
            base.Prepare();
            ShowOverview = false;
            _locationTrackingService.Start();
        }

        /// <summary>
        /// Stores the arguments and copies three values from them. The null-conditional reads mean
        /// a null parameter gives null asset type IDs and null inspection route asset IDs, and the
        /// rebuild prompt falls back to allowed.
        /// </summary>
        public override void Prepare(EditJobViewArguments parameter) {
            _parameter = parameter;
            _allowedAssetTypeIds = _parameter?.AssetTypeIDs;
            _inspectionRouteAssetIds = _parameter?.InspectionRouteAssetIds;
            _allowRebuildPrompt = _parameter?.AllowRebuildPrompt ?? true;
        }

        /// <summary>
        /// Tracking restarts only when ViewDisappearing stopped it, so the first appearance does
        /// not start it a second time after Prepare. This is an async void override, so an
        /// exception from _runOnAppear is not returned to any caller.
        /// </summary>
        public override async void ViewAppearing() {
            base.ViewAppearing();

            if(_locationTrackingStopped) {
                _locationTrackingStopped = false;
                _locationTrackingService.Start();
            }

            // Runs the deferred action at most once. It is cleared only after the await finishes,
            // so if it throws, it stays set and runs again on the next appearance.
            if(_runOnAppear != null) {
                await _runOnAppear();
                _runOnAppear = null;
            }
        }

        /// <summary>
        /// Stops location tracking while the view is hidden and records that, so ViewAppearing can
        /// restart it.
        /// </summary>
        public override void ViewDisappearing() {
            base.ViewDisappearing();
            _locationTrackingService.Stop();
            _locationTrackingStopped = true;
        }

        /// <summary>
        /// Initializes the map only once per view model. The flag is set only after Initialize
        /// completes, so if Initialize throws, the next call tries again. Custom layers load in the
        /// background without delaying the caller.
        /// </summary>
        private async Task InitialiseMapViewModel() {
            if(_mapViewModelInitialised == true) {
                return;
            }
            await MapViewModel.Initialize();
            TaskExtensions.DoNotAwait(MapViewModel.LoadCustomLayers());

            _mapViewModelInitialised = true;

        }

        /// <summary>
        /// Loads the current user's permissions for the job's location.
        /// <para>
        /// These values control what the EditJobView allows, such as editing the schedule or assignment.
        /// </para>
        /// </summary>
        private async Task LoadUserPermissions() {

            // Can complete job role
            bool result = await _permissionsService.IsUserAllowedByUsersCompany(JobLocationKey, "Device - Complete Job");
            // Each check writes two places. The bindable property drives the UI. The
            // _…UserPermission field keeps the raw permission, so code that later changes the
            // property can still go back to what the user is allowed.
            CanCompleteJob = _canCompleteJobUserPermission = result;

            result = await _permissionsService.IsUserAllowedByUsersCompany(JobLocationKey, "Device - Edit Priority");
            CanEditPriority = _canEditPriorityUserPermission = result;

            result = await _permissionsService.IsUserAllowedByUsersCompany(JobLocationKey, "Device - Edit");
            CanEditJob = _canEditJobUserPermission = result;

            // This can only switch ShowingAddPhoto off, never on. It stays true only when it was
            // already true and the user may edit the job.
            ShowingAddPhoto &= CanEditJob;

            // The checks run one after another with awaits, each for the same JobLocationKey.
            // Every property is therefore set in turn as its answer arrives, not all at once.
            result = await _permissionsService.IsUserAllowedByUsersCompany(JobLocationKey, "Device - Create Timesheets");
            CanCreateTimesheets = _canCreateTimesheetsUserPermission = result;

            result = await _permissionsService.IsUserAllowedByUsersCompany(JobLocationKey, "Device - Edit Assignment");
            AssignUserAllowed = _assignUserAllowedUserPermission = result;

            result = await _permissionsService.IsUserAllowedByUsersCompany(JobLocationKey, "Device - Edit Schedule");
            SchedulingAllowed = _schedulingAllowedUserPermission = result;

            // The approval permission is checked last; CanApproveJob stays at its earlier value
            // until this last answer arrives.
            result = await _permissionsService.IsUserAllowedByUsersCompany(JobLocationKey, "Device - Approval");
            CanApproveJob = _canApproveJobUserPermission = result;
        }
    }
}
