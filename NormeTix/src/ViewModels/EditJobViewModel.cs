/*
 * Holds the job edit screen's view model state and the logic that fills and checks its activity
 * card. LoadActivityCardFromValues works upward from an intervention to its activity and then to
 * that activity's category, so a known intervention decides the other two selections. When a road
 * category is given, it picks an active classification for that road class and the asset type's
 * company, then PopulatePriorities builds the priority choices from it. ValidateActivityCard
 * checks the card's selections and quantity in a fixed order. When the intervention enforces
 * quantity rules, it also sets or clears the shared InvalidField, InvalidMessage and
 * InvalidTapAction state.
 */
using Acr.UserDialogs;
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.Activities;
using NormeTix.Data.DataServices.ActivityCategories;
using NormeTix.Data.DataServices.AssetHierarchyItems;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.AssetWithContractRoads;
using NormeTix.Data.DataServices.Classifications;
using NormeTix.Data.DataServices.CompaniesAndUsers;
using NormeTix.Data.DataServices.ContractReferences;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.Councils;
using NormeTix.Data.DataServices.Interventions;
using NormeTix.Data.DataServices.InterventionAssetTypeWithActivities;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Data.DataServices.JobTaskLogs;
using NormeTix.Data.DataServices.Location;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.DataServices.Regions;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.DataServices.TimesheetItems;
using NormeTix.Data.DataServices.TimesheetTypesWithCompany;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.Settings;
using static NormeTix.DatabaseValue;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JobType = NormeTix.Models.JobType;
using Unit = NormeTix.Models.Unit;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : 
        MvxViewModel<EditJobViewArguments, EditJobViewResult>, 
        ITasksHandler

    {
        #region Instance Variables

        private bool _activityCategoryLoading;
        private ActivityCategory _selectedActivityCategory;
        private bool _activityCategoryLocked;

        private bool _activityLoading;
        private Activity _selectedActivity;
        private bool _activityLocked;
        private bool _interventionChanged;
        private bool _dueDateSetFromParentJob;
        private long? _madeSafeDueDate;

        private bool _interventionLoading;
        private Intervention _selectedIntervention;
        private JobType _jobType;
        private ContractJobType _contractJobType;
        private JobType _hazardJobType;
        private ContractJobType _contractJobTypeForHazard;
        private bool _interventionLocked;

        private bool _showingInterventionHistory;
        private Response _determinedResponse;
        private HazardResponse _determinedHazardResponse;
        private bool _dontDetermineClassification;
        private Classification _determinedClassification;

        private Unit _selectedUnit;
        private bool _showLength;
        private decimal? _length;
        private bool _showWidth;
        private decimal? _width;
        private bool _showDepth;
        private decimal? _depth;

        private decimal? _estimatedQuantity;

        private bool _quantityLocked;
        private bool _linkedAssetsLocked;

        private bool _showingRemainingQuantity;
        private decimal? _completedQuantity;
        private string _completedQuantityDescription;
        private decimal? _remainingQuantity;
        private bool _showingQuantityHistory;
        private List<PublicHoliday> _publicHolidays;

        /// <summary>
        /// Messenger subscription token. In MvvmCross a subscription only lasts while its token is
        /// still referenced, so it is kept in a field.
        /// </summary>
        private MvxSubscriptionToken _locationMessageToken;
        /// <summary>
        /// Named limits for judging a location fix and for the nearby-asset search range. The
        /// values are plain integers, and nothing here states their units.
        /// </summary>
        private const int MaximumAllowedLocationAccuracy = 100;
        private const int MaximumAllowedLocationAge = 300;
        private const int RangeForNearbyAsset = 100;
        private bool _jobLocationNotNearLinearAsset;

        /// <summary>
        /// Each pending asynchronous operation has its own cancellation source. Cancelling one of
        /// them does not affect the others.
        /// </summary>
        private CancellationTokenSource _setJobGpsCancellationToken;
        private AssetTypeSpatialType? _inheritedSpatialType;

        public Func<Task> PopulateAssetRequest;
        public Func<Task> PopulateParentAssetRequest;
        private Asset _defaultAsset;

        /// <summary>
        /// Separate cancellation sources for edits to the start and end chainage, so a change to
        /// one does not cancel work started by the other.
        /// </summary>
        private CancellationTokenSource _chainageFromChangedToken;
        private CancellationTokenSource _chainageToChangedToken;
        private int? _startDistancePastBeforeChange;
        private int? _endDistancePastBeforeChange;
        private List<ChainageRange> _applicableCouncilChainageRanges;
        private List<ChainageRange> _allowedChainageRanges;

        private bool _parentAssetTypeHasBeenPopulated;
        private bool _resetBoundsForLinearJob;
        private bool _determiningClosestChainageFrom;

        private bool _determiningClosestChainageTo;
        private bool _showEndLocation;
        private bool _cancelUpdateLocationFromChainage;
        private TaskCancel _cancelLocationChangeAction;
        private bool _useCurrentLocationDisplayed;
        private bool _dontAdjustJobGps;

        private bool _councilLoading;
        private Council _selectedCouncil;
        private bool _councilLocked;

        private bool _parentAssetAndAssetTypeShowing;
        private bool _parentAssetTypeShowing;
        private AssetType _selectedParentAssetType;
        private bool _parentAssetTypeLocked;
        private bool _parentAssetTypeLoading;

        private AssetWithContractRoad _selectedParentAsset;
        private bool _parentAssetLocked;
        private bool _parentAssetLoading;

        private bool _assetLoading;
        private AssetWithContractRoad _selectedAsset;
        private bool _assetLocked;
        private bool _scanAssetEnabled;

        private bool _carriagewayLoading;
        private bool _carriagewayLocked;
        private Carriageway? _selectedCarriageway;

        private bool _pointsLocked;

        private bool _startPointLoading;
        private bool _endPointLoading;
        private Point _selectedStartPoint;
        private Point _selectedEndPoint;
        private int? _chainageFrom;
        private int? _chainageTo;
        private int? _startDistancePast;
        private int? _endDistancePast;
        private bool _cancelValidateExcessiveTags;

        private bool _bothDirections;


        private string _distancePastTitle;
        private bool _distancePastLocked;

        private bool _canViewAssetType;        
        private AssetType _assetType;
        private string _assetTypeName;
        private AssetTypeGroupedByName _selectedAssetTypeGroup;

        private bool _mustCreateChildJob;


        private bool _confirmingSave;
        private SaveMode _confirmMode;
        private string _confirmActivityDescription;

        private bool _confirmResponseTimeDescriptionDisplayed;
        private bool _confirmResponseTimeDisplayed;
        private string _currentlyAssigned;

        private bool _assignUserDisplayed;
        private bool _assignUserAllowed;
        private bool _assignedUserAutomaticallySet;
        private bool _schedulingAllowed;
        private bool _assignUserEnabled;
        private bool _changeAssignment;
        private bool _schedulingJob;
        private int? _scheduledUserID;
        private DateTime? _scheduledFrom;
        private DateTime? _scheduledTo;

        private string _madeSafeDescription;
        private bool _madeSafe;
        private bool _createLinkedJob;
        private bool _createLinkedJobOnSave;
        private bool _childJobInterventionLoading;
        private InterventionAndActivity _selectedChildJobIntervention;
        private Unit _childJobSelectedUnit;
        private bool _childJobShowLength;
        private decimal? _childJobLength;
        private bool _childJobShowWidth;
        private decimal? _childJobWidth;
        private bool _childJobShowDepth;
        private decimal? _childJobDepth;
        private decimal? _childJobQuantity;
        private bool _completeChildJob;
        private string _childJobCompanyRateTitle;
        private CompanyRate _selectedChildJobCompanyRate;
        private bool _openChildJob;
        private string _confirmResponseTime;

        private bool _userLoading;
        private CompanyOrSystemUser _selectedAssignedUserOrCompany;

        private bool _regionLoading;
        private bool _regionLocked;
        private Region _selectedRegion;

        private bool _contractLoading;
        private bool _contractLocked;
        private Contract _selectedContract;

        private bool _loadingFlags;
        private List<Flag> _flags;

        private List<AssetType> _allowedLinkedAssetTypes;
        private bool _showingJobAssetsList;

        private CancellationTokenSource _automaticJobAssetCancellationToken;
        private bool _generatingAssetLinks;
        private bool _searchingForNearbyAssets;
        private int _nearbyAssetCount;
        private string _previousSimilarJobs;
        private string _fromInspection;
        private string _jobInspections;
        private string _parentJob;
        private string _parentIntervention;
        /// <summary>
        /// Keys that separate the job location, the job start/end points and the asset markers
        /// among the map's items.
        /// </summary>
        private const string JobLocationKey = "Job";
        private const string MapJobEndPointsKey = "JobStartEndPoints";
        private const string MapAssetMarkerKey = "Asset";

        private AssetMapItemViewModel _jobStartMarker;
        private AssetMapItemViewModel _jobEndMarker;

        private bool _loadingLocation;
        private string _literalAddress;
        private double? _jobGpsLat;
        private double? _jobGpsLong;
        private string _photoCount;
        private string _parentPhotoCount;
        private bool _showParentPhotoCount;
        /// <summary>
        /// Option labels shown in a before/during/after choice.
        /// </summary>
        private const string BeforeOption = "Before";
        private const string DuringOption = "During";
        private const string AfterOption = "After";

        private bool _canEditPhotos;
        private bool similarJobCountPending;
        private bool _showingSimilarJobsList;
        private bool _countingSimilarJobs;
        private int _similarJobsCount;
        private string _jobStatus;
        private string _jobStatusDetails;
        private string _readOnlyApprovalNumber;
        private string _approvalNumber;
        private string _statusTimeSpent;

        private readonly IMvxNavigationService _navigationService;
        private readonly IActivityService _activityService;
        private readonly IActivityCategoryService _activityCategoryService;
        private readonly IAssetWithContractRoadService _assetWithContractRoadService;
        private readonly IAssetLocationService _assetLocationService;
        private readonly IAssetService _assetService;
        private readonly ICompanyContractService _companyContractService;
        private readonly ICompanyOrSystemUserService _companyOrSystemUserService;
        private readonly IContractAdministratorService _contractAdministratorService;
        private readonly IContractService _contractService;
        private readonly ICouncilService _councilService;
        private readonly ICrashReportingService _crashReportingService;
        private readonly IDbSettingService _dbSettingService;
        private readonly IFileService _fileService;
        private readonly IImageService _imageService;
        private readonly IImagePickerService _imagePickerService;
        private readonly IInterventionService _interventionService;
        private readonly IJobForListService _jobForListService;
        private readonly ILocationService _locationService;
        private readonly ILocationTrackingService _locationTrackingService;
        private readonly ILogService _logService;
        private readonly IMediaService _mediaService;
        private readonly IMvxMessenger _messenger;
        private readonly IPhotoService _photoService;
        private readonly IPointService _pointService;
        private readonly IRegionService _regionService;
        private readonly IWorkflowItemHistoryService _workflowItemHistoryService;
        private readonly IReadableRepositoryAsync<AssetHierarchyItemAsset> _assetHierarchyItemAssetRepository;
        private readonly IAssetHierarchyItemService _assetHierarchyItemService;
        private readonly IReadableRepositoryAsync<AssetReferenceItem> _assetReferenceItemRepository;
        private readonly IAssetTypeService _assetTypeService;
        private readonly IWritableRepositoryAsync<AssetTypeParent> _assetTypeParentRepository;
        private readonly IClassificationService _classificationService;
        private readonly IBarcodeScannerService _barcodeScannerService;

        private readonly IReadableRepositoryAsync<CompanyRate> _companyRateRepository;
        private readonly IReadableRepositoryAsync<ContractAsset> _contractAssetRepository;
        private readonly IReadableRepositoryAsync<ContractAssetType> _contractAssetTypeRepository;
        private readonly IReadableRepositoryAsync<ContractJobType> _contractJobTypeRepository;
        private readonly IContractReferenceService _contractReferenceService;
        private readonly IReadableRepositoryAsync<ContractRoad> _contractRoadRepository;
        private readonly IWritableRepositoryAsync<CouncilRoad> _councilRoadRepository;
        private readonly IReadableRepositoryAsync<ContractSetting> _contractSettingRepository;
        private readonly IWritableRepositoryAsync<Flag> _flagRepository;
        private readonly IReadableRepositoryAsync<HazardResponse> _hazardResponseRepository;
        private readonly IWritableRepositoryAsync<Inspection> _inspectionRepository;
        private readonly IWritableRepositoryAsync<InspectionTask> _inspectionTaskRepository;
        private readonly IWritableRepositoryAsync<InspectionAction> _inspectionActionRepository;
        private readonly IReadableRepositoryAsync<InterventionAssetType> _interventionAssetTypeRepository;
        private readonly IInterventionAssetTypeWithActivityService _interventionAssetTypeWithActivityService;
        private readonly IWritableRepositoryAsync<Job> _jobRepository;
        private readonly IWritableRepositoryAsync<JobAction> _jobActionRepository;
        private readonly IWritableRepositoryAsync<JobActionReferenceItem> _jobActionReferenceItemRepository;
        private readonly IWritableRepositoryAsync<JobAsset> _jobAssetRepository;
        private readonly IWritableRepositoryAsync<JobComment> _jobCommentRepository;
        private readonly IWritableRepositoryAsync<JobLog> _jobLogRepository;
        private readonly IJobTaskLogService _jobTaskLogService;
        private readonly IReadableRepositoryAsync<JobType> _jobTypeRepository;
        private readonly IPermissionsService _permissionsService;
        private readonly IWritableRepositoryAsync<Response> _responseRepository;
        private readonly IReadableRepositoryAsync<Road> _roadRepository;
        private readonly IWritableRepositoryAsync<RoadClass> _roadClassRepository;
        private readonly IReadableRepositoryAsync<Reference> _referenceRepository;
        private readonly IReadableRepositoryAsync<ReferenceItem> _referenceItemRepository;
        private readonly ISettingsService _settingService;
        private readonly IWritableRepositoryAsync<SystemUser> _systemUserRepository;
        private readonly IWritableRepositoryAsync<SystemUserContract> _userContractRepository;
        private readonly IWritableRepositoryAsync<SystemUserCouncil> _userCouncilRepository;
        private readonly IReadableRepositoryAsync<PublicHoliday> _publicHolidayRepository;
        private readonly IReadableRepositoryAsync<PublicHolidayContract> _publicHolidayContractRepository;
        private readonly IReadableRepositoryAsync<RoadCarriageway> _roadCarriagewayRepository;
        private readonly ITaskService _taskService;
        private readonly ITerminologyService _termService;
        private readonly ITimesheetItemService _timesheetItemService;
        private readonly ITimesheetTypeWithCompanyService _timesheetTypeService;
        private readonly IWritableRepositoryAsync<Unit> _unitRepository;
        private readonly IUserDialogs _userDialogService;
        private readonly IUploadSyncService _uploadSyncService;
        private readonly IReadableRepositoryAsync<WorkflowItem> _workflowItemRepository;
        /// <summary>
        /// Read-only token for a sync message subscription. It is set once and held for the view
        /// model's lifetime so the subscription stays alive.
        /// </summary>
        private readonly MvxSubscriptionToken _syncMessageSubscription;
        /// <summary>
        /// Key passed with log entries from this view model.
        /// </summary>
        private const string LogKey = "EditJob";
        private Func<Task> _runOnAppear;


        #endregion

        #region Properties

        private EditJobViewArguments _parameter;
        private List<Job> _childSimilarJobs;
        private WorkflowItem _childJobDefaultWorkflowStatus;
        private List<int> _allowedAssetTypeIds;
        private List<int> _inspectionRouteAssetIds;
        private bool _provisionalMustHaveResponse;
        private bool _programmedMustHaveResponse;

        private CancellationTokenSource _applyContractReferenceValuesToken;

        /// <summary>
        /// Labels for the entries of an action sheet.
        /// </summary>
        private const string ActionSheetCancel = "Cancel";
        private const string ActionSheetOpen = "Open";
        private const string ActionSheetRemove = "Remove";

        private bool _initialised;
        private bool _mapViewModelInitialised;

        private bool _canCompleteJobUserPermission;
        private bool _canApproveJobUserPermission;
        private bool _canEditPriorityUserPermission;
        private bool _canEditJobUserPermission;
        private bool _canCreateTimesheetsUserPermission;
        private bool _assignUserAllowedUserPermission;
        private bool _schedulingAllowedUserPermission;
        /// <summary>
        /// Nullable flags, so "not set" stays distinct from an explicit false.
        /// </summary>
        private bool? _resetDueDateWhenInterventionChanges;
        private bool? _resetDueDateWhenPriorityChanges;
        private int? _originalAssignedUserId;
        private long? _originalAssignedDate;
        private long? _originalDueDate;
        private bool _assignedDateSetDueToInterventionChange;
        private bool _assignedDateSetDueToPriorityChange;
        private Intervention _originalIntervention;
        private Priority? _originalPriority;
        private int? _originalAssetId;
        private int? _originalContractRoadId;
        private string _originalApprovedNumber;
        private long? _originalApprovedDate;
        private int? _originalApprovedUserId;
        private bool _madeSafeRequiresChild;
        private bool _useAllAssetTypes;

        private DueDateReassignmentMode _dueDateReassignmentMode;

        #endregion

        #region User Permission Properties

        private bool _canEditLocationDetails;

        #endregion

        private int _scrolled;

        #region Validation

        private Field? _invalidField;
        private string _invalidMessage;
        private bool _invalidDisplayed;

        #endregion

        private bool _showOverview;
        private bool _showingCommentHistory;
        private bool _showingPriorityHistory;
        private bool _priorityLoading;
        private bool _showInterventionsWithPrioritiesOnly;
        private Priority? _selectedPriority;
        private bool _priorityLocked;

        #region Requires Permission To Edit

        private bool _newJob;
        private string _comments;
        private bool _saveButtonsLocked;
        /// <summary>
        /// Nullable int rather than bool, so an unset state is kept apart from any stored value.
        /// </summary>
        private int? _allJobTypesUseSameWorkflow;

        #endregion

        #region Additional Fields

        private bool _ETSVisible;
        private string _etsID;
        private string _locationComment;
        private string _concernDescription;
        private string _enquiryType;
        private string _BARepresentative;
        private string _actionOfficer;
        private string _recordedDate;
        private bool _workflowVisible;

        #endregion

        /// <summary>
        /// Loads the current intervention and any activity and activity category that rolls up from it.
        /// </summary>
        private async Task LoadActivityCardFromValues(int? activityCategoryId, int? activityId, int? interventionId, 
            int? roadCategory, bool useInterventionUnit)
        {
            // pull down the values we know
            if (interventionId != null && interventionId != 0)
            {
                // The loading flag is raised only around the lookup. This lets the card show
                // progress while FindAsync runs.
                InterventionLoading = true;
                SelectedIntervention = await _interventionService.Repository.FindAsync(interventionId);
                InterventionLoading = false;

                // A missing intervention is treated as a critical error. The method logs it,
                // alerts the user and returns, so the activity, category, classification and
                // priorities are not loaded in this call.
                if (SelectedIntervention == null)
                {
                    await _logService.AddLog(LogLevel.Critical, "EditJobViewModel", $"Unable to select intervention {interventionId} for job {Job._id}");
                    ShowAlert(StandardErrorTitle, StandardErrorMessage, true);
                    return;
                }

                // The intervention's own ActivityID replaces the activityId argument, so a passed
                // activity is ignored whenever an intervention is given. For example,
                // interventionId 5 whose ActivityID is 12, passed with activityId 3, loads
                // activity 12.
                activityId = SelectedIntervention.ActivityID;

                // Picks the unit source. The intervention's unit is used when useInterventionUnit
                // is true or the job has no unit; otherwise the job's saved unit is kept. With
                // useInterventionUnit false, Job.UnitID 4 and intervention UnitID 7, unit 4 is
                // loaded; with Job.UnitID null, unit 7 is loaded.
                SelectedUnit = await _unitRepository.FindAsync(useInterventionUnit || Job.UnitID == null
                    ? SelectedIntervention.UnitID 
                    : Job.UnitID);
            }

            // Both null and 0 count as "no activity", so a zero id skips the lookup rather than
            // searching for it.
            if (activityId != null && activityId != 0)
            {
                // Load the Activity
                ActivityLoading = true;
                // The id may be the caller's value or the one just taken from the intervention.
                // The second case makes the activity follow the intervention.
                SelectedActivity = await _activityService.Repository.FindAsync(activityId);
                ActivityLoading = false;

                // As with the intervention, a missing activity logs, alerts and stops. The
                // category, similar-job count and classification steps are then skipped.
                if (SelectedActivity == null)
                {
                    await _logService.AddLog(LogLevel.Critical, "EditJobViewModel", $"Unable to select activity {activityId} for job {Job._id}");
                    ShowAlert(StandardErrorTitle, StandardErrorMessage, true);
                    return;
                }

                // The activity's category overrides the activityCategoryId argument in the same
                // way the intervention overrode the activity id.
                activityCategoryId = SelectedActivity.ActivityCategoryID;
            }
            if (activityCategoryId != null && activityCategoryId != 0)
            {
                // Load the Activity Category
                ActivityCategoryLoading = true;
                // Reached with the caller's id only when neither an intervention nor an activity
                // was supplied. Otherwise the id comes from the activity loaded above.
                SelectedActivityCategory = await _activityCategoryService.Repository.FindAsync(activityCategoryId);
                ActivityCategoryLoading = false;

                // A missing category stops the method before CountSimilarJobs and before the
                // classification step.
                if (SelectedActivityCategory == null)
                {
                    await _logService.AddLog(LogLevel.Critical, "EditJobViewModel", $"Unable to select activity category {activityCategoryId} for job {Job._id}");
                    ShowAlert(StandardErrorTitle, StandardErrorMessage, true);
                    return;
                }
                // The similar-job count only refreshes once a category has loaded successfully.
                // Calls without any category id leave it as it was.
                await CountSimilarJobs();
            }

            // This step does not depend on the activity blocks. It runs whenever a road category
            // is passed, even if no intervention, activity or category id was given, as long as
            // none of the earlier lookups failed.
            if (roadCategory != null)
            {
                // Filters to active classifications whose RoadClass equals the road category and
                // whose company matches the current AssetType's company.
                var classifications = await _classificationService.Repository.WhereAsync(
                    c => c.Status == (int)DatabaseValue.Status.Active && c.RoadClass == roadCategory && c.CompanyID == AssetType.CompanyID);

                // Takes the first match. A null or empty result leaves DeterminedClassification
                // null, which PopulatePriorities treats as "no filter possible".
                DeterminedClassification = classifications != null ? classifications.FirstOrDefault() : null;

                // Runs after the classification is set because the priority filter reads
                // DeterminedClassification.RoadClass.
                await PopulatePriorities();
            }
        }

        /// <summary>
        /// Fills Priorities in one of two ways. When ShowInterventionsWithPrioritiesOnly is set,
        /// the list comes from response records for the current intervention and road class.
        /// Otherwise it is the fixed set of four priorities.
        /// </summary>
        private async Task PopulatePriorities()
        {
            if (ShowInterventionsWithPrioritiesOnly)
            {
                // Needs both an intervention and a classification to build the filter. If either
                // is null, Priorities is left exactly as it was, not cleared.
                if (SelectedIntervention != null && DeterminedClassification != null)
                {
                    // The id and road class are copied into locals, so the filter expression
                    // compares against fixed values rather than reading the properties when the
                    // query runs.
                    var interventionID = SelectedIntervention._id;
                    var roadClass = DeterminedClassification.RoadClass;

                    // Only active responses that actually carry a priority are considered. That
                    // makes the .Value read below safe for every row that passes.
                    var responses = await _responseRepository.WhereAsync(r =>
                        r.InterventionID == interventionID &&
                        r.RoadClass == roadClass &&
                        r.Priority != null &&
                        r.Status == (int)DatabaseValue.Status.Active);

                    // Sorts by the raw priority value, casts each to Priority and removes repeats.
                    // For example, responses with priorities 3, 1 and 3 become 1, 3, 3 after
                    // ordering and then the two-item list 1, 3. No matching responses gives an
                    // empty list.
                    Priorities = responses.OrderBy(r => r.Priority).
                        Select(r => (Priority)r.Priority.Value).Distinct().ToList();
                }
            }
            else
            {
                // Without the priority filter, all four levels are offered in ascending order from
                // Low to Urgent, whatever the intervention or classification.
                Priorities = new List<Priority>
                {
                    Priority.Low,
                    Priority.Medium,
                    Priority.High,
                    Priority.Urgent
                };
            }
        }

        /// <summary>
        /// Checks the activity card data is valid
        /// </summary>
        private bool ValidateActivityCard()
        {
            // The checks are chained with &&. Once one fails, the later ValidateField calls do not
            // run, so the first gap in the order category, activity, intervention, unit, quantity
            // is what gets reported.
            var valid = ValidateField(SelectedActivityCategory, Field.ActivityCategory, "Please select an activity category");

            valid = valid && ValidateField(SelectedActivity, Field.Activity, "Please select an activity");

            valid = valid && ValidateField(SelectedIntervention, Field.Intervention, "Please select an intervention");

            // A missing unit is reported against the intervention field, since the unit is
            // normally derived from the intervention in LoadActivityCardFromValues.
            valid = valid && ValidateField(SelectedUnit, Field.Intervention, "No unit could be determined for this intervention");

            // Only presence of a quantity is checked here. Its value is checked below, and only
            // for interventions that enforce quantity rules.
            valid = valid && ValidateField(EstimatedQuantity, Field.Quantity, "Please enter a quantity");

            if (valid)
            {
                // if the intervention enforces quantity rules, the quantity must be a valid value
                var enforceQuantityRules = SelectedIntervention?.EnforceQuantityRules;

                if (enforceQuantityRules == 1)
                {
                    // CheckInterventionQuantity gets a formatter that builds the prompt from the
                    // corrected value. Its result supplies Valid, Message and ValueAfterRounding,
                    // which the branches below use.
                    var quantityValid = CheckInterventionQuantity(SelectedIntervention, EstimatedQuantity, (valueToChangeTo =>
                        $"Tap to set Quantity to {valueToChangeTo}."));

                    // On failure, the general ValidateField result is overridden with a
                    // quantity-specific error. That error carries a tap action, so the user can
                    // accept the corrected amount directly.
                    if (!quantityValid.Valid)
                    {
                        valid = false;

                        InvalidField = Field.Quantity;
                        InvalidMessage = quantityValid.Message;
                        // The lambda captures quantityValid. A later tap sets EstimatedQuantity to
                        // the rounded value computed at validation time, even if the quantity
                        // changed in between.
                        InvalidTapAction = () =>
                        {
                            EstimatedQuantity = quantityValid.ValueAfterRounding;
                        };
                    }
                    else if (InvalidField == Field.Quantity)
                    {
                        InvalidField = null;
                        InvalidMessage = null;
                        InvalidTapAction = null;
                    }
                }
            }

            // True only when every presence check passed and, if enforcement is on, the quantity
            // also met the intervention's rules.
            return valid;
        }
    }
}
