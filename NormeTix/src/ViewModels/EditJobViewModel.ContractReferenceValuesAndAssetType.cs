using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Extras;
using NormeTix.Models;
using NormeTix.Models.Composite;
using AutoMapper;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// ViewModel allowing for the creation and amending of Jobs.
    /// </summary>
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        /// <summary>
        /// Asynchronously applies the contract reference values to the job.
        /// </summary>
        /// <param name="delay">How many milliseconds to delay before applying the values.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        public async Task ApplyContractReferenceValues(int delay = 0)
        {
            // Each call gets its own token source and cancels the previous one under the lock, so
            // a burst of calls within the delay leaves only the newest one running. With no delay,
            // an older call that is already awaiting the service is still cancelled by the next
            // call.
            var cancellationTokenSource = new CancellationTokenSource();
            lock (_applyContractReferenceValuesLocker)
            {
                _applyContractReferenceValuesToken?.Cancel();
                _applyContractReferenceValuesToken = cancellationTokenSource;
            }

            if (delay > 0)
            {
                await Task.Delay(delay);
            }

            // Checked after the delay so that a newer call made while waiting makes this one stop
            // before it reaches the service.
            if (cancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            // With no asset, or with intervention 0, there is nothing to match contract references
            // against, so the job is left unchanged.
            if (!Job.AssetID.HasValue || Job.InterventionID == 0)
            {
                return;
            }

            var matchingContractReferences = await _contractReferenceService.ForJob(Job.ContractID, Job.AssetID, SelectedAsset.ContractRoadID, DeterminedClassification?._id, Job.InterventionID, EstimatedQuantity);

            // The service call can be slow. A newer call may have started meanwhile, so stale
            // results must not be applied.
            if (cancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            // Reference values overwrite job fields only for a new job or a changed intervention,
            // so values already saved for an unchanged intervention are kept.
            if (NewJob || Job.InterventionID != _originalIntervention?._id)
            {
                ApplyContractReferenceValuesToJob(matchingContractReferences, Job, cancellationTokenSource);
            }

            // Only references tied to a task and carrying at least one custom value can fill in
            // actions.
            var filteredReferences = matchingContractReferences.Where(cr => cr.JobTaskID.HasValue && (cr.CustomText != null || cr.CustomBit.HasValue || cr.CustomDate.HasValue || cr.CustomNumber.HasValue || cr.CustomReferenceItemID.HasValue));

            if (cancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            // The job type constraint applies once anything that decides the matching references
            // differs from what was loaded: the intervention, the asset or the contract road.
            bool includeJobTypeConstraint = NewJob || Job.InterventionID != _originalIntervention?._id || Job.AssetID != _originalAssetId || SelectedAsset?.ContractRoadID != _originalContractRoadId;

            await _contractReferenceService.FillInActionsWithinTasks(filteredReferences, _taskGroups, NewJob, true, includeJobTypeConstraint);

            // The task groups are raised after filling so their visibility follows the newly
            // filled actions.
            _taskGroups.ToList().ForEach(tg => tg.RaiseGroupVisibleChanged());
        }

        /// <summary>
        /// Sets the <see cref="SelectedAssetTypeGroup"/>.
        /// </summary>
        public async Task AssetTypeSelected(AssetTypeGroupedByName assetType)
        {
            _crashReportingService.RecordAction($"{nameof(EditJobViewModel)} - {nameof(AssetTypeSelected)} - {assetType}", nameof(EditJobViewModel));

            // Once set, Changed stays true. Reselecting the same group does not set it.
            Changed = Changed || (SelectedAssetTypeGroup != assetType);

            SelectedAssetTypeGroup = assetType;

            // Captured before the map may be initialised below, so the location info is shown only
            // on the first initialisation.
            bool tempMapViewModelInitialised = _mapViewModelInitialised;
            
            if (ShowLocation)
            {
                await InitialiseMapViewModel();
            }

            //since the user has explicitly selected an asset type and not a created group, then there should be no current assets selected or parent asset search showing
            MapViewModel.RemoveItems(MapJobEndPointsKey);
            // Picking a type rather than a created group clears every asset-bound marker and
            // selection, so no asset of the old type stays selected.
            MapViewModel.RemoveItems(JobLocationKey);
            MapViewModel.RemoveItems(MapAssetMarkerKey);
            ParentAssetAndTypeShowing = false;
            SelectedParentAsset = null;
            SelectedAsset = null;
            // Chainage ranges belonged to the cleared asset and are rebuilt by the contract
            // dependencies update below.
            AssetProximityFilterViewModel.ChainageRanges = null;

            //apply the asset type filtering
            _allowedAssetTypeIds = assetType.AssetTypes.ConvertAll(at => at._id);

            //probably not needed now asset type has changed but will not do any harm
            await PopulateRegion(true);

            //again, shouldn't be needed at this point but just in case
            await PopulateContract(true, true);

            //potential for chainage ranges to have changed
            await UpdateContractDependencies();

            // Validation runs last so it sees the cleared asset and the refreshed region, contract
            // and dependencies.
            Validate();

            if (ShowLocation && !tempMapViewModelInitialised)
            {
                MapViewModel?.SetLocationInfoVisible().DoNotAwait();
            }
        }

        /// <summary>
        /// Used to workout the display quantity and unit for the given log, whilst taking into account
        /// any affects that the log has coupled with any previous logs and calculations
        /// </summary>
        /// <param name="log">The log whos affects need to be inspected</param>
        /// <param name="quantityAndUnit">Any actions that have been calculated from previous logs that will take affect
        /// on the current one</param>
        /// <param name="usersOrCompanies">The users/companies used to determine the username of the modified user for the job</param>
        /// <param name="interventions">Required interventions that are to be searched to get the intervention</param>
        /// <param name="units">Required units that are to be searched to get the unit</param>
        /// <param name="quantityChanges">The list of quantity changes required for the UI to display</param>
        /// <returns>The quantity and unit that are in effect after the given log.</returns>
        private async Task<QuantityAndUnit> HandleLog(JobLog log, QuantityAndUnit quantityAndUnit, List<CompanyOrSystemUser> usersOrCompanies, List<Intervention> interventions, List<Unit> units, List<EditJobViewHistoricalItemViewModel> quantityChanges)
        {
            // A history entry is added only when quantity or unit differs from the state left by
            // the previous log. A log that changes only other fields adds nothing.
            var newQuantityAndUnit = new QuantityAndUnit
            {
                Quantity = log.Quantity,
                UnitId = log.UnitID
            };
            if (!newQuantityAndUnit.Equals(quantityAndUnit))
            {
                quantityAndUnit = newQuantityAndUnit;
                var name = await GetCompanyOrUserName(usersOrCompanies, log.ModifiedUserID);
                // Intervention ID 0 stands in for a missing one. The unit falls back to the
                // intervention's unit when the log has none.
                var intervention = await GetFromListOrDatabase(log.InterventionID ?? 0, interventions, (inter, id) => inter._id == id, id =>
                            _interventionService.WhereAsync(interv => interv._id == id));
                var unit = await GetFromListOrDatabase(log.UnitID ?? intervention?.UnitID ?? 0, units, (u, id) => u._id == id, id =>
                            _unitRepository.WhereAsync(u => u._id == id));
                // G29 prints the decimal without trailing zeros, so 2.500 is shown as "2.5 m" when
                // the unit name is "m".
                var displayQuantity = quantityAndUnit?.Quantity != null ? $"{quantityAndUnit.Quantity.Value:G29} {unit?.Name}" : "no quantity";
                // A log with no ActualModified counts as modified at Unix time 0, so its age is
                // measured from then.
                quantityChanges.Add(new EditJobViewHistoricalItemViewModel { Header = name + " - " + TimeUtility.GetTimeSpanStringSingleUnit(TimeUtility.UnixTime - log.ActualModified.GetValueOrDefault(), false) + " - " + displayQuantity, Value = "" });
            }

            // The returned state is the input for the next log, so logs must be handled in order.
            return quantityAndUnit;
        }

    }
}
