/*
 * Loads the job's active tasks, actions and action reference items, builds task group view models
 * from them and replaces the contents of TaskGroups. For a new job it then evaluates each group's
 * value expressions, optionally copies task values from a linked parent job, and finally applies
 * values from the asset.
 */
using NormeTix.Data;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Models.Composite;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Linq.Expressions;
using NormeTix.Extensions;

namespace NormeTix.ViewModels
{
  public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
  {
    private async Task LoadTasksAndActionsForJob(bool newJob, bool prefillJobTasks)
    {
      // A new job gets its tasks from the job task service; an existing job queries active
      // contract tasks whose InterventionID is null or matches the job's.
      var activeTasks = newJob ? (await _jobTaskLogService.GetActiveJobTasks(Job.ContractID, Job.InterventionID)) : await _jobTaskLogService.Repository.WhereAsync(t => (t.InterventionID == null || t.InterventionID == Job.InterventionID) && t.ContractID == Job.ContractID && t.Status == (int)DatabaseValue.Status.Active);

      var activeActions = await _jobActionRepository.WhereAsync(a => a.JobID == Job._id && a.Status == (int)DatabaseValue.Status.Active);

      var allActionIDs = activeActions.Select(ia => ia._id).ToList();
      // Only reference items belonging to the loaded actions are fetched; with no actions, the ID
      // list is empty and nothing matches.
      var activeActionReferenceItems = await _jobActionReferenceItemRepository.WhereAsync(
          aih => allActionIDs.Contains(aih.JobActionID) && aih.Status == (int)DatabaseValue.Status.Active);

      int? assetTypeId = null;

      // assetTypeId stays null unless the selected asset has a parent asset and the lookup returns
      // at least one asset.
      if (SelectedAsset?.AssetParentAssetID is int assetParentAssetId)
      {
        var assets = await _assetService.GetAssetCores(new AssetFilter() { AssetIds = new List<int>() { assetParentAssetId } }, true);

        if (!assets.IsNullOrEmpty())
          assetTypeId = assets[0].AssetTypeID;
      }

      // The current TaskGroups collection is passed in before it is cleared below.
      var groups = await TaskViewModel.LoadTasksAndActions<JobTaskGroupViewModel>(Job._id, Job.UniqueID, CanEditJob, _canEditPhotos, this,
         activeTasks, activeActions, activeActionReferenceItems, !newJob, TaskGroups, AssetType?._id ?? 0, assetTypeId,
         false, !NewJob, new List<AssetTypeGroupedByName>());

      TaskGroups.Clear();
      if (groups != null)
        TaskGroups.AddRange(groups);

      await RaisePropertyChanged(() => ShowExpandCollapseAll);

      if (newJob)
      {

        foreach (var taskGroup in TaskGroups)
        {
          taskGroup.EvaluateAllValueExpressions();
        }

        if (prefillJobTasks)
        {
          // A missing linked job ID is passed as 0.
          await TaskViewModel.PopulateTaskValuesFromParentJobID(_parameter.JobIDLinkedJob.GetValueOrDefault(), _parameter.JobUniqueIDLinkedJob, TaskGroups.ToList());
        }


        // Asset values are applied last, after expression evaluation and any prefill.
        await SetTaskValuesFromAsset();

      }
    }
  }
}
