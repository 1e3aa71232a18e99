/*
 * Shows a record's current workflow status and the statuses it can move to, and keeps the moves
 * made until they are saved. Prepare stores the arguments; Initialize resolves the workflow id
 * from a contract setting, loads its active items and user movements, drops movements the user
 * lacks permission for, and sets the current status from the newest unsaved or saved history, or
 * from a default item. ReloadToWorkflowItems turns the movements out of the current status into
 * tappable items. A tap goes through WorkflowItemSelected, which may prompt for a comment or
 * reference item, appends an unsaved history and raises Changed. Undo removes the last unsaved
 * move, and SaveChangesWithDefaults adds default histories, stores every unsaved one under a
 * semaphore and marks histories for items no longer in the workflow as deleted.
 */
using Acr.UserDialogs;
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using AutoMapper.Internal;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Pluralize.NET;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using static NormeTix.DatabaseValue;

namespace NormeTix.ViewModels
{
    public class WorkflowViewModel : MvxViewModel<WorkflowViewModelArguments, WorkflowViewModelResult>
    {
        /// <summary>
        /// Setting names held as strings; LoadWorkflow looks up whichever name arrives in the
        /// ContractSetting argument and parses its value as the workflow id.
        /// </summary>
        public static class WorkflowContractSetting
        {
            /// <summary>
            /// Type: Int - WritableRepository.Workflow.Id
            /// Scope: Company Level (A capital work has no contract)
            /// Usage: The capital work workflow
            /// </summary>
            public static string CapitalWorkWorkflowId = "CapitalWorkWorkflowId";
            /// <summary>
            /// Type: Int - WritableRepository.Workflow.Id
            /// Scope: Company Level (A capital work has no contract)
            /// Usage: The capital work task workflow
            /// </summary>
            public static string CapitalWorkTaskWorkflowId = "CapitalWorkTaskWorkflowId";
            /// <summary>
            /// Type: Int - WritableRepository.Workflow.Id
            /// Scope: Contract Level
            /// Usage: Workflow ID for Job.InspectionType
            /// </summary>
            public static string WorkflowIDForInspectionType = "WorkflowIDforInspectionType";
            /// <summary>
            /// Type: Int - WritableRepository.Workflow.Id
            /// Scope: Contract Level
            /// Usage: Workflow ID for Job.JobType
            /// </summary>
            public static string WorkflowIDForJobType = "WorkflowIDForJobType";
        }

        /// <summary>
        /// Setting names for the starting item; DefaultFromWorkflowItem looks up the name given in
        /// DefaultItemSetting and parses its value as a workflow item id.
        /// </summary>
        public static class WorkflowDefaultItemSetting
        {
            /// <summary>
            /// Type: Int - WritableRepository.WorkflowItem.Id
            /// Scope: Company Level (A capital work has no contract)
            /// Usage: The initial capital work workflow item for a newly added capital work
            /// </summary>
            public static string CapitalWork = "DefaultInitialWorkflowItemID_CapitalWork";
            /// <summary>
            /// Type: Int - WritableRepository.WorkflowItem.Id
            /// Scope: Company Level (A capital work has no contract)
            /// Usage: The initial capital work task workflow item for a newly added capital work task
            /// </summary>
            public static string CapitalWorkTask = "DefaultInitialWorkflowItemID_CapitalWorkTask";
            /// <summary>
            /// Type: Int - WritableRepository.WorkflowItem.Id
            /// Scope: Contract Level
            /// Usage: The initial workflow item for a newly added job with job.InspectionType
            /// </summary>
            public static string ForInspectionType = "DefaultInitialWorkflowItemID_InspectionType";
            /// <summary>
            /// Type: Int - WritableRepository.WorkflowItem.Id
            /// Scope: Contract Level
            /// Usage: The initial workflow item for a newly added job with job.JobType
            /// </summary>
            public static string ForJobType = "DefaultInitialWorkflowItemID_JobType";
        }

