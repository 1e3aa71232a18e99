/*
 * Backs an inspection map screen by wrapping a MapViewModel and adding inspection-specific
 * behaviour on top of it. The constructor stores its services, subscribes to sync messages and
 * builds the inner map with its event handlers. Prepare then takes the inspection's asset type
 * IDs, and Initialize runs once to start the inner map and load contract settings and job asset
 * types. The entries in _handlers wrap event subscriptions on the inner map. They are attached on
 * each appearance and detached when the view is destroyed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.InspectionList;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Data.DataServices.Location;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.DataServices.AssetLocationAssets;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.Settings;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Xamarin.Essentials;
using MvvmCross;

namespace NormeTix.ViewModels {
	public partial class InspectionMapViewModel
		: MvxViewModel<InspectionMapViewArguments, InspectionMapViewResult> {
		/// <summary>
		/// Hides an inherited member of the same name, so code in this class logs under this
		/// class's own key only.
		/// </summary>
		private new readonly List<string> LogKeyList = new List<string> { LogKey };
		private readonly IAppInfoService _appInfoService;
		private readonly IAssetLocationService _assetLocationService;
		private readonly IReadableRepositoryAsync<Asset> _assetRepository;
		private readonly IAssetTypeService _assetTypeService;
		private readonly ICacheService _cacheService;
		private readonly IReadableRepositoryAsync<ContractAssetType> _contractAssetTypeRepository;
		private readonly IReadableRepositoryAsync<ContractSetting> _contractSettingRepository;
		private readonly IWritableRepositoryAsync<InspectionStatus_> _inspectionStatusRepository;
		private readonly ConcurrentDictionary<string, List<int>> _chainageHistory = new ConcurrentDictionary<string, List<int>>();
		/// <summary>
		/// Filled by LoadSettings and keyed by contract ID; a contract with a null or unparseable
		/// ShowPriority value gets true.
		/// </summary>
		private readonly Dictionary<int, bool> _showPriorityForContract = new Dictionary<int, bool>();
		private readonly List<RoadCarriageway> _roadCarriagewaysForInspectionAssets = new List<RoadCarriageway>();
		private readonly Dictionary<int, int>_assetIdsToRoadIds = new Dictionary<int, int>();
		private readonly ICrashReportingService _crashReportingService;
		private readonly IDbSettingService _dbSettingsService;
		private readonly IFullSyncService _fullSyncService;
		private readonly IInspectionForListService _inspectionForListService;
		private readonly IInspectionService _inspectionService;
		private readonly IInspectionLocationService _inspectionLocationService;
		private readonly IJobForListService _jobForListService;
		private readonly IWritableRepositoryAsync<Job> _jobRepository;
		private readonly ILocationTrackingService _locationTrackingService;
		private readonly ILogService _logService;
		private readonly IMvxMessenger _messenger;
		private readonly IMvxNavigationService _navigationService;
		private readonly IPhotoService _photoService;
		private readonly IPointService _pointService;
		private readonly IReadableRepositoryAsync<RoadCarriageway> _roadCarriagewayRepository;
		private readonly IReadableRepositoryAsync<Road> _roadRepository;
		private readonly IUploadSyncService _uploadSyncService;
		private readonly IUserDialogs _userDialogService;
		private readonly IReadableRepositoryAsync<InspectionTracking> _inspectionTrackingRepository;
		private readonly IInspectionTrackingService _inspectionTrackingService;
		private readonly ILocationService _locationService;
		private readonly IPermissionsService _permissionsService;
		private readonly IReadableRepositoryAsync<JobType> _jobTypeRepository;
		private readonly IReadableRepositoryAsync<ContractJobType> _contractJobTypeRepository;
		private readonly IContractService _contractService;

		private const string LogKey = "InspectionMap";

		private List<InspectionMapItemViewModel> _inspectionTrackingViewModelList;
		private List<BasicMapItemViewModel> _mapAssetLocations;
		private bool _useChainageHistoryToDetermineDirection;
		private List<int> _inspectionAssetTypeIds;
		/// <summary>
		/// MvvmCross messenger subscriptions are held weakly by default, so this token must be kept
		/// for OnSyncMessage to go on receiving SyncMessage.
		/// </summary>
		private readonly MvxSubscriptionToken _syncMessageSubscription;
		private bool _populateMapRunning;
		/// <summary>
		/// A deferred callback that ViewAppeared runs once and then clears, so it fires on the next
		/// appearance only.
		/// </summary>
		private Func<Task<EditJobTabViewModelResult>> _handleJobEditResultOnAppeared;
		private bool _openedExistingJob;

		/// <summary>
		/// Set only after Initialize finishes all its steps, so a call that throws partway leaves
		/// it false and a later call starts again.
		/// </summary>
		private bool _initialized;

		/// <summary>
		/// Names used to tell apart the groups of items shown on the map; InspectionJobsMapKey is
		/// the only one visible outside the class.
		/// </summary>
		private const string MainInspectionMapKey = "MainInspection";
		private const string InspectionAssetMapKey = "InspectionAsset";
		public const string InspectionJobsMapKey = "InspectionJobs";
		private const string NonInspectionJobsMapKey = "NotInspectionJobs";
		private const string AssignedJobsOutsideAssetsMapKey = "AssignedJobsOutsideAssets";
		private const string AssignedOtherInspectionsMapKey = "AssignedOtherInspections";
		private const string InspectionsMapKey = "Inspections";
		private const string InspectionTrackingMapKey = "InspectionTracking";
		private const string ContainerContentsMapKey = "ContainerContents";


		private bool _addNewJobEnabled;
		private bool _showingAssetList;

		/// <summary>
		/// Each entry pairs a delegate with add and remove actions, so it can be attached and
		/// detached as the view appears and is destroyed.
		/// </summary>
		private readonly List<IHandler> _handlers = new List<IHandler>();
		private CameraOverlayViewModel _cameraOverlayViewModel;
		private bool _isContainer;

		private MvxObservableCollection<AssetTypeGroupedByName> _assetTypes = new MvxObservableCollection<AssetTypeGroupedByName>();

		private ConcurrentBag<JobListItemViewModel> _inspectionJobs = new ConcurrentBag<JobListItemViewModel>();
		private List<JobListItemViewModel> _nonInspectionJobs = new List<JobListItemViewModel>();
		private List<JobListItemViewModel> _assignedJobsOutsideAssets = new List<JobListItemViewModel>();
		private List<InspectionMapItemViewModel> _assignedOtherInspections = new List<InspectionMapItemViewModel>();
		private bool _showAssetLabels;

		/// <summary>
		/// The settings service and conditional styling repository are not stored on this class;
		/// they are only handed to the inner MapViewModel.
		/// </summary>
		public InspectionMapViewModel(
			IAppInfoService appInfoService,
			IAssetLocationService assetLocationService,
			IReadableRepositoryAsync<Asset> assetRepository,
			IAssetTypeService assetTypeService,
			ICacheService cacheService,
			IReadableRepositoryAsync<ContractAssetType> contractAssetTypeRepository,
			IReadableRepositoryAsync<ContractSetting> contractSettingRepository,
			IWritableRepositoryAsync<InspectionStatus_> inspectionStatusRepository,
			ICrashReportingService crashReportingService,
			IDbSettingService dbSettingService,
			IFullSyncService fullSyncService,
			IInspectionService inspectionService,
			IInspectionForListService inspectionForListService,
			IInspectionLocationService inspectionLocationService,
			IJobForListService jobForListService,
			IWritableRepositoryAsync<Job> jobRepository,
			ILocationTrackingService locationTrackingService,
			ILogService logService,
			IMvxMessenger messenger,
			IMvxNavigationService navigationService,
			IPhotoService photoService,
			IPointService pointService,
			IReadableRepositoryAsync<RoadCarriageway> roadCarriagewayRepository,
			IReadableRepositoryAsync<Road> roadRepository,
			ISettingsService settingsService,
			IUploadSyncService uploadSyncService,
			IUserDialogs userDialogService,
			IReadableRepositoryAsync<InspectionTracking> inspectionTrackingRepository,
			IInspectionTrackingService inspectionTrackingService,
			ILocationService locationService,
			IPermissionsService permissionsService,
			IReadableRepositoryAsync<JobType> jobTypeRepository,
			IReadableRepositoryAsync<ContractJobType> contractJobTypeRepository,
			IReadableRepositoryAsync<AssetConditionalStyling> assetConditionalStylingRepository,
			IContractService contractService
			) {
			_appInfoService = appInfoService;
			_assetLocationService = assetLocationService;
			_assetRepository = assetRepository;
			_assetTypeService = assetTypeService;
			_cacheService = cacheService;
			_contractAssetTypeRepository = contractAssetTypeRepository;
			_contractSettingRepository = contractSettingRepository;
			_inspectionStatusRepository = inspectionStatusRepository;
			_crashReportingService = crashReportingService;
			_dbSettingsService = dbSettingService;
			_fullSyncService = fullSyncService;
			_inspectionService = inspectionService;
			_inspectionForListService = inspectionForListService;
			_inspectionLocationService = inspectionLocationService;
			_jobForListService = jobForListService;
			_jobRepository = jobRepository;
			_locationTrackingService = locationTrackingService;
			_logService = logService;
			_messenger = messenger;
			_navigationService = navigationService;
			_photoService = photoService;
			_pointService = pointService;
			_roadCarriagewayRepository = roadCarriagewayRepository;
			_roadRepository = roadRepository;
			_uploadSyncService = uploadSyncService;
			_userDialogService = userDialogService;
			_inspectionTrackingRepository = inspectionTrackingRepository;
			_inspectionTrackingService = inspectionTrackingService;
			_locationService = locationService;
			_permissionsService = permissionsService;
			_jobTypeRepository = jobTypeRepository;
			_contractJobTypeRepository = contractJobTypeRepository;
			_contractService = contractService;
			
			_crashReportingService.RecordAction("InspectionMapViewModel");
			
			// The returned token is kept in a field because the subscription lasts only as long as
			// that token is referenced.
			_syncMessageSubscription = _messenger.Subscribe<SyncMessage>(OnSyncMessage);
			
			// If building the map fails, the error is logged and the user is told to reopen the
			// inspection, but the exception does not leave the constructor.
			try {
				// The hardware service is resolved from the IoC container here rather than taken
				// as a constructor parameter.
				var hardwareService = Mvx.IoCProvider.Resolve<IHardwareService>();
				// The inner map starts with nearby-location search off; Initialize switches it on
				// only after settings and job asset types have loaded.
				MapViewModel = new MapViewModel(
					assetRepository,
					null,
					null,
					contractAssetTypeRepository,
					_crashReportingService,
					null,
					null,
					null,
					dbSettingService,
					null,
					null,
					hardwareService,
					_locationTrackingService,
					_logService,
					null,
					_messenger,
					_navigationService,
					settingsService,
					_userDialogService,
					assetTypeService,
					permissionsService,
					assetConditionalStylingRepository,
					contractService,
					false) {
					SearchForNearbyLocationsEnabled = false,
					ShowAssetsOption = true,
					ShowFollowMeOption = true,
					ShowCurrentLocationInfo = true,
					RememberFollowMe = false,
					RememberInspectionFollowMe = true
				};
				MapViewModel.MapName = "InspectionDetailMapTab";
				MapViewModel.CanFilterByCurrentUser = true;
				// Lets the inner map's "current user" filter call back into this class to
				// repopulate the map.
				MapViewModel.CurrentUserFilterFunction = PopulateMapForCurrentUser;
			
				// These handlers are only recorded here; ViewAppeared is what attaches them to the
				// map's events.
				_handlers.Add( new Handler<EventHandler<MapViewModelOpenItemCommandEventArgs>>( MapViewModel_MapViewModelItemSelectedCommandAction, handler => MapViewModel.ItemSelected += handler, handler => MapViewModel.ItemSelected -= handler ) );
				_handlers.Add( new Handler<EventHandler<JobAddedEventArgs>>( MapViewModel_JobAddedEvent, handler => MapViewModel.JobAdded += handler, handler => MapViewModel.JobAdded -= handler ) );
			} catch ( Exception ex ) {
				_logService?.AddLog(LogLevel.Critical, nameof(InspectionMapViewModel), "Unable to instantiate", ex);
				// A constructor cannot await, so the alert is started and left to run.
				_userDialogService?.AlertAsync("We were unable to load the map view, please close the inspection and try again.", "Unable to open map").DoNotAwait();
			}
		}

		/// <summary>
		/// A null parameter leaves _inspectionAssetTypeIds null and registers no edit-job handler.
		/// </summary>
		public override void Prepare(InspectionMapViewArguments parameter) {
			if ( parameter != null ) {
				_inspectionAssetTypeIds = parameter.AssetTypeIds;
				// The map exposes a single delegate property rather than an event, so "adding"
				// assigns it and "removing" sets it back to null.
				_handlers.Add( new Handler<Action<EditJobTabViewModelArguments>>( arguments => {
					// InspectionForJobs is worked out from the loaded inspections on each read.
					arguments.AddToInspectionUniqueID = InspectionForJobs?.UniqueID;
					arguments.AddToInspectionID = InspectionForJobs?._id;
				}, handler => MapViewModel.SetEditJobViewArguments = handler, handler => MapViewModel.SetEditJobViewArguments = null) );
			}
		}

		/// <summary>
		/// Repeat calls return at once after a full success; the outer check keeps the inner map
		/// from being initialized twice.
		/// </summary>
		public override async Task Initialize() {
			if (_initialized) {
				return;
			}
			await base.Initialize();
			// Cleared here so anything reading PopulationComplete does not treat a map from an
			// earlier pass as finished.
			PopulationComplete = false;
		
			await MapViewModel.Initialize();
			// Nearby search stays off while the loads below run; if either one throws, it stays
			// off.
			MapViewModel.SearchForNearbyLocationsEnabled = false;
			await LoadSettings();
			await LoadJobAssetTypes();
			MapViewModel.SearchForNearbyLocationsEnabled = true;
			_initialized = true;
		}

		/// <summary>
		/// Rows for several names are fetched in one query, but only rows named ShowPriority are
		/// applied here.
		/// </summary>
		private async Task LoadSettings() {
			var settingsToRead = new List<string> {
				"ShowPriority",
				"Co Pilot Keyword Detection Mode"
			};
			// Only Active rows are read; if a contract has more than one ShowPriority row, the
			// last one enumerated wins.
			foreach (var setting in (await _contractSettingRepository.WhereAsync(setting => settingsToRead.Contains(setting.Name) && setting.Status == (int)DatabaseValue.Status.Active)).Where(setting => setting.Name == "ShowPriority")) {
				// A null value reads as "true". bool.TryParse ignores case, so "False" gives
				// false, while a value such as "no" fails to parse and falls back to true.
				if (bool.TryParse(setting.Value ?? "true", out var validTrue)) {
					_showPriorityForContract[setting.ContractID] = validTrue;
				} else {
					_showPriorityForContract[setting.ContractID] = true;
				}
			}
		}

		public override void ViewDestroy(bool viewFinishing = true) {
			// Detaches every handler from the inner map when the view goes away.
			_handlers.ForEach(handler => handler.RemoveHandler());
			base.ViewDestroy(viewFinishing);
		}

		public override void ViewAppeared() {
			base.ViewAppeared();
			// The deferred callback returns a Task that is not awaited here, and it is cleared
			// right away so it cannot run a second time.
			if (_handleJobEditResultOnAppeared != null) {
				_handleJobEditResultOnAppeared();
				_handleJobEditResultOnAppeared = null;
			}
			// Detaching before attaching means repeated appearances leave one subscription per
			// handler instead of stacking duplicates.
			_handlers.ForEach( handler => handler.RemoveHandler());
			_handlers.ForEach( handler => handler.AddHandler());
		}


		/// <summary>
		/// True only when InspectionViewModelList is neither null nor empty.
		/// </summary>
		public bool MapIsPopulated => !InspectionViewModelList.IsNullOrEmpty();

		public bool PopulationComplete { get; set; }

		public Action PopulateMapFinished { get; set; }

		public event EventHandler<OpenInspectionEventArgs> OpenInspection;

		public event EventHandler<JobAddedToInspectionEventArgs> JobAddedToInspection;

		public event EventHandler ReloadContainerContents;
	}
}
