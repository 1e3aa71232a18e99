/*
 * Drives the cascading activity category, activity and intervention pickers of the job editor, and
 * the data that follows from the chosen intervention. Each selection records whether the job
 * changed, stores the choice and repopulates the next list down, so a category change reloads
 * activities and an activity change reloads interventions. Choosing an intervention then resolves
 * its job type, approval values, priorities, response, due date, unit, workflow and tasks in a
 * fixed order. The road classification is resolved from the selected asset and location, and a
 * changed road class reruns the whole cascade while the pickers are locked. Quantities are checked
 * against an intervention's minimum and increment rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using NormeTix.Data.DataServices.Interventions;
using NormeTix.Data.DataServices.Responses;
using NormeTix.Data.Repository;
using static NormeTix.DatabaseValue;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Plugin.SecureStorage;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        #region Functions

        /// <summary>
        /// Outcome of a quantity check. Valid is false when a rule is broken, ValueAfterRounding
        /// then holds the quantity the rules would accept, and Message holds the text to show.
        /// </summary>
        private struct InterventionQuantityValidity
        {
            public bool Valid { get; set; }
            public decimal? ValueAfterRounding { get; set; }
            public string Message { get; set; }
        }

        /// <summary>
        /// Checks the minimum first and the increment only after that, so a quantity below the
        /// minimum is reported only for the minimum. updateMessage receives the suggested value,
        /// and its text is appended to the message. Null rules, a null quantity, or rules with
        /// neither a minimum nor an increment give a valid result with no message.
        /// </summary>
        private InterventionQuantityValidity CheckInterventionQuantity(IInterventionQuantityRules interventionWithQuantityRules, decimal? quantity,
            Func<decimal, string> updateMessage)
        {
            var result = new InterventionQuantityValidity
            {
                Valid = true,
                Message = null,
                ValueAfterRounding = null
            };

            // Affects the wording only: "must" when the rules are Required, otherwise "should",
            // including when the rules are null. The result is marked invalid either way.
            var enforce = interventionWithQuantityRules?.EnforceQuantityRules == (int)DatabaseValue.InterventionEnforceQuantityRules.Required ? "must" : "should";

            if (interventionWithQuantityRules != null && quantity.HasValue)
            {
                var d = quantity.Value;
                if (interventionWithQuantityRules.MinimumQuantity != null || interventionWithQuantityRules.QuantityIncrement != null)
                {
                    // Example: a minimum of 2 and a quantity of 1.5 give an invalid result
                    // suggesting 2, whatever the increment is.
                    if (interventionWithQuantityRules.MinimumQuantity != null && d < interventionWithQuantityRules.MinimumQuantity.Value)
                    {
                        result.Valid = false;
                        result.ValueAfterRounding = interventionWithQuantityRules.MinimumQuantity.Value;
                        result.Message = $"Your quantity of {d} is less than the minimum quantity of {interventionWithQuantityRules.MinimumQuantity.Value}.  You {enforce} have at least {interventionWithQuantityRules.MinimumQuantity.Value} in the Quantity to save. {updateMessage(interventionWithQuantityRules.MinimumQuantity.Value)}";
                    }
                    else if (interventionWithQuantityRules.QuantityIncrement != null)
                    {
                        var increment = interventionWithQuantityRules.QuantityIncrement.Value;
                        // Uses the decimal remainder, so fractional increments work. Quantity 7
                        // with increment 5 leaves 2 and is invalid, while 2.5 with increment 0.5
                        // leaves 0 and passes.
                        if (d % increment != 0)
                        {
                            result.Valid = false;
                            // A missing rounding setting is treated as 1, the nearest-multiple
                            // case. Any value other than 1, 2 or 3 leaves ValueAfterRounding null
                            // and the rounding text empty, so updateMessage is given 0.
                            var rounding = interventionWithQuantityRules.QuantityRounding ?? 1;
                            var roundingString = "";
                            switch (rounding)
                            {
                                case 3:
                                    // Rounding down and rounding to the nearest step also receive
                                    // the minimum; rounding up receives only the increment.
                                    result.ValueAfterRounding = d.RoundDown(increment, interventionWithQuantityRules.MinimumQuantity);
                                    roundingString = $"down to {result.ValueAfterRounding}";
                                    break;
                                case 2:
                                    result.ValueAfterRounding = d.RoundUp(increment);
                                    roundingString = $"up to {result.ValueAfterRounding}";
                                    break;
                                case 1:
                                    result.ValueAfterRounding = d.RoundNearest(increment, interventionWithQuantityRules.MinimumQuantity);
                                    // The direction word comes from comparing the rounded value
                                    // with the entered quantity, so an equal value reads as
                                    // "down".
                                    if (result.ValueAfterRounding > quantity)
                                    {
                                        roundingString = $"up to {result.ValueAfterRounding}";
                                    }
                                    else
                                    {
                                        roundingString = $"down to {result.ValueAfterRounding}";
                                    }

                                    break;
                            }

                            // Example: quantity 7, increment 5, rounding 2 and required rules give
                            // "must be rounded up to" followed by the value RoundUp returns.
                            result.Message =
                                $"Your quantity of {quantity} {enforce} be rounded {roundingString} in order to save. {updateMessage(result.ValueAfterRounding.GetValueOrDefault())}";
                        }
                    }
                }
            }

            return result;
        }

        #endregion

        #region View Model Properties

        public bool IsInterventionSelected => SelectedIntervention != null;

        #endregion

        #region Intervention and Job Type

        /// <summary>
        /// Looks up the intervention by id, then applies the same job-type resolution as the
        /// overload that takes an Intervention.
        /// </summary>
        private async Task SetJobType(int interventionId)
        {
            var intervention = await _interventionService.Repository.FindAsync(interventionId);
            await SetJobType(intervention);
        }

        /// <summary>
        /// Resolves the job type from the intervention, the hazard job type from that job type, and
        /// then the contract-specific records for both. A null intervention passes null ids to the
        /// lookups. A failure is logged as critical and shown as a standard alert instead of being
        /// thrown, so callers continue with whatever values were set before the failure.
        /// </summary>
        private async Task SetJobType(Intervention intervention)
        {
            try
            {
                JobType = await _jobTypeRepository.FindAsync(intervention?.JobTypeID);
                HazardJobType = await _jobTypeRepository.FindAsync(JobType?.HazardJobTypeID);
                var hazardJobTypeID = HazardJobType?._id;

                // The contract job types are refreshed only when both a contract and a job type
                // are known; deleted records are excluded.
                if (SelectedContract != null && JobType != null)
                {
                    ContractJobType = await _contractJobTypeRepository.FindAsync(cjt =>
                        cjt.ContractID == SelectedContract._id && cjt.JobTypeID == JobType._id &&
                        cjt.Status != (int)DatabaseValue.Status.Deleted);

                    ContractJobTypeForHazard = await _contractJobTypeRepository.FindAsync(cjt =>
                        cjt.ContractID == SelectedContract._id && cjt.JobTypeID == hazardJobTypeID &&
                        cjt.Status != (int)DatabaseValue.Status.Deleted);
                }

                // These properties depend on the job type, so bindings are told to re-read them
                // once it is set.
                await RaisePropertyChanged(() => CompleteDisplayed);

                await RaisePropertyChanged(() => ShowReadOnlyApprovalNumber);
                await RaisePropertyChanged(() => CanEditApprovalNumber);
                await RaisePropertyChanged(() => ShowStatusCard);
            }
            catch (Exception ex)
            {
                await _logService.AddLog(LogLevel.Critical, nameof(EditJobViewModel),
                    $"Error loading activity type for job {Job._id}, intervention id {intervention?._id}", ex);
                ShowAlert(StandardErrorTitle, StandardErrorMessage);
            }
        }

        #endregion

        #region Activity Category

        public Func<Task> PopulateActivityCategoryFunction =>
            async () => await PopulateActivityCategory();

        /// <summary>
        /// Maps a picker index to a category; a null index clears the selection. The index must lie
        /// within ActivityCategories.
        /// </summary>
        public async Task ActivityCategorySelected(int? index)
        {
            await ActivityCategorySelected(index == null ? null : ActivityCategories[index.Value]);
        }

        public async Task ActivityCategorySelected(ActivityCategory category)
        {
            _crashReportingService.RecordAction($"{nameof(EditJobViewModel)} - {nameof(ActivityCategorySelected)} - {category}", nameof(EditJobViewModel));

            // Changed is sticky: once true it stays true, even if the user later reselects the
            // original value.
            Changed = Changed || SelectedActivityCategory != category;

            SelectedActivityCategory = category;
            // Forces a reload so the activities match the new category before validation runs.
            await PopulateActivity(true);
            Validate();
        }

        /// <summary>
        /// Each read builds a new command around ActivityCategorySelected.
        /// </summary>
        public ICommand ActivityCategorySelectedCommand =>
            new MvxAsyncCommand<ActivityCategory>(async (category) => await ActivityCategorySelected(category));

        #endregion

        #region Activity

        public Func<Task> PopulateActivityFunction =>
            async () => await PopulateActivity();

        public async Task ActivitySelected(int? index)
        {
            // The index must lie within Activities; a null index clears the activity.
            await ActivitySelected(index == null ? null : Activities[index.Value]);
        }

        public async Task ActivitySelected(Activity activity)
        {
            _crashReportingService.RecordAction($"{nameof(EditJobViewModel)} - {nameof(ActivitySelected)} - {activity}", nameof(EditJobViewModel));

            Changed = Changed || SelectedActivity != activity;

            SelectedActivity = activity;

            // Reloads interventions for the new activity and counts similar jobs before the map
            // marker is refreshed and validation runs.
            await PopulateIntervention(true);
            await CountSimilarJobs();

            // Only a job without an end chainage gets a single marker at the job's GPS position.
            if (ChainageTo == null)
            {
                await AddJobMarkerToMap(JobGpsLat, JobGpsLong);
            }

            Validate();
        }

        public ICommand ActivitySelectedCommand =>
            new MvxAsyncCommand<Activity>(async (activity) => await ActivitySelected(activity));

        #endregion

        #region Intervention

        /// <summary>
        /// Calls PopulateIntervention without reload, so it only queries when the list is empty.
        /// </summary>
        public Func<Task> PopulateInterventionFunction =>
            async () => await PopulateIntervention();

        /// <summary>
        /// Queries interventions for the selected activity, filtered by road class, response and
        /// hazard settings, applicable asset types and child-job rules. Without reload it does
        /// nothing once the list has items. Afterwards the current selection is kept, cleared when
        /// no longer listed, or set automatically when exactly one intervention remains.
        /// </summary>
        public async Task PopulateIntervention(bool reload = false)
        {
            if (reload || Interventions.Count == 0)
            {
                InterventionLoading = true;
                // ActivityId falls back to 0 when no activity is selected. The child-job flags are
                // set only for new jobs: a job linked to another asks for child-only
                // interventions, and an unlinked one asks for the rest. With fewer than 999
                // applicable asset types, their intervention ids go into the query; at 999 or more
                // they are applied in memory below.
                var filter = new InterventionFilter
                {
                    ActivityId = SelectedActivity?._id ?? 0,
                    RoutineMustHaveResponseForRoadClass = DeterminedClassification?.RoadClass,
                    ProvisionalMustHaveResponseForRoadClass = !_provisionalMustHaveResponse
                        ? null
                        : DeterminedClassification?.RoadClass,
                    ProgrammedMustHaveResponseForRoadClass = !_programmedMustHaveResponse
                        ? null
                        : DeterminedClassification?.RoadClass,
                    DisallowHazardForRoadClass = _allowHazardIntervention
                        ? null
                        : DeterminedClassification?.RoadClass,
                    InterventionIds = _applicableInterventionAssetTypes != null && _applicableInterventionAssetTypes.Any() && _applicableInterventionAssetTypes.Count < 999 ? _applicableInterventionAssetTypes.ConvertAll(iat => iat.InterventionID) : null,
                    IncludeOnlyForChildJobs = _newJob ? new bool?(Job.LinkedJobID != null) : null,
                    IncludeNotForChildJobs = _newJob ? new bool?(Job.LinkedJobID == null) : null,
                    ExcludeWhereNoPriorityForRoadClass = !ShowInterventionsWithPrioritiesOnly ? null : new int?(DeterminedClassification?.RoadClass ?? 0)
                };

                var interventions = await _interventionService.GetInterventions(filter);

                // The job's current intervention, when not active, is inserted and the list is
                // re-sorted by code and then name, so it stays selectable. This happens only when
                // it belongs to the selected activity.
                if (SelectedIntervention != null && SelectedIntervention.Status != (int)DatabaseValue.Status.Active && SelectedIntervention.ActivityID == SelectedActivity._id)
                {
                    interventions.Insert(0,SelectedIntervention);
                    interventions = interventions.OrderBy(i => i.Code).ThenBy(i => i.Name).ToList();
                }

                // Large asset-type lists are matched here instead of in the filter; an
                // intervention is kept only when its id appears among them.
                if (_applicableInterventionAssetTypes != null && _applicableInterventionAssetTypes.Count >= 999)
                {
                    var allowedInterventionIds = _applicableInterventionAssetTypes.ConvertAll(iat => iat.InterventionID);
                    interventions = interventions.Where(i => allowedInterventionIds.Contains(i._id)).ToList();
                }

                Interventions = interventions;

                // A selection that is missing from the new list is dropped, together with its job
                // type.
                if (SelectedIntervention != null &&
                    !Interventions.Any(intervention => intervention._id == SelectedIntervention._id))
                {
                    SelectedIntervention = null;
                    JobType = null;
                }

                // A single remaining intervention is selected automatically unless it is already
                // selected, which runs the whole InterventionSelected sequence.
                if (Interventions.Count == 1 && SelectedIntervention?._id != Interventions[0]._id)
                {
                    await InterventionSelected(0);
                }

                InterventionLoading = false;
            }
        }

        public async Task InterventionSelected(int? index)
        {
            await InterventionSelected(index == null ? null : Interventions[index.Value]);
        }

        /// <summary>
        /// Applies a chosen intervention and everything derived from it. The resetting steps
        /// (approval, status, unit, priority, assignee, contract reference values) run only when
        /// the intervention id actually differs; the other steps run on every call.
        /// </summary>
        public async Task InterventionSelected(Intervention intervention)
        {
            _crashReportingService.RecordAction($"{nameof(EditJobViewModel)} - {nameof(InterventionSelected)} - {intervention}", nameof(EditJobViewModel));

            Changed = Changed || SelectedIntervention != intervention;
            // Compared by id before assignment, so reselecting an equal intervention does not
            // reset approvals, unit or priority.
            var interventionChanged = SelectedIntervention?._id != intervention?._id;
            SelectedIntervention = intervention;

            // Captured before the job type changes, so the workflow refresh can compare the old
            // and new job types.
            var previousJobType = DisplayedJobType;

            // Runs before SetJobType, so the assigned date is reset or restored before priorities
            // and the due date are recalculated.
            await CheckAndApplyResetDueDateOnInterventionChangeSetting();
            await SetJobType(SelectedIntervention);

            if (interventionChanged)
            {
                SetApprovalValues();
                await UpdateStatusInfo();
            }

            await PopulatePriorities();
            await SetResponseAndDueDate();
            await RefreshWorkflowViewModel(previousJobType);

            if (interventionChanged)
            {
                // With no intervention, unit 0 is looked up; the alert is shown only when an
                // intervention was actually chosen.
                var unitId = SelectedIntervention?.UnitID ?? 0;
                SelectedUnit = await _unitRepository.FindAsync(unitId);
                if (SelectedUnit == null && intervention != null)
                {
                    await _logService.AddLog(LogLevel.Critical, nameof(EditJobViewModel)
                        , $"Failed to find unit with ID: {unitId} for intervention: {intervention._id}");
                    ShowAlert("No Unit Found", "No unit was found for the selected Intervention, please contact NormeTix support.");
                }

                // hazard intervention selected
                if (DisplayedJobType?.ActivityType == (int)DatabaseValue.ActivityType.Hazard)
                {
                    var oldPriority = SelectedPriority;
                    // Hazard job types force urgent priority; the toast appears only when this
                    // actually changed the priority.
                    SelectedPriority = Priority.Urgent;
                    if (SelectedPriority != null && SelectedPriority != oldPriority)
                    {
                        _userDialogService.StandardToast($"This Job is now a {_termService.GetTerminology(TerminologyKey.Hazard)}, " +
                                                         $"{_termService.GetTerminology(TerminologyKey.Priority)} is set to {_termService.GetTerminology(TerminologyKey.PriorityUrgent)}",
                            _longToastTime);
                    }
                }
                else if (_newJob)
                {
                    // New jobs drop any priority picked for the previous intervention.
                    SelectedPriority = null;
                }

                // Clear selected assignee when job type changes
                if (_newJob)
                {
                    SelectedAssignedCompanyOrUser = null;
                }
            }

            if (SelectedContract != null && SelectedIntervention != null)
            {
                // Evaluated only when both a contract and an intervention are set; otherwise the
                // flag keeps its previous value.
                _madeSafeRequiresChild = await DoesMadeSafeRequireAChildJob();
            }

            if (ChainageTo == null)
            {
                await AddJobMarkerToMap(JobGpsLat, JobGpsLong);
            }

            Validate();

            await PopulateAllowedLinkedAssetTypeIds();
            // This setting decides whether job tasks are pre-filled when tasks and actions are
            // reloaded for the new intervention.
            var preFillSetting = await _dbSettingService.GetBooleanValue("Pre Fill Job Tasks");

            await LoadTasksAndActionsForJob(true, preFillSetting);

            if (interventionChanged)
            {
                //Apply any reference values now that an intervention is selected
                await ApplyContractReferenceValues();
            }
        }

        /// <summary>
        /// Clears approval data when the selection differs from the job's original intervention,
        /// and restores the original number, date and user on returning to it. Returning to the
        /// original intervention without an original approval date leaves the current values as
        /// they are.
        /// </summary>
        private void SetApprovalValues()
        {
            if (_originalIntervention?._id != SelectedIntervention?._id)
            {
                ReadOnlyApprovalNumber = null;
                ApprovalNumber = null;
                Job.ApprovedDate = null;
                Job.ApprovedUserID = null;
            }
            else if (_originalApprovedDate != null)
            {
                ReadOnlyApprovalNumber = _originalApprovedNumber;
                ApprovalNumber = _originalApprovedNumber;
                Job.ApprovedDate = _originalApprovedDate;
                Job.ApprovedUserID = _originalApprovedUserId;
            }

            RaisePropertyChanged(() => CanEditApprovalNumber);
        }

        public ICommand InterventionSelectedCommand =>
            new MvxAsyncCommand<Intervention>(async (intervention) => await InterventionSelected(intervention));

        /// <summary>
        /// Resets or restores the job's assigned date on priority changes, for existing jobs only.
        /// The contract setting is read once and cached in a nullable field; a missing setting
        /// counts as false, and the text match ignores case.
        /// </summary>
        private async Task CheckAndApplyResetDueDateOnPriorityChangeSetting()
        {
            if (NewJob) return;

            if (_resetDueDateWhenPriorityChanges == null)
            {
                var selectedContractId = SelectedContract?._id;
                var resetDueDateWhenInterventionChanges = await _contractSettingRepository.FindAsync(cs =>
                    (cs.Status == (int)DatabaseValue.Status.Active) && cs.Name == "ResetDueDateWhenInterventionChanges" && cs.ContractID == selectedContractId);

                _resetDueDateWhenPriorityChanges = resetDueDateWhenInterventionChanges?.Value?.ToLower() == "true";
            }

            if (_resetDueDateWhenPriorityChanges == true)
            {
                // On the original priority the original assigned date is restored, unless an
                // intervention change has already reset it; that reset then stands.
                if (_originalPriority == SelectedPriority && _originalAssignedDate != null)
                {
                    var originalAssignedDate = (long)_originalAssignedDate;
                    if (!_assignedDateSetDueToInterventionChange)
                    {
                        Job.AssignedDate = originalAssignedDate;
                        _assignedDateSetDueToPriorityChange = false;
                    }
                }
                else
                {
                    Job.AssignedDate = TimeUtility.UnixTimeLocal;
                    _assignedDateSetDueToPriorityChange = true;
                }
            }
        }

        /// <summary>
        /// Intervention counterpart of the priority version. Example: changing the intervention
        /// sets AssignedDate to the current local Unix time and marks the reset. Changing back to
        /// the original intervention restores the original date, but only if a priority change has
        /// not also reset it.
        /// </summary>
        private async Task CheckAndApplyResetDueDateOnInterventionChangeSetting()
        {
            if (NewJob) return;

            if (_resetDueDateWhenInterventionChanges == null)
            {
                var selectedContractId = SelectedContract?._id;
                var resetDueDateWhenInterventionChanges = await _contractSettingRepository.FindAsync(cs =>
                    (cs.Status == (int)DatabaseValue.Status.Active) && cs.Name == "ResetDueDateWhenInterventionChanges" && cs.ContractID == selectedContractId);

                _resetDueDateWhenInterventionChanges = resetDueDateWhenInterventionChanges?.Value?.ToLower() == "true";
            }

            if (_resetDueDateWhenInterventionChanges == true)
            {
                if (_originalIntervention?._id == SelectedIntervention?._id && _originalAssignedDate != null)
                {
                    var originalAssignedDate = (long)_originalAssignedDate;
                    if (!_assignedDateSetDueToPriorityChange)
                    {
                        Job.AssignedDate = originalAssignedDate;
                        _assignedDateSetDueToInterventionChange = false;
                    }
                }
                else
                {
                    Job.AssignedDate = TimeUtility.UnixTimeLocal;
                    _assignedDateSetDueToInterventionChange = true;
                }
            }
        }

        #endregion

        #region Response

        /// <summary>
        /// Resolves the road classification for the selected asset and location. When the road
        /// class differs from before, it repopulates categories, activities and interventions,
        /// reapplies contract reference values and recalculates response, due date and workflow.
        /// Null arguments fall back to the current selections. Each run that reaches the
        /// classification lookup without error updates Job.RoadCategory and repopulates priorities.
        /// </summary>
        private async Task SetClassificationResponseAndDueDate(DatabaseValue.Carriageway? carriageway = null,
            NormeTix.Models.Point point = null, int? chainageFrom = null, int? chainageTo = null)
        {
            carriageway = carriageway ?? SelectedCarriageway;
            point = point ?? SelectedStartPoint;
            chainageFrom = chainageFrom ?? ChainageFrom;
            chainageTo = chainageTo ?? ChainageTo;

            //Don't allow input until a response is determined
            try
            {
                ActivityCategoryLocked = true;
                ActivityLocked = true;
                InterventionLocked = true;
                // Captured before the lookup, so only a real change of road class triggers the
                // cascade below.
                var previousClass = DeterminedClassification?.RoadClass;

                // Without an asset there is nothing to classify: the responses are cleared and the
                // pickers unlocked.
                if (SelectedAsset == null)
                {
                    DeterminedResponse = null;
                    DeterminedHazardResponse = null;
                    ActivityCategoryLocked = false;
                    ActivityLocked = false;
                    InterventionLocked = false;

                    return;
                }

                // Linear assets need a start point and a start chainage; without them the pickers
                // are unlocked and the previous classification is kept.
                if (AssetType.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear)
                {
                    if (point == null || chainageFrom == null)
                    {
                        ActivityCategoryLocked = false;
                        ActivityLocked = false;
                        InterventionLocked = false;

                        return;
                    }
                }

                var classification = await _classificationService.GetClassification(
                    SelectedAsset.AssetID, SelectedContract._id, AssetType._id, SelectedAsset.RoadID, point?._id,
                    carriageway,
                    chainageFrom, chainageTo);

                DeterminedClassification = classification;

                if (previousClass != DeterminedClassification?.RoadClass)
                {
                    // Each level is reloaded only while its parent is still selected, so a cleared
                    // category stops the cascade.
                    await PopulateActivityCategory(true);
                    // try reset the activity category if possible
                    if (SelectedActivityCategory != null)
                    {
                        await PopulateActivity(true);
                    }

                    // If activity is not null and produces no interventions, intervention will be
                    // null. This is handled here.
                    if (SelectedActivity != null)
                    {
                        await PopulateIntervention(true);
                    }

                    await ApplyContractReferenceValues();
                    // Captured after the interventions were repopulated, so the workflow refresh
                    // compares against the job type at that point.
                    var previousJobType = DisplayedJobType;
                    await SetResponseAndDueDate();
                    await RefreshWorkflowViewModel(previousJobType);
                }

                Job.RoadCategory = DeterminedClassification?.RoadClass;

                await PopulatePriorities();

                //Now alow the user to interact with the fields again now a response and priority have been set.                
                ActivityLocked = false;
                ActivityCategoryLocked = false;
                InterventionLocked = false;
            }
            catch (Exception ex)
            {
                // The error is logged without awaiting the log call and is not rethrown.
                _logService.AddLog(LogLevel.Critical, nameof(EditJobViewModel), "Failed to get classification", ex)
                    .DoNotAwait();
            }
        }

        /// <summary>
        /// Finds the active response for an intervention and road class; a response with no
        /// priority matches any priority. Example: with priority 2 and responses for no priority
        /// and for priority 2, the priority 2 response is returned; with priority 3, only the
        /// priority-less one matches and is returned. Null is returned when nothing matches.
        /// </summary>
        private async Task<Response> GetResponse(int roadClass, int interventionId, int? priority)
        {
            var responses = await _responseRepository.WhereAsync(r =>
                r.Status == (int)DatabaseValue.Status.Active && r.InterventionID == interventionId &&
                r.RoadClass == roadClass && (r.Priority == null || r.Priority == priority));

            // A response tied to a priority is preferred over a generic one; the query lets
            // through only priorities equal to the requested one.
            var determinedClassification = responses?.FirstOrDefault(r => r.Priority.HasValue) ??
                                           (responses?.Any() == true ? responses[0] : null);

            return determinedClassification;
        }

        #endregion
    }
}
