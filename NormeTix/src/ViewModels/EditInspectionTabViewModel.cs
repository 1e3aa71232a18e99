/*
 * Backs the tabbed inspection-editing screen as an MvvmCross view model that takes typed arguments
 * and returns a typed result. The constructor stores the injected repositories and services, and
 * tries to resolve the optional computer-vision and Flic services from the IoC container. It then
 * seeds the three ID counters, subscribes weakly to location and status-change messages, and takes
 * a screen-on token from the hardware service. On navigation, Prepare(arguments) stores the
 * arguments, sets the alert button's visibility and starts location tracking. The parameterless
 * Prepare replays that step with the stored arguments when the view model is being rebuilt from
 * stasis.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.AssetWithContractRoads;
using NormeTix.Data.DataServices.CompaniesAndUsers;
using NormeTix.Data.DataServices.Councils;
using NormeTix.Data.DataServices.InspectionList;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.Location;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.DataServices.TimesheetTypesWithCompany;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Data.Repository;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.Settings;
using ExifLib;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Location;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MvvmCross;
using Plugin.DownloadManager;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using Action = System.Action;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionTabViewModel : MvxViewModel<EditInspectionTabViewModelArguments,
        EditInspectionTabViewModelResult>, IClosableViewModel
    {
        /// <summary>
        /// Private key string kept beside the public LogKey; LogKey is also the only initial entry
        /// of LogKeyList.
        /// </summary>
        private const string InspectionsMapKey = "Inspections";
        public const string LogKey = "EditInspectionTab";

        private readonly IAppInfoService _appInfoService;
        private readonly IReadableRepositoryAsync<Asset> _assetRepository;
        private readonly IAssetLocationService _assetLocationService;
        private readonly IAssetWithContractRoadService _assetWithContractRoadService;
        private readonly IAssetTypeService _assetTypeService;
        private readonly IAutoPilotService _autoPilotService;
        private readonly ICompanyContractService _companyContractService;
        private readonly IComputerVisionService? _computerVisionService;
        private readonly IWritableRepositoryAsync<ContractDocument> _contractDocumentRepository;
        private readonly IReadableRepositoryAsync<ContractSetting> _contractSettingRepository;
        private readonly ICouncilService _councilService;
        private readonly IReadableRepositoryAsync<CouncilRoad> _councilRoadRepository;
        private readonly ICrashReportingService _crashReportingService;
        private readonly IDbSettingService _dbSettingService;
        private readonly IFileService _fileService;
        private readonly System.IO.Abstractions.IFileSystem _fileSystem;
        private readonly IFlicService? _flicService;
        private readonly IFullSyncService _fullSyncService;
        private readonly IHardwareService _hardwareService;
        private readonly IWritableRepositoryAsync<InspectionDocument> _inspectionDocumentRepository;
        private readonly IInspectionForListService _inspectionForListService;
        private readonly IWritableRepositoryAsync<InspectionGroup> _inspectionGroupRepository;
        private readonly IInspectionLocationService _inspectionLocationService;
        private readonly IInspectionService _inspectionService;
        private readonly IWritableRepositoryAsync<InspectionStatus_> _inspectionStatusRepository;
        private readonly IReadableRepositoryAsync<InspectionType> _inspectionTypeRepository;
        private readonly IReadableRepositoryAsync<Job> _jobRepository;
        private readonly IJobForListService? _jobForListService;
        private readonly ILocationTrackingService _locationTrackingService;
        private readonly ILogService _logService;
        private readonly IReadableRepositoryAsync<Company> _companyRepository;
        private readonly IMvxMessenger _messenger;
        private readonly IMvxNavigationService _navigationService;
        private readonly IPermissionsService _permissionsService;
        private readonly IPhotoService _photoService;
        private readonly IPointService _pointService;
        private readonly IPushNotificationService _pushNotificationService;
        private IQuickJobService? _quickJobService;
        private readonly IReadableRepositoryAsync<Road> _roadRepository;
        private readonly IReadableRepositoryAsync<SystemUserContract> _userContractRepository;
        private readonly ISettingsService _settingsService;
        private readonly ITerminologyService _termService;
        private readonly IReadableRepositoryAsync<Timesheet> _timesheetRepository;
        private readonly ITimesheetTypeWithCompanyService _timesheetTypeService;
        private readonly IUploadSyncService _uploadSyncService;
        private readonly IUserDialogs _userDialogService;
        private readonly IReadableRepositoryAsync<SystemUserCouncil> _userCouncilRepository;
        private readonly ILocationService _locationService;
        private readonly IWritableRepositoryAsync<InspectionTracking> _inspectionTrackingRepository;
        private readonly IReadableRepositoryAsync<SystemUser> _systemUserRepository;
        /// <summary>
        /// Collects MvxGeoLocation fixes in arrival order; the list is created empty and is never
        /// reassigned, because the field is readonly.
        /// </summary>
        private readonly List<MvxGeoLocation> _locationsForGpx = new();
        /// <summary>
        /// Set by Prepare(arguments), so that the parameterless Prepare can replay it when
        /// _reloadingFromStasis is true.
        /// </summary>
        private EditInspectionTabViewModelArguments? _parameter;
        /// <summary>
        /// Read by the parameterless Prepare: when true, the stored _parameter is passed back
        /// through Prepare(arguments).
        /// </summary>
        private bool _reloadingFromStasis;
        /// <summary>
        /// The token must stay referenced for the subscription to last, because the subscription is
        /// made with MvxReference.Weak.
        /// </summary>
        private readonly MvxSubscriptionToken _locationMessageToken;
        private DateTime? _lastLocationUpdatedTimeForInspectionTracking;
        private DateTime? _lastLocationUpdatedTimeForAutoPilot;
        private MvxCoordinates? _lastLocationUpdatedForInspectionTracking;
        private MvxCoordinates? _lastLocationUpdatedForAutoPilot;
        private MvxSubscriptionToken? _syncListener;
        private MvxSubscriptionToken? _notificationListener;
        private MvxPropertyChangedListener? _titleListener;
        private readonly MvxSubscriptionToken _statusChangeMessageToken;
        private readonly List<Document> _unlinkedDocuments = new();
        private bool _allowCoPilot;
        private bool _allowAutoPilot;
        /// <summary>
        /// Starts as true, unlike the other flags here, which start as false.
        /// </summary>
        private bool _updateLocation = true;
        private bool _createGpxFromAutoPilot;
        private MvxSubscriptionToken? _flicMessageSubscription;
        private MvxSubscriptionToken? _quickJobMessageSubscription;
        private DateTime? _lastStartOrPauseException;
        /// <summary>
        /// Both dictionaries are keyed by string and created in the constructor, so they start
        /// empty rather than null.
        /// </summary>
        private Dictionary<string, int?> _previousChainages;
        private Dictionary<string, InspectionTracking> _inspectionTracking;
        public Func<Task>? HandleInspectionClose;
        /// <summary>
        /// Keyed by int, with one keyword-detection mode per key; it starts empty.
        /// </summary>
        private readonly Dictionary<int, DatabaseValue.CoPilotKeywordDetectionMode> _coPilotKeywordDetectionMode = new();
        /// <summary>
        /// Each semaphore is created as SemaphoreSlim(1, 1), so at most one caller holds it at a
        /// time and it starts free. The three guard inspection-tracking uploads, auto-pilot capture
        /// and the timesheet tab separately.
        /// </summary>
        private readonly SemaphoreSlim _uploadInspectionTrackingSemaphore = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim _autoPilotCaptureSemaphore = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim _timesheetTabSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// The list holds LogKey as its only initial entry; its element type allows null strings.
        /// </summary>
        private readonly List<string?> LogKeyList = new() { LogKey };

        public event EventHandler? AlertsUpdated;
        public event EventHandler? TrackingToggled;
        public event EventHandler<TabChangedEventArgs> TabChangedEvent;
        public event EventHandler InspectionsLoaded;
        public event EventHandler TabsUpdated;
        public event EventHandler<TabIndexChangedEventArgs> TabIndexChanged;

        string _title = "";
        /// <summary>
        /// _handlersAdded is paired with _handlersAddedLocker, just as _populateMapLocker,
        /// _updateTabsLocker and _determiningProximityLocker sit beside the state they are named
        /// after; they are plain objects used only as lock targets.
        /// </summary>
        readonly List<IHandler> _handlers = new();
        readonly object _handlersAddedLocker = new();
        readonly object _populateMapLocker = new();
        /// <summary>
        /// The entries are speed bands, each mapped to a distance in km. The first has only a 75
        /// km/h minimum, so it is open-ended above; the second spans 50 to 75 km/h. A speed of 100
        /// km/h lies only in the first band (1.0 km), 60 km/h only in the second (0.5 km), and 30
        /// km/h in neither.
        /// </summary>
        readonly List<ImportantDistanceForSpeed> _speedsForInspectionTracking = new()
        {
            new ImportantDistanceForSpeed { MinSpeedKmh = 75, DistanceKm = 1.0 },
            new ImportantDistanceForSpeed
            {
                MinSpeedKmh = 50,
                MaxSpeedKmh = 75,
                DistanceKm = 0.5
            }
        };
        /// <summary>
        /// Unlike the inspection-tracking list, this auto-pilot speed list starts with no entries.
        /// </summary>
        readonly List<ImportantDistanceForSpeed> _speedsForAutoPilot = new();
        readonly object _updateTabsLocker = new();
        readonly object _determiningProximityLocker = new();
        Dictionary<string, bool> _completeOnPause = new();
        List<InspectionViewModel> _customModuleLists = new();
        /// <summary>
        /// The auto-pilot status colour starts as the NormeTix green colour.
        /// </summary>
        private System.Drawing.Color _autoPilotStatusColour = Colour.NormeTixGreen;

        /// <summary>
        /// Starts at -1, which is not a valid index into Tabs.
        /// </summary>
        private int _selectedTabIndex = -1;
        bool _handlersAdded;
        bool _initialized;
        /// <summary>
        /// Nullable, and null until it is first assigned; a new source can replace it for each map
        /// population.
        /// </summary>
        CancellationTokenSource? _populateMapTokenSource;
        private bool _inspectionGroupViewModelInitialised;

        /// <summary>
        /// We need the next ids for new entries to use for files uploaded
        /// This creates an artifical id, on the app, which is unique for this device
        /// (based on Inspections because there are so edge concerns with specifically
        /// InspectionGroups).
        /// </summary>
        NextID NextNewInspectionGroupID { get; set; }
        /// <summary>
        /// Like the group counter, these are created in the constructor: the inspection counter
        /// with the default NextID constructor, and the inspection-action counter with -1.
        /// </summary>
        NextID NextNewInspectionID { get; set; }
        NextID NextNewInspectionActionID { get; set; }

        private System.Timers.Timer? _voiceRecordingTimer;
        private int _voiceRecordingTimeElapsed;
        private int _voiceRecordingDuration;
        private bool _isVoiceRecording;
        private bool _savedTrackingSetting;
        private bool _newlyCreated;

        /// <summary>
        /// Assigned once in the constructor from IHardwareService.GetScreenOnToken, and readonly
        /// afterwards.
        /// </summary>
        private readonly ScreenOnToken _screenOnToken;
        /// <summary>
        /// The observable collection raises change notifications, so views bound to Tabs see tabs
        /// being added and removed.
        /// </summary>
        public MvxObservableCollection<TabViewModel> Tabs { get; set; } = new();
        private List<Inspection> _allInspectionsInGroup = new();
        private List<AssetLocationWithWkb> _allAssetLocations = new();
        private List<Point> _allPointsInRoute = new();
        private List<InspectionLocation> _allInspectionLocations = new();
        private CancellationTokenSource? _updateTabsCancellationToken;
        private bool _determiningProximity;
        private bool _trackingEnabled;
        private bool _autoPilotStarted;
        private bool _coPilotButtonVisible;
        private bool _canSpeechToText;
        private int _coPilotButtonX;
        private int _coPilotButtonY;
        private bool _unreadAlerts;
        private bool _showAlertButton;
        private bool _showCompleteAllButton;
        private bool _hideTabs;
        private float _voiceRecordingPercentageRemaining;

        public EditInspectionTabViewModel(
            IAppInfoService appInfoService,
            IReadableRepositoryAsync<Asset> assetRepository,
            IAssetLocationService assetLocationService,
            IAssetTypeService assetTypeService,
            IAssetWithContractRoadService assetWithContractRoadService,
            IAutoPilotService autoPilotService,
            IReadableRepositoryAsync<Company> companyRepository,
            ICompanyContractService companyContractService,
            IWritableRepositoryAsync<ContractDocument> contractDocumentRepository,
            IReadableRepositoryAsync<ContractSetting> contractSettingRepository,
            ICouncilService councilService,
            IReadableRepositoryAsync<CouncilRoad> councilRoadRepository,
            ICrashReportingService crashReportingService,
            IDbSettingService dbSettingService,
            IFileService fileService,
            System.IO.Abstractions.IFileSystem fileSystem,
            IHardwareService hardwareService,
            IWritableRepositoryAsync<InspectionDocument> inspectionDocumentRepository,
            IInspectionForListService inspectionForListService,
            IWritableRepositoryAsync<InspectionGroup> inspectionGroupRepository,
            IInspectionLocationService inspectionLocationService,
            IInspectionService inspectionService,
            IWritableRepositoryAsync<InspectionStatus_> inspectionStatusRepository,
            IReadableRepositoryAsync<InspectionType> inspectionTypeRepository,
            IReadableRepositoryAsync<Job> jobRepository,
            ILocationTrackingService locationTrackingService,
            ILogService logService,
            IMvxMessenger messenger,
            IMvxNavigationService navigationService,
            IPermissionsService permissionsService,
            IPhotoService photoService,
            IPointService pointService,
            IPushNotificationService pushNotificationService,
            IReadableRepositoryAsync<Road> roadRepository,
            ISettingsService settingsService,
            ITerminologyService termService,
            ITimesheetTypeWithCompanyService timesheetTypeService,
            IReadableRepositoryAsync<Timesheet> timesheetRepository,
            IUploadSyncService uploadSyncService,
            IUserDialogs userDialogService,
            ILocationService locationService,
            IWritableRepositoryAsync<InspectionTracking> inspectionTrackingRepository,
            IFullSyncService fullSyncService,
            IReadableRepositoryAsync<SystemUser> systemUserRepository,
            IReadableRepositoryAsync<SystemUserContract> userContractRepository,
            IReadableRepositoryAsync<SystemUserCouncil> userCouncilRepository)
        {
            _appInfoService = appInfoService;
            _assetRepository = assetRepository;
            _assetLocationService = assetLocationService;
            _assetTypeService = assetTypeService;
            _assetWithContractRoadService = assetWithContractRoadService;
            _autoPilotService = autoPilotService;
            _companyRepository = companyRepository;
            _companyContractService = companyContractService;
            // TryResolve leaves _computerVisionService null when no IComputerVisionService is
            // registered, so code using it must allow for null.
            Mvx.IoCProvider.TryResolve<IComputerVisionService>(out _computerVisionService);
            _contractDocumentRepository = contractDocumentRepository;
            _contractSettingRepository = contractSettingRepository;
            _councilService = councilService;
            _councilRoadRepository = councilRoadRepository;
            _crashReportingService = crashReportingService;
            _dbSettingService = dbSettingService;
            _fileService = fileService;
            _fileSystem = fileSystem;
            // Like the computer-vision service, the Flic service is optional: the field stays null
            // when the container cannot resolve it.
            Mvx.IoCProvider.TryResolve<IFlicService>(out _flicService);
            _fullSyncService = fullSyncService;
            _hardwareService = hardwareService;
            _inspectionDocumentRepository = inspectionDocumentRepository;
            _inspectionForListService = inspectionForListService;
            _inspectionGroupRepository = inspectionGroupRepository;
            _inspectionLocationService = inspectionLocationService;
            _inspectionService = inspectionService;
            _inspectionStatusRepository = inspectionStatusRepository;
            _inspectionTrackingRepository = inspectionTrackingRepository;
            _inspectionTypeRepository = inspectionTypeRepository;
            _jobRepository = jobRepository;
            _locationTrackingService = locationTrackingService;
            _locationService = locationService;
            _logService = logService;
            _messenger = messenger;
            _navigationService = navigationService;
            _permissionsService = permissionsService;
            _photoService = photoService;
            _pointService = pointService;
            _pushNotificationService = pushNotificationService;
            _roadRepository = roadRepository;
            _settingsService = settingsService;
            _termService = termService;
            _uploadSyncService = uploadSyncService;
            _userDialogService = userDialogService;
            _systemUserRepository = systemUserRepository;
            _timesheetRepository = timesheetRepository;
            _timesheetTypeService = timesheetTypeService;
            _userContractRepository = userContractRepository;
            _userCouncilRepository = userCouncilRepository;

            // Both dictionaries are also created where they are declared; these lines make them
            // new, empty instances for each view model.
            _previousChainages = new Dictionary<string, int?>();
            _inspectionTracking = new Dictionary<string, InspectionTracking>();

            _crashReportingService.RecordAction(nameof(EditInspectionTabViewModel));

            // The group and inspection counters use the default NextID constructor, while the
            // action counter is given -1.
            NextNewInspectionGroupID = new NextID();
            NextNewInspectionID = new NextID();
            NextNewInspectionActionID = new NextID(-1);

            // With MvxReference.Weak, the messenger does not keep this view model alive, and the
            // subscription lasts only while the token stored in the readonly field is referenced.
            // The null third argument is the tag parameter.
            _locationMessageToken = _messenger.Subscribe<LocationTrackingService.LocationMessage>(OnLocationMessage, MvxReference.Weak, null);
            // ChangingStatusMessage deliveries go to StatusChanged, with the same weak-reference
            // rule as the location subscription above.
            _statusChangeMessageToken = _messenger.Subscribe<ChangingStatusMessage>(StatusChanged, MvxReference.Weak, null);

            // The token is taken at construction, before Prepare runs, and is kept in a readonly
            // field for the life of the view model.
            _screenOnToken = _hardwareService.GetScreenOnToken();
        }

        public override void Prepare()
        {
            // The base implementation runs first on every call; the stored arguments are replayed
            // only afterwards, when rebuilding from stasis.
            base.Prepare();
            if (_reloadingFromStasis)
            {
                // The null-forgiving operator assumes _parameter was restored before this point;
                // Prepare(arguments) then re-stores it, resets the alert button and restarts
                // location tracking.
                Prepare(_parameter!);
            }
        }

        public override void Prepare(EditInspectionTabViewModelArguments parameter)
        {
            // Stored first, so the lines below read from _parameter and the stasis path can reuse
            // it.
            _parameter = parameter;
            // Hides the alert button only when the screen was opened from an alert. A null
            // argument or a null FromAlert counts as false, so FromAlert = true gives
            // ShowAlertButton = false, while null or false gives true.
            ShowAlertButton = !(_parameter?.FromAlert ?? false);
            // Location tracking is started each time Prepare(arguments) runs, including when it is
            // replayed from stasis.
            _locationTrackingService.Start();
            // Notifies bindings that CanQuickSaveAndClose may have changed, so views re-read it
            // after the new arguments are stored.
            RaisePropertyChanged(() => CanQuickSaveAndClose);
        }
    }

}