        private readonly IReadableRepositoryAsync<ContractSetting> _contractSettingRepository;
        readonly ILocationTrackingService _locationTrackingService;
        readonly IPermissionsService _permissionsService;
        readonly IReadableRepositoryAsync<ReferenceItem> _referenceItemRepository;
        readonly ITerminologyService _termService;
        readonly IUserDialogs _userDialogs;
        readonly IReadableRepositoryAsync<WorkflowDefault> _workflowDefaultRepository;
        readonly IReadableRepositoryAsync<WorkflowItemDefaultMovement> _workflowItemDefaultMovementRepository;
        readonly IWorkflowItemHistoryService _workflowItemHistoryService;
        readonly IReadableRepositoryAsync<WorkflowItemMovement> _workflowItemMovementRepository;
        readonly IReadableRepositoryAsync<WorkflowItem> _workflowItemRepository;
        readonly IReadableRepositoryAsync<Workflow> _workflowRepository;

        /// <summary>
        /// Moves made since the last save, oldest first, the last being the current status. Kept
        /// across Initialize calls unless the workflow id changes, and emptied by a save or by
        /// selecting no status.
        /// </summary>
        readonly List<WorkflowItemHistory> _unsavedItemHistories = new List<WorkflowItemHistory>();
        List<int> _disallowedMovements = new List<int>();
        /// <summary>
        /// Allows one save at a time, so a second call waits until the first has stored and cleared
        /// the unsaved list.
        /// </summary>
        readonly SemaphoreSlim _saveSemaphore = new SemaphoreSlim(1, 1);
        WorkflowViewModelArguments _parameter;
        List<WorkflowItem> _workflowItems;
        List<WorkflowItemMovement> _workflowItemMovements;
        /// <summary>
        /// Stored histories for the record, sorted by status date when loaded; histories stored by
        /// a save are appended here.
        /// </summary>
        List<WorkflowItemHistory> _savedItemHistories;
        /// <summary>
        /// Set when the default item was applied automatically, so that its history entry is not
        /// offered for undo (see UndoVisible).
        /// </summary>
        bool _firstUnsavedItemHistoryIsDefault;

        /// <summary>
        /// Raised after a status change made by a tap or by Undo; the automatic default selection
        /// does not raise it.
        /// </summary>
        public event EventHandler Changed;

        public WorkflowViewModel(IReadableRepositoryAsync<ContractSetting> contractSettingRepository,
            ILocationTrackingService locationTrackingService,
            IPermissionsService permissionsService,
            IReadableRepositoryAsync<ReferenceItem> referenceItemRepository,
            ITerminologyService termService,
            IUserDialogs userDialogs,
            IReadableRepositoryAsync<WorkflowDefault> workflowDefaultRepository,
            IReadableRepositoryAsync<WorkflowItemDefaultMovement> workflowItemDefaultMovementRepository,
            IWorkflowItemHistoryService workflowItemHistoryService,
            IReadableRepositoryAsync<WorkflowItemMovement> workflowItemMovementRepository,
            IReadableRepositoryAsync<WorkflowItem> workflowItemRepository,
            IReadableRepositoryAsync<Workflow> workflowRepository)
        {
            this._contractSettingRepository = contractSettingRepository;
            this._locationTrackingService = locationTrackingService;
            this._permissionsService = permissionsService;
            this._referenceItemRepository = referenceItemRepository;
            this._termService = termService;
            this._userDialogs = userDialogs;
            this._workflowDefaultRepository = workflowDefaultRepository;
            this._workflowItemDefaultMovementRepository = workflowItemDefaultMovementRepository;
            this._workflowItemHistoryService = workflowItemHistoryService;
            this._workflowItemMovementRepository = workflowItemMovementRepository;
            this._workflowItemRepository = workflowItemRepository;
            this._workflowRepository = workflowRepository;
        }

        /// <summary>
        /// Keeps a reference to the arguments object itself; SetEditable later writes CanEdit back
        /// into it.
        /// </summary>
        public override void Prepare(WorkflowViewModelArguments parameter)
        {
            this._parameter = parameter;
        }

