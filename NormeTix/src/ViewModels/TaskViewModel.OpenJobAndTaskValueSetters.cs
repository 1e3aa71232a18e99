/*
 * Links a task to a job and copies values saved on a job's actions back into task view models.
 * OpenTaskJob first asks the parent view model to confirm saving. It then either hands job
 * creation to the parent's asset-type picker or opens the edit screen for the current job. After
 * the edit screen returns, OpenTaskJobFinished reloads the job, links it to the action, saves, and
 * raises JobSaved. PopulateTaskValuesFromParentJobID loads a job's actions and the task versions
 * current when each was created, and matches view models to those tasks by name path, field type
 * and occurrence order. PopulateTaskValueFromAction then writes each action's stored value into
 * the matching view model.
 */
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using static NormeTix.DatabaseValue;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NormeTix.ViewModels
{
    public abstract partial class TaskViewModel : MvxViewModel
    {
        #region Open Tasks / Add Jobs

        public async Task OpenTaskJob()
        {
            // When the parent's confirmation returns false, nothing is opened and no job is
            // created or edited.
            bool asyncConfirm = await _parentViewModel.ConfirmSaveNewIfNecessary();
            if (!asyncConfirm)
            {
                return;
            }

            // The navigation service is resolved from the MvvmCross IoC container each time rather
            // than held in a field.
            var navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();

            //if this isn't an edit to an addition to an existing job, there's no job Id on me, let's add a new one
            if (Job == null)
            {
                // The job is only added inside the callback, after the parent passes back a chosen
                // asset type. The Invoke result is not awaited, so this method can return before
                // the new job exists.
                _parentViewModel.SelectAssetTypeForJob.Invoke(async (AssetTypeGroupedByName selectedAssetType) =>
                {
                    await AddNewJobForAssetType(selectedAssetType);
                });
            }
            else
            {
                // Both the numeric id and the UniqueID are passed, so the edit screen gets
                // whichever identifier the job has.
                EditJobTabViewModelArguments arguments = new EditJobTabViewModelArguments { JobID = this.Job._id, JobUniqueID = this.Job.UniqueID };

                // Awaits the edit screen until it closes with its result. That result can be null,
                // which OpenTaskJobFinished tolerates through its null-conditional check.
                var showEditJobResult = await navigationService.Navigate<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(arguments);

                // HandleAddEditJobResult runs before OpenTaskJobFinished, so its work is done
                // before the job is reloaded and saved here.
                await HandleAddEditJobResult(showEditJobResult);

                await OpenTaskJobFinished(showEditJobResult);
            }
        }

        private async Task OpenTaskJobFinished(EditJobTabViewModelResult result)
        {
            // A null result or Changed other than true leaves Job, the action link and the Changed
            // flag untouched.
            if (result?.Changed == true)
            {
                var actionJobRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Job>>();
                // The unique id is passed alongside the numeric id, and a missing numeric id is
                // sent as 0.
                Job = await actionJobRepository.FindByUniqueIdOrId<Job>(result.JobUniqueID, result.JobID ?? 0);

                // If the lookup finds nothing, Job is null and the action's job link is cleared.
                Action.ActionJobID = Job?._id;
                // Changed is set before Save is called, so the save sees this view model as
                // modified.
                Changed = true;
                await Save(Action.OwnerID, _ownerUniqueID, false);

                var jobAddedEventArgs = new JobAddedEventArgs
                {
                    EditJobTabViewModelResult = result
                };

                // Subscribers receive the full edit result wrapped in the event args.
                JobSaved?.Invoke(this, jobAddedEventArgs);
            }
        }

        #endregion Open Tasks / Add Jobs

        #region Task Value Setters (from action/job/asset)

        /// <summary>
        /// Runs when a parent task's dropdown changes. A sender that is not a TaskViewModel is
        /// ignored.
        /// </summary>
        private void InspectionTaskWithParentReference_DropdownChanged(object sender, DropdownChangedEventArgs e)
        {
            if (sender is TaskViewModel task)
            {
                //populate this reference item list with the other ones
                UpdateReferenceItemsFromParents(task);

                //reset the dropdown.  Since it might not have contained the previously selected item, we want to clear it out
                SelectedReferenceItem = null;

                // Every multi-select item is unchecked, because the rebuilt list may no longer
                // hold the earlier choices.
                ReferenceItems.ToList().ForEach(ri => ri.Checked = false);
                this.RaisePropertyChanged(() => SelectedReferenceItems);

                this.RaisePropertyChanged(() => CustomReferenceItemNames);

                this.RaisePropertyChanged(() => TaskEnabled);

                // Signature-related bindings are refreshed last, after the selection and enabled
                // state have been reset.
                RaiseSignatureProperties();
            }
        }

        /// <summary>
        /// Builds a pipe-separated path by recursing up ParentID within the given list. For
        /// example, "Pump" whose parent is "Checks", whose parent is "Round", gives
        /// "Round|Checks|Pump". The path stops at the first parent not present in the list.
        /// </summary>
        private static string BuildTaskNamePath(IEnumerable<ITask> tasks, ITask task)
        {
            ITask parentTask = tasks.FirstOrDefault(t => t.TaskID == task.ParentID);

            return parentTask == null ? task.Name.ToString() : BuildTaskNamePath(tasks, parentTask) + "|" + task.Name;
        }

        /// <summary>
        /// Returns the match at position indexOfName among the tasks, in list order, whose path and
        /// field type both match. With indexOfName 1, the first match is skipped and the second is
        /// returned. If there are not enough matches, it returns null.
        /// </summary>
        private static ITask FindTaskByName(IEnumerable<ITask> tasks, string namePath, TaskFieldType fieldType, int indexOfName)
        {
            int stackIndex = 0;
            foreach (ITask task in tasks)
            {
                if (BuildTaskNamePath(tasks, task) == namePath && (int)fieldType == task.FieldType)
                {
                    if (indexOfName > stackIndex)
                    {
                        stackIndex++;
                        continue;
                    }

                    return task;
                }
            }

            return null;
        }

        /// <summary>
        /// Copies the action's stored value into the view-model property that fits the task's field
        /// type. Field types without a case are left unchanged.
        /// </summary>
        public static async Task PopulateTaskValueFromAction(IAction actionToCopy, TaskViewModel taskViewModel, IEnumerable<IActionReferenceItem> actionReferenceItems)
        {
            switch (taskViewModel.FieldType)
            {
                case TaskFieldType.String:
                    taskViewModel.CustomText = actionToCopy.CustomText;
                    break;

                case TaskFieldType.Bit:
                    taskViewModel.CustomBit = actionToCopy.CustomBit;
                    break;

                case TaskFieldType.BitNullable:
                    // A null number becomes -1 in NullableBitValue. Otherwise the number is cast
                    // to int.
                    taskViewModel.NullableBitValue = (int?)(actionToCopy.CustomNumber) ?? -1;
                    break;

                case TaskFieldType.Number:
                    // Numbers go in through the string property, and a null number gives a null
                    // string.
                    taskViewModel.CustomNumberString = actionToCopy.CustomNumber?.ToString();
                    break;

                case TaskFieldType.Datetime:
                    taskViewModel.CustomDate = actionToCopy.CustomDate?.AsUnixTime();
                    break;

                case TaskFieldType.SingleSelectDropDown:
                    // Looks in AllReferenceItems by _id. If nothing matches, the selection becomes
                    // null.
                    taskViewModel.SelectedReferenceItem = taskViewModel.AllReferenceItems.FirstOrDefault(ri => ri._id == actionToCopy.CustomReferenceItemID);
                    break;

                case TaskFieldType.MultiSelectDropDown:
                    // Because && binds tighter than ||, an item matches either when it has an
                    // ActionUniqueID equal to the action's UniqueID, or when its ActionID equals
                    // the action's _id.
                    IEnumerable<IActionReferenceItem> matchingActionReferenceItems = actionReferenceItems.Where(iari => iari.ActionUniqueID != null && actionToCopy.UniqueID == iari.ActionUniqueID || iari.ActionID == actionToCopy._id);

                    IEnumerable<int> selectedReferenceItemIds = matchingActionReferenceItems.Select(iari => iari.ReferenceItemID);

                    // Only reference items already present in the task's ReferenceItems are used.
                    // Ids the task does not offer are dropped.
                    var foundReferenceItems = taskViewModel.ReferenceItems.Where(iri => selectedReferenceItemIds.Contains(iri.ID)).ToList();

                    //I don't want to access the ReferenceItems variable before it has been set (async), so I am mapping things manually here.
                    await taskViewModel.ReferenceItemsSet(foundReferenceItems.ToList().ToArray());

                    //Update this field after setting it
                    taskViewModel.UpdateReferenceItemListProperties();

                    // After the items are set, each one is checked exactly when its ID is among
                    // the action's reference item IDs. List properties are re-raised after every
                    // item.
                    taskViewModel.ReferenceItems.ToList().ForEach(ri =>
                    {
                        var selectedItems = matchingActionReferenceItems.Select(ari => ari.ReferenceItemID).ToList();

                        ri.Checked = selectedItems.Contains(ri.ID);

                        //Update this field after checking the reference item boxes
                        taskViewModel.UpdateReferenceItemListProperties();
                    });

                    break;
                // For a dropdown with text, only the free text is copied. The reference item is
                // not.
                case TaskFieldType.SingleSelectDropdownWithText:
                    taskViewModel.CustomText = actionToCopy.CustomText;
                    break;

                case DatabaseValue.TaskFieldType.Location:
                    // A location is stored as WKT text, and a null text leaves CustomLocation
                    // unchanged.
                    if (actionToCopy.CustomText != null)
                    {
                        var wktReader = new WKTReader();
                        // NetTopologySuite parses the WKT into a Geometry. Its Coordinate is one
                        // representative point, which for a point geometry is its position.
                        Geometry geo = wktReader.Read(actionToCopy.CustomText);
                        taskViewModel.CustomLocation = geo?.Coordinate;
                    }
                    break;
            }
        }

        public static async Task PopulateTaskValuesFromParentJobID(int parentJobID, string parentJobUniqueID, List<TaskGroupViewModel> taskGroups)
        {
            var jobRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Job>>();
            var jobTaskLogRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<JobTaskLog>>();
            var jobActionRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<JobAction>>();
            var jobActionReferenceItemRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<JobActionReferenceItem>>();

            Job parentJob = null;

            // A null or whitespace unique id falls back to the numeric id. Otherwise the job is
            // looked up by UniqueID.
            if (parentJobUniqueID == null || string.IsNullOrWhiteSpace(parentJobUniqueID))
            {
                parentJob = await jobRepository.FindAsync(parentJobID);
            }
            else
            {
                parentJob = await jobRepository.FindAsync(j => j.UniqueID == parentJobUniqueID);
            }

            // If no job is found, no view model is populated.
            if (parentJob == null)
            {
                //error
                return;
            }

            //Get all possibilities for all tasks for...
            var allTasks = await jobTaskLogRepository.WhereAsync(t => (t.InterventionID == null || t.InterventionID == parentJob.InterventionID) && (t.ContractID == parentJob.ContractID) && t.Status == (int)DatabaseValue.Status.Active);   //NOT IN ARCHIVE

            //Get all actions for myself.
            var actions = await jobActionRepository.WhereAsync(a => ((parentJobUniqueID != null && a.JobUniqueID == parentJobUniqueID) || a.JobID == parentJobID) && a.Status == (int)DatabaseValue.Status.Active);  //NOT IN ARCHIVE

            // Both id lists are gathered so that all reference items can be fetched in one query,
            // matching either the numeric or the unique action id.
            List<int> actionIDs = actions.ConvertAll(a => a._id);
            List<string> actionUniqueIDs = actions.ConvertAll(a => a.UniqueID);

            //do this in one fell swoop, takes too long using the await in the loop itself
            var jobActionReferenceItems = await jobActionReferenceItemRepository.WhereAsync(ari => (ari.JobActionUniqueID != null && actionUniqueIDs.Contains(ari.JobActionUniqueID)) || (actionIDs.Contains(ari.JobActionID) && ari.Status == (int)DatabaseValue.Status.Active));  //NOT IN ARCHIVE

            //hold on to the list of possible tasks & tasks, as we'll be using these later (the tasks list has the task.names after first query), (the possibleTasks list does not, so we add the task name)
            List<JobTaskLog> tasks = new List<JobTaskLog>();

            // Each action uses the task version with the latest Modified strictly before the
            // action's CreatedDate, with a null Modified counted as 0. For example, with versions
            // at 100, 200 and 300 and an action created at 250, version 200 is chosen.
            foreach (var action in actions)
            {
                //gets last task item (we want the latest and greatest about this task)
                var task = allTasks.Where(t => t.TaskID == action.TaskID //same task
                    && (t.Modified ?? 0) < action.CreatedDate) //and this task was created before our action was created
                .OrderByDescending(t => t.Modified).FirstOrDefault();

                // If no version predates the action, the earliest version by Modified is used
                // instead.
                if (task == null)
                {
                    task = allTasks.Where(t => t.TaskID == action.TaskID).OrderBy(t => t.Modified).FirstOrDefault();
                }

                // Only displayed tasks are kept. The task's Name is overwritten with the action's
                // name, so later path matching uses the names as they were recorded on the action.
                if (task != null && task.Display)
                {
                    //for checking list, and other controls
                    task.Name = action.Name;

                    tasks.Add(task);
                }

                //look for hideous deleted tasks - 356975 -- need to follow parents and make them active again
                int? parentIDSearchQueue = task?.ParentID;
                // Walks up the ParentID chain using the same version rule, adding each ancestor
                // once per TaskID, even if it is not displayed. This lets BuildTaskNamePath
                // rebuild full paths. The walk ends when a parent is not found or has no ParentID.
                while (parentIDSearchQueue != null)
                {
                    JobTaskLog foundParentTask = allTasks.Where(t => t.TaskID == parentIDSearchQueue //same task
                        && (t.Modified ?? 0) < action.CreatedDate) //and this task was created before our action was created
                        .OrderByDescending(t => t.Modified).FirstOrDefault();

                    if (foundParentTask == null)
                    {
                        foundParentTask = allTasks.Where(t => t.TaskID == parentIDSearchQueue).OrderBy(t => t.Modified).FirstOrDefault();
                    }

                    if (foundParentTask != null && tasks.Find(t => t.TaskID == foundParentTask.TaskID) == null)
                    {
                        tasks.Add(foundParentTask);
                    }

                    parentIDSearchQueue = foundParentTask?.ParentID;
                }
            }

            //compare and update our task group view models with the tasks found above
            foreach (var group in taskGroups)
            {
                //blazing fast stack for checking task type and qty
                Dictionary<string, int> nameAndTypeCount = new Dictionary<string, int>();
                // The counter is reset for each group. Within a group, the nth view model with the
                // same field type and path maps to the nth matching task. For example, two Number
                // tasks both named "Group|Reading" get indexes 0 and 1.
                foreach (var taskViewModel in group.Tasks)
                {
                    // A task without children is matched as "Group|Task". Otherwise each child is
                    // matched as "Group|Task|Child", and the parent itself is not populated.
                    if (taskViewModel.ChildTasks.IsNullOrEmpty())
                    {
                        string name = $"{group.TaskGroupName}|{taskViewModel.TaskName}"; //unique name w/ taskgroupname

                        var nameKey = $"{taskViewModel.FieldType}-{name}";

                        if (!nameAndTypeCount.ContainsKey(nameKey))
                        {
                            nameAndTypeCount[nameKey] = 0; //default to 0 (first)
                        }
                        else
                        {
                            nameAndTypeCount[nameKey]++; //after the 0th, add
                        }
                        // The path built from the tasks list starts at the topmost ancestor found.
                        // So a match needs that root task's name to equal the group name.
                        var foundTask = FindTaskByName(tasks, name, taskViewModel.FieldType, nameAndTypeCount[nameKey]);

                        if (foundTask != null)
                        {
                            // The value comes from the first action whose TaskID equals the found
                            // task's TaskID.
                            await PopulateTaskValueFromAction(
                                actions.FirstOrDefault(a => a.TaskID == foundTask.TaskID)
                                , taskViewModel
                                , jobActionReferenceItems);
                        }
                    }
                    else
                    {
                        //has children tasks
                        foreach (var childTaskViewModel in taskViewModel.ChildTasks)
                        {
                            string name = $"{group.TaskGroupName}|{taskViewModel.TaskName}|{childTaskViewModel.TaskName}"; //unique name w/ taskgroupname and tasknames

                            // This key is built from the parent view model's field type, while the
                            // lookup below passes the child's field type.
                            var nameKey = $"{taskViewModel.FieldType}-{name}";

                            if (!nameAndTypeCount.ContainsKey(nameKey))
                            {
                                nameAndTypeCount[nameKey] = 0; //default to 0 (first)
                            }
                            else
                            {
                                nameAndTypeCount[nameKey]++; //after the 0th, add
                            }
                            // The occurrence index comes from the counter above, so repeated child
                            // names under the same parent path map to successive matches.
                            var foundTask = FindTaskByName(tasks, name, childTaskViewModel.FieldType, nameAndTypeCount[nameKey]);

                            if (foundTask != null)
                            {
                                await PopulateTaskValueFromAction(
                                    actions.FirstOrDefault(a => a.TaskID == foundTask.TaskID)
                                    , childTaskViewModel
                                    , jobActionReferenceItems);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raises the four reference-list properties together, so the array, model array, names and
        /// selection bindings refresh as one.
        /// </summary>
        private void UpdateReferenceItemListProperties()
        {
            this.RaisePropertyChanged(() => ReferenceItemArray);
            this.RaisePropertyChanged(() => ReferenceItemModelArray);
            this.RaisePropertyChanged(() => CustomReferenceItemNames);
            this.RaisePropertyChanged(() => SelectedReferenceItems);
        }

        /// <summary>
        /// Builds an update record carrying the asset and its definition's names and type. It
        /// stores the value in the field that fits the definition's type, adds the record to the
        /// list, and returns that same instance. An unlisted field type leaves every value field
        /// unset. A value whose runtime type does not fit the cast throws InvalidCastException.
        /// </summary>
        private static AssetUpdateDetails AddUpdateAssetFieldToList(List<AssetUpdateDetails> updateDetails,
                                                                    Asset asset,
                                                                    AssetDefinition assetDefinition,
                                                                    object value)
        {
            var updateDetail = new AssetUpdateDetails
            {
                Asset = asset,
                AssetDefinitionDisplayName = assetDefinition.DisplayName,
                AssetDefinitionFieldName = assetDefinition.FieldName,
                AssetDefinitionFieldType = (DefinitionFieldType)assetDefinition.FieldType
            };

            switch ((DefinitionFieldType)assetDefinition.FieldType)
            {
                case DefinitionFieldType.String:
                    updateDetail.CustomText = (string)value;
                    break;

                case DefinitionFieldType.Number:
                    updateDetail.CustomNumber = (decimal?)value;
                    break;

                case DefinitionFieldType.Bit:
                    updateDetail.CustomBit = (bool?)value;
                    break;

                case DefinitionFieldType.Datetime:
                    updateDetail.CustomDate = (DateTime?)value;
                    break;

                case DefinitionFieldType.SingleSelectDropDown:
                    updateDetail.ReferenceItem = (ReferenceItem)value;
                    break;

                case DefinitionFieldType.MultiSelectDropDown:
                    updateDetail.ReferenceItems = (List<ReferenceItem>)value;
                    break;
            }

            updateDetails.Add(updateDetail);

            return updateDetail;
        }

        //see if all elements match between these lists
        private static bool AreReferenceItemsDifferent(List<AssetReferenceItem> assetReferenceItemsForAsset, int assetDefinitionID, List<int> referenceItemIDsForTask)
        {
            // Takes only the asset's reference items for this definition, compares their
            // ReferenceItemIDs with the task's IDs through AllElementsMatch, and returns the
            // negated result.
            var matched = assetReferenceItemsForAsset.Where(ari => ari.AssetDefinitionID == assetDefinitionID).Select(ri => ri.ReferenceItemID).ToList().AllElementsMatch(referenceItemIDsForTask);
            return !matched;
        }

        #endregion Task Value Setters (from action/job/asset)
    }
}
