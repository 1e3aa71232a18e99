/*
 * Backs a screen that lists timesheets. The rows are either read page by page from the database,
 * using a filter built from the navigation arguments, or kept in memory as uncommitted entries
 * when the caller asks that changes not be committed yet. Prepare stores the arguments; Initialize
 * then reads two boolean settings, subscribes to sync messages, decides whether company rates are
 * shown, loads the first page and may start a background sync. Opening or adding an entry
 * navigates to the timesheet editor. On a confirmed result the list either stamps the parent
 * record as modified and reloads, or merges the returned timesheets and items into the uncommitted
 * lists, which Save later writes with the parent's id. Sync messages drive the progress values and
 * info text, and a finished sync reloads the list when a relevant timesheet was downloaded.
 */
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.DataServices.TimesheetList;
using NormeTix.Data.DataServices.TimesheetTypesWithCompany;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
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
using System.Threading.Tasks;
using System.Windows.Input;

namespace NormeTix.ViewModels
{
    public class TimesheetListViewModel : MvxViewModel<TimesheetListViewModelArguments, TimesheetListViewModelResult>, IClosableViewModel
    {
        #region Private Variables
        /// <summary>
        /// Each of these is filled either by the IoC container in the parameterless constructor or
        /// from the arguments of the other constructor, and none is reassigned afterwards.
        /// </summary>
        private readonly IReadableRepositoryAsync<CompanyContract> _companyContractRepository;
        private readonly IReadableRepositoryAsync<CompanyRate> _companyRateRepository;
        private readonly IDbSettingService _dbSettingService;
        private readonly IFullSyncService _fullSyncService;
        private readonly ILogService _logService;
        private readonly IMvxMessenger _messenger;
        private readonly IMvxNavigationService _navigationService;
        private readonly IReadableRepositoryAsync<SystemUser> _systemUserRepository;
        private readonly ITerminologyService _terminologyService;
        private readonly IWritableRepositoryAsync<Timesheet> _timesheetRepository;
        private readonly IWritableRepositoryAsync<TimesheetItem> _timesheetItemRepository;
        private readonly ITimesheetListService _timesheetListService;
        private readonly ITimesheetTypeWithCompanyService _timesheetTypeService;
        private readonly Acr.UserDialogs.IUserDialogs _userDialogService;

        /// <summary>
        /// Tag list passed with debug log entries. It can refer to LogKey, which is declared below
        /// it, because a const is fixed at compile time rather than during field initialisation.
        /// </summary>
        private readonly List<string> LogKeyList = new List<string>() { LogKey };
        private const string LogKey = "Timesheet";

        /// <summary>
        /// Lower-cased and used as the noun in the info text instead of the timesheet terminology
        /// when the arguments mark the list as planned resources.
        /// </summary>
        private const string PlannedResourceName = "Planned Resource";

        /// <summary>
        /// Rows requested per call to the list service. ListPage is public so a caller can move it;
        /// this class only resets it to 0.
        /// </summary>
        private const int _pageSize = 100;

        /// <summary>
        /// Guards _loadingMore, which lets only one LoadMoreTimesheets run at a time. A second call
        /// made while one is in progress returns at once without loading anything.
        /// </summary>
        private readonly object _loadingMoreLock = new object();
        private bool _loadingMore = false;
        /// <summary>
        /// Set in Initialize. It is true only when the list is not tied to source ids and the
        /// setting allows it; it makes a sync start right after the first load.
        /// </summary>
        private bool _syncWhenBrowsingLists = false;
        /// <summary>
        /// Read from settings in Initialize. When true, a parent change reported by a list row
        /// starts a sync.
        /// </summary>
        private bool _syncWhenDataUpdated = false;
        /// <summary>
        /// Keeps the messenger subscription for OnSyncMessage. MvvmCross messenger subscriptions
        /// hold the subscriber weakly by default and end when the token is released, so the field
        /// must live as long as the view model.
        /// </summary>
        private MvxSubscriptionToken _syncMessage;
        /// <summary>
        /// Set while a sync downloads a relevant timesheet, and cleared in SyncMessageFinished
        /// after the reload it triggers.
        /// </summary>
        private bool _timesheetsChangedDuringSync = false;

        /// <summary>
        /// Read from the user repository the first time uncommitted timesheets are merged, then
        /// reused when building later rows.
        /// </summary>
        private SystemUser _currentUser;

        /// <summary>
        /// Decided by DetermineShowCompanyRate. The default of true holds only until Initialize
        /// runs.
        /// </summary>
        private bool _showCompanyRates = true;

        /// <summary>
        /// Timesheets and items returned by the editor when changes are not committed.
        /// UpdateUncommittedTimesheet merges them by UniqueID, and only Save writes them to the
        /// repositories.
        /// </summary>
        private List<Timesheet> _uncommittedTimesheets = new List<Timesheet>();
        private List<TimesheetItem> _uncommittedTimesheetItems = new List<TimesheetItem>();

        private List<TimesheetListItemViewModel> _timesheets;
        /// <summary>
        /// Null stands for "still loading": SetInfoToTimesheetCount shows "Loading..." while it is
        /// null.
        /// </summary>
        private int? _timesheetCount;
        private string _infoText;
        private float? _syncProgress;
        private bool _syncStarting;
        private List<TimesheetTypeWithCompany> _timesheetTypesForCreation;
        #endregion

        public event EventHandler TimesheetsChanged;

        /// <summary>
        /// Used when the view model is created without injection. Every dependency is taken from
        /// the MvvmCross IoC container, so each must be registered before this runs.
        /// </summary>
        public TimesheetListViewModel()
        {
            _companyContractRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<CompanyContract>>();
            _companyRateRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<CompanyRate>>();
            _dbSettingService = Mvx.IoCProvider.Resolve<IDbSettingService>();
            _fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
            _logService = Mvx.IoCProvider.Resolve<ILogService>();
            _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            _navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            _systemUserRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<SystemUser>>();
            _terminologyService = Mvx.IoCProvider.Resolve<ITerminologyService>();
            _timesheetRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<Timesheet>>();
            _timesheetItemRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<TimesheetItem>>();
            _timesheetListService = Mvx.IoCProvider.Resolve<ITimesheetListService>();
            _timesheetTypeService = Mvx.IoCProvider.Resolve<ITimesheetTypeWithCompanyService>();
            _userDialogService = Mvx.IoCProvider.Resolve<Acr.UserDialogs.IUserDialogs>();
        }