        public override async Task Initialize()
        {
            this.Loading = true;
            await base.Initialize();

            // Clear previous items
            _savedItemHistories = null;
            _firstUnsavedItemHistoryIsDefault = false;

            // Captured before LoadWorkflow so a changed workflow can be detected; on a first call
            // the property still holds its default 0.
            var initialWorkflowId = WorkflowId;

            await this.LoadWorkflow();

            // Unsaved moves name items of the previous workflow, so they are dropped when the id
            // changes.
            if (WorkflowId != initialWorkflowId)
            {
                // The workflow has changed
                _unsavedItemHistories.Clear();
            }

            // When workflows are off, Initialized is left as it was and nothing else is loaded.
            if (!this.ContractUsesWorkflows)
            {
                this.Loading = false;
                return; // Go no further
            }

            // Movements are only reloaded when the workflow changes, so the permission filter runs
            // only then; an unchanged workflow keeps the list already filtered.
            if (WorkflowId != initialWorkflowId)
            {
                await this.LoadMovementPermissions();
            }

            await this.LoadCurrentWorkflowItems();

            this.Initialized = true;
            this.Loading = false;
        }

        async Task LoadWorkflow()
        {
            // Workflow
            ContractSetting workflowIdContractSetting = await _contractSettingRepository.FindAsync(
                    cs =>
                    cs.Name == _parameter.ContractSetting
                    && cs.ContractID == _parameter.ContractId
                    && cs.Status == (int)DatabaseValue.Status.Active);

            // Workflows are switched on here only when an active setting with the given name
            // exists for the contract and the workflow is not hidden.
            this.ContractUsesWorkflows = workflowIdContractSetting != null
                && !_parameter.HideWorkflow;

            if (!ContractUsesWorkflows

                // No contract setting
               || workflowIdContractSetting == null

                // Workflow not integer
               || !int.TryParse(workflowIdContractSetting.Value, out int newWorkflowId))
            {
                return; // The default setting leaves workflows disabled
            }

            // An unchanged id keeps the items and movements already loaded, so nothing is queried
            // again.
            if (WorkflowId == newWorkflowId)
            {
                // No change
                return;
            }

            // New workflow
            this.WorkflowId = newWorkflowId;

            // Workflow Items
            this._workflowItems = await _workflowItemRepository.WhereAsync(
                wi => wi.Status == (int)DatabaseValue.Status.Active
                    && wi.WorkflowID == newWorkflowId);

            // Movements are chosen by destination, so each one kept leads into an item of this
            // workflow; a movement with no type counts as a user movement.
            List<int> itemIds = this._workflowItems.ConvertAll(wi => wi._id);

            // Item movements (restricted to transitions)
            _workflowItemMovements = await _workflowItemMovementRepository.WhereAsync(
                wim => wim.Status == (int)DatabaseValue.Status.Active
                    && itemIds.Contains(wim.WorkflowItemToID)
                    && (wim.MovementType == null || (wim.MovementType & (int)DatabaseValue.WorkflowItemMovementType.User) != 0));
        }

