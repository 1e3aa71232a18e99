/*
 * Holds the map screen's dependencies and shared state, loads its startup data and drives its
 * show, hide and lifecycle steps. Dependencies come from the MvvmCross IoC container in the
 * parameterless constructor, or as arguments in the other one, where only a few fall back to the
 * container. Initialize reads map settings, the linear asset types tied to active contracts, the
 * asset load cap, the location permission and the contract IDs, and then calls ShowAssets.
 * ViewAppearing subscribes to location messages and starts tracking, and ViewDisappearing undoes
 * both and releases the screen-on token. ClearMap and ShowingMap form a pair: the first turns off
 * collection events and removes custom layer items, and the second turns events back on and
 * re-adds the kept layer features under the same keys.
 */
using NormeTix.Data;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.AssetLocationAssets;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.Jobs;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.DataServices.Users;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.Settings;
using Acr.UserDialogs;
using ProjNet.CoordinateSystems.Transformations;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Location;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Color = System.Drawing.Color;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using System.Diagnostics.CodeAnalysis;
using Polygon = NetTopologySuite.Geometries.Polygon;
using Point = NetTopologySuite.Geometries.Point;


namespace NormeTix.ViewModels
{
    public partial class MapViewModel : MvxViewModel
    {
        /// <summary>
        /// Dependencies are assigned only in the constructors. Most are readonly; the custom layer
        /// repositories, the file service and the map service are not.
        /// </summary>
        private readonly IReadableRepositoryAsync<Asset> _assetRepository;
        private readonly IAssetLocationService _assetLocationService;
        private readonly IAssetLocationAssetService _assetLocationAssetService;
        private readonly IAssetTypeService _assetTypeService;
        private readonly IReadableRepositoryAsync<ContractAssetType> _contractAssetTypeRepository;
        private IReadableRepositoryAsync<CustomMapLayer> _customMapLayerRepository;
        private IReadableRepositoryAsync<ContractCustomMapLayer> _contractCustomMapLayerRepository;
        private IReadableRepositoryAsync<CustomMapLayerConditionalStyling> _customMapLayerStylingRepository;
        private readonly ICrashReportingService _crashReportingService;
        private readonly IDbSettingService _dbSettingService;
        private IFileService _fileService;
        private readonly IFileSystem _fileSystem;
        private readonly IHardwareService _hardwareService;
        private readonly ILogService _logService;
        private readonly ILocationTrackingService _locationTrackingService;
        private IMapService _mapService;
        private readonly IMvxMessenger _messenger;
        private readonly IMvxNavigationService _navigationService;
        private MvxSubscriptionToken _locationMessageToken;
        private readonly IReadableRepositoryAsync<Models.Point> _pointRepository;
        private readonly IPointAndChainageService _pointAndChainageService;
        private readonly IReadableRepositoryAsync<RoadCarriageway> _roadCarriagewayRepository;
        private readonly ISettingsService _settingService;
        private readonly ITerminologyService _termService;
        private readonly IUserDialogs _userDialogService;
        private readonly IPermissionsService _permissionsService;
        private readonly IReadableRepositoryAsync<AssetConditionalStyling> _assetConditionalStylingRepository;
        private readonly IContractService _contractService;

        private const string LogKey = "Map";
        private const string LogScope = nameof(MapViewModel);
        /// <summary>
        /// A single-element list that wraps LogKey.
        /// </summary>
        private readonly List<string> LogKeyList = new() { LogKey };

        /// <summary>
        /// ClearMap, ShowingMap and Initialize switch its RaiseCollectionChangedEvent flag off or
        /// on while the map is hidden or shown.
        /// </summary>
        public MvxObservableCollectionWithCancel<MapList> Items { get; private set; } = new();

