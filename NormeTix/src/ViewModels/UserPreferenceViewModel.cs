/*
 * Settings screen view model that loads user preferences from the settings store, shows them as
 * bindable properties and checkbox lists, and writes them back when saved. Initialize reads the
 * scalar settings under a loading dialog. ViewAppearing then reads more settings and builds the
 * job type, timesheet type and resource type checkbox lists from contracts, companies and
 * permissions. SaveCommandAction needs ViewAppearing to have finished, because it reads those
 * lists and the cached resource types. Turning automatic document download on or off acts at once,
 * with confirm dialogs, a progress dialog and cancellation, and does not wait for Save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;
using NormeTix.Settings;
using NormeTix.ViewModels.CellViewModel;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Receives UserPreferenceViewModelArguments on navigation, but Prepare ignores them, and the
    /// screen closes through the navigation service without returning a result value.
    /// </summary>
    public class UserPreferenceViewModel
        : MvxViewModel<UserPreferenceViewModelArguments, UserPreferenceViewModelResult>, IClosableViewModel
    {
        private readonly IAssetTypeService _assetTypeService;
        private readonly ICloudService _cloudService;
        private readonly IReadableRepositoryAsync<Company> _companyRepository;
        private readonly IContractService _contractService;
        private readonly IReadableRepositoryAsync<ContractJobType> _contractJobTypeRepository;
        private readonly IReadableRepositoryAsync<ContractAssetType> _contractAssetTypeRepository;
        private readonly IReadableRepositoryAsync<ContractSetting> _contractSettingRepository;
        private readonly IDbSettingService _dbSettingService;
        private readonly IReadableRepositoryAsync<JobType> _jobTypeRepository;
        private readonly ILogService _logService;
        private readonly IMvxNavigationService _navigationService;
        private readonly IPermissionsService _permissionsService;
        private readonly ISettingsService _settingsService;
        private readonly ITerminologyService _termService;
        private readonly IReadableRepositoryAsync<TimesheetType> _timesheetTypeRepository;
        private readonly IUserDialogs _userDialogService;

        private const int MinPointTypeRange = 1000;

        /// <summary>
        /// Active resource-category asset types, their active contract links, and the active
        /// contracts, all cached by ViewAppearing. GetResourceTypesForTimesheets and
        /// SaveCommandAction read these later, so they are null until ViewAppearing has run.
        /// </summary>
        private List<AssetType> _allResourceTypes;
        private List<ContractAssetType> _allContractResourceTypes;
        private List<Contract> _allContracts;
        private bool _enableCreateNextJob;
        private bool _activityCheck;
        private bool _locationCheck;
        private bool _prefillJobTasks;
        private bool _addJobsFromAnyAssetType;
        private bool _inspectionShowMap;
        /// <summary>
        /// Flat list of top-level job type checkboxes and the single expanded group that wraps it
        /// for the view. SaveCommandAction writes one setting per entry in the flat list.
        /// </summary>
        private MvxObservableCollection<SettingsCheckBoxCellViewModel> _jobTypesOnInspectionMap;
        private MvxObservableCollection<ISettingsCheckBoxGroupViewModel> _jobTypeGroupList;
        private bool _inspectionDefaultJobsToSameAsset;
        private List<EnumerationModel> _surveillanceOptions;
        private EnumerationModel _selectedSurveillanceOption;
        private bool _etsVisible;
        private string _etsTerm;
        private bool _etsCountComplete;
        private bool _noActionCompletedCount;
        private bool _overdueScheduledJobCount;
        private bool _overdueScheduledInspectionCount;
        private bool _dashJobCountsFilteredByUser;
        private bool _dashInspectionCountsFilteredByUser;
        private bool _combineRouteInspections;
        private int _mapsAppForDirections;
        private bool _showTimesheetCardOnDashboard;
        private MvxObservableCollection<SettingsCheckBoxCellViewModel> _timesheetTypesForTimesheetCard;
        private MvxObservableCollection<ISettingsCheckBoxGroupViewModel> _timesheetTypeGroupsForTimesheetCard;
        private MvxObservableCollection<SettingsCheckBoxCellViewModel> _resourceTypesForPrefill;
        private MvxObservableCollection<ISettingsCheckBoxGroupViewModel> _resourceGroupsForPrefill;
        private bool _assetBarcodeEnabled;
        private bool _syncWhenDataUpdated;
        private bool _syncWhenBrowsingLists;
        private bool _downloadDocumentsAutomatically;
        private long _maxAutoDownloadDocumentSize;
        private bool _rememberJobAssignedUser;
        private bool _savePhotosToCameraRoll;
        private bool _promptToTakeMultiplePhotos;
        private string _jobsUseDefaultContractDescription;
        private bool _jobsUseDefaultContract;
        private string _inspectionsUseDefaultContractDescription;
        private bool _inspectionsUseDefaultContract;
        private TimeSpan? _shiftStart;
        private TimeSpan? _shiftEnd;
        /// <summary>
        /// Created for each confirmed download in ToggleDownloadDocumentsAutomatically, and
        /// cancelled by CancelDownloadDocuments when the user cancels the progress dialog.
        /// </summary>
        private CancellationTokenSource _downloadDocumentsCancellationToken;
        /// <summary>
        /// Maps a job type's ActivityType to its position in the map checkbox list. It is filled in
        /// the constructor with five entries, so any other ActivityType value makes the lookup in
        /// ViewAppearing throw.
        /// </summary>
        private readonly Dictionary<DatabaseValue.ActivityType, int> _activityTypeSortOrder = new Dictionary<DatabaseValue.ActivityType, int>();
        /// <summary>
        /// Default label. Initialize swaps it for a route-aware wording when combined route
        /// inspections are enabled.
        /// </summary>
        private string _inspectionsDefaultJobsToSameAssetText = "Default jobs to the inspection's asset";
        /// <summary>
        /// Starts true and is only set to false, when SetupTimesheetCard finds no timesheet types
        /// to offer.
        /// </summary>
        private bool _canShowTimesheetCardOnDashboard = true;
        /// <summary>
        /// Serialises the download progress callbacks while they update the progress dialog's
        /// percentage.
        /// </summary>
        private object _progressLock = new object();

        public UserPreferenceViewModel(
            IAssetTypeService assetTypeService,
            ICloudService cloudService,
            IReadableRepositoryAsync<Company> companyRepository,
            IContractService contractService,
            IReadableRepositoryAsync<ContractJobType> contractJobTypeRepository,
            IReadableRepositoryAsync<ContractAssetType> contractAssetTypeRepository,
            IReadableRepositoryAsync<ContractSetting> contractSettingRepository,
            IDbSettingService dbSettingService,
            IReadableRepositoryAsync<JobType> jobTypeRepository,
            ILogService logService,
            IMvxNavigationService navigationService,
            IPermissionsService permissionsService,
            ISettingsService settingsService,
            ITerminologyService termService,
            IReadableRepositoryAsync<TimesheetType> timesheetTypeRepository,
            IUserDialogs userDialogService
        )
        {
            _assetTypeService = assetTypeService;
            _cloudService = cloudService;
            _companyRepository = companyRepository;
            _contractService = contractService;
            _contractJobTypeRepository = contractJobTypeRepository;
            _contractAssetTypeRepository = contractAssetTypeRepository;
            _contractSettingRepository = contractSettingRepository;
            _dbSettingService = dbSettingService;
            _jobTypeRepository = jobTypeRepository;
            _logService = logService;
            _navigationService = navigationService;
            _permissionsService = permissionsService;
            _settingsService = settingsService;
            _termService = termService;
            _timesheetTypeRepository = timesheetTypeRepository;
            _userDialogService = userDialogService;

            // Lower numbers sort first, so Routine job types lead the list and Programmed ones
            // come last.
            _activityTypeSortOrder.Add(DatabaseValue.ActivityType.Routine, 0);
            _activityTypeSortOrder.Add(DatabaseValue.ActivityType.Hazard, 1);
            _activityTypeSortOrder.Add(DatabaseValue.ActivityType.Provisional, 2);
            _activityTypeSortOrder.Add(DatabaseValue.ActivityType.PreApproved, 3);
            _activityTypeSortOrder.Add(DatabaseValue.ActivityType.Programmed, 4);
        }

        /// <summary>
        /// The navigation argument is not used. All state is loaded from the settings store in
        /// Initialize and ViewAppearing.
        /// </summary>
        public override void Prepare(UserPreferenceViewModelArguments parameter)
        {
        }

        /// <summary>
        /// Loads the plain on/off, size and time settings. The second argument of each
        /// GetBooleanValue or GetIntValue call is the default used when nothing is stored.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();

            // The loading dialog is disposed at the end of the using block, so it stays up until
            // every read below has finished.
            using (_userDialogService.Loading("Loading..."))
            {
                EnableCreateNextJob = await _dbSettingService.GetBooleanValue("Enable Create Next Job", true);
                SurveillanceOptionList = EnumerationModel.GetObjectsFromEnumeration(typeof(DatabaseValue.SurveillanceOption));
                EtsTerm = _termService.GetTerminology(TerminologyKey.ETS);
                var contractTerm = _termService.GetTerminology(TerminologyKey.Contract);
                EtsCountComplete = await _dbSettingService.GetBooleanValue("Count Completed ETS", false);
                NoActionCompletedCount = await _dbSettingService.GetBooleanValue("No Action Completed Count", true);
                OverdueScheduledJobCount = await _dbSettingService.GetBooleanValue("Overdue Scheduled Job Count", true);
                OverdueScheduledInspectionCount = await _dbSettingService.GetBooleanValue("Overdue Scheduled Inspection Count", true);
                DashJobCountsFilteredByUser = await _dbSettingService.GetBooleanValue("Dashboard Job Counts Filtered By User", false);
                DashInspectionCountsFilteredByUser = await _dbSettingService.GetBooleanValue("Dashboard Inspection Counts Filtered By User", false);
                CombineRouteInspections = await _dbSettingService.GetBooleanValue("Combine route inspections on map", false);

                // Reads the field that the CombineRouteInspections assignment just above has set,
                // so this label only reflects the value stored when the screen opened, not later
                // toggles.
                if (_combineRouteInspections)
                {
                    InspectionsDefaultJobsToSameAssetText = "Default jobs to the inspection's / route's assets";
                }

                // Only active contract settings named ShowETS are considered. A null value counts
                // as "false", and a value that bool.TryParse rejects also leaves show false, so
                // one active setting parsing as true is enough to make the ETS option visible.
                var showEtsSettings = await _contractSettingRepository.WhereAsync(cs => cs.Name == "ShowETS" && cs.Status == (int)DatabaseValue.Status.Active);
                EtsVisible = showEtsSettings.Any(row =>
                {
                    bool.TryParse(row.Value ?? "false", out var show);
                    return show;
                });

                SyncWhenDataUpdated = await _dbSettingService.GetBooleanValue("Sync When Data Updated", true);
                SyncWhenBrowsingLists = await _dbSettingService.GetBooleanValue("Sync When Browsing Lists", true);
                DownloadDocumentsAutomatically = _settingsService.DownloadDocumentsAutomatically;

                // Fallback of 5242880 bytes, which is 5 × 1024 × 1024, shown as "5MB" by
                // MaximumDocumentSizeLabelText. The ?? covers a null result from the service.
                var maxDocumentSize = await _dbSettingService.GetIntValue("Maximum Automatic Downloadable Document Size", 5242880);
                MaxAutoDownloadDocumentSize = maxDocumentSize ?? 5242880;

                RememberJobAssignedUser = await _dbSettingService.GetBooleanValue("Remember Job Assigned User", false);
                SavePhotosToCameraRoll = await _dbSettingService.GetBooleanValue("Save Photos To Camera Roll", false);
                PromptToTakeMultiplePhotos = await _dbSettingService.GetBooleanValue("Prompt To Take Multiple Photos", false);
                JobsUseDefaultContract = await _dbSettingService.GetBooleanValue("Use Default Contract For Jobs", false);
                JobsUseDefaultContractDescription = "Use default " + contractTerm + " for new Jobs";
                InspectionsUseDefaultContract = await _dbSettingService.GetBooleanValue("Use Default Contract For Inspections", false);
                InspectionsUseDefaultContractDescription = "Use default " + contractTerm + " for new Inspections";

                // The start time is only set when a stored string exists and parses as a TimeSpan.
                // Otherwise ShiftStart stays null and is shown as "not set".
                var shiftStart = await _dbSettingService.GetStringValue("ShiftStart");
                if (shiftStart != null && TimeSpan.TryParse(shiftStart, out var shiftStartTime))
                {
                    ShiftStart = shiftStartTime;
                }

                var shiftEnd = await _dbSettingService.GetStringValue("ShiftEnd");
                if (shiftEnd != null && TimeSpan.TryParse(shiftEnd, out var shiftEndTime))
                {
                    ShiftEnd = shiftEndTime;
                }

                ShowTimesheetCardOnDashboard = await _dbSettingService.GetBooleanValue("Show Timesheet Card on Dashboard", false);
            }
        }

        /// <summary>
        /// async void, so the framework cannot await this. Every failure is caught below, logged,
        /// and reported with an alert instead of escaping. The screen must stay open long enough
        /// for the lists to fill before Save works.
        /// </summary>
        public override async void ViewAppearing()
        {
            try
            {
                // Its return value is discarded. It runs before every read that follows in this
                // method.
                await _dbSettingService.GetAllSettings();

                ActivityCheck = await _dbSettingService.GetBooleanValue("Pre Fill Job Activity", false);
                LocationCheck = await _dbSettingService.GetBooleanValue("Pre Fill Job Location", false);
                PrefillJobTasks = await _dbSettingService.GetBooleanValue("Pre Fill Job Tasks", false);
                AddJobsFromAnyAssetType = await _dbSettingService.GetBooleanValue("Add Jobs From Any Asset Type", false);
                InspectionShowMap = await _dbSettingService.GetBooleanValue("Show Inspection Map on Start", true);

                // Cached for the resource type filtering further down. Only active contracts are
                // loaded.
                _allContracts = await _contractService.WhereAsync(c => c.Status == (int)DatabaseValue.Status.Active);

                // Contracts whose IDs appear in this stored list are excluded, both from the job
                // type query here and from enabledContracts below. "0" is the default list when
                // nothing is stored.
                var notContractIds = await _dbSettingService.GetIDList("Preferred Contracts", "0");
                // Job types are reached through active links to contracts that are not excluded.
                // Distinct removes job types linked to more than one contract before the job type
                // query.
                var contractJobTypes = await _contractJobTypeRepository.WhereAsync(cjt => !notContractIds.Contains(cjt.ContractID) && cjt.Status == (int)DatabaseValue.Status.Active);
                var jobTypeIDs = contractJobTypes.ConvertAll(cjt => cjt.JobTypeID).Distinct().ToList();
                var jobTypes = await _jobTypeRepository.WhereAsync(cjt => cjt.Status == (int)DatabaseValue.Status.Active && jobTypeIDs.Contains(cjt._id));
                var companies = await _companyRepository.WhereAsync(c => c.Status == (int)DatabaseValue.Status.Active);

                var jobTypesOnInspectionMap = new List<SettingsCheckBoxCellViewModel>();

                // Only top-level job types, those with no ParentJobTypeID, get a checkbox. Child
                // types are skipped.
                foreach (var jobType in jobTypes)
                {
                    if (!jobType.ParentJobTypeID.HasValue)
                    {
                        // The comparison ignores case and trailing spaces, so "Pothole " and
                        // "pothole" count as the same name. Each of the two then gets its company
                        // abbreviation appended to tell them apart.
                        var hasDuplicateName = jobTypes.Any(jt =>
                            jt._id != jobType._id
                            && jt.Name.ToLower().TrimEnd() == jobType.Name.ToLower().TrimEnd());

                        var name = jobType.Name;
                        if (hasDuplicateName)
                        {
                            // If no active company matches, the abbreviation is null and the
                            // concatenation produces the name followed by " ()".
                            var abbreviation = companies.Find(c => c._id == jobType.CompanyID)?.Abbreviation;
                            name = name + " (" + abbreviation + ")";
                        }

                        var cell = new SettingsCheckBoxCellViewModel(name, jobType._id);
                        // One stored flag per job type, keyed by its ID, for example
                        // ShowJobTypeOnInspectionMap_17. A missing key defaults to shown.
                        cell.Value = await _dbSettingService.GetBooleanValue($"ShowJobTypeOnInspectionMap_{jobType._id}", true);
                        // An ActivityType that is not in the five-entry map throws
                        // KeyNotFoundException here. The catch below then shows the "Unable to
                        // open" alert.
                        cell.SortOrder = _activityTypeSortOrder[(DatabaseValue.ActivityType)jobType.ActivityType];
                        jobTypesOnInspectionMap.Add(cell);
                    }
                }

                // OrderBy is a stable sort, so job types with the same activity type keep the
                // order in which the repository returned them.
                jobTypesOnInspectionMap = jobTypesOnInspectionMap.OrderBy(jt => jt.SortOrder).ToList();
                JobTypesOnInspectionMap = new MvxObservableCollection<SettingsCheckBoxCellViewModel>(jobTypesOnInspectionMap);

                // The view binds to groups. A non-empty list is wrapped in one unnamed, expanded
                // group, and an empty list gives an empty group collection.
                if (!JobTypesOnInspectionMap.IsNullOrEmpty())
                {
                    JobTypeGroupList = new MvxObservableCollection<ISettingsCheckBoxGroupViewModel>
                    {
                        new SettingsCheckBoxGroupViewModel
                        {
                            AllSettings = JobTypesOnInspectionMap.ToList(),
                            GroupName = null,
                            Expanded = true
                        }
                    };
                }
                else
                {
                    JobTypeGroupList = new MvxObservableCollection<ISettingsCheckBoxGroupViewModel>();
                }

                InspectionDefaultJobsToSameAsset = await _dbSettingService.GetBooleanValue("Default job's asset to inspection's asset", true);

                // A stored null becomes 0 through GetValueOrDefault, the same value as the default
                // passed in.
                var mapsApp = await _dbSettingService.GetIntValue("MapsAppForDirections", 0);
                MapsAppForDirections = mapsApp.GetValueOrDefault();

                // Matches the stored number against the enumeration values. If none matches,
                // SelectedSurveillanceOption becomes null, and Save then writes "0".
                var surveillanceOption = await _dbSettingService.GetIntValue("Prompt Surveillance On Job Save", 0);
                SelectedSurveillanceOption = SurveillanceOptionList.Find(s => s.Value == surveillanceOption);

                AssetBarcodeEnabled = await _dbSettingService.GetBooleanValue("Asset Barcode Enabled", false);

                // Both the list and the contract links below are kept in fields. SaveCommandAction
                // uses _allResourceTypes to find other types that share a name.
                _allResourceTypes = await _assetTypeService.Repository
                    .WhereAsync(at => at.Category == (int)DatabaseValue.AssetTypeCategory.Resource && at.Status == (int)DatabaseValue.Status.Active);

                var resourceAssetTypeIDs = _allResourceTypes.ConvertAll(at => at._id);
                _allContractResourceTypes = await _contractAssetTypeRepository.WhereAsync(cat => resourceAssetTypeIDs.Contains(cat.AssetTypeID) && cat.Status == (int)DatabaseValue.Status.Active);

                // The same exclusion list used for job types also limits which contracts make
                // resource and timesheet types eligible.
                var enabledContracts = _allContracts.Where(c => !notContractIds.Contains(c._id)).ToList();

                // Order matters. GetResourceTypesForTimesheets renames duplicate-named types in
                // place, and both setups below read those renamed names and the filtered list it
                // returns.
                var resourceTypesForTimesheets = await GetResourceTypesForTimesheets(companies, enabledContracts);
                await SetupTimesheetCard(resourceTypesForTimesheets, enabledContracts);
                await SetupSavedResourceTypes(resourceTypesForTimesheets);

                // The base call is only reached when every step above succeeds. After a failure it
                // is skipped.
                base.ViewAppearing();
            }
            catch (Exception ex)
            {
                // The lists built above may be left partly filled or null after a failure, which
                // is why the alert tells the user to reopen settings.
                await _logService.AddLog(LogLevel.Critical, "UserPreferenceViewModel", "Unable to open settings.", ex, null);
                _userDialogService.Alert("An error occurred whilst opening your settings, please close settings and reopen to try again.", "Unable to open");
            }
        }

        /// <summary>
        /// Opens a time picker preset to the current value. The setter runs only when the user
        /// confirms, so cancelling leaves the time unchanged.
        /// </summary>
        private async Task PickTime(TimeSpan? selectedTime, Action<TimeSpan?> setter)
        {
            var result = await _userDialogService.TimePromptAsync(new TimePromptConfig { SelectedTime = selectedTime });
            if (result.Ok)
            {
                setter.Invoke(result.SelectedTime);
            }
        }

        /// <summary>
        /// Closes without saving. Changes to properties are lost, except for the automatic document
        /// download flag, which ToggleDownloadDocumentsAutomatically has already written to the
        /// settings service.
        /// </summary>
        public async Task CloseCommandAction()
        {
            await _navigationService.Close(this);
        }

        /// <summary>
        /// Writes every preference back, then closes the screen. The saves run one after another,
        /// so an exception part way through keeps the saves already done, skips the rest, and
        /// leaves the screen open behind an alert.
        /// </summary>
        private async Task SaveCommandAction()
        {
            try
            {
                // Only checkboxes whose HasChanged is set are sent. Unchanged resource types are
                // left as they are in the stored list.
                var changedResourceTypes = ResourceTypesForPrefill
                    .Where(x => x.HasChanged)
                    .Select(x => new SettingModel { Text = x.Text, Value = x.Value, RecordId = x.Id })
                    .ToList();

                // A changed choice is copied to every other resource type with exactly the same
                // name. Duplicate names were already suffixed in place with the company name by
                // GetResourceTypesForTimesheets, so this compares against those suffixed names. A
                // choice made on one entry then applies to all same-named types, including ones
                // not shown in the list.
                var sameNamedResourceTypes = new List<SettingModel>();
                foreach (var changedAssetType in changedResourceTypes)
                {
                    var matchingTypes = _allResourceTypes.Where(pointType =>
                        pointType.Name == changedAssetType.Text && pointType._id != changedAssetType.RecordId);

                    sameNamedResourceTypes.AddRange(matchingTypes.Select(pointType => new SettingModel
                    {
                        Text = changedAssetType.Text,
                        Value = changedAssetType.Value,
                        RecordId = pointType._id
                    }));
                }

                changedResourceTypes.AddRange(sameNamedResourceTypes);
                // The list is saved under the same key that SetupSavedResourceTypes reads the
                // checked IDs from.
                await _dbSettingService.SaveSettingList("Save Resource Asset Types", changedResourceTypes);

                // Booleans are stored as DatabaseValue.TrueString or FalseString, under the same
                // keys Initialize and ViewAppearing read them from.
                await _dbSettingService.Save("Enable Create Next Job", EnableCreateNextJob ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingService.Save("Pre Fill Job Activity", ActivityCheck ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingService.Save("Pre Fill Job Location", LocationCheck ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingService.Save("Pre Fill Job Tasks", PrefillJobTasks ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingService.Save("Add Jobs From Any Asset Type", AddJobsFromAnyAssetType ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingService.Save("Show Inspection Map on Start", InspectionShowMap ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingService.Save("Remember Job Assigned User", RememberJobAssignedUser ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingService.Save("Save Photos To Camera Roll", SavePhotosToCameraRoll ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingService.Save("Prompt To Take Multiple Photos", PromptToTakeMultiplePhotos ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingService.Save("Use Default Contract For Jobs", JobsUseDefaultContract ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingService.Save("Use Default Contract For Inspections", InspectionsUseDefaultContract ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingService.Save("Default job's asset to inspection's asset", InspectionDefaultJobsToSameAsset ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingService.Save("Count Completed ETS", EtsCountComplete ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingService.Save("No Action Completed Count", NoActionCompletedCount ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingService.Save("Overdue Scheduled Job Count", OverdueScheduledJobCount ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingService.Save("Overdue Scheduled Inspection Count", OverdueScheduledInspectionCount ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingService.Save("Dashboard Job Counts Filtered By User", DashJobCountsFilteredByUser ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingService.Save("Dashboard Inspection Counts Filtered By User", DashInspectionCountsFilteredByUser ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingService.Save("Sync When Data Updated", SyncWhenDataUpdated ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingService.Save("Sync When Browsing Lists", SyncWhenBrowsingLists ? DatabaseValue.TrueString : DatabaseValue.FalseString);

                // Stored in the settings service, separately from the settings store, and the same
                // value ToggleDownloadDocumentsAutomatically already wrote when the user toggled
                // it.
                _settingsService.DownloadDocumentsAutomatically = DownloadDocumentsAutomatically;
                // Saved as the plain byte count. Initialize reads it back with GetIntValue.
                await _dbSettingService.Save("Maximum Automatic Downloadable Document Size", MaxAutoDownloadDocumentSize.ToString());

                await _dbSettingService.Save("Asset Barcode Enabled", AssetBarcodeEnabled ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingService.Save("Combine route inspections on map", CombineRouteInspections ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingService.Save("MapsAppForDirections", MapsAppForDirections.ToString());

                // Every job type is saved, changed or not, one key per job type ID. These are the
                // keys ViewAppearing reads the checkbox values from.
                foreach (var jobType in JobTypesOnInspectionMap)
                {
                    await _dbSettingService.Save($"ShowJobTypeOnInspectionMap_{jobType.Id}", jobType.Value ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                }

                // A cleared time removes the key instead of saving an empty value. Initialize then
                // finds nothing and leaves ShiftStart null.
                if (!ShiftStart.HasValue)
                {
                    await _dbSettingService.DeleteValue("ShiftStart");
                }
                else
                {
                    // Saves hours and minutes with a literal colon, for example 08:30. This is a
                    // form TimeSpan.TryParse in Initialize reads back.
                    await _dbSettingService.Save("ShiftStart", ShiftStart.Value.ToString("hh\\:mm"));
                }

                if (!ShiftEnd.HasValue)
                {
                    await _dbSettingService.DeleteValue("ShiftEnd");
                }
                else
                {
                    await _dbSettingService.Save("ShiftEnd", ShiftEnd.Value.ToString("hh\\:mm"));
                }

                // "0" is saved when no option is selected. ViewAppearing uses the same value as
                // its default.
                var surveillanceValue = 0.ToString();
                if (SelectedSurveillanceOption != null)
                {
                    surveillanceValue = SelectedSurveillanceOption.Value.ToString();
                }
                await _dbSettingService.Save("Prompt Surveillance On Job Save", surveillanceValue);

                await _dbSettingService.Save("Show Timesheet Card on Dashboard", ShowTimesheetCardOnDashboard ? DatabaseValue.TrueString : DatabaseValue.FalseString);

                // As with resource types, only changed timesheet checkboxes are sent. Their IDs
                // are the timesheet type IDs that SetupTimesheetCard reads back as checked.
                var changedTimesheetTypes = TimesheetTypesForTimesheetCard
                    .Where(x => x.HasChanged)
                    .Select(x => new SettingModel { Text = x.Text, Value = x.Value, RecordId = x.Id })
                    .ToList();
                await _dbSettingService.SaveSettingList("Timesheet Types for Timesheet Card", changedTimesheetTypes);

                // Reached only after every save above has succeeded.
                await _navigationService.Close(this);
            }
            catch (Exception ex)
            {
                // Logs the exception and keeps the screen open so the user can retry.
                await _logService.AddLog(LogLevel.Critical, "UserPreferenceViewModel", "Unable to save settings.", ex, null);
                _userDialogService.Alert("An error occurred whilst saving your settings, please close settings and reopen to try again.", "Unable to save");
            }
        }

        /// <summary>
        /// Returns the resource asset types the user may add to a timesheet. A type qualifies when
        /// the permission check for its company passes and it has at least one active link to an
        /// enabled contract. Types sharing an exact name are renamed in place with their company
        /// name.
        /// </summary>
        private async Task<List<AssetType>> GetResourceTypesForTimesheets(List<Company> companies, List<Contract> contracts)
        {
            // Grouping uses the exact name, so it is case-sensitive, unlike the job type duplicate
            // check in ViewAppearing.
            var groupedByName = _allResourceTypes.GroupBy(assetType => assetType.Name);
            var assetTypeList = new List<AssetType>();
            var contractIDs = contracts.ConvertAll(c => c._id);

            foreach (var group in groupedByName)
            {
                var groupTypes = group.ToList();

                // Groups of two or more are renamed even when some members fail the filter. A
                // group always has at least one member, so the count-one branch handles every
                // remaining case.
                if (groupTypes.Count > 1)
                {
                    foreach (var assetType in groupTypes)
                    {
                        var company = companies.Find(c => c._id == assetType.CompanyID);
                        // Changes the shared AssetType object held in _allResourceTypes. For
                        // example, two "Generator" types from companies named North and South
                        // become "Generator (North)" and "Generator (South)". A missing company or
                        // company name leaves the name as it is.
                        assetType.Name = assetType.Name + (company?.Name == null ? string.Empty : " (" + company.Name + ")");

                        // Checks the "Device - Add to Timesheet" permission for this asset type's
                        // company. A null CompanyID is checked as company 0.
                        var allowed = await _permissionsService.IsCompanyAndUserAllowed(
                            assetType.CompanyID.GetValueOrDefault(), null, null, "Device - Add to Timesheet", true, false, "AssetType", assetType._id);
                        // Needs at least one active link between this type and a contract that has
                        // not been excluded.
                        var contractAssetTypes = _allContractResourceTypes.Where(cat => contractIDs.Contains(cat.ContractID) && cat.AssetTypeID == assetType._id);

                        if (allowed && !contractAssetTypes.IsNullOrEmpty())
                        {
                            assetTypeList.Add(assetType);
                        }
                    }
                }
                else if (groupTypes.Count == 1)
                {
                    // The single member of the group. No rename is needed because its name is
                    // unique.
                    var assetType = group.ElementAt(0);

                    var allowed = await _permissionsService.IsCompanyAndUserAllowed(
                        assetType.CompanyID.GetValueOrDefault(), null, null, "Device - Add to Timesheet", true, false, "AssetType", assetType._id);
                    var contractAssetTypes = _allContractResourceTypes.Where(cat => contractIDs.Contains(cat.ContractID) && cat.AssetTypeID == assetType._id);

                    if (allowed && !contractAssetTypes.IsNullOrEmpty())
                    {
                        assetTypeList.Add(assetType);
                    }
                }
            }

            // Keeps grouping order, which follows the first appearance of each name in
            // _allResourceTypes.
            return assetTypeList;
        }

        /// <summary>
        /// Builds the timesheet type checkboxes. Contract settings name which timesheet types each
        /// enabled contract displays, and each type is checked when its ID is in the stored card
        /// list.
        /// </summary>
        private async Task SetupTimesheetCard(List<AssetType> resourceTypes, List<Contract> enabledContracts)
        {
            List<Company> companies;
            var resourceTypeIds = resourceTypes.Select(at => (int?)at._id).ToList();

            // "-1" is the default list when nothing is stored, so no timesheet type is checked.
            var typesForCard = await _dbSettingService.GetIDList("Timesheet Types for Timesheet Card", "-1");
            var enabledContractIds = enabledContracts.Select(c => c._id).ToList();

            // Loads every active setting whose name starts with "TimesheetType" on the enabled
            // contracts.
            var contractSettings = await _contractSettingRepository.WhereAsync(cs =>
                enabledContractIds.Contains(cs.ContractID) && cs.Status == (int)DatabaseValue.Status.Active && cs.Name.StartsWith("TimesheetType"));

            // Drops settings whose value is 0 or does not parse as an integer. For example,
            // TimesheetType_42_Display with value "1" stays, and the same setting with "0" is
            // removed.
            contractSettings = contractSettings
                .Where(cs => int.TryParse(cs.Value, out var value) && value != 0)
                .ToList();

            // Takes the ID out of the setting name by removing the "TimesheetType_" prefix and the
            // "_Display" suffix, so TimesheetType_42_Display gives 42. Names that do not parse map
            // to 0 and are dropped.
            var timesheetTypeIds = contractSettings
                .Select(cs => int.TryParse(cs.Name.Replace("TimesheetType_", "").Replace("_Display", ""), out var id) ? id : 0)
                .Where(id => id != 0)
                .ToList();

            // A timesheet type must be listed by a contract setting and must either have no asset
            // type or use one of the allowed resource types. The Type filter removes those whose
            // Type is 2.
            var timesheetTypes = await _timesheetTypeRepository.WhereAsync(tt =>
                timesheetTypeIds.Contains(tt._id)
                && (tt.AssetTypeID == null || resourceTypeIds.Contains(tt.AssetTypeID))
                && tt.Type != 2);

            // Companies are loaded only when the timesheet types span more than one company. That
            // is also the only case in which the name suffix below can apply.
            if (timesheetTypes.Select(tt => tt.CompanyID).Distinct().Count() > 1)
            {
                var companyIds = timesheetTypes.Select(tt => tt.CompanyID).Distinct().ToList();
                companies = await _companyRepository.WhereAsync(c => companyIds.Contains(c._id));
            }
            else
            {
                companies = new List<Company>();
            }

            // Sorted by name. A type gets its company abbreviation appended only when another type
            // has the same name but a different company. The checked state is passed as 1 or 0
            // through Convert.ToInt32 of the list membership test.
            var cells = timesheetTypes
                .OrderBy(tt => tt.Name)
                .Select(tt => new SettingsCheckBoxCellViewModel(
                    tt.Name + (timesheetTypes.Any(ttOther => ttOther.Name == tt.Name && ttOther.CompanyID != tt.CompanyID)
                        ? " (" + companies.FirstOrDefault(c => c._id == tt.CompanyID)?.Abbreviation + ")"
                        : ""),
                    Convert.ToInt32(typesForCard.Contains(tt._id)),
                    null,
                    tt._id))
                .ToList();

            // As with the other lists, the view gets one expanded unnamed group, or an empty group
            // collection when there are no cells.
            TimesheetTypesForTimesheetCard = new MvxObservableCollection<SettingsCheckBoxCellViewModel>(cells);

            if (!TimesheetTypesForTimesheetCard.IsNullOrEmpty())
            {
                TimesheetTypeGroupsForTimesheetCard = new MvxObservableCollection<ISettingsCheckBoxGroupViewModel>
                {
                    new SettingsCheckBoxGroupViewModel
                    {
                        AllSettings = TimesheetTypesForTimesheetCard.ToList(),
                        GroupName = null,
                        Expanded = true
                    }
                };
            }
            else
            {
                TimesheetTypeGroupsForTimesheetCard = new MvxObservableCollection<ISettingsCheckBoxGroupViewModel>();
                // With no timesheet types to pick, the dashboard timesheet card option is
                // disabled. It is never switched back on while this view model lives.
                CanShowTimesheetCardOnDashboard = false;
            }
        }

        /// <summary>
        /// Builds the resource type checkboxes from the filtered, possibly renamed list. Each type
        /// is checked when its ID is in the stored "Save Resource Asset Types" list.
        /// </summary>
        private async Task SetupSavedResourceTypes(List<AssetType> resourceTypes)
        {
            // "-1" is the default list when nothing is stored, so no resource type starts checked.
            var savingResourceAssets = await _dbSettingService.GetIDList("Save Resource Asset Types", "-1");

            // Uses the same constructor form as the timesheet cells: display name, 1 or 0 for
            // checked, and the asset type ID that SaveCommandAction saves as RecordId.
            var cells = resourceTypes
                .Select(x => new SettingsCheckBoxCellViewModel(x.Name, Convert.ToInt32(savingResourceAssets.Contains(x._id)), null, x._id))
                .ToList();

            ResourceTypesForPrefill = new MvxObservableCollection<SettingsCheckBoxCellViewModel>(cells);

            // The group setter below also raises HasResourceAssetTypes, so the view's visibility
            // binding updates.
            if (!ResourceTypesForPrefill.IsNullOrEmpty())
            {
                ResourceGroupsForPrefill = new MvxObservableCollection<ISettingsCheckBoxGroupViewModel>
                {
                    new SettingsCheckBoxGroupViewModel
                    {
                        AllSettings = ResourceTypesForPrefill.ToList(),
                        GroupName = null,
                        Expanded = true
                    }
                };
            }
            else
            {
                ResourceGroupsForPrefill = new MvxObservableCollection<ISettingsCheckBoxGroupViewModel>();
            }
        }

        public bool EnableCreateNextJob
        {
            get => _enableCreateNextJob;
            set => SetProperty(ref _enableCreateNextJob, value);
        }

        public bool ActivityCheck
        {
            get => _activityCheck;
            set => SetProperty(ref _activityCheck, value);
        }

        public bool LocationCheck
        {
            get => _locationCheck;
            set => SetProperty(ref _locationCheck, value);
        }

        public bool PrefillJobTasks
        {
            get => _prefillJobTasks;
            set => SetProperty(ref _prefillJobTasks, value);
        }

        public bool AddJobsFromAnyAssetType
        {
            get => _addJobsFromAnyAssetType;
            set => SetProperty(ref _addJobsFromAnyAssetType, value);
        }

        /// <summary>
        /// Fixed label text, not taken from the terminology service.
        /// </summary>
        public string JobsFromAnyAssetTypeSettingTitle => "Skip initial Asset Type selection when creating new Jobs";

        public bool InspectionShowMap
        {
            get => _inspectionShowMap;
            set => SetProperty(ref _inspectionShowMap, value);
        }

        public MvxObservableCollection<SettingsCheckBoxCellViewModel> JobTypesOnInspectionMap
        {
            get => _jobTypesOnInspectionMap;
            set => SetProperty(ref _jobTypesOnInspectionMap, value);
        }

        public MvxObservableCollection<ISettingsCheckBoxGroupViewModel> JobTypeGroupList
        {
            get => _jobTypeGroupList;
            set => SetProperty(ref _jobTypeGroupList, value);
        }

        public bool InspectionDefaultJobsToSameAsset
        {
            get => _inspectionDefaultJobsToSameAsset;
            set => SetProperty(ref _inspectionDefaultJobsToSameAsset, value);
        }

        public string InspectionsDefaultJobsToSameAssetText
        {
            get => _inspectionsDefaultJobsToSameAssetText;
            set => SetProperty(ref _inspectionsDefaultJobsToSameAssetText, value);
        }

        /// <summary>
        /// Resolves the terminology service from the container on every read, instead of using the
        /// injected _termService.
        /// </summary>
        public string SurveillanceTitle => Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Surveillance);

        /// <summary>
        /// The setter also raises SurveillanceOptions, because that array is built from this list
        /// on each read.
        /// </summary>
        public List<EnumerationModel> SurveillanceOptionList
        {
            get => _surveillanceOptions;
            private set
            {
                SetProperty(ref _surveillanceOptions, value);
                RaisePropertyChanged(() => SurveillanceOptions);
            }
        }

        /// <summary>
        /// A new array is built on every read. It throws if read before Initialize has set the
        /// list.
        /// </summary>
        public EnumerationModel[] SurveillanceOptions => SurveillanceOptionList.ToArray();

        /// <summary>
        /// A new command instance is created on every read. It routes a picked option into
        /// SelectedSurveillanceOption.
        /// </summary>
        public ICommand SurveillanceOptionSelectedCommand => new MvxAsyncCommand<EnumerationModel>(SurveillanceOptionSelected);

        /// <summary>
        /// Runs synchronously despite the Task signature. It only records the choice, which Save
        /// writes as the option's Value.
        /// </summary>
        public async Task SurveillanceOptionSelected(EnumerationModel option)
        {
            SelectedSurveillanceOption = option;
        }

        public EnumerationModel SelectedSurveillanceOption
        {
            get => _selectedSurveillanceOption;
            private set => SetProperty(ref _selectedSurveillanceOption, value);
        }

        public bool EtsVisible
        {
            get => _etsVisible;
            private set => SetProperty(ref _etsVisible, value);
        }

        /// <summary>
        /// Also raises EtsCountCompleteTitle, whose text includes this term.
        /// </summary>
        public string EtsTerm
        {
            get => _etsTerm;
            private set
            {
                SetProperty(ref _etsTerm, value);
                RaisePropertyChanged(() => EtsCountCompleteTitle);
            }
        }

        public bool EtsCountComplete
        {
            get => _etsCountComplete;
            set => SetProperty(ref _etsCountComplete, value);
        }

        public bool NoActionCompletedCount
        {
            get => _noActionCompletedCount;
            set => SetProperty(ref _noActionCompletedCount, value);
        }

        public bool OverdueScheduledJobCount
        {
            get => _overdueScheduledJobCount;
            set => SetProperty(ref _overdueScheduledJobCount, value);
        }

        public bool OverdueScheduledInspectionCount
        {
            get => _overdueScheduledInspectionCount;
            set => SetProperty(ref _overdueScheduledInspectionCount, value);
        }

        public bool DashJobCountsFilteredByUser
        {
            get => _dashJobCountsFilteredByUser;
            set => SetProperty(ref _dashJobCountsFilteredByUser, value);
        }

        public bool DashInspectionCountsFilteredByUser
        {
            get => _dashInspectionCountsFilteredByUser;
            set => SetProperty(ref _dashInspectionCountsFilteredByUser, value);
        }

        public bool CombineRouteInspections
        {
            get => _combineRouteInspections;
            set => SetProperty(ref _combineRouteInspections, value);
        }

        public int MapsAppForDirections
        {
            get => _mapsAppForDirections;
            set => SetProperty(ref _mapsAppForDirections, value);
        }

        /// <summary>
        /// Built from the terminology term, for example "Include completed ETS jobs in the
        /// dashboard count" when the term is "ETS".
        /// </summary>
        public string EtsCountCompleteTitle => "Include completed " + EtsTerm + " jobs in the dashboard count";

        public bool CanShowTimesheetCardOnDashboard
        {
            get => _canShowTimesheetCardOnDashboard;
            set => SetProperty(ref _canShowTimesheetCardOnDashboard, value);
        }

        public bool ShowTimesheetCardOnDashboard
        {
            get => _showTimesheetCardOnDashboard;
            set => SetProperty(ref _showTimesheetCardOnDashboard, value);
        }

        public MvxObservableCollection<SettingsCheckBoxCellViewModel> TimesheetTypesForTimesheetCard
        {
            get => _timesheetTypesForTimesheetCard;
            set => SetProperty(ref _timesheetTypesForTimesheetCard, value);
        }

        /// <summary>
        /// Also raises HasResourceAssetTypes, although that property reads
        /// ResourceGroupsForPrefill, not this collection.
        /// </summary>
        public MvxObservableCollection<ISettingsCheckBoxGroupViewModel> TimesheetTypeGroupsForTimesheetCard
        {
            get => _timesheetTypeGroupsForTimesheetCard;
            set
            {
                SetProperty(ref _timesheetTypeGroupsForTimesheetCard, value);
                RaisePropertyChanged(() => HasResourceAssetTypes);
            }
        }

        public MvxObservableCollection<SettingsCheckBoxCellViewModel> ResourceTypesForPrefill
        {
            get => _resourceTypesForPrefill;
            set => SetProperty(ref _resourceTypesForPrefill, value);
        }

        /// <summary>
        /// Raising HasResourceAssetTypes here keeps the resource section's visibility in step with
        /// this group collection.
        /// </summary>
        public MvxObservableCollection<ISettingsCheckBoxGroupViewModel> ResourceGroupsForPrefill
        {
            get => _resourceGroupsForPrefill;
            set
            {
                SetProperty(ref _resourceGroupsForPrefill, value);
                RaisePropertyChanged(() => HasResourceAssetTypes);
            }
        }

        public string EnableAssetBarcodeTitle => "Enable scanning barcodes on Assets";

        public bool AssetBarcodeEnabled
        {
            get => _assetBarcodeEnabled;
            set => SetProperty(ref _assetBarcodeEnabled, value);
        }

        public bool SyncWhenDataUpdated
        {
            get => _syncWhenDataUpdated;
            set => SetProperty(ref _syncWhenDataUpdated, value);
        }

        public bool SyncWhenBrowsingLists
        {
            get => _syncWhenBrowsingLists;
            set => SetProperty(ref _syncWhenBrowsingLists, value);
        }

        public bool DownloadDocumentsAutomatically
        {
            get => _downloadDocumentsAutomatically;
            set => SetProperty(ref _downloadDocumentsAutomatically, value);
        }

        /// <summary>
        /// Also raises MaximumDocumentSizeLabelText, so the label follows changes to the byte
        /// count.
        /// </summary>
        public long MaxAutoDownloadDocumentSize
        {
            get => _maxAutoDownloadDocumentSize;
            set
            {
                SetProperty(ref _maxAutoDownloadDocumentSize, value);
                RaisePropertyChanged(() => MaximumDocumentSizeLabelText);
            }
        }

        public string MaximumDocumentSizeLabelText
        {
            get
            {
                // Bytes to megabytes with at most one decimal place. 5242880 gives "5MB" and
                // 1572864 gives "1.5MB".
                var sizeInMB = _maxAutoDownloadDocumentSize / (1024f * 1024f);
                return string.Format("{0:0.#}MB", sizeInMB);
            }
        }

        public bool RememberJobAssignedUser
        {
            get => _rememberJobAssignedUser;
            set => SetProperty(ref _rememberJobAssignedUser, value);
        }

        public bool SavePhotosToCameraRoll
        {
            get => _savePhotosToCameraRoll;
            set => SetProperty(ref _savePhotosToCameraRoll, value);
        }

        public bool PromptToTakeMultiplePhotos
        {
            get => _promptToTakeMultiplePhotos;
            set => SetProperty(ref _promptToTakeMultiplePhotos, value);
        }

        public string JobsUseDefaultContractDescription
        {
            get => _jobsUseDefaultContractDescription;
            set => SetProperty(ref _jobsUseDefaultContractDescription, value);
        }

        public bool JobsUseDefaultContract
        {
            get => _jobsUseDefaultContract;
            set => SetProperty(ref _jobsUseDefaultContract, value);
        }

        public string InspectionsUseDefaultContractDescription
        {
            get => _inspectionsUseDefaultContractDescription;
            set => SetProperty(ref _inspectionsUseDefaultContractDescription, value);
        }

        public bool InspectionsUseDefaultContract
        {
            get => _inspectionsUseDefaultContract;
            set => SetProperty(ref _inspectionsUseDefaultContract, value);
        }

        /// <summary>
        /// True when the resource group collection is non-null and has a group.
        /// SetupSavedResourceTypes only adds that group when at least one resource type exists.
        /// </summary>
        public bool HasResourceAssetTypes => !ResourceGroupsForPrefill.IsNullOrEmpty();

        /// <summary>
        /// Also raises ShiftStartString so the displayed time updates after a pick.
        /// </summary>
        public TimeSpan? ShiftStart
        {
            get => _shiftStart;
            set
            {
                SetProperty(ref _shiftStart, value);
                RaisePropertyChanged(() => ShiftStartString);
            }
        }

        /// <summary>
        /// Only hours and minutes are placed on a fixed date so the company time format can render
        /// them. Without a value the text is "not set".
        /// </summary>
        public string ShiftStartString
        {
            get
            {
                if (_shiftStart.HasValue)
                {
                    return new DateTime(2021, 1, 1, _shiftStart.Value.Hours, _shiftStart.Value.Minutes, 0).ToString(CompanySettings.TimeFormat);
                }
                return "not set";
            }
        }

        public TimeSpan? ShiftEnd
        {
            get => _shiftEnd;
            set
            {
                SetProperty(ref _shiftEnd, value);
                RaisePropertyChanged(() => ShiftEndString);
            }
        }

        public string ShiftEndString
        {
            get
            {
                if (_shiftEnd.HasValue)
                {
                    return new DateTime(2021, 1, 1, _shiftEnd.Value.Hours, _shiftEnd.Value.Minutes, 0).ToString(CompanySettings.TimeFormat);
                }
                return "not set";
            }
        }

        /// <summary>
        /// Adds up the byte length of every non-hidden file under the directory, recursing into
        /// every subdirectory. Any exception at one level makes that level count as 0, so an
        /// unreadable subfolder adds nothing while its siblings still count.
        /// </summary>
        public static long GetDirectorySize(string directory)
        {
            try
            {
                var directoryInfo = new DirectoryInfo(directory);
                long size = 0;

                foreach (var file in directoryInfo.GetFiles())
                {
                    // Hidden files are skipped, but subdirectories are walked whatever their
                    // attributes.
                    if (!file.Attributes.HasFlag(FileAttributes.Hidden))
                    {
                        size += file.Length;
                    }
                }

                foreach (var subDirectory in directoryInfo.GetDirectories())
                {
                    size += GetDirectorySize(subDirectory.FullName);
                }

                return size;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Handles the automatic download switch by acting on the current value. When it is on, it
        /// offers to delete local documents and turns it off. When it is off, it confirms the
        /// download size, downloads everything, and turns it on. The result is written straight to
        /// the settings service, not held for Save.
        /// </summary>
        private async Task ToggleDownloadDocumentsAutomatically()
        {
            if (DownloadDocumentsAutomatically)
            {
                var directorySize = GetDirectorySize(Mvx.IoCProvider.Resolve<IFileService>().DocumentsFolder);
                // Bytes to gigabytes, switching to megabytes under 1. For example, 524288000 bytes
                // is about 0.49GB, so the dialog shows 500MB.
                float? size = directorySize / (1024f * 1024f * 1024f);
                var unit = "GB";

                if (size < 1f)
                {
                    size = size * 1024;
                    unit = "MB";
                }

                // The removal prompt is skipped when the folder is empty or could not be measured,
                // because GetDirectorySize then returns 0.
                var removeDocuments = directorySize > 0;
                if (removeDocuments)
                {
                    removeDocuments = await _userDialogService.ConfirmAsync(
                        string.Format("Do you want to remove all documents from the device? This will free up {0:0.#}{1}.", size, unit),
                        null, "Yes", "No");
                }

                if (removeDocuments)
                {
                    // Clears all local files under a loading dialog. The switch below is turned
                    // off whether or not the user chose to remove documents.
                    using (_userDialogService.LoadingWithCatch("Removing Documents...", null, null, true, null))
                    {
                        await _cloudService.ClearAllLocalFiles();
                    }
                }

                DownloadDocumentsAutomatically = false;
                _settingsService.DownloadDocumentsAutomatically = DownloadDocumentsAutomatically;
            }
            else
            {
                // Used only in the confirmation text. The same byte limit is passed to the size
                // query and to the download.
                var maxSizeMB = MaxAutoDownloadDocumentSize / (1024f * 1024f);
                var totalSize = await _cloudService.GetTotalSizeToDownload(MaxAutoDownloadDocumentSize);

                // A null total ends the toggle without a prompt, and automatic download stays off.
                if (!totalSize.HasValue)
                {
                    return;
                }

                // Same unit choice as above. N0 in the message then rounds to whole units, so
                // 0.75GB shows as 768MB.
                float? size = totalSize.Value / (1024f * 1024f * 1024f);
                var unit = "GB";

                if (size < 1f)
                {
                    size = size * 1024;
                    unit = "MB";
                }

                var confirmed = await _userDialogService.ConfirmAsync(
                    string.Format("This will download all documents larger than {0:0.#}MB to the device, approximately {1:N0}{2} of Data. Are you sure?", maxSizeMB, size, unit),
                    null, "Yes", "No");

                if (confirmed)
                {
                    // A new token source for each download, so a cancel from an earlier run does
                    // not affect this one.
                    _downloadDocumentsCancellationToken = new CancellationTokenSource();

                    // Cancelling the progress dialog runs CancelDownloadDocuments, which cancels
                    // the download and removes local files.
                    using (var progress = _userDialogService.Progress("Downloading Documents...", async () => await CancelDownloadDocuments(), null, true, null))
                    {
                        var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                        await _cloudService.DownloadAllFiles(fullSyncService.LastUsedHost, MaxAutoDownloadDocumentSize, bytesProgress =>
                        {
                            lock (_progressLock)
                            {
                                // Turns downloaded bytes into a percentage of the total measured
                                // earlier. For example, 250MB of 1000MB sets 25.
                                var fraction = (float)bytesProgress.Value / totalSize.Value;
                                progress.PercentComplete = (int)(fraction * 100f);
                            }
                        }, _downloadDocumentsCancellationToken);

                        // Reached only when DownloadAllFiles returns normally. If it throws, the
                        // flag stays off and the exception leaves the command.
                        DownloadDocumentsAutomatically = true;
                        _settingsService.DownloadDocumentsAutomatically = DownloadDocumentsAutomatically;
                    }
                }
            }
        }

        /// <summary>
        /// Each command property returns a new command instance on every read.
        /// </summary>
        public ICommand CloseCommand => new MvxAsyncCommand(CloseCommandAction);

        public ICommand SaveCommand => new MvxAsyncCommand(SaveCommandAction);

        /// <summary>
        /// Each toggle command flips its property in memory only. Nothing is stored until
        /// SaveCommand runs.
        /// </summary>
        public ICommand EnableCreateNextJobCommand => new MvxCommand(() => EnableCreateNextJob = !EnableCreateNextJob);

        public ICommand ActivityCheckCommand => new MvxCommand(() => ActivityCheck = !ActivityCheck);

        public ICommand LocationCheckCommand => new MvxCommand(() => LocationCheck = !LocationCheck);

        public ICommand PrefillJobTasksCommand => new MvxCommand(() => PrefillJobTasks = !PrefillJobTasks);

        public ICommand AddJobsFromAnyAssetTypeCommand => new MvxCommand(() => AddJobsFromAnyAssetType = !AddJobsFromAnyAssetType);

        public ICommand InspectionShowMapCommand => new MvxCommand(() => InspectionShowMap = !InspectionShowMap);

        public ICommand InspectionDefaultJobsToSameAssetCommand => new MvxCommand(() => InspectionDefaultJobsToSameAsset = !InspectionDefaultJobsToSameAsset);

        public ICommand EtsCountCompleteCommand => new MvxCommand(() => EtsCountComplete = !EtsCountComplete);

        public ICommand NoActionCompletedCountCommand => new MvxCommand(() => NoActionCompletedCount = !NoActionCompletedCount);

        public ICommand OverdueScheduledJobCountCommand => new MvxCommand(() => OverdueScheduledJobCount = !OverdueScheduledJobCount);

        public ICommand OverdueScheduledInspectionCountCommand => new MvxCommand(() => OverdueScheduledInspectionCount = !OverdueScheduledInspectionCount);

        public ICommand DashJobCountsFilteredByUserCommand => new MvxCommand(() => DashJobCountsFilteredByUser = !DashJobCountsFilteredByUser);

        public ICommand DashInspectionCountsFilteredByUserCommand => new MvxCommand(() => DashInspectionCountsFilteredByUser = !DashInspectionCountsFilteredByUser);

        public ICommand SyncWhenDataUpdatedCommand => new MvxCommand(() => SyncWhenDataUpdated = !SyncWhenDataUpdated);

        public ICommand SyncWhenBrowsingListsCommand => new MvxCommand(() => SyncWhenBrowsingLists = !SyncWhenBrowsingLists);

        /// <summary>
        /// Unlike the other toggles, this one runs the download or removal flow and saves the new
        /// state straight away.
        /// </summary>
        public ICommand DownloadDocumentsAutomaticallyCommand => new MvxAsyncCommand(ToggleDownloadDocumentsAutomatically);

        public ICommand RememberJobAssignedUserCommand => new MvxCommand(() => RememberJobAssignedUser = !RememberJobAssignedUser);

        public ICommand JobsUseDefaultContractCommand => new MvxCommand(() => JobsUseDefaultContract = !JobsUseDefaultContract);

        public ICommand InspectionsUseDefaultContractCommand => new MvxCommand(() => InspectionsUseDefaultContract = !InspectionsUseDefaultContract);

        public ICommand SavePhotosToCameraRollCommand => new MvxCommand(() => SavePhotosToCameraRoll = !SavePhotosToCameraRoll);

        public ICommand PromptToTakeMultiplePhotosCommand => new MvxCommand(() => PromptToTakeMultiplePhotos = !PromptToTakeMultiplePhotos);

        /// <summary>
        /// The lambda gives PickTime a way to assign the picked value back through the property
        /// setter, which also refreshes the display text.
        /// </summary>
        public ICommand PickShiftStartCommand => new MvxAsyncCommand(() => PickTime(ShiftStart, time => ShiftStart = time));

        public ICommand PickShiftEndCommand => new MvxAsyncCommand(() => PickTime(ShiftEnd, time => ShiftEnd = time));

        public ICommand AssetBarcodeEnabledCommand => new MvxCommand(() => AssetBarcodeEnabled = !AssetBarcodeEnabled);

        public ICommand CombineRouteInspectionsCommand => new MvxCommand(() => CombineRouteInspections = !CombineRouteInspections);

        public ICommand ShowTimesheetCardOnDashboardCommand => new MvxCommand(() => ShowTimesheetCardOnDashboard = !ShowTimesheetCardOnDashboard);

        /// <summary>
        /// Called from the progress dialog's cancel action. It cancels any download in progress,
        /// then deletes every local file, including documents fetched before the cancel.
        /// </summary>
        private async Task CancelDownloadDocuments()
        {
            // The null-conditional skips the cancel when no download has started in this view
            // model.
            _downloadDocumentsCancellationToken?.Cancel();

            using (_userDialogService.LoadingWithCatch("Removing Documents...", null, null, true, null))
            {
                await _cloudService.ClearAllLocalFiles();
            }
        }
    }
}