        async Task LoadMovementPermissions()
        {
            // Only movements flagged as permission-controlled are checked; all others stay
            // regardless of permissions.
            IEnumerable<WorkflowItemMovement> movementsRequiringPermission = _workflowItemMovements?.Where(
                    wim => ((wim.MovementType ?? 0) & (int)DatabaseValue.WorkflowItemMovementType.PermissionControlled) != 0);

            if (movementsRequiringPermission.IsNullOrEmpty())
            {
                return; // Go no further
            }

            List<Permission> userPermissionList = await _permissionsService.GetAllowedItems(nameof(Workflow), WorkflowId);
            // Only allowed permissions whose action name begins with "Device" are kept, and their
            // values are compared with movement ids further down.
            IEnumerable<Permission> userPermissionListFilteredCurrentItem = userPermissionList?.Where(p => p.ActionName.StartsWith("Device"));
            var userPermissions = userPermissionListFilteredCurrentItem.Where(p => p.Allowed).Select(p => p.Value).ToList();

            // The workflow's company decides whether inter-company permissions apply.
            Workflow workflow = await _workflowRepository.FindAsync(WorkflowId);

            // When the workflow belongs to another company, the inter-company permissions replace the list above.
            if (!userPermissions.IsNullOrEmpty() && workflow.CompanyID != App.CompanyID)
            {
                IEnumerable<IInterCompanyPermission> branches = (await _permissionsService.GetInterCompanyPermissionsForActions(
                    App.CompanyID,
                    _parameter.ContractId,
                    null,
                    (itemIds) => action => itemIds.Contains(action.AclItemID) && userPermissions.Contains(action.Value) && action.Name.StartsWith("Device") && action.Status == (int)DatabaseValue.Status.Active,
                    false,
									nameof(Workflow),
                                    WorkflowId))
                    .Where(p => p.Allowed);
                // The values of the allowed inter-company actions become the permission list; an
                // action matches only when its item is among the supplied ids and its value was
                // already allowed above.
                userPermissions = branches.Select(branch => branch.AclItemActionValue).ToList();
            }

            // Example: permission-controlled movements 10 and 11 with allowed values {10} remove
            // movement 11 and keep 10 along with every movement without the flag.
            IEnumerable<WorkflowItemMovement> disallowedMovements = movementsRequiringPermission.Where(wim => !userPermissions.Contains(wim._id));
            _workflowItemMovements.RemoveAll(wim => disallowedMovements.Contains(wim));
        }

        public async Task LoadCurrentWorkflowItems()
        {
            // A record with neither a source id nor a unique id is new and has no stored history,
            // so it starts with an empty saved list. Its unsaved moves keep the status they set.
            if (!this._parameter.SourceTableId.HasValue && this._parameter.SourceTableUniqueId == null)
            {
                _savedItemHistories = new List<WorkflowItemHistory>();
                if (_unsavedItemHistories.IsNullOrEmpty())
                {
                    this.FromWorkflowItem = null;
                }
            }
            else
            {
                // Load the saved history for this record
                _savedItemHistories = await _workflowItemHistoryService.Repository.WhereAsync(
                    wih => wih.Status == (int)DatabaseValue.Status.Active
                        && wih.SourceTableName == this._parameter.SourceTable
                        && ((wih.SourceTableUniqueID != null && wih.SourceTableUniqueID == _parameter.SourceTableUniqueId)
                            || wih.SourceTableID == _parameter.SourceTableId));

                // Sort by status date; on equal dates, saved (positive) ids come before unsynced (negative) ones
                var sortHelper = Comparer<WorkflowItemHistory>.Create((a, b) =>
                {
                    int result = a.StatusDate.CompareTo(b.StatusDate);

                    if (result == 0)
                    {
                        if (a._id < 0 && b._id > 0)
                        {
                            return 1;
                        }
                        else if (a._id > 0 && b._id < 0)
                        {
                            return -1;
                        }
                        else if (a._id < 0)
                        {
                            // Among unsynced ids the one closer to zero sorts first, so -2 comes
                            // before -5.
                            if (a._id < b._id)
                            {
                                return 1;
                            }
                            else
                            {
                                return -1;
                            }
                        }
                        else
                        {
                            // Among the remaining ids the lower sorts first; an id of 0 falls here
                            // and sorts before positive ids.
                            if (a._id > b._id)
                            {
                                return 1;
                            }
                            else
                            {
                                return -1;
                            }
                        }
                    }

                    return result;
                });
                _savedItemHistories.Sort(sortHelper);

                if (_savedItemHistories.IsNullOrEmpty() && _unsavedItemHistories.IsNullOrEmpty())
                {
                    this.FromWorkflowItem = null;
                }
                else
                {
                    // The current status is the newest unsaved move if there is one, otherwise the
                    // last saved history after sorting.
                    WorkflowItemHistory itemHistory = _unsavedItemHistories.IsNullOrEmpty()
                        ? _savedItemHistories[_savedItemHistories.Count - 1]
                        : _unsavedItemHistories[_unsavedItemHistories.Count - 1];
                    WorkflowItem workflowItem = this._workflowItems.FirstOrDefault(wi => wi._id == itemHistory.WorkflowItemID);

                    if (workflowItem is null)
                    {
                        // The history shows a status that the current workflow doesn't support - return to none
                        _userDialogs.Toast($"The current workflow status is not available in this workflow, the status has been reset");
                        this.FromWorkflowItem = null;
                    }
                    else
                    {
                        // Built without a movement or tap callback, so it shows the status but has
                        // no tap command and asks for nothing.
                        this.FromWorkflowItem = new WorkflowItemViewModel(workflowItem, null, new WorkflowItemViewModelArguments { TapCommand = null }) { Comment = itemHistory.Comment };

                        if (itemHistory.ReferenceItemID.HasValue)
                        {
                            // The stored reference item id is turned back into its display value;
                            // a missing item leaves the value null.
                            ReferenceItem referenceItem = await _referenceItemRepository.FindAsync(itemHistory.ReferenceItemID.Value);
                            this.FromWorkflowItem.SelectedReferenceItemValue = referenceItem?.Value;
                        }
                    }
                }
            }

            // This also covers a status that was reset because its item is not in the workflow.
            if (this.FromWorkflowItem is null)
            {
                // No current status - find the first default workflow item
                await this.DefaultFromWorkflowItem();
            }

            // The list of next statuses is rebuilt for whatever status is now current.
            this.ReloadToWorkflowItems();
        }

