/*
 * Shows the tasks of one capital work, or of a filter, as a list the user can open, select or add
 * to a container module. Prepare stores the arguments. Initialize then loads the capital work and
 * type if they are absent, works out whether any container type allows adding items, loads view
 * permissions and finally calls LoadTasks, which reads those permission fields to hide tasks.
 * Edits made on the task tab return through HandleEditCapitalWorkTaskResult, which reloads the
 * list and may stamp start and finish times on the capital work, raising CapitalWorkChanged.
 * OnSyncMessage routes sync messages to handlers that update progress and info text and reload the
 * list when tasks were downloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.CapitalWorkTasks;
using NormeTix.Data.DataServices.CapitalWorks;
using NormeTix.Data.DataServices.InspectionTypes;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Closes with a result only through ConfirmSelectedCapitalWorkTasks; CloseCommandAction closes
    /// without one.
    /// </summary>
    public class CapitalWorkTaskViewModel : MvxViewModel<CapitalWorkTaskViewModelArguments,
        CapitalWorkTaskViewModelResult>, IClosableViewModel
    {
        private readonly ICapitalWorkTaskService _capitalWorkTaskService;
        private readonly ICapitalWorkService _capitalWorkService;
        private readonly IWritableRepositoryAsync<CapitalWork> _capitalWorkRepository;
        private readonly IReadableRepositoryAsync<CapitalWorkType> _capitalWorkTypeRepository;
        private readonly IMvxNavigationService _navigationService;
        private readonly IPermissionsService _permissionsService;
        private readonly IFullSyncService _fullSyncService;
        private readonly IUserDialogs _userDialogService;
        private readonly IInspectionTypeService _inspectionTypeService;
        /// <summary>
        /// May come from the arguments; when absent, Initialize fetches it, and it stays null if
        /// the lookup finds nothing.
        /// </summary>
        private CapitalWorkWithWkb _capitalWork;
        private CapitalWorkType _capitalWorkType;
        private JobAndCapitalWorkFilter _capitalWorkFilter;
        /// <summary>
        /// CapitalWorkChanged fires after start or finish times are saved; TaskChangedStatus fires
        /// when the task tab reports a status change.
        /// </summary>
        public event EventHandler<CapitalWorkChangedEventArgs> CapitalWorkChanged;
        public event EventHandler<EventArgs> TaskChangedStatus;
        private bool _canSeeTasksFromOtherCompanies;
        /// <summary>
        /// Company and contract pairs denied by inter-company permissions; null when the
        /// permissions service returns null, in which case no pair hides a task.
        /// </summary>
        private List<CompanyIdContractId> _cannotSeeTasksFromCompanyIdAndContractId;
        private bool _canSeeTasksFromOtherUsers;
        /// <summary>
        /// Set when a capital work task is downloaded during sync and cleared when sync finishes,
        /// so at most one reload runs per sync.
        /// </summary>
        private bool _itemsChangedDuringSync;
        /// <summary>
        /// True when at least one container inspection type for the capital work's contract grants
        /// "Device - Add Items"; stays false when there is no capital work.
        /// </summary>
        private bool _canAddToContainer;

        /// <summary>
        /// When false, LoadTasks skips the loading dialog and loads silently.
        /// </summary>
        public bool IsVisible { get; set; } = true;
        
        private MvxObservableCollection<CapitalWorkTaskListItemViewModel> _capitalWorkTaskList =
            new MvxObservableCollection<CapitalWorkTaskListItemViewModel>();

        /// <summary>
        /// Resolves the same services from the IoC container that the other constructor receives as
        /// parameters.
        /// </summary>
        public CapitalWorkTaskViewModel()
        {
            _capitalWorkTaskService = Mvx.IoCProvider.Resolve<ICapitalWorkTaskService>();
            _capitalWorkRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<CapitalWork>>();
            _capitalWorkTypeRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<CapitalWorkType>>();
            _navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            _capitalWorkService = Mvx.IoCProvider.Resolve<ICapitalWorkService>();
            _permissionsService = Mvx.IoCProvider.Resolve<IPermissionsService>();
            _fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
            _userDialogService = Mvx.IoCProvider.Resolve<IUserDialogs>();
            _inspectionTypeService = Mvx.IoCProvider.Resolve<IInspectionTypeService>();
        }
        public CapitalWorkTaskViewModel(IMvxNavigationService navigationService,
            ICapitalWorkTaskService capitalWorkTaskService,
            ICapitalWorkService capitalWorkService,
            IWritableRepositoryAsync<CapitalWork> capitalWorkRepository,
            IReadableRepositoryAsync<CapitalWorkType> capitalWorkTypeRepository,
            IPermissionsService permissionsService,
            IFullSyncService fullSyncService,
            IUserDialogs userDialogService,
            IInspectionTypeService inspectionTypeService)
        {
            _capitalWorkTaskService = capitalWorkTaskService;
            _capitalWorkRepository = capitalWorkRepository;
            _capitalWorkTypeRepository = capitalWorkTypeRepository;
            _navigationService = navigationService;
            _capitalWorkService = capitalWorkService;
            _permissionsService = permissionsService;
            _fullSyncService = fullSyncService;
            _userDialogService = userDialogService;
            _inspectionTypeService = inspectionTypeService;
        }

        /// <summary>
        /// A missing ID becomes 0. Initialize then looks up capital work 0 unless one was passed,
        /// and LoadTasks uses the filter if given, else the tasks for ID 0.
        /// </summary>
        public override void Prepare(CapitalWorkTaskViewModelArguments parameter)
        {
            CapitalWorkID = parameter.CapitalWorkID.GetValueOrDefault();
            _capitalWork = parameter.CapitalWork;
            _capitalWorkType = parameter.CapitalWorkType;
            _capitalWorkFilter = parameter.CapitalWorkFilter;
        }

        public override async Task Initialize()
        {
            if (_capitalWork == null)
                _capitalWork = await _capitalWorkService.GetCapitalWork(CapitalWorkID);

            // When no capital work was found, the type with ID 0 is looked up.
            if (_capitalWorkType == null)
                _capitalWorkType =
                    await _capitalWorkTypeRepository.FindAsync((_capitalWork?.CapitalWorkTypeID).GetValueOrDefault());


            // Gets the container inspection types for the contract, asks which of them grant
            // "Device - Add Items", and keeps only the allowed ones. For example, types 4 and 7
            // with only 7 allowed leaves one type, so adding is enabled.
            if (_capitalWork != null)
            {
                // find out if there are containers available to add items to.
                var containerTypes = await _inspectionTypeService.GetModuleInspectionTypes(new List<int>()
                {
                    _capitalWork.ContractID
                }, (int) DatabaseValue.InspectionTypeCategory.Container);
                var containerTypeIDs = containerTypes.Select(m => m._id).ToList();
                var containerPermissions = await _permissionsService.GetAllowedItems(
                    nameof(InspectionType),
                    containerTypeIDs,
                    new List<string>() {"Device - Add Items"});
                var allowedInspectionTypeIDs = containerPermissions
                    .Where(m => m.Allowed)
                    .Select(m => m.SourceTableID)
                    .ToList();
                containerTypes = containerTypes
                    .Where(m => allowedInspectionTypeIDs.Contains(m._id))
                    .ToList();
                _canAddToContainer = containerTypes.Count > 0;
            }

            // Permissions must be loaded before LoadTasks, because GetTasks reads the three
            // visibility fields while building the list.
            await LoadPermissions();
            await LoadTasks(_capitalWorkFilter);
        }

        private async Task LoadPermissions()
        {
            _canSeeTasksFromOtherUsers =
                await _permissionsService.IsUserAllowedByUsersCompany("Capital Work Task",
                    "Device - View Capital Work Tasks Assigned To Others",
                    true);
            
            _canSeeTasksFromOtherCompanies =
                await _permissionsService.IsUserAllowedByUsersCompany("Capital Work Task",
                    "Device - View Capital Work Tasks Assigned To Other Companies",
                    true);
            
            // The contract ID passed is null when no capital work was loaded.
            var interCompanyPermissions = await _permissionsService
                .GetInterCompanyPermissionsForAction(App.CompanyID,
                    _capitalWork?.ContractID,
                    "Capital Work Task",
                    "Device - View Capital Work Tasks Assigned To Other Companies",
                    true);
            // Keeps only denied branches as company and contract pairs; the null-conditional
            // leaves the field null when no permissions come back.
            _cannotSeeTasksFromCompanyIdAndContractId = interCompanyPermissions?.Where(branch => !branch.Allowed)
                .ToList()
                ?.ConvertAll(branch => new CompanyIdContractId()
                {
                    CompanyId = branch.CompanyId,
                    ContractId = branch.ContractId
                });
        }

        /// <summary>
        /// Items that are not CapitalWorkTaskListItemViewModel are ignored. "Open" always appears.
        /// The add-to-module option takes the place of open-capital-work when containers are
        /// allowed, and open-capital-work appears only when the screen has no single capital work.
        /// </summary>
        public async Task ShowCapitalWorkTaskMenu(IContainerContentViewModel item)
        {
            var task = item as CapitalWorkTaskListItemViewModel;
            if (task == null) return;
            var dialogService = Mvx.IoCProvider.Resolve<IUserDialogs>();
            var options = new List<ActionSheetOption>()
            {
                new ActionSheetOption("Open Capital Work Task")
                {
                    Action = async () =>
                    {
                        await task.OpenCapitalWorkTask(HandleEditCapitalWorkTaskResult);
                    }
                }
            };
            if (_canAddToContainer)
            {
                options.Add(new ActionSheetOption("Add to Custom Module")
                {
                    Action = async () =>
                    {
                        await task.AddToContainer();
                    }
                });
            }
            else if (_capitalWork == null)
            {
                options.Add(new ActionSheetOption("Open Capital Work")
                {
                    Action = async () => { await task.OpenCapitalWork(HandleEditCapitalWorkResult); }
                });

            }
            dialogService.ActionSheet(new ActionSheetConfig
            {
                Title = "What would you like to do?",
                Options = options,
                Cancel = new ActionSheetOption("Cancel")
            });
        }

        /// <summary>
        /// A loading dialog is shown only while IsVisible. Either way the local GetTasks fetches
        /// the tasks, numbers them and replaces the list.
        /// </summary>
        public async Task LoadTasks(JobAndCapitalWorkFilter capitalWorkFilter, string loadingMessage = null)
        {
            InfoText = "Loading...";
            if (IsVisible)
            {
                using (_userDialogService.LoadingWithCatch(loadingMessage))
                    await GetTasks();
            }
            else
            {
                await GetTasks();
            }

            async Task GetTasks()
            {
                // A filter takes precedence over CapitalWorkID.
                var capitalWorkTasks = capitalWorkFilter != null
                    ? await _capitalWorkTaskService.GetCapitalWorkTasks(capitalWorkFilter)
                    : await _capitalWorkTaskService.GetTasksForCapitalWorkList(CapitalWorkID);
                var newCapitalWorkTasks = new List<CapitalWorkTaskListItemViewModel>();
                // Numbers count every fetched task, hidden ones included, so visible items can
                // show gaps: if task 2 is hidden, the list shows 1 and 3.
                var rowNumber = 1;
                foreach (var task in capitalWorkTasks)
                {
                    var listItemModel = new CapitalWorkTaskListItemViewModel(task, ShowCapitalWorkTaskMenu, _canAddToContainer);
                    listItemModel.TaskNumber = (rowNumber++).ToString();
                    // A task is hidden in three cases: the user may not see others' tasks and it
                    // is assigned to someone else; the user may not see other companies' tasks and
                    // it belongs to another company; or its company and contract match a denied
                    // pair. Hidden items are never added to the list.
                    if ((!_canSeeTasksFromOtherUsers && task.AssignedUserID != App.UserID)
                        || (!_canSeeTasksFromOtherCompanies && task.AssignedCompanyID != App.CompanyID)
                        || (_cannotSeeTasksFromCompanyIdAndContractId?.Any((cc => 
                                cc.CompanyId == task.AssignedCompanyID 
                                && cc.ContractId == task.ContractID)) ?? false))
                    {
                        listItemModel.UserCanView = false;
                        continue;
                    }
                    listItemModel.UserCanView = true;
                    newCapitalWorkTasks.Add(listItemModel);
                }

                // Contents are replaced in place rather than through the setter, so
                // SetInfoToCapitalWorkTaskCount is called to update the count text.
                CapitalWorkTaskList.Clear();
                CapitalWorkTaskList.AddRange(newCapitalWorkTasks);
                SetInfoToCapitalWorkTaskCount();
            }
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
                case LocalModels.SyncMessage.MessageType.Finished:
                    SyncMessageFinished();
                    break;
            }
        }

        private void SyncMessageProgress(SyncMessage.SyncMessageProgress progress)
        {
            // Zero total steps gives null rather than dividing by zero; step 3 of 12 gives 0.25.
            SyncProgress = progress.TotalSteps == 0
                ? default(float?)
                : progress.CurrentStep / (float) progress.TotalSteps;

            // SyncStarting stays true only until progress passes zero. A null progress compares
            // false, which clears it as well.
            SyncStarting = SyncStarting && SyncProgress <= 0f;
        }

        private void SyncMessageSubProgress(SyncMessage.SyncMessageSubProgress subProgress)
        {
            // A null description restores the item count text.
            if (subProgress.Description == null)
            {
                SetInfoToCapitalWorkTaskCount();
                return;
            }
            // Step counts are appended only when both are present, so step 2 of 5 adds " 2 of 5"
            // after the description.
            InfoText = subProgress.Description +
                       (!subProgress.CurrentStep.HasValue || !subProgress.TotalSteps.HasValue
                           ? ""
                           : $" {subProgress.CurrentStep} of {subProgress.TotalSteps}");
        }

        private void SyncMessageAlert(SyncMessage.SyncAlert e)
        {
            // Only error alerts reset progress and the starting flag; other alerts change nothing.
            if (e.Error)
            {
                SyncProgress = default(int?);
                SyncStarting = false;
            }
        }

        private void SyncMessageRecordDownloaded(SyncMessage.SyncRecordDownload e)
        {
            // Only downloaded CapitalWorkTask records mark the list for reload.
            if (e.Item is CapitalWorkTask)
                _itemsChangedDuringSync = true;
        }

        /// <summary>
        /// Each read of these command properties creates a new command instance.
        /// </summary>
        public ICommand OpenTaskByIndexCommand => new MvxAsyncCommand<int>(OpenTaskByIndexCommandAction);
        public ICommand OpenTaskByObjectCommand =>
            new MvxAsyncCommand<CapitalWorkTaskListItemViewModel>(OpenTaskByObjectCommandAction);
        public ICommand StartSyncCommand => new MvxCommand(StartSyncCommandAction);

        private void SyncMessageFinished()
        {
            // The reload starts without being awaited and the flag is cleared at once. The count
            // text set below shows the old list until the reload finishes and sets it again.
            if (_itemsChangedDuringSync)
                LoadTasks(_capitalWorkFilter, "Refreshing list after sync...").DoNotAwait();
            _itemsChangedDuringSync = false;
            SetInfoToCapitalWorkTaskCount();
        }

        /// <summary>
        /// Shows "Loading..." only when the list is null; otherwise it shows the count with the
        /// noun from WordsForNumber.
        /// </summary>
        private void SetInfoToCapitalWorkTaskCount()
        {
            if (CapitalWorkTaskCount == null)
            {
                InfoText = "Loading...";
                return;
            }

            var words = StringUtility.WordsForNumber(CapitalWorkTaskCount.Value, "item", "s");
            InfoText = $"{CapitalWorkTaskCount} {words.Noun} in the list";
        }

        private string _infoText;

        public string InfoText
        {
            get => _infoText;
            set => SetProperty(ref _infoText, value);
        }

        public ICommand CloseCommand => new MvxAsyncCommand(CloseCommandAction);

        /// <summary>
        /// Sets SyncStarting before calling Sync so the starting state shows at once; the first
        /// progress message above zero clears it.
        /// </summary>
        private void StartSyncCommandAction()
        {
            SyncStarting = true;
            _fullSyncService.Sync(true, false);
        }

        /// <summary>
        /// Zero when no ID was passed.
        /// </summary>
        public int CapitalWorkID { get; private set; }

        public MvxObservableCollection<CapitalWorkTaskListItemViewModel> CapitalWorkTaskList
        {
            get => _capitalWorkTaskList;
            // Replacing the collection also notifies CapitalWorkTaskCount, which is derived from
            // it.
            set
            {
                SetProperty(ref _capitalWorkTaskList, value);
                RaisePropertyChanged(() => CapitalWorkTaskCount);
            }
        }

        /// <summary>
        /// Null only when the list is null.
        /// </summary>
        public int? CapitalWorkTaskCount => CapitalWorkTaskList?.Count;
        public string CapitalCapitalWorkTaskListTitle => "Capital Work Tasks";

        private float? _syncProgress;
        private bool _syncStarting;

        /// <summary>
        /// SyncProgress: from 0 to 1, where 0 is 0% and 1 is 100%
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
        /// The cast truncates toward zero, so 0.256 becomes 25.
        /// </summary>
        public int? SyncProgressPercentage =>
            SyncProgress.HasValue
                ? (int) (SyncProgress.Value * 100)
                : default(int?);

        public bool SyncStarting
        {
            get => _syncStarting;
            set => SetProperty(ref _syncStarting, value);
        }

        public string SyncMessage => "Starting sync";

        public async Task OpenTaskByID(int id)
        {
            // Searches only the listed tasks, so a hidden task or an unknown ID does nothing.
            var item = CapitalWorkTaskList.FirstOrDefault(cwt => cwt.CapitalWorkTaskID == id);
            if (item != null) await OpenTaskByObjectCommandAction(item);
        }

        public ICommand CapitalWorkTaskSelectedCommand => new MvxCommand<int>(CapitalWorkTaskSelectedCommandAction);

        public ICommand CapitalWorkTaskSelectedByObjectCommand =>
            new MvxCommand<CapitalWorkTaskListItemViewModel>(CapitalWorkTaskSelectedByObjectCommandAction);

        public ICommand ConfirmSelectedCapitalWorkTasksCommand =>
            new MvxAsyncCommand(ConfirmSelectedCapitalWorkTasks);

        public MapViewModel MapViewModel { get; }

        public string HeaderText => "Capital Work Tasks";

        public bool MapEnabled => false;

        /// <summary>
        /// The wording uses the singular for exactly one task. Declining leaves the screen open,
        /// and confirming closes it and returns the selected items. With none selected, the prompt
        /// still appears and asks about 0 tasks.
        /// </summary>
        private async Task ConfirmSelectedCapitalWorkTasks()
        {
            var selectedCapitalWorkTasks = CapitalWorkTaskList.Where(i => i.Selected).ToList();
            var plurality = selectedCapitalWorkTasks.Count == 1 ? "" : "s";

            if (!await _userDialogService.ConfirmAsync(
                $"Are you sure you want to add the {selectedCapitalWorkTasks.Count} selected capital work task{plurality}?"))
                return;

            await _navigationService.Close(this, new CapitalWorkTaskViewModelResult()
            {
                SelectedCapitalWorkTasks = selectedCapitalWorkTasks
            });
        }

        private void CapitalWorkTaskSelectedByObjectCommandAction(CapitalWorkTaskListItemViewModel listItem)
        {
            listItem.Selected = !listItem.Selected;
        }
        /// <summary>
        /// Indexes at or past the end are ignored, and so is a null list, since the lifted
        /// comparison is then false.
        /// </summary>
        private void CapitalWorkTaskSelectedCommandAction(int index)
        {
            if (index < CapitalWorkTaskList?.Count)
            {
                var listItem = CapitalWorkTaskList[index];

                CapitalWorkTaskSelectedByObjectCommandAction(listItem);
            }
        }
        /// <summary>
        /// Reloads only when the capital work screen reports a change.
        /// </summary>
        private async Task HandleEditCapitalWorkResult(CapitalWorkViewResult result,
            CapitalWorkViewArguments arguments)
        {
            if (result.Changed)
            {
                // refresh the list with the latest results
                await LoadTasks(_capitalWorkFilter);
            }
        }

        /// <summary>
        /// Runs after the task tab closes, whether it was opened directly or from the action sheet.
        /// </summary>
        private async Task HandleEditCapitalWorkTaskResult(CapitalWorkTaskTabViewModelResult result,
            CapitalWorkTaskTabViewModelArguments arguments)
        {
            if (result.Changed)
            {
                // refresh the list with the latest results
                await LoadTasks(_capitalWorkFilter);

                // test if all tasks completed to find out whether we
                // need to complete the Capital Work.  
                bool allCompleted = true;
                // When the screen was opened from a filter rather than one capital work,
                // CapitalWorkID is zero and the ID is taken from the edited task. The lookup runs
                // for each edit.
                var capitalWorkID = CapitalWorkID;
                if (capitalWorkID <= 0)
                {
                    var task = await _capitalWorkTaskService.GetCapitalWorkTask(arguments.CapitalWorkTaskID.GetValueOrDefault());
                    capitalWorkID = task?.CapitalWorkID ?? 0;
                }
                
                // allCompleted starts true, so a capital work with no tasks counts as complete;
                // one task without ActualFinish makes it false.
                foreach (var task in await _capitalWorkTaskService.GetTasksForCapitalWorkList(capitalWorkID))
                {
                    allCompleted &= task.ActualFinish != null;
                }

                // after we have loaded the tasks, we know whether the target Capital Work has
                // a start date and/or finish date, and we can set it if need be.
                var capitalWork = await _capitalWorkRepository.FindAsync(capitalWorkID);
                // Writes only when something must change: finish is stamped when every task is
                // done, and start when it was missing. For example, all tasks done with a start
                // already set updates only ActualFinish, and ActualFinish is overwritten on every
                // change while all tasks stay complete. The saved values go out in
                // CapitalWorkChanged.
                if (capitalWork != null)
                {
                    if (allCompleted || capitalWork.ActualStart == null)
                    {
                        if (allCompleted)
                            // all the work in the Capital Work is complete.
                            capitalWork.ActualFinish = TimeUtility.UnixTimeLocal;
                        if (capitalWork.ActualStart == null)
                            // We must have a start date.
                            capitalWork.ActualStart = TimeUtility.UnixTimeLocal;
                        await _capitalWorkRepository.InsertOrUpdateAsync(capitalWork, true);
                        CapitalWorkChanged?.Invoke(this, new CapitalWorkChangedEventArgs()
                        {
                            ActualStart = capitalWork?.ActualStart,
                            ActualFinish = capitalWork?.ActualFinish
                        });
                    }
                }
            }

            // Status changes are reported even when Changed is false.
            if (result.StatusChanged)
            {
                TaskChangedStatus?.Invoke(this, new EventArgs());
            }

        }

        /// <summary>
        /// The index must be within the list.
        /// </summary>
        private async Task OpenTaskByIndexCommandAction(int index)
        {
            await OpenTaskByObjectCommandAction(CapitalWorkTaskList[index]);
        }

        /// <summary>
        /// Hidden tasks are not opened. The current capital work and type are passed along with the
        /// task ID, and the tab's result goes through the same handler as the action sheet.
        /// </summary>
        private async Task OpenTaskByObjectCommandAction(CapitalWorkTaskListItemViewModel task)
        {
            if (!task.UserCanView) return;

            var arguments = new CapitalWorkTaskTabViewModelArguments()
            {
                CapitalWorkTaskID = task.CapitalWorkTaskID, 
                CapitalWork = _capitalWork,
                CapitalWorkType = _capitalWorkType
            };
            var result = await _navigationService
                .Navigate<CapitalWorkTaskTabViewModel, CapitalWorkTaskTabViewModelArguments,
                    CapitalWorkTaskTabViewModelResult>(arguments);

            await HandleEditCapitalWorkTaskResult(result, arguments);
        }

        public async Task CloseCommandAction()
        {
            await _navigationService.Close(this);
        }
    }
}
