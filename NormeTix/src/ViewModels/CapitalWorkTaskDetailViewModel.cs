/*
 * Drives the detail screen for a single capital work task. Prepare stores the navigation arguments
 * and Initialize reads them, so Prepare must run first. Initialize loads the task and its capital
 * work, type, permissions, asset, map location, field groups, photos and quantities, and then
 * raises DetailInitializeCompleted. A status only moves through ChangeStatusCommandAction, which
 * validates, checks earlier hold points, asks for confirmation and may detour through the
 * timesheet screen. ChangeStatus then stamps the start or finish time, may complete a linked job
 * and saves every field group. Save validates numeric values, saves the groups and then the
 * comments, and most bound properties are derived from ActualStart and ActualFinish, whose setters
 * re-raise them.
 */
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.AssetWithContractRoads;
using NormeTix.Data.DataServices.CapitalWorks;
using NormeTix.Data.DataServices.CapitalWorkTasks;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.DataServices.TimesheetItems;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.Models;
using NormeTix.LocalModels;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Input;
using DatabaseValue = NormeTix.DatabaseValue;
using Point = NetTopologySuite.Geometries.Point;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Besides being the MvvmCross screen model, this instance is passed as the handler argument
    /// into TaskViewModel.LoadTasksAndActions. Its ITasksHandler members are the Tasks* flags and
    /// SelectAssetTypeForJob near the end of the class.
    /// </summary>
    public class CapitalWorkTaskDetailViewModel : MvxViewModel<CapitalWorkTaskDetailViewModelArguments, CapitalWorkTaskDetailViewModelResult>, ITasksHandler
    {
        private readonly IAssetService _assetService;
        private readonly IReadableRepositoryAsync<AssetType> _assetTypeRepository;
        private readonly IAssetWithContractRoadService _assetWithContractRoadService;
        private readonly ICapitalWorkService _capitalWorkService;
        private readonly IWritableRepositoryAsync<CapitalWorkTask> _capitalWorkTaskRepository;
        private readonly IWritableRepositoryAsync<CapitalWorkTaskAction> _capitalWorkTaskActionRepository;
        private readonly IWritableRepositoryAsync<CapitalWorkTaskActionReferenceItem> _capitalWorkTaskActionReferenceItemRepository;
        private readonly IReadableRepositoryAsync<CapitalWorkTaskFieldLog> _capitalWorkTaskFieldLogRepository;
        private readonly ICapitalWorkTaskService _capitalWorkTaskService;
        private readonly IReadableRepositoryAsync<CapitalWorkType> _capitalWorkTypeRepository;
        /// <summary>
        /// Copied from the loaded capital work in Initialize. It stays null when no capital work
        /// was found, and is then passed as null to the permission checks, the timesheet arguments
        /// and the contract setting lookup.
        /// </summary>
        private int? _contractId;
        private readonly IReadableRepositoryAsync<ContractSetting> _contractSettingRepository;
        private readonly IDbSettingService _dbSettingService;
        private readonly IFileService _fileService;
        private readonly IImageService _imageService;
        private readonly IImagePickerService _imagePickerService;
        private readonly IWritableRepositoryAsync<Job> _jobRepository;
        private readonly ILogService _logService;
        private readonly IMediaService _mediaService;
        private readonly IMvxNavigationService _navigationService;
        private readonly IPermissionsService _permissionsService;
        private readonly IPhotoService _photoService;
        private readonly IWritableRepositoryAsync<SystemUser> _systemUserRepository;
        private readonly ITaskService _taskService;
        private readonly ITerminologyService _termService;
        private readonly ITimesheetItemService _timesheetItemService;
        private readonly IUserDialogs _userDialogService;

        private bool _canEditPhotos, _canEditTask;
        /// <summary>
        /// Set by Prepare and read by Initialize. A CapitalWorkTask or CapitalWork carried in it is
        /// used directly instead of loading that record by ID.
        /// </summary>
        private CapitalWorkTaskDetailViewModelArguments _parameter;
        /// <summary>
        /// The persisted task record. ChangeStatus and SaveCommentAndClose change it in place and
        /// then save a CopyInstance of it.
        /// </summary>
        private CapitalWorkTaskWithWkb _task;
        private CapitalWork _capitalWork;
        /// <summary>
        /// Company of the capital work type. It is handed to the timesheet screen as
        /// OwnerCompanyID.
        /// </summary>
        private int? _capitalWorkTypeCompanyId;
        private string _comments;
        /// <summary>
        /// Starts true and is recomputed in Initialize once Asset is known. Only
        /// CarriagewayDisplayed reads it.
        /// </summary>
        private bool _contractRoadHasBothDirections = true;
        private AssetWithContractRoad _asset;
        private AssetType _assetType;
        private int? _fromTDI, _toTDI;
        private string _tdiLength;
        private DatabaseValue.Carriageway? _carriageway;
        private DateTime? _actualStart, _actualFinish;
        private string _taskName;
        private string _taskDescription;
        private int? _linkedJobId;
        private string _assignedToUserName = null;
        private string _estimatedQuantityAndUnit = null;
        private string _actualQuantityAndUnit = null;
        private decimal? _completedQuantity;
        private bool _bothDirections;
        private bool _initializeCompleted;
        private bool _hasEditableFields;
        private string _invalidMessage;
        private bool _invalidDisplayed;

        /// <summary>
        /// Set to true by any field edit in a task group. Only a fully successful ChangeStatus
        /// resets it; Save leaves it as it is.
        /// </summary>
        public bool Changed { get; set; }

        /// <summary>
        /// Raised with CommentsChanged after SaveCommentAndClose stores comments that differ from
        /// the previous ones, and with StatusChanged after a successful ChangeStatus.
        /// </summary>
        public event EventHandler<TaskChangedEventArgs> TaskChanged;

        /// <summary>
        /// Raised after the comments are saved, and after a status change only when the task now
        /// has a finish time.
        /// </summary>
        public event EventHandler<EventArgs> TaskSaved;

        public event EventHandler DetailInitializeCompleted;

        /// <summary>
        /// This class only raises it with Valid = false, from Validate and again from
        /// ChangeStatusCommandAction.
        /// </summary>
        public event EventHandler<ValidatedEventArgs> Validated;

        /// <summary>
        /// Created eagerly, but Initialize only initializes it when the task has a location
        /// geometry. LoadLocation hands it the map item before that initialization step.
        /// </summary>
        public MapViewModel MapViewModel { get; } = new MapViewModel { ShowFollowMeOption = true, RememberFollowMe = false, NavigateEnabled = true };

        /// <summary>
        /// Resolves every dependency from the MvvmCross IoC container, so the container must be set
        /// up before this screen is created.
        /// </summary>
        public CapitalWorkTaskDetailViewModel()
        {
            _assetService = Mvx.IoCProvider.Resolve<IAssetService>();
            _assetTypeRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetType>>();
            _assetWithContractRoadService = Mvx.IoCProvider.Resolve<IAssetWithContractRoadService>();
            _capitalWorkService = Mvx.IoCProvider.Resolve<ICapitalWorkService>();
            _capitalWorkTaskService = Mvx.IoCProvider.Resolve<ICapitalWorkTaskService>();
            _capitalWorkTaskRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<CapitalWorkTask>>();
            _capitalWorkTaskActionRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<CapitalWorkTaskAction>>();
            _capitalWorkTaskActionReferenceItemRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<CapitalWorkTaskActionReferenceItem>>();
            _capitalWorkTaskFieldLogRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<CapitalWorkTaskFieldLog>>();
            _capitalWorkTypeRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<CapitalWorkType>>();
            _contractSettingRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<ContractSetting>>();
            _dbSettingService = Mvx.IoCProvider.Resolve<IDbSettingService>();
            _fileService = Mvx.IoCProvider.Resolve<IFileService>();
            _imageService = Mvx.IoCProvider.Resolve<IImageService>();
            _imagePickerService = Mvx.IoCProvider.Resolve<IImagePickerService>();
            _jobRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<Job>>();
            _logService = Mvx.IoCProvider.Resolve<ILogService>();
            _mediaService = Mvx.IoCProvider.Resolve<IMediaService>();
            _navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            _permissionsService = Mvx.IoCProvider.Resolve<IPermissionsService>();
            _photoService = Mvx.IoCProvider.Resolve<IPhotoService>();
            _systemUserRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<SystemUser>>();
            _taskService = Mvx.IoCProvider.Resolve<ITaskService>();
            _timesheetItemService = Mvx.IoCProvider.Resolve<ITimesheetItemService>();
            _userDialogService = Mvx.IoCProvider.Resolve<IUserDialogs>();
            _termService = Mvx.IoCProvider.Resolve<ITerminologyService>();

            //Photos
            Photos = new MvxObservableCollection<Photo>();
            // The label text and HasPhotos depend on the photo count, so every add or remove
            // re-raises them.
            Photos.CollectionChanged += (sender, e) =>
            {
                RaisePropertyChanged(() => ViewPhotoLabelText);
                RaisePropertyChanged(() => HasPhotos);
            };

            // TasksVisible and SaveButtonVisible depend on whether any groups exist. They are
            // re-raised on every change to this collection.
            _taskGroups.CollectionChanged += (sender, e) =>
            {
                RaisePropertyChanged(() => TasksVisible);
                RaisePropertyChanged(() => SaveButtonVisible);
            };
        }

        // OR, this can be used for unit testing
        public CapitalWorkTaskDetailViewModel(IAssetService assetService, IReadableRepositoryAsync<AssetType> assetTypeRepository, IAssetWithContractRoadService assetWithContractRoadService, ICapitalWorkService capitalWorkService, ICapitalWorkTaskService capitalWorkTaskService, IWritableRepositoryAsync<CapitalWorkTask> capitalWorkTaskRepository, IWritableRepositoryAsync<CapitalWorkTaskAction> capitalWorkTaskActionRepository, IWritableRepositoryAsync<CapitalWorkTaskActionReferenceItem> capitalWorkTaskActionReferenceItemRepository, IReadableRepositoryAsync<CapitalWorkTaskFieldLog> capitalWorkTaskFieldLogRepository, IReadableRepositoryAsync<CapitalWorkType> capitalWorkTypeRepository, IReadableRepositoryAsync<ContractSetting> contractSettingRepository, IDbSettingService dbSettingService, IFileService fileService, IImageService imageService, IImagePickerService imagePickerService, IWritableRepositoryAsync<Job> jobRepository, ILogService logService, IMediaService mediaService, IMvxNavigationService navigationService, IPermissionsService permissionsService, IPhotoService photoService, IWritableRepositoryAsync<SystemUser> systemUserRepository, ITaskService taskService, ITerminologyService termService, ITimesheetItemService timesheetItemService, IUserDialogs userDialogService)
        {
            // Each argument is stored exactly as given, and none is checked for null.
            _assetService = assetService;
            _assetTypeRepository = assetTypeRepository;
            _assetWithContractRoadService = assetWithContractRoadService;
            _capitalWorkService = capitalWorkService;
            _capitalWorkTaskService = capitalWorkTaskService;
            _capitalWorkTaskRepository = capitalWorkTaskRepository;
            _capitalWorkTypeRepository = capitalWorkTypeRepository;
            _capitalWorkTaskFieldLogRepository = capitalWorkTaskFieldLogRepository;
            _capitalWorkTaskActionRepository = capitalWorkTaskActionRepository;
            _capitalWorkTaskActionReferenceItemRepository = capitalWorkTaskActionReferenceItemRepository;
            _contractSettingRepository = contractSettingRepository;
            _dbSettingService = dbSettingService;
            _fileService = fileService;
            _imageService = imageService;
            _imagePickerService = imagePickerService;
            _jobRepository = jobRepository;
            _logService = logService;
            _mediaService = mediaService;
            _navigationService = navigationService;
            _permissionsService = permissionsService;
            _photoService = photoService;
            _systemUserRepository = systemUserRepository;
            _taskService = taskService;
            _termService = termService;
            _timesheetItemService = timesheetItemService;
            _userDialogService = userDialogService;

            //Photos
            Photos = new MvxObservableCollection<Photo>();
            Photos.CollectionChanged += (sender, e) =>
            {
                RaisePropertyChanged(() => ViewPhotoLabelText);
                RaisePropertyChanged(() => HasPhotos);
            };
        }

        /// <summary>
        /// Field groups shown on the screen. LoadFieldsAndActionsForCapitalWorkTask fills it, and
        /// Save and ChangeStatus iterate it to persist each group.
        /// </summary>
        private ThreadSafeObservableCollection<TaskGroupViewModel> _taskGroups = new ThreadSafeObservableCollection<TaskGroupViewModel>();

        /// <summary>
        /// Only stores the arguments; all loading happens in Initialize.
        /// </summary>
        public override void Prepare(CapitalWorkTaskDetailViewModelArguments parameter)
        {
            _parameter = parameter;
        }

        /// <summary>
        /// Any field edit clears the previous validation failure, so its message and the
        /// highlighted group and task go away. It also marks the screen as having unsaved edits.
        /// </summary>
        private void TaskGroupViewModel_ValueChanged(object sender, EventArgs e)
        {
            InvalidDisplayed = false;
            InvalidMessage = null;
            InvalidTaskGroupIndex = null;
            InvalidTaskIndex = null;

            Changed = true;
        }

        /// <summary>
        /// Expanding or collapsing a group hides the validation message but keeps its stored text
        /// and indices.
        /// </summary>
        private void TaskGroupViewModel_ExpandedToggled(object sender, EventArgs e)
        {
            InvalidDisplayed = false;
        }

        /// <summary>
        /// Delegates to ITaskService.ValidateTasks over all groups. Save passes true, which limits
        /// the check to numeric values; completing a task passes false for the full check. A null
        /// response counts as valid. On failure it records the group index, task index and message
        /// for the view, shows them and raises Validated.
        /// </summary>
        private bool Validate(bool onlyCheckValidNumericValues)
        {
            InvalidDisplayed = false;

            TaskValidation validatationResponse = _taskService.ValidateTasks(_taskGroups, onlyCheckValidNumericValues);

            if (validatationResponse?.Valid == false)
            {
                InvalidTaskGroupIndex = validatationResponse.InvalidGroupIndex;
                InvalidTaskIndex = validatationResponse.InvalidTaskIndex;
                InvalidMessage = validatationResponse.InvalidMessage;
                InvalidDisplayed = true;

                Validated?.Invoke(this, new ValidatedEventArgs()
                {
                    Valid = false
                });

                return false;
            }

            // On success only the message is cleared. The stored indices keep their last values
            // until a field edit resets them.
            InvalidMessage = null;

            return true;
        }

        public async override System.Threading.Tasks.Task Initialize()
        {
            await base.Initialize();

            // Uses the task carried in the arguments when there is one; otherwise the task is
            // loaded by CapitalWorkTaskID.
            if (_parameter.CapitalWorkTask == null)
            {
                _task = await _capitalWorkTaskService.GetCapitalWorkTask(_parameter.CapitalWorkTaskID);
            }
            else
            {
                _task = _parameter.CapitalWorkTask;
            }

            if (_parameter.CapitalWork == null)
            {
                // If the task could not be loaded either, capital work ID 0 is requested.
                _capitalWork = await _capitalWorkService.GetCapitalWork(_task?.CapitalWorkID ?? 0);
            }
            else
            {
                _capitalWork = _parameter.CapitalWork;
            }

            _contractId = _capitalWork?.ContractID;

            //Get CapitalWorkType
            CapitalWorkType capitalWorkType = null;

            if (_capitalWork?.CapitalWorkTypeID != null)
            {
                capitalWorkType = await _capitalWorkTypeRepository.FindAsync(_capitalWork?.CapitalWorkTypeID ?? 0);
            }

            // The permission checks below use company 0 when no capital work type was found.
            // Editing is checked against the task resource and creating timesheets against the
            // capital work resource.
            _capitalWorkTypeCompanyId = capitalWorkType?.CompanyID;

            // permission
            this.CanEditTask = await _permissionsService.IsCompanyAndUserAllowed(capitalWorkType?.CompanyID ?? 0, _contractId, "Capital Work Task", "Device - Edit", true, false);

            this.CanCreateTimesheets = await _permissionsService.IsCompanyAndUserAllowed(capitalWorkType?.CompanyID ?? 0, _contractId, "Capital Work", "Device - Create Timesheets", true, false);

            this.TimesheetTypes = _parameter?.TimesheetTypes;

            // Photo editing is checked against the user's own company, not the capital work type's
            // company.
            _canEditPhotos = await _permissionsService.IsUserAllowedByUsersCompany("Capital Work Task", "Device - Edit Photos");

            TaskName = _task.Name;
            TaskDescription = _task.Description;

            SystemUser assignedToUser = await _systemUserRepository.FindAsync(_task.AssignedUserID);

            // Trim removes the stray space when the first or last name is empty. A user that is
            // not found shows "Unknown user".
            AssignedToUserName = assignedToUser == null ? "Unknown user" : $"{assignedToUser.Firstname} {assignedToUser.Lastname}".Trim();

            // Setting these two dates also decides TaskStatus and every binding that depends on
            // the status.
            ActualStart = TimeUtility.DateFromUnixTime(_task.ActualStart);
            ActualFinish = TimeUtility.DateFromUnixTime(_task.ActualFinish);
            // A null BothDirections on the task reads as false.
            BothDirections = _task.BothDirections ?? default(bool);

            // The link is shown only when the job exists in the local job table. Otherwise
            // LinkedJobId stays null.
            if (_task.JobID != null && (await _jobRepository.CountAsync(j => j._id == _task.JobID) > 0))
            {
                LinkedJobId = _task.JobID;
            }

            Comments = _task.Comments;

            // These properties read _task, which has no change notification, so they are raised by
            // hand once _task is set.
            await RaisePropertyChanged(() => IsVisibleLocation);
            await RaisePropertyChanged(() => IsVisibleAssetDetails);
            await RaisePropertyChanged(() => ShowAssetCard);

            // The asset is resolved from the most specific data the task holds. The order is asset
            // with contract road, then asset with carriageway and a chainage range, then asset
            // with carriageway and a start chainage, then the asset alone. With no AssetID, Asset
            // stays null and IsVisibleAssetDetails stays false.
            if (_task.AssetID != null && _task.ContractRoadID != null)
            {
                int assetId = (int)_task.AssetID, contractRoadId = (int)_task.ContractRoadID;
                Asset = await _assetWithContractRoadService.WithAssetIdAndContractRoadId(assetId, contractRoadId);
            }
            else if (_task.AssetID != null && _task.Carriageway != null && _task.FromTDI != null && _task.ToTDI != null)
            {
                // This lookup and the two below exclude archived contract data.
                Asset = await _assetWithContractRoadService.WithAssetIdAndChainageRange((int)_task.AssetID, _capitalWork.ContractID, (DatabaseValue.Carriageway)_task.Carriageway, (int)_task.FromTDI, (int)_task.ToTDI, false);
            }
            else if (_task.AssetID != null && _task.Carriageway != null && _task.FromTDI != null)
            {
                Asset = await _assetWithContractRoadService.WithAssetIdAndChainage((int)_task.AssetID, _capitalWork.ContractID, (DatabaseValue.Carriageway)_task.Carriageway, (int)_task.FromTDI, false);
            }
            else if (_task.AssetID != null)
            {
                Asset = await _assetWithContractRoadService.WithAssetId((int)_task.AssetID, allowArchivedContractData: false);
            }

            if (Asset != null)
            {
                // Must be loaded before the field groups, since its ID is passed into
                // LoadTasksAndActions. CarriagewayDisplayed also reads it.
                AssetType = await _assetTypeRepository.FindAsync(Asset.AssetTypeID);
            }

            // Navigation
            this.Carriageway = (DatabaseValue.Carriageway?)_task.Carriageway;

            // Builds the map item before MapViewModel.Initialize runs further down.
            await LoadLocation(_capitalWork, capitalWorkType);

            await LoadFieldsAndActionsForCapitalWorkTask();

            // Both a forward and a reverse start chainage must be present. CarriagewayDisplayed
            // has to be raised afterwards because it reads this field.
            _contractRoadHasBothDirections = Asset?.ChainageFromForward != null && Asset?.ChainageFromReverse != null;

            await RaisePropertyChanged(() => CarriagewayDisplayed);

            FromTDI = _task.FromTDI;
            ToTDI = _task.ToTDI;

            // For FromTDI 200 and ToTDI 1750 the total is 1550, which is over 1000, giving "1.55
            // km total length". For 100 to 600 the result is "500 m total length", and a total of
            // exactly 1000 stays in metres. Without both ends TDILength stays null.
            if (_task.FromTDI != null && _task.ToTDI != null)
            {
                float total = (int)_task.ToTDI - (int)_task.FromTDI;
                TDILength = total > 1000 ? $"{(total / 1000):0.00} km total length" : $"{total} m total length";
            }

            // Photos
            Photos.Clear();
            // Replaces the collection's contents with only the active photos attached to this
            // task's ID.
            Photos.AddRange((await _photoService.Repository.WhereAsync(photo => photo.SourceTableName == "CapitalWorkTask" && photo.SourceTableID == _task._id && photo.Status == (int)DatabaseValue.Status.Active)).ToList());

            // The unit name gets a leading space so it reads after the number. For example,
            // quantity 12.5 with unit name "m" gives "12.5 m"; with no unit the bare number is
            // shown.
            string amountString = string.Empty;

            if (_task?.UnitID != null)
            {
                Unit unit = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Unit>>().FindAsync(_task.UnitID);
                amountString = $" {unit.Name}";
            }

            EstimatedQuantityAndUnit = null;

            if (_task?.EstimatedQuantity != null)
            {
                this.EstimatedQuantityAndUnit = $"{_task?.EstimatedQuantity}{amountString}";
            }

            TimesheetItemFilter filter = new TimesheetItemFilter() { SourceTableName = "CapitalWorkTask", SourceTableID = _task._id, TimesheetTypeType = DatabaseValue.TimesheetTypeType.Quantity };
            // Sums the quantity-type timesheet items recorded against this task.
            CompletedQuantity = await _timesheetItemService.GetQuantitySum(filter);

            ActualQuantityAndUnit = null;

            // A null or zero sum leaves ActualQuantityAndUnit null, which hides the actual
            // quantity row.
            if (CompletedQuantity > 0)
            {
                ActualQuantityAndUnit = $"{CompletedQuantity}{amountString}";
            }

            await RaisePropertyChanged(() => ShowActualQuantity);

            // The map is set up only when the task has a location geometry. Custom layers load
            // without being awaited, so Initialize can finish before they appear.
            if (IsVisibleLocation)
            {
                // Map
                this.MapViewModel.ContractID = _capitalWork.ContractID;
                await MapViewModel.Initialize();

                TaskExtensions.DoNotAwait(MapViewModel.LoadCustomLayers());

                await MapViewModel?.SetLocationInfoVisible();
            }

            // Set just before the event, so anything handling DetailInitializeCompleted sees
            // InitializeCompleted as true.
            InitializeCompleted = true;

            DetailInitializeCompleted?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Always answers true, and nothing in it is awaited.
        /// </summary>
        public async Task<bool> ConfirmSaveNewIfNecessary()
        {
            return true;
        }

        /// <summary>
        /// Field definitions come from active CapitalWorkTaskFieldLog rows of this contract that
        /// either have no type or match this capital work's type. Recorded values come from this
        /// task's active actions and their active reference items. Initialize calls this after
        /// Asset and AssetType are set, because both feed the group building.
        /// </summary>
        public async Task LoadFieldsAndActionsForCapitalWorkTask()
        {
            // Tasks

            IEnumerable<ITask> taskFieldLogs = await _capitalWorkTaskFieldLogRepository.WhereAsync(t => (t.CapitalWorkTypeID == null || t.CapitalWorkTypeID == this._capitalWork.CapitalWorkTypeID) && t.ContractID == this._capitalWork.ContractID && t.Status == (int)DatabaseValue.Status.Active);

            IEnumerable<IAction> actions = await _capitalWorkTaskActionRepository.WhereAsync(a => a.CapitalWorkTaskID == _task._id && a.Status == (int)DatabaseValue.Status.Active);
            // The IDs are collected into a list so the reference-item query can test membership
            // against it.
            List<int> allActionIDs = actions.Select(a => a._id).ToList();

            List<CapitalWorkTaskActionReferenceItem> actionReferenceItems = await _capitalWorkTaskActionReferenceItemRepository.WhereAsync(ari => allActionIDs.Contains(ari.CapitalWorkTaskActionID) && ari.Status == (int)DatabaseValue.Status.Active);
            // Each reference item gets the TaskID of the action it belongs to, or 0 when that
            // action is not in the loaded set.
            actionReferenceItems.ForEach(ari => { ari.TaskID = actions.FirstOrDefault(a => a._id == ari.ActionID)?.TaskID ?? 0; });

            // Asset type
            int? assetTypeId = null;

            // When the asset has a parent, the parent's asset type is passed along with the
            // asset's own type. Otherwise null is passed.
            if (this.Asset?.AssetParentAssetID != null)
            {
                int parentAssetId = (int)this.Asset.AssetParentAssetID;

                IReadOnlyList<AssetCore> parentAssetCores = await _assetService.GetAssetCores(new AssetFilter() { AssetIds = new List<int>() { parentAssetId } });

                if (!parentAssetCores.IsNullOrEmpty())
                {
                    assetTypeId = parentAssetCores[0].AssetTypeID;
                }
            }

            // The current TaskGroups collection is passed in before it is cleared below.
            List<TaskGroupViewModel> tgvm = await TaskViewModel.LoadTasksAndActions<CapitalWorkTaskFieldGroupViewModel>(_task._id, this._task.UniqueID, CanEditTask, _canEditPhotos, this, taskFieldLogs, actions, actionReferenceItems, true, this.TaskGroups, this.AssetType?._id ?? 0, assetTypeId, false, true, new List<AssetTypeGroupedByName>());

            // Handlers are attached before the groups are published, so edits made in the view
            // always reset validation and set Changed.
            tgvm?.ForEach(tg => { tg.ValueChanged += TaskGroupViewModel_ValueChanged; tg.ExpandedToggled += TaskGroupViewModel_ExpandedToggled; });

            // The existing collection is cleared and refilled, not replaced, so the
            // CollectionChanged handler attached in the constructor keeps working.
            this.TaskGroups.Clear();

            if (tgvm != null)
            {
                this.TaskGroups.AddRange(tgvm);
            }

            await RaisePropertyChanged(() => ShowExpandCollapseAll);

            // Editable only when at least one field definition has ReadOnly 0 and the task has at
            // least one active action. Field logs of any other type never count as editable.
            this.HasEditableFields = taskFieldLogs.Any(t => (t as CapitalWorkTaskFieldLog)?.ReadOnly == 0) && !actions.IsNullOrEmpty<IAction>();
        }

        /// <summary>
        /// Turns the task's WKB location into a map item. It picks the item's colour, registers the
        /// item with the map and sets the coordinate to navigate to. Nothing happens when the task
        /// has no location.
        /// </summary>
        private async Task LoadLocation(CapitalWork capitalWork, CapitalWorkType capitalWorkType)
        {
            if (_task.LocationWkb != null)
            {
                CapitalWorkMapItemViewModel mapItem = new CapitalWorkMapItemViewModel()
                {
                    Name = _task.Name
                };

                Geometry g = new WKBReader().Read(_task.LocationWkb);

                // A collection of two or more geometries that contains a LineString becomes
                // separate locations, plus one extra marker at the start of the first LineString.
                // Any other geometry, such as a single line or point, is shown whole.
                if (g is GeometryCollection collection && collection.Geometries.Length >= 2 && collection.Geometries.Any(g => g is LineString))
                {
                    // first is a linestring which is start of our range
                    mapItem.Locations = collection.Geometries.Select(g => new MapLocation { Geometry = g }).ToList();

                    LineString first = collection.Geometries.First(g => g is LineString) as LineString;

                    mapItem.Locations.Add(new MapLocation
                    {
                        Geometry = new Point(first.StartPoint.Coordinate)
                    });
                }
                else
                {
                    // a captured line
                    mapItem.LocationGeometry = g;
                }

                // Colour priority is the task, then the capital work, then the capital work type.
                // The outer test only decides whether any colour applies at all.
                if (_task.BackgroundColour != null || capitalWorkType?.BackgroundColour != null || capitalWork?.BackgroundColour != null)
                {
                    if (_task.BackgroundColour != null)
                        mapItem.Colour = ColorConverters.FromHex(_task.BackgroundColour);
                    else if (capitalWork?.BackgroundColour != null)
                        mapItem.Colour = ColorConverters.FromHex(capitalWork.BackgroundColour);
                    else if (capitalWorkType.BackgroundColour != null)
                        mapItem.Colour = ColorConverters.FromHex(capitalWorkType.BackgroundColour);

                    // Individual locations exist only in the collection case, and each one gets
                    // the item's colour.
                    var locations = mapItem.Locations;

                    if (locations != null)
                        locations?.AsParallel().ForAll(l => { l.Colour = mapItem.Colour; });
                }

                // The item is dated by the capital work's planned start, not by the task's own
                // dates.
                mapItem.Date = TimeUtility.DateFromUnixTime(capitalWork.PlannedStart);

                await MapViewModel.SetItemForKey("CapitalWorkTask", mapItem);

                // Navigation uses LocationGeometry, which is assigned only in the single-geometry
                // branch above.
                SetNavigationLocation(mapItem.LocationGeometry);
            }
        }

        /// <summary>
        /// Picks one coordinate to navigate to: a point itself, the first vertex of a line, the
        /// first vertex of the first line in a multi-line, or a polygon's centroid. Any other
        /// geometry type, and null, matches no case and leaves NavigateToCoordinate unchanged.
        /// </summary>
        private void SetNavigationLocation(Geometry locationGeometry)
        {
            Coordinate coordinate = null;

            switch (locationGeometry)
            {
                case Point point:
                    coordinate = point.Coordinate;
                    break;
                case LineString ls:
                    coordinate = ls.Coordinates[0];
                    break;
                case MultiLineString mls:
                    coordinate = mls.Geometries[0].Coordinates[0];
                    break;
                case Polygon poly:
                    coordinate = poly.Centroid.Coordinate;
                    break;
            }

            if (coordinate != null)
            {
                // The coordinate's Y becomes the latitude and its X the longitude.
                MapViewModel.NavigateToCoordinate = new MvvmCross.Plugin.Location.MvxCoordinates()
                {
                    Latitude = coordinate.Y,
                    Longitude = coordinate.X
                };
            }
        }

        /// <summary>
        /// Writes the screen's comments onto the task and saves it. TaskChanged is raised only for
        /// a real text change, and TaskSaved after any successful save. A failure is logged when it
        /// throws, and alerted in every case.
        /// </summary>
        private async System.Threading.Tasks.Task SaveCommentAndClose()
        {
            try
            {
                // The previous value is kept so that TaskChanged reports a comment change only
                // when the text actually differs.
                string previousComments = _task.Comments;
                _task.Comments = this.Comments;
                // The repository receives a copy, while _task already holds the new comments
                // whether or not the save succeeds.
                var copy = _task.CopyInstance();

                // A result above zero counts as saved. Zero or less shows the alert and raises no
                // events.
                if (await _capitalWorkTaskRepository.InsertOrUpdateAsync(copy) > 0)
                {
                    if (previousComments != Comments)
                    {
                        TaskChanged?.Invoke(this, new TaskChangedEventArgs() { CommentsChanged = true });
                    }

                    TaskSaved?.Invoke(this, new EventArgs());
                }
                else
                {
                    await _userDialogService.AlertAsync("Failed to modify task status");
                }
            }
            catch (Exception ex)
            {
                await _logService.AddLog(Services.LogLevel.Critical, "CapitalWorkTaskDetailViewModel", "Failed to modify task status.", ex);
                await _userDialogService.AlertAsync("Failed to modify task status");
            }
        }

        /// <summary>
        /// Returns null when validation or a group save fails. Otherwise it returns the task to
        /// upload, while the comments are saved either directly or later through the timesheet
        /// screen.
        /// </summary>
        public async Task<List<ITableUploadable>> Save()
        {
            // Only numeric values are checked here, so incomplete fields do not block a save.
            // Nothing is saved when the check fails.
            if (!Validate(true))
            {
                return null;
            }

            bool tasksSaved = true;

            if (this._taskGroups != null)
            {
                foreach (var taskGroup in this._taskGroups)
                {
                    // The non-short-circuit & lets every group save even after an earlier group
                    // fails. A single failure still makes the result false.
                    tasksSaved = tasksSaved & await taskGroup.SaveTasks(_task._id, _task.UniqueID, false);
                }
            }

            if (!tasksSaved)
            {
                await _userDialogService.AlertAsync("Failed to save task fields");
                return null;
            }

            // When the task is in progress and timesheets can be created, the timesheet screen
            // opens. SaveCommentAndClose is handed to it as the post-save callback instead of
            // being called here.
            if (TimesheetTypes != null && TimesheetTypes.Count > 0 && this.TaskStatus == ViewLogic.Enumerations.CapitalWorkTaskStatus.InProgress && CanCreateTimesheets)
            {
                await _navigationService.Navigate<TimesheetTabViewModel, TimesheetViewArguments, TimesheetViewResult>(new TimesheetViewArguments
                {
                    CapitalWorkTaskID = _task._id,
                    CapitalWorkTaskUniqueID = _task.UniqueID,
                    ContractID = _contractId,
                    OwnerCompanyID = _capitalWorkTypeCompanyId,
                    TimesheetTypes = TimesheetTypes,
                    PostSaveCallback = SaveCommentAndClose
                });
            }
            else
            {
                await SaveCommentAndClose();
            }

            // The task is returned once the groups have saved, whatever the outcome of the comment
            // save or the timesheet screen.
            return this._task == null ? null : new List<ITableUploadable>() { this._task };
        }

        /// <summary>
        /// Moves the task forward one step. A not-started task gets ActualStart set to now; an
        /// in-progress task gets ActualFinish and is marked as completing. A completed task only
        /// has its comments and groups saved. The properties change TaskStatus at once, before any
        /// save, and stay set if the save fails.
        /// </summary>
        private async Task ChangeStatus()
        {
            try
            {
                bool completing = false;

                switch (this.TaskStatus)
                {
                    case ViewLogic.Enumerations.CapitalWorkTaskStatus.NotStarted:
                        _task.ActualStart = NormeTix.Extras.TimeUtility.UnixTimeLocal;
                        ActualStart = NormeTix.Extras.TimeUtility.DateFromUnixTime(_task.ActualStart);
                        break;
                    case ViewLogic.Enumerations.CapitalWorkTaskStatus.InProgress:
                        _task.ActualFinish = NormeTix.Extras.TimeUtility.UnixTimeLocal;
                        ActualFinish = NormeTix.Extras.TimeUtility.DateFromUnixTime(_task.ActualFinish);
                        completing = true;
                        break;
                }

                _task.Comments = this.Comments;
                var taskToSave = _task.CopyInstance();

                var success = (await _capitalWorkTaskRepository.InsertOrUpdateAsync(taskToSave)) > 0;

                // Applies only when finishing a task linked to a job. The contract's active
                // setting "CompleteJobFromCapitalWorkTask" must read "true", in any letter case,
                // for the job to be completed as well.
                if (taskToSave.JobID.HasValue && completing)
                {
                    var settingForString = (await _contractSettingRepository.FindAsync(cs => cs.ContractID == _contractId && cs.Name == "CompleteJobFromCapitalWorkTask" && cs.Status == (int)DatabaseValue.Status.Active))?.Value.ToLower();

                    if (settingForString == true.ToString().ToLower())
                    {
                        Job jobToComplete = await _jobRepository.FindAsync(j => j._id == taskToSave.JobID);

                        if (jobToComplete != null)
                        {
                            //Complete job.
                            jobToComplete.Completed = 2;
                            // The job is completed under the current user's ID and name. A user
                            // record that is not found gives empty names.
                            jobToComplete.CompletedDate = NormeTix.Extras.TimeUtility.UnixTimeLocal;
                            jobToComplete.CompletedUserID = App.UserID;

                            SystemUser user = await _systemUserRepository.FindAsync(App.UserID);

                            jobToComplete.CompletedFirstName = user?.Firstname ?? "";
                            jobToComplete.CompletedLastName = user?.Lastname ?? "";

                            jobToComplete.ActualModified = NormeTix.Extras.TimeUtility.UnixTime;

                            await _jobRepository.InsertOrUpdateAsync(jobToComplete);
                        }
                    }
                }

                // The groups are saved after the task and the job, whether or not the task save
                // succeeded. Both results decide the outcome.
                bool tasksSaved = true;

                if (this._taskGroups != null)
                {
                    foreach (var taskGroup in this._taskGroups)
                    {
                        tasksSaved = tasksSaved & await taskGroup.SaveTasks(_task._id, _task.UniqueID, false);
                    }
                }

                if (success && tasksSaved)
                {
                    // Only a status change that fully succeeds clears Changed.
                    this.Changed = false;

                    TaskChanged?.Invoke(this, new TaskChangedEventArgs() { StatusChanged = true });

                    //Close form if task completed
                    if (ActualFinish != default(DateTime?))
                    {
                        // Only a finished task raises TaskSaved. Starting a task raises just
                        // TaskChanged.
                        TaskSaved?.Invoke(this, new EventArgs());
                    }
                }
                else
                {
                    await _userDialogService.AlertAsync("Failed to modify task status");
                }
            }
            catch (Exception ex)
            {
                await _logService.AddLog(Services.LogLevel.Critical, "CapitalWorkTaskDetailViewModel", "Failed to modify task status.", ex);
                await _userDialogService.AlertAsync("Failed to modify task status");
            }
        }

        /// <summary>
        /// Entry point for the status button. It runs validation, the hold-point check and a
        /// confirmation dialog, then either runs ChangeStatus or hands it to the timesheet screen.
        /// </summary>
        private async System.Threading.Tasks.Task ChangeStatusCommandAction()
        {
            // Completing a task needs full validation, while starting one skips validation.
            if (TaskStatus == ViewLogic.Enumerations.CapitalWorkTaskStatus.InProgress && !Validate(false))
            {
                Validated?.Invoke(this, new ValidatedEventArgs()
                {
                    Valid = false
                });

                return;
            }

            // Blocks the change while any earlier active task of the same capital work, with a
            // lower SortOrder, is a hold point whose HoldPointStatus is null or 2. This check
            // applies to starting and completing alike.
            var previousCompleteHoldPoint = await _capitalWorkTaskRepository.FindAsync(cwt => cwt.CapitalWorkID == _capitalWork._id && cwt.SortOrder < _task.SortOrder && cwt.Status == (int)DatabaseValue.Status.Active && cwt.HoldPoint == true && (cwt.HoldPointStatus == null || cwt.HoldPointStatus == 2));

            if (previousCompleteHoldPoint != null)
            {
                await _userDialogService.AlertAsync("You may not start this task until all previous hold points have passed.", "Hold Point Active");
                return;
            }

            string questionText = string.Empty;

            switch (TaskStatus)
            {
                case ViewLogic.Enumerations.CapitalWorkTaskStatus.NotStarted:
                    questionText = "Are you sure you want to start this task?";
                    break;
                case ViewLogic.Enumerations.CapitalWorkTaskStatus.InProgress:
                    questionText = "Are you sure you want to complete this task?";
                    break;
                default:
                    break;
            }

            if (await _userDialogService.ConfirmAsync(questionText, "Task Action", "Yes", "No"))
            {
                // This is the same timesheet detour as in Save, but ChangeStatus is passed as the
                // callback. The status change then happens through that callback rather than here.
                if (TimesheetTypes != null && TimesheetTypes.Count > 0 && TaskStatus == ViewLogic.Enumerations.CapitalWorkTaskStatus.InProgress && CanCreateTimesheets)
                {
                    await _navigationService.Navigate<TimesheetTabViewModel, TimesheetViewArguments, TimesheetViewResult>(new TimesheetViewArguments
                    {
                        CapitalWorkTaskID = _task._id,
                        CapitalWorkTaskUniqueID = _task.UniqueID,
                        ContractID = _contractId,
                        OwnerCompanyID = _capitalWorkTypeCompanyId,
                        TimesheetTypes = TimesheetTypes,
                        PostSaveCallback = ChangeStatus
                    });
                }
                else
                {
                    await ChangeStatus();
                }
            }
        }

        /// <summary>
        /// Opens the gallery scoped to this task by both its ID and its unique ID, passing on
        /// whether the user may edit photos.
        /// </summary>
        private async System.Threading.Tasks.Task ViewPhotos()
        {
            PhotoGalleryArguments parameters = new PhotoGalleryArguments
            {
                SourceTable = "CapitalWorkTask",
                SourceIds = new List<int> { this._task._id },
                SourceUniqueIds = new List<string>() { this._task.UniqueID },
                CanEditPhotos = _canEditPhotos
            };

            await _navigationService.Navigate<PhotoGalleryViewModel, PhotoGalleryArguments, PhotoGalleryResult>(parameters);
        }

        /// <summary>
        /// Passes 80 to GetImage and saves the returned images as Before photos linked to this
        /// task. Each saved photo is appended to Photos through the callback, which updates the
        /// label. A cancelled pick returns quietly, a pick that is not cancelled but returns no
        /// streams is logged and reported, and an exception is logged and reported.
        /// </summary>
        private async System.Threading.Tasks.Task AddPhoto()
        {
            try
            {
                GetImageResult imageStreamsResult = await _imagePickerService.GetImage(80);

                if (imageStreamsResult.Cancelled) return;

                if (imageStreamsResult.ImageStreams.IsNullOrEmpty())
                {
                    await _logService.AddLog(Services.LogLevel.Critical, "CapitalWorkTaskDetailViewModel", "Failed to add image, but not cancelled.");
                    _userDialogService.Alert("We weren't able to add your image.  Please reopen the job and try again.", "Unable to add image");
                    return;
                }

                await _photoService.SavePhotos(imageStreamsResult.ImageStreams, "CapitalWorkTask", _task._id, _task.UniqueID, imageStreamsResult.TakenFromCamera, DatabaseValue.PhotoType.Before, async p => { this.Photos.Add(p as NormeTix.Models.Photo); });
            }
            catch (Exception ex)
            {
                await _logService.AddLog(Services.LogLevel.Critical, "CapitalWorkTaskDetailViewModel", "Unable to save image.", ex);
                _userDialogService.Alert("We weren't able to save your image.  Please reopen the job and try again.", "Unable to save image");
            }
        }

        /// <summary>
        /// Opens the linked job, then follows whatever the job screen asks for next.
        /// </summary>
        private async System.Threading.Tasks.Task OpenJob()
        {
            EditJobTabViewModelResult ejtvmResult = await _navigationService.Navigate<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(new EditJobTabViewModelArguments() { JobID = this.LinkedJobId });

            await HandleAddEditJobResult(ejtvmResult);
        }

        /// <summary>
        /// Keeps following requests from the job screen. When a result asks for a linked job, it
        /// creates one and handles that result in turn. When a result names a job to open, it opens
        /// that job and recurses only if the job changed. Each round trip adds a recursion level,
        /// and the last result that needs nothing further is returned.
        /// </summary>
        private async Task<EditJobTabViewModelResult> HandleAddEditJobResult(EditJobTabViewModelResult result)
        {
            if (result?.CreateLinkedJob == true)
            {
                // The asset type falls back to 0 when it is absent. The job's unique ID serves
                // both as the link target and as the source to copy from.
                var ejtvmResult = await AddLinkedJob(new List<int> { result.AssetTypeID.GetValueOrDefault() }, true, result?.JobID, result?.JobUniqueID, result?.JobUniqueID, result?.MadeSafe == true);

                return await HandleAddEditJobResult(ejtvmResult);
            }

            if (result?.OpenJobUniqueID != null)
            {
                // AllowSubRegisterToTriggerUpload is false for jobs opened through this chain.
                EditJobTabViewModelArguments jobArgs = new EditJobTabViewModelArguments()
                {
                    JobUniqueID = result.OpenJobUniqueID,
                    ContractID = result.ContractID,
                    AllowSubRegisterToTriggerUpload = false
                };

                EditJobTabViewModelResult resultFromJob = await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(jobArgs);

                if (resultFromJob?.Changed == true)
                {
                    return await HandleAddEditJobResult(resultFromJob);
                }
            }

            return result;
        }

        /// <summary>
        /// Opens the job screen in linked-job creation mode with the given asset types, link target
        /// and copy source, and returns that screen's result.
        /// </summary>
        private async Task<EditJobTabViewModelResult> AddLinkedJob(List<int> assetTypeIds, bool allowHazard = true, int? jobIdLinkedJob = null, string jobUniqueIdLinkedJob = null, string copyFromJobUniqueId = null, bool makingSafe = false)
        {
            EditJobTabViewModelArguments ejtvmArgs = new EditJobTabViewModelArguments()
            {
                AssetTypeIDs = assetTypeIds,
                AllowHazard = allowHazard,
                JobIDLinkedJob = jobIdLinkedJob,
                JobUniqueIDLinkedJob = jobUniqueIdLinkedJob,
                CopyFromJobUniqueID = copyFromJobUniqueId,
                CreatingLinkedJob = true,
                MakingSafe = makingSafe
            };

            EditJobTabViewModelResult result = await _navigationService.Navigate<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(ejtvmArgs);

            return result;
        }

        /// <summary>
        /// Every read of these command properties builds a new command instance.
        /// </summary>
        public ICommand SaveCommand => new MvxAsyncCommand(() => Save());

        public ICommand ChangeStatusCommand => new MvxAsyncCommand(ChangeStatusCommandAction);

        // Photos "Button" press
        public ICommand ViewPhotosCommand => new MvxAsyncCommand(ViewPhotos);

        public ICommand AddPhotoCommand => new MvxAsyncCommand(AddPhoto);

        public ICommand OpenJobCommand => new MvxAsyncCommand(OpenJob);

        // Photos
        private MvxObservableCollection<Photo> _photos = new MvxObservableCollection<Photo>();
        /// <summary>
        /// Replacing the collection re-raises every photo-dependent property. The CollectionChanged
        /// handler attached in the constructor stays with the collection it was added to.
        /// </summary>
        public MvxObservableCollection<Photo> Photos
        {
            get { return _photos; }
            set
            {
                SetProperty(ref _photos, value);
                RaisePropertyChanged(() => ViewPhotoLabelText);
                RaisePropertyChanged(() => HasPhotos);
                RaisePropertyChanged(() => ShowPhotos);
            }
        }

        /// <summary>
        /// One photo gives "View 1 Photo"; zero or several get the plural, such as "View 0 Photos".
        /// </summary>
        public string ViewPhotoLabelText
        {
            get
            {
                string plural = _photos.Count == 1 ? string.Empty : "s";
                return $"View {_photos.Count} Photo{plural}";
            }
        }

        public bool HasPhotos
        {
            get { return _photos.Count > 0; }
        }

        // Comments
        public string Comments
        {
            get
            {
                return this._comments;
            }

            set
            {
                SetProperty(ref _comments, value);
            }
        }

        /// <summary>
        /// The edit permission also controls the action buttons, whether comments can be edited and
        /// whether the photo section shows, so those are raised here.
        /// </summary>
        public bool CanEditTask
        {
            get
            {
                return _canEditTask;
            }
            set
            {
                SetProperty(ref _canEditTask, value);
                RaisePropertyChanged(() => ButtonsVisible);
                RaisePropertyChanged(() => CommentsDisabled);
                RaisePropertyChanged(() => ShowPhotos);
            }
        }

        // Asset

        public bool ShowAssetCard => IsVisibleLocation || IsVisibleAssetDetails;

        /// <summary>
        /// Reads _task, so it is raised by hand once _task is set.
        /// </summary>
        public bool IsVisibleLocation => _task?.LocationWkb != null;

        public bool IsVisibleAssetDetails => Asset != null;

        /// <summary>
        /// The asset decides whether the asset and location cards show, so setting it re-raises
        /// them.
        /// </summary>
        public AssetWithContractRoad Asset
        {
            get
            {
                return _asset;
            }
            set
            {
                SetProperty(ref _asset, value);

                RaisePropertyChanged(() => AssetName);

                RaisePropertyChanged(() => IsVisibleLocation);
                RaisePropertyChanged(() => IsVisibleAssetDetails);
                RaisePropertyChanged(() => ShowAssetCard);
            }
        }

        public string AssetName => this._asset?.ToString();

        public AssetType AssetType
        {
            get
            {
                return this._assetType;
            }

            set
            {
                SetProperty(ref _assetType, value);
                RaisePropertyChanged(() => AssetTypeName);
            }
        }

        public string AssetTypeName => this._assetType?.ToString();

        // Navigation
        public int? FromTDI
        {
            get { return _fromTDI; }
            set
            {
                SetProperty(ref _fromTDI, value);
                RaisePropertyChanged(() => this.ChainageFromToDisplay);
            }
        }

        public int? ToTDI
        {
            get { return _toTDI; }
            set
            {
                SetProperty(ref _toTDI, value);
                RaisePropertyChanged(() => this.ChainageFromToDisplay);
            }
        }

        public string TDILength
        {
            get { return _tdiLength; }
            set
            {
                SetProperty(ref _tdiLength, value);
                RaisePropertyChanged(() => IsVisibleChainageDetails);
            }
        }

        /// <summary>
        /// Reads the task's stored chainages, not the FromTDI and ToTDI properties, although their
        /// setters raise it. For example, 200 and 450 give the Chainage term followed by "200 to
        /// 450". A start alone gives the term and 200, an end alone gives "up to 450", and neither
        /// gives null.
        /// </summary>
        public string ChainageFromToDisplay
        {
            get
            {
                if (_task?.FromTDI != null && _task?.ToTDI != null)
                {
                    return $"{_termService.GetTerminology(TerminologyKey.Chainage)} {_task?.FromTDI} to {_task?.ToTDI}";
                }
                else if (_task?.FromTDI != null)
                {
                    return $"{_termService.GetTerminology(TerminologyKey.Chainage)} {_task?.FromTDI}";
                }
                else if (_task?.ToTDI != null)
                {
                    return $"{_termService.GetTerminology(TerminologyKey.Chainage)} up to {_task?.ToTDI}";
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Shown when a carriageway is known or a chainage length was worked out.
        /// </summary>
        public bool IsVisibleChainageDetails => Carriageway != null || !string.IsNullOrWhiteSpace(TDILength);

        public DatabaseValue.Carriageway? Carriageway
        {
            get { return _carriageway; }
            set
            {
                SetProperty(ref _carriageway, value);
                RaisePropertyChanged(() => IsVisibleChainageDetails);
                RaisePropertyChanged(() => this.CarriagewayName);
            }
        }

        /// <summary>
        /// Forward and Reverse map to their terminology abbreviations, and null or any other value
        /// gives an empty string.
        /// </summary>
        public string CarriagewayName
        {
            get { return this._carriageway == DatabaseValue.Carriageway.Forward ? _termService.GetTerminology(TerminologyKey.ForwardAbbreviation) : (this._carriageway == DatabaseValue.Carriageway.Reverse ? _termService.GetTerminology(TerminologyKey.ReverseAbbreviation) : string.Empty); }
        }

        /// <summary>
        /// The carriageway is shown only for linear asset types on roads that have chainages in
        /// both directions.
        /// </summary>
        public bool CarriagewayDisplayed => this.AssetType?.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear && this._contractRoadHasBothDirections;

        /// <summary>
        /// A plain property with no change notification, set once in Initialize.
        /// </summary>
        public bool CanCreateTimesheets { get; set; }

        /// <summary>
        /// Editors always see the photo section; other users see it only when photos exist.
        /// </summary>
        public bool ShowPhotos => CanEditTask || HasPhotos;

        /// <summary>
        /// Setting the start date changes TaskStatus, so everything derived from the status or the
        /// start date is re-raised.
        /// </summary>
        public DateTime? ActualStart
        {
            get { return this._actualStart; }
            set
            {
                SetProperty(ref _actualStart, value);
                RaisePropertyChanged(() => TaskStatus);
                RaisePropertyChanged(() => TaskStatusName);
                RaisePropertyChanged(() => TaskStatusDescription);
                RaisePropertyChanged(() => TaskStatusDescriptionColour);
                RaisePropertyChanged(() => ChangeStatusButtonText);
                RaisePropertyChanged(() => ChangeStatusButtonVisible);
                RaisePropertyChanged(() => StartDateVisible);
                RaisePropertyChanged(() => StartDateLongString);
                RaisePropertyChanged(() => StartDateShortString);
                RaisePropertyChanged(() => SaveButtonVisible);
                RaisePropertyChanged(() => ButtonsVisible);
                RaisePropertyChanged(() => StartFinishVisible);
                RaisePropertyChanged(() => CommentsDisabled);
            }
        }

        /// <summary>
        /// Setting the finish date changes TaskStatus, so everything derived from the status or the
        /// finish date is re-raised.
        /// </summary>
        public DateTime? ActualFinish
        {
            get { return this._actualFinish; }
            set
            {
                SetProperty(ref _actualFinish, value);
                RaisePropertyChanged(() => TaskStatus);
                RaisePropertyChanged(() => TaskStatusName);
                RaisePropertyChanged(() => TaskStatusDescription);
                RaisePropertyChanged(() => TaskStatusDescriptionColour);
                RaisePropertyChanged(() => ChangeStatusButtonText);
                RaisePropertyChanged(() => ChangeStatusButtonVisible);
                RaisePropertyChanged(() => FinishDateVisible);
                RaisePropertyChanged(() => FinishDateLongString);
                RaisePropertyChanged(() => FinishDateShortString);
                RaisePropertyChanged(() => SaveButtonVisible);
                RaisePropertyChanged(() => ButtonsVisible);
                RaisePropertyChanged(() => StartFinishVisible);
                RaisePropertyChanged(() => CommentsDisabled);
            }
        }

        public string TaskName
        {
            get { return this._taskName; }
            set
            {
                SetProperty(ref _taskName, value);
            }
        }

        public string TaskDescription
        {
            get { return this._taskDescription; }
            set
            {
                SetProperty(ref _taskDescription, value);
                RaisePropertyChanged(() => TaskDescriptionVisible);
            }
        }

        public bool TaskDescriptionVisible => !string.IsNullOrWhiteSpace(this.TaskDescription);

        /// <summary>
        /// Derived only from the two dates. No start means NotStarted even when a finish exists, a
        /// start without a finish is InProgress, and both dates together mean Complete.
        /// </summary>
        public ViewLogic.Enumerations.CapitalWorkTaskStatus TaskStatus
        {
            get
            {
                if (ActualStart == null)
                {
                    return ViewLogic.Enumerations.CapitalWorkTaskStatus.NotStarted;
                }
                else if (ActualFinish == null)
                {
                    return ViewLogic.Enumerations.CapitalWorkTaskStatus.InProgress;
                }

                return ViewLogic.Enumerations.CapitalWorkTaskStatus.Complete;
            }
        }

        public string TaskStatusName
        {
            get
            {
                switch (this.TaskStatus)
                {
                    case ViewLogic.Enumerations.CapitalWorkTaskStatus.NotStarted:
                        return "SCHEDULED";
                    case ViewLogic.Enumerations.CapitalWorkTaskStatus.InProgress:
                        return "IN PROGRESS";
                    case ViewLogic.Enumerations.CapitalWorkTaskStatus.Complete:
                        return "COMPLETE";
                    default:
                        return string.Empty;
                }
            }
        }

        public string TaskStatusDescription
        {
            get
            {
                switch (this.TaskStatus)
                {
                    case ViewLogic.Enumerations.CapitalWorkTaskStatus.NotStarted:
                        return "This task not yet commenced";
                    case ViewLogic.Enumerations.CapitalWorkTaskStatus.InProgress:
                        return "This task is currently in progress";
                    case ViewLogic.Enumerations.CapitalWorkTaskStatus.Complete:
                        return "This task has been completed";
                    default:
                        return string.Empty;
                }
            }
        }

        public Color? TaskStatusDescriptionColour
        {
            get
            {
                switch (this.TaskStatus)
                {
                    case ViewLogic.Enumerations.CapitalWorkTaskStatus.NotStarted:
                        return Colour.TaskNotStarted;
                    case ViewLogic.Enumerations.CapitalWorkTaskStatus.InProgress:
                        return Colour.TaskInProgress;
                    case ViewLogic.Enumerations.CapitalWorkTaskStatus.Complete:
                        return Colour.NormeTixGreen;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// A completed task has no further step, so its button text is empty and
        /// ChangeStatusButtonVisible is false.
        /// </summary>
        public string ChangeStatusButtonText
        {
            get
            {
                switch (this.TaskStatus)
                {
                    case ViewLogic.Enumerations.CapitalWorkTaskStatus.NotStarted:
                        return "START NOW";
                    case ViewLogic.Enumerations.CapitalWorkTaskStatus.InProgress:
                        return "COMPLETE";
                    default:
                        return string.Empty;
                }
            }
        }

        public bool ChangeStatusButtonVisible
        {
            get
            {
                return this.TaskStatus == ViewLogic.Enumerations.CapitalWorkTaskStatus.Complete ? false : true;
            }
        }

        public bool StartDateVisible => this.TaskStatus == ViewLogic.Enumerations.CapitalWorkTaskStatus.NotStarted ? false : true;

        /// <summary>
        /// With no start date this reads "Started " followed by nothing. StartDateVisible is false
        /// in that case.
        /// </summary>
        public string StartDateLongString => $"Started " + (this.ActualStart?.ToString("d MMM yyyy"));

        public string StartDateShortString => this.ActualStart?.ToString("dd/MM/yyyy");

        public bool FinishDateVisible => this.TaskStatus == ViewLogic.Enumerations.CapitalWorkTaskStatus.Complete ? true : false;

        /// <summary>
        /// The elapsed time is the finish minus the start in Unix time, formatted by
        /// GetTimeSpanString at Day accuracy. A missing date counts as 0, so a finish without a
        /// start yields the whole Unix time.
        /// </summary>
        public string FinishDateLongString
        {
            get
            {
                string result1 = this.ActualFinish?.ToString("d MMM yyyy");
                var finishUnix = NormeTix.Extras.TimeUtility.UnixTimeFromDate(this.ActualFinish);
                var startUnix = NormeTix.Extras.TimeUtility.UnixTimeFromDate(this.ActualStart);
                string result2 = TimeUtility.GetTimeSpanString((finishUnix ?? 0) - (startUnix ?? 0), TimeUtility.TimeSpanStringAccuracy.Day, 2);

                return $"Finished " + result1 + $" ({result2})";
            }
        }

        public string FinishDateShortString => this.ActualFinish?.ToString("dd/MM/yyyy");

        public int? LinkedJobId
        {
            get { return this._linkedJobId; }
            set { SetProperty(ref _linkedJobId, value); }
        }

        /// <summary>
        /// Saving is offered while the task is in progress, or before it starts when there are
        /// field groups to fill in. A completed task has no save button.
        /// </summary>
        public bool SaveButtonVisible
        {
            get
            {
                return this.TaskStatus == ViewLogic.Enumerations.CapitalWorkTaskStatus.InProgress || (this.TaskStatus == ViewLogic.Enumerations.CapitalWorkTaskStatus.NotStarted && !TaskGroups.IsNullOrEmpty());
            }
        }

        /// <summary>
        /// Without edit permission no action button shows, whatever the status.
        /// </summary>
        public bool ButtonsVisible => (SaveButtonVisible || ChangeStatusButtonVisible) && CanEditTask;

        public bool StartFinishVisible => StartDateVisible || FinishDateVisible;

        /// <summary>
        /// Comments lock once the task is complete or when the user lacks edit permission.
        /// </summary>
        public bool CommentsDisabled
        {
            get { return TaskStatus == ViewLogic.Enumerations.CapitalWorkTaskStatus.Complete || !CanEditTask; }
        }

        public string AssignedToUserName
        {
            get { return this._assignedToUserName; }
            set { SetProperty(ref _assignedToUserName, value); }
        }

        public string EstimatedQuantityAndUnit
        {
            get { return this._estimatedQuantityAndUnit; }
            set
            {
                SetProperty(ref _estimatedQuantityAndUnit, value);
                RaisePropertyChanged(() => ShowEstimatedQuantity);
            }
        }
        /// <summary>
        /// Initialize leaves this null when the task has no estimated quantity, which hides the
        /// row.
        /// </summary>
        public bool ShowEstimatedQuantity => this.EstimatedQuantityAndUnit != null;

        public string ActualQuantityAndUnit
        {
            get { return this._actualQuantityAndUnit; }
            set
            {
                SetProperty(ref _actualQuantityAndUnit, value);
                RaisePropertyChanged(() => ShowActualQuantity);
            }
        }

        public bool ShowActualQuantity => this.ActualQuantityAndUnit != null;

        public List<TimesheetTypeWithCompany> TimesheetTypes { get; set; }

        public decimal? CompletedQuantity
        {
            get { return this._completedQuantity; }
            set { SetProperty(ref _completedQuantity, value); }
        }

        public bool BothDirections
        {
            get
            {
                return _bothDirections;
            }

            set
            {
                SetProperty(ref _bothDirections, value);
            }
        }

        public bool InitializeCompleted
        {
            get { return this._initializeCompleted; }
            set { SetProperty(ref _initializeCompleted, value); }
        }

        public bool HasEditableFields
        {
            get
            {
                return this._hasEditableFields;
            }

            set
            {
                SetProperty(ref _hasEditableFields, value);
            }
        }

        /// <summary>
        /// Set by Validate and cleared by field edits. Neither index raises a change notification.
        /// </summary>
        public int? InvalidTaskGroupIndex { get; set; }

        public int? InvalidTaskIndex { get; set; }

        public string InvalidMessage
        {
            get
            {
                return this._invalidMessage;
            }

            set
            {
                SetProperty(ref _invalidMessage, value);
            }
        }

        /// <summary>
        /// Set to true only by a failed Validate. Any field edit or group expand or collapse sets
        /// it back to false.
        /// </summary>
        public bool InvalidDisplayed
        {
            get
            {
                return this._invalidDisplayed;
            }

            set
            {
                SetProperty(ref _invalidDisplayed, value);
            }
        }

        /// <summary>
        /// The constructor's CollectionChanged handler stays on the collection it was attached to.
        /// </summary>
        public ThreadSafeObservableCollection<TaskGroupViewModel> TaskGroups
        {
            get { return this._taskGroups; }
            set { SetProperty(ref _taskGroups, value); }
        }

        /// <summary>
        /// Raised by hand after loading, because a change in the collection count is not observed
        /// here.
        /// </summary>
        public bool ShowExpandCollapseAll => this.TaskGroups.Count > 1;

        public bool TasksVisible => this.TaskGroups.Any();

        /// <summary>
        /// Tells listeners which parts changed. Each instance raised in this class sets exactly one
        /// flag.
        /// </summary>
        public class TaskChangedEventArgs
        {
            public bool CommentsChanged { get; set; }
            public bool StatusChanged { get; set; }
        }

        /// <summary>
        /// Reads the stored finish time on _task, not the ActualFinish property. ChangeStatus sets
        /// both together.
        /// </summary>
        public bool Completed => this._task.ActualFinish.HasValue;

        private bool _tasksAllExpanded = true;
        /// <summary>
        /// Pushes the value onto every group before storing it. Each group is set even when the
        /// stored flag already matches.
        /// </summary>
        public bool TasksAllExpanded
        {
            get { return _tasksAllExpanded; }
            set
            {
                foreach (TaskGroupViewModel tgvm in this.TaskGroups)
                {
                    tgvm.Expanded = value;
                }

                SetProperty(ref _tasksAllExpanded, value);
                RaisePropertyChanged(() => ExpandCollapseAllLabel);
            }
        }

        public string ExpandCollapseAllLabel
        {
            get { return this.TasksAllExpanded ? "Collapse All" : "Expand All"; }
        }

        /// <summary>
        /// Each execution flips between expanding and collapsing all groups, and the button label
        /// follows through ExpandCollapseAllLabel.
        /// </summary>
        public ICommand ExpandCollapseAllTaskGroupsCommand => new MvxCommand(() => { this.TasksAllExpanded = !this.TasksAllExpanded; });

        public Action<Action<AssetTypeGroupedByName>> SelectAssetTypeForJob { get; set; }

        /// <summary>
        /// ITasksHandler flags: task rows show clear and photo buttons but no job button, and
        /// notify-expert is off.
        /// </summary>
        public bool TasksShowClearButton => true;

        public bool TasksShowPhotoButton => true;

        public bool TasksShowJobButton => false;

        public bool TasksEnableNotifyExpert => false;
    }
}
