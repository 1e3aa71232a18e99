/*
 * Hosts the editor for one inspection as a set of tabs: a details tab driven by a child
 * EditInspectionViewModel, a documents list, and timesheet and planned-resources lists that are
 * added only when contract data and permissions allow them. Prepare stores the navigation
 * arguments and may start location tracking. Initialize then builds, or after a restore from a
 * saved bundle waits for, the child view models, wires the editor's events and loads tasks and
 * documents. Messenger subscriptions keep tracking lines and in-memory ids current while the
 * screen is open. Grouping saves the new inspection, its route companions and their actions, and
 * Close saves or discards the edits and returns a result to the caller.
 */
using Acr.UserDialogs;
using NormeTix.Data;
using NormeTix.Data.DataServices.AssetWithContractRoads;
using NormeTix.Data.DataServices.Classifications;
using NormeTix.Data.DataServices.Councils;
using NormeTix.Data.DataServices.ContractReferences;
using NormeTix.Data.DataServices.InspectionList;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Location;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Pluralize.NET;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using static NormeTix.ViewModels.EditInspectionViewModel;
using static NormeTix.ViewModels.EditSingleInspectionViewModel;

#nullable enable

namespace NormeTix.ViewModels
{
    /// <summary>
    /// The result returned through the navigation service carries pausing, completing, changed,
    /// jump-to-map, non-primary inspections and job-update flags back to the view model that opened
    /// this one.
    /// </summary>
    public class EditSingleInspectionViewModel : MvxViewModel<EditSingleInspectionViewModelArguments, EditSingleInspectionViewModelResult>, IClosableViewModel
    {
        /// <summary>
        /// Captions returned by StartButtonText, StopButtonText and CompleteButtonText.
        /// StopButtonVisible treats an empty caption as hidden, so the stop button shows only when
        /// one of these strings is returned.
        /// </summary>
        private const string StatusButtonStart = "START";
        private const string StatusButtonCancel = "CANCEL";
        private const string StatusButtonComplete = "COMPLETE";
        private const string StatusButtonResume = "RESUME";
        private const string StatusButtonPause = "PAUSE";
        private const string StatusButtonSave = "SAVE";

        /// <summary>
        /// Set by Prepare on normal navigation or by ReloadFromBundle on a restore. Initialize
        /// reads every field copy and the editor's arguments from it, so one of those must run
        /// first.
        /// </summary>
        private EditSingleInspectionViewModelArguments _parameter = null!;
        /// <summary>
        /// True from ReloadFromBundle until the next Initialize. While true, Initialize waits for
        /// the existing editor and document list instead of constructing new ones and rewiring
        /// their events.
        /// </summary>
        private bool _reloadingFromStasis = false;

        /// <summary>
        /// Documents added while the inspection has no saved id. SaveNewDocuments links each one to
        /// the editor's current inspection and then empties the list.
        /// </summary>
        private readonly List<Document> _unlinkedDocuments = new List<Document>();

        /// <summary>
        /// Raised by ShowAlerts after the alerts screen returns, so a listener can refresh its
        /// alert indicator.
        /// </summary>
        public event EventHandler? AlertsUpdated;

        /// <summary>
        /// Raised each time the editor reports Initialised, after the timesheet tabs have been set
        /// up for it.
        /// </summary>
        public event EventHandler? DetailTabInitialized;

        /// <summary>
        /// DETAILS is added first and DOCUMENTS second. Timesheet and planned-resources tabs are
        /// inserted after them by SetupTimesheetTabs and AddTimesheetRelatedTab.
        /// </summary>
        public MvxObservableCollection<TabViewModel> Tabs { get; set; } = new MvxObservableCollection<TabViewModel>();

        /// <summary>
        /// Carries only the valid flag; the message itself is exposed through InvalidMessage and
        /// InvalidDisplayed.
        /// </summary>
        public event EventHandler<ValidationEventArgs>? Validated;

        /// <summary>
        /// Raised from the SelectedTabIndex setter, and only the first time a given tab's content
        /// is loaded.
        /// </summary>
        public event EventHandler<TabChangedEventArgs>? TabChangedEvent;

        #region Field Copies
        /// <summary>
        /// Copied from the arguments in Initialize. The contract's id is passed when saving route
        /// inspections, falling back to 0 when there is no contract.
        /// </summary>
        private Contract? _contract = null!;
        private InspectionType? _inspectionType = null!;
        /// <summary>
        /// Inspection types used when creating route inspections. During grouping it can be
        /// replaced per road by the route-road types in the arguments.
        /// </summary>
        private List<int>? _otherInspectionTypeIds = null!;
        /// <summary>
        /// True until EditInspectionViewModel_CreateInspectionGroup has saved the inspection. It
        /// decides whether added documents wait in _unlinkedDocuments, whether timesheet tabs are
        /// held back, and which branch Close takes.
        /// </summary>
        private bool _newInspection;
        private InspectionRouteRoad? _inspectionRouteRoad = null!;
        private InspectionGroup? _inspectionGroup = null!;
        /// <summary>
        /// Other primary inspections of the group; Initialize replaces a missing list with an empty
        /// one. Both grouping and pausing loop over it, and sync uploads rewrite its inspection
        /// ids.
        /// </summary>
        private List<InspectionWithRouteRoad>? _otherInspectionsInGroup = null!;
        /// <summary>
        /// Grows with the inspections created during grouping and is handed back in every close
        /// result, so the caller learns about them.
        /// </summary>
        private List<Inspection> _nonPrimaryInspectionsInGroup = null!;
        /// <summary>
        /// The editor that asked for a job while several asset types exist; the asset type chosen
        /// from the overlay is passed to it.
        /// </summary>
        private EditInspectionViewModel _addJobToInspection = null!;
        /// <summary>
        /// Callback waiting for the asset type picked from the overlay list.
        /// AddJobToAssetTypeCommandAction runs it once and then clears it.
        /// </summary>
        private Action<AssetTypeGroupedByName?> _callbackForJobOnAction = null!;
    #endregion

        #region Repository and Service Declarations
        private readonly IAppInfoService _appInfoService;
        private readonly IReadableRepositoryAsync<CompanyContract> _companyContractRepository;
        private readonly IWritableRepositoryAsync<ContractDocument> _contractDocumentRepository;
        private readonly IContractReferenceService _contractReferenceService;
        private readonly ICrashReportingService _crashReportingService;
        private readonly ICouncilService _councilService;
        private readonly IWritableRepositoryAsync<InspectionAction> _inspectionActionRepository;
        private readonly IWritableRepositoryAsync<InspectionActionReferenceItem> _inspectionActionReferenceItemRepository;
        private readonly IReadableRepositoryAsync<InspectionTask> _inspectionTaskRepository;
        private readonly IWritableRepositoryAsync<InspectionDocument> _inspectionDocumentRepository;
        private readonly IWritableRepositoryAsync<InspectionGroup> _inspectionGroupRepository;
        private readonly IInspectionService _inspectionService;
        private readonly IWritableRepositoryAsync<InspectionStatus_> _inspectionStatusRepository;
        private readonly ILocationTrackingService _locationTrackingService;
        private readonly ILogService _logService;
        private readonly IMvxMessenger _messenger;
        private readonly MvxSubscriptionToken _locationMessageToken;
        /// <summary>
        /// Token for the sync subscription made in Initialize. Holding it in a field keeps the
        /// MvvmCross subscription alive for as long as this view model lives.
        /// </summary>
        private MvxSubscriptionToken _syncMessageSubscription = null!;
        private readonly IMvxNavigationService _navigationService;
        private readonly IPermissionsService _permissionsService;
        private readonly IPointService _pointService;
        private readonly IReadableRepositoryAsync<SystemUser> _systemUserRepository;
        private readonly IReadableRepositoryAsync<SystemUserContract> _systemUserContractRepository;
        private readonly IReadableRepositoryAsync<SystemUserCouncil> _systemUserCouncilRepository;
        private readonly ITerminologyService _termService;
        private readonly IUserDialogs _userDialogService;
        private readonly IAssetWithContractRoadService _assetWithContractRoadService;
        private readonly IClassificationService _classificationService;
        private readonly IInspectionForListService _inspectionForListService;
        private readonly IReadableRepositoryAsync<Asset> _assetRepository;
        private readonly IReadableRepositoryAsync<AssetType> _assetTypeRepository;
        private readonly IReadableRepositoryAsync<ContractAssetType> _contractAssetTypeRepository;
        #endregion

        /// <summary>
        /// Dependencies come from the IoC container. The constructor only stores them and
        /// subscribes to location messages; all loading happens in Initialize.
        /// </summary>
        public EditSingleInspectionViewModel(IAppInfoService appInfoService,
            IReadableRepositoryAsync<CompanyContract> companyContractRepository,
            IWritableRepositoryAsync<ContractDocument> contractDocumentRepository,
            IContractReferenceService contractReferenceService,
            ICrashReportingService crashReportingService,
            ICouncilService councilService,
            IWritableRepositoryAsync<InspectionAction> inspectionActionRepository,
            IWritableRepositoryAsync<InspectionActionReferenceItem> inspectionActionReferenceItemRepository,
            IWritableRepositoryAsync<InspectionDocument> inspectionDocumentRepository,
            IWritableRepositoryAsync<InspectionGroup> inspectionGroupRepository,
            IWritableRepositoryAsync<InspectionStatus_> inspectionStatusRepository,
            IInspectionService inspectionService,
            IReadableRepositoryAsync<InspectionTask> inspectionTaskRepository,
            ILocationTrackingService locationTrackingService,
            ILogService logService,
            IMvxMessenger messenger,
            IMvxNavigationService navigationService,
            IPermissionsService permissionsService,
            IPointService pointService,
            IReadableRepositoryAsync<SystemUser> systemUserRepository,
            IReadableRepositoryAsync<SystemUserContract> systemUserContractRepository,
            IReadableRepositoryAsync<SystemUserCouncil> systemUserCouncilRepository,
            ITerminologyService termService,
            IUserDialogs userDialogService,
            IAssetWithContractRoadService assetWithContractRoadService,
            IClassificationService classificationService,
            IInspectionForListService inspectionForListService,
            IReadableRepositoryAsync<Asset> assetRepository,
            IReadableRepositoryAsync<AssetType> assetTypeRepository,
            IReadableRepositoryAsync<ContractAssetType> contractAssetTypeRepository)
        {
            _appInfoService = appInfoService;
            _companyContractRepository = companyContractRepository;
            _contractDocumentRepository = contractDocumentRepository;
            _contractReferenceService = contractReferenceService;
            _crashReportingService = crashReportingService;
            _councilService = councilService;
            _inspectionActionRepository = inspectionActionRepository;
            _inspectionActionReferenceItemRepository = inspectionActionReferenceItemRepository;
            _inspectionDocumentRepository = inspectionDocumentRepository;
            _inspectionGroupRepository = inspectionGroupRepository;
            _inspectionService = inspectionService;
            _inspectionStatusRepository = inspectionStatusRepository;
            _inspectionTaskRepository = inspectionTaskRepository;
            _locationTrackingService = locationTrackingService;
            _logService = logService;
            _navigationService = navigationService;
            _permissionsService = permissionsService;
            _pointService = pointService;
            _systemUserRepository = systemUserRepository;
            _systemUserContractRepository = systemUserContractRepository;
            _systemUserCouncilRepository = systemUserCouncilRepository;
            _termService = termService;
            _userDialogService = userDialogService;
            _messenger = messenger;
            _assetWithContractRoadService = assetWithContractRoadService;
            _classificationService = classificationService;
            _inspectionForListService = inspectionForListService;
            _assetRepository = assetRepository;
            _assetTypeRepository = assetTypeRepository;
            _contractAssetTypeRepository = contractAssetTypeRepository;
            // This subscription lives from construction until Close unsubscribes it. Closing by
            // any other path leaves it active.
            _locationMessageToken = _messenger.Subscribe<LocationTrackingService.LocationMessage>(OnLocationMessage);
        }

        /// <summary>
        /// Keeps the arguments for Initialize, which copies its fields out of them and also
        /// prepares the child editor with the same object.
        /// </summary>
        public override void Prepare(EditSingleInspectionViewModelArguments parameter)
        {
            _parameter = parameter;

            // Start location tracking if needed.
            if (parameter.InspectionTrackingEnabled)
            {
                // Tracking starts during Prepare, before Initialize, so location messages can
                // arrive before the editor exists; UpdateStatusAndTrackingLines returns early in
                // that case.
                _locationTrackingService.Start();
            }
        }

