/*
 * Holds the bindable state for the job editor's cascading activity category, activity and
 * intervention pickers, the job type and response shown for the chosen intervention, the dimension
 * and quantity fields, and the asset card. Clearing a picker clears the ones below it, and each
 * loading or locked flag re-raises the matching Disabled property the view binds to. Most setters
 * write their value straight into Job and then call Validate, so Job always reflects the current
 * selection. GetDueDate computes a due date from a response and either the approval date or the
 * assigned date. LoadAssetCardFromJob sets suppression flags around the asset load so the load
 * does not change the job's GPS or classification.
 */
using System;
using System.Collections.Generic;
using MvvmCross.ViewModels;
using static NormeTix.DatabaseValue;
using System.Linq;
using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross;
using System.Threading.Tasks;
using NetTopologySuite.Geometries;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.Models;
using NormeTix.Services;
using NormeTix.LocalModels;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using static NormeTix.Services.LocationTrackingService;
using Activity = NormeTix.Models.Activity;
using JobType = NormeTix.Models.JobType;
using Unit = NormeTix.Models.Unit;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel :
            MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        /// <summary>
        /// Returns (selected, dueDate): selected is true when a rule picked a result, even when
        /// that result is a null date. For activity type 1 the due date depends on the approval
        /// number; for other types it runs from jobAssignedDate. If no branch yields a date, the
        /// result is (false, null).
        /// </summary>
        private (bool selected, long? dueDate) GetDueDate(
            Response response,
            int? activityType,
            int? originalInterventionId,
            int? interventionId,
            long jobAssignedDate,
            string originalApprovalNumber,
            string approvalNumber,
            long? jobApprovedDate)
        {
            // Compared as strings, so both values being null counts as unchanged, but null and an
            // empty string count as changed.
            var approvalChanged = originalApprovalNumber != approvalNumber;

            // An approval-type job with no approval number yet has no due date, and this still
            // counts as a decision.
            if (activityType == 1 &&
                string.IsNullOrWhiteSpace(approvalNumber))
                return (true, null);
            if (activityType == 1)
            {
                // The same intervention and an unchanged approval keep the due date captured
                // earlier. If the intervention changed but the approval did not, no branch below
                // applies and the method returns (false, null).
                if (interventionId == originalInterventionId && !approvalChanged)
                    return (true, _originalDueDate);
            }

            // A newly entered approval starts the response clock from the approval date. If
            // jobApprovedDate is null the method falls through to (false, null).
            if (activityType == 1 &&
                approvalChanged &&
                jobApprovedDate != null)
            {
                var approvedGood = (long)jobApprovedDate;
                // The final true argument differs from the false passed in
                // ResponseTimeDescription, so the two can compute different durations for the same
                // response.
                var responseDuration = ResponseUtility
                    .ResponseTimeFromDate(
                        response,
                        approvedGood,
                        PublicHolidays, true);

                if (responseDuration != null)
                {
                    // A relative duration is added to the start date, e.g. approved 1000 plus
                    // duration 3600 gives 4600 in the same units. A fixed ResponseDate is used
                    // only when there is no duration.
                    if (responseDuration.ResponseDuration != null)
                        return (true,
                            approvedGood + responseDuration.ResponseDuration);
                    if (responseDuration.ResponseDate != null)
                        return (true, responseDuration.ResponseDate);
                }
            }
            else if (activityType != 1)
            {
                // Non-approval activities start counting from the job's assigned date, with the
                // same duration-first, then fixed-date order.
                var responseDuration = ResponseUtility
                    .ResponseTimeFromDate(
                        response,
                        jobAssignedDate,
                        PublicHolidays, true);

                if (responseDuration != null)
                {
                    if (responseDuration.ResponseDuration != null)
                        return (true,
                            jobAssignedDate + responseDuration.ResponseDuration);
                    if (responseDuration.ResponseDate != null)
                        return (true, responseDuration.ResponseDate);
                }
            }

            return (false, null);
        }

        /// <summary>
        /// Each read of the property builds a new command. It logs the state the toggle is about to
        /// switch to, then flips it.
        /// </summary>
        public ICommand ToggleInterventionHistoryCommand =>
            new MvxCommand(() =>
            {
                _crashReportingService.RecordAction(
                    $"{nameof(EditJobViewModel)} - {nameof(ToggleInterventionHistoryCommand)} - {!ShowingInterventionHistory}",
                    nameof(EditJobViewModel)
                );
                ShowingInterventionHistory = !ShowingInterventionHistory;
            });
        
        public ICommand ToggleQuantityHistoryCommand =>
            new MvxCommand(() =>
            {
                _crashReportingService.RecordAction(
                    $"{nameof(EditJobViewModel)} - {nameof(ToggleQuantityHistoryCommand)} - {!ShowingQuantityHistory}",
                    nameof(EditJobViewModel)
                );
                ShowingQuantityHistory = !ShowingQuantityHistory;
            });

        
        public bool ActivityCategoryLoading
        {
            get => _activityCategoryLoading;
            set
            {
                SetProperty(ref _activityCategoryLoading, value);
                // The Disabled property depends on this flag, so the view must be told to read it
                // again.
                RaisePropertyChanged(() => ActivityCategoryDisabled);
            }
        }

        public List<ActivityCategory> ActivityCategories
        {
            get => _activityCategories;
            set
            {
                SetProperty(ref _activityCategories, value);
                // The names array is derived from the list and is not stored, so it has to be
                // raised by hand.
                RaisePropertyChanged(() => ActivityCategoryNames);
            }
        }

        public string[] ActivityCategoryNames
        {
            get
            {
                // Builds one "Code Name" label per category, in list order. The list must be
                // non-null when read, because Select is called on it directly.
                return _activityCategories
                    .Select(category =>
                        $"{category.Code} {category.Name}")
                    .ToArray();
            }
        }

        public ActivityCategory SelectedActivityCategory
        {
            get => _selectedActivityCategory;
            set
            {
                SetProperty(ref _selectedActivityCategory, value);
                RaisePropertyChanged(() => SelectedActivityCategoryName);
                RaisePropertyChanged(() => ActivityDisabled);
                // Validate runs before the clear below, so clearing the activity triggers its own
                // validation again.
                Validate();
                // Clearing the category cascades: a null activity then clears the intervention and
                // job type.
                if (value == null)
                    SelectedActivity = null;
            }
        }

        public string SelectedActivityCategoryName
        {
            // With nothing selected this gives a single space, not an empty string.
            get => $"{_selectedActivityCategory?.Code} {_selectedActivityCategory?.Name}";
        }
        
        public bool ActivityCategoryLocked
        {
            get => _activityCategoryLocked;
            set
            {
                SetProperty(ref _activityCategoryLocked, value);
                RaisePropertyChanged(() => ActivityCategoryDisabled);
            }
        }
        
        /// <summary>
        /// The category picker needs a contract first; it also stays disabled while loading, when
        /// locked, or when the job can't be edited.
        /// </summary>
        public bool ActivityCategoryDisabled => 
            ActivityCategoryLoading || 
            ActivityCategoryLocked || 
            SelectedContract == null ||
            !CanEditJob;

        
        public bool ActivityLoading
        {
            get => _activityLoading;
            set
            {
                SetProperty(ref _activityLoading, value);
                RaisePropertyChanged(() => ActivityDisabled);
            }
        }

        public List<Activity> Activities
        {
            get => _activities;
            set
            {
                SetProperty(ref _activities, value);
                RaisePropertyChanged(() => ActivityNames);
            }
        }

        public string[] ActivityNames
        {
            get
            {
                // Same "Code Name" labels as the categories, with the same non-null requirement.
                return _activities
                    .Select(activity =>
                        $"{activity.Code} {activity.Name}")
                    .ToArray();
            }
        }

        public Activity SelectedActivity
        {
            get => _selectedActivity;
            set
            {
                SetProperty(ref _selectedActivity, value);
                RaisePropertyChanged(() => SelectedActivityName);
                RaisePropertyChanged(() => InterventionDisabled);
                Validate();
                // A null activity cascades to the intervention and job type. A non-null one leaves
                // them as they are.
                if (value == null)
                {
                    SelectedIntervention = null;
                    JobType = null;
                }
            }
        }
        
        public string SelectedActivityName
        {
            get => $"{_selectedActivity?.Code} {_selectedActivity?.Name}";
        }
        
        public bool ActivityLocked
        {
            get => _activityLocked;
            set
            {
                SetProperty(ref _activityLocked, value);
                RaisePropertyChanged(() => ActivityDisabled);
            }
        }
        
        /// <summary>
        /// The activity picker is enabled only once a category is chosen.
        /// </summary>
        public bool ActivityDisabled => 
            ActivityLoading || 
            ActivityLocked || 
            SelectedActivityCategory == null ||
            !CanEditJob;
        
        
        public bool InterventionLoading
        {
            get => _interventionLoading;
            set
            {
                SetProperty(ref _interventionLoading, value);
                RaisePropertyChanged(() => InterventionDisabled);
            }
        }

        public List<Intervention> Interventions
        {
            get => _interventions;
            set
            {
                SetProperty(ref _interventions, value);
                RaisePropertyChanged(() => InterventionNames);
            }
        }

        public string[] InterventionNames
        {
            get
            {
                return _interventions
                    .Select(intervention =>
                        $"{intervention.Code} {intervention.Name}")
                    .ToArray();
            }
        }

        public Intervention SelectedIntervention
        {
            get => _selectedIntervention;
            set
            {
                SetProperty(ref _selectedIntervention, value);
                RaisePropertyChanged(() => SelectedInterventionName);

                // The changed flag is compared against Job.InterventionID before that field is
                // overwritten on the next line, so the order matters. Because of |=, once set the
                // flag stays true even if the original intervention is selected again. A null
                // selection counts as id 0.
                _interventionChanged |= (value?._id ?? 0) != Job.InterventionID;
                Job.InterventionID = value?._id ?? 0;

                // Save buttons and the intervention-selected state depend on the new value, so
                // they are refreshed before validation.
                RaisePropertyChanged(() => ShowingSaveButtons);
                RaisePropertyChanged(() => IsInterventionSelected);
                Validate();
            }
        }

        public JobType JobType
        {
            get => _jobType;
            set
            {
                SetProperty(ref _jobType, value);
                RaisePropertyChanged(() => DisplayedJobType);
                RaisePropertyChanged(() => JobTypeName);
            }
        }

        public ContractJobType ContractJobType
        {
            get => _contractJobType;
            set
            {
                SetProperty(ref _contractJobType, value);

                // The made-safe option appears only if the job isn't already made safe and the
                // active contract job type allows it; CanBeMadeSafe picks which type is active.
                MadeSafeDisplayed = Job.MadeSafe != true && CanBeMadeSafe;
            }
        }
        
        public JobType HazardJobType
        {
            get => _hazardJobType;
            set
            {
                SetProperty(ref _hazardJobType, value);
                RaisePropertyChanged(() => DisplayedJobType);
                RaisePropertyChanged(() => JobTypeName);
            }
        }

        public ContractJobType ContractJobTypeForHazard
        {
            get => _contractJobTypeForHazard;
            set
            {
                SetProperty(ref _contractJobTypeForHazard, value);

                // Recomputed here too because CanBeMadeSafe reads this type when the response has
                // a hazard response id.
                MadeSafeDisplayed = Job.MadeSafe != true && CanBeMadeSafe;
            }
        }
        

        public JobType DisplayedJobType
        {
            // A response carrying a hazard response id switches the display to the hazard job
            // type; otherwise the ordinary job type is shown.
            get => (DeterminedResponse?.HazardResponseID == null) ? JobType : HazardJobType;
        }

        public bool CanBeMadeSafe
        {
            get
            {
                // Follows the same hazard-or-ordinary choice as DisplayedJobType, and reads false
                // when the chosen contract job type is null.
                return (DeterminedResponse?.HazardResponseID == null)
                    ? ContractJobType?.CanBeMadeSafe == true
                    : ContractJobTypeForHazard?.CanBeMadeSafe == true;
            }
        }

        public string JobTypeName
        {
            get => DisplayedJobType?.Name ?? "";
        }
        
        public string SelectedInterventionName
        {
            get => $"{_selectedIntervention?.Code} {_selectedIntervention?.Name}";
        }
        
        public bool InterventionLocked
        {
            get => _interventionLocked;
            set
            {
                SetProperty(ref _interventionLocked, value);
                RaisePropertyChanged(() => InterventionDisabled);
            }
        }
        
        /// <summary>
        /// The intervention picker is enabled only once an activity is chosen.
        /// </summary>
        public bool InterventionDisabled => 
            InterventionLoading || 
            InterventionLocked || 
            SelectedActivity == null ||
            !CanEditJob;


        public bool ShowingCurrentIntervention
        {
            get => _showingCurrentIntervention;
            set => SetProperty(ref _showingCurrentIntervention, value);
        }

        public MvxObservableCollection<EditJobViewHistoricalItemViewModel> InterventionHistory
        {
            get => _interventionHistory;
            set => SetProperty(ref _interventionHistory, value);
        }

        /// <summary>
        /// The collection must be non-null when read, since Count is taken directly.
        /// </summary>
        public bool InterventionHistoryHasItems =>
            _interventionHistory.Count > 0;
        
        public bool ShowingInterventionHistory
        {
            get => _showingInterventionHistory;
            set
            {
                SetProperty(ref _showingInterventionHistory, value);
                RaisePropertyChanged(() => ToggleInterventionHistoryName);
            }
        }

        public string ToggleInterventionHistoryName
        {
            get
            {
                if (!_showingInterventionHistory)
                    return "Show";
                return "Hide";
            }
        }

        public Response DeterminedResponse
        {
            get => _determinedResponse;
            set
            {
                // A new response can switch between hazard and ordinary job types, so the job type
                // display and the made-safe visibility are refreshed with it.
                SetProperty(ref _determinedResponse, value);
                RaisePropertyChanged(() => ResponseTimeDescription);
                RaisePropertyChanged(() => ResponseTimeVisible);

                RaisePropertyChanged(() => DisplayedJobType);
                RaisePropertyChanged(() => JobTypeName);

                MadeSafeDisplayed = Job.MadeSafe != true && CanBeMadeSafe;

                // A null response clears the job's response id.
                Job.ResponseID = value?._id;
            }
        }

        public HazardResponse DeterminedHazardResponse
        {
            get => _determinedHazardResponse;
            set
            {
                SetProperty(ref _determinedHazardResponse, value);
                RaisePropertyChanged(() => HazardCodeDescription);
            }
        }

        public string HazardCodeDescription
        {
            get
            {
                // The terminology service is resolved from the IoC container on every read; the
                // text is empty when there is no hazard code.
                if (_determinedHazardResponse?.HazardCode != null)
                    return Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Hazard) +
                           " code " + _determinedHazardResponse.HazardCode;
                return "";
            }
        }

        public string ResponseTimeDescription
        {
            get
            {
                // Only a response with both a unit and a value gets a description; it is always
                // measured from the job's assigned date, whatever the activity type.
                if (_determinedResponse?.ResponseUnit != null &&
                    _determinedResponse.ResponseValue != null)
                {
                    var responseDuration = ResponseUtility
                        .ResponseTimeFromDate(
                            _determinedResponse,
                            Job.AssignedDate, PublicHolidays,
                            false);
                    if (responseDuration == null || responseDuration.ResponseDuration == null)
                        return "";
                    // The duration is formatted as a single time unit.
                    return "Response time is " + TimeUtility.GetTimeSpanStringSingleUnit(
                        (long)responseDuration.ResponseDuration);
                }

                return "";
            }
        }

        /// <summary>
        /// Recomputes the full description, including the response time calculation, on each read.
        /// </summary>
        public bool ResponseTimeVisible => !string.IsNullOrWhiteSpace(ResponseTimeDescription);

        public string DueDateDescription
        {
            get
            {
                // The stored due date is turned into a date with AsUnixTime and formatted with the
                // company's date format.
                if (Job?.DueDate != null)
                    return "Due date " + Job.DueDate.Value.AsUnixTime()
                        .ToString(CompanySettings.DateFormat);
                return "";
            }
        }

        public Classification DeterminedClassification
        {
            get => _determinedClassification;
            set
            {
                SetProperty(ref _determinedClassification, value);
                RaisePropertyChanged(() => SelectedClassificationName);
            }
        }

        public string SelectedClassificationName
        {
            get
            {
                if (_determinedClassification != null)
                    return $"Classified as {_determinedClassification.Name}";
                return "";
            }
        }
        
        public Unit SelectedUnit
        {
            get => _selectedUnit;
            set
            {
                SetProperty(ref _selectedUnit, value);
                Job.UnitID = value?._id;
                // Type is a bit mask: 1 shows length, 2 width, 4 depth. For example, Type 3 shows
                // length and width and hides depth. With no unit selected, all three are shown.
                ShowLength = _selectedUnit == null || (_selectedUnit.Type & 1) != 0;
                ShowWidth = _selectedUnit == null || (_selectedUnit.Type & 2) != 0;
                ShowDepth = _selectedUnit == null || (_selectedUnit.Type & 4) != 0;
                RaisePropertyChanged(() => SelectedUnitName);
            }
        }

        public string SelectedUnitName
        {
            get => _selectedUnit?.Name;
        }


        public bool ShouldCalculateQuantity
        {
            get => _shouldCalculateQuantity;
            set => SetProperty(ref _shouldCalculateQuantity, value);
        }
        public bool ShowLength
        {
            get => _showLength;
            set => SetProperty(ref _showLength, value);
        }

        public decimal? Length
        {
            get => _length;
            set
            {
                // Every edit is logged with its new value before it is stored.
                _crashReportingService.RecordAction(
                    $"{nameof(EditJobViewModel)} - {nameof(Length)} - {value}",
                    nameof(EditJobViewModel)
                );
                SetProperty(ref _length, value);
                Job.Length = value;
                Validate();
            }
        }
        
        public bool ShowWidth
        {
            get => _showWidth;
            set => SetProperty(ref _showWidth, value);
        }
        public decimal? Width
        {
            get => _width;
            set
            {
                _crashReportingService.RecordAction(
                    $"{nameof(EditJobViewModel)} - {nameof(Width)} - {value}",
                    nameof(EditJobViewModel)
                );
                SetProperty(ref _width, value);
                Job.Width = value;
                Validate();
            }
        }
        public bool ShowDepth
        {
            get => _showDepth;
            set => SetProperty(ref _showDepth, value);
        }
        public decimal? Depth
        {
            get => _depth;
            set
            {
                _crashReportingService.RecordAction(
                    $"{nameof(EditJobViewModel)} - {nameof(Depth)} - {value}",
                    nameof(EditJobViewModel)
                );

                SetProperty(ref _depth, value);
                Job.Depth = value;
                Validate();
            }
        }
        public decimal? EstimatedQuantity
        {
            get => _estimatedQuantity;
            set
            {
                _crashReportingService.RecordAction(
                    $"{nameof(EditJobViewModel)} - {nameof(EstimatedQuantity)} - {EstimatedQuantity}",
                    nameof(EditJobViewModel)
                );
                SetProperty(ref _estimatedQuantity, value);

                // Compared before Job.Quantity is overwritten, so Changed shows whether this edit
                // differs from the job's stored quantity. Any later edit resets it.
                Changed = value != Job.Quantity;
                Job.Quantity = value;
                // Clamped at zero: an estimate of 10 with 4 completed leaves 6; with 12 completed
                // it leaves 0. Null counts as 0.
                RemainingQuantity = Math.Max((EstimatedQuantity ?? 0) - (CompletedQuantity ?? 0), 0.0m);
                RaisePropertyChanged(() => QuantityProgress);
                RaisePropertyChanged(() => QuantityProgressPercentage);
                RaisePropertyChanged(() => RemainingQuantityPercentage);

                // Started without awaiting, so the setter returns at once and validation below
                // runs before it finishes.
                ApplyContractReferenceValues(1500).DoNotAwait();

                Validate();
            }
        }
        
        public bool QuantityLocked
        {
            get => _quantityLocked;
            set
            {
                SetProperty(ref _quantityLocked, value);
                RaisePropertyChanged(() => QuantityDisabled);
            }
        }
        
        /// <summary>
        /// A new job keeps its quantity editable even when CanEditJob is false, unless the quantity
        /// is locked.
        /// </summary>
        public bool QuantityDisabled => (!CanEditJob && !_newJob) || QuantityLocked; 
        
        public bool LinkedAssetsLocked
        {
            get => _linkedAssetsLocked;
            set
            {
                SetProperty(ref _linkedAssetsLocked, value);
                RaisePropertyChanged(() => LinkedAssetsDisabled);
            }
        }
        
        /// <summary>
        /// Same rule as QuantityDisabled, applied to linked assets.
        /// </summary>
        public bool LinkedAssetsDisabled => (!CanEditJob && !_newJob) || LinkedAssetsLocked;

        public bool ShowingCurrentQuantity 
        {
            get => _showingCurrentQuantity;
            set => SetProperty(ref _showingCurrentQuantity, value);
        }
        public bool ShowingRemainingQuantity
        {
            get => _showingRemainingQuantity;
            set => SetProperty(ref _showingRemainingQuantity, value);
        }
        public decimal? CompletedQuantity 
        {
            get => _completedQuantity;
            set
            {
                // Only the progress values are raised here; RemainingQuantity is recalculated when
                // the estimate is set.
                SetProperty(ref _completedQuantity, value);
                RaisePropertyChanged(() => QuantityProgress);
                RaisePropertyChanged(() => QuantityProgressPercentage);
                RaisePropertyChanged(() => RemainingQuantityPercentage);
            }
        }
        
        public string CompletedQuantityDescription 
        {
            get => _completedQuantityDescription;
            set => SetProperty(ref _completedQuantityDescription, value);
        }

        public decimal? RemainingQuantity
        {
            get => _remainingQuantity;
            set
            {
                _remainingQuantity = value;
                RaisePropertyChanged(() => RemainingQuantityDescription);
            }
        }
        
        public string RemainingQuantityDescription
        {
            get
            {
                // Negative values show as 0, and the format drops trailing zeros: 2.50 shows as
                // "2.5 remaining", 3 as "3 remaining".
                if (_remainingQuantity != null)
                    return $"{Math.Max((decimal)_remainingQuantity, 0):0.##} remaining";
                return "";
            }
        }

        /// <summary>
        /// A null or zero estimate gives 0 instead of dividing by zero. For example, 4 completed of
        /// 10 gives 0.4.
        /// </summary>
        public decimal QuantityProgress => (_estimatedQuantity ?? 0) == 0
            ? 0
            : ((_completedQuantity ?? 0) / (_estimatedQuantity ?? 0));
        /// <summary>
        /// Truncates rather than rounds, and is not capped: 1/3 gives 33, while 12 of 10 gives 120.
        /// </summary>
        public int QuantityProgressPercentage => (int)(QuantityProgress * 100);

        /// <summary>
        /// This is the completed share capped at 100, e.g. 0.4 shows as "40%" and 1.2 shows as
        /// "100%".
        /// </summary>
        public string RemainingQuantityPercentage =>
            $"{Math.Min(QuantityProgress * 100, 100):##0}%";
        
        public MvxObservableCollection<EditJobViewHistoricalItemViewModel> QuantityHistory
        {
            get => _quantityHistory;
            set => SetProperty(ref _quantityHistory, value);
        }

        /// <summary>
        /// Like InterventionHistoryHasItems, this needs the collection set before it is read.
        /// </summary>
        public bool QuantityHistoryHasItems =>
            _quantityHistory.Count > 0;
        
        public bool ShowingQuantityHistory
        {
            get => _showingQuantityHistory;
            set
            {
                SetProperty(ref _showingQuantityHistory, value);
                RaisePropertyChanged(() => ToggleQuantityHistoryName);
            }
        }
        
        public List<PublicHoliday> PublicHolidays
        {
            get => _publicHolidays;
            set => SetProperty(ref _publicHolidays, value);
        }

        public string ToggleQuantityHistoryName
        {
            get
            {
                if (!_showingQuantityHistory)
                    return "Show";
                return "Hide";
            }
        }
        
        
        public AssetHierarchyViewModel AssetHierarchyViewModel { get; }

        private void SetupAssetCard()
        {
            // The token is kept because MvvmCross messenger subscriptions last only while their
            // token is referenced.
            _locationMessageToken =
                    _messenger.Subscribe<LocationMessage>(OnLocationMessage);
        }

        private void PrepareAssetCardForNewJob()
        {
            // Raises the asset card's display flags so the view reads them again for a blank job.
            RaisePropertyChanged(() => CouncilDisplayed);
            RaisePropertyChanged(() => CarriagewayDisplayed);
            RaisePropertyChanged(() => PointDisplayed);
            RaisePropertyChanged(() => DistancePastDisplayed);
        }

        private async Task<bool> LoadAssetCardFromJob()
        {
            // Both flags tell handlers fired during the load not to move the job's GPS or
            // redetermine classification. Classification is held back only when the job already
            // has a road category.
            _dontAdjustJobGps = true;
            _dontDetermineClassification = (Job.RoadCategory != null);
            
            // The stored carriageway number is cast to the enum, and null stays null.
            var ret = await LoadAssetCardFromValues(
                Job?.FilterCouncilID,
                null,
                Job?.AssetID ?? 0,
                Job.ContractRoadID,
                Job?.Carriageway == null ? (Carriageway?)null : (Carriageway)Job.Carriageway,
                Job?.PointID,
                Job?.ChainageFrom,
                Job?.EndPointID,
                Job?.ChainageTo,
                Job?.BothDirections == true);

            // Records the asset the job started with, once loading has set SelectedAsset, so later
            // changes can be compared against it.
            _originalAssetId = SelectedAsset.AssetID;
            _originalContractRoadId = SelectedAsset.ContractRoadID;
            // The flags are reset only after the load completes, so handlers fired during loading
            // saw them set.
            _dontDetermineClassification = false;
            _dontAdjustJobGps = false;

            return ret;
        }
    }
}
