/*
 * Sets up the job editor's workflow section, saves the job's task actions, rewrites action and
 * photo IDs, fills a linked job from an existing one, and picks a default contract and asset type
 * groups. InitialiseWorkflowViewModel builds per-job-type contract setting names and prepares
 * WorkflowViewModel. RefreshWorkflowViewModel and DetermineIfAllJobTypesUseSameWorkflowId both
 * call it, and the shared AllJobTypesUseSameWorkflowId property decides whether a job type change
 * needs a fresh setup. SaveActions archives job actions no longer shown and then has every task
 * group save its tasks. The ID helpers walk task trees recursively so that actions and their
 * photos follow a changed ID.
 */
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
using JobType = NormeTix.Models.JobType;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {

        /// <summary>
        /// Uses the given job type, or else the displayed one; with neither, the workflow section
        /// is hidden. Setting names join a prefix and the job type ID, so job type 7 reads the
        /// WorkflowIDForJobType prefix followed by "_7".
        /// </summary>
        private async Task InitialiseWorkflowViewModel(int? jobTypeId = null)
        {
            var chosenJobTypeId = jobTypeId ?? DisplayedJobType?._id;
            if (chosenJobTypeId != null)
            {
                // This one permission check serves two purposes: it is ORed with CanEditJob to
                // allow editing, and it alone, with the contract, decides visibility below.
                var canEditWorkflow =
                    await _permissionsService.IsUserAllowedByUsersCompany(
                        JobLocationKey, "Device - Edit Workflow");

                // DefaultItemSetting is left null for completed jobs or users who cannot edit the
                // job, so no default workflow item is applied in those cases.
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
                // Initialize runs after Prepare, following the MvvmCross order, so it works from
                // the arguments just given.
                await WorkflowViewModel.Initialize();

                // CanEditJob alone never shows the section: the contract must use workflows and
                // the user must hold the workflow permission.
                WorkflowVisible = WorkflowViewModel.ContractUsesWorkflows && canEditWorkflow;
            }
            else
                WorkflowVisible = false;
        }

        /// <summary>
        /// Runs only when a job type is displayed and either the workflow was never initialised or
        /// the job type ID changed. The visibility, workflow ID and starting item are captured
        /// first so the result can be compared afterwards.
        /// </summary>
        private async Task RefreshWorkflowViewModel(JobType previousJobType)
        {
            if (DisplayedJobType != null)
                if (!WorkflowViewModel.Initialized || previousJobType?._id != DisplayedJobType._id)
                {
                    var initialVisibility = WorkflowViewModel.ContractUsesWorkflows;
                    var initialWorkflowId = WorkflowViewModel.WorkflowId;
                    var initialWorkflowItem = WorkflowViewModel.FromWorkflowItem;

                    // A non-null AllJobTypesUseSameWorkflowId means every job type shares one
                    // workflow, so changing type needs no new setup.
                    if (AllJobTypesUseSameWorkflowId == null)
                        await InitialiseWorkflowViewModel();

                    // New jobs get no toast; for an existing job the user is told when the
                    // workflow ID or starting item changed, or when a shown workflow no longer
                    // applies.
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

        /// <summary>
        /// Works only for a new job with a selected contract. It loads the contract's active job
        /// types and the active settings whose names start with either workflow prefix. It then
        /// checks whether every job type has identical workflow ID and default item values.
        /// </summary>
        private async Task DetermineIfAllJobTypesUseSameWorkflowId()
        {
            var contract = SelectedContract;
            if (contract != null && NewJob)
            {
                var contractJobTypes = await _contractJobTypeRepository.WhereAsync(cjt =>
                    cjt.Status == (int)DatabaseValue.Status.Active &&
                    cjt.ContractID == contract._id);
                var jobTypeIds = contractJobTypes.Select(cjt => cjt.JobTypeID).ToList();

                var contractSettings =
                    await _contractSettingRepository.WhereAsync(cs => cs.Status == (int)DatabaseValue.Status.Active
                                                                      && cs.ContractID == contract._id &&
                                                                      (cs.Name.StartsWith(
                                                                           WorkflowViewModel.WorkflowContractSetting
                                                                               .WorkflowIDForJobType) ||
                                                                       cs.Name.StartsWith(
                                                                           WorkflowViewModel
                                                                               .WorkflowDefaultItemSetting
                                                                               .ForJobType)));

                var allJobTypesHaveSameWorkflow = true;
                // The baseline is the first matching setting of any job type. Each job type's
                // exactly named setting must equal it, and a missing setting compares as null.
                // With job types 3 and 5 both set to "12" the check passes. If the setting for 5
                // is missing, null differs from "12" and the loop stops.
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

                // A shared value must also parse as an integer; a null or non-numeric workflow ID
                // falls to the else branch even when all job types agree.
                if (allJobTypesHaveSameWorkflow &&
                    int.TryParse(baseWorkflowIdAsString, out var combinedWorkflowId))
                {
                    AllJobTypesUseSameWorkflowId = combinedWorkflowId;
                    // Any job type would do here because all share the same settings, so the first
                    // is used to build the setting names.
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

                    if (previousAllJobTypesUseSameWorkflowId == AllJobTypesUseSameWorkflowId)
                        //If we don't explicitly call RaisePropertyChanged then views will not update if the workflowId has not changed, even if the workflow status within a given workflow does
                        await RaisePropertyChanged(() => AllJobTypesUseSameWorkflowId);
                }
            }
        }

        /// <summary>
        /// Does nothing without a selected asset. A failure while copying is logged as critical and
        /// shown to the user as an alert, and the job stays open for editing.
        /// </summary>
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
                    // The sync service is resolved only here, to supply its last used host to the
                    // server log entry.
                    var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                    await _logService.AddServerAndLocalLog(LogLevel.Critical, "TaskViewModel",
                        $"Failed copying task values from {SelectedAsset} into job", 
                        e, fullSyncService.LastUsedHost);
                    await _userDialogService.AlertAsync($"Some values could not be copied from {SelectedAsset}",
                        "Error copying asset values");
                }
        }

        /// <summary>
        /// Points photos attached to a JobAction with the old ID at the new ID; photos from other
        /// source tables are left alone even if their IDs match. Each parallel iteration touches
        /// only its own photo.
        /// </summary>
        private void UpdateActionIdInActionPhotos(List<IPhoto> photos, int originalId, int newId)
        {
            if (photos.IsNullOrEmpty()) return;
            photos.AsParallel().ForAll(photo =>
            {
                if (photo.SourceTableName == "JobAction" && photo.SourceTableID == originalId)
                    photo.SourceTableID = newId;
            });
        }

        /// <summary>
        /// Replaces the owner ID on every action in the tree, children included, through recursion.
        /// With originalId 5 and newId 120, an action with OwnerID 5 at any depth ends with OwnerID
        /// 120.
        /// </summary>
        private void UpdateJobIdInJobActions(List<TaskViewModel> tasks, int originalId, int newId)
        {
            if (tasks.IsNullOrEmpty()) return;
            tasks.AsParallel().ForAll(task =>
            {
                if (task.Action?.OwnerID == originalId) task.Action.OwnerID = newId;
                if (!task.ChildTasks.IsNullOrEmpty()) UpdateJobIdInJobActions(task.ChildTasks, originalId, newId);
            });
        }

        /// <summary>
        /// Renames an action's own ID wherever it sits in the tree and also moves that action's
        /// photos to the new ID, so the photos stay attached to it.
        /// </summary>
        private void UpdateIdInJobActions(List<TaskViewModel> tasks, int originalId, int newId)
        {
            if (tasks.IsNullOrEmpty()) return;
            tasks.AsParallel().ForAll(task =>
            {
                if (task.Action?._id == originalId)
                {
                    task.Action._id = newId;

                    UpdateActionIdInActionPhotos(task.ActionPhotos.ToList(), originalId, newId);
                }

                if (!task.ChildTasks.IsNullOrEmpty()) UpdateIdInJobActions(task.ChildTasks, originalId, newId);
            });
        }

        /// <summary>
        /// Returns true only if every task group saved. Before saving, job actions of this owner
        /// whose task is no longer present are archived rather than removed. Downloaded actions are
        /// never archived.
        /// </summary>
        public async Task<bool> SaveActions(int ownerID, string ownerUniqueID)
        {
            var result = true;

            var allValidTaskIDs = new List<int>();
            // Collects the task IDs still present: top-level tasks and their direct children only.
            _taskGroups.ToList().ForEach(group =>
            {
                allValidTaskIDs.AddRange(group.Tasks.ConvertAll(t => t.TaskID));
                foreach (var groupTask in group.Tasks)
                {
                    if (groupTask.ChildTasks != null && groupTask.ChildTasks.Count > 0)
                        allValidTaskIDs.AddRange(groupTask.ChildTasks.ConvertAll(t => t.TaskID));
                }
            });

            // Actions that came from a download are excluded from archiving even when their task
            // is not on screen.
            var downloadedJobActionIds = _downloadedJobActions.ConvertAll(ja => ja._id);

            var jobActionsToDelete =
                await _jobActionRepository.WhereAsync(ja => ja.JobID == ownerID &&
                                                  !allValidTaskIDs.Contains(ja.JobTaskID) &&
                                                  !downloadedJobActionIds.Contains(ja._id));
            // Archiving is a status change saved back through the repository, so the rows remain
            // stored.
            foreach (var jaToDelete in jobActionsToDelete)
            {
                jaToDelete.Status = (int) Status.Archived;
                await _jobActionRepository.InsertOrUpdateAsync(jaToDelete);
            }

            if (_taskGroups != null)
                foreach (var taskGroup in _taskGroups)
                {
                    var tempResult = result;
                    // The non-short-circuiting & together with the await still calls SaveTasks for
                    // every group after an earlier failure; only the combined result turns false.
                    result = tempResult & await taskGroup.SaveTasks(ownerID, ownerUniqueID, false);
                }

            return result;
        }

        /// <summary>
        /// Any value change in a task group triggers validation of the whole job again.
        /// </summary>
        private void TaskGroupViewModel_ValueChanged(object sender, EventArgs e)
        {
            Validate();
        }

        /// <summary>
        /// Expanding or collapsing a group also triggers validation again.
        /// </summary>
        private void TaskGroupViewModel_ExpandedToggled(object sender, EventArgs e)
        {
            Validate();
        }

        /// <summary>
        /// Nothing happens when both identifiers are null. The unique ID is used in preference to
        /// the numeric ID when both are given.
        /// </summary>
        private async Task LoadValuesFromJobIdOrUniqueIdForLinkedJob(int? jobID, string uniqueId)
        {
            if (uniqueId != null || jobID != null)
            {
                Job originalJob;
                if (uniqueId == null)
                    originalJob = await _jobRepository.FindAsync(j => j._id == jobID);
                else
                    originalJob = await _jobRepository.FindAsync(j => j.UniqueID == uniqueId);

                // When the source job cannot be found, the error is logged, the user is told to
                // create the job manually, and the new job stays unlinked.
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

                // The contract comes from the source job and is then locked together with the
                // region, so the linked job keeps the original's contract.
                await LoadContractCardFromContractId(originalJob.ContractID);
                RegionLocked = true;
                ContractLocked = true;
                await UseCurrentLocationForAssetDetailsAndClassification(true);

                // The classification response is reset to null before the response and due date
                // are worked out again.
                await SetClassificationResponseAndDueDate(null, null);
                await SetResponseAndDueDate();

                // A source job without an asset passes 0 as the asset ID.
                await CreateAutomaticJobAssets(originalJob.AssetID.GetValueOrDefault(), false);
            }
        }



        /// <summary>
        /// Reads the MadeSafeDueDateAddDays setting for this job type on the selected contract. A
        /// missing setting counts as "0" and a non-numeric value returns the date unchanged. A
        /// setting of "3" moves the date by three days.
        /// </summary>
        private async Task<long?> AdjustDateByMadeSafeDueDateAddDaysSetting(long? date, int jobTypeId)
        {
            var addDaysToDueDateSettingName = $"MadeSafeDueDateAddDays_{jobTypeId}";
            if (int.TryParse(
                (await _contractSettingRepository.FindAsync(cs =>
                    cs.Status == (int)DatabaseValue.Status.Active &&
                    cs.Name == addDaysToDueDateSettingName &&
                    cs.ContractID == SelectedContract._id))?.Value ?? "0", out var numberOfDaysToAdd))
                return date.AddDays(numberOfDaysToAdd);
            return date;
        }


        /// <summary>
        /// Groups asset types by name and takes the display name, prefix and colours from the first
        /// type in each group. Two types both named "Pole" give a single entry that lists both
        /// types.
        /// </summary>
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

        /// <summary>
        /// A configured default contract wins when the database setting enables it. Otherwise the
        /// contracts are filtered by the relevant asset types' companies and the user, and a
        /// contract is returned only when exactly one matches. No match, several matches or any
        /// exception gives null, and an exception is also logged.
        /// </summary>
        public async Task<Contract> GetDefaultContract()
        {
            try
            {
                Contract defaultContract = null;
                if (await _dbSettingService.GetBooleanValue("Use Default Contract For Jobs"))
                {
                    var defaultContractId = await _dbSettingService.GetIntValue("Default Contract");
                    if (defaultContractId != null)
                        defaultContract = await _contractService.WithID(defaultContractId.Value);
                }

                if (defaultContract != null)
                    return defaultContract;

                // The asset types come from the allowed ID list if one exists, otherwise from the
                // selected or job asset's type, otherwise from all active types.
                var assetTypes = new List<AssetType>();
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
                        // Without a selected asset, the asset type comes from the job named in the
                        // parameters; when that job or its asset is absent, asset ID 0 is looked
                        // up.
                        selectedAssetTypeID = (await _assetService.FindAssetCore(job?.AssetID ?? 0))?.AssetTypeID;
                    }

                    assetTypes = await _assetTypeService.Repository.WhereAsync(at =>
                        at._id == selectedAssetTypeID);
                }
                else
                    assetTypes = await _assetTypeService.Repository.WhereAsync(at =>
                        at.Status == (int)DatabaseValue.Status.Active);

                // Asset types with no company are left out of the company filter.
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

        /// <summary>
        /// Hierarchies must exist, and the section shows when editing is enabled or something is
        /// already selected; a disabled selector with nothing chosen stays hidden.
        /// </summary>
        public bool ShowHierarchy => !AssetHierarchyViewModel.AssetHierarchies.IsNullOrEmpty() && (
                                         !AssetHierarchyViewModel.Disabled ||
                                         !AssetHierarchyViewModel.SelectedAssetHierarchyItems.IsNullOrEmpty());
    }
}
