/*
 * Runs a tabbed asset-editing screen, and UpdateTabs decides which child view models (general,
 * attributes, location, hierarchy, components, photos, documents) appear as tabs from the asset
 * details, the given contract IDs and the user's permissions. Prepare stores the navigation
 * arguments, and UpdateTabs later writes per-contract hierarchy lists back onto that same object
 * before preparing child view models with it. Hierarchy data sits in full cached lists that
 * UpdateTabs filters down to the requested contracts. On Android each child tab is prepared and
 * initialized while the tab list is built. A list of handlers is attached under a lock when the
 * view is created, and only after initialization, then detached when the view is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using NormeTix.Models;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.Repository;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Services;
using Statements;
using MvvmCross;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.Roads;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.DataServices.ContractRoads;
using Plugin.SecureStorage.Abstractions;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.AssetLocations;

namespace NormeTix.ViewModels
{
    public partial class EditAssetTabViewModel : MvxViewModel<EditAssetViewArguments, EditAssetViewResult>, IClosableViewModel
    {       
        /// <summary>
        /// Injected once through the constructor; _permissionsService decides the photo-editing
        /// flag and the DOCUMENTS tab, and _appInfoService decides whether child tabs are
        /// initialized while UpdateTabs builds the list.
        /// </summary>
        private readonly IMvxNavigationService _navigationService;
        private readonly IAssetService _assetService;
        private readonly IUserDialogs _userDialogService;
        private readonly IReadableRepositoryAsync<AssetCriticality> _assetCriticalityRepository;
        private readonly IReadableRepositoryAsync<AssetCondition> _assetConditionRepository;
        private readonly IWritableRepositoryAsync<AssetDocument> _assetDocumentRepository;
        private readonly IReadableRepositoryAsync<AssetRisk> _assetRiskRepository;
        private readonly IReadableRepositoryAsync<ReferenceItem> _referenceItemRepository;
        private readonly IReadableRepositoryAsync<Unit> _unitRepository;
        private readonly IContractService _contractService;
        private readonly IWritableRepositoryAsync<ContractAsset> _contractAssetRepository;
        private readonly IWritableRepositoryAsync<AssetReferenceItem> _assetReferenceItemRepository;
        private readonly IDbSettingService _dbSettingService;
        private readonly ILocationTrackingService _locationTrackingService;
        private readonly IMvxMessenger _messenger;
        private readonly IAssetTypeService _assetTypeService;
        private readonly IWritableRepositoryAsync<AssetLocation> _assetLocationRepository;
        private readonly IReadableRepositoryAsync<AssetDefinition> _assetDefinitionRepository;
        private readonly IRoadService _roadService;
        private readonly IReadableRepositoryAsync<PointType> _pointTypeRepository;
        private readonly IPointService _pointService;
        private readonly IContractRoadService _contractRoadService;
        private readonly ITerminologyService _termService;
        private readonly IReadableRepositoryAsync<Classification> _classificationRepository;
        private readonly IPushNotificationService _pushNotificationService;
        private readonly IPermissionsService _permissionsService;
        private readonly ILogService _logService;
        private readonly ICrashReportingService _crashReportingService;
        private readonly IAssetLocationService _assetLocationService;
        private readonly IWritableRepositoryAsync<ContractRoad> _contractRoadRepository;
        private readonly IReadableRepositoryAsync<AssetHierarchy> _assetHierarchyRepository;
        private readonly IReadableRepositoryAsync<ContractAssetHierarchy> _contractAssetHierarchyRepository;
        private readonly IReadableRepositoryAsync<AssetHierarchyLevel> _assetHierarchyLevelRepository;
        private readonly IReadableRepositoryAsync<AssetHierarchyItem> _assetHierarchyItemRepository;
        private readonly IWritableRepositoryAsync<AssetHierarchyItemAsset> _assetHierarchyItemAssetRepository;

        private readonly IAppInfoService _appInfoService;
        private readonly ICacheService _cacheService;
      
        private bool _saved = false;
        /// <summary>
        /// Set by ViewCreated and cleared by ViewDestroy, so the handlers are attached at most once
        /// between a view's creation and its destruction.
        /// </summary>
        private bool _handlersAdded = false;
        /// <summary>
        /// ViewCreated attaches handlers only when this is true; if the view is created while it is
        /// still false, that call attaches nothing.
        /// </summary>
        private bool _initialized = false;
        /// <summary>
        /// Arguments from Prepare, shared with every child view model; UpdateTabs overwrites its
        /// hierarchy lists, so children see the filtered data for the current contracts.
        /// </summary>
        private EditAssetViewArguments _parameter;
        /// <summary>
        /// Handlers attached in ViewCreated and detached in ViewDestroy, always as a whole list.
        /// </summary>
        private readonly List<IHandler> _handlers = new List<IHandler>();
        /// <summary>
        /// Serializes attaching and detaching so _handlersAdded and the handlers' attached state
        /// cannot diverge between the two view lifecycle calls.
        /// </summary>
        private readonly object _handlersAddedLocker = new object();

        /// <summary>
        /// Each child view model backs one tab; UpdateTabs finds an existing tab by comparing its
        /// ViewModel reference with these fields.
        /// </summary>
        private EditAssetGeneralViewModel _generalViewModel;
        private EditAssetAttributeViewModel _attributesViewModel;
        private EditAssetLocationViewModel _locationViewModel;
        private EditAssetHierarchyViewModel _editAssetHierarchyViewModel;
        private EditAssetComponentViewModel _editComponentsHierarchyViewModel;
        private EditAssetPhotoViewModel _photoViewModel;
        private DocumentListViewModel _documentListViewModel;
        /// <summary>
        /// Replaced in one step by UpdateTabs, in the fixed order GENERAL, ATTRIBUTES, LOCATION,
        /// HIERARCHY, COMPONENTS, PHOTOS, DOCUMENTS, with absent tabs skipped.
        /// </summary>
        public MvxObservableCollection<TabViewModel> Tabs { get; set; } = new MvxObservableCollection<TabViewModel>();
        public event EventHandler<TabIndexChangedEventArgs> TabIndexChanged;
        public event EventHandler AlertsUpdated;
        /// <summary>
        /// Raised by UpdateTabs right after Tabs has been replaced.
        /// </summary>
        public event EventHandler TabsUpdated;

        private string _assetUniqueId;
        private readonly List<Document> _unlinkedDocuments = new List<Document>();        

        /// <summary>
        /// Kept in fields because the MvvmCross messenger holds its default subscriptions only
        /// while the returned token is still referenced.
        /// </summary>
        private readonly MvxSubscriptionToken _syncMessageSubscription;
        private readonly MvxSubscriptionToken _notificationSubscription;

        /// <summary>
        /// Unfiltered hierarchy data; UpdateTabs filters it per contract and needs every one of
        /// these lists loaded first, since LINQ Where on a null list throws.
        /// </summary>
        private List<AssetHierarchy> _allAssetHierarchies;
        private List<ContractAssetHierarchy> _allContractAssetHierarchies;
        private List<AssetHierarchyLevel> _allAssetHierarchyLevels;
        private List<AssetHierarchyItem> _allAssetHierarchyItems;
        private List<AssetHierarchyItemAsset> _allAssetHierarchyItemAssets;
        private List<AssetHierarchyPermissions> _allAssetHierarchyPermissions;
        
        private bool _saveEnabled = true;
        private bool _saving;
        private int _selectedTabIndex;
        private bool _unreadAlerts;
        private AssetType _assetType;

        /// <summary>
        /// Stores every dependency, leaves a crash-report breadcrumb and subscribes to sync and
        /// notification messages; tab building happens later, in UpdateTabs.
        /// </summary>
        public EditAssetTabViewModel(IMvxNavigationService navigationService,
            IAssetService assetService,
            IUserDialogs userDialogService,
            IReadableRepositoryAsync<AssetCriticality> assetCriticalityRepository,
            IReadableRepositoryAsync<AssetCondition> assetConditionRepository,
            IWritableRepositoryAsync<AssetDocument> assetDocumentRepository,
            IReadableRepositoryAsync<AssetRisk> assetRiskRepository,
            IReadableRepositoryAsync<ReferenceItem> referenceItemRepository,
            IContractService contractService,
            IWritableRepositoryAsync<ContractAsset> contractAssetRepository,
            IReadableRepositoryAsync<Unit> unitRepository,
            IWritableRepositoryAsync<AssetReferenceItem> assetReferenceItemRepository,
            IDbSettingService dbSettingService,
            ILocationTrackingService locationTrackingService,
            IMvxMessenger messenger,
            IAssetTypeService assetTypeService,
            IWritableRepositoryAsync<AssetLocation> assetLocationRepository,
            IReadableRepositoryAsync<AssetDefinition> assetDefinitionRepository,
            IRoadService roadService,
            IReadableRepositoryAsync<PointType> pointTypeRepository,
            IPointService pointService,
            IContractRoadService contractRoadService,
            ITerminologyService termService,
            IReadableRepositoryAsync<Classification> classificationRepository,
            IPushNotificationService pushNotificationService,
            IPermissionsService permissionsService,
            ILogService logService,
            ICrashReportingService crashReportingService,
            IAssetLocationService assetLocationService,
            IWritableRepositoryAsync<ContractRoad> contractRoadRepository,
            IReadableRepositoryAsync<AssetHierarchy> assetHierarchyRepository,
            IReadableRepositoryAsync<ContractAssetHierarchy> contractAssetHierarchyRepository,
            IReadableRepositoryAsync<AssetHierarchyLevel> assetHierarchyLevelRepository,
            IReadableRepositoryAsync<AssetHierarchyItem> assetHierarchyItemRepository,
            IWritableRepositoryAsync<AssetHierarchyItemAsset> assetHierarchyItemAssetRepository,
            IAppInfoService appInfoService,
            ICacheService cacheService)
        {
            _navigationService = navigationService;
            _assetService = assetService;
            _userDialogService = userDialogService;
            _assetCriticalityRepository = assetCriticalityRepository;
            _assetConditionRepository = assetConditionRepository;
            _assetDocumentRepository = assetDocumentRepository;
            _assetRiskRepository = assetRiskRepository;
            _referenceItemRepository = referenceItemRepository;
            _assetReferenceItemRepository = assetReferenceItemRepository;
            _contractAssetRepository = contractAssetRepository;
            _unitRepository = unitRepository;
            _contractService = contractService;
            _dbSettingService = dbSettingService;
            _locationTrackingService = locationTrackingService;
            _messenger = messenger;
            _assetTypeService = assetTypeService;
            _assetLocationRepository = assetLocationRepository;
            _assetDefinitionRepository = assetDefinitionRepository;
            _roadService = roadService;
            _pointTypeRepository = pointTypeRepository;
            _pointService = pointService;
            _contractRoadService = contractRoadService;
            _termService = termService;
            _classificationRepository = classificationRepository;
            _pushNotificationService = pushNotificationService;
            _permissionsService = permissionsService;
            _logService = logService;
            _crashReportingService = crashReportingService;
            _assetLocationService = assetLocationService;
            _contractRoadRepository = contractRoadRepository;
            _assetHierarchyRepository = assetHierarchyRepository;
            _contractAssetHierarchyRepository = contractAssetHierarchyRepository;
            _assetHierarchyLevelRepository = assetHierarchyLevelRepository;
            _assetHierarchyItemRepository = assetHierarchyItemRepository;
            _assetHierarchyItemAssetRepository = assetHierarchyItemAssetRepository;
            _appInfoService = appInfoService;
            _cacheService = cacheService;
            _crashReportingService.RecordAction("EditAssetTabViewModel");            
            // The tokens are stored in readonly fields so the subscriptions stay alive for as long
            // as this view model does.
            _syncMessageSubscription = _messenger.Subscribe<SyncMessage>(OnSyncMessage);
            _notificationSubscription = _messenger.Subscribe<NotificationMessage>(OnNotificationMessage);
            _saved = false;
        }

        /// <summary>
        /// Attaches the handlers only once per view and only after initialization, so a view
        /// created before initialization gets no handlers from this call.
        /// </summary>
        public override void ViewCreated()
        {
            base.ViewCreated();
            lock (_handlersAddedLocker)
            {
                if (!_handlersAdded && _initialized)
                {
                    _handlers.ForEach(handler => handler.AddHandler());
                    _handlersAdded = true;
                }
            }
        }

        /// <summary>
        /// Detaches every handler and clears the flag, so a later ViewCreated can attach them
        /// again; this runs before the base view destroy logic.
        /// </summary>
        public override void ViewDestroy(bool viewFinishing = true)
        {
            lock (_handlersAddedLocker)
            {
                _handlers.ForEach(handler => handler.RemoveHandler());
                _handlersAdded = false;
            }
            base.ViewDestroy(viewFinishing);
        }

        /// <summary>
        /// Only stores the arguments; nothing is loaded here, and UpdateTabs depends on this having
        /// been called.
        /// </summary>
        public override void Prepare(EditAssetViewArguments parameter)
        {
            _parameter = parameter;
        }

        /// <summary>
        /// Rebuilds Tabs for the given contracts, reusing existing TabViewModel objects so that
        /// their ContentLoaded state carries over between calls.
        /// </summary>
        private async Task UpdateTabs(List<int> contractIDs)
        {
            // True when any component asset type's ID is listed in AssetTypeIDsToView; for
            // example, component types 7 and 9 with IDs-to-view [9] give true, and a null
            // AssetTypeIDsToView gives false.
            bool hasComponents = _parameter?.AssetTypeIDsToView != null &&
                                 _parameter.ComponentAssetTypes.Any(at => _parameter.AssetTypeIDsToView.Contains(at._id));

            // On Android the general tab is initialized again on every call, while the other tabs
            // below decide case by case.
            if (_appInfoService.Platform == Platform.Android)
            {
                await _generalViewModel.Initialize();
            }
            
            // GENERAL is always the first tab; the existing instance is reused when one is
            // present.
            var regenerate = this.Tabs.FirstOrDefault(tab => tab.ViewModel == _generalViewModel);
            var tabsList = new List<TabViewModel>();
            {
                tabsList.Add(regenerate ??= new TabViewModel() {Title = "GENERAL", ViewModel = _generalViewModel});
            }

            TabViewModel tab;
            // ATTRIBUTES appears only when the asset has at least one attribute, so null and empty
            // lists both hide it.
            if (_parameter.AssetDetails.AssetAttributes != null && _parameter.AssetDetails.AssetAttributes.Count > 0)
            {
                tab = this.Tabs.FirstOrDefault(tab => tab.ViewModel == _attributesViewModel);
                tab ??= new TabViewModel() {Title = "ATTRIBUTES", ViewModel = _attributesViewModel};
                // ContentLoaded stops a reused tab from being prepared and initialized a second
                // time on Android.
                if (!tab.ContentLoaded && _appInfoService.Platform == Platform.Android)
                {
                    _attributesViewModel.Prepare(_parameter);
                    await _attributesViewModel.Initialize();
                    tab.ContentLoaded = true;
                }
                tabsList.Add(tab);
            }

            // LOCATION is shown for every spatial type other than Inherited and None.
            if (_parameter.AssetDetails.SpatialType != DatabaseValue.AssetTypeSpatialType.Inherited &&
                _parameter.AssetDetails.SpatialType != DatabaseValue.AssetTypeSpatialType.None)
            {
                tab = this.Tabs.FirstOrDefault(tab => tab.ViewModel == _locationViewModel);
                tab ??= new TabViewModel() {Title = "LOCATION", ViewModel = _locationViewModel};
                if (!tab.ContentLoaded && _appInfoService.Platform == Platform.Android)
                {
                    _locationViewModel.Prepare(_parameter);
                    await _locationViewModel.Initialize();
                    tab.ContentLoaded = true;
                }
                tabsList.Add(tab);
            }

            // Narrows the hierarchy data in a chain of steps: contract, then hierarchy, then
            // level, then item, then item asset. For example, contractIDs [5] with contract links
            // (5→10) and (6→11) give hierarchy IDs [10]; the levels of hierarchy 10 then select
            // the items, and those items select the item assets.
            var validAssetHierarchyIDs = _allContractAssetHierarchies
                .Where(cah => contractIDs.Contains(cah.ContractID))
                .Select(cah => cah.AssetHierarchyID)
                .ToList();

            var assetHierarchies =
                _allAssetHierarchies.Where(ah => validAssetHierarchyIDs.Contains(ah._id)).ToList();
            // When no hierarchy matches, the hierarchy lists on _parameter keep their earlier
            // values and no HIERARCHY tab is added.
            if (!assetHierarchies.IsNullOrEmpty())
            {
                var assetHierarchyLevels =
                    _allAssetHierarchyLevels.Where(ahl => validAssetHierarchyIDs.Contains(ahl.AssetHierarchyID)).ToList();

                var assetHierarchyLevelIDs = assetHierarchyLevels.ConvertAll(ahl => ahl._id);
                var assetHierarchyItems =
                    _allAssetHierarchyItems.Where(ahi => assetHierarchyLevelIDs.Contains(ahi.AssetHierarchyLevelID))
                        .ToList();

                var assetHierarchyItemIDs = assetHierarchyItems.ConvertAll(ahi => ahi._id);
                var assetHierarchyItemAssets =
                    _allAssetHierarchyItemAssets.Where(ahia => assetHierarchyItemIDs.Contains(ahia.AssetHierarchyItemID))
                        .ToList();

                var assetHierarchyPermissions = _allAssetHierarchyPermissions
                    .Where(ahp => validAssetHierarchyIDs.Contains(ahp.AssetHierarchyID))
                    .ToList();

                // Written onto the shared arguments before Prepare, because the hierarchy view
                // model reads its data from them.
                _parameter.AssetHierarchies = assetHierarchies;
                _parameter.AssetHierarchyLevels = assetHierarchyLevels;
                _parameter.AssetHierarchyItems = assetHierarchyItems;
                _parameter.AssetHierarchyItemAssets = assetHierarchyItemAssets;
                _parameter.AssetHierarchyPermissions = assetHierarchyPermissions;
                _editAssetHierarchyViewModel.Prepare(_parameter);

                // The tab depends on what the hierarchy view model keeps after Prepare, not on the
                // filtered list alone.
                if (!_editAssetHierarchyViewModel.AssetHierarchies.IsNullOrEmpty())
                {
                    tab = this.Tabs.FirstOrDefault(tab => tab.ViewModel == _editAssetHierarchyViewModel);
                    tab ??= new TabViewModel() {Title = "HIERARCHY", ViewModel = _editAssetHierarchyViewModel};
                    if (!tab.ContentLoaded && _appInfoService.Platform == Platform.Android)
                    {
                        await _editAssetHierarchyViewModel.Initialize();
                        tab.ContentLoaded = true;
                    }
                    tabsList.Add(tab);
                }
            }

            if (hasComponents)
            {
                tab = this.Tabs.FirstOrDefault(tab => tab.ViewModel == _editComponentsHierarchyViewModel);
                tab ??= new TabViewModel() {Title = "COMPONENTS", ViewModel = _editComponentsHierarchyViewModel};
                // Unlike attributes, location and hierarchy, there is no ContentLoaded check here,
                // so on Android the components tab is prepared and initialized again on every
                // call.
                if (_appInfoService.Platform == Platform.Android)
                {
                    _editComponentsHierarchyViewModel.Prepare(_parameter);
                    await _editComponentsHierarchyViewModel.Initialize();
                    tab.ContentLoaded = true;
                }
                tabsList.Add(tab);
            }
            
            {
                // PHOTOS is always present, and on Android it is re-prepared and re-initialized on
                // every call.
                var photosTab = this.Tabs.FirstOrDefault(tab => tab.ViewModel == _photoViewModel);
                photosTab ??= new TabViewModel() {Title = "PHOTOS", ViewModel = _photoViewModel};
                if (_appInfoService.Platform == Platform.Android)
                {
                    _photoViewModel.Prepare(_parameter);
                    await _photoViewModel.Initialize();
                    photosTab.ContentLoaded = true;
                }
                tabsList.Add(photosTab);
            }

            {
                // Evaluated on every call against the asset type; on Android this is assigned
                // after the photo tab has already been initialized above.
                _photoViewModel.CanEditPhotos =
                    await _permissionsService.IsUserAllowedByUsersCompany(null, "Device - Edit Photos", false, "AssetType",
                        _parameter.AssetTypeID);
                
                // DOCUMENTS appears only when the user may manage documents for this asset type,
                // and the same check as CanViewDocuments decides that.
                if (await CanViewDocuments(_parameter.AssetTypeID))
                {
                    var documentsTab = this.Tabs.FirstOrDefault(tab => tab.ViewModel == _documentListViewModel);
                    documentsTab ??= new TabViewModel() {Title = "DOCUMENTS", ViewModel = _documentListViewModel};
                    if (_appInfoService.Platform == Platform.Android)
                    {
                        // The document list arguments are built from AssetType, and on Android
                        // they are rebuilt on every call.
                        _documentListViewModel.Prepare(await GetDocumentArguments(AssetType));
                        await _documentListViewModel.Initialize();
                        documentsTab.ContentLoaded = true;                
                    }
                    tabsList.Add(documentsTab);
                }
            }

            // Replacing the whole list lets tabs disappear when conditions change, such as a
            // contract change removing the hierarchy tab.
            Tabs.ReplaceWith(tabsList);
            TabsUpdated?.Invoke(this,new EventArgs()); 
        }

        /// <summary>
        /// Indexes Tabs directly, so SelectedTabIndex has to point inside the current Tabs; an
        /// index past the end throws rather than returning false.
        /// </summary>
        public bool DocumentTabSelected => Tabs[SelectedTabIndex].ViewModel == _documentListViewModel;

        /// <summary>
        /// Asks the permissions service whether the user's company allows managing documents for
        /// the given asset type; UpdateTabs uses the result to decide whether the DOCUMENTS tab is
        /// shown.
        /// </summary>
        private async Task<bool> CanViewDocuments(int assetTypeId)
        {
            return await _permissionsService.IsUserAllowedByUsersCompany(null, "Device - Manage Documents", false, "AssetType",
                assetTypeId);
        }
    }
}