        /// <summary>
        /// A plain-list copy of MatchingFeaturesObservable. The CollectionChanged handler attached
        /// in each constructor clears and refills it on every change, so direct edits here are lost
        /// at the next change to the observable collection.
        /// </summary>
        public List<StyledFeatureViewModel> MatchingFeatures { get; } = new();
        public MvxObservableCollection<StyledFeatureViewModel> MatchingFeaturesObservable { get; } = new();
        public event EventHandler<MapItemSelectedEventArgs> EmptySpaceTapped;
        public event EventHandler<MapViewModelOpenItemCommandEventArgs> ItemSelected;
        public event EventHandler<MapViewModelMarkerDraggedCommandEventArgs> ItemDragged;
        public event EventHandler<JobAddedEventArgs> JobAdded;
        public event EventHandler<AssetFilterUpdatedEventArgs> AssetFilterUpdated;
        public event EventHandler<MapItemSelectedEventArgs> MapItemSelected;
        public event EventHandler<MultiSelectionEventArgs> MultiSelectionSelected;
        public event EventHandler<MapItemUpdatedEventArgs> MapItemUpdated;
        public event EventHandler TooManyAssetsChanged;
        public event EventHandler LoadingAssetsChanged;
        public event EventHandler AssetCountChanged;
        public event EventHandler LayersLoaded;
        public event EventHandler MapShown;
        public event EventHandler MapHidden;
        public event EventHandler EnableDrawing;
        public event EventHandler AddShapeVertexHere;
        public event EventHandler CompleteDrawing;
        public event EventHandler<HomeViewModelNavigationRequestEventArgs> HomeNavigationRequest;
        public bool ViewHandlersAttached { get; set; }
        public bool DelaySetFollowMe { get; set; }
        public MultiPoint CoordinatesOfAssetsToHide { get; set; }
        public List<TaskCancel> CancelUpdateMarkers { get; } = new();
        private IAssetFilter _assetFilter;
        private IAssetTypeService.IAssetTypePermissions _assetTypePermissions;
        public event EventHandler CurrentBoundsUpdated;
        private readonly object _nearbyAssetsLock = new object();
        /// <summary>
        /// Starts at 1000 and is replaced by SetMaximumAssetCount during Initialize, based on how
        /// many assets the repository holds.
        /// </summary>
        private int _maxAssetsToLoad = 1000;
        private readonly int _assetsBoundsBufferPercentage = 15;
        private readonly int _assetsBoundsBufferMetresMinimum = 1000;
        private readonly int _assetsBoundsBufferMetresMaximum = 5000;
        private readonly int _assetsBoundsReloadDistancePercentage = 10;
        private bool _listeningForLocationChanges;
        private readonly bool _showAssetsOnly;
        private long _utmZone = -1;

        private readonly List<CustomMapLayerWithFeatures> _customMapLayersForTracking = new();
        private readonly List<CustomMapLayerWithFeatures> _customMapLayersForMap = new();
        private AssetLocationAsset _currentLocationAsset;
        private List<AssetLocationAsset> _nearbyAssets;
        private Point _nearbyAssetsReloadedPoint;
        /// <summary>
        /// A count of 1 lets one caller at a time hold it.
        /// </summary>
        private readonly SemaphoreSlim _reorderNearbyAssetsSemaphore = new(1, 1);
        private readonly object _reorderNearbyAssetsLock = new object();
        private bool _loadingNearbyAssets;

        private readonly object _loadCustomLayersLocker = new object();
        private readonly object _findCustomLayersLocker = new object();
        /// <summary>
        /// Actions queued here run once, in insertion order, when ViewAppearingFinished is called.
        /// The list is then emptied.
        /// </summary>
        private readonly List<Action> _runOnViewAppearingFinished = new();

        private readonly object _minLatLocker = new object();
        private readonly object _minLongLocker = new object();
        private readonly object _maxLatLocker = new object();
        private readonly object _maxLongLocker = new object();
        private object _showAssetsCancelLocker = new object();
        private List<Tuple<string, int>> _selectedItemsNotOnMap = new();

        private bool _nearbyAssetsInitialised;
        private bool? _showClosestAssetSetting;
        private const int NearbyAssetsRange = 4000;
        /// <summary>
        /// Also used as the third of the five cluster thresholds in ShowingMap.
        /// </summary>
        private const int CurrentAssetMaxRange = 50;
        private int? _lastSuccessfulAssetCount;

