/*
 * Backs one field of a capital work record. It stores the field's answer as a CapitalWorkAction
 * and its selected reference items as CapitalWorkActionReferenceItem rows, through two
 * repositories resolved from the MvvmCross container. Reference item links that still lack a local
 * action id are resolved by looking up the stored action by its unique id, so the action has to be
 * saved before its links are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Models;
using AutoMapper;
using DatabaseValue = NormeTix.DatabaseValue;
using NormeTix.Extensions;
using NormeTix.Extras;
using MvvmCross;

namespace NormeTix.ViewModels
{
    public class CapitalWorkFieldViewModel : TaskViewModel
    {
        /// <summary>
        /// Used both to save this field's action and to look actions up by owner or by unique id.
        /// </summary>
        private readonly Data.Repository.IWritableRepositoryAsync<CapitalWorkAction> _capitalWorkActionRepository;
        private readonly Data.Repository.IWritableRepositoryAsync<CapitalWorkActionReferenceItem> _capitalWorkActionReferenceItemRepository;

        public CapitalWorkFieldViewModel(ITasksHandler parentViewModel, int ownerID, string ownerUniqueID, Models.ITask task, List<Models.ITask> childTasks, Models.IAction action, List<Models.IAction> childActions, List<Reference> allReferences, List<ReferenceItem> referenceItems, List<ReferenceItem> selectedReferenceItems, List<Photo> actionPhotos, List<Photo> taskPhotos, List<Job> actionJobs, List<AssetDefinition> assetDefinitions, System.Action<TaskViewModel> setHandlersInChildren, List<Models.Composite.AssetTypeGroupedByName> jobAssetTypes)
               : base(parentViewModel, ownerID, ownerUniqueID, task, childTasks, action, childActions, allReferences, referenceItems, selectedReferenceItems, actionPhotos, taskPhotos, actionJobs, assetDefinitions, setHandlersInChildren, jobAssetTypes)
        {
            _capitalWorkActionRepository = Mvx.IoCProvider.Resolve<Data.Repository.IWritableRepositoryAsync<CapitalWorkAction>>();
            _capitalWorkActionReferenceItemRepository = Mvx.IoCProvider.Resolve<Data.Repository.IWritableRepositoryAsync<CapitalWorkActionReferenceItem>>();

            // A field built without a stored action starts out marked as changed.
            if (action == null)
            {
                Changed = true;
            }
        }

        /// <summary>
        /// Builds a new action for this field under the current owner, stamped with the current UTC
        /// time, the signed-in user and a fresh GUID.
        /// </summary>
        public override IAction CreateAction()
        {
            var actionName = _task.Name;
            string customNameText = null;

            // For field type 13 the task name is split on '|': a name of 'Depth|metres' gives
            // action name 'Depth' and custom text 'metres', while a name without '|' keeps the
            // whole name and leaves the custom text null.
            if (_task.FieldType == 13)
            {
                var splitTaskName = _task.Name.Split('|');

                if (splitTaskName.Length > 0)
                {
                    actionName = splitTaskName[0];
                }

                if (splitTaskName.Length > 1)
                {
                    customNameText = splitTaskName[1];
                }
            }

            return new CapitalWorkAction
            {
                CapitalWorkFieldID = _task.TaskID,
                CapitalWorkID = _ownerID,
                Name = actionName,
                CustomText = customNameText,
                SortOrder = _task.SortOrder,
                CapitalWorkDate = DateTimeExtensions.ToLong(DateTime.UtcNow),
                ModifiedUserID = App.UserID,
                UniqueID = Guid.NewGuid().ToString()
            };
        }

        /// <summary>
        /// The copy receives the original child tasks and photos, the current child actions and the
        /// single Job wrapped in a list. Action is replaced only after the AutoMapper pass, so the
        /// map cannot overwrite the restamped action.
        /// </summary>
        public override TaskViewModel CopyInstance()
        {
            var mapper = new MapperConfiguration(cfg => cfg.CreateMap<CapitalWorkFieldViewModel, CapitalWorkFieldViewModel>()).CreateMapper();

            var childActions = ChildTasks.ConvertAll(ct => ct.Action);

            var newInstance = new CapitalWorkFieldViewModel(_parentViewModel, _ownerID, _ownerUniqueID, _task, _originalChildTasks, Action, childActions, _allReferences, AllReferenceItems, _selectedReferenceItems, _originalActionPhotos, _originalTaskPhotos, new List<Job>() { Job }, _assetDefinitions, _setHandlersInChildren, _jobAssetTypes.ToList());

            mapper.Map(this, newInstance);

            newInstance.Action = CopyAction(Action);

            return newInstance;
        }

        /// <summary>
        /// Copies the action through its own CopyInstance and then restamps the date, the modifying
        /// user and ActualModified; returns null when the copy is not a CapitalWorkAction.
        /// </summary>
        public override IAction CopyAction(IAction oldAction)
        {
            var newAction = oldAction.CopyInstance() as CapitalWorkAction;

            if (newAction != null)
            {
                newAction.CapitalWorkDate = DateTime.Now.ToLong();
                newAction.ModifiedUserID = App.UserID;
                newAction.ActualModified = DateTime.UtcNow.ToLong();

                return newAction;
            }

            return null;
        }

        /// <summary>
        /// Creates a link keyed only by task id and reference item id; neither the action id nor
        /// the action unique id is set here.
        /// </summary>
        public override IActionReferenceItem CreateActionReferenceItem(int referenceItemID)
        {
            return new CapitalWorkActionReferenceItem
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
            // The XOR passes only when exactly one of two things is true, the stored read-only
            // flag (non-null and non-zero) or the read-only expression; the user must also be able
            // to edit.
            if (((_task.ReadOnly != null && _task.ReadOnly != 0) ^ EvaluateReadOnlyExpression()) && CanEdit)
            {
                // A dropdown field that depends on a parent reference task stays disabled until
                // the parent has at least one selected item and this field has reference items to
                // offer.
                if ((FieldType == DatabaseValue.TaskFieldType.SingleSelectDropDown || FieldType == DatabaseValue.TaskFieldType.SingleSelectDropdownWithText || FieldType == DatabaseValue.TaskFieldType.MultiSelectDropDown) && TaskWithParentReference != null && !((TaskWithParentReference.SelectedReferenceItems?.Any() ?? false) && ReferenceItems.Count > 0))
                {
                    return false;
                }

                return !_parentViewModel.Completed;
            }

            return false;
        }

        public CapitalWorkAction CapitalWorkAction => Action as CapitalWorkAction;

        /// <summary>
        /// Stamps the action with the current Unix time and the given owner id, then inserts or
        /// updates it; the result is true when the repository returns a non-zero value.
        /// </summary>
        public override async Task<bool> SaveAction(int ownerID, string ownerUniqueID)
        {
            CapitalWorkAction.ActualModified = Extras.TimeUtility.UnixTime;
            CapitalWorkAction.CapitalWorkID = ownerID;
            return await _capitalWorkActionRepository.InsertOrUpdateAsync(CapitalWorkAction, true) != 0;
        }

        /// <summary>
        /// Collects the local ids of this field's active actions for the owner and returns the
        /// active links that point at any of them.
        /// </summary>
        public override async Task<IEnumerable<IActionReferenceItem>> GetActionReferenceItemsForOwner(int ownerID)
        {
            var allActions = await _capitalWorkActionRepository.WhereAsync(a => a.CapitalWorkID == ownerID && a.CapitalWorkFieldID == TaskID && a.Status == (int)DatabaseValue.Status.Active);

            var allActionIDs = allActions.ConvertAll(a => a._id);

            return await _capitalWorkActionReferenceItemRepository.WhereAsync(ari => allActionIDs.Contains(ari.CapitalWorkActionID) && ari.Status == (int)DatabaseValue.Status.Active);
        }

        public override async Task<bool> SaveActionReferenceItems(List<IActionReferenceItem> actionReferenceItems)
        {
            var result = true;

            foreach (var actionReferenceItem in actionReferenceItems)
            {
                var cariActionReferenceItem = (CapitalWorkActionReferenceItem)actionReferenceItem;

                // An id of 0 means the link was made before its action had a local id, so the
                // action is found by the unique id stored on the link.
                if (cariActionReferenceItem.CapitalWorkActionID == 0)
                {
                    var action = await _capitalWorkActionRepository.FindAsync(ia => ia.UniqueID == cariActionReferenceItem.CapitalWorkActionUniqueID);

                    cariActionReferenceItem.CapitalWorkActionID = action._id;
                }

                cariActionReferenceItem.ActualModified = TimeUtility.UnixTime;

                // The non-short-circuit & keeps saving the remaining items after a failure while
                // the overall result stays false; an empty list returns true.
                result = result & (await _capitalWorkActionReferenceItemRepository.InsertOrUpdateAsync(cariActionReferenceItem, true)) != 0;
            }

            return result;
        }

        /// <summary>
        /// Links the item to the current action by both its local id and its unique id, so a link
        /// made while the id is still 0 can be resolved when it is saved.
        /// </summary>
        public override IActionReferenceItem CreateActionReferenceItem(ICheckableViewModel item)
        {
            return new CapitalWorkActionReferenceItem
            {
                TaskID = Action.TaskID,
                CapitalWorkActionID = Action._id,
                CapitalWorkActionUniqueID = Action.UniqueID,
                ReferenceItemID = item.ID,
                ActualModified = TimeUtility.UnixTime,
                Modified = TimeUtility.UnixTime,
                ModifiedUserID = App.UserID,
                Status = (int)DatabaseValue.Status.Active,
                UniqueID = Guid.NewGuid().ToString()
            };
        }

        public override TaskViewModel CreateTaskViewModel(ITasksHandler parentViewModel, int ownerID, string ownerUniqueID, Models.ITask task, List<Models.ITask> childTasks, Models.IAction action, List<Models.IAction> childActions, List<Reference> allReferences, List<ReferenceItem> referenceItems, List<ReferenceItem> selectedReferenceItems, List<Photo> actionPhotos, List<Photo> taskPhotos, List<Job> actionJobs, List<AssetDefinition> assetDefinitions, System.Action<TaskViewModel> setHandlersInChildren, List<Models.Composite.AssetTypeGroupedByName> jobAssetTypes)
        {
            return new CapitalWorkFieldViewModel(parentViewModel, ownerID, ownerUniqueID, task, childTasks, action, childActions, allReferences, referenceItems, selectedReferenceItems, actionPhotos, taskPhotos, actionJobs, assetDefinitions, setHandlersInChildren, jobAssetTypes);
        }
    }
}