        /// <summary>
        /// If no status is set and a default workflow item is specified, set the FromWorkflowItem
        /// </summary>
        /// <returns>A task that represents the asynchronous operation.</returns>
        public async Task DefaultFromWorkflowItem()
        {
            // The default applies only with no status, a setting name and edit rights; a setting
            // value that is missing, not an integer or not an item of this workflow leaves the
            // status empty.
            if (this.FromWorkflowItem == null
                && _parameter.DefaultItemSetting != null
                && this._parameter.CanEdit)
            {
                // No status
                ContractSetting defaultItemIdSetting = await _contractSettingRepository.FindAsync(
                        cs =>
                        cs.Name == this._parameter.DefaultItemSetting
                        && cs.Status == (int)DatabaseValue.Status.Active
                        && cs.ContractID == this._parameter.ContractId);

                if (defaultItemIdSetting?.Value != null && int.TryParse(defaultItemIdSetting.Value, out int defaultItemId))
                {
                    WorkflowItem defaultItem = this._workflowItems.FirstOrDefault(wi => wi._id == defaultItemId);

                    if (defaultItem != null)
                    {
                        // Set before selecting, so UndoVisible already treats the history about to
                        // be added as the default.
                        this._firstUnsavedItemHistoryIsDefault = true;
                        // History is added but Changed is not raised; because this view model has
                        // no movement, no comment or reference prompt appears.
                        await this.WorkflowItemSelected(new WorkflowItemViewModel(defaultItem, null, new WorkflowItemViewModelArguments { TapCommand = null }), true, false);
                    }
                }
            }
        }

        public void SetEditable(bool editable)
        {
            // Writes into the shared arguments so later reloads see the new value; turning editing
            // off empties the list of next statuses.
            this._parameter.CanEdit = editable;
            this.ReloadToWorkflowItems();
        }

        public bool IsEditable()
        {
            return this._parameter?.CanEdit == true;
        }

        public MvxObservableCollection<WorkflowItemViewModel> ToWorkflowItems { get; set; } = new MvxObservableCollection<WorkflowItemViewModel>();
        void ReloadToWorkflowItems()
        {
            // With no movements or no edit rights the next-status list is emptied, and the header
            // visibility is refreshed on both paths.
            if (this._workflowItemMovements.IsNullOrEmpty()
                || !this._parameter.CanEdit)
            {
                ToWorkflowItems.Clear();
                RaisePropertyChanged(() => ToWorkflowItemHeaderVisible);
                return;
            }

            // Keeps the movements out of the current status; with no current status the compared
            // id is null, so only movements whose from id is null can match.
            List<WorkflowItemMovement> movements = _workflowItemMovements
                .Where(wim => wim.WorkflowItemFromID == FromWorkflowItem?.WorkflowItemID)
                .ToList()
                .OrderBy(wim => wim.SortOrder)
                .ToList();

            List<WorkflowItemViewModel> movementWorkflowItems = movements.ConvertAll(wim =>
            {
                WorkflowItem workflowItem = _workflowItems.Find(wi => wi._id == wim.WorkflowItemToID);
                if (workflowItem is null) return null;

                // Each option carries its movement, which decides the comment and reference
                // prompts, and its tap records history and raises Changed.
                return new WorkflowItemViewModel(workflowItem, wim, new WorkflowItemViewModelArguments
                {
                    TapCommand = (wivm) => WorkflowItemSelected(wivm, true, true)
                });
            });

            // Movements whose target item is not among the loaded items produced null and are
            // dropped here.
            movementWorkflowItems.RemoveAll(wi => wi is null);

            this.ToWorkflowItems.ReplaceWith(movementWorkflowItems);
            RaisePropertyChanged(() => ToWorkflowItemHeaderVisible);
        }

