/*
 * Builds the task group view models for an owner from task records, saved actions and their
 * reference items, and carries over unsaved edits from the previous groups. With
 * populateTasksFromActions false, it removes duplicate tasks and rebuilds actions from matching
 * old view models. With it true, it picks the task version that was current when each action was
 * created and adds the missing ancestor tasks. It then loads active jobs, active references and
 * photos, creates one group per parentless task, restores old selections and unsaved tasks, and
 * finally sets the save flags and parent references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using static NormeTix.DatabaseValue;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Xamarin.Essentials;
using Task = System.Threading.Tasks.Task;

namespace NormeTix.ViewModels
{
    public abstract partial class TaskViewModel : MvxViewModel
    {
        public static async Task<List<TaskGroupViewModel>> LoadTasksAndActions<TTaskGroup>
        (int ownerID, string ownerUniqueID, bool canEditOwner, bool canEditPhotos, ITasksHandler viewModelParent,
            IEnumerable<ITask> allTasks, IEnumerable<IAction> actions, IEnumerable<IActionReferenceItem> actionReferenceItems,
            bool populateTasksFromActions, ThreadSafeObservableCollection<TaskGroupViewModel> oldTaskGroups,
            int assetTypeId, int? parentAssetTypeId, bool commitPhotosImmediately, bool saveImmediately,
            List<AssetTypeGroupedByName> jobAssetTypes)
            where TTaskGroup : TaskGroupViewModel, new()
        {
            // A null or empty task list gives null, not an empty list.
            if (allTasks.IsNullOrEmpty())
                return null;

            var tasks = new List<ITask>();
            var actionTableName = actions?.FirstOrDefault()?.TableName;
            var taskTableName = allTasks?.FirstOrDefault()?.TableName;
            // Removes the first "Log" in the task table name so task photos are matched on the
            // name without it; for example, "AbcLogXyz" becomes "AbcXyz".
            const string PATTERN = "Log";
            var index = taskTableName.IndexOf(PATTERN);
            taskTableName = (index < 0) ? taskTableName : taskTableName.Remove(index, PATTERN.Length);
            var allActionsForTaskGroup = new List<IAction>();
            var allActionReferenceItemsForTaskGroup = new List<IActionReferenceItem>();
            var assetDefinitionRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetDefinition>>();
            var assetDefinitionIds = allTasks.Where(t => t.AssetDefinitionID != null).Select(t => t.AssetDefinitionID).Distinct()
                .ToList();
            var assetDefinitions = new List<AssetDefinition>(assetDefinitionIds.Count);

            // Definitions are fetched one chunk of IDs at a time, and each chunk's rows are
            // appended to a single list used by OfAssetType.
            await assetDefinitionIds.ActionPerChunk(async idChunk =>
            {
                var records = await assetDefinitionRepository.WhereAsync(d => idChunk.Contains(d._id));

                assetDefinitions.AddRange(records);
            });

            // A task belongs to the asset type (or its parent's) through its asset definition; a task
            // whose definition is unknown is kept.
            bool OfAssetType(ITask t) => assetDefinitions.Find(ad => ad._id == t.AssetDefinitionID) is not AssetDefinition ad
                                         || ad.AssetTypeID == assetTypeId || ad.AssetTypeID == parentAssetTypeId;

            if (!populateTasksFromActions)
            {
                // Sorting newest first and keeping the first row per TaskID keeps the latest
                // version; for TaskID 5 with Modified 10 and 20, only the row with Modified 20
                // stays.
                allTasks.OrderByDescending(t => t.Modified).ToList().ForEach(t => { if (!tasks.Any(t2 => t2.TaskID == t.TaskID)) tasks.Add(t); }); //Remove Duplicate Tasks (prioritize newest)
                tasks = tasks.Where(OfAssetType).OrderBy(t => t.SortOrder).ToList();
                foreach (var task in tasks)
                {
                    // Each task's ID path is built against the deduplicated list, so it must run
                    // after the filtering above.
                    TaskViewModel.BuildTaskIDPath(tasks, task);
                    var taskViewModels = new List<TaskViewModel>();

                    oldTaskGroups?.ToList().ForEach(group => { taskViewModels.AddRange(@group.Tasks); });

                    var foundOldTasks = new List<TaskViewModel>();
                    // An old task that has children is matched only through its children; the
                    // parent itself is never compared with the current task.
                    taskViewModels.ToList().ForEach(oldTask =>
                    {
                        if (oldTask.ChildTasks != null && oldTask.ChildTasks.Count > 0)
                        {
                            foreach (var childTask2 in oldTask.ChildTasks)
                            {
                                if (childTask2.TaskID == task.TaskID)
                                    foundOldTasks.Add(childTask2);
                            }
                        }
                        else
                        {
                            if (oldTask.TaskID == task.TaskID)
                                foundOldTasks.Add(oldTask);
                        }
                    });

                    // Each matched old task with an action gets a copy of that action, restamped
                    // with the current task's ID, sort order and name and a new UTC creation time.
                    // The old task is marked Changed, and its selected reference items are
                    // recreated as new reference item records.
                    foreach (var oldTask in foundOldTasks.Where(oldTask => oldTask.Action != null))
                    {
                        var action = oldTask.CopyAction(oldTask.Action);
                        action.TaskID = task.TaskID;
                        action.SortOrder = task.SortOrder;
                        action.Name = task.Name;
                        action.CreatedDate = DateTime.UtcNow.ToLong();
                        oldTask.Changed = true;
                        allActionsForTaskGroup.Add(action);
                        var references = oldTask.SelectedReferenceItems.ConvertAll(ri => ri.ID);
                        foreach (var reference in references)
                        {
                            var refItem = oldTask.CreateActionReferenceItem(reference);
                            allActionReferenceItemsForTaskGroup.Add(refItem);
                        }
                    }
                }
            }
            else
            {
                // In this mode, having no actions also gives null.
                if (actions.FirstOrDefault() == null)
                    return null;

                // An argument that is already a List is reused as is, so later additions through
                // this variable land in the caller's list.
                allActionsForTaskGroup = actions as List<IAction> ?? actions.ToList();
                allActionReferenceItemsForTaskGroup = actionReferenceItems as List<IActionReferenceItem> ?? actionReferenceItems.ToList();
                foreach (var action in actions)
                {
                    // Uses the newest task version modified before the action was created, or else
                    // the oldest version. For versions with Modified 10, 20 and 30, CreatedDate 25
                    // gives 20 and CreatedDate 5 gives 10. The chosen task's Name is overwritten
                    // with the action's name.
                    var task = allTasks.Where(t => t.TaskID == action.TaskID && t.Modified < action.CreatedDate).OrderByDescending(t => t.Modified)
                                   .FirstOrDefault()
                               ?? allTasks.Where(t => t.TaskID == action.TaskID).OrderBy(t => t.Modified).FirstOrDefault();
                    // An action whose TaskID matches no task stays in allActionsForTaskGroup but
                    // adds no task.
                    if (task == null) continue;
                    task.Name = action.Name;
                    tasks.Add(task);
                }

                tasks = tasks.Where(OfAssetType).OrderBy(t => t.SortOrder)
                    .ToList(); // may not be visible in this jobAssetType but want to account for cross-AssetType actions

                // The first action's creation time selects the parent versions for all tasks.
                var createdDate = actions.FirstOrDefault().CreatedDate;
                var parentTasksForActions = new List<ITask>();
                foreach (var task in tasks)
                {
                    AddParentTasksUntilRoot(task);
                }

                if (parentTasksForActions.Count > 0)
                {
                    tasks.AddRange(parentTasksForActions);
                }

                tasks = tasks.OrderBy(it => it.SortOrder).ToList();

                // Walks up the parent chain, using the same version rule as for actions, and
                // collects ancestors that are not yet listed.
                void AddParentTasksUntilRoot(ITask item)
                {
                    while (true)
                    {
                        var parentTask = allTasks.Where(t => t.TaskID == item.ParentID && t.Modified < createdDate).OrderByDescending(t => t.Modified)
                                             .FirstOrDefault()
                                         ?? allTasks.Where(t => t.TaskID == item.ParentID).OrderBy(t => t.Modified).FirstOrDefault();
                        // A parent with an action of its own (a row header) is listed already, and
                        // its own walk adds its parents.
                        if (parentTask == null || parentTasksForActions.Contains(parentTask) || tasks.Any(t => t.TaskID == parentTask.TaskID)) return;
                        // A parent with the same ParentID as the item points to itself in this
                        // step, for example ParentID 7 leading to a task 7 whose ParentID is also
                        // 7. Stopping here ends the loop.
                        if (item.ParentID == parentTask.ParentID) return;
                        parentTasksForActions.Add(parentTask);
                        item = parentTask;

                    }
                }
            }
            // Action IDs select the action photos, and the action's job IDs select the active
            // jobs.
            var allActionIds = allActionsForTaskGroup.Select(ia => ia._id).ToList();
            var allActionJobIds = allActionsForTaskGroup.Select(ia => ia.ActionJobID).ToList();
            // Photos are looked up for every task passed in, not only for the tasks kept.
            var allTasksIds = allTasks.Select(t => t.TaskID).ToList();
            var jobRepo = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Job>>();
            var refRepo = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Reference>>();
            var photoRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Photo>>();
            Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<ReferenceItem>>();
            var actionPhotos = new List<Photo>();
            var taskPhotos = new List<Photo>();
            // Only active jobs referenced by these actions are loaded, while every active
            // reference is loaded.
            var activeJobs = await jobRepo.WhereAsync(job => allActionJobIds.Contains(job._id) && job.Status == (int)Status.Active);
            var referencesCollection = await refRepo.WhereAsync(r => r.Status == (int)Status.Active);

            // Action photos and task photos are both keyed by SourceTableID, so SourceTableName tells
            // them apart.
            await allActionIds.ActionPerChunk(async (actionIdChunk) =>
            {
                var photos = await photoRepository.WhereAsync(p => actionIdChunk.Contains(p.SourceTableID) && p.SourceTableName == actionTableName &&
                                                                   p.Status == (int)Status.Active);
                actionPhotos.AddRange(photos);
            });

            await allTasksIds.ActionPerChunk(async (taskIdChunk) =>
            {
                var photos = await photoRepository.WhereAsync(p => taskIdChunk.Contains(p.SourceTableID) && p.SourceTableName == taskTableName &&
                                                                   p.Status == (int)Status.Active);
                taskPhotos.AddRange(photos);
            });

            // Every non-null ParentID in tasks is in validParentIDs, so only tasks without a
            // ParentID root a group. These are ordered by filter type, then by sort order.
            var validParentIDs = tasks.Where(t => t.ParentID != null).Select(t => t.ParentID).Distinct().ToList();
            var sortedTasks =
                tasks.Where(t => t.ParentID == null || !validParentIDs.Contains(t.ParentID)).OrderBy(it => it.FilterTypeSortOrder)
                    .ThenBy(it => it.SortOrder)
                    .ToList();
            //Create Task ViewModel Groups
            var result = new List<TaskGroupViewModel>();
            // The old tasks and their direct children are flattened into one list, so a child can
            // be matched as well as a top-level task.
            var oldTasks = new List<TaskViewModel>(oldTaskGroups?.SelectMany(tg => tg.Tasks) ?? new List<TaskViewModel>());
            oldTasks.AddRange(oldTasks.SelectMany(t => t.ChildTasks).ToList());

            foreach (var tg in sortedTasks)
            {
                var group = CreateTaskGroup<TTaskGroup>();
                // Setup gets the full task list and all actions, photos, jobs and references, and
                // builds the group's tasks from its root task.
                await group.Setup(viewModelParent, ownerID, ownerUniqueID, tg, tasks, allActionsForTaskGroup,
                    referencesCollection, actionPhotos, taskPhotos, activeJobs,
                    allActionReferenceItemsForTaskGroup, assetTypeId, jobAssetTypes);
                // The new group's tasks are flattened one level, the same way as the old ones, so
                // TaskIDs can be compared.
                var newTasksAndChildren = new List<TaskViewModel>(group.Tasks);
                newTasksAndChildren.AddRange(newTasksAndChildren.SelectMany(t => t.ChildTasks).ToList());
                //Restore Unsaved Tasks
                oldTasks.ForEach(oldTask =>
                {
                    // An old task that was changed, is still among the tasks given (another
                    // intervention's are not) and has no counterpart in the new group is
                    // kept. Its action _id is reset to 0 so it is stored as a new record rather
                    // than overwriting one.
                    if (oldTask.Changed && allTasks.Any(t => t.TaskID == oldTask.TaskID) && newTasksAndChildren.All(t => t.TaskID != oldTask.TaskID))
                    {
                        if (oldTask.Action != null)
                            oldTask.Action._id = 0;
                        group.Tasks.Add(oldTask);
                    }
                    else
                    {
                        //Copy Selected Reference Item IDs
                        var newTask = newTasksAndChildren.FirstOrDefault(t => t.TaskID == oldTask.TaskID);

                        // An unchanged old task with no counterpart in this group is dropped.
                        if (newTask == null)
                            return;

                        // Matched tasks keep the user's reference selections and image from before
                        // the rebuild.
                        CopySelection(oldTask, newTask);

                        // Children are copied only when at least one old child had selected
                        // reference items.
                        if (oldTask.ChildTasks.Count <= 0 || !oldTask.ChildTasks.Any(t => t.SelectedReferenceItems.Count > 0))
                            return;

                        foreach (var childTask in newTask.ChildTasks)
                        {
                            // Children are paired by TaskID; a new child without an old match
                            // keeps the state Setup gave it.
                            var oldChildTask = oldTask.ChildTasks.FirstOrDefault(t => t.TaskID == childTask.TaskID);

                            if (oldChildTask != null)
                            {
                                CopySelection(oldChildTask, childTask);
                            }
                        }
                    }
                });
                // Edit permissions are set on each group after restoring, so restored old tasks
                // end up in a group with the owner's current rights.
                group.CanEdit = canEditOwner;
                group.CanEditPhotos = canEditPhotos;
                result.Add(group);
            }

            //Setup Parent References
            foreach (var g in result)
            {
                g.CommitPhotosImmediately = commitPhotosImmediately;
                foreach (var t in g.Tasks)
                {
                    // Top-level tasks take the saveImmediately setting, but their children are not
                    // given it here.
                    t.SaveImmediately = saveImmediately;

                    // For a task with children, only the children get a parent reference, found
                    // across all groups, and image children download their thumbnails one at a
                    // time. A task without children gets its own reference.
                    if (t.ChildTasks != null && t.ChildTasks.Count > 0)
                    {
                        foreach (var ct in t.ChildTasks)
                        {
                            ct.TaskWithParentReference = FindTaskWithParentReference(result, ct);

                            if (ct.FieldType == TaskFieldType.Image)
                                await ct.DownloadThumbnail();
                        }
                    }
                    else
                        t.TaskWithParentReference = FindTaskWithParentReference(result, t);
                }
            }

            return result;

            // Each new reference item is checked exactly when the old task had an item with the
            // same ID selected, and all others are unchecked. The image file name is copied as
            // well.
            static void CopySelection(TaskViewModel from, TaskViewModel to)
            {
                to.ReferenceItems.ToList().ForEach(ri => ri.Checked = from.SelectedReferenceItems.Any(o => o.ID == ri.ID));
                to.ImageFilename = from.ImageFilename;
            }
        }
    }
}
