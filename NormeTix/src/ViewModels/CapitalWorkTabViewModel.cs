/*
 * Drives a tabbed screen for one capital work. The tabs are Details, Tasks, an optional Documents
 * tab, and one tab per active parented module type that a contract setting links to the work's
 * type and that the user may view. Initialize loads the work and its type, builds and prepares
 * each child view model, and publishes all the tabs at once. On Android every child is initialized
 * up front; on iOS a child is initialized the first time its tab is selected through
 * SelectedTabIndex. Cross-tab event wiring is kept in a handler list that is attached after
 * Initialize, detached on ViewDisappearing and reattached on ViewAppearing, and closing reports
 * whether anything changed.
 */
using Acr.UserDialogs;
using NormeTix.Data.DataServices.CapitalWorks;
using NormeTix.Data.DataServices.InspectionList;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using static NormeTix.DatabaseValue;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Gets its arguments through Prepare before Initialize runs, and hands a CapitalWorkViewResult
    /// back to the caller when it closes.
    /// </summary>
    public class CapitalWorkTabViewModel : MvxViewModel<CapitalWorkViewArguments, CapitalWorkViewResult>, IClosableViewModel
    {
        private readonly IAppInfoService _appInfoService;
        private readonly ICapitalWorkService _capitalWorkService;
        private readonly IWritableRepositoryAsync<CapitalWorkDocument> _capitalWorkDocumentRepository;
        private readonly IWritableRepositoryAsync<CapitalWorkType> _capitalWorkTypeRepository;
        private readonly IWritableRepositoryAsync<ContractDocument> _contractDocumentRepository;
        private readonly IReadableRepositoryAsync<InspectionType> _inspectionTypeRepository;
        private readonly IReadableRepositoryAsync<ContractSetting> _contractSettingRepository;
        private readonly IDbSettingService _dbSettingService;
        private readonly IMvxNavigationService _navigationService;
        private readonly IPermissionsService _permissionsService;
        private readonly ITerminologyService _termService;
        private readonly IUserDialogs _userDialogService;
        private readonly IMvxMessenger _messenger;
        private readonly IPushNotificationService _pushNotificationService;

        /// <summary>
        /// Each entry holds a callback plus the delegates that subscribe and unsubscribe it, so
        /// every child event can be attached or detached as one group.
        /// </summary>
        private readonly List<IHandler> _handlers = new List<IHandler>();
        /// <summary>
        /// Guards the swap of _updateTabsCancellationToken, so a new Initialize call cancels the
        /// pass that was registered before it.
        /// </summary>
        private readonly object _updateTabsLocker = new object();

        private CapitalWorkType _capitalWorkType;
        private DocumentListViewModel _documentListViewModel;
        private MvxSubscriptionToken _notificationListener;
        /// <summary>
        /// Set once the task tab reports a change to the capital work, and reported back through
        /// CapitalWorkViewResult.Changed.
        /// </summary>
        private bool _changed;
        private Models.Composite.CapitalWorkWithWkb _capitalWork;
        /// <summary>
        /// Tracks whether _handlers are attached right now, which stops any handler being
        /// subscribed twice.
        /// </summary>
        private bool _handlersAdded;
        /// <summary>
        /// Becomes true only after Initialize first attaches the handlers, so ViewAppearing will
        /// not attach a half-built handler list.
        /// </summary>
        private bool _initialized;
        private CapitalWorkViewArguments _parameter;
        private CapitalWorkDetailViewModel _capitalWorkDetailViewModel;
        /// <summary>
        /// -1 means no tab is selected; the setter ignores values outside Tabs, so the index stays
        /// -1 until Initialize has built the tabs.
        /// </summary>
        private int _selectedTabIndex = -1;
        private CancellationTokenSource _updateTabsCancellationToken;
        private bool _unreadAlerts;

        public event EventHandler AlertsUpdated;
        public event EventHandler DetailInitializeCompleted;
        public event EventHandler TabsUpdated;

        public MvxObservableCollection<TabViewModel> Tabs { get; set; } = new MvxObservableCollection<TabViewModel>();
        private List<InspectionViewModel> _customModuleLists = new List<InspectionViewModel>();

        public CapitalWorkTabViewModel(IAppInfoService appInfoService,
                                       ICapitalWorkService capitalWorkService,
                                       IWritableRepositoryAsync<CapitalWorkDocument> capitalWorkDocumentRepository,
                                       IWritableRepositoryAsync<CapitalWorkType> capitalWorkTypeRepository,
                                       IWritableRepositoryAsync<ContractDocument> contractDocumentRepository,
                                       IReadableRepositoryAsync<InspectionType> inspectionTypeRepository,
                                       IReadableRepositoryAsync<ContractSetting> contractSettingRepository,
                                       IDbSettingService dbSettingService,
                                       IMvxNavigationService navigationService,
                                       IPermissionsService permissionsService,
                                       ITerminologyService termService,
                                       IUserDialogs userDialogService,
                                       IMvxMessenger messenger,
                                       IPushNotificationService pushNotificationService)
        {
            _appInfoService = appInfoService;
            _capitalWorkService = capitalWorkService;
            _capitalWorkDocumentRepository = capitalWorkDocumentRepository;
            _capitalWorkTypeRepository = capitalWorkTypeRepository;
            _contractDocumentRepository = contractDocumentRepository;
            _inspectionTypeRepository = inspectionTypeRepository;
            _contractSettingRepository = contractSettingRepository;
            _dbSettingService = dbSettingService;
            _navigationService = navigationService;
            _permissionsService = permissionsService;
            _termService = termService;
            _userDialogService = userDialogService;
            _messenger = messenger;
            _pushNotificationService = pushNotificationService;
        }

        /// <summary>
        /// Must be called before Initialize, which reads these arguments without a null check.
        /// </summary>
        public override void Prepare(CapitalWorkViewArguments parameter)
        {
            _parameter = parameter;
        }

        /// <summary>
        /// Builds the tabs. It cancels any earlier pass, loads the work and its type, creates and
        /// prepares each child view model, collects Android initialization tasks, publishes the
        /// tabs, awaits those tasks and then selects the first tab.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();

            // The loading dialog is disposed when the block ends, and also on each early return
            // below.
            using (_userDialogService.LoadingWithCatch())
            {
                var getTabViewModelsTokenSource = new CancellationTokenSource();
                lock (_updateTabsLocker)
                {
                    CustomModuleLists?.Clear();

                    // A later Initialize call cancels this source, and the cancellation checks
                    // further down then stop this outdated pass before it touches the tabs again.
                    _updateTabsCancellationToken?.Cancel(); // cancel last update (in case there was one fired off before this view was closed).
                    _updateTabsCancellationToken = getTabViewModelsTokenSource; // Register this token as the most recent.
                }

                // An early return exits the whole method, so the handlers at the end are not
                // attached for a cancelled pass.
                if (getTabViewModelsTokenSource.Token.IsCancellationRequested) { return; }

                // A missing ID becomes 0, and that 0 is also passed to the child view models.
                CapitalWorkID = _parameter.CapitalWorkID ?? default(int);

                // A work passed in the arguments is used as it is; only when none was passed is it
                // loaded by ID. If the work is still null, the type lookup uses ID 0.
                _capitalWork = _parameter.CapitalWork ?? await _capitalWorkService.GetCapitalWork(CapitalWorkID);
                _capitalWorkType = await _capitalWorkTypeRepository.FindAsync(_capitalWork?.CapitalWorkTypeID ?? 0);

                // The returned token is kept in a field because MvvmCross messenger subscriptions
                // are weak by default, and the subscription would otherwise be lost.
                _notificationListener = _messenger.Subscribe<LocalModels.NotificationMessage>(OnNotificationMessage);
                UnreadAlerts = await _pushNotificationService.AreThereUnreadNotifications();

                var loadingTasks = new List<Task>();
                Tabs.Clear();

                _capitalWorkDetailViewModel = Mvx.IoCProvider.IoCConstruct<CapitalWorkDetailViewModel>();
                // Tabs was just cleared, so this lookup always finds nothing and a new Details tab
                // is created.
                var detailTab = Tabs.FirstOrDefault(tab => tab.ViewModel == _capitalWorkDetailViewModel) ?? new TabViewModel
                {
                    Title = "DETAILS",
                    ViewModel = _capitalWorkDetailViewModel
                };

                _capitalWorkDetailViewModel.Prepare(new CapitalWorkViewArguments()
                {
                    CapitalWorkID = CapitalWorkID,
                    CapitalWork = _capitalWork,
                });

                // Only Android initializes children eagerly. These tasks are awaited together
                // further down; on iOS the SelectedTabIndex setter initializes each tab when it is
                // first shown.
                if (_appInfoService.Platform == Platform.Android)
                {
                    loadingTasks.Add(_capitalWorkDetailViewModel.Initialize());
                }

                var tabViewModels = new List<TabViewModel> { detailTab };

                var capitalWorkTaskViewModel = Mvx.IoCProvider.IoCConstruct<CapitalWorkTaskViewModel>();
                tabViewModels.Add(new TabViewModel
                {
                    Title = "TASKS",
                    ViewModel = capitalWorkTaskViewModel,
                });
                capitalWorkTaskViewModel.Prepare(new CapitalWorkTaskViewModelArguments()
                {
                    CapitalWorkID = CapitalWorkID,
                    CapitalWork = _capitalWork,
                    CapitalWorkType = _capitalWorkType,
                });

                // Registered here but only attached at the end of Initialize. When a task changes
                // status, the Details tab reloads its task summary.
                _handlers.Add(new Handler<EventHandler<EventArgs>>(TaskTabOnTaskChanged,
                    h => capitalWorkTaskViewModel.TaskChangedStatus += h,
                    h => capitalWorkTaskViewModel.TaskChangedStatus -= h));

                if (_appInfoService.Platform == Platform.Android)
                {
                    loadingTasks.Add(capitalWorkTaskViewModel.Initialize());
                }

                // Lets the Details tab open a task by its ID through the Tasks tab.
                _capitalWorkDetailViewModel.OpenTaskFunction = capitalWorkTaskViewModel.OpenTaskByID;

                // The Documents tab is added here so that it sits third. Its arguments are
                // prepared only after the module tabs, because GetDocumentsParameter runs several
                // permission checks.
                if (await CanViewDocuments())
                {
                    _documentListViewModel = Mvx.IoCProvider.IoCConstruct<DocumentListViewModel>();
                    tabViewModels.Add(new TabViewModel
                    {
                        Title = "DOCUMENTS",
                        ViewModel = _documentListViewModel,
                    });
                }

                // Only active parented module types are candidates for module tabs.
                var allInspectionTypes = await _inspectionTypeRepository.WhereAsync(cmp =>
                    cmp.Category == (int)InspectionTypeCategory.ParentedModule &&
                    cmp.Status == (int)DatabaseValue.Status.Active);

                var customModuleLists = new List<InspectionViewModel>();

                // Module tabs need a contract, because both the setting and the permission check
                // are scoped by ContractID.
                if (_capitalWork?.ContractID != null)
                {
                    foreach (var inspectionType in allInspectionTypes)
                    {
                        // For example, inspection type 12 on a work whose type ID is 5 needs an
                        // active contract setting named "ChildModule_12_ParentCapitalWorkType"
                        // with the value "5".
                        var formSettingName = $"ChildModule_{inspectionType._id}_ParentCapitalWorkType";
                        var parentCapitalWorkTypeIDString = _capitalWork.CapitalWorkTypeID.ToString();

                        var contractSetting = await _contractSettingRepository.FindAsync(cs =>
                            cs.ContractID == _capitalWork.ContractID &&
                            cs.Name == formSettingName &&
                            cs.Value == parentCapitalWorkTypeIDString &&
                            cs.Status == (int)DatabaseValue.Status.Active);

                        // A type without a CompanyID is checked against company 0.
                        var hasPermission = await _permissionsService.IsCompanyAndUserAllowed(
                            inspectionType.CompanyID ?? default(int),
                            _capitalWork.ContractID,
                            null,
                            "Device - View",
                            true,
                            false,
                            "InspectionType",
                            inspectionType._id);

                        // A module tab is added only when the contract setting exists and the user
                        // has view permission for that type.
                        if (contractSetting is null || !hasPermission)
                        {
                            continue;
                        }

                        var customModuleViewModel = Mvx.IoCProvider.IoCConstruct<InspectionViewModel>();

                        // The filter limits the list to records whose parent is this CapitalWork
                        // row, matched by both its ID and its UniqueID.
                        var viewModelArgs = new InspectionViewModelArguments()
                        {
                            Filter = new InspectionFilter()
                            {
                                InspectionTypeID = inspectionType._id,
                                CustomModuleParentSourceTableName = "CapitalWork",
                                CustomModuleParentSourceTableID = _capitalWork._id,
                                CustomModuleParentSourceTableUniqueID = _capitalWork.UniqueID,
                                InspectionTypeCategory = InspectionTypeCategory.ParentedModule,
                                ContractID = _capitalWork.ContractID,
                            },
                            AllowAdd = true,
                            AllowFilter = false,
                            InspectionForms = true,
                            InspectionType = inspectionType,
                            InitialSort = InspectionForListSortOrder.ModifiedDate,
                            AllowAddToContainer = false,
                            SyncWhenBrowsingLists = await _dbSettingService.GetBooleanValue("Sync When Browsing Lists", defaultValue: true),
                            SyncWhenDataUpdated = await _dbSettingService.GetBooleanValue("Sync When Data Updated", defaultValue: true),
                        };

                        customModuleViewModel.Prepare(viewModelArgs);

                        customModuleLists.Add(customModuleViewModel);
                        if (_appInfoService.Platform == Platform.Android)
                        {
                            loadingTasks.Add(customModuleViewModel.Initialize());
                        }


                        // Checked once per module type, before the tab is added, so a cancelled
                        // pass stops adding tabs.
                        if (getTabViewModelsTokenSource.Token.IsCancellationRequested) { return; }
                        tabViewModels.Add(new TabViewModel
                        {
                            Title = inspectionType.Name.ToUpper(),
                            ViewModel = customModuleViewModel,
                        });
                    }
                }

                if (_documentListViewModel != null)
                {
                    _documentListViewModel.Prepare(await GetDocumentsParameter());
                    if (_appInfoService.Platform == Platform.Android)
                    {
                        loadingTasks.Add(_documentListViewModel.Initialize());
                    }
                }

                // All tabs are published in one replace, so bound views see the complete set at
                // once and never a partial one.
                Tabs.ReplaceWith(tabViewModels);

                // On iOS the list is empty and this completes at once.
                await Task.WhenAll(loadingTasks);

                // Raised only after the Android initializations have finished. CustomModuleLists
                // is filled only after this point.
                TabsUpdated?.Invoke(this, new EventArgs());
                CustomModuleLists.AddRange(customModuleLists);

                if (getTabViewModelsTokenSource.Token.IsCancellationRequested) { return; }

                // These two handlers are registered only when this pass was not cancelled.
                _handlers.Add(new Handler<EventHandler>(DetailTabOnInitializeCompleted,
                    h => _capitalWorkDetailViewModel.DetailInitializeCompleted += h,
                    h => _capitalWorkDetailViewModel.DetailInitializeCompleted -= h));

                _handlers.Add(new Handler<EventHandler<CapitalWorkChangedEventArgs>>(
                    OnCapitalWorkChanged,
                    h => capitalWorkTaskViewModel.CapitalWorkChanged += h,
                    h => capitalWorkTaskViewModel.CapitalWorkChanged -= h));

                // Selecting tab 0 marks Details as loaded and, on iOS, starts its initialization.
                SelectedTabIndex = 0;
            }

            // Attaches every handler registered above, on the first Initialize only.
            if (!_handlersAdded)
            {
                // The handlers are supposed to be added and removed in ViewAppearing and ViewDissapring
                // However MvvmCross doesn't always call ViewAppearing, so this line fixes it.
                _handlers.ForEach(h => h.AddHandler());
                _handlersAdded = true;
                _initialized = true;
            }
        }

        /// <summary>
        /// Holds the module list view models from the last pass that got past the awaits;
        /// Initialize clears it at the start.
        /// </summary>
        public List<InspectionViewModel> CustomModuleLists => _customModuleLists;

        public bool IsDetailInitializeCompleted => _capitalWorkDetailViewModel?.InitializeCompleted ?? false;

        /// <summary>
        /// Valid only once a tab is selected, because Tabs[-1] throws.
        /// </summary>
        public bool DocumentTabSelected => Tabs[SelectedTabIndex].ViewModel == _documentListViewModel;

        /// <summary>
        /// Reattaches the handlers that ViewDisappearing removed, but never before Initialize has
        /// attached them once.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();

            if (!_handlersAdded && _initialized)
            {
                _handlers.ForEach(h => h.AddHandler());
                _handlersAdded = true;
            }
        }

        /// <summary>
        /// Detaches every child handler, so children don't call back into this view model while it
        /// is hidden.
        /// </summary>
        public override void ViewDisappearing()
        {
            base.ViewDisappearing();

            _handlers.ForEach(h => h.RemoveHandler());

            _handlersAdded = false;
        }

        /// <summary>
        /// Only count updates are handled; other message types are ignored. For example, a count of
        /// 3 sets UnreadAlerts to true and a count of 0 sets it to false.
        /// </summary>
        private void OnNotificationMessage(LocalModels.NotificationMessage message)
        {
            if (message.NotificationMessageType == LocalModels.NotificationMessage.MessageType.NotificationCountUpdated)
            {
                UnreadAlerts = message.NotificationCount > 0;
                AlertsUpdated?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Returns true when the user may either view contract documents or manage capital work
        /// documents. The second check runs only when the first one fails.
        /// </summary>
        private async Task<bool> CanViewDocuments()
        {
            var contractViewPermission = await _permissionsService.IsUserAllowedByUsersCompany(
                "Contract Administration",
                "Device - View Documents");

            if (contractViewPermission)
            {
                return true;
            }

            return await _permissionsService.IsUserAllowedByUsersCompany(
                "Capital Work",
                "Device - Manage Documents");
        }

        /// <summary>
        /// Builds the document sections: a Contract section when contract documents may be viewed,
        /// and a Capital Work section when capital work documents may be managed. Adding documents
        /// is allowed only in the second case.
        /// </summary>
        private async Task<DocumentListViewModelArguments> GetDocumentsParameter()
        {
            var canAdd = false;

            var getDocuments = new List<DocumentListViewModelArgumentsSection>();

            var contractViewPermission = await _permissionsService.IsUserAllowedByUsersCompany(
                "Contract Administration",
                "Device - View Documents");

            if (contractViewPermission)
            {
                // Contract documents are matched by DocumentID only, so the UniqueId of these
                // entries is left unset.
                getDocuments.Add(new DocumentListViewModelArgumentsSection
                {
                    Title = _termService.GetTerminology(TerminologyKey.Contract),
                    GetDocumentIds = async () => (await _contractDocumentRepository
                        .WhereAsync(contractDoc => contractDoc.ContractID == _capitalWork.ContractID && contractDoc.Status == (int)DatabaseValue.Status.Active))
                        ?.ConvertAll(contractDoc => new IdAndUniqueId
                        {
                            Id = contractDoc.DocumentID,
                        }),
                    CanDelete = await _permissionsService.IsUserAllowedByUsersCompany("Contract Administration",
                        "Device - Delete Documents"),
                    PostDeleteDocument = (document) =>
                        DocumentListViewModelArgumentsSection
                            .GeneratePostDeleteDocument(
                                document,
                                _contractDocumentRepository,
                                cd => cd.DocumentID == document._id && cd.ContractID == _capitalWork.ContractID),
                    CanEdit = false,
                });
            }

            // Managing capital work documents also makes any contract section copyable, so its
            // documents can be duplicated onto the work.
            if (await _permissionsService.IsUserAllowedByUsersCompany("Capital Work", "Device - Manage Documents"))
            {
                getDocuments.ForEach(getDoc => getDoc.CanCopy = true);
                // The copy hint is added to the empty-list message only when the Contract section
                // exists above it.
                var contractCopyClause = getDocuments.Count > 0 ? ", or duplicate Contract Documents from the list above" : "";

                getDocuments.Add(new DocumentListViewModelArgumentsSection
                {
                    Title = "Capital Work",
                    GetDocumentIds = async () => (await _capitalWorkDocumentRepository
                        .WhereAsync(capitalWorkDoc => capitalWorkDoc.CapitalWorkID == CapitalWorkID && capitalWorkDoc.Status == (int)DatabaseValue.Status.Active))
                        ?.ConvertAll(capitalWorkDoc => new IdAndUniqueId
                        {
                            Id = capitalWorkDoc.DocumentID,
                            UniqueId = capitalWorkDoc.DocumentUniqueID
                        }),
                    CanDelete = await _permissionsService.IsUserAllowedByUsersCompany("Capital Work",
                        "Device - Delete Documents"),
                    PostDeleteDocument = (document) =>
                        DocumentListViewModelArgumentsSection
                            .GeneratePostDeleteDocument(
                                document,
                                _capitalWorkDocumentRepository,
                                cwd => cwd.DocumentID == document._id && cwd.CapitalWorkID == CapitalWorkID),
                    EmptyListMessage = "There are currently no documents attached. Add new Documents from your Device or Cloud storage providers by tapping the plus button below" + contractCopyClause + ".",
                });
                canAdd = true;
            }

            // Every added document is linked to this work by a new active CapitalWorkDocument row
            // with a fresh GUID as its UniqueID.
            var documentArguments = new DocumentListViewModelArguments
            {
                DocumentSections = getDocuments,
                PostAddDocument = (document) =>
                    _capitalWorkDocumentRepository.InsertOrUpdateAsync(new CapitalWorkDocument
                    {
                        CapitalWorkID = CapitalWorkID,
                        DocumentID = document._id,
                        DocumentUniqueID = document.UniqueID,
                        Status = (int)DatabaseValue.Status.Active,
                        UniqueID = System.Guid.NewGuid().ToString(),
                    }),
                CanAdd = canAdd,
            };

            return documentArguments;
        }

        /// <summary>
        /// Navigates to every tab's view model at once and waits for all of them.
        /// </summary>
        private async Task ShowInitialViewModels()
        {
            var showTasks = new List<Task>();

            foreach (var tab in Tabs)
            {
                showTasks.Add(_navigationService.Navigate(tab.ViewModel));
            }

            await Task.WhenAll(showTasks);
        }

        /// <summary>
        /// Asks for confirmation only when the Details tab reports unsaved changes. If the user
        /// declines, the screen stays open.
        /// </summary>
        public async Task CloseCommandAction()
        {
            if (_capitalWorkDetailViewModel.Changed)
            {
                var isCloseConfirmed = await _userDialogService.ConfirmAsync(
                    message: "Any changes you have made will be lost, are you sure you want to leave?",
                    title: "Are you sure?");

                if (!isCloseConfirmed)
                {
                    return;
                }
            }

            // The documents list is cleared before the screen closes.
            _documentListViewModel?.ClearForClosing();
            // Changed is true if a task changed the work or if photos changed on the Details tab.
            await _navigationService.Close(this, new CapitalWorkViewResult()
            {
                Changed = _changed || _capitalWorkDetailViewModel?.PhotosChanged == true,
            });
        }

        private void TabSelectedCommandAction(int index)
        {
            SelectedTabIndex = index;
        }

        public ICommand CloseCommand => new MvxAsyncCommand(CloseCommandAction);
        public ICommand TabSelectedCommand => new MvxCommand<int>(TabSelectedCommandAction);
        public ICommand ShowInitialViewModelsCommand => new MvxAsyncCommand(ShowInitialViewModels);

        /// <summary>
        /// An async void event handler, so the caller that raises the event does not wait for the
        /// summary reload.
        /// </summary>
        private async void TaskTabOnTaskChanged(object sender, EventArgs args)
        {
            await _capitalWorkDetailViewModel.LoadTaskSummary();
        }

        public int CapitalWorkID { get; private set; }

        /// <summary>
        /// True only when the Details tab has editable fields and is not marked completed; it is
        /// false while the detail view model is missing.
        /// </summary>
        public bool CanSaveAndClose =>
            (_capitalWorkDetailViewModel?.HasEditableFields ?? false) &&
            _capitalWorkDetailViewModel?.Completed != true;

        /// <summary>
        /// Selecting a tab loads its content at most once, and ContentLoaded records that this has
        /// happened.
        /// </summary>
        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                if (value < 0 || value >= Tabs.Count)
                {
                    return;
                }

                SetProperty(ref _selectedTabIndex, value);

                // Returns early once content has loaded, so returning to a tab never initializes
                // it again.
                if (Tabs[_selectedTabIndex].ContentLoaded)
                {
                    return;
                }

                if (_appInfoService.Platform == Platform.iOS)
                {
                    // Not awaited, so selecting a tab returns before its iOS initialization has
                    // finished.
                    Tabs[_selectedTabIndex].ViewModel.Initialize();
                }

                Tabs[_selectedTabIndex].ContentLoaded = true;
            }
        }

        /// <summary>
        /// Passes the Details tab's completion on to this view model's listeners and refreshes
        /// CanSaveAndClose, which depends on the detail state.
        /// </summary>
        private void DetailTabOnInitializeCompleted(object sender, EventArgs args)
        {
            DetailInitializeCompleted?.Invoke(this, new EventArgs());
            RaisePropertyChanged(() => CanSaveAndClose);
        }

        public ICommand SaveAndCloseCommand => new MvxAsyncCommand(SaveAndClose);

        /// <summary>
        /// Closes only when Save returns a non-null result; otherwise the screen stays open.
        /// </summary>
        private async Task SaveAndClose()
        {
            var someSuccess = await _capitalWorkDetailViewModel.Save();
            if (someSuccess != null)
            {
                _documentListViewModel?.ClearForClosing();
                await _navigationService.Close(this, new CapitalWorkViewResult()
                {
                    Changed = _changed || _capitalWorkDetailViewModel?.PhotosChanged == true,
                });
            }
        }

        /// <summary>
        /// Copies the new actual dates onto the cached work, passes any finish date on to the
        /// Details tab, and marks the result as changed.
        /// </summary>
        private void OnCapitalWorkChanged(object sender, CapitalWorkChangedEventArgs args)
        {
            _changed = true;
            _capitalWork.ActualStart = args.ActualStart;
            _capitalWork.ActualFinish = args.ActualFinish;

            if (args.ActualFinish != null)
            {
                // The cast is reached only when ActualFinish is not null.
                _capitalWorkDetailViewModel.SetActualFinish((long)args.ActualFinish);
            }

            RaisePropertyChanged(() => CanSaveAndClose);
            DetailInitializeCompleted?.Invoke(this, new EventArgs());
        }

        public ICommand ShowAlertsCommand => new MvxAsyncCommand(ShowAlerts);

        /// <summary>
        /// Opens the alert list with empty arguments, and its result is not used.
        /// </summary>
        public async Task ShowAlerts()
        {
            await _navigationService.Navigate<AlertActivityViewModel, AlertViewModelArguments, AlertViewModelResult>(new AlertViewModelArguments());
        }

        /// <summary>
        /// Kept up to date from push notification count messages once Initialize has subscribed to
        /// them.
        /// </summary>
        public bool UnreadAlerts
        {
            get => _unreadAlerts;
            set => SetProperty(ref _unreadAlerts, value);
        }
    }
}