        private bool _showFollowMeOption;
        /// <summary>
        /// Defaults to true, so UpdateFollowMeActive reads the general follow-me setting. The
        /// inspection follow-me setting is consulted only when this is false.
        /// </summary>
        private bool _rememberFollowMe = true;
        private CancellationTokenSource _loadCurrentLocationCancellationToken;
        private bool _allowKeepAwake = true;
        private bool _showSatelliteViewOption = true;
        private bool _rememberSatelliteView = true;
        private bool _searchForNearbyLocationsEnabled = true;
        private MvxObservableCollection<MapAssetTypeViewModel> _currentLocationAssetTypes = new();

        private bool _followMeActive;
        private bool _rememberInspectionFollowMe;
        private bool _myLocationAllowed;
        private bool _mapSettingsLoading;
        private bool _satelliteViewActive;
        private bool _showAssetsOption;
        private bool _showAssetsFilterOption;
        private bool _showingAssets;
        private bool _loadingAssets;
        private int? _assetCount;
        private bool _assetBoundsCantBeCreated;
        private bool _tooManyAssets;
        private bool _showCurrentLocationInfo;
        private bool _currentLocationLoading;
        private bool _currentLocationUpdating;
        private string _currentLocationAssetName;
        private string _currentLocationDistancePastPoint;
        private string _currentLocationChainageForward;
        private string _currentLocationChainageReverse;
        private string _currentLocationSpeed;
        private bool _showingCurrentLocationAssetTypes;
        private AssetType _currentLocationSelectedAssetType;
        private bool _navigateEnabled;
        private MvxCoordinates _navigateToCoordinate;
        private bool _zoomButtonShowing;
        private CameraLocationAndZoom _cameraSetting;
        private bool _loadedCameraSetting;
        private int? _contractID;
        private List<int> _contractIDs;
        private bool _multiSelect;
        private bool _allowDrawing;
        private bool _inDrawingMode;
        private string _editModeMessage;

        private Polygon _assetsLoadedForBounds;
        private Polygon _pendingLoadForBounds;
        private ICoordinateTransformation _transformToUtm;
        private ICoordinateTransformation _transformFromUtm;
        #region current
        private bool _canFilterByCurrentUser;
        private bool _filteringByCurrentUser;
        private bool _loadingCurrentUserData;
        #endregion
        #region current location info

        private CancellationTokenSource _reorderNearbyAssetsCancel;
        #endregion

        private double? _minItemLat;
        private double? _minItemLong;
        private double? _maxItemLat;
        private double? _maxItemLong;
        private double? _centreLat;
        private double? _centreLong;
        private Polygon _currentBounds;

        #region Constants
        public const string AssetsKey = "Assets";
        private const string MapLayersKey = "CustomMapLayer";
        /// <summary>
        /// A public field rather than a property. CleanupOnClose executes it with a null parameter
        /// if it has been assigned.
        /// </summary>
        public ICommand ViewClosedCommand;
        #endregion

