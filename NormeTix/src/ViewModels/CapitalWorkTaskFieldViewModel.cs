/*
 * Builds, copies and persists the answers a user gives to capital-work task fields, and the
 * reference items picked for them. Each instance resolves two repositories from the MvvmCross
 * container at construction: one for CapitalWorkTaskAction rows and one for their reference-item
 * links. CreateAction or CopyAction yields the action, and SaveAction writes it under the owner
 * ID. SaveActionReferenceItems writes the links, filling in a missing action row ID by looking up
 * the action's UniqueID. That lookup only finds the action once it is stored, so SaveAction has to
 * run before the links are saved. IsTaskEnabled decides whether the field can be edited.
 */
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.Models;
using NormeTix.Models.Composite;
using AutoMapper;
using MvvmCross;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NormeTix.ViewModels
{
    public class CapitalWorkTaskFieldViewModel : TaskViewModel
    {
        private readonly IWritableRepositoryAsync<CapitalWorkTaskAction> _capitalWorkTaskActionRepository;
        private readonly IWritableRepositoryAsync<CapitalWorkTaskActionReferenceItem> _capitalWorkTaskActionReferenceItemRepository;

        public CapitalWorkTaskFieldViewModel(ITasksHandler parentViewModel, int ownerID, string ownerUniqueID, ITask task, List<ITask> childTasks, IAction action, List<IAction> childActions, List<Reference> allReferences, List<ReferenceItem> referenceItems, List<ReferenceItem> selectedReferenceItems, List<Photo> actionPhotos, List<Photo> taskPhotos, List<Job> actionJobs, List<AssetDefinition> assetDefinitions, Action<TaskViewModel> setHandlersInChildren, List<AssetTypeGroupedByName> jobAssetTypes) : base(parentViewModel, ownerID, ownerUniqueID, task, childTasks, action, childActions, allReferences, referenceItems, selectedReferenceItems, actionPhotos, taskPhotos, actionJobs, assetDefinitions, setHandlersInChildren, jobAssetTypes)
        {
            // Resolved per instance, so copies made by CopyInstance resolve their own repository
            // references through the constructor.
            _capitalWorkTaskActionRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<CapitalWorkTaskAction>>();
            _capitalWorkTaskActionReferenceItemRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<CapitalWorkTaskActionReferenceItem>>();

            //new task field should set Changed = true
            if (action == null) Changed = true;
        }


        /// <summary>
        /// For a Hyperlink field the task name holds "name|text": "Main|Left" gives Name
        /// "Main" and CustomText "Left"; "Main" alone leaves CustomText null. Other field types
        /// keep the whole name.
        /// </summary>
        public override IAction CreateAction()
        {
            string name = _task.Name;
            string customText = null;
            if (_task.FieldType == (int)DatabaseValue.TaskFieldType.Hyperlink)
            {
                string[] splitName = _task.Name.Split('|');
                if (splitName.Length >= 1)
                {
                    name = splitName[0];
                }
                if (splitName.Length > 1)
                {
                    customText = splitName[1];
                }
            }

            // A fresh GUID is used on every call, so two calls for the same field give two
            // distinct actions, and CapitalWorkTaskDate is stamped in UTC.
            return new CapitalWorkTaskAction
            {
                CapitalWorkTaskFieldID = _task.TaskID,
                CapitalWorkTaskID = _ownerID,
                Name = name,
                CustomText = customText,
                SortOrder = _task.SortOrder,
                CapitalWorkTaskDate = DateTime.UtcNow.ToLong(),
                ModifiedUserID = App.UserID,
                UniqueID = Guid.NewGuid().ToString()
            };
        }

        public override TaskViewModel CopyInstance()
        {
            // A self-map is used to carry this view model's mapped state onto the newly
            // constructed copy.
            MapperConfiguration config = new MapperConfiguration(cfg => cfg.CreateMap<CapitalWorkTaskFieldViewModel, CapitalWorkTaskFieldViewModel>());

            IMapper mapper = config.CreateMapper();
            // Child actions come from the current ChildTasks, not the originals, so edits made to
            // children are passed on to the copy.
            List<IAction> childActions = ChildTasks.ConvertAll(ct => ct.Action);
            // The single current Job is wrapped in a one-element list to fit the constructor's
            // actionJobs parameter.
            CapitalWorkTaskFieldViewModel newViewModel = new CapitalWorkTaskFieldViewModel(_parentViewModel, _ownerID, _ownerUniqueID, _task, _originalChildTasks, Action, childActions, _allReferences, AllReferenceItems, _selectedReferenceItems, _originalActionPhotos, _originalTaskPhotos, new List<Job>() { Job }, _assetDefinitions, _setHandlersInChildren, _jobAssetTypes.ToList());
            mapper.Map<CapitalWorkTaskFieldViewModel, CapitalWorkTaskFieldViewModel>(this, newViewModel);
            // Set after Map so the mapped Action is replaced by a separately copied action with
            // new modification stamps.
            newViewModel.Action = CopyAction(Action);
            return newViewModel;

        }
        public override IAction CopyAction(IAction oldAction)
        {
            // Returns null when the copied action is not a CapitalWorkTaskAction; otherwise the
            // copy gets a new date, the current user and a new ActualModified time.
            if (oldAction.CopyInstance() is CapitalWorkTaskAction newAction)
            {
                newAction.CapitalWorkTaskDate = DateTime.Now.ToLong();
                newAction.ModifiedUserID = App.UserID;
                newAction.ActualModified = DateTime.UtcNow.ToLong();
                return newAction;
            }
            return null;
        }

        /// <summary>
        /// Sets only TaskID here and no action ID or action UniqueID, so this item is not linked to
        /// any action when it is created.
        /// </summary>
        public override IActionReferenceItem CreateActionReferenceItem(int referenceItemID)
        {
            return new CapitalWorkTaskActionReferenceItem
            {
                TaskID = TaskID,
                ReferenceItemID = referenceItemID,
                ModifiedUserID = App.UserID,
                UniqueID = Guid.NewGuid().ToString(),
                ActualModified = DateTime.UtcNow.ToLong()
            };
        }

        protected override bool IsTaskEnabled()
        {

            // Because ^ binds tighter than &&, this reads as (ReadOnly is set and is not
            // ReadWrite) XOR the read-only expression, then && CanEdit && the dropdown rule && a
            // parent that is not completed. For example, ReadOnly null with the expression true
            // gives XOR true, so the field stays enabled when the other parts hold. A single- or
            // multi-select dropdown that has a parent reference task is disabled unless that
            // parent has at least one selected item and this field has reference items.
            return ((_task.ReadOnly.HasValue && _task.ReadOnly != (int)DatabaseValue.TaskReadOnlyMode.ReadWrite) ^ EvaluateReadOnlyExpression()
				&& CanEdit
				&& !((FieldType == DatabaseValue.TaskFieldType.SingleSelectDropDown ||
                FieldType == DatabaseValue.TaskFieldType.SingleSelectDropdownWithText ||
                FieldType == DatabaseValue.TaskFieldType.MultiSelectDropDown)
                && TaskWithParentReference != null
                && !(TaskWithParentReference.SelectedReferenceItems?.Any() == true
                && ReferenceItems.Count > 0))) && !_parentViewModel.Completed;

        }

        /// <summary>
        /// Gives a typed view of Action, which is null when Action is null or is another IAction
        /// type.
        /// </summary>
        public CapitalWorkTaskAction CapitalWorkTaskAction => Action as CapitalWorkTaskAction;

        public async override Task<bool> SaveAction(int ownerID, string ownerUniqueID)
        {
            // The owner ID is set at save time from the argument, so it can differ from the
            // ownerID given at construction.
            CapitalWorkTaskAction.ActualModified = TimeUtility.UnixTime;
            CapitalWorkTaskAction.CapitalWorkTaskID = ownerID;
            // The repository's return value is treated as success when it is not zero.
            return await _capitalWorkTaskActionRepository.InsertOrUpdateAsync(CapitalWorkTaskAction) != 0;
        }

        public override async Task<System.Collections.Generic.IEnumerable<IActionReferenceItem>> GetActionReferenceItemsForOwner(int ownerID)
        {
            // Takes two steps: first this field's active actions for the owner, then the active
            // reference items whose action ID is one of theirs. With no actions the ID list is
            // empty and nothing matches.
            var actionsOfFieldForOwner = await _capitalWorkTaskActionRepository.WhereAsync(a => a.CapitalWorkTaskID == ownerID && a.CapitalWorkTaskFieldID == TaskID && a.Status == (int)DatabaseValue.Status.Active);
            List<int> allActionIDs = actionsOfFieldForOwner.ConvertAll(a => a._id);
            return await _capitalWorkTaskActionReferenceItemRepository.WhereAsync(ari => allActionIDs.Contains(ari.CapitalWorkTaskActionID) && ari.Status == (int)DatabaseValue.Status.Active);
        }
        public override async Task<bool> SaveActionReferenceItems(List<IActionReferenceItem> actionReferenceItems)
        {
            bool result = true;
            // Every item must be a CapitalWorkTaskActionReferenceItem, or the cast throws
            // InvalidCastException. An empty list returns true.
            foreach (var actionReferenceItem in actionReferenceItems)
            {
                var astActionReferenceItem = (CapitalWorkTaskActionReferenceItem)actionReferenceItem;
                // An ID of 0 means the item was created before its action had a row ID, so the ID
                // is found through the action's UniqueID.
                if (astActionReferenceItem.CapitalWorkTaskActionID == 0)
                {
                    var capitalWorkTaskActionIdentifier = await _capitalWorkTaskActionRepository.FindAsync(ia => ia.UniqueID == astActionReferenceItem.CapitalWorkTaskActionUniqueID);
                    astActionReferenceItem.CapitalWorkTaskActionID = capitalWorkTaskActionIdentifier._id;
                }
                astActionReferenceItem.ActualModified = TimeUtility.UnixTime;
                // Results are combined with &=, so one failed write makes the result false but the
                // remaining items are still saved.
                result &= await _capitalWorkTaskActionReferenceItemRepository.InsertOrUpdateAsync(astActionReferenceItem) != 0;
            }
            return result;
        }


        public override IActionReferenceItem CreateActionReferenceItem(ICheckableViewModel item)
        {
            // Stores both the action's _id and its UniqueID. When the action is not yet saved and
            // _id is 0, SaveActionReferenceItems can still find the action later by its UniqueID.
            return new CapitalWorkTaskActionReferenceItem
            {
                TaskID = Action.TaskID,
                CapitalWorkTaskActionID = Action._id,
                CapitalWorkTaskActionUniqueID = Action.UniqueID,
                ReferenceItemID = item.ID,
                ActualModified = TimeUtility.UnixTime,
                Modified = TimeUtility.UnixTime,
                ModifiedUserID = App.UserID,
                Status = (int)DatabaseValue.Status.Active,
                UniqueID = Guid.NewGuid().ToString()
            };
        }

        public override TaskViewModel CreateTaskViewModel(ITasksHandler parentViewModel, int ownerID, string ownerUniqueID, ITask task, List<ITask> childTasks, IAction action, List<IAction> childActions, List<Reference> allReferences, List<ReferenceItem> referenceItems, List<ReferenceItem> selectedReferenceItems, List<Photo> actionPhotos, List<Photo> taskPhotos, List<Job> actionJobs, List<AssetDefinition> assetDefinitions, Action<TaskViewModel> setHandlersInChildren, List<AssetTypeGroupedByName> jobAssetTypes)
        {
            // Child field view models are built with this same type, so nested fields get the same
            // capital-work save behaviour.
            return new CapitalWorkTaskFieldViewModel(parentViewModel, ownerID, ownerUniqueID, task, childTasks, action, childActions, allReferences, referenceItems, selectedReferenceItems, actionPhotos, taskPhotos, actionJobs, assetDefinitions, setHandlersInChildren, jobAssetTypes);
        }
    }
}
