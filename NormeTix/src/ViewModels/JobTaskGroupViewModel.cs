/*
 * Job-specific group of task view models. The overridden factory makes the shared group code build
 * JobTaskViewModel children. CopyInstance copies each task first, then copies this group's own
 * properties onto the new group.
 */
using NormeTix.Models;
using NormeTix.Models.Composite;
using AutoMapper;
using System;
using System.Collections.Generic;

namespace NormeTix.ViewModels
{
    public class JobTaskGroupViewModel : TaskGroupViewModel
    {
        /// <summary>
        /// Base code calls this factory for each task, so every task in this group becomes a
        /// JobTaskViewModel built from the same sixteen inputs.
        /// </summary>
        public override TaskViewModel CreateTaskViewModel(ITasksHandler parentViewModel, int ownerID, string ownerUniqueID, ITask task, List<ITask> childTasks, IAction action, List<IAction> childActions, List<Reference> allReferences, List<ReferenceItem> referenceItems, List<ReferenceItem> selectedReferenceItems, List<Photo> actionPhotos, List<Photo> taskPhotos, List<Job> actionJobs, List<AssetDefinition> assetDefinitions, Action<TaskViewModel> setHandlersInChildren, List<AssetTypeGroupedByName> jobAssetTypes)
        {
            return
                new JobTaskViewModel(parentViewModel, ownerID, ownerUniqueID, task, childTasks, action, childActions, allReferences, referenceItems,
                    selectedReferenceItems, actionPhotos, taskPhotos, actionJobs, assetDefinitions, setHandlersInChildren, jobAssetTypes);
        }

        public JobTaskGroupViewModel()
        {
        }

        public JobTaskGroupViewModel(List<TaskViewModel> tasks) : base(tasks)
        {
        }

        public override TaskGroupViewModel CopyInstance()
        {
            IMapper mapper = new MapperConfiguration(cfg => cfg.CreateMap<JobTaskGroupViewModel, JobTaskGroupViewModel>()).CreateMapper();
            // Each task is copied through its own CopyInstance before mapping, so the new group
            // starts from copied task view models.
            var inspectionTaskGroupViewModel = new JobTaskGroupViewModel(Tasks.ConvertAll(t => t.CopyInstance()));
            // Runs after construction, so values copied by the self-map replace those set by the
            // constructor.
            mapper.Map(this, inspectionTaskGroupViewModel);
            return inspectionTaskGroupViewModel;
        }
    }
}