        private TaskCancel _showAssetsCancel;
        private TaskCancel _loadCustomLayersCancel;
        private TaskCancel _findCustomLayersCancel;
        /// <summary>
        /// Obtained once in the constructor and handed back through AllowScreenOff in
        /// ViewDisappearing.
        /// </summary>
        private readonly ScreenOnToken _screenOnToken;
        private MvxSubscriptionToken _cloudListener;
        #region Current Location Info
        private bool _followMeActiveSet;
        private const int MatchingCustomMapLayerBuffer = 8;
        private int _customMapLayerElementCount;
        private Dictionary<string, bool> _userGroupPermissions;
        private Dictionary<string, List<IInterCompanyPermission>> _interCompanyPermissions;
        public int CustomMapLayerElementLimit { get; set; } = 18000;
        #endregion
        /// <summary>
        /// Resolves every dependency from the IoC container. Unlike the other constructor, it
        /// leaves _showAssetsOnly false and does not record a crash-reporting action. It also does
        /// not set FollowMeActive or ZoomButtonShowing.
        /// </summary>
        public MapViewModel()
        {
            _assetRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Asset>>();
            _assetLocationService = Mvx.IoCProvider.Resolve<IAssetLocationService>();
            _assetLocationAssetService = Mvx.IoCProvider.Resolve<IAssetLocationAssetService>();
            _contractAssetTypeRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<ContractAssetType>>();
            _customMapLayerRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<CustomMapLayer>>();
            _contractCustomMapLayerRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<ContractCustomMapLayer>>();
            _customMapLayerStylingRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<CustomMapLayerConditionalStyling>>();
            _crashReportingService = Mvx.IoCProvider.Resolve<ICrashReportingService>();
            _dbSettingService = Mvx.IoCProvider.Resolve<IDbSettingService>();
            _fileService = Mvx.IoCProvider.Resolve<IFileService>();
            _fileSystem = Mvx.IoCProvider.Resolve<IFileSystem>();
            _hardwareService = Mvx.IoCProvider.Resolve<IHardwareService>();
            _locationTrackingService = Mvx.IoCProvider.Resolve<ILocationTrackingService>();
            _logService = Mvx.IoCProvider.Resolve<ILogService>();
            _mapService = Mvx.IoCProvider.Resolve<IMapService>();
            _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            _navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            _settingService = Mvx.IoCProvider.Resolve<ISettingsService>();
            _userDialogService = Mvx.IoCProvider.Resolve<IUserDialogs>();
            _assetTypeService = Mvx.IoCProvider.Resolve<IAssetTypeService>();
            _pointRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Models.Point>>();
            _pointAndChainageService = Mvx.IoCProvider.Resolve<IPointAndChainageService>();
            _roadCarriagewayRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<RoadCarriageway>>();
            _termService = Mvx.IoCProvider.Resolve<ITerminologyService>();
            _permissionsService = Mvx.IoCProvider.Resolve<IPermissionsService>();
            _assetConditionalStylingRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetConditionalStyling>>();
            _contractService = Mvx.IoCProvider.Resolve<IContractService>();
            // Must follow the resolution of _hardwareService, which it depends on.
            _screenOnToken = _hardwareService.GetScreenOnToken();
            // Keeps MatchingFeatures in step with the observable collection. It also notifies
            // bindings of both MatchingFeatures and ShowMatchingFeatures after each add, remove or
            // reset.
            MatchingFeaturesObservable.CollectionChanged += (sender, e) =>
            {
                MatchingFeatures.Clear();
                MatchingFeatures.AddRange(MatchingFeaturesObservable);
                RaisePropertyChanged(() => MatchingFeatures);
                RaisePropertyChanged(() => ShowMatchingFeatures);
            };
        }

