/*
 * Runs a tabbed screen for one capital work task and reports back whether the task was changed.
 * Prepare stores the arguments, and Initialize must run after it. Initialize loads any missing
 * task, capital work and type, fetches timesheet types and the unread-alert flag, and builds the
 * tabs in a fixed order: the task detail tab first, then the documents, timesheet and
 * planned-resources tabs when permissions and data allow. Events from the detail view model are
 * wired through the handler list and unwired in ViewDestroy. Closing passes the accumulated change
 * flags back through the navigation service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using NormeTix.Services;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Pluralize.NET;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.TimesheetTypesWithCompany;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Data.Repository;
using NormeTix.Data.DataServices.CapitalWorkTasks;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Data.DataServices.CapitalWorks;
using MvvmCross.Navigation;
using System.Windows.Input;
using MvvmCross.Plugin.Messenger;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// The close result is built from the _changed and _statusChanged fields, which are set only by
    /// the detail view model's TaskChanged event.
    /// </summary>
    public class CapitalWorkTaskTabViewModel : MvxViewModel<CapitalWorkTaskTabViewModelArguments, CapitalWorkTaskTabViewModelResult>, IClosableViewModel
    {
        #region Properties

        /// <summary>
        /// Set by Prepare and dereferenced without a null check at the start of Initialize, so
        /// Prepare must run first.
        /// </summary>
        private CapitalWorkTaskTabViewModelArguments _parameter;
        private readonly IAppInfoService _appInfoService;
        private readonly IWritableRepositoryAsync<ContractDocument> _contractDocumentRepository;
        private readonly IWritableRepositoryAsync<CapitalWorkDocument> _capitalWorkDocumentRepository;
        private readonly IWritableRepositoryAsync<CapitalWorkTaskDocument> _capitalWorkTaskDocumentRepository;
        private readonly ICapitalWorkService _capitalWorkService;
        private readonly ICapitalWorkTaskService _capitalWorkTaskService;
        private readonly IWritableRepositoryAsync<CapitalWorkType> _capitalWorkTypeRepository;
        private readonly IMvxNavigationService _navigationService;
        private readonly IPermissionsService _permissionsService;
        private readonly IPushNotificationService _pushNotificationService;
        private readonly ITerminologyService _termService;
        private readonly ITimesheetTypeWithCompanyService _timesheetTypeService;
        private readonly IUserDialogs _userDialogService;
        /// <summary>
        /// Keeping this token referenced keeps the NotificationMessage subscription alive, because
        /// MvvmCross messenger subscriptions are weak by default.
        /// </summary>
        private MvxSubscriptionToken _notificationListener;
        private readonly IMvxMessenger _messenger;
        /// <summary>
        /// Never reset once set to true, so any TaskChanged event during the screen's life makes
        /// the result report Changed.
        /// </summary>
        private bool _changed;
        /// <summary>
        /// Overwritten on every TaskChanged event, so it reflects only the most recent event, not
        /// whether any event changed the status.
        /// </summary>
        private bool _statusChanged;
        private CapitalWorkType _capitalWorkType;
        private CapitalWorkWithWkb _capitalWork;
        private CapitalWorkTaskWithWkb _capitalWorkTask;
        private List<TimesheetTypeWithCompany> _timesheetTypes;
        /// <summary>
        /// A one-shot action that ViewAppearing runs and then clears; CloseCapitalWorkTask stores
        /// its close call here as well as running it at once.
        /// </summary>
        private Func<Task> _runOnAppearing;
        private DocumentListViewModel _documentListViewModel;
        /// <summary>
        /// Assigned on each SetupTimesheetTab call that gets past its checks, so when both tabs are
        /// built it ends up holding the planned-resources list.
        /// </summary>
        private TimesheetListViewModel _timesheetListViewModel;
        private TimesheetListViewModel _plannedResourcesViewModel;
        private CapitalWorkTaskDetailViewModel _capitalWorkTaskDetailViewModel;

        /// <summary>
        /// Each entry pairs a callback with its add and remove functions. All are attached together
        /// in Initialize and detached together in ViewDestroy.
        /// </summary>
        private readonly List<IHandler> _handlers = new List<IHandler>();

        /// <summary>
        /// Index 0 is always the TASK tab, because it is added before additionalTabs.
        /// AddTaskSavedHandler depends on this.
        /// </summary>
        public MvxObservableCollection<TabViewModel> Tabs { get; } = new MvxObservableCollection<TabViewModel>();

        public int CapitalWorkTaskID { get; private set; }
        public bool ShowTabs
        {
            get => _showTabs;
            set => SetProperty(ref _showTabs, value);
        }

        private bool _showTabs;

        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                // Out-of-range values are ignored with no event. For example, with two tabs,
                // setting 2 or -1 leaves the selection unchanged.
                if (value < 0 || value >= Tabs.Count)
                    return;

                SetProperty(ref _selectedTabIndex, value);

                // The event fires even when the index equals the current one, because
                // SetProperty's return value is not checked.
                var selectedViewModel = Tabs[_selectedTabIndex];
                TabChangedEvent?.Invoke(this, new TabChangedEventArgs
                {
                    SelectedViewModel = selectedViewModel.ViewModel,
                    Index = _selectedTabIndex
                });

                // ContentLoaded makes the rest run at most once per tab. On iOS the tab's view
                // model is initialized on first selection. On other platforms the tab is only
                // marked as loaded here.
                if (Tabs[_selectedTabIndex].ContentLoaded)
                    return;

                if (_appInfoService.Platform == Platform.iOS)
                    Tabs[_selectedTabIndex].ViewModel.Initialize();

                Tabs[_selectedTabIndex].ContentLoaded = true;
            }
        }

        /// <summary>
        /// Each read creates a new command instance.
        /// </summary>
        public ICommand ShowAlertsCommand => new MvxAsyncCommand(ShowAlerts);

        public async Task ShowAlerts()
        {
            await _navigationService.Navigate<AlertActivityViewModel, AlertViewModelArguments, AlertViewModelResult>(new AlertViewModelArguments());
        }

        public bool UnreadAlerts
        {
            get => _unreadAlerts;
            set => SetProperty(ref _unreadAlerts, value);
        }

        private int _selectedTabIndex;
        private bool _unreadAlerts;

        /// <summary>
        /// Sets _changed and _statusChanged; these are read only when the close result is built.
        /// </summary>
        private void OnTaskChanged(object sender, CapitalWorkTaskDetailViewModel.TaskChangedEventArgs args)
        {
            _changed = true;
            _statusChanged = args.StatusChanged;
        }
        /// <summary>
        /// These add and remove functions act on the _capitalWorkTaskDetailViewModel field, so they
        /// must run after Initialize has assigned it.
        /// </summary>
        private void AddTaskChangedHandler(EventHandler<CapitalWorkTaskDetailViewModel.TaskChangedEventArgs> handler)
        {
            _capitalWorkTaskDetailViewModel.TaskChanged += handler;
        }
        private void RemoveTaskChangedHandler(EventHandler<CapitalWorkTaskDetailViewModel.TaskChangedEventArgs> handler)
        {
            _capitalWorkTaskDetailViewModel.TaskChanged -= handler;
        }
        /// <summary>
        /// async void because it is an event handler. Whoever raises TaskSaved does not wait for
        /// the close to finish.
        /// </summary>
        private async void OnTaskSaved(object sender, EventArgs args)
        {
            await CloseCapitalWorkTask();
        }
        /// <summary>
        /// Reaches the detail view model through Tabs[0], not through the field, so it needs the
        /// TASK tab at index 0 when the handlers are attached.
        /// </summary>
        private void AddTaskSavedHandler(EventHandler<EventArgs> handler)
        {
            (Tabs[0].ViewModel as CapitalWorkTaskDetailViewModel).TaskSaved += handler;
        }
        private void RemoveTaskSavedHandler(EventHandler<EventArgs> handler)
        {
            (Tabs[0].ViewModel as CapitalWorkTaskDetailViewModel).TaskSaved -= handler;
        }
        /// <summary>
        /// Re-raises the detail view model's completion with this view model as the sender.
        /// </summary>
        private void OnDetailInitializeCompleted(object sender, EventArgs args)
        {
            DetailInitializeCompleted?.Invoke(this, new EventArgs());
        }
        private void AddDetailInitializeCompletedHandler(EventHandler handler)
        {
            _capitalWorkTaskDetailViewModel.DetailInitializeCompleted += handler;
        }
        private void RemoveDetailInitializeCompletedHandler(EventHandler handler)
        {
            _capitalWorkTaskDetailViewModel.DetailInitializeCompleted -= handler;
        }

        public event EventHandler AlertsUpdated;
        public event EventHandler DetailInitializeCompleted;
        public event EventHandler<TabChangedEventArgs> TabChangedEvent;

        #endregion

        public CapitalWorkTaskTabViewModel(IAppInfoService appInfoService,
            ICapitalWorkService capitalWorkService,
            IWritableRepositoryAsync<CapitalWorkDocument> capitalWorkDocumentRepository,
            ICapitalWorkTaskService capitalWorkTaskService,
            IWritableRepositoryAsync<CapitalWorkType> capitalWorkTypeRepository,
            IWritableRepositoryAsync<CapitalWorkTaskDocument> capitalWorkTaskDocumentRepository,
            IWritableRepositoryAsync<ContractDocument> contractDocumentRepository,
            IMvxMessenger messenger,
            IMvxNavigationService navigationService,
            IPermissionsService permissionsService,
            IPushNotificationService pushNotificationService,
            ITerminologyService termService,
            ITimesheetTypeWithCompanyService timesheetTypeService,
            IUserDialogs userDialogService)
        {
            _appInfoService = appInfoService;
            _capitalWorkService = capitalWorkService;
            _capitalWorkDocumentRepository = capitalWorkDocumentRepository;
            _capitalWorkTaskDocumentRepository = capitalWorkTaskDocumentRepository;
            _capitalWorkTaskService = capitalWorkTaskService;
            _capitalWorkTypeRepository = capitalWorkTypeRepository;
            _contractDocumentRepository = contractDocumentRepository;
            _messenger = messenger;
            _navigationService = navigationService;
            _permissionsService = permissionsService;
            _pushNotificationService = pushNotificationService;
            _termService = termService;
            _timesheetTypeService = timesheetTypeService;
            _userDialogService = userDialogService;
        }

        public override void Prepare(CapitalWorkTaskTabViewModelArguments parameter)
        {
            _parameter = parameter;
        }

        /// <summary>
        /// The tabs are only built here, and DocumentTabSelected and the handler functions need
        /// them, so this must finish before they are used.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();

            // Everything inside runs while the disposable returned by LoadingWithCatch is held. It
            // is disposed when the block exits, before the Android document initialization at the
            // end.
            using (_userDialogService.LoadingWithCatch())
            {
                // A missing task ID becomes 0. That value is passed on to the detail tab, the
                // timesheet source ids and the document queries.
                CapitalWorkTaskID = _parameter.CapitalWorkTaskID ?? 0;
                _capitalWork = _parameter.CapitalWork;
                _capitalWorkType = _parameter.CapitalWorkType;
                var companyIds = new List<int> { App.CompanyID };

                // The task is fetched only when no capital work was passed in. When a capital work
                // is supplied, _capitalWorkTask stays null and the detail view model gets a null
                // task.
                if (_capitalWork == null)
                {
                    _capitalWorkTask = await _capitalWorkTaskService.GetCapitalWorkTask(CapitalWorkTaskID);
                    if (_capitalWorkTask != null)
                    {
                        _capitalWork = await _capitalWorkService.GetCapitalWork(_capitalWorkTask.CapitalWorkID);
                        // The type is looked up only when the capital work was found and the
                        // caller supplied no type.
                        if (_capitalWork != null && _capitalWorkType == null)
                            _capitalWorkType = await _capitalWorkTypeRepository.FindAsync(_capitalWork.CapitalWorkTypeID);
                    }
                }

                // The type's company is added after the app's company. If they are the same, the
                // list holds that ID twice.
                if (_capitalWorkType != null)
                    companyIds.Add(_capitalWorkType.CompanyID);

                // For timesheet screens
                var contractId = _capitalWork?.ContractID;

                // Subscribed before the unread check, so count updates sent while loading are not
                // lost.
                _notificationListener = _messenger.Subscribe<NotificationMessage>(OnNotificationMessage);

                UnreadAlerts = await _pushNotificationService.AreThereUnreadNotifications();

                // Only types marked for display on capital work tasks are requested. An empty or
                // null result later suppresses both timesheet tabs.
                _timesheetTypes = await _timesheetTypeService.GetList(new TimesheetTypeWithCompanyFilter
                {
                    PrimaryCompanyId = App.CompanyID,
                    CompanyIds = companyIds,
                    ContractId = contractId,
                    Display = new List<DatabaseValue.TimesheetTypeDisplay> {DatabaseValue.TimesheetTypeDisplay.CapitalWorkTask}
                });

                _capitalWorkTaskDetailViewModel = new CapitalWorkTaskDetailViewModel();
                _capitalWorkTaskDetailViewModel?.Prepare(new CapitalWorkTaskDetailViewModelArguments
                {
                    CapitalWorkTaskID = CapitalWorkTaskID,
                    CapitalWork = _capitalWork,
                    CapitalWorkTask = _capitalWorkTask,
                    TimesheetTypes = _timesheetTypes,
                });
                // Added straight to Tabs, not to additionalTabs, so the detail tab stays at index
                // 0.
                Tabs.Add(new TabViewModel { Title = "TASK", ViewModel = _capitalWorkTaskDetailViewModel });

                // On Android the detail view model is initialized now. On iOS this waits for the
                // SelectedTabIndex setter.
                if (_appInfoService.Platform == Platform.Android)
                    await _capitalWorkTaskDetailViewModel.Initialize();

                // Optional tabs are collected first and appended together, in this order:
                // documents, timesheets, planned resources.
                var additionalTabs = new List<TabViewModel>();
                // CanViewDocuments checks the same three permissions that GetDocumentsParameter
                // uses to add sections, so this tab only appears when at least one section will
                // exist.
                if (await CanViewDocuments())
                {
                    _documentListViewModel = new DocumentListViewModel();
                    {
                        var parameter = await GetDocumentsParameter();
                        _documentListViewModel.Prepare(parameter);
                    }
                    additionalTabs.Add(new TabViewModel { Title = "DOCUMENTS", ViewModel = _documentListViewModel });
                }

                await SetupTimesheetTabs(additionalTabs);

                // Registered only after the detail view model exists and Tabs[0] holds it, because
                // every add and remove function dereferences one of them.
                _handlers.Add(new Handler<EventHandler<CapitalWorkTaskDetailViewModel.TaskChangedEventArgs>>(OnTaskChanged, AddTaskChangedHandler, RemoveTaskChangedHandler));
                _handlers.Add(new Handler<EventHandler<EventArgs>>(OnTaskSaved, AddTaskSavedHandler, RemoveTaskSavedHandler));
                _handlers.Add(new Handler<EventHandler>(OnDetailInitializeCompleted, AddDetailInitializeCompletedHandler, RemoveDetailInitializeCompletedHandler));
                _handlers.ForEach(handler => handler.AddHandler());

                if (additionalTabs.Any())
                    Tabs.AddRange(additionalTabs);
                // The tab strip is shown only when there is something beside the detail tab.
                ShowTabs = Tabs.Count > 1;
                // The index is already 0, but the setter still raises TabChangedEvent and, on iOS,
                // initializes the detail tab on this first call.
                SelectedTabIndex = 0;

                // Not clearing _changed, since it could be a case where the call isn't removed properly. _changed won't hurt if remains true, as this will happen upon modal close
            }

            // Runs after the loading block has been disposed, so document loading is not covered
            // by it.
            if (_appInfoService.Platform == Platform.Android && _documentListViewModel != null)
                await _documentListViewModel.Initialize();
        }

        /// <summary>
        /// Timesheets are set up before planned resources, which fixes their tab order.
        /// </summary>
        private async Task SetupTimesheetTabs(List<TabViewModel> additionalTabs)
        {
            await SetupTimesheetTab(additionalTabs, false);
            await SetupTimesheetTab(additionalTabs, true);
        }

        private async Task SetupTimesheetTab(List<TabViewModel> additionalTabs, bool plannedResource)
        {
            // With no timesheet types, neither tab is created.
            if (_timesheetTypes.IsNullOrEmpty()) return;

            var createPermission = plannedResource ? "Device - Create Planned Resources" : "Device - Create Timesheets";
            var editPermissions = plannedResource
                ? "Device - Edit Planned Resources"
                : "Device - Edit Timesheets";

            // The edit permission decides whether the tab appears at all. With no type, company ID
            // 0 is checked, and the contract ID may be null.
            if (!await _permissionsService.IsCompanyAndUserAllowed(_capitalWorkType?.CompanyID ?? 0,
                _capitalWork?.ContractID, "Capital Work", editPermissions, true, false))
                return;

            // The planned-resources tab also needs at least one timesheet type with an
            // AssetTypeID. The plain timesheet tab has no such requirement.
            if (plannedResource && _timesheetTypes.Where(tt => tt.AssetTypeID.HasValue).Count() == 0)
                return;

            _timesheetListViewModel = new TimesheetListViewModel();
            // Creating is checked separately, so a user with edit rights but no create rights sees
            // the list with CanCreate false.
            _timesheetListViewModel.Prepare(new TimesheetListViewModelArguments
            {
                SourceTableIds = new List<int> { CapitalWorkTaskID },
                SourceTableName = nameof(CapitalWorkTask),
                ContractId = _capitalWork?.ContractID,
                AssetOwnerCompanyId = _capitalWorkType?.CompanyID,
                CanCreate = await _permissionsService.IsCompanyAndUserAllowed(_capitalWorkType?.CompanyID ?? 0,
                    _capitalWork?.ContractID, "Capital Work", createPermission, true, false),
                TimesheetTypesForCreation = _timesheetTypes,
                PlannedResource = plannedResource
            });

            // The plain tab title is the pluralized terminology in upper case. For example, a term
            // "Timesheet" becomes "TIMESHEETS".
            var pluralizer = new Pluralizer();
            var title = plannedResource
                ? "PLANNED RESOURCES"
                : pluralizer.Pluralize(_termService.GetTerminology(TerminologyKey.Timesheet)).ToUpper();

            additionalTabs.Add(new TabViewModel { Title = title, ViewModel = _timesheetListViewModel });
        }

        /// <summary>
        /// False before Initialize has created the detail view model.
        /// </summary>
        public bool IsDetailInitializeCompleted => _capitalWorkTaskDetailViewModel?.InitializeCompleted ?? false;

        /// <summary>
        /// Indexes Tabs directly, so Tabs must be populated first. It is false whenever the
        /// documents tab was not created, because no tab's view model matches a null field.
        /// </summary>
        public bool DocumentTabSelected => Tabs[SelectedTabIndex].ViewModel == _documentListViewModel;

        private void OnNotificationMessage(NotificationMessage message)
        {
            // Only count-update messages change the flag. For example, a count of 3 gives true and
            // 0 gives false, and AlertsUpdated is raised either way.
            if (message.NotificationMessageType == NotificationMessage.MessageType.NotificationCountUpdated)
            {
                UnreadAlerts = message.NotificationCount > 0;
                AlertsUpdated?.Invoke(this, new EventArgs());
            }
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // Cleared after one run, so a stored close runs again at most once, on the next
            // appearance.
            if (_runOnAppearing != null)
            {
                _runOnAppearing();
                _runOnAppearing = null;
            }
        }

        /// <summary>
        /// Each check short-circuits, so later permissions are queried only when earlier ones are
        /// denied.
        /// </summary>
        private async Task<bool> CanViewDocuments()
        {
            // If the user can view a parent's documents (for the capital work or the contract), they can view documents for the capital work task

            if (await _permissionsService.IsUserAllowedByUsersCompany("Contract Administration", "Device - View Documents")) return true;

            if (await _permissionsService.IsUserAllowedByUsersCompany("Capital Work", "Device - Manage Documents")) return true;

            return await _permissionsService.IsUserAllowedByUsersCompany("Capital Work Task", "Device - Manage Documents");
        }

        private async Task<DocumentListViewModelArguments> GetDocumentsParameter()
        {
            // Becomes true only when the task-level permission allows managing documents. It then
            // gates PostAddDocument through CanAdd.
            var canAdd = false;

            var getDocuments = new List<DocumentListViewModelArgumentsSection>();

            // Contract documents map only Id, not UniqueId, and this section is never editable.
            // Its lambdas read _capitalWork when they are invoked, not when they are built.
            if (await _permissionsService.IsUserAllowedByUsersCompany("Contract Administration", "Device - View Documents"))
                getDocuments.Add(new DocumentListViewModelArgumentsSection
                {
                    Title = _termService.GetTerminology(TerminologyKey.Contract),
                    GetDocumentIds = async () =>
                        (await _contractDocumentRepository.WhereAsync(contractDoc =>
                            contractDoc.ContractID == _capitalWork.ContractID && contractDoc.Status == (int)DatabaseValue.Status.Active))?.ConvertAll(
                            contractDoc => new IdAndUniqueId { Id = contractDoc.DocumentID }),
                    CanDelete = await _permissionsService.IsUserAllowedByUsersCompany("Contract Administration", "Device - Delete Documents"),
                    PostDeleteDocument = (document) => DocumentListViewModelArgumentsSection.GeneratePostDeleteDocument(document,
                        _contractDocumentRepository, cd => cd.DocumentID == document._id && cd.ContractID == _capitalWork.ContractID),
                    CanEdit = false
                });

            // The query lambdas capture the field, not a copy. They use _capitalWork's _id at the
            // time the document list calls them.
            if (await _permissionsService.IsUserAllowedByUsersCompany("Capital Work", "Device - Manage Documents"))
                getDocuments.Add(new DocumentListViewModelArgumentsSection
                {
                    Title = "Capital Work",
                    GetDocumentIds = async () =>
                        (await _capitalWorkDocumentRepository.WhereAsync(capitalWorkDoc =>
                            capitalWorkDoc.CapitalWorkID == _capitalWork._id && capitalWorkDoc.Status == (int)DatabaseValue.Status.Active))?.ConvertAll(
                            capitalWorkDoc => new IdAndUniqueId { Id = capitalWorkDoc.DocumentID, UniqueId = capitalWorkDoc.DocumentUniqueID }),
                    CanDelete = await _permissionsService.IsUserAllowedByUsersCompany("Capital Work", "Device - Delete Documents"),
                    PostDeleteDocument = (document) => DocumentListViewModelArgumentsSection.GeneratePostDeleteDocument(document,
                        _capitalWorkDocumentRepository, cwd => cwd.DocumentID == document._id && cwd.CapitalWorkID == _capitalWork._id)
                });

            // Task-level permission turns on copying for any sections already added, then adds the
            // task's own section last.
            if (await _permissionsService.IsUserAllowedByUsersCompany("Capital Work Task", "Device - Manage Documents"))
            {
                getDocuments.ForEach(getDoc => getDoc.CanCopy = true);

                // For example, with contract and capital work sections present, the empty-list
                // message ends with the duplicate hint. With no earlier sections it ends after
                // "plus button below".
                var contractCopyClause = getDocuments.Count > 0
                    ? ", or duplicate Contract/Capital Work Documents from the lists above"
                    : "";

                getDocuments.Add(new DocumentListViewModelArgumentsSection
                {
                    Title = "Capital Work Task",
                    GetDocumentIds = async () =>
                        (await _capitalWorkTaskDocumentRepository.WhereAsync(capitalWorkTaskDoc =>
                            capitalWorkTaskDoc.CapitalWorkTaskID == CapitalWorkTaskID && capitalWorkTaskDoc.Status == (int)DatabaseValue.Status.Active))?.ConvertAll(
                            capitalWorkTaskDoc => new IdAndUniqueId { Id = capitalWorkTaskDoc.DocumentID, UniqueId = capitalWorkTaskDoc.DocumentUniqueID }),
                    CanDelete = await _permissionsService.IsUserAllowedByUsersCompany("Capital Work Task", "Device - Delete Documents"),
                    PostDeleteDocument = (document) => DocumentListViewModelArgumentsSection.GeneratePostDeleteDocument(document,
                        _capitalWorkTaskDocumentRepository, cwtd => cwtd.DocumentID == document._id && cwtd.CapitalWorkTaskID == CapitalWorkTaskID),
                    EmptyListMessage = $"There are currently no documents attached. Add new Documents from your Device or Cloud storage providers by tapping the plus button below{contractCopyClause}."
                });

                canAdd = true;
            }

            // Any added document is linked to this task, with a new GUID and Active status,
            // whichever section the user was viewing.
            return new DocumentListViewModelArguments
            {
                DocumentSections = getDocuments,
                PostAddDocument = (document) => _capitalWorkTaskDocumentRepository.InsertOrUpdateAsync(new CapitalWorkTaskDocument
                    {
                        CapitalWorkTaskID = CapitalWorkTaskID,
                        DocumentID = document._id,
                        DocumentUniqueID = document.UniqueID,
                        Status = (int)DatabaseValue.Status.Active,
                        UniqueID = Guid.NewGuid().ToString()
                    }),
                CanAdd = canAdd
            };
        }

        /// <summary>
        /// Detaches every handler from the detail view model before the base teardown, so it no
        /// longer holds references back to this screen.
        /// </summary>
        public override void ViewDestroy(bool viewFinishing = true)
        {
            _handlers.ForEach(handler => handler.RemoveHandler());

            base.ViewDestroy(viewFinishing);
        }

        /// <summary>
        /// The document list is cleared before the close call is stored and awaited. The stored
        /// copy lets ViewAppearing repeat the close if the view reappears.
        /// </summary>
        public async Task CloseCapitalWorkTask()
        {
            _documentListViewModel?.ClearForClosing();

            _runOnAppearing = () => _navigationService.Close(this, new CapitalWorkTaskTabViewModelResult{ Changed = _changed, StatusChanged = _statusChanged});

            await _runOnAppearing();
        }

        public async Task CloseCommandAction()
        {
            // Confirmation is asked only when the detail view model reports unsaved changes.
            // Declining leaves the screen open.
            if (!_capitalWorkTaskDetailViewModel.Changed ||
                await _userDialogService.ConfirmAsync("Any changes you have made will be lost, are you sure you want to leave?", "Are you sure?", null, null, null))
                await CloseCapitalWorkTask();
        }

        /// <summary>
        /// Like the other commands here, this is rebuilt on each property read.
        /// </summary>
        public ICommand CloseCommand => new MvxAsyncCommand(CloseCommandAction);

        private void TabSelectedCommandAction(int index) { SelectedTabIndex = index; }

        /// <summary>
        /// Routes a tapped index through the SelectedTabIndex setter, so range checks, events and
        /// lazy loading all apply.
        /// </summary>
        public ICommand TabSelectedCommand => new MvxCommand<int>(TabSelectedCommandAction);
    }
}
