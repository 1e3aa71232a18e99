/*
 * Hosts a timesheet editing screen as a list of tabs, and Initialize builds one TimesheetViewModel
 * tab. Prepare stores the navigation arguments. Initialize then works out which source record
 * (job, capital work, capital work task or inspections) the timesheet belongs to, loads an
 * existing timesheet when one is named, and builds the tab. The confirm command validates the tab
 * and summarises what saving will do. After the user agrees it runs the pre-save callback, saves,
 * deletes or saves once per inspection, then runs the post-save and close callbacks and closes
 * with the result. A messenger subscription updates the source ID when sync gives an uploaded
 * record a new ID.
 */
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using MvvmCross.Base;
using MvvmCross;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Receives TimesheetViewArguments on navigation and returns a TimesheetViewResult. Confirm is
    /// false on cancel and true after the confirm path finishes.
    /// </summary>
    public class TimesheetTabViewModel : MvxViewModel<TimesheetViewArguments, TimesheetViewResult>, IClosableViewModel
    {
        private readonly IAppInfoService _appInfoService;
        private readonly IReadableRepositoryAsync<CapitalWorkTask> _capitalWorkTask;
        private readonly IReadableRepositoryAsync<Company> _companyRepository;
        private readonly IReadableRepositoryAsync<CompanyRate> _companyRateRepository;
        private readonly ICrashReportingService _crashReportingService;
        private readonly IMvxMessenger _messenger;
        private readonly IMvxNavigationService _navigationService;
        private readonly IReadableRepositoryAsync<Timesheet> _timesheetRepository;
        private readonly IReadableRepositoryAsync<Unit> _unitRepository;
        private readonly IUserDialogs _userDialogService;
        /// <summary>
        /// MvvmCross messenger subscriptions last only while their token is referenced, so keeping
        /// it in a field keeps OnSyncMessage receiving messages.
        /// </summary>
        private readonly MvxSubscriptionToken _syncMessageSubscription;
        
        /// <summary>
        /// Each read of these command properties creates a new command instance wrapping the
        /// action.
        /// </summary>
        public ICommand TabSelectedCommand => new MvxCommand<int>(TabSelectedCommandAction);
        public ICommand ShowInitialViewModelsCommand => new MvxAsyncCommand(ShowInitialViewModels);
        public event EventHandler<TabIndexChangedEventArgs> TabIndexChanged;

        /// <summary>
        /// Triggers when the tab is selected.
        /// </summary>
        /// <param name="index"></param>
        private void TabSelectedCommandAction(int index)
        {
            _crashReportingService.RecordAction("TabSelectedCommandAction", nameof(TimesheetTabViewModel));
            // Goes through the SelectedTabIndex setter, so out-of-range indexes are ignored and
            // unloaded tabs get loaded.
            SelectedTabIndex = index;
        }

        public List<TabViewModel> Tabs { get; set; } = new List<TabViewModel>();
        /// <summary>
        /// -1 means no tab is selected yet; the setter only accepts 0 to Tabs.Count - 1.
        /// </summary>
        private int _selectedTabIndex = -1;
        /// <summary>
        /// Chooses the screen title and the label used in confirmation messages.
        /// </summary>
        private bool _isPlannedResource;
        /// <summary>
        /// _sourceTableName, _sourceTableID and _sourceTableUniqueId identify the single record a
        /// timesheet is saved against. They are set from the arguments and can be overwritten by a
        /// loaded timesheet, by a single pre-save record or by a sync upload.
        /// </summary>
        private string _sourceTableName;
        private int _sourceTableID;
        private string _sourceTableUniqueId;
        /// <summary>
        /// When non-empty, saving creates one timesheet per record instead of using the single
        /// source.
        /// </summary>
        private List<ITableUploadable> _sourceRecords;
        private string _title;
        private TimesheetViewArguments _parameter;
        private bool _editable = true;
        /// <summary>
        /// True when the arguments name an existing timesheet. It decides between create and
        /// update/delete wording, and whether an empty timesheet is deleted.
        /// </summary>
        private bool _loadingTimesheet;
        private TimesheetPreSaveCallback _preSaveCallback;
        private TimesheetPostSaveCallback _postSaveCallback;
        private TimesheetCloseCallback _closeCallback;

        public TimesheetTabViewModel(IAppInfoService appInfoService,
            IReadableRepositoryAsync<CapitalWorkTask> capitalWorkTask,
            IReadableRepositoryAsync<Company> companyRepository,
            IReadableRepositoryAsync<CompanyRate> companyRateRepository, ICrashReportingService crashReportingService,
            IMvxMessenger messenger, IMvxNavigationService navigationService,
            IReadableRepositoryAsync<Timesheet> timesheetRepository, IReadableRepositoryAsync<Unit> unitRepository,
            IUserDialogs userDialogService)
        {
            _appInfoService = appInfoService;
            _capitalWorkTask = capitalWorkTask;
            _companyRepository = companyRepository;
            _companyRateRepository = companyRateRepository;
            _crashReportingService = crashReportingService;
            _messenger = messenger;
            _navigationService = navigationService;
            _timesheetRepository = timesheetRepository;
            _unitRepository = unitRepository;
            _userDialogService = userDialogService;
            _crashReportingService.RecordAction("TimesheetTabViewModel");
            _syncMessageSubscription = _messenger.Subscribe<SyncMessage>(OnSyncMessage);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        /// <summary>
        /// Representing the index of selected tab
        /// </summary>
        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                // Out-of-range values are ignored silently, including the initial -1 and any index
                // while Tabs is empty.
                if (value < 0 || value >= Tabs.Count)
                {
                    return;
                }

                SetProperty(ref _selectedTabIndex, value);

                // ContentLoaded makes the loading below run once per tab; reselecting a loaded tab
                // only changes the index.
                if (Tabs[_selectedTabIndex].ContentLoaded)
                {
                    return;
                }

                // Only on iOS is the tab's view model initialized here; on other platforms the
                // flag is set without calling Initialize.
                if (_appInfoService.Platform == Platform.iOS)
                {
                    Tabs[_selectedTabIndex].ViewModel.Initialize();
                }

                Tabs[_selectedTabIndex].ContentLoaded = true;
            }
        }

        public bool Editable
        {
            get => _editable;
            set => SetProperty(ref _editable, value);
        }

        /// <summary>
        /// True only when more than one tab exists, so it is false with the single tab Initialize
        /// adds.
        /// </summary>
        public bool ShowTabs => Tabs.Count > 1;
        /// <summary>
        /// Prepare the current view model.
        /// </summary>
        /// <param name="parameter"></param>
        public override void Prepare(TimesheetViewArguments parameter)
        {
            // Only stores the arguments; every use of them waits until Initialize.
            _parameter = parameter;
        }

        /// <summary>
        /// Initialize the view model
        /// </summary>
        /// <returns></returns>
        public override async Task Initialize()
        {
            await base.Initialize();

            // slight delay to let the previous screen dismiss - workaround (for the moment) to stop dialog boxes overlapping
            await Task.Delay(200);

            // Runs first so that an existing timesheet's source values, set below, override those
            // derived from the arguments.
            SetSourceTableNameAndId(_parameter);

            // An existing timesheet is identified by either a non-empty unique ID or a numeric ID.
            _loadingTimesheet = !_parameter.TimesheetUniqueID.IsNullOrEmpty() || _parameter.TimesheetID.HasValue;

            if (_loadingTimesheet)
            {
                // A preloaded RelatedTimesheets list avoids the repository lookup, and its first
                // entry is used. Otherwise the lookup uses the unique ID, with 0 in place of a
                // missing numeric ID.
                var timesheet = _parameter.RelatedTimesheets.IsNullOrEmpty()
                    ? await _timesheetRepository.FindByUniqueIdOrId<Timesheet>(_parameter.TimesheetUniqueID, _parameter.TimesheetID.GetValueOrDefault())
                    : _parameter.RelatedTimesheets[0];

                _sourceTableName = timesheet.SourceTableName;
                _sourceTableID = timesheet.SourceTableID;
                _sourceTableUniqueId = timesheet.SourceTableUniqueID;
                // A null Planned flag counts as not planned.
                _isPlannedResource = timesheet.Planned ?? false;
            }
            else
            {
                // For a new timesheet the planned flag comes straight from the arguments.
                _isPlannedResource = _parameter.PlannedResource;
            }

            Title = _isPlannedResource ? "Planned Resource" : "Timesheet";

            // For a capital work task, the unit name is written into _parameter before
            // tabOne.Prepare receives that same object. A missing task leaves QuantityUnit
            // unchanged; a missing unit sets it to null.
            if (_sourceTableName == nameof(CapitalWorkTask))
            {
                var cwt = await _capitalWorkTask.FindAsync(_sourceTableID);

                if (cwt != null)
                {
                    var unit = await _unitRepository.FindAsync(cwt.UnitID);
                    _parameter.QuantityUnit = unit?.Name;
                }
            }

            _preSaveCallback = _parameter.PreSaveCallback;
            _postSaveCallback = _parameter.PostSaveCallback;
            _closeCallback = _parameter.CloseCallback;

            // Clearing first keeps tabs from accumulating if Initialize runs again.
            Tabs.Clear();
            // Mutates the caller's TimesheetTypes list in place before the tab is prepared with
            // it.
            RemoveTimesheetTypeDuplicates(_parameter.TimesheetTypes);
            var tabOne = new TimesheetViewModel(true);
            tabOne.Prepare(_parameter);
            Tabs.Add(new TabViewModel {Title = "", ViewModel = tabOne});

            // Tabs is a plain List, so views learn of the change only through this notification.
            await RaisePropertyChanged(() => ShowTabs);
        }

        /// <summary>
        /// For each entry in order, removes every other entry with the same CompanyID, Type and
        /// ChildCompanyRateID but a different ChildCompanyID, so the earliest one survives.
        /// Example: A(company 1, type X, child 5, rate 9) and B(1, X, 6, 9); at i = 0 B is removed.
        /// Entries equal in all four fields are kept, because ChildCompanyID must differ.
        /// </summary>
        private void RemoveTimesheetTypeDuplicates(List<TimesheetTypeWithCompany> timesheetTypes)
        {
            for (var i = 0; i < timesheetTypes.Count; i++)
            {
                if (i >= timesheetTypes.Count)
                {
                    break;
                }
                var thisOne = timesheetTypes[i];
                timesheetTypes.RemoveAll(tt => tt.CompanyID == thisOne.CompanyID
                                               && tt.Type == thisOne.Type
                                               && tt.ChildCompanyID != thisOne.ChildCompanyID
                                               && tt.ChildCompanyRateID == thisOne.ChildCompanyRateID);
            }
        }

        /// <summary>
        /// Starts navigation to every tab's view model at once and waits for all of them. Tabs must
        /// already be filled by Initialize, or nothing is shown.
        /// </summary>
        private async Task ShowInitialViewModels()
        {
            _crashReportingService.RecordAction("ShowInitialViewModels", nameof(TimesheetTabViewModel));
            var tasks = new List<Task>();

            foreach (var tab in Tabs)
            {
                tasks.Add(_navigationService.Navigate(tab.ViewModel));                
            }

            await Task.WhenAll(tasks);
        }

        public ICommand CloseCommand => new MvxAsyncCommand(CloseCommandAction);
        public ICommand ConfirmCommand => new MvxAsyncCommand(ConfirmCommandAction);

        /// <summary>
        /// Closes the command actions
        /// </summary>
        /// <returns></returns>
        public async Task CloseCommandAction()
        {
            _crashReportingService.RecordAction("CloseCommandAction", nameof(TimesheetTabViewModel));
            // Closing with Confirm false tells the caller nothing was saved; no callbacks run on
            // this path.
            await _navigationService.Close(this, new TimesheetViewResult {Confirm = false});
        }

        /// <summary>
        /// Picks the source by priority: job, capital work, capital work task, an inspections list,
        /// then a single inspection. Only the first one present is used, and with none the fields
        /// keep their values. The inspections-list case sets _sourceRecords and leaves the ID
        /// fields untouched, which later sends saving through the per-record branch.
        /// </summary>
        private void SetSourceTableNameAndId(TimesheetViewArguments parameter)
        {
            if (parameter.JobID.HasValue)
            {
                _sourceTableName = nameof(Job);
                _sourceTableID = parameter.JobID.Value;
                _sourceTableUniqueId = parameter.JobUniqueID;
            }
            else if (parameter.CapitalWorkID.HasValue)
            {
                _sourceTableName = nameof(CapitalWork);
                _sourceTableID = parameter.CapitalWorkID.Value;
                _sourceTableUniqueId = parameter.CapitalWorkUniqueID;
            }
            else if (parameter.CapitalWorkTaskID.HasValue)
            {
                _sourceTableName = nameof(CapitalWorkTask);
                _sourceTableID = parameter.CapitalWorkTaskID.Value;
                _sourceTableUniqueId = parameter.CapitalWorkTaskUniqueID;
            }
            else if (!parameter.Inspections.IsNullOrEmpty())
            {
                _sourceTableName = nameof(Inspection);
                _sourceRecords = parameter.Inspections.ConvertAll(i => (ITableUploadable)i);
            }
            else if (parameter.InspectionID.HasValue)
            {
                _sourceTableName = nameof(Inspection);
                _sourceTableID = parameter.InspectionID.Value;
                _sourceTableUniqueId = parameter.InspectionUniqueID;
            }
        }

        /// <summary>
        /// Represent the action that do when the user presses it's ok to save it would reference all the field like 
        /// preloadCallBack or postLoadCallBack.
        /// </summary>
        /// <returns></returns>
        private async Task ConfirmCommandAction()
        {
            _crashReportingService.RecordAction("ConfirmCommandAction", nameof(TimesheetTabViewModel));
            // Takes the first tab that holds a TimesheetViewModel.
            var timesheetViewModel = Tabs.FirstOrDefault(t => t.ViewModel is TimesheetViewModel)?.ViewModel as TimesheetViewModel;

            // Validate the timesheet view model
            var timesheetValid = await timesheetViewModel.TimesheetViewModelIsValid();

            // Check the itemised value if there is a error we're showing a alert
            if (timesheetValid?.Valid == false)
            {
                string error = timesheetValid.ValidationError;

                // A non-empty validation error becomes the alert text; otherwise a generic prompt
                // is used.
                var message = !error.IsNullOrEmpty()
                    ? string.Join("\n\n", error)
                    : "Please check that all necessary fields are filled in appropriately.";
                await _userDialogService.AlertAsync(message, "Invalid values");
                return;
            }
            // Starts confirming the action for saving what all the things that were loaded.
            var messages = new List<string>();
            // True when every resource entry is blank, and also when there are no entries, since
            // All on an empty set is true.
            var allResourcesBlank = timesheetValid.ResourcesBlank.All(r => r.Value);
            // A missing number counts the same as a blank one.
            var numberBlank = timesheetValid.NumberBlank || !timesheetValid.NumberExists;

            if (!timesheetValid.Warnings.IsNullOrEmpty())
            {
                messages.AddRange(timesheetValid.Warnings);
            }

            // Get the well-defined termology from the services.
            var timesheetTitle = _isPlannedResource
                ? "Planned Resource"
                : Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Timesheet);

            // depends on the confirmation it shows the confirm message
            if (timesheetValid.TimeIsValid)
            {
                if (timesheetViewModel.HasWorkEffortSection && timesheetValid.QuantityIsValid && !_loadingTimesheet)
                {
                    messages.Add($"A {timesheetTitle} will be created.");
                }
                else if (timesheetViewModel.HasWorkEffortSection && timesheetValid.QuantityIsValid && _loadingTimesheet)
                {
                    messages.Add($"This {timesheetTitle} will be updated.");
                }
                else if (((!timesheetViewModel.HasWorkEffortSection || (!timesheetValid.TimeExists && !timesheetValid.QuantityIsValid)) && !_loadingTimesheet)
                         && allResourcesBlank
                         && numberBlank)
                {
                    messages.Add($"You have not added any values to this {timesheetTitle}, it will not be created.");
                }
                else if (((!timesheetViewModel.HasWorkEffortSection || (!timesheetValid.TimeExists && !timesheetValid.QuantityIsValid)) && _loadingTimesheet)
                         && allResourcesBlank
                         && numberBlank)
                {
                    messages.Add($"You have not added any values to this {timesheetTitle}, it will be deleted.");
                }
                else if (timesheetViewModel.HasWorkEffortSection && !timesheetValid.TimeExists && !timesheetValid.QuantityIsValid
                         && !_loadingTimesheet
                         && numberBlank)
                {
                    messages.Add($"You have not added any values to Work Effort for this {timesheetTitle}.");
                }
                else if (timesheetViewModel.HasWorkEffortSection && !timesheetValid.QuantityIsValid)
                {
                    messages.Add($"You have not added any quantity to this {timesheetTitle}.");
                }
            }
            else
            {
                // With invalid time, the blank checks use only QuantityIsValid. A work-effort
                // section with valid quantity falls through to the last case, which reports
                // missing time.
                if (((!timesheetViewModel.HasWorkEffortSection || !timesheetValid.QuantityIsValid) && !_loadingTimesheet)
                && allResourcesBlank
                && numberBlank)
                {
                    messages.Add($"You have not added any values to this {timesheetTitle}, it will not be created.");
                }
                else if (((!timesheetViewModel.HasWorkEffortSection || !timesheetValid.QuantityIsValid) && _loadingTimesheet)
                            && allResourcesBlank
                            && numberBlank)
                {
                    messages.Add($"You have not added any values to this {timesheetTitle}, it will be deleted.");
                }
                else if (timesheetViewModel.HasWorkEffortSection && !timesheetValid.QuantityIsValid
                         && !_loadingTimesheet
                         && numberBlank)
                {
                    messages.Add($"You have not added any values to Work Effort for this {timesheetTitle}.");
                }
                else if (timesheetViewModel.HasWorkEffortSection && !timesheetValid.QuantityIsValid)
                {
                    messages.Add($"You have not added any time or quantity to this {timesheetTitle}.");
                }
                else if (timesheetViewModel.HasWorkEffortSection)
                {
                    messages.Add($"You have not added any time to this {timesheetTitle}.");
                }
            }

            // Declining ends the command with the screen still open and nothing saved.
            if (!await _userDialogService.ConfirmAsync(string.Join("\n\n", messages) + "\n\nAre you sure?", $"Save {timesheetTitle}"))
            {
                return;
            }

            // The object returned for the loading indicator is disposed when the block exits,
            // including on the early return below.
            using (_userDialogService.LoadingWithCatch("Saving..."))
            {
                // The pre-save callback supplies the source records. A result IsNullOrEmpty
                // accepts aborts the save without closing the screen or running the later
                // callbacks.
                if (_preSaveCallback != null)
                {
                    var sourceRecords = await _preSaveCallback();

                    if (sourceRecords.IsNullOrEmpty())
                    {
                        return;
                    }

                    // One record replaces only the source ID and keeps the current table name and
                    // unique ID; several records switch to per-record saving.
                    if (sourceRecords.Count == 1)
                    {
                        _sourceTableID = sourceRecords.FirstOrDefault()._id;
                    }
                    else
                    {
                        _sourceRecords = sourceRecords;
                    }
                }

                TimesheetSaveResult saveResult = null;

                // Single-source path. A new timesheet is saved only when it has content: a
                // work-effort time, quantity or number that exists and is not blank, or any
                // non-blank resource. A loaded one is saved when it has content. It is deleted
                // when time and quantity are blank (or there is no work-effort section) and all
                // resources are blank. Otherwise saveResult stays null.
                if (_sourceRecords.IsNullOrEmpty())
                {
                    if (!_loadingTimesheet)
                    {
                        if ((timesheetViewModel.HasWorkEffortSection && ((timesheetValid.TimeExists && !timesheetValid.TimeBlank)
                                                                         || (timesheetValid.QuantityExists && !timesheetValid.QuantityBlank)
                                                                         || !timesheetValid.NumberBlank))
                            || !allResourcesBlank)
                        {
                            saveResult = await timesheetValid.ViewModel.SaveAsync(_sourceTableName, _sourceTableID, _sourceTableUniqueId, 1, false, false, _parameter.CommitChanges);
                        }
                    }
                    else
                    {
                        if ((timesheetViewModel.HasWorkEffortSection && ((timesheetValid.TimeExists && !timesheetValid.TimeBlank)
                                                                         || (timesheetValid.QuantityExists && !timesheetValid.QuantityBlank)
                                                                         || !timesheetValid.NumberBlank))
                            || !allResourcesBlank)
                        {
                            saveResult = await timesheetValid.ViewModel.SaveAsync(_sourceTableName, _sourceTableID, _sourceTableUniqueId, 1, false, false, _parameter.CommitChanges);
                        }
                        else if ((!timesheetViewModel.HasWorkEffortSection || (timesheetValid.TimeBlank && timesheetValid.QuantityBlank)) && allResourcesBlank)
                        {
                            saveResult = await timesheetValid.ViewModel.Delete(_parameter.CommitChanges);
                        }
                    }
                }
                else
                {
                    // Multi-record path. Records that already have an Inspection timesheet are
                    // skipped, so this save adds at most one timesheet per record. The lookup
                    // always uses the Inspection table name, whatever _sourceTableName holds.
                    var sourceTableIDs = _sourceRecords.ConvertAll(sr => sr._id);
                    var timesheetsFound = await _timesheetRepository.WhereAsync(t => t.SourceTableName == nameof(Inspection) && sourceTableIDs.Contains(t.SourceTableID));
                    var sourceTableIDsWithTimesheets = timesheetsFound.ConvertAll(t => t.SourceTableID);
                    var sourceRecords = _sourceRecords.Where(sr => !sourceTableIDsWithTimesheets.Contains(sr._id)).ToList();
                    // With DivideItemsProportionally, item values are divided by the number of
                    // records still to save. For example, 4 inspections with 1 already covered
                    // gives a divisor of 3. Otherwise the divisor is 1.
                    var divideItemsValuesBy = _parameter.DivideItemsProportionally ? sourceRecords.Count : 1;
                    // Starts false, so the save call receives true for !firstCommit only on the
                    // first saved record and false afterwards.
                    var firstCommit = false;

                    foreach (var sourceRecord in sourceRecords)
                    {
                        if ((timesheetViewModel.HasWorkEffortSection && ((timesheetValid.TimeExists && !timesheetValid.TimeBlank)
                                                                         || (timesheetValid.QuantityExists && !timesheetValid.QuantityBlank)
                                                                         || !timesheetValid.NumberBlank))
                            || !allResourcesBlank)
                        {
                            // saveResult keeps only the last record's result.
                            saveResult = await timesheetValid.ViewModel.SaveAsync(_sourceTableName, sourceRecord._id, sourceRecord.UniqueID, divideItemsValuesBy, !firstCommit, true, _parameter.CommitChanges);
                            firstCommit = true;
                        }
                    }
                }

                // The post-save and close callbacks run in that order after any save path,
                // including when nothing was saved or deleted.
                if (_postSaveCallback != null)
                {
                    await _postSaveCallback();
                }

                if (_closeCallback != null)
                {
                    await _closeCallback();
                }

                // Confirm is true even when saveResult is null because no save or delete happened.
                await _navigationService.Close(this, new TimesheetViewResult {Confirm = true, SaveResult = saveResult});
            }
        }

        private void OnSyncMessage(SyncMessage message)
        {
            // Only RecordUploaded messages are handled; other sync message types are ignored.
            if (message.SyncMessageType == SyncMessage.MessageType.RecordUploaded)
            {
                SyncMessageRecordUploaded(message.RecordUploadDetails);
            }
        }

        private void SyncMessageRecordUploaded(SyncMessage.SyncRecordUpload e)
        {
            // An upload that keeps the same ID needs no update.
            if (e?.OriginalId == e?.NewId)
            {
                return;
            }

            // Uploads of these table types are logged for crash reporting.
            if (new List<string> {nameof(InspectionGroup), nameof(Inspection), nameof(InspectionAction), nameof(Job), nameof(Asset)}.Contains(e?.Item?.TableName))
            {
                _crashReportingService.RecordAction($"{nameof(EditInspectionViewModel)} - {nameof(SyncMessageRecordUploaded)} - {e?.Item?.TableName}, {e?.OriginalId}, {e?.NewId}", new List<string> {nameof(EditInspectionViewModel), nameof(OnSyncMessage)});
            }

            // The ID is swapped only when the uploaded record's type matches the current source
            // table name, so a record from another table with the same number is ignored.
            // _sourceRecords and _sourceTableUniqueId are not changed here.
            if (_sourceTableID == e.OriginalId)
            {
                if (e?.Item is Inspection && _sourceTableName == nameof(Inspection)
                    || e?.Item is CapitalWorkTask && _sourceTableName == nameof(CapitalWorkTask)
                    || e?.Item is CapitalWork && _sourceTableName == nameof(CapitalWork)
                    || e?.Item is Job && _sourceTableName == nameof(Job))
                {
                    _sourceTableID = e.NewId;
                }
            }
        }
    }
}