        /// <summary>
        /// Takes explicit dependencies. Only the asset repository, the two asset location services
        /// and the file system fall back to the IoC container when null; the other arguments are
        /// stored as given. The crash reporting, hardware and settings services are used
        /// immediately, so they must not be null.
        /// </summary>
        public MapViewModel(
            IReadableRepositoryAsync<Asset> assetRepository,
            IAssetLocationService assetLocationService,
            IAssetLocationAssetService assetLocationAssetService,
            IReadableRepositoryAsync<ContractAssetType> contractAssetTypeRepository,
            ICrashReportingService crashReportingService,
            IReadableRepositoryAsync<CustomMapLayer> customMapLayerRepository,
            IReadableRepositoryAsync<ContractCustomMapLayer> contractCustomMapLayerRepository,
            IReadableRepositoryAsync<CustomMapLayerConditionalStyling> customMapLayerStylingRepository,
            IDbSettingService dbSettingService,
            IFileService fileService,
            IFileSystem fileSystem,
            IHardwareService hardwareService,
            ILocationTrackingService locationTrackingService,
            ILogService logService,
            IMapService mapService,
            IMvxMessenger messenger,
            IMvxNavigationService navigationService,
            ISettingsService settingService,
            IUserDialogs userDialogService,
            IAssetTypeService assetTypeService,
            IPermissionsService permissionsService,
            IReadableRepositoryAsync<AssetConditionalStyling> assetConditionalStylingRepository,
            IContractService contractService,
            bool showAssetsOnly)
        {
            _assetRepository = assetRepository ?? Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Asset>>();
            _assetLocationService = assetLocationService ?? Mvx.IoCProvider.Resolve<IAssetLocationService>();
            _assetLocationAssetService = assetLocationAssetService ?? Mvx.IoCProvider.Resolve<IAssetLocationAssetService>();
            _contractAssetTypeRepository = contractAssetTypeRepository;
            _crashReportingService = crashReportingService;
            _customMapLayerRepository = customMapLayerRepository;
            _contractCustomMapLayerRepository = contractCustomMapLayerRepository;
            _customMapLayerStylingRepository = customMapLayerStylingRepository;
            _dbSettingService = dbSettingService;
            _fileService = fileService;
            _fileSystem = fileSystem ?? Mvx.IoCProvider.Resolve<IFileSystem>();
            _hardwareService = hardwareService;
            _locationTrackingService = locationTrackingService;
            _logService = logService;
            _mapService = mapService;
            _messenger = messenger;
            _navigationService = navigationService;
            _settingService = settingService;
            _userDialogService = userDialogService;
            _assetTypeService = assetTypeService;
            _permissionsService = permissionsService;
            _assetConditionalStylingRepository = assetConditionalStylingRepository;
            _contractService = contractService;
            _crashReportingService.RecordAction(nameof(MapViewModel));
            _screenOnToken = _hardwareService.GetScreenOnToken();
            _showAssetsOnly = showAssetsOnly;
            // The OR assignment forces ShowingAssets to true in assets-only mode and otherwise
            // leaves its current value.
            ShowingAssets |= showAssetsOnly;
            // The AND assignment hides the filter option in assets-only mode and otherwise leaves
            // it unchanged.
            ShowAssetsFilterOption &= !showAssetsOnly;
            FollowMeActive = _settingService.FollowMeActive;
            ZoomButtonShowing = true;
            // These four dependencies are always taken from the container, whatever was passed in.
            _pointRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Models.Point>>();
            _pointAndChainageService = Mvx.IoCProvider.Resolve<IPointAndChainageService>();
            _roadCarriagewayRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<RoadCarriageway>>();
            _termService = Mvx.IoCProvider.Resolve<ITerminologyService>();
            // Same mirroring handler as in the parameterless constructor.
            MatchingFeaturesObservable.CollectionChanged += (sender, e) =>
            {
                MatchingFeatures.Clear();
                MatchingFeatures.AddRange(MatchingFeaturesObservable);
                RaisePropertyChanged(() => MatchingFeatures);
                RaisePropertyChanged(() => ShowMatchingFeatures);
            };
        }

        /// <summary>
        /// Clears all the data and objects associated with the map, back to a fresh state.
        /// </summary>
        public void ClearMap(bool clearAssetsLoadedForBounds = false)
        {
            // The loaded-bounds polygon is dropped only when requested; by default it survives
            // ClearMap.
            if (clearAssetsLoadedForBounds)
            {
                _assetsLoadedForBounds = null;
            }
            if (Items != null)
            {
                // Events are switched off before the layer items are removed below.
                Items.RaiseCollectionChangedEvent = false;
            }
            // Cancels any running custom layer load before the map is hidden.
            _loadCustomLayersCancel?.Cancel();
            MapHidden?.Invoke(this, new EventArgs());
            foreach (var customMapLayer in _customMapLayersForMap)
            {
                // The key has the form "CustomMapLayer-{layer id}-{MapName}", for example
                // "CustomMapLayer-12-Main" for layer 12 on a map named Main. ShowingMap builds the
                // identical key. _customMapLayersForMap itself is not cleared, which is what lets
                // ShowingMap restore the layers later.
                var key = $"{MapLayersKey}-{customMapLayer.CustomMapLayer._id}-{MapName}";
                RemoveItems(key);
            }
        }

