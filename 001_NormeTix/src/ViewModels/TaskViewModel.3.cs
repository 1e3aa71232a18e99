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

        /// <summary>
        /// The unsaved parent has to be confirmed or saved first. If the user declines, nothing
        /// opens.
        /// </summary>
        public async Task OpenTaskJob()
        {
            bool asyncConfirm = await _parentViewModel.ConfirmSaveNewIfNecessary();
            if (!asyncConfirm)
            {
                return;
            }

            var navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();

            //if this isn't an edit to an addition to an existing job, there's no job Id on me, let's add a new one
            if (Job == null)
            {
                // With no job yet, the user picks an asset type and a new job is created in the
                // callback. The edit-job screen is not opened on this path, so OpenTaskJobFinished
                // does not run here.
                _parentViewModel.SelectAssetTypeForJob.Invoke(async (AssetTypeGroupedByName selectedAssetType) =>
                {
                    await AddNewJobForAssetType(selectedAssetType);
                });
            }
            else
            {
                EditJobTabViewModelArguments arguments = new EditJobTabViewModelArguments { JobID = this.Job._id, JobUniqueID = this.Job.UniqueID };

                var showEditJobResult = await navigationService.Navigate<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(arguments);

                await HandleAddEditJobResult(showEditJobResult);

                await OpenTaskJobFinished(showEditJobResult);
            }
        }

        /// <summary>
        /// Runs only when the edit screen reports a change. It reloads the job by unique ID first
        /// and falls back to the numeric ID, with 0 standing in when JobID is null, so the action
        /// points at the job's current local _id before it is saved and JobSaved is raised.
        /// </summary>
        private async Task OpenTaskJobFinished(EditJobTabViewModelResult result)
        {
            if (result?.Changed == true)
            {
                var actionJobRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Job>>();
                Job = await actionJobRepository.FindByUniqueIdOrId<Job>(result.JobUniqueID, result.JobID ?? 0);

                // Job can still be null here if neither ID matched, and ActionJobID is then
                // cleared to null.
                Action.ActionJobID = Job?._id;
                Changed = true;
                await Save(Action.OwnerID, _ownerUniqueID, false);

                var jobAddedEventArgs = new JobAddedEventArgs
                {
                    EditJobTabViewModelResult = result
                };

                JobSaved?.Invoke(this, jobAddedEventArgs);
            }
        }

        #endregion Open Tasks / Add Jobs

        #region Task Value Setters (from action/job/asset)

        /// <summary>
        /// Fires when a parent dropdown changes. The reference items in this dropdown depend on the
        /// parents, so the list is rebuilt, the selection and every check mark are cleared, and
        /// each bound property is raised again so the view matches the new list.
        /// </summary>
        private void InspectionTaskWithParentReference_DropdownChanged(object sender, DropdownChangedEventArgs e)
        {
            if (sender is TaskViewModel task)
            {
                //populate this reference item list with the other ones
                UpdateReferenceItemsFromParents(task);

                //reset the dropdown.  Since it might not have contained the previously selected item, we want to clear it out
                SelectedReferenceItem = null;

                ReferenceItems.ToList().ForEach(ri => ri.Checked = false);
                this.RaisePropertyChanged(() => SelectedReferenceItems);

                this.RaisePropertyChanged(() => CustomReferenceItemNames);

                this.RaisePropertyChanged(() => TaskEnabled);

                RaiseSignatureProperties();
            }
        }

        /// <summary>
        /// Builds a "|"-separated path by walking ParentID up to a root. With root "A", child "B"
        /// and grandchild "C", the path for C is "A|B|C". A task whose parent is not in the list
        /// ends the path there. A ParentID cycle would recurse without end.
        /// </summary>
        private static string BuildTaskNamePath(IEnumerable<ITask> tasks, ITask task)
        {
            ITask parentTask = tasks.FirstOrDefault(t => t.TaskID == task.ParentID);

            return parentTask == null ? task.Name.ToString() : BuildTaskNamePath(tasks, parentTask) + "|" + task.Name;
        }

        /// <summary>
        /// Returns the task whose path and field type match. When several tasks share both,
        /// indexOfName picks the n-th match in list order. With index 1 the first match is skipped
        /// and the second is returned, and null is returned if there are fewer matches than that.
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
        /// Copies the stored action value into the control that fits the task's field type. Field
        /// types not listed leave the view model as it is.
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
                    // A nullable bit is stored in CustomNumber. When it is null the value becomes
                    // -1, so the control shows no answer rather than false. Any fractional part is
                    // dropped by the int cast.
                    taskViewModel.NullableBitValue = (int?)(actionToCopy.CustomNumber) ?? -1;
                    break;

                case TaskFieldType.Number:
                    taskViewModel.CustomNumberString = actionToCopy.CustomNumber?.ToString();
                    break;

                case TaskFieldType.Datetime:
                    // Dates are passed on in their unix-time form.
                    taskViewModel.CustomDate = actionToCopy.CustomDate?.AsUnixTime();
                    break;

                case TaskFieldType.SingleSelectDropDown:
                    // Null is assigned when the action's reference item is no longer in
                    // AllReferenceItems.
                    taskViewModel.SelectedReferenceItem = taskViewModel.AllReferenceItems.FirstOrDefault(ri => ri._id == actionToCopy.CustomReferenceItemID);
                    break;

                case TaskFieldType.MultiSelectDropDown:
                    // Because && binds tighter than ||, this reads as (unique IDs match) OR (local
                    // IDs match). An item linked by either ID is kept.
                    IEnumerable<IActionReferenceItem> matchingActionReferenceItems = actionReferenceItems.Where(iari => iari.ActionUniqueID != null && actionToCopy.UniqueID == iari.ActionUniqueID || iari.ActionID == actionToCopy._id);

                    IEnumerable<int> selectedReferenceItemIds = matchingActionReferenceItems.Select(iari => iari.ReferenceItemID);

                    var foundReferenceItems = taskViewModel.ReferenceItems.Where(iri => selectedReferenceItemIds.Contains(iri.ID)).ToList();

                    //I don't want to access the ReferenceItems variable before it has been set (async), so I am mapping things manually here.
                    await taskViewModel.ReferenceItemsSet(foundReferenceItems.ToList().ToArray());

                    //Update this field after setting it
                    taskViewModel.UpdateReferenceItemListProperties();

                    // Every item's Checked state is set, so items that are not in the action are
                    // cleared as well.
                    taskViewModel.ReferenceItems.ToList().ForEach(ri =>
                    {
                        var selectedItems = matchingActionReferenceItems.Select(ari => ari.ReferenceItemID).ToList();

                        ri.Checked = selectedItems.Contains(ri.ID);

                        //Update this field after checking the reference item boxes
                        taskViewModel.UpdateReferenceItemListProperties();
                    });

                    break;
                case TaskFieldType.SingleSelectDropdownWithText:
                    taskViewModel.CustomText = actionToCopy.CustomText;
                    break;

                // CustomText holds WKT. Only the first coordinate of the geometry is used, and
                // text that is not valid WKT makes Read throw.
                case DatabaseValue.TaskFieldType.Location:
                    if (actionToCopy.CustomText != null)
                    {
                        var wktReader = new WKTReader();
                        Geometry geo = wktReader.Read(actionToCopy.CustomText);
                        taskViewModel.CustomLocation = geo?.Coordinate;
                    }
                    break;
            }
        }

        /// <summary>
        /// Fills the task groups from the actions of an earlier job. The job is looked up by unique
        /// ID when one is given, and by local ID otherwise. If the job is not found, nothing
        /// changes.
        /// </summary>
        public static async Task PopulateTaskValuesFromParentJobID(int parentJobID, string parentJobUniqueID, List<TaskGroupViewModel> taskGroups)
        {
            var jobRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Job>>();
            var jobTaskLogRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<JobTaskLog>>();
            var jobActionRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<JobAction>>();
            var jobActionReferenceItemRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<JobActionReferenceItem>>();

            Job parentJob = null;

            if (parentJobUniqueID == null || string.IsNullOrWhiteSpace(parentJobUniqueID))
            {
                parentJob = await jobRepository.FindAsync(parentJobID);
            }
            else
            {
                parentJob = await jobRepository.FindAsync(j => j.UniqueID == parentJobUniqueID);
            }

            if (parentJob == null)
            {
                //error
                return;
            }

            //Get all possibilities for all tasks for...
            var allTasks = await jobTaskLogRepository.WhereAsync(t => (t.InterventionID == null || t.InterventionID == parentJob.InterventionID) && (t.ContractID == parentJob.ContractID) && t.Status == 0);   //NOT IN ARCHIVE

            //Get all actions for myself.
            var actions = await jobActionRepository.WhereAsync(a => ((parentJobUniqueID != null && a.JobUniqueID == parentJobUniqueID) || a.JobID == parentJobID) && a.Status == 0);  //NOT IN ARCHIVE

            // The ID lists are built once so the reference-item query below can run as a single
            // call.
            List<int> actionIDs = actions.ConvertAll(a => a._id);
            List<string> actionUniqueIDs = actions.ConvertAll(a => a.UniqueID);

            //do this in one fell swoop, takes too long using the await in the loop itself
            var jobActionReferenceItems = await jobActionReferenceItemRepository.WhereAsync(ari => (ari.JobActionUniqueID != null && actionUniqueIDs.Contains(ari.JobActionUniqueID)) || (actionIDs.Contains(ari.JobActionID) && ari.Status == 0));  //NOT IN ARCHIVE

            //hold on to the list of possible tasks & tasks, as we'll be using these later (the tasks list has the task.names after first query), (the possibleTasks list does not, so we add the task name)
            List<JobTaskLog> tasks = new List<JobTaskLog>();

            // For each action, picks the version of its task that was in force when the action was
            // made. Tasks that are not displayed are not matched, but their parents are still
            // added below.
            foreach (var action in actions)
            {
                //gets last task item (we want the latest and greatest about this task)
                var task = allTasks.Where(t => t.TaskID == action.TaskID //same task
                    && (t.Modified ?? 0) < action.CreatedDate) //and this task was created before our action was created
                .OrderByDescending(t => t.Modified).FirstOrDefault();

                if (task == null)
                {
                    // When no version is older than the action, the oldest version is used
                    // instead.
                    task = allTasks.Where(t => t.TaskID == action.TaskID).OrderBy(t => t.Modified).FirstOrDefault();
                }

                if (task != null && task.Display)
                {
                    //for checking list, and other controls
                    task.Name = action.Name;

                    tasks.Add(task);
                }

                //look for hideous deleted tasks - 356975 -- need to follow parents and make them active again
                int? parentIDSearchQueue = task?.ParentID;
                // Walks up the parent chain, picking versions by the same rule, so each ancestor
                // is present for BuildTaskNamePath. Ancestors already in the list are not added
                // again. The walk stops at the root or at a parent that cannot be found.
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
                foreach (var taskViewModel in group.Tasks)
                {
                    // A leaf task is matched with the path "group|task". A task with children is
                    // skipped itself, and each child is matched with the path "group|task|child".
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
                        var foundTask = FindTaskByName(tasks, name, taskViewModel.FieldType, nameAndTypeCount[nameKey]);

                        if (foundTask != null)
                        {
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

                            // The key uses the parent's field type while the search uses the
                            // child's. Children of the same parent that have different field types
                            // still share one counter.
                            var nameKey = $"{taskViewModel.FieldType}-{name}";

                            if (!nameAndTypeCount.ContainsKey(nameKey))
                            {
                                nameAndTypeCount[nameKey] = 0; //default to 0 (first)
                            }
                            else
                            {
                                nameAndTypeCount[nameKey]++; //after the 0th, add
                            }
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
        /// Fills tasks that are linked to asset definitions from the asset's stored values. Only
        /// top-level tasks in each group are visited, and nothing changes if the asset is not
        /// found.
        /// </summary>
        public static async Task PopulateTaskValuesFromAsset(int assetID, List<TaskGroupViewModel> taskGroups)
        {
            //figure out what AssetDefinition goes with this Asset
            var assetRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Asset>>();

            //fetch my asset
            var me = await assetRepository.FindAsync(assetID);

            if (me == null)
            {
                //error case
                return;
            }

            //OK, asset found
            var assetDefinitionDataStore = Mvx.IoCProvider.Resolve<IReferenceDataStoreAsync<AssetDefinitionDefinition>>();

            //Get my definition
            AssetDefinitionDefinition myDefinition = await assetDefinitionDataStore.GetAsynchronous();

            //My asset definitions
            IEnumerable<AssetDefinition> assetDefinitions = myDefinition.AssetDefinitions.Where(a => a.AssetTypeID == me.AssetTypeID && a.Status == (int)DefinitionItemStatus.Live && a.FieldName != null);

            //ones with reference items
            IEnumerable<AssetDefinition> assetDefinitionsWithReferenceItems = assetDefinitions.Where(a => !string.IsNullOrWhiteSpace(a.ReferenceDataSet));

            //tasks with single select dropdowns
            var tasksWithSingleSelectDropDowns = taskGroups.SelectMany(tg => tg.Tasks).Where(t => t.FieldType == TaskFieldType.SingleSelectDropDown && t.AssetDefinitionID.HasValue);

            foreach (var taskWithSSDD in tasksWithSingleSelectDropDowns)
            {
                //is there an asset Definition to fetch a value for this given task?
                var fetchedFromAssetDefinition = assetDefinitionsWithReferenceItems.FirstOrDefault(ad => ad._id == taskWithSSDD.AssetDefinitionID);

                if (fetchedFromAssetDefinition != null)
                {
                    //fetch value from the asset dynamically
                    string customFieldValue = me.GetCustomFieldValue(fetchedFromAssetDefinition.FieldName); //the name of the property on the class

                    //get the reference item id that is this fieldname
                    ReferenceItemDefinition myRefDef = await fetchedFromAssetDefinition.GetReferenceItemDefinitionAsynchronous();

                    //find the reference item with the same data
                    ReferenceItem foundRI = myRefDef.ReferenceItems.FirstOrDefault(myRI => myRI.Description == null && myRI.Name == customFieldValue);

                    //compare up to the Description as well, if needed
                    if (foundRI == null)
                    {
                        foundRI = myRefDef.ReferenceItems.FirstOrDefault(myRI => myRI.Description == customFieldValue);
                    }

                    if (foundRI is null)
                    {
                        //eror bad ref item
                    }
                    else
                    {
                        //assign it a value
                        taskWithSSDD.SelectedReferenceItem = taskWithSSDD.AllReferenceItems.FirstOrDefault(ri => ri._id == foundRI._id);
                    }
                }
            }

            //tasks with multi select dropdowns
            var tasksWithMultiSelectDropDowns = taskGroups.SelectMany(tg => tg.Tasks).Where(t => t.FieldType == TaskFieldType.MultiSelectDropDown && t.AssetDefinitionID.HasValue);

            if (tasksWithMultiSelectDropDowns.Any())
            {
                //the values for reference items and associated fields to find
                var assetReferenceItemRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetReferenceItem>>();

                // The asset's reference items are loaded once, by asset unique ID.
                var foundARIs = await assetReferenceItemRepository.WhereAsync(ari => ari.AssetUniqueID == me.UniqueID);

                //assign all referenece items that exist
                foreach (var taskWithMSDD in tasksWithMultiSelectDropDowns)
                {
                    //get the Asset Reference Items that go with this task
                    var assetReferenceItemsForTask = foundARIs.Where(ari =>
                    {
                        var found = taskGroups.SelectMany(tg => tg.Tasks).FirstOrDefault(t => t.TaskID == ari.TaskID
                            && t.AssetDefinitionID == ari.AssetDefinitionID);

                        if (found is null)
                        {
                            return false;
                        }

                        return true;
                    });

                    if (assetReferenceItemsForTask.Any())
                    {
                        //mark all selected reference itemsi in this task as checked
                        var referenceItemIDs = assetReferenceItemsForTask.Select(ari => ari.ReferenceItemID);

                        //set the selected reference items for this task
                        var foundReferenceItems = taskWithMSDD.ReferenceItems.Where(iri => referenceItemIDs.Contains(iri.ID)).ToList();

                        //I don't want to access the ReferenceItems variable before it has been set (async), so I am mapping things manually here.
                        await taskWithMSDD.ReferenceItemsSet(foundReferenceItems.ToArray());

                        //Update this field after setting it
                        taskWithMSDD.UpdateReferenceItemListProperties();

                        //check the boxes
                        taskWithMSDD.ReferenceItems.ToList().ForEach(ri =>
                        {
                            ri.Checked = referenceItemIDs.Contains(ri.ID);

                            //Update this field after checking the reference item boxes
                            taskWithMSDD.UpdateReferenceItemListProperties();
                        });
                    }
                }
            }

            //custom fields for other field types
            var customFields = taskGroups.SelectMany(tg => tg.Tasks).Where(t => t.AssetDefinitionID != null && t.FieldType != TaskFieldType.MultiSelectDropDown && t.FieldType != TaskFieldType.SingleSelectDropDown);

            if (customFields.Any())
            {
                foreach (var customField in customFields)
                {
                    //figure out if we need to set it
                    var theirDef = assetDefinitionDataStore.Get().AssetDefinitions.First(ad => ad._id == customField.AssetDefinitionID && ad.AssetTypeID == me.AssetTypeID && ad.Status == (int)DefinitionItemStatus.Live);

                    string value = me.GetCustomFieldValue(theirDef.FieldName);

                    switch (customField.FieldType)
                    {
                        case TaskFieldType.String:
                            customField.CustomText = value;
                            break;

                        case TaskFieldType.Number:
                            // Values are stored as text and parsed here. Field types not listed,
                            // such as Location, are left unchanged.
                            customField.CustomNumber = value.ToNullableDecimal();
                            break;

                        case TaskFieldType.Bit:
                            customField.CustomBit = value.ToNullableBool();
                            break;

                        case TaskFieldType.Datetime:
                            customField.CustomDate = value.ToNullableDateTime();
                            break;

                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Raises every property that comes from the reference item list, so the bound controls
        /// refresh together.
        /// </summary>
        private void UpdateReferenceItemListProperties()
        {
            this.RaisePropertyChanged(() => ReferenceItemArray);
            this.RaisePropertyChanged(() => ReferenceItemModelArray);
            this.RaisePropertyChanged(() => CustomReferenceItemNames);
            this.RaisePropertyChanged(() => SelectedReferenceItems);
        }

        /// <summary>
        /// Casts value according to the definition's field type, not the task's. A value of another
        /// type throws InvalidCastException, except for null. The new entry is added to the list
        /// and also returned so the caller can change it further.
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
            var matched = assetReferenceItemsForAsset.Where(ari => ari.AssetDefinitionID == assetDefinitionID).Select(ri => ri.ReferenceItemID).ToList().AllElementsMatch(referenceItemIDsForTask);
            return !matched;
        }

        /// <summary>
        /// Lists the asset fields the task answers would write. Null is returned when the asset is
        /// missing, and an empty list when nothing is linked.
        /// </summary>
        public static async Task<List<AssetUpdateDetails>> GetChangedAssetFields(int assetID, List<TaskGroupViewModel> taskGroups)
        {
            var assetRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Asset>>();

            Asset asset = await assetRepository.FindAsync(assetID);

            if (asset == null)
            {
                return null;
            }

            //OK, asset found
            var assetDefinitionDataStore = Mvx.IoCProvider.Resolve<IReferenceDataStoreAsync<AssetDefinitionDefinition>>();

            //Get my definition
            AssetDefinitionDefinition myDefinition = await assetDefinitionDataStore.GetAsynchronous();

            //My asset definitions
            IEnumerable<AssetDefinition> assetDefinitions = myDefinition.AssetDefinitions.Where(a => a.AssetTypeID == asset.AssetTypeID && a.Status == (int)DefinitionItemStatus.Live && a.FieldName != null);

            //list of the updated asset fields
            List<AssetUpdateDetails> updateDetails = new List<AssetUpdateDetails>();

            var assetReferenceItemRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetReferenceItem>>();
            var assetReferenceItemsForAsset = await assetReferenceItemRepository.WhereAsync(a => a.AssetUniqueID == asset.UniqueID);

            //update only if it has
            taskGroups.ForEach(tg => tg.Tasks.ForEach(t =>
            {
                if (t.AssetDefinitionID != null)
                {
                    var def = assetDefinitions.FirstOrDefault(ad => ad._id == t.AssetDefinitionID);

                    if (def != null)
                    {
                        switch (t.FieldType)
                        {
                            case TaskFieldType.SingleSelectDropDown:

                                // A cleared dropdown is always listed, so the stored value is
                                // removed.
                                if (t.SelectedReferenceItem is null)
                                {
                                    AddUpdateAssetFieldToList(updateDetails, asset, def, null);
                                }
                                else
                                {
                                    var ids = new List<int> { t.SelectedReferenceItem._id };
                                    if (AreReferenceItemsDifferent(assetReferenceItemsForAsset, def._id, ids))
                                    {
                                        AddUpdateAssetFieldToList(updateDetails, asset, def, t.SelectedReferenceItem);
                                    }
                                }
                                break;

                            case TaskFieldType.MultiSelectDropDown:
                                // Only the ID and Name are copied into each new ReferenceItem.
                                var setItems = t.ReferenceItems.Where(ri => ri.Checked).Select(ri => new ReferenceItem { _id = ri.ID, Name = ri.Name }).ToList();

                                var referenceItemIDsForTask = setItems.Select(ri => ri._id).ToList();

                                if (AreReferenceItemsDifferent(assetReferenceItemsForAsset, def._id, referenceItemIDsForTask))
                                {
                                    AddUpdateAssetFieldToList(updateDetails, asset, def, setItems);
                                }
                                break;

                            // Text, number, date and bit fields are always listed, even when they
                            // are unchanged. Only dropdowns are compared with the stored values
                            // first.
                            case TaskFieldType.String:
                                AddUpdateAssetFieldToList(updateDetails, asset, def, t.CustomText);
                                break;

                            case TaskFieldType.Number:
                                AddUpdateAssetFieldToList(updateDetails, asset, def, t.CustomNumber);
                                break;

                            case TaskFieldType.Datetime:
                                var field = AddUpdateAssetFieldToList(updateDetails, asset, def, t.CustomDate);
                                // The date is flagged to be written in the asset's text form.
                                field.CustomTextAsCustomDate = true;
                                break;

                            case TaskFieldType.Bit:
                                AddUpdateAssetFieldToList(updateDetails, asset, def, t.CustomBit);

                                break;
                        }
                    }
                }
            }));

            return updateDetails;
        }

        #endregion Task Value Setters (from action/job/asset)
    }
}
