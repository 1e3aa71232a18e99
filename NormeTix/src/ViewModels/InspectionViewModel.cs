/*
 * Drives a list screen of inspections, forms, containers and parented modules, with an optional
 * map tab, search, filter, sort, multi-select and sync status. Prepare reads the navigation
 * arguments and cancels any earlier Prepare still running. It builds the map once, works out the
 * inspection type and category, checks create permission, loads asset types and the sort order,
 * then either loads rows through LoadInspections or, for a parent not yet saved, keeps them in
 * memory. LoadInspections replaces InspectionsList first and then fills row locations and map
 * markers on a background task. Add, edit and context-menu actions navigate to the edit page and,
 * on a change, reload or patch rows and may start a sync, while messenger sync messages update
 * progress, remap uploaded IDs and trigger one reload when a sync ends.
 */
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.AssetLocationAssets;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.CompaniesAndUsers;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.InspectionList;
using NormeTix.Data.DataServices.InspectionRoutes;
using NormeTix.Data.DataServices.InspectionTypes;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.DataServices.TimesheetTypesWithCompany;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.Settings;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Navigated to with InspectionViewModelArguments and closed with an InspectionViewModelResult,
    /// which carries the selected rows when the list runs in multi-select mode. The close action
    /// for IClosableViewModel is implemented explicitly further down and forwards to the private
    /// CloseCommandAction.
    /// </summary>
    public class InspectionViewModel : MvxViewModel<InspectionViewModelArguments, InspectionViewModelResult>, IClosableViewModel, IViewModelWithMap
    {
        #region Fields

        /// <summary>
        /// Handed to the MapViewModel built in Prepare; nothing else in this class reads it.
        /// </summary>
        private IReadableRepositoryAsync<AssetConditionalStyling> _assetConditionalStylingRepository;
        private readonly IAssetLocationAssetService _assetLocationAssetService;
        private readonly IAssetLocationService _assetLocationService;
        private readonly IAssetTypeService _assetTypeService;
        private readonly ICompanyContractService _companyContractService;
        private readonly IContractService _contractService;
        private readonly IReadableRepositoryAsync<ContractAssetType> _contractAssetTypeRepository;
        private readonly ICrashReportingService _crashReportingService;
        private readonly IDbSettingService _dbSettingsService;
        private readonly IFullSyncService _fullSyncService;
        private readonly IInspectionForListService _inspectionForListService;
        private readonly IInspectionLocationService _inspectionLocationService;
        private readonly IInspectionRouteService _inspectionRouteService;
        private readonly IInspectionTypeService _inspectionTypeService;
        private readonly ILocationTrackingService _locationService;
        private readonly ILogService _logService;
        private readonly IMapService _mapService;
        private readonly IMvxMessenger _messenger;
        /// <summary>
        /// Protected rather than private, so a derived view model can navigate with the same
        /// service; every close and navigate in this class goes through it.
        /// </summary>
        protected readonly IMvxNavigationService _navigationService;
        private readonly IPermissionsService _permissionsService;
        private readonly IPointService _pointService;
        private readonly ISettingsService _settingsService;
        private readonly ISurveillanceInspectionService _surveillanceInspectionService;
        private readonly IUserDialogs _userDialogService;
        private readonly IUploadSyncService _uploadSyncService;
        private readonly IPhotoService _photoService;
        private readonly IFileSystem _fileSystem;
        private readonly IFileService _fileService;
        private readonly IWritableRepositoryAsync<Inspection> _inspectionRepository;
        private readonly IWritableRepositoryAsync<InspectionGroup> _inspectionGroupRepository;
        private readonly IReadableRepositoryAsync<SystemUser> _systemUserRepository;
        private readonly IWritableRepositoryAsync<CustomModuleParent> _customModuleParentRepository;

        /// <summary>
        /// Used as the key when the map camera is loaded in Prepare and saved in SaveMapCamera, so
        /// both calls read and write the same stored camera.
        /// </summary>
        private const string LogKey = "Inspection";
        /// <summary>
        /// Only assignments with saveFilter left true replace this, so it keeps the user's filter
        /// while a search is shown and is what ClearSearchCommandAction goes back to.
        /// </summary>
        private InspectionFilter _filter;  //The current filter
        private InspectionFilter _searchFilter; //The current filter with a manual search value
        /// <summary>
        /// Token of the most recent Prepare call, swapped only under _cancelPrepareLocker. It is
        /// also handed to MapViewModel.SetItemsForKey when markers are sent after a load.
        /// </summary>
        private TaskCancel _cancelPrepare;
        /// <summary>
        /// Raised by SyncMessageRecordDownloaded for each downloaded Inspection and cleared in
        /// SyncMessageFinished, so the list reloads at most once per sync.
        /// </summary>
        private bool _inspectionsChangedDuringSync;
        /// <summary>
        /// Tag list passed with the info log written in HandleAddEditInspectionResult when an
        /// edited row is refreshed in place.
        /// </summary>
        private readonly List<string> LogKeyList = new List<string> { LogKey };
        private delegate Task LoadInspectionsDelegate();
        private readonly object _cancelPrepareLocker = new object();
        /// <summary>
        /// Map event hookups held as objects that can attach and detach themselves. ViewCreated,
        /// ViewDestroy and Prepare all detach before they attach, so one handler is never
        /// subscribed twice.
        /// </summary>
        private readonly List<IHandler> _handlers = new List<IHandler>();
        /// <summary>
        /// Starting sort order before LoadSortOrder or an InitialSort argument changes it, and the
        /// option SetSortOrder ticks when no option matches.
        /// </summary>
        private const InspectionForListSortOrder _defaultSortOrder = InspectionForListSortOrder.ModifiedDate;
        /// <summary>
        /// Result of the create-permission check in Prepare; the add buttons need it together with
        /// the AllowAdd argument and the kind of view.
        /// </summary>
        private bool _allowAddNewInspection;
        /// <summary>
        /// MvvmCross messenger subscriptions are weak by default, so this token has to be kept for
        /// OnSyncMessage to go on receiving sync messages.
        /// </summary>
        private readonly MvxSubscriptionToken _syncMessage;
        /// <summary>
        /// Filled once in Prepare from the "Preferred Contracts" setting and copied into every
        /// search filter built in OpenInspectionSearchCommandAction.
        /// </summary>
        private List<int> _notContractIds;
        /// <summary>
        /// These four flags are set together in Prepare from the resolved category, so at most one
        /// of them is true at a time.
        /// </summary>
        private bool _isSurveillanceView;
        private bool _isContainerView;
        private bool _isParentedModules;
        private bool _isForms;
        /// <summary>
        /// Row indexes whose thumbnail download has started and not yet called back, guarded by
        /// _downloadThumbnailIndexLocker since the callbacks run off the UI thread.
        /// </summary>
        private readonly List<int> _downloadingThumbnailIndexes = new List<int>();
        private readonly object _downloadThumbnailIndexLocker = new object();
        /// <summary>
        /// Every asset type from LoadAssetTypes, not just the ones grouped for the add picker. It
        /// stays the empty list from this initializer when Prepare skips LoadAssetTypes, and then
        /// feeds that empty list to the filter loaders.
        /// </summary>
        private List<AssetType> _allAssetTypes = new List<AssetType>();
        /// <summary>
        /// True while the background location load of the latest LoadInspections runs;
        /// SetInfoToInspectionCount reads it to choose between "Loading locations for" and "in the
        /// list".
        /// </summary>
        private bool _loadingLocations;
        /// <summary>
        /// Key under which this list's rows are handed to the map, so later SetItemsForKey calls
        /// with the same key refer to the same marker set.
        /// </summary>
        private const string MapInspectionMarkersKey = "Inspection";
        /// <summary>
        /// Token of the load currently running; a new LoadInspections call marks it cancelled so
        /// the older load stops at its next check.
        /// </summary>
        private TaskCancel _currentLoadInspections;
        /// <summary>
        /// Set only in LoadFilteringFromSettings. While it is null, the ?. calls in search and
        /// filter leave CompanyIdContractIds null.
        /// </summary>
        private List<IInterCompanyPermission> _allowedToViewOtherCompaniesInterCompany;
        /// <summary>
        /// These three come from the arguments (default true) and are passed into each row view
        /// model built in LoadInspections; _allowAddToContainer is also passed when a row is
        /// reloaded after an edit.
        /// </summary>
        private bool _allowViewInspectionsOnAsset;
        private bool _allowViewJobsOnAsset;
        private bool _allowAddToContainer;
        private InspectionType _inspectionType; //The current inspection type

        #endregion

        #region Public Changeable Properties

        /// <summary>
        /// Defaults to true and is set from outside; when false, LoadInspections runs without
        /// showing the loading dialog.
        /// </summary>
        public bool IsVisible { get; set; } = true;

        /// <summary>
        /// Both default to true and are replaced only by LoadFilteringFromSettings. A list opened
        /// with its own filter therefore keeps them true when the search and filter pages use them.
        /// </summary>
        private bool _allowedToViewOtherCompanies = true;
        private bool _allowedToViewOtherUsers = true;

        /// <summary>
        /// Backing field of OwnsNavigationButtons; nothing in this class changes it after
        /// construction.
        /// </summary>
        private bool _ownsNavigationButtons = true;

        /// <summary>
        /// Sort order passed to every list query; changed by SetSortOrder and by picking an option
        /// in the sort menu.
        /// </summary>
        private InspectionForListSortOrder _sortOrder = _defaultSortOrder;

        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Only stores the injected services, subscribes to sync messages and builds the sort menu;
        /// no data is loaded until Prepare runs.
        /// </summary>
        public InspectionViewModel(IAssetLocationService assetLocationService
            , IAssetLocationAssetService assetLocationAssetService
            , IAssetTypeService assetTypeService
            , ICompanyContractService companyContractService
            , IReadableRepositoryAsync<ContractAssetType> contractAssetTypeRepository
            , IContractService contractService
            , ICrashReportingService crashReportingService
            , IDbSettingService dbSettingsService
            , IFullSyncService fullSyncService
            , IInspectionForListService inspectionForListService
            , IInspectionLocationService inspectionLocationService
            , IInspectionRouteService inspectionRouteService
            , IInspectionTypeService inspectionTypeService
            , ILocationTrackingService locationService
            , ILogService logService
            , IMapService mapService
            , IMvxMessenger messenger
            , IMvxNavigationService navigationService
            , IPermissionsService permissionsService
            , IPointService pointService
            , ISettingsService settingsService
            , ISurveillanceInspectionService surveillanceInspectionService
            , IUploadSyncService uploadSyncService
            , IUserDialogs userDialogService
            , IPhotoService photoService
            , IFileSystem fileSystem
            , IFileService fileService
            , IWritableRepositoryAsync<Inspection> inspectionRepository
            , IWritableRepositoryAsync<InspectionGroup> inspectionGroupRepository
            , IReadableRepositoryAsync<SystemUser> systemUserRepository
            , IWritableRepositoryAsync<CustomModuleParent> customModuleParentRepository
            , IReadableRepositoryAsync<AssetConditionalStyling> assetConditionalStylingRepository)
        {
            _assetConditionalStylingRepository = assetConditionalStylingRepository;
            _assetLocationAssetService = assetLocationAssetService;
            _assetLocationService = assetLocationService;
            _assetTypeService = assetTypeService;
            _companyContractService = companyContractService;
            _contractAssetTypeRepository = contractAssetTypeRepository;
            _contractService = contractService;
            _crashReportingService = crashReportingService;
            _dbSettingsService = dbSettingsService;
            _fullSyncService = fullSyncService;
            _inspectionForListService = inspectionForListService;
            _inspectionLocationService = inspectionLocationService;
            _inspectionRouteService = inspectionRouteService;
            _inspectionTypeService = inspectionTypeService;
            _locationService = locationService;
            _logService = logService;
            _mapService = mapService;
            _messenger = messenger;
            _navigationService = navigationService;
            _permissionsService = permissionsService;
            _pointService = pointService;
            _settingsService = settingsService;
            _surveillanceInspectionService = surveillanceInspectionService;
            _uploadSyncService = uploadSyncService;
            _userDialogService = userDialogService;
            _photoService = photoService;
            _fileSystem = fileSystem;
            _fileService = fileService;
            _inspectionRepository = inspectionRepository;
            _inspectionGroupRepository = inspectionGroupRepository;
            _systemUserRepository = systemUserRepository;
            _customModuleParentRepository = customModuleParentRepository;

            // Crash-reporting breadcrumb; the other actions in this class add one in the same way
            // so a crash report shows the steps taken.
            _crashReportingService.RecordAction("InspectionViewModel");
            // From here on every sync message reaches OnSyncMessage, even before Prepare has set a
            // filter, which is why SyncMessageFinished checks _filter for null.
            _syncMessage = _messenger.Subscribe<SyncMessage>(OnSyncMessage);

            // Four sort choices whose Tag holds the InspectionForListSortOrder value; the first
            // two build their wording from the terminology service, resolved from the IoC
            // container for each word.
            SortOptionsViewModel = new OptionViewModel
            {
                Title = "Sort by",
                OptionsList = new List<OptionItemViewModel>
                {
                    new OptionItemViewModel {Name = $"Asset, {Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Chainage)} {Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Forward)}", Tag = InspectionForListSortOrder.ChainageForward},
                    new OptionItemViewModel {Name = $"Asset, {Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Chainage)} {Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Reverse)}", Tag = InspectionForListSortOrder.ChainageReverse},
                    new OptionItemViewModel {Name = "Most Recently Modified", Tag = InspectionForListSortOrder.ModifiedDate},
                    new OptionItemViewModel {Name = "Scheduled", Tag = InspectionForListSortOrder.ScheduledDate}
                }
            };
            // Picking an option saves it to settings and reloads the list with the current filter
            // or search.
            SortOptionsViewModel.OptionSelected += SortOptionsViewModel_OptionSelected;

            // Default heading until Prepare sets one from the arguments or the list kind.
            HeaderText = "Inspections";
        }

        /// <summary>
        /// A new command object is made each time the property is read; its argument is the row
        /// index in InspectionsList.
        /// </summary>
        public ICommand DownloadThumbnailCommand => new MvxCommand<int>(DownloadThumbnail);

        /// <summary>
        /// Fetches one row's thumbnail in the background when its file is not on disk yet. The row
        /// shows a downloading state until either photo-service callback clears it.
        /// </summary>
        private void DownloadThumbnail(int index)
        {
            // Declared outside the try so the catch block can include the row in its log text.
            InspectionListItemViewModel viewModel = null;
            try
            {
                // Checked once before the file test and again just before adding, so two quick
                // calls for the same row are less likely to start two downloads; the check and the
                // add are separate locks, not one step.
                if (_downloadingThumbnailIndexes.LockingContains(index, _downloadThumbnailIndexLocker))
                {
                    return;
                }
                // The index comes from the view; an index outside the list throws and is logged
                // below.
                viewModel = InspectionsList[index];

                if (string.IsNullOrWhiteSpace(viewModel?.ThumbnailFileName))
                {
                    return;
                }
                // Local path where the thumbnail is expected; the download is skipped when no path
                // can be built or the file is already there.
                var imagePath = _fileService.GetImagePath(ImageType.Thumbnails, viewModel.ThumbnailFileName);

                if (imagePath == null
                    || _fileSystem.File.Exists(imagePath))
                {
                    return; //Don't need to do anything
                }

                if (_downloadingThumbnailIndexes.LockingContains(index, _downloadThumbnailIndexLocker))
                {
                    return;
                }

                // Sets the row's downloading state before the index is recorded and before the
                // name is parsed, so a name that fails to parse leaves the row in this state.
                viewModel.SetThumbnailDownloading();

                // From here a second call for the same index returns at the first check until a
                // callback removes the index.
                _downloadingThumbnailIndexes.LockingAdd(index, _downloadThumbnailIndexLocker);

                // The photo ID is taken from the part of the file name before the first dot, e.g.
                // "1234.jpg" gives 1234; names with no dot or a non-numeric first part are
                // skipped, and the row then stays in the downloading state.
                var imageNameSplit = viewModel.ThumbnailFileName.Split('.');
                if (imageNameSplit.Count() > 1)
                {
                    if (int.TryParse(imageNameSplit[0], out var photoID))
                    {
                        // Started without waiting, so DownloadThumbnail returns at once and the
                        // callbacks later run on a pool thread.
                        _ = Task.Run(async () =>
                        {
                            // Both the success and failure callbacks clear the downloading state
                            // and free the index, so a failed download can be tried again on the
                            // next call.
                            await _photoService.DownloadThumbnails(new List<int> { photoID }
                                , _ => { viewModel.SetThumbnailDownloaded(); _downloadingThumbnailIndexes.LockingRemove(index, _downloadThumbnailIndexLocker); }
                                , _ => { viewModel.SetThumbnailDownloaded(); _downloadingThumbnailIndexes.LockingRemove(index, _downloadThumbnailIndexLocker); });
                        });                        
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, including an index out of range, is logged to the server and the
                // local log with the last used host, and the method returns without rethrowing.
                _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(JobViewModel), $"Failed to download {viewModel} thumbnail", e, _fullSyncService.LastUsedHost, false);
            }
        }

        /// <summary>
        /// Opens the row menu for a marker tapped on the map by looking the tapped row up by
        /// reference in the current list.
        /// </summary>
        private void MapViewModel_ItemSelected(object sender, MapViewModelOpenItemCommandEventArgs e)
        {
            try
            {
                if (e?.ViewModel is InspectionListItemViewModel inspection)
                {
                    _ = ShowContextMenu(InspectionsList.IndexOf(inspection));
                }
            }
            catch (Exception ex)
            {
                // Logs the tapped geometry as text along with an ID read from the item as a job
                // row, then alerts the user; the alert task is not awaited.
                _logService.AddLog(LogLevel.Critical, nameof(PhotoGalleryViewModel), $"{nameof(MapViewModel_ItemSelected)} - WKT = {e?.ViewModel?.LocationGeometry?.ToText()}; job id {(e?.ViewModel as JobListItemViewModel)?.ID}", ex);
                _ = _userDialogService.Alert("We were unable to open the details for this map item.", "An error occurred");
            }
        }

        /// <summary>
        /// Passes true to the map's ClearMap, while NavigateTo passes false before leaving the
        /// page.
        /// </summary>
        public void ClearMap()
        {
            MapViewModel?.ClearMap(true);
        }

        /// <summary>
        /// Re-attaches the map handlers whenever the view is created again; removing first keeps
        /// each handler attached once.
        /// </summary>
        public override void ViewCreated()
        {
            base.ViewCreated();

            _handlers?.ForEach(handler => handler.RemoveHandler());
            _handlers?.ForEach(handler => handler.AddHandler());
        }

        /// <summary>
        /// Detaches map handlers when the view goes away, so map events no longer reach this view
        /// model until the view is created again.
        /// </summary>
        public override void ViewDestroy(bool viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);

            _handlers?.ForEach(handler => handler.RemoveHandler());
        }

        /// <summary>
        /// async void: MvvmCross does not await Prepare, so every await here can let a newer
        /// Prepare start; each step checks its own cancel token and stops once a newer call has
        /// replaced it.
        /// </summary>
        public override async void Prepare(InspectionViewModelArguments parameter)
        {
            // Cleared first so that, until this Prepare sets a new filter, SyncMessageFinished
            // skips its reload and the filter button does nothing.
            _filter = null;
            ContainerSearch = parameter?.ContainerSearch ?? false;
            ChildItemTypeName = parameter?.ChildItemTypeName;
            MultiSelect = parameter?.MultiSelect ?? false;
            MultiSelectHeaderTitle = parameter?.MultiSelectHeaderTitle;
            MultiSelectConfirmText = parameter?.MultiSelectConfirmText;
            // Copies the category from the filter; later in Prepare the backing field may be
            // overwritten from the resolved inspection type.
            InspectionTypeCategory = parameter?.Filter?.InspectionTypeCategory;
            ParentSourceTableName = parameter?.Filter?.CustomModuleParentSourceTableName;
            ParentSourceTableID = parameter?.Filter?.CustomModuleParentSourceTableID;
            ParentSourceTableUniqueID = parameter?.Filter?.CustomModuleParentSourceTableUniqueID;
            // The three NextID values are only stored here and passed on to the edit page when a
            // parented module is added.
            NextNewInspectionGroupID = parameter?.NextNewInspectionGroupID;
            NextNewInspectionID = parameter?.NextNewInspectionID;
            NextNewInspectionActionID = parameter?.NextNewInspectionActionID;
            DisableMapTab = parameter?.DisableMapTab ?? false;
            // The back button shows whenever the list is scoped to a job, capital work or
            // surveillance parent, or the caller asks for it.
            NavigateBackButton = parameter?.Filter?.JobID != null
                || parameter?.Filter?.CapitalWorkID != null
                || parameter?.Filter?.SurveillanceParentInspectionID != null
                || (parameter?.ShowBackButton ?? false)
                || (parameter?.InspectionForms ?? false);
            // KeepRowsInMemory depends on the parent source table values just set, so the binding
            // is told to read it again.
            await RaisePropertyChanged(() => KeepRowsInMemory);

            // A type passed in the arguments wins; Prepare fetches one by ID only when this is
            // null.
            _inspectionType = parameter?.InspectionType;

            // Each Prepare makes its own token, so older calls still hold theirs and see Cancelled
            // once this one takes over.
            var newCancelPrepare = new TaskCancel();

            // Cancels any Prepare still running and makes this one current under the lock, so only
            // the latest call continues past its Cancelled checks.
            lock (_cancelPrepareLocker)
            {
                _cancelPrepare?.Cancel();
                _cancelPrepare = newCancelPrepare;
            }

            // Read before the cancel check, so a cancelled call can still overwrite these with its
            // own arguments.
            _allowViewJobsOnAsset = parameter?.AllowViewJobsOnAsset ?? true;
            _allowViewInspectionsOnAsset = parameter?.AllowViewInspectionsOnAsset ?? true;
            _allowAddToContainer = parameter?.AllowAddToContainer ?? true;

            // Every later step repeats this check after an await, stopping this call once a newer
            // Prepare has taken over.
            if (newCancelPrepare.Cancelled)
            {
                return;
            }

            // Stays until a load replaces it with the row count.
            InfoText = "Loading...";

            if (parameter != null)
            {
                // With no arguments the previous sync settings stay, for example those set by
                // UpdateSyncSettings.
                SyncWhenBrowsingLists = parameter.SyncWhenBrowsingLists;
                SyncWhenDataUpdated = parameter.SyncWhenDataUpdated;
            }

            // The last argument is false only for parented modules.
            if (SyncWhenBrowsingLists)
            {
                SyncStarting = true;
                // Not awaited, so the list loads while the sync runs; sync progress then arrives
                // as messenger messages.
                _fullSyncService.Sync(true, true, null, InspectionTypeCategory != DatabaseValue.InspectionTypeCategory.ParentedModule);
            }

            try
            {
                //Create the map and wire up events
                MapEnabled = !DisableMapTab;
                // Without a filter the scoping IDs are left as they were and the map stays on
                // unless the map tab is disabled.
                if (parameter?.Filter != null)
                {
                    JobID = parameter.Filter.JobID;
                    CapitalWorkID = parameter.Filter.CapitalWorkID;
                    SurveillanceParentInspectionID = parameter.Filter.SurveillanceParentInspectionID;
                    ContractID = parameter.Filter.ContractID;
                    RegionID = parameter.Filter.RegionID;

                    // The map stays on only for asset or surveillance categories, no category, or
                    // a filter on one asset type.
                    MapEnabled = MapEnabled && ((parameter.Filter.InspectionTypeCategory == null || parameter.Filter.InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Asset || parameter.Filter.InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Surveillance) || (parameter.Filter.AssetTypeID != null));
                }

                // When the map is off, MapViewModel stays null (or keeps an earlier instance) and
                // all later map calls are skipped through null checks.
                if (MapEnabled)
                {
                    // The map is built once and reused when Prepare runs again on this instance.
                    if (MapViewModel == null)
                    {
                        // AllowKeepAwake starts false here; ShowMap turns it on only while the map
                        // tab is showing.
                        MapViewModel = new MapViewModel(null,
                            _assetLocationService,
                            _assetLocationAssetService,
                            _contractAssetTypeRepository,
                            _crashReportingService,
                            null,
                            null,
                            null,
                            _dbSettingsService,
                            null,
                            null,
                            Mvx.IoCProvider.Resolve<IHardwareService>(),
                            _locationService,
                            _logService,
                            null,
                            _messenger,
                            _navigationService,
                            _settingsService,
                            _userDialogService,
                            _assetTypeService,
                            _permissionsService,
                            _assetConditionalStylingRepository,
                            _contractService,
                            false)
                        {
                            AllowKeepAwake = false,
                            MapName = "InspectionOuterMap"
                        };
                    }

                    //Remove any existing handlers
                    _handlers.Clear();
                    // The hookup adds and removes MapViewModel_ItemSelected on ItemSelected; it is
                    // attached at the end of Prepare, not at once.
                    _handlers.Add(new Handler<EventHandler<MapViewModelOpenItemCommandEventArgs>>(MapViewModel_ItemSelected
                        , handler => MapViewModel.ItemSelected += handler
                        , handler => MapViewModel.ItemSelected -= handler));
                    // Initialize is awaited before the options and camera are set; the custom
                    // layers load without being awaited.
                    await MapViewModel.Initialize();
                    _ = MapViewModel.LoadCustomLayers();
                    MapViewModel.ShowAssetsOption = true;
                    MapViewModel.ShowFollowMeOption = true;
                    // Restores the camera stored under LogKey, which SaveMapCamera writes.
                    await MapViewModel.LoadCameraSetting(LogKey);
                }

                if (newCancelPrepare.Cancelled)
                {
                    return;
                }

                // Set after the map so the header below can read it.
                InspectionForms = parameter?.InspectionForms ?? false;
                // A Title argument wins; otherwise a plain list says "Inspections" and a job,
                // capital work, surveillance-parent or forms list uses the surveillance
                // terminology.
                HeaderText = parameter?.Title ?? (JobID == null && CapitalWorkID == null && SurveillanceParentInspectionID == null && !InspectionForms ? "Inspections" : Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Surveillance));

                // The loading dialog is disposed when the using block ends, also when an exception
                // leaves it.
                using (var loading = UserDialogExtensions.LoadingWithCatch(_userDialogService, "Loading..."))
                {
                    if (parameter?.Filter?.InspectionTypeID != null)
                    {
                        // Resolved from the IoC container here instead of being injected, and used
                        // only for this lookup by ID.
                        var inspectionTypeRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<InspectionType>>();
                        if (_inspectionType == null)
                        {
                            // A type passed in the arguments is used as is; it is fetched by ID
                            // only when none was given.
                            _inspectionType = await inspectionTypeRepository.FindAsync(parameter?.Filter?.InspectionTypeID ?? default(int));
                        }
                        // Writes the backing field directly, so bindings on InspectionTypeCategory
                        // get no change notice from this line, and a type with no category leaves
                        // the category null.
                        _inspectionTypeCategory = _inspectionType?.Category != null ? (DatabaseValue.InspectionTypeCategory?)_inspectionType?.Category : null;
                    }
                    else
                    {
                        // Reached also when parameter or its filter is null, and the category then
                        // falls to null.
                        _inspectionTypeCategory = parameter?.Filter?.InspectionTypeCategory;
                    }
                }

                if (newCancelPrepare.Cancelled)
                {
                    return;
                }

                // For a type named "Defects" this reads "Loading Defects...", and with no type
                // "Loading inspections...".
                var loadingMessage = $"Loading {_inspectionType?.Name ?? "inspections"}...";

                using (var loading = UserDialogExtensions.LoadingWithCatch(_userDialogService, loadingMessage))
                {
                    // Forms, containers and parented modules check create permission against their
                    // own type's ACL item and ID; anything else checks the general "Inspection"
                    // module.
                    var isForm = new List<DatabaseValue.InspectionTypeCategory> { DatabaseValue.InspectionTypeCategory.Form, DatabaseValue.InspectionTypeCategory.Container, DatabaseValue.InspectionTypeCategory.ParentedModule }.Contains(_inspectionTypeCategory.GetValueOrDefault());
                    // Forms, containers and parented modules take their ACL item name from the
                    // type name ("Form" when there is no type); other categories use "Inspection"
                    // with no type ID or table.
                    var moduleName = isForm ? _permissionsService.GetInspectionFormAclItem(_inspectionType?.Name ?? "Form") : "Inspection";
                    var inspectionTypeId = !isForm ? (int?) null : _inspectionType?._id ;
                    _allowAddNewInspection = await _permissionsService.IsUserAllowedByUsersCompany(moduleName, "Device - Create", false, inspectionTypeId == null ? null : "InspectionType", inspectionTypeId);
                    // A null category leaves all four flags false, which is treated as the plain
                    // asset inspection list.
                    _isSurveillanceView = _inspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Surveillance;
                    _isContainerView = _inspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container;
                    _isParentedModules = _inspectionTypeCategory == DatabaseValue.InspectionTypeCategory.ParentedModule;
                    _isForms = _inspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form;

                    if (newCancelPrepare.Cancelled)
                    {
                        return;
                    }

                    // IDs the user has marked as not preferred, kept so each later search filter
                    // leaves out the same contracts.
                    _notContractIds = await _dbSettingsService.GetIDList("Preferred Contracts", "0");
                    // Another await has passed, so the token is checked again.
                    if (newCancelPrepare.Cancelled)
                    {
                        return;
                    }

                    // Asset inspections can be added from every view except surveillance,
                    // container and parented-module views; modules only from those three and
                    // forms.
                    AddNewAssetInspectionEnabled = (parameter?.AllowAdd ?? true) && _allowAddNewInspection && !_isSurveillanceView && !_isContainerView && !_isParentedModules;
                    AddNewModuleEnabled = (parameter?.AllowAdd ?? true) && _allowAddNewInspection && (_isParentedModules || _isForms || _isContainerView);

                    //Only show add button if inspection type is not siteworks or drainage (container) or form AND none of jobID, capitalWorkID or surveillanceParentInspectionID are NOT null
                    if (JobID == null && CapitalWorkID == null && SurveillanceParentInspectionID == null && _inspectionTypeCategory != DatabaseValue.InspectionTypeCategory.Form && _inspectionTypeCategory != DatabaseValue.InspectionTypeCategory.Container && _inspectionTypeCategory != DatabaseValue.InspectionTypeCategory.ParentedModule)
                    {
                        // Asset types are loaded only for the plain inspection list; a list with
                        // no asset types loses its add button.
                        await LoadAssetTypes();
                        // Runs straight after loading; when the user can create for no asset type
                        // the add button is turned off even if permission allows it.
                        if (AssetTypes.Count == 0)
                        {
                            AddNewAssetInspectionEnabled = false; //User has no asset types
                        }
                    }

                    if (newCancelPrepare.Cancelled)
                    {
                        return;
                    }

                    if (parameter?.InitialSort != null)
                    {
                        // The argument's InitialSort is applied without being saved to settings,
                        // unlike a choice from the sort menu.
                        SetSortOrder((InspectionForListSortOrder?)parameter.InitialSort);
                    }
                    else
                    {
                        // Reads the stored sort order on a pool thread through Task.Run.
                        await LoadSortOrder();
                    }

                    if (newCancelPrepare.Cancelled)
                    {
                        return;
                    }

                    // A parented-module list whose parent is not yet saved keeps its rows in
                    // memory instead of loading them from storage.
                    if (!KeepRowsInMemory)
                    {
                        if (parameter?.Filter != null)
                        {
                            //Load only the asset types they want to use as their filter
                            if (parameter.Filter.AllAssetTypes)
                            {
                                // Fills the filter's asset-type filters from _allAssetTypes, which
                                // holds data only when LoadAssetTypes ran earlier in this Prepare.
                                await parameter.Filter.LoadAssetTypeFilters(_allAssetTypes);
                            }

                            // Loaded with saveFilter true, so the argument filter becomes _filter.
                            await LoadInspections(parameter.Filter, loadingMessage);
                        }
                        else
                        {
                            //Load filter from User settings
                            await LoadFilteringFromSettings(_allAssetTypes);
                            // The default list never shows forms or containers; they have their
                            // own lists.
                            _filter.NotInspectionTypeCategories = new List<DatabaseValue.InspectionTypeCategory> { DatabaseValue.InspectionTypeCategory.Form, DatabaseValue.InspectionTypeCategory.Container };

                            // LoadFilteringFromSettings has just set _filter, so it is not null
                            // here.
                            await LoadInspections(_filter, loadingMessage);
                        }
                    }
                    else
                    {
                        // In this branch parameter is not null, since KeepRowsInMemory needs a
                        // parent table name that only a filter on it can set.
                        _filter = parameter.Filter;
                        // Any rows already in memory are kept, so a second Prepare on this
                        // instance shows them again.
                        if (InspectionsList == null)
                        {
                            InspectionsList = new List<InspectionListItemViewModel>();
                        }

                        // Shows the count of the in-memory rows, or "Loading..." when the list is
                        // empty-null.
                        SetInfoToInspectionCount();
                    }

                    // Any earlier search is forgotten for display, although _searchFilter itself
                    // is not cleared here.
                    SearchApplied = false;
                    // The filter and search menu can be turned off by the caller with AllowFilter.
                    FilterSearchEnabled = parameter?.AllowFilter ?? true;
                }

                // Removing before adding keeps each handler attached once even if the view was
                // already created.
                _handlers?.ForEach(handler => handler.RemoveHandler());
                _handlers?.ForEach(handler => handler.AddHandler());
            }
            catch (Exception ex)
            {
                // Errors after the first await cannot reach the caller of an async void method, so
                // they end here with an alert and a log.
                await _userDialogService.AlertAsync("An unknown error occurred whilst loading the list, please try again.", "An error occurred", null);
                await MvvmCross.Mvx.IoCProvider.Resolve<ILogService>().AddLog(LogLevel.Critical, nameof(InspectionViewModel), $"Failed to load inspection list", ex);
            }
        }

        /// <summary>
        /// Chooses how a new item is created from the list scope, the category and how many asset
        /// type groups the user has.
        /// </summary>
        private async Task AddNewInspection()
        {
            _crashReportingService.RecordAction("InspectionViewModel - AddNewInspection", "InspectionViewModel");

            // A list scoped to a job, capital work or surveillance parent always adds a
            // surveillance inspection, whatever the category.
            if (JobID != null || CapitalWorkID != null || SurveillanceParentInspectionID != null)
            {
                await AddSurveillanceInspection();
            }
            else if ((_inspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form
                || _inspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container)
                && _inspectionType != null)
            {
                // Passes the first asset type group, or null when there are none; the edit page
                // then gets null asset type IDs.
                await AddFormInspection(AssetTypes.Count > 0 ? AssetTypes[0] : null, _inspectionTypeCategory.Value);
            }
            else if (_inspectionTypeCategory == DatabaseValue.InspectionTypeCategory.ParentedModule
                && _inspectionType != null)
            {

                // Parented modules handle their own reload and sync, so the method returns
                // straight after.
                await AddParentedModule();
                return;
            }
            else if (AssetTypes.Count == 1)
            {
                await AddNewInspectionForAssetType(AssetTypes[0]);
            }
            else
            {
                // With no or several asset types the user picks one from the overlay, which calls
                // AddNewInspectionForAssetType.
                ShowingAssetTypeList = true;
            }

        }

        /// <summary>
        /// Adds a surveillance inspection through the surveillance service, tying it to the job,
        /// capital work or parent inspection this list is scoped to.
        /// </summary>
        private async Task AddSurveillanceInspection()
        {
            //Get the inspection type to be used (use first one as the list will already be filtered)
            var inspectionTypeAndContracts = await _inspectionTypeService.GetSurveillanceInspectionTypesWithContract(ContractID == null ? new List<int> { 0 } : new List<int> { ContractID.Value });

            ShowingAssetTypeList = false;

            // The service is handed two callbacks: one fills the parent IDs into the edit
            // arguments, the other opens the edit page through NavigateTo, so the map is cleared
            // and redrawn around it.
            if ((await _surveillanceInspectionService.AddSurveillanceInspection(inspectionTypeAndContracts,
                ContractID,
                arguments =>
                {
                    arguments.JobID = JobID;
                    arguments.CapitalWorkID = CapitalWorkID;
                    arguments.SurveillanceParentInspectionID = SurveillanceParentInspectionID;
                },
                async arguments => await NavigateTo<EditInspectionTabViewModel, EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>(arguments)))?.Changed == true)
            {
                // A changed result reloads with the search if one is applied, otherwise with the
                // saved filter.
                await LoadInspectionsWithCurrentFiltering();

                if (SyncWhenDataUpdated)
                {
                    SyncStarting = true;
                    // Started without awaiting, like every Sync call in this class; SyncStarting
                    // shows the starting state until progress arrives.
                    _fullSyncService.Sync(true, true, null, true);
                }
            }
        }

        /// <summary>
        /// Opens the edit page for a new asset inspection covering every asset type ID in the
        /// chosen name group.
        /// </summary>
        private async Task AddNewInspectionForAssetType(AssetTypeGroupedByName assetTypes)
        {
            _crashReportingService.RecordAction($"InspectionViewModel - AddNewInspectionForAssetType - {assetTypes?.AssetTypeName}", "InspectionViewModel");
            // A null group goes back to AddNewInspection, which can show the picker again.
            if (assetTypes == null)
            {
                await AddNewInspection();
                return;
            }

            // For a group holding types 4 and 9 this sends AssetTypeIDs [4, 9] with the group's
            // shared name.
            var arguments = new EditInspectionTabViewModelArguments
            {
                AssetTypeIDs = assetTypes.AssetTypes.Select(at => at._id).ToList(),
                AssetTypeName = assetTypes.AssetTypeName,
                InspectionTypeCategory = DatabaseValue.InspectionTypeCategory.Asset
            };
            await AddNewAssetInspection(arguments);
        }

        /// <summary>
        /// Shared by the add flow and the row context menu, which calls it through the delegate
        /// passed in ShowContextMenu.
        /// </summary>
        private async Task AddNewAssetInspection(EditInspectionTabViewModelArguments arguments)
        {
            _crashReportingService.RecordAction("InspectionViewModel - AddNewAssetInspection", "InspectionViewModel");
            ShowingAssetTypeList = false;

            // Only a result with Changed true reloads and syncs; a cancelled edit leaves the list
            // untouched.
            if ((await NavigateTo<EditInspectionTabViewModel, EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>(arguments))?.Changed == true)
            {
                await LoadInspectionsWithCurrentFiltering();

                if (SyncWhenDataUpdated)
                {
                    SyncStarting = true;
                    _fullSyncService.Sync(true, true, null, true);
                }
            }
        }

        /// <summary>
        /// Opens the edit page for a new parented module, passing the parent table values and the
        /// NextID counters from the arguments.
        /// </summary>
        private async Task AddParentedModule()
        {
            var arguments = new EditInspectionTabViewModelArguments
            {
                RegionID = RegionID,
                ContractID = ContractID,
                InspectionType = _inspectionType,
                InspectionTypeCategory = DatabaseValue.InspectionTypeCategory.ParentedModule,
                ParentSourceTableName = ParentSourceTableName,
                ParentSourceTableUniqueID = ParentSourceTableUniqueID,
                ParentSourceTableID = ParentSourceTableID,
                NextNewInspectionGroupID = NextNewInspectionGroupID,
                NextNewInspectionID = NextNewInspectionID,
                NextNewInspectionActionID = NextNewInspectionActionID
            };

            ShowingAssetTypeList = false;

            // The returned result carries the temporary inspection, group and task groups when the
            // parent has not been saved yet.
            var result = await NavigateTo<EditInspectionTabViewModel, EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>(arguments);

            if (result?.Changed == true)
            {
                // With no saved parent the new module is held in memory and shown sorted by
                // inspection ID; with a parent it is already stored, so the list is reloaded from
                // storage.
                switch (ParentSourceTableID)
                {
                    case null:
                        if (result.TemporaryInspectionListItem != null)
                        {
                            // Kept until SaveTemporaryParentedModules writes these items once the
                            // parent record exists.
                            if (_temporaryInspectionsList == null)
                            {
                                _temporaryInspectionsList = new List<InspectionListItemViewModel>();
                            }

                            _temporaryInspectionsList.Add(new InspectionListItemViewModel(result.TemporaryInspectionListItem, async listItem => await ShowContextMenu(listItem), false, false, false, false, result.TemporaryInspectionTaskGroups, result.TemporaryInspection, result.TemporaryInspectionGroup));
                            // Sorted by InspectionID, so rows with no ID come first, e.g. IDs
                            // null, 7, 3 give null, 3, 7.
                            InspectionsList = _temporaryInspectionsList.OrderBy(i => i.InspectionID).ToList();
                            SetInfoToInspectionCount();

                        }

                        break;
                    default:
                        // Reloads with the saved filter and saves it back, ignoring any applied
                        // search.
                        await LoadInspections(_filter);

                        if (SyncWhenDataUpdated)
                        {
                            SyncStarting = true;
                            _fullSyncService.Sync(true, true, null, true);
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Opens the edit page for a new form or container of the current type, using the first
        /// asset type group when there is one.
        /// </summary>
        private async Task AddFormInspection(AssetTypeGroupedByName assetTypes, DatabaseValue.InspectionTypeCategory inspectionTypeCategory)
        {
            var arguments = new EditInspectionTabViewModelArguments
            {
                RegionID = RegionID,
                ContractID = ContractID,
                InspectionType = _inspectionType,
                InspectionTypeCategory = inspectionTypeCategory,
                AssetTypeIDs = assetTypes?.AssetTypes?.Select(at => at._id).ToList(),
                AssetTypeName = assetTypes?.AssetTypeName,
            };

            ShowingAssetTypeList = false;

            if ((await NavigateTo<EditInspectionTabViewModel, EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>(arguments))?.Changed == true)
            {
                await LoadInspectionsWithCurrentFiltering();

                if (SyncWhenDataUpdated)
                {
                    SyncStarting = true;
                    _fullSyncService.Sync(true, true, null, true);
                }
            }
        }

        /// <summary>
        /// Switches between map and list tabs; does nothing when the map was never built.
        /// </summary>
        private async Task ShowMap(bool showMap)
        {
            _crashReportingService.RecordAction("InspectionViewModel - ShowMap", "InspectionViewModel");
            if (MapViewModel == null)
            {
                return;
            }

            ShowingMap = showMap;

            // Lets the map keep the screen awake only while the map tab shows.
            MapViewModel.AllowKeepAwake = ShowingMap;

            // Follow-me and nearby data are refreshed only until the map reports
            // FollowMeRefreshed, so later tab switches skip this.
            if (!MapViewModel.FollowMeRefreshed)
            {
                MapViewModel.UpdateFollowMeActive();
                await MapViewModel.RefreshFollowMeAndNearby();
            }

            if (ShowingMap)
            {
                // Executing CameraLoadedCommand happens only when switching to the map, not when
                // switching back to the list.
                MapViewModel?.CameraLoadedCommand?.Execute(null);
            }
        }

        /// <summary>
        /// Closes both overlays together; ShowingOverlay falls to false once both setters have run.
        /// </summary>
        private void HideOverlayAction()
        {
            _crashReportingService.RecordAction("InspectionViewModel - HideOverlayAction", "InspectionViewModel");
            ShowingAssetTypeList = false;
            ShowingFilterMenu = false;
        }

        /// <summary>
        /// Drops the search and reloads with the saved filter, which stays unsaved so _filter is
        /// not reassigned.
        /// </summary>
        private async Task ClearSearchCommandAction()
        {
            _crashReportingService.RecordAction("InspectionViewModel - ClearSearchCommandAction", "InspectionViewModel");
            //Clear Filtering
            SearchApplied = false;
            _searchFilter = null;

            // Awaited before the toast, so the message shows once the plain list is back.
            await LoadInspections(_filter, saveFilter: false);

            _userDialogService.StandardToast($"Cleared Inspection Search Criteria");
        }

        /// <summary>
        /// Opens the search page prefilled from the current search and, if the user confirms, loads
        /// with a new search filter built from the result.
        /// </summary>
        private async Task OpenInspectionSearchCommandAction()
        {
            _crashReportingService.RecordAction("InspectionViewModel - OpenInspectionSearchCommandAction", "InspectionViewModel");
            InspectionSearchViewModelArgument args = null;
            // Reads the backing field; with no search applied the page opens with null arguments
            // and no prefill.
            if (_searchApplied)
            {
                args = new InspectionSearchViewModelArgument
                {
                    InspectionID = _searchFilter?.InspectionID,
                    RegionId = _searchFilter?.RegionID,
                    ContractId = _searchFilter?.ContractID,
                    AssetTypeId = _searchFilter?.AssetTypeID,
                    AssetId = _searchFilter?.AssetID,
                    SystemUserId = _searchFilter?.AssignedUserID,
                    CompanyId = _searchFilter?.AssignedCompanyId,
                    DateCreatedFrom = _searchFilter?.CreatedDateFrom.AsUnixTime(),
                    DateCreatedTo = _searchFilter?.CreatedDateTo.AsUnixTime(),
                    ArchivedAssetData = _searchFilter?.ArchivedAssetData ?? false,
                    Scheduled = _searchFilter?.Scheduled,
                    Running = _searchFilter?.Running,
                    Paused = _searchFilter?.Paused,
                    Completed = _searchFilter?.Completed
                };
            }

            // Passes false so the map is not cleared and redrawn around the search page.
            var result = await NavigateTo<InspectionSearchViewModel, InspectionSearchViewModelArgument, InspectionSearchViewModelResult>(args, false);

            // A null result is treated as the search page being left without a search, and nothing
            // changes.
            if (result != null)
            {
                // The typed ID is matched against an inspection or a group, joined by OR.
                _searchFilter = new InspectionFilter
                {
                    InspectionID = result.InspectionID,
                    InspectionGroupID = result.InspectionID,
                    OrClauseForInspectionAndGroup = true,
                    RegionID = result.RegionId,
                    ContractID = result.ContractId,
                    AssetTypeID = result.AssetTypeId,
                    AssetID = result.AssetId,
                    AssignedUserID = result.SystemUserId,
                    AssignedCompanyId = result.CompanyId,
                    CreatedDateFrom = result.DateCreatedFrom?.ToLong(),
                    CreatedDateTo = result.DateCreatedTo?.ToLong(),
                    NotContractIds = _notContractIds,
                    NotAssetIds = await _dbSettingsService.GetIDList("Preferred Assets", "0"),
                    AssetTypeFilters = new List<InspectionAssetTypeFilter>(),
                    SurveillanceInspectionTypeFilters = new List<SurveillanceInspectionTypeFilter>(),
                    NotInspectionTypeCategories = new List<DatabaseValue.InspectionTypeCategory> { DatabaseValue.InspectionTypeCategory.Form, DatabaseValue.InspectionTypeCategory.Container },
                    ArchivedAssetData = result.ArchivedAssetData,
                    Scheduled = result.Scheduled,
                    Running = result.Running,
                    Paused = result.Paused,
                    Completed = result.Completed
                };

                // Applies the same company limits the saved filter gets, so a search cannot show
                // companies the filter would hide.
                _searchFilter.CompanyIdContractIds = _allowedToViewOtherCompaniesInterCompany?.Where(branch => branch.Allowed)
                    .ToList()
                    .ConvertAll(branch => new CompanyIdContractId { CompanyId = branch.CompanyId, ContractId = branch.ContractId });

                // Users not allowed to see other companies' inspections are limited to their own
                // company; otherwise the company is left unfiltered.
                _searchFilter.AssignedToMyCompany = _allowedToViewOtherCompanies ? (bool?)null : true;

                // The search keeps the asset and surveillance type filters of the saved filter,
                // with status flags from the search; a status left unset in the search counts as
                // true.
                foreach (var assetTypeFilter in _filter.AssetTypeFilters)
                {
                    _searchFilter.AssetTypeFilters.Add(new InspectionAssetTypeFilter
                    {
                        AssetTypeID = assetTypeFilter.AssetTypeID,
                        AssetTypeName = assetTypeFilter.AssetTypeName,
                        CompanyName = assetTypeFilter.CompanyName,
                        Prefix = assetTypeFilter.Prefix,
                        BackgroundColour = assetTypeFilter.BackgroundColour,
                        ForegroundColour = assetTypeFilter.ForegroundColour,
                        Scheduled = result.Scheduled ?? true,
                        Running = result.Running ?? true,
                        Paused = result.Paused ?? true,
                        Complete = result.Completed ?? true
                    });
                }

                foreach (var inspectionTypeFilter in _filter.SurveillanceInspectionTypeFilters)
                {
                    _searchFilter.SurveillanceInspectionTypeFilters.Add(new SurveillanceInspectionTypeFilter
                    {
                        InspectionTypeID = inspectionTypeFilter.InspectionTypeID,
                        InspectionTypeName = inspectionTypeFilter.InspectionTypeName,
                        CompanyName = inspectionTypeFilter.CompanyName,
                        Open = result.Running ?? true,
                        Complete = result.Completed ?? true
                    });
                }

                // Loads without saving, then marks the search as applied, so the filter button now
                // clears the search.
                await LoadInspections(_searchFilter, saveFilter: false);

                SearchApplied = true;
            }
        }

        /// <summary>
        /// Closes this page without a result; the explicit interface method further down forwards
        /// here.
        /// </summary>
        private async Task CloseCommandAction()
        {
            _crashReportingService.RecordAction("InspectionViewModel - CloseCommandAction", "InspectionViewModel");
            await _navigationService.Close(this);
        }

        /// <summary>
        /// Starts a manual sync from the sync button without awaiting it.
        /// </summary>
        private void StartSyncCommandAction()
        {
            _crashReportingService.RecordAction("InspectionViewModel - StartSyncCommandAction", "InspectionViewModel");
            SyncStarting = true;
            // The second argument differs from the other Sync calls in this class, which pass
            // true.
            _fullSyncService.Sync(true, false, null, true);
        }

        /// <summary>
        /// Replaces the list with rows for the given filter and then fills their map locations in
        /// the background. A newer call cancels an older one; saveFilter false keeps _filter as it
        /// was.
        /// </summary>
        public async Task LoadInspections(InspectionFilter filter, string loadingMessage = "Loading inspections...", bool saveFilter = true)
        {
            InfoText = "Loading...";

            //Cancel if there is already a load progress running
            if (_currentLoadInspections != null)
            {
                // Only the flag is set; a load already past its checks still finishes and assigns
                // its rows.
                _currentLoadInspections.Cancelled = true;
            }

            // Each call makes its own token and publishes it, so the next call can cancel this
            // one.
            var thisLoadInspectionsCall = new TaskCancel();
            _currentLoadInspections = thisLoadInspectionsCall;

            // A local function so the long-press command on each row can rerun this exact load
            // with the same filter and cancel token.
            async Task LoadInspectionsAction()
            {
                try
                {
                    // The list is cleared first, so InspectionCount is null and the info text
                    // reads "Loading..." while the query runs.
                    InspectionsList = null;

                    // Search loads pass saveFilter false so the user's saved filter in _filter is
                    // kept and restored when the search is cleared.
                    if (saveFilter)
                    {
                        _filter = filter;
                    }

                    //Exit if cancel has been activated
                    if (thisLoadInspectionsCall.Cancelled)
                    {
                        return;
                    }

                    var inspectionList = (List<InspectionListItem>)null;
                    // Routes are left out when the filter asks for it; otherwise the service's
                    // general list query is used.
                    if (filter.ExcludeRoutes)
                    {
                        inspectionList = await _inspectionForListService.GetSingleInspections(filter, false, _sortOrder);
                    }
                    else
                    {
                        inspectionList = await _inspectionForListService.GetListData(filter, _sortOrder);
                    }

                    if (thisLoadInspectionsCall.Cancelled)
                    {
                        return;
                    }

                    // This set includes Surveillance but not ParentedModule, unlike the isForm set
                    // used for permissions in Prepare.
                    var isForm = InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form || InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container || InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Surveillance;

                    // Each row opens the context menu on long press and can rerun this same load
                    // through its refresh function; markers are on by default.
                    var inspectionViewModelList = inspectionList.ConvertAll(i => new InspectionListItemViewModel(i, async listItem => await ShowContextMenu(listItem), isForm, _allowViewInspectionsOnAsset, _allowViewJobsOnAsset, _allowAddToContainer, refreshListFunction: async () => await LoadInspectionsAction()) { ShowMarkerOnMap = true });

                    InspectionsList = inspectionViewModelList;
                    // Cleared only when this load finishes, so a later load that finds it null has
                    // nothing to cancel.
                    _currentLoadInspections = null;
                    
                    SetInfoToInspectionCount();

                    // Locations and map markers load in the background after the list is shown, so
                    // the count appears first and the text switches to "Loading locations" until
                    // the finally block clears the flag.
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            _loadingLocations = true;
                            SetInfoToInspectionCount();

                            List<InspectionLocation> inspectionLocations = null;
                            List<Point> allPoints = null;

                            // Returning here still runs the finally block, so the text goes back
                            // to the count.
                            if (MapViewModel == null)
                            {
                                return;
                            }

                            // Surveillance views ask the service for locations by filter; every
                            // other view collects the group IDs of route rows (no InspectionID)
                            // and the IDs of single inspections and asks for those locations
                            // instead.
                            if (_isSurveillanceView)
                            {
                                inspectionLocations = await _inspectionForListService.GetSurveillanceLocations(filter);
                            }
                            else
                            {
                                // Route rows have no InspectionID and are looked up by group,
                                // single inspections by their own ID.
                                var inspectionGroupIds = InspectionsList.Where(i => !i.InspectionID.HasValue).ToList().ConvertAll(i => i.InspectionGroupID);
                                var inspectionIds = InspectionsList.Where(i => i.InspectionID.HasValue).ToList().ConvertAll(i => i.InspectionID.GetValueOrDefault());
                                inspectionLocations = await _inspectionForListService.GetInspectionLocations(inspectionGroupIds, inspectionIds);

                                if (!inspectionLocations.IsNullOrEmpty())
                                {
                                    // Road IDs are collected only when some locations came back,
                                    // so allPoints can stay null.
                                    var roadIds = inspectionLocations.Where(l => l.RoadID != null).Select(l => (int)l.RoadID).ToList();
                                    allPoints = await _pointService.GetPoints(new PointFilter { RoadIds = roadIds });
                                }
                            }

                            // Locations are matched into the list items in parallel, each call
                            // blocking on its own task; the list items and not the list itself are
                            // changed here.
                            inspectionLocations?.AsParallel().ForAll(inspectionLocation =>
                            {
                                // Blocks each parallel worker on its own task so ForAll ends only
                                // when every location has been matched.
                                AddInspectionLocationToList(inspectionViewModelList, inspectionLocation, allPoints).GetAwaiter().GetResult();
                            });

                            //Send through to map
                            TaskExtensions.DoNotAwait(MapViewModel.SetItemsForKey(MapInspectionMarkersKey, InspectionsList, true, true, null, null, false, _cancelPrepare));
                        }
                        catch (Exception ex)
                        {
                            // Location errors are logged without an alert; the list already shown
                            // stays as it is.
                            await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(InspectionViewModel), "Unable to load inspection locations", ex, _fullSyncService.LastUsedHost);
                        }
                        finally
                        {
                            // Runs on the pool thread whatever happened above, so "Loading
                            // locations" never sticks.
                            _loadingLocations = false;
                            SetInfoToInspectionCount();
                        }
                    });
                }
                catch (Exception ex)
                {
                    // Uses _filter in the message, which for a search load is the saved filter,
                    // not the search.
                    await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(InspectionViewModel), $"Failed to {nameof(LoadInspections)}, _filter {_filter}", ex, _fullSyncService.LastUsedHost);
                }
            }

            // The loading dialog is shown only while the view is visible; a load started from a
            // background sync message runs without it.
            if (IsVisible)
            {
                using (UserDialogExtensions.LoadingWithCatch(_userDialogService, loadingMessage))
                {
                    await LoadInspectionsAction();
                }
            }
            else
            {
                await LoadInspectionsAction();
            }
        }

        /// <summary>
        /// Turns one stored location into a coloured map location on its matching row; errors are
        /// logged, not thrown.
        /// </summary>
        private async Task AddInspectionLocationToList(List<InspectionListItemViewModel> inspectionViewModelList, InspectionLocation inspectionLocation, List<Point> allPoints)
        {
            try
            {
                // A location matches a row by inspection ID or by group ID, so a route location
                // lands on the first row of that group.
                var foundInspection = inspectionViewModelList.Find(i =>
                    i.InspectionID == inspectionLocation.InspectionID ||
                    i.InspectionGroupID == inspectionLocation.InspectionGroupID);

                // Rows not in this list and locations with no WKB are skipped without a marker.
                if (foundInspection == null
                    || inspectionLocation.LocationWkb == null)
                {
                    return;
                }

                // The points from the road IDs are passed so the location service can build the
                // geometry.
                var geometry = await _inspectionLocationService.GetGeometry(inspectionLocation, allPoints);
                // Every location added here shows a marker; the flag never changes in this method.
                var showMarkerOnMap = true;
                var colour = Colour.Black;

                // A null status counts as scheduled, and Cancelled shares the paused colour; any
                // other status keeps the black default.
                switch (inspectionLocation.CurrentInspectionStatus)
                {
                    case null:
                    case DatabaseValue.InspectionStatus.Planned:
                        colour = Colour.InspectionScheduled;
                        break;
                    case DatabaseValue.InspectionStatus.Started:
                    case DatabaseValue.InspectionStatus.Recommenced:
                        colour = Colour.InspectionInProgress;
                        break;
                    case DatabaseValue.InspectionStatus.Paused:
                    case DatabaseValue.InspectionStatus.Cancelled:
                        colour = Colour.InspectionPaused;
                        break;
                    case DatabaseValue.InspectionStatus.Completed:
                        colour = Colour.InspectionComplete;
                        break;
                }

                // Each location gets a fresh GUID, so loading the same inspection twice adds a
                // second marker rather than replacing the first.
                foundInspection.Locations.Add(new LocalModels.MapLocation { Geometry = geometry, ShowMarkerOnMap = showMarkerOnMap, Colour = colour, UniqueID = Guid.NewGuid().ToString() });
            }
            catch (Exception ex)
            {
                // Logged with the last used host; the other locations still carry on.
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(InspectionViewModel), "Exception in AddInspectionLocationToList", ex, _fullSyncService.LastUsedHost);
            }
        }

        /// <summary>
        /// Loads asset types twice: the first call's full list goes to _allAssetTypes for filters,
        /// the second is grouped by name for the add picker.
        /// </summary>
        public async Task LoadAssetTypes()
        {
            var allAssetTypes = await _assetTypeService.AssetTypesForCreatingAssetInspections(null, false, null, null);
            _allAssetTypes = allAssetTypes;

            // Only the second argument differs from the first call; this result alone decides what
            // the add picker offers.
            var filteredTypes = await _assetTypeService.AssetTypesForCreatingAssetInspections(null, true, null, null);

            // Types with the same name, e.g. two "Bridge" types with IDs 4 and 9, become one group
            // holding both.
            var groupedAssetTypes = filteredTypes
                .GroupBy(assetType => assetType.Name)
                .ToList();

            var assetTypesGroupedByName = new List<AssetTypeGroupedByName>();

            foreach (var typeGroup in groupedAssetTypes)
            {
                var assetType = new AssetTypeGroupedByName();
                var allAssetTypesForName = typeGroup.ToList();
                // Name, prefix and colours come from the first type in the group, since group
                // members may differ in these.
                assetType.AssetTypeName = allAssetTypesForName[0].Name;
                assetType.AssetTypePrefix = allAssetTypesForName[0].Prefix;
                assetType.AssetBackgroundColour = allAssetTypesForName[0].BackgroundColour;
                assetType.AssetForegroundColour = allAssetTypesForName[0].ForegroundColour;
                assetType.AssetTypes = allAssetTypesForName;
                assetTypesGroupedByName.Add(assetType);
            }

            // Replaces the items of the existing collection instead of assigning a new one, so
            // bindings on AssetTypes keep the same object.
            AssetTypes.ReplaceWith(assetTypesGroupedByName);
        }

        /// <summary>
        /// Opens the filter page for the saved filter, or clears the search when one is applied;
        /// does nothing before Prepare has set a filter.
        /// </summary>
        private async Task OpenInspectionFilterCommandAction()
        {
            _crashReportingService.RecordAction("InspectionViewModel - OpenInspectionFilterCommandAction", "InspectionViewModel");

            if (_filter == null)
            {
                return;
            }

            // When a search is applied, the filter button clears the search instead of opening the
            // filter page.
            if (SearchApplied)
            {
                //Clear off search
                await ClearSearchCommandAction();
                return;
            }

            // The page gets _filter itself, not a copy made here, and the map is left drawn.
            var newFilter = await NavigateTo<InspectionFilterViewModel, InspectionFilter, InspectionFilter>(_filter, false);

            if (newFilter != null)
            {
                //Save these settings to the user
                var roleId = await _dbSettingsService.GetIntValue("RoleID") ?? App.UserID;

                // Applies the same company limits as LoadFilteringFromSettings to whatever the
                // filter page returned.
                newFilter.CompanyIdContractIds = _allowedToViewOtherCompaniesInterCompany?.Where(branch =>branch.Allowed)
                    .ToList()
                    .ConvertAll(branch => new CompanyIdContractId { CompanyId = branch.CompanyId, ContractId = branch.ContractId });

                newFilter.AssignedToMyCompany = _allowedToViewOtherCompanies ? (bool?)null : true;

                // Users who may not see others' inspections are always limited to their own,
                // whatever the filter page returned.
                newFilter.AssignedUserID = _allowedToViewOtherUsers ? newFilter.AssignedUserID : roleId;

                // Loaded with saveFilter true, so the new filter becomes _filter.
                await LoadInspections(newFilter);
            }
        }

        /// <summary>
        /// Navigates and returns the page's result; the map markers are hidden during the visit
        /// unless clearMap is false.
        /// </summary>
        private async Task<TResult> NavigateTo<TViewModel, TParameter, TResult>(TParameter arguments, bool clearMap = true)
           where TViewModel : IMvxViewModel<TParameter, TResult>
        {
            // The map is cleared before leaving and redrawn on return, so markers are not drawn
            // under another page.
            if (clearMap) MapViewModel?.ClearMap(false);

            // Resumes only when the target page closes, so the map redraw below happens on return.
            var result = await _navigationService.Navigate<TViewModel, TParameter, TResult>(arguments);

            if (clearMap && MapViewModel != null) await MapViewModel.ShowingMap();

            return result;
        }

        /// <summary>
        /// Same as the typed version above for pages that return no result.
        /// </summary>
        private async Task NavigateTo<TViewModel, TParameter>(TParameter arguments, bool clearMap = true)
            where TViewModel : IMvxViewModel<TParameter>
        {
            if (clearMap) MapViewModel?.ClearMap(false);

            await _navigationService.Navigate<TViewModel, TParameter>(arguments);

            if (clearMap && MapViewModel != null) await MapViewModel.ShowingMap();

            return;
        }

        /// <summary>
        /// Writes parented modules kept in memory to the database once their parent record exists,
        /// then points the filter at that parent. Does nothing when no temporary rows were added.
        /// </summary>
        public async Task SaveTemporaryParentedModules(int? parentSourceTableID, string parentSourceTableUniqueID)
        {
            try
            {
                if (_temporaryInspectionsList == null)
                {
                    return;
                }

                // Each item's group is saved before the inspection so the inspection can take the
                // group's ID and unique ID.
                foreach (var listItem in _temporaryInspectionsList)
                {
                    // Save the inspection groups
                    await _inspectionGroupRepository.InsertOrUpdateAsync(listItem.InspectionGroup);

                    // Read once per item and used for the inspector's first and last name; a null
                    // profile would throw here.
                    var profile = await _systemUserRepository.FindAsync(App.UserID);

                    // Both modified times get the same current unix time.
                    listItem.Inspection.ActualModified = TimeUtility.UnixTime;
                    listItem.Inspection.Modified = TimeUtility.UnixTime;
                    listItem.Inspection.ModifiedUserID = App.UserID;
                    listItem.Inspection.InspectedByFirstName = profile.Firstname;
                    listItem.Inspection.InspectedByLastName = profile.Lastname;
                    listItem.Inspection.InspectionGroupID = listItem.InspectionGroup._id;
                    listItem.Inspection.InspectionGroupUniqueID = listItem.InspectionGroup.UniqueID;

                    // A unique ID is made only when the inspection has none, so a saved item keeps
                    // its existing one.
                    if (listItem.Inspection.UniqueID == null)
                    {
                        listItem.Inspection.UniqueID = System.Guid.NewGuid().ToString();
                    }

                    await _inspectionRepository.InsertOrUpdateAsync(listItem.Inspection);

                    // Set inside the loop for each item, which also updates KeepRowsInMemory
                    // through the ParentSourceTableID setter.
                    ParentSourceTableID = parentSourceTableID;
                    ParentSourceTableUniqueID = parentSourceTableUniqueID;

                    // A link to the parent record is written only with a parent table name and a
                    // non-zero parent ID, and only if no link exists yet by unique ID or ID.
                    if (!string.IsNullOrWhiteSpace(ParentSourceTableName)
                        && (parentSourceTableID ?? 0) != 0)
                    {
                        // Looks for an existing link by unique ID or by local ID before adding
                        // one, so running this twice does not add a second link.
                        var customModuleParent = await _customModuleParentRepository.FindAsync(cmp => (listItem.Inspection.UniqueID != null && cmp.InspectionUniqueID == listItem.Inspection.UniqueID) || cmp.InspectionID == listItem.Inspection._id);

                        if (customModuleParent == null)
                        {
                            var item = new CustomModuleParent
                            {
                                InspectionID = listItem.Inspection._id,
                                InspectionUniqueID = listItem.Inspection.UniqueID,
                                SourceTableName = ParentSourceTableName,
                                SourceTableID = ParentSourceTableID.Value,
                                SourceTableUniqueID = ParentSourceTableUniqueID,
                                Modified = TimeUtility.UnixTime,
                                ModifiedUserID = App.UserID,
                                UniqueID = Guid.NewGuid().ToString()
                            };
                            customModuleParent = item;

                            await _customModuleParentRepository.InsertOrUpdateAsync(customModuleParent);
                        }
                    }

                    // Task groups are saved with the list item's inspection ID and unique ID, not
                    // with values read back from the saved inspection.
                    foreach (var taskGroup in listItem.InspectionTaskGroups)
                    {
                        // Tasks are saved only for items that already have an inspection ID.
                        if (listItem.InspectionID.HasValue)
                        {
                            await taskGroup.SaveTasks(listItem.InspectionID.Value, listItem.InspectionUniqueID);
                        }
                    }
                }

                // Later reloads then read these modules by their new parent.
                _filter.CustomModuleParentSourceTableID = ParentSourceTableID;
                _filter.CustomModuleParentSourceTableUniqueID = ParentSourceTableUniqueID;
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Opens the row at the index, or toggles its selection in multi-select mode.
        /// </summary>
        private async Task OpenInspection(int index)
        {
            _crashReportingService.RecordAction("InspectionViewModel - OpenInspection by index", "InspectionViewModel");
            // Count >= index lets index equal Count through, which throws on the lookup below.
            if (InspectionsList?.Count >= index)
            {
                if (MultiSelect)
                {
                   InspectionSelectedCommandAction(index);
                }
                else
                {
                   await InspectionsList[index].OpenInspection(JobID, CapitalWorkID, SurveillanceParentInspectionID, _inspectionType, HandleAddEditInspectionResult);
                }
            }
        }

        /// <summary>
        /// Same as the index version, but looks the row up by reference; in multi-select mode the
        /// index comes from IndexOf.
        /// </summary>
        private async Task OpenInspection(InspectionListItemViewModel inspectionItem)
        {
            _crashReportingService.RecordAction("InspectionViewModel - OpenInspection by object", "InspectionViewModel");
            if (MultiSelect)
            {
                InspectionSelectedCommandAction(InspectionsList.IndexOf(inspectionItem));
            }
            else
            {
               await inspectionItem.OpenInspection(JobID, CapitalWorkID, SurveillanceParentInspectionID, _inspectionType, HandleAddEditInspectionResult);
            }
        }

        /// <summary>
        /// Called by the edit page and row menu when an edit ends; it updates the one row in place
        /// or reloads, then redraws markers and may sync.
        /// </summary>
        private async Task HandleAddEditInspectionResult(EditInspectionTabViewModelResult result, EditInspectionTabViewModelArguments arguments)
        {
            if (result?.Changed == true)
            {
                // The edited row is found by any of the four IDs given in the arguments.
                var inspection = InspectionsList.FirstOrDefault(item =>
                    (arguments.InspectionUniqueId != null && item.InspectionUniqueID == arguments.InspectionUniqueId)
                    || (arguments.InspectionGroupID != null && item.InspectionGroupID == arguments.InspectionGroupID)
                    || (arguments.InspectionID != null && item.InspectionID == arguments.InspectionID)
                    || (arguments.InspectionGroupUniqueId != null && item.InspectionGroupUniqueID == arguments.InspectionGroupUniqueId));

                // If the _filter is by Contract then when a new inspection is created the inspection won't have been assigned
                // Therefore, if the _filter is by Contract we will need to reload the full list from the server
                // Or if the rows should not be kept in memory however try to update changes
                if (!KeepRowsInMemory)
                {
                    var inspectionUpdated = false;

                    if (inspection != null)
                    {
                        InspectionListItem inspectionItem = null;

                        if (arguments.InspectionID != null)
                        {
                            // The row is read back by inspection ID first, then by group ID when
                            // that finds nothing.
                            inspectionItem = await _inspectionForListService.GetInspectionItem(null, arguments.InspectionID, null);
                        }

                        if (inspectionItem == null && arguments.InspectionGroupID != null)
                        {
                            inspectionItem = await _inspectionForListService.GetInspectionItem(arguments.InspectionGroupID, null, null);
                        }

                        if (inspectionItem != null)
                        {
                            // Updates the existing row object in place, so its place in the list
                            // does not change.
                            inspection.LoadFromInspectionListItem(inspectionItem, null, _allowAddToContainer);

                            // Adds the inspection's current locations to the rows; the old
                            // locations are not removed.
                            await UpdateLocationForInspection(arguments.InspectionID, arguments.InspectionGroupID);

                            await _logService.AddLog(LogLevel.Info, "Updating Inspection List", $"List Item Found: ID / UniqueID / GroupID / GroupUniqueID ({inspection.InspectionID?.ToString() ?? "null"}/{inspection.InspectionUniqueID?.ToString() ?? "null"}/{inspection.InspectionGroupID}/{inspection.InspectionGroupUniqueID?.ToString() ?? "null"} - Inspection Updated: ID / UniqueID / GroupID / GroupUniqueID ({inspectionItem.InspectionID?.ToString() ?? "null"}/{inspectionItem.InspectionUniqueID?.ToString() ?? "null"}/{inspectionItem.InspectionGroupID?.ToString() ?? "null"}/{inspectionItem.InspectionGroupUniqueID?.ToString() ?? "null"})", LogKeyList);

                            inspectionUpdated = true;
                        }
                    }

                    // Reloads the whole list when the row could not be found or read back, e.g. a
                    // newly created inspection.
                    if (!inspectionUpdated)
                    {
                        await LoadInspectionsWithCurrentFiltering();
                    }
                }
                else
                {
                    // In-memory lists swap the edited temporary item in place and keep their
                    // order.
                    if (result.TemporaryInspection != null)
                    {
                        // Matched by the temporary inspection's unique ID; if nothing matches, the
                        // list is still rebuilt from the temporary rows.
                        var foundItem = _temporaryInspectionsList.Find(i => i.Inspection.UniqueID == result.TemporaryInspection.UniqueID);

                        if (foundItem != null)
                        {
                            var index = _temporaryInspectionsList.IndexOf(foundItem);

                            if (index >= 0)
                            {
                                _temporaryInspectionsList[index] = new InspectionListItemViewModel(result.TemporaryInspectionListItem, async listItem => await ShowContextMenu(listItem), false, false, false, false, result.TemporaryInspectionTaskGroups, result.TemporaryInspection, result.TemporaryInspectionGroup);
                            }

                            
                        }
                        // A new list object is assigned so bindings see the change, keeping the
                        // temporary order rather than sorting by ID.
                        InspectionsList = _temporaryInspectionsList.ToList();                        
                    }
                }

                // Markers are resent for the whole list without awaiting and without a cancel
                // token.
                _ = MapViewModel?.SetItemsForKey(MapInspectionMarkersKey, InspectionsList, false, false, null, null, false, null);

                if (SyncWhenDataUpdated)
                {
                    SyncStarting = true;
                    _fullSyncService.Sync(true, true, null, true);
                }
            }
        }

        /// <summary>
        /// Adds map locations for one inspection or group to the matching rows of the current list.
        /// </summary>
        private async Task UpdateLocationForInspection(int? inspectionID, int? inspectionGroupID)
        {
            // AllAssetTypes is set so the lookup is not narrowed by asset type.
            var inspectionLocations = await _inspectionForListService.GetInspectionLocations(new InspectionFilter { InspectionID = inspectionID, InspectionGroupID = inspectionGroupID, AllAssetTypes = true });
            var roadIds = inspectionLocations.Where(l => l.RoadID != null).Select(l => (int)l.RoadID).ToList();
            var allPoints = await _pointService.GetPoints(new PointFilter { RoadIds = roadIds });
            
            // Adds locations to the current list without clearing the item's old ones, so an
            // updated inspection can show its old and new positions together.
            await Task.WhenAll(inspectionLocations.Select(il => AddInspectionLocationToList(InspectionsList, il, allPoints)));
        }

        /// <summary>
        /// Opens the row menu with the user's edit permission for the row's company and contract
        /// and every asset type from the add picker groups.
        /// </summary>
        public async Task ShowContextMenu(InspectionListItemViewModel inspection)
        {
            var index = InspectionsList.IndexOf(inspection);
            _crashReportingService.RecordAction($"{nameof(InspectionViewModel)} - {nameof(ShowContextMenu)} - {index}", "InspectionViewModel");

            var editPermission = await _permissionsService.IsCompanyAndUserAllowed(inspection.CompanyId, inspection.ContractId, "Inspection", "Device - Edit Timesheets", true, false, null);

            var assetTypes = new List<AssetType>();

            // Flattens the name groups back into single asset types for the menu.
            AssetTypes.ToList().ForEach(at => assetTypes.AddRange(at.AssetTypes));

            // The menu is given the result handler and the add-asset delegate, so its actions feed
            // back into this list.
            await inspection.ShowContextMenu(JobID, CapitalWorkID, SurveillanceParentInspectionID, assetTypes, editPermission, HandleAddEditInspectionResult, AddNewAssetInspection, syncWhenDataUpdated: SyncWhenDataUpdated);
        }

        /// <summary>
        /// Index version used by the map; for example with 5 rows, index 5 or more returns without
        /// opening a menu.
        /// </summary>
        public async Task ShowContextMenu(int index)
        {
            _crashReportingService.RecordAction($"{nameof(InspectionViewModel)} - {nameof(ShowContextMenu)} - {index}", "InspectionViewModel");
            // Indexes past the end are ignored.
            if (InspectionsList.Count < index + 1)
            {
                return; // not found
            }

            await ShowContextMenu(InspectionsList[index]);
        }

        /// <summary>
        /// Returns timesheets for the given inspections, or an empty list when there are none or
        /// the user lacks permission.
        /// </summary>
        private async Task<List<TimesheetWithCompanies>> GetTimesheetsForInspection(List<Inspection> inspections, InspectionType inspectionType)
        {
            // Permission is checked against the first inspection's contract only.
            if (inspections.IsNullOrEmpty() || !await _permissionsService.IsCompanyAndUserAllowed(inspectionType?.CompanyID ?? App.CompanyID, inspections[0].ContractID, "Inspection", "Device - Edit Timesheets", true, false, null))
            {
                return new List<TimesheetWithCompanies>();
            }

            var timesheetWithCompaniesService = Mvx.IoCProvider.Resolve<ITimesheetWithCompaniesService>();

            var sourceTableIds = inspections.ConvertAll(i => i._id);

            // Only timesheets with Planned false or null are read, grouped by related unique ID.
            var loadFilter = new TimesheetWithCompaniesFilter
            {
                CompanyId = App.CompanyID,
                SourceTableName = "Inspection",
                SourceTableIds = sourceTableIds,
                Planned = new List<bool?> { false, null },
                GroupByRelatedUniqueID = true
            };

            var timesheets = await timesheetWithCompaniesService.GetList(loadFilter);
            return timesheets;
        }

        /// <summary>
        /// Builds _filter from the user's stored settings and sets the view permissions that later
        /// filter and search loads reuse.
        /// </summary>
        private async Task LoadFilteringFromSettings(List<AssetType> assetTypes)
        {
            var dbSettingsService = Mvx.IoCProvider.Resolve<IDbSettingService>();
            // The ID lists come from the "Preferred Contracts" and "Preferred Assets" settings,
            // each read with "0" as the second argument.
            var notContractIds = await dbSettingsService.GetIDList("Preferred Contracts", "0");
            var notAssetIds = await dbSettingsService.GetIDList("Preferred Assets", "0");

            // These three permission results are kept in fields; the filter page and the search
            // reuse them for later loads.
            _allowedToViewOtherCompanies = await _permissionsService.IsUserAllowedByUsersCompany("Inspection", "Device - View Inspections Assigned To Other Companies", true, null, null);
            _allowedToViewOtherCompaniesInterCompany = await _permissionsService.GetInterCompanyPermissionsForAction(App.CompanyID, null, "Inspection", "Device - View Inspections Assigned To Other Companies", true, null, null);
            _allowedToViewOtherUsers = await _permissionsService.IsUserAllowedByUsersCompany("Inspection", "Device - View Inspections Assigned To Others", true, null, null);

            var filter = new InspectionFilter();

            // The settings loader is given the asset types and the surveillance types the user may
            // view.
            await filter.LoadFromSettings(_settingsService, assetTypes, await GetSurveillanceInspectionTypes());

            filter.NotContractIds = notContractIds;
            filter.NotAssetIds = notAssetIds;
            // Only inter-company branches the user is allowed are kept as company and contract
            // pairs.
            filter.CompanyIdContractIds = _allowedToViewOtherCompaniesInterCompany.Where(branch => branch.Allowed)
                .ToList()
                .ConvertAll(branch => new CompanyIdContractId { CompanyId = branch.CompanyId, ContractId = branch.ContractId });
            // Null leaves the company unfiltered; true limits the list to the user's own company.
            filter.AssignedToMyCompany = _allowedToViewOtherCompanies ? (bool?)null : true;

            var roleId = await _dbSettingsService.GetIntValue("RoleID") ?? App.UserID;
            // The filter's stored user is kept only when the user may see others' inspections.
            filter.AssignedUserID = _allowedToViewOtherUsers ? filter.AssignedUserID : roleId;

            _filter = filter;
        }

        /// <summary>
        /// Returns the surveillance inspection types on the user's preferred contracts that the
        /// user may view.
        /// </summary>
        private async Task<List<InspectionType>> GetSurveillanceInspectionTypes()
        {
            var contracts = await _contractService.GetContracts(new ContractFilter
            {
                CompanyId = App.CompanyID,
                UserId = App.UserID,
                FilterOutNotPreferred = true
            });

            var contractIds = contracts.Select(contract => contract._id).ToList();
            var inspectionTypes = await _inspectionTypeService.GetSurveillanceInspectionTypes(contractIds);
            var surveillanceInspectionTypes = new List<InspectionType>();

            foreach (var inspectionType in inspectionTypes)
            {
                // A type passes only if viewing is allowed; a type from another company also needs
                // at least one allowed inter-company branch.
                if (await _permissionsService.IsUserAllowedByUsersCompany(null, "Device - View", false, "InspectionType", inspectionType._id))
                {
                    var branchPermissions = await _permissionsService.GetInterCompanyPermissionsForAction(App.CompanyID, null, null, "Device - View", true, "InspectionType", inspectionType._id);
                    if (inspectionType.CompanyID != App.CompanyID && !branchPermissions.Any(branch => branch.Allowed))
                    {
                        continue;
                    }

                    surveillanceInspectionTypes.Add(inspectionType);
                }
            }

            return surveillanceInspectionTypes;
        }

        private void SetSortOrder(InspectionForListSortOrder? sortOrder)
        {
            // Throws when sortOrder is null; the selected option falls back to ModifiedDate when
            // no option has this tag.
            _sortOrder = sortOrder.Value;

            // Unticks every option first, so exactly one option ends up ticked.
            SortOptionsViewModel?.OptionsList?.ForEach(ol => ol.Selected = false);
            (SortOptionsViewModel?.OptionsList?.FirstOrDefault(option => (InspectionForListSortOrder)option.Tag == sortOrder) ?? 
                    SortOptionsViewModel?.OptionsList?.FirstOrDefault(option => (InspectionForListSortOrder)option.Tag == InspectionForListSortOrder.ModifiedDate)).Selected = true;
        }

        /// <summary>
        /// Reads the stored sort order on a pool thread and applies it.
        /// </summary>
        private async Task LoadSortOrder()
        {
            await Task.Run(() =>
            {
                // A stored number with no matching option still becomes the sort order, only the
                // ticked option falls back.
                var sortOrder = (InspectionForListSortOrder)_settingsService.InspectionOrderBy;

                SetSortOrder(sortOrder);
            });
        }

        #endregion

        /// <summary>
        /// Opens the menu page with this list's HomeViewModel, leaving the map drawn.
        /// </summary>
        private async Task ShowSettings()
        {
            _crashReportingService.RecordAction("InspectionViewModel - ShowSettings", "InspectionViewModel");

            await NavigateTo<MenuViewModel, MenuViewModelArguments>(new MenuViewModelArguments { HomeViewModel = this.HomeViewModel }, false);
        }

        /// <summary>
        /// Reloads with the applied search when there is one, otherwise with the saved filter.
        /// </summary>
        private async Task LoadInspectionsWithCurrentFiltering(string loadingMessage = "Loading inspections...")
        {
            if (SearchApplied && _searchFilter != null)
            {
                await LoadInspections(_searchFilter, loadingMessage, saveFilter: false);
            }
            else
            {
                await LoadInspections(_filter, loadingMessage);
            }
        }

        /// <summary>
        /// Saves and applies a sort chosen in the sort menu; options whose Tag is not a sort order
        /// are ignored.
        /// </summary>
        private void SortOptionsViewModel_OptionSelected(object sender, OptionViewModelOptionSelectedEventArgs e)
        {
            object tag = e.SelectedOption?.Tag;

            if (tag is InspectionForListSortOrder)
            {
                InspectionForListSortOrder sortOrder = (InspectionForListSortOrder)tag;
                _sortOrder = sortOrder;

                // The choice is saved, so LoadSortOrder starts the next list with it.
                _settingsService.InspectionOrderBy = (int)_sortOrder;

                // The reload is started and not awaited.
                _ = LoadInspectionsWithCurrentFiltering();
            }
        }

        /// <summary>
        /// Sends each sync message to the handler for its type; any other type is ignored.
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

        /// <summary>
        /// Turns step counts into a fraction for the progress bar.
        /// </summary>
        private void SyncMessageProgress(SyncMessage.SyncMessageProgress progress)
        {
            // Zero total steps gives a null progress, e.g. step 3 of 12 gives 0.25.
            SyncProgress = progress.TotalSteps != 0 ? ((float)progress.CurrentStep / (float)progress.TotalSteps) : (float?)null;
            // The "starting" state ends as soon as progress rises above zero and never turns back
            // on here.
            SyncStarting = SyncStarting && (SyncProgress <= 0f);
        }

        /// <summary>
        /// With no description the info text returns to the count; otherwise it shows the sync
        /// step.
        /// </summary>
        private void SyncMessageSubProgress(SyncMessage.SyncMessageSubProgress subProgress)
        {
            if (subProgress.Description == null)
            {
                SetInfoToInspectionCount();
            }
            else
            {
                // For example "Uploading" with step 3 of 10 shows "Uploading 3 of 10", and with
                // either step value missing just "Uploading".
                InfoText = subProgress.Description + (!subProgress.CurrentStep.HasValue || !subProgress.TotalSteps.HasValue ? "" : $" {(subProgress.CurrentStep)} of {subProgress.TotalSteps}");
            }            
        }

        /// <summary>
        /// Clears the progress and starting state only for an error alert; other alerts are only
        /// recorded.
        /// </summary>
        private void SyncMessageAlert(SyncMessage.SyncAlert e)
        {
            _crashReportingService.RecordAction($"{nameof(InspectionViewModel)} - {nameof(SyncMessageAlert)} - {e?.Error}", new List<string> { nameof(InspectionViewModel), nameof(OnSyncMessage) });

            if (e.Error)
            {
                SyncProgress = null;
                SyncStarting = false;
            }
        }

        /// <summary>
        /// Only downloaded Inspection records mark the list for reloading; other record types are
        /// ignored.
        /// </summary>
        private void SyncMessageRecordDownloaded(SyncMessage.SyncRecordDownload e)
        {
            if (e.Item is Inspection)
            {
                _crashReportingService.RecordAction($"{nameof(InspectionViewModel)} - {nameof(SyncMessageRecordDownloaded)} - {e?.Item?._id}", new List<string> { nameof(InspectionViewModel), nameof(OnSyncMessage) });
                _inspectionsChangedDuringSync = true;
            }
        }

        /// <summary>
        /// Moves rows from a record's local ID to the ID the server gave it, so later lookups by ID
        /// still find them.
        /// </summary>
        private void SyncMessageRecordUploaded(SyncMessage.SyncRecordUpload e)
        {
            // Only uploads that gave the record a new server ID need the list rows moved to it.
            if (e?.NewId == e?.OriginalId)
            {
                return;
            }

            switch (e?.Item)
            {
                case InspectionGroup igroup:
                    _crashReportingService.RecordAction($"{nameof(InspectionViewModel)} - {nameof(SyncMessageRecordUploaded)} - {e?.Item?.TableName}, {e?.OriginalId}, {e?.NewId}", new List<string> { nameof(InspectionViewModel), nameof(OnSyncMessage) });
                    // Group IDs on matching rows are changed in parallel; the list object is not
                    // replaced, so no change notice is raised for it.
                    _inspectionsList?.Where(i => i.InspectionGroupID == e.OriginalId).AsParallel().ForAll(i => i.InspectionGroupID = e.NewId);
                    break;
                case Inspection inspection:
                    _crashReportingService.RecordAction($"{nameof(InspectionViewModel)} - {nameof(SyncMessageRecordUploaded)} - {e?.Item?.TableName}, {e?.OriginalId}, {e?.NewId}", new List<string> { nameof(InspectionViewModel), nameof(OnSyncMessage) });
                    _inspectionsList?.Where(i => i.InspectionID == e.OriginalId).AsParallel().ForAll(i => i.InspectionID = e.NewId);

                    // A parent saved locally then uploaded keeps the link by following its new ID.
                    if (ParentSourceTableID == e.OriginalId)
                    {
                        ParentSourceTableID = e.NewId;
                    }
                    break;
            }
        }

        /// <summary>
        /// Reloads once when the sync ends if an inspection came down, then clears the flag and
        /// resets the info text.
        /// </summary>
        private void SyncMessageFinished()
        {
            try
            {
                // The list reloads once at the end of a sync, and only if an inspection came down
                // during it.
                if (_inspectionsChangedDuringSync && _filter != null)
                {
                    _ = LoadInspectionsWithCurrentFiltering("Refreshing list after sync...");
                }

                _inspectionsChangedDuringSync = false;

                SetInfoToInspectionCount();
            }
            catch (Exception ex)
            {
                _ = _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(InspectionViewModel), $"Failed to reload inspections after sync finished", ex, _fullSyncService.LastUsedHost);
            }
        }

        /// <summary>
        /// Sets the info text to "Loading..." while the list is null, otherwise to the row count
        /// with the type name.
        /// </summary>
        private void SetInfoToInspectionCount()
        {
            if (InspectionCount == null)
            {
                InfoText = "Loading...";
            }
            else
            {
                // The count text uses the type name, with an "s" added as StringUtility decides
                // for the number.
                var words = StringUtility.WordsForNumber(InspectionCount.Value, _inspectionType?.Name ?? "inspection", "s");
                // For 3 rows of type "inspection" the text reads "3 inspections in the list", and
                // while locations load "Loading locations for 3 inspections".
                InfoText = _loadingLocations ? $"Loading locations for {InspectionCount.Value} {words.Noun}" : $"{InspectionCount.Value} {words.Noun} in the list";
            }
        }

        /// <summary>
        /// Starts location tracking while the page shows; ViewDisappearing stops it.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();
            _locationService.Start();
        }

        /// <summary>
        /// Also closes any open overlay, so it is shut when the page comes back.
        /// </summary>
        public override void ViewDisappearing()
        {
            base.ViewDisappearing();
            _locationService.Stop();

            ShowingFilterMenu = false;
            ShowingAssetTypeList = false;
        }

        /// <summary>
        /// Explicit interface version that forwards to the private close action.
        /// </summary>
        Task IClosableViewModel.CloseCommandAction()
        {
            return CloseCommandAction();
        }

        /// <summary>
        /// Asks the user to confirm the ticked rows and closes the page with them as the result;
        /// declining leaves the page open.
        /// </summary>
        private async Task ConfirmSelectedInspections()
        {
            _crashReportingService.RecordAction($"JobViewModel - {nameof(ConfirmSelectedInspections)}", "JobViewModel");

            // Only rows with an inspection ID are returned, so selected unsaved rows are dropped.
            var selectedInspections = InspectionsList.Where(i => i.Selected && i.InspectionID != null).ToList();

            // For example 1 selected row gives "inspection", 2 give "inspections".
            var descriptor = selectedInspections.Count == 1 ? "" : "s";

            var message = $"Are you sure you want to add the {selectedInspections.Count} selected inspection{descriptor}?";

            if (ContainerSearch)
            {
                message = $"Are you sure you want to add the {ChildItemTypeName} to the {selectedInspections.Count} selected custom module{descriptor}?";
            }

            var userConfirmed = await _userDialogService.ConfirmAsync(message);

            if (!userConfirmed)
            {
                return;
            }

            // The selected rows go back to the page that opened this one.
            await _navigationService.Close(this, new InspectionViewModelResult
            {
                SelectedInspections = selectedInspections
            });
        }

        #region Public Commands & Actions

        /// <summary>
        /// Each command property makes a new command object whenever it is read.
        /// </summary>
        public ICommand AssetTypeSelectedCommand => new MvxAsyncCommand<AssetTypeGroupedByName>(AddNewInspectionForAssetType);

        public ICommand ShowMapView => new MvxAsyncCommand(() => ShowMap(true));

        public ICommand ShowListView => new MvxAsyncCommand(() => ShowMap(false));

        public ICommand AddNewInspectionCommand => new MvxAsyncCommand(AddNewInspection);

        public ICommand AddNewInspectionForAssetTypeCommand => new MvxAsyncCommand<AssetTypeGroupedByName>(AddNewInspectionForAssetType);

        public ICommand HideOverlayCommand => new MvxCommand(HideOverlayAction);

        /// <summary>
        /// Raises ShowSortOptions for the view, which shows the sort menu itself.
        /// </summary>
        public ICommand ShowSortOptionsCommand => new MvxCommand(() => ShowSortOptions?.Invoke(this, new EventArgs()));

        public event EventHandler ShowSortOptions;

        /// <summary>
        /// Toggles the filter menu, but only opens it when filter and search are enabled.
        /// </summary>
        public ICommand FilterCommand => new MvxCommand(() => ShowingFilterMenu = FilterSearchEnabled && !ShowingFilterMenu);

        public ICommand OpenInspectionFilterCommand => new MvxAsyncCommand(OpenInspectionFilterCommandAction);

        public ICommand OpenInspectionSearchCommand => new MvxAsyncCommand(OpenInspectionSearchCommandAction);

        public ICommand ConfirmSelectedInspectionsCommand => new MvxAsyncCommand(ConfirmSelectedInspections);

        public ICommand ClearSearchCommand => new MvxAsyncCommand(ClearSearchCommandAction);

        public ICommand InspectionEditIndexCommand => new MvxAsyncCommand<int>(OpenInspection);

        public ICommand InspectionEditObjectCommand => new MvxAsyncCommand<InspectionListItemViewModel>(OpenInspection);

        public ICommand SettingsCommand => new MvxAsyncCommand(ShowSettings);

        public ICommand CloseCommand => new MvxAsyncCommand(CloseCommandAction);

        public ICommand StartSyncCommand => new MvxCommand(StartSyncCommandAction);

        public MvxAsyncCommand<InspectionListItemViewModel> InspectionMenuByObjectCommand => new MvxAsyncCommand<InspectionListItemViewModel>(ShowContextMenu);

        #endregion

        #region Public Bindable Properties

        /// <summary>
        /// Read-only view of the type resolved in Prepare, null when there is none.
        /// </summary>
        public InspectionType InspectionType => _inspectionType;

        /// <summary>
        /// True only for a named parent table with no parent ID yet, i.e. a parent not yet saved.
        /// </summary>
        public bool KeepRowsInMemory => !string.IsNullOrWhiteSpace(_parentSourceTableName) && _parentSourceTableID == null;

        /// <summary>
        /// Name groups offered in the add picker; LoadAssetTypes replaces their items.
        /// </summary>
        public MvxObservableCollection<AssetTypeGroupedByName> AssetTypes
        {
            get => _assetTypes;
            set => SetProperty(ref _assetTypes, value);
        }

        /// <summary>
        /// Only this class sets the map; it stays null when the map tab is off.
        /// </summary>
        public MapViewModel MapViewModel
        {
            get => _mapViewModel;
            private set => SetProperty(ref _mapViewModel, value);
        }

        public HomeViewModel HomeViewModel { get; set; }

        /// <summary>
        /// Toggles a row's selection in multi-select mode and refreshes the confirm button.
        /// </summary>
        private void InspectionSelectedCommandAction(int index)
        {
            _crashReportingService.RecordAction($"{nameof(JobViewModel)} - {nameof(InspectionSelectedCommandAction)} - {index}", "JobViewModel");
            // Count >= index lets index equal Count through, which throws on the lookup below.
            if (InspectionsList?.Count >= index && MultiSelect)
            {
                InspectionsList[index].Selected = !InspectionsList[index].Selected;
                RaisePropertyChanged<bool>(() => ConfirmButtonVisible);
            }
        }

        /// <summary>
        /// True once at least one row is ticked; raised only from InspectionSelectedCommandAction.
        /// </summary>
        public bool ConfirmButtonVisible => (InspectionsList?.Count(j => j.Selected) ?? 0) > 0;

        /// <summary>
        /// Also raises ShowingOverlay, since that depends on this flag.
        /// </summary>
        public bool ShowingAssetTypeList
        {
            get => _showingAssetList;
            set
            {
                SetProperty(ref _showingAssetList, value);
                RaisePropertyChanged(() => ShowingOverlay);
            }
        }

        public bool ShowFilterButton
        {
            get => _showFilterButton;
            set => SetProperty(ref _showFilterButton, value);
        }

        public bool ShowingFilterMenu
        {
            get => _showingFilterMenu;
            set
            {
                SetProperty(ref _showingFilterMenu, value);
                RaisePropertyChanged(() => ShowingOverlay);
            }
        }

        public bool ShowingOverlay => ShowingAssetTypeList || ShowingFilterMenu;

        public bool FilterSearchEnabled { get => _filterSearchEnabled; set => SetProperty(ref _filterSearchEnabled, value); }

        /// <summary>
        /// Replacing the list raises a change notice; changes made to items inside it do not pass
        /// through here.
        /// </summary>
        public List<InspectionListItemViewModel> InspectionsList
        {
            get => _inspectionsList;
            set => SetProperty(ref _inspectionsList, value);
        }

        /// <summary>
        /// Derived from the list and raising no change notice of its own; null while the list is
        /// null, which SetInfoToInspectionCount shows as "Loading...".
        /// </summary>
        public int? InspectionCount => InspectionsList?.Count;

        public string InfoText
        {
            get => _infoText;
            set => SetProperty(ref _infoText, value);
        }

        /// <summary>
        /// Each add setter also raises AddNewInspectionEnabled, which is true when either kind of
        /// add is allowed.
        /// </summary>
        public bool AddNewAssetInspectionEnabled
        {
            get => _addNewAssetInspectionEnabled;
            set
            {
                SetProperty(ref _addNewAssetInspectionEnabled, value);
                RaisePropertyChanged(() => AddNewInspectionEnabled);
            }
        }

        public bool AddNewModuleEnabled
        {
            get => _addNewModuleEnabled;
            set
            {
                SetProperty(ref _addNewModuleEnabled, value);
                RaisePropertyChanged(() => AddNewInspectionEnabled);
            }
        }

        public bool AddNewInspectionEnabled => AddNewAssetInspectionEnabled || AddNewModuleEnabled;

        public bool NavigateBackButton
        {
            get => _navigateBackButton;
            set => SetProperty(ref _navigateBackButton, value);
        }

        public bool OwnsNavigationButtons { get => _ownsNavigationButtons; set => SetProperty(ref _ownsNavigationButtons, value); }

        private bool _navigateBackButton;
        private int? _jobID;
        private int? _capitalWorkID;
        private int? _surveillanceParentInspectionID;
        private int? _contractID;
        private int? _regionID;
        private string _parentSourceTableName;
        private string _parentSourceTableUniqueID;
        private int? _parentSourceTableID;

        public int? JobID
        {
            get => _jobID;
            set => SetProperty(ref _jobID, value);
        }

        public int? CapitalWorkID
        {
            get => _capitalWorkID;
            set => SetProperty(ref _capitalWorkID, value);
        }

        public int? SurveillanceParentInspectionID
        {
            get => _surveillanceParentInspectionID;
            set => SetProperty(ref _surveillanceParentInspectionID, value);
        }

        public int? ContractID
        {
            get => _contractID;
            set => SetProperty(ref _contractID, value);
        }

        public int? RegionID
        {
            get => _regionID;
            set => SetProperty(ref _regionID, value);
        }

        public string ParentSourceTableName
        {
            get => _parentSourceTableName;
            set => SetProperty(ref _parentSourceTableName, value);
        }

        public string ParentSourceTableUniqueID
        {
            get => _parentSourceTableUniqueID;
            set => SetProperty(ref _parentSourceTableUniqueID, value);
        }

        /// <summary>
        /// Also raises KeepRowsInMemory; once a parent ID is set the list stops keeping rows in
        /// memory.
        /// </summary>
        public int? ParentSourceTableID
        {
            get => _parentSourceTableID;
            set
            {
                SetProperty(ref _parentSourceTableID, value);
                RaisePropertyChanged(() => KeepRowsInMemory);
            }
        }

        public OptionViewModel SortOptionsViewModel
        {
            get => _sortOptionsViewModel;
            set => SetProperty(ref _sortOptionsViewModel, value);
        }

        /// <summary>
        /// Also raises SyncProgressPercentage so the percentage text follows the bar.
        /// </summary>
        public float? SyncProgress
        {
            get { return _syncProgress; }
            set
            {
                SetProperty(ref _syncProgress, value);
                RaisePropertyChanged(() => SyncProgressPercentage);
            }
        }

        /// <summary>
        /// 0.25 gives 25; the cast drops any fraction.
        /// </summary>
        public int? SyncProgressPercentage => SyncProgress == null ? (int?)null : (int)(SyncProgress.Value * 100);

        /// <summary>
        /// True from the moment a sync is started until progress rises above zero or an error alert
        /// arrives.
        /// </summary>
        public bool SyncStarting
        {
            get { return _syncStarting; }
            set { SetProperty(ref _syncStarting, value); }
        }

        /// <summary>
        /// Fixed text shown while SyncStarting is true.
        /// </summary>
        public string SyncMessage => "Starting sync";

        public string HeaderText { get => _headerText; set => SetProperty(ref _headerText, value); }

        public bool SearchApplied
        {
            get => _searchApplied;
            set => SetProperty(ref _searchApplied, value);
        }

        public bool InspectionForms
        {
            get => _inspectionForms;
            set => SetProperty(ref _inspectionForms, value);
        }

        public bool ShowingMap
        {
            get => _mapShowing;
            set => SetProperty(ref _mapShowing, value);
        }

        public bool MapEnabled
        {
            get => _mapEnabled;
            set => SetProperty(ref _mapEnabled, value);
        }

        /// <summary>
        /// Prepare also writes the backing field directly, which bypasses this setter's notice.
        /// </summary>
        public DatabaseValue.InspectionTypeCategory? InspectionTypeCategory
        {
            get => _inspectionTypeCategory;
            set => SetProperty(ref _inspectionTypeCategory, value);
        }

        public bool SyncWhenBrowsingLists
        {
            get => _syncWhenBrowsingLists;
            set => SetProperty(ref _syncWhenBrowsingLists, value);
        }

        public bool SyncWhenDataUpdated
        {
            get => _syncWhenDataUpdated;
            set => SetProperty(ref _syncWhenDataUpdated, value);
        }


        private bool _searchApplied;
        private OptionViewModel _sortOptionsViewModel;
        private float? _syncProgress;
        private bool _syncStarting;
        private string _headerText;
        private bool _inspectionForms;
        private bool _mapShowing;
        private bool _mapEnabled;
        private DatabaseValue.InspectionTypeCategory? _inspectionTypeCategory;
        private bool _syncWhenBrowsingLists;
        private bool _syncWhenDataUpdated;
        private MvxObservableCollection<AssetTypeGroupedByName> _assetTypes = new MvxObservableCollection<AssetTypeGroupedByName>();
        private bool _showingAssetList;
        private bool _showFilterButton;
        private bool _showingFilterMenu;
        private bool _filterSearchEnabled;
        private List<InspectionListItemViewModel> _temporaryInspectionsList;
        private List<InspectionListItemViewModel> _inspectionsList;
        private string _infoText;
        private bool _addNewAssetInspectionEnabled;
        private bool _addNewModuleEnabled;
        private string _multiSelectHeaderTitle;
        private string _multiSelectConfirmText;
        private bool _containerSearch;
        private string _childItemTypeName;
        private bool _disableMapTab;
        private bool _multiSelect;
        private MapViewModel _mapViewModel;
        #endregion

        /// <summary>
        /// Reads both sync settings from the database, each defaulting to true.
        /// </summary>
        public async Task UpdateSyncSettings()
        {
            SyncWhenBrowsingLists = await _dbSettingsService.GetBooleanValue("Sync When Browsing Lists", true);
            SyncWhenDataUpdated = await _dbSettingsService.GetBooleanValue("Sync When Data Updated", true);
        }

        /// <summary>
        /// Saves the camera under LogKey for the next Prepare to restore; does nothing without a
        /// map.
        /// </summary>
        public async Task SaveMapCamera()
        {
            if (MapViewModel == null)
            {
                return;
            }

            await MapViewModel.SaveCameraSetting(LogKey);
        }

        public string MultiSelectHeaderTitle
        {
            get => _multiSelectHeaderTitle;
            set => SetProperty(ref _multiSelectHeaderTitle, value);
        }

        public string MultiSelectConfirmText
        {
            get => _multiSelectConfirmText;
            set => SetProperty(ref _multiSelectConfirmText, value);
        }

        public bool ContainerSearch
        {
            get => _containerSearch;
            set => SetProperty(ref _containerSearch, value);
        }

        public string ChildItemTypeName
        {
            get => _childItemTypeName;
            set => SetProperty(ref _childItemTypeName, value);
        }

        public bool DisableMapTab
        {
            get => _disableMapTab;
            set => SetProperty(ref _disableMapTab, value);
        }

        /// <summary>
        /// Also raises NavigateBackButton so the back-button binding reads it again.
        /// </summary>
        public bool MultiSelect
        {
            get => _multiSelect;
            set
            {
                SetProperty(ref _multiSelect, value);
                RaisePropertyChanged(() => NavigateBackButton);
            }
        }

        /// <summary>
        /// These three are only stored from the arguments and passed on when a parented module is
        /// added.
        /// </summary>
        public NextID NextNewInspectionGroupID { get; set; }
        public NextID NextNewInspectionID { get; set; }
        public NextID NextNewInspectionActionID { get; set; }
    }
}