        private async Task WorkflowItemSelected(WorkflowItemViewModel workflowItem, bool addWorkflowItemHistory, bool raiseChanged)
        {
            // No item means no status: the current status and all unsaved moves are cleared.
            if (workflowItem is null)
            {
                this.FromWorkflowItem = null;
                this._unsavedItemHistories.Clear();
                ReloadToWorkflowItems();
                await RaisePropertyChanged(() => UndoVisible);

                if (raiseChanged)
                {
                    this.Changed?.Invoke(this, new EventArgs());
                }

                return; // Go no further
            }

            string comment = null;
            string referenceItemValue = null;

            if (addWorkflowItemHistory)
            {
                int? referenceItemId = null;

                // Cancelling the prompt leaves the status unchanged; an optional comment may be
                // empty, while a required one must contain non-whitespace text.
                if (workflowItem.CommentRequired != DatabaseValue.WorkflowItemMovementComment.NoComment)
                {
                    // Get comment
                    PromptResult result = await _userDialogs.PromptAsync(
                        $"Changing to {workflowItem.Code}, please comment");

                    if (!result.Ok)
                    {
                        return; // Go no further
                    }

                    if (workflowItem.CommentRequired == DatabaseValue.WorkflowItemMovementComment.Required
                        && string.IsNullOrWhiteSpace(result.Text))
                    {
                        await _userDialogs.AlertAsync($"A comment is required when changing to {workflowItem.Code}");
                        return; // Go no further
                    }

                    comment = result.Text;
                }

                // When the movement has a reference list, its active items are offered sorted by
                // sort order then value, with a Cancel entry of id 0.
                if (workflowItem.ReferenceID.HasValue)
                {
                    // Get reference item
                    IEnumerable<ReferenceItem> referenceItems = await _referenceItemRepository.WhereAsync(
                        ri => ri.ReferenceID == workflowItem.ReferenceID
                                && ri.Status == (int)DatabaseValue.Status.Active);

                    IOrderedEnumerable<ReferenceItem> orderedEnumerableReferenceItem = referenceItems
                        ?.OrderBy(ri => ri.SortOrder)
                            .ThenBy(ri => ri.Value);

                    ReferenceItem selectedReferenceItem = await _userDialogs.ActionSheetAsync(
                        $"Changing to {workflowItem.Code}, please select",
                        new ReferenceItem { Value = "Cancel", _id = 0 },
                        null,
                        null,
                        orderedEnumerableReferenceItem.ToArray()
                    );

                    // A null result or the Cancel entry, id 0, aborts without recording anything.
                    if (selectedReferenceItem is null || selectedReferenceItem._id == 0)
                    {
                        return; // Go no further
                    }

                    referenceItemId = selectedReferenceItem._id;
                    referenceItemValue = selectedReferenceItem.Value;
                }

                // Log transition/history
                this.AddWorkflowItemHistory(workflowItem.WorkflowItemID, comment, referenceItemId);
                await RaisePropertyChanged(() => UndoVisible);
            }

            // Set new status
            this.FromWorkflowItem = new WorkflowItemViewModel(
                this._workflowItems.FirstOrDefault(wi => wi._id == workflowItem.WorkflowItemID),
                null,
                new WorkflowItemViewModelArguments { TapCommand = null })
            {
                Comment = comment,
                SelectedReferenceItemValue = referenceItemValue
            };

            // Reload movement options
            this.ReloadToWorkflowItems();

            if (raiseChanged)
            {
                this.Changed?.Invoke(this, new EventArgs());
            }
        }

