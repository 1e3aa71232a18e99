/*
 * Shows the contents of a container inspection as one list of job, capital work, inspection and
 * capital work task view models, and lets the user open, add and remove them. Prepare copies the
 * container and optional temporary-item arguments, and Initialize then reads the sync settings,
 * the ShowPriority contract setting and the add permission before calling LoadContents.
 * LoadContents runs LoadData, which builds the items either from the temporary-item arguments or
 * from CustomModuleLink rows through LoadContentsFromLinkTable. LoadData sorts them by
 * ContainerSortOrder, updates InfoText and hands them to the LoadContentsOnMap callback. Editors
 * opened from item menus report back to the Handle...Result methods, which refresh one row in
 * place or reload the whole list, then start a sync when SyncWhenDataUpdated is on. A SyncMessage
 * subscription updates progress and info text, rewrites IDs after uploads and reloads the list
 * after links are downloaded.
 */
using Acr.UserDialogs;
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.CapitalWorkTasks;
using NormeTix.Data.DataServices.InspectionList;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Point = NormeTix.Models.Point;
namespace NormeTix.ViewModels
{
    public partial class ContainerContentListViewModel : MvxViewModel<ContainerContentListViewModelArguments,
        ContainerContentListViewModelResult>
    {
        /// <summary>
        /// Services and repositories are assigned once in the constructor and used by the load,
        /// edit and sync handlers below; none of them is replaced later.
        /// </summary>
        private readonly ICrashReportingService _crashReportingService;
        private readonly IFullSyncService _fullSyncService;
        private readonly IDbSettingService _dbSettingService;
        private readonly ILogService _logService;
        private readonly Data.DataServices.InspectionList.IInspectionForListService _inspectionForListService;
        private readonly Data.DataServices.JobList.IJobForListService _jobForListService;
        private readonly ICapitalWorkTaskService _capitalWorkTaskService;
        private readonly Data.DataServices.CapitalWorks.ICapitalWorkService _capitalWorkService;
        private readonly Data.Repository.IWritableRepositoryAsync<CapitalWork> _capitalWorkRepository;
        private readonly Data.Repository.IReadableRepositoryAsync<CapitalWorkType> _capitalWorkTypeRepository;
        private readonly IUserDialogs _userDialogService;
        private readonly IMvxMessenger _messenger;
        private readonly ILocationTrackingService _locationTrackingService;
        private readonly Data.Repository.IReadableRepositoryAsync<ContractSetting> _contractSettingRepository;
        private readonly IMvxNavigationService _navigationService;
        private readonly IPermissionsService _permissionsService;
        private readonly IPointService _pointService;
        private readonly IInspectionLocationService _inspectionLocationService;
        private readonly IReadableRepositoryAsync<Inspection> _inspectionRepository;
        private readonly IWritableRepositoryAsync<CustomModuleLink> _customModuleLinkRepository;
        private readonly IReadableRepositoryAsync<Contract> _contractRepository;
        private readonly IReadableRepositoryAsync<InspectionType> _inspectionTypeRepository;
        /// <summary>
        /// Set by SyncMessageRecordDownloaded when a CustomModuleLink arrives during a sync.
        /// SyncMessageFinished reads and resets it to decide whether the list must be rebuilt once
        /// the sync ends.
        /// </summary>
        private bool _itemsChangedDuringSync = false;


        /// <summary>
        /// Besides naming this log area, the same "Inspection" text is written as SourceTableName
        /// for inspection links and used as the removal label for asset inspections, so link rows
        /// created and searched here share one value.
        /// </summary>
        private const string LogKey = "Inspection";
        private readonly List<string> LogKeyList = new List<string>()
        { LogKey };

        /// <summary>
        /// The MvvmCross messenger keeps subscriptions weakly by default, so this token is held in
        /// a field to keep OnSyncMessage receiving messages for as long as the view model lives.
        /// </summary>
        private readonly MvxSubscriptionToken _syncMessage;

        /// <summary>
        /// When true, LoadContents shows a loading dialog while it runs; when false, the same load
        /// runs without any dialog.
        /// </summary>
        public bool IsVisible { get; set; } = true;

        /// <summary>
        /// Optional callback that receives the sorted ContentsList after each successful LoadData
        /// and after items are added; left null, the map step is skipped.
        /// </summary>
        public Func<List<IContainerContentViewModel>, Task> LoadContentsOnMap;

        private bool _syncWhenBrowsingLists = false;

        private bool _syncWhenDataUpdated = false;
        private List<IContainerContentViewModel> _contentsList;
        private float? _syncProgress;
        private bool _syncStarting;
        private string _infoText;
        /// <summary>
        /// Stays 0 when the container has not been saved yet. AddItemsToContainer fills it from the
        /// unique ID, and SyncMessageRecordUploaded replaces it when the server assigns a new ID.
        /// </summary>
        private int _containerInspectionID;
        private string _containerInspectionUniqueID;
        private int? _containerRegionID;
        private int? _containerContractID;
        private InspectionType _containerInspectionType;
        private bool _showPriority;
        private int _contractID;
        private bool _changed;
        private bool _canAddItems;

        public ContainerContentListViewModel(ICrashReportingService crashReportingService,
            IFullSyncService fullSyncService, IDbSettingService dbSettingService, ILogService logService,
            Data.DataServices.InspectionList.IInspectionForListService inspectionForListService, Data.DataServices.JobList.IJobForListService jobForListService, IUserDialogs userDialogService,
            IMvxMessenger messenger, ILocationTrackingService locationTrackingService, IReadableRepositoryAsync<ContractSetting> contractSettingRepository,
            IMvxNavigationService navigationService, IPermissionsService permissionsService,
            ICapitalWorkTaskService capitalWorkTaskService, IWritableRepositoryAsync<CapitalWork> capitalWorkRepository,
            Data.DataServices.CapitalWorks.ICapitalWorkService capitalWorkService, IReadableRepositoryAsync<CapitalWorkType> capitalWorkTypeRepository, IPointService pointService, IInspectionLocationService inspectionLocationService,
            IReadableRepositoryAsync<Inspection> inspectionRepository, IWritableRepositoryAsync<CustomModuleLink> customModuleLinkRepository,
            IReadableRepositoryAsync<Contract> contractRepository, IReadableRepositoryAsync<InspectionType> inspectionTypeRepository)
        {
            _crashReportingService = crashReportingService;
            _fullSyncService = fullSyncService;
            _dbSettingService = dbSettingService;
            _logService = logService;
            _inspectionForListService = inspectionForListService;
            _jobForListService = jobForListService;
            _userDialogService = userDialogService;
            _messenger = messenger;
            _locationTrackingService = locationTrackingService;
            _contractSettingRepository = contractSettingRepository;
            _navigationService = navigationService;
            _permissionsService = permissionsService;
            _capitalWorkTaskService = capitalWorkTaskService;
            _capitalWorkRepository = capitalWorkRepository;
            _capitalWorkService = capitalWorkService;
            _capitalWorkTypeRepository = capitalWorkTypeRepository;
            _pointService = pointService;
            _inspectionLocationService = inspectionLocationService;
            _inspectionRepository = inspectionRepository;
            _customModuleLinkRepository = customModuleLinkRepository;
            _contractRepository = contractRepository;
            _inspectionTypeRepository = inspectionTypeRepository;
            // Subscribing in the constructor means sync messages are handled from creation, before
            // Prepare or Initialize have run.
            _syncMessage = _messenger.Subscribe<SyncMessage>(OnSyncMessage);
        }


        /// <summary>
        /// Only stores arguments; no data is read here. Initialize does the loading after this has
        /// set the container and temporary-item values it depends on.
        /// </summary>
        public override void Prepare(ContainerContentListViewModelArguments parameter)
        {
            ContainerInspectionID = parameter.ContainerInspectionID;
            ContainerInspectionType = parameter.ContainerInspectionType;
            // A non-null TemporaryContainerItemSourceTableID makes LoadData show a single item
            // built from these four values instead of the saved links.
            TemporaryContainerItemType = parameter.TemporaryContainerItemType;
            TemporaryContainerItemSourceTableID = parameter.TemporaryContainerItemSourceTableID;
            TemporaryContainerItemSourceTableUniqueID = parameter.TemporaryContainerItemSourceTableUniqueID;
            TemporaryContainerItemSourceTableName = parameter.TemporaryContainerItemSourceTableName;

        }

        public override async Task Initialize()
        {
            try
            {
                // Sync settings are read first so that edits made right after loading already know
                // whether to start a sync.
                await UpdateSyncSettings();

                // Looks up the active "ShowPriority" setting for the current ContractID; a missing
                // row leaves showPriority null.
                var c = await _contractSettingRepository.FindAsync(setting => setting.Name == "ShowPriority" && setting.ContractID == ContractID && setting.Status == (int)DatabaseValue.Status.Active);
                var showPriority = c?.Value;
                // The add permission is checked against the container's inspection type; with no
                // type, a null type ID is passed.
                bool canAddItems = await _permissionsService.IsUserAllowedByUsersCompany(null, "Device - Add Items", false, "InspectionType", ContainerInspectionType?._id);
                CanAddItems = canAddItems;
                // bool.TryParse ignores case, so "False" gives false. A missing value or text such
                // as "yes" fails to parse, and the else branch then shows priority.
                if (bool.TryParse(showPriority, out var value))
                {
                    ShowPriority = value;
                }
                else
                {
                    ShowPriority = true;
                }
                // Runs after ShowPriority is set because each JobListItemViewModel receives
                // ShowPriority when it is constructed during the load.
                await LoadContents();
            }
            catch (Exception e) 
            {
                // Any failure above is logged as critical and swallowed, so Initialize completes
                // and ContentsList keeps whatever value it had.
                await _logService.AddServerAndLocalLog(LogLevel.Critical, "AssetViewModel", "Failed in Initialize",
                    e, _fullSyncService.LastUsedHost);
            }
        }

        /// <summary>
        /// Rebuilt by each LoadData from the temporary-item values, and null when none are set.
        /// SaveTemporaryItemsToContainer writes these items as links and ClearTemporaryItemData
        /// drops them.
        /// </summary>
        private List<IContainerContentViewModel> TemporaryItemsToAdd { get; set; }

        public ICommand StartSyncCommand
        {
            // A new MvxCommand is created on each read of the property; each one wraps the same
            // StartSyncCommandAction.
            get { return new MvxCommand(StartSyncCommandAction); }
        }

        /// <summary>
        /// Passed to the job menu as the action for adding a job against the row's asset types. The
        /// editor's result goes through HandleAddEditJobResult, so linked jobs and the list refresh
        /// follow the same path as other job edits.
        /// </summary>
        private async Task<EditJobTabViewModelResult> AddNewJobForAssetType(AssetTypeGroupedByName assetTypes, int? jobIdLinkedJob,
            string jobUniqueIdLinkedJob)
        {
            var assetTypeIdsIDs = assetTypes.AssetTypes.Select(assetType => assetType._id).ToList();
            _crashReportingService.RecordAction("JobViewModel - AddNewJobForAssetType - " + string.Join(", ", assetTypeIdsIDs ?? new List<int>()), "JobViewModel");
            // This is for adding a job to an already selected asset type.
            var arguments = new EditJobTabViewModelArguments()
            {
                AssetTypeIDs = assetTypeIdsIDs,
                AllowHazard = true,
                JobUniqueIDLinkedJob = jobUniqueIdLinkedJob,
                JobIDLinkedJob = jobIdLinkedJob
            };
            // Navigation is awaited until the editor closes, so the result reflects what the user
            // saved there, or is null.
            var result = await _navigationService.Navigate<EditJobTabViewModel, EditJobTabViewModelArguments,
                EditJobTabViewModelResult>(arguments);
            return await HandleAddEditJobResult(result, arguments);
        }


        /// <summary>
        /// Refreshes the list after a capital work editor closes. An unchanged or null result does
        /// nothing. Otherwise the matching row is reloaded in place, and the whole list is reloaded
        /// when the row is absent or the service returns nothing.
        /// </summary>
        private async Task HandleEditCapitalWorkResult(CapitalWorkViewResult result,
            CapitalWorkViewArguments arguments)
        {
            if (!(result?.Changed ?? false))
            {
                return;
            }

            // Capital works share JobListItemViewModel with jobs, so the ItemType test keeps a job
            // with the same ID from being matched.
            var updatedCapitalWork = ContentsList.FirstOrDefault(content =>
                    content is JobListItemViewModel jobListItem &&
                    jobListItem.ID == arguments.CapitalWorkID &&
                    jobListItem.ItemType == ListItemType.CapitalWork) as
                JobListItemViewModel;

            bool refreshedItem = false;
            if (updatedCapitalWork != null)
            {
                var newValue =
                    await _jobForListService.GetCapitalWork(updatedCapitalWork.ID, ContainerInspectionID);

                if (newValue != null)
                {
                    updatedCapitalWork.LoadFromJobListItem(newValue, false);
                    refreshedItem = true;
                }
            }

            if (!refreshedItem)
            {
                await LoadContents();
            }

            // The sync is started without awaiting it; its progress arrives later through
            // OnSyncMessage.
            if (SyncWhenDataUpdated)
            {
                // Set before the sync starts so the view shows the starting state until
                // SyncMessageProgress sees progress above 0 or an error alert clears it.
                SyncStarting = true;
                _fullSyncService.Sync(true, true);
            }
        }

        /// <summary>
        /// Follows the same refresh pattern as HandleEditCapitalWorkResult, matching rows by
        /// CapitalWorkTaskID and reloading through the capital work task service with the container
        /// ID.
        /// </summary>
        private async Task HandleEditCapitalWorkTaskResult(CapitalWorkTaskTabViewModelResult result,
            CapitalWorkTaskTabViewModelArguments arguments)
        {
            if (!(result?.Changed ?? false))
            {
                return;
            }

            var updatedCapitalWorkTask = ContentsList.FirstOrDefault(content =>
                    content is CapitalWorkTaskListItemViewModel cwtListItem &&
                    cwtListItem.CapitalWorkTaskID == arguments.CapitalWorkTaskID) as
                CapitalWorkTaskListItemViewModel;

            var refreshedItem = false;

            if (updatedCapitalWorkTask != null)
            {
                var newValue =
                    await _capitalWorkTaskService.GetCapitalWorkTask(updatedCapitalWorkTask.CapitalWorkTaskID, ContainerInspectionID);

                if (newValue != null)
                {
                    updatedCapitalWorkTask.LoadFromCapitalWorkTaskListItem(newValue);
                    refreshedItem = true;
                }
            }

            if (!refreshedItem)
            {
                await LoadContents();
            }

            if (SyncWhenDataUpdated)
            {
                SyncStarting = true;
                _fullSyncService.Sync(true, true);
            }
        }

        /// <summary>
        /// Opens the job editor in linked-job mode, optionally copying from another job. It returns
        /// the result untouched so HandleAddEditJobResult can decide what to do next.
        /// </summary>
        private async Task<EditJobTabViewModelResult> AddLinkedJob(List<int> assetTypeIds, bool allowHazard = true, int? jobIdLinkedJob = null,
            string jobUniqueIdLinkedJob = null, string copyFromJobUniqueId = null, bool makingSafe = false)
        {
            var arguments = new EditJobTabViewModelArguments()
            {
                AssetTypeIDs = assetTypeIds,
                AllowHazard = allowHazard,
                JobIDLinkedJob = jobIdLinkedJob,
                JobUniqueIDLinkedJob = jobUniqueIdLinkedJob,
                CopyFromJobUniqueID = copyFromJobUniqueId,
                CreatingLinkedJob = true,
                MakingSafe = makingSafe
            };
            var result = await _navigationService.Navigate<EditJobTabViewModel, EditJobTabViewModelArguments,
                EditJobTabViewModelResult>(arguments);
            return result;
        }

        /// <summary>
        /// Handles a closed job editor. When the saved job asks for a linked job, a new editor is
        /// opened and its result handled by this method again, so a chain of linked jobs is
        /// followed until an editor closes without that request. After that, the edited row is
        /// refreshed or the list reloaded, an optional child job is opened, and a sync may start.
        /// </summary>
        private async Task<EditJobTabViewModelResult> HandleAddEditJobResult(EditJobTabViewModelResult result,
            EditJobTabViewModelArguments arguments)
        {
            if (!(result?.Changed ?? false))
            {
                return null;
            }

            if (result?.CreateLinkedJob ?? false)
            {
                // The new linked job uses the saved job's asset type (0 when it has none), links
                // to it by ID and unique ID, copies from it, and carries its MadeSafe flag as
                // makingSafe.
                var newResult =
                    await AddLinkedJob(new List<int>() { result.AssetTypeID.GetValueOrDefault() }, true, result?.JobID, result?.JobUniqueID, copyFromJobUniqueId: result?.JobUniqueID, result?.MadeSafe ?? false);
                // The first call's arguments are handed on unchanged; the recursion reads only the
                // result.
                return await HandleAddEditJobResult(newResult, arguments);
            }

            // A newly added job has an ID not yet in ContentsList, so nothing is found here and
            // the method falls through to a full reload.
            var updatedJob = ContentsList.FirstOrDefault(content =>
                    content is JobListItemViewModel jobListItem &&
                    jobListItem.ID == result.JobID &&
                    jobListItem.ItemType == ListItemType.Job) as
                JobListItemViewModel;

            bool refreshedItem = false;

            if (updatedJob != null)
            {
                var newValue =
                    await _jobForListService.GetJob(updatedJob.ID, result.JobUniqueID, ContainerInspectionID);
                if (newValue != null)
                {
                    updatedJob.LoadFromJobListItem(newValue, false);
                    refreshedItem = true;
                }
            }

            if (!refreshedItem)
            {
                await LoadContents();
            }

            // When the editor names a job to open next, that job is opened in a fresh editor with
            // AllowSubRegisterToTriggerUpload set to false.
            var childJobUniqueId = result.OpenJobUniqueID;

            if (childJobUniqueId != null)
            {
                var childJobArguments = new EditJobTabViewModelArguments()
                {
                    JobUniqueID = childJobUniqueId,
                    ContractID = result.ContractID,
                    AllowSubRegisterToTriggerUpload = false
                };

                var childResult = await _navigationService.Navigate<EditJobTabViewModel, EditJobTabViewModelArguments,
                    EditJobTabViewModelResult>(childJobArguments);
                // A changed child result is handled recursively and returned straight away, so the
                // sync below runs once inside that nested call instead of twice. An unchanged
                // child falls through to the sync here.
                if (childResult?.Changed == true)
                {
                    return await HandleAddEditJobResult(childResult, childJobArguments);
                }
            }

            if (SyncWhenDataUpdated)
            {
                SyncStarting = true;
                _fullSyncService.Sync(true, true);
            }

            return null;
        }
        /// <summary>
        /// Non-job rows are ignored. The permission to create jobs decides whether the menu offers
        /// linked jobs, and the three handlers let the menu's actions report back into this list.
        /// </summary>
        public async Task ShowJobMenu(IContainerContentViewModel item)
        {
            if (!(item is JobListItemViewModel job))
            {
                return;
            }

            var itemIndex = ContentsList.IndexOf(item);

            var canAddLinkedJobs = await _permissionsService.IsUserAllowedByUsersCompany("Job", "Device - Create");

            await job.ShowJobMenu(false, canAddLinkedJobs, false, false, HandleAddEditJobResult,
                HandleEditCapitalWorkResult, AddNewJobForAssetType);
        }
        /// <summary>
        /// Delegates the menu to the inspection row, which reports edits through
        /// HandleAddEditInspectionResult.
        /// </summary>
        public async Task ShowInspectionMenu(IContainerContentViewModel item)
        {
            if (!(item is InspectionListItemViewModel actualItem))
            {
                return;
            }

            await actualItem.ShowContextMenu(HandleAddEditInspectionResult);
        }
        /// <summary>
        /// Index-based overload; an index outside ContentsList throws from the List indexer.
        /// </summary>
        public async Task ShowInspectionMenu(int index)
        {
            await ShowInspectionMenu(ContentsList[index]);
        }
        /// <summary>
        /// Builds an action sheet for a capital work task row. Opening the task and opening its
        /// capital work are always offered; removal is added only when the user may remove items
        /// for the container's inspection type.
        /// </summary>
        public async Task ShowCapitalWorkTaskMenu(IContainerContentViewModel item)
        {
            if (!(item is CapitalWorkTaskListItemViewModel task))
            {
                return;
            }

            var userDialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();

            var options = new List<ActionSheetOption>
                {
                    new ActionSheetOption("Open Capital Work Task",
                        action: async () => { await task.OpenCapitalWorkTask(HandleEditCapitalWorkTaskResult); }),
                    new ActionSheetOption("Open Capital Work",
                        action: async () => { await task.OpenCapitalWork(HandleEditCapitalWorkResult); })
                };


            // The container is looked up by its local ID; when it is not found, a null inspection
            // type ID is passed to the permission check.
            var currentInspection = await _inspectionRepository.FindAsync(_containerInspectionID);

            bool canRemoveFromCustomModule = await _permissionsService.IsUserAllowedByUsersCompany(null, "Device - Remove Items", false, "InspectionType", currentInspection?.InspectionTypeID);
            if (canRemoveFromCustomModule)
            {
                options.Add(
                    new ActionSheetOption("Remove from Custom Module",
                        action: async () => await RemoveFromContainer(item)));
            }

            // The sheet is shown and the method returns without waiting for a choice; the chosen
            // option's own action does the work.
            userDialogs.ActionSheet(new ActionSheetConfig()
            {
                Title = "What would you like to open?",
                Options = options,
                Cancel = new ActionSheetOption("Cancel")
            });
        }

        public async Task ShowCapitalWorkTaskMenu(int index)
        {
            await ShowCapitalWorkTaskMenu(ContentsList[index]);
        }

        /// <summary>
        /// Updates the list after an inspection editor closes. Only changed results are handled.
        /// The row is matched by whichever of unique ID, group ID, inspection ID or group unique ID
        /// the arguments carry, and each test is skipped when its argument is null.
        /// </summary>
        private async Task HandleAddEditInspectionResult(EditInspectionTabViewModelResult result,
            EditInspectionTabViewModelArguments arguments)
        {
            if (result?.Changed != true)
            {
                return;
            }

            var refreshed = false;
            var updatedInspection = ContentsList.FirstOrDefault(item =>
                                        item is InspectionListItemViewModel inspectionListItem &&
                                        ((arguments.InspectionUniqueId != null &&
                                          inspectionListItem.InspectionUniqueID == arguments.InspectionUniqueId) ||
                                         (arguments.InspectionGroupID != null &&
                                          inspectionListItem.InspectionGroupID ==
                                          arguments.InspectionGroupID) ||
                                         (arguments.InspectionID != null && inspectionListItem.InspectionID ==
                                          arguments.InspectionID) ||
                                         (arguments.InspectionGroupUniqueId != null &&
                                          inspectionListItem.InspectionGroupUniqueID ==
                                          arguments.InspectionGroupUniqueId))) as
                                    InspectionListItemViewModel;

            if (updatedInspection != null)
            {
                // The fresh data is fetched with the same identifiers used for matching, giving
                // zero, one or several rows.
                var newValue = await _inspectionForListService.GetSingleInspections(new InspectionFilter()
                {
                    InspectionGroupID = arguments.InspectionGroupID,
                    InspectionID = arguments.InspectionID,
                    InspectionUniqueID = arguments.InspectionUniqueId
                });

                // Rebuilt rows get the same menu, refresh and remove callbacks as rows from
                // LoadContentsFromLinkTable.
                var newItems = newValue.ConvertAll(inspectionsListItem => new InspectionListItemViewModel(
                    inspectionsListItem, listItem => ShowInspectionMenu(listItem),
                    false, false, false, false,
                    containerInspectionID: ContainerInspectionID, refreshListFunction: () => LoadContents(reload: true), removeItemFunction: RemoveFromContainer
                ));

                // Only a single returned row can stand in for one list entry. If a group comes
                // back as, say, two rows, the whole list is reloaded instead.
                if (newItems.Count == 1)
                {
                    var index = ContentsList.IndexOf(updatedInspection);
                    // The index is checked because the row may have left ContentsList while the
                    // editor was open, for example after a reload.
                    if (index >= 0)
                    {
                        // Replacing at the same index keeps the row's place in the sorted list.
                        ContentsList.RemoveAt(index);
                        ContentsList.Insert(index, newItems[0]);
                        refreshed = true;
                    }
                }
            }

            if (!refreshed)
            {
                await LoadContents();
            }

            if (SyncWhenDataUpdated)
            {
                SyncStarting = true;
                _fullSyncService.Sync(true, true);
            }
        }


        /// <summary>
        /// Opens a capital work task editor for a row the user may view. On a saved change it
        /// updates the parent capital work's start and finish times, then reloads the list.
        /// </summary>
        private async Task OpenCapitalWorkTask(CapitalWorkTaskListItemViewModel task)
        {
            // UserCanView is set by LoadContentsFromLinkTable from the capital work task
            // permissions; rows the user may not view do not open.
            if (!task.UserCanView)
            {
                return;
            }

            var capitalWork = await _capitalWorkService.GetCapitalWork(task.CapitalWorkID);

            var capitalWorkType = await _capitalWorkTypeRepository.FindAsync(capitalWork.CapitalWorkTypeID);

            var arguments = new CapitalWorkTaskTabViewModelArguments()
            {
                CapitalWorkTaskID = task.CapitalWorkTaskID,
                CapitalWork = capitalWork,
                CapitalWorkType = capitalWorkType
            };

            var result = await _navigationService
                .Navigate<CapitalWorkTaskTabViewModel, CapitalWorkTaskTabViewModelArguments,
                    CapitalWorkTaskTabViewModelResult>(arguments);

            // A null result, when the editor closes without one, counts as no change.
            if (result?.Changed == true)
            {
                // Starts true and is ANDed with each task's finish state, so one unfinished task
                // makes it false and a capital work with no tasks counts as completed.
                var allCompleted = true;

                var tasksForCapitalWork = await _capitalWorkTaskService.GetTasksForCapitalWorkList(capitalWork._id);

                foreach (var task2 in tasksForCapitalWork)
                {
                    allCompleted &= task2.ActualFinish.HasValue;
                }

                // For example, with three tasks of which two are finished and ActualStart already
                // set, the test fails and nothing is written. When the last task finishes,
                // ActualFinish takes TimeUtility.UnixTimeLocal.
                if (allCompleted || !capitalWork.ActualStart.HasValue)
                {
                    if (allCompleted)
                    {
                        capitalWork.ActualFinish = TimeUtility.UnixTimeLocal;
                    }

                    if (!capitalWork.ActualStart.HasValue)
                    {
                        // A capital work without a start time gets one the first time any of its
                        // tasks is saved here.
                        capitalWork.ActualStart = TimeUtility.UnixTimeLocal;
                    }

                    // The copy is what gets written; the fetched capitalWork object itself is not
                    // passed to the repository.
                    var newCapitalWork = capitalWork.CopyInstance();

                    await _capitalWorkRepository.InsertOrUpdateAsync(newCapitalWork);
                }

                // The list is reloaded after any saved change, whether or not the capital work was
                // updated.
                await LoadContents();
            }
        }

        /// <summary>
        /// Manual sync from the command. It marks the sync as starting and calls Sync with false as
        /// its second argument, unlike the syncs started after edits.
        /// </summary>
        private void StartSyncCommandAction()
        {
            _crashReportingService.RecordAction("AssetViewModel - StartSyncCommandAction", "AssetViewModel");

            SyncStarting = true;
            _fullSyncService.Sync(true, false);
        }

        /// <summary>
        /// Loaded by UpdateSyncSettings from the "Sync When Browsing Lists" setting.
        /// </summary>
        public bool SyncWhenBrowsingLists
        {
            get => _syncWhenBrowsingLists;
            set => SetProperty(ref _syncWhenBrowsingLists, value);
        }

        /// <summary>
        /// Loaded by UpdateSyncSettings; when true, each handled editor result with a change starts
        /// a sync.
        /// </summary>
        public bool SyncWhenDataUpdated
        {
            get => _syncWhenDataUpdated;
            set => SetProperty(ref _syncWhenDataUpdated, value);
        }

        /// <summary>
        /// Both values are read with true passed as the second argument of GetBooleanValue.
        /// </summary>
        public async Task UpdateSyncSettings()
        {
            SyncWhenBrowsingLists = await _dbSettingService.GetBooleanValue("Sync When Browsing Lists", true);
            SyncWhenDataUpdated = await _dbSettingService.GetBooleanValue("Sync When Data Updated", true);
        }

        /// <summary>
        /// Set from the navigation arguments in Prepare and reset to null by
        /// ClearTemporaryItemData, after which LoadData reads saved links only.
        /// </summary>
        public int? TemporaryContainerItemType { get; set; }
        public int? TemporaryContainerItemSourceTableID { get; set; }
        public string TemporaryContainerItemSourceTableUniqueID { get; set; }
        public string TemporaryContainerItemSourceTableName { get; set; }

        /// <summary>
        /// Replaced as a whole by LoadData. Because ContentsCount is computed from it, the setter
        /// raises that property too; in-place changes to the list raise neither.
        /// </summary>
        public List<IContainerContentViewModel> ContentsList
        {
            get => _contentsList;
            private set
            {
                SetProperty(ref _contentsList, value);
                RaisePropertyChanged(() => ContentsCount);

            }
        }

        /// <summary>
        /// Null until the first load assigns ContentsList, which SetInfoToAssetCount shows as
        /// "Loading...".
        /// </summary>
        public int? ContentsCount => ContentsList?.Count;
        /// <summary>
        /// A fraction from 0 to 1, or null when no step count is known or after an error. The
        /// setter also notifies SyncProgressPercentage, which is computed from it.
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
        /// The cast truncates: a progress of 0.375 gives 37, not 38.
        /// </summary>
        public int? SyncProgressPercentage => SyncProgress.HasValue ? (int?)(SyncProgress.Value * 100) : null;

        public bool SyncStarting
        {
            get => _syncStarting;
            set => SetProperty(ref _syncStarting, value);
        }

        /// <summary>
        /// Fixed text shown while SyncStarting is true.
        /// </summary>
        public string SyncMessage => "Starting sync";

        public string InfoText
        {
            get => _infoText;
            set => SetProperty(ref _infoText, value);
        }

        /// <summary>
        /// Used as the key for every link read and written here, so it must match the container's
        /// ID in the local database.
        /// </summary>
        public int ContainerInspectionID
        {
            get => _containerInspectionID;
            set => SetProperty(ref _containerInspectionID, value);
        }

        public string ContainerInspectionUniqueID
        {
            get => _containerInspectionUniqueID;
            set => SetProperty(ref _containerInspectionUniqueID, value);
        }

        /// <summary>
        /// Filled from the container's contract when AddItemsToContainer finds the container had no
        /// ID yet. It is cast to int there, so it must have a value by then.
        /// </summary>
        public int? ContainerRegionID
        {
            get => _containerRegionID;
            set => SetProperty(ref _containerRegionID, value);
        }

        public int? ContainerContractID
        {
            get => _containerContractID;
            set => SetProperty(ref _containerContractID, value);
        }


        public InspectionType ContainerInspectionType
        {
            get => _containerInspectionType;
            set => SetProperty(ref _containerInspectionType, value);
        }

        public bool ShowPriority
        {
            get => _showPriority;
            set => SetProperty(ref _showPriority, value);
        }

        public int ContractID
        {
            get => _contractID;
            set => SetProperty(ref _contractID, value);
        }

        /// <summary>
        /// Set to true after items are added or after the remove flow runs, telling whoever reads
        /// it that the container's contents may differ.
        /// </summary>
        public bool Changed
        {
            get => _changed;
            set => SetProperty(ref _changed, value);
        }

        /// <summary>
        /// Runs when a sync ends. The reload is started without awaiting it and the flag is cleared
        /// at once, so links downloaded by a later sync set it afresh. The info text shows the
        /// current count now, and LoadData updates it again when the reload finishes.
        /// </summary>
        private void SyncMessageFinished()
        {
            if (_itemsChangedDuringSync)
            {
                TaskExtensions.DoNotAwait(LoadContents("Refreshing list after sync..."));
            }

            _itemsChangedDuringSync = false;

            SetInfoToAssetCount();
        }

        /// <summary>
        /// Shows "Loading..." while the list is unset. Otherwise it shows the count, then the noun
        /// StringUtility.WordsForNumber gives for that count, then "in the list".
        /// </summary>
        private void SetInfoToAssetCount()
        {
            if (!ContentsCount.HasValue)
            {
                InfoText = "Loading...";
            }
            else
            {
                var words = StringUtility.WordsForNumber(ContentsCount.Value, "item");
                InfoText = $"{ContentsCount} {words.Noun} in the list";
            }
        }

        /// <summary>
        /// Sends each sync message to its handler. TableDownloaded and any type not listed are
        /// ignored.
        /// </summary>
        private void OnSyncMessage(SyncMessage syncMessage)
        {
            switch (syncMessage.SyncMessageType)
            {
                // The LocalModels qualifier is needed: inside this class a bare SyncMessage in an
                // expression binds to the string property of that name, not to the message type.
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
                case LocalModels.SyncMessage.MessageType.TableDownloaded:
                    break;
            }
        }

        /// <summary>
        /// Keeps rows and the container usable after an upload gives a record a server ID. Rows
        /// whose ID still holds the old local ID are given the new one, so later lookups by ID in
        /// the result handlers and RemoveFromContainer still find them.
        /// </summary>
        private void SyncMessageRecordUploaded(SyncMessage.SyncRecordUpload e)
        {
            // Equal IDs need no rewrite; a null message also returns here, since both sides are
            // then null.
            if (e?.NewId == e?.OriginalId)
            {
                return;
            }

            switch ((e?.Item))
            {
                case Job _:
                    _crashReportingService.RecordAction($"{"InspectionViewModel"} - {"SyncMessageRecordUploaded"} - {e?.Item?.TableName}, {e?.OriginalId}, {e?.NewId}",
                    new List<string>() { "InspectionViewModel", "OnSyncMessage" });
                    // Jobs are matched on ID, and the matching rows are updated in parallel with
                    // PLINQ, each row setting only its own ID.
                    _contentsList?.Where(c => c is JobListItemViewModel jlvm && jlvm.ID == e.OriginalId).AsParallel().ForAll(c => (c as JobListItemViewModel).ID = e.NewId);
                    break;
                case InspectionGroup _:
                    _crashReportingService.RecordAction($"{"InspectionViewModel"} - {"SyncMessageRecordUploaded"} - {e?.Item?.TableName}, {e?.OriginalId}, {e?.NewId}",
                    new List<string>() { "InspectionViewModel", "OnSyncMessage" });
                    // Uploaded inspection groups rewrite InspectionGroupID, not ID, on inspection
                    // rows.
                    _contentsList?.Where(c => c is InspectionListItemViewModel ilvm && ilvm.InspectionGroupID == e.OriginalId).AsParallel().ForAll(c => (c as InspectionListItemViewModel).InspectionGroupID = e.NewId);
                    break;
                case Inspection _:
                    _crashReportingService.RecordAction($"{"InspectionViewModel"} - {"SyncMessageRecordUploaded"} - {e?.Item?.TableName}, {e?.OriginalId}, {e?.NewId}",
                    new List<string>() { "InspectionViewModel", "OnSyncMessage" });
                    _contentsList?.Where(c => c is InspectionListItemViewModel ilvm && ilvm.ID == e.OriginalId).AsParallel().ForAll(c => (c as InspectionListItemViewModel).ID = e.NewId);

                    // The container is itself an inspection, so its own ID follows the upload as
                    // well; later link reads and writes then use the server ID.
                    if (ContainerInspectionID == e.OriginalId)
                    {
                        ContainerInspectionID = e.NewId;
                    }
                    break;
            }
        }

        /// <summary>
        /// Converts step counts to a fraction for the progress bar. A TotalSteps of 0 gives null
        /// rather than dividing by zero.
        /// </summary>
        private void SyncMessageProgress(SyncMessage.SyncMessageProgress progress)
        {
            // The cast to float comes before the division: 3 of 8 steps gives 0.375, where integer
            // division would give 0.
            SyncProgress = progress.TotalSteps == 0 ? null : (float?)progress.CurrentStep / progress.TotalSteps;

            // SyncStarting can only be cleared here, never set. It stays true while progress is 0,
            // and turns false at the first step above 0 or when progress is null, since a
            // comparison with null is false.
            SyncStarting = SyncStarting && SyncProgress <= 0;
        }

        /// <summary>
        /// A sub-progress with no description restores the item count. Otherwise the description is
        /// shown, followed by counts in the style "2 of 5" only when both step values are present.
        /// </summary>
        private void SyncMessageSubProgress(SyncMessage.SyncMessageSubProgress subProgress)
        {
            if (subProgress.Description == null)
            {
                SetInfoToAssetCount();
            }
            else
            {
                InfoText = subProgress.Description +
                           (subProgress.CurrentStep == null || subProgress.TotalSteps == null
                               ? ""
                               : $" {subProgress.CurrentStep} of {subProgress.TotalSteps}");
            }
        }

        /// <summary>
        /// Every alert is recorded. Only an error alert resets the progress display and the
        /// starting flag; other alerts leave the display as it is.
        /// </summary>
        private void SyncMessageAlert(SyncMessage.SyncAlert e)
        {
            _crashReportingService.RecordAction($"{"AssetViewModel"} - {"SyncMessageAlert"} - {e?.Error}", new List<string>() { "AssetViewModel", "OnSyncMessage" });
            if (e.Error)
            {
                SyncProgress = null;
                SyncStarting = false;
                return;
            }
        }

        /// <summary>
        /// Only a downloaded CustomModuleLink marks the list as stale, because the container's
        /// contents are read from those links; other downloaded records are ignored.
        /// </summary>
        private void SyncMessageRecordDownloaded(SyncMessage.SyncRecordDownload e)
        {
            switch (e.Item)
            {
                case CustomModuleLink _:
                    _crashReportingService.RecordAction($"{"AssetViewModel"} - {"SyncMessageRecordDownloaded"} - {e?.Item?._id}", new List<string>() { "AssetViewModel", "OnSyncMessage" });
                    _itemsChangedDuringSync = true;
                    break;
            }
        }

        /// <summary>
        /// Opens a tapped row in the editor for its type; the command is rebuilt on each read.
        /// </summary>
        public ICommand OpenContentItemCommand =>
            new MvxAsyncCommand<IContainerContentViewModel>(OpenContentItem);

        /// <summary>
        /// Rows of any other type are ignored. Jobs and inspections open through their own view
        /// models with the handlers of this class, while capital work tasks go through
        /// OpenCapitalWorkTask here.
        /// </summary>
        private async Task OpenContentItem(IContainerContentViewModel content)
        {
            switch (content)
            {
                case JobListItemViewModel job:
                    await job.OpenJob(HandleAddEditJobResult, HandleEditCapitalWorkResult);
                    break;
                case InspectionListItemViewModel inspection:
                    await inspection.OpenInspection(HandleAddEditInspectionResult);
                    break;
                case CapitalWorkTaskListItemViewModel task:
                    await OpenCapitalWorkTask(task);
                    break;
            }
        }

        /// <summary>
        /// Adds a map location to the inspection row that matches the location by inspection ID or
        /// group ID. Locations without a matching row or without WKB are skipped, and any exception
        /// is logged, so one bad location does not stop the others running in the same
        /// Task.WhenAll.
        /// </summary>
        private async Task AddInspectionLocationToList(
            List<InspectionListItemViewModel> inspectionViewModelList,
            InspectionLocation inspectionLocation, List<Point> allPoints)
        {
            try
            {
                var foundInspection = inspectionViewModelList.Find(i =>
                    i.InspectionID == inspectionLocation.InspectionID ||
                    i.InspectionGroupID == inspectionLocation.InspectionGroupID);

                if (foundInspection != null && inspectionLocation.LocationWkb != null)
                {
                    var wkbReader = new WKBReader();

                    // The geometry is built by the location service from the location and the
                    // points already loaded for all roads, so no per-location point query is made
                    // here.
                    var geometry = await _inspectionLocationService.GetGeometry(inspectionLocation, allPoints);

                    var showMarkerOnMap = false;

                    var colour = Colour.Black;

                    // A null status counts as planned; any status not listed keeps the black
                    // default.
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


                    // Each location gets a new random unique ID, so the same location loaded twice
                    // produces two distinct map entries.
                    foundInspection.Locations.Add(new MapLocation()
                    {
                        Geometry = geometry,
                        ShowMarkerOnMap = showMarkerOnMap,
                        Colour = colour,
                        UniqueID = Guid.NewGuid().ToString()
                    });
                }
            }
            catch (Exception e)
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, "InspectionViewModel",
                        "Exception in AddInspectionLocationToList", e, _fullSyncService.LastUsedHost);
            }
        }


        public bool CanAddItems
        {
            get => _canAddItems;
            set => SetProperty(ref _canAddItems, value);
        }

        public ICommand AddItemsCommand => new MvxAsyncCommand(AddItemsToContainer);

        /// <summary>
        /// Adds picked items to the container. Nothing happens unless EnsureCreated is set and
        /// reports that the container exists, since links need a container ID.
        /// </summary>
        private async Task AddItemsToContainer()
        {
            if (EnsureCreated != null)
            { 
                //Creates ContainerInspection if it doesn't already exist
                bool wasCreated = await EnsureCreated();

                if (wasCreated)
                {
                    // An ID of 0 means the container was only just created locally, so its ID is
                    // looked up by unique ID and its region is taken from its contract.
                    if (ContainerInspectionID == 0)
                    {
                        var inspection = await _inspectionRepository.FindAsync(i => i.UniqueID == ContainerInspectionUniqueID);
                        ContainerInspectionID = inspection?._id ?? 0;

                        // The region is that of the container's contract, and falls back to 0 when
                        // the contract is not found.
                        var contract = await _contractRepository.FindAsync(i => i._id == ContainerContractID);
                        ContainerRegionID = contract?.RegionID ?? 0;
                    }

                    // ContainerContractID and ContainerRegionID are cast to int here, so a null
                    // value in either throws InvalidOperationException.
                    var itemsToAddResult = await _navigationService.Navigate<AddContainerItemViewModel,
                        AddContainerItemViewModelArguments, AddContainerItemViewModelResult>(new AddContainerItemViewModelArguments()
                        {
                            ContainerInspectionID = ContainerInspectionID,
                            ContainerInspectionUniqueID = ContainerInspectionUniqueID,
                            ContainerInspectionType = ContainerInspectionType,
                            ContractID = (int)ContainerContractID,
                            RegionID = (int)ContainerRegionID
                        });

                    // Links are written only when the picker returns at least one item and says
                    // which type they are.
                    if (itemsToAddResult != null && !itemsToAddResult.ItemsToAdd.IsNullOrEmpty() &&
                        itemsToAddResult != null && itemsToAddResult.ContainerItemTypeID.HasValue)
                    {
                        // New items are numbered after the highest existing sort order, so a list
                        // with orders 1, 2 and 5 gives the next two items 6 and 7. Max skips rows
                        // without a sort order, and an empty result gives 0. The list must already
                        // be loaded.
                        var maxSortOrder = _contentsList.Max(cl => cl.ContainerSortOrder).GetValueOrDefault();

                        string sourceTableName = string.Empty;

                        // All items picked in one pass share a type, so one table name is chosen
                        // for all of them; any type not listed is stored as an inspection link.
                        switch ((int)itemsToAddResult.ContainerItemTypeID)
                        {
                            case (int)AddContainerItemViewModel.ContainerItemType.Job:
                                sourceTableName = "Job";
                                break;

                            case (int)AddContainerItemViewModel.ContainerItemType.CapitalWork:
                                sourceTableName = "CapitalWork";
                                break;

                            case (int)AddContainerItemViewModel.ContainerItemType.CapitalWorkTask:
                                sourceTableName = "CapitalWorkTask";
                                break;

                            default:
                                sourceTableName = LogKey;
                                break;
                        }

                        foreach (var containerItem in itemsToAddResult.ItemsToAdd)
                        {
                            // Each picked item becomes a link row holding the container's ID and
                            // unique ID, the item's source table, ID and unique ID, and a new GUID
                            // of its own.
                            await _customModuleLinkRepository.InsertOrUpdateAsync(new CustomModuleLink
                            {
                                InspectionID = ContainerInspectionID,
                                InspectionUniqueID = ContainerInspectionUniqueID,
                                SourceTableName = sourceTableName,
                                SourceTableID = containerItem.ID,
                                SortOrder = ++maxSortOrder,
                                SourceTableUniqueID = containerItem.UniqueID,
                                UniqueID = Guid.NewGuid().ToString()
                            });
                        }

                        // Reloads from the links just written, then refreshes the count, the map
                        // and the Changed flag.
                        await LoadContents();

                        SetInfoToAssetCount();

                        if (LoadContentsOnMap != null)
                        {
                            await LoadContentsOnMap(ContentsList);
                        }

                        Changed = true;
                    }
                }
            }
        }

        /// <summary>
        /// Turns temporary items into saved links. If the list was never loaded, the items are
        /// built now; with no temporary values, nothing is saved and no reload happens.
        /// </summary>
        public async Task SaveTemporaryItemsToContainer()
        {
            // Sort orders here start at 1 for the first item, without looking at links the
            // container already has.
            int maxSortOrder = 0;

            if (ContentsList == null)
            {
                TemporaryItemsToAdd = await CreateTemporaryContainerItems();
            }

            if (TemporaryItemsToAdd != null)
            {
                string sourceTableName = string.Empty;

                foreach (var contentsItem in TemporaryItemsToAdd)
                {
                    switch (contentsItem)
                    {
                        case JobListItemViewModel job:
                            // Capital works share JobListItemViewModel with jobs, so ItemType
                            // picks the table name; rows of types not listed fall back to the
                            // inspection table name.
                            sourceTableName = job.ItemType == ListItemType.Job ? "Job" : "CapitalWork";
                            break;

                        case CapitalWorkTaskListItemViewModel _:
                            sourceTableName = "CapitalWorkTask";
                            break;

                        default:
                            sourceTableName = LogKey;
                            break;
                    }


                    await _customModuleLinkRepository.InsertOrUpdateAsync(new CustomModuleLink
                    {
                        InspectionID = ContainerInspectionID,
                        InspectionUniqueID = ContainerInspectionUniqueID,
                        SourceTableName = sourceTableName,
                        SourceTableID = contentsItem.ID,
                        SortOrder = ++maxSortOrder,
                        SourceTableUniqueID = contentsItem.UniqueID,
                        UniqueID = Guid.NewGuid().ToString()
                    });
                }
                // Cleared before the reload so LoadData then reads the links just written instead
                // of rebuilding the temporary items.
                ClearTemporaryItemData();

                await LoadContents();
            }
        }

        /// <summary>
        /// Empties the temporary values and list. ContentsList is a separate sorted copy made by
        /// LoadData, so clearing here does not empty the displayed list.
        /// </summary>
        public void ClearTemporaryItemData()
        {
            TemporaryContainerItemSourceTableID = null;
            TemporaryContainerItemSourceTableName = null;
            TemporaryContainerItemSourceTableUniqueID = null;
            TemporaryContainerItemType = null;
            TemporaryItemsToAdd?.Clear();
            TemporaryItemsToAdd = null;
        }

        /// <summary>
        /// Builds the one item named by the temporary values, or returns null when no source ID is
        /// set or when the capital work task or its capital work cannot be found. The item type
        /// picks which service is read; anything that is not a capital work task, capital work or
        /// job is read as an inspection or inspection group.
        /// </summary>
        private async Task<List<IContainerContentViewModel>> CreateTemporaryContainerItems()
        {
            if (TemporaryContainerItemSourceTableID != null)
            {
                var contentsResult = new List<IContainerContentViewModel>();

                switch (TemporaryContainerItemType)
                {
                    case (int)AddContainerItemViewModel.ContainerItemType.CapitalWorkTask:
                        var capitalWorkTask = await _capitalWorkTaskService.GetCapitalWorkTask((int)TemporaryContainerItemSourceTableID, null);

                        if (capitalWorkTask == null)
                        {
                            // Returning null here makes LoadData fall back to the saved links.
                            return null;
                        }

                        var wkbReader = new WKBReader();

                        // LocationGeometry is parsed from the task's WKB when present and left
                        // null otherwise.
                        var capitalWorkTaskViewModel = new CapitalWorkTaskMapItemViewModel(
                            capitalWorkTask, listItem => ShowCapitalWorkTaskMenu(listItem), false)
                        {
                            LocationGeometry = capitalWorkTask.LocationWkb == null ? null : wkbReader.Read(capitalWorkTask.LocationWkb)
                        };

                        var capitalWork = await _capitalWorkRepository.FindAsync(capitalWorkTask.CapitalWorkID);

                        if (capitalWork == null)
                        {
                            return null;
                        }

                        var capitalWorkType = await _capitalWorkTypeRepository.FindAsync(capitalWork.CapitalWorkTypeID);

                        // Colour precedence is task, then capital work, then capital work type. A
                        // task with no colour under a capital work coloured "#FF0000" takes that
                        // capital work colour even if its type has another.
                        if (capitalWorkTask.BackgroundColour != null || capitalWorkType?.BackgroundColour != null ||
                            capitalWork?.BackgroundColour != null)
                        {
                            if (capitalWorkTask.BackgroundColour != null)
                            {
                                capitalWorkTaskViewModel.Colour = ColorConverters.FromHex(capitalWorkTask.BackgroundColour);
                            }
                            else if (capitalWork?.BackgroundColour != null)
                            {
                                capitalWorkTaskViewModel.Colour = ColorConverters.FromHex(capitalWork.BackgroundColour);
                            }
                            else if (capitalWorkType.BackgroundColour != null)
                            {
                                // This branch is reached only when the outer test passed through
                                // the type's colour, so capitalWorkType is not null here.
                                capitalWorkTaskViewModel.Colour = ColorConverters.FromHex(capitalWorkType.BackgroundColour);
                            }
                        }

                        contentsResult.Add(capitalWorkTaskViewModel);
                        break;

                    case (int)AddContainerItemViewModel.ContainerItemType.CapitalWork:
                    case (int)AddContainerItemViewModel.ContainerItemType.Job:
                        var jobs = new List<JobListItem>();

                        // Jobs and capital works share this case, and the source table name, not
                        // the item type, decides which one is read.
                        if (TemporaryContainerItemSourceTableName == "Job")
                        {
                            var job = await _jobForListService.GetJob((int)TemporaryContainerItemSourceTableID, TemporaryContainerItemSourceTableUniqueID);
                            jobs.Add(job);
                        }
                        else
                        {
                            var work = await _jobForListService.GetCapitalWork((int)TemporaryContainerItemSourceTableID);
                            jobs.Add(work);
                        }

                        // The negated IsSmallDevice result is passed to each job row as isTablet
                        // when it is built.
                        var isTablet = !await Mvx.IoCProvider.Resolve<IAppInfoService>().IsSmallDevice();

                        var jobViewModelList = jobs.ConvertAll(jobsListItem => new JobListItemViewModel(
                            jobsListItem, _locationTrackingService, ShowPriority,
                            listItem => ShowJobMenu(listItem), false, false, false, isTablet,
                            containerInspectionID: ContainerInspectionID, removeItemFunction: RemoveFromContainer
                        ));

                        contentsResult.AddRange(jobViewModelList);
                        break;



                    default:

                        // OrClauseForInspectionAndGroup lets the ID match either a single
                        // inspection or an inspection group.
                        var inspectionsList =
                            await _inspectionForListService.GetSingleInspections(new InspectionFilter()
                            {
                                InspectionID = (int)TemporaryContainerItemSourceTableID,
                                InspectionUniqueID = TemporaryContainerItemSourceTableUniqueID,
                                OrClauseForInspectionAndGroup = true,
                                AllAssetTypes = true
                            });

                        // Rows with only a group ID are groups, and rows with an inspection ID are
                        // single inspections. For example, rows {ID 7} and {no ID, group 3} give
                        // groups [3] and inspections [7].
                        var groupsInTemporaryContainer = inspectionsList.Where(i => !i.InspectionID.HasValue && i.InspectionGroupID.HasValue).ToList().ConvertAll(i => i.InspectionGroupID.GetValueOrDefault());
                        var inspectionsInTemporaryContainer = inspectionsList.Where(i => i.InspectionID.HasValue).ToList().ConvertAll(i => i.InspectionID.GetValueOrDefault());

                        var inspectionLocations =
                            await _inspectionForListService.GetInspectionLocations(groupsInTemporaryContainer, inspectionsInTemporaryContainer);

                        var inspectionViewModelList = inspectionsList.ConvertAll(inspectionsListItem => new InspectionListItemViewModel(
                            inspectionsListItem, listItem => ShowInspectionMenu(listItem),
                            false, false, false, false,
                            containerInspectionID: ContainerInspectionID, removeItemFunction: RemoveFromContainer
                        ));

                        //Creates pins for the map
                        if (inspectionLocations != null)
                        {
                            // Points for every road named by any location are loaded in one query
                            // and shared by all the location tasks.
                            var allPoints = await _pointService.GetPoints(new Data.DataServices.Points.PointFilter()
                            {
                                RoadIds = inspectionLocations.Where(l => l.RoadID.HasValue).Select(l => (int)l.RoadID).ToList()
                            });

                            // As in the link-table path, every location task is awaited here
                            // before the list is returned.
                            await Task.WhenAll(inspectionLocations.Select(inspectionLocation => AddInspectionLocationToList(inspectionViewModelList, inspectionLocation, allPoints)));
                        }

                        contentsResult.AddRange(inspectionViewModelList);
                        break;
                }

                return contentsResult;
            }
            else
            {
                return null;
            }
        } 


        /// <summary>
        /// Sets "Loading..." at once, then runs LoadData. When IsVisible is true it runs inside a
        /// loading dialog that the using block disposes when LoadData ends; otherwise it runs with
        /// no dialog. LoadData catches its own exceptions.
        /// </summary>
        public async Task LoadContents(string loadingMessage = "Loading contents...", bool saveFilter = true, bool reload = false)
        {
            InfoText = "Loading...";

            if (IsVisible)
            {
                using (_userDialogService.LoadingWithCatch(loadingMessage))
                {
                    await LoadData();
                }
            }
            else
            {
                await LoadData();
            }
        }

        /// <summary>
        /// Supplied from outside; it must make sure the container inspection exists and return true
        /// when it does. AddItemsToContainer does nothing while it is null.
        /// </summary>
        public Func<Task<bool>> EnsureCreated { get; set; }

        /// <summary>
        /// Asks the user to confirm removing a row, then marks its link as deleted and reloads. The
        /// first name is for the dialog: asset inspections are called "Inspection" and other
        /// inspections use their type name.
        /// </summary>
        private async Task RemoveFromContainer(IContainerContentViewModel containerItem)
        {
            var containerItemTypeName = containerItem switch
            {
                JobListItemViewModel job => job.ItemType == ListItemType.Job ? "Job" : "Capital Work",
                CapitalWorkTaskListItemViewModel _ => "Capital Work Task",
                InspectionListItemViewModel ili => (ili.InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Asset ? LogKey : ili.InspectionTypeName),
                _ => (string.Empty)
            };


            // The second name must equal the SourceTableName written when the link was created in
            // AddItemsToContainer or SaveTemporaryItemsToContainer.
            var sourceTableName = containerItem switch
            {
                JobListItemViewModel job => job.ItemType == ListItemType.Job ? "Job" : "CapitalWork",
                CapitalWorkTaskListItemViewModel _ => "CapitalWorkTask",
                InspectionListItemViewModel _ => LogKey,
                _ => string.Empty,
            };

            // ContainerInspectionType must be set, as its Name forms part of the question.
            if (await _userDialogService.ConfirmAsync(
                "Are you sure you want to remove this " + containerItemTypeName + " from the " +
                ContainerInspectionType.Name + "?"))
            {
                // Matches a link of this container and table by the item's unique ID when it has
                // one, or by its ID. An item with unique ID "abc" and ID 12 matches a link holding
                // either.
                var link = await _customModuleLinkRepository.FindAsync(cml =>
                    cml.InspectionID == ContainerInspectionID && cml.SourceTableName == sourceTableName &&
                    ((containerItem.UniqueID != null && cml.SourceTableUniqueID == containerItem.UniqueID) ||
                    cml.SourceTableID == containerItem.ID));

                if (link != null)
                {
                    // The link is kept and marked deleted rather than removed, and is written back
                    // through InsertOrUpdateAsync.
                    link.Status = (int)DatabaseValue.Status.Deleted;
                    await _customModuleLinkRepository.InsertOrUpdateAsync(link);
                    await LoadContents(reload: true);
                }
                else
                {
                    // No saved link means the row was a temporary item. Clearing the temporary
                    // values makes the reload read saved links only, which drops the row.
                    ClearTemporaryItemData();
                    await LoadContents(reload: true);
                }
            }

            Changed = true;
        }

        /// <summary>
        /// Reads the container's contents from its links in three passes: jobs and capital works,
        /// then inspections with their map locations, then capital work tasks with colours and view
        /// rights. It returns them in that order.
        /// </summary>
        private async Task<List<IContainerContentViewModel>> LoadContentsFromLinkTable()
        {

            var contentsResult = new List<IContainerContentViewModel>();

            //1. Get list of jobs or capital works
            var jobsList =
                await _jobForListService.GetListData(new Data.DataServices.JobList.JobAndCapitalWorkFilter()
                {
                    ContainerInspectionID = ContainerInspectionID,
                    ContainerInspectionUniqueID = ContainerInspectionUniqueID,
                    ShowAllJobTypes = true,
                    ShowCapitalWorksCompleted = true,
                    ShowCapitalWorksInProgress = true,
                    ShowCapitalWorksOpen = true
                }, JobForListSortOrder.ResponseTime);
            // The same isTablet flag as in CreateTemporaryContainerItems, passed to every job row.
            var isTablet = !await Mvx.IoCProvider.Resolve<IAppInfoService>().IsSmallDevice();
            var jobViewModelList = jobsList.ConvertAll(jobsListItem => new JobListItemViewModel(
                jobsListItem, _locationTrackingService, ShowPriority,
                listItem => ShowJobMenu(listItem), false, false, false, isTablet,
                containerInspectionID: ContainerInspectionID, removeItemFunction: RemoveFromContainer
            ));
            contentsResult.AddRange(jobViewModelList);

            //2. Get list of inspections
            var inspectionsList =
                await _inspectionForListService.GetSingleInspections(new InspectionFilter()
                {
                    ContainerInspectionID = ContainerInspectionID,
                    ContainerInspectionUniqueID = ContainerInspectionUniqueID,
                    AllAssetTypes = true
                });

            var groupsInContainer = inspectionsList.Where(i => !i.InspectionID.HasValue && i.InspectionGroupID.HasValue).ToList().ConvertAll(i => i.InspectionGroupID.GetValueOrDefault());
            var inspectionsInContainer = inspectionsList.Where(i => i.InspectionID.HasValue).ToList().ConvertAll(i => i.InspectionID.GetValueOrDefault());

            var inspectionLocations =
                await _inspectionForListService.GetInspectionLocations(groupsInContainer, inspectionsInContainer);

            // Rows built here and in HandleAddEditInspectionResult get a refresh callback that
            // reloads the list.
            var inspectionViewModelList = inspectionsList.ConvertAll(inspectionsListItem => new InspectionListItemViewModel(
                inspectionsListItem, listItem => ShowInspectionMenu(listItem),
                false, false, false, false,
                containerInspectionID: ContainerInspectionID, refreshListFunction: () => LoadContents(reload: true), removeItemFunction: RemoveFromContainer
            ));
            //Creates pins for the map
            if (inspectionLocations != null)
            {
                var allPoints = await _pointService.GetPoints(new Data.DataServices.Points.PointFilter()
                {
                    RoadIds = inspectionLocations.Where(l => l.RoadID.HasValue).Select(l => (int)l.RoadID).ToList()
                });
                // Every location task is awaited before the list is returned, so the map is drawn
                // with its pins. The per-location try/catch keeps any failure inside
                // AddInspectionLocationToList.
                await Task.WhenAll(inspectionLocations.Select(inspectionLocation => AddInspectionLocationToList(inspectionViewModelList, inspectionLocation, allPoints)));
            }

            contentsResult.AddRange(inspectionViewModelList);

            // These checks decide UserCanView for each capital work task below. They cover viewing
            // tasks of other users, viewing tasks of other companies, and the company and contract
            // pairs for which other-company viewing is refused.
            var capitalScope = await _permissionsService.IsUserAllowedByUsersCompany("Capital Work Task", "Device - View Capital Work Tasks Assigned To Others", true);
            var otherCompaniesInsideScope = await _permissionsService.IsUserAllowedByUsersCompany("Capital Work Task", "Device - View Capital Work Tasks Assigned To Other Companies", true);
            var branches = await _permissionsService.GetInterCompanyPermissionsForAction(App.CompanyID, ContractID, "Capital Work Task", "Device - View Capital Work Tasks Assigned To Other Companies", true);

            // Only refused pairs are kept. A null branch list leaves this null, which the
            // visibility test treats as no refused pairs.
            var companyContractIdBranches = branches?.Where(branch => !branch.Allowed)?.ToList()?.ConvertAll(branch => new CompanyIdContractId() { CompanyId = branch.CompanyId, ContractId = branch.ContractId });

            //3. Get list of capital work tasks

            var capitalWorkTaskList = await _capitalWorkTaskService.GetCapitalWorkTasks(new CapitalWorkTasksFilter()
            {
                ContainerInspectionID = ContainerInspectionID,
                ContainerInspectionUniqueID = ContainerInspectionUniqueID
            });

            var capitalWorkTaskViewModelList = new List<CapitalWorkTaskListItemViewModel>();

            var wkbReader = new WKBReader();

            // Capital works and their types are loaded once for all tasks, by distinct ID, and are
            // then found in memory in the loop.
            var capitalWorkIDs = capitalWorkTaskList.ConvertAll(cwt => cwt.CapitalWorkID).Distinct().ToList();
            var capitalWorks = await _capitalWorkRepository.WhereAsync(cw => capitalWorkIDs.Contains(cw._id));

            var capitalWorkTypeIDs = capitalWorks.ConvertAll(cw => cw.CapitalWorkTypeID).Distinct().ToList();
            var capitalWorkTypes = await _capitalWorkTypeRepository.WhereAsync(cwt => capitalWorkTypeIDs.Contains(cwt._id));
            foreach (var task in capitalWorkTaskList)
            {
                var capitalWorkTaskViewModel = new CapitalWorkTaskMapItemViewModel(
                    task, listItem => ShowCapitalWorkTaskMenu(listItem), false)
                {
                    LocationGeometry = task.LocationWkb == null ? null : wkbReader.Read(task.LocationWkb)
                };


                var capitalWork = capitalWorks.Find(cw => cw._id == task.CapitalWorkID);
                // A task whose capital work was not found has a null capitalWork, and then no type
                // is found either.
                var capitalWorkType = capitalWorkTypes.Find(cwt => cwt._id == capitalWork?.CapitalWorkTypeID);


                if (task.BackgroundColour != null || capitalWorkType?.BackgroundColour != null ||
                    capitalWork?.BackgroundColour != null)
                {
                    if (task.BackgroundColour != null)
                    {
                        capitalWorkTaskViewModel.Colour = ColorConverters.FromHex(task.BackgroundColour);
                    }
                    else if (capitalWork?.BackgroundColour != null)
                    {
                        capitalWorkTaskViewModel.Colour = ColorConverters.FromHex(capitalWork.BackgroundColour);
                    }
                    else if (capitalWorkType.BackgroundColour != null)
                    {
                        // capitalWorkType cannot be null when this branch runs, because only its
                        // non-null colour can have passed the outer test.
                        capitalWorkTaskViewModel.Colour = ColorConverters.FromHex(capitalWorkType.BackgroundColour);
                    }
                }

                // Since && binds tighter than ||, the task is hidden when any one part holds. For
                // example, with other-user viewing allowed but other-company viewing refused, a
                // task assigned to company 9 while the user's company is 4 gets UserCanView false.
                if (!capitalScope && task.AssignedUserID != App.UserID ||
                    !otherCompaniesInsideScope && task.AssignedCompanyID != App.CompanyID ||
                    companyContractIdBranches != null && companyContractIdBranches.Any(cc => (cc.CompanyId == task.AssignedCompanyID && cc.ContractId == ContractID)))
                {
                    capitalWorkTaskViewModel.UserCanView = false;
                }
                else
                {
                    capitalWorkTaskViewModel.UserCanView = true;
                }

                capitalWorkTaskViewModelList.Add(capitalWorkTaskViewModel);
            }

            contentsResult.AddRange(capitalWorkTaskViewModelList);
            return contentsResult;
        }

        /// <summary>
        /// Prefers temporary items and falls back to saved links when there are none, including
        /// when the temporary item could not be found. Any exception is logged and swallowed,
        /// leaving ContentsList as it was and InfoText at "Loading...".
        /// </summary>
        private async Task LoadData()
        {
            try
            {
                var contentsResult = new List<IContainerContentViewModel>();

                TemporaryItemsToAdd = await CreateTemporaryContainerItems();
                if (TemporaryItemsToAdd.IsNullOrEmpty())
                {
                    contentsResult = await LoadContentsFromLinkTable();
                }
                else
                {
                    contentsResult = TemporaryItemsToAdd;
                }

                // OrderBy is stable and puts null sort orders first, so rows with equal or missing
                // orders keep the jobs, inspections, tasks order they were built in.
                ContentsList = contentsResult.OrderBy(content => content.ContainerSortOrder).ToList();

                SetInfoToAssetCount();

                if (LoadContentsOnMap != null)
                {
                    // The map callback gets the same list instance that the view shows.
                    await LoadContentsOnMap(ContentsList);
                }
            }
            catch (Exception e)
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, "AssetViewModel", "Failed in LoadContents",
                    e, _fullSyncService.LastUsedHost);
            }
        }
    }
}
