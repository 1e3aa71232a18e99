/*
 * Hosts a tabbed job editor made of a details tab backed by an EditJobViewModel, plus optional
 * documents, timesheet, planned-resources and custom module tabs chosen per contract. Prepare
 * stores the arguments. Initialize builds or reuses the child view models, subscribes to sync and
 * notification messages, builds the tab list through UpdateTabs and registers the editor's events.
 * The editor calls back through PostSaveAction, which links documents added before the job had an
 * id and saves module lists and timesheets, and through CloseAction, which closes this view with a
 * result. Contract and asset changes in the editor rebuild the affected tabs, and event handlers
 * are attached and detached with the view's lifetime under a shared lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.InspectionList;
using NormeTix.Data.DataServices.Settings;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Acr.UserDialogs;
using MvvmCross.Navigation;
using Pluralize.NET;
using NormeTix.Models.Composite;
using static NormeTix.DatabaseValue;

namespace NormeTix.ViewModels
{
    public class EditJobTabViewModel : MvxViewModel<EditJobTabViewModelArguments, EditJobTabViewModelResult>, IClosableViewModel
    {
        private readonly IAppInfoService _appInfoService;
        private readonly IWritableRepositoryAsync<ContractDocument> _contractDocumentRepository;
        private readonly ICrashReportingService _crashReportingService;
        private readonly IWritableRepositoryAsync<JobDocument> _jobDocumentRepository;
        private readonly ILogService _logService;
        private readonly IMvxMessenger _messenger;
        private readonly IMvxNavigationService _navigationService;
        private readonly IPermissionsService _permissionsService;
        private readonly IPushNotificationService _pushNotificationService;
        private readonly ITerminologyService _termService;
        private readonly IUserDialogs _userDialogService;
        private readonly IWritableRepositoryAsync<Inspection> _inspectionRepository;
        private readonly IWritableRepositoryAsync<InspectionStatus_> _inspectionStatusRepository;
        private readonly IReadableRepositoryAsync<InspectionType> _inspectionTypeRepository;
        private readonly IReadableRepositoryAsync<ContractSetting> _contractSettingRepository;
        private readonly IDbSettingService _dbSettingService;

        private const string LogKey = "EditJobTab";
        /// <summary>
        /// Documents added while the job has no id; PostSaveAction links them to the saved job, and
        /// SyncMessageRecordUploaded rewrites their ids when the server assigns new ones.
        /// </summary>
        private readonly List<Document> _unlinkedDocuments = new List<Document>();
        /// <summary>
        /// Event subscriptions that are added and removed as one set; _handlersAdded, guarded by
        /// _handlersAddedLocker, records whether they are currently attached.
        /// </summary>
        private readonly List<IHandler> _handlers = new List<IHandler>();
        private readonly object _handlersAddedLocker = new object();
        /// <summary>
        /// Module list view models for the current contract; emptied at the start of every
        /// UpdateTabs and refilled only when that run reaches the end of its module loop.
        /// </summary>
        private readonly List<InspectionViewModel> _customModuleLists = new List<InspectionViewModel>();

        private const string DetailsTabTitle = "DETAILS";
        public event EventHandler AlertsUpdated;
        public event EventHandler TabsUpdated;
        public event EventHandler<TabChangedEventArgs> TabChangedEvent;

        public MvxObservableCollection<TabViewModel> Tabs { get; set; } = new MvxObservableCollection<TabViewModel>();
        /// <summary>
        /// -1 means no tab has been selected yet, which tells the SelectedTabIndex setter there is
        /// no previous tab to look up.
        /// </summary>
        private int _selectedTabIndex = -1;

        private EditJobTabViewModelArguments _parameter;
        /// <summary>
        /// Set by ReloadFromBundle so that Initialize reuses existing child view models; UpdateTabs
        /// resets it.
        /// </summary>
        private bool _reloadingFromStasis;
        private DocumentListViewModel _documentListViewModel = null;
        private TimesheetListViewModel _timesheetListViewModel = null;
        private TimesheetListViewModel _plannedResourcesViewModel = null;
        private AssetWithContractRoad _selectedAsset;

        private MvxSubscriptionToken _syncListener;
        private MvxSubscriptionToken _notificationListener;

        private bool _handlersAdded = false;
        private bool _initialized = false;
        private bool _canSaveAndClose = false;

        /// <summary>
        /// Belongs to the newest UpdateTabs run; replacing it cancels the earlier run, which then
        /// stops at its next cancellation check.
        /// </summary>
        private CancellationTokenSource _updateTabsCancellationToken;
        private readonly object _updateTabsLocker = new object();

        public List<InspectionViewModel> CustomModuleLists {
            get {
                return _customModuleLists;
            }
        }

        public EditJobTabViewModel(IAppInfoService appInfoService,
            IWritableRepositoryAsync<ContractDocument> contractDocumentRepository,
            ICrashReportingService crashReportingService,
            IWritableRepositoryAsync<JobDocument> jobDocumentRepository,
            ILogService logService,
            IMvxMessenger messenger,
            IMvxNavigationService navigationService,
            IPermissionsService permissionsService,
            IPushNotificationService pushNotificationService,
            ITerminologyService termService,
            IUserDialogs userDialogService,
            IWritableRepositoryAsync<Inspection> inspectionRepository,
            IWritableRepositoryAsync<InspectionStatus_> inspectionStatusRepository,
            IReadableRepositoryAsync<InspectionType> inspectionTypeRepository,
            IReadableRepositoryAsync<ContractSetting> contractSettingRepository,
            IDbSettingService dbSettingService) {

            _appInfoService = appInfoService;
            _dbSettingService = dbSettingService;
            _contractDocumentRepository = contractDocumentRepository;
            _crashReportingService = crashReportingService;
            _inspectionRepository = inspectionRepository;
            _inspectionStatusRepository = inspectionStatusRepository;
            _inspectionTypeRepository = inspectionTypeRepository;
            _contractSettingRepository = contractSettingRepository;
            _jobDocumentRepository = jobDocumentRepository;
            _logService = logService;
            _messenger = messenger;
            _navigationService = navigationService;
            _permissionsService = permissionsService;
            _pushNotificationService = pushNotificationService;
            _termService = termService;
            _userDialogService = userDialogService;
            _crashReportingService.RecordAction("EditJobTabViewModel");
        }

        public override void Prepare(EditJobTabViewModelArguments parameter)
        {
            // A placeholder; Initialize sets the final title from the job ids.
            Title = "New Job";
            _parameter = parameter;
        }

        public async override Task Initialize() {
            // Android waits 100 ms before loading; other platforms pass 0 and carry on at once.
            await Task.Delay(_appInfoService.Platform == Platform.Android ? 100 : 0);

            using (_userDialogService.LoadingWithCatch("Loading...")) {
                await base.Initialize();
                await _logService.AddLog(LogLevel.Debug, nameof(EditJobTabViewModel), nameof(Initialize), LogKeyList);
                // The alert button is hidden when the screen was opened from an alert; a null
                // parameter leaves it shown.
                ShowAlertButton = !(_parameter?.FromAlert ?? false);

                // The tokens are kept in fields because the MvvmCross messenger ends a
                // subscription once its token is collected.
                _syncListener = _messenger.Subscribe<SyncMessage>(OnSyncMessage);
                _notificationListener = _messenger.Subscribe<NotificationMessage>(OnNotificationMessage);

                bool unreadNotifications = await _pushNotificationService.AreThereUnreadNotifications();
                UnreadAlerts = unreadNotifications;

                // Either id marks an existing job; with neither, the screen creates a new one.
                Title = (_parameter.JobID != null || _parameter.JobUniqueID != null) ? "Edit Job" : "New Job";
                CreatingLinkedJob = _parameter.CreatingLinkedJob;

                // After a restore the existing child view models are kept and missing ones are
                // built; only a restore with an existing document list reloads it.
                if (!_reloadingFromStasis || EditJobViewModel == null) {
                    EditJobViewModel = Mvx.IoCProvider.IoCConstruct<EditJobViewModel>();
                    EditJobViewModel?.Prepare(GetEditJobViewArguments());
                }

                if (!_reloadingFromStasis || _documentListViewModel == null) {
                    _documentListViewModel = new DocumentListViewModel();
                    // The first document list cannot add and buffers any added document in
                    // _unlinkedDocuments; ReloadDocuments later replaces these arguments.
                    _documentListViewModel.Prepare(new DocumentListViewModelArguments {
                        CanAdd = false,
                        DocumentSections = new List<DocumentListViewModelArgumentsSection>(),
                        PostAddDocument = document => Task.Run(() => _unlinkedDocuments.Add(document))

                    });
                }
                else {
                    await FuncExtensions.WaitUntilTrue(() => _documentListViewModel != null, 2);
                    // Only a restore that kept its document list reaches this branch, and it
                    // refreshes that list.
                    await ReloadDocuments();
                }

                // Both lists are created together and only prepared later, in SetupTimesheetTabs.
                if (!_reloadingFromStasis || _timesheetListViewModel == null) {
                    _timesheetListViewModel = new TimesheetListViewModel();
                    _plannedResourcesViewModel = new TimesheetListViewModel();
                }

                // A null contract falls back to the editor's default contract inside UpdateTabs.
                await UpdateTabs(_parameter?.ContractID);

                // The lambdas read the EditJobViewModel property when AddHandler or RemoveHandler
                // runs, so they act on whichever editor is current at that moment.
                _handlers.Add(new Handler<EventHandler>(EditJobViewModel_ContractChanged, handler => EditJobViewModel.ContractChanged += handler, handler => EditJobViewModel.ContractChanged -= handler));
                _handlers.Add(new Handler<EventHandler>(EditJobViewModel_ShowingConfirmScreen, handler => EditJobViewModel.ShowingConfirmScreen += handler, handler => EditJobViewModel.ShowingConfirmScreen -= handler));

                // Whichever of Initialize and ViewCreated finishes second attaches the handlers:
                // ViewCreated skips until _initialized is set, and this block skips if the
                // handlers are already attached.
                lock (_handlersAddedLocker) {
                    if (!_handlersAdded) {
                        _handlers.ForEach(handler => handler.AddHandler());
                    }
                    _handlersAdded = true;
                    _initialized = true;
                }

                // Selects the details tab, which runs the setter's visibility, event and
                // first-load logic.
                SelectedTabIndex = 0;
                await _logService.AddLog(LogLevel.Debug, nameof(EditJobTabViewModel), $"{nameof(Initialize)} finished", LogKeyList);
            }
        }

        /// <summary>
        /// Save-and-close is offered only for existing jobs, when the editor shows save buttons, or
        /// when a workflow is visible and editable while the job itself cannot be edited; it is
        /// hidden while a save is being confirmed.
        /// </summary>
        private void EditJobViewModel_Initialised(object sender, EventArgs e)
        {
            _canSaveAndClose = (EditJobViewModel.ShowingSaveButtons || 
                               (EditJobViewModel.WorkflowVisible && 
                                (EditJobViewModel.WorkflowViewModel?.IsEditable() ?? false) && 
                                !EditJobViewModel.CanEditJob)) && 
                               !EditJobViewModel.NewJob;
            ShowSaveAndClose = _canSaveAndClose && !EditJobViewModel.ConfirmingSave;
        }

        private void EditJobViewModel_ContractChanged(object sender, EventArgs e)
        {
            // Runs without being awaited, so the event returns before the tabs are rebuilt.
            UpdateTabs(EditJobViewModel?.SelectedContract?._id).DoNotAwait();
        }

        private void EditJobViewModel_ShowingConfirmScreen(object sender, EventArgs e)
        {
            ShowSaveAndClose = _canSaveAndClose && !EditJobViewModel.ConfirmingSave;
        }

        public override void ViewCreated() {
            base.ViewCreated();

            // Attach removes each handler before adding it, so running this on every view creation
            // never subscribes twice.
            if (EditJobViewModel != null) {
                AttachEditJobViewModel(EditJobViewModel);
            }

            // After ViewDestroy cleared _handlersAdded, a recreated view attaches the handlers
            // again here because _initialized is still true.
            lock (_handlersAddedLocker) {
                if (!_handlersAdded && _initialized) {
                    _handlers.ForEach(handler => handler.AddHandler());
                    _handlersAdded = true;
                }
            }
        }

        public override void ViewDestroy(bool viewFinishing = true) {
            lock (_handlersAddedLocker) {
                // All handlers are removed together and the flag is cleared, so the next
                // ViewCreated attaches them again.
                _handlers.ForEach(handler => handler.RemoveHandler());
                _handlersAdded = false;
            }
            base.ViewDestroy(viewFinishing);

            DetachEditJobViewModel(EditJobViewModel);
        }

        /// <summary>
        /// Rebuilds the whole tab list for a contract and replaces Tabs only when the run completes
        /// without being superseded.
        /// </summary>
        private async Task UpdateTabs(int? contractID) {
            var cancellationToken = new CancellationTokenSource();

            lock (_updateTabsLocker) {
                // Clearing and swapping the token happen under one lock, so two overlapping runs
                // cannot both see themselves as current.
                CustomModuleLists?.Clear();
                _updateTabsCancellationToken?.Cancel();
                _updateTabsCancellationToken = cancellationToken;
            }

            // Later rebuilds treat child view models as fresh rather than restored.
            _reloadingFromStasis = false;

            List<Task> androidInitialise = new List<Task>();

            if (contractID == null) {
                contractID = (await EditJobViewModel.GetDefaultContract())?._id;
            }
            // On Android, child view models are initialised here in parallel and awaited together;
            // on iOS, the SelectedTabIndex setter initialises a tab on its first selection
            // instead.
            if (_appInfoService.Platform == Platform.Android) {
                androidInitialise.Add(EditJobViewModel?.Initialize());
            }
            // A newer run has replaced this one; returning leaves Tabs unchanged, and any Android
            // tasks already started are not awaited.
            if (cancellationToken.Token.IsCancellationRequested) {return;}

            // The details tab is always first, so the documents tab, when present, is at index 1.
            var tabsList = new List<TabViewModel> { new TabViewModel { Title = DetailsTabTitle, ViewModel = EditJobViewModel } };
            if (await CanViewDocuments()) {
                if (_appInfoService.Platform == Platform.Android) {
                    androidInitialise.Add(ReloadDocuments());
                }
                if (cancellationToken.Token.IsCancellationRequested) {return;}
                tabsList.Add(new TabViewModel { Title = "DOCUMENTS", ViewModel = _documentListViewModel });
            }

            if (cancellationToken.Token.IsCancellationRequested) {return;}

            // With updateTabsList false, SetupTimesheetTabs only returns the tabs to show and
            // leaves Tabs alone.
            var timesheetTabs = await SetupTimesheetTabs(updateTabsList: false);
            if (timesheetTabs != null && timesheetTabs.Any()) {
                tabsList.AddRange(timesheetTabs);
            }

            // Active parented-module types are loaded for every contract; the per-contract setting
            // below decides which of them become tabs.
            List<InspectionType> moduleTabsToDisplay = await _inspectionTypeRepository.WhereAsync(cmp => cmp.Category == (int)DatabaseValue.InspectionTypeCategory.ParentedModule && cmp.Status == (int)DatabaseValue.Status.Active);
            
            List<InspectionViewModel> inspectionTypesForModuleTabs = new List<InspectionViewModel>();

            if (contractID != null) {
                foreach (InspectionType childModuleInspectionType in moduleTabsToDisplay) {
                    // For a type with _id 42 the setting looked up is
                    // "CustomModuleParentsForInspectionType_42".
                    var settingName = $"CustomModuleParentsForInspectionType_{childModuleInspectionType._id}";
                    var contractSetting = await _contractSettingRepository.FindAsync(cs => cs.ContractID == contractID && cs.Name == settingName && cs.Status == (int)DatabaseValue.Status.Active);
                    // A null CompanyID is passed to the permission check as 0.
                    int childModuleCmpId = childModuleInspectionType.CompanyID ?? 0;
                    bool userHasPermissionToViewModuleTab = await _permissionsService.IsCompanyAndUserAllowed(childModuleCmpId, contractID, null, "Device - View", false, false, "InspectionType", childModuleInspectionType._id);
                    // The setting value is a bit-flag integer. A tab is shown only if the value
                    // parses, the Job bit (1) is set and the user has view permission; a missing or
                    // non-numeric value hides the tab.
                    if (int.TryParse(contractSetting?.Value, out int flags) && userHasPermissionToViewModuleTab && (flags & 1) > 0) {
                        // Each shown module gets its own list, filtered to records parented by
                        // this job's id or unique id; the list does not own the navigation
                        // buttons, as the tab host does.
                        var customModuleListViewModel = Mvx.IoCProvider.IoCConstruct<InspectionViewModel>();
                        customModuleListViewModel.OwnsNavigationButtons = false;

                        customModuleListViewModel.Prepare(new InspectionViewModelArguments {
                            Filter = new InspectionFilter {
                                InspectionTypeID = childModuleInspectionType._id,
                                CustomModuleParentSourceTableName = "Job",
                                CustomModuleParentSourceTableID = _parameter?.JobID,
                                CustomModuleParentSourceTableUniqueID = _parameter?.JobUniqueID,
                                InspectionTypeCategory = DatabaseValue.InspectionTypeCategory.ParentedModule,
                                ContractID = contractID
                            },
                            AllowAdd = true,
                            AllowFilter = false,
                            InspectionForms = true,
                            InitialSort = InspectionForListSortOrder.ModifiedDate,
                            InspectionType = childModuleInspectionType,
                            AllowAddToContainer = false,
                            SyncWhenBrowsingLists = await _dbSettingService.GetBooleanValue("Sync When Browsing Lists", true) && _parameter.AllowSubRegisterToTriggerUpload,
                            SyncWhenDataUpdated = await _dbSettingService.GetBooleanValue("Sync When Data Updated", true) && _parameter.AllowSubRegisterToTriggerUpload,
                            NextNewInspectionGroupID = new NextID(),
                            NextNewInspectionID = new NextID(),
                            NextNewInspectionActionID = new NextID()
                        });
                        inspectionTypesForModuleTabs.Add(customModuleListViewModel);

                        if (_appInfoService.Platform == Platform.Android) {
                            androidInitialise.Add(customModuleListViewModel.Initialize());
                        }
                        if (cancellationToken.Token.IsCancellationRequested) {return;}

                        tabsList.Add(new TabViewModel {
                            Title = childModuleInspectionType.Name.ToUpper(),
                            ViewModel = customModuleListViewModel
                        });
                    }
                }

                // Reached only if no check inside the loop found the run cancelled, so a
                // superseded run leaves CustomModuleLists empty.
                CustomModuleLists.AddRange(inspectionTypesForModuleTabs);
                if (cancellationToken.Token.IsCancellationRequested) {return;}

            }

            // Each Android Initialize task was started when it was added; this only awaits them.
            // Their exceptions are passed on to the caller of UpdateTabs.
            await Task.WhenAll(androidInitialise.Where(t => t != null));

            // Set these after other initialisation, to ensure that EditJobViewModel settings aren't wiped by other viewModel Initialize() calls
            Tabs.ReplaceWith(tabsList);
            // Raised after Tabs is replaced so that listeners read the new list; ShowTabs depends
            // on its count.
            TabsUpdated?.Invoke(this, new EventArgs());
            await RaisePropertyChanged(() => ShowTabs);
        }

        /// <summary>
        /// Works out the timesheet and planned-resources tabs. Existing tabs are found in Tabs by
        /// view model reference, and both tabs need a contract, an asset owner company and at least
        /// one timesheet type; without these, any existing ones are dropped.
        /// </summary>
        private async Task<List<TabViewModel>> SetupTimesheetTabs(bool updateTabsList = true) {
            var timesheetTab = Tabs.Where(t => t.ViewModel == _timesheetListViewModel).FirstOrDefault();
            var plannedResourcesTab = Tabs.Where(t => t.ViewModel == _plannedResourcesViewModel).FirstOrDefault();

            var contractId = EditJobViewModel?.SelectedContract?._id;
            if (contractId != null
                && EditJobViewModel?.SelectedAsset?.AssetCompanyID != null
                && EditJobViewModel?.TimesheetTypes.IsNullOrEmpty() == false) {

                // Index 2 puts the timesheet tab after details and documents; it is increased to 3
                // for the planned-resources tab whenever the timesheet tab ends up visible.
                var preferredIndexForTimesheetTab = 2;
                var tabsToRemove = new List<TabViewModel>();

                var pluralizer = new Pluralizer();

                // CommitTimesheetChanges is false while the job id is null or 0, and creation is
                // offered only for types whose display flags include JobNotComplete.
                _timesheetListViewModel.Prepare(new TimesheetListViewModelArguments {
                    SourceTableIds = new List<int> { _parameter.JobID.GetValueOrDefault() },
                    SourceTableUniqueIds = new List<string> { _parameter.JobUniqueID },
                    SourceTableName = "Job",
                    ContractId = (int)contractId,
                    AssetOwnerCompanyId = (int)EditJobViewModel.SelectedAsset.AssetCompanyID,
                    CanCreate = await _permissionsService.IsCompanyAndUserAllowed((int)EditJobViewModel.SelectedAsset.AssetCompanyID, (int)contractId, "Job", "Device - Create Timesheets", true, false),
                    TimesheetTypesForCreation = EditJobViewModel.TimesheetTypes?.Where(tt => (tt.ContractSettingDisplay & (int)DatabaseValue.TimesheetTypeDisplay.JobNotComplete) != 0).ToList(),
                    PlannedResource = false,
                    CommitTimesheetChanges = _parameter.JobID.GetValueOrDefault() != 0
                });
                bool timesheetVisible;
                (timesheetVisible, timesheetTab) = await AddTimesheetRelatedTab((int)EditJobViewModel.SelectedAsset.AssetCompanyID, (int)contractId, "Device - Edit Timesheets", pluralizer.Pluralize(_termService.GetTerminology(TerminologyKey.Timesheet)).ToUpper(), timesheetTab, _timesheetListViewModel, updateTabsList, preferredIndexForTimesheetTab);
                // A new tab comes back non-null and visible, so the first branch is hit only when
                // permission was denied and there was no tab before; in that case the result stays
                // null.
                if (timesheetTab == null) {
                    timesheetTab = timesheetVisible ? timesheetTab : null;
                }
                else if (!timesheetVisible) {
                    tabsToRemove.Add(timesheetTab);
                    timesheetTab = null;
                }
                else {
                    preferredIndexForTimesheetTab++;
                }

                // Planned resources need at least one timesheet type with an AssetTypeID; without
                // one, an existing planned-resources tab is kept and returned as found.
                if (EditJobViewModel.TimesheetTypes.Where(tt => tt.AssetTypeID != null).IsNullOrEmpty() == false) {
                    _plannedResourcesViewModel.Prepare(new TimesheetListViewModelArguments {
                        SourceTableIds = new List<int> { _parameter.JobID.GetValueOrDefault() },
                        SourceTableUniqueIds = new List<string> { _parameter.JobUniqueID },
                        SourceTableName = "Job",
                        ContractId = (int)contractId,
                        AssetOwnerCompanyId = (int)EditJobViewModel.SelectedAsset.AssetCompanyID,
                        CanCreate = await _permissionsService.IsCompanyAndUserAllowed((int)EditJobViewModel.SelectedAsset.AssetCompanyID, (int)contractId, "Job", "Device - Create Planned Resources", true, false),
                        TimesheetTypesForCreation = EditJobViewModel.TimesheetTypes,
                        PlannedResource = true,
                        CommitTimesheetChanges = _parameter.JobID.GetValueOrDefault() != 0
                    });

                    bool plannedResourcesVisible;
                    (plannedResourcesVisible, plannedResourcesTab) = await AddTimesheetRelatedTab((int)EditJobViewModel.SelectedAsset.AssetCompanyID, (int)contractId, "Device - Edit Planned Resources", "PLANNED RESOURCES", plannedResourcesTab, _plannedResourcesViewModel, updateTabsList, preferredIndexForTimesheetTab);
                    if (plannedResourcesTab == null) {
                        plannedResourcesTab = plannedResourcesVisible ? plannedResourcesTab : null;
                    }
                    else if (!plannedResourcesVisible) {
                        tabsToRemove.Add(plannedResourcesTab);
                        plannedResourcesTab = null;
                    }
                }

                // Removal only touches Tabs when the caller asked for in-place updates; otherwise
                // the caller builds its list from the returned tabs.
                if (updateTabsList && tabsToRemove.Any()) {
                    Tabs.RemoveItems(tabsToRemove);
                    TabsUpdated?.Invoke(this, new EventArgs());
                    await RaisePropertyChanged(() => ShowTabs);
                }
            }
            else {
                // The preconditions failed, so both tabs are dropped and neither is returned.
                List<TabViewModel> tabsToRemove = new List<TabViewModel>();
                if (timesheetTab != null) {tabsToRemove.Add(timesheetTab);}
                timesheetTab = null;
                if (plannedResourcesTab != null) {tabsToRemove.Add(plannedResourcesTab);}
                plannedResourcesTab = null;
                if (updateTabsList && tabsToRemove.Any()) {
                    Tabs.RemoveItems(tabsToRemove);
                    TabsUpdated?.Invoke(this, new EventArgs());
                    await RaisePropertyChanged(() => ShowTabs);
                }
            }

            // Returns the tabs that should now be shown, timesheet first, which UpdateTabs appends
            // after details and documents.
            var tabsAdded = new List<TabViewModel>();
            if (timesheetTab != null) {tabsAdded.Add(timesheetTab);}
            if (plannedResourcesTab != null) {tabsAdded.Add(plannedResourcesTab);}
            return tabsAdded;
        }

        /// <summary>
        /// Returns whether the user may edit this kind of timesheet, together with the tab. A new
        /// tab is created only when permission is granted; an existing tab is reinitialised
        /// instead, and on refusal the tab passed in is returned unchanged.
        /// </summary>
        private async Task<(bool, TabViewModel)> AddTimesheetRelatedTab(int assetOwnerId, int contractId, string permission, string title, TabViewModel tabViewModel, IMvxViewModel viewModel, bool updateTabsList, int preferredIndexForTab) {
            if (await _permissionsService.IsCompanyAndUserAllowed(assetOwnerId, contractId, "Job", permission, true, false)) {
                if (tabViewModel == null) {
                    tabViewModel = new TabViewModel { Title = title, ViewModel = viewModel };
                    if (updateTabsList) {
                        // The index is clamped to the current count, so with only the details tab
                        // present (count 1) and a preferred index of 2, the tab goes in at index
                        // 1.
                        Tabs.Insert(Math.Min(preferredIndexForTab, Tabs.Count), tabViewModel);
                        TabsUpdated?.Invoke(this, new EventArgs());
                        await RaisePropertyChanged(() => ShowTabs);
                    }
                }
                else {
                    await tabViewModel.ViewModel.Initialize();
                }
                return (true, tabViewModel);
            }
            return (false, tabViewModel);
        }

        public bool DocumentTabSelected {
            get {
                // Indexes Tabs directly, so it needs a selected index within the list.
                return Tabs[SelectedTabIndex].ViewModel == _documentListViewModel;
            }
        }

        private async Task<bool> CanViewDocuments() {
            // Either permission is enough to show the documents tab; GetDocumentsParameter checks
            // them separately to decide which sections appear.
            if (await _permissionsService.IsUserAllowedByUsersCompany("Contract Administration", "Device - View Documents")) {return true;}
            if (await _permissionsService.IsUserAllowedByUsersCompany("Job", "Device - Manage Documents")) {return true;}
            return false;
        }

        private void AttachEditJobViewModel(EditJobViewModel viewModel)
        {
            // Removing first makes repeated attaches harmless: the handler ends up subscribed
            // once.
            viewModel.AssetChanged -= EditJobViewModel_AssetChanged;
            viewModel.AssetChanged += EditJobViewModel_AssetChanged;

            // These are single delegates, so assigning them replaces any earlier callback instead
            // of adding to it.
            viewModel.PostSaveAction = EditJobViewModel_PostSaveAction;
            viewModel.CloseAction = EditJobViewModel_CloseAction;

            viewModel.Initialised -= EditJobViewModel_Initialised;
            viewModel.Initialised += EditJobViewModel_Initialised;
        }

        private void DetachEditJobViewModel(EditJobViewModel viewModel) {
            if (viewModel == null) {return;}

            viewModel.AssetChanged -= EditJobViewModel_AssetChanged;

            viewModel.Initialised -= EditJobViewModel_Initialised;

            viewModel.PostSaveAction = null;
            viewModel.CloseAction = null;
        }

        /// <summary>
        /// Only _parameter is saved, as JSON; a failure is logged instead of thrown, and the log
        /// includes any value already stored under the key.
        /// </summary>
        protected override void SaveStateToBundle(IMvxBundle bundle) {
            try {
                base.SaveStateToBundle(bundle);
                IMvxJsonConverter jsonConverter = Mvx.IoCProvider.Resolve<IMvxJsonConverter>();
                bundle.Data[nameof(_parameter)] = jsonConverter.SerializeObject(_parameter);
            }
            catch (Exception ex) {
                var _fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditJobTabViewModel), $"Failed to save state {(bundle?.Data != null && bundle.Data.TryGetValue(nameof(_parameter), out var savedParameter) ? savedParameter : null)}", ex, _fullSyncService.LastUsedHost);
            }
        }

        /// <summary>
        /// The flag is set only after the parameter deserialises; a missing key makes the
        /// dictionary indexer throw, and the exception is logged while the flag stays false.
        /// </summary>
        protected override void ReloadFromBundle(IMvxBundle state) {
            string jsonState = null;
            try {
                base.ReloadFromBundle(state);
                IMvxJsonConverter jsonConverter = Mvx.IoCProvider.Resolve<IMvxJsonConverter>();
                jsonState = state.Data[nameof(_parameter)];
                _parameter = jsonConverter.DeserializeObject<EditJobTabViewModelArguments>(jsonState);
                _reloadingFromStasis = true;
            }
            catch (Exception ex) {
                var _fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditJobTabViewModel), $"Failed to restore state {jsonState}", ex, _fullSyncService.LastUsedHost);
            }
        }

        private async Task ReloadDocuments() {
            if (_documentListViewModel == null) {return;}
            // The arguments are rebuilt each time, so permission changes and the current job id
            // are picked up on every reload.
            DocumentListViewModelArguments arguments = await GetDocumentsParameter();

            if (arguments != null) {
                _documentListViewModel.Prepare(arguments);
                await _documentListViewModel.Initialize();
            }
        }

        private async Task<DocumentListViewModelArguments> GetDocumentsParameter() {
            await _logService.AddLog(LogLevel.Debug, nameof(EditJobTabViewModel), $"{nameof(GetDocumentsParameter)}", LogKeyList);

            // Without a job, the contract id becomes 0 and the job id is null, so the lookups
            // below find nothing for those sections.
            var contractId = EditJobViewModel.Job?.ContractID ?? 0;
            var jobId = EditJobViewModel.Job?._id;
            var sections = new List<DocumentListViewModelArgumentsSection>();
            var canAdd = false;
            // The contract section can delete with its own permission but can never edit.
            if (await _permissionsService.IsUserAllowedByUsersCompany("Contract Administration", "Device - View Documents")) {
                var sectionsList = sections;
                var sectionContractDocument = new DocumentListViewModelArgumentsSection();
                sectionContractDocument.Title = _termService.GetTerminology(TerminologyKey.Contract);
                sectionContractDocument.GetDocumentIds = async () => (await _contractDocumentRepository.WhereAsync(contractDoc => contractDoc.ContractID == contractId && contractDoc.Status == (int)DatabaseValue.Status.Active))?.ConvertAll(contractDoc => new IdAndUniqueId { Id = contractDoc.DocumentID });
                sectionContractDocument.CanDelete = await _permissionsService.IsUserAllowedByUsersCompany("Contract Administration", "Device - Delete Documents");
                sectionContractDocument.PostDeleteDocument = document => DocumentListViewModelArgumentsSection.GeneratePostDeleteDocument(document, _contractDocumentRepository, cd => cd.DocumentID == document._id && cd.ContractID == contractId);
                sectionContractDocument.CanEdit = false;
                sectionsList.Add(sectionContractDocument);
            }

            if (await _permissionsService.IsUserAllowedByUsersCompany("Job", "Device - Manage Documents")) {
                // With the job section present, contract documents can be copied into the job, and
                // the empty-list message mentions this only when a contract section exists.
                sections.ForEach(getDoc => getDoc.CanCopy = true);
                var addJobDocumentString = sections.Count > 0 ? ", or duplicate Contract Documents from the list above" : "";

                var sectionsList = sections;
                var sectionJobDocument = new DocumentListViewModelArgumentsSection();
                sectionJobDocument.Title = "Job";
                sectionJobDocument.GetDocumentIds = async () => (await _jobDocumentRepository.WhereAsync(jobDoc => jobDoc.JobID == jobId && jobDoc.Status == (int)DatabaseValue.Status.Active))?.ConvertAll(jobDoc => new IdAndUniqueId { Id = jobDoc.DocumentID, UniqueId = jobDoc.DocumentUniqueID });
                sectionJobDocument.CanDelete = await _permissionsService.IsUserAllowedByUsersCompany("Job", "Device - Delete Documents");
                sectionJobDocument.PostDeleteDocument = document => DocumentListViewModelArgumentsSection.GeneratePostDeleteDocument(document, _jobDocumentRepository, jd => jd.DocumentID == document._id && jd.JobID == jobId);
                sectionJobDocument.EmptyListMessage = $"There are currently no documents attached. Add new Documents from your Device or Cloud storage providers by tapping the plus button below{addJobDocumentString}.";
                sectionsList.Add(sectionJobDocument);
                canAdd = true;
            }

            await _logService.AddLog(LogLevel.Debug, nameof(EditJobTabViewModel), $"{nameof(GetDocumentsParameter)} finished", LogKeyList);

            // When the job id is 0 an added document is held in _unlinkedDocuments for
            // PostSaveAction; otherwise a link row with a new GUID is written at once.
            return new DocumentListViewModelArguments {
                DocumentSections = sections,
                PostAddDocument = jobId == 0 
                ? new Func<Document, Task>(document => Task.Run(() => _unlinkedDocuments.Add(document))) 
                : document => 
                    _jobDocumentRepository.InsertOrUpdateAsync(new JobDocument { 
                            JobID = EditJobViewModel.Job._id,
                            JobUniqueID = EditJobViewModel.Job.UniqueID,
                            DocumentID = document._id,
                            DocumentUniqueID = document.UniqueID,
                            Status = (int)DatabaseValue.Status.Active,
                            UniqueID = Guid.NewGuid().ToString()
                        }
                    ),
                CanAdd = canAdd
            };
        }

        /// <summary>
        /// Copies the tab arguments field for field into the editor's arguments.
        /// </summary>
        private EditJobViewArguments GetEditJobViewArguments() {
            return new EditJobViewArguments {
                JobID = _parameter.JobID,
                JobUniqueID = _parameter.JobUniqueID,
                AssetTypeIDs = _parameter.AssetTypeIDs,
                AllowHazard = _parameter.AllowHazard,
                JobIDLinkedJob = _parameter.JobIDLinkedJob,
                JobUniqueIDLinkedJob = _parameter.JobUniqueIDLinkedJob,
                CopyFromJobUniqueID = _parameter.CopyFromJobUniqueID,
                AddToInspectionUniqueID = _parameter.AddToInspectionUniqueID,
                AddToInspectionID = _parameter.AddToInspectionID,
                CopyInspectionCarriageway = _parameter.CopyInspectionCarriageway,
                AddToInspectionActionUniqueID = _parameter.AddToInspectionActionUniqueID,
                AddToInspectionActionID = _parameter.AddToInspectionActionID,
                InspectionContractRoadIds = _parameter.InspectionContractRoadIds,
                AssetUniqueID = _parameter.AssetUniqueID,
                AssetID = _parameter.AssetID,
                InspectionRouteAssetIds = _parameter.InspectionRouteAssetIds,
                FromAlert = _parameter.FromAlert,
                CreatedSurveillanceUniqueIDs = _parameter.CreatedSurveillanceUniqueIDs,
                CreatingLinkedJob = _parameter.CreatingLinkedJob,
                MakingSafe = _parameter.MakingSafe,
                AssetTypes = _parameter.AssetTypes,
                SetLinkedIDWithoutCopy = _parameter.SetLinkedIDWithoutCopy,
                AllowRebuildPrompt = _parameter.AllowRebuildPrompt,
                ContractID = _parameter.ContractID,
                ContainerInspectionID = _parameter.ContainerInspectionID
            };
        }

        #region EditJobViewModel communication
        /// <summary>
        /// An async void event handler: the document reload is not awaited, and SetupTimesheetTabs
        /// updates Tabs in place because updateTabsList defaults to true.
        /// </summary>
        private async void EditJobViewModel_AssetChanged(object sender, EditJobViewModel.AssetChangedEventArgs e) {
            _selectedAsset = e.SelectedAsset;
            ReloadDocuments().DoNotAwait();

            await SetupTimesheetTabs();
        }

        /// <summary>
        /// Runs after the editor saves, when the job has its id: buffered documents are linked
        /// first, then module lists are saved, then both timesheet lists are saved against the job.
        /// </summary>
        private async Task EditJobViewModel_PostSaveAction() {
            foreach (Document unlinkedDocument in _unlinkedDocuments) {
                await _jobDocumentRepository.InsertOrUpdateAsync(new JobDocument { 
                    JobID = EditJobViewModel.Job._id,
                    JobUniqueID = EditJobViewModel.Job.UniqueID,
                    DocumentID = unlinkedDocument._id,
                    DocumentUniqueID = unlinkedDocument.UniqueID,
                    UniqueID = Guid.NewGuid().ToString(),
                    Status = (int)DatabaseValue.Status.Active
                });
            }
            await SaveAllParentedModuleTabs(EditJobViewModel.Job);
            await _timesheetListViewModel.Save(EditJobViewModel.Job._id, EditJobViewModel.Job.UniqueID);
            await _plannedResourcesViewModel.Save(EditJobViewModel.Job._id, EditJobViewModel.Job.UniqueID);
        }

        /// <summary>
        /// Map and document cleanup happen before the result is built and the view is closed.
        /// </summary>
        private async Task EditJobViewModel_CloseAction() {
            EditJobViewModel.MapViewModel?.CleanupOnClose();
            _documentListViewModel?.ClearForClosing();

            List<int> idOfOtherJobsModified = null;
            List<string> uniqueIDOfOtherJobsModified = null;
            // Completed child jobs are split by key: for example, one with unique id "x" and one
            // without a unique id but with JobId 7 give unique ids ["x"] and ids [7]. Both lists
            // stay null when none is complete.
            if (EditJobViewModel.ChildJobsToComplete.Any(j => j.Complete)) {
                uniqueIDOfOtherJobsModified = EditJobViewModel.ChildJobsToComplete.Where(j => j.Complete && j.JobUniqueId != null).Select(j => j.JobUniqueId).ToList();
                idOfOtherJobsModified = EditJobViewModel.ChildJobsToComplete.Where(j => j.Complete && j.JobUniqueId == null).Select(j => j.JobId).ToList();
            }
            // CreateLinkedJob asks the caller to create a linked job only when one was requested
            // and not already created on save.
            await _navigationService.Close(this, new EditJobTabViewModelResult {
                Changed = true,
                JobID = EditJobViewModel.Job._id,
                JobUniqueID = EditJobViewModel.Job.UniqueID,
                CreateLinkedJob = EditJobViewModel.CreateLinkedJob && !EditJobViewModel.CreateLinkedJobOnSave,
                OpenJobUniqueID = EditJobViewModel.OpenChildJob ? EditJobViewModel.ChildJobUniqueId : null,
                LinkedJobCreated = EditJobViewModel.CreateLinkedJobOnSave,
                MadeSafe = EditJobViewModel.MadeSafe && EditJobViewModel.MadeSafeDisplayed,
                AssetTypeID = EditJobViewModel.AssetType?._id,
                ContractID = EditJobViewModel.Job.ContractID,
                OtherModifiedJobIds = idOfOtherJobsModified,
                OtherModifiedJobUniqueIds = uniqueIDOfOtherJobsModified
            });
        }

        private async Task SaveAndClose() {
            await EditJobViewModel.SaveAndClose();
        }

        /// <summary>
        /// Each surveillance inspection created for this screen is marked Deleted and written back
        /// instead of being removed; a null or empty list does nothing.
        /// </summary>
        private async Task DeletePrecreatedSurveillance() {
            if (!_parameter?.CreatedSurveillanceUniqueIDs.IsNullOrEmpty() ?? false) {
                foreach (var surveillanceUniqueID in _parameter.CreatedSurveillanceUniqueIDs) {
                    var surveillanceInspection = await _inspectionRepository.FindAsync(i => i.UniqueID == surveillanceUniqueID);
                    if (surveillanceInspection != null) {
                        surveillanceInspection.Status = (int)Status.Deleted;
                        await _inspectionRepository.InsertOrUpdateAsync(surveillanceInspection);
                    }
                }
            }
        }

        /// <summary>
        /// Only lists that keep rows in memory have pending parented modules to write against the
        /// job.
        /// </summary>
        private async Task SaveAllParentedModuleTabs(Job job) {
            if (!CustomModuleLists.IsNullOrEmpty()) foreach (InspectionViewModel customModuleList in CustomModuleLists) {
                if (customModuleList.KeepRowsInMemory) {
                    await customModuleList.SaveTemporaryParentedModules(job?._id, job?.UniqueID);
                }
            }
        }

        /// <summary>
        /// With no editor the screen closes unchanged without asking. While a save is being
        /// confirmed, the confirmation is cancelled and the screen stays open. Otherwise the user
        /// is asked only when there are changes.
        /// </summary>
        public async Task CloseCommandAction() {
            _crashReportingService.RecordAction(nameof(EditJobTabViewModel) + " - CloseCommandAction", nameof(EditJobTabViewModel));
            if (EditJobViewModel == null) {
                var _fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditJobTabViewModel), $"{nameof(CloseCommandAction)} but EditJobViewModel is null, will close without confirmation", _fullSyncService.LastUsedHost);
                await DeletePrecreatedSurveillance();
                _documentListViewModel?.ClearForClosing();
                await _navigationService.Close(this, new EditJobTabViewModelResult { 
                    Changed = false,
                    AssetTypeID = null,
                    ContractID = null
                });
                return;
            }

            if (EditJobViewModel.ConfirmingSave) {
                EditJobViewModel.ConfirmCancel();
            }
            else {
                var simJobsliText = string.Empty;
                if (EditJobViewModel.SimilarJobsMerged) {
                    simJobsliText = "\n\nThe jobs you have merged have already been linked to this job.";
                }
                bool confirmed = !EditJobViewModel.Changed;
                if (!confirmed) {
                    confirmed = await _userDialogService.ConfirmAsync($"Any changes you have made will be lost, are you sure you want to leave?{simJobsliText}", $"Are you sure?");
                }
                if (confirmed) {
                    EditJobViewModel.CleanupPhotos();
                    await DeletePrecreatedSurveillance();
                    _documentListViewModel?.ClearForClosing();
                    EditJobViewModel.MapViewModel?.CleanupOnClose();

                    await _navigationService.Close(this, new EditJobTabViewModelResult {
                        Changed = EditJobViewModel.SimilarJobsMerged || CreatingLinkedJob,
                        AssetTypeID = EditJobViewModel.AssetType?._id,
                        ContractID = EditJobViewModel.SelectedContract?._id
                    });
                }
            }
        }

        private void TabSelectedCommandAction(int index) {
            _crashReportingService.RecordAction(nameof(EditJobTabViewModel) + " - TabSelectedCommandAction", nameof(EditJobTabViewModel));
            SelectedTabIndex = index;
        }

        public async Task ShowAlerts() {
            _crashReportingService.RecordAction(nameof(EditJobTabViewModel) + " - ShowAlerts", nameof(EditJobTabViewModel));
            await _navigationService.Navigate<AlertActivityViewModel, AlertViewModelArguments, AlertViewModelResult>(new AlertViewModelArguments());
        }
        #endregion

        #region Utilities
        private void OnNotificationMessage(NotificationMessage message) {
            _crashReportingService.RecordAction($"{nameof(EditJobTabViewModel)} - {nameof(OnNotificationMessage)} - {message?.NotificationMessageType}", new List<string> { nameof(EditJobTabViewModel), nameof(OnNotificationMessage) });
            // Only count updates are handled; the alert flag is true when at least one
            // notification is unread.
            if (message.NotificationMessageType == NotificationMessage.MessageType.NotificationCountUpdated) {
                UnreadAlerts = message.NotificationCount > 0;
                AlertsUpdated?.Invoke(this, new EventArgs());
            }
        }

        private void OnSyncMessage(SyncMessage message) {
            if (message.SyncMessageType == SyncMessage.MessageType.RecordUploaded) {
                SyncMessageRecordUploaded(message.RecordUploadDetails);
            }
        }

        private void SyncMessageRecordUploaded(SyncMessage.SyncRecordUpload e) {
            // Nothing to remap when the id did not change; a null event also ends here, as both
            // sides are null.
            if (e?.OriginalId == e?.NewId) {return;}

            switch (e?.Item) {
                case Document _:
                    _crashReportingService.RecordAction($"{nameof(EditJobTabViewModel)} - {nameof(SyncMessageRecordUploaded)} - {e?.Item?.TableName}, {e?.OriginalId}, {e?.NewId}", new List<string> { nameof(EditJobTabViewModel), nameof(OnSyncMessage) });
                    // Keeps buffered documents pointing at the server id, so PostSaveAction links
                    // the right record.
                    _unlinkedDocuments.Where(doc => doc._id == e.OriginalId).ToList().ForEach(doc => doc._id = e.NewId);
                    break;
                case Job _:
                    // Swaps the job's temporary id for the server id in both timesheet lists so
                    // their later saves and lookups use the new id.
                    if (_timesheetListViewModel?.Parameter?.SourceTableName == "Job" && _timesheetListViewModel?.Parameter?.SourceTableIds?.Contains(e.OriginalId) == true)
                    {
                        _timesheetListViewModel.Parameter.SourceTableIds.Remove(e.OriginalId);
                        _timesheetListViewModel.Parameter.SourceTableIds.Add(e.NewId);
                    }
                    if (_plannedResourcesViewModel?.Parameter?.SourceTableName == "Job" && _plannedResourcesViewModel?.Parameter?.SourceTableIds?.Contains(e.OriginalId) == true)
                    {
                        _plannedResourcesViewModel.Parameter.SourceTableIds.Remove(e.OriginalId);
                        _plannedResourcesViewModel.Parameter.SourceTableIds.Add(e.NewId);
                    }
                    break;
            }
        }
        #endregion

        private async Task AddLog(string message) {
            var _fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
            await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditJobTabViewModel), message, _fullSyncService.LastUsedHost);
        }

        /// <summary>
        /// Each read creates a new command object.
        /// </summary>
        public ICommand SaveAndCloseCommand => new MvxAsyncCommand(SaveAndClose);
        public ICommand CloseCommand => new MvxAsyncCommand(CloseCommandAction);
        public ICommand TabSelectedCommand => new MvxCommand<int>(TabSelectedCommandAction);
        public ICommand ShowAlertsCommand => new MvxAsyncCommand(ShowAlerts);
        public ICommand LogCommand => new MvxAsyncCommand<string>(AddLog);

        private static readonly List<string> LogKeyList = new List<string> { LogKey };

        private string _title;
        public string Title {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public bool ShowingSimilarJobsList => EditJobViewModel.ShowingSimilarJobsList;

        /// <summary>
        /// True only when there is at least one tab besides details.
        /// </summary>
        public bool ShowTabs => Tabs.Count > 1;

        private bool _showAlertButton;
        public bool ShowAlertButton {
            get { return _showAlertButton; }
            set { SetProperty(ref _showAlertButton, value); }
        }

        private bool _unreadAlerts;
        public bool UnreadAlerts {
            get { return _unreadAlerts; }
            set { SetProperty(ref _unreadAlerts, value); }
        }

        private bool _showSaveAndClose;
        public bool ShowSaveAndClose {
            get { return _showSaveAndClose; }
            set { SetProperty(ref _showSaveAndClose, value); }
        }

        private bool _creatingLinkedJob;
        public bool CreatingLinkedJob {
            get { return _creatingLinkedJob; }
            set { SetProperty(ref _creatingLinkedJob, value); }
        }

        private EditJobViewModel _editJobViewModel;

        public EditJobViewModel EditJobViewModel {
            get { return _editJobViewModel; }
            set {
                // Detaching the old editor before attaching the new one keeps only one editor
                // wired to this screen's callbacks.
                if (_editJobViewModel != null) {
                    DetachEditJobViewModel(_editJobViewModel);
                }

                _editJobViewModel = value;

                if (_editJobViewModel != null) {
                    AttachEditJobViewModel(_editJobViewModel);
                }

                // The details tab is pointed at the new editor so the tab list and the property
                // stay in step.
                TabViewModel tab = Tabs.FirstOrDefault(t => t.Title == DetailsTabTitle);
                if (tab != null) {
                    tab.ViewModel = _editJobViewModel;
                }
            }
        }

        public int SelectedTabIndex {
            get { return _selectedTabIndex; }
            set {
                // Values outside the list, such as -1 or Tabs.Count, are ignored and leave the
                // selection unchanged.
                if (value < 0 || value >= Tabs.Count) { return; }

                TabViewModel oldSelectedTab = _selectedTabIndex >= 0 ? Tabs[_selectedTabIndex] : null;

                SetProperty(ref _selectedTabIndex, value);

                var selectedTab = Tabs[_selectedTabIndex];
                // Only the module list on the selected tab is marked visible; all others are
                // hidden.
                CustomModuleLists?.ForEach(list => list.IsVisible = selectedTab?.ViewModel == list);
                TabChangedEvent?.Invoke(this, new TabChangedEventArgs { SelectedViewModel = selectedTab.ViewModel, Index = _selectedTabIndex });

                // ContentLoaded makes first-load work run once per tab, though the change event
                // above is raised on every selection.
                if (Tabs[_selectedTabIndex].ContentLoaded) { return; }

                // On iOS, non-document tabs are initialised on their first selection and the call
                // is not awaited; Android initialised them in UpdateTabs.
                if (_appInfoService.Platform == Platform.iOS &&
                    !(Tabs[_selectedTabIndex].ViewModel is DocumentListViewModel) &&
                    oldSelectedTab != selectedTab) {
                    Tabs[_selectedTabIndex].ViewModel.Initialize();
                }

                Tabs[_selectedTabIndex].ContentLoaded = true;
            }
        }
    }
}