        void AddWorkflowItemHistory(int workflowItemId, string comment, int? referenceItemId)
        {
            // Each new history gets id 0 and a fresh GUID; a missing source id is stored as 0 and
            // filled in on save, and the coordinates are null when no location is known.
            this._unsavedItemHistories.Add(new WorkflowItemHistory
            {
                _id = 0,
                Status = (int)DatabaseValue.Status.Active,
                UniqueID = Guid.NewGuid().ToString(),
                WorkflowItemID = workflowItemId,
                SourceTableName = _parameter.SourceTable,
                SourceTableID = _parameter.SourceTableId.GetValueOrDefault(),
                StatusDate = DateTime.Now.ToLong(),
                Comment = comment,
                ReferenceItemID = referenceItemId,
                GPSLat = (decimal?)this._locationTrackingService?.CurrentLocation?.Coordinates?.Latitude,
                GPSLong = (decimal?)this._locationTrackingService?.CurrentLocation?.Coordinates?.Longitude,
                SourceTableUniqueID = this._parameter.SourceTableUniqueId
            });
        }

        private async Task Undo()
        {
            if (this._unsavedItemHistories.IsNullOrEmpty())
            {
                return; // Go no further
            }

            // Drops the newest unsaved move; the status then falls back to the previous unsaved
            // move or, when none remain, to the last saved history.
            _unsavedItemHistories.RemoveAt(_unsavedItemHistories.Count - 1);
            var lastHistories = this._unsavedItemHistories.IsNullOrEmpty()
                ? this._savedItemHistories ?? new List<WorkflowItemHistory>()
                : this._unsavedItemHistories;

            // With no history left the status returns to none, which also raises Changed.
            if (lastHistories.IsNullOrEmpty())
            {
                await WorkflowItemSelected(null, false, true);
            }
            else
            {
                WorkflowItemHistory latest = lastHistories[lastHistories.Count - 1];
                WorkflowItem workflowItem = this._workflowItems.FirstOrDefault(wi => wi._id == latest.WorkflowItemID);
                // Re-selects without adding history, so the undo itself is not recorded as a move.
                await WorkflowItemSelected(new WorkflowItemViewModel(workflowItem, null, new WorkflowItemViewModelArguments { TapCommand = null }), false, true);
            }

            await RaisePropertyChanged(() => UndoVisible);
        }

        public async Task SaveChangesWithDefaults(int sourceTableId, DatabaseValue.WorkflowDefaultFor? defaultFor)
        {
            try
            {
                // Waits for any earlier save to finish; the finally block releases the semaphore,
                // including after the early return below.
                await this._saveSemaphore.WaitAsync();

                // Without workflows nothing is stored, not even default histories.
                if (!this.ContractUsesWorkflows)
                {
                    return; // Go no further
                }

                #region Insert movements into our unsaved item histories (this list)
                // Default movements
                this._unsavedItemHistories.AddRange(
                    await _workflowItemHistoryService.GetDefaultWorkflowItemHistories(
                    this._parameter.SourceTable,
                    this._parameter.SourceTableId.GetValueOrDefault(),
                    this._parameter.SourceTableUniqueId,
                    this.WorkflowId,
                    this.FromWorkflowItem?.WorkflowItemID ?? 0,
                    this._workflowItems,
                    defaultFor,
                    this._locationTrackingService?.CurrentLocation));
                #endregion

                #region Save all unsaved items (histories), update our list of all saved (histories)
                // Histories created before the record had an id carry 0 and take the id passed in
                // here; each stored history joins the saved list.
                foreach (WorkflowItemHistory unsaved in this._unsavedItemHistories)
                {
                    if (unsaved.SourceTableID == 0)
                    {
                        unsaved.SourceTableID = sourceTableId;
                    }

                    await _workflowItemHistoryService.Repository.InsertOrUpdateAsync(unsaved);
                    this._savedItemHistories.Add(unsaved);
                }

                // With nothing unsaved, the default flag is cleared so the next move made can be
                // undone.
                this._firstUnsavedItemHistoryIsDefault = false;
                this._unsavedItemHistories.Clear(); // Histories are now saved
                await RaisePropertyChanged(() => UndoVisible);
                #endregion

                #region History Clean-up (fix missed deletions)
                // NOTE: If we delete or change active RefTables e.g. WorkflowItems
                //       or other EnumTableSetting.WorkflowItemID, then future history
                //       queries may fail if they load deleted or inactive items
                foreach (WorkflowItemHistory history in this._savedItemHistories.Where(wih => wih.Status == (int)DatabaseValue.Status.Active))
                {
                    // Example: an active saved history for item 7 while the loaded items are 3, 4
                    // and 5 is marked deleted and stored again.
                    if (!this._workflowItems.Select(wi => wi._id).Contains(history.WorkflowItemID))
                    {
                        history.Status = (int)Status.Deleted;
                        await this._workflowItemHistoryService.Repository.InsertOrUpdateAsync(history);
                    }
                }
                #endregion
            }
            finally
            {
                _saveSemaphore.Release();
            }
        }

