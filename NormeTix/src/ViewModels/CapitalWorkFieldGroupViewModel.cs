/*
 * Groups capital work field view models: the group's factory builds each task as a
 * CapitalWorkFieldViewModel, and copying a group copies every task before AutoMapper transfers the
 * group's own members.
 */
using System.Collections.Generic;
using NormeTix.Models;
using NormeTix.Data.Repository;
using AutoMapper;
using MvvmCross;

namespace NormeTix.ViewModels
{
    public class CapitalWorkFieldGroupViewModel : TaskGroupViewModel
    {
        public CapitalWorkFieldGroupViewModel()
        {

        }

        public CapitalWorkFieldGroupViewModel(List<TaskViewModel> tasks) : base(tasks)
        {
        }

        /// <summary>
        /// Overrides the base factory so every task created for this group is a capital work field;
        /// all arguments pass through unchanged.
        /// </summary>
        public override TaskViewModel CreateTaskViewModel(ITasksHandler parentViewModel, int ownerID, string ownerUniqueID, Models.ITask task, List<Models.ITask> childTasks, Models.IAction action, List<Models.IAction> childActions, List<Reference> allReferences, List<ReferenceItem> referenceItems, List<ReferenceItem> selectedReferenceItems, List<Photo> actionPhotos, List<Photo> taskPhotos, List<Job> actionJobs, List<AssetDefinition> assetDefinitions, System.Action<TaskViewModel> setHandlersInChildren, List<Models.Composite.AssetTypeGroupedByName> jobAssetTypes)
        {
            return new CapitalWorkFieldViewModel(parentViewModel, ownerID, ownerUniqueID, task, childTasks, action, childActions, allReferences, referenceItems, selectedReferenceItems, actionPhotos, taskPhotos, actionJobs, assetDefinitions, setHandlersInChildren, jobAssetTypes);
        }

        /// <summary>
        /// The new group is constructed from each task's own CopyInstance result, and then
        /// AutoMapper copies this instance's mappable members onto it using a same-type map that is
        /// built on every call.
        /// </summary>
        public override TaskGroupViewModel CopyInstance()
        {
            var mapper = new MapperConfiguration(cfg => cfg.CreateMap<CapitalWorkFieldGroupViewModel, CapitalWorkFieldGroupViewModel>()).CreateMapper();

            var newInstance = new CapitalWorkFieldGroupViewModel(Tasks.ConvertAll(t => t.CopyInstance()));

            mapper.Map(this, newInstance);

            return newInstance;
        }
    }
}
