/*
 * Prefills the job being edited from an existing inspection, or from an inspection action by way
 * of its parent inspection. LoadValuesFromInspectionAction resolves the action and then its
 * inspection, hands off to LoadValuesFromInspection, and afterwards sets the activity from the
 * action's task. LoadValuesFromInspection links the job to the inspection, loads and locks the
 * contract and region, and for non-container inspection types sets the location from the
 * inspection's asset. Lookup failures are logged and shown to the user as alerts rather than
 * thrown; only a call with no identifier at all throws.
 */
using Acr.UserDialogs;
using NormeTix.Data;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.WebBrowser;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        /// <summary>
        /// Looks the inspection up by uniqueId when one is given, otherwise by id; uniqueId wins if
        /// both are passed.
        /// </summary>
        private async Task LoadValuesFromInspection(string uniqueId, int? id, bool copyInspectionCarriageway, List<int> inspectionContractRoadIds)
        {
            if (uniqueId == null && !id.HasValue)
                throw new ArgumentNullException(nameof(id));

            // When only uniqueId is supplied, id becomes 0, but the uniqueId query is the one that
            // runs, so that 0 never reaches a lookup.
            if (!id.HasValue) id = 0;
            var inspectionResults = uniqueId != null ? await _inspectionRepository.WhereAsync(i => i.UniqueID == uniqueId) : await _inspectionRepository.WhereAsync(i => i._id == id);
            var inspection = inspectionResults?.FirstOrDefault();

            if (inspection == null)
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditJobViewModel), $"Error creating job from inspection {uniqueId} / {id}, couldn't find the inspection, user notified", Mvx.IoCProvider.Resolve<IFullSyncService>().LastUsedHost);
                ShowAlert(StandardErrorTitle, "We were unable to read the inspection, please create your job manually.", true);
                return;
            }

            id = inspection._id;
            Job.InspectionID = inspection._id;
            Job.InspectionUniqueID = inspection.UniqueID;

            // Without a contract nothing else is copied, but the job stays linked to the
            // inspection through the two IDs set just above.
            if (!inspection.ContractID.HasValue)
            {
                await _logService.AddLog(LogLevel.Critical, nameof(EditJobViewModel), $"Job from inspection, but inspection has no contract id, inspection {uniqueId}");
                ShowAlert(StandardErrorTitle, $"The values in the inspection appear invalid, we weren't able to take any values from it.", false);
            }
            else
            {
                await LoadContractCardFromContractId(inspection.ContractID.Value);

                // Region and contract are locked only after the contract card has been loaded from
                // the inspection.
                RegionLocked = true;
                ContractLocked = true;

                // Check if it's a multi-inspection

                var inspectionType = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<InspectionType>>().FindAsync(inspection.InspectionTypeID);

                // Container (multi-inspection) types skip the asset and location defaults
                // entirely; an inspection type that cannot be found is handled like a single
                // inspection.
                if (inspectionType == null || inspectionType.Category != (int)DatabaseValue.InspectionTypeCategory.Container)
                {
                    if (inspection.AssetID != null && inspection.Carriageway != null && copyInspectionCarriageway)
                    {
                        // Keyed by asset id, so a later inspection on the same asset overwrites
                        // the earlier default carriageway.
                        _defaultCarriagewaysForAssets[inspection.AssetID.Value] = (DatabaseValue.Carriageway)inspection.Carriageway.Value;
                    }

                    Asset asset = null;

                    // The setting is read with true passed as the default value.
                    bool setFromAsset = await _dbSettingService.GetBooleanValue("Default job's asset to inspection's asset", true);

                    if (setFromAsset)
                    {
                        var assetRepository = _assetService.Repository;
                        asset = await assetRepository.FindAsync(inspection.AssetID);

                        // if they don't have the same type, ignore the asset
                        if (asset?.AssetTypeID != _assetType?._id)
                            asset = null;
                    }
                    else
                    {
                        // When the asset is not taken from the inspection, its contract road ids
                        // are discarded too, so UseCurrentLocation receives neither.
                        inspectionContractRoadIds = null;
                    }

                    await UseCurrentLocation(true, asset, inspectionContractRoadIds);
                }
            }
        }

        private async Task LoadValuesFromInspectionAction(string uniqueId, int? id, bool copyInspectionCarriageway, List<int> inspectionContractRoadIds)
        {
            // The same identifier rule as LoadValuesFromInspection applies here, with uniqueId
            // taking precedence over id.
            if (uniqueId == null && !id.HasValue)
                throw new ArgumentNullException(nameof(id));

            if (!id.HasValue) id = 0;
            var inspectionActionResults = uniqueId != null ? await _inspectionActionRepository.WhereAsync(action => action.UniqueID == uniqueId) : await _inspectionActionRepository.WhereAsync(action => action._id == id);
            var inspectionAction = inspectionActionResults?.FirstOrDefault();

            if (inspectionAction == null)
            {
                await _logService.AddLog(LogLevel.Critical, nameof(EditJobViewModel), $"Error creating job from inspection action {uniqueId}");
                ShowAlert(StandardErrorTitle, "We were unable to read the inspection task's details, please create your job manually.", true);
                return;
            }

            id = inspectionAction?._id;

            var inspection = await _inspectionRepository.FindAsync(inspectionAction.InspectionID);

            if (inspection == null)
            {
                await _logService.AddLog(LogLevel.Critical, nameof(EditJobViewModel), $"Job from inspection action, but unable to load inspection, inspection action {uniqueId}");
                ShowAlert(StandardErrorTitle, "We were unable to read the inspection's details, please create your job manually.", false);
                return;
            }

            // Both the UniqueID and _id are passed, so the inspection is looked up again by its
            // UniqueID.
            await LoadValuesFromInspection(inspection.UniqueID, inspection._id, copyInspectionCarriageway, inspectionContractRoadIds);

            // The task is read after the inspection values are applied, so the activity set below
            // is layered on top of them.
            var inspectionTask = await _inspectionTaskRepository.FindAsync(inspectionAction.InspectionTaskID);

            // set the activity if possible
            if (inspectionTask?.ActivityID is int activityId && activityId != 0)
            {
                await LoadActivityCardFromValues(null, activityId, null, null, false);

                // The activity fields are locked only if loading resolved both a category and an
                // activity.
                if (SelectedActivityCategory != null && SelectedActivity != null)
                {
                    ActivityCategoryLocked = true;
                    ActivityLocked = true;
                }
            }
        }
    }
}
