using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Extras;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.ViewModels;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
	{
	    private async Task CompleteLinkedJobsSetupAndUpdateUi()
	    {
	        try
	        {
	            // Negative ids mark jobs not yet synced, shown as "New Job" instead of a number.
	            PreviousSimilarJobs = _childSimilarJobs == null ? "" : string.Join(", ", _childSimilarJobs.Select(job => job._id >= 0 ? job._id.ToString() : "New Job"));
	            FromInspection = Job?.InspectionID != null && Job.InspectionID >= 0
	                ? Job.InspectionID.ToString()
	                : (Job?.InspectionID != null ? "New Inspection" : "");

	            var jobId = Job?._id ?? 0;
	            var inspections = await _inspectionRepository.WhereAsync(inspection => inspection.JobID == jobId);
	            var inspectionIds = inspections?.Select(inspection => inspection._id);
	            var newInspections = "";
	            // Inspections with negative ids are unsynced; they are summarised as a count, e.g.
	            // two give "New inspections", followed by the synced ids.
	            var newInspectionsCount = inspectionIds?.Count(id => id < 0) ?? 0;
	            if (newInspectionsCount > 0)
	            {
	                var niWords = StringUtility.WordsForNumber(newInspectionsCount, "inspection", "s");
	                newInspections = $"New {niWords.Noun}";
	                // Only positive ids are listed after the summary, so an id of 0 is never
	                // shown.
	                inspectionIds = inspectionIds.Where(id => id > 0);
	                if (inspectionIds.Any()) { newInspections += ", "; }
	            }
	            JobInspections = $"{newInspections}{string.Join(", ", inspectionIds)}";

	            var jobRepository = Mvx.IoCProvider.Resolve<IJobForListService>();
	            // The parent may not be found locally; the raw linked id is then shown instead,
	            // and the intervention falls back to a single space.
	            if (Job.LinkedJobID != null)
	            {
	                var parentJobId = Job.LinkedJobID.GetValueOrDefault();
	                var parentJob = await jobRepository.GetJob(parentJobId, Job.LinkedJobUniqueID);
	                ParentJob = parentJob != null ? (parentJob.JobID > 0 ? parentJob.JobID.ToString() : "New Job") : parentJobId.ToString();
	                ParentIntervention = parentJob?.FullInterventionDescription ?? " ";
	            }

	            // Child jobs are those whose link points at this job, across all job types,
	            // ordered by job number.
	            var jobFilter = new JobAndCapitalWorkFilter { ShowAllJobTypes = true, LinkedJobId = Job._id };
	            _childJobs = await jobRepository.GetListData(jobFilter, JobForListSortOrder.JobNumber);

	            LinkedJobs.ReplaceWith(_childJobs);
	            await RaisePropertyChanged(() => ShowLinkedJobs);
	            await RaisePropertyChanged(() => ShowLinksCard);
	            await RaisePropertyChanged(() => LinkedJobTitle);
	        }
	        catch (Exception ex)
	        {
	            var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
	            await _logService.AddServerAndLocalLog(LogLevel.Error, nameof(EditJobViewModel), $"Failed to load links card, job {Job?._id} / {Job?.UniqueID}", ex, fullSyncService.LastUsedHost);
	        }
	    }

	    public async Task SetUPTaskList(bool newJob, bool prefillJobTasks)
	    {
	        ((IMvxPropertyNamesNotifier)this).IsNotifying = false;

	        try
	        {
	            if (prefillJobTasks)
	            {
	                var savedTasks = await _jobTaskLogRepository.WhereAsync(log => log.JobID == Job._id);

	                Tasks = new List<ITask>(savedTasks
	                    .OrderBy(log => log._id)
	                    .Select(log => new JobTaskViewModel
	                    {
	                        _id = log.TaskId,
	                        Title = log.TaskTitle,
	                        Completed = log.Completed,
	                        CompletedBy = log.CompletedBy,
	                        CompletedDate = log.CompletedDate,
	                        UniqueID = log.TaskUniqueID,
	                        Group = new TaskGroupViewModel { GroupID = 0, Group = "Specific"},
	                        And_Or_Logic = And_Or_LogicOption.And,
	                        Animal = IsAnimal,
	                        Multi = true,
	                        Notes = log.Notes.Split(',').Where(note => !String.IsNullOrWhiteSpace(note)).ToList(),
	                        Photos = new List<JobTaskLogPhoto>(),
	                        PostImproveActionId = log.PostImproveActionId,
	                        PostImproveAssetsJson = log.PostImproveAssetsJson,
	                        ProjectedActionText = log.CompletedByActionText,
	                        ProjectionActionReferenceItems = new List<JobActionReferenceItem>()
	                    }));
	            }
	            else
	            {
	                var AssetGUID = Job.AssetGUID;

	                var actions = await _jobActionRepository
	                    .WhereAsync(ja => (ja.JobGUID == Job.GUID || ja.AssetGUID == Job.AssetGUID || (((ja.AssetGUIDsJSON?.IndexOf(AssetGUID) > -1))) || (ja.AssetGUIDs.IndexOf(AssetGUID) > -1 || ((ja.InspectionGUIDsJSON?.IndexOf(Job.InspectionUniqueID) > -1)))) &&
	                                      ja.ActionType == Core.Constants.Common.JobAction.ActionTypes.Task &&
	                                      ja.ActionTitle.Contains(!string.IsNullOrEmpty(TasksSearchText) ? TasksSearchText : ja.ActionTitle));

	                var jobActionIDs = actions.Select(ja => ja._id).ToList();

	                var projectedResults = await _jobProjectedActionRepository.WhereAsync(
	                    ja => jobActionIDs.Contains(ja.JobActionId) &&
	                          ja.JobId == Job._id);

	                // Projected actions for this job take priority: when any exist, the checklist
	                // is only the "Specific" group built from their reference items, and global
	                // tasks are not offered.
	                if (projectedResults.Count() > 0)
	                {
	                    var actionReferenceItems = await _jobActionReferenceItemRepository.GetAllAsync();
	                    // Keeps only reference items that at least one projected action points to,
	                    // ordered by id so the list is stable between loads.
	                    var jobActionReferenceItems = actionReferenceItems.Where(jari =>
	                            projectedResults.FirstOrDefault(pa => pa.JobActionReferenceItemId == jari._id) != null)
	                        .OrderBy(i => i._id)
	                        .ToList();

	                    var specificTasksViewModel = new TaskGroupViewModel
	                    {
	                        And_Or_Logic = And_Or_LogicOption.Or,
	                        Group = "Specific",
	                        GroupID = 0,
	                        Tasks = jobActionReferenceItems.Select(jari => new JobTaskViewModel()
	                        {
	                            _id = jari._id,
	                            Title = jari.ReferenceItemContent,
	                            Group = new TaskGroupViewModel { GroupID = 0, Group = "Specific"},
	                            Animal = false,
	                            AnimalMulti = jari.Multi,
	                            And_Or_Logic = And_Or_LogicOption.And,
	                            ChoiceItems = new ObservableCollection<JobTaskViewModel>(new List<JobTaskViewModel>()),
	                            Multi = true,
	                            Notes = new List<String>(),
	                            Photos = new List<JobTaskLogPhoto>(),
	                            PostImproveActionId = 0,
	                            PostImproveAssetsJson = "",
	                            ProjectedActionText = jari.ReferenceItemContent,
	                            ProjectionActionReferenceItems = jobActionReferenceItems
	                        }).ToList(),
	                    };

	                    var specificTasksForDisplay = new List<ITask>();
	                    specificTasksForDisplay.Add(specificTasksViewModel);

	                    Tasks = specificTasksForDisplay;
	                }
	                else
	                {
	                    var orderIndex = 0;
	                    var globalTasks = await _globalTaskRepository.GetAllAsync();
	                    // orderIndex is shared and incremented across asset tasks, uncategorised
	                    // global tasks and categorised tasks, so each task gets a unique,
	                    // increasing order value. The asset query is deferred, so its indices are
	                    // taken when the group is enumerated, after the others.
	                    var tasksOnAsset = actions.Select(a => new JobTaskViewModel(a, orderIndex++)).Distinct();

	                    var globalTasksCategorised = await _globalTaskCategoryRepository.GetAllAsync();
	                    var globalTasksForCalculation = globalTasks.ToList();
	                    var groups = globalTasksForCalculation.Where(gt => gt.GlobalTaskCategoryID == null).Select(gt => new JobTaskViewModel(gt, orderIndex++)).ToList();

	                    // Only categories that own at least one global task become groups.
	                    // Category id 0 never gets tasks, since it is reserved for the "Specific"
	                    // group.
	                    var categorisedTasks = globalTasksCategorised.Where(gtc => globalTasksForCalculation.Exists(gt => gt.GlobalTaskCategoryID == gtc._id)).Select(gtc =>
	                        new TaskGroupViewModel
	                        {
	                            And_Or_Logic = (And_Or_LogicOption)gtc.And_Or_Logic,
	                            Group = gtc.Category,
	                            GroupID = gtc._id,
	                            Tasks = new List<JobTaskViewModel>(gtc._id != 0 ? globalTasksForCalculation.Where(gt => gt.GlobalTaskCategoryID != null && gt.GlobalTaskCategoryID == gtc._id).OrderBy(gt => gt.Order_Index).Select(gt => new JobTaskViewModel(gt, orderIndex++)).Distinct() : new List<JobTaskViewModel>()),
	                            Animal = gtc.IsAnimal
	                        }).Where(tvm => tvm.GroupID !=0 || tvm.Tasks.Count() > 0).ToList();

	                    var groupedTasks = new List<ITask>(groups);
	                    groupedTasks.AddRange(categorisedTasks);
	                    // The asset-specific group is added last, after uncategorised and
	                    // categorised global tasks.
	                    groupedTasks.Add(new TaskGroupViewModel
	                    {
	                        And_Or_Logic = And_Or_LogicOption.Or,
	                        Group = "Specific",
	                        GroupID = 0,
	                        Tasks = tasksOnAsset,
	                        Animal = IsAnimal
	                    });

	                    // With the estimated-time filter on, a task survives only when its title
	                    // matches, exactly, the trimmed title of an action on this asset that has
	                    // an estimated duration. Global task titles are compared the same way.
	                    if (_hideEstimatedTimeTasksFilter)
	                    {
	                        var tasksAllowedByFilter = actions
	                            .Where(a => a.EstimatedDuration.HasValue)
	                            .Select(a => a.ActionTitle.Trim()).ToList();

	                        // Mutates each group's Tasks in place; groups left empty are dropped
	                        // below.
	                        groupedTasks = groupedTasks.Select(gt => {
	                            gt.Tasks = gt.Tasks.Where(t => tasksAllowedByFilter.Contains(t.Title)).ToList();

	                            return gt;
	                        }).ToList();
	                    }

	                    // Empty or null groups are removed so the view shows only groups with at
	                    // least one task.
	                    Tasks = groupedTasks.Where(gt => gt != null && gt.Tasks != null && gt.Tasks.Count() > 0);
	                }
	            }

	            AssociatedAssets = new List<AssetCore>(await _assetCoreRepository.WhereAsync(ac => ac.GUID == Job.AssetGUID));

	            // TaskItems is reset to one empty group every time the list is rebuilt.
	            TaskItems = new List<TaskGroupViewModel> { new TaskGroupViewModel
	            {
	                Tasks = new List<JobTaskViewModel>()
	            }};

	            await RaisePropertyChanged(() => Tasks);
	            await RaisePropertyChanged(() => ShowNoTasks);
	            await RaisePropertyChanged(() => DisplayMessageCard);

	        }
	        finally
	        {
	            ((IMvxPropertyNamesNotifier)this).IsNotifying = true;
	        }
	    }
    }
}
