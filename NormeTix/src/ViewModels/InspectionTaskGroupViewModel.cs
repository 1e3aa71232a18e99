/*
 * Supplies the inspection variant of a task group. Its factory override builds
 * InspectionTaskViewModel instances from the same arguments the base group receives. Its copy
 * builds a new group whose task list is rebuilt from each task's own CopyInstance, and then lets
 * AutoMapper fill the remaining members.
 */
using System;
using System.Collections.Generic;
using NormeTix.Models;
using MvvmCross.ViewModels;
using AutoMapper;
using NormeTix.Models.Composite;
using NormeTix.ViewModels;

namespace NormeTix.ViewModels
{
    public class InspectionTaskGroupViewModel : TaskGroupViewModel
    {
        /// <summary>
        /// Factory hook that forwards every argument unchanged, so tasks built through this group
        /// are InspectionTaskViewModel instances rather than base task view models.
        /// </summary>
        public override TaskViewModel CreateTaskViewModel(ITasksHandler parentViewModel, int ownerID, string ownerUniqueID, 
            NormeTix.Models.ITask task, List<NormeTix.Models.ITask> childTasks, NormeTix.Models.IAction action, List<NormeTix.Models.IAction> childActions, 
            List<NormeTix.Models.Reference> allReferences, List<NormeTix.Models.ReferenceItem> referenceItems, List<NormeTix.Models.ReferenceItem> selectedReferenceItems, 
            List<NormeTix.Models.Photo> actionPhotos, List<NormeTix.Models.Photo> taskPhotos, List<NormeTix.Models.Job> actionJobs, List<NormeTix.Models.AssetDefinition> assetDefinitions, Action<TaskViewModel> setHandlersInChildren, List<AssetTypeGroupedByName> jobAssetTypes)
        {
            return new InspectionTaskViewModel(parentViewModel, ownerID, ownerUniqueID,
                task, childTasks, action, childActions, allReferences, referenceItems, selectedReferenceItems, actionPhotos, taskPhotos, actionJobs, assetDefinitions, setHandlersInChildren, jobAssetTypes);
        }

        
        public InspectionTaskGroupViewModel()
        {
        }

        public InspectionTaskGroupViewModel(List<TaskViewModel> tasks) : base(tasks)
        {

        }

        public override TaskGroupViewModel CopyInstance()
        {
            var config = new MapperConfiguration(cfg =>
            {
                // Tasks is ignored because the copy already received the rebuilt list in its
                // constructor; mapping it would overwrite that list with references to this
                // group's original tasks.
                cfg.CreateMap<InspectionTaskGroupViewModel, InspectionTaskGroupViewModel>()
                    .ForMember(destination => destination.Tasks, options => { options.Ignore(); })
                    ;
            });
            // The mapper configuration is rebuilt on every call; it maps an
            // InspectionTaskGroupViewModel onto itself, member by member, except Tasks.
            var mapper = config.CreateMapper();

            //This is required because full copy will create infinite loop
            var copy = new InspectionTaskGroupViewModel(this.Tasks.ConvertAll(t => t.CopyInstance()));
            mapper.Map(this, copy);
            return copy;
        }
    }

}
