/*
 * Holds the dependencies and working state of the view model that edits one inspection, and wires
 * them up when MvvmCross creates it. The constructor stores every injected service and repository
 * in a readonly field, subscribes to SyncMessage through the messenger, and records the view
 * model's name with crash reporting. It then builds a WorkflowViewModel and an
 * AssetHierarchyViewModel and hooks their events. Workflow edits mark the inspection as changed,
 * and choosing a hierarchy item clears the current asset choice. MvvmCross calls Prepare after
 * construction and before Initialize; Prepare stores the navigation argument and copies it into
 * the fields. The fields track map markers, point and chainage choices, workflow status,
 * cancellation tokens and locks.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.AssetHierarchyItems;
using NormeTix.Data.DataServices.AssetLocationAssets;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.AssetWithContractRoads;
using NormeTix.Data.DataServices.Classifications;
using NormeTix.Data.DataServices.CompaniesAndUsers;
using NormeTix.Data.DataServices.ContractReferences;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.Councils;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.InspectionList;
using NormeTix.Data.DataServices.InspectionTaskLogs;
using NormeTix.Data.DataServices.InspectionTypes;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Data.DataServices.Location;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.DataServices.Roads;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.DataServices.TimesheetTypesWithCompany;
using NormeTix.Data.Repository;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewModels.DropDown;
using static NormeTix.DatabaseValue;
using NetTopologySuite.Geometries;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Plugin.DeviceInfo;
using Plugin.Media.Abstractions;
using Statements;
using Point = NormeTix.Models.Point;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionViewModel : MvxViewModel<EditInspectionViewModelArguments>, IInspectionTasksHandler, ITasksHandler,
        IEditQuickInspectionViewModelParent
    {
        /// <summary>
        /// Key string kept as a constant so every place that uses it gets exactly the same text.
        /// </summary>
        private const string InspectionsMapKey = "Inspections";
        /// <summary>
        /// Injected dependencies from here down are assigned once in the constructor and are
        /// readonly, so they cannot be swapped for other instances later.
        /// </summary>
        private readonly IAssetService _assetService;
        private readonly IReadableRepositoryAsync<AssetDefinition> _assetDefinitionRepository;
        private readonly IWritableRepositoryAsync<AssetReferenceItem> _assetReferenceItemRepository;
        private readonly IAssetLocationService _assetLocationService;
        private readonly IAssetLocationAssetService _assetLocationAssetService;
        private readonly IAssetTypeService _assetTypeService;
        private readonly IAssetWithContractRoadService _assetWithContractRoadService;
        private readonly IClassificationService _classificationService;
        private readonly ICompanyContractService _companyContractService;
        private readonly IContractReferenceService _contractReferenceService;
        private readonly ICouncilService _councilService;
        private readonly IWritableRepositoryAsync<CouncilRoad> _councilRoadRepository;
        private readonly ICrashReportingService _crashReportingService;
        private readonly IDbSettingService _dbSettingService;
        private readonly IFileService _fileService;
        private readonly IFullSyncService _fullSyncService;
        private readonly IImageService _imageService;
        private readonly IImagePickerService _imagePickerService;
        private readonly IInspectionService _inspectionService;
        private readonly IWritableRepositoryAsync<InspectionAction> _inspectionActionRepository;
        private readonly IWritableRepositoryAsync<InspectionActionReferenceItem> _inspectionActionReferenceItemRepository;
        private readonly IInspectionForListService _inspectionForListService;
        private readonly IWritableRepositoryAsync<InspectionGroup> _inspectionGroupRepository;
        private readonly IWritableRepositoryAsync<InspectionStatus_> _inspectionStatusRepository;
        private readonly IInspectionTaskLogService _inspectionTaskLogService;
        private readonly IInspectionTypeService _inspectionTypeService;
        private readonly IWritableRepositoryAsync<Job> _jobRepository;
        private readonly IJobForListService _jobForListService;
        private readonly ILocationService _locationService;
        private readonly ILocationTrackingService _locationTrackingService;
        private readonly ILogService _logService;
        private readonly IMediaService _mediaService;
        private readonly IMvxMessenger _messenger;
        private readonly IMvxNavigationService _navigationService;
        private readonly IPermissionsService _permissionsService;
        private readonly IPhotoService _photoService;
        private readonly IPointService _pointService;
        private readonly IWritableRepositoryAsync<Reference> _referenceRepository;
        private readonly IWritableRepositoryAsync<ReferenceItem> _referenceItemRepository;
        private readonly IWritableRepositoryAsync<RoadCarriageway> _roadCarriagewayRepository;
        private readonly ISurveillanceInspectionService _surveillanceInspectionService;
        private readonly IWritableRepositoryAsync<SystemUser> _systemUserRepository;
        private readonly ITaskService _taskService;
        private readonly ITerminologyService _termService;
        private readonly ITimesheetTypeWithCompanyService _timesheetService;
        private readonly IUploadSyncService _uploadSyncService;
        private readonly IUserDialogs _userDialogService;
        private readonly IWritableRepositoryAsync<SystemUserContract> _userContractRepository;
        private readonly IWritableRepositoryAsync<SystemUserCouncil> _userCouncilRepository;
        private readonly IInspectionTrackingService _inspectionTrackingService;
        private readonly IReadableRepositoryAsync<InspectionTracking> _inspectionTrackingRepository;
        private readonly IBarcodeScannerService _barcodeScannerService;
        private readonly IRoadService _roadService;
        private readonly IWritableRepositoryAsync<CustomModuleParent> _customModuleParentRepository;
        private readonly IWritableRepositoryAsync<CustomModuleLink> _customModuleLinkRepository;
        private readonly IReadableRepositoryAsync<AssetHierarchy> _assetHierarchyRepository;
        private readonly IReadableRepositoryAsync<ContractAssetHierarchy> _contractAssetHierarchyRepository;
        private readonly IReadableRepositoryAsync<AssetHierarchyLevel> _assetHierarchyLevelRepository;
        private readonly IAssetHierarchyItemService _assetHierarchyItemService;
        private readonly IReadableRepositoryAsync<AssetHierarchyItemAsset> _assetHierarchyItemAssetRepository;
        private readonly IContractService _contractService;
        /// <summary>
        /// The MvvmCross messenger keeps subscriptions weakly by default, so this token must stay
        /// referenced in a field; if it were dropped and garbage collected, OnSyncMessage would
        /// silently stop receiving SyncMessage.
        /// </summary>
        private readonly MvxSubscriptionToken _syncMessageSubscription;
    
        /// <summary>
        /// Fixed display strings for the action sheet and the status buttons, kept as constants so
        /// each label is spelled the same everywhere it is shown or compared.
        /// </summary>
        private const string ActionSheetCancel = "Cancel";
        private const string EndTimeDefault = "has not started";
        private const string StatusButtonStart = "START";
        private const string StatusButtonCancel = "CANCEL";
        private const string StatusButtonComplete = "COMPLETE";
        private const string StatusButtonResume = "RESUME";
        private const string StatusButtonPause = "PAUSE";
        private const string StatusButtonSave = "SAVE";

        /// <summary>
        /// Further key strings used alongside InspectionsMapKey; as constants they cannot drift
        /// between the places that use them.
        /// </summary>
        private const string InspectionTrackingMapKey = "InspectionTracking";
        private const string InspectionLocationsMapKey = "InspectionLocations";
      
        /// <summary>
        /// Fixed limits kept as named constants so every use of each one reads the same value.
        /// </summary>
        private const int RangeForNearbyAsset = 1000;
        private const int DefaultLengthForNewAsset = 50;

        /// <summary>
        /// Filled in by Prepare before CopyParameterIntoVariables runs, so the navigation argument
        /// is already in the field when that call executes.
        /// </summary>
        private EditInspectionViewModelArguments _parameter;

        /// <summary>
        /// The constructor arguments are hours, minutes and seconds, so (0, 0, 10) gives exactly
        /// ten seconds.
        /// </summary>
        private TimeSpan _longToastTime = new TimeSpan(0, 0, 10); //time span applied to long duration toasts
        private bool _initialising;
        /// <summary>
        /// Starts as true, so the first appearance of the view reloads the map without any earlier
        /// call having to set it.
        /// </summary>
        private bool _reloadMapInViewAppeared = true; //trigger reload on Map on navigate.
        private bool _closeOnSave;
        private InspectionGroup _inspectionGroup;
        /// <summary>
        /// Written with its full namespace because System.Timers is not imported; through the
        /// usings above, a bare Timer would resolve to System.Threading.Timer, which has a
        /// different API.
        /// </summary>
        private System.Timers.Timer _timer;
        private int? _routeContractRoadId;

        /// <summary>
        /// The properties below are fixed after Prepare() and cannot be changed to a different values once Init() is done
        /// </summary>
        private readonly int? _inspectionTypeIdForTasks;
        private readonly int? _contractIdForTasks;

        private readonly NextID _nextNewInspectionID;

        private bool _showMapOnStart;

        private string _assetUniqueID;
        private int? _assetID;

        /// <summary>
        /// this turns true when the user adds a photo or comments in the actions, and returns back to false once we save the actions
        /// </summary>
        private bool _mustSaveActions;

        /// <summary>
        /// True if any of the available actions for the inspection group (e.g. a pavement inspection) has any data at all.
        /// </summary>
        private bool _hasActions;

        /// <summary>
        /// Created empty rather than left null, so code can enumerate or add to it before any
        /// actions have been downloaded.
        /// </summary>
        private List<InspectionAction> _downloadedInspectionActions = new List<InspectionAction>();

        #region Map Properties

        /// <summary>
        /// Starts as an empty list, so the map-item list can be read or cleared before any
        /// locations are loaded.
        /// </summary>
        private List<InspectionMapItemViewModel> _inspectionLocations = new List<InspectionMapItemViewModel>();

        /// <summary>
        /// Separate marker objects for the start and the end of the inspection; both stay null
        /// until assigned.
        /// </summary>
        private AssetMapItemViewModel _inspectionStartMarker;
        private AssetMapItemViewModel _inspectionEndMarker;

        #endregion

        #region Fields

        /// <summary>
        /// Created once and never replaced, because the field is readonly; only its contents
        /// change.
        /// </summary>
        private readonly List<IHandler> _handlers = new List<IHandler>();
        private bool _cancelBothDirectionsChangedProcessing;
        private bool _cancelEntireRoadChangedProcessing;
        private bool _cancelUpdateLocationFromChainage;
        private bool _triggerCameraUpdate;
        private bool _disableLocationLoading;
        private TaskCancel _cancelLocationChangeAction;
        private TaskCancel _generateQuickInspectionsTask;
        /// <summary>
        /// Each CancellationTokenSource can be cancelled to signal pending work that used its token
        /// to stop; once cancelled, a source cannot be reset and must be replaced with a new one.
        /// </summary>
        private CancellationTokenSource _chainageChangedToken;
        private CancellationTokenSource _applyContractReferenceToken;
        private bool _allowLoadInspectionLinesOnMap = true;
        /// <summary>
        /// Private lock object, so no outside code can take the same lock; unlike the two lockers
        /// below, this field is not readonly.
        /// </summary>
        private object _applyContractReferenceLock = new object();
        public ICommand SaveParentedModules;
        /// <summary>
        /// Dedicated private lock objects, one for the quick-inspection task and one for new
        /// inspection IDs, so the two areas never block each other.
        /// </summary>
        private readonly object _quickInspectionsTaskLocker = new object();
        private readonly object _newInspectionIdLocker = new object();

        /// <summary>
        /// Nullable ids that stay null until a value is assigned.
        /// </summary>
        private int? _tasksLoadedForInspectionTypeID;
        private int? _tasksLoadedForContractID;
        private bool _taskValueChanged;

        private bool _scanAssetEnabled;
        #endregion

        #region Inspection Properties

        private string _headerText;

        #region Asset
        /// <summary>
        /// MvxObservableCollection raises collection-change notifications, so bound views update
        /// when items are added or removed; it starts empty rather than null.
        /// </summary>
        private MvxObservableCollection<AssetTypeGroupedByName> _jobAssetTypes = new MvxObservableCollection<AssetTypeGroupedByName>();

        /// <summary>
        /// Both lists start empty, so they can be read before any carriageways or assets are
        /// loaded; the second one is public and mutable from outside.
        /// </summary>
        private List<RoadCarriageway> _roadCarriageways = new List<RoadCarriageway>();
        public List<AssetWithContractRoad> assetsUnderlying = new List<AssetWithContractRoad>();


        #endregion


        #region Road
        private bool _bothDirections;
        private bool _entireRoad;

        #endregion

        #region Location

        private bool _canViewAssetDetails;
        private bool _pointsLoading;
        /// <summary>
        /// _points starts as an empty list, but _roadPoints has no initialiser and stays null until
        /// it is assigned.
        /// </summary>
        private List<Point> _points = new List<Point>();
        private List<Point> _roadPoints;
        private Point _selectedStartPoint;
        private Point _selectedEndPoint;
        /// <summary>
        /// Nullable so that null can stand for no value, as distinct from zero.
        /// </summary>
        private int? _chainageFrom;
        private int? _startDistancePast;
        private int? _chainageTo;
        private int? _endDistancePast;

        #endregion

        #region Comments and Attachments

        private bool _commentsChanged;
        private string _comments;
        private string _distancePastTitle;

        #endregion

        #region External Data

        private int? _jobID;
        private int? _capitalWorkID;

        private InspectionType _surveillanceParentInspectionType;
        private int? _surveillanceParentInspectionID;
        private string _surveillanceParentInspectionUniqueID;

        #endregion

        #region Booleans

        private bool _hideHeader;

        private bool _showingInspectionJobsList;
        private bool _inspectionDisabled;
        private bool _isNewInspection;
        private bool _showEndLocation;

        #endregion

        private int? _assignedUserId;
        private string _modifiedUserName;

        #region Travel Time

        private bool _startingInspection;

        #endregion

        #region Workflow

        /// <summary>
        /// Nullable, so it is null until a status is set.
        /// </summary>
        private InspectionStatus? _currentInspectionStatus;
        private DateTime? _startedStatusDate;
        private DateTime? _latestStatusDate;
        /// <summary>
        /// DateTime is a value type, so this field holds DateTime.MinValue until it is assigned,
        /// never null.
        /// </summary>
        private DateTime _currentTime;

        #endregion

        private List<InspectionType> _independentInspectionType;
        private bool _determiningClosestChainageFrom;
        private bool _determiningClosestChainageTo;
        private bool _canEditPhotos;
        private InspectionTypeCategory? _inspectionTypeCategory;
        private InspectionType _inspectionType;
        private string _parentSourceTableName;
        private string _parentSourceTableUniqueID;
        private int? _parentSourceTableID;
        private int? _contractID;
        private bool _canEditInspection;
        private bool _allowAddJobs;
        private string _noPointSelected;
        private bool _contractChanged;
        private bool _isRouteRoad;
        #endregion

        private List<ReferenceItem> _allReferenceItems;

        /// <summary>
        /// No initialiser, so it stays null until it is assigned.
        /// </summary>
        private MapViewModel _mapViewModel;

        /// <summary>
        /// Both child view models are created in the constructor and their setters are private, so
        /// outside code can read them but not replace them.
        /// </summary>
        public WorkflowViewModel WorkflowViewModel { get; private set; }
        public AssetHierarchyViewModel AssetHierarchyViewModel { get; private set; }


        private bool _workflowVisible;

        private string _currentInspectionStatusDeviceID;

        /// <summary>
        /// Public fields with no initialiser, so they are null until some code assigns a list.
        /// </summary>
        public List<Inspection> InspectionRouteInspections;

        public List<int> InspectionRouteContractRoadIDs;

        #region Open events

        /// <summary>
        /// Raised when the user press the 'Add job' button in this Inspection
        /// </summary>
        public event EventHandler<AddInspectionJobEventArgs> AddInspectionJob;

        /// <summary>
        /// Raised when there is something to Alert in the view
        /// </summary>
        public event EventHandler<AlertEventArgs> AlertRaised;

        /// <summary>
        /// Raised when the asset is filled
        /// </summary>
        public event EventHandler AssetChanged;

        /// <summary>
        /// Raised when the values for Both Directions are changed
        /// </summary>
        public event EventHandler<EventArgs> BothDirectionsChanged;

        /// <summary>
        /// raised when the other direction of asset routes are added or removed
        /// </summary>
        public event EventHandler<EventArgs> OtherDirectionAddedOrRemoved;

        /// <summary>
        /// Raised when the Calculating location values
        /// </summary>
        public event EventHandler<EditInspectionLocationCalculatingEventArgs> CalculatingValues;

        /// <summary>
        /// Raised when the user press the 'Delete' button in this Inspection
        /// </summary>
        public event EventHandler<EventArgs> DeleteRaised;

        /// <summary>
        /// Raised when the locations from point selection changed
        /// </summary>
        public event EventHandler ChainageChanged;

        /// <summary>
        /// Raised when the values for Entire Road are changed
        /// </summary>
        public event EventHandler<EventArgs> EntireRoadChanged;

        /// <summary>
        /// Raised when the value for Show End Location changed
        /// </summary>
        public event EventHandler ShowEndLocationChanged;

        /// <summary>
        /// Raised when the initialisation for the view is completed
        /// </summary>
        public event EventHandler<EventArgs> Initialised;

        /// <summary>
        /// Raised when the list of jobs in the inspection should be shown and all content in the view should be hidden
        /// </summary>
        public event EventHandler<EventArgs> JobsListShown;

        /// <summary>
        /// Raised when the list of jobs in the inspection should be hidden and all its content be shown again
        /// </summary>
        public event EventHandler<EventArgs> JobsListHidden;

        /// <summary>
        /// Raised when the changes are saved and the inspection can be closed
        /// </summary>
        public event EventHandler<CloseInspectionEventArgs> MayCloseInspection;

        /// <summary>
        /// Raised when the asset need to be populated
        /// </summary>
        public event EventHandler PopulateAssetRequest;

        /// <summary>
        /// Raised when the map need to be shown in the inspection
        /// </summary>
        public event EventHandler ShowOnMap;

        /// <summary>
        /// Raised when the status changes
        /// </summary>
        public event EventHandler<StatusChangedEventArgs> StatusChanged;

        /// <summary>
        /// Raised when the musttask settings value are being recalculated
        /// </summary>
        public event EventHandler<EventArgs> TasksReloading;

        /// <summary>
        /// Raised when the validation is completed
        /// </summary>
        public event EventHandler<ValidatedEventArgs> Validated;

        /// <summary>
        /// Raised when a quick inspection has changed
        /// </summary>
        public event EventHandler<QuickInspectionCheckedEventArgs> QuickInspectionChanged;

        /// <summary>
        /// raised when the back button should be disabled
        /// </summary>
        public event EventHandler<EventArgs> DisableBackButton;

        /// <summary>
        /// raised when the back button should be enabled
        /// </summary>
        public event EventHandler<EventArgs> EnableBackButton;

        /// <summary>
        /// Raised when a job was added to this inspection
        /// </summary>
        public event EventHandler<InspectionMapViewModel.JobAddedToInspectionEventArgs> JobAddedToInspection;

        /// <summary>
        /// raised when the visibility for map button changed
        /// </summary>
        public event EventHandler UpdateMapButtonVisibility;

        #endregion

        #region Inspection and Sub Inspection

        /// <summary>
        /// Auto-property with no initialiser, so it is null until it is set.
        /// </summary>
        public List<Inspection> ChildInspections { get; set; }

        #endregion

        #region Complete Validation with Invalid bool

        /// <summary>
        /// Nullable, so null can stand for no invalid field.
        /// </summary>
        private Field? _invalidField;
        private string _invalidMessage;
        private bool _invalidDisplayed;

        #endregion
        /// <summary>
        /// Observable collections below start empty rather than null, so bindings and loops can use
        /// them before any data is loaded.
        /// </summary>
        private MvxObservableCollection<EditQuickInspectionViewModel> _quickInspections = new MvxObservableCollection<EditQuickInspectionViewModel>();

        private bool _modifiedVisible = true;
        private bool _startEndTimeVisible = true;

        /// <summary>
        /// Separate lists for start and end points, both created empty.
        /// </summary>
        private List<Point> _startPoints = new List<Point>();
        private List<Point> _endPoints = new List<Point>();

        private ThreadSafeObservableCollection<TaskGroupViewModel> _taskGroups =
            new ThreadSafeObservableCollection<TaskGroupViewModel>();

        /// <summary>
        /// Starts as true, so task groups begin in the expanded state.
        /// </summary>
        private bool _tasksAllExpanded = true;

        private MvxObservableCollection<Job> _jobs = new MvxObservableCollection<Job>();
        private MvxObservableCollection<Photo> _photos = new MvxObservableCollection<Photo>();
        private bool _visible = true;

        /// <summary>
        /// The key selector uses AssetWithContractRoadID as each item's int key; ApplyFilter is
        /// assigned in the constructor, where it copies the typed text into the filter's
        /// TextSearch.
        /// </summary>
        public TextDropDownFilterViewModel<int, AssetWithContractRoad, AssetWithContractRoadFilter> AssetTextFilterViewModel { get; } =
            new TextDropDownFilterViewModel<int, AssetWithContractRoad, AssetWithContractRoadFilter>(a => a.AssetWithContractRoadID);

        /// <summary>
        /// Two separate filter instances, each keyed on Point._id, so the start and end point boxes
        /// keep their own text and selection.
        /// </summary>
        public TextDropDownFilterViewModel<int, Point> StartPointTextFilterViewModel { get; } = new TextDropDownFilterViewModel<int, Point>(p => p._id);
        public TextDropDownFilterViewModel<int, Point> EndPointTextFilterViewModel { get; } = new TextDropDownFilterViewModel<int, Point>(p => p._id);

        /// <summary>
        /// Called before initialisation
        /// </summary>
        /// <param name="assetService"></param>
        /// <param name="imagePickerService"></param>
        /// <param name="photoService"></param>
        /// <param name="fileService"></param>
        /// <param name="imageService"></param>
        /// <param name="navigationService"></param>
        /// <param name="logService"></param>
        /// <param name="userDialogService"></param>
        /// <param name="assetWithContractRoadService"></param>
        /// <param name="pointService"></param>
        /// <param name="classificationService"></param>
        /// <param name="councilService"></param>
        /// <param name="councilRoadRepository"></param>
        /// <param name="companyContractService"></param>
        /// <param name="contractReferenceService"></param>
        /// <param name="crashReportingService"></param>
        /// <param name="systemUserRepository"></param>
        /// <param name="userCouncilRepository"></param>
        /// <param name="userContractRepository"></param>
        /// <param name="inspectionTypeService"></param>
        /// <param name="inspectionService"></param>
        /// <param name="inspectionStatusRepository"></param>
        /// <param name="jobRepository"></param>
        /// <param name="jobForListService"></param>
        /// <param name="fullSyncService"></param>
        /// <param name="uploadSyncService"></param>
        /// <param name="locationTrackingService"></param>
        /// <param name="mediaService"></param>
        /// <param name="dbSettingService"></param>
        /// <param name="messenger"></param>
        /// <param name="assetTypeService"></param>
        /// <param name="permissionsService"></param>
        /// <param name="assetLocationAssetService"></param>
        /// <param name="assetLocationService"></param>
        /// <param name="locationService"></param>
        /// <param name="inspectionForListService"></param>
        /// <param name="termService"></param>
        /// <param name="timesheetService"></param>
        /// <param name="inspectionTaskLogService"></param>
        /// <param name="inspectionActionRepository"></param>
        /// <param name="referenceRepository"></param>
        /// <param name="referenceItemRepository"></param>
        /// <param name="surveillanceInspectionService"></param>
        /// <param name="taskService"></param>
        /// <param name="inspectionActionReferenceItemRepository"></param>
        /// <param name="inspectionGroupRepository"></param>
        /// <param name="roadCarriagewayRepository"></param>
        /// <param name="inspectionTrackingService"></param>
        /// <param name="inspectionTrackingRepository"></param>
        /// <param name="assetDefinitionRepository"></param>
        /// <param name="assetReferenceItemRepository"></param>
        /// <param name="barcodeScannerService"></param>
        /// <param name="roadService"></param>
        /// <param name="customModuleParentRepository"></param>
        /// <param name="customModuleLinkRepository"></param>
        /// <param name="assetHierarchyRepository"></param>
        /// <param name="contractAssetHierarchyRepository"></param>
        /// <param name="assetHierarchyLevelRepository"></param>
        /// <param name="assetHierarchyItemService"></param>
        /// <param name="assetHierarchyItemAssetRepository"></param>
        /// <param name="contractService"></param>
        public EditInspectionViewModel(IAssetService assetService,
            IReadableRepositoryAsync<AssetDefinition> assetDefinitionRepository,
            IWritableRepositoryAsync<AssetReferenceItem> assetReferenceItemRepository,
            IAssetLocationService assetLocationService, IAssetLocationAssetService assetLocationAssetService,
            IAssetTypeService assetTypeService,
            IAssetWithContractRoadService assetWithContractRoadService,
            IClassificationService classificationService,
            ICompanyContractService companyContractService,
            IContractReferenceService contractReferenceService,
            ICouncilService councilService,
            IWritableRepositoryAsync<CouncilRoad> councilRoadRepository,
            ICrashReportingService crashReportingService,
            IDbSettingService dbSettingService,
            IFileService fileService, IFullSyncService fullSyncService,
            IImageService imageService, IImagePickerService imagePickerService,
            IInspectionService inspectionService,
            IWritableRepositoryAsync<InspectionAction> inspectionActionRepository,
            IWritableRepositoryAsync<InspectionActionReferenceItem> inspectionActionReferenceItemRepository,
            IInspectionForListService inspectionForListService,
            IWritableRepositoryAsync<InspectionGroup> inspectionGroupRepository,
            IWritableRepositoryAsync<InspectionStatus_> inspectionStatusRepository,
            IInspectionTaskLogService inspectionTaskLogService,
            IInspectionTypeService inspectionTypeService,
            IWritableRepositoryAsync<Job> jobRepository,
            IJobForListService jobForListService,
            ILocationService locationService, ILocationTrackingService locationTrackingService,
            ILogService logService, IMediaService mediaService,
            IMvxMessenger messenger,
            IMvxNavigationService navigationService,
            IPermissionsService permissionsService,
            IPhotoService photoService,
            IPointService pointService,
            IWritableRepositoryAsync<Reference> referenceRepository,
            IWritableRepositoryAsync<ReferenceItem> referenceItemRepository,
            IWritableRepositoryAsync<RoadCarriageway> roadCarriagewayRepository,
            ISurveillanceInspectionService surveillanceInspectionService,
            IWritableRepositoryAsync<SystemUser> systemUserRepository,
            ITaskService taskService,
            ITerminologyService termService,
            ITimesheetTypeWithCompanyService timesheetService,
            IUploadSyncService uploadSyncService,
            IWritableRepositoryAsync<SystemUserCouncil> userCouncilRepository,
            IWritableRepositoryAsync<SystemUserContract> userContractRepository,
            IUserDialogs userDialogService,
            IInspectionTrackingService inspectionTrackingService,
            IReadableRepositoryAsync<InspectionTracking> inspectionTrackingRepository,
            IBarcodeScannerService barcodeScannerService,
            IRoadService roadService,
            IWritableRepositoryAsync<CustomModuleParent> customModuleParentRepository,
            IWritableRepositoryAsync<CustomModuleLink> customModuleLinkRepository,
            IReadableRepositoryAsync<AssetHierarchy> assetHierarchyRepository,
            IReadableRepositoryAsync<ContractAssetHierarchy> contractAssetHierarchyRepository,
            IReadableRepositoryAsync<AssetHierarchyLevel> assetHierarchyLevelRepository,
            IAssetHierarchyItemService assetHierarchyItemService,
            IReadableRepositoryAsync<AssetHierarchyItemAsset> assetHierarchyItemAssetRepository,
            IContractService contractService)
        {
            // Each injected dependency is copied into its readonly field; a readonly field can
            // only be assigned in a constructor, so this is the only place these fields are set.
            _assetDefinitionRepository = assetDefinitionRepository;
            _assetReferenceItemRepository = assetReferenceItemRepository;
            _navigationService = navigationService;
            _imagePickerService = imagePickerService;
            _photoService = photoService;
            _fileService = fileService;
            _imageService = imageService;
            _logService = logService;
            _userDialogService = userDialogService;
            _assetWithContractRoadService = assetWithContractRoadService;
            _pointService = pointService;
            _classificationService = classificationService;
            _councilService = councilService;
            _companyContractService = companyContractService;
            _contractReferenceService = contractReferenceService;
            _crashReportingService = crashReportingService;
            _systemUserRepository = systemUserRepository;
            _councilRoadRepository = councilRoadRepository;
            _userCouncilRepository = userCouncilRepository;
            _userContractRepository = userContractRepository;
            _inspectionTypeService = inspectionTypeService;
            _inspectionService = inspectionService;
            _inspectionStatusRepository = inspectionStatusRepository;
            _inspectionGroupRepository = inspectionGroupRepository;
            _roadCarriagewayRepository = roadCarriagewayRepository;
            _inspectionTaskLogService = inspectionTaskLogService;
            _inspectionActionRepository = inspectionActionRepository;
            _referenceRepository = referenceRepository;
            _referenceItemRepository = referenceItemRepository;
            _surveillanceInspectionService = surveillanceInspectionService;
            _taskService = taskService;
            _inspectionActionReferenceItemRepository = inspectionActionReferenceItemRepository;
            _jobRepository = jobRepository;
            _jobForListService = jobForListService;
            _fullSyncService = fullSyncService;
            _uploadSyncService = uploadSyncService;
            _locationTrackingService = locationTrackingService;
            _mediaService = mediaService;
            _dbSettingService = dbSettingService;
            _messenger = messenger;
            _assetService = assetService;
            _assetTypeService = assetTypeService;
            _permissionsService = permissionsService;
            _assetLocationAssetService = assetLocationAssetService;
            _assetLocationService = assetLocationService;
            _locationService = locationService;
            _inspectionForListService = inspectionForListService;
            _termService = termService;
            _timesheetService = timesheetService;
            _inspectionTrackingService = inspectionTrackingService;
            _inspectionTrackingRepository = inspectionTrackingRepository;
            _barcodeScannerService = barcodeScannerService;
            _roadService = roadService;
            _customModuleParentRepository = customModuleParentRepository;
            _customModuleLinkRepository = customModuleLinkRepository;
            _assetHierarchyRepository = assetHierarchyRepository;
            _contractAssetHierarchyRepository = contractAssetHierarchyRepository;
            _assetHierarchyLevelRepository = assetHierarchyLevelRepository;
            _assetHierarchyItemService = assetHierarchyItemService;
            _assetHierarchyItemAssetRepository = assetHierarchyItemAssetRepository;
            _contractService = contractService;

            // Subscribes only after the messenger field is assigned. The returned token is kept in
            // a field because the messenger holds subscriptions weakly by default.
            _syncMessageSubscription = _messenger.Subscribe<SyncMessage>(OnSyncMessage);

            // Records the view model's type name as an action with crash reporting each time an
            // instance is built; nameof gives the plain string "EditInspectionViewModel".
            _crashReportingService.RecordAction(nameof(EditInspectionViewModel));

            // IoCConstruct builds a new WorkflowViewModel and fills its constructor dependencies
            // from the container, so each edit screen gets its own workflow instance rather than a
            // shared one.
            WorkflowViewModel = Mvx.IoCProvider.IoCConstruct<WorkflowViewModel>();
            // Hooking Changed means any edit reported by the workflow view model marks this
            // inspection as changed.
            WorkflowViewModel.Changed += WorkflowViewModel_Changed;
            // Built directly rather than through the container, reusing the same injected
            // repositories, settings, contract and permission services; for hierarchy items it
            // passes the item service's Repository rather than the service itself.
            AssetHierarchyViewModel = new AssetHierarchyViewModel(assetHierarchyRepository, contractAssetHierarchyRepository, assetHierarchyLevelRepository, 
                assetHierarchyItemService.Repository, dbSettingService, contractService, permissionsService, false, true);
            // Subscribed right after construction, so selecting a hierarchy item clears the
            // current asset choice from the start.
            AssetHierarchyViewModel.HierarchyItemSelected += AssetHierarchyViewModel_HierarchyItemSelected;

            // The lambda reads AssetTextFilterViewModel.Text at the moment the filter is applied,
            // not at construction. For example, if the user has typed "kerb", filter.TextSearch
            // becomes "kerb" on that run.
            AssetTextFilterViewModel.ApplyFilter = filter =>
            {
                filter.TextSearch = AssetTextFilterViewModel.Text;
            };
        }

        /// <summary>
        /// Empties Assets and sets SelectedAsset to null, so no asset from a previously selected
        /// hierarchy item stays listed or selected.
        /// </summary>
        private void AssetHierarchyViewModel_HierarchyItemSelected(object sender, EventArgs e)
        {
            Assets.Clear();
            SelectedAsset = null;
        }

        /// <summary>
        /// Sets Changed to true on every workflow change; nothing here sets it back to false.
        /// </summary>
        private void WorkflowViewModel_Changed(object sender, EventArgs e)
        {
            Changed = true;
        }

        /// <summary>
        /// MvvmCross calls Prepare with the navigation argument after the constructor and before
        /// Initialize, so values copied here are in place before any Initialize logic reads them.
        /// </summary>
        public override void Prepare(EditInspectionViewModelArguments parameter)
        {
            // The argument is stored before CopyParameterIntoVariables is called, so the field
            // already holds it while that call runs.
            _parameter = parameter;
            CopyParameterIntoVariables();
        }
    }
}