        /// <summary>
        /// Takes every dependency directly, so the view model can be built with substitutes. The
        /// values are stored as given, without null checks.
        /// </summary>
        public TimesheetListViewModel(
            IReadableRepositoryAsync<CompanyContract> companyContractRepository,
            IReadableRepositoryAsync<CompanyRate> companyRateRepository,
            IDbSettingService dbSettingService,
            IFullSyncService fullSyncService,
            ILogService logService,
            IMvxMessenger messenger,
            IMvxNavigationService navigationService,
            IReadableRepositoryAsync<SystemUser> systemUserRepository,
            ITerminologyService terminologyService,
            IWritableRepositoryAsync<Timesheet> timesheetRepository,
            IWritableRepositoryAsync<TimesheetItem> timesheetItemRepository,
            ITimesheetListService timesheetListService,
            ITimesheetTypeWithCompanyService timesheetTypeService,
            Acr.UserDialogs.IUserDialogs userDialogService)
        {
            _companyContractRepository = companyContractRepository;
            _companyRateRepository = companyRateRepository;
            _dbSettingService = dbSettingService;
            _fullSyncService = fullSyncService;
            _logService = logService;
            _messenger = messenger;
            _navigationService = navigationService;
            _systemUserRepository = systemUserRepository;
            _terminologyService = terminologyService;
            _timesheetRepository = timesheetRepository;
            _timesheetItemRepository = timesheetItemRepository;
            _timesheetListService = timesheetListService;
            _timesheetTypeService = timesheetTypeService;
            _userDialogService = userDialogService;
        }

        #region Properties
        /// <summary>
        /// Set in Prepare and null before it. LoadMoreTimesheets treats a null value like
        /// uncommitted mode and shows only the in-memory rows.
        /// </summary>
        public TimesheetListViewModelArguments Parameter { get; private set; }

        /// <summary>
        /// Rows are added by assigning a new list, so SetProperty sees a different reference and
        /// raises a change. LoadTimesheets clears the current list in place.
        /// </summary>
        public List<TimesheetListItemViewModel> Timesheets { get { return _timesheets; } private set { SetProperty(ref _timesheets, value); } }

        public int? TimesheetCount { get { return _timesheetCount; } set { SetProperty(ref _timesheetCount, value); } }

        public int ListPage { get; set; }

        public string InfoText { get { return _infoText; } set { SetProperty(ref _infoText, value); } }

        /// <summary>
        /// Fraction of sync steps done, from 0 to 1, or null when unknown or after an error.
        /// Setting it also notifies SyncProgressPercentage, which is derived from it.
        /// </summary>
        public float? SyncProgress { get { return _syncProgress; } set { SetProperty(ref _syncProgress, value); RaisePropertyChanged(() => SyncProgressPercentage); } }

        /// <summary>
        /// The fraction is scaled and truncated: a progress of 0.457 gives 45.
        /// </summary>
        public int? SyncProgressPercentage { get { return SyncProgress != null ? (int?)(SyncProgress.Value * 100) : null; } }

        /// <summary>
        /// True from the moment a sync is requested until positive progress arrives or an error
        /// alert clears it.
        /// </summary>
        public bool SyncStarting { get { return _syncStarting; } set { SetProperty(ref _syncStarting, value); } }

        public string SyncMessage => "Starting sync";

        public string TimesheetName => _terminologyService.GetTerminology(TerminologyKey.Timesheet);

        /// <summary>
        /// Example: CanCreate true with an empty or null type list gives false, and so does a null
        /// Parameter.
        /// </summary>
        public bool CanAdd => Parameter?.CanCreate == true && !TimesheetTypesForCreation.IsNullOrEmpty();

