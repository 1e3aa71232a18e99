/*
 * Specializes a task view model for inspections by building, copying and storing InspectionAction
 * records and their InspectionActionReferenceItem links through two repositories. Both
 * repositories are resolved from the MvvmCross IoC container at construction. CreateAction or
 * CopyAction produces the action, and SaveAction stamps it with the owner IDs and writes it.
 * SaveActionReferenceItems then writes the links, filling a missing numeric action ID by looking
 * up the action's UniqueID. Editability depends on the parent being an IInspectionTasksHandler,
 * whose status and category gate IsTaskEnabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using MvvmCross;
using static NormeTix.DatabaseValue;
using AutoMapper;
using NormeTix.Models.Composite;

namespace NormeTix.ViewModels
{
    public class InspectionTaskViewModel : TaskViewModel
    {
        /// <summary>
        /// Action repository used by SaveAction, by the owner lookup in
        /// GetActionReferenceItemsForOwner and by the action ID lookup in SaveActionReferenceItems.
        /// </summary>
        private readonly IWritableRepositoryAsync<InspectionAction> _inspectionActionRepository;
        private readonly IWritableRepositoryAsync<InspectionActionReferenceItem> _inspectionActionReferenceItemRepository;

        public InspectionTaskViewModel(ITasksHandler parentViewModel, int ownerID, string ownerUniqueID, 
            NormeTix.Models.ITask task, List<NormeTix.Models.ITask> childTasks, NormeTix.Models.IAction action, List<NormeTix.Models.IAction> childActions, 
            List<NormeTix.Models.Reference> allReferences, List<NormeTix.Models.ReferenceItem> referenceItems, List<NormeTix.Models.ReferenceItem> selectedReferenceItems, 
            List<NormeTix.Models.Photo> actionPhotos, List<NormeTix.Models.Photo> taskPhotos, List<NormeTix.Models.Job> actionJobs, List<NormeTix.Models.AssetDefinition> assetDefinitions, Action<TaskViewModel> setHandlersInChildren, List<AssetTypeGroupedByName> jobAssetTypes) 
            : base(parentViewModel, ownerID, ownerUniqueID, 
                task, childTasks, action, childActions, allReferences, referenceItems, selectedReferenceItems, 
                actionPhotos, taskPhotos, actionJobs, assetDefinitions, setHandlersInChildren, jobAssetTypes)
        {
            _inspectionActionRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<InspectionAction>>();
            _inspectionActionReferenceItemRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<InspectionActionReferenceItem>>();

            // A null action means no stored answer was passed in, so the view model starts flagged
            // as changed.
            if (action == null)
            {
                Changed = true;
            }
        }


        public override IAction CreateAction()
        {
            string name = _task.Name;
            string customText = null;
            // Hyperlink tasks keep the name and custom text in one field split by '|':
            // "Crack|Left side" gives Name "Crack" and CustomText "Left side"; with no '|' the
            // whole name is used and CustomText stays null.
            if (_task.FieldType == (long)DatabaseValue.TaskFieldType.Hyperlink)
            {
                string[] split = _task.Name.Split('|');
                if (split.Length > 0) name = split[0];
                if (split.Length > 1) customText = split[1];

            }
            // InspectionDate is the current UTC time converted with ToLong, and UniqueID is a new
            // GUID on each call, so two calls never share an action identity.
            return new InspectionAction
            {
                InspectionTaskID = _task.TaskID,
                InspectionID = _ownerID,
                InspectionUniqueID = _ownerUniqueID,
                Name = name,
                CustomText = customText,
                InspectionDate = DateTime.UtcNow.ToLong(),
                ModifiedUserID = App.UserID,
                UniqueID = Guid.NewGuid().ToString(),
            };
        }

        /// <summary>
        /// Rebuilds the view model from the same constructor inputs, with the job asset types list
        /// copied by ToList, and lets AutoMapper copy the remaining members. It then replaces
        /// Action with the result of CopyAction, so the copy carries fresh date and modified
        /// stamps.
        /// </summary>
        public override TaskViewModel CopyInstance()
        {
            var config = new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<InspectionTaskViewModel, InspectionTaskViewModel>();
            });
            var mapper = config.CreateMapper();

            //This is required because full copy will create infinite loop
            var copy = new InspectionTaskViewModel(_parentViewModel, _ownerID, _ownerUniqueID, _task, _originalChildTasks, Action, _originalChildActions,
                _allReferences, AllReferenceItems, _selectedReferenceItems, _originalActionPhotos, _originalTaskPhotos, _originalActionJobs, _assetDefinitions, _setHandlersInChildren, _jobAssetTypes.ToList());

            mapper.Map(this, copy);
            copy.Action = CopyAction(Action);

            return copy;
        }

        public override IAction CopyAction(IAction oldAction)
        {
            // Returns null when oldAction is null or its copy is not an InspectionAction;
            // otherwise the copy gets the current user and the time of copying rather than the
            // original's stamps.
            if(oldAction?.CopyInstance() is InspectionAction action)
            {
                // Inspection date and the modified stamps use UTC.
                action.InspectionDate = DateTime.UtcNow.ToLong();
                action.ModifiedUserID = App.UserID;
                action.ActualModified = DateTime.UtcNow.ToLong();
                return action;
            }

            return null;
        }

        /// <summary>
        /// Builds a link from the view model's TaskID and the reference item only; the action IDs
        /// stay unset, unlike the ICheckableViewModel overload further down.
        /// </summary>
        public override IActionReferenceItem CreateActionReferenceItem(int referenceItemID)
        {
            return new InspectionActionReferenceItem
            {
                TaskID = TaskID,
                ReferenceItemID = referenceItemID,
                ModifiedUserID = App.UserID,
                UniqueID = Guid.NewGuid().ToString(),
                ActualModified = DateTime.UtcNow.ToLong(),
            };
        }

        /// <summary>
        /// Returns false whenever the parent is not an IInspectionTasksHandler, whatever the task's
        /// own flags say.
        /// </summary>
        protected override bool IsTaskEnabled()
        {
            if (_parentViewModel is IInspectionTasksHandler parentViewModel)
            {
                // A null ReadOnly counts as 0. The XOR passes only when exactly one of the flag
                // and the evaluated expression is true: ReadOnly 1 with the expression false
                // passes, but both true or both false returns false. CanEdit must also hold.
                bool taskIsReadOnly = (_task.ReadOnly ?? 0) != 0;
                bool readOnlyExpression = EvaluateReadOnlyExpression();
                if ((taskIsReadOnly ^ readOnlyExpression) && CanEdit)
                {
                    // Outside a Running inspection, only the ParentedModule, Form, Container and
                    // Surveillance categories can stay editable, and none of them once the UI
                    // status is Completed.
                    if(parentViewModel.UIInspectionStatus != ViewLogic.Enumerations.InspectionStatus.Running)
                    {
                        if (!(parentViewModel.InspectionTypeCategory == InspectionTypeCategory.ParentedModule
                                || parentViewModel.InspectionTypeCategory == InspectionTypeCategory.Form
                                || parentViewModel.InspectionTypeCategory == InspectionTypeCategory.Container
                                || parentViewModel.InspectionTypeCategory == InspectionTypeCategory.Surveillance
                                )
                            || parentViewModel.UIInspectionStatus == ViewLogic.Enumerations.InspectionStatus.Completed)
                        {
                            return false;
                        }
                        //We check the completed and UIInspectionStatus here, rather than calling IsReadOnly so that an EditableSurveillance will be able to edit while completed
                    }
                    //Because this is derived from an inspection, we don't bind directly to the parent, so we don't get inspection complete
                    //instead this is put onto the tasksviewmodel in OnParentViewModelPropertyChanged
                    //For dropdowns with a parent reference we check that an item is selected and that there are items to select from
                    //(workaround for better error highlighting functionality)
                    if ((FieldType == DatabaseValue.TaskFieldType.SingleSelectDropDown || FieldType == DatabaseValue.TaskFieldType.SingleSelectDropdownWithText || FieldType == DatabaseValue.TaskFieldType.MultiSelectDropDown)
                        && TaskWithParentReference != null && (TaskWithParentReference.SelectedReferenceItems?.Any() != true || ReferenceItems.Count <= 0))
                    {
                        // A null SelectedReferenceItems on the parent-reference task counts as
                        // nothing selected.
                        return false;
                    }
                    // Final gate: even when every earlier check passes, a completed parent
                    // disables the task.
                    return !_parentViewModel.Completed; 
                }

            }
            return false;
        }

        /// <summary>
        /// Typed view of Action; it is null when Action holds some other IAction type.
        /// </summary>
        public InspectionAction InspectionAction => Action as InspectionAction;

        /// <summary>
        /// Stamps ActualModified with the current Unix time and moves the action to the given
        /// owner. It returns true when the repository reports a nonzero result.
        /// </summary>
        public override async Task<bool> SaveAction(int ownerID, string ownerUniqueID)
        {
            InspectionAction.ActualModified = NormeTix.Extras.TimeUtility.UnixTime;
            InspectionAction.InspectionID = ownerID;
            InspectionAction.InspectionUniqueID = ownerUniqueID;
            int result = await _inspectionActionRepository.InsertOrUpdateAsync(InspectionAction);

            return result != 0;
        }

        public override async Task<IEnumerable<IActionReferenceItem>> GetActionReferenceItemsForOwner(int ownerID)
        {
            // The first query collects this owner's active actions for this task; the second
            // returns the active links pointing at any of their IDs. No matching actions gives an
            // empty ID list and so no links.
            var allActions = await _inspectionActionRepository
                .WhereAsync(a =>
                        a.InspectionID == ownerID
                        && a.InspectionTaskID == TaskID
                        && a.Status == (int)DatabaseValue.Status.Active
                );
            var allActionIDs = allActions.ConvertAll(a => a._id);

            //These may be partially saved already
            return await _inspectionActionReferenceItemRepository
                .WhereAsync(ari =>
                        allActionIDs.Contains(ari.InspectionActionID)
                        && ari.Status == (int)DatabaseValue.Status.Active
                );
        }

        public override async Task<bool> SaveActionReferenceItems(List<IActionReferenceItem> actionReferenceItems)
        {
            var result = true;
            // Cast throws if any item in the list is not an InspectionActionReferenceItem.
            foreach (var actionReferenceItem in actionReferenceItems.Cast<InspectionActionReferenceItem>())
            {
                //this should be handled by setting ModifiedOnly true, but there seems to be something
                //strange going on with it under iOS

                if (actionReferenceItem.InspectionActionID == 0)
                {
                    // A link with InspectionActionID 0 gets its numeric ID from the stored action
                    // whose UniqueID matches the link's InspectionActionUniqueID.
                    var action = await _inspectionActionRepository.FindAsync(ia => ia.UniqueID == actionReferenceItem.InspectionActionUniqueID);
                    actionReferenceItem.InspectionActionID = action._id;
                }

                actionReferenceItem.ActualModified = NormeTix.Extras.TimeUtility.UnixTime;
                // The non-short-circuit & keeps saving every item after a failure, but one zero
                // result makes the whole call return false. For example, results 1, 0, 1 give
                // false with all three items written.
                result = result & (await _inspectionActionReferenceItemRepository.InsertOrUpdateAsync(actionReferenceItem) != 0);
            }
            return result;
        }

        public override IActionReferenceItem CreateActionReferenceItem(ICheckableViewModel item)
        {
            // Links to the current Action by both _id and UniqueID. If _id is still 0,
            // SaveActionReferenceItems resolves it from the UniqueID before writing.
            return new InspectionActionReferenceItem()
            {
                TaskID = Action.TaskID,
                InspectionActionID = Action._id,
                InspectionActionUniqueID = Action.UniqueID,
                ReferenceItemID = item.ID,
                ActualModified = NormeTix.Extras.TimeUtility.UnixTime,
                Modified = NormeTix.Extras.TimeUtility.UnixTime,
                ModifiedUserID = App.UserID,
                Status = 0,
                UniqueID = Guid.NewGuid().ToString(),
            };

        }

        /// <summary>
        /// Forwards every argument unchanged to a new InspectionTaskViewModel, matching the group's
        /// factory.
        /// </summary>
        public override TaskViewModel CreateTaskViewModel(ITasksHandler parentViewModel, int ownerID, string ownerUniqueID, 
            NormeTix.Models.ITask task, List<NormeTix.Models.ITask> childTasks, NormeTix.Models.IAction action, List<NormeTix.Models.IAction> childActions, 
            List<NormeTix.Models.Reference> allReferences, List<NormeTix.Models.ReferenceItem> referenceItems, List<NormeTix.Models.ReferenceItem> selectedReferenceItems, 
            List<NormeTix.Models.Photo> actionPhotos, List<NormeTix.Models.Photo> taskPhotos, List<NormeTix.Models.Job> actionJobs, List<NormeTix.Models.AssetDefinition> assetDefinitions, Action<TaskViewModel> setHandlersInChildren, List<AssetTypeGroupedByName> jobAssetTypes)
        {
            return new InspectionTaskViewModel(parentViewModel, ownerID, ownerUniqueID,
                task, childTasks, action, childActions, allReferences, referenceItems, selectedReferenceItems, actionPhotos, taskPhotos, actionJobs, assetDefinitions, setHandlersInChildren, jobAssetTypes);

        }


    }


}