        /// <summary>
        /// Reverses ClearMap. Each custom layer's stored features are re-added under the same key,
        /// and MapSettingsLoading stays true while this runs.
        /// </summary>
        public async Task ShowingMap()
        {
            //rehydrate the map with objects here
            if (Items != null)
            {
                Items.RaiseCollectionChangedEvent = true;
            }
            MapShown?.Invoke(this, new EventArgs());
            MapSettingsLoading = true;
            foreach (var customMapLayer in _customMapLayersForMap)
            {
                var key = $"{MapLayersKey}-{customMapLayer.CustomMapLayer._id}-{MapName}";
                // Layers with no features are skipped, so no empty key is added.
                if (!customMapLayer.Features.IsNullOrEmpty())
                {
                    // The colour of the first feature is used for the whole layer, falling back to
                    // the app green when that feature has no main styling colour.
                    var layerColours = customMapLayer.Features[0].MainStylingColour ?? Colour.NormeTixGreen;
                    // Clustering is on and resetBounds is off. The five count thresholds (10, 20,
                    // CurrentAssetMaxRange = 50, 100, 1000) are each paired with the same layer
                    // colour, so every cluster size draws in one colour.
                    await AddItemsForKey(key, customMapLayer.Features, cluster: true, resetBounds: false, new List<int> { 10, 20, CurrentAssetMaxRange, 100, 1000 }, new List<Color> { layerColours, layerColours, layerColours, layerColours, layerColours });
                }
            }
            MapSettingsLoading = false;
        }

        /// <summary>
        /// All startup work runs in one try block. Any exception skips the remaining steps,
        /// including ShowAssets. It is logged as critical to both the server and local logs with
        /// the full sync service's last used host, and it is not rethrown.
        /// </summary>
        public override async Task Initialize()
        {
            try
            {
                await base.Initialize();
                // The null-coalescing assignment reads the setting only if it has not been read
                // yet, defaulting to true when the setting is absent.
                _showClosestAssetSetting ??= await _dbSettingService.GetBooleanValue("Map Show Closest Asset", true);
                var assetTypeRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetType>>();
                var currentLocationAssetTypeId = await _dbSettingService.GetIntValue("Map Current Location Asset Type");
                // When the setting is missing, GetValueOrDefault passes id 0 to FindAsync.
                var currentLocationAssetType = await assetTypeRepository.FindAsync(currentLocationAssetTypeId.GetValueOrDefault());
                CurrentLocationSelectedAssetType = currentLocationAssetType;
                // Only asset types linked through an active contract asset type are considered.
                var contractAssetTypes = await _contractAssetTypeRepository.WhereAsync(cat => cat.Status == (int)DatabaseValue.Status.Active);
                var assetTypeIds = contractAssetTypes.Select(cat => cat.AssetTypeID);
                // The deferred assetTypeIds sequence is used inside the predicate. Of the linked
                // types, only those that are both linear and active are kept.
                var assetTypes = await assetTypeRepository.WhereAsync(at => assetTypeIds.Contains(at._id) && at.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear && at.Status == (int)DatabaseValue.Status.Active);
                // Sorted by name and wrapped in view models before being appended. Repeated calls
                // append again rather than replace.
                CurrentLocationAssetTypes.AddRange(assetTypes.OrderBy(assetType => assetType.Name).Select(at => new MapAssetTypeViewModel() { AssetType = at }));
                await SetMaximumAssetCount();
                // Fresh permission caches are created on each Initialize.
                _userGroupPermissions = new Dictionary<string, bool>();
                _interCompanyPermissions = new Dictionary<string, List<IInterCompanyPermission>>();
                if (Items != null)
                {
                    Items.RaiseCollectionChangedEvent = true;
                }
                // Only checks the location permission status and does not prompt.
                // MyLocationAllowed is true only for Granted.
                var locationPermission = await DevicePermissions.Instance.CheckPermissionStatusAsync<LocationPermission>();
                MyLocationAllowed = locationPermission == PermissionStatus.Granted;

                // A set ContractID narrows the map to that one contract.
                if (ContractID.HasValue)
                {
                    ContractIDs = new List<int> { ContractID.Value };
                }
                else
                {
                    // Otherwise the contracts of the current company and user are used, with
                    // non-preferred contracts filtered out.
                    var contracts = await _contractService.GetContracts(new ContractFilter()
                    {
                        CompanyId = App.CompanyID,
                        UserId = App.UserID,
                        FilterOutNotPreferred = true
                    });
                    ContractIDs = contracts.Select(c => c._id).ToList();
                }
                var smallDevice = await Mvx.IoCProvider.Resolve<IAppInfoService>().IsSmallDevice();
                // Any device not reported as small is treated as a tablet.
                IsTablet = !smallDevice;
                // Runs last, so the contract IDs, the load cap and the permission state are
                // already set.
                await ShowAssets();
            }
            catch (Exception ex)
            {
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(MapViewModel), "Failed to Initialize MapViewModel", ex, fullSyncService.LastUsedHost);
            }
        }