        public ICommand UndoCommand
        {
            // A new command is created on each read.
            get => new MvxAsyncCommand(this.Undo);
        }

        /// <summary>
        /// Changed by LoadWorkflow when the setting holds a different integer; Initialize compares
        /// it before and after loading.
        /// </summary>
        public int WorkflowId { get; set; }

        WorkflowItemViewModel _fromWorkflowItem;
        public WorkflowItemViewModel FromWorkflowItem
        {
            get => _fromWorkflowItem;
            set => SetProperty(ref _fromWorkflowItem, value);
        }

        public string FromTitle
        {
            get => $"Current {_termService.GetTerminology(TerminologyKey.WorkflowStatus)}";
        }

        public string NoCurrentStatusText
        {
            get => $"No current {_termService.GetTerminology(TerminologyKey.WorkflowStatus).ToLower()}";
        }

        /// <summary>
        /// Depends on the collection count, so it is raised explicitly after each rebuild of
        /// ToWorkflowItems.
        /// </summary>
        public bool ToWorkflowItemHeaderVisible
        {
            get => this.ToWorkflowItems.Count > 0;
        }

        public bool ContractUsesWorkflows { get; set; }

        bool _loading;
        public bool Loading
        {
            get => _loading;
            set => SetProperty(ref _loading, value);
        }

        bool _initialized;
        public bool Initialized
        {
            get => _initialized;
            set => SetProperty(ref _initialized, value);
        }

        public bool CompletionAllowed
        {
            // A contract without workflows has no status to deny it. With workflows and no current
            // status, the null-conditional gives null, which is not equal to 0, so completion is
            // reported as not allowed. The same applies to NoActionAllowed.
            get => !ContractUsesWorkflows || (_fromWorkflowItem?.Behaviour.GetValueOrDefault() & (int)DatabaseValue.WorkflowItemBehaviour.CompleteDenied) == 0;
        }

        public bool NoActionAllowed
        {
            // Example: a behaviour with the NoActionRequiredDenied bit set gives a non-zero result
            // and so false; a null behaviour on a current item counts as 0 and gives true.
            get => !ContractUsesWorkflows || (_fromWorkflowItem?.Behaviour.GetValueOrDefault() & (int)DatabaseValue.WorkflowItemBehaviour.NoActionRequiredDenied) == 0;
        }

        public bool UndoVisible
        {
            // Example: a default plus one user move gives a count of 2 and shows Undo; the default
            // alone, count 1, hides it; without a default a single move shows it.
            get => !this._firstUnsavedItemHistoryIsDefault && !this._unsavedItemHistories.IsNullOrEmpty()
                || this._firstUnsavedItemHistoryIsDefault && this._unsavedItemHistories.Count > 1;
        }
    }
}
