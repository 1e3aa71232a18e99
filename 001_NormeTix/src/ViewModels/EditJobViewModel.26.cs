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
        public async Task ApplyContractReferenceValuesToJobAsync(int delay)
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

        /// <summary>
        /// Asynchronously performs Jobs Save Process.
        /// </summary>
        /// <param name="saveMode">Determines what is happening with the save, such as navigation and what pre save validation is required.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        public async Task Save(SaveMode saveMode)
        {
            // The validity is captured before it is reset, because the reset and re-trigger below
            // overwrite it while this save is still deciding.
            var tempInvalidInterventionQuantityMode = InvalidInterventionQuantity;

            InvalidInterventionQuantity = InterventionQuantityValidity.Undecided;
            // The re-check is started without being awaited, so it runs alongside the save rather
            // than blocking it.
            _ = TriggerInvalidInterventionQuantity();

            // Only a regular save with a quantity not known to be valid gets the minimum and
            // maximum prompts. Other save modes go straight to saving.
            if ((saveMode == SaveMode.RegularSave) && tempInvalidInterventionQuantityMode != InterventionQuantityValidity.Valid)
            {
                bool hasEnoughRates = true;

                //the quantity must have been below the minimum, but check as it is possible to save an edit when it would now be too low due to changes in rates, so we still want to give them the option to save in that case (especially a valid one) as well as for an overdone
                if (!NewJob && ((tempInvalidInterventionQuantityMode == InterventionQuantityValidity.UnderDone) || (tempInvalidInterventionQuantityMode == InterventionQuantityValidity.Valid)))
                {
                    var contractSetting = await _contractSettingService.AllForContract(TaskDataService.Current.SelectedContractId ?? 0).ConfigureAwait(false);

                    if (contractSetting.RateOption == (int)ContractSetting.RateOptionEnum.MandatoryForConfigurateInterventions)
                    {
                        var rates = await _companyRateService.ForJob(Job.AssetID ?? 0, Job.JobID, _configurationService.LocalSettings.SelectedContractId ?? 0, Job.InterventionID, Job.CompanyID ?? 0, EstimatedQuantity, GetActionsFromTaskGroups(), true).ConfigureAwait(false);

                        // With no matching rate, no quantity prompt is shown and the save goes
                        // ahead.
                        hasEnoughRates = rates.Count > 0;

                        //only now, when the rates are valid, do we match it back with compressed valid
                        if (hasEnoughRates && tempInvalidInterventionQuantityMode == InterventionQuantityValidity.Valid)
                        {
                            // Valid_Compressed matches no case below, so it saves without a
                            // prompt, just like Valid.
                            tempInvalidInterventionQuantityMode = InterventionQuantityValidity.Valid_Compressed;
                        }
                    }
                }

                if (hasEnoughRates)
                {
                    switch (tempInvalidInterventionQuantityMode)
                    {
                        case InterventionQuantityValidity.UnderDone:
                        {
                            _crashReportingService.RecordAction("Message displayed for intervention quantity below minimum", nameof(EditJobViewModel));
                            var choice = await _dialogService.ShowOptionsMessageAsync(_userDialogs, _localizationService.AJobToBeDoneHasQuantityBelowMinimum + ' ' + _localizationService.AreYouSureWouldYouLikeToCleanse, _localizationService.FurtherDetailsOfWhyThisIsImportant, _ => _navigationService.Navigate<WhyIsIncorrectQuantityIssueMportantViewModel>(), _localizationService.ConfirmationCommandNo, true, new DialogOption(_localizationService.ConfirmationCommandYes, () => _messenger.Publish(new InterventionQuantityBelowMinimumMessage(this))), new DialogOption(_localizationService.ConfirmationCommandYes + " " + _localizationService.And + " " + _localizationService.ContinueFinishingThisJob, () =>
                            {
                                // Both "yes" options publish the same message. The second one also
                                // finishes the job and goes back to the jobs list.
                                _messenger.Publish(new InterventionQuantityBelowMinimumMessage(this));
                                EditJobTask = EditJobTaskEnum.FinishingAndContinuing;
                                FinishJobCommand?.Execute(null);
                                _navigationService.Navigate<JobsViewModel>();
                            })).ConfigureAwait(false);

                            // For a choice of 4, the under-minimum state is put back and nothing
                            // is saved.
                            if (choice == 4)
                            {
                                InvalidInterventionQuantity = InterventionQuantityValidity.UnderDone;
                                return;
                            }
                        }
                        break;
                        case InterventionQuantityValidity.OverDone:
                        {
                            _crashReportingService.RecordAction("Message displayed for intervention quantity above maximum", nameof(EditJobViewModel));
                            var choice = await _dialogService.ShowOptionsMessageAsync(_userDialogs, _localizationService.AJobToBeDoneHasQuantityAboveMaximum + " " + _localizationService.IsThisCorrectAndWouldYouLikeToContinue, _localizationService.FurtherDetailsOfWhyThisIsImportant, _ => _navigationService.Navigate<WhyIsIncorrectQuantityIssueMportantViewModel>(), _localizationService.ConfirmationCommandNo, true, new DialogOption(_localizationService.ConfirmationCommandYes, () => _messenger.Publish(new InterventionQuantityAboveMaximumMaximumMessage(this))), new DialogOption(_localizationService.ConfirmationCommandYes + " " + _localizationService.And + " " + _localizationService.ContinueFinishingThisJob, () =>
                            {
                                _messenger.Publish(new InterventionQuantityAboveMaximumMaximumMessage(this));
                                EditJobTask = EditJobTaskEnum.FinishingAndContinuing;
                                FinishJobCommand?.Execute(null);
                                _navigationService.Navigate<JobsViewModel>();
                            })).ConfigureAwait(false);

                            // For a choice of 4, the over-maximum state is put back and nothing is
                            // saved.
                            if (choice == 4)
                            {
                                InvalidInterventionQuantity = InterventionQuantityValidity.OverDone;
                                return;
                            }
                        }

                        break;
                    }
                }
            }

            // It is reached for every path except the early returns above, including when the
            // rates check found no rate.
            await SaveInternal(saveMode).ConfigureAwait(false);
        }
    }
}
