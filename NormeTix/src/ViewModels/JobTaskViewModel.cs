/*
 * Job-specific task view model: it builds, copies and saves JobAction records, plus the reference
 * items linked to them, through two repositories taken from the MvvmCross container. A new action
 * gets the task ID, the job ID and a new GUID. SaveAction must store an action before
 * SaveActionReferenceItems can find it by UniqueID and fill in a missing JobActionID. Whether the
 * task is enabled depends on its read-only flag and expression, on edit rights, on a parent
 * reference selection for dropdowns, and on whether the parent is completed.
 */
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.Models;
using NormeTix.Models.Composite;
using AutoMapper;
using static NormeTix.DatabaseValue;
using MvvmCross;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NormeTix.ViewModels
{
    public class JobTaskViewModel : TaskViewModel
    {
        /// <summary>
        /// Stores JobAction rows. SaveAction, GetActionReferenceItemsForOwner and
        /// SaveActionReferenceItems use it.
        /// </summary>
        private readonly IWritableRepositoryAsync<JobAction> _jobActionRepository;
        private readonly IWritableRepositoryAsync<JobActionReferenceItem> _jobActionReferenceItemRepository;

        public JobTaskViewModel(ITasksHandler parentViewModel, int ownerID, string ownerUniqueID, ITask task, List<ITask> childTasks, IAction action, List<IAction> childActions, List<Reference> allReferences, List<ReferenceItem> referenceItems, List<ReferenceItem> selectedReferenceItems, List<Photo> actionPhotos, List<Photo> taskPhotos, List<Job> actionJobs, List<AssetDefinition> assetDefinitions, Action<TaskViewModel> setHandlersInChildren, List<AssetTypeGroupedByName> jobAssetTypes) : base(parentViewModel, ownerID, ownerUniqueID, task, childTasks, action, childActions, allReferences, referenceItems, selectedReferenceItems, actionPhotos, taskPhotos, actionJobs, assetDefinitions, setHandlersInChildren, jobAssetTypes)
        {
            // Both repositories are resolved here, in the constructor, and are not passed in, so
            // the MvvmCross IoC container must have them registered before any instance is built.
            _jobActionRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<JobAction>>();
            _jobActionReferenceItemRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<JobActionReferenceItem>>();

            // A task that has no saved action is marked Changed from the start.
            if (action == null)
            {
                Changed = true;
            }
        }

        public override IAction CreateAction()
        {
            string actionName = _task.Name;
            string customText = null;

            // Hyperlink task names carry the action name and the custom text split by '|'. For
            // example "Manual|http://site/manual" gives the name "Manual" and the custom text the URL. A name
            // with no '|' keeps the whole name and leaves the custom text null.
            if (_task.FieldType == (int)TaskFieldType.Hyperlink)
            {
                // Only the first two parts are used, so "A|B|C" gives the name "A" and the custom
                // text "B", and "C" is dropped.
                String[] elements = _task.Name.Split('|');
                if (elements.Length > 0)
                {
                    actionName = elements[0];
                }
                if (elements.Length > 1)
                {
                    customText = elements[1];
                }
            }

            // Each new action gets a fresh GUID as UniqueID; SaveActionReferenceItems later uses
            // it to find the stored action. JobDate is the current UTC time.
            return new JobAction
            {
                JobTaskID = _task.TaskID,
                JobID = _ownerID,
                JobUniqueID = _ownerUniqueID,
                Name = actionName,
                CustomText = customText, //From Task for list tasks with formula to use as parameters
                SortOrder = _task.SortOrder,
                JobDate = DateTime.UtcNow.ToLong(),
                ModifiedUserID = App.UserID,
                UniqueID = Guid.NewGuid().ToString()
            };
        }

        public override TaskViewModel CopyInstance()
        {
            IMapper mapper = new MapperConfiguration(cfg => cfg.CreateMap<JobTaskViewModel, JobTaskViewModel>()).CreateMapper();
            // Child actions come from the current child tasks, not from the constructor's original
            // lists, so edits made to children carry over to the copy.
            List<IAction> childActions = ChildTasks.ConvertAll(ct => ct.Action);
            var jobTaskViewModel = new JobTaskViewModel(_parentViewModel, _ownerID, _ownerUniqueID, _task, _originalChildTasks, Action, childActions, _allReferences, AllReferenceItems, _selectedReferenceItems, _originalActionPhotos, _originalTaskPhotos, new List<Job> { Job }, _assetDefinitions, _setHandlersInChildren, _jobAssetTypes.ToList());
            mapper.Map(this, jobTaskViewModel);
            // Set after Map, so the copy ends up with the action from CopyAction and not whatever
            // the mapper assigned.
            jobTaskViewModel.Action = CopyAction(this.Action);
            return jobTaskViewModel;
        }

        /// <summary>
        /// Returns null when the copied action is not a JobAction. Otherwise it stamps the current
        /// user: JobDate from local time, ActualModified from UTC time.
        /// </summary>
        public override IAction CopyAction(IAction oldAction)
        {
            JobAction newAction = oldAction.CopyInstance() as JobAction;
            if (newAction != null)
            {
                newAction.JobDate = DateTime.Now.ToLong();
                newAction.ModifiedUserID = App.UserID;               
                newAction.ActualModified = DateTime.UtcNow.ToLong();

                return newAction;
            }

            return null;
        }

        /// <summary>
        /// Sets only the task, the reference item and audit fields, and leaves the JobAction link
        /// fields unset. The overload that takes an ICheckableViewModel fills those links from the
        /// current Action.
        /// </summary>
        public override IActionReferenceItem CreateActionReferenceItem(int referenceItemID)
        {
            return new JobActionReferenceItem
            {
                TaskID = this.TaskID,
                ReferenceItemID = referenceItemID,
                ModifiedUserID = App.UserID,
                UniqueID = Guid.NewGuid().ToString(),
                ActualModified = DateTime.UtcNow.ToLong()
            };
        }

        protected override bool IsTaskEnabled()
        {
            // Parses as ((ReadOnly != 0) != expression), an exclusive-or. With ReadOnly 1 and the
            // expression false, the test passes. With ReadOnly null or 0 and the expression false,
            // it fails and the task is disabled. CanEdit must also hold.
            if ((_task.ReadOnly.GetValueOrDefault() != 0 != EvaluateReadOnlyExpression()) && this.CanEdit)
            {
                if (this.FieldType == TaskFieldType.SingleSelectDropDown
                    || FieldType == TaskFieldType.SingleSelectDropdownWithText
                    || FieldType == TaskFieldType.MultiSelectDropDown)
                {
                    // A dropdown that depends on a parent reference is disabled until the parent
                    // has a selection and this task has at least one reference item.
                    if (TaskWithParentReference != null)
                    {
                        if (TaskWithParentReference.SelectedReferenceItems == null
                            || !TaskWithParentReference.SelectedReferenceItems.Any()
                            || ReferenceItems.Count <= 0)
                        {
                            return false;
                        }
                    }
                }
                return !_parentViewModel.Completed;
            }
            return false;
        }

        /// <summary>
        /// Null when Action is not a JobAction.
        /// </summary>
        public JobAction JobAction => Action as JobAction;

        /// <summary>
        /// Stamps the modified time and the owner IDs onto the action before writing. Success means
        /// the repository returned a non-zero value.
        /// </summary>
        public override async Task<bool> SaveAction(int ownerID, string ownerUniqueID)
        {
            JobAction.ActualModified = TimeUtility.UnixTime;
            JobAction.JobID = ownerID;
            JobAction.JobUniqueID = ownerUniqueID;
            return await _jobActionRepository.InsertOrUpdateAsync(JobAction) != 0;
        }

        public override async Task<IEnumerable<IActionReferenceItem>> GetActionReferenceItemsForOwner(int ownerID)
        {
            // First pass: only active actions for this owner and this task. Their IDs then filter
            // the active reference items in a second query.
            var actions = await _jobActionRepository.WhereAsync(a => a.JobID == ownerID && a.JobTaskID == TaskID && a.Status == (int)DatabaseValue.Status.Active);
            var allActionIDs = actions.ConvertAll(a => a._id);
            return await _jobActionReferenceItemRepository.WhereAsync(ari => (allActionIDs.Contains(ari.JobActionID) && ari.Status == (int)DatabaseValue.Status.Active));
        }

        public override async Task<bool> SaveActionReferenceItems(List<IActionReferenceItem> actionReferenceItems)
        {
            var result = true;
            // Every item is attempted even after one fails; one zero result from the repository
            // makes the whole return value false.
            foreach (JobActionReferenceItem actionReferenceItem in actionReferenceItems)
            {
                // An item with JobActionID 0 is matched to its parent action by JobActionUniqueID,
                // so the parent action must already be stored by SaveAction.
                if (actionReferenceItem.JobActionID == 0)
                {
                    JobAction parentAction =
                        await _jobActionRepository.FindAsync(ia => ia.UniqueID == actionReferenceItem.JobActionUniqueID);
                    actionReferenceItem.JobActionID = parentAction._id;
                }
                actionReferenceItem.ActualModified = TimeUtility.UnixTime;
                result &= await _jobActionReferenceItemRepository.InsertOrUpdateAsync(actionReferenceItem) != 0;
            }
            return result;
        }

        public override IActionReferenceItem CreateActionReferenceItem(ICheckableViewModel item)
        {
            // Links the item to the current Action by both its _id and its UniqueID, so
            // SaveActionReferenceItems can resolve an _id of 0 later.
            return new JobActionReferenceItem
            {
                TaskID = Action.TaskID,
                JobActionID = Action._id,
                JobActionUniqueID = Action.UniqueID,
                ReferenceItemID = item.ID,
                ActualModified = TimeUtility.UnixTime,
                Modified = TimeUtility.UnixTime,
                ModifiedUserID = App.UserID,
                Status = 0,
                UniqueID = Guid.NewGuid().ToString()
            };
        }

        /// <summary>
        /// Used for child tasks, so children of a job task are also JobTaskViewModel instances.
        /// </summary>
        public override TaskViewModel CreateTaskViewModel(ITasksHandler parentViewModel, int ownerID, string ownerUniqueID, ITask task, List<ITask> childTasks, IAction action, List<IAction> childActions, List<Reference> allReferences, List<ReferenceItem> referenceItems, List<ReferenceItem> selectedReferenceItems, List<Photo> actionPhotos, List<Photo> taskPhotos, List<Job> actionJobs, List<AssetDefinition> assetDefinitions, Action<TaskViewModel> setHandlersInChildren, List<AssetTypeGroupedByName> jobAssetTypes)
        {
            return
                new JobTaskViewModel(parentViewModel, ownerID, ownerUniqueID, task, childTasks, action, childActions, allReferences, referenceItems,
                    selectedReferenceItems, actionPhotos, taskPhotos, actionJobs, assetDefinitions, setHandlersInChildren, jobAssetTypes);
        }
    }
}
