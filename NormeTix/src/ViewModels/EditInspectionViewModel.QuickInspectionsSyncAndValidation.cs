/*
 * Manages the quick inspections attached to an inspection, keeps local records in step with
 * background sync, and validates the form before saving or completing it. Selecting quick
 * inspections loads their tasks on demand, and each change in selection redraws their locations on
 * the map. Sync is started according to stored settings. Upload messages rewrite any in-memory
 * ids, foreign keys and photo links that still hold a record's old local id, while download
 * messages collect actions for the open inspection. Validation checks the asset fields first, then
 * the main tasks, then each quick inspection's tasks, and stores the first failing field and
 * message in shared properties that the view reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ExifLib;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using static NormeTix.DatabaseValue;
using NormeTix.Models.Composite;

using Inspection = NormeTix.Models.Inspection;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionViewModel :
        MvxViewModel<EditInspectionViewModelArguments>, IInspectionTasksHandler, ITasksHandler, IEditQuickInspectionViewModelParent
    {
        private async Task AddQuickInspectionLocationsToMap()
        {
            // Only checked quick inspections are plotted, so unchecking one drops its location
            // from the layer on the next redraw.
            var selectedQuickInspections = QuickInspections.Where(qi => qi.Selected).ToList();
            var mapItems = await this.CreateAssetMapItemViewModels<InspectionMapItemViewModel>(
                selectedQuickInspections.ToList(), null, DefaultLengthForNewAsset);
            // Each map item shows the status of the parent inspection, not a status of its own.
            mapItems.ForEach(i => i.InspectionStatus = UIInspectionStatus);
            await MapViewModel.SetItemsForKey("QuickInspectionLocations", mapItems, false, false, null, null, true, null);
        }

        /// <summary>
        /// Handles a quick inspection's change in selection: it refreshes the select-all label,
        /// tells listeners, and starts a map redraw that is not awaited so the handler returns at
        /// once.
        /// </summary>
        private void QuickInspection_SelectedChanged(object sender, EventArgs e)
        {
            this.RaisePropertyChanged(() => SelectAllQuickInspectionsText);
            // While SelectAllQuickInspections is looping, the flag is true, so listeners are told
            // not to show a location loading overlay for each item.
            QuickInspectionChanged?.Invoke(this, new QuickInspectionCheckedEventArgs { DisableLocationLoadingOverlay = _disableLocationLoading });
            AddQuickInspectionLocationsToMap().DoNotAwait();
        }

        /// <summary>
        /// Works as a toggle: if any quick inspection is unchecked, it checks all of them; if every
        /// one is already checked, it unchecks them all. The label text is refreshed after either
        /// branch.
        /// </summary>
        private async Task SelectAllQuickInspections()
        {
            _crashReportingService.RecordAction("EditInspectionViewModel - SelectAllQuickInspections",
                nameof(EditInspectionViewModel));

            if (!_quickInspections.IsNullOrEmpty() && _quickInspections.Any(i => !i.Selected))
            {
                // The loading dialog is disposed when the using block ends, so it closes once all
                // task loading has finished.
                using (_userDialogService.Loading("Loading tasks for quick inspections...")) 
                {
                    // Suppresses the location overlay for each Selected change raised inside the
                    // loop, since many items may change at once.
                    _disableLocationLoading = true;
                    foreach (var quickInspection in _quickInspections.Where(i => !i.Selected))
                    {
                        quickInspection.Selected = true;
                        // Tasks are loaded only for quick inspections that have no task groups
                        // yet, so values already entered on earlier selections are kept.
                        if (quickInspection.TaskGroups.IsNullOrEmpty())
                        {
                            // Tasks must be loaded before PopulateTaskValuesFromAsset, which fills
                            // those tasks from the asset's stored values.
                            await quickInspection.LoadTasksAndActionsForInspection(false, true);
                            await quickInspection.PopulateTaskValuesFromAsset(false);
                        }
                    }

                    _disableLocationLoading = false;
                }
            }
            else if (_quickInspections != null)
            {
                foreach (var quickInspection in _quickInspections)
                {
                    quickInspection.Selected = false;
                }
            }

            await RaisePropertyChanged(() => SelectAllQuickInspectionsText);
        }

        /// <summary>
        /// Starts a sync after local data changes, unless the "Sync When Data Updated" setting is
        /// off; the setting defaults to true when it is not stored. waitUntilTrue is passed on to
        /// the sync services unchanged.
        /// </summary>
        private async Task Sync(Func<Task<bool>> waitUntilTrue = null)
        {
            var syncDataUpdated = await _dbSettingService.GetBooleanValue("Sync When Data Updated", true);
            if (!syncDataUpdated)
                return;

            var syncDuringInspectionsUploadOrFullSync = await _dbSettingService.GetIntValue("Sync during inspections");
            // Setting 1 downloads the Notification table and then uploads, 2 runs a full sync, and
            // any other value only uploads.
            switch (syncDuringInspectionsUploadOrFullSync)
            {
                case 1: //Upload and download notifications
                    // The download and the upload run in order inside one background task, and the
                    // caller does not wait for either.
                    Task.Run(async () =>
                    {
                        await _fullSyncService.DownloadSingleTableAsync(nameof(Notification));
                        await _uploadSyncService.UploadAsync(waitUntilTrue: waitUntilTrue);
                    }).DoNotAwait();
                    break;
                case 2: //Full sync
                    _fullSyncService.Sync(true, true, waitUntilTrue);
                    break;
                default: //Upload
                    _uploadSyncService.Upload(waitUntilTrue: waitUntilTrue);
                    break;
            }
        }

        /// <summary>
        /// Only upload and download record messages are handled; any other message type is ignored.
        /// </summary>
        private void OnSyncMessage(SyncMessage message)
        {
            switch (message.SyncMessageType)
            {
                case SyncMessage.MessageType.RecordUploaded:
                    SyncMessageRecordUploaded(message.RecordUploadDetails);
                    break;
                case SyncMessage.MessageType.RecordDownloaded:
                    SyncMessageRecordDownloaded(message.RecordDownloadDetails);
                    break;
            }
        }

        /// <summary>
        /// When the server gives an uploaded record a new id, this rewrites every copy of the old
        /// id held in memory, so later saves link to the server record. If the ids match, nothing
        /// changed and the method stops; a null message also stops here, because both sides are
        /// null.
        /// </summary>
        private void SyncMessageRecordUploaded(SyncMessage.SyncRecordUpload e)
        {
            if (e?.OriginalId == e?.NewId)
                return;

            // Uploads of the five core tables are logged as breadcrumbs with their old and new ids
            // for crash reports. Every other table is remapped without logging.
            if (new List<string>
            {
                nameof(InspectionGroup),
                nameof(Inspection),
                nameof(InspectionAction),
                nameof(Job),
                nameof(Asset)
            }.Contains(e?.Item?.TableName))
            {
                _crashReportingService.RecordAction(
                    $"{nameof(EditInspectionViewModel)} - {nameof(SyncMessageRecordUploaded)} - {e?.Item?.TableName}, {e?.OriginalId}, {e?.NewId}",
                    new List<string> { nameof(EditInspectionViewModel), nameof(OnSyncMessage) });
            }

            switch (e?.Item)
            {
                case Models.Asset _:
                    if (Inspection?.AssetID == e.OriginalId)
                        Inspection.AssetID = e.NewId;
                    break;
                case ContractRoad _:
                    if (Inspection?.ContractRoadID == e.OriginalId)
                        Inspection.ContractRoadID = e.NewId;
                    
                    if (SelectedAsset?.ContractRoadID == e.OriginalId)
                        SelectedAsset.ContractRoadID = e.NewId;
                    break;
                case Inspection _:
                    // The current inspection is added to its children so that the five id fields
                    // below are rewritten in one pass. For example, a child whose
                    // ParentInspectionID held the old id now points to the new id.
                    var inspections = new List<Inspection>(ChildInspections) { Inspection };

                    inspections.Where(i => i._id == e.OriginalId).AsParallel()
                        .ForAll(i => { i._id = e.NewId; });
                    inspections.Where(i => i.EntireRoadInspectionID == e.OriginalId).AsParallel()
                        .ForAll(i => { i.EntireRoadInspectionID = e.NewId; });
                    inspections.Where(i => i.OtherDirectionInspectionID == e.OriginalId).AsParallel()
                        .ForAll(i => { i.OtherDirectionInspectionID = e.NewId; });
                    inspections.Where(i => i.QuickInspectionParentID == e.OriginalId).AsParallel()
                        .ForAll(i => { i.QuickInspectionParentID = e.NewId; });
                    inspections.Where(i => i.ParentInspectionID == e.OriginalId).AsParallel()
                        .ForAll(i => { i.ParentInspectionID = e.NewId; });
                    // The parent source id is remapped only when it refers to the Inspection
                    // table, because ids from other tables could hold the same value.
                    if (e.OriginalId == ParentSourceTableID && ParentSourceTableName == nameof(Inspection))
                        ParentSourceTableID = e.NewId;
                    // A renumbered surveillance parent is reloaded through
                    // SetSurveillanceParentInspection rather than just having its id reassigned;
                    // the call is not awaited.
                    if (e.OriginalId == SurveillanceParentInspectionID)
                        SetSurveillanceParentInspection(e.NewId).DoNotAwait();

                    // Only top-level tasks whose own action, or one of whose direct child actions,
                    // belongs to the old inspection are walked. Within those subtrees, the update
                    // changes only actions whose OwnerID matches.
                    if (!_taskGroups.IsNullOrEmpty())
                        _taskGroups.AsParallel().ForAll(taskGroup =>
                            UpdateInspectionActions(
                                taskGroup.Tasks.Where(task =>
                                    task.Action?.OwnerID == e.OriginalId
                                    || task.ChildTasks != null &&
                                    task.ChildTasks.Any(childTask => childTask.Action?.OwnerID == e.OriginalId)).ToList(),
                                task => { if (task.Action?.OwnerID == e.OriginalId) task.Action.OwnerID = e.NewId; }));

                    if (!_jobs.IsNullOrEmpty())
                        _jobs.Where(job => job.InspectionID == e.OriginalId).AsParallel()
                            .ForAll(job => { job.InspectionID = e.NewId; });
                    
                    if (!_photos.IsNullOrEmpty())
                        _photos
                            .Where(p => p.SourceTableName == nameof(Inspection) && p.SourceTableID == e.OriginalId).AsParallel()
                            .ForAll(p => { p.SourceTableID = e.NewId; });
                    
                    // The header text shows the inspection's id, so it is refreshed when the
                    // current inspection is the one that was renumbered.
                    if (Inspection._id == e.NewId)
                        this.RaisePropertyChanged(() => InspectionHeaderText);

                    break;
                case InspectionAction _:
                    // Every task tree is walked, because any action in it may be the one
                    // renumbered; jobs and photos that point to that action are updated after it.
                    if (!_taskGroups.IsNullOrEmpty())
                        _taskGroups.AsParallel().ForAll(taskGroup =>
                            UpdateInspectionActions(taskGroup.Tasks, task => { if (task.Action?._id == e.OriginalId) task.Action._id = e.NewId; }));

                    if (!_jobs.IsNullOrEmpty())
                        _jobs.Where(job => job.InspectionActionID == e.OriginalId).AsParallel()
                            .ForAll(job => { job.InspectionActionID = e.NewId; });

                    if (!_photos.IsNullOrEmpty())
                        _photos
                            .Where(p => p.SourceTableName == nameof(InspectionAction) &&
                                        p.SourceTableID == e.OriginalId).AsParallel()
                            .ForAll(p => { p.SourceTableID = e.NewId; });
                    break;
                case InspectionGroup _:
                    if (_inspectionGroup != null && e.OriginalId == _inspectionGroup._id)
                        _inspectionGroup._id = e.NewId;
                    if (Inspection != null && e.OriginalId == Inspection.InspectionGroupID)
                        Inspection.InspectionGroupID = e.NewId;
                    if (!ChildInspections.IsNullOrEmpty())
                        ChildInspections.Where(inspection => inspection.InspectionGroupID == e.OriginalId).AsParallel()
                            .ForAll(inspection => { inspection.InspectionGroupID = e.NewId; });
                    break;
                case Job _:
                    // Actions raised as jobs keep the job's id in ActionJobID, so these are
                    // renumbered along with the view model's own JobID.
                    if (!_taskGroups.IsNullOrEmpty())
                        _taskGroups.AsParallel().ForAll(taskGroup =>
                            UpdateInspectionActions(taskGroup.Tasks, task => { if (task.Action?.ActionJobID == e.OriginalId) task.Action.ActionJobID = e.NewId; }));
                    
                    if (JobID == e.OriginalId)
                        JobID = e.NewId;
                    break;
            }
        }

        /// <summary>
        /// Walks the task tree recursively and applies the change to each task's action: its owner
        /// moved to a new inspection id, its own id or its job id renumbered after an upload.
        /// Sibling tasks are handled in parallel, so each task must own its own action object.
        /// </summary>
        private void UpdateInspectionActions(List<TaskViewModel> tasks, Action<TaskViewModel> update)
        {
            if (tasks.IsNullOrEmpty()) return;
            
            tasks.AsParallel().ForAll(task =>
            {
                update(task);

                if(!task.ChildTasks.IsNullOrEmpty())
                {
                    UpdateInspectionActions(task.ChildTasks, update);
                }
            });
        }

        /// <summary>
        /// Collects downloaded inspection actions that belong to the open inspection in
        /// _downloadedInspectionActions. Actions for other inspections, and every other table, are
        /// ignored.
        /// </summary>
        private void SyncMessageRecordDownloaded(SyncMessage.SyncRecordDownload download)
        {
            if (download?.Item?.TableName == nameof(InspectionAction))
            {
                if ((download.Item as InspectionAction)?.InspectionID != Inspection?._id)
                    return;
                
                if (download.Item is InspectionAction inspectionAction)
                {
                    _downloadedInspectionActions.Add(inspectionAction);
                }
            }
        }

        /// <summary>
        /// Removes each registered message handler; call it when the view model is left so sync
        /// messages stop reaching it.
        /// </summary>
        public void Deregister() => _handlers.ForEach(handler => handler.RemoveHandler());

        /// <summary>
        /// Raises Validated with the result and returns it. A result from a failed task check
        /// replaces the asset result, and InvalidField together with the task indexes tell the view
        /// where to scroll.
        /// </summary>
        private ValidatedEventArgs Validate(bool completingInspection = false, bool validateNumericValues = false)
        {
            //validate asset
            var isValid = ValidateAsset();

            // Tasks are checked when the asset is valid and the inspection is being completed, or
            // whenever numeric values must be validated; in the second case a failed task check
            // replaces an asset failure.
            if ((isValid.Valid && completingInspection) || validateNumericValues) //also validate tasks
            {
                var validation = _taskService.ValidateTasks(_taskGroups, validateNumericValues);

                // A null validation result counts as valid here.
                if (validation?.Valid == false)
                {
                    InvalidField = Field.Tasks;
                    InvalidTaskGroupIndex = validation.InvalidGroupIndex;
                    InvalidTaskIndex = validation.InvalidTaskIndex;
                    isValid = new ValidatedEventArgs { InvalidMessage = validation.InvalidMessage, Valid = false };
                }
                else
                {
                    // Quick inspection tasks are checked only after the main tasks pass. Every
                    // quick inspection in the list is checked, selected or not, and the loop stops
                    // at the first failure.
                    foreach (var quickInspection in QuickInspections)
                    {
                        validation = _taskService.ValidateTasks(quickInspection.TaskGroups, validateNumericValues);
                        if (validation?.Valid == false)
                        {
                            InvalidField = Field.QuickInspections;
                            InvalidQuickInspection = quickInspection;
                            InvalidTaskGroupIndex = validation.InvalidGroupIndex;
                            InvalidTaskIndex = validation.InvalidTaskIndex;
                            isValid = new ValidatedEventArgs { InvalidMessage = validation.InvalidMessage, Valid = false };
                            break;
                        }
                    }
                }
            }

            Validated?.Invoke(this, isValid);

            return isValid;
        }

        /// <summary>
        /// Returns valid with no further checks when there is no asset type. Otherwise each check
        /// below is joined with &amp;&amp;, so the first failure records its field and message and
        /// the later checks are skipped.
        /// </summary>
        private ValidatedEventArgs ValidateAsset()
        {
            var isValid = new ValidatedEventArgs { Valid = true };
            if (AssetType != null)
            {
                var validAsset = ValidateField(SelectedAsset, Field.Asset, "Please select an asset");

                var distancePast = _termService.GetTerminology(TerminologyKey.DistancePast);
                var chainage = _termService.GetTerminology(TerminologyKey.Chainage);

                // Fields that are hidden in the form are not required: when a visibility flag is
                // false, its check passes.
                validAsset = validAsset && (!DirectionVisible || ValidateField(Direction, Field.Direction, "Please select a carriageway"));

                validAsset = validAsset && (!PointsVisible || ValidateField(SelectedStartPoint, Field.StartPoint, "Please select a Start " + _termService.GetTerminology(TerminologyKey.Point)));
                validAsset = validAsset && (!PointsVisible || ValidateField(StartDistancePast, Field.StartDistancePast, $"Please enter a Start {distancePast.ToLower()}"));
                validAsset = validAsset && (!PointsVisible || ValidateField(ChainageFrom, Field.ChainageFrom, $"Please enter a {chainage.ToLower()} from"));

                if (ShowEndLocation)
                {
                    validAsset = validAsset && (!PointsVisible || ValidateField(SelectedEndPoint, Field.EndPoint, "Please select an End " + _termService.GetTerminology(TerminologyKey.Point)));
                    validAsset = validAsset && (!PointsVisible || ValidateField(EndDistancePast, Field.EndDistancePast, $"Please enter an End {distancePast.ToLower()}"));                    
                    validAsset = validAsset && (!PointsVisible || ValidateField(ChainageTo, Field.ChainageTo, $"Please enter a {chainage.ToLower()} to"));
                    // The order check runs even when points are hidden. It fails when ChainageTo
                    // is at or before ChainageFrom, for example 100 and 100; if either value is
                    // null, the comparison is false and the check passes.
                    validAsset = validAsset
                        && ValidateField(EndDistancePast, Field.EndDistancePast, $"The end {_termService.GetTerminology(TerminologyKey.Point).ToLower()} and {distancePast.ToLower()} must be past the start.", () => ChainageTo <= ChainageFrom);
                }

                if (validAsset)
                {
                    if (AssetType.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear &&
                        SelectedAsset != null && PointsVisible)
                    {
                        // A Forward carriageway uses the asset's forward from and to chainages as
                        // its min and max. Any other direction takes the reverse to chainage as
                        // its min and the reverse from chainage as its max.
                        var contractChainageRange = Direction != Carriageway.Forward
                            ? new ChainageRange
                            {
                                Carriageway = Direction,
                                MinChainage = SelectedAsset.ChainageToReverse,
                                MaxChainage = SelectedAsset.ChainageFromReverse,
                            }
                            : new ChainageRange
                            {
                                Carriageway = Direction,
                                MinChainage = SelectedAsset.ChainageFromForward,
                                MaxChainage = SelectedAsset.ChainageToForward,
                            };

                        // A missing start chainage is tested as -1.
                        if (!contractChainageRange.IsInRange(ChainageFrom ?? -1))
                        {
                            validAsset = false;
                            InvalidField = Field.StartDistancePast;
                            InvalidMessage =
                                $"Please enter a {distancePast.ToLower()} that falls within the {_termService.GetTerminology(TerminologyKey.Contract)} boundaries";
                        }
                    }
                }

                if (validAsset)
                {
                    if (!ApplicableCouncilChainageRanges.IsNullOrEmpty())
                    {
                        if (AssetType.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear && PointsVisible)
                        {
                            var inCouncilRange = false;

                            // The start chainage needs to fall inside only one of the applicable
                            // council ranges to pass.
                            foreach (var year in ApplicableCouncilChainageRanges)
                            {
                                if (year.IsInRange(ChainageFrom ?? -1))
                                {
                                    inCouncilRange = true;
                                    break;
                                }
                            }

                            if (!inCouncilRange)
                            {
                                validAsset = false;
                                InvalidField = Field.StartDistancePast;
                                InvalidMessage = $"Please enter a {distancePast.ToLower()} that falls within the {_termService.GetTerminology(TerminologyKey.Council)} boundaries";
                            }
                        }
                    }
                }

                // The message comes from the shared InvalidMessage property, which the failing
                // check set.
                isValid.Valid &= validAsset;
                if (!validAsset)
                    isValid.InvalidMessage = InvalidMessage;
            }

            return isValid;
        }

        /// <summary>
        /// Returns false and records the field and message when invalidCheck is true; by default,
        /// invalidCheck tests the value for null. For a value type that cannot be null, the default
        /// check never fails.
        /// </summary>
        private bool ValidateField<T>(
            T field, 
            Field invalidField, 
            string invalidMessage, 
            Func<bool> invalidCheck = null)
        {
            invalidCheck = invalidCheck ?? (() => field == null);

            if (invalidCheck())
            {
                InvalidField = invalidField;
                InvalidMessage = invalidMessage;
                return false;
            }
            
            // A pass clears the stored error only if that error belongs to this field, so an error
            // recorded by a different field remains.
            if (InvalidField == invalidField)
            {
                InvalidField = null;
                InvalidMessage = null;
            }

            return true;
        }
    }
}