        public List<TimesheetTypeWithCompany> TimesheetTypesForCreation
        {
            get { return _timesheetTypesForCreation; }
            set
            {
                SetProperty(ref _timesheetTypesForCreation, value);
                // CanAdd depends on this list, so bindings are told that it may have changed too.
                RaisePropertyChanged(() => CanAdd);
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Each read of a command property creates a new command instance around the same handler.
        /// </summary>
        public ICommand TimesheetEditIndexCommand => new MvxAsyncCommand<int>(OpenTimesheetByIndex);

        public ICommand TimesheetEditObjectCommand => new MvxAsyncCommand<TimesheetListItemViewModel>(OpenTimesheetByObject);

        public ICommand StartSyncCommand => new MvxCommand(StartSync);

        public ICommand CloseCommand => new MvxAsyncCommand(CloseCommandAction);

        public ICommand AddCommand => new MvxAsyncCommand(AddNewTimesheet);
        #endregion

        /// <summary>
        /// Runs before Initialize, so Initialize and the loading methods can read Parameter. The
        /// argument is dereferenced here, so a null argument throws.
        /// </summary>
        public override void Prepare(TimesheetListViewModelArguments parameter)
        {
            Parameter = parameter;
            TimesheetTypesForCreation = parameter.TimesheetTypesForCreation;
        }

        /// <summary>
        /// Switches between committing edits to the database and keeping them in memory. It does
        /// nothing before Prepare, and it affects only later loads, opens and adds.
        /// </summary>
        public void UpdateCommitTimesheetChanges(bool commitChanges)
        {
            if (Parameter == null)
                return;
            Parameter.CommitTimesheetChanges = commitChanges;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // A sync while browsing applies only to a general list, meaning Parameter exists and
            // has no source ids. Because && short-circuits, the setting is not read when the first
            // part is false.
            _syncWhenBrowsingLists = Parameter?.SourceTableIds.IsNullOrEmpty() == true && await _dbSettingService.GetBooleanValue("Sync When Browsing Lists", true);
            _syncWhenDataUpdated = await _dbSettingService.GetBooleanValue("Sync When Data Updated", true);

            // Subscribing before the first load means sync messages that arrive during that load
            // are handled too.
            _syncMessage = _messenger.Subscribe<SyncMessage>(OnSyncMessage);

            // Must finish before LoadTimesheets, because each row is built with the resulting
            // _showCompanyRates value.
            await DetermineShowCompanyRate();

            await LoadTimesheets();

            if (_syncWhenBrowsingLists)
            {
                SyncStarting = true;
                // The sync call is not awaited. Its progress, downloads and finish come back
                // through OnSyncMessage.
                _fullSyncService.Sync(true, true, null, true);
            }
        }

        /// <summary>
        /// Chooses the active contracts for the single contract id if one is given, otherwise for
        /// the list of ids, otherwise every active contract. It then gathers the active rates of
        /// those contracts' companies and shows rates only when more than one distinct rate name
        /// exists. Example: rates named Day, Day and Night give two names, so rates are shown;
        /// rates all named Day, or no rates at all, hide them.
        /// </summary>
        private async Task DetermineShowCompanyRate()
        {
            List<CompanyContract> contracts;
            if (Parameter?.ContractId != null)
            {
                var contractId = (int)Parameter.ContractId;
                contracts = await _companyContractRepository.WhereAsync(cc => cc.ContractID == contractId && cc.Status == (int)DatabaseValue.Status.Active);
            }
            else if (Parameter?.ContractIds != null)
            {
                var contractIds = Parameter.ContractIds;
                contracts = await _companyContractRepository.WhereAsync(cc => contractIds.Contains(cc.ContractID) && cc.Status == (int)DatabaseValue.Status.Active);
            }
            else
            {
                contracts = await _companyContractRepository.WhereAsync(cc => cc.Status == (int)DatabaseValue.Status.Active);
            }

            // Several contracts may share a company, so ids can repeat. This does not affect the
            // Contains test in the next query.
            var contractCompanyIDs = contracts.ConvertAll(cc => cc.CompanyID);

            var companyRates = await _companyRateRepository.WhereAsync(r => contractCompanyIDs.Contains(r.CompanyID) && r.Status == (int)DatabaseValue.Status.Active);
            _showCompanyRates = companyRates.Select(cr => cr.Name).Distinct().Count() > 1;
        }

        /// <summary>
        /// Resets to the first page and empties the rows before loading. Setting TimesheetCount to
        /// null makes the info text read "Loading..." if it is refreshed meanwhile.
        /// </summary>
        public async Task LoadTimesheets()
        {
            ListPage = 0;
            // Clearing in place raises no property change. The list reference is replaced only
            // when new rows arrive.
            Timesheets?.Clear();

            TimesheetCount = null;

            await LoadMoreTimesheets();
        }

        /// <summary>
        /// Appends one page from the list service to Timesheets. With no arguments, or in
        /// uncommitted mode, it leaves the in-memory rows as they are and only refreshes the count
        /// and info text.
        /// </summary>
        public async Task LoadMoreTimesheets()
        {
            // The flag is checked and set under the lock, and the async work runs outside it,
            // because C# does not allow await inside a lock block.
            lock (_loadingMoreLock)
            {
                if (_loadingMore == true)
                    return;

                _loadingMore = true;
            }

            try
            {
                if (Timesheets == null)
                    Timesheets = new List<TimesheetListItemViewModel>();

                //get timesheets for specific parent (capital works/task, inspection, job; where id or list of idsd specified)

                if (Parameter == null || Parameter?.CommitTimesheetChanges == false)
                {
                    TimesheetCount = Timesheets.Count;
                    SetInfoToTimesheetCount();
                    return;
                }
                else
                {
                    // Every filter value comes from the arguments. Null values are passed to the
                    // list service as given, and this method adds no default of its own.
                    var filter = new TimesheetFilter()
                    {
                        ContractIds = Parameter?.ContractIds,
                        CreatedUserID = Parameter?.CreatedUserId,
                        ContainsAssetIds = Parameter?.AssetIds,
                        ContainsTimesheetTypeId = Parameter?.TimesheetTypeId,
                        CreatedDateFrom = Parameter?.CreatedDateFrom,
                        CreatedDateTo = Parameter?.CreatedDateTo,
                        SourceTableName = Parameter.SourceTableName,
                        SourceTableIds = Parameter.SourceTableIds,
                        SourceTableUniqueIds = Parameter.SourceTableUniqueIds,
                        PlannedResource = Parameter.PlannedResource
                    };

                    // Each row gets three callbacks into this view model: one to open itself, one
                    // to report a parent change (which may start a sync) and one to reload after a
                    // timesheet was added to its parent. listIsSingleSource is true when source
                    // ids were given.
                    var timesheets = (await _timesheetListService.GetTimesheets(filter, ListPage, _pageSize))
                        .Select(item => new TimesheetListItemViewModel(
                            item,
                            listIsSingleSource: Parameter?.SourceTableIds.IsNullOrEmpty() == false,
                            showCompanyRate: _showCompanyRates,
                            async ts => { await OpenTimesheetByObject(ts); },
                            () => { ParentObjectChanged(); },
                            async () => { await ParentHadTimesheetAdded(); }))
                        .ToList();

                    // An empty page leaves the existing rows untouched and only refreshes the
                    // count.
                    if (timesheets.Count == 0)
                    {
                        TimesheetCount = Timesheets.Count;
                        SetInfoToTimesheetCount();
                        return;
                    }

                    // A copy is extended and assigned instead of adding to the bound list, so the
                    // Timesheets setter raises a change. Example: 100 shown rows plus a page of 40
                    // give a new list of 140 and TimesheetCount 140.
                    var newTimesheets = Timesheets.ToList();
                    newTimesheets.AddRange(timesheets);
                    Timesheets = newTimesheets;
                    TimesheetCount = Timesheets.Count;
                    SetInfoToTimesheetCount();
                }

            }
            finally
            {
                // Reset in finally, so an exception or early return cannot leave later loads
                // blocked for good.
                lock (_loadingMoreLock)
                {
                    _loadingMore = false;
                }
            }
        }

        /// <summary>
        /// Returns without doing anything when the index is at or past the end of the list, for
        /// example index 5 with 5 rows.
        /// </summary>
        private async Task OpenTimesheetByIndex(int index)
        {
            if (Timesheets.Count <= index)
                return;
            await OpenTimesheetByObject(Timesheets[index]);
        }

        /// <summary>
        /// In commit mode, it works out the owner company, contract and allowed display kinds from
        /// the row's parent record, then asks the type service for matching timesheet types.
        /// Otherwise it uses the owner, contract and creation types from the arguments, together
        /// with the uncommitted group for the row. It then opens the editor and handles a confirmed
        /// result.
        /// </summary>
        private async Task OpenTimesheetByObject(TimesheetListItemViewModel timesheetVm)
        {
            int? assetOwnerId = null;
            int? contractId = null;
            List<Timesheet> uncommittedTimesheets = null;
            List<TimesheetItem> uncommittedTimesheetItems = null;
            List<TimesheetTypeWithCompany> timesheetTypes;

            if (Parameter.CommitTimesheetChanges == true)
            {
                List<TimesheetTypeDisplay> displayType = null;
                // A source table name not listed here leaves displayType null, which the check
                // below treats as invalid data.
                switch (timesheetVm.SourceTableName)
                {
                    case "CapitalWork":
                    case "CapitalWorkTask":
                        (var capitalWorkOwnerId, var capitalWorkContractId, var capitalWorkDisplayType) = await GetTimesheetDetailsForCapitalWork(timesheetVm);
                        assetOwnerId = capitalWorkOwnerId;
                        contractId = capitalWorkContractId;
                        displayType = capitalWorkDisplayType;
                        break;
                    case "Inspection":
                        (var inspectionOwnerId, var inspectionContractId, var inspectionDisplayType) = await GetTimesheetDetailsForInspection(timesheetVm);
                        assetOwnerId = inspectionOwnerId;
                        contractId = inspectionContractId;
                        displayType = inspectionDisplayType;
                        break;
                    case "Job":
                        (var jobOwnerId, var jobContractId, var jobDisplayType) = await GetTimesheetDetailsForJob(timesheetVm);
                        assetOwnerId = jobOwnerId;
                        contractId = jobContractId;
                        displayType = jobDisplayType;
                        break;
                }

                // When a helper could not read the parent, it has already shown its own alert and
                // returned nulls, so this alert follows that one. A parent found without a
                // contract is rejected here as well.
                if (displayType.IsNullOrEmpty() || contractId == null)
                {
                    var timesheetName = _terminologyService.GetTerminology(TerminologyKey.Timesheet);
                    await _userDialogService.AlertAsync($"Data for the {timesheetName} appears to be missing/invalid, so it can't currently be opened.", $"Unable to open {timesheetName}");
                    return;
                }

                // Types are searched for this app's company and, when it is known, the owner
                // company found for the parent.
                var companyIDs = new List<int>() { App.CompanyID };
                if (assetOwnerId != null)
                    companyIDs.Add(assetOwnerId.Value);

                var timesheetTypeFilter = new TimesheetTypeWithCompanyFilter()
                {
                    PrimaryCompanyId = App.CompanyID,
                    CompanyIds = companyIDs,
                    Display = displayType,
                    ContractId = contractId
                };

                timesheetTypes = await _timesheetTypeService.GetList(timesheetTypeFilter);
            }
            else
            {
                assetOwnerId = Parameter?.AssetOwnerCompanyId;
                contractId = Parameter?.ContractId;
                timesheetTypes = TimesheetTypesForCreation;
                // Uncommitted timesheets are grouped by RelatedTimesheetUniqueID. The editor
                // receives the whole group for this row, together with the items of every
                // timesheet in that group.
                uncommittedTimesheets = _uncommittedTimesheets.Where(t => t.RelatedTimesheetUniqueID == timesheetVm.RelatedTimesheetUniqueId).ToList();
                var timesheetUniqueIds = uncommittedTimesheets.Select(t => t.UniqueID).ToList();
                uncommittedTimesheetItems = _uncommittedTimesheetItems.Where(ti => timesheetUniqueIds.Contains(ti.TimesheetUniqueID)).ToList();
            }

            // The navigation awaits the editor's result. A null result, or one without Confirm set
            // to true, changes nothing here.
            var result = await _navigationService.Navigate<TimesheetTabViewModel, TimesheetViewArguments, TimesheetViewResult>(
                new TimesheetViewArguments()
                {
                    TimesheetID = timesheetVm.TimesheetId,
                    TimesheetUniqueID = timesheetVm.TimesheetUniqueId,
                    TimesheetRelatedTimesheetUniqueID = timesheetVm.RelatedTimesheetUniqueId,
                    RelatedTimesheets = uncommittedTimesheets,

                    TimesheetItems = uncommittedTimesheetItems,

                    CapitalWorkID = timesheetVm.SourceTableName == "CapitalWork" ? (int?)timesheetVm.SourceTableId : null,
                    CapitalWorkUniqueID = timesheetVm.SourceTableName == "CapitalWork" ? timesheetVm.SourceTableUniqueId : null,

                    CapitalWorkTaskID = timesheetVm.SourceTableName == "CapitalWorkTask" ? (int?)timesheetVm.SourceTableId : null,
                    CapitalWorkTaskUniqueID = timesheetVm.SourceTableName == "CapitalWorkTask" ? timesheetVm.SourceTableUniqueId : null,

                    InspectionID = timesheetVm.SourceTableName == "Inspection" ? (int?)timesheetVm.SourceTableId : null,
                    InspectionUniqueID = timesheetVm.SourceTableName == "Inspection" ? timesheetVm.SourceTableUniqueId : null,

                    JobID = timesheetVm.SourceTableName == "Job" ? (int?)timesheetVm.SourceTableId : null,
                    JobUniqueID = timesheetVm.SourceTableName == "Job" ? timesheetVm.SourceTableUniqueId : null,

                    ContractID = contractId,
                    OwnerCompanyID = assetOwnerId,

                    TimesheetTypes = timesheetTypes,

                    CommitChanges = Parameter.CommitTimesheetChanges
                });
            if (result?.Confirm == true)
            {
                if (Parameter.CommitTimesheetChanges)
                {
                    // Commit mode: the parent record is stamped first, then the list is reloaded
                    // from the database so it shows the saved edit.
                    await TouchParent(timesheetVm.SourceTableName, timesheetVm.SourceTableUniqueId, timesheetVm.SourceTableId);
                    await LoadTimesheets();
                }
                else
                {
                    // Uncommitted mode: the edit is merged into the in-memory lists, taking the
                    // first source id of the arguments as the parent id.
                    await UpdateUncommittedTimesheet(result, Parameter.SourceTableIds[0]);
                }
            }
        }

        /// <summary>
        /// Resolves the capital work either directly or through its task. The capital work's type
        /// supplies the owner company, and the capital work itself supplies the contract. Unless
        /// the task lookup fails, the display list holds only CapitalWorkTask, for capital work and
        /// task rows alike. Repositories are resolved from the container on each call.
        /// </summary>
        private async Task<(int? assetOwnerId, int? contractId, List<TimesheetTypeDisplay> timesheetTypeDisplay)> GetTimesheetDetailsForCapitalWork(TimesheetListItemViewModel timesheetVm)
        {
            int? assetOwnerId = null;
            var capitalWorkTypeRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<CapitalWorkType>>();
            var capitalWorkRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<CapitalWork>>();

            int capitalWorkId;

            if (timesheetVm.SourceTableName == "CapitalWork")
            {
                capitalWorkId = timesheetVm.SourceTableId;
            }
            else
            {
                //need to read the capital work task
                var capitalWorkTaskRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<CapitalWorkTask>>();
                var capitalWorkTask = await capitalWorkTaskRepository.FindByUniqueIdOrId<CapitalWorkTask>(timesheetVm.SourceTableUniqueId, timesheetVm.SourceTableId);

                if (capitalWorkTask == null)
                {
                    var timesheetName = _terminologyService.GetTerminology(TerminologyKey.Timesheet);
                    await _userDialogService.AlertAsync($"We weren't able to read the Capital Work that the {timesheetName} is linked to.", $"Unable to open {timesheetName}");
                    return (null, null, null);
                }

                capitalWorkId = capitalWorkTask.CapitalWorkID;
            }

            // A capital work that is not found gives a null owner and contract. The caller then
            // rejects the open because contractId is null, without an alert from this method.
            var capitalWork = await capitalWorkRepository.FindAsync(capitalWorkId);

            if (capitalWork?.CapitalWorkTypeID != null)
            {
                //can specify the owner, as the capitalwork has a type

                var capitalWorkType = await capitalWorkTypeRepository.FindAsync(capitalWork.CapitalWorkTypeID);
                assetOwnerId = capitalWorkType?.CompanyID;
            }

            var contractId = capitalWork?.ContractID;

            var timesheetTypeDisplay = new List<TimesheetTypeDisplay>()
            {
                TimesheetTypeDisplay.CapitalWorkTask
            };

            return (assetOwnerId, contractId, timesheetTypeDisplay);
        }

        /// <summary>
        /// Reads the inspection by unique id or id, takes the owner company from its type and the
        /// contract from the inspection, and derives the display kinds from the type's category.
        /// </summary>
        private async Task<(int? assetOwnerId, int? contractId, List<TimesheetTypeDisplay> timesheetTypeDisplay)> GetTimesheetDetailsForInspection(TimesheetListItemViewModel timesheetVm)
        {
            var inspectionRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Inspection>>();
            var inspectionTypeRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<InspectionType>>();
            var inspectionStatusRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<InspectionStatus_>>();

            var inspectionUniqueId = timesheetVm.SourceTableUniqueId;
            var inspection = await inspectionRepository.FindByUniqueIdOrId<Inspection>(inspectionUniqueId, timesheetVm.SourceTableId);
            if (inspection == null)
            {
                var timesheetName = _terminologyService.GetTerminology(TerminologyKey.Timesheet);
                await _userDialogService.AlertAsync($"We weren't able to read the data that the {timesheetName} is linked to.", $"Unable to open {timesheetName}");
                return (null, null, null);
            }

            // A missing type gives a null owner and an empty display list, which the caller
            // rejects as invalid data.
            var inspectionType = await inspectionTypeRepository.FindAsync(inspection.InspectionTypeID);

            int? assetOwnerId = inspectionType?.CompanyID;

            int? contractId = inspection?.ContractID;

            var timesheetTypeDisplay = new List<TimesheetTypeDisplay>();

            // Asset inspections always allow the paused kind, and add both completed kinds once a
            // status row with value 5 exists for the inspection. Form, container and
            // parented-module types allow the form kinds, and surveillance types allow the
            // surveillance kinds. Any other category leaves the list empty.
            if (inspectionType?.Category != null)
            {
                switch (inspectionType.Category)
                {
                    case (int)InspectionTypeCategory.Asset:
                        timesheetTypeDisplay.Add(TimesheetTypeDisplay.AssetInspectionPaused);

                        // && binds tighter than ||, so a status row matches either by unique id,
                        // when the inspection has one, or by local id, and must also have status
                        // 5.
                        var iStatus = (await inspectionStatusRepository.WhereAsync(s => (inspectionUniqueId != null && s.InspectionUniqueID == inspectionUniqueId || s.InspectionID == inspection._id) && s.InspectionStatus == 5))?.FirstOrDefault();
                        if (iStatus != null)
                        {
                            //if the visible inspection status is completed, enable all the options
                            timesheetTypeDisplay.AddRange(new TimesheetTypeDisplay[]
                            {
                                TimesheetTypeDisplay.AssetInspectionCompleted,
                                TimesheetTypeDisplay.InspectionRouteCompleted
                            });
                        }
                        break;
                    case (int)InspectionTypeCategory.Form:
                    case (int)InspectionTypeCategory.Container:
                    case (int)InspectionTypeCategory.ParentedModule:
                        timesheetTypeDisplay.AddRange(new TimesheetTypeDisplay[]
                        {
                            TimesheetTypeDisplay.FormInspectionPaused,
                            TimesheetTypeDisplay.FormInspectionCompleted
                        });
                        break;
                    case (int)InspectionTypeCategory.Surveillance:
                        timesheetTypeDisplay.AddRange(new TimesheetTypeDisplay[]
                        {
                            TimesheetTypeDisplay.SurveillanceInspectionPaused,
                            TimesheetTypeDisplay.SurveillanceInspectionCompleted
                        });
                        break;
                }
            }

            return (assetOwnerId, contractId, timesheetTypeDisplay);
        }

        /// <summary>
        /// Reads the job and then its asset, passing 0 as the id when the job has no asset id. The
        /// asset's type gives the owner company and the job gives the contract. A missing job or
        /// asset shows an alert and returns nulls.
        /// </summary>
        private async Task<(int? assetOwnerId, int? contractId, List<TimesheetTypeDisplay> timesheetTypeDisplay)> GetTimesheetDetailsForJob(TimesheetListItemViewModel timesheetVm)
        {
            var jobRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Job>>();
            var assetRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Asset>>();
            var assetTypeRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetType>>();

            var job = await jobRepository.FindByUniqueIdOrId<Job>(timesheetVm.SourceTableUniqueId, timesheetVm.SourceTableId);
            if (job == null)
            {
                var timesheetName = _terminologyService.GetTerminology(TerminologyKey.Timesheet);
                await _userDialogService.AlertAsync($"We weren't able to read the Job that the {timesheetName} is linked to.", $"Unable to open {timesheetName}");
                return (null, null, null);
            }

            var asset = await assetRepository.FindByUniqueIdOrId<Asset>(job.AssetUniqueID, job.AssetID ?? 0);
            if (asset == null)
            {
                var timesheetName = _terminologyService.GetTerminology(TerminologyKey.Timesheet);
                await _userDialogService.AlertAsync($"We weren't able to read the details of the Job that the {timesheetName} is linked to.", $"Unable to open {timesheetName}");
                return (null, null, null);
            }

            var assetType = await assetTypeRepository.FindAsync(asset.AssetTypeID);

            int? assetOwnerId = assetType?.CompanyID;

            int? contractId = job?.ContractID;

            // JobNotComplete is always allowed, and any completed value other than Open also
            // allows JobComplete. Example: an open job gets one kind, and a job in any other state
            // gets two.
            var timesheetTypeDisplay = new List<TimesheetTypeDisplay>() { TimesheetTypeDisplay.JobNotComplete };

            if (job.Completed != (int)JobCompleteStatus.Open)
                timesheetTypeDisplay.Add(TimesheetTypeDisplay.JobComplete);

            return (assetOwnerId, contractId, timesheetTypeDisplay);
        }

        /// <summary>
        /// Sets the parent's Modified time to now so the change is picked up. Capital work task entries
        /// stamp the task record and capital work entries the capital work, read by unique id first then id.
        /// </summary>
        private async Task TouchParent(string sourceTableName, string sourceTableUniqueId, int sourceTableId)
        {
            // A source table name that matches no case changes nothing.
            switch (sourceTableName)
            {
                case "CapitalWork":
                    var capitalWorkRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<CapitalWork>>();
                    var capitalWork = await capitalWorkRepository.FindByUniqueIdOrId<CapitalWork>(sourceTableUniqueId, sourceTableId);
                    capitalWork.Modified = TimeUtility.UnixTime;
                    await capitalWorkRepository.UpdateAsync(capitalWork);
                    break;
                case "CapitalWorkTask":
                    var capitalWorkTaskRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<CapitalWorkTask>>();
                    var capitalWorkTask = await capitalWorkTaskRepository.FindByUniqueIdOrId<CapitalWorkTask>(sourceTableUniqueId, sourceTableId);
                    capitalWorkTask.Modified = TimeUtility.UnixTime;
                    await capitalWorkTaskRepository.UpdateAsync(capitalWorkTask);
                    break;
                case "Inspection":
                    var inspectionRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<Inspection>>();
                    var inspection = await inspectionRepository.FindByUniqueIdOrId<Inspection>(sourceTableUniqueId, sourceTableId);
                    inspection.Modified = TimeUtility.UnixTime;
                    await inspectionRepository.UpdateAsync(inspection);
                    break;
                case "Job":
                    var jobRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<Job>>();
                    var job = await jobRepository.FindByUniqueIdOrId<Job>(sourceTableUniqueId, sourceTableId);
                    job.Modified = TimeUtility.UnixTime;
                    await jobRepository.UpdateAsync(job);
                    break;
            }
        }

        /// <summary>
        /// Merges the editor's saved timesheets and items into the uncommitted lists, replacing
        /// earlier copies with the same UniqueID. It refreshes or adds one row for each head
        /// timesheet, meaning one whose RelatedTimesheetUniqueID equals its own UniqueID. Parent
        /// details for the rows come from the source table named in the arguments.
        /// </summary>
        private async Task UpdateUncommittedTimesheet(TimesheetViewResult result, int? sourceTableId)
        {
            // Snapshot of the rows. New rows are added to it and the copy is assigned, so the
            // property change fires.
            var current = Timesheets.ToList();

            int? capitalWorkId = null;
            int? inspectionTypeCategory = null;
            string inspectionTypeName = null;

            if (Parameter.SourceTableName == "CapitalWork")
            {
                capitalWorkId = sourceTableId;
            }
            else if (Parameter.SourceTableName == "CapitalWorkTask")
            {
                var capitalWorkTaskRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<CapitalWorkTask>>();
                var capitalWorkTask = await capitalWorkTaskRepository.FindAsync(sourceTableId);
                capitalWorkId = capitalWorkTask?.CapitalWorkID;
            }
            else if (Parameter.SourceTableName == "Inspection")
            {
                var inspectionRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Inspection>>();
                var inspectionTypeRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<InspectionType>>();

                var inspection = await inspectionRepository.FindAsync(sourceTableId);
                // A missing inspection leads to looking up type id 0. A missing type leaves the
                // category and name null.
                var inspectionType = await inspectionTypeRepository.FindAsync(inspection?.InspectionTypeID ?? 0);
                inspectionTypeCategory = inspectionType?.Category;
                inspectionTypeName = inspectionType?.Name;
            }

            // Read once and kept for later merges.
            if (_currentUser == null)
            {
                var currentUser = await _systemUserRepository.FindAsync(App.UserID);
                _currentUser = currentUser;
            }

            foreach (var timesheet in result.SaveResult.Timesheets)
            {
                // Removing before adding keeps one copy when the same timesheet is saved twice.
                // Its items are replaced as a whole set rather than merged one by one.
                _uncommittedTimesheets.RemoveAll(t => t.UniqueID == timesheet.UniqueID);
                _uncommittedTimesheets.Add(timesheet);

                _uncommittedTimesheetItems.RemoveAll(ti => ti.TimesheetUniqueID == timesheet.UniqueID);
                _uncommittedTimesheetItems.AddRange(result.SaveResult.TimesheetItems.Where(ti => ti.TimesheetUniqueID == timesheet.UniqueID));

                // Only head timesheets get rows. Linked timesheets show through their head's items
                // and rates.
                if (timesheet.RelatedTimesheetUniqueID == timesheet.UniqueID)
                {
                    // Example: a head H with linked L1 and L2, all three pointing at H, collects
                    // the items of H, L1 and L2 and the rates those three reference.
                    var linkedTimesheetUniqueIds = result.SaveResult.Timesheets.Where(t => t.RelatedTimesheetUniqueID == timesheet.UniqueID).Select(t => t.UniqueID).ToList();
                    var linkedTimesheetItems = result.SaveResult.TimesheetItems.Where(ti => linkedTimesheetUniqueIds.Contains(ti.TimesheetUniqueID)).ToList();

                    var linkedCompanyRateIds = result.SaveResult.Timesheets.Where(t => t.RelatedTimesheetUniqueID == timesheet.UniqueID).Select(t => t.CompanyRateID).ToList();
                    var linkedCompanyRates = result.SaveResult.CompanyRates.Where(cr => linkedCompanyRateIds.Contains(cr._id)).ToList();


                    // An existing row is reloaded in place; otherwise a new row is appended to the
                    // copy.
                    var item = Timesheets.FirstOrDefault(t => t.TimesheetUniqueId == timesheet.UniqueID);
                    if (item != null)
                        item.LoadFromTimesheetAndItems(timesheet, linkedTimesheetItems, linkedCompanyRates, result.SaveResult.TimesheetTypes, _currentUser, capitalWorkId, inspectionTypeCategory, inspectionTypeName, true, _showCompanyRates,
                         async ts => { await OpenTimesheetByObject(ts); },
                         () => { ParentObjectChanged(); },
                         async () => { await ParentHadTimesheetAdded(); });
                    else
                    {
                        item = new TimesheetListItemViewModel(timesheet, linkedTimesheetItems, linkedCompanyRates, result.SaveResult.TimesheetTypes, _currentUser, capitalWorkId, inspectionTypeCategory, inspectionTypeName, true, _showCompanyRates,
                            async ts => { await OpenTimesheetByObject(ts); },
                            () => { ParentObjectChanged(); },
                            async () => { await ParentHadTimesheetAdded(); });
                        current.Add(item);
                        Timesheets = current;
                    }
                }
            }
            TimesheetCount = Timesheets.Count;
            SetInfoToTimesheetCount();
        }

        public async Task CloseCommandAction()
        {
            await _navigationService.Close(this, new TimesheetListViewModelResult());
        }

        /// <summary>
        /// Manual sync from the command. It differs from the automatic syncs only in passing false
        /// as the second argument.
        /// </summary>
        private void StartSync()
        {
            SyncStarting = true;
            _fullSyncService.Sync(true, false, null, true);
        }


        /// <summary>
        /// Routes each sync message to the handler for its type. Types not listed are ignored.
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

        private void SyncMessageProgress(SyncMessage.SyncMessageProgress progress)
        {
            // Zero total steps gives null instead of a division by zero. Example: step 3 of 12
            // gives 0.25.
            SyncProgress = (progress.TotalSteps != 0) ? (float?)progress.CurrentStep / progress.TotalSteps : null;

            // The flag stays true only while progress is zero. Positive or null progress clears
            // it, since a lifted comparison with null is false, and nothing here sets it back to
            // true.
            SyncStarting = SyncStarting && SyncProgress <= 0;
        }

        private void SyncMessageSubProgress(SyncMessage.SyncMessageSubProgress subProgress)
        {
            // Example: the description "Downloading" with step 2 of 10 reads "Downloading 2 of
            // 10". If either count is missing, only the description shows. With no description,
            // the count text comes back.
            if (subProgress.Description != null)
                InfoText = subProgress.Description + ((subProgress.CurrentStep != null && subProgress.TotalSteps != null) ? $" {subProgress.CurrentStep} of {subProgress.TotalSteps}" : "");
            else
                SetInfoToTimesheetCount();
        }

        private void SyncMessageAlert(SyncMessage.SyncAlert e)
        {
            // Only error alerts change state: progress and the starting flag are cleared so the
            // view stops showing a sync as under way.
            if (e.Error == true)
            {
                SyncProgress = null;
                SyncStarting = false;
            }
        }

        /// <summary>
        /// Marks the list for reload when a downloaded entry belongs to one of the shown source
        /// records of the same table, or when the list is not tied to source records at all. Once
        /// set, the flag stays set until the sync finishes.
        /// </summary>
        private void SyncMessageRecordDownloaded(SyncMessage.SyncRecordDownload e)
        {
            if (e?.Item is Timesheet timesheet)
                _timesheetsChangedDuringSync = _timesheetsChangedDuringSync || Parameter?.SourceTableIds?.Contains(timesheet.SourceTableID) == true && Parameter.SourceTableName != null && Parameter.SourceTableName == timesheet.SourceTableName || Parameter?.SourceTableIds.IsNullOrEmpty() == true;
        }

        private void SyncMessageRecordUploaded(SyncMessage.SyncRecordUpload e)
        {
            // An unchanged id needs no update. When e is null both sides are null, so the method
            // also returns here.
            if (e?.OriginalId == e?.NewId)
                return;

            if (e?.Item is Timesheet)
            {
                _logService.AddLog(LogLevel.Debug, nameof(JobViewModel), $"{nameof(SyncMessageRecordUploaded)} - {e?.Item?.TableName}, {e?.OriginalId}, {e?.NewId}", LogKeyList);
                // Rows still carrying the id from before the upload take the new one. ForAll may
                // run across several threads, and each row is visited once.
                _timesheets?.Where(t => t.TimesheetId == e.OriginalId)?.AsParallel()?.ForAll(t => t.TimesheetId = e.NewId);
            }
        }

        /// <summary>
        /// Reloads only when a relevant timesheet came down during this sync. It then clears the
        /// flag for the next sync and restores the count text that sub-progress messages replaced.
        /// </summary>
        private async void SyncMessageFinished()
        {
            if (_timesheetsChangedDuringSync)
                await LoadTimesheets();
            _timesheetsChangedDuringSync = false;

            SetInfoToTimesheetCount();
        }

        /// <summary>
        /// While the count is null the text reads "Loading...". Otherwise the noun comes from
        /// StringUtility.WordsForNumber for that count, based on the lower-cased planned-resource
        /// name or timesheet terminology.
        /// </summary>
        private void SetInfoToTimesheetCount()
        {
            if (TimesheetCount == null)
            {
                InfoText = "Loading...";
                return;
            }

            var timesheetsWord = StringUtility.WordsForNumber(TimesheetCount.Value, (Parameter?.PlannedResource == true) ? PlannedResourceName.ToLower() : TimesheetName.ToLower());
            var infoText = $"{TimesheetCount} {timesheetsWord.Noun} in the list";
            InfoText = infoText;
        }

        /// <summary>
        /// Needs at least one source id. The new timesheet is linked to the first source id and
        /// unique id, and only the id fields matching SourceTableName are set; the others stay
        /// null.
        /// </summary>
        private async Task AddNewTimesheet()
        {
            if (Parameter?.SourceTableIds == null || Parameter.SourceTableIds.Count == 0)
            {
                await _userDialogService.AlertAsync("We're unable to determine what to link the timesheet to, please report this issue to support.", "Unable to add");
                return;
            }

            int sourceTableId = Parameter.SourceTableIds[0];
            var sourceTableUniqueId = Parameter.SourceTableUniqueIds?.Count > 0 ? Parameter.SourceTableUniqueIds[0] : null;

            var result = await _navigationService.Navigate<TimesheetTabViewModel, TimesheetViewArguments, TimesheetViewResult>(
                new TimesheetViewArguments()
                {
                    CapitalWorkID = Parameter.SourceTableName == "CapitalWork" ? sourceTableId : (int?)null,
                    CapitalWorkUniqueID = Parameter.SourceTableName == "CapitalWork" ? sourceTableUniqueId : null,

                    CapitalWorkTaskID = Parameter.SourceTableName == "CapitalWorkTask" ? sourceTableId : (int?)null,
                    CapitalWorkTaskUniqueID = Parameter.SourceTableName == "CapitalWorkTask" ? sourceTableUniqueId : null,

                    InspectionID = Parameter.SourceTableName == "Inspection" ? sourceTableId : (int?)null,
                    InspectionUniqueID = Parameter.SourceTableName == "Inspection" ? sourceTableUniqueId : null,

                    JobID = Parameter.SourceTableName == "Job" ? sourceTableId : (int?)null,
                    JobUniqueID = Parameter.SourceTableName == "Job" ? sourceTableUniqueId : null,

                    ContractID = Parameter.ContractId,

                    OwnerCompanyID = Parameter.AssetOwnerCompanyId,

                    TimesheetTypes = TimesheetTypesForCreation,

                    PrefillQuantity = null,
                    QuantityUnit = Parameter.QuantityUnit,

                    PlannedResource = Parameter.PlannedResource,

                    CommitChanges = Parameter.CommitTimesheetChanges
                });
            // In commit mode the editor has already saved, so the list is reloaded. In uncommitted
            // mode, a result containing timesheets is merged into memory.
            if (result?.Confirm == true)
            {
                if (Parameter.CommitTimesheetChanges)
                {
                    await LoadTimesheets();
                }

                if (!Parameter.CommitTimesheetChanges)
                {
                    if (result.SaveResult?.Timesheets?.Count > 0)
                    {
                        await UpdateUncommittedTimesheet(result, sourceTableId);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the uncommitted timesheets, stamping the given parent id and unique id on each
        /// when they are provided. After each timesheet is written, its _id is copied onto its
        /// items; the items are written only after all timesheets, so they carry those ids. Null
        /// arguments keep the values already present.
        /// </summary>
        public async Task Save(int? sourceTableId, string sourceTableUniqueId)
        {

            foreach (var timesheet in _uncommittedTimesheets)
            {
                if (sourceTableId != null)
                    timesheet.SourceTableID = sourceTableId.Value;
                if (sourceTableUniqueId != null)
                    timesheet.SourceTableUniqueID = sourceTableUniqueId;

                await _timesheetRepository.InsertOrUpdateAsync(timesheet);

                _uncommittedTimesheetItems.Where(ti => ti.TimesheetUniqueID == timesheet.UniqueID).ToList().ForEach(ti => ti.TimesheetID = timesheet._id);
            }
            foreach (var timesheetItem in _uncommittedTimesheetItems)
                await _timesheetItemRepository.InsertOrUpdateAsync(timesheetItem, true);
        }

        /// <summary>
        /// Callback from list rows. It starts a sync only if the "Sync When Data Updated" setting
        /// was on when Initialize read it.
        /// </summary>
        private void ParentObjectChanged()
        {
            if (_syncWhenDataUpdated)
            {
                SyncStarting = true;
                _fullSyncService.Sync(true, true, null, true);
            }
        }
        /// <summary>
        /// Callback from list rows. It reloads the list from the first page.
        /// </summary>
        private async Task ParentHadTimesheetAdded()
        {
            //update the timesheet list
            await LoadTimesheets();
        }
    }
}
