/*
 * Drives an asset list screen that has a map built into it. Prepare loads the asset types and the
 * user's rights over each type, and builds the list of creatable types grouped by name. It then
 * either uses the caller's filter or builds one from settings, runs the first LoadAssets, and
 * prepares the map only after that. Two filters are kept: _filter is the one the user chose, while
 * _listAppliedFilter is what each page and count query really uses, after excluded assets, the
 * persistent filter and stage exclusions are added. Pages come through LoadMoreAssets behind a
 * lock flag, and the total count is worked out in the background. Sync messages update the
 * progress text and reload the list after assets arrive. In multi-select mode, list taps, the
 * action sheet and map taps all toggle one shared set of ids, which Apply returns to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using NormeTix.Data.DataServices.AssetLocationAssets;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.AssetHierarchyItems;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.InspectionList;
using NormeTix.Data.DataServices.InspectionTypes;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using Xamarin.Essentials;
using LogLevel = NormeTix.Services.LogLevel;
using NormeTix.Settings;
using AutoMapper;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System.IO.Abstractions;
using static NormeTix.LocalModels.SyncMessage;
using static NormeTix.DatabaseValue;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Takes AssetViewModelArguments in Prepare and closes in one of two ways: with AssetsChanged
    /// false from the close command, or with the selected ids from the apply command.
    /// </summary>
    public class AssetViewModel : MvxViewModel<AssetViewModelArguments, AssetViewModelResult>, IClosableViewModel, IViewModelWithMap
    {
        private readonly IAssetForListService _assetForListService;
        private readonly IAssetService _assetService;
        private readonly IAssetTypeService _assetTypeService;
        private readonly IReadableRepositoryAsync<AssetTypeParent> _assetTypeParentsRepository;
        private readonly IReadableRepositoryAsync<Company> _companyRepository;
        private readonly IReadableRepositoryAsync<ContractAssetType> _contractAssetTypeRepository;
        private readonly IReadableRepositoryAsync<ContractSetting> _contractSettingRepository;
        private readonly ICrashReportingService _crashReportingService;
        private readonly IDbSettingService _dbSettingService;
        private readonly IFullSyncService _fullSyncService;
        private readonly ILocationTrackingService _locationTrackingService;
        private readonly ILogService _logService;
        private readonly IMvxMessenger _messenger;
        private readonly IMvxNavigationService _navigationService;
        private readonly IPermissionsService _permissionsService;
        private readonly ISettingsService _settingsService;
        private readonly ISurveillanceInspectionService _surveillanceInspectionService;
        private readonly IUserDialogs _userDialogService;

        /// <summary>
        /// Used only after a job is saved, to look that job up by its unique id before the
        /// after-job surveillance prompts.
        /// </summary>
        private readonly IWritableRepositoryAsync<Job> _jobRepository;
        private readonly IReadableRepositoryAsync<Asset> _assetRepository;
        private readonly IInspectionTypeService _inspectionTypeService;
        private readonly IContractService _contractService;
        private readonly IAppInfoService _appInfoService;
        private readonly IWritableRepositoryAsync<Inspection> _inspectionRepository;
        private readonly IBarcodeScannerService _barcodeScannerService;
        private readonly IReadableRepositoryAsync<AssetHierarchy> _assetHierarchyRepository;
        private readonly IReadableRepositoryAsync<ContractAssetHierarchy> _contractAssetHierarchyRepository;

        public event EventHandler<NavigateEventArgs> NavigateToAsset;

        /// <summary>
        /// When set, this is awaited after a job has been saved, before the sync starts and any
        /// dialog appears. On iOS it is awaited a second time before the create-another prompt. A
        /// null value skips both waits.
        /// </summary>
        public Func<Task> WaitUntilTopmost { get; set; }

        /// <summary>
        /// The user's current filter. It is replaced by the settings build in Prepare, by the
        /// filter screen, by map filter updates, and by LoadAssets whenever saveFilter is true.
        /// Searches leave it alone, so clearing a search can go back to it.
        /// </summary>
        private IAssetFilter _filter;
        /// <summary>
        /// The filter the latest list load really queries with, after excluded assets, the
        /// persistent filter and stage exclusions are added. LoadMoreAssets and the background
        /// count both read it.
        /// </summary>
        private IAssetFilter _listAppliedFilter;

        /// <summary>
        /// Number of rows requested per page by LoadMoreAssets.
        /// </summary>
        public int _listPageSize = 100;

        /// <summary>
        /// Set under _loadingMoreAssetsLock while a page load runs, and cleared in that load's
        /// finally block.
        /// </summary>
        private bool _loadingMoreAssets = false;
        private object _loadingMoreAssetsLock = new object();

        /// <summary>
        /// Set when a downloaded sync record is an asset and cleared when the sync finishes, so at
        /// most one reload runs per sync however many assets arrive.
        /// </summary>
        private bool _assetsChangedDuringSync;

        private const AssetForListSortOrder _defaultSortOrder = AssetForListSortOrder.AssetCode;
        /// <summary>
        /// Guards the swap of _cancelPrepare, so that two overlapping Prepare calls cannot both
        /// stay marked as the newest.
        /// </summary>
        private readonly object _cancelPrepareLocker = new object();
        private TaskCancel _cancelPrepare;
        /// <summary>
        /// Six of these seven lists come from GetAssetTypePermissions; the not-to-view list is
        /// worked out in Prepare. All stay null until that step of Prepare has run. They are passed
        /// on to the edit, filter and map screens as the user's rights.
        /// </summary>
        private List<int> _assetTypeIDsToView;
        private List<int> _assetTypeIDsNotToView;
        private List<int> _assetTypeIDsToCreate;
        private List<int> _assetTypeIDsToEdit;
        private List<int> _assetTypeIDsToDelete;
        private List<int> _assetTypeIDsToEditStage;
        private List<int> _assetTypeIDsToEditLocation;
        /// <summary>
        /// Asset type ids that have an active contract link whose contract is not in the "Preferred
        /// Contracts" id list. A type linked to several contracts appears once per link, which does
        /// not change the Contains checks made against it.
        /// </summary>
        private List<int> _allowedContractAssetTypes;
        /// <summary>
        /// Per-instance caches keyed by "item-action". HasPermissionForAssetType fills them and
        /// each Prepare empties them.
        /// </summary>
        private Dictionary<string, bool> _userGroupPermissions;
        private Dictionary<string, List<IInterCompanyPermission>> _interCompanyPermissions;
        /// <summary>
        /// Ids selected in multi-select mode, shared by list taps, the action sheet and map taps.
        /// Rows take their Selected flag from this set when a page loads, so choices survive
        /// reloads and paging.
        /// </summary>
        private List<int> _selectedAssetIds = new List<int>();
        /// <summary>
        /// When true, opening the filter screen first rebuilds _filter from settings, and the
        /// screen is told to save its changes back. Defaults to true when the caller does not say
        /// otherwise.
        /// </summary>
        private bool _saveFilterChangesToSettings;
        /// <summary>
        /// Hierarchy id used to build the hierarchy paths for rows. It follows the settings filter
        /// and the filter-screen filter, but not search or map filters.
        /// </summary>
        private int? _assetHierarchyID;
        /// <summary>
        /// Read once in Prepare. It decides whether the search button offers a barcode option and
        /// whether the new asset screen enables scanning.
        /// </summary>
        private bool _scanAssetEnabled;
        /// <summary>
        /// Viewable asset types other than Resource types, sorted by name. Used to build the
        /// settings filter in Prepare, and again whenever the filter screen opens.
        /// </summary>
        private List<AssetType> _assetTypesToView;

        /// <summary>
        /// Action sheet labels. ActionSheetCancel is also compared with the string that
        /// ActionSheetAsync returns, to detect a cancelled choice.
        /// </summary>
        private const string AssetOpen = "Open";
        private const string ActionSheetCancel = "Cancel";

        const string GetDirections = "Get Directions";

        /// <summary>
        /// Kept in a field because an MvvmCross messenger subscription lasts only as long as its
        /// token is referenced.
        /// </summary>
        private readonly MvxSubscriptionToken _syncMessage;

        /// <summary>
        /// Each command property builds a new command object every time it is read; none of them
        /// keeps state of its own.
        /// </summary>
        public ICommand AssetEditCommand =>
            new MvxAsyncCommand<AssetListItemViewModel>(OpenAsset);

        /// <summary>
        /// The index is checked in OpenAssetByIndex, so an out-of-range index does nothing.
        /// </summary>
        public ICommand AssetEditIndexCommand =>
            new MvxAsyncCommand<int>(OpenAssetByIndex);
        
        public ICommand AddNewAssetCommand =>
            new MvxAsyncCommand(AddNewAsset);

        public ICommand HideOverlay =>
            new MvxCommand(HideOverlayAction);

        public ICommand SettingsCommand =>
            new MvxAsyncCommand(ShowSettings);

        public ICommand CloseCommand =>
            new MvxAsyncCommand(CloseCommandAction);

        public ICommand StartSyncCommand =>
            new MvxCommand(StartSyncCommandAction);

        public ICommand AddNewAssetForAssetTypeCommand =>
            new MvxAsyncCommand<AssetTypeGroupedByName>(AddNewAssetForAssetType);

        public ICommand ShowFilterCommand =>
            new MvxAsyncCommand(ShowFilterCommandAction);

        public ICommand ShowSearchCommand =>
            new MvxAsyncCommand(ShowSearchCommandAction);

        public ICommand ClearSearchCommand =>
            new MvxCommand(ClearSearchCommandAction);

        /// <summary>
        /// The map and list commands share ShowMap and differ only in the flag they pass.
        /// </summary>
        public ICommand ShowMapCommand =>
            new MvxAsyncCommand(() => ShowMap(true));

        public ICommand ShowListCommand =>
            new MvxAsyncCommand(() => ShowMap(false));

        /// <summary>
        /// The integer is used as a position in AssetsList, not as an asset id.
        /// </summary>
        public ICommand AssetMenuCommand =>
            new MvxAsyncCommand<int>(ShowAssetMenu);

        /// <summary>
        /// Typed as MvxAsyncCommand because LoadMoreAssets hands it to each row's constructor, so a
        /// row can open its own menu.
        /// </summary>
        public MvxAsyncCommand<AssetListItemViewModel> AssetMenuByObjectCommand =>
            new MvxAsyncCommand<AssetListItemViewModel>(ShowAssetMenu);

        /// <summary>
        /// Takes a row position. The object variant below turns a row into its position with
        /// IndexOf, or opens the asset when not in multi-select mode.
        /// </summary>
        public ICommand AssetSelectedCommand =>
            new MvxCommand<int>(AssetSelectedCommandAction);

        public ICommand AssetSelectedObjectCommand =>
            new MvxAsyncCommand<AssetListItemViewModel>(AssetSelectedObjectCommandAction);

        /// <summary>
        /// Closes the screen with the selected ids as its result.
        /// </summary>
        public ICommand ApplySelectionsCommand =>
            new MvxAsyncCommand(ApplySelectionsCommandAction);

        public ICommand TooManyAssetsCommand =>
            new MvxAsyncCommand(ShowTooManyAssetsAlert);

        /// <summary>
        /// Takes a row position and fills in that row's hierarchy path on demand.
        /// </summary>
        public ICommand LoadAdditionalDataCommand =>
            new MvxAsyncCommand<int>(LoadAdditionalData);

        /// <summary>
        /// Passed on to the settings menu in ShowSettings.
        /// </summary>
        public HomeViewModel HomeViewModel { get; set; }

        private bool _mapShowing = false;

        /// <summary>
        /// Set by ShowMap. While it is true, SetInfoToAssetCount adds the map count to the info
        /// text.
        /// </summary>
        public bool ShowingMap
        {
            get => _mapShowing;
            set => SetProperty(ref _mapShowing, value);
        }

        private bool _addNewAssetEnabled;

        /// <summary>
        /// Set near the end of Prepare from three things: the create groups, the caller's AllowAdd
        /// or the user's create rights, and multi-select mode.
        /// </summary>
        public bool AddNewAssetEnabled
        {
            get => _addNewAssetEnabled;
            set => SetProperty(ref _addNewAssetEnabled, value);
        }

        private List<Company> _companies = new List<Company>();

        /// <summary>
        /// Active companies loaded in Prepare. When adding an asset, the companies of the chosen
        /// types are looked up here to decide whether to ask for an organisation.
        /// </summary>
        public List<Company> Companies
        {
            get => _companies;
            set => SetProperty(ref _companies, value);
        }

        private List<ChildAndParentAssetType> _parentAssetTypes = new List<ChildAndParentAssetType>();

        /// <summary>
        /// Every child and parent type pair from the asset type service. Loaded in Prepare, then
        /// filtered by company and contract when a new asset is added.
        /// </summary>
        private List<ChildAndParentAssetType> ParentAssetTypes
        {
            get => _parentAssetTypes;
            set => SetProperty(ref _parentAssetTypes, value);
        }

        private MvxObservableCollection<AssetTypeGroupedByName> _assetTypes = new MvxObservableCollection<AssetTypeGroupedByName>();

        /// <summary>
        /// Creatable types grouped by name for the add picker. Prepare empties and refills this
        /// same collection rather than assigning a new one.
        /// </summary>
        public MvxObservableCollection<AssetTypeGroupedByName> AssetTypes
        {
            get => _assetTypes;
            set => SetProperty(ref _assetTypes, value);
        }

        /// <summary>
        /// Starts as Asset Code. LoadSortOrder sets it from the stored setting and the sort option
        /// handler changes it. Every page load sorts by it.
        /// </summary>
        private AssetForListSortOrder _sortOrder = AssetForListSortOrder.AssetCode;
        private OptionViewModel _sortOptionsViewModel;

        /// <summary>
        /// Offers four sort choices whose tags are AssetForListSortOrder values. LoadSortOrder
        /// compares those tags with the stored integer setting.
        /// </summary>
        public OptionViewModel SortOptionsViewModel
        {
            get => _sortOptionsViewModel;
            set
            {
                SetProperty(ref _sortOptionsViewModel, value);
            }
        }

        /// <summary>
        /// Created once in the constructor and used for the life of this view model.
        /// </summary>
        public MapViewModel MapViewModel { get; }

        private List<AssetListItemViewModel> _assetsList;

        /// <summary>
        /// Null while a load resets the list. LoadMoreAssets then assigns a new list for every page
        /// rather than changing the existing one.
        /// </summary>
        public List<AssetListItemViewModel> AssetsList
        {
            get => _assetsList;
            private set
            {
                SetProperty(ref _assetsList, value);
            }
        }

        private int? _assetCount;

        /// <summary>
        /// Null until the background count of the latest load arrives. The setter also raises a
        /// change for InfoText.
        /// </summary>
        public int? AssetCount
        {
            get => _assetCount;
            set
            {
                SetProperty(ref _assetCount, value);
                RaisePropertyChanged(() => InfoText);
            }
        }

        /// <summary>
        /// Reset to 0 by each LoadAssets and passed by LoadMoreAssets as the page to fetch.
        /// </summary>
        public int ListPage { get; set; }

        private bool _mapAssetsLoading;

        /// <summary>
        /// Follows MapViewModel.LoadingAssets through the map's LoadingAssetsChanged event, and
        /// raises NotMapLoadingAssets at the same time.
        /// </summary>
        public bool MapLoadingAssets
        {
            get => _mapAssetsLoading;
            set
            {
                SetProperty(ref _mapAssetsLoading, value);
                RaisePropertyChanged(() => NotMapLoadingAssets);
            }
        }

        public bool NotMapLoadingAssets => !MapLoadingAssets;

        private bool _mapAssetsTooMany;

        /// <summary>
        /// Follows MapViewModel.TooManyAssets through the map's TooManyAssetsChanged event.
        /// </summary>
        public bool MapTooManyAssets
        {
            get => _mapAssetsTooMany;
            set
            {
                SetProperty(ref _mapAssetsTooMany, value);
            }
        }

        private string _infoText;

        /// <summary>
        /// Set to "Loading..." while a load runs, to sync sub-progress text during a sync, and to
        /// the asset count text by SetInfoToAssetCount.
        /// </summary>
        public string InfoText
        {
            get => _infoText;
            set => SetProperty(ref _infoText, value);
        }

        private float? _syncProgress;

        /// <summary>
        /// A fraction from 0 to 1 set by sync progress messages, or null when there is no progress
        /// to show. Its setter also raises SyncProgressPercentage.
        /// </summary>
        public float? SyncProgress
        {
            get => _syncProgress;
            set
            {
                SetProperty(ref _syncProgress, value);
                RaisePropertyChanged(() => SyncProgressPercentage);
            }
        }

        /// <summary>
        /// The cast drops the fraction, so 0.999 becomes 99 rather than 100.
        /// </summary>
        public int? SyncProgressPercentage
        {
            get => SyncProgress == null ? null : (int?)(SyncProgress.Value * 100);
        }

        private bool _syncStarting;

        /// <summary>
        /// Set true when a sync is started from this screen. Cleared by the first positive progress
        /// message or by an error alert.
        /// </summary>
        public bool SyncStarting
        {
            get => _syncStarting;
            set => SetProperty(ref _syncStarting, value);
        }

        public string SyncMessage => "Starting sync";

        private bool _showingAssetTypeList = false;

        /// <summary>
        /// Controls the add picker overlay. AddNewAsset sets it when there are several groups;
        /// hiding the overlay or reaching the create screen clears it.
        /// </summary>
        public bool ShowingAssetTypeList
        {
            get => _showingAssetTypeList;
            set
            {
                SetProperty(ref _showingAssetTypeList, value);
                RaisePropertyChanged(() => ShowingOverlay);
            }
        }

        private bool _searchApplied;

        /// <summary>
        /// While true, the filter command clears the search instead of opening the filter screen.
        /// </summary>
        public bool SearchApplied
        {
            get => _searchApplied;
            set => SetProperty(ref _searchApplied, value);
        }

        /// <summary>
        /// Has no setter of its own; the ShowingAssetTypeList setter raises its change.
        /// </summary>
        public bool ShowingOverlay => ShowingAssetTypeList;

        /// <summary>
        /// The three Allow flags come from the arguments in Prepare and default to true when not
        /// given.
        /// </summary>
        private bool _allowSort = true;

        public bool AllowSort
        {
            get => _allowSort;
            set => SetProperty(ref _allowSort, value);
        }

        private bool _allowFilter = true;

        public bool AllowFilter
        {
            get => _allowFilter;
            set => SetProperty(ref _allowFilter, value);
        }

        private bool _allowSearch = true;

        public bool AllowSearch
        {
            get => _allowSearch;
            set => SetProperty(ref _allowSearch, value);
        }

        /// <summary>
        /// Not raised automatically; every place that changes _selectedAssetIds or reloads rows
        /// raises it by hand.
        /// </summary>
        public bool ApplyButtonVisible => _selectedAssetIds.Count > 0;

        private bool _multiSelect;

        /// <summary>
        /// Set in Prepare and copied to the map. It turns row taps into selection and leaves job
        /// and inspection actions out of the menu.
        /// </summary>
        public bool MultiSelect
        {
            get => _multiSelect;
            set => SetProperty(ref _multiSelect, value);
        }

        private IAssetFilter _persistentFilter;

        /// <summary>
        /// Limits supplied by the caller and merged into every list query and every shown map
        /// filter. The filter screen writes the user's hierarchy, mode and stage choices back into
        /// it.
        /// </summary>
        public IAssetFilter PersistentFilter
        {
            get => _persistentFilter;
            set => SetProperty(ref _persistentFilter, value);
        }

        private string _applyButtonText;
        /// <summary>
        /// Taken as is from the arguments, and null when the caller gives none.
        /// </summary>
        public string ApplyButtonText
        {
            get => _applyButtonText;
            set => SetProperty(ref _applyButtonText, value);
        }

        private bool _navigateBackButton;
        /// <summary>
        /// Taken from the arguments, and false when not given.
        /// </summary>
        public bool NavigateBackButton
        {
            get => _navigateBackButton;
            set => SetProperty(ref _navigateBackButton, value);
        }

        private bool _syncWhenBrowsingLists;
        /// <summary>
        /// Read from settings by UpdateSyncSettings, with true as the default. Until that runs it
        /// is false, and Prepare starts a sync only when it is true.
        /// </summary>
        public bool SyncWhenBrowsingLists
        {
            get => _syncWhenBrowsingLists;
            set => SetProperty(ref _syncWhenBrowsingLists, value);
        }

        private bool _syncWhenDataUpdated;
        /// <summary>
        /// When true, saving a job, a surveillance inspection or an asset from this screen starts a
        /// sync.
        /// </summary>
        public bool SyncWhenDataUpdated
        {
            get => _syncWhenDataUpdated;
            set => SetProperty(ref _syncWhenDataUpdated, value);
        }

        /// <summary>
        /// When false, LoadAssets fetches the page without showing the loading dialog.
        /// </summary>
        public bool IsVisible { get; set; } = true;

        /// <summary>
        /// assetLocationService, assetLocationAssetService and assetConditionalStylingRepository
        /// are not kept in fields; they are only handed to the embedded MapViewModel.
        /// </summary>
        public AssetViewModel(IMvxNavigationService navigationService,
                              IAssetForListService assetForListService,
                              IAssetService assetService,
                              IAssetTypeService assetTypeService,
                              IDbSettingService dbSettingService,
                              ISettingsService settingsService,
                              IPermissionsService permissionsService,
                              ILocationTrackingService locationTrackingService,
                              IUserDialogs userDialogService,
                              IFullSyncService fullSyncService,
                              IAssetLocationService assetLocationService,
                              IAssetLocationAssetService assetLocationAssetService,
                              IReadableRepositoryAsync<Company> companyRepository,
                              IReadableRepositoryAsync<ContractAssetType> contractAssetTypeRepository,
                              IReadableRepositoryAsync<ContractSetting> contractSettingRepository,
                              IReadableRepositoryAsync<AssetTypeParent> assetTypeParentsRepository,
                              ILogService logService,
                              IMvxMessenger messenger,
                              ICrashReportingService crashReportingService,
                              IWritableRepositoryAsync<Job> jobRepository,
                              IInspectionTypeService inspectionTypeService,
                              IReadableRepositoryAsync<Asset> assetRepository,
                              IContractService contractService,
                              IAppInfoService appInfoService,
                              IWritableRepositoryAsync<Inspection> inspectionRepository,
                              IBarcodeScannerService barcodeScannerService,
                              ISurveillanceInspectionService surveillanceInspectionService,
                              IReadableRepositoryAsync<AssetConditionalStyling> assetConditionalStylingRepository,
                              IReadableRepositoryAsync<AssetHierarchy> assetHierarchyRepository,
                              IReadableRepositoryAsync<ContractAssetHierarchy> contractAssetHierarchyRepository)
        {
            _assetForListService = assetForListService;
            _assetService = assetService;
            _assetTypeService = assetTypeService;
            _assetTypeParentsRepository = assetTypeParentsRepository;
            _companyRepository = companyRepository;
            _contractAssetTypeRepository = contractAssetTypeRepository;
            _contractSettingRepository = contractSettingRepository;
            _crashReportingService = crashReportingService;
            _dbSettingService = dbSettingService;
            _fullSyncService = fullSyncService;
            _locationTrackingService = locationTrackingService;
            _logService = logService;
            _messenger = messenger;
            _navigationService = navigationService;
            _permissionsService = permissionsService;
            _settingsService = settingsService;
            _surveillanceInspectionService = surveillanceInspectionService;
            _userDialogService = userDialogService;
            _jobRepository = jobRepository;
            _inspectionTypeService = inspectionTypeService;
            _assetRepository = assetRepository;
            _contractService = contractService;
            _appInfoService = appInfoService;
            _inspectionRepository = inspectionRepository;
            _barcodeScannerService = barcodeScannerService;
            _assetHierarchyRepository = assetHierarchyRepository;
            _contractAssetHierarchyRepository = contractAssetHierarchyRepository;

            // Records a breadcrumb that this screen was created, for crash reports.
            _crashReportingService.RecordAction(nameof(AssetViewModel));

            // The embedded map reuses this view model's services. The hardware service comes from
            // the container because it is not injected here. Keep-awake starts off until ShowMap
            // switches the map on.
            MapViewModel = new MapViewModel(assetService.Repository,
                                            assetLocationService,
                                            assetLocationAssetService,
                                            contractAssetTypeRepository,
                                            crashReportingService,
                                            null,
                                            null,
                                            null,
                                            dbSettingService,
                                            null,
                                            null,
                                            Mvx.IoCProvider.Resolve<IHardwareService>(),
                                            locationTrackingService,
                                            logService,
                                            null,
                                            messenger,
                                            navigationService,
                                            settingsService,
                                            userDialogService,
                                            assetTypeService,
                                            permissionsService,
                                            assetConditionalStylingRepository,
                                            contractService,
                                            true)
            {
                AllowKeepAwake = false
            };
            MapViewModel.MapName = "AssetOuterMap";

            // Multi-selection taps on the map toggle the shared selection. The loading, too-many
            // and count events keep this view model's flags and info text in step with the map.
            MapViewModel.ItemSelected += MapViewModel_MapViewModelOpenItemCommandHandler;
            MapViewModel.MultiSelectionSelected += MapViewModel_MapItemSelected;
            MapViewModel.LoadingAssetsChanged += MapViewModel_LoadingAssetsChanged;
            MapViewModel.TooManyAssetsChanged += MapViewModel_TooManyAssetsChanged;
            MapViewModel.AssetCountChanged += MapViewModel_AssetCountChanged;

            // Every sync message goes to OnSyncMessage, which dispatches on its type.
            _syncMessage = _messenger.Subscribe<SyncMessage>(OnSyncMessage);
            
            // Each option's Tag is the sort order that LoadSortOrder and the selection handler
            // read back.
            SortOptionsViewModel = new OptionViewModel
            {
                Title = "Sort by",
                OptionsList = new List<OptionItemViewModel>
                {
                    new OptionItemViewModel {Name = "Asset Code", Tag = AssetForListSortOrder.AssetCode},
                    new OptionItemViewModel {Name = "Asset Name", Tag = AssetForListSortOrder.AssetName},
                    new OptionItemViewModel {Name = "Distance From Here", Tag = AssetForListSortOrder.DistanceFromMe},
                    new OptionItemViewModel {Name = "Most Recently Modified", Tag = AssetForListSortOrder.ModifiedDate}
                }
            };
            // Choosing an option stores the new order in settings and reloads the list.
            SortOptionsViewModel.OptionSelected += SortOptionsViewModel_OptionSelected;
        }

        /// <summary>
        /// Runs as async void, so the caller carries on at the first await and loading continues
        /// while the screen is shown. Exceptions thrown after that point do not reach the caller.
        /// </summary>
        public override async void Prepare(AssetViewModelArguments parameter)
        {
            // Each Prepare call cancels the previous one under the lock, so only the newest run
            // keeps writing state; every await below is followed by a Cancelled check for this
            // reason.
            var cancelPrepare = new TaskCancel();
            lock (_cancelPrepareLocker)
            {
                _cancelPrepare?.Cancel();
                _cancelPrepare = cancelPrepare;
            }

            // New caches are created so that permission answers from an earlier run are not
            // reused.
            _userGroupPermissions = new Dictionary<string, bool>();
            _interCompanyPermissions = new Dictionary<string, List<IInterCompanyPermission>>();

            // Every argument has a default, so a null parameter gives a plain browse screen with
            // sort, filter and search on and single selection.
            NavigateBackButton = parameter?.NavigateBackButton ?? false;
            AllowSort = parameter?.AllowSort ?? true;
            AllowFilter = parameter?.AllowFilter ?? true;
            AllowSearch = parameter?.AllowSearch ?? true;
            ApplyButtonText = parameter?.ApplyButtonText;
            MultiSelect = parameter?.MultiSelect ?? false;
            PersistentFilter = parameter?.PersistentFilter;
            _saveFilterChangesToSettings = parameter?.SaveFilterChangesToSettings ?? true;
            // The map gets the persistent filter's LocationToFilterAndSortBy, or null when there
            // is no persistent filter or no location in it.
            MapViewModel.LocationToFilterAssets = parameter?.PersistentFilter?.LocationToFilterAndSortBy;
            MapViewModel.MultiSelect = MultiSelect;

            // Read before the loading dialog opens, so the search button already knows whether to
            // offer barcode scanning.
            _scanAssetEnabled = await _dbSettingService.GetBooleanValue("Asset Barcode Enabled", false);

            InfoText = "Loading...";
            
            // The dialog stays up until the type lists, permissions and first page are loaded. A
            // return on cancellation also closes it, through the using block.
            using (UserDialogExtensions.LoadingWithCatch(_userDialogService, "Loading..."))
            {
                // Depends on PersistentFilter being set above, because its contract and type ids
                // narrow the types loaded here.
                var allAssetTypes = await LoadAssetTypes();

                // The sync is started without awaiting it, so loading carries on while it runs.
                if (SyncWhenBrowsingLists)
                {
                    SyncStarting = true;
                    _fullSyncService.Sync(true, true);
                }

                // Checked after each awaited load so that a superseded Prepare stops before it
                // overwrites permissions, asset types or the list with older data.
                if (cancelPrepare.Cancelled) return;

                // Returns the id lists for view, create, edit, delete, stage edit and location
                // edit rights over the loaded types.
                var assetTypePermission = await _assetTypeService.GetAssetTypePermissions(allAssetTypes);

                _assetTypeIDsToView = assetTypePermission.AllowedViewAssetTypeIds;
                // Complement of the viewable ids within the loaded types;
                // LoadFilteringFromSettingsAndPermissions uses it to choose between an include
                // list and an exclude list.
                _assetTypeIDsNotToView = allAssetTypes
                                         .Where(at => !_assetTypeIDsToView.Contains(at._id))
                                         .Select(at => at._id)
                                         .ToList();
                _assetTypeIDsToCreate = assetTypePermission.AllowedCreateAssetTypeIds;
                _assetTypeIDsToEdit = assetTypePermission.AllowedEditAssetTypeIds;
                _assetTypeIDsToDelete = assetTypePermission.AllowedDeleteAssetTypeIds;
                _assetTypeIDsToEditStage = assetTypePermission.AllowedEditStageAssetTypeIds;
                _assetTypeIDsToEditLocation = assetTypePermission.AllowedEditLocationAssetTypeIds;

                // Runs before the first LoadAssets so that the first page already uses the stored
                // sort order.
                await LoadSortOrder();

                if (cancelPrepare.Cancelled) return;

                // Directional types, Resource-category types and Component-category types (added
                // from their parent's COMPONENTS tab, which gives them their parent and contracts)
                // are never offered for creation, and only types the user may create are kept.
                var assetTypesToCreate = allAssetTypes.Where(at => 
                        !new List<int>{ (int)AssetTypeSpatialType.MultiLineString }.Contains(at.SpatialType) && 
                        at.Category != (int) AssetTypeCategory.Resource &&
                        at.Category != (int) AssetTypeCategory.Component &&
                        _assetTypeIDsToCreate.Contains(at._id))
                    .OrderBy(assetType => assetType.Name)
                    .ToList();

                // Unlike the create list, Component types stay in this list; only Resource types
                // are left out.
                _assetTypesToView = allAssetTypes.Where(at => at.Category != (int) AssetTypeCategory.Resource &&
                                                    _assetTypeIDsToView.Contains(at._id))
                    .OrderBy(assetType => assetType.Name)
                    .ToList();

                // Parent links are fetched only for types the user may create, which is all the
                // creation check below looks at.
                var childAndParentAssetTypes = await _assetTypeService.GetChildAndParentAssetTypeDetails(_assetTypeIDsToCreate);

                if (cancelPrepare.Cancelled) return;

                var allAssetTypeIds = allAssetTypes.ConvertAll(at => at._id);
                // The "Preferred Contracts" setting is read as contract ids to exclude; the name
                // says the opposite, so go by the usage.
                var notPreferredContracts = await _dbSettingService.GetIDList("Preferred Contracts", "0");
                var contractAssetTypes = await _contractAssetTypeRepository.WhereAsync(cat =>
                    allAssetTypeIds.Contains(cat.AssetTypeID) &&
                    cat.Status == (int) Status.Active &&
                    !notPreferredContracts.Contains(cat.ContractID));
                _allowedContractAssetTypes = contractAssetTypes.ToList().ConvertAll(cat => cat.AssetTypeID);

                // A creatable type survives only if its own contract link is allowed and at least
                // one parent row qualifies: either a parentless row for an Asset or Surface type
                // that need not have a parent, or a row whose parent type is itself allowed by
                // contract.
                var idsToDisallowCreation = new List<int>();
                // Each creatable type is checked against its own contract link and against its
                // parent rows.
                foreach (var childAssetType in assetTypesToCreate)
                {
                    var hasParentInAllowedContracts = childAndParentAssetTypes
                        .Where(childAndParents => childAndParents.ChildAssetTypeID == childAssetType._id)
                        .Any(childAndParents =>
                            (!childAndParents.ParentAssetTypeID.HasValue && 
                                ((childAssetType.SpatialType == (int) AssetTypeSpatialType.Point || 
                                childAssetType.SpatialType == (int) AssetTypeSpatialType.Polygon) && 
                                !childAssetType.MustHaveParent)) ||
                            (childAndParents.ParentAssetTypeID.HasValue &&
                                _allowedContractAssetTypes.Contains(childAndParents.ParentAssetTypeID.GetValueOrDefault())));

                    if (!hasParentInAllowedContracts ||
                        !_allowedContractAssetTypes.Contains(childAssetType._id))
                    {
                        idsToDisallowCreation.Add(childAssetType._id);
                    }
                }
                
                // Removal happens after the loop so that assetTypesToCreate is not changed while
                // it is being enumerated.
                assetTypesToCreate = assetTypesToCreate.Where(at => !idsToDisallowCreation.Contains(at._id))
                    .ToList();

                if (cancelPrepare.Cancelled) return;

                // The type list was sorted by name above, and GroupBy keeps the order in which
                // names first appear, so the groups come out in alphabetical order.
                var groupedAssetTypes = GroupAssetTypes(assetTypesToCreate);

                // Cleared and refilled rather than replaced, so bindings to the collection stay
                // attached.
                AssetTypes.Clear();
                AssetTypes.AddRange(groupedAssetTypes);

                var companies = await _companyRepository.WhereAsync(c => c.Status == (int) Status.Active);
                Companies = companies;

                ParentAssetTypes = await _assetTypeService.GetAllChildAndParentAssetTypeDetails();
                // If there are no asset types, can't add so disable nicely rather than allow a crash!
                AddNewAssetEnabled = AssetTypes.Count > 0 && (parameter?.AllowAdd ?? _assetTypeIDsToCreate.Count > 0) && !MultiSelect;

                if (cancelPrepare.Cancelled) return;

                // A caller filter is used as given unless LoadFilterFromSettings is set; in that
                // case the settings filter is built first and the caller filter is merged over it.
                if (parameter?.Filter != null && !(parameter?.LoadFilterFromSettings ?? false))
                    await LoadAssets(parameter.Filter);
                else
                {
                    await LoadFilteringFromSettingsAndPermissions(_assetTypesToView);

                    // When the caller also gave a filter, MergeAssetFilters combines it with the
                    // settings filter before the first load.
                    _filter = parameter?.Filter != null
                        ? _assetService.MergeAssetFilters(_filter, parameter.Filter, true)
                        : _filter;
                    // Copied so that LoadAdditionalData still has the hierarchy id after _filter
                    // is replaced by a search or map filter.
                    _assetHierarchyID = _filter.AssetHierarchyID;

                    await LoadAssets(_filter);
                }
            }

            if (cancelPrepare.Cancelled) return;

            // The map is prepared only after the list has loaded and outside the loading dialog,
            // so the first list appears without waiting for the map.
            await PrepareMap();

            SearchApplied = false;
        }

        /// <summary>
        /// Sets up the map after the list. It initializes the map, starts loading custom layers
        /// without waiting, turns on the follow-me option, and restores the camera saved under the
        /// "Asset" key. SaveMapCamera writes that same key.
        /// </summary>
        private async Task PrepareMap()
        {
            await MapViewModel.Initialize();
            MapViewModel.LoadCustomLayers().DoNotAwait();
            MapViewModel.ShowFollowMeOption = true;
            await MapViewModel.LoadCameraSetting("Asset");
            // A handler is added on every PrepareMap call and never removed, so a second Prepare
            // on the same instance makes a map filter change load the list twice.
            MapViewModel.AssetFilterUpdated += async (object sender, AssetFilterUpdatedEventArgs e) =>
            {
                // A map filter change becomes the user's filter and reloads the list. LoadAssets
                // stores the filter again, because saveFilter defaults to true.
                _filter = e.Filter;
                await LoadAssets(e.Filter);
            };
        }

        /// <summary>
        /// When clearMap is true the map is cleared before the next screen opens and shown again
        /// once navigation returns, so the map view is not kept in use underneath the pushed
        /// screen.
        /// </summary>
        private async Task<TResult> NavigateTo<TViewModel, TParameter, TResult>(TParameter arguments, bool clearMap)
            where TViewModel : IMvxViewModel<TParameter, TResult>
        {
            if (clearMap)
            {
                MapViewModel.ClearMap(false);
            }

            var result = await _navigationService.Navigate<TViewModel, TParameter, TResult>(arguments);

            if (clearMap)
            {
                await MapViewModel.ShowingMap();
            }

            return result;
        }

        /// <summary>
        /// Same as the overload above, for screens that return no result.
        /// </summary>
        private async Task NavigateTo<TViewModel, TParameter>(TParameter arguments, bool clearMap)
            where TViewModel : IMvxViewModel<TParameter>
        {
            if (clearMap)
            {
                MapViewModel.ClearMap(false);
            }

            await _navigationService.Navigate<TViewModel, TParameter>(arguments);

            if (clearMap)
            {
                await MapViewModel.ShowingMap();
            }
        }

        /// <summary>
        /// Types that share a name form one entry; display fields come from the first type in each
        /// group, so types with the same name but different colours or prefixes show the first
        /// one's values.
        /// </summary>
        private List<AssetTypeGroupedByName> GroupAssetTypes(List<AssetType> assetTypes)
        {
            var grouped = assetTypes.GroupBy(assetType => assetType.Name);

            var model = new List<AssetTypeGroupedByName>();

            foreach (var group in grouped)
            {
                var assetTypeGrouped = new AssetTypeGroupedByName();
                var types = group.ToList();

                assetTypeGrouped.AssetTypeName = types[0].Name;
                assetTypeGrouped.AssetTypePrefix = types[0].Prefix;
                assetTypeGrouped.AssetBackgroundColour = types[0].BackgroundColour;
                assetTypeGrouped.AssetForegroundColour = types[0].ForegroundColour;
                assetTypeGrouped.AssetTypes = types;

                model.Add(assetTypeGrouped);
            }

            return model;
        }

        /// <summary>
        /// Loads the candidate types in two steps. It takes either the list for the persistent
        /// filter's first contract or every active type, then narrows that by the persistent type
        /// ids.
        /// </summary>
        private async Task<List<AssetType>> LoadAssetTypes()
        {
            List<AssetType> assetTypes;

            // With a persistent contract filter only the first contract id picks the type list;
            // any further ids are not used here.
            if (!(PersistentFilter?.ContractIds.IsNullOrEmpty() ?? true))
            {
                var id = PersistentFilter.ContractIds.First();
                assetTypes = await _assetTypeService.GetList(id);
            }
            else
            {
                assetTypes = await _assetTypeService.WhereAsync(assetType =>
                    assetType.Status == (int) Status.Active);
            }

            // The persistent asset type ids narrow the list further, so both restrictions apply
            // together.
            if (!(PersistentFilter?.AssetTypeIds.IsNullOrEmpty() ?? true))
            {
                assetTypes = assetTypes.Where(at => PersistentFilter.AssetTypeIds.Contains(at._id)).ToList();
            }

            return assetTypes;
        }

        /// <summary>
        /// Load the filtering from the settings, and apply the logged in user permissions for the companies and contracts
        /// available based on the users company
        /// </summary>
        /// <returns></returns>
        private async Task LoadFilteringFromSettingsAndPermissions(List<AssetType> assetTypes)
        {
            // A new filter is built each time, so in-memory changes to the previous _filter are
            // dropped and the saved settings take over.
            _filter = new AssetFilter();
            
            await _filter.LoadFromSettings(_settingsService, assetTypes);

            // The active parent links define the type tree built below.
            var assetTypeParents = await _assetTypeParentsRepository.WhereAsync(
                atp => atp.Status == (int) Status.Active);

            var assetTypeIdsWithParents = assetTypeParents.Select(atp => atp.ChildAssetTypeID);

            var assetTypeModels = new List<AssetFilterAssetTypeViewModel>();
            // Roots are class types or types that never appear as a child; each root is expanded
            // depth-first, so a child with several parents appears once under each of them.
            assetTypes
                .Where(assetType => assetType.AssetClassID != null || !assetTypeIdsWithParents.Contains(assetType._id))
                .OrderBy(assetType => assetType.Name)
                .ToList()
                .ForEach(assetType =>
            {
                // Each root starts at depth 0, with no parent view model and no link.
                AddAssetTypeAndChildren(assetType, null, assetTypeModels, assetTypes, assetTypeParents, null, 0, _assetTypeIDsToView);
            });

            // Runs after the tree is built so that hidden types with visible descendants stay as
            // grouping nodes.
            RemoveUnavailableAssetTypes(assetTypeModels);

            // Only top-level types outside a class get the "All ...s" label; adding the plural
            // suffix to a name that is already plural doubles the "s".
            assetTypeModels
                .Where(model => model.Depth == 0 && model.AssetClassId == null)
                .ToList()
                .ForEach(model => model.AssetTypeName = $"All {model.AssetTypeName}s");

            // Hidden grouping nodes stay in the tree, but only viewable types become filter nodes.
            _filter.AllAssetTypeNodes = assetTypeModels
                .Where(at => at.CanViewAssetType)
                .Select(at => at.AssetTypeNode)
                .ToList();

            // These values are assigned after LoadFromSettings, so the database setting values are
            // the ones the filter keeps.
            _filter.AssetHierarchyID = await _dbSettingService.GetIntValue("Asset Hierarchy ID");
            // A missing setting maps to mode 0.
            _filter.AssetFilterMode = (AssetFilterMode) (await _dbSettingService.GetIntValue("Asset Filter Mode") ?? 0);
            // Each stored string is turned into a node by AssetTypeNode.FromString.
            var showAssetTypeNodes = await _dbSettingService.GetValueList("Show Asset Type Nodes", null);
            _filter.AssetTypeNodes = showAssetTypeNodes.Select(AssetTypeNode.FromString).ToList();
            _filter.AssetHierarchyItemIDs = await _dbSettingService.GetIDList("Asset Hierarchy IDs", null);
            _filter.NotContractIds = await _dbSettingService.GetIDList("Preferred Contracts", "0");

            // An exclude list is used only when it is non-empty and shorter than the include list,
            // keeping the query small. For example, 2 hidden and 30 visible gives NotAssetTypeIds
            // with 2 ids. With nothing hidden, AssetTypeIds is null, which means no type
            // restriction.
            if (_assetTypeIDsNotToView.Count > 0 && _assetTypeIDsNotToView.Count < _assetTypeIDsToView.Count)
            {
                _filter.NotAssetTypeIds = _assetTypeIDsNotToView;
            }
            else
            {
                _filter.AssetTypeIds = _assetTypeIDsNotToView?.Count == 0 ? null : _assetTypeIDsToView;
            }

            // With no current location, LocationToFilterAndSortBy is left as LoadFromSettings set
            // it.
            if (_locationTrackingService.CurrentLocation != null)
            {
                var latetude = _locationTrackingService.CurrentLocation.Coordinates.Latitude;
                var longitude = _locationTrackingService.CurrentLocation.Coordinates.Longitude;
                // NetTopologySuite points take X then Y, so longitude must come before latitude.
                var locationPoint = new NetTopologySuite.Geometries.Point(longitude, latetude);

                _filter.LocationToFilterAndSortBy = locationPoint;
            }
        }

        /// <summary>
        /// Builds the filter tree depth-first. Each call adds its own row to destinationList before
        /// its children, and links it into its parent's ChildAssetTypes. For example, with A as
        /// parent of B and B as parent of C, the list reads A at depth 0, then B at depth 1, then C
        /// at depth 2.
        /// </summary>
        private void AddAssetTypeAndChildren(AssetType assetType, AssetFilterAssetTypeViewModel parentAssetType, List<AssetFilterAssetTypeViewModel> destinationList, IEnumerable<AssetType> assetTypes, IEnumerable<AssetTypeParent> assetTypeParents, AssetTypeParent assetTypeParent, int depth, List<int> assetTypeIDsToView)
        {
            // The class id comes from the nearest ancestor; a root uses its own class id, or 0
            // when it has none.
            var assetTypeNode = new AssetTypeNode
            {
                AssetClassId = parentAssetType?.AssetTypeNode?.AssetClassId ?? assetType.AssetClassID ?? 0,
                AssetTypeId = assetType._id
            };

            if (parentAssetType?.AssetTypeNode != null)
            {
                // The node stores the full chain of ancestor type ids, starting at the root, so
                // the same type under different parents gives different nodes.
                assetTypeNode.AssetTypeParents.AddRange(parentAssetType.AssetTypeNode.AssetTypeParents);
                assetTypeNode.AssetTypeParents.Add(parentAssetType.AssetTypeId);
            }

            // CanViewAssetType comes from the view rights, so a hidden type can still appear as a
            // grouping node until RemoveUnavailableAssetTypes runs.
            var viewModel = new AssetFilterAssetTypeViewModel(_settingsService)
            {
                AssetTypeId = assetType._id,
                AssetTypeName = assetType.Name,
                AssetClassId = assetType.AssetClassID,
                ParentAssetType = parentAssetType,
                BackgroundColour = assetType.BackgroundColour,
                Depth = depth,
                ForegroundColour = assetType.ForegroundColour,
                Prefix = assetType.Prefix,
                AssetTypeNode = assetTypeNode,
                CanViewAssetType = assetTypeIDsToView.Contains(assetType._id),
                ChildAssetTypes = new List<AssetFilterAssetTypeViewModel>()
            };

            // Links the child into its parent, so HasAvailableChildren can walk down the tree.
            if (viewModel.ParentAssetType != null)
            {
                viewModel.ParentAssetType.ChildAssetTypes.Add(viewModel);
            }

            destinationList.Add(viewModel);

            // When the type was reached through a parent link, that same link is left out of its
            // children, so a type linked to itself does not recurse along that link again. Longer
            // cycles are not detected.
            var childrenLinks = assetTypeParent == null
                ? assetTypeParents
                    .Where(atp => atp.ParentAssetTypeID == assetType._id)
                    .Select(atp => atp.ChildAssetTypeID)
                : assetTypeParents
                    .Where(atp => atp.ParentAssetTypeID == assetType._id &&
                                  atp._id != assetTypeParent._id &&
                                  (atp.ParentAssetTypeID != assetTypeParent.ParentAssetTypeID || atp.ChildAssetTypeID != assetTypeParent.ChildAssetTypeID))
                    .Select(atp => atp.ChildAssetTypeID);

            // Children are added in name order, so the depth-first list reads alphabetically at
            // each level.
            assetTypes.Where(at => childrenLinks.Contains(at._id))
                      .OrderBy(at => at.Name)
                      .ToList()
                      .ForEach(childAssetType =>
                      {
                          // Passes the link that leads to this child so the next level can leave
                          // it out.
                          var parentTypeLink = assetTypeParents.FirstOrDefault(atp => atp.ParentAssetTypeID == assetType._id && atp.ChildAssetTypeID == childAssetType._id);
                          AddAssetTypeAndChildren(childAssetType, viewModel, destinationList, assetTypes, assetTypeParents, parentTypeLink, depth + 1, assetTypeIDsToView);
                      });
        }

        /// <summary>
        /// Removes types the user cannot view unless at least one descendant leaf can be viewed;
        /// null entries are skipped.
        /// </summary>
        private void RemoveUnavailableAssetTypes(List<AssetFilterAssetTypeViewModel> assetTypes)
        {
            // Items are collected first and removed after the loop, because removing from a list
            // while enumerating it throws.
            var valuesToRemove = new List<AssetFilterAssetTypeViewModel>();
            foreach (var assetType in assetTypes)
            {
                if (assetType == null)
                {
                    continue;
                }

                // For example, a hidden type whose only child is a viewable leaf is kept, while a
                // hidden leaf is removed.
                if (assetType.CanViewAssetType == false &&
                    (assetType.ChildAssetTypes.Count == 0 ||
                     (assetType.ChildAssetTypes.Count > 0 && !HasAvailableChildren(assetType))))
                {
                    valuesToRemove.Add(assetType);
                }
            }

            foreach (var value in valuesToRemove)
            {
                assetTypes.Remove(value);
            }
        }

        /// <summary>
        /// Only leaf descendants count: a viewable type that has children of its own does not make
        /// its ancestors available.
        /// </summary>
        private bool HasAvailableChildren(AssetFilterAssetTypeViewModel assetType)
        {
            // Every child is visited and the results are joined with |=, so one viewable leaf
            // anywhere below is enough to return true.
            var found = false;
            foreach (var subAssetType in assetType.ChildAssetTypes)
            {
                found |= subAssetType.ChildAssetTypes.Count == 0 && subAssetType.CanViewAssetType ||
                         subAssetType.ChildAssetTypes.Count > 0 && HasAvailableChildren(subAssetType);
            }

            return found;
        }
        
        /// <summary>
        /// Location tracking runs only while the view is on screen; ViewDisappearing stops it
        /// again.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();
            _locationTrackingService.Start();
        }

        public override void ViewDisappearing()
        {
            base.ViewDisappearing();
            _locationTrackingService.Stop();
        }

        private void HideOverlayAction()
        {
            // Each user action records a breadcrumb with the crash reporting service before it
            // runs.
            _crashReportingService.RecordAction($"{nameof(AssetViewModel)} - {nameof(HideOverlayAction)}", nameof(AssetViewModel));
            ShowingAssetTypeList = false;
        }

        /// <summary>
        /// The argument is a position in AssetsList, whatever its name says.
        /// </summary>
        public async Task ShowAssetMenu(int assetID)
        {
            var asset = AssetsList[assetID];
            await ShowAssetMenu(asset);
        }

        /// <summary>
        /// Creates a job for one asset, with optional surveillance inspections first. In BeforeJob
        /// mode the user is prompted again and again, and each created inspection's unique id is
        /// kept. A cancel marks all of them deleted and returns null without opening the job
        /// screen.
        /// </summary>
        private async Task<EditJobTabViewModelResult> AddNewJobForAsset(int assetTypeId, int? assetID, string assetUniqueID, string copyJobUniqueId)
        {
            _crashReportingService.RecordAction($"{nameof(AssetViewModel)} - {nameof(AddNewJobForAsset)} - {assetTypeId}", nameof(AssetViewModel));

            var surveillanceUniqueIDs = new List<string>();

            var cancelFlow = false;
            // Defaults to Never when the setting is missing, so no surveillance prompt is shown.
            var createSurveillanceOnJobSave = (SurveillanceOption?)await _dbSettingService.GetIntValue("Prompt Surveillance On Job Save", (int) SurveillanceOption.Never);

            if (createSurveillanceOnJobSave == SurveillanceOption.BeforeJob)
            {
                // The first prompt has no contract and passes false. Each later prompt reuses the
                // previous contract and passes true. The callback marks every surveillance as
                // pre-created.
                var createSurveillanceCancelled = await _surveillanceInspectionService.PromptToAddSurveillanceToJob(null, assetID, createSurveillanceOnJobSave, false, d => d.PreCreatedSurveillance = true,
                    arguments => NavigateTo<EditInspectionTabViewModel, EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>(arguments, true),
                    assetTypeIds: new List<int>{assetTypeId});
                
                cancelFlow = createSurveillanceCancelled?.Cancelled ?? false;
                // The loop goes on for as long as each prompt returns a created inspection.
                while (createSurveillanceCancelled != null && createSurveillanceCancelled.InspectionUniqueID != null)
                {
                    surveillanceUniqueIDs.Add(createSurveillanceCancelled.InspectionUniqueID);
                    if (SyncWhenDataUpdated)
                    {
                        _fullSyncService.Sync(true, true);
                    }

                    createSurveillanceCancelled = await _surveillanceInspectionService.PromptToAddSurveillanceToJob(createSurveillanceCancelled.ContractID, assetID, 
                        createSurveillanceOnJobSave, true, d => d.PreCreatedSurveillance = true,
                        arguments => NavigateTo<EditInspectionTabViewModel, EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>(arguments, true),
                        assetTypeIds: new List<int>{assetTypeId});
                    cancelFlow = createSurveillanceCancelled?.Cancelled ?? false;
                }
            }
            
            // Reached when the last prompt reported a cancel.
            if (cancelFlow)
            {
                foreach (var uniqueID in surveillanceUniqueIDs)
                {
                    var inspection = await _inspectionRepository.FindAsync(i => i.UniqueID == uniqueID);
                    if (inspection != null)
                    {
                        // The inspection is given the Deleted status and saved again, rather than
                        // removed from the repository.
                        inspection.Status = (int) Status.Deleted;
                        await _inspectionRepository.InsertOrUpdateAsync(inspection);
                    }
                }

                return null;
            }

            // The ids of the surveillance inspections just created go with the job, so the job
            // screen receives them.
            var arguments = new EditJobTabViewModelArguments
            {
                AssetTypeIDs = new List<int>{assetTypeId},
                AllowHazard = true,
                CreatedSurveillanceUniqueIDs = surveillanceUniqueIDs,
                AssetID = assetID,
                AssetUniqueID = assetUniqueID,
                CopyFromJobUniqueID = copyJobUniqueId
            };
            // The map is cleared while the job screen is open and shown again when it closes.
            var result = await NavigateTo<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(arguments, true);

            return await HandleAddEditJobResult(result, arguments);
        }

        /// <summary>
        /// Opens the job screen through the navigation service directly, so the map is not cleared
        /// for it.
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
            return await _navigationService.Navigate<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(arguments);
        }

        /// <summary>
        /// Handles what follows a saved job. A requested linked job, or a job to open, calls back
        /// into this method; then come the sync, the AfterJob surveillance prompts and the
        /// create-another offer. Every path ends at the final return, so the value returned is
        /// null.
        /// </summary>
        private async Task<EditJobTabViewModelResult> HandleAddEditJobResult(
            EditJobTabViewModelResult result, EditJobTabViewModelArguments arguments)
        {
            if (result?.Changed == true)
            {
                // The new job's unique id is passed both as the linked job and as the job to copy
                // from. The original arguments are carried on, so the asset id survives the chain.
                if (result?.CreateLinkedJob == true)
                {
                    var linkedJobResult = await AddLinkedJob(
                        new List<int> {result.AssetTypeID.GetValueOrDefault()},
                        true,
                        result?.JobID,
                        result?.JobUniqueID,
                        result?.JobUniqueID,
                        result?.MadeSafe ?? false);
                    return await HandleAddEditJobResult(linkedJobResult, arguments);
                }

                // When the opened job comes back unchanged, the code falls through to the steps
                // below for the original result.
                if (result?.OpenJobUniqueID != null)
                {
                    var openJobArguments = new EditJobTabViewModelArguments
                    {
                        JobUniqueID = result.OpenJobUniqueID,
                        ContractID = result.ContractID,
                        AllowSubRegisterToTriggerUpload = false
                    };
                    var openResult = await _navigationService.Navigate<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(openJobArguments);
                    if (openResult?.Changed == true)
                    {
                        return await HandleAddEditJobResult(openResult, openJobArguments);
                    }
                }

                if (WaitUntilTopmost != null)
                {
                    await WaitUntilTopmost();
                }

                // Unlike the surveillance loops, this sync also sets SyncStarting, so the screen
                // shows that a sync is starting.
                if (SyncWhenDataUpdated)
                {
                    SyncStarting = true;
                    _fullSyncService.Sync(true, true);
                }

                // In AfterJob mode the user is prompted for surveillance tied to the job just
                // saved, for as long as each prompt reports a change.
                var createSurveillanceOnJobSave = (SurveillanceOption?) await _dbSettingService.GetIntValue("Prompt Surveillance On Job Save", (int) SurveillanceOption.Never);
                if (createSurveillanceOnJobSave == SurveillanceOption.AfterJob)
                {
                    // The saved job is looked up by the unique id in the result, to get its local
                    // id and contract for the prompts.
                    var newJob = await _jobRepository.FindAsync(j => j.UniqueID == result.JobUniqueID);
                    if (newJob != null)
                    {
                        var createSurveillanceCancelled = await _surveillanceInspectionService.PromptToAddSurveillanceToJob(newJob.ContractID, arguments.AssetID,
                            createSurveillanceOnJobSave, false, d =>
                            {
                                d.JobID = newJob._id;
                                d.JobUniqueID = newJob.UniqueID;
                                d.PreCreatedSurveillance = false;
                            },
                            arguments2 => NavigateTo<EditInspectionTabViewModel, EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>(arguments2, true),
                            arguments.AssetTypeIDs);
                        while (createSurveillanceCancelled != null && createSurveillanceCancelled.Changed)
                        {
                            if (SyncWhenDataUpdated)
                            {
                                _fullSyncService.Sync(true, true);
                            }

                            createSurveillanceCancelled = await _surveillanceInspectionService.PromptToAddSurveillanceToJob(newJob.ContractID, arguments.AssetID, createSurveillanceOnJobSave, true, d =>
                                    {
                                        d.JobID = newJob._id;
                                        d.JobUniqueID = newJob.UniqueID;
                                        d.PreCreatedSurveillance = false;
                                    },
                                arguments2 => NavigateTo<EditInspectionTabViewModel, EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>(arguments2, true),
                                arguments.AssetTypeIDs);
                        }
                    }
                }

                if (_appInfoService.Platform == Platform.iOS && WaitUntilTopmost != null)
                {
                    await WaitUntilTopmost();
                }

                var enableCreateNextJobOverride = await _dbSettingService.GetBooleanValue("Enable Create Next Job", true);

                // The offer appears only when the arguments hold no JobID and the setting is on;
                // otherwise a plain saved message is shown. Declining the offer shows no message
                // at all.
                if (arguments?.JobID == null && enableCreateNextJobOverride)
                {
                    if (await _userDialogService.ConfirmAsync(
                        "Your job has been saved, would you like to create another job?",
                        "Another Job?", "Create Another", "No Thanks"))
                    {
                        // The next job copies from the one just saved and stays on the same asset.
                        var nextJobResult = await AddNewJobForAsset(
                            result.AssetTypeID.GetValueOrDefault(),
                            arguments.AssetID,
                            arguments.AssetUniqueID,
                            result?.JobUniqueID);
                        return await HandleAddEditJobResult(nextJobResult, arguments);
                    }
                }
                else
                {
                    await _userDialogService.AlertAsync("Your job has been successfully saved.", "Job Saved");
                }
            }

            return null;
        }

        /// <summary>
        /// True when the user's company grants the item-action and the asset type has an active
        /// contract link that the inter-company rules do not block. A null jobs or inspections flag
        /// skips that part of the type check.
        /// </summary>
        private async Task<bool> HasPermissionForAssetType(string aclItemName, string aclItemActionName, int assetTypeID,
            bool? assetTypeAllowJobs, bool? assetTypeAllowInspections)
        {
            var assetType = await _assetTypeService.WhereAsync(at => at._id == assetTypeID &&
                                                                     (assetTypeAllowJobs == null ||
                                                                      at.AllowJobs == assetTypeAllowJobs) &&
                                                                     (assetTypeAllowInspections == null ||
                                                                      at.AllowInspections ==
                                                                      assetTypeAllowInspections) &&
                                                                     at.Status == (int) Status.Active);

            // WhereAsync is given a single id, so this list holds at most one type, and none when
            // the AllowJobs or AllowInspections flag does not match.
            var allAssetTypes = assetType?.OrderBy(assetType => assetType.Name).ToList();
            var allAssetTypeIds = allAssetTypes.ConvertAll(at => at._id);

            // Active links between the type and its contracts, before the inter-company rules
            // remove any.
            var contractAssetTypes = await _contractAssetTypeRepository.WhereAsync(cat =>
                allAssetTypeIds.Contains(cat.AssetTypeID) && cat.Status == (int) Status.Active);

            // For example, "Job-Device - Create".
            var key = $"{aclItemName}-{aclItemActionName}";
            var userHasPermission = false;
            // Results are cached per "item-action" key for the life of the instance; Prepare
            // resets both caches, and the null checks cover calls made before Prepare.
            if (_userGroupPermissions == null)
            {
                _userGroupPermissions = new Dictionary<string, bool>();
            }
            if (_userGroupPermissions.ContainsKey(key))
            {
                userHasPermission = _userGroupPermissions[key];
            }
            else
            {
                userHasPermission =
                    await _permissionsService.IsUserAllowedByUsersCompany(aclItemName, aclItemActionName);
                _userGroupPermissions[key] = userHasPermission;
            }
            
            // The user-group check runs first and short-circuits, so inter-company permissions are
            // fetched only for users who pass it.
            if (!userHasPermission) return false;

            if (_interCompanyPermissions == null)
            {
                _interCompanyPermissions = new Dictionary<string, List<IInterCompanyPermission>>();
            }
            List<IInterCompanyPermission> branchPermissions;
            if (!_interCompanyPermissions.ContainsKey(key))
            {
                // Fetched for the signed-in user's company, App.CompanyID.
                branchPermissions =
                    await _permissionsService.GetInterCompanyPermissionsForAction(App.CompanyID, null, aclItemName,
                        aclItemActionName);
                _interCompanyPermissions[key] = branchPermissions;
            }
            else
            {
                branchPermissions = _interCompanyPermissions[key];
            }

            // Contracts marked not allowed for the user's company are removed; the type is
            // permitted if any remaining current contract still links to it.
            var disallowedContracts = branchPermissions
                .Where(branch => !branch.Allowed)
                .ToList()
                .ConvertAll(branch => branch.ContractId);

            // RemoveAll changes the list returned by the repository query.
            contractAssetTypes.RemoveAll(cat => disallowedContracts.Contains(cat.ContractID));

            return contractAssetTypes.ConvertAll(contractAssetType => contractAssetType.AssetTypeID)
                .Contains(assetTypeID);
        }

        /// <summary>
        /// Builds the per-asset action sheet. Permission checks run inside a loading dialog because
        /// each one can query the database.
        /// </summary>
        public async Task ShowAssetMenu(AssetListItemViewModel asset)
        {
            _crashReportingService.RecordAction($"{nameof(AssetViewModel)} - {nameof(ShowAssetMenu)} - {asset?.AssetUniqueId}", nameof(AssetViewModel));

            // Open is always the first option.
            var optionsList = new List<ActionSheetOption>
            {
                new ActionSheetOption(AssetOpen, async () =>
                {
                    await OpenAsset(asset);
                })
            };

            bool canAddJobs;
            bool canViewJobs;
            bool canAddInspections;
            bool canViewInspections;

            using (UserDialogExtensions.LoadingWithCatch(_userDialogService, "Loading..."))
            {
                canAddJobs = await HasPermissionForAssetType("Job", "Device - Create", asset.AssetTypeId, true, null);
                canViewJobs = await HasPermissionForAssetType("Job", "Device - View", asset.AssetTypeId, true, null);
                canAddInspections = await HasPermissionForAssetType("Inspection", "Device - Create", asset.AssetTypeId,
                    null,
                    true);
                canViewInspections = await HasPermissionForAssetType("Inspection", "Device - View", asset.AssetTypeId,
                    null,
                    true);
            }

            // Inspections can be added only when some current inspection type is tied to this
            // asset type, in addition to the permission check.
            var categoryAssetType = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<InspectionType>>().WhereAsync(inspectionType => inspectionType.AssetTypeID != null &&
                                                                  inspectionType.Status == (int) Status.Active);

            // Compared with every active inspection type that has an asset type.
            canAddInspections &= categoryAssetType.Select(inspectionType => inspectionType.AssetTypeID).Contains(asset.AssetTypeId);

            // In multi-select mode the sheet offers Select or Unselect, depending on whether the
            // asset's id is already in the shared set; a missing id counts as 0. The actions run
            // later, when tapped.
            if (MultiSelect)
            {
                if (_selectedAssetIds.Contains(asset.Id.GetValueOrDefault()))
                {
                    optionsList.Add(new ActionSheetOption("Unselect", () =>
                    {
                        asset.SetSelected(false, false);
                        _selectedAssetIds.Remove(asset.Id.GetValueOrDefault());
                        RaisePropertyChanged(()=>ApplyButtonVisible);
                    }));
                }
                else
                {
                    optionsList.Add(new ActionSheetOption("Select", () =>
                    {
                        asset.SetSelected(true, false);
                        _selectedAssetIds.Add(asset.Id.GetValueOrDefault());
                        RaisePropertyChanged(()=>ApplyButtonVisible);
                    }));
                }
            }

            List<int> notContractIds = null;

            // Job and inspection actions are left out in multi-select mode, where the sheet only
            // offers Open and Select or Unselect.
            if (asset.AssetTypeAllowJobs && !MultiSelect)
            {
                if (canAddJobs)
                {
                    // The action calls AddNewJobForAsset with this row's asset, so the job is tied
                    // to it.
                    optionsList.Add(new ActionSheetOption($"Add Job to {asset.AssetTypeName}", async () =>
                    {
                        await AddNewJobForAsset(asset.AssetTypeId, asset.Id, asset.AssetUniqueId, null);
                    }));
                }

                if (canViewJobs)
                {
                    // Read at most once per menu and shared by the job and inspection actions.
                    notContractIds ??= await _dbSettingService.GetIDList("Preferred Contracts", "0");

                    optionsList.Add(new ActionSheetOption($"View Jobs for {asset.AssetTypeName}", async () =>
                    {
                        // Shows every job type, and capital works in any state, for this asset,
                        // without the excluded contracts.
                        var jobFilter = new JobAndCapitalWorkFilter
                        {
                            AssetId = asset.Id,
                            AssetTypeId = asset.AssetTypeId,
                            ShowAllJobTypes = true,
                            ShowCapitalWorksOpen = true,
                            ShowCapitalWorksInProgress = true,
                            ShowCapitalWorksCompleted = true,
                            NotContractIds = notContractIds
                        };
                        // Clears the search flag before leaving; the list itself is not reloaded
                        // here.
                        SearchApplied = false;
                        var arguments = new JobViewModelArguments
                        {
                            Filter = jobFilter,
                            AllowFilter = false,
                            NavigateBackButton = true,
                            AllowAdd = false
                        };
                        await NavigateTo<JobActivityViewModel, JobViewModelArguments, JobViewModelResult>(arguments, true);
                    }));
                }
            }

            if (asset.AssetTypeAllowInspections && !MultiSelect)
            {
                if (canAddInspections)
                {
                    optionsList.Add(new ActionSheetOption($"Add Inspection to {asset.AssetTypeName}", async () =>
                    {
                        // Opens a new asset inspection for this asset, with only its type offered.
                        var arguments = new EditInspectionTabViewModelArguments
                        {
                            AssetUniqueID = asset.AssetUniqueId,
                            AssetTypeIDs = new List<int> {asset.AssetTypeId},
                            AssetID = asset.Id,
                            InspectionTypeCategory = InspectionTypeCategory.Asset
                        };

                        await NavigateTo<EditInspectionTabViewModel, EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>(arguments, true);
                    }));
                }

                if (canViewInspections)
                {
                    notContractIds ??= await _dbSettingService.GetIDList("Preferred Contracts", "0");

                    optionsList.Add(new ActionSheetOption($"View Inspections for {asset.AssetTypeName}", async () =>
                    {
                        // Covers running, paused, scheduled and complete inspections for this
                        // asset and its type.
                        var inspectionFilter = new InspectionFilter
                        {
                            AssetID = asset.Id,
                            AssetTypeFilters = new List<InspectionAssetTypeFilter>
                            {
                                new InspectionAssetTypeFilter
                                {
                                    AssetTypeID = asset.AssetTypeId,
                                    Running = true,
                                    Paused = true,
                                    Scheduled = true,
                                    Complete = true
                                }
                            },
                            NotContractIds = notContractIds
                        };
                        SearchApplied = false;
                        var arguments = new InspectionViewModelArguments
                        {
                            Filter = inspectionFilter,
                            AllowFilter = false,
                            ShowBackButton = true,
                            AllowAdd = false
                        };
                        await NavigateTo<InspectionActivityViewModel, InspectionViewModelArguments, InspectionViewModelResult>(arguments, true);
                    }));
                }
            }

            var alert = new ActionSheetConfig
            {
                Title = "Asset Actions",
                Cancel = new ActionSheetOption(ActionSheetCancel),
                Options = optionsList
            };

            // Not awaited; the method returns once the sheet is shown, and the options run when
            // tapped.
            _userDialogService.ActionSheet(alert);
        }

        #pragma warning disable S3358 // Ternary operators should not be nested
        /// <summary>
        /// Resets the list and paging, then loads the first page; the total count is computed in
        /// the background, so InfoText shows "Loading..." until it arrives.
        /// </summary>
        private async Task LoadAssets(IAssetFilter filter, string loadingMessage = "Loading assets...", bool saveFilter = true)
        {
            InfoText = "Loading...";

            _listAppliedFilter = filter;
            // Searches pass saveFilter false, so _filter keeps the user's normal filter and
            // clearing a search can reload it.
            if (saveFilter)
            {
                _filter = _listAppliedFilter;
            }

            // Clearing AssetsList before LoadMoreAssets makes it start a new list rather than
            // append to the old one.
            AssetsList = null;
            AssetCount = null;
            ListPage = 0;

            // Runs before the first page, so the page query and the count query both use the
            // finished filter.
            await SetAreasOfOperationAndStagesInListAppliedFilter();

            if (IsVisible)
            {
                using (UserDialogExtensions.LoadingWithCatch(_userDialogService, loadingMessage))
                {
                    await LoadMoreAssets(saveFilter);
                }
            }
            else
            {
                await LoadMoreAssets(saveFilter);
            }

            // Runs off the UI thread; the AssetCount setter and SetInfoToAssetCount raise property
            // changes from that thread. A count from an older load can still arrive after a newer
            // one.
            Task.Run(() =>
            {
                // .Result blocks a pool thread, not the UI thread. _listAppliedFilter is read when
                // the task runs, so the count uses whatever filter is current at that moment.
                AssetCount = _assetForListService.GetCount(_listAppliedFilter).Result;
                SetInfoToAssetCount();
            }).DoNotAwait();
        }
        #pragma warning restore S3358 // Ternary operators should not be nested

        /// <summary>
        /// Changes _listAppliedFilter in place; when saveFilter is true this is the same object as
        /// _filter, so the NotAssetIds list grows again with each reload.
        /// </summary>
        private async Task SetAreasOfOperationAndStagesInListAppliedFilter()
        {
            _listAppliedFilter.NotAssetIds ??= new List<int>();
            // Ids from the "Preferred Assets" setting are added as excluded assets.
            _listAppliedFilter.NotAssetIds.AddRange(await _dbSettingService.GetIDList("Preferred Assets", "0"));
            
            if (PersistentFilter != null)
            {
                // From here _listAppliedFilter holds whatever MergeAssetFilters returns, which
                // need not be the same object as _filter.
                _listAppliedFilter = _assetService.MergeAssetFilters(_listAppliedFilter, PersistentFilter, true);
            }
            
            // Rebuilt every time from the four stage flags, so a stage that is switched off
            // becomes an excluded stage.
            _listAppliedFilter.NotStages = new List<int>();
            
            // For example, with only ActiveStage on, NotStages becomes Planned, Disposed and
            // Inactive.
            if (!_listAppliedFilter.PlannedStage) _listAppliedFilter.NotStages.Add((int)AssetStage.Planned);
            if (!_listAppliedFilter.ActiveStage) _listAppliedFilter.NotStages.Add((int)AssetStage.Active);
            if (!_listAppliedFilter.DisposedStage) _listAppliedFilter.NotStages.Add((int)AssetStage.Disposed);
            if (!_listAppliedFilter.InactiveStage) _listAppliedFilter.NotStages.Add((int)AssetStage.Inactive);
        }

        /// <summary>
        /// Appends the next page. The flag held under the lock lets only one load run at a time,
        /// and overlapping calls return at once without queueing.
        /// </summary>
        public async Task LoadMoreAssets(bool saveFilter = true)
        {
            lock (_loadingMoreAssetsLock)
            {
                // A call that finds a load running returns at once, so scrolling can ask for a
                // page again without starting a second load.
                if (_loadingMoreAssets) return;
                _loadingMoreAssets = true;
            }
            
            try
            {
                // Handlers are removed here and added again to every item below, so no item ends
                // up subscribed twice.
                AssetsList?.ForEach(a => a.SelectionChanged -= AssetItem_SelectionChanged);

                // ListPage is not advanced here; the caller has to increase it between pages, or
                // the same page is fetched again.
                var assets = await _assetForListService.GetListData(_listAppliedFilter, _sortOrder, ListPage, _listPageSize);
                AssetsList ??= new List<AssetListItemViewModel>();
                // An empty page leaves AssetsList non-null and empty, so the list can show no
                // results rather than a loading state.
                if (!assets.Any())
                {
                    return;
                }
                
                // Each row gets the shared menu command and takes its Selected state from the
                // shared id set.
                var newList = assets.ConvertAll(asset => new AssetListItemViewModel(asset, AssetMenuByObjectCommand)
                {
                    ShowMarkerOnMap = true,
                    Selected = _selectedAssetIds.Contains(asset.AssetID)
                });
                // A new list is built and assigned because SetProperty only raises a change when
                // the reference changes; adding to the existing list would not update the view.
                var addedList = AssetsList
                    .ConvertAll(a => a);
                addedList.AddRange(newList);
                AssetsList = addedList;
                AssetsList.ForEach(a => a.SelectionChanged += AssetItem_SelectionChanged);
                await RaisePropertyChanged(() => ApplyButtonVisible);
            }
            catch (Exception e)
            {
                // Failures are logged with the sync host and not rethrown, so the list keeps the
                // rows it already had.
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(AssetViewModel), $"Failed in {nameof(LoadAssets)}", e, _fullSyncService.LastUsedHost);
            }
            finally
            {
                // Released in finally, so a failed load does not block later pages.
                lock (_loadingMoreAssetsLock)
                {
                    _loadingMoreAssets = false;
                }
            }
        }

        /// <summary>
        /// Positions of rows whose path is being loaded, guarded by the locker below through the
        /// Locking helpers.
        /// </summary>
        private readonly List<int> _loadingAdditionalDataIndexes = new List<int>();
        private readonly object _loadingAdditionalDataLocker = new object();
        
        /// <summary>
        /// Fills in the hierarchy path for one row on demand. The index set stops a row being
        /// loaded twice at once, and a row that already has a path is skipped.
        /// </summary>
        private async Task LoadAdditionalData(int index)
        {
            AssetListItemViewModel viewModel = null;
            try
            {
                // The stored id wins over the current filter's, so search and map filters do not
                // change which hierarchy the paths use.
                var assetHierarchyId = _assetHierarchyID ?? _filter.AssetHierarchyID;
                // Does nothing when no hierarchy is set.
                if (assetHierarchyId == null || _loadingAdditionalDataIndexes.LockingContains(index, _loadingAdditionalDataLocker))
                    return;

                viewModel = AssetsList[index];

                if (!string.IsNullOrWhiteSpace(viewModel?.AssetHierarchyNamePath)) return;
                // Checked again after the first check because another call could have claimed the
                // index in between; the check and the add below are separate locks, so this is not
                // atomic.
                if (_loadingAdditionalDataIndexes.LockingContains(index, _loadingAdditionalDataLocker)) return;

                _loadingAdditionalDataIndexes.LockingAdd(index, _loadingAdditionalDataLocker);

                var assetHierarchyItemRepository = Mvx.IoCProvider.Resolve<IAssetHierarchyItemService>().Repository;
                // The asset id and the hierarchy id are bound as query parameters; only the status
                // integers are put into the query text.
                var assetHierarchyItems = await assetHierarchyItemRepository
                    .ExecuteQuery($@"select AssetHierarchyItem.*
                            from AssetHierarchyItemAsset
                            inner join AssetHierarchyItem on AssetHierarchyItemAsset.AssetHierarchyItemID = AssetHierarchyItem._id
                            inner join AssetHierarchyLevel on AssetHierarchyItem.AssetHierarchyLevelID = AssetHierarchyLevel._id
                            where AssetHierarchyItemAsset.AssetID = ? and AssetHierarchyLevel.AssetHierarchyID=?
                            and AssetHierarchyItemAsset.Status={(int) Status.Active}
                            and AssetHierarchyItem.Status={(int) Status.Active}
                            and AssetHierarchyLevel.Status={(int) Status.Active}", viewModel.AssetId, assetHierarchyId.Value);

                var hierarchies = new List<AssetHierarchyItem>();
                // Walks from the root item down through children, so the path reads root first,
                // for example "Region > Area > Site". The loop follows the first child at each
                // level and would not end if the parent links form a cycle.
                var itemToAdd = assetHierarchyItems.FirstOrDefault(ahi => !ahi.ParentAssetHierarchyItemID.HasValue);
                while (itemToAdd != null)
                {
                    hierarchies.Add(itemToAdd);

                    itemToAdd = assetHierarchyItems.FirstOrDefault(ahi => ahi.ParentAssetHierarchyItemID == itemToAdd._id);
                }

                // With no root item the path is an empty string, so the whitespace check above
                // lets the row be queried again on a later call.
                viewModel.AssetHierarchyNamePath = string.Join(" > ", hierarchies.ConvertAll(ahi => ahi.Name));
                
                // On an early return above, the index is never added, so nothing has to be removed
                // there.
                _loadingAdditionalDataIndexes.LockingRemove(index, _loadingAdditionalDataLocker);
            }
            catch (Exception e)
            {
                // The index is released here too, so the row can be tried again.
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(JobViewModel), $"Failed to load {viewModel} hierarchy path", e, _fullSyncService.LastUsedHost);
                _loadingAdditionalDataIndexes.LockingRemove(index, _loadingAdditionalDataLocker);
            }
        }

        /// <summary>
        /// Mirrors a row's selection onto the map. The selected state sent comes from the shared id
        /// set, not from the row.
        /// </summary>
        private void AssetItem_SelectionChanged(object sender, EventArgs e)
        {
            if (sender is AssetListItemViewModel model)
            {
                // The layer key joins the map's AssetsKey with the row's asset type id.
                MapViewModel?.SelectAssetItem($"{MapViewModel.AssetsKey}-{model.AssetTypeId}", model,
                    _selectedAssetIds.Contains(model.Id.GetValueOrDefault()));
            }
        }

        /// <summary>
        /// Switches between list and map. It refreshes the info text, makes keep-awake follow the
        /// map, refreshes follow-me once, and runs the camera command only when the map is shown.
        /// </summary>
        private async Task ShowMap(bool showMap)
        {
            _crashReportingService.RecordAction($"{nameof(AssetViewModel)} - {nameof(ShowMap)}", nameof(AssetViewModel));

            ShowingMap = showMap;

            SetInfoToAssetCount();
            MapViewModel.AllowKeepAwake = ShowingMap;

            if (!MapViewModel.FollowMeRefreshed)
            {
                MapViewModel.UpdateFollowMeActive();
                await MapViewModel.RefreshFollowMeAndNearby();
            }

            // The persistent filter is merged in only when the map is shown; the list already has
            // it merged by SetAreasOfOperationAndStagesInListAppliedFilter.
            if (ShowingMap && PersistentFilter != null)
            {
                var newFilter = _assetService.MergeAssetFilters(_filter, PersistentFilter, true);
                await SetMapFilter(newFilter);
            }

            if (ShowingMap)
            {
                MapViewModel.CameraLoadedCommand.Execute(null);
            }
        }

        /// <summary>
        /// A sync started by the user; progress messages then clear SyncStarting.
        /// </summary>
        private void StartSyncCommandAction()
        {
            _crashReportingService.RecordAction($"{nameof(AssetViewModel)} - {nameof(StartSyncCommandAction)}", nameof(AssetViewModel));
            SyncStarting = true;
            _fullSyncService.Sync(true, false);
        }

        /// <summary>
        /// Message types not listed here are ignored.
        /// </summary>
        private void OnSyncMessage(SyncMessage syncMessage)
        {
            switch (syncMessage.SyncMessageType)
            {
                case LocalModels.SyncMessage.MessageType.Progress:
                    SyncMessageProgress(syncMessage.ProgressDetails);
                    break;

                case LocalModels.SyncMessage.MessageType.SubProgress:
                    SyncMessageSubProgress(syncMessage.SubProgressDetails);
                    break;

                case LocalModels.SyncMessage.MessageType.Alert:
                    SyncMessageAlert(syncMessage.AlertDetails);
                    break;

                case LocalModels.SyncMessage.MessageType.RecordDownloaded:
                    SyncMessageRecordDownloaded(syncMessage.RecordDownloadDetails);
                    break;

                case LocalModels.SyncMessage.MessageType.RecordUploaded:
                    SyncMessageRecordUploaded(syncMessage.RecordUploadDetails);
                    break;

                case LocalModels.SyncMessage.MessageType.Finished:
                    SyncMessageFinished();
                    break;
            }
        }

        private void SyncMessageProgress(SyncMessageProgress progress)
        {
            // A total of zero gives null, meaning no progress. For example, step 3 of 12 gives
            // 0.25, shown as 25.
            SyncProgress =
                progress.TotalSteps == 0 ? null : (float?) progress.CurrentStep / progress.TotalSteps;
            // The starting flag stays on only while progress is zero or less; a null progress
            // compares false and clears it.
            SyncStarting &= SyncProgress <= 0;
        }

        /// <summary>
        /// A sub-progress message with no description puts the asset count text back.
        /// </summary>
        private void SyncMessageSubProgress(SyncMessageSubProgress subProgress)
        {
            if (subProgress.Description is null)
            {
                SetInfoToAssetCount();
                return;
            }

            // The step counts are appended only when both are present, for example "Downloading 3
            // of 10".
            InfoText = $"{subProgress.Description}{(subProgress.CurrentStep == null || subProgress.TotalSteps == null ? "" : $" {subProgress.CurrentStep} of {subProgress.TotalSteps}")}";
        }

        private void SyncMessageAlert(SyncAlert e)
        {
            _crashReportingService.RecordAction($"{nameof(AssetViewModel)} - {nameof(SyncMessageAlert)} - {e?.Error}", new List<string> { nameof(AssetViewModel), nameof(OnSyncMessage) });

            // Only an error alert resets the progress state; other alerts leave it unchanged.
            if (e.Error)
            {
                SyncProgress = null;
                SyncStarting = false;
            }
        }

        /// <summary>
        /// Downloads of other record types are ignored.
        /// </summary>
        private void SyncMessageRecordDownloaded(SyncRecordDownload e)
        {
            if (!(e.Item is Asset))
                return;

            _crashReportingService.RecordAction($"{nameof(AssetViewModel)} - {nameof(SyncMessageRecordDownloaded)} - {e?.Item?._id}", new List<string> { nameof(AssetViewModel), nameof(OnSyncMessage) });
            // Reloading is deferred until sync finishes rather than run once per downloaded
            // record.
            _assetsChangedDuringSync = true;
        }

        private void SyncMessageRecordUploaded(SyncRecordUpload e)
        {
            // A record whose id did not change after upload needs no update.
            if (e?.NewId == e?.OriginalId)
            {
                return;
            }
            
            if (e?.Item is Asset asset)
            {
                _crashReportingService.RecordAction(
                    $"{nameof(AssetViewModel)} - {nameof(SyncMessageRecordUploaded)} - {e?.Item?.TableName}, {e?.OriginalId}, {e?.NewId}",
                    new List<string> { nameof(AssetViewModel), nameof(OnSyncMessage) });

                // Rows still holding the local id get the server id and code, so later lookups by
                // id find them. AsParallel changes the row objects from worker threads.
                _assetsList
                    ?.Where(i => i.Id == e.OriginalId)
                    ?.AsParallel()
                    ?.ForAll(
                        i =>
                        {
                            i.Id = e.NewId;
                            i.AssetCode = asset.Code;
                        });
            }
        }

        private void SyncMessageFinished()
        {
            if (_assetsChangedDuringSync && _filter != null)
            {
                // The list is reloaded only when assets were downloaded, and not at all if nothing
                // has loaded yet.
                LoadAssets(_filter, "Refreshing list after sync...").DoNotAwait();
            }
            // Cleared even when no reload ran, so the next sync starts from false.
            _assetsChangedDuringSync = false;

            SetInfoToAssetCount();
        }

        /// <summary>
        /// Builds the info line from the list count and, while the map is showing, the map count.
        /// </summary>
        private void SetInfoToAssetCount()
        {
            // Until the background count arrives the text stays "Loading...", whether or not the
            // map is showing.
            if (!AssetCount.HasValue)
            {
                InfoText = "Loading...";
                return;
            }
            var words = StringUtility.WordsForNumber(AssetCount.Value, "asset", "s");
            var infoText = $"{AssetCount} {words.Noun} in the list";
            if (ShowingMap)
            {
                if (MapViewModel.AssetCount != null)
                {
                    // When the map holds at least as many assets as the list, the text says both
                    // are showing. For example, 120 in the list and 40 on the map gives "120
                    // assets in the list, 40 on the map".
                    if (MapViewModel.AssetCount >= AssetCount)
                    {
                        infoText += " and map";
                    }
                    else
                    {
                        infoText += $", {MapViewModel.AssetCount} on the map";
                    }
                }
                else if (MapViewModel.AssetBoundsCantBeCreated)
                {
                    // Used when the map has no count and reports that it cannot create asset
                    // bounds.
                    infoText += ", please zoom the map to load";
                }
            }

            InfoText = infoText;
        }

        private void MapViewModel_MapViewModelOpenItemCommandHandler(object sender, MapViewModelOpenItemCommandEventArgs e)
        {
        }

        private void MapViewModel_AssetFilterUpdated(object sender, AssetFilterUpdatedEventArgs e)
        {
        }

        /// <summary>
        /// Toggles selection from a map tap; the id is added or removed even when the asset is not
        /// on a loaded list page.
        /// </summary>
        private async void MapViewModel_MapItemSelected(object sender, MultiSelectionEventArgs e)
        {
            var assetId = e.SelectedMapItem.MapId.GetValueOrDefault();
            var asset = AssetsList.Find(a => a.MapId == e.SelectedMapItem.MapId);
            if (_selectedAssetIds.Contains(assetId))
            {
                asset?.SetSelected(false, false);
                _selectedAssetIds.Remove(assetId);
            }
            else
            {
                asset?.SetSelected(true, false);
                _selectedAssetIds.Add(assetId);
            }
            // Raised after each toggle, so the apply button appears with the first selection and
            // hides after the last one is removed.
            await RaisePropertyChanged(() => ApplyButtonVisible);
        }

        /// <summary>
        /// The result tells the caller that no assets were changed.
        /// </summary>
        public async Task CloseCommandAction()
        {
            _crashReportingService.RecordAction($"{nameof(AssetViewModel)} - {nameof(CloseCommandAction)}", nameof(AssetViewModel));

            await _navigationService.Close(this, new AssetViewModelResult { AssetsChanged = false });
        }

        /// <summary>
        /// Opens the settings menu without clearing the map.
        /// </summary>
        private async Task ShowSettings()
        {
            _crashReportingService.RecordAction($"{nameof(AssetViewModel)} - {nameof(ShowSettings)}", nameof(AssetViewModel));

            await NavigateTo<MenuViewModel, MenuViewModelArguments>(new MenuViewModelArguments{ HomeViewModel = HomeViewModel }, false);
        }

        private async Task ShowFilterCommandAction()
        {
            _crashReportingService.RecordAction($"{nameof(AssetViewModel)} - {nameof(ShowFilterCommandAction)}", nameof(AssetViewModel));

            // While a search is active the filter button clears the search instead of opening the
            // filter.
            if (SearchApplied)
            {
                ClearSearchCommandAction();
            }
            else
            {
                // The rebuild replaces _filter with the saved settings each time the screen opens.
                // The list is not reloaded here, only later if the filter screen reports a change.
                if (_saveFilterChangesToSettings)
                {
                    // reset from settings
                    await LoadFilteringFromSettingsAndPermissions(_assetTypesToView);
                }

                // The screen is given the persistent limits merged in, so the user sees the filter
                // the list really uses.
                var filterToUse = PersistentFilter == null
                    ? _filter
                    : _assetService.MergeAssetFilters(_filter, PersistentFilter, true);

                // LoadFilterFromSettings is false because the filter was already loaded above.
                var arguments = new AssetFilterViewModelArguments
                {
                    Filter = filterToUse,
                    AssetTypeIDsToView = _assetTypeIDsToView,
                    LoadFilterFromSettings = false,
                    SaveChangesToSettings = _saveFilterChangesToSettings
                };

                var result = await NavigateTo<AssetFilterViewModel, AssetFilterViewModelArguments, AssetFilterViewModelResult>(arguments, false);
                // A navigation that returns null (the screen left without a result) leaves the
                // filter as it was.
                if (result?.Changed == true)
                {
                    // Also updates the hierarchy id used for row paths.
                    _filter = result.Filter;
                    _assetHierarchyID = _filter.AssetHierarchyID;

                    if (PersistentFilter != null)
                    {
                        // The persistent filter takes the user's hierarchy, mode and stage choices
                        // so that later merges do not undo them; contract and type limits stay as
                        // they were.
                        PersistentFilter.AssetTypeNodes = _filter.AssetTypeNodes;
                        PersistentFilter.AssetHierarchyID = _filter.AssetHierarchyID;
                        PersistentFilter.AssetHierarchyItemIDs = _filter.AssetHierarchyItemIDs;
                        PersistentFilter.AssetFilterMode = _filter.AssetFilterMode;
                        
                        PersistentFilter.PlannedStage = _filter.PlannedStage;
                        PersistentFilter.ActiveStage = _filter.ActiveStage;
                        PersistentFilter.InactiveStage = _filter.InactiveStage;
                        PersistentFilter.DisposedStage = _filter.DisposedStage;
                    }

                    // The list is reloaded first, then the map gets the same filter.
                    await LoadAssets(_filter);
                    await SetMapFilter(_filter);
                }
            }
        }

        public async Task ScanAssetBarcode()
        {
            var barcode = await _barcodeScannerService.ScanBarcode();

            // An empty or cancelled scan leaves the list as it is.
            if (!string.IsNullOrWhiteSpace(barcode))
            {
                // All stages are included so a barcode finds an asset in any stage. Unlike the
                // manual search, the persistent filter is not merged here, and it is merged later
                // in SetAreasOfOperationAndStagesInListAppliedFilter.
                var searchFilter = new AssetFilter
                {
                    AssetTypeIds = _assetTypeIDsToView,
                    Barcode = barcode,
                    PlannedStage = true,
                    ActiveStage = true,
                    DisposedStage = true,
                    InactiveStage = true
                };
                // saveFilter false keeps _filter. SearchApplied, set after loading, turns the
                // filter button into a clear-search button.
                await LoadAssets(searchFilter, saveFilter:false);
                SearchApplied = true;
                    
                //update the map if it already has assets
                if (MapViewModel.AssetCount != null || MapViewModel.LoadingAssets)
                {
                    await MapViewModel.SetAssetFilterAndShow(searchFilter, new AssetTypeService.AssetTypePermissions
                    {
                        AllowedViewAssetTypeIds = _assetTypeIDsToView,
                        AllowedCreateAssetTypeIds = _assetTypeIDsToCreate,
                        AllowedDeleteAssetTypeIds = _assetTypeIDsToDelete,
                        AllowedEditAssetTypeIds = _assetTypeIDsToEdit,
                        AllowedEditLocationAssetTypeIds = _assetTypeIDsToEditLocation
                    });
                }
            }
        }

        /// <summary>
        /// Prompts for text and lists assets whose code or name matches, within the viewable types
        /// and in any stage.
        /// </summary>
        private async Task SearchByCodeOrName()
        {
            var prompt = await _userDialogService.PromptAsync("Search for an Asset by Code or Name", null, null, null, "");

            // Ok is false when the user cancels the prompt.
            if (prompt != null && prompt.Ok)
            {
                var searchFilter = new AssetFilter
                {
                    AssetTypeIds = _assetTypeIDsToView,
                    AssetCodeOrName = prompt.Text,
                    PlannedStage = true,
                    ActiveStage = true,
                    DisposedStage = true,
                    InactiveStage = true
                };

                if (PersistentFilter != null)
                {
                    searchFilter = (AssetFilter)_assetService.MergeAssetFilters(searchFilter, PersistentFilter, true);
                }

                await LoadAssets(searchFilter, saveFilter:false);

                SearchApplied = true;

                // The map gets the same search filter, or only stores it if it has not loaded
                // assets yet.
                await SetMapFilter(searchFilter);
            }
        }
        
        /// <summary>
        /// Hands the filter and the user's type rights to the map.
        /// </summary>
        private async Task SetMapFilter(IAssetFilter filter)
        {
            var permissions = new AssetTypeService.AssetTypePermissions
            {
                AllowedViewAssetTypeIds = _assetTypeIDsToView,
                AllowedCreateAssetTypeIds = _assetTypeIDsToCreate,
                AllowedDeleteAssetTypeIds = _assetTypeIDsToDelete,
                AllowedEditAssetTypeIds = _assetTypeIDsToEdit,
                AllowedEditLocationAssetTypeIds = _assetTypeIDsToEditLocation
            };

            // If the map has never loaded assets, only the filter is stored, so assets are not
            // loaded for a map that is not showing.
            if (MapViewModel.AssetCount != null || MapViewModel.LoadingAssets)
                await MapViewModel.SetAssetFilterAndShow(filter, permissions);
            else
                MapViewModel.SetAssetFilterAndAssetTypePermission(filter, permissions);
        }

        /// <summary>
        /// Offers barcode or manual search when barcode scanning is enabled; otherwise it goes
        /// straight to the manual prompt.
        /// </summary>
        private async Task ShowSearchCommandAction()
        {
            _crashReportingService.RecordAction($"{nameof(AssetViewModel)} - {nameof(ShowSearchCommandAction)}", nameof(AssetViewModel));

            if (_scanAssetEnabled)
            {
                // Not awaited; the chosen search runs from the option's action.
                _userDialogService.ActionSheet(new ActionSheetConfig
                {
                    Title = "Search by Barcode or Manually search by Name or Code",
                    Options = new List<ActionSheetOption>
                    {
                        new ActionSheetOption("Barcode Search", async () =>
                        {
                            await ScanAssetBarcode();
                        }),

                        new ActionSheetOption("Manual Search", async () =>
                        {
                            await SearchByCodeOrName();
                        })
                    },
                    Cancel = new ActionSheetOption(ActionSheetCancel)
                });
            }
            else
            {
                await SearchByCodeOrName();
            }
        }
        
        /// <summary>
        /// Reloads the list with _filter; saveFilter is false because _filter already holds it.
        /// </summary>
        private async Task ReloadAssets()
        {
            await LoadAssets(_filter, saveFilter:false);
            if (MapViewModel.AssetCount != null || MapViewModel.LoadingAssets)
            {
                await MapViewModel.SetAssetFilterAndShow(_filter, new AssetTypeService.AssetTypePermissions
                {
                    AllowedViewAssetTypeIds = _assetTypeIDsToView,
                    AllowedCreateAssetTypeIds = _assetTypeIDsToCreate,
                    AllowedDeleteAssetTypeIds = _assetTypeIDsToDelete,
                    AllowedEditAssetTypeIds = _assetTypeIDsToEdit,
                    AllowedEditLocationAssetTypeIds = _assetTypeIDsToEditLocation
                });
            }

            // Shown after the list and the map have been reloaded.
            _userDialogService.StandardToast("Cleared Asset Search Criteria");
        }

        private void ClearSearchCommandAction()
        {
            _crashReportingService.RecordAction($"{nameof(AssetViewModel)} - {nameof(ClearSearchCommandAction)}", nameof(AssetViewModel));
            SearchApplied = false;
            // Not awaited, so the command returns before the reload finishes.
            ReloadAssets().DoNotAwait();
        }

        /// <summary>
        /// Reads the stored sort order and marks the matching option as selected.
        /// </summary>
        private async Task LoadSortOrder()
        {
            await Task.Run(() =>
            {
                var sortOrder = _settingsService.AssetOrderBy;
                // The stored integer is cast as it is, even if no option matches it.
                _sortOrder = (AssetForListSortOrder) sortOrder;
                // An unknown stored value falls back to Asset Code; it is marked as selected, but
                // _sortOrder keeps the unknown value. Run with Task.Run, so the Selected changes
                // are raised off the UI thread.
                var selectedItem = SortOptionsViewModel?.OptionsList?.FirstOrDefault(option => (int)option.Tag == sortOrder);
                if (selectedItem is not null)
                {
                    selectedItem.Selected = true;
                }
                else
                {
                    var assetItem = SortOptionsViewModel?.OptionsList?.FirstOrDefault(option => (int)option.Tag == (int)AssetForListSortOrder.AssetCode);
                    assetItem.Selected = true;
                }
            });
        }

        private void SortOptionsViewModel_OptionSelected(object sender, OptionViewModelOptionSelectedEventArgs e)
        {
            _crashReportingService.RecordAction($"{nameof(AssetViewModel)} - {nameof(SortOptionsViewModel_OptionSelected)}", nameof(AssetViewModel));

            // Ignored when no option is selected or its tag is not a sort order.
            if (e.SelectedOption?.Tag is AssetForListSortOrder sortOrder)
            {
                _sortOrder = sortOrder;
                _settingsService.AssetOrderBy = (int)_sortOrder;

                // Not awaited; LoadAssets starts again from the first page with the new order.
                LoadAssets(_filter).DoNotAwait();
            }
        }

        /// <summary>
        /// Out-of-range positions and a null list do nothing.
        /// </summary>
        private async Task OpenAssetByIndex(int index)
        {
            if (index >= 0 && AssetsList?.Count > index)
            {
                await OpenAsset(AssetsList[index]);
            }
        }

        /// <summary>
        /// Opens the asset's edit screen with the user's rights. On a change, the list reloads with
        /// the current filter and, when the setting is on, a sync starts.
        /// </summary>
        private async Task OpenAsset(AssetListItemViewModel listItem)
        {
            _crashReportingService.RecordAction($"{nameof(AssetViewModel)} - {nameof(OpenAsset)} - {listItem?.AssetUniqueId}", nameof(AssetViewModel));

            // Read again here rather than using the value from Prepare.
            var scanAssetEnabled = await _dbSettingService.GetBooleanValue("Asset Barcode Enabled", false);
            // The current filter's excluded asset ids are passed on to the edit screen.
            var arguments = new EditAssetViewArguments
            {
                AssetID = listItem.Id,
                AssetUniqueID = listItem.AssetUniqueId,
                AssetTypeID = listItem.AssetTypeId,
                CompanyID = listItem.AssetTypeCompanyID,
                NotAssetIDs = _filter.NotAssetIds,
                ParentAssetTypeID = listItem.ParentAssetTypeID,
                AssetTypeIDsToView = _assetTypeIDsToView,
                AssetTypeIDsToCreate = _assetTypeIDsToCreate,
                AssetTypeIDsToEdit = _assetTypeIDsToEdit,
                AssetTypeIDsToDelete = _assetTypeIDsToDelete,
                AssetTypeIDsToEditStage = _assetTypeIDsToEditStage,
                AssetTypeIDsToEditLocation = _assetTypeIDsToEditLocation,
                EnableScanBarcode = scanAssetEnabled
            };
            var result = await NavigateTo<EditAssetTabViewModel, EditAssetViewArguments, EditAssetViewResult>(arguments, true);

            if (result?.Changed == true)
            {
                await LoadAssets(_filter);

                if (SyncWhenDataUpdated)
                {
                    SyncStarting = true;
                    _fullSyncService.Sync(true, true);
                }
            }
        }

        /// <summary>
        /// Adds an asset. With exactly one group its types are used directly; otherwise the picker
        /// overlay opens and the chosen group comes back through AddNewAssetForAssetTypeCommand.
        /// </summary>
        private async Task AddNewAsset()
        {
            _crashReportingService.RecordAction($"{nameof(AssetViewModel)} - {nameof(AddNewAsset)}", nameof(AssetViewModel));
            
            // With a single group the picker overlay is skipped.
            if (AssetTypes.Count == 1)
            {
                await AddNewAssetForAssetType(AssetTypes[0]);
            }
            else
            {
                ShowingAssetTypeList = true;
            }
            
        }

        private async Task AddNewAssetForAssetType(AssetTypeGroupedByName assetTypes)
        {
            _crashReportingService.RecordAction($"{nameof(AssetViewModel)} - {nameof(AddNewAssetForAssetType)} - {assetTypes?.AssetTypeName}", nameof(AssetViewModel));
            
            // Every type in the group, all sharing one name, is passed to the overload below.
            var result = await AddNewAssetForAssetType(assetTypes.AssetTypes.Select(assetType => assetType._id).ToList());
            if (result?.Changed == true)
            {
                await LoadAssets(_filter);

                if (SyncWhenDataUpdated)
                {
                    SyncStarting = true;
                    _fullSyncService.Sync(true, true);
                }
            }
        }

        /// <summary>
        /// Works out the company, the contract owner check and the parent type before opening the
        /// new asset screen. Returns null when the user cancels a choice, and a result with Changed
        /// false when the owner check fails.
        /// </summary>
        private async Task<EditAssetViewResult> AddNewAssetForAssetType(List<int> assetTypeIds)
        {
            var arguments = new EditAssetViewArguments();

            var allAssetTypes = new List<AssetType>();
            // Only types shown in the create list are used, so ids that are not in AssetTypes are
            // ignored.
            AssetTypes.ToList().ForEach(at => allAssetTypes.AddRange(at.AssetTypes));
            var assetTypes = allAssetTypes.Where(at => assetTypeIds.Contains(at._id)).ToList();

            // Types without a company are left out of the company choice.
            var companyIDs = assetTypes.Where(at => at.CompanyID != null)
                .Select(at => at.CompanyID)
                .ToList();
            var companies = Companies.Where(c => companyIDs.Contains(c._id))
                .ToList();
            // The organisation is asked for only when the types span more than one company;
            // cancelling returns null. With no company match, CompanyID stays null, and the parent
            // filter below then matches only rows with a null child company.
            if (companies.Count > 1)
            {
                var companyNames = companies.ConvertAll(c => c.Name);
                var companyResult = await _userDialogService.ActionSheetAsync(
                    "Choose an Organisation",
                    ActionSheetCancel,
                    null,
                    null,
                    companyNames.ToArray());
                // A choice not found among the names leaves CompanyID unset, and the flow carries
                // on.
                if (companyResult != ActionSheetCancel)
                {
                    int foundIndex = companyNames.IndexOf(companyResult);
                    if (foundIndex >= 0)
                    {
                        arguments.CompanyID = companies[foundIndex]._id;
                        arguments.AssetTypeName = assetTypes[0].Name;
                    }
                }
                else
                {
                    return null;
                }
            }
            else if (companies.Count > 0)
            {
                arguments.CompanyID = companies[0]._id;
                arguments.AssetTypeName = assetTypes[0].Name;
            }

            var contractOwnerSettings = await _contractSettingRepository.WhereAsync(cs => cs.Status == (int) Status.Active && cs.Name == "ContractOwner");
            var contractAssetTypes = await _contractAssetTypeRepository.WhereAsync(
                    cat => assetTypeIds.Contains(cat.AssetTypeID) && cat.Status == (int) Status.Active);
            // Adding is allowed when any current contract for the types has no ContractOwner
            // setting or one equal to this company.
            var allowedToAdd = contractAssetTypes.Any(cat =>
            {
                // For example, with two contracts for the type, one owned by another company and
                // one with no ContractOwner setting, adding is allowed.
                var setting = contractOwnerSettings.FirstOrDefault(cs => cs.ContractID == cat.ContractID);
                return setting == null || setting.Value == App.CompanyID.ToString();
            });

            // When no types matched, the check is skipped and the flow carries on.
            if (!allowedToAdd && assetTypes.Any())
            {
                await _userDialogService.AlertAsync($"You can not add a new {assetTypes[0].Name} as your organisation is not the contract owner");
                return new EditAssetViewResult {Changed = false};
            }

            var notShown = new List<ChildAndParentAssetType>();
            var assetTypesShown = new List<int>();
            // Only pairs whose child company equals the chosen company are considered.
            var parentAssetTypes = ParentAssetTypes
                .Where(at => assetTypeIds.Contains(at.ChildAssetTypeID) && at.ChildCompanyID == arguments.CompanyID)
                .ToList();
            // Types that may be root get one root option, and any parent link to a
            // contract-disallowed parent is dropped. Types that must have a parent drop only their
            // disallowed parent links.
            foreach (var parentAssetType in parentAssetTypes)
            {
                if (!parentAssetType.MustHaveParent && !assetTypesShown.Contains(parentAssetType.ChildAssetTypeID))
                {
                    //add asset in as an option of being root asset
                    assetTypesShown.Add(parentAssetType.ChildAssetTypeID);
                    if (parentAssetType.ParentAssetTypeID != null &&
                        !_allowedContractAssetTypes.Contains(parentAssetType.ParentAssetTypeID.GetValueOrDefault()))
                    {
                        notShown.Add(parentAssetType);
                    }
                }
                else if (parentAssetType.ParentAssetTypeID != null
                    && (!_allowedContractAssetTypes.Contains(parentAssetType.ParentAssetTypeID.GetValueOrDefault()) &&
                        (parentAssetType.MustHaveParent)))
                {
                    notShown.Add(parentAssetType);
                }
            }

            // Removed after the loop, because the list is being enumerated inside it.
            foreach (var parentAssetTypeToNotShow in notShown)
            {
                parentAssetTypes.Remove(parentAssetTypeToNotShow);
            }

            // When no parentless option is left and no type is a Line type, a parentless option is
            // put at the front for each root-capable type.
            var hasRootAsset = parentAssetTypes.Any(pat => !pat.ParentAssetTypeID.HasValue);
            var validAssetTypes = assetTypes.Any(at => at.SpatialType == (int) AssetTypeSpatialType.Linear);
            if (!hasRootAsset && !validAssetTypes)
            {
                foreach (var assetTypeId in assetTypesShown)
                {
                    // Insert at 0 reverses the order: with types A then B in the shown list, the
                    // options start B, A.
                    parentAssetTypes.Insert(0, new ChildAndParentAssetType {ChildAssetTypeID = assetTypeId});
                }
            }

            if (parentAssetTypes.Count > 1)
            {
                // A null parent is shown as "No Parent Asset". Names are matched by text, so two
                // options with the same name always resolve to the first one.
                var names = parentAssetTypes.ConvertAll(at => at.ParentAssetTypeID == null ? "No Parent Asset" : at.ParentAssetTypeName);
                var assetTypeResult = await _userDialogService.ActionSheetAsync(
                    "Choose a Parent Asset Type", 
                    ActionSheetCancel,
                    null,
                    null,
                    names.ToArray());

                if (assetTypeResult != ActionSheetCancel)
                {
                    var foundIndex = names.IndexOf(assetTypeResult);
                    if (foundIndex >= 0)
                    {
                        arguments.AssetTypeID = parentAssetTypes[foundIndex].ChildAssetTypeID;
                        arguments.ParentAssetTypeID = parentAssetTypes[foundIndex].ParentAssetTypeID;
                    }
                }
                else
                {
                    return null;
                }
            }
            else if (parentAssetTypes.Count > 0)
            {
                // With exactly one option it is used without asking.
                arguments.AssetTypeID = parentAssetTypes[0].ChildAssetTypeID;
                arguments.ParentAssetTypeID = parentAssetTypes[0].ParentAssetTypeID;
            }

            // The overlay is hidden just before the new asset screen opens.
            ShowingAssetTypeList = false;
            arguments.AssetTypeIDsToEditStage = _assetTypeIDsToEditStage;
            arguments.AssetTypeIDsToEditLocation = _assetTypeIDsToEditLocation;
            arguments.EnableScanBarcode = _scanAssetEnabled;
            return await NavigateTo<EditAssetTabViewModel, EditAssetViewArguments, EditAssetViewResult>(arguments, true);
        }

        private async Task ApplySelectionsCommandAction()
        {
            // The list of selected ids is returned as is, not as a copy.
            await _navigationService.Close(this, new AssetViewModelResult
            {
                SelectedAssetIDs = _selectedAssetIds
            });
        }

        private void AssetSelectedCommandAction(int index)
        {
            _crashReportingService.RecordAction($"{nameof(JobViewModel)} - {nameof(AssetSelectedCommandAction)} - {index}", nameof(JobViewModel));

            // Index changes only affect selection in multi-select mode; an index out of range,
            // including -1 from IndexOf, is ignored.
            if (index >= 0 && AssetsList?.Count > index && MultiSelect)
            {
                // A toggle updates both the shared id set and the row's Selected flag.
                var asset = AssetsList[index];
                if (_selectedAssetIds.Contains(asset.Id.GetValueOrDefault()))
                {
                    _selectedAssetIds.Remove(asset.Id.GetValueOrDefault());
                    asset.Selected = false;
                }
                else
                {
                    _selectedAssetIds.Add(asset.Id.GetValueOrDefault());
                    asset.Selected = true;
                }
                RaisePropertyChanged(()=>ApplyButtonVisible);
            }
        }

        /// <summary>
        /// Outside multi-select mode, a tap opens the asset.
        /// </summary>
        private async Task AssetSelectedObjectCommandAction(AssetListItemViewModel asset)
        {
            _crashReportingService.RecordAction($"{nameof(JobViewModel)} - {nameof(AssetSelectedObjectCommandAction)} - {asset?.Id}, {asset?.AssetUniqueId}", nameof(JobViewModel));

            if (MultiSelect)
            {
                AssetSelectedCommandAction(AssetsList.IndexOf(asset));
            }
            else
            {
                await OpenAsset(asset);
            }
        }

        /// <summary>
        /// Both settings default to true when missing. It has to run before Prepare reads
        /// SyncWhenBrowsingLists for that flag to affect the first load.
        /// </summary>
        public async Task UpdateSyncSettings()
        {
            SyncWhenBrowsingLists = await _dbSettingService.GetBooleanValue("Sync When Browsing Lists", true);
            SyncWhenDataUpdated = await _dbSettingService.GetBooleanValue("Sync When Data Updated", true);
        }

        /// <summary>
        /// Saves under the same "Asset" key that PrepareMap reads.
        /// </summary>
        public async Task SaveMapCamera()
        {
            await MapViewModel.SaveCameraSetting("Asset");
        }

        public void ClearMap()
        {
            MapViewModel.ClearMap(true);
        }

        private void MapViewModel_LoadingAssetsChanged(object sender, EventArgs e)
        {
            MapLoadingAssets = MapViewModel.LoadingAssets;
        }

        private void MapViewModel_TooManyAssetsChanged(object sender, EventArgs e)
        {
            MapTooManyAssets = MapViewModel.TooManyAssets;
        }

        /// <summary>
        /// The map count is part of the info text while the map is showing, so the text is rebuilt
        /// whenever it changes.
        /// </summary>
        private void MapViewModel_AssetCountChanged(object sender, EventArgs e)
        {
            SetInfoToAssetCount();
        }

        private Task ShowTooManyAssetsAlert()
        {
            return _userDialogService.AlertAsync(
                $"There are too many assets to show them all on the map in this location. \u00A0Please pan or zoom on the map to reduce the number of assets that would be shown.");
        }
    }
}
