using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Responses;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using AutoMapper;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.IoC;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using static NormeTix.DatabaseValue;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        private async Task DetermineInterCompanyPermissions()
        {
            var userCompaniesUsingCurrentRegion =
                await _companyService.IntercompanyCompaniesUsingJobsInRegion(SelectedRegion, true);

            var referenceValues = await _jobService.InterCompanyReferenceValuesForJob(
                SelectedClassification,
                SelectedAsset,
                SelectedContract,
                SelectedRegion,
                SelectedCategory,
                SelectedCompletedJobAction,
                SelectedCompanyCategory,
                SelectedJobType,
                new[]
                {
                    new Models.JobJetPatcherUsage(SelectedUsageAmount, SelectedTotalUsed)
                });

            // The company category is shown only if some company uses jobs in this region and the
            // current role either has an applicable reference value or is already assigned to the
            // job.
            CompanyCategoryVisible =
                userCompaniesUsingCurrentRegion.Any() &&
                (
                    referenceValues.Any(rv => rv.ApplyingRoleId == RoleId) ||
                    Job.CompaniesAccessingJob.Any(cai => cai.AssignedRoleID == RoleId)
                );

            // Both ID lists are sorted so that SequenceEqual compares them as sets. For example,
            // alive categories {3,1} and allowed {1,3} both become [1,3] and count as equal.
            var currentCompanyCategoryIds = _companyCategories
                .Where(cc => cc.Status == (int)Status.Alive).Select(cc => cc.CompanyCategoryID)
                .OrderBy(ccId => ccId).ToArray();
            var allowedCompanyCategoryIds = referenceValues
                .Where(rv => rv.ApplyingRoleId == RoleId && rv.CompanyCategoryID != null)
                .Select(rv => (int)rv.CompanyCategoryID).OrderBy(ccId => ccId).ToArray();

            var currentAreaTypeIds = _areaTypes
                .Where(at => at.Status == (int)Status.Alive)
                .Select(at => at.AreaTypeID).OrderBy(atId => atId).ToArray();
            var allowedAreaTypeIds = referenceValues
                .Where(rv => rv.ApplyingRoleId == RoleId && rv.AreaTypeID != null)
                .Select(rv => (int)rv.AreaTypeID).OrderBy(ccId => ccId).ToArray();

            // When the category is hidden, the list is cut down to the job's own category, or to
            // an empty list if the job has none, so the picker cannot offer any other value.
            if (!CompanyCategoryVisible)
            {
                _companyCategories = Job.CompanyCategoryID != null
                    ? (await _companyCategoryRepository.WhereAsync(cc => cc.CompanyCategoryID == Job.CompanyCategoryID))
                    .ToList()
                    : new List<CompanyCategory>();
                CompanyCategoryEditable = false;
            }
            else if (currentCompanyCategoryIds.Length == allowedCompanyCategoryIds.Length &&
                     currentCompanyCategoryIds.SequenceEqual(allowedCompanyCategoryIds))
            {
                _companyCategories = (await _companyCategoryRepository.WhereAsync(cc =>
                    allowedCompanyCategoryIds.Contains(cc.CompanyCategoryID))).ToList();
                CompanyCategoryEditable = true;
            }
            else if (Job.CompanyCategoryID != null && Job.CompanyCategoryID != 0)
            {
                _companyCategories = allowedCompanyCategoryIds.Length >= 0
                    ? (await _companyCategoryRepository.WhereAsync(cc =>
                        allowedCompanyCategoryIds.Contains(cc.CompanyCategoryID) ||
                        cc.CompanyCategoryID == Job.CompanyCategoryID)).ToList()
                    : (await _companyCategoryRepository.WhereAsync(cc => cc.CompanyCategoryID == Job.CompanyCategoryID))
                    .ToList();
                // Editing is allowed only when there is more than one category to choose from. A
                // single entry is shown but cannot be changed.
                CompanyCategoryEditable = _companyCategories.Count > 1;
            }
            else
            {
                _companyCategories = (await _companyCategoryRepository.WhereAsync(cc =>
                    allowedCompanyCategoryIds.Contains(cc.CompanyCategoryID))).ToList();
                CompanyCategoryEditable = _companyCategories.Count > 1;
            }

            if (_companyCategories != null)
                CompanyCategoryPickerSource =
                    _companyCategories.ConvertAll(new Converter<CompanyCategory, string>(cc => cc.Title));

            // The area type depends on the company category: it is never shown without it, and it
            // is also hidden when the job has no area type loaded.
            AreaTypeVisible = CompanyCategoryVisible && Job.AreaType != null;

            if (!AreaTypeVisible)
            {
                _areaTypes = Job.AreaTypeID != null
                    ? (await _areaTypeRepository.WhereAsync(at => at.AreaTypeID == Job.AreaTypeID)).ToList()
                    : new List<AreaType>();
                AreaTypeEditable = false;
            }
            else if (currentAreaTypeIds.Length == allowedAreaTypeIds.Length &&
                     currentAreaTypeIds.SequenceEqual(allowedAreaTypeIds))
            {
                _areaTypes = (await _areaTypeRepository.WhereAsync(at =>
                    allowedAreaTypeIds.Contains(at.AreaTypeID))).ToList();
                AreaTypeEditable = true;
            }
            else
            {
                // The job's current area type is always added to the allowed area types. With no
                // allowed IDs, only the job's own area type is listed.
                _areaTypes = allowedAreaTypeIds.Length > 0
                    ? (await _areaTypeRepository.WhereAsync(at =>
                            allowedAreaTypeIds.Contains(at.AreaTypeID) || at.AreaTypeID == Job.AreaTypeID))
                        .ToList()
                    : (await _areaTypeRepository.WhereAsync(at => at.AreaTypeID == Job.AreaTypeID)).ToList();
                AreaTypeEditable = _areaTypes.Count > 1;
            }

            if (_areaTypes != null)
                AreaTypePickerSource = _areaTypes.ConvertAll(new Converter<AreaType, string>(at => at.Title));
        }

        private async Task InitialiseWorkflowViewModel(int? jobTypeId = null)
        {
            // An explicit job type ID takes precedence over the displayed job type. With neither,
            // the workflow is hidden.
            var chosenJobTypeId = jobTypeId ?? DisplayedJobType?._id;
            if (chosenJobTypeId != null)
            {
                var canEditWorkflow =
                    await _permissionsService.IsUserAllowedByUsersCompany(
                        JobLocationKey, "Device - Edit Workflow");

                WorkflowViewModel.Prepare(new WorkflowViewModelArguments
                {
                    CanEdit = CanEditJob || canEditWorkflow,
                    ContractId = Job.ContractID,
                    ContractSetting = $"{WorkflowViewModel.WorkflowContractSetting.WorkflowIDForJobType}_{chosenJobTypeId}",
                    DefaultItemSetting = Completed || !CanEditJob
                        ? null
                        : $"{WorkflowViewModel.WorkflowDefaultItemSetting.ForJobType}_{chosenJobTypeId}",
                    SourceTable = JobLocationKey,
                    SourceTableId = Job._id,
                    SourceTableUniqueId = Job.UniqueID
                });
                await WorkflowViewModel.Initialize();

                // The workflow section is shown only when the contract uses workflows and the user
                // holds the workflow permission. Being able to edit the job is not enough.
                WorkflowVisible = WorkflowViewModel.ContractUsesWorkflows && canEditWorkflow;
            }
            else
                WorkflowVisible = false;
        }

        private async Task RefreshWorkflowViewModel(JobType previousJobType)
        {
            if (DisplayedJobType != null)
                if (!WorkflowViewModel.Initialized || previousJobType?._id != DisplayedJobType._id)
                {
                    // The state before re-initialising is captured so that an existing job can
                    // tell the user when a job type change moved it to a different workflow or
                    // item.
                    var initialVisibility = WorkflowViewModel.ContractUsesWorkflows;
                    var initialWorkflowId = WorkflowViewModel.WorkflowId;
                    var initialWorkflowItem = WorkflowViewModel.FromWorkflowItem;

                    // When every job type shares one workflow, re-initialising is skipped because
                    // the workflow cannot differ between types.
                    if (AllJobTypesUseSameWorkflowId == null)
                        await InitialiseWorkflowViewModel();

                    // New jobs get no toasts, since there is no earlier workflow status to review.
                    if (!NewJob)
                    {
                        if (WorkflowVisible &&
                            (WorkflowViewModel.WorkflowId != initialWorkflowId ||
                             initialWorkflowItem.WorkflowItemID != WorkflowViewModel.FromWorkflowItem.WorkflowItemID))
                            _userDialogService.StandardToast(
                                "The workflow for this job has changed, please review your workflow status",
                                _longToastTime);
                        else if (initialVisibility && !WorkflowViewModel.ContractUsesWorkflows)
                            _userDialogService.StandardToast(
                                "This job type has no applicable workflow, so the workflow section is no longer displayed",
                                _longToastTime);
                    }
                }
        }

        private async Task DetermineIfAllJobTypesUseSameWorkflowId()
        {
            var contract = SelectedContract;
            // This check is made only for new jobs with a contract. For existing jobs,
            // AllJobTypesUseSameWorkflowId is left as it was.
            if (contract != null && NewJob)
            {
                var contractJobTypes = await _contractJobTypeRepository.WhereAsync(cjt =>
                    cjt.Status == (int) Status.Alive &&
                    cjt.ContractID == contract._id);
                var jobTypeIds = contractJobTypes.Select(cjt => cjt.JobTypeID).ToList();

                var contractSettings =
                    await _contractSettingRepository.WhereAsync(cs => cs.Status == (int) Status.Alive
                                                                      && cs.ContractID == contract._id &&
                                                                      (cs.Name.StartsWith(
                                                                           WorkflowViewModel.WorkflowContractSetting
                                                                               .WorkflowIDForJobType) ||
                                                                       cs.Name.StartsWith(
                                                                           WorkflowViewModel
                                                                               .WorkflowDefaultItemSetting
                                                                               .ForJobType)));

                var allJobTypesHaveSameWorkflow = true;
                // The first matching setting becomes the reference value, and each job type's own
                // "<prefix>_<jobTypeId>" setting must equal it. A job type with no setting
                // compares as null, so it only matches when the reference is also null.
                var baseWorkflowIdAsString = contractSettings
                    .FirstOrDefault(cs => cs.Name.StartsWith(WorkflowViewModel.WorkflowContractSetting
                        .WorkflowIDForJobType))?.Value;
                var baseDefaultItemSettingValue = contractSettings
                    .FirstOrDefault(cs => cs.Name.StartsWith(WorkflowViewModel.WorkflowDefaultItemSetting
                        .ForJobType))?.Value;
                foreach (var jobTypeId in jobTypeIds)
                {
                    var workflowIdSetting = contractSettings.FirstOrDefault(cs => cs.Name ==
                        $"{WorkflowViewModel.WorkflowContractSetting.WorkflowIDForJobType}_{jobTypeId}");
                    if (baseWorkflowIdAsString != workflowIdSetting?.Value)
                    {
                        allJobTypesHaveSameWorkflow = false;
                        break;
                    }

                    var defaultItemSetting =
                        contractSettings.FirstOrDefault(cs => cs.Name ==
                                                              $"{WorkflowViewModel.WorkflowDefaultItemSetting.ForJobType}_{jobTypeId}");
                    if (baseDefaultItemSettingValue != defaultItemSetting?.Value)
                    {
                        allJobTypesHaveSameWorkflow = false;
                        break;
                    }

                    baseWorkflowIdAsString = workflowIdSetting?.Value;
                }

                // A shared workflow is recorded only if the common value parses as an int. For
                // example, "12" on every type gives 12, while all-missing settings give null and
                // fall through to the else branch.
                if (allJobTypesHaveSameWorkflow &&
                    int.TryParse(baseWorkflowIdAsString, out var combinedWorkflowId))
                {
                    AllJobTypesUseSameWorkflowId = combinedWorkflowId;
                    // Any job type gives the same result here, so the first one is used to set up
                    // the workflow. This assumes the contract has at least one job type.
                    await InitialiseWorkflowViewModel(jobTypeIds[0]);
                }
                else
                {
                    var previousAllJobTypesUseSameWorkflowId = AllJobTypesUseSameWorkflowId;
                    AllJobTypesUseSameWorkflowId = null;
                    //Calling InitialiseWorkflowViewModel with AllJobTypesUseSameWorkflowId equal to null here is to ensure we
                    //  correctly determine the new value of FromWorkflowItem, which handles the case where this method is invoked from
                    //  OnJobTypeChanged. If we first call InitialiseWorkflowViewModel with the correct jobTypeId to set things up
                    //  correctly for thes new job type, and then call this method, we need to make sure we then correctly re-call
                    //  InitialiseWorkflowViewModel to set FromWorkflowItem to the correct value for that new (combined) job type.
                    //Having said that, in truth, we could simply call InitialiseWorkflowViewModel every time irrespective of whether
                    //  the value of AllJobTypesUseSameWorkflowId has changed. We'd waste a bit of processing time every time (irrelevant as far as Users are concerned) but,
                    //  for the price of that, we would avoid all unnecessary logic based on potential differences to the previous
                    //  value and the need to invoke RaisePropertyChanged. _However_, it would hugely expensive differently if any
                    //  changes made to the logic in InitialiseWorkflowViewModel were to create infinite loops or make things recusive.
                    await InitialiseWorkflowViewModel(null);

                    // If the ID is unchanged, no change notification would fire, so one is raised
                    // explicitly here.
                    if (previousAllJobTypesUseSameWorkflowId == AllJobTypesUseSameWorkflowId)
                        //If we don't explicitly call RaisePropertyChanged then views will not update if the workflowId has not changed, even if the workflow status within a given workflow does
                        await RaisePropertyChanged(() => AllJobTypesUseSameWorkflowId);
                }
            }
        }

        public async Task LoadTasksAndActionsForJob(bool newJob, bool prefillJobTasks = false)
        {
            try
            {
                if (newJob)
                {
                    // The previous loading flag is remembered so that a caller which had already
                    // set it keeps control of clearing it.
                    var currentlyLoadingJobTasks = LoadingJobTasks;
                    LoadingJobTasks = true;
                    JobTaskStatus = JobAssetStatus = JobActionStatus = "Checking for task template";

                    JobType jobType = null;
                    // Uses the first asset type in the contract that maps to a job type, and stops
                    // searching there.
                    foreach (var assetType in await SelectedContract.GetAssetTypesInContract())
                    {
                        jobType = await _jobTypeService.TryToFindJobTypeForAssetType(assetType);
                        if (jobType != null)
                            break;
                    }

                    if (jobType != null)
                    {
                        JobTaskStatus = JobAssetStatus = JobActionStatus = "Matching job type with tasks";

                        await TaskGroupService.UpdateWithMatchingTaskGroupForJobType(JobType, _auditLogService,
                            $"for job edit for job {Job._id} - {Job.UniqueID}");

                        if (prefillJobTasks)
                            await TaskGroupService.PrefillTaskGroupTasksWithValues(TaskGroups);

                        // Switches the job to the matched job type only when it differs, so the
                        // selection handlers are not triggered again for no reason.
                        if (JobType._id != jobType._id)
                            await JobTypeSelected_Invoked(jobType._id);
                    }
                    else
                        MakeTaskGroupsExpandedByDefault();
                    
                    if (!currentlyLoadingJobTasks)
                        LoadingJobTasks = false;
                }
                else
                {
                    var originalJobActions =
                        (await _jobActionRepository.WhereAsync(a => a.JobID == Job._id && a.Status == (int) Status.Alive))
                        .ToList();

                    // These are the actions that existed when the job was loaded; SaveActions
                    // never archives them.
                    _downloadedJobActions = originalJobActions;
                }

                // Forces validation after loading, even when nothing raised a value change.
                TaskViewModel.TaskGroupViewModel_ValueChanged(null, EventArgs.Empty);
            }
            catch (Exception e)
            {
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, "TaskViewModel",
                    $"Failed to load tasks and actions for job {Job}", e, fullSyncService.LastUsedHost);
            }
        }

        private async Task SetTaskValuesFromAsset()
        {
            if (SelectedAsset != null)
                try
                {
                    await TaskViewModel.PopulateTaskValuesFromAsset(
                        SelectedAsset.AssetID, TaskGroups.ToList());
                }
                catch (Exception e)
                {
                    var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                    await _logService.AddServerAndLocalLog(LogLevel.Critical, "TaskViewModel",
                        $"Failed copying task values from {SelectedAsset} into job", 
                        e, fullSyncService.LastUsedHost);
                    await _userDialogService.AlertAsync($"Some values could not be copied from {SelectedAsset}",
                        "Error copying asset values");
                }
        }

        private void UpdateActionIdInActionPhotos(List<IPhoto> photos, int originalId, int newId)
        {
            if (photos.IsNullOrEmpty()) return;
            // ForAll runs in parallel with no ordering, so this relies on each photo being updated
            // on its own, with no shared state between photos.
            photos.AsParallel().ForAll(photo =>
            {
                // Only photos attached to a JobAction are re-pointed. A photo from another table
                // with the same numeric ID is left alone.
                if (photo.SourceTableName == "JobAction" && photo.SourceTableID == originalId)
                    photo.SourceTableID = newId;
            });
        }

        private void UpdateJobIdInJobActions(List<TaskViewModel> tasks, int originalId, int newId)
        {
            if (tasks.IsNullOrEmpty()) return;
            tasks.AsParallel().ForAll(task =>
            {
                // Walks child tasks recursively, so nested actions owned by the old ID are
                // re-owned too.
                if (task.Action?.OwnerID == originalId) task.Action.OwnerID = newId;
                if (!task.ChildTasks.IsNullOrEmpty()) UpdateJobIdInJobActions(task.ChildTasks, originalId, newId);
            });
        }

        private void UpdateIdInJobActions(List<TaskViewModel> tasks, int originalId, int newId)
        {
            if (tasks.IsNullOrEmpty()) return;
            tasks.AsParallel().ForAll(task =>
            {
                // When an action's local ID changes, its photos are moved to the new ID in the
                // same step, so they are not left pointing at the old ID.
                if (task.Action?._id == originalId)
                {
                    task.Action._id = newId;

                    // Passes a copy of the list made by ToList, but the photo objects inside it
                    // are shared, so their SourceTableID changes still reach the task's photos.
                    UpdateActionIdInActionPhotos(task.ActionPhotos.ToList(), originalId, newId);
                }

                if (!task.ChildTasks.IsNullOrEmpty()) UpdateIdInJobActions(task.ChildTasks, originalId, newId);
            });
        }

        public async Task<bool> SaveActions(int ownerID, string ownerUniqueID)
        {
            var result = true;

            // Collects the task IDs of top-level tasks and their direct children. Actions for
            // these tasks are never archived by this save.
            var allValidTaskIDs = new List<int>();
            _taskGroups.ToList().ForEach(group =>
            {
                allValidTaskIDs.AddRange(group.Tasks.ConvertAll(t => t.TaskID));
                foreach (var groupTask in group.Tasks)
                {
                    if (groupTask.ChildTasks != null && groupTask.ChildTasks.Count > 0)
                        allValidTaskIDs.AddRange(groupTask.ChildTasks.ConvertAll(t => t.TaskID));
                }
            });

            var downloadedJobActionIds = _downloadedJobActions.ConvertAll(ja => ja._id);

            // Archives only stored actions for this owner whose task is no longer on screen and
            // which were not among the actions loaded when the job was opened. Actions loaded at
            // open time are kept even if their task is gone.
            var jobActionsToDelete =
                await _jobActionRepository.WhereAsync(ja => ja.JobID == ownerID &&
                                                  !allValidTaskIDs.Contains(ja.JobTaskID) &&
                                                  !downloadedJobActionIds.Contains(ja._id));
            foreach (var jaToDelete in jobActionsToDelete)
            {
                // Rows are archived by status rather than deleted, so they stay in the table with
                // a non-alive status.
                jaToDelete.Status = (int) Status.Archived;
                await _jobActionRepository.InsertOrUpdateAsync(jaToDelete);
            }

            if (_taskGroups != null)
                foreach (var taskGroup in _taskGroups)
                {
                    var tempResult = result;
                    // Uses the non-short-circuiting & so that every task group still saves after
                    // an earlier group returns false; the method returns false if any group
                    // failed.
                    result = tempResult & await taskGroup.SaveTasks(ownerID, ownerUniqueID, false);
                }

            return result;
        }

        private void TaskGroupViewModel_ValueChanged(object sender, EventArgs e)
        {
            Validate();
        }

        private void TaskGroupViewModel_ExpandedToggled(object sender, EventArgs e)
        {
            Validate();
        }

        private async Task LoadValuesFromJobIdOrUniqueIdForLinkedJob(int? jobID, string uniqueId)
        {
            if (uniqueId != null || jobID != null)
            {
                Job originalJob;
                // A unique ID takes precedence over a numeric ID when both are given.
                if (uniqueId == null)
                    originalJob = await _jobRepository.FindAsync(j => j._id == jobID);
                else
                    originalJob = await _jobRepository.FindAsync(j => j.UniqueID == uniqueId);

                if (originalJob == null)
                {
                    await _logService.AddLog(LogLevel.Critical, "EditJobViewModel",
                        $"Error creating made safe job for job '{uniqueId}' or ID: {jobID}");
                    ShowAlert(StandardErrorTitle,
                        "We were unable to create another job using the values from the job. Please create your job manually.");
                    return;
                }

                Job.LinkedJobID = originalJob._id;
                Job.LinkedJobUniqueID = originalJob.UniqueID;

                await LoadContractCardFromContractId(originalJob.ContractID);
                // A linked job keeps the original job's region and contract, so both are locked.
                RegionLocked = true;
                ContractLocked = true;
                await UseCurrentLocationForAssetDetailsAndClassification(true);

                await SetClassificationResponseAndDueDate(null, null);
                await SetResponseAndDueDate();

                // An original job with no asset passes 0 as the asset ID.
                await CreateAutomaticJobAssets(originalJob.AssetID.GetValueOrDefault(), false);
            }
        }


        private async Task LoadValuesByCopyingJobWithUniqueId(string uniqueId, bool linkingJob)
        {
            try
            {
                // These flags mark the copy as in progress. They are cleared after the try/catch,
                // so they reset whether the copy succeeded or failed.
                _loadingJobCopiedFromUniqueId = true;
                LoadingInitialValues = true;

                LocationStatusDescription = "Loading previously completed job";
                
                var originalJob = await _jobRepository.FindAsync(j => j.UniqueID == uniqueId);
                if (originalJob == null)
                {
                    await _logService.AddLog(LogLevel.Critical, "EditJobViewModel",
                        $"Error copying job '{uniqueId}'");
                    ShowAlert(StandardErrorTitle, $"We were unable to copy job {uniqueId}, please enter job details manually");
                    return;
                }

                var updatedAsset = await _assetService.UpdateWithCurrentAssetLocation(originalJob.Asset.ToSnappedAsset());

                Job.AssetID = updatedAsset._id;
                Job.AssetUniqueID = updatedAsset.UniqueID;
                Job.CompletedLocation = originalJob.CompletedLocation;

                await LoadContractCardFromContractId(originalJob.ContractID);

                var imageTypes = await _imageTypeRepository.WhereAsync(it =>
                    it.Status == (int) Status.Alive && it.ApplyToJobs == true);

                _jobPhotos = new List<JobPhoto>();
                if (originalJob.JobPhotos != null)
                {
                    foreach (var jobPhoto in originalJob.JobPhotos)
                    {
                        // Copies only photos that no longer need uploading and whose image type
                        // still applies to jobs. When no image types apply, every photo qualifies.
                        if (!JobPhotoNeedsUploading(jobPhoto) &&
                            (imageTypes.Count <= 0 || imageTypes.Any(it => it._id == jobPhoto.ImageTypeID)))
                        {
                            // The photo files are duplicated so the copy does not share files with
                            // the original job.
                            var jobPhotoToAdd = jobPhoto.ClonePhotoData<JobPhoto>();
                            await MvxIoCProvider.Instance.Resolve<IPhotoService>()
                                .CopyPhotoFilesAsync(jobPhoto, jobPhotoToAdd, App.PhotoFileExtension);
                            _jobPhotos.Add(jobPhotoToAdd);
                        }
                    }
                }

                ContractLocked = true;

                //This line must come after the call to LoadContractCard because within LoadContractCard we call CreateAutomaticJobAssets and AsyncFields.InitialisationTask, the former of which calls a non-awaited SetResponseAndDueDate(false)
                //  this would set this value to false after it had been initialised below. 
                RegionLocked = true;

                // A usage amount that does not parse as a float becomes null instead of failing
                // the copy.
                var hasValidFloatValue = float.TryParse(originalJob.UsageAmount, out var floatUsageAmount);
                SelectedTotalUsed = originalJob.TotalUsed;
                SelectedUsageAmount = hasValidFloatValue ? floatUsageAmount : (float?) null;

                SelectedCompletedJobAction = originalJob.CompletedJobAction;

                var classificationTasks =
                    new List<Task>
                    {
                        _classificationQuestionService.CreateAllClassificationQuestionsForJobs(originalJob.Contract),
                        _responseService.CreateAllResponsesForJobs(originalJob.Contract)
                    };
                await classificationTasks.WhenAll();

                // Started here but awaited later, so it can run while the response and job state
                // are being set.
                _createClassificationTask = _classificationService.CreateAllValidClassificationsForJob(originalJob);

                var classification =
                    await _classificationRepository.FindAsync(c => c._id == originalJob.ClassificationID);

                int? numberOfChildClassificationEntities = 0;

                if (classification != null)
                {
                    var nonAttachedChildValues =
                        await ClassificationService.RetrieveNonAttachedChildClassifications();
                    // Only alive child entities are kept for each key.
                    foreach (var nacv in nonAttachedChildValues)
                        SelectedClassificationChildEntities[nacv.Key] =
                            nacv.Value.Where(cc => cc.Status == (int) Status.Alive)
                                .ToList();

                    await SetClassificationResponseAndDueDate(classification.Carriageway,
                        originalJob.ClassificationChildEntities);

                    numberOfChildClassificationEntities =
                        SelectedCarriagewayClassification?.ClassificationChildEntities?.Count;
                }

                UsageAmount = originalJob.UsageAmount;
                if (originalJob.JobStateID != null)
                    SelectedJobState =
                        _jobStates.Find(js => js.JobStateID == originalJob.JobStateID);
                else
                    SelectedJobState = _jobStates.FirstOrDefault();

                // Falls back to the first category of type 0 when the original job's category is
                // not available.
                if (_categories != null && _categories.Any())
                    SelectedCategory = _categories.Find(c => c._id == originalJob.CategoryID) ??
                                       _categories.FirstOrDefault(c => c.CategoryType == 0);

                MarkingTypeId = originalJob.MarkingTypeID;
                QuantityApplied = originalJob.QuantityApplied;
                ActionRequired = originalJob.ActionRequired;

                // Takes the job state straight from the original job and locks it, but only for an
                // existing job that needs an automatic job state or has no required state yet.
                if ((AutomaticJobStateRequired || _requiredJobStateId == null) && !NewJob)
                {
                    SelectedJobState = _jobStates.FirstOrDefault(js => js._id == originalJob.JobStateID);
                    _requiredJobStateId = SelectedJobState?._id;
                    _lastSelectedJobStateId = SelectedJobState?._id;
                    JobStateEditable = false;
                }

                await SetResponseAndDueDate();

                await _createClassificationTask;

                PromptUserToReviewWorkflow = false;

                // Date issued uses the original job's date when the contract keeps it, the current
                // time when linking, and otherwise the classification's date.
                long? classificationDateIssued = classification?.DateIssued;
                var maintainDateIssued = SelectedResponse?.Contract?.MaintainDateIssued ?? false;
                if (maintainDateIssued)
                    classificationDateIssued = originalJob.DateIssued;
                else if (linkingJob)
                    classificationDateIssued = TimeUtilities.GetCurrentUnixTimestampMillis();
                await AddCreatedRecordsAndSaveToDb(classificationDateIssued,
                    classification, originalJob.ClassificationChildEntities,
                    numberOfChildClassificationEntities);

                // Photos are saved before the job row is written, so they are already stored when
                // the job is.
                foreach (var jobPhoto in _jobPhotos)
                    await _jobPhotoRepository.InsertOrUpdateAsync(jobPhoto);

                await _jobRepository.InsertOrUpdateAsync(Job);

                await RaiseAllPropertiesChanged();
                 
                // With a feature code, only the task groups for that feature are selected and
                // shown at medium notification state; without one, the original job's live tasks
                // decide the selection.
                if (SingleJobTaskToSelectFromFeatureCode != null)
                {
                    //UpdateSelection clears the previous selection before the new one is added
                    await TaskGroupService.UpdateSelection(feature: SingleJobTaskToSelectFromFeatureCode);  
                    var newTaskGroupViewModels = new List<(TaskGroupViewModel, JobTaskNotificationState)>();
                    foreach (var taskGroup in TaskGroupService.SelectedTaskGroups)
                    {
                        var taskGroupViewModel = new TaskGroupViewModel(taskGroup);
                        taskGroupViewModel.DisplayedFeature = SingleJobTaskToSelectFromFeatureCode;
                        newTaskGroupViewModels.Add((taskGroupViewModel, JobTaskNotificationState.Medium));
                    }

                    AddRemoveTaskGroupViews(newTaskGroupViewModels);
                }
                else
                {
                    var allJobTasks =
                        (await _jobTaskRepository.WhereAsync(jt => jt.JobID == originalJob._id &&
                                                          jt.Status == (int) Status.Alive)).ConvertAll(
                            jt => jt.ToJobTask());
                    
                    TaskGroupService.UpdateSelectionFromAllAvailableTaskGroupsAndJobTasks(allJobTasks);
                }

                var allJobActions =
                    await _jobActionRepository.WhereAsync(jt => jt.JobID == originalJob._id &&
                                                        jt.Status == (int) Status.Alive);
                var jobActionIds = allJobActions.ConvertAll(ja => ja._id);
                var photosInJobActions =
                    await _photoService.PhotosUsedAsUserDefinedJobPhotosInJobActions(jobActionIds);

                await PrepareTaskAndActions(newJob: false, prefillJobTasks: false,
                    cleanImageTypeConstraints: true);

                // The job action photos are stored after the tasks and actions are prepared.
                await _jobActionPhotoRepository.InsertAllAsync(photosInJobActions.Cast<JobActionPhoto>().ToList());
            }
            catch (Exception e)
            {
                _logService.AddLog(LogLevel.Critical, "EditJobViewModel",
                    $"Error copying job '{uniqueId}'", e).FireAndForget();
                ShowAlert(StandardErrorTitle, $"We were unable to copy job {uniqueId}, please enter job details manually");
            }

            _loadingJobCopiedFromUniqueId = false;
            LoadingInitialValues = false;
            LocationStatusDescription = LocationStatusDescriptionOnInitialisation();
        }


        private async Task<long?> AdjustDateByMadeSafeDueDateAddDaysSetting(long? date, int jobTypeId)
        {
            // The setting is read per job type; for example, "MadeSafeDueDateAddDays_7" holding
            // "2" moves the due date two days later.
            var addDaysToDueDateSettingName = $"MadeSafeDueDateAddDays_{jobTypeId}";
            if (int.TryParse(
                (await _contractSettingRepository.FindAsync(cs =>
                    cs.Status == (int) Status.Alive &&
                    cs.Name == addDaysToDueDateSettingName &&
                    cs.ContractID == SelectedContract._id))?.Value ?? "0", out var numberOfDaysToAdd))
                return date.AddDays(numberOfDaysToAdd);
            return date;
        }

        private async Task LoadValuesFromInspection(string uniqueId, int? id,
            bool copyInspectionCarriageway, List<int> inspectionContractRoadIds)
        {
            await _inspectionActionSyncService.Invoke(inspectionActions =>
                LoadValuesFromInspectionAction(uniqueId, id,
                    copyInspectionCarriageway, inspectionContractRoadIds).RunInBackground());

            // After the sync call returns, the loading dialog is hidden and the inspection link is
            // cleared from the job.
            _userDialogService.HideLoading();
            _isPrepared = false;
            Job.InspectionAction = null;
            Job.InspectionActionID = null;
            Job.FromInspectionActionUniqueID = null;
        }

        private async Task LoadValuesFromInspectionAction(string uniqueId, int? id,
            bool copyInspectionCarriageway, List<int> inspectionContractRoadIds)
        {
            var inspectionAction = await _inspectionActionRepository.FindAsync(ia => ia.UniqueID == uniqueId);
            var jobClassification = await ClassificationService.ReverseMatchClassificationBasedOnLocationData(
                inspectionAction.InspectionContractRoad.ContractID, inspectionAction.AssetTypeID,
                inspectionAction.AssetSubtypeID, inspectionAction.ClassificationType,
                inspectionAction.ClassificationResponse, inspectionAction.LocationDescription);

            // With no contract road IDs the list is null, so no road can match.
            var matchingContractRoads = inspectionContractRoadIds.Count > 0
                ? await _inspectionContractRoadRepository.WhereAsync(icr =>
                    inspectionContractRoadIds.Contains(icr._id))
                : null;

            var inspectionContractRoad = matchingContractRoads?[0];
            // A road on the selected contract takes precedence; otherwise the road on the
            // inspection's own contract is used.
            if (SelectedContract != null)
                inspectionContractRoad = matchingContractRoads?.Find(icr =>
                    icr.ContractID == SelectedContract._id);

            inspectionContractRoad =
                inspectionContractRoad ??
                matchingContractRoads.FirstOrDefault(icr =>
                    icr.ContractID == inspectionAction.InspectionContractRoad.ContractID);

            // Looks up the asset for the chosen road only when more than one road was supplied.
            // Otherwise the inspection's own asset is used.
            var asset = inspectionContractRoadIds.Count > 1 && inspectionContractRoad != null
                ? await AssetService.AssetForInspectionContractRoad(inspectionAction, inspectionContractRoad)
                : inspectionAction.Asset;

            SetClassificationAndContract(jobClassification, inspectionContractRoad.Contract);

            await SetCategoryAndMarkingType(jobClassification);

            await LoadValuesFromInspection(copyInspectionCarriageway, asset);

            // The due date comes from the first source that has a value: the inspection action's
            // due date, then the road's specified date, then its response time.
            var dueDate = inspectionAction.DueDateApplied
                          ?? (long?) inspectionContractRoad.ResponseCodeApplySpecifiedDate
                          ?? (long) inspectionContractRoad.ResponseTimeApplied;
            await SetClassificationResponseAndDueDate(jobClassification?.Carriageway,
                inspectionAction.InspectionClassificationQuestions);

            var reportedResponse = _useCarriagewayForResponse
                ? SelectedCarriagewayClassification?.Response
                : SelectedClassification.Response;
            // A due date of 0, a "No Response" response or no response at all leaves the response
            // and due date for the user to choose, instead of filling them in automatically.
            if (dueDate == 0 ||
                //Either the machine created response is 'No Response' or the Inspector has selected to override the response to be no response
                reportedResponse is
                    {Name: NoResponseResponse, ResponseCodeCombo: NoResponseResponseCode}

                //If a response is not carried over then we will not advance to the next screen
                ||
                (_useCarriagewayForResponse && SelectedCarriagewayClassification?.Response == null)
                || (!_useCarriagewayForResponse && SelectedClassification.Response == null)
            )
                ShowAlert("The Response and Due Date could not be calculated automatically from the inspection, please manually select them on the next screen");
            else
            {
                SelectedDueDate = TimeUtilities.ConvertLongToNullableDate(
                    (await AdjustDateByMadeSafeDueDateAddDaysSetting(dueDate, inspectionAction.JobTypeID))
                    .GetValueOrDefault());

                // When the contract keeps date issued, it is set to match the adjusted due date.
                if (SelectedContract.MaintainDateIssued &&
                    SelectedDueDate.HasValue)
                    DateIssued = SelectedDueDate.Value.ToUnixTimeMilliseconds();

                AdjustDueDateDownWhenManuallyUpdated();
                ClearResponseWhenManuallyUpdated();
            }

            //If an inspectionAction is not yet completed, then it has no notes to copy
            if (inspectionAction.DateActioned != null && Job.Notes == null)
                Job.Notes = $"Inspection notes: {inspectionAction.GetCommentsForJob()}";

            Job.InspectionAction = inspectionAction;
            Job.InspectionActionID = id;
            Job.FromInspectionActionUniqueID = uniqueId;

            if (Job.FromInspectionActionUniqueID != null)
            {
                await PopulateOrUpdateActionWithPhoto(Job.FromInspectionActionUniqueID, 
                    await _inspectionActionPhotoRepository.WhereAsync(iap =>
                        iap.InspectionActionID == inspectionAction._id));

                await _inspectionActionSyncService.Invoke(inspectionActions => LoadValuesFromInspectionAction(
                    inspectionActions.ConvertAll(ia => ia.UniqueID),
                    inspectionActions
                        .Select(ia => ia.InspectionID != null
                            ? (ia.InspectionContractRoad.ContractID, (int) ia.InspectionID)
                            : ((int, int)?) null)
                        .Where(tuple => tuple != null)
                        .Distinct().ToList()
                ).RunInBackground());
            }

            if (Job.Asset != null && Job.FromInspectionActionUniqueID != null)
                await PrepareTaskAndActions(NewJob, false, true, inspectionAction,
                    Job.InspectionActionID == null
                        ? (await _inspectionActionSyncService.GetAllValuesForExternalParent(uniqueId))
                        .ToList()
                        : null);
        }


        private async Task<List<AssetTypeGroupedByName>> GetAssetTypes(int? contractID = null)
        {
            var assetTypeGroupedByName =
                (await _assetTypeService.AssetTypesForCreatingJobs(contractID)).GroupBy(assetType => assetType.Name);
            var groupedAssetTypes = new List<AssetTypeGroupedByName>();
            foreach (var assetTypeGrouping in assetTypeGroupedByName)
            {
                var assetType = new AssetTypeGroupedByName();
                var assetTypes = assetTypeGrouping.ToList();
                assetType.AssetTypeName = assetTypes[0].Name;
                assetType.AssetTypePrefix = assetTypes[0].Prefix;
                assetType.AssetBackgroundColour = assetTypes[0].BackgroundColour;
                assetType.AssetForegroundColour = assetTypes[0].ForegroundColour;
                assetType.AssetTypes = assetTypes;
                groupedAssetTypes.Add(assetType);
            }

            return groupedAssetTypes;
        }

        public async Task<Contract> GetDefaultContract()
        {
            try
            {
                Contract defaultContract = null;
                // A configured default contract always takes precedence over contracts found from
                // asset types.
                if (await _dbSettingService.GetBooleanValue("Use Default Contract For Jobs"))
                {
                    var defaultContractId = await _dbSettingService.GetIntValue("Default Contract");
                    if (defaultContractId != null)
                        defaultContract = await _contractService.WithID(defaultContractId.Value);
                }

                if (defaultContract != null)
                    return defaultContract;

                var assetTypes = new List<AssetType>();
                // Which asset types are searched: the allowed list if one is set, the asset type
                // of the selected job or asset if not using all types, or every alive asset type.
                if (_allowedAssetTypeIds != null)
                    assetTypes = await _assetTypeService.Repository.WhereAsync(at =>
                        _allowedAssetTypeIds.Contains(at._id));
                else if (!_useAllAssetTypes)
                {
                    var selectedAssetTypeID = SelectedAsset?.AssetTypeID;
                    if (selectedAssetTypeID == null)
                    {
                        var jobID = _parameter?.JobID;
                        var job = await _jobRepository.FindAsync(j => j._id == jobID);
                        // A job without an asset looks up asset ID 0.
                        selectedAssetTypeID = (await _assetService.FindAssetCore(job?.AssetID ?? 0))?.AssetTypeID;
                    }

                    assetTypes = await _assetTypeService.Repository.WhereAsync(at =>
                        at._id == selectedAssetTypeID);
                }
                else
                    assetTypes = await _assetTypeService.Repository.WhereAsync(at =>
                        at.Status == (int) Status.Alive);

                var distinctCompanyIds = assetTypes.Where(at => at.CompanyID != null).Select(at => (int) at.CompanyID)
                    .Distinct()
                    .ToList();
                var filter = new ContractFilter
                {
                    AssetTypeIdsInContract = _allowedAssetTypeIds,
                    UserId = App.UserID,
                    FilterOutNotPreferred = true,
                    AssetTypeCompanyIds = distinctCompanyIds
                };

                var contracts = await _contractService.GetContracts(filter);
                // A contract is returned only when the filter leaves exactly one. Zero or several
                // give null, so the caller falls back to its own choice.
                if (contracts.Count == 1) return contracts[0];
            }
            catch (Exception e)
            {
                await _logService?.AddLog(LogLevel.Critical, "EditJobViewModel",
                    $"Error setting default contract for {Job?._id}/{Job?.UniqueID}, {_parameter.JobID}/{_parameter.JobUniqueID}",
                    e);
            }

            return null;
        }

        private async Task PrepareNewJob(string jobUniqueIdLinkedJob, int? jobIdLinkedJob,
            string copyFromJobUniqueId,
            string fromInspectionUniqueId,
            string fromInspectionActionUniqueId,
            string assetUniqueId,
            int? assetID,
            int? fromInspectionId,
            int? fromInspectionActionId,
            bool? copyInspectionCarriageway,
            List<int> inspectionContractRoadIds)
        {
            try
            {
                if (jobUniqueIdLinkedJob != null || jobIdLinkedJob != null)
                {
                    await LoadValuesFromJobIdOrUniqueIdForLinkedJob(jobIdLinkedJob, jobUniqueIdLinkedJob);

                    // Tasks are prepared as a new job only when the link came from a unique ID.
                    await PrepareTaskAndActions(jobUniqueIdLinkedJob != null, false, false);
                }

                if (copyFromJobUniqueId != null)
                {
                    // Copying can change whether the job type picker is shown automatically, so
                    // the earlier value is put back afterwards.
                    var newJobTypePickerVisibleAutomatic = JobTypePickerVisibleAutomatic;
                    await LoadValuesByCopyingJobWithUniqueId(copyFromJobUniqueId, true);
                    JobTypePickerVisibleAutomatic = newJobTypePickerVisibleAutomatic;

                    await PrepareTaskAndActions(false, false, false);
                }

                if (fromInspectionUniqueId != null)
                {
                    await LoadValuesFromInspection(fromInspectionUniqueId, fromInspectionId,
                        copyInspectionCarriageway.HasValue && copyInspectionCarriageway.Value,
                        inspectionContractRoadIds);
                }

                if (fromInspectionActionUniqueId != null)
                    await LoadValuesFromInspectionAction(fromInspectionActionUniqueId, fromInspectionActionId,
                        copyInspectionCarriageway.HasValue && copyInspectionCarriageway.Value,
                        inspectionContractRoadIds);

                if (assetUniqueId != null || assetID != null)
                {
                    Asset asset;
                    if (assetUniqueId != null)
                        asset = await _assetService.AssetWithUniqueId(assetUniqueId);
                    else
                        asset = await _assetService.WithID((int) assetID);
                    // An asset that cannot be found ends preparation early, so the default
                    // contract, the alerts and the date adjustments below are skipped.
                    if (asset == null)
                    {
                        _logService.AddLog(LogLevel.Critical, "EditJobViewModel",
                            $"Asset with Unique ID {assetUniqueId} and ID {assetID} could not be found").FireAndForget();
                        return;
                    }

                    SelectedAsset = asset;
                }


                //Done after the above matching is finished, as it treats a null _parameter.DefaultContractId as meaning that it should search for the default job for the deviceAssetTypes

                if (SelectedContract == null)
                    SelectedContract = await GetDefaultContract() ?? AvailableContracts.FirstOrDefault();

                // The user is warned whenever classification, asset or contract is still missing
                // after matching.
                if (SelectedClassification == null || SelectedAsset == null || SelectedContract == null)
                    await _userDialogService.AlertAsync(JobMatchingFailedMessage, JobMatchingFailedTitle);

                AdjustDueDateDownWhenManuallyUpdated();
                ClearResponseWhenManuallyUpdated();

                // Date issued is filled in only when nothing above has set it.
                if (DateIssued == null)
                    AdjustDateIssuedWhenManuallyUpdated();

                if (PromptUserToReviewWorkflow) PromptUserToCheckWorkflow();
            }
            catch (Exception e)
            {
                _logService.AddLog(LogLevel.Critical, "EditJobViewModel",
                    "Error matching job with inspection", e).FireAndForget();
                ShowAlert(StandardErrorTitle, JobMatchingFailedMessage);
            }
        }

        private async Task LoadJob(int jobId, string uniqueID)
        {
            Job originalJob;
            if (uniqueID != null)
                originalJob = await _jobRepository.FindAsync(j => j.UniqueID == uniqueID);
            else
                originalJob = await _jobRepository.FindAsync(j => j._id == jobId);

            if (originalJob == null)
            {
                ShowAlert(StandardErrorTitle, YouCannotEditAJobThatDoesNotExistMessage);
                // Closes the screen when the job cannot be found, since there is nothing to edit.
                Close(this);
            }
            else
            {
                Job = Mapper.Map<JobViewModel>(originalJob);

                // Copies the response ID from the loaded response when the ID itself was not
                // mapped.
                if (Job.ResponseId == null && Job.Response != null)
                    Job.ResponseId = Job.Response._id;

                // Waits for classifications to be created before resolving the classification
                // type.
                await _createClassificationTask;

                if (Job.ClassificationType != null)
                {
                    var classificationType = await _dbValues.ClassificationTypeFromGroupId(Job.ClassificationType);
                    if (classificationType != null)
                        SelectedClassificationType = classificationType.Title;
                }

                if (Job.AssetHierarchyItemID != null)
                {
                    var hierarchyItem = await _assetHierarchyItemRepository.FindAsync(ahi =>
                        ahi.AssetHierarchyItemID == Job.AssetHierarchyItemID);

                    await UpdateAssetHierarchiesAndHierarchyItems(hierarchyItem);
                }

                RefreshUploadStatuses();

                PromptUserToReviewWorkflow = false;
            }
        }

        private async Task<string> GetParentJobDetails()
        {
            string parentJobsString = "";
            if (Job.ReducingJobID != null)
            {
                try
                {
                    var currentJob = await _jobRepository.FirstOrDefaultAsync(j => j._id == Job.ReducingJobID);
                    // Follows the ReducingJobID chain upwards and puts each earlier job's response
                    // on top, one job per line, so the oldest job comes first.
                    while (currentJob != null)
                    {
                        if (parentJobsString == "")
                        {
                            // A job with an empty response name is joined with a space instead of
                            // " - ".
                            parentJobsString = currentJob.Response.Name +
                                               (string.IsNullOrEmpty(currentJob.Response.Name) ? " " : " - ") +
                                               currentJob.Response.DueWithin;
                        }
                        else
                        {
                            parentJobsString = currentJob.Response.Name +
                                               (string.IsNullOrEmpty(currentJob.Response.Name) ? " " : " - ") +
                                               currentJob.Response.DueWithin + "\n" + parentJobsString;
                        }
                        currentJob = await _jobRepository.FirstOrDefaultAsync(j => j._id == currentJob.ReducingJobID);
                    }
                }
                catch (NullReferenceException nre)
                {
                    var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                    await _logService.AddServerAndLocalLog(LogLevel.Critical, "EditJobViewModel", $"Null reference exception chasing job chain for {Job}", nre, fullSyncService.LastUsedHost);
                    return parentJobsString;
                }
            }
            return parentJobsString;
        }

        /// <summary>
        /// The hierarchy is shown only when hierarchies exist and the user can either edit them or
        /// already has items selected.
        /// </summary>
        public bool ShowHierarchy => !AssetHierarchyViewModel.AssetHierarchies.IsNullOrEmpty() && (
                                         !AssetHierarchyViewModel.Disabled ||
                                         !AssetHierarchyViewModel.SelectedAssetHierarchyItems.IsNullOrEmpty());
    }
}
