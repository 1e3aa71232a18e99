/*
 * Loads two parts of the inspection-editing state: the timesheet types on offer and the task
 * groups with their actions. Timesheet types are queried with a display filter chosen from the
 * inspection category, any job or capital-work link, and completion. Task groups are either built
 * from stored tasks, actions and reference items or taken from groups the caller supplies. Either
 * way they get this view model's event handlers and the paused state, then replace TaskGroups. The
 * inspection type and contract last loaded are remembered, so a repeat call for the same pair
 * returns early while groups exist.
 */
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.TimesheetTypesWithCompany;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionViewModel : MvxViewModel<EditInspectionViewModelArguments>, IInspectionTasksHandler, ITasksHandler, IEditQuickInspectionViewModelParent
    {
        private async Task PopulateTimesheetTypes()
        {
            // If the inspection type or its company is missing, no query runs and TimesheetTypes
            // becomes an empty list.
            if (this.InspectionType != null && this.InspectionType.CompanyID != null)
            {
                // The filter spans both the app's company and the inspection type's company;
                // ContractId is null when no contract is selected.
                var filter = new TimesheetTypeWithCompanyFilter
                {
                    PrimaryCompanyId = App.CompanyID,
                    CompanyIds = new List<int> { App.CompanyID, this.InspectionType?.CompanyID ?? 0 },
                    ContractId = this.SelectedContract?._id
                };

                // Display sets are checked in order: form or container category first, then a job
                // or capital-work link, then the asset case. For example, an asset inspection with
                // no job that is not completed gets only AssetInspectionPaused.
                if (this.InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form || this.InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container)
                {
                    filter.Display = new List<DatabaseValue.TimesheetTypeDisplay> { DatabaseValue.TimesheetTypeDisplay.FormInspectionPaused, DatabaseValue.TimesheetTypeDisplay.FormInspectionCompleted };
                }
                else if (this.JobID != null || this.CapitalWorkID != null)
                {
                    filter.Display = new List<DatabaseValue.TimesheetTypeDisplay> { DatabaseValue.TimesheetTypeDisplay.SurveillanceInspectionPaused, DatabaseValue.TimesheetTypeDisplay.SurveillanceInspectionCompleted };
                }
                else
                {
                    if (this.Completed)
                    {
                        // Only a completed asset inspection also offers the completed and
                        // route-completed types.
                        filter.Display = new List<DatabaseValue.TimesheetTypeDisplay> { DatabaseValue.TimesheetTypeDisplay.AssetInspectionPaused, DatabaseValue.TimesheetTypeDisplay.AssetInspectionCompleted, DatabaseValue.TimesheetTypeDisplay.InspectionRouteCompleted };
                    }
                    else
                    {
                        filter.Display = new List<DatabaseValue.TimesheetTypeDisplay> { DatabaseValue.TimesheetTypeDisplay.AssetInspectionPaused };
                    }
                }

                this.TimesheetTypes = await this._timesheetService.GetList(filter);
            }
            else
            {
                this.TimesheetTypes = new List<TimesheetTypeWithCompany>();
            }
        }

        /// <summary>
        /// With newInspection true, tasks come from the task log service; with false, from a
        /// repository query. Non-null temporaryTaskGroups skip both queries and all data loading.
        /// </summary>
        public async Task LoadTasksAndActionsForInspection(bool newInspection = true, List<TaskGroupViewModel> temporaryTaskGroups = null)
        {
            // The guard needs TaskGroups to be non-empty, so a load that produced no groups is
            // retried on the next call even for the same type and contract.
            if (this._tasksLoadedForInspectionTypeID == this.Inspection.InspectionTypeID && this._tasksLoadedForContractID == this.Inspection.ContractID && this.TaskGroups.Count > 0)
            {
                return;
            }

            List<TaskGroupViewModel> taskGroups = null;

            if (temporaryTaskGroups == null)
            {
                IEnumerable<ITask> tasks;

                var includeOnlyAssetTasks = this.InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Asset;

                if (newInspection)
                {
                    tasks = await this._inspectionTaskLogService.GetActiveInspectionTasks(this.Inspection.ContractID.GetValueOrDefault(), this.Inspection.InspectionTypeID, includeOnlyAssetTasks);
                }
                else
                {
                    // For an existing asset-category inspection, tasks with no InspectionTypeID
                    // are also matched; all results must be active and on the inspection's
                    // contract.
                    tasks = await this._inspectionTaskLogService.Repository.WhereAsync(t => (t.InspectionTypeID == this.Inspection.InspectionTypeID || (this.InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Asset && t.InspectionTypeID == null)) && t.ContractID == this.Inspection.ContractID && t.Status == (int)DatabaseValue.Status.Active);
                }

                IEnumerable<IAction> actions = await this._inspectionActionRepository.WhereAsync(a => a.InspectionID == this.Inspection._id && a.Status == (int)DatabaseValue.Status.Active);

                // Records whether this inspection has any active action.
                this._hasActions = !actions.IsNullOrEmpty();

                var allActionIDs = actions.Select(ia => ia._id).ToList();
                // Only active reference items belonging to the loaded actions are fetched.
                var referenceItems = await this._inspectionActionReferenceItemRepository.WhereAsync(ari => allActionIDs.Contains(ari.InspectionActionID) && ari.Status == (int)DatabaseValue.Status.Active);

                // Gives each reference item the task of its action; SingleOrDefault throws if two
                // actions share an _id, and the task stays 0 when none matches.
                referenceItems.ForEach(ari => ari.TaskID = actions.SingleOrDefault(ia => ia._id == ari.InspectionActionID)?.TaskID ?? 0);

                int? assetTypeID = null;

                // The parent asset's type is looked up and passed on; assetTypeID stays null if
                // there is no parent or the lookup returns nothing.
                if (SelectedAsset?.AssetParentAssetID is int parentAssetID)
                {
                    var assetCores = await this._assetService.GetAssetCores(new AssetFilter { AssetIds = new List<int> { parentAssetID } }, true);

                    if (!assetCores.IsNullOrEmpty())
                    {
                        assetTypeID = assetCores[0].AssetTypeID;
                    }
                }

                taskGroups = await TaskViewModel.LoadTasksAndActions<InspectionTaskGroupViewModel>(
                    this.Inspection._id,
                    this.Inspection.UniqueID,
                    this.CanEditInspection,
                    this.CanEditPhotos,
                    this,
                    tasks,
                    actions,
                    referenceItems,
                    !newInspection,
                    this.TaskGroups,
                    this.AssetType?._id ?? 0,
                    assetTypeID,
                    !newInspection && this._parameter?.InspectionType?.Category != (int)DatabaseValue.InspectionTypeCategory.ParentedModule,
                    newInspection == false,
                    this.JobAssetTypes.ToList()
                );

                // A null result returns before TaskGroups or the loaded IDs change, so the next
                // call loads again.
                if (taskGroups == null)
                {
                    return;
                }
            }
            else
            {
                // The supplied groups are copied into a new list, and their task handlers are set
                // again before use.
                taskGroups = temporaryTaskGroups.ToList();
                foreach (var taskGroup in taskGroups)
                {
                    taskGroup.SetEventHandlersForAllTasks();
                }
            }

            taskGroups?.ForEach(tg =>
            {
                tg.ValueChanged += this.TaskGroupViewModel_ValueChanged;
                tg.ExpandedToggled += this.TaskGroupViewModel_TaskGroupViewModel_ExpandedToggled;
                tg.OverlayTappedToResume += this.TaskGroupViewModel_OverlayTappedToResume;
                // Groups start with tasks disabled whenever the inspection is paused.
                tg.TasksDisabled = this.InspectionPaused;
            });

            // TaskGroups is cleared and refilled in place rather than replaced, then
            // ShowExpandCollapseAll is raised after the change.
            this.TaskGroups.Clear();
            if (taskGroups != null) this.TaskGroups.AddRange(taskGroups);
            await RaisePropertyChanged(() => ShowExpandCollapseAll);

            // Only new inspections evaluate every group's value expressions and then fill task
            // values from the asset, in that order.
            if (newInspection)
            {
                foreach (var taskGroup in this.TaskGroups)
                {
                    taskGroup.EvaluateAllValueExpressions();
                }
                await PopulateTaskValuesFromAsset();
            }

            // The loaded type and contract are recorded only once groups are in place, on both the
            // built and the supplied path.
            this._tasksLoadedForInspectionTypeID = this.Inspection.InspectionTypeID;
            this._tasksLoadedForContractID = this.Inspection.ContractID;
        }
    }
}
