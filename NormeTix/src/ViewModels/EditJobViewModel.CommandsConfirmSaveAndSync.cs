/*
 * Provides the commands behind the job editor's save, complete, no-action, confirm and cancel
 * buttons, plus permission flags that refresh the bindings that depend on them. The save buttons
 * pass a SaveMode to CheckRequirementsAndGoToConfirm. ConfirmSaveCommand then calls ConfirmSave,
 * which validates the assignment and the child-job quantity and repairs zero or null critical job
 * fields from the current selections. It then either opens the timesheet screen with PerformSave
 * and PerformClose as callbacks, or calls them directly. The sync handlers swap server-issued ids
 * into in-memory records after an upload and collect downloaded job actions that belong to this
 * job.
 */
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.ViewModels;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using static NormeTix.DatabaseValue;
using NormeTix.LocalModels;
using Plugin.SecureStorage;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        #region Properties

        /// <summary>
        /// Each command property builds a new command on every read. This one runs the action
        /// stored by the last failed validation, such as the one ValidateChildJobQuantity stores to
        /// set the child job quantity to its rounded value.
        /// </summary>
        public ICommand InvalidTapCommand => new MvxCommand(() =>
        {
            InvalidTapAction?.Invoke();
        });

        /// <summary>
        /// Both CancelCommand and ConfirmCancelCommand run ConfirmCancel, so the two buttons reset
        /// the same state.
        /// </summary>
        public ICommand CancelCommand => new MvxCommand(ConfirmCancel);

        public ICommand TogglePriorityHistoryCommand => new MvxCommand(() =>
        {
            ShowingPriorityHistory = !ShowingPriorityHistory;
        });

        public ICommand ToggleCommentHistoryCommand => new MvxCommand(() =>
        {
            ShowingCommentHistory = !ShowingCommentHistory;
        });

        public ICommand NoActionCommand => new MvxAsyncCommand(async () =>
        {
            await CheckRequirementsAndGoToConfirm(SaveMode.NoAction);
        });

        /// <summary>
        /// Approve is chosen only when the user may approve, an approval number is entered, and the
        /// job is not simply keeping an intervention that already had an approved number. For
        /// example, an approved job whose intervention id stays 5 goes to Incomplete, and changing
        /// it to 7 goes to Approve. If both interventions are null their ids compare equal, so the
        /// old approved number alone blocks Approve.
        /// </summary>
        public ICommand SaveCommand => new MvxAsyncCommand(async () =>
        {
            if (CanApproveJob && !string.IsNullOrWhiteSpace(ApprovalNumber) &&
                !(_originalIntervention?._id == SelectedIntervention?._id &&
                 !string.IsNullOrWhiteSpace(_originalApprovedNumber)))
            {
                await CheckRequirementsAndGoToConfirm(SaveMode.Approve);
            }
            else
            {
                await CheckRequirementsAndGoToConfirm(SaveMode.Incomplete);
            }
        });

        public ICommand CompleteCommand => new MvxAsyncCommand(async () =>
        {
            await CheckRequirementsAndGoToConfirm(SaveMode.Complete);
        });

        public ICommand ConfirmSaveCommand => new MvxAsyncCommand(async () =>
        {
            // Any confirm mode other than Incomplete, including Complete, Approve and NoAction, offers
            // the job-complete timesheet types.
            await ConfirmSave(ConfirmMode == SaveMode.Incomplete
                    ? TimesheetTypeDisplay.JobNotComplete
                    : TimesheetTypeDisplay.JobComplete);
        });

        public ICommand ConfirmCancelCommand => new MvxCommand(ConfirmCancel);
        public ICommand PrioritySelectedCommand => new MvxCommand<Priority>((priority) => { PrioritySelected(priority); });
        public ICommand EditCommentCommand => new MvxAsyncCommand<EditJobViewHistoricalItemViewModel>(EditComment);

        public Job Job { get; set; }
        public bool Changed { get; set; }
        public bool SimilarJobsMerged { get; set; }

        private bool _canEditJob;

        /// <summary>
        /// The setter raises change notifications for every computed property that reads this flag,
        /// so the view re-evaluates them. The notifications are raised even when SetProperty finds
        /// the value unchanged.
        /// </summary>
        public bool CanEditJob
        {
            get => _canEditJob;
            set
            {
                SetProperty(ref _canEditJob, value);
                RaisePropertyChanged(() => ActivityCategoryDisabled);
                RaisePropertyChanged(() => ActivityDisabled);
                RaisePropertyChanged(() => InterventionDisabled);
                RaisePropertyChanged(() => ShowingSaveButtons);
                RaisePropertyChanged(() => PriorityDisabled);
                RaisePropertyChanged(() => TapToViewOrManage);
                RaisePropertyChanged(() => QuantityDisabled);
                RaisePropertyChanged(() => LinkedAssetsDisabled);
            }
        }

        private bool _canCompleteJob;

        /// <summary>
        /// Changing this flag refreshes the visibility of the Complete and No Action buttons.
        /// </summary>
        public bool CanCompleteJob
        {
            get => _canCompleteJob;
            set
            {
                SetProperty(ref _canCompleteJob, value);
                RaisePropertyChanged(() => CompleteDisplayed);
                RaisePropertyChanged(() => NoActionDisplayed);
            }
        }

        private bool _canApproveJob;

        /// <summary>
        /// Changing this flag refreshes the approval-number and status-card bindings that depend on
        /// approval rights.
        /// </summary>
        public bool CanApproveJob
        {
            get => _canApproveJob;
            set
            {
                SetProperty(ref _canApproveJob, value);
                RaisePropertyChanged(() => CanEditApprovalNumber);
                RaisePropertyChanged(() => ShowStatusCard);
                RaisePropertyChanged(() => ShowReadOnlyApprovalNumber);
            }
        }

        private bool _canEditPriority;

        /// <summary>
        /// PriorityDisabled also depends on CanEditJob, so both setters notify it.
        /// </summary>
        public bool CanEditPriority
        {
            get => _canEditPriority;
            set
            {
                SetProperty(ref _canEditPriority, value);
                RaisePropertyChanged(() => PriorityDisabled);
            }
        }

        #endregion

        #region Save

        /// <summary>
        /// Runs after the confirm screen. Failed validation raises Validated with Valid false and
        /// returns before anything is saved. On success it filters the timesheet types by the
        /// display flag it was given and either hands off to the timesheet screen or saves and
        /// closes.
        /// </summary>
        private async Task ConfirmSave(TimesheetTypeDisplay displayTimesheetTypes)
        {
            _crashReportingService.RecordAction($"{nameof(EditJobViewModel)} - {nameof(ConfirmSave)} - {Job?._id} / {Job?.UniqueID}", nameof(EditJobViewModel));
            // A missing assignee blocks saving whenever ChangeAssignment is anything other than
            // false.
            if (ChangeAssignment != false && SelectedAssignedCompanyOrUser == null)
            {
                InvalidDisplayed = true;
                InvalidField = Field.AssignedUser;
                InvalidMessage = "Please select an assigned user or company";
                Validated?.Invoke(this, new ValidationEventArgs { Valid = false });
                return;
            }

            // ValidateChildJobQuantity sets its own field, message and tap action, so only the
            // display flag and the event are set here.
            if (CreateLinkedJobOnSave != false &&
                !ValidateChildJobQuantity(SelectedChildJobIntervention, ChildJobQuantity))
            {
                InvalidDisplayed = true;
                Validated?.Invoke(this, new ValidationEventArgs { Valid = false });
                return;
            }

            InvalidDisplayed = false;

            // ContractSettingDisplay is treated as a bit set, and a type is kept when it shares
            // any bit with the requested display value. For example, if JobComplete were bit 2, a
            // type with setting 3 would be kept and one with setting 1 dropped.
            var timesheetTypes = TimesheetTypes
                ?.Where(tt => (tt.ContractSettingDisplay & (int)displayTimesheetTypes) > 0)
                ?.ToList();

            // Contract, intervention, quantity, priority and asset must all be set before saving.
            // A bad state is logged, then rebuilt from the current selections along with the
            // contract road ids, and checked again.
            if (Job.ContractID == 0 || Job.InterventionID == 0 || !Job.Quantity.HasValue || Job.Priority == 0 || Job.AssetID == null || Job.AssetID == 0)
            {
                // The sync service is resolved only to attach its last used host to the log
                // entries.
                IFullSyncService fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditJobViewModel), $"Saving job error, job {Job?.UniqueID}/{Job?._id}, ContractID: {Job.ContractID}, InterventionID: {Job.InterventionID}, Quantity: {Job.Quantity}, Priority: {Job.Priority}, AssetID: {Job.AssetID}", fullSyncService.LastUsedHost);
                Job.ContractID = SelectedContract?._id ?? 0;
                Job.InterventionID = SelectedIntervention?._id ?? 0;
                Job.Quantity = EstimatedQuantity;
                Job.Priority = SelectedPriority != null ? (int)SelectedPriority : 0;
                Job.AssetID = SelectedAsset?.AssetID;
                Job.ContractRoadID = SelectedAsset?.ContractRoadID;
                Job.ContractRoadUniqueID = SelectedAsset?.ContractRoadUniqueID;

                // If the repair still leaves a gap, the user is alerted and the method returns
                // without saving or closing, so the job stays open.
                if (Job.ContractID == 0 || Job.InterventionID == 0 || !Job.Quantity.HasValue || Job.Priority == 0 || Job.AssetID == null || Job.AssetID == 0)
                {
                    await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditJobViewModel), $"Saving job error, unable to repair zero/null in critical fields for job {Job?.UniqueID}/{Job?._id}", fullSyncService.LastUsedHost);
                    await _userDialogService.AlertAsync("A serious error has occurred and your job can't be saved.  Please close the job, or reenter the job details and try again.", "Something went wrong!");

                    return;
                }
            }

            // The timesheet screen opens only when at least one type matched and
            // CanCreateTimesheets is true. Otherwise the job is saved and closed straight away.
            if (timesheetTypes != null && timesheetTypes.Count > 0 && CanCreateTimesheets == true)
            {
                // PrefillQuantity is set only in Complete mode with a non-negative remaining
                // quantity. For example, a remaining 2.5 prefills 2.5, while a remaining -1, or
                // any other mode, gives null. The callbacks let the timesheet screen trigger the
                // save and close itself.
                var timesheetSetupArguments = new TimesheetViewArguments
                {
                    JobID = Job._id,
                    JobUniqueID = Job.UniqueID,
                    ContractID = Job.ContractID,
                    OwnerCompanyID = AssetType?.CompanyID,
                    QuantityUnit = SelectedUnit?.Name,
                    TimesheetTypes = timesheetTypes,
                    PrefillQuantity = ConfirmMode == SaveMode.Complete && RemainingQuantity is decimal remQuantity &&
                                      remQuantity >= 0
                        ? remQuantity
                        : (decimal?)null,
                    PreSaveCallback = PerformSave,
                    CloseCallback = PerformClose
                };

                await NavigateTo<TimesheetTabViewModel, TimesheetViewArguments, TimesheetViewResult>(timesheetSetupArguments);
            }
            else
            {
                // Save runs before close so the job is stored before the editor leaves.
                await PerformSave();
                await PerformClose();
            }
        }

        /// <summary>
        /// Returns true when the intervention is null or does not enforce quantity rules as
        /// Required. Otherwise CheckInterventionQuantity decides, and the lambda builds the tap
        /// prompt from the suggested value.
        /// </summary>
        private bool ValidateChildJobQuantity(InterventionAndActivity intervention, decimal? quantity)
        {
            // check if it is valid for the intervention
            if (intervention?.EnforceQuantityRules == (int)DatabaseValue.InterventionEnforceQuantityRules.Required)
            {
                var quantityValid =
                    CheckInterventionQuantity(intervention, quantity,
                        valueToChangeTo => $"Tap to set Quantity to {valueToChangeTo}.");

                if (!quantityValid.Valid)
                {
                    InvalidField = Field.ChildJobQuantity;
                    InvalidMessage = quantityValid.Message;
                    // Tapping the error replaces the entered child quantity with the rounded value
                    // the check suggested.
                    InvalidTapAction =
                        () => ChildJobQuantity = quantityValid.ValueAfterRounding;

                    return false;
                }
            }

            return true;
        }

        #endregion

        #region Cancel

        /// <summary>
        /// Backs out of the confirm step and restores the editor's pre-confirm choices. It resets
        /// the assignment change unless a change is mandatory, clears a new job's assignee,
        /// restores scheduling from the job's planned times and clears every linked child-job
        /// option before raising ShowingConfirmScreen.
        /// </summary>
        public void ConfirmCancel()
        {
            _crashReportingService.RecordAction($"{nameof(EditJobViewModel)} - {nameof(ConfirmCancel)} - {Job?._id} / {Job?.UniqueID}", nameof(EditJobViewModel));
            ConfirmingSave = false;
            if (MustChangeAssignedUser == false)
                ChangeAssignment = false;
            if (_newJob)
                SelectedAssignedCompanyOrUser = null;
            // Scheduling counts as on when the stored job already has a scheduled user.
            SchedulingJob = Job.ScheduledUserID != null;
            ScheduledFrom = TimeUtility.DateFromUnixTime(Job.PlannedStart);
            ScheduledTo = TimeUtility.DateFromUnixTime(Job.PlannedCompletion);
            MadeSafe = false;

            CreateLinkedJob = false;
            SelectedChildJobIntervention = null;
            ChildJobQuantity = null;
            CompleteChildJob = false;
            OpenChildJob = false;
            SelectedChildJobCompanyRate = null;

            ShowingConfirmScreen?.Invoke(this, new EventArgs());
        }

        #endregion

        #region Sync

        /// <summary>
        /// Only download and upload messages are handled; any other message type is ignored.
        /// </summary>
        private void OnSyncMessage(SyncMessage message)
        {
            switch (message.SyncMessageType)
            {
                case SyncMessage.MessageType.RecordDownloaded:
                    SyncMessageRecordDownloaded(message.RecordDownloadDetails);

                    break;
                case SyncMessage.MessageType.RecordUploaded:
                    SyncMessageRecordUploaded(message.RecordUploadDetails);

                    break;
            }
        }

        /// <summary>
        /// Called when an uploaded record gets a new id from the server. Every in-memory reference
        /// to the old id is rewritten so later saves point at the new one. A null message also
        /// returns here, because both ids are null and compare equal, so the code below can use e
        /// directly.
        /// </summary>
        private void SyncMessageRecordUploaded(SyncMessage.SyncRecordUpload e)
        {
            if (e?.OriginalId == e?.NewId)
                return;

            // Id swaps for these tables are recorded as crash-reporting actions. ContractRoad
            // swaps are handled below but not recorded.
            List<string> tableTypes = new List<string>
            {
                JobLocationKey,
                "JobAsset",
                "Inspection",
                "InspectionAction",
                "JobAction",
                MapAssetMarkerKey
            };

            if (tableTypes.Contains(e?.Item?.TableName))
            {
                _crashReportingService.RecordAction($"{nameof(EditJobViewModel)} - {nameof(SyncMessageRecordUploaded)} - {e?.Item?.TableName}, {e?.OriginalId}, {e?.NewId}", nameof(EditJobViewModel));
            }

            switch (e?.Item?.TableName)
            {
                // An asset id can be held by the job, by the selected asset and by each linked
                // asset with its JobAsset link, so all of them are updated.
                case MapAssetMarkerKey:
                    if (Job != null && Job.AssetID == e.OriginalId)
                        Job.AssetID = e.NewId;
                    if (SelectedAsset is AssetWithContractRoad selectedAsset && selectedAsset.AssetID == e.OriginalId)
                        selectedAsset.AssetID = e.NewId;
                    if (!LinkedAssets.IsNullOrEmpty())
                        LinkedAssets.Where(la => la.Asset?._id == e.OriginalId)
                            .ToList().ForEach(la =>
                            {
                                la.Asset._id = e.NewId;
                                if (la.JobAsset != null)
                                    la.JobAsset.AssetID = e.NewId;
                            });
                    break;

                case "ContractRoad":
                    if (Job != null && Job.ContractRoadID == e.OriginalId)
                        Job.ContractRoadID = e.NewId;

                    if (SelectedAsset is AssetWithContractRoad selectedAssetCondition && selectedAssetCondition.ContractRoadID == e.OriginalId)
                        selectedAssetCondition.ContractRoadID = e.NewId;
                    break;

                // If the job points at the inspection, its id is updated and the links card
                // reloads. An inspection that instead points at this job only triggers the reload.
                // The reload is started without being awaited.
                case "Inspection":
                    if (Job != null && Job.InspectionID == e.OriginalId)
                    {
                        Job.InspectionID = e.NewId;
                        LoadLinksCardFromJob().DoNotAwait();
                    }
                    else if (e?.Item is Inspection inspection && inspection.JobID == Job?._id)
                        LoadLinksCardFromJob().DoNotAwait();

                    break;

                case "InspectionAction":
                    if (Job != null && Job.InspectionActionID == e.OriginalId)
                        Job.InspectionActionID = e.NewId;

                    break;

                // The uploaded job may be this job, its linked job or its parent, and only the
                // first match in that order is updated. The updates after the branches run for any
                // uploaded job record, rewriting owner ids in actions, photos, flags and child
                // jobs that still hold the old id.
                case JobLocationKey:
                    if (Job is Job jobToUpdate && jobToUpdate._id == e.OriginalId)
                    {
                        jobToUpdate._id = e.NewId;
                        LinkedAssets.Where(asset => asset.JobAsset != null)
                            .AsParallel()
                            .ForAll(asset => asset.JobAsset.JobID = e.NewId);
                    }
                    else if (Job != null && Job.LinkedJobID == e.OriginalId)
                    {
                        Job.LinkedJobID = e.NewId;
                        LoadLinksCardFromJob().DoNotAwait();
                    }
                    else if (Job != null && Job.ParentJobID == e.OriginalId)
                    {
                        Job.ParentJobID = e.NewId;
                        LoadLinksCardFromJob().DoNotAwait();
                    }

                    // A task is passed on when its own action or any child task's action is owned
                    // by the old job id.
                    if (!_taskGroups.IsNullOrEmpty())
                        _taskGroups
                            .AsParallel()
                            .ForAll(taskGroup => UpdateJobIdInJobActions(taskGroup.Tasks.Where(task =>
                                        task.Action?.OwnerID == e.OriginalId ||
                                        task.ChildTasks?.Any(childTask =>
                                            childTask.Action?.OwnerID == e.OriginalId) == true)
                                    .ToList(), e.OriginalId, e.NewId));

                    // Photos are matched on both the source table name and the old id, so photos
                    // of other tables that happen to share the number stay untouched.
                    _photosBefore?.Where(photo =>
                            photo.SourceTableName == JobLocationKey && photo.SourceTableID == e.OriginalId)
                        .AsParallel()
                        .ForAll(photo => photo.SourceTableID = e.NewId);
                    _photosDuring?.Where(photo =>
                            photo.SourceTableName == JobLocationKey && photo.SourceTableID == e.OriginalId)
                        .AsParallel()
                        .ForAll(photo => photo.SourceTableID = e.NewId);
                    _photosAfter?.Where(photo =>
                            photo.SourceTableName == JobLocationKey && photo.SourceTableID == e.OriginalId)
                        .AsParallel()
                        .ForAll(photo => photo.SourceTableID = e.NewId);

                    _flags?.Where(flag => flag.JobID == e.OriginalId)
                        .AsParallel()
                        .ForAll(flag => flag.JobID = e.NewId);

                    _childJobs?.Where(j => j.JobID == e.OriginalId)
                        .ToList()
                        .ForEach(childJob => childJob.JobID = e.NewId);

                    ChildJobsToComplete?.Where(j => j.JobId == e.OriginalId)
                        .ToList()
                        .ForEach(childJob => childJob.JobId = e.NewId);

                    break;

                // Every task group is searched, and UpdateIdInJobActions replaces the old action
                // id inside its tasks.
                case "JobAction":
                    if (!_taskGroups.IsNullOrEmpty())
                        _taskGroups
                            .AsParallel()
                            .ForAll(taskGroup =>
                                UpdateIdInJobActions(taskGroup.Tasks, e.OriginalId, e.NewId));

                    break;

                // Only the JobAsset link's own id changes here; the asset id is handled by the
                // marker case.
                case "JobAsset":
                    LinkedAssets?.Where(asset => asset.JobAsset?._id == e.OriginalId)
                        .AsParallel()
                        .ForAll(asset => asset.JobAsset._id = e.NewId);
                    break;
            }
        }

        /// <summary>
        /// Only JobAction records whose JobID matches the current job are kept; all other downloads
        /// are ignored.
        /// </summary>
        private void SyncMessageRecordDownloaded(SyncMessage.SyncRecordDownload download)
        {
            if (download?.Item?.TableName == "JobAction")
            {
                if (download?.Item is JobAction jobAction &&
                    jobAction.JobID == Job?._id)
                    _downloadedJobActions.Add(jobAction);
            }
        }

        #endregion
    }
}