        /// <summary>
        /// Sets the load cap in bands by counting assets whose Status is not 1. Under 50,000 the
        /// cap is int.MaxValue, so there is effectively no cap. From 50,000 to 99,999 it is 10,000,
        /// and from 100,000 up it is 1,000. For example, 75,000 counted assets give a cap of
        /// 10,000.
        /// </summary>
        private async Task SetMaximumAssetCount()
        {
            var assetCount = await _assetRepository.CountAsync(a => a.Status != 1);
            if (assetCount < 50000)
            {
                _maxAssetsToLoad = int.MaxValue;
            }
            else if (assetCount < 100000)
            {
                _maxAssetsToLoad = 10_000;
            }
            else
            {
                _maxAssetsToLoad = 1_000;
            }
        }

        /// <summary>
        /// The general follow-me setting wins when both remember flags are set. When neither is
        /// set, FollowMeActive keeps its current value.
        /// </summary>
        public void UpdateFollowMeActive()
        {
            if (_rememberFollowMe)
            {
                FollowMeActive = _settingService.FollowMeActive;
            }
            else if (_rememberInspectionFollowMe)
            {
                FollowMeActive = _settingService.InspectionFollowMeActive;
            }
        }

        /// <summary>
        /// Each appearance re-subscribes to location messages and restarts tracking if a tracking
        /// service exists. It also reloads the satellite and follow-me state from settings and
        /// reapplies keep-awake.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // Raised before the subscription so that messages arriving right away are handled.
            _listeningForLocationChanges = true;
            _locationMessageToken = _messenger.Subscribe<LocationTrackingService.LocationMessage>(OnLocationMessage);
            _locationTrackingService?.Start();
            SatelliteViewActive = _settingService.SatelliteViewActive;
            UpdateFollowMeActive();
            SetKeepAwake();
        }

        /// <summary>
        /// Runs and then clears the queued actions, so an action queued again later runs on the
        /// next appearance.
        /// </summary>
        public void ViewAppearingFinished()
        {
            foreach (var action in _runOnViewAppearingFinished)
            {
                action();
            }
            _runOnViewAppearingFinished.Clear();
        }

        /// <summary>
        /// Before Initialize has loaded the closest-asset setting, the null value reads as false,
        /// which hides the info and skips the load.
        /// </summary>
        public async Task SetLocationInfoVisible()
        {
            ShowCurrentLocationInfo = _showClosestAssetSetting.GetValueOrDefault();
            // Location info is loaded only when it is shown and nearby-location search is enabled.
            if (ShowCurrentLocationInfo && SearchForNearbyLocationsEnabled)
            {
                await LoadCurrentLocationInfo();
            }
        }

        /// <summary>
        /// Mirrors ViewAppearing: it stops tracking and clears the listening flag, then releases
        /// the screen-on token.
        /// </summary>
        public override void ViewDisappearing()
        {
            base.ViewDisappearing();
            _listeningForLocationChanges = false;
            _locationTrackingService?.Stop();
            // The token is unsubscribed and disposed only if one exists, then nulled in every
            // case, so repeated calls do nothing more.
            if (_locationMessageToken != null)
            {
                _messenger.Unsubscribe<LocationTrackingService.LocationMessage>(_locationMessageToken);
                _locationMessageToken.Dispose();
            }
            _locationMessageToken = null;
            _hardwareService.AllowScreenOff(_screenOnToken);
        }

        /// <summary>
        /// Calls ClearMap with its default, so the loaded-bounds polygon is kept, then runs
        /// ViewClosedCommand if one is assigned.
        /// </summary>
        public void CleanupOnClose()
        {
            ClearMap();
            ViewClosedCommand?.Execute(null);
        }
    }
}
