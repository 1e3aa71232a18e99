/*
 * Makes the group that holds capital-work task field view models: the override below is the
 * factory through which the group builds each field as a CapitalWorkTaskFieldViewModel, and
 * CopyInstance clones the whole group.
 */
using NormeTix.Models;
using AutoMapper;
using System.Collections.Generic;

namespace NormeTix.ViewModels
{
    public class CapitalWorkTaskFieldGroupViewModel : TaskGroupViewModel
    {
        /// <summary>
        /// Passes every argument through unchanged, so group-level construction yields the
        /// capital-work field type rather than the base TaskViewModel.
        /// </summary>
        public override TaskViewModel CreateTaskViewModel(ITasksHandler parentViewModel, int ownerID, string ownerUniqueID, ITask task, List<ITask> childTasks, IAction action, List<IAction> childActions, List<Reference> allReferences, List<ReferenceItem> referenceItems, List<ReferenceItem> selectedReferenceItems, List<Photo> actionPhotos, List<Photo> taskPhotos, List<Job> actionJobs, List<AssetDefinition> assetDefinitions, System.Action<TaskViewModel> setHandlersInChildren, List<Models.Composite.AssetTypeGroupedByName> jobAssetTypes)
        {
            return new CapitalWorkTaskFieldViewModel(parentViewModel, ownerID, ownerUniqueID, task, childTasks, action, childActions, allReferences, referenceItems, selectedReferenceItems, actionPhotos, taskPhotos, actionJobs, assetDefinitions, setHandlersInChildren, jobAssetTypes);
        }


        public CapitalWorkTaskFieldGroupViewModel() : base()
        {
        }

        public CapitalWorkTaskFieldGroupViewModel(List<TaskViewModel> tasks) : base(tasks)
        {
        }
        public override TaskGroupViewModel CopyInstance()
        {
            // The mapping is from this type to itself, so Map copies the members AutoMapper maps
            // from the source group onto the new one.
            MapperConfiguration config = new MapperConfiguration(cfg => cfg.CreateMap<CapitalWorkTaskFieldGroupViewModel, CapitalWorkTaskFieldGroupViewModel>());
            IMapper mapper = config.CreateMapper();
            // Each task is copied through its own CopyInstance before the group is built, so the
            // new group is handed a list of task copies.
            CapitalWorkTaskFieldGroupViewModel newViewModel = new CapitalWorkTaskFieldGroupViewModel(Tasks.ConvertAll(t => t.CopyInstance()));
            // Runs after construction, so mapped values from this group are written over whatever
            // the constructor set.
            mapper.Map<CapitalWorkTaskFieldGroupViewModel, CapitalWorkTaskFieldGroupViewModel>(this, newViewModel);
            return newViewModel;
        }
    }
}
