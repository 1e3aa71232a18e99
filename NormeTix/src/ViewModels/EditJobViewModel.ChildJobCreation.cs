/*
 * Builds and stores a linked child job from the job being edited, along with its tasks, actions,
 * assets, contract-reference values, a default workflow entry and an optional timesheet.
 * SaveChildJob sets the order. CreateChildJob stores the copied job first, so its _id and UniqueID
 * exist before CreateAndPrefillChildJobActions and the asset copies key rows to it. Contract
 * references then fill the child's reference text, its estimates and its action values. The
 * workflow history and the timesheet come last. All these steps read shared view-model state such
 * as Job, SelectedChildJobIntervention, ChildJobQuantity, CompleteChildJob and SelectedAsset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using NormeTix.Data.DataServices.ContractReferences;
using NormeTix.Data.DataServices.JobTaskLogs;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.DataServices.TimesheetItems;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        /// <summary>
        /// Joins every non-null Reference1 across the references with ", " into job.Reference1,
        /// capped at 50 characters, and does the same for Reference2. It then fills the work
        /// estimate and duration only where the job has none. For example, references "A12" and
        /// "B7" give "A12, B7". A cancelled token makes it return after any query, keeping whatever
        /// was already assigned.
        /// </summary>
        private void ApplyContractReferenceValuesToJob(List<ContractReference> contractReferences, Job job, CancellationTokenSource cancellationToken)
        {
            if (!contractReferences.IsNullOrEmpty())
            {
                var reference1S = contractReferences.Where(cr => cr.Reference1 != null)
                    .Select(cr => cr.Reference1).ToList();
                // The null-conditional check lets callers pass no token, as SaveChildJob does, in
                // which case the method runs to the end.
                if (cancellationToken?.IsCancellationRequested == true)
                {
                    return;
                }

                // When no reference carries a Reference1, the job keeps its existing value rather
                // than being cleared.
                if (reference1S.Count > 0)
                {
                    job.Reference1 = string.Join(", ", reference1S);
                    // The cut is by character count and can split a value: a 60-character join
                    // keeps only its first 50 characters.
                    if (job.Reference1.Length > 50)
                    {
                        job.Reference1 = job.Reference1.Substring(0, 50); ;
                    }
                }

                var reference2S = contractReferences.Where(cr => cr.Reference2 != null)
                    .Select(cr => cr.Reference2).ToList();
                if (cancellationToken?.IsCancellationRequested == true)
                {
                    return;
                }

                if (reference2S.Count > 0)
                {
                    job.Reference2 = string.Join(", ", reference2S);
                    if (job.Reference2.Length > 50)
                    {
                        job.Reference2 = job.Reference2.Substring(0, 50);
                    }
                }
            }

            // Takes the first reference that has an EstimatedCost and multiplies it by the
            // quantity, for example quantity 4 × cost 12.5 gives 50. A value the job already has
            // is never overwritten.
            if(!job.WorkEstimateValue.HasValue && job.Quantity.HasValue && !contractReferences.IsNullOrEmpty())
            {
                var estimatedCostReference =
                    contractReferences.Where(cr => cr.EstimatedCost.HasValue).FirstOrDefault();
                if (cancellationToken?.IsCancellationRequested == true)
                {
                    return;
                }
                if(estimatedCostReference != null)
                {
                    job.WorkEstimateValue = job.Quantity * estimatedCostReference.EstimatedCost;
                }
            }

            // Same rule for duration: the first reference with an EstimatedDuration, for example
            // 20, times quantity 3 gives 60.
            if (!job.EstimatedDuration.HasValue && job.Quantity.HasValue && !contractReferences.IsNullOrEmpty())
            {
                var estimatedDurationReference =
                    contractReferences.Where(cr => cr.EstimatedDuration.HasValue).FirstOrDefault();
                if (cancellationToken?.IsCancellationRequested == true)
                {
                    return;
                }
                if (estimatedDurationReference != null)
                {
                    job.EstimatedDuration = job.Quantity * estimatedDurationReference.EstimatedDuration;
                }
            }
        }

        /// <summary>
        /// Any change raised by the workflow view model marks this job as changed.
        /// </summary>
        private void WorkflowViewModel_Changed(object sender, EventArgs e)
        {
            Changed = true;
        }

        /// <summary>
        /// With closeAfter set, dismissing the alert closes this view model through the navigation
        /// service; otherwise the alert has no action.
        /// </summary>
        private void ShowAlert(string title, string message, bool closeAfter = false)
        {
            var config = new AlertConfig
            {
                Title = title,
                Message = message,
                OnAction = closeAfter ? () => _navigationService.Close(this) : (Action)null
            };
            _userDialogService.Alert(config);
        }

        public async Task<bool> ConfirmSaveNewIfNecessary()
        {
            return true;
        }

        /// <summary>
        /// Loads the signed-in user by App.UserID and hands it to the Save overload that takes the
        /// user.
        /// </summary>
        public async Task<List<ITableUploadable>> Save()
        {
            var currentUser = await _systemUserRepository.FindAsync(App.UserID);

            return await Save(currentUser);
        }

        /// <summary>
        /// Returns true straight away unless both CreateLinkedJob and CreateLinkedJobOnSave are
        /// set. Every path that completes returns true, so a failure surfaces as an exception
        /// rather than as false.
        /// </summary>
        private async Task<bool> SaveChildJob(SystemUser currentUser)
        {
            if(!CreateLinkedJob || !CreateLinkedJobOnSave)
            {
                return true;
            }

            // When the child job is to be opened, the full and upload sync services are stopped
            // before any child rows are written.
            if (OpenChildJob)
            {
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await fullSyncService.Stop(false);
                await _uploadSyncService.Stop(false);
            }

            var childJob = await CreateChildJob(currentUser);

            // Kept on the view model so the new job's identity is known after saving.
            ChildJobUniqueId = childJob.UniqueID;

            (var jobTasks,var jobActions) = await CreateAndPrefillChildJobActions(Job,childJob);


            // Parent assets are matched by the parent's UniqueID when it has one, or else by its
            // local _id, and only active ones are taken. Each copy gets _id 0, a new UniqueID and
            // the child's keys, so it does not reuse the parent asset's identity.
            var jobAssets = await _jobAssetRepository.WhereAsync(ja => ((Job.UniqueID != null && ja.JobUniqueID == Job.UniqueID) || ja.JobID == Job._id) && ja.Status == (int)DatabaseValue.Status.Active);
            foreach (var jobAsset in jobAssets)
            {
                var newJobAsset = jobAsset.ShallowCopy();
                newJobAsset._id = 0;
                newJobAsset.JobUniqueID = childJob.UniqueID;
                newJobAsset.JobID = childJob._id;
                newJobAsset.UniqueID = Guid.NewGuid().ToString();


                await _jobAssetRepository.InsertOrUpdateAsync(newJobAsset);
            }

            // The references are looked up for the child's own contract, asset, road, intervention
            // and quantity, together with the classification determined on this screen.
            var childJobContractRefs = await _contractReferenceService.ForJob(
                childJob.ContractID, childJob.AssetID, childJob.ContractRoadID,
                DeterminedClassification?._id, childJob.InterventionID,
                childJob.Quantity, null);

            // No token is passed here, so the values are always applied in full.
            ApplyContractReferenceValuesToJob(childJobContractRefs, childJob, null);

            // The returned actions can include non-JobAction items. Only JobAction instances are
            // saved below.
            var contractRefActions = await _contractReferenceService.FillInActionsWithinTasks(childJobContractRefs, jobTasks.Cast<ITask>().ToList(),
                jobActions.Cast<IAction>().ToList(), true, true, true);

            foreach (var action in contractRefActions)
            {
                if (action is JobAction ja)
                {
                    await _jobActionRepository.InsertOrUpdateAsync(ja, true);
                }
            }



            // Uses job type 0 when no child intervention is selected.
            await CreateChildJobDefaultWorkflow(childJob, SelectedChildJobIntervention?.JobTypeID ?? 0);

            // A timesheet is only added when the child is being completed and a company rate is
            // chosen. The types kept are those with the JobComplete display bit set, the
            // HoursMinutes type, and a match on either the rate's company or the child company
            // rate. The first match is used, and a null quantity becomes 0.
            if (CompleteChildJob && SelectedChildJobCompanyRate?._id != null)
            {

                var childJobCompanyRateId = SelectedChildJobCompanyRate._id;
                var childJobTimesheetTypes = TimesheetTypes.Where(tt =>
                        ((tt.ContractSettingDisplay & (int)DatabaseValue.TimesheetTypeDisplay.JobComplete) > 0) &&
                        tt.Type == (int)DatabaseValue.TimesheetTypeType.HoursMinutes &&
                        (tt.CompanyID == SelectedChildJobCompanyRate.CompanyID || (tt.ChildCompanyRateID == SelectedChildJobCompanyRate._id)))
                    .ToList();

                if (!childJobTimesheetTypes.IsNullOrEmpty())
                {
                    await CreateChildJobTimesheet(childJob, childJobCompanyRateId, childJobTimesheetTypes[0]._id,
                        ChildJobQuantity.GetValueOrDefault());
                }
            }

            return true;
        }

        /// <summary>
        /// The linked job starts as a copy of this job with the child intervention, unit and
        /// quantities, and is stored straight away.
        /// </summary>
        private async Task<Job> CreateChildJob(SystemUser currentUser)
        {
            // Resetting _id and giving a new UniqueID makes the shallow copy a separate job. The
            // Linked fields point back to the parent. Created and assigned dates use local Unix
            // time, while the modified times use UTC Unix time, and LastSync is cleared.
            var childJob = Job.ShallowCopy();
            childJob._id = 0;
            childJob.UniqueID = Guid.NewGuid().ToString();
            childJob.LinkedJobID = Job._id;
            childJob.LinkedJobUniqueID = Job.UniqueID;
            childJob.InterventionID = SelectedChildJobIntervention?.InterventionID ?? 0;
            childJob.UnitID = SelectedChildJobIntervention?.UnitID;
            childJob.Quantity = ChildJobQuantity;
            childJob.Length = ChildJobLength;
            childJob.Width = ChildJobWidth;
            childJob.Depth = ChildJobDepth;
            childJob.Completed = 0;
            childJob.MadeSafe = null;
            childJob.ApprovedNumber = null;
            childJob.ApprovedDate = null;
            childJob.CreatedDate = childJob.AssignedDate = TimeUtility.UnixTimeLocal;
            childJob.ActualModified = TimeUtility.UnixTime;
            childJob.Modified = childJob.ActualModified;
            childJob.CreatedUserID = childJob.ModifiedUserID = App.UserID;
            childJob.CreatedFirstName = currentUser?.Firstname ?? "";
            childJob.CreatedLastName = currentUser?.Lastname ?? "";
            childJob.LastSync = null;
            await _jobRepository.InsertOrUpdateAsync(childJob);
            return childJob;
        }

        /// <summary>
        /// Active tasks for the child's contract and intervention are reduced to one per TaskID,
        /// keeping the most recently modified. For example, two rows for TaskID 7 modified at 100
        /// and 200 leave the one at 200. Returns the filtered tasks and the new unsaved-or-saved
        /// actions built from them.
        /// </summary>
        private async Task<(List<JobTaskLog>, List<JobAction>)> CreateAndPrefillChildJobActions(Job parentJob, Job childJob)
        {
            var allTasksForAllTime =
                await _jobTaskLogService.GetActiveJobTasks(childJob.ContractID, childJob.InterventionID);
            var allTasks = new List<JobTaskLog>();
            allTasksForAllTime.OrderByDescending(t => t.Modified).ToList().ForEach(t =>
            {
                if (!allTasks.Any(t2 => t2.TaskID == t.TaskID))
                {
                    allTasks.Add(t);
                }
            });
            // A task that is the parent of another task is dropped unless it has a parent itself.
            // For example, if task 9 has ParentID 5 and task 5 has none, task 5 is removed and
            // task 9 stays.
            var validParentIDs = allTasks.Where(t => t.ParentID.HasValue).Select(t => t.ParentID).Distinct().ToList();
            allTasks = allTasks.Where(it => !validParentIDs.Contains(it.TaskID) || it.ParentID.HasValue).ToList();
            // Without this setting and without a selected asset, the actions are saved directly in
            // the else branch instead of through the task groups.
            var prefillJobTasks = await _dbSettingService.GetBooleanValue("Pre Fill Job Tasks", false);


            var jobActions = new List<JobAction>();
            foreach (var task in allTasks)
            {
                var action = CreateJobAction(task, childJob._id, childJob.UniqueID);
                jobActions.Add(action);
            }

            // In this branch the actions reach storage only through each task group's SaveTasks,
            // after values are copied in from the parent job and/or the asset.
            if (prefillJobTasks || SelectedAsset != null)
            {
                if (!allTasksForAllTime.IsNullOrEmpty())
                {
                    var allActionIDs = jobActions.Select(ia => ia._id).ToList();

                    var jobActionReferenceItems =
                        await _jobActionReferenceItemRepository.WhereAsync(ari =>
                            allActionIDs.Contains(ari.JobActionID) && ari.Status == (int)DatabaseValue.Status.Active);

                    // Each reference item takes the TaskID of the action whose _id equals its
                    // ActionID, or 0 when no action matches.
                    jobActionReferenceItems.ForEach(ari => ari.TaskID = jobActions.FirstOrDefault(a => a._id == ari.ActionID)?.TaskID ?? 0);

                    // Task groups are built for the child from the full, unfiltered task list plus
                    // the new actions and reference items.
                    var taskGroups = await TaskViewModel.LoadTasksAndActions<JobTaskGroupViewModel>(
                        childJob._id,
                        childJob.UniqueID,
                        CanEditJob,
                        _canEditPhotos,
                        this,
                        allTasksForAllTime,
                        jobActions,
                        jobActionReferenceItems,
                        true,
                        TaskGroups,
                        AssetType?._id ?? 0,
                        AssetType?._id ?? 0,
                        false,
                        false,
                        new List<AssetTypeGroupedByName>());

                    if (prefillJobTasks && !taskGroups.IsNullOrEmpty())
                    {
                        // Values are copied from the parent job's tasks, which are identified by
                        // the parent's _id and UniqueID.
                        await TaskViewModel.PopulateTaskValuesFromParentJobID(Job._id, Job.UniqueID, taskGroups.ToList());
                    }

                    if (SelectedAsset != null && !taskGroups.IsNullOrEmpty())
                    {
                        try
                        {
                            // A failure while copying asset values is logged to both server and
                            // local logs and shown to the user. Saving then continues with
                            // whatever values were copied.
                            await TaskViewModel.PopulateTaskValuesFromAsset(SelectedAsset.AssetID, taskGroups.ToList());
                        }
                        catch (Exception ex)
                        {
                            var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                            await _logService.AddServerAndLocalLog(LogLevel.Critical, "TaskViewModel",$"Failed copying task values from {SelectedAsset} into job", ex, fullSyncService.LastUsedHost);
                            await _userDialogService.AlertAsync($"Some values could not be copied from {SelectedAsset}",
                                "Error copying asset values");
                        }
                    }

                    // A null task group result falls back to an empty list, so nothing is saved in
                    // that case.
                    foreach (var taskGroup in taskGroups ?? new List<TaskGroupViewModel>())
                    {
                        await taskGroup.SaveTasks(childJob._id, childJob.UniqueID, true);
                    }
                }
            }
            else
            { 
                if (!jobActions.IsNullOrEmpty())
                {
                    foreach (var action in jobActions)
                    {
                        await _jobActionRepository.InsertOrUpdateAsync(action, true);
                    }
                }
            }

            return (allTasks, jobActions);
        }

        private JobAction CreateJobAction(ITask task,int jobId, string jobUniqueID)
        {
            var name = task.Name;
            string customText = null;

            if (task.FieldType == (int)DatabaseValue.TaskFieldType.Hyperlink)
            {
                // A hyperlink task name is split on '|' into the action name and its custom
                // text. For example, "Manual|http://site/manual" gives the name "Manual" and the
                // URL as text; any further parts are dropped.
                var nameParts = task.Name.Split('|');
                if (nameParts.Length > 0)
                {
                    name = nameParts[0];
                }

                if (nameParts.Length > 1)
                {
                    customText = nameParts[1];
                }
            }


            // Both the modified time and the job date are taken from UTC now. Each action gets its
            // own new UniqueID.
            var action = new JobAction()
            {
                ActualModified = DateTime.UtcNow.ToLong(),
                JobTaskID = task.TaskID,
                JobID = jobId,
                JobUniqueID = jobUniqueID,
                Name = name,
                CustomText = customText,
                SortOrder = task.SortOrder,
                JobDate = DateTime.UtcNow.ToLong(),
                ModifiedUserID = App.UserID,
                UniqueID = Guid.NewGuid().ToString()
            };

            return action;
        }

        /// <summary>
        /// Reads the workflow ID from a contract setting named with the job type suffix, for
        /// example jobTypeId 3 gives "&lt;WorkflowIDForJobType&gt;_3". A missing or non-integer
        /// value means no workflow rows are written at all.
        /// </summary>
        private async Task CreateChildJobDefaultWorkflow(Job job, int jobTypeId)
        {
            var settingName =
                $"{WorkflowViewModel.WorkflowContractSetting.WorkflowIDForJobType}_{jobTypeId}";
            var contractSetting =
                await _contractSettingRepository.FindAsync(cs =>
                    cs.Name == settingName && cs.ContractID == job.ContractID && cs.Status == (int)DatabaseValue.Status.Active);

            int workflowId;
            if (contractSetting?.Value != null && int.TryParse(contractSetting.Value, out var intSetting))
            {
                workflowId = intSetting;
            }
            else
            {
                return;
            }

            settingName =
                $"{WorkflowViewModel.WorkflowDefaultItemSetting.ForJobType}_{jobTypeId}";

            contractSetting =
                await _contractSettingRepository.FindAsync(cs =>
                    cs.Name == settingName && cs.Status == (int)DatabaseValue.Status.Active && cs.ContractID == job.ContractID);

            int? workflowItemId = null;
            // A valid default item setting adds a history row that ties that item to the child job
            // through JobLocationKey, its _id and its UniqueID.
            if (contractSetting?.Value != null && int.TryParse(contractSetting.Value, out var defaultItemId))
            {
                workflowItemId = defaultItemId;

                await _workflowItemHistoryService.Repository.InsertOrUpdateAsync(new WorkflowItemHistory()
                {
                    Status = (int)DatabaseValue.Status.Active, UniqueID = Guid.NewGuid().ToString(),
                    WorkflowItemID = defaultItemId, SourceTableName = EditJobViewModel.JobLocationKey,SourceTableID = job._id,
                    StatusDate = DateTime.Now.ToLong(),
                    SourceTableUniqueID =  job.UniqueID
                }, true);
            }


            // When the child is completed, the job-complete default histories for the workflow and
            // the default item are also stored, stamped with the current location when a tracking
            // service exists.
            if (CompleteChildJob && workflowItemId != null)
            {
                var defaultItemHistories =
                    await _workflowItemHistoryService.GetDefaultWorkflowItemHistories(
                        EditJobViewModel.JobLocationKey,
                        job._id, job.UniqueID,
                        workflowId, workflowItemId.GetValueOrDefault(), null, DatabaseValue.WorkflowDefaultFor.JobComplete, _locationTrackingService?.CurrentLocation);

                foreach (var workflowItemHistory in defaultItemHistories)
                {
                    await _workflowItemHistoryService.Repository.InsertOrUpdateAsync(workflowItemHistory, true);
                }
            }
        }

        /// <summary>
        /// The timesheet's RelatedTimesheetUniqueID is its own UniqueID. It is inserted before the
        /// item is built, so the item reads timesheet._id as it stands after the insert and carries
        /// the same unique ID link.
        /// </summary>
        private async Task CreateChildJobTimesheet(Job job, int companyRateId, int timesheetTypeId, decimal quantity)
        {
            var timesheetRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<Timesheet>>();
            var timesheetUniqueId = Guid.NewGuid().ToString();
            var timesheet = new Timesheet()
            {
                CreatedUserID = App.UserID,
                SourceTableName = EditJobViewModel.JobLocationKey,
                SourceTableID = job._id,
                SourceTableUniqueID = job.UniqueID,
                Planned = false,
                Modified = Extras.TimeUtility.UnixTime,
                ModifiedUserID = App.UserID,
                CreatedDate = Extras.TimeUtility.UnixTimeLocal,
                CompanyRateID = companyRateId,
                UniqueID = timesheetUniqueId,
                RelatedTimesheetUniqueID = timesheetUniqueId
            };

            await timesheetRepository.InsertAsync(timesheet, true);

            var item = new TimesheetItem()
            {
                TimesheetID = timesheet._id,
                TimesheetTypeID = timesheetTypeId,
                TimesheetUniqueID = timesheetUniqueId,
                Quantity = quantity,
                Status = (int)DatabaseValue.Status.Active,
                UniqueID = Guid.NewGuid().ToString()
            };

            await _timesheetItemService.Repository.InsertAsync(item, true);
        }
    }
}