        /// <summary>
        /// The whole body runs inside one try block. Any failure is logged as critical and shown as
        /// an alert instead of propagating, so the screen may stay open with only some tabs built.
        /// </summary>
        public override async Task Initialize()
        {
            try
            {
                await base.Initialize();

                // The loading dialog stays up until the using block ends, covering tab setup,
                // document loading, task loading and any copying of task values.
                using (_userDialogService.Loading("Loading..."))
                {
                    // The null-conditional reads yield null values, or empty lists for the two
                    // group lists, when no arguments were stored.
                    _contract = _parameter?.Contract;
                    _inspectionGroup = _parameter?.InspectionGroup;
                    _otherInspectionsInGroup = _parameter?.OtherPrimaryInspectionsInGroup ?? new List<InspectionWithRouteRoad>();
                    _nonPrimaryInspectionsInGroup = _parameter?.NonPrimaryInspectionsInGroup ?? new List<Inspection>();
                    _inspectionType = _parameter?.InspectionType;
                    _inspectionRouteRoad = _parameter?.InspectionRouteRoad;
                    _otherInspectionTypeIds = _parameter?.OtherInspectionTypeIds;
                    // A missing flag counts as an existing inspection.
                    _newInspection = _parameter?.NewInspection ?? false;

                    // A new subscription is made on every Initialize. Its handler, OnSyncMessage,
                    // only reacts to uploaded records.
                    _syncMessageSubscription = _messenger.Subscribe<SyncMessage>(OnSyncMessage);

                    // A restored view model keeps the existing editor and waits for it, instead of
                    // building and wiring a new one.
                    if (!_reloadingFromStasis)
                    {
                        // Built through the IoC container so its own dependencies are injected. It
                        // is prepared with this view model's arguments before any handler is
                        // attached.
                        EditInspectionViewModel = Mvx.IoCProvider.IoCConstruct<EditInspectionViewModel>();
                        EditInspectionViewModel.Prepare(_parameter);
                        // Both job hooks send the asset-type choice through this view model's
                        // overlay list when more than one job asset type exists.
                        EditInspectionViewModel.SelectAssetTypeForJob = Inspection_AssetTypeForJob;
                        EditInspectionViewModel.TrackingEnabled = _parameter.InspectionTrackingEnabled;
                        EditInspectionViewModel.AddInspectionJob += Inspection_AddInspectionJob;
                        EditInspectionViewModel.EnableBackButton += EditInspectionViewModel_EnableBackButton;
                        EditInspectionViewModel.DisableBackButton += EditInspectionViewModel_DisableBackButton;
                        EditInspectionViewModel.JobAddedToInspection += EditInspectionViewModel_JobAddedToInspection;

                        EditInspectionViewModel.Validated += EditInspectionViewModel_Validated;
                        EditInspectionViewModel.StatusChanged += EditInspectionViewModel_StatusChanged;
                        EditInspectionViewModel.UpdateMapButtonVisibility += EditInspectionViewModel_UpdateMapButtonVisibility;
                        // These are assigned delegates rather than events, so assigning replaces
                        // any earlier handler and only this view model's methods run when the
                        // editor calls them.
                        EditInspectionViewModel.CreateInspectionGroupAction = EditInspectionViewModel_CreateInspectionGroup;
                        EditInspectionViewModel.PauseOtherInspectionsInGroupAction = EditInspectionViewModel_PauseOtherInspectionsInGroup;
                        // The close request carries its reason: a Paused status closes as pausing
                        // and a Completed status closes as completing.
                        EditInspectionViewModel.MayCloseInspection += async (object? sender, EditInspectionViewModel.CloseInspectionEventArgs args) =>
                        {
                            if (args.Close)
                            {
                                await Close(false, args.InspectionStatus == DatabaseValue.InspectionStatus.Paused, args.InspectionStatus == DatabaseValue.InspectionStatus.Completed);
                            }
                        };
                        // Showing the map closes this screen with jumpToMap set and neither
                        // pausing nor completing.
                        EditInspectionViewModel.ShowOnMap += async (object? sender, EventArgs args) =>
                        {
                            await Close(true, false, false);
                        };
                    }
                    else
                    {
                        // Restored view models keep the editor built before the state was saved.
                        // If it is still null after the wait, the subscription on the next line
                        // fails and the catch block reports the load failure.
                        await FuncExtensions.WaitUntilTrue(() => EditInspectionViewModel != null, 5);
                    }

                    // Subscribed on both paths so a restored editor also reloads documents and
                    // timesheet tabs when initialised.
                    EditInspectionViewModel.Initialised += async (object? sender, System.EventArgs e) =>
                    {
                        // The document reload is not awaited, so timesheet tab setup is not held
                        // up by it.
                        TaskExtensions.DoNotAwait(ReloadDocuments());
                        await SetupTimesheetTabs();
                        DetailTabInitialized?.Invoke(this, new System.EventArgs());
                    };
                    // DETAILS sits at index 0; ShowTabs counts any tab beyond it.
                    Tabs.Add(new TabViewModel { Title = "DETAILS", ViewModel = EditInspectionViewModel });

                    if (_reloadingFromStasis == false)
                    {
                        // This first document list cannot add and has no sections. ReloadDocuments
                        // prepares it again with real sections once a contract and an inspection
                        // type are known.
                        DocumentListViewModel = new DocumentListViewModel();
                        DocumentListViewModel.Prepare(new DocumentListViewModelArguments
                        {
                            CanAdd = false,
                            DocumentSections = new List<DocumentListViewModelArgumentsSection> { },
                            PostAddDocument = document => Task.Run(() => _unlinkedDocuments.Add(document))
                        });
                    }
                    else
                    {
                        await FuncExtensions.WaitUntilTrue(() => DocumentListViewModel != null, 2);
                    }

                    // DOCUMENTS is added on both paths, so it always sits directly after DETAILS
                    // at index 1.
                    Tabs.Add(new TabViewModel { Title = "DOCUMENTS", ViewModel = DocumentListViewModel, UseAlternateContentParent = true });

                    if (!_reloadingFromStasis)
                    {
                        // Two separate list instances, one for timesheets and one for planned
                        // resources. Neither becomes a tab until SetupTimesheetTabs finds
                        // timesheet types and permissions for it.
                        TimesheetListViewModel = new TimesheetListViewModel();
                        PlannedResourcesViewModel = new TimesheetListViewModel();
                    }

                    // The flag is cleared so that any later Initialize builds its child view
                    // models afresh.
                    _reloadingFromStasis = false;
                    // Awaited here so the documents tab has its sections before the tabs are
                    // shown, unlike the fire-and-forget reload in the Initialised handler.
                    await ReloadDocuments();
                    // Notifies the view now that DETAILS and DOCUMENTS are both present, so Count
                    // is 2 and ShowTabs is true.
                    await RaisePropertyChanged(() => ShowTabs);
                    // _selectedTabIndex starts at -1, so setting 0 is a real change: it loads the
                    // DETAILS content and raises TabChangedEvent.
                    SelectedTabIndex = 0;
                    await EditInspectionViewModel.LoadTasksAndActionsForInspection(_parameter.NewInspection, null);
                    if (_parameter.NewInspection)
                    {
                        // Contract reference values are applied only for new inspections and only
                        // after the tasks they fill have loaded.
                        await EditInspectionViewModel.ApplyContractReferenceValues(0);
                    }
                    // Task values from another inspection are applied after tasks load, so the
                    // actions they fill exist.
                    if (_parameter.CopyTaskValuesFromInspectionId != null)
                    {
                        // The cast is safe because the null check above has already passed.
                        int copyTasksFromInspectionId = (int)_parameter.CopyTaskValuesFromInspectionId;
                        await EditInspectionViewModel.SetTaskValuesFromInspection(copyTasksFromInspectionId, _parameter.CopyTaskValuesFromInspectionUniqueId);
                    }
                    // Button bindings are refreshed after loading so they read the loaded status
                    // and category.
                    UpdateButtons();
                }
            }
            catch (Exception ex)
            {
                // The sync service is resolved only on this failure path; its last used host is
                // attached to the server log entry.
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditSingleInspectionViewModel), $"Failed to open {_parameter?.Inspection?._id}/{_parameter?.Inspection?.UniqueID}", ex, fullSyncService.LastUsedHost, true);
                await _userDialogService.AlertAsync("We were unable to load your inspection details, please try again.");
            }
        }

        /// <summary>
        /// The map button's visibility feeds StatusAndMapButtonsVisible, so all three dependent
        /// properties are raised together.
        /// </summary>
        private void EditInspectionViewModel_UpdateMapButtonVisibility(object? sender, System.EventArgs e)
        {
            RaisePropertyChanged(() => MapButtonApplies);
            RaisePropertyChanged(() => StatusButtonsVisible);
            RaisePropertyChanged(() => StatusAndMapButtonsVisible);
        }

        /// <summary>
        /// Recorded so the close result reports JobsUpdated to the caller.
        /// </summary>
        private void EditInspectionViewModel_JobAddedToInspection(object sender, InspectionMapViewModel.JobAddedToInspectionEventArgs e)
        {
            _jobsUpdated = true;
        }

        /// <summary>
        /// These three caches stay null until the first location update fills them. Once filled,
        /// they are never reloaded for the life of this view model.
        /// </summary>
        List<Inspection> _allInspectionsInGroup = null!;
        List<Point> _allPointsInRoute = null!;
        List<InspectionLocation> _allInspectionLocations = null!;
        public bool _jobsUpdated = false;
        /// <summary>
        /// Reloads the editor's inspection with its latest status and redraws its tracking lines.
        /// Location messages trigger it through OnLocationMessage.
        /// </summary>
        private async Task UpdateStatusAndTrackingLines()
        {
            var inspection = EditInspectionViewModel?.Inspection;
            if (inspection == null)
            {
                return;
            }

            // Picks the most recently modified active status, ignoring Planned. With no such
            // status, nothing is refreshed.
            InspectionStatus_? latestStatus = (await _inspectionStatusRepository.WhereAsync(iss => iss.InspectionID == inspection._id && iss.Status == (long)DatabaseValue.Status.Active && iss.InspectionStatus != (int)DatabaseValue.InspectionStatus.Planned)).OrderByDescending(iss => iss.Modified).FirstOrDefault();
            if (latestStatus == null)
            {
                return;
            }

            // The stored integer is cast back to the status enum for the editor's refresh.
            var status = (DatabaseValue.InspectionStatus)latestStatus.InspectionStatus;

            // The group inspections, route points and locations are loaded on the first location
            // message and reused for every later message. Changes made after that are not
            // re-queried here.
            if (_allInspectionsInGroup == null)
            {
                // An inspection matches on group UniqueID or on group id, each compared only when
                // the current inspection has that value. With both values null the query matches
                // nothing, so no points or locations are loaded.
                _allInspectionsInGroup = await _inspectionService.Repository.WhereAsync(i => (inspection.InspectionGroupUniqueID != null && i.InspectionGroupUniqueID == inspection.InspectionGroupUniqueID) || (inspection.InspectionGroupID != null && i.InspectionGroupID == inspection.InspectionGroupID));
            }

            // Inspections without a road are skipped, so they contribute neither points nor
            // locations.
            var roadIds = _allInspectionsInGroup.Where(i => i.RoadID != null).Select(i => (int)i.RoadID!).ToList();
            // Uses the same filter as roadIds, so both lists cover the same inspections.
            var inspectionIDs = _allInspectionsInGroup.Where(i => i.RoadID != null).Select(i => i._id).ToList();

            if (_allPointsInRoute == null)
            {
                // Points are fetched for every road in the group in one call, not per inspection.
                _allPointsInRoute = await _pointService.GetPoints(new PointFilter { RoadIds = roadIds });
            }

            // Asks for the locations of every asset type on the group's inspections, including
            // other-direction and quick inspections. The filter is rebuilt each call but only used
            // while the locations cache is empty.
            var infoToGenerateMapForAssets = new InspectionFilter()
            {
                AllAssetTypes = true,
                InspectionIDs = inspectionIDs,
                IncludeOtherDirectionInspections = true,
                IncludeQuickInspections = true,
            };

            if (_allInspectionLocations == null)
            {
                _allInspectionLocations = await _inspectionForListService.GetInspectionLocations(infoToGenerateMapForAssets);
            }

            // Always false here, so RefreshInspection is told the status did not change.
            bool statusChanged = false;
            await EditInspectionViewModel.RefreshInspection(new InspectionMapViewModel.InspectionWithStatus
            {
                Inspection = inspection,
                InspectionStatus = status
            }, statusChanged);
            // Tracking lines are drawn from the cached route points and locations against the
            // current inspection.
            await EditInspectionViewModel.UpdateTrackingLinesForInspection(_allPointsInRoute, _allInspectionLocations, inspection);
        }

        /// <summary>
        /// Runs on every location message from the messenger until Close unsubscribes it.
        /// </summary>
        private void OnLocationMessage(LocationTrackingService.LocationMessage locationMessage)
        {
            // Location messages can arrive while an update is still running; each message starts
            // its own update without waiting.
            TaskExtensions.DoNotAwait(UpdateStatusAndTrackingLines());
        }

        /// <summary>
        /// Handlers for the editor's back-button events; the bound EnableBackButton property
        /// carries the state to the view.
        /// </summary>
        void EditInspectionViewModel_DisableBackButton(object sender, System.EventArgs e)
        {
            EnableBackButton = false;
        }

        void EditInspectionViewModel_EnableBackButton(object sender, System.EventArgs e)
        {
            EnableBackButton = true;
        }

        /// <summary>
        /// Returns true on either of two checks: the contract-level view permission, or the manage
        /// permission resolved for the inspection type by GetAclItemAndSource.
        /// </summary>
        private async Task<bool> CanViewDocuments()
        {
            if (await _permissionsService.IsUserAllowedByUsersCompany("Contract Administration", "Device - View Documents"))
            {
                return true;
            }

            AclInfo aclInfoForDocuments = GetAclItemAndSource(_editInspectionViewModel.InspectionType);
            return await _permissionsService.IsUserAllowedByUsersCompany(aclInfoForDocuments.AclItem, "Device - Manage Documents", false, aclInfoForDocuments.SourceTableName, aclInfoForDocuments.SourceTableId);
        }

        /// <summary>
        /// Holds either an ACL item or a source table and id, as chosen by GetAclItemAndSource; the
        /// unused part stays null.
        /// </summary>
        private class AclInfo
        {
            public string? AclItem { get; set; }

            public string? SourceTableName { get; set; }

            public int? SourceTableId { get; set; }
        }

        /// <summary>
        /// Surveillance, form and parented-module types are checked against the inspection type
        /// record. Other types use the category-based ACL item, with no source table.
        /// </summary>
        private AclInfo GetAclItemAndSource(InspectionType? inspectionType)
        {
            string? sourceTableName = null;
            int? sourceTableId = null;
            string? aclItem = null;

            if (inspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.Surveillance ||
                inspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.Form ||
                inspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.ParentedModule)
            {
                // inspectionType should be set once the viewmodel is initiailsed because it depends on contract and asset
                sourceTableName = "InspectionType";
                // inspectionType cannot be null here, since one of the category comparisons above
                // matched.
                sourceTableId = inspectionType._id;
            }
            else
            {
                // if the inspectionType is not available due to still loading, we will use the Inspection acl items until we know
                aclItem = AclItem;
            }

            return new AclInfo
            {
                AclItem = aclItem,
                SourceTableName = sourceTableName,
                SourceTableId = sourceTableId
            };
        }

        /// <summary>
        /// Navigates to every tab's view model at once and completes only when all navigations have
        /// finished.
        /// </summary>
        private async Task ShowInitialViewModels()
        {
            _crashReportingService.RecordAction("EditInspectionTabViewModel - ShowInitialViewModels", "EditInspectionTabViewModel");
            var tasks = new List<Task>();
            foreach (var tab in Tabs)
            {
                tasks.Add(_navigationService.Navigate(tab.ViewModel));
            }
            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// Stores a copy of the navigation arguments as JSON so ReloadFromBundle can rebuild
        /// _parameter after the platform restores the screen.
        /// </summary>
        protected override void SaveStateToBundle(IMvxBundle bundle)
        {
            try
            {
                // The base state is saved first; a failure anywhere in this method is logged and
                // the save continues without the arguments.
                base.SaveStateToBundle(bundle);
                var jsonConverter = Mvx.IoCProvider.Resolve<IMvxJsonConverter>();
                // Only the listed fields survive a restore; any others come back with their
                // defaults.
                var returnParameter = new EditSingleInspectionViewModelArguments
                {
                    AllowAddJobs = _parameter.AllowAddJobs,
                    AssetId = _parameter.AssetId,
                    AssetType = _parameter.AssetType,
                    AssetUniqueId = _parameter.AssetUniqueId,
                    CanEditInspection = _parameter.CanEditInspection,
                    CanEditPhotos = _parameter.CanEditPhotos,
                    CanViewAssetDetails = _parameter.CanViewAssetDetails,
                    ChildInspections = _parameter.ChildInspections,
                    CloseOnSave = _parameter.CloseOnSave,
                    Collapsible = _parameter.Collapsible,
                    Contract = _parameter.Contract,
                    EnableTimesheets = _parameter.EnableTimesheets,
                    Inspection = _parameter.Inspection,
                    InspectionDisabled = _parameter.InspectionDisabled,
                    InspectionGroup = _parameter.InspectionGroup,
                    InspectionRouteRoad = _parameter.InspectionRouteRoad,
                    InspectionType = _parameter.InspectionType,
                    JobAssetTypes = _parameter.JobAssetTypes,
                    JobUniqueId = _parameter.JobUniqueId,
                    LoadChildInspections = _parameter.LoadChildInspections,
                    NewInspection = _parameter.NewInspection,
                    NextNewInspectionID = _parameter.NextNewInspectionID,
                    OtherPrimaryInspectionsInGroup = _parameter.OtherPrimaryInspectionsInGroup,
                    OtherInspectionTypeIds = _parameter.OtherInspectionTypeIds,
                    RouteContractRoadId = _parameter.RouteContractRoadId
                };
                // Stored under the key "_parameter", which ReloadFromBundle reads back.
                bundle.Data[nameof(_parameter)] = jsonConverter.SerializeObject(returnParameter);
            }
            catch (Exception ex)
            {
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                // The log call is not awaited, since this override cannot be async.
                _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditSingleInspectionViewModel), $"Failed to save state for {_parameter.Inspection?.UniqueID} / {_parameter.Inspection?._id}", ex, fullSyncService.LastUsedHost);
            }
        }

        /// <summary>
        /// Rebuilds _parameter from the JSON stored by SaveStateToBundle. Initialize then runs on
        /// the restore path.
        /// </summary>
        protected override void ReloadFromBundle(IMvxBundle state)
        {
            string? jsonToConvert = null;
            try
            {
                base.ReloadFromBundle(state);
                // The flag is set before deserialising, so Initialize takes the restore path even
                // if deserialising fails.
                _reloadingFromStasis = true;
                var jsonConverter = Mvx.IoCProvider.Resolve<IMvxJsonConverter>();
                // If the key is missing, the dictionary indexer throws, jsonToConvert stays null,
                // and the log message carries no JSON.
                jsonToConvert = state.Data[nameof(_parameter)];
                _parameter = jsonConverter.DeserializeObject<EditSingleInspectionViewModelArguments>(jsonToConvert);
            }
            catch (Exception ex)
            {
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditSingleInspectionViewModel), "Failed to restore state " + jsonToConvert, ex, fullSyncService.LastUsedHost);
            }
        }

        /// <summary>
        /// Does nothing before the document list exists. Otherwise it prepares and initialises the
        /// list again so its sections and permissions match the editor's current contract and
        /// inspection type.
        /// </summary>
        private async Task ReloadDocuments()
        {
            if (DocumentListViewModel == null)
            {
                return;
            }

            // A null result means the contract or inspection type is not known yet, and the
            // current list stays as it is.
            var parameters = await GetDocumentsParameter();

            if (parameters != null)
            {
                DocumentListViewModel.Prepare(parameters);
                await DocumentListViewModel.Initialize();
            }
        }

        private async Task<DocumentListViewModelArguments?> GetDocumentsParameter()
        {
            // Returns null until both a contract and an inspection type are known. ReloadDocuments
            // then leaves the list unchanged.
            if (_editInspectionViewModel.SelectedContract != null && _editInspectionViewModel.InspectionType != null)
            {
                // The ids are captured here, so the section queries and delete links built below
                // keep using these values until the next ReloadDocuments.
                int contractId = _editInspectionViewModel?.SelectedContract?._id ?? 0;
                int? inspectionId = _editInspectionViewModel?.Inspection?._id;

                var canAddDocumentsToInspection = false;
                var documentSections = new List<DocumentListViewModelArgumentsSection>
                {
                };

                // The contract section appears only for users allowed to view documents at
                // contract administration level.
                if (await _permissionsService.IsUserAllowedByUsersCompany("Contract Administration", "Device - View Documents"))
                {
                    var contractDocumentSection = new DocumentListViewModelArgumentsSection
                    {
                        Title = _termService.GetTerminology(TerminologyKey.Contract),
                        GetDocumentIds = async () =>
                        {
                            // Contract document rows supply only the numeric document id; no
                            // unique id is set on them.
                            return (await _contractDocumentRepository.WhereAsync(contractDoc => contractDoc.ContractID == contractId
                                && contractDoc.Status == (long)DatabaseValue.Status.Active))
                            ?.ConvertAll(contractDoc => new IdAndUniqueId { Id = contractDoc.DocumentID });
                        },
                        PostDeleteDocument = async document => await DocumentListViewModelArgumentsSection.GeneratePostDeleteDocument<ContractDocument>(document, _contractDocumentRepository, cd =>
                            cd.DocumentID == document._id &&
                                 cd.ContractID == contractId),
                        CanDelete = await _permissionsService.IsUserAllowedByUsersCompany("Contract Administration", "Device - Delete Documents"),
                        CanEdit = false
                    };

                    documentSections.Add(contractDocumentSection);
                }

                // The same ACL choice that CanViewDocuments uses, so both agree on which
                // permission governs inspection documents.
                var aclInfoForDocuments = GetAclItemAndSource(_editInspectionViewModel.InspectionType);
                if (await _permissionsService.IsUserAllowedByUsersCompany(aclInfoForDocuments.AclItem, "Device - Manage Documents", false, aclInfoForDocuments.SourceTableName, aclInfoForDocuments.SourceTableId))
                {
                    // Contract documents can be copied only when the user may manage inspection
                    // documents.
                    documentSections.ForEach(getDoc => getDoc.CanCopy = true);

                    // The empty-list hint mentions duplicating only when a contract section is
                    // shown.
                    string duplicateOrAddText = documentSections.Count > 0 ? ", or duplicate Contract Documents from the list above" : "";

                    var inspectionDocumentSection = new DocumentListViewModelArgumentsSection
                    {
                        Title = _editInspectionViewModel.InspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.Surveillance ?
                                Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Surveillance) :
                                _editInspectionViewModel.InspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.Form ?
                                    _editInspectionViewModel.InspectionType.Name :
                                    _editInspectionViewModel.InspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.ParentedModule ?
                                        _editInspectionViewModel.InspectionType.Name :
                                        _editInspectionViewModel?.AssetType?.Name == null ? "Inspection" : $"{_editInspectionViewModel?.AssetType?.Name} Inspection",
                        GetDocumentIds = async () =>
                        {
                            // Inspection document rows carry both the document id and the
                            // document's unique id.
                            return (await _inspectionDocumentRepository.WhereAsync(inspectionDoc => inspectionDoc.InspectionID == inspectionId
                                && inspectionDoc.Status == (long)DatabaseValue.Status.Active))
                            ?.ConvertAll(capitalWorkDoc =>
                                new IdAndUniqueId
                                {
                                    Id = capitalWorkDoc.DocumentID,
                                    UniqueId = capitalWorkDoc.DocumentUniqueID
                                });
                        },
                        PostDeleteDocument = async document => await DocumentListViewModelArgumentsSection.GeneratePostDeleteDocument<InspectionDocument>(document, _inspectionDocumentRepository, id =>
                        id.DocumentID == document._id &&
                                                                                                                     id.InspectionID == inspectionId),
                        CanDelete = await _permissionsService.IsUserAllowedByUsersCompany(aclInfoForDocuments.AclItem, "Device - Delete Documents", false, aclInfoForDocuments.SourceTableName, aclInfoForDocuments.SourceTableId),
                        EmptyListMessage = $"There are currently no documents attached. Add new Documents from your Device or Cloud storage providers by tapping the plus button below{duplicateOrAddText}.",
                    };

                    documentSections.Add(inspectionDocumentSection);

                    // Adding is offered only when the user may manage documents for this
                    // inspection type.
                    canAddDocumentsToInspection = true;
                }

                return new DocumentListViewModelArguments
                {
                    DocumentSections = documentSections,
                    PostAddDocument = async document =>
                    {
                        // New inspections have no saved id yet, so added documents are held until
                        // SaveNewDocuments runs.
                        if (_newInspection)
                        {
                            _unlinkedDocuments.Add(document);
                        }
                        else
                        {
                            // A new link row is written with a fresh GUID and Active status for
                            // the editor's current inspection.
                            await _inspectionDocumentRepository.InsertOrUpdateAsync(new InspectionDocument
                            {
                                InspectionID = _editInspectionViewModel.Inspection._id!,
                                InspectionUniqueID = _editInspectionViewModel.Inspection.UniqueID,
                                DocumentID = document._id!,
                                DocumentUniqueID = document.UniqueID,
                                Status = (int)DatabaseValue.Status.Active,
                                UniqueID = Guid.NewGuid().ToString()
                            });
                        }
                    },
                    CanAdd = canAddDocumentsToInspection
                };
            }

            return null;
        }

        /// <summary>
        /// Links each held document to the editor's inspection as it stands now. It must run after
        /// the inspection has been saved, so the link carries the saved id.
        /// </summary>
        private async Task SaveNewDocuments()
        {
            foreach (Document document in _unlinkedDocuments)
            {
                await _inspectionDocumentRepository.InsertOrUpdateAsync(new InspectionDocument
                {
                    InspectionID = EditInspectionViewModel.Inspection._id,
                    InspectionUniqueID = EditInspectionViewModel.Inspection.UniqueID,
                    DocumentID = document._id,
                    DocumentUniqueID = document.UniqueID,
                    Status = (int)DatabaseValue.Status.Active,
                    UniqueID = Guid.NewGuid().ToString()
                });
            }
            // Cleared only after every link has been written.
            _unlinkedDocuments.Clear();
        }

        /// <summary>
        /// Adds, refreshes or removes the timesheet and planned-resources tabs. With updateTabsList
        /// false, Tabs is left untouched and only the resulting tabs are computed.
        /// forceShowTimesheets lets a still-new inspection have the tabs.
        /// </summary>
        private async Task<List<TabViewModel>> SetupTimesheetTabs(bool updateTabsList = true, bool forceShowTimesheets = false)
        {
            // Existing tabs are found by reference to their list view models, which stay the same
            // for the life of this view model.
            TabViewModel? timesheetTab = Tabs.Where(t => t.ViewModel == TimesheetListViewModel).FirstOrDefault();
            TabViewModel? plannedResourcesTab = Tabs.Where(t => t.ViewModel == PlannedResourcesViewModel).FirstOrDefault();

            // If inspection is completed, use the completed setting rather than the in progress
            bool isCompleted = _editInspectionViewModel?.Completed ?? false;

            // Don't show timesheet tabs if there are no timesheet available
            if (_editInspectionViewModel?.TimesheetTypes?.Count > 0 &&
                _editInspectionViewModel.SelectedContract?._id != null &&
                _editInspectionViewModel.InspectionType?.CompanyID != null &&
                (!_newInspection || forceShowTimesheets))
            {
                int contractId = _editInspectionViewModel.SelectedContract._id;
                // Both null-forgiving casts rely on the CompanyID check in the condition above.
                int contractCompanyId = (int)_editInspectionViewModel.InspectionType!.CompanyID!;

                // Timesheets are scoped to this inspection by id and unique id, under the source
                // table name "Inspection".
                TimesheetListViewModelArguments listArgs = new TimesheetListViewModelArguments
                {
                    SourceTableIds = new List<int>() { _parameter.Inspection._id },
                    SourceTableUniqueIds = new List<string>() { _parameter.Inspection.UniqueID },
                    SourceTableName = "Inspection",
                    ContractId = contractId,
                    AssetOwnerCompanyId = contractCompanyId,
                    CanCreate = await _permissionsService.IsCompanyAndUserAllowed(contractCompanyId, contractId, "Inspection", "Device - Create Timesheets", false, false),
                    TimesheetTypesForCreation = _editInspectionViewModel.TimesheetTypes?.Where(tt => (tt.ContractSettingDisplay & 32) != 0 || (isCompleted && (tt.ContractSettingDisplay & 2) != 0))?.ToList(),
                    PlannedResource = false,
                    CommitTimesheetChanges = true,
                };
                // The list is prepared each time this method runs, before its tab's permission is
                // checked, so an existing tab picks up the new arguments when it is initialised.
                TimesheetListViewModel!.Prepare(listArgs);

                TimesheetListViewModelArguments listArgs2 = new TimesheetListViewModelArguments
                {
                    SourceTableIds = new List<int>() { _parameter.Inspection._id },
                    SourceTableUniqueIds = new List<string>() { _parameter.Inspection.UniqueID },
                    SourceTableName = "Inspection",
                    PlannedResource = true,
                    ContractId = contractId,
                    AssetOwnerCompanyId = contractCompanyId,
                    CanCreate = await _permissionsService.IsCompanyAndUserAllowed(contractCompanyId, contractId, "Inspection", "Device - Create Planned Resources", false, false),
                    TimesheetTypesForCreation = _editInspectionViewModel.TimesheetTypes?.Where(tt => (tt.ContractSettingDisplay & 32) != 0 || (isCompleted && (tt.ContractSettingDisplay & 2) != 0))?.ToList(),
                    CommitTimesheetChanges = true,
                };
                // Prepared the same way as the timesheet list but marked as planned resources and
                // gated by its own create permission.
                PlannedResourcesViewModel!.Prepare(listArgs2);

                // Index 2 places the tab after DETAILS and DOCUMENTS. It moves up by one when the
                // timesheet tab is kept, so the planned resources tab lands after it.
                int addTabIndex = 2;
                // Tabs to drop are collected first and removed in one call below.
                List<TabViewModel> tabsToRemove = new List<TabViewModel>();
                (bool timesheetTabResult, TabViewModel? timesheetTabResultViewModel) = await AddTimesheetRelatedTab(contractCompanyId, contractId, "Device - Edit Timesheets", new Pluralizer().Pluralize(_termService.GetTerminology(TerminologyKey.Timesheet)).ToUpper(), timesheetTab, TimesheetListViewModel, updateTabsList, addTabIndex);
                // A tab created by AddTimesheetRelatedTab replaces the null found earlier, so it
                // can be returned or removed below.
                if (timesheetTab == null)
                {
                    timesheetTab = timesheetTabResultViewModel;
                }

                // A tab already in Tabs is queued for removal when permission is missing. Removal
                // happens only when updateTabsList is true.
                if (timesheetTabResult == false)
                {
                    if (timesheetTab != null)
                    {
                        tabsToRemove.Add(timesheetTab);
                    }
                    timesheetTab = null;
                }
                else
                {
                    addTabIndex++;
                }

                // Both results start empty so the checks below treat a skipped planned-resources
                // tab as not permitted.
                bool plannedResourcesTabResult = false;
                TabViewModel? plannedResourceTabResultViewModel = null;
                // The planned resources tab is only considered when at least one creatable type
                // has an AssetTypeID. Otherwise plannedResourcesTabResult stays false and any
                // existing tab is removed below.
                if (PlannedResourcesViewModel!.TimesheetTypesForCreation.Where(tt => tt.AssetTypeID != null).ToList().Count != 0)
                {
                    (plannedResourcesTabResult, plannedResourceTabResultViewModel) = await AddTimesheetRelatedTab(contractCompanyId, contractId, "Device - Edit Planned Resources", "PLANNED RESOURCES", plannedResourcesTab, PlannedResourcesViewModel, updateTabsList, addTabIndex);
                }

                // Same adoption as for the timesheet tab above.
                if (plannedResourcesTab == null)
                {
                    plannedResourcesTab = plannedResourceTabResultViewModel;
                }

                if (plannedResourcesTabResult == false)
                {
                    if (plannedResourcesTab != null)
                    {
                        tabsToRemove.Add(plannedResourcesTab);
                    }
                    plannedResourcesTab = null;
                }

                // Nothing is removed, and ShowTabs is not raised, when the caller asked not to
                // touch Tabs or when nothing needs removing.
                if (updateTabsList && tabsToRemove.Any())
                {
                    Tabs.RemoveItems(tabsToRemove);
                    await RaisePropertyChanged(() => ShowTabs);
                }
            }
            else
            {
                // With no timesheet types, no contract, no company, or a new inspection without
                // forcing, both tabs are removed if present.
                List<TabViewModel> tabs = new List<TabViewModel>();

                if (timesheetTab != null)
                {
                    tabs.Add(timesheetTab);
                }
                timesheetTab = null;

                if (plannedResourcesTab != null)
                {
                    tabs.Add(plannedResourcesTab);
                }
                plannedResourcesTab = null;

                if (updateTabsList && tabs.Any())
                {
                    Tabs.RemoveItems(tabs);
                    await RaisePropertyChanged(() => ShowTabs);
                }
            }

            // The returned list holds only the tabs that remain after permission checks, in
            // timesheet, planned resources order.
            List<TabViewModel> result = new List<TabViewModel>();
            // Builds the result from whichever tabs survived the checks above.
            if (timesheetTab != null)
            {
                result.Add(timesheetTab);
            }
            if (plannedResourcesTab != null)
            {
                result.Add(plannedResourcesTab);
            }

            return result;
        }

        /// <summary>
        /// Returns true when the user has the permission. A new tab is created and inserted only if
        /// none existed; an existing tab is re-initialised so it picks up the arguments just
        /// prepared.
        /// </summary>
        private async Task<(bool tabIcon, TabViewModel? tabViewModel)> AddTimesheetRelatedTab(int assetOwnerId, int contractId, string permission, string title, TabViewModel? tabViewModel, IMvxViewModel viewModel, bool updateTabsList, int preferredIndexForTab)
        {
            // Permission is checked on every call, so a tab added earlier can be removed on a
            // later call if the user loses the permission.
            if (await _permissionsService.IsCompanyAndUserAllowed(assetOwnerId, contractId, "Inspection", permission, false, false))
            {
                if (tabViewModel == null)
                {
                    tabViewModel = new TabViewModel
                    {
                        Title = title,
                        ViewModel = viewModel!,
                        UseAlternateContentParent = true
                    };

                    if (updateTabsList)
                    {
                        // Math.Min keeps Insert within range when fewer tabs exist than the
                        // preferred index. With only DETAILS present (Count 1), a preferred index
                        // of 2 inserts at 1.
                        Tabs.Insert(Math.Min(preferredIndexForTab, Tabs.Count), tabViewModel);
                        await RaisePropertyChanged(() => ShowTabs);
                    }
                }
                else
                {
                    // Re-initialising an existing tab makes it reload using the arguments prepared
                    // just before this call.
                    await tabViewModel.ViewModel.Initialize();
                }
                return (true, tabViewModel);
            }

            // On refusal, the tab passed in is returned unchanged, so the caller can queue it for
            // removal.
            return (false, tabViewModel);
        }

        /// <summary>
        /// Waits for the alerts screen to return, then raises UnreadAlerts and AlertsUpdated; the
        /// UnreadAlerts value itself is not changed here.
        /// </summary>
        public async Task ShowAlerts()
        {
            _crashReportingService.RecordAction("EditSingleInspectionViewModel - ShowAlerts", "EditSingleInspectionViewModel");
            await _navigationService.Navigate<AlertActivityViewModel, AlertViewModelArguments, AlertViewModelResult>(new AlertViewModelArguments());
            await RaisePropertyChanged(() => UnreadAlerts);
            AlertsUpdated?.Invoke(this, new System.EventArgs());
        }

        /// <summary>
        /// Each read of this property creates a new command around ShowAlerts.
        /// </summary>
        public ICommand ShowAlertsCommand => new MvxAsyncCommand(ShowAlerts);

        /// <summary>
        /// Asks for confirmation only when the workflow is editable and the editor reports changes;
        /// any other case closes straight away.
        /// </summary>
        public async Task CloseCommandAction()
        {
            _crashReportingService.RecordAction($"{nameof(EditSingleInspectionViewModel)} - CloseCommandAction - changed {EditInspectionViewModel?.Changed}", nameof(EditSingleInspectionViewModel));
            // The expression reads as (!confirmed) == true, so it returns early only when the user
            // declines the dialog.
            if (EditInspectionViewModel?.WorkflowViewModel?.IsEditable() == true && EditInspectionViewModel?.Changed == true && !await _userDialogService.ConfirmAsync($"Your changes to this {EditInspectionViewModel.InspectionType.Name} will be lost, are you sure you want to exit?", "Are you sure?") == true)
            {
                return;
            }

            // A plain close reports no map jump, no pausing and no completing.
            await Close(false, false, false);
        }

        /// <summary>
        /// The three flags are copied into the result; the view model that opened this one decides
        /// what to do with them.
        /// </summary>
        private async Task Close(bool jumpToMap, bool pausing, bool completing)
        {
            // Closing is refused while the inspection jobs list is showing. The caller returns
            // without navigating.
            if (EditInspectionViewModel.ShowingInspectionJobsList)
            {
                return;
            }

            // The location subscription is dropped before map cleanup, so no tracking-line update
            // runs against a cleaned-up map.
            _messenger.Unsubscribe<LocationTrackingService.LocationMessage>(_locationMessageToken);

            var oldInspectionStatusDevice = EditInspectionViewModel.CurrentInspectionStatusDeviceID;
            EditInspectionViewModel.MapViewModel?.CleanupOnClose();

            if (_newInspection)
            {
                // The new-inspection path saves nothing; it deregisters the editor and reports
                // whether anything worth keeping changed.
                EditInspectionViewModel.Deregister();
                // A new inspection counts as changed only when its status has moved past Planned
                // or unset and the editor reports changes.
                var changed = !new DatabaseValue.InspectionStatus?[] { DatabaseValue.InspectionStatus.Planned, null }.Contains(EditInspectionViewModel.CurrentInspectionStatus) && EditInspectionViewModel.Changed;
                // On iOS the close waits until this view is topmost, when a wait is supplied, so
                // navigation does not act on a covered view.
                if (_appInfoService.Platform == Platform.iOS && WaitUntilTopmost != null)
                {
                    await WaitUntilTopmost();
                }
                // On this path too, the non-primary list and job flag are returned, so inspections
                // created during grouping reach the caller.
                await _navigationService.Close(this, new EditSingleInspectionViewModelResult
                {
                    Pausing = pausing,
                    Completing = completing,
                    Changed = changed,
                    JumpToMap = jumpToMap,
                    NonPrimaryInspectionsInGroup = _nonPrimaryInspectionsInGroup,
                    JobsUpdated = _jobsUpdated
                });
            }
            else if (_newInspection == false)
            {
                // Comments, actions and workflow are saved only when the inspection is editable.
                // The view model is deregistered only in that case on this path.
                if (EditInspectionViewModel.CanEditInspection)
                {
                    // The loading dialog covers all three saves and is removed when the using
                    // block ends.
                    using (_userDialogService.Loading("Saving..."))
                    {
                        await EditInspectionViewModel.SaveComments();
                        // Actions are saved against the inspection's current id and unique id.
                        await EditInspectionViewModel.SaveActions(EditInspectionViewModel.Inspection._id, EditInspectionViewModel.Inspection.UniqueID);
                        await EditInspectionViewModel.SaveWorkflow();
                        EditInspectionViewModel.Deregister();
                    }
                }
                if (_appInfoService.Platform == Platform.iOS && WaitUntilTopmost != null)
                {
                    await WaitUntilTopmost();
                }
                // Changed comes straight from the editor on this path, with no status check.
                await _navigationService.Close(this, new EditSingleInspectionViewModelResult
                {
                    Pausing = pausing,
                    Completing = completing,
                    Changed = EditInspectionViewModel.Changed,
                    JumpToMap = jumpToMap,
                    NonPrimaryInspectionsInGroup = _nonPrimaryInspectionsInGroup,
                    JobsUpdated = _jobsUpdated
                });
            }
        }

        /// <summary>
        /// Called by the editor through CreateInspectionGroupAction. It saves a new inspection with
        /// its route companions and their actions, then marks it as no longer new.
        /// </summary>
        private async Task EditInspectionViewModel_CreateInspectionGroup()
        {
            using (var savingDialog = _userDialogService.Loading("Saving inspections"))
            {
                // Unique ids of the other group members, used to see whether any of them already
                // exist in the database.
                var otherInspectionUniqueIDs = _otherInspectionsInGroup?.ConvertAll(i => i.Inspection.UniqueID);
                // Null when there are no other members; the IsNullOrEmpty check below treats null
                // and empty alike.
                List<Inspection>? inspectionsInDb = otherInspectionUniqueIDs != null
                    ? await _inspectionService.Repository.WhereAsync(i => otherInspectionUniqueIDs.Contains(i.UniqueID))
                    : null;

                // The route's inspections are created only for a new inspection whose other group
                // members are not yet in the database. This avoids creating a second copy of
                // inspections already on the device.
                if (_newInspection && inspectionsInDb.IsNullOrEmpty())
                {
                    // Only create this inspection and other inspections in the group which arent already on the device
                    // other inspections in app are more than likely created on the device already

                    var user = await _systemUserRepository.FindAsync(App.UserID);
                    // The council ids are loaded once and passed to every SaveInspection call
                    // below.
                    var companyIds = (await UserValues.CouncilIds(_systemUserRepository, _councilService, _systemUserCouncilRepository, _companyContractRepository, _systemUserContractRepository)).ToList();

                    using (_userDialogService.LoadingWithCatch("Saving..."))
                    {
                        // The family is saved before actions, so actions can reference the
                        // inspection's id and UniqueID.
                        await EditInspectionViewModel.SaveInspectionFamily();
                        await EditInspectionViewModel.SaveActions(EditInspectionViewModel.Inspection._id, EditInspectionViewModel.Inspection.UniqueID);
                        // Only quick inspections the user selected have their actions saved.
                        foreach (var inspection in EditInspectionViewModel.QuickInspections.Where(quickInspection => quickInspection.Selected))
                        {
                            await inspection.SaveActions(inspection.Inspection._id, inspection.Inspection.UniqueID);
                        }
                    }

                    // Documents added while the inspection was new are linked only now that the
                    // inspection has been saved.
                    await SaveNewDocuments();

                    // Location details come from the editor's selected asset and start and end
                    // points, and seed the created route inspections.
                    var inspectionLocationDetails = InspectionService.InspectionLocationDetails.FromInspection(EditInspectionViewModel.Inspection, EditInspectionViewModel.SelectedAsset, EditInspectionViewModel.SelectedStartPoint, EditInspectionViewModel.SelectedEndPoint);

                    // Creates one unsaved inspection per other inspection type for this route
                    // road; they are saved one by one below.
                    var newInspections = await _inspectionService.CreateRouteInspectionsForInspectionTypes(EditInspectionViewModel.Inspection, _inspectionRouteRoad, inspectionLocationDetails, EditInspectionViewModel.Inspection.InspectionTypeID, _contract?._id, _otherInspectionTypeIds, _parameter.AssignedUserId);

                    var createdInspections = new List<Inspection>();

                    foreach (var inspection in newInspections)
                    {
                        var inspectionService = _inspectionService;
                        // Each created inspection is saved with the editor's job and capital work
                        // ids and the shared group and user.
                        var result = await inspectionService.SaveInspection(new InspectionWithRouteRoad
                        {
                            Inspection = inspection,
                            InspectionRouteRoad = _inspectionRouteRoad
                        },
                        EditInspectionViewModel.SelectedAsset,
                        _inspectionGroup,
                        _contract?._id ?? 0,
                        user,
                       _editInspectionViewModel.JobID,
                       _editInspectionViewModel.JobUniqueId,
                       _editInspectionViewModel.CapitalWorkID,
                       companyIds,
                       true);
                        // Collected so they can be added to the editor's children and to the
                        // non-primary list.
                        createdInspections.Add(result.Inspection);

                        // Each opposite-direction inspection copies both references and the
                        // duration from its saved pair. It is saved without immediate sync.
                        if (EditInspectionViewModel.BothDirections)
                        {
                            var opposingDirectionResult = await _inspectionService.CreateInspectionForOtherDirection(result.Inspection, EditInspectionViewModel.SelectedAsset, EditInspectionViewModel.ApplicableContractChainageRanges, EditInspectionViewModel.ApplicableCouncilChainageRanges, EditInspectionViewModel.AllowedCouncilIds);
                            opposingDirectionResult.Inspection.Reference1 = result.Inspection.Reference1;
                            opposingDirectionResult.Inspection.Reference2 = result.Inspection.Reference2;
                            opposingDirectionResult.Inspection.EstimatedDuration = result.Inspection.EstimatedDuration;

                            await inspectionService.SaveInspection(new InspectionWithRouteRoad
                            {
                                Inspection = opposingDirectionResult.Inspection,
                                InspectionRouteRoad = _inspectionRouteRoad
                            },
                            EditInspectionViewModel.SelectedAsset,
                            _inspectionGroup,
                            _contract?._id ?? 0,
                            user,
                            _editInspectionViewModel.JobID,
                            _editInspectionViewModel.JobUniqueId,
                            _editInspectionViewModel.CapitalWorkID,
                            companyIds,
                            false);
                            createdInspections.Add(opposingDirectionResult.Inspection);
                        }
                    }
                    // The editor's child inspections gain every created inspection, including
                    // opposite-direction ones.
                    EditInspectionViewModel.ChildInspections.AddRange(createdInspections.ToList());
                    // The created inspections are added to the group list so they are returned to
                    // the caller on close.
                    _nonPrimaryInspectionsInGroup.AddRange(createdInspections);

                    // Falls back to contract id 0 when the inspection has no contract.
                    var contractId = _editInspectionViewModel.Inspection?.ContractID ?? 0;

                    int inspectionNumber = 1;
                    var tasksForInspectionType = new Dictionary<int, IEnumerable<ITask>>();
                    // Loaded once for the whole loop and handed to every ForInspection call
                    // through the preload.
                    var contractReferences = await _contractReferenceService.Repository.WhereAsync(cr => cr.ContractID == contractId && cr.Status == (long)DatabaseValue.Status.Active);

                    var repo = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<ContractSetting>>();
                    // The precedence setting is looked up once by name; a null result is passed
                    // through unchanged in the preload.
                    var contractSettingForOrder = await repo.FindAsync(cr => cr.ContractID == contractId && cr.Name == "ContractRefPrecedenceForInspections" && cr.Status == (long)DatabaseValue.Status.Active);

                    var assetDefinitionRepo = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetDefinition>>();

                    var assetTypeIdsForAssetDefs = new List<int>();

                    // Shared across the loop. Asset definitions for an asset type are added after
                    // that inspection's references are resolved, so they take effect from the next
                    // inspection of that type.
                    var preload = new ContractReferenceServicePreload
                    {
                        AssetDefinitions = new List<AssetDefinition>(),
                        ContractReferences = contractReferences,
                        ContractSettingForOrder = contractSettingForOrder,
                    };

                    // The progress text counts from 1, for example "Saving 2 of 5 other
                    // inspections".
                    foreach (var otherInspectionInRoute in _otherInspectionsInGroup)
                    {
                        // The dialog title is updated before each save so the user sees progress
                        // through the group.
                        savingDialog.Title = $"Saving {inspectionNumber} of {_otherInspectionsInGroup.Count()} other inspections";

                        var otherInspectionTypeIds = _otherInspectionTypeIds;

                        // When route-road inspection types are supplied, each road uses its own
                        // types minus the inspection's own type, instead of the shared list.
                        if (!_parameter.AllInspectionRouteRoadInspectionTypesForRoute.IsNullOrEmpty())
                        {
                            // For example, if road 7 lists types 3 and 5 and this inspection's
                            // type is 3, the types used for road 7 are [5].
                            otherInspectionTypeIds = _parameter.AllInspectionRouteRoadInspectionTypesForRoute.Where(it => it.InspectionRouteRoadID == otherInspectionInRoute.InspectionRouteRoad._id && it.InspectionTypeID != otherInspectionInRoute.Inspection.InspectionTypeID).Select(it => it.InspectionTypeID).ToList();
                        }

                        AssetWithContractRoad? assetWithContract = null;
                        // Without an AssetID there is no asset lookup or classification; contract
                        // references are then resolved with null asset, road and classification.
                        if (otherInspectionInRoute.Inspection.AssetID != null)
                        {
                            var assetId = (int)otherInspectionInRoute.Inspection.AssetID;
                            // A chainage-range lookup needs carriageway and both chainages.
                            // Otherwise the lookup is by asset id alone.
                            if (otherInspectionInRoute.Inspection != null && otherInspectionInRoute.Inspection.Carriageway != null &&
                                otherInspectionInRoute.Inspection.ChainageFrom != null &&
                                otherInspectionInRoute.Inspection.ChainageTo != null)
                            {
                                assetWithContract = await _assetWithContractRoadService.WithAssetIdAndChainageRange(
                                    assetId, contractId, (DatabaseValue.Carriageway)otherInspectionInRoute.Inspection.Carriageway!.Value,
                                    otherInspectionInRoute.Inspection.ChainageFrom.Value,
                                    otherInspectionInRoute.Inspection.ChainageTo.Value);
                            }
                            else
                            {
                                assetWithContract = await _assetWithContractRoadService.WithAssetId(assetId);
                            }
                        }
                        Classification? classification = null;
                        if (assetWithContract != null)
                        {
                            // When ChainageFrom is missing, the classification uses the asset's
                            // forward start on a forward carriageway and its reverse end
                            // otherwise.
                            var classificationChainage = otherInspectionInRoute.Inspection?.ChainageFrom
                                        ?? (otherInspectionInRoute.Inspection?.Carriageway == (int)DatabaseValue.Carriageway.Forward
                                            ? assetWithContract.ChainageFromForward : assetWithContract.ChainageToReverse);
                            classification = await _classificationService.GetClassification(
                                                    assetWithContract.AssetID,
                                                    otherInspectionInRoute.Inspection.ContractID!.GetValueOrDefault(),
                                                    assetWithContract.AssetTypeID,
                                                    assetWithContract.RoadID,
                                                    otherInspectionInRoute.Inspection.StartPointID,
                                                    (DatabaseValue.Carriageway?)otherInspectionInRoute.Inspection?.Carriageway,
                                                    classificationChainage,
                                                    otherInspectionInRoute.Inspection.ChainageTo);
                        }

                        // References are resolved from the contract, asset, contract road,
                        // classification and inspection type, using the shared preload.
                        var ContractReferences = await _contractReferenceService.ForInspection(otherInspectionInRoute.Inspection.ContractID!.GetValueOrDefault(), assetWithContract?.AssetID, assetWithContract?.ContractRoadID, classification?._id, otherInspectionInRoute.Inspection?.InspectionTypeID, preload);

                        // The new inspection and its children are saved with the resolved
                        // references and classification; the non-primary list is passed in as
                        // well.
                        await _inspectionService.SaveNewInspectionAndChildren(otherInspectionInRoute, _inspectionGroup, otherInspectionTypeIds, _contract?._id ?? 0, _editInspectionViewModel.JobID, _editInspectionViewModel.JobUniqueId, _editInspectionViewModel.CapitalWorkID, _nonPrimaryInspectionsInGroup, _parameter.AssignedUserId, new SaveInspectionPreload { ClassificationId = classification?._id, ContractReferences = ContractReferences });
                        var assetTypeIdForAssetDefs = assetWithContract?.AssetTypeID;
                        // Asset definitions are loaded once per asset type into the shared
                        // preload, so later inspections of that type reuse them.
                        if (assetTypeIdForAssetDefs != null && !assetTypeIdsForAssetDefs.Contains((int)assetTypeIdForAssetDefs))
                        {
                            var assetDefinitions = preload.AssetDefinitions;
                            assetDefinitions.AddRange(await assetDefinitionRepo.WhereAsync(ad => ad.AssetTypeID == assetTypeIdForAssetDefs && ad.Status == (long)DatabaseValue.Status.Active));
                            assetTypeIdsForAssetDefs.Add((int)assetTypeIdForAssetDefs);
                        }

                        // Tasks are fetched once per inspection type and cached for the rest of
                        // the loop.
                        if (!tasksForInspectionType.ContainsKey(otherInspectionInRoute.Inspection.InspectionTypeID))
                        {
                            tasksForInspectionType[otherInspectionInRoute.Inspection.InspectionTypeID] = await GetTasksForInspectionType(otherInspectionInRoute.Inspection.ContractID!.GetValueOrDefault(), otherInspectionInRoute.Inspection.InspectionTypeID);
                        }

                        // Actions for this inspection are built from the cached tasks and the
                        // references resolved above.
                        await CreateAndSaveNewActions(otherInspectionInRoute, ContractReferences, tasksForInspectionType[otherInspectionInRoute.Inspection.InspectionTypeID]);
                        inspectionNumber++;
                    }

                    // After this, the inspection is treated as existing: Close saves it instead of
                    // returning early, and new documents are linked straight away.
                    _newInspection = false;
                }
            }
        }

        /// <summary>
        /// Raises every button property at once after a status change or load. The returned tasks
        /// are not awaited.
        /// </summary>
        private void UpdateButtons()
        {
            RaisePropertyChanged(() => StopButtonText);
            RaisePropertyChanged(() => StopButtonVisible);
            RaisePropertyChanged(() => StartButtonText);
            RaisePropertyChanged(() => StartButtonVisible);
            RaisePropertyChanged(() => CompleteButtonVisible);
            RaisePropertyChanged(() => StatusButtonsVisible);
            RaisePropertyChanged(() => StatusAndMapButtonsVisible);
            RaisePropertyChanged(() => MapButtonApplies);
        }
        /// <summary>
        /// Event handler, so this is async void. A new inspection gains its timesheet tabs here on
        /// its first status change, when none exist yet.
        /// </summary>
        private async void EditInspectionViewModel_StatusChanged(object sender, StatusChangedEventArgs e)
        {
            if (_newInspection)
            {
                // Existing tabs are looked up by reference to their list view models.
                var timesheetTab = Tabs.Where(t => t.ViewModel == TimesheetListViewModel).FirstOrDefault();
                var plannedResourcesTab = Tabs.Where(t => t.ViewModel == PlannedResourcesViewModel).FirstOrDefault();
                if (timesheetTab == null && plannedResourcesTab == null)
                {
                    await SetupTimesheetTabs(true, true);
                }
            }

            // Buttons are refreshed on every status change, whether or not tabs were added.
            UpdateButtons();

            // Timesheets are reloaded only for lists that have already loaded once.
            if (TimesheetListViewModel?.Timesheets != null)
            {
                await TimesheetListViewModel.LoadTimesheets();
            }

            if (PlannedResourcesViewModel?.Timesheets != null)
            {
                await PlannedResourcesViewModel.LoadTimesheets();
            }

        }

        /// <summary>
        /// The invalid message is cleared on success so the banner hides. Listeners get only the
        /// valid flag.
        /// </summary>
        private void EditInspectionViewModel_Validated(object sender, ValidatedEventArgs e)
        {
            if (e.Valid)
            {
                InvalidMessage = null;
                InvalidDisplayed = false;
            }
            else
            {
                InvalidMessage = e.InvalidMessage;
                InvalidDisplayed = true;
            }

            // Listeners receive a new ValidationEventArgs carrying only the validity.
            Validated?.Invoke(this, new ValidationEventArgs { Valid = e.Valid });
        }

        private async Task<IEnumerable<ITask>> GetTasksForInspectionType(int contractId, int inspectionTypeId)
        {
            // Tasks with a null InspectionTypeID apply to every inspection type on the contract,
            // so they are included alongside the type's own tasks.
            var tasks = await _inspectionTaskRepository.WhereAsync(it => it.ContractID == contractId && (it.InspectionTypeID == inspectionTypeId || it.InspectionTypeID == null));
            // Parent ids are gathered once, with duplicates removed, for the filter below.
            var validParentIDs = tasks.Where(t => t.ParentID != null).Select(t => t.ParentID).Distinct().ToList();
            // Keeps every task that no other task names as its parent, plus every task that has a
            // parent itself. For tasks A (no parent), B (parent A) and C (no parent),
            // validParentIDs is {A}, so A is dropped and B and C are kept. Parents are matched on
            // TaskID, not _id.
            return tasks.Where(it => !validParentIDs.Contains(it.TaskID) || it.ParentID != null);
        }

        /// <summary>
        /// Builds one action per task for an inspection that has none, copying values from a source
        /// inspection when one is set, then applying contract reference values and copying
        /// reference items.
        /// </summary>
        private async Task CreateAndSaveNewActions(InspectionWithRouteRoad inspectionWithRouteRoad, List<ContractReference>? contractReferences, IEnumerable<ITask> allTasks)
        {
            var inspectionUniqueID = inspectionWithRouteRoad.Inspection.UniqueID;
            var inspectionID = inspectionWithRouteRoad.Inspection._id;

            var existingActions = await _inspectionActionRepository.WhereAsync(ia => (ia.InspectionUniqueID != null && ia.InspectionUniqueID == inspectionUniqueID) || ia.InspectionID == inspectionID);

            // Actions are created only when the inspection has none. Running this again for the
            // same inspection adds nothing.
            if (existingActions.IsNullOrEmpty())
            {
                var inspectionIdToCopy = inspectionWithRouteRoad.CopyTaskValuesFromInspectionId;
                // Only active actions of the source inspection are read, matched by unique id or
                // by id.
                var actionsFromOldInspection = (inspectionIdToCopy != null)
                    ? await _inspectionActionRepository.WhereAsync(ia => (ia.Status == (long)DatabaseValue.Status.Active) && ((ia.InspectionUniqueID != null && ia.InspectionUniqueID == inspectionWithRouteRoad.CopyTaskValuesFromInspectionUniqueId) || ia.InspectionID == inspectionIdToCopy))
                    : null;

                var actionIds = actionsFromOldInspection?.Select(ia => ia._id);
                // Only active reference items that belong to the copied actions are loaded.
                var actionReferenceItemsForActions = actionIds != null ? await _inspectionActionReferenceItemRepository.WhereAsync(iari => iari.Status == (long)DatabaseValue.Status.Active && actionIds.Contains(iari.InspectionActionID)) : null;

                // Null results are replaced with empty lists so the loop below needs no null
                // checks.
                actionsFromOldInspection ??= new List<InspectionAction>();
                actionReferenceItemsForActions ??= new List<InspectionActionReferenceItem>();
                foreach (var task in allTasks)
                {
                    // Values to copy are matched on task._id, while contract references below are
                    // matched on task.TaskID.
                    var actionToCopy = actionsFromOldInspection.FirstOrDefault(a => a.TaskID == task._id);
                    // The new action is built from the task, with values copied from the matched
                    // old action when there is one.
                    var newAction = await CreateAction(task, inspectionID, inspectionUniqueID, actionToCopy);

                    ContractReference? contractReference = contractReferences?.FirstOrDefault(cr => cr.InspectionTaskID == task.TaskID);
                    // A contract reference value overrides the copied value, but only for the
                    // field type it fits. Otherwise the copied value stays.
                    if (contractReference?.CustomBit != null && task.FieldType == (int)DatabaseValue.TaskFieldType.Bit)
                    {
                        newAction.CustomBit = contractReference == null ? null : contractReference.CustomBit;
                    }
                    else if (contractReference?.CustomDate != null && task.FieldType == (int)DatabaseValue.TaskFieldType.Datetime)
                    {
                        newAction.CustomDate = contractReference == null ? null : contractReference.CustomDate;
                    }
                    else if (contractReference?.CustomNumber != null && task.FieldType == (int)DatabaseValue.TaskFieldType.Number)
                    {
                        newAction.CustomNumber = contractReference == null ? null : contractReference.CustomNumber;
                    }
                    else if (contractReference?.CustomNumber != null && task.FieldType == (int)DatabaseValue.TaskFieldType.SingleSelectDropdownWithText)
                    {
                        // For dropdowns with text, the reference number is cast to int before it
                        // is stored.
                        newAction.CustomNumber = contractReference?.CustomNumber == null ? -1 : (int)(contractReference?.CustomNumber!);
                    }
                    else if (contractReference?.CustomText != null && task.FieldType == (int)DatabaseValue.TaskFieldType.String)
                    {
                        // Text values are taken as they are.
                        newAction.CustomText = contractReference?.CustomText;
                    }
                    else if (contractReference?.CustomReferenceItemID != null && task.FieldType == (int)DatabaseValue.TaskFieldType.SingleSelectDropDown)
                    {
                        newAction.CustomReferenceItemID = contractReference == null ? null : contractReference.CustomReferenceItemID;
                    }

                    // The action is saved before its reference items, which point at its id and
                    // UniqueID.
                    await _inspectionActionRepository.InsertOrUpdateAsync(newAction);

                    // Reference items are copied only from the matched old action, matched by
                    // UniqueID or id.
                    var referenceItems = actionToCopy == null ?
                        new List<InspectionActionReferenceItem>()
                        : actionReferenceItemsForActions.Where(iari => (iari.InspectionActionUniqueID != null && iari.InspectionActionUniqueID == actionToCopy.UniqueID) || (iari.InspectionActionID == actionToCopy._id)).ToList();

                    foreach (var referenceItem in referenceItems)
                    {
                        // Each copied item points at the new action by both id and unique id, with
                        // a fresh GUID and the current UTC time.
                        var actionReferenceItem = new InspectionActionReferenceItem
                        {
                            InspectionActionID = newAction._id,
                            InspectionActionUniqueID = newAction.UniqueID,
                            UniqueID = Guid.NewGuid().ToString(),
                            ActualModified = DateTime.UtcNow.ToLong(),
                            ReferenceItemID = referenceItem.ReferenceItemID,
                            Status = 0,
                        };
                        await _inspectionActionReferenceItemRepository.InsertOrUpdateAsync(actionReferenceItem);
                    }
                }
            }
        }

        /// <summary>
        /// Builds an unsaved action stamped with the current UTC time and user. When actionToCopy
        /// is given, its custom values are copied in.
        /// </summary>
        public async Task<InspectionAction> CreateAction(ITask task, int inspectionID, string? inspectionUniqueID, InspectionAction actionToCopy)
        {
            // The task name is the default action name; only dropdown-with-text tasks split it.
            var actionName = task.Name;
            string? customText = null;
            // Actionname in standard inspection report is slope cell
            // so actionname contains to seperator.
            // To avoid a migration script actionname and todtask is seperated buy | seperator
            // It's used for create and edit operations
            if (task.FieldType == (int)DatabaseValue.TaskFieldType.SingleSelectDropdownWithText)
            {
                // The task name is stored as "action name|custom text". For example, "Slope|Left"
                // gives actionName "Slope" and customText "Left". Split always returns at least
                // one element, so a name without '|' keeps the whole name and leaves customText
                // null.
                var actionNames = task.Name.Split('|');

                if (actionNames.Length > 0)
                {
                    actionName = actionNames[0];
                }

                if (actionNames.Length > 1)
                {
                    customText = actionNames[1];
                }
            }

            // Both timestamps use the current UTC time, and the modifying user is the signed-in
            // user.
            InspectionAction action = new InspectionAction
            {
                ActualModified = DateTime.UtcNow.ToLong(),
                InspectionTaskID = task.TaskID,
                InspectionID = inspectionID,
                InspectionUniqueID = inspectionUniqueID,
                Name = actionName,
                CustomText = customText,
                InspectionDate = DateTime.UtcNow.ToLong(),
                ModifiedUserID = App.UserID,
                UniqueID = Guid.NewGuid().ToString(),
            };

            // Copied values are applied after the name, so a copied CustomText overrides the text
            // taken from a slope cell name.
            if (actionToCopy != null)
            {
                await CopyInspectionActionValues(actionToCopy, action);
            }

            return action;
        }

        /// <summary>
        /// Copies the five custom value fields from one action to another. A null on either side
        /// does nothing, and errors are logged instead of thrown.
        /// </summary>
        private async Task CopyInspectionActionValues(InspectionAction sourceAction, InspectionAction destinationAction)
        {
            try
            {
                if (sourceAction == null || destinationAction == null)
                {
                    return;
                }
                destinationAction.CustomBit = sourceAction.CustomBit;
                destinationAction.CustomDate = sourceAction.CustomDate;
                destinationAction.CustomNumber = sourceAction.CustomNumber;
                destinationAction.CustomReferenceItemID = sourceAction.CustomReferenceItemID;
                destinationAction.CustomText = sourceAction.CustomText;
            }
            catch (Exception ex)
            {
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditSingleInspectionViewModel), $"Unable to copy inspection action values from {sourceAction._id} to action {destinationAction.UniqueID}", ex, fullSyncService.LastUsedHost);
            }
        }

        /// <summary>
        /// Called by the editor through PauseOtherInspectionsInGroupAction, for the other primary
        /// inspections of the group.
        /// </summary>
        private async Task EditInspectionViewModel_PauseOtherInspectionsInGroup()
        {
            // The location is read once before the loop, so every pause gets the same coordinates,
            // or null when none is known.
            MvxCoordinates currentLocation = _locationTrackingService?.CurrentLocation?.Coordinates;
            using (_userDialogService.LoadingWithCatch("Pausing..."))
            {
                // Only inspections whose latest non-Planned status is Started or Resumed are
                // paused. Those with no status are left alone.
                var statusesToPause = new List<int?> { (int)DatabaseValue.InspectionStatus.Started, (int)DatabaseValue.InspectionStatus.Recommenced };
                foreach (InspectionWithRouteRoad inspection in _otherInspectionsInGroup)
                {
                    // Unlike the status lookup used for tracking lines, this query does not filter
                    // on the row's Active status.
                    InspectionStatus_? inspectionStatus = (await _inspectionStatusRepository.WhereAsync(iStatus => iStatus.InspectionID == inspection.Inspection._id && iStatus.InspectionStatus != (int)DatabaseValue.InspectionStatus.Planned,
                        iStatus => iStatus.StatusDate, false))?.FirstOrDefault();

                    if (statusesToPause.Contains(inspectionStatus?.InspectionStatus))
                    {
                        // Pausing covers the inspection and its children, using the last known
                        // location or null.
                        await _inspectionService.AddStatusForInspectionAndChildren(inspection.Inspection, DatabaseValue.InspectionStatus.Paused, null, currentLocation);
                    }
                }
            }
        }

        /// <summary>
        /// Handles the editor's request for a job asset type. The single-type case answers through
        /// the event arguments at once, with no overlay.
        /// </summary>
        private void Inspection_AddInspectionJob(object sender, AddInspectionJobEventArgs e)
        {
            // With exactly one job asset type, it is chosen without showing the list. Otherwise
            // the list opens and the sender is kept for the selection.
            if (JobAssetTypes.Count == 1)
            {
                e.ReturnAssetTypeGroup = JobAssetTypes[0];
            }
            else
            {
                // The sender is kept as an editor so the choice made in the overlay can be passed
                // back to it.
                _addJobToInspection = sender as EditInspectionViewModel;
                ShowingAssetList = true;
            }
        }

        /// <summary>
        /// Bound to the overlay list's selection. The overlay is hidden before the choice is passed
        /// on.
        /// </summary>
        private async Task AddJobToAssetTypeCommandAction(AssetTypeGroupedByName? assetTypes)
        {
            _crashReportingService.RecordAction("EditInspectionGroupViewModel - AddJobToAssetTypeCommandAction - " + assetTypes?.AssetTypeName, "EditInspectionGroupViewModel");
            ShowingAssetList = false;

            // A pending callback takes priority and is used only once. Without one, the selection
            // goes to the inspection that asked for a job.
            if (_callbackForJobOnAction != null)
            {
                _callbackForJobOnAction(assetTypes);
                _callbackForJobOnAction = null;
            }
            else
            {
                await _addJobToInspection.AddNewJobForAssetType(assetTypes);
            }
        }

        /// <summary>
        /// Assigned to the editor's SelectAssetTypeForJob, so the editor gets its asset type
        /// through a callback rather than an event.
        /// </summary>
        void Inspection_AssetTypeForJob(Action<AssetTypeGroupedByName?> callback)
        {
            // With a single asset type, the callback runs immediately and no callback is kept.
            if (JobAssetTypes.Count == 1)
            {
                callback(JobAssetTypes[0]);
                _callbackForJobOnAction = null;
            }
            else
            {
                ShowingAssetList = true;
                // The callback waits here until AddJobToAssetTypeCommandAction runs it.
                _callbackForJobOnAction = callback;
            }
        }

        public ICommand AddJobToAssetTypeCommand => new MvxAsyncCommand<AssetTypeGroupedByName?>(AddJobToAssetTypeCommandAction);

        /// <summary>
        /// Records the tap, then sets SelectedTabIndex, whose setter ignores out-of-range indexes.
        /// </summary>
        void TabSelectedCommandAction(int index)
        {
            _crashReportingService.RecordAction($"{nameof(EditInspectionTabViewModel)} - {nameof(TabSelectedCommandAction)} - {index}", nameof(EditInspectionTabViewModel));
            SelectedTabIndex = index;
        }

        public ICommand TabSelectedCommand => new MvxCommand<int>(TabSelectedCommandAction);        

        /// <summary>
        /// Only uploaded-record messages are handled; every other sync message is ignored.
        /// </summary>
        private void OnSyncMessage(SyncMessage message)
        {
            if (message.SyncMessageType == SyncMessage.MessageType.RecordUploaded)
            {
                SyncMessageRecordUploaded(message.RecordUploadDetails);
            }
        }

        /// <summary>
        /// After a local record is uploaded and gets a new id, rewrites that id in the group, group
        /// inspections and timesheet lists held in memory.
        /// </summary>
        private void SyncMessageRecordUploaded(SyncMessage.SyncRecordUpload e)
        {
            try
            {
                // When the id did not change there is nothing to remap. This also covers a null
                // upload, where both sides are null.
                if (e?.OriginalId == e?.NewId)
                {
                    return;
                }
                _crashReportingService.RecordAction($"{nameof(EditSingleInspectionViewModel)} - {nameof(SyncMessageRecordUploaded)} - {e?.Item?.TableName}, {e?.OriginalId}, {e?.NewId}", new List<string>() { nameof(EditSingleInspectionViewModel), nameof(OnSyncMessage) });

                switch (e?.Item)
                {
                    case InspectionGroup igroup:
                        // e is non-null here, since the switch matched a non-null item.
                        if (_inspectionGroup?._id == e.OriginalId)
                        {
                            // Only the id is rewritten in place, so every holder of this same
                            // group object sees the new id.
                            _inspectionGroup._id = e.NewId;
                        }
                        break;
                    case Inspection inspection:
                        // The id is rewritten on the shared inspection objects, so other holders
                        // of those objects see the new id too.
                        _otherInspectionsInGroup?
                            .Where(i => i.Inspection?._id == e.OriginalId)
                            .ToList()?.ForEach(i =>
                            {
                                i.Inspection._id = e.NewId;
                            });
                        _nonPrimaryInspectionsInGroup?
                            .Where(i => i._id == e.OriginalId)
                            .ToList()?.ForEach(i_group =>
                            {
                                i_group._id = e.NewId;
                            });

                        // Both timesheet lists are checked separately, since either may be scoped
                        // to the uploaded inspection.
                        TimesheetListViewModel tsListViewModel = TimesheetListViewModel;
                        if (tsListViewModel != null)
                        {
                            if (tsListViewModel.Parameter?.SourceTableName == "Inspection" && tsListViewModel.Parameter?.SourceTableIds?.Contains(e.OriginalId) == true)
                            {
                                // Remove then Add swaps the local id for the uploaded one, so
                                // later timesheet loads query the id that now exists.
                                tsListViewModel.Parameter.SourceTableIds.Remove(e.OriginalId);
                                tsListViewModel.Parameter.SourceTableIds.Add(e.NewId);
                            }
                        }

                        TimesheetListViewModel plannedResourcesListViewModel = PlannedResourcesViewModel;
                        if (plannedResourcesListViewModel != null)
                        {
                            if (plannedResourcesListViewModel.Parameter?.SourceTableName == "Inspection" && plannedResourcesListViewModel.Parameter?.SourceTableIds?.Contains(e.OriginalId) == true)
                            {
                                plannedResourcesListViewModel.Parameter.SourceTableIds.Remove(e.OriginalId);
                                plannedResourcesListViewModel.Parameter.SourceTableIds.Add(e.NewId);
                            }
                        }

                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                // The log call is not awaited, since this handler is synchronous.
                _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditSingleInspectionViewModel), $"{nameof(SyncMessageRecordUploaded)} - Unable to update in memory ids", ex, fullSyncService.LastUsedHost);
            }
        }

        public ICommand CloseCommand => new MvxAsyncCommand(CloseCommandAction);

        public ICommand ShowInitialViewModelsCommand => new MvxAsyncCommand(ShowInitialViewModels);

        /// <summary>
        /// Acts only for an editable inspection that has a selected asset and is paused, and then
        /// resumes with all default options.
        /// </summary>
        public async Task StartOrResumeWithConfirm()
        {
            _crashReportingService.RecordAction($"{nameof(EditInspectionViewModel)} - {nameof(StartOrResumeWithConfirm)}", nameof(EditInspectionViewModel));
            if (!EditInspectionViewModel.CanEditInspection)
            {
                return;
            }

            if (EditInspectionViewModel.SelectedAsset != null && EditInspectionViewModel.InspectionPaused)
            {
                await StartOrResumeInspection();
            }
        }

        public ICommand StartOrResumeWithConfirmCommand => new MvxAsyncCommand(StartOrResumeWithConfirm);

        /// <summary>
        /// The flags are passed straight to the editor, which does the status change itself.
        /// </summary>
        public async Task StartOrResumeInspection(bool showConfirmations = true, bool showMapIfApplicable = true, bool showTimesheet = true, bool allowCompletion = true, bool syncOnChange = true)
        {
            if (!EditInspectionViewModel.CanEditInspection)
            {
                return;
            }

            // Runs only for editable inspections; the editor applies the confirmations, map,
            // timesheet, completion and sync options.
            await EditInspectionViewModel.StartOrResumeInspection(showConfirmations, showMapIfApplicable, showTimesheet, allowCompletion, syncOnChange);
        }

        public ICommand StartInspectionCommand => new MvxAsyncCommand(async () => await StartOrResumeInspection());

        /// <summary>
        /// Completion is refused for inspections that cannot be edited; otherwise the editor
        /// handles confirmation, timesheet and validation.
        /// </summary>
        public async Task CompleteInspection(bool showConfirmation = true, bool showTimesheet = true, bool validate = true)
        {
            if (!EditInspectionViewModel.CanEditInspection)
            {
                return;
            }

            await EditInspectionViewModel.CompleteInspection(showConfirmation, showTimesheet, validate);
        }
        public ICommand CompleteInspectionCommand => new MvxAsyncCommand(async () => await CompleteInspection());

        /// <summary>
        /// Stopping is refused for inspections that cannot be edited.
        /// </summary>
        public async Task StopInspection()
        {
            if (!EditInspectionViewModel.CanEditInspection)
            {
                return;
            }

            await EditInspectionViewModel.StopInspection();
        }

        public ICommand StopInspectionCommand => new MvxAsyncCommand(StopInspection);

        /// <summary>
        /// The map button closes this screen with only jumpToMap set.
        /// </summary>
        public ICommand MapViewCommand => new MvxAsyncCommand(async () => await Close(true, false, false));

        public ICommand HideOverlay => new MvxCommand(HideOverlayAction);

        /// <summary>
        /// Tapping outside the overlay hides the asset list without choosing a type, so any pending
        /// callback is kept for the next choice.
        /// </summary>
        private void HideOverlayAction()
        {
            _crashReportingService.RecordAction("EditInspectionGroupViewModel - HideOverlayAction", "EditInspectionGroupViewModel");
            ShowingAssetList = false;
        }

        #region Design Properties

        /// <summary>
        /// The overlay's visibility follows this value, so ShowingOverlay is raised with every set.
        /// </summary>
        public bool ShowingAssetList
        {
            get => _showingAssetList;
            set
            {
                SetProperty(ref _showingAssetList, value);
                RaisePropertyChanged(() => ShowingOverlay);
            }
        }
        private bool _showingAssetList = false;

        public bool ShowingOverlay => ShowingAssetList;

        /// <summary>
        /// Raises a change when the editor is set, so bindings pick up the new editor.
        /// </summary>
        public EditInspectionViewModel EditInspectionViewModel
        {
            get => _editInspectionViewModel;
            set => SetProperty(ref _editInspectionViewModel, value);
        }
        private EditInspectionViewModel _editInspectionViewModel = null!;

        public DocumentListViewModel DocumentListViewModel
        {
            get => _documentListViewModel;
            set => SetProperty(ref _documentListViewModel, value);
        }
        private DocumentListViewModel _documentListViewModel = null!;

        /// <summary>
        /// Plain properties without change notification; they are set once in Initialize and used
        /// to find their tabs by reference.
        /// </summary>
        TimesheetListViewModel? TimesheetListViewModel { get; set; }

        TimesheetListViewModel? PlannedResourcesViewModel { get; set; }

        /// <summary>
        /// Starts enabled and is toggled by the editor's back-button events.
        /// </summary>
        public bool EnableBackButton
        {
            get => _enableBackButton;
            set => SetProperty(ref _enableBackButton, value);
        }
        private bool _enableBackButton = true;

        /// <summary>
        /// Tabs appear only when more than the DETAILS tab exists.
        /// </summary>
        public bool ShowTabs => Tabs.Count > 1;

        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                // Out-of-range indexes are ignored. The field starts at -1, so the first set to 0
                // raises a change.
                if (value < 0 || value >= Tabs.Count)
                {
                    return;
                }
                SetProperty(ref _selectedTabIndex, value);

                // Each tab's content is loaded once. On iOS it is initialised here without
                // awaiting; the tab change event also fires only on this first load.
                if (Tabs[_selectedTabIndex].ContentLoaded != true)
                {
                    if (_appInfoService.Platform == Platform.iOS)
                    {
                        // The Initialize task is not awaited, so the setter returns before the
                        // content has loaded.
                        Tabs[_selectedTabIndex].ViewModel.Initialize();
                    }
                    Tabs[_selectedTabIndex].ContentLoaded = true;
                    var selectedTab = Tabs[_selectedTabIndex];
                    TabChangedEvent?.Invoke(this, new TabChangedEventArgs { SelectedViewModel = selectedTab.ViewModel, Index = _selectedTabIndex });
                }
            }
        }
        private int _selectedTabIndex = -1;

        /// <summary>
        /// Form and parented-module types use a form item, and surveillance a surveillance item.
        /// The fallback names "Form" and the surveillance term apply when the type has no name; any
        /// other category uses "Inspection".
        /// </summary>
        private string AclItem => _editInspectionViewModel?.InspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.Form
                || _editInspectionViewModel?.InspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.ParentedModule ?
                         _permissionsService.GetInspectionFormAclItem(_editInspectionViewModel?.InspectionType?.Name ?? "Form") :
                             _editInspectionViewModel.InspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.Surveillance ?
                               _permissionsService.GetSurveillanceInspectionAclItem(_editInspectionViewModel?.InspectionType?.Name ?? Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Surveillance)) : "Inspection";

        /// <summary>
        /// Raised after the alerts screen closes; this view model never assigns it.
        /// </summary>
        public bool UnreadAlerts
        {
            get => _unreadAlerts;
            set => SetProperty(ref _unreadAlerts, value);
        }
        private bool _unreadAlerts;

        public bool ShowAlertButton
        {
            get => _showAlertButton;
            set => SetProperty(ref _showAlertButton, value);
        }
        private bool _showAlertButton;

        /// <summary>
        /// Each read of this property creates a new command around SaveAndClose.
        /// </summary>
        public ICommand SaveAndCloseCommand => new MvxAsyncCommand(SaveAndClose);

        /// <summary>
        /// Does nothing when the editor has no inspection. Otherwise it writes the inspection,
        /// links held documents, deregisters the editor and closes.
        /// </summary>
        private async Task SaveAndClose()
        {
            if (EditInspectionViewModel?.Inspection != null)
            {
                // Workflow defaults are applied before the inspection is written. Unlinked
                // documents are linked before closing.
                EditInspectionViewModel.WorkflowViewModel?.SaveChangesWithDefaults(EditInspectionViewModel.Inspection._id, null);
                await _inspectionService.Repository.InsertOrUpdateAsync(EditInspectionViewModel.Inspection);
                await SaveNewDocuments();
                // The editor is deregistered before navigation closes this screen.
                EditInspectionViewModel.Deregister();
                if (_appInfoService.Platform == Platform.iOS && WaitUntilTopmost != null)
                {
                    await WaitUntilTopmost();
                }
                // Only pausing, changed and jump-to-map are set in this result.
                await _navigationService.Close(this, new EditSingleInspectionViewModelResult
                {
                    Pausing = false,
                    Changed = EditInspectionViewModel?.Changed ?? false,
                    JumpToMap = false
                });
            }

        }

        /// <summary>
        /// Shown in the validation banner while InvalidDisplayed is true.
        /// </summary>
        public string InvalidMessage
        {
            get => _invalidMessage;
            set => SetProperty(ref _invalidMessage, value);
        }
        private string _invalidMessage;

        public bool InvalidDisplayed
        {
            get => _invalidDisplayed;
            set => SetProperty(ref _invalidDisplayed, value);
        }
        private bool _invalidDisplayed;

        public string StartButtonText
        {
            get
            {
                // Form, surveillance and container types have no start text. ParentedModule is not
                // in this list, so it can show START or RESUME text even though StartButtonVisible
                // hides it.
                switch (EditInspectionViewModel.InspectionTypeCategory)
                {
                    case DatabaseValue.InspectionTypeCategory.Form:
                    case DatabaseValue.InspectionTypeCategory.Surveillance:
                    case DatabaseValue.InspectionTypeCategory.Container:
                        break;
                    default:
                        switch (EditInspectionViewModel.UIInspectionStatus)
                        {
                            case ViewLogic.Enumerations.InspectionStatus.Planned:
                            case ViewLogic.Enumerations.InspectionStatus.NewInspection:
                                return StatusButtonStart;
                            case ViewLogic.Enumerations.InspectionStatus.Paused:
                                return StatusButtonResume;
                        }
                        break;
                }

                return string.Empty;
            }
        }

        public string StopButtonText
        {
            get
            {
                var isFormOrSurveillanceOrContainer = EditInspectionViewModel.InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form
                    || EditInspectionViewModel.InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Surveillance
                    || EditInspectionViewModel.InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container
                    || EditInspectionViewModel.InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.ParentedModule;

                // These categories show SAVE while not running. Other types show PAUSE only while
                // running.
                switch (EditInspectionViewModel.UIInspectionStatus)
                {
                    case ViewLogic.Enumerations.InspectionStatus.Planned:
                    case ViewLogic.Enumerations.InspectionStatus.NewInspection:
                    case ViewLogic.Enumerations.InspectionStatus.Paused:
                    case ViewLogic.Enumerations.InspectionStatus.Unknown:
                        if (isFormOrSurveillanceOrContainer)
                        {
                            return StatusButtonSave;
                        }
                        break;
                    case ViewLogic.Enumerations.InspectionStatus.Running:
                        if (!isFormOrSurveillanceOrContainer)
                        {
                            return StatusButtonPause;
                        }
                        break;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// The combined panel shows when either the status buttons or the map button applies.
        /// </summary>
        public bool StatusAndMapButtonsVisible => StatusButtonsVisible || MapButtonApplies;

        /// <summary>
        /// Read from the editor on each access; UpdateButtons and the map-visibility handler raise
        /// it.
        /// </summary>
        public bool MapButtonApplies => EditInspectionViewModel.MapButtonApplies;

        /// <summary>
        /// Follows StopButtonText, so the button is hidden whenever no caption applies.
        /// </summary>
        public bool StopButtonVisible => !string.IsNullOrWhiteSpace(StopButtonText);

        /// <summary>
        /// Always the fixed COMPLETE caption; CompleteButtonVisible decides whether it shows.
        /// </summary>
        public string CompleteButtonText => StatusButtonComplete;

        /// <summary>
        /// Start is hidden for form-like categories and shown only while Planned, new or Paused.
        /// </summary>
        public bool StartButtonVisible => (EditInspectionViewModel.InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form
                || EditInspectionViewModel.InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Surveillance
                || EditInspectionViewModel.InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container
                || EditInspectionViewModel.InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.ParentedModule) ? false :
                    EditInspectionViewModel.UIInspectionStatus == ViewLogic.Enumerations.InspectionStatus.Planned
                        || EditInspectionViewModel.UIInspectionStatus == ViewLogic.Enumerations.InspectionStatus.NewInspection
                        || EditInspectionViewModel.UIInspectionStatus == ViewLogic.Enumerations.InspectionStatus.Paused;

        /// <summary>
        /// Complete is hidden for parented modules and once the inspection is completed.
        /// </summary>
        public bool CompleteButtonVisible => EditInspectionViewModel.InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.ParentedModule ? false :
                    EditInspectionViewModel.UIInspectionStatus == ViewLogic.Enumerations.InspectionStatus.Completed
                        ? false
                        : true;

        /// <summary>
        /// Taken from the editor, which decides on its own whether the status buttons apply.
        /// </summary>
        public bool StatusButtonsVisible => EditInspectionViewModel.StatusButtonsVisible;

        /// <summary>
        /// Quick save needs an existing inspection with a visible, editable workflow.
        /// </summary>
        public bool CanQuickSaveAndClose
        {
            get { return EditInspectionViewModel?.IsNewInspection != true && (EditInspectionViewModel?.WorkflowVisible ?? false) && EditInspectionViewModel?.WorkflowViewModel?.IsEditable() == true; }
        }
        /// <summary>
        /// Read from the editor; null when there is no editor. The job handlers index it directly.
        /// </summary>
        public MvxObservableCollection<AssetTypeGroupedByName> JobAssetTypes => EditInspectionViewModel?.JobAssetTypes;
        /// <summary>
        /// Supplied by the view. On iOS every close path awaits it before navigating, and it is
        /// skipped when unset.
        /// </summary>
        public Func<Task> WaitUntilTopmost { get; set; }
        #endregion
    }
}
