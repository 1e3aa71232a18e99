/*
 * Exposes the app's saved preferences as typed properties and per-ID accessors. Every read or
 * write goes straight to the injected ISettingsServiceImplementation through a fixed string key.
 * Scalar settings use one constant key each. Per-type settings build a key from a prefix, an
 * underscore and an ID, so each job type, asset type, inspection type or custom job filter gets
 * its own entry. Getters fall back to this class's default values when a key is absent, and the
 * reset methods write those same defaults both onto caller-supplied filter objects and into the
 * store. No value is cached here, so the store is the only shared state.
 */
using System;
using System.Collections.Generic;
using NormeTix.Data;
using NormeTix.Data.DataServices.AssetLocationAssets;
using NormeTix.Data.DataServices.InspectionList;
using NormeTix.Data.DataServices.JobList;

namespace NormeTix.Settings
{
    public class SettingsService : ISettingsService
    {
        /// <summary>
        /// Backing store for every setting. The class holds no copy of any value, so each property
        /// read asks the store again and sees the latest value written to it.
        /// </summary>
        private readonly ISettingsServiceImplementation _settingsService;

        /// <summary>
        /// Storage keys for single-valued settings. Reads and writes look up exactly this text. If
        /// a constant's string value changes, entries saved under the old text are not found, and
        /// the getter returns its default.
        /// </summary>
        private const string IdEnvironment = "Environment";
        private const string IdDropboxPath = "DropboxPath";
        private const string IdUser = "id_User";
        private const string IdUserName = "id_UserName";
        private const string IdCompany = "id_Company";
        private const string IdDeviceLocked = "id_DeviceLocked";
        private const string IdStartedUserSwitching = "id_StartedUserSwitching";
        private const string IdRegisteredUserName = "id_RegisteredUserName";
        private const string IdRecentUserIDs = "id_RecentUserIDs";
        private const string IdDatabaseVersion = "DatabaseVersion";

        /// <summary>
        /// Key prefixes for per-job-type status flags. The accessors append an underscore and the
        /// job type ID, so the open flag for job type 12 is stored under ShowOpenJobsForJobType_12.
        /// </summary>
        private const string IdShowOpenJobsForJobType = "ShowOpenJobsForJobType";
        private const string IdShowSubmittedJobsForJobType = "ShowSubmittedJobsForJobType";
        private const string IdShowApprovedJobsForJobType = "ShowApprovedJobsForJobType";
        private const string IdShowFutureJobsForJobType = "ShowFutureJobsForJobType";
        private const string IdShowCompletedJobsForJobType = "ShowCompletedJobsForJobType";
        private const string IdShowNoActionJobsForJobType = "ShowNoActionJobsForJobType";
        private const string IdShowJobsPriorityLow = "ShowJobsPriorityLow";
        private const string IdShowJobsPriorityMedium = "ShowJobsPriorityMedium";
        private const string IdShowJobsPriorityHigh = "ShowJobsPriorityHigh";
        private const string IdShowJobsPriorityUrgent = "ShowJobsPriorityUrgent";
        private const string IdShowJobsAssignedToUserID = "ShowJobsAssignedToUserID";
        private const string IdShowJobsAssignedToUserIDSeparateFromRole = "ShowJobsAssignedToUserIDSeparateFromRole";
        private const string IdShowJobsAssignedToCompanyID = "ShowJobsAssignedToCompanyID";
        private const string IdShowJobsFlagged = "ShowJobsFlagged";
        /// <summary>
        /// The stored key text is DistanceFromMe, without the Job part that the constant name
        /// carries. Saved entries are found only under that exact text.
        /// </summary>
        private const string IdJobDistanceFromMe = "DistanceFromMe";
        private const string IdAssetDistanceFromMe = "AssetDistanceFromMe";
        private const string IdShowCapitalWorksOpen = "ShowCapitalWorksOpen";
        private const string IdShowCapitalWorksInProgress = "ShowCapitalWorksInProgress";
        private const string IdShowCapitalWorksCompleted = "ShowCapitalWorksCompleted";
        private const string IdEnableJobsAssignedToMe = "EnableJobsAssignedToMe";
        /// <summary>
        /// Workflow item code keys. Their stored text begins with Filter, and each holds a string
        /// that reads as null when unset.
        /// </summary>
        private const string IdJobsWorkflowItemCode = "FilterJobsWorkflowItemCode";
        private const string IdInspectionsWorkflowItemCode = "FilterInspectionsWorkflowItemCode";

        /// <summary>
        /// Sort-order keys, each holding an int that reads as 0 when unset. The key text for assets
        /// is IdAssetOrderBy, including the Id part.
        /// </summary>
        private const string IdJobOrderBy = "JobOrderBy";
        private const string IdInspectionOrderBy = "InspectionOrderBy";
        private const string IdAssetOrderBy = "IdAssetOrderBy";

        private const string IdAlertFilter = "AlertFilter";

        /// <summary>
        /// Keys for the job and inspection date field and duration choices. They hold enum values
        /// stored as nullable ints and read back with no default.
        /// </summary>
        private const string IdJobDateField = "JobDateField";
        private const string IdJobDateDuration = "JobDateDuration";
        private const string IdInspectionDateField = "InspectionDateField";
        private const string IdInspectionDateDuration = "InspectionDateDuration";

        private const string IdInspectionAssignedUserId = "InspectionAssignedUserId";
        private const string IdInspectionAssignedUserIdSeparateFromRole = "InspectionAssignedUserIdSeparateFromRole";
        private const string IdInspectionAssignedCompanyId = "InspectionAssignedCompanyId";

        /// <summary>
        /// The three CustomJob keys are prefixes joined with a custom job filter ID. For example,
        /// filter 4 keeps its duration under DashboardCustomJobDuration_4. The remaining dashboard
        /// keys are single entries, one duration, start and end per dashboard section.
        /// </summary>
        private const string IdDashboardCustomJobDuration = "DashboardCustomJobDuration";
        private const string IdDashboardCustomJobStartDate = "DashboardCustomJobStartDate";
        private const string IdDashboardCustomJobEndDate = "DashboardCustomJobEndDate";
        private const string IdDashboardJobDuration = "DashboardJobDuration";
        private const string IdDashboardJobStartDate = "DashboardJobStartDate";
        private const string IdDashboardJobEndDate = "DashboardJobEndDate";
        private const string IdDashboardInspectionDuration = "DashboardInspectionDuration";
        private const string IdDashboardInspectionStartDate = "DashboardInspectionStartDate";
        private const string IdDashboardInspectionEndDate = "DashboardInspectionEndDate";
        private const string IdDashboardSurveillanceDuration = "DashbaordSurveillanceDuration";
        private const string IdDashboardSurveillanceStartDate = "DashboardSurveillanceStartDate";
        private const string IdDashboardSurveillanceEndDate = "DashboardSurveillanceEndDate";
        private const string IdDashboardTimesheetDuration = "DashbaordTimesheetDuration";
        private const string IdDashboardTimesheetStartDate = "DashboardTimesheetStartDate";
        private const string IdDashboardTimesheetEndDate = "DashboardTimesheetEndDate";

        /// <summary>
        /// Per-activity-type status defaults, shared by the GetDefault methods and by
        /// ResetJobTypeFilteringToDefault. A filter that has never been set therefore reads the
        /// same as one just reset. Hazard, Routine and Programmed show only open jobs by default.
        /// Provisional shows only approved jobs.
        /// </summary>
        public static readonly bool ShowJobsHazardOpenDefault = true;
        public static readonly bool ShowJobsHazardCompletedDefault = false;
        public static readonly bool ShowJobsHazardNoActionDefault = false;

        public static readonly bool ShowJobsRoutineOpenDefault = true;
        public static readonly bool ShowJobsRoutineCompletedDefault = false;
        public static readonly bool ShowJobsRoutineNoActionDefault = false;

        public static readonly bool ShowJobsProvisionalSubmittedDefault = false;
        public static readonly bool ShowJobsProvisionalApprovedDefault = true;
        public static readonly bool ShowJobsProvisionalFutureDefault = false;
        public static readonly bool ShowJobsProvisionalCompletedDefault = false;
        public static readonly bool ShowJobsProvisionalNoActionDefault = false;

        public static readonly bool ShowJobsProgrammedOpenDefault = true;
        public static readonly bool ShowJobsProgrammedCompletedDefault = false;
        public static readonly bool ShowJobsProgrammedNoActionDefault = false;
        
        /// <summary>
        /// Instance defaults without an initializer take the language default: false for bool, 0
        /// for int and null for int?. So all four priority flags and the flagged filter start
        /// false, UserId and CompanyId read 0 when unset, and both assigned-to IDs read null.
        /// </summary>
        private readonly int CompanyIdDefault;
        private readonly string UserNameDefault = string.Empty;
        private readonly int UserIdDefault;
        private readonly bool StartedUserSwitchingDefault;
        private readonly bool DeviceLockedDefault;
        private readonly bool ShowJobsPriorityLowDefault;
        private readonly bool ShowJobsPriorityMediumDefault;
        private readonly bool ShowJobsPriorityHighDefault;
        private readonly bool ShowJobsPriorityUrgentDefault;
        private readonly int? ShowJobsAssignedToUserIDDefault;
        private readonly int? ShowJobsAssignedToCompanyIDDefault;
        private readonly bool ShowJobsFlaggedDefault;
        /// <summary>
        /// Capital works defaults: open and in progress are shown, completed is not.
        /// ResetJobFilteringToDefaults writes these same values back.
        /// </summary>
        private readonly bool ShowCapitalWorksOpenDefault = true;
        private readonly bool ShowCapitalWorksInProgressDefault = true;
        private readonly bool ShowCapitalWorksCompletedDefault;
        private readonly bool EnableJobsAssignedToMeDefault = true;
        
        /// <summary>
        /// Prefixes for per-asset-type inspection status flags, joined as prefix_assetTypeID.
        /// Running and Paused default to true. Scheduled and Completed have no initializer and
        /// default to false.
        /// </summary>
        private const string IdInspectionAssetTypeScheduledPrefix = "InspectionAssetTypeScheduled";
        private const string IdInspectionAssetTypeRunningPrefix = "InspectionAssetTypeRunning";
        private const string IdInspectionAssetTypePausedPrefix = "InspectionAssetTypePaused";
        private const string IdInspectionAssetTypeCompletedPrefix = "InspectionAssetTypeCompleted";
        private readonly bool InspectionAssetTypeFilterScheduled;
        private readonly bool InspectionAssetTypeFilterRunning = true;
        private readonly bool InspectionAssetTypeFilterPaused = true;
        private readonly bool InspectionAssetTypeFilterCompleted;
        
        /// <summary>
        /// Prefixes for per-inspection-type status flags. All three defaults have no initializer
        /// and are false, so an inspection type with nothing stored shows no status. These prefixes
        /// differ from the asset-type ones, so the same numeric ID used in both lists never shares
        /// a key.
        /// </summary>
        private const string IdInspectionTypeScheduledPrefix = "InspectionTypeScheduled";
        private const string IdInspectionTypeOpenPrefix = "InspectionTypeOpen";
        private const string IdInspectionTypeCompletedPrefix = "InspectionTypeCompleted";
        private readonly bool InspectionTypeFilterScheduled;
        private readonly bool InspectionTypeFilterOpen;
        private readonly bool InspectionTypeFilterCompleted;
        
        /// <summary>
        /// Per-asset-type selection for the asset list, keyed as AssetTypeForAsset_ID. It defaults
        /// to true, so every asset type counts as selected until one is turned off.
        /// </summary>
        private const string IdAssetTypeForAssetPrefix = "AssetTypeForAsset";
        private readonly bool AssetTypeForAssetDefault = true;

        /// <summary>
        /// Map toggle keys. Their defaults sit in the getters below rather than in fields:
        /// FollowMeActive false, InspectionFollowMeActive true, SatelliteViewActive false.
        /// </summary>
        private const string IdFollowMeActive = "FollowMeActive";
        private const string IdInspectionFollowMeActive = "InspectionFollowMeActive";
        private const string IdSatelliteViewActive = "SatelliteViewActive";

        /// <summary>
        /// Asset stage filters, each defaulting to true, so planned, active, disposed and inactive
        /// assets all count as included until changed. No reset method in this class touches them.
        /// </summary>
        private const string IdAssetPlannedFilter = "AssetPlannedFilter";
        private const string IdAssetActiveFilter = "AssetActiveFilter";
        private const string IdAssetDisposedFilter = "AssetDisposedFilter";
        private const string IdAssetInactiveFilter = "AssetInactiveFilter";
        private readonly bool AssetPlannedFilterDefault = true;
        private readonly bool AssetActiveFilterDefault = true;
        private readonly bool AssetDisposedFilterDefault = true;
        private readonly bool AssetInactiveFilterDefault = true;

        /// <summary>
        /// Each of these CoPilot settings pairs a key with a default field, except the location,
        /// which has no default field and reads null when unset.
        /// </summary>
        private const string IdCoPilotEnabledOnDevice = "CoPilotEnabledOnDevice";
        private readonly bool CoPilotEnabledOnDeviceDefault = true;

        private const string IdCoPilotVirtualButton = "CoPilotVirtualButton";
        private readonly bool CoPilotVirtualButtonDefault = false;

        private const string IdCoPilotVirtualButtonOpenJob = "CoPilotVirtualButtonOpenJob";
        private readonly bool CoPilotVirtualButtonOpenJobDefault = false;

        private const string IdCoPilotVirtualButtonLocation = "CoPilotVirtualButtonLocation";

        /// <summary>
        /// One-time alert flags. Both read false until something sets them, and nothing in this
        /// class clears them apart from Clear.
        /// </summary>
        private const string IdShownTooManyAssetsAlert = "ShownTooManyAssetsAlert";
        private const string IdShownTooManyJobsAlert = "ShownTooManyJobsAlert";

        private const string IdDownloadDocumentsAutomatically = "DownloadDocumentsAutomatically";

        /// <summary>
        /// Only stores the implementation. There is no null check, so a null argument surfaces as a
        /// NullReferenceException on the first setting accessed.
        /// </summary>
        public SettingsService(ISettingsServiceImplementation settingsServiceImplementation)
        {
            _settingsService = settingsServiceImplementation;
        }

        /// <summary>
        /// Chooses the open default by activity type. Provisional is not listed: it uses submitted,
        /// approved and future flags instead of open, so it and any unlisted value reach the
        /// default branch and get false.
        /// </summary>
        public bool GetDefaultOpenSettingForActivityType(DatabaseValue.ActivityType activityType)
        {
            switch (activityType)
            {
                case DatabaseValue.ActivityType.Routine:
                    return ShowJobsRoutineOpenDefault;
                case DatabaseValue.ActivityType.Hazard:
                    return ShowJobsHazardOpenDefault;
                case DatabaseValue.ActivityType.Programmed:
                    return ShowJobsProgrammedOpenDefault;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The submitted, approved and future defaults take no activity type because only the
        /// Provisional branch of ResetJobTypeFilteringToDefault uses them.
        /// </summary>
        public bool GetDefaultSubmittedSetting()
        {
            return ShowJobsProvisionalSubmittedDefault;
        }

        public bool GetDefaultApprovedSetting()
        {
            return ShowJobsProvisionalApprovedDefault;
        }

        public bool GetDefaultFutureSetting()
        {
            return ShowJobsProvisionalFutureDefault;
        }

        /// <summary>
        /// Every listed activity type maps to a false completed default. The default branch also
        /// returns false, so the switch matters only if one of these fields changes.
        /// </summary>
        public bool GetDefaultCompletedSettingForActivityType(DatabaseValue.ActivityType activityType)
        {
            switch (activityType)
            {
                case DatabaseValue.ActivityType.Routine:
                    return ShowJobsRoutineCompletedDefault;
                case DatabaseValue.ActivityType.Hazard:
                    return ShowJobsHazardCompletedDefault;
                case DatabaseValue.ActivityType.Provisional:
                    return ShowJobsProvisionalCompletedDefault;
                case DatabaseValue.ActivityType.Programmed:
                    return ShowJobsProgrammedCompletedDefault;
                default:
                    return false;
            }
        }

        /// <summary>
        /// As with completed, all four activity types default to false for no-action. Keeping one
        /// case per type lets a single type's default change without touching the others.
        /// </summary>
        public bool GetDefaultNoActionSettingForActivityType(DatabaseValue.ActivityType activityType)
        {
            switch (activityType)
            {
                case DatabaseValue.ActivityType.Routine:
                    return ShowJobsRoutineNoActionDefault;
                case DatabaseValue.ActivityType.Hazard:
                    return ShowJobsHazardNoActionDefault;
                case DatabaseValue.ActivityType.Provisional:
                    return ShowJobsProvisionalNoActionDefault;
                case DatabaseValue.ActivityType.Programmed:
                    return ShowJobsProgrammedNoActionDefault;
                default:
                    return false;
            }
        }
        
        /// <summary>
        /// Resets the per-job-type flags first, then the global job filters, each through its
        /// setter so the new value is saved. The assigned user and company IDs for both jobs and
        /// inspections are cleared to null, so a job reset also clears the inspection assignee
        /// filter. EnableJobsAssignedToMe, the separate-from-role flag, the workflow code, the date
        /// field, duration, distance and sort order keep their stored values.
        /// </summary>
        public void ResetJobFilteringToDefaults(List<JobTypeSubFilter> jobTypeFilters)
        {
            ResetJobTypeFilteringToDefault(jobTypeFilters);
            
            ShowJobsPriorityLow = ShowJobsPriorityLowDefault;
            ShowJobsPriorityMedium = ShowJobsPriorityMediumDefault;
            ShowJobsPriorityHigh = ShowJobsPriorityHighDefault;
            ShowJobsPriorityUrgent = ShowJobsPriorityUrgentDefault;
            ShowJobsAssignedToCompanyID = ShowJobsAssignedToCompanyIDDefault;
            ShowJobsFlagged = ShowJobsFlaggedDefault;
            ShowCapitalWorksOpen = ShowCapitalWorksOpenDefault;
            ShowCapitalWorksInProgress = ShowCapitalWorksInProgressDefault;
            ShowCapitalWorksCompleted = ShowCapitalWorksCompletedDefault;
            InspectionAssignedCompanyId = null;
            InspectionAssignedUserId = null;
            ShowJobsAssignedToUserID = null;
        }

        /// <summary>
        /// For each filter, the matching default is written both onto the in-memory object and into
        /// the store under its DisplayedJobTypeID, so the list on screen and the saved settings
        /// agree. For example, a Hazard filter with ID 5 gets ShowOpen true and stores
        /// ShowOpenJobsForJobType_5 true, with completed and no-action false. Provisional sets five
        /// flags and leaves ShowOpen alone. An activity type outside the four cases is left
        /// unchanged. An empty list does nothing, and a null list throws at the foreach.
        /// </summary>
        private void ResetJobTypeFilteringToDefault(List<JobTypeSubFilter> jobTypeFilters)
        {
            foreach (var jobTypeFilter in jobTypeFilters)
            {
                switch (jobTypeFilter.ActivityType)
                {
                    case DatabaseValue.ActivityType.Routine:
                        jobTypeFilter.ShowOpen = ShowJobsRoutineOpenDefault;
                        SetShowOpenJobsForJobTypeID(jobTypeFilter.DisplayedJobTypeID, ShowJobsRoutineOpenDefault);
                        jobTypeFilter.ShowCompleted = ShowJobsRoutineCompletedDefault;
                        SetShowCompletedJobsForJobTypeID(jobTypeFilter.DisplayedJobTypeID, ShowJobsRoutineCompletedDefault);
                        jobTypeFilter.ShowNoAction = ShowJobsRoutineNoActionDefault;
                        SetShowNoActionJobsForJobTypeID(jobTypeFilter.DisplayedJobTypeID, ShowJobsRoutineNoActionDefault);
                        break;
                    case DatabaseValue.ActivityType.Hazard:
                        jobTypeFilter.ShowOpen = ShowJobsHazardOpenDefault;
                        SetShowOpenJobsForJobTypeID(jobTypeFilter.DisplayedJobTypeID, ShowJobsHazardOpenDefault);
                        jobTypeFilter.ShowCompleted = ShowJobsHazardCompletedDefault;
                        SetShowCompletedJobsForJobTypeID(jobTypeFilter.DisplayedJobTypeID, ShowJobsHazardCompletedDefault);
                        jobTypeFilter.ShowNoAction = ShowJobsHazardNoActionDefault;
                        SetShowNoActionJobsForJobTypeID(jobTypeFilter.DisplayedJobTypeID, ShowJobsHazardNoActionDefault);
                        break;
                    case DatabaseValue.ActivityType.Provisional:
                        jobTypeFilter.ShowSubmitted = ShowJobsProvisionalSubmittedDefault;
                        SetShowSubmittedJobsForJobTypeID(jobTypeFilter.DisplayedJobTypeID, ShowJobsProvisionalSubmittedDefault);
                        jobTypeFilter.ShowApproved = ShowJobsProvisionalApprovedDefault;
                        SetShowApprovedJobsForJobTypeID(jobTypeFilter.DisplayedJobTypeID, ShowJobsProvisionalApprovedDefault);
                        jobTypeFilter.ShowFuture = ShowJobsProvisionalFutureDefault;
                        SetShowFutureJobsForJobTypeID(jobTypeFilter.DisplayedJobTypeID, ShowJobsProvisionalFutureDefault);
                        jobTypeFilter.ShowCompleted = ShowJobsProvisionalCompletedDefault;
                        SetShowCompletedJobsForJobTypeID(jobTypeFilter.DisplayedJobTypeID, ShowJobsProvisionalCompletedDefault);
                        jobTypeFilter.ShowNoAction = ShowJobsProvisionalNoActionDefault;
                        SetShowNoActionJobsForJobTypeID(jobTypeFilter.DisplayedJobTypeID, ShowJobsProvisionalNoActionDefault);
                        break;
                    case DatabaseValue.ActivityType.Programmed:
                        jobTypeFilter.ShowOpen = ShowJobsProgrammedOpenDefault;
                        SetShowOpenJobsForJobTypeID(jobTypeFilter.DisplayedJobTypeID, ShowJobsProgrammedOpenDefault);
                        jobTypeFilter.ShowCompleted = ShowJobsProgrammedCompletedDefault;
                        SetShowCompletedJobsForJobTypeID(jobTypeFilter.DisplayedJobTypeID, ShowJobsProgrammedCompletedDefault);
                        jobTypeFilter.ShowNoAction = ShowJobsProgrammedNoActionDefault;
                        SetShowNoActionJobsForJobTypeID(jobTypeFilter.DisplayedJobTypeID, ShowJobsProgrammedNoActionDefault);
                        break;
                }
            }
        }

        /// <summary>
        /// Clears the inspection assignee user and company, then writes every status default onto
        /// each asset-type and inspection-type filter and into the store. For example, asset type 3
        /// ends with InspectionAssetTypeScheduled_3 false, Running_3 true, Paused_3 true and
        /// Completed_3 false. A null list throws at its foreach. The assignee values are cleared
        /// before the loops, so they are already null if a loop throws.
        /// </summary>
        public void ResetInspectionFilteringToDefaults(List<InspectionAssetTypeFilter> assetTypeFilters, List<SurveillanceInspectionTypeFilter> inspectionTypeFilters)
        {
            InspectionAssignedUserId = null;
            InspectionAssignedCompanyId = null;
            foreach (var assetTypeFilter in assetTypeFilters)
            {
                assetTypeFilter.Scheduled = InspectionAssetTypeFilterScheduled;
                SetScheduledInspectionAssetTypeFilter(assetTypeFilter.AssetTypeID, InspectionAssetTypeFilterScheduled);
                assetTypeFilter.Running = InspectionAssetTypeFilterRunning;
                SetRunningInspectionAssetTypeFilter(assetTypeFilter.AssetTypeID, InspectionAssetTypeFilterRunning);
                assetTypeFilter.Paused = InspectionAssetTypeFilterPaused;
                SetPausedInspectionAssetTypeFilter(assetTypeFilter.AssetTypeID, InspectionAssetTypeFilterPaused);
                assetTypeFilter.Complete = InspectionAssetTypeFilterCompleted;
                SetCompletedInspectionAssetTypeFilter(assetTypeFilter.AssetTypeID, InspectionAssetTypeFilterCompleted);
            }

            foreach (var inspectionTypeFilter in inspectionTypeFilters)
            {
                inspectionTypeFilter.Scheduled = InspectionTypeFilterScheduled;
                SetScheduledInspectionTypeFilter(inspectionTypeFilter.InspectionTypeID, InspectionTypeFilterScheduled);
                inspectionTypeFilter.Open = InspectionTypeFilterOpen;
                SetOpenInspectionTypeFilter(inspectionTypeFilter.InspectionTypeID, InspectionTypeFilterOpen);
                inspectionTypeFilter.Complete = InspectionTypeFilterCompleted;
                SetCompletedInspectionTypeFilter(inspectionTypeFilter.InspectionTypeID, InspectionTypeFilterCompleted);
            }
        }

        /// <summary>
        /// Marks every passed asset type as selected, both on the object and under
        /// AssetTypeForAsset_ID in the store. Asset stage filters and asset sort order are not
        /// touched.
        /// </summary>
        public void ResetAssetFilteringToDefaults(List<AssetTypeForAssetFilter> assetTypeFilters)
        {
            foreach (var assetTypeFilter in assetTypeFilters)
            {
                assetTypeFilter.Selected = AssetTypeForAssetDefault;
                SetAssetTypeForAssetFilter(assetTypeFilter.AssetTypeID, AssetTypeForAssetDefault);
            }
        }
        
        /// <summary>
        /// What gets removed is decided by the implementation. For any key no longer present, the
        /// getters here return their defaults.
        /// </summary>
        public void Clear()
        {
            _settingsService.Clear();
        }

        /// <summary>
        /// The dictionary maps keys to string values, so booleans, numbers and dates come back as
        /// text in whatever form the implementation holds them. Per-ID entries appear under their
        /// full prefix_ID key.
        /// </summary>
        public Dictionary<string, string> GetAllValues()
        {
            return _settingsService.GetAllValues();
        }
        
        /// <summary>
        /// Each per-asset-type getter falls back to the same field that
        /// ResetInspectionFilteringToDefaults writes. An asset type with nothing stored reads
        /// exactly like one just reset.
        /// </summary>
        public bool GetScheduledInspectionAssetTypeFilter(int assetTypeID)
        {
            return _settingsService.GetValueOrDefault($"{IdInspectionAssetTypeScheduledPrefix}_{assetTypeID}", InspectionAssetTypeFilterScheduled);
        }

        public bool GetRunningInspectionAssetTypeFilter(int assetTypeID)
        {
            return _settingsService.GetValueOrDefault($"{IdInspectionAssetTypeRunningPrefix}_{assetTypeID}", InspectionAssetTypeFilterRunning);
        }

        public bool GetPausedInspectionAssetTypeFilter(int assetTypeID)
        {
            return _settingsService.GetValueOrDefault($"{IdInspectionAssetTypePausedPrefix}_{assetTypeID}", InspectionAssetTypeFilterPaused);
        }

        public bool GetCompletedInspectionAssetTypeFilter(int assetTypeID)
        {
            return _settingsService.GetValueOrDefault($"{IdInspectionAssetTypeCompletedPrefix}_{assetTypeID}", InspectionAssetTypeFilterCompleted);
        }
        
        /// <summary>
        /// The argument is used as an inspection type ID: it builds the same
        /// InspectionTypeScheduled_ID key as SetScheduledInspectionTypeFilter with that ID.
        /// </summary>
        public bool GetScheduledInspectionTypeFilter(int assetTypeID)
        {
            return _settingsService.GetValueOrDefault($"{IdInspectionTypeScheduledPrefix}_{assetTypeID}", InspectionTypeFilterScheduled);
        }

        public bool GetOpenInspectionTypeFilter(int assetTypeID)
        {
            return _settingsService.GetValueOrDefault($"{IdInspectionTypeOpenPrefix}_{assetTypeID}", InspectionTypeFilterOpen);
        }

        public bool GetCompletedInspectionTypeFilter(int assetTypeID)
        {
            return _settingsService.GetValueOrDefault($"{IdInspectionTypeCompletedPrefix}_{assetTypeID}", InspectionTypeFilterCompleted);
        }
        
        /// <summary>
        /// The setters write without reading first. Each must build the same prefix_ID text as its
        /// getter, or the saved value is never read back.
        /// </summary>
        public void SetScheduledInspectionAssetTypeFilter(int assetTypeID, bool value)
        {
            _settingsService.AddOrUpdateValue($"{IdInspectionAssetTypeScheduledPrefix}_{assetTypeID}", value);
        }

        public void SetRunningInspectionAssetTypeFilter(int assetTypeID, bool value)
        {
            _settingsService.AddOrUpdateValue($"{IdInspectionAssetTypeRunningPrefix}_{assetTypeID}", value);
        }

        public void SetPausedInspectionAssetTypeFilter(int assetTypeID, bool value)
        {
            _settingsService.AddOrUpdateValue($"{IdInspectionAssetTypePausedPrefix}_{assetTypeID}", value);
        }

        public void SetCompletedInspectionAssetTypeFilter(int assetTypeID, bool value)
        {
            _settingsService.AddOrUpdateValue($"{IdInspectionAssetTypeCompletedPrefix}_{assetTypeID}", value);
        }

        public void SetScheduledInspectionTypeFilter(int inspectionTypeID, bool value)
        {
            _settingsService.AddOrUpdateValue($"{IdInspectionTypeScheduledPrefix}_{inspectionTypeID}", value);
        }

        public void SetOpenInspectionTypeFilter(int inspectionTypeID, bool value)
        {
            _settingsService.AddOrUpdateValue($"{IdInspectionTypeOpenPrefix}_{inspectionTypeID}", value);
        }

        public void SetCompletedInspectionTypeFilter(int inspectionTypeID, bool value)
        {
            _settingsService.AddOrUpdateValue($"{IdInspectionTypeCompletedPrefix}_{inspectionTypeID}", value);
        }
        
        /// <summary>
        /// Unset asset types read as selected because the fallback is true. An ID added later
        /// therefore starts out included.
        /// </summary>
        public bool GetAssetTypeForAssetFilter(int assetTypeID)
        {
            return _settingsService.GetValueOrDefault($"{IdAssetTypeForAssetPrefix}_{assetTypeID}", AssetTypeForAssetDefault);
        }
        
        public void SetAssetTypeForAssetFilter(int assetTypeID, bool value)
        {
            _settingsService.AddOrUpdateValue($"{IdAssetTypeForAssetPrefix}_{assetTypeID}", value);
        }

        /// <summary>
        /// The key combines the custom filter ID, for example DashboardCustomJobDuration_4. An
        /// unset duration reads 0, the same result the fixed dashboard durations give through
        /// GetValue ?? default.
        /// </summary>
        public int GetDashboardJobDurationForCustomJobFilterID(int customJobFilterID)
        {
            return _settingsService.GetValueOrDefault($"{IdDashboardCustomJobDuration}_{customJobFilterID}", 0);
        }
        
        public void SetDashboardJobDurationForCustomJobFilterID(int customJobFilterID, int value)
        {
            _settingsService.AddOrUpdateValue($"{IdDashboardCustomJobDuration}_{customJobFilterID}", value);
        }
        
        /// <summary>
        /// Environment and DropboxPath read as empty strings, not null, when unset.
        /// </summary>
        public string Environment
        {
            get => _settingsService.GetValueOrDefault(IdEnvironment, ""); 
            set => _settingsService.AddOrUpdateValue(IdEnvironment, value);
        }

        public string DropboxPath
        {
            get => _settingsService.GetValueOrDefault(IdDropboxPath, ""); 
            set => _settingsService.AddOrUpdateValue(IdDropboxPath, value);
        }

        /// <summary>
        /// UserId and CompanyId fall back to fields with no initializer, so both read 0 until
        /// stored.
        /// </summary>
        public int UserId
        {
            get => _settingsService.GetValueOrDefault(IdUser, UserIdDefault);
            set => _settingsService.AddOrUpdateValue(IdUser, value);
        }

        public string UserName
        {
            get => _settingsService.GetValueOrDefault(IdUserName, UserNameDefault);
            set => _settingsService.AddOrUpdateValue(IdUserName, value);
        }

        public int CompanyId
        {
            get => _settingsService.GetValueOrDefault(IdCompany, CompanyIdDefault);
            set => _settingsService.AddOrUpdateValue(IdCompany, value);
        }

        /// <summary>
        /// DeviceLocked and StartedUserSwitching read false until written.
        /// </summary>
        public bool DeviceLocked
        {
            get => _settingsService.GetValueOrDefault(IdDeviceLocked, DeviceLockedDefault);
            set => _settingsService.AddOrUpdateValue(IdDeviceLocked, value);
        }

        public bool StartedUserSwitching
        {
            get => _settingsService.GetValueOrDefault(IdStartedUserSwitching, StartedUserSwitchingDefault);
            set => _settingsService.AddOrUpdateValue(IdStartedUserSwitching, value);
        }

        /// <summary>
        /// RegisteredUserName and RecentUserIDs read as empty strings when unset. RecentUserIDs is
        /// stored as one string, and this class neither splits nor joins it, so its format belongs
        /// to whoever writes it.
        /// </summary>
        public string RegisteredUserName
        {
            get => _settingsService.GetValueOrDefault(IdRegisteredUserName, string.Empty);
            set => _settingsService.AddOrUpdateValue(IdRegisteredUserName, value);
        }
    
        public string RecentUserIDs
        {
            get => _settingsService.GetValueOrDefault(IdRecentUserIDs, string.Empty);
            set => _settingsService.AddOrUpdateValue(IdRecentUserIDs, value);
        }

        /// <summary>
        /// Unlike most getters here, the fallback comes from the caller. Passing
        /// GetDefaultOpenSettingForActivityType for the job type's activity type gives the same
        /// value that a reset writes. For job type 12, this reads ShowOpenJobsForJobType_12.
        /// </summary>
        public bool GetShowOpenJobsForJobTypeID(int jobTypeID, bool defaultValue)
        {
            return _settingsService.GetValueOrDefault($"{IdShowOpenJobsForJobType}_{jobTypeID}", defaultValue);
        }

        /// <summary>
        /// Stores under the same prefix_jobTypeID text that GetShowOpenJobsForJobTypeID reads.
        /// ResetJobTypeFilteringToDefault also calls it with the activity type's default.
        /// </summary>
        public void SetShowOpenJobsForJobTypeID(int jobTypeID, bool value)
        {
            _settingsService.AddOrUpdateValue($"{IdShowOpenJobsForJobType}_{jobTypeID}", value);
        }
        
        /// <summary>
        /// Used for Provisional job types. GetDefaultSubmittedSetting supplies the fallback that
        /// matches a reset.
        /// </summary>
        public bool GetShowSubmittedJobsForJobTypeID(int jobTypeID, bool defaultValue)
        {
            return _settingsService.GetValueOrDefault($"{IdShowSubmittedJobsForJobType}_{jobTypeID}", defaultValue);
        }

        public void SetShowSubmittedJobsForJobTypeID(int jobTypeID, bool value)
        {
            _settingsService.AddOrUpdateValue($"{IdShowSubmittedJobsForJobType}_{jobTypeID}", value);
        }
        
        /// <summary>
        /// The approved flag is the only Provisional status whose default is true, so
        /// GetDefaultApprovedSetting is the fallback that keeps an unset type visible under
        /// approved.
        /// </summary>
        public bool GetShowApprovedJobsForJobTypeID(int jobTypeID, bool defaultValue)
        {
            return _settingsService.GetValueOrDefault($"{IdShowApprovedJobsForJobType}_{jobTypeID}", defaultValue);
        }

        public void SetShowApprovedJobsForJobTypeID(int jobTypeID, bool value)
        {
            _settingsService.AddOrUpdateValue($"{IdShowApprovedJobsForJobType}_{jobTypeID}", value);
        }
        
        /// <summary>
        /// The future flag is written only for Provisional types by the reset.
        /// GetDefaultFutureSetting gives the matching fallback.
        /// </summary>
        public bool GetShowFutureJobsForJobTypeID(int jobTypeID, bool defaultValue)
        {
            return _settingsService.GetValueOrDefault($"{IdShowFutureJobsForJobType}_{jobTypeID}", defaultValue);
        }

        public void SetShowFutureJobsForJobTypeID(int jobTypeID, bool value)
        {
            _settingsService.AddOrUpdateValue($"{IdShowFutureJobsForJobType}_{jobTypeID}", value);
        }
        
        /// <summary>
        /// Completed applies to every activity type. GetDefaultCompletedSettingForActivityType
        /// gives the per-type fallback, which is false for all four.
        /// </summary>
        public bool GetShowCompletedJobsForJobTypeID(int jobTypeID, bool defaultValue)
        {
            return _settingsService.GetValueOrDefault($"{IdShowCompletedJobsForJobType}_{jobTypeID}", defaultValue);
        }

        public void SetShowCompletedJobsForJobTypeID(int jobTypeID, bool value)
        {
            _settingsService.AddOrUpdateValue($"{IdShowCompletedJobsForJobType}_{jobTypeID}", value);
        }
        
        /// <summary>
        /// Like completed, no-action is stored for every activity type, and
        /// GetDefaultNoActionSettingForActivityType gives the matching false fallback.
        /// </summary>
        public bool GetShowNoActionJobsForJobTypeID(int jobTypeID, bool defaultValue)
        {
            return _settingsService.GetValueOrDefault($"{IdShowNoActionJobsForJobType}_{jobTypeID}", defaultValue);
        }

        public void SetShowNoActionJobsForJobTypeID(int jobTypeID, bool value)
        {
            _settingsService.AddOrUpdateValue($"{IdShowNoActionJobsForJobType}_{jobTypeID}", value);
        }

        public DateTime? GetDashboardJobStartDateForCustomJobFilterID(int customJobFilterID)
        {
            // The null fallback is typed DateTime? to pick that overload. An unset date reads as
            // null.
            return _settingsService.GetValueOrDefault($"{IdDashboardCustomJobStartDate}_{customJobFilterID}", (DateTime?)null);
        }
        
        /// <summary>
        /// A null value is passed to the implementation unchanged. The getter reads any missing
        /// entry as null.
        /// </summary>
        public void SetDashboardJobStartDateForCustomJobFilterID(int customJobFilterID, DateTime? value)
        {
            _settingsService.AddOrUpdateValue($"{IdDashboardCustomJobStartDate}_{customJobFilterID}", value);
        }

        /// <summary>
        /// Pairs with the start date under its own prefix_ID key. The two dates are stored
        /// separately, and nothing here checks their order.
        /// </summary>
        public DateTime? GetDashboardJobEndDateForCustomJobFilterID(int customJobFilterID)
        {
            return _settingsService.GetValueOrDefault($"{IdDashboardCustomJobEndDate}_{customJobFilterID}", (DateTime?)null);
        }
        
        public void SetDashboardJobEndDateForCustomJobFilterID(int customJobFilterID, DateTime? value)
        {
            _settingsService.AddOrUpdateValue($"{IdDashboardCustomJobEndDate}_{customJobFilterID}", value);
        }
        
        /// <summary>
        /// The priority flags fall back to fields with no initializer, so all four read false when
        /// unset, and ResetJobFilteringToDefaults writes false back.
        /// </summary>
        public bool ShowJobsPriorityLow
        {
            get => _settingsService.GetValueOrDefault(IdShowJobsPriorityLow, ShowJobsPriorityLowDefault);
            set => _settingsService.AddOrUpdateValue(IdShowJobsPriorityLow, value);
        }

        public bool ShowJobsPriorityMedium
        {
            get => _settingsService.GetValueOrDefault(IdShowJobsPriorityMedium, ShowJobsPriorityMediumDefault);
            set => _settingsService.AddOrUpdateValue(IdShowJobsPriorityMedium, value);
        }

        public bool ShowJobsPriorityHigh
        {
            get => _settingsService.GetValueOrDefault(IdShowJobsPriorityHigh, ShowJobsPriorityHighDefault);
            set => _settingsService.AddOrUpdateValue(IdShowJobsPriorityHigh, value);
        }

        public bool ShowJobsPriorityUrgent
        {
            get => _settingsService.GetValueOrDefault(IdShowJobsPriorityUrgent, ShowJobsPriorityUrgentDefault);
            set => _settingsService.AddOrUpdateValue(IdShowJobsPriorityUrgent, value);
        }

        /// <summary>
        /// Reads null when unset, because the default field has no initializer.
        /// ResetJobFilteringToDefaults writes null explicitly rather than this default field.
        /// </summary>
        public int? ShowJobsAssignedToUserID
        {
            get => _settingsService.GetValueOrDefault(IdShowJobsAssignedToUserID, ShowJobsAssignedToUserIDDefault);
            set => _settingsService.AddOrUpdateValue(IdShowJobsAssignedToUserID, value);
        }
        
        /// <summary>
        /// The fallback is a literal false. Neither reset method changes this flag, so it survives
        /// a job filter reset.
        /// </summary>
        public bool ShowJobsAssignedToUserIDSeparateFromRole
        {
            get => _settingsService.GetValueOrDefault(IdShowJobsAssignedToUserIDSeparateFromRole, false);
            set => _settingsService.AddOrUpdateValue(IdShowJobsAssignedToUserIDSeparateFromRole, value);
        }

        /// <summary>
        /// Nullable company filter. The default field has no initializer, so it reads null when
        /// unset, and ResetJobFilteringToDefaults writes that null back.
        /// </summary>
        public int? ShowJobsAssignedToCompanyID
        {
            get => _settingsService.GetValueOrDefault(IdShowJobsAssignedToCompanyID, ShowJobsAssignedToCompanyIDDefault);
            set => _settingsService.AddOrUpdateValue(IdShowJobsAssignedToCompanyID, value);
        }

        public bool ShowJobsFlagged
        {
            get => _settingsService.GetValueOrDefault(IdShowJobsFlagged, ShowJobsFlaggedDefault);
            set => _settingsService.AddOrUpdateValue(IdShowJobsFlagged, value);
        }

        /// <summary>
        /// Both distance settings use GetValue with no fallback and return its nullable result
        /// unchanged. Writing null passes null to the store.
        /// </summary>
        public int? JobDistanceFromMe
        {
            get => _settingsService.GetValue(IdJobDistanceFromMe);
            set => _settingsService.AddOrUpdateValue(IdJobDistanceFromMe, value);
        }
        
        public int? AssetDistanceFromMe
        {
            get => _settingsService.GetValue(IdAssetDistanceFromMe);
            set => _settingsService.AddOrUpdateValue(IdAssetDistanceFromMe, value);
        }

        /// <summary>
        /// The three capital works flags fall back to the defaults that ResetJobFilteringToDefaults
        /// writes: open and in progress true, completed false.
        /// </summary>
        public bool ShowCapitalWorksOpen
        {
            get => _settingsService.GetValueOrDefault(IdShowCapitalWorksOpen, ShowCapitalWorksOpenDefault);
            set => _settingsService.AddOrUpdateValue(IdShowCapitalWorksOpen, value);
        }
        public bool ShowCapitalWorksInProgress
        {
            get => _settingsService.GetValueOrDefault(IdShowCapitalWorksInProgress, ShowCapitalWorksInProgressDefault);
            set => _settingsService.AddOrUpdateValue(IdShowCapitalWorksInProgress, value);
        }
        public bool ShowCapitalWorksCompleted
        {
            get => _settingsService.GetValueOrDefault(IdShowCapitalWorksCompleted, ShowCapitalWorksCompletedDefault);
            set => _settingsService.AddOrUpdateValue(IdShowCapitalWorksCompleted, value);
        }
        
        /// <summary>
        /// Defaults to true. No reset method touches it, so it keeps the last stored value.
        /// </summary>
        public bool EnableJobsAssignedToMe
        {
            get => _settingsService.GetValueOrDefault(IdEnableJobsAssignedToMe, EnableJobsAssignedToMeDefault);
            set => _settingsService.AddOrUpdateValue(IdEnableJobsAssignedToMe, value);
        }
        
        /// <summary>
        /// The null cast selects the string overload, so an unset code reads as null rather than
        /// the empty string that Environment gives.
        /// </summary>
        public string JobWorkflowItemCode
        {
            get => _settingsService.GetValueOrDefault(IdJobsWorkflowItemCode, (string) null);
            set => _settingsService.AddOrUpdateValue(IdJobsWorkflowItemCode, value);
        }

        /// <summary>
        /// Asset stage flags all fall back to true. Nothing in this class resets them except Clear.
        /// </summary>
        public bool AssetPlannedStage
        {
            get => _settingsService.GetValueOrDefault(IdAssetPlannedFilter, AssetPlannedFilterDefault);
            set => _settingsService.AddOrUpdateValue(IdAssetPlannedFilter, value);
        }
        
        public bool AssetActiveStage
        {
            get => _settingsService.GetValueOrDefault(IdAssetActiveFilter, AssetActiveFilterDefault);
            set => _settingsService.AddOrUpdateValue(IdAssetActiveFilter, value);
        }

        public bool AssetDisposedStage
        {
            get => _settingsService.GetValueOrDefault(IdAssetDisposedFilter, AssetDisposedFilterDefault);
            set => _settingsService.AddOrUpdateValue(IdAssetDisposedFilter, value);
        }
        
        public bool AssetInactiveStage
        {
            get => _settingsService.GetValueOrDefault(IdAssetInactiveFilter, AssetInactiveFilterDefault);
            set => _settingsService.AddOrUpdateValue(IdAssetInactiveFilter, value);
        }
        
        /// <summary>
        /// Sort choices are plain ints with 0 as the unset value. What each number means is decided
        /// by the code that reads them.
        /// </summary>
        public int JobOrderBy
        {
            get => _settingsService.GetValueOrDefault(IdJobOrderBy, 0);
            set => _settingsService.AddOrUpdateValue(IdJobOrderBy, value);
        }

        public int InspectionOrderBy
        {
            get => _settingsService.GetValueOrDefault(IdInspectionOrderBy, 0);
            set => _settingsService.AddOrUpdateValue(IdInspectionOrderBy, value);
        }

        public int AssetOrderBy
        {
            get => _settingsService.GetValueOrDefault(IdAssetOrderBy, 0);
            set => _settingsService.AddOrUpdateValue(IdAssetOrderBy, value);
        }

        /// <summary>
        /// Stored as an int with 0 when unset. This class gives the number no meaning.
        /// </summary>
        public int AlertFilter
        {
            get => _settingsService.GetValueOrDefault(IdAlertFilter, 0);
            set => _settingsService.AddOrUpdateValue(IdAlertFilter, value);
        }

        /// <summary>
        /// Job and inspection follow-me use separate keys with opposite defaults: this one reads
        /// false until set, the inspection one true.
        /// </summary>
        public bool FollowMeActive
        {
            get => _settingsService.GetValueOrDefault(IdFollowMeActive, false);
            set => _settingsService.AddOrUpdateValue(IdFollowMeActive, value);
        }
        
        public bool InspectionFollowMeActive
        {
            get => _settingsService.GetValueOrDefault(IdInspectionFollowMeActive, true);
            set => _settingsService.AddOrUpdateValue(IdInspectionFollowMeActive, value);
        }

        /// <summary>
        /// Reads false when unset. No reset method changes it.
        /// </summary>
        public bool SatelliteViewActive
        {
            get => _settingsService.GetValueOrDefault(IdSatelliteViewActive, false);
            set => _settingsService.AddOrUpdateValue(IdSatelliteViewActive, value);
        }
        
        /// <summary>
        /// Cast to int? to select the nullable overload, so an unset ID reads null. Both
        /// ResetJobFilteringToDefaults and ResetInspectionFilteringToDefaults clear it.
        /// </summary>
        public int? InspectionAssignedUserId
        {
            get => _settingsService.GetValueOrDefault(IdInspectionAssignedUserId, (int?) null);
            set => _settingsService.AddOrUpdateValue(IdInspectionAssignedUserId, value);
        }
        
        /// <summary>
        /// Reads false when unset. Like its job counterpart, neither reset method changes it.
        /// </summary>
        public bool InspectionAssignedUserIdSeparateFromRole
        {
            get => _settingsService.GetValueOrDefault(IdInspectionAssignedUserIdSeparateFromRole, false);
            set => _settingsService.AddOrUpdateValue(IdInspectionAssignedUserIdSeparateFromRole, value);
        }
        
        /// <summary>
        /// Nullable like the user ID, and cleared by both reset methods.
        /// </summary>
        public int? InspectionAssignedCompanyId
        {
            get => _settingsService.GetValueOrDefault(IdInspectionAssignedCompanyId, (int?) null);
            set => _settingsService.AddOrUpdateValue(IdInspectionAssignedCompanyId, value);
        }

        /// <summary>
        /// Reads null when unset, through the same string-overload cast as JobWorkflowItemCode.
        /// </summary>
        public string InspectionWorkflowItemCode
        {
            get => _settingsService.GetValueOrDefault(IdInspectionsWorkflowItemCode, (string) null);
            set => _settingsService.AddOrUpdateValue(IdInspectionsWorkflowItemCode, value);
        }
        
        /// <summary>
        /// The enum is saved as its underlying number by the int? cast in the setter, and cast back
        /// on read. A null entry stays null. A stored number with no matching member still casts,
        /// because C# enum casts do no range check.
        /// </summary>
        public JobDateField? JobDateField
        {
            get
            {
                var value = (JobDateField?) _settingsService.GetValue(IdJobDateField);
                return value;
            }
            set => _settingsService.AddOrUpdateValue(IdJobDateField, (int?)value);
        }
        
        /// <summary>
        /// Uses the same int? round trip as JobDateField. DateDuration is also the type for
        /// InspectionDateDuration, but the two use separate keys.
        /// </summary>
        public DateDuration? JobDateDuration
        {
            get
            {
                var value = (DateDuration?) _settingsService.GetValue(IdJobDateDuration);
                return value;
            }
            set => _settingsService.AddOrUpdateValue(IdJobDateDuration, (int?)value);
        }
        
        /// <summary>
        /// Uses the same nullable enum round trip as the job date field, under its own key.
        /// </summary>
        public InspectionDateField? InspectionDateField
        {
            get
            {
                var value = (InspectionDateField?) _settingsService.GetValue(IdInspectionDateField);
                return value;
            }
            set => _settingsService.AddOrUpdateValue(IdInspectionDateField, (int?)value);
        }
        
        /// <summary>
        /// Uses the same type as JobDateDuration with a separate key, so job and inspection
        /// durations change independently.
        /// </summary>
        public DateDuration? InspectionDateDuration
        {
            get
            {
                var value = (DateDuration?) _settingsService.GetValue(IdInspectionDateDuration);
                return value;
            }
            set => _settingsService.AddOrUpdateValue(IdInspectionDateDuration, (int?)value);
        }

        /// <summary>
        /// The null coalescing to default makes an unset duration read 0. Unlike the date field
        /// properties, these are plain ints, so callers never see null.
        /// </summary>
        public int DashboardJobDuration
        {
            get => _settingsService.GetValue(IdDashboardJobDuration) ?? default;
            set => _settingsService.AddOrUpdateValue(IdDashboardJobDuration, value);
        }
        
        /// <summary>
        /// Reads 0 when unset, the same pattern as DashboardJobDuration.
        /// </summary>
        public int DashboardInspectionDuration
        {
            get => _settingsService.GetValue(IdDashboardInspectionDuration) ?? default;
            set => _settingsService.AddOrUpdateValue(IdDashboardInspectionDuration, value);
        }
        
        /// <summary>
        /// Reads 0 when unset, through the same GetValue ?? default pattern.
        /// </summary>
        public int DashboardSurveillanceDuration
        {
            get => _settingsService.GetValue(IdDashboardSurveillanceDuration) ?? default;
            set => _settingsService.AddOrUpdateValue(IdDashboardSurveillanceDuration, value);
        }
        
        /// <summary>
        /// Reads 0 when unset.
        /// </summary>
        public int DashboardTimesheetDuration
        {
            get => _settingsService.GetValue(IdDashboardTimesheetDuration) ?? default;
            set => _settingsService.AddOrUpdateValue(IdDashboardTimesheetDuration, value);
        }

        /// <summary>
        /// Reads 0 when nothing has been stored, so a store without this entry reports version 0.
        /// </summary>
        public int DatabaseVersion
        {
            get => _settingsService.GetValue(IdDatabaseVersion) ?? default;
            set => _settingsService.AddOrUpdateValue(IdDatabaseVersion, value);
        }
        
        /// <summary>
        /// Defaults to true, so CoPilot reads as enabled until set false.
        /// </summary>
        public bool CoPilotEnabledOnDevice
        {
            get => _settingsService.GetValueOrDefault(IdCoPilotEnabledOnDevice, CoPilotEnabledOnDeviceDefault);
            set => _settingsService.AddOrUpdateValue(IdCoPilotEnabledOnDevice, value);
        }
        
        /// <summary>
        /// Both virtual-button flags read false until set.
        /// </summary>
        public bool CoPilotVirtualButton
        {
            get => _settingsService.GetValueOrDefault(IdCoPilotVirtualButton, CoPilotVirtualButtonDefault);
            set => _settingsService.AddOrUpdateValue(IdCoPilotVirtualButton, value);
        }
        
        public bool CoPilotVirtualButtonOpenJob
        {
            get => _settingsService.GetValueOrDefault(IdCoPilotVirtualButtonOpenJob, CoPilotVirtualButtonOpenJobDefault);
            set => _settingsService.AddOrUpdateValue(IdCoPilotVirtualButtonOpenJob, value);
        }
        
        /// <summary>
        /// There is no default field. The string-typed null selects the string overload, so an
        /// unset location reads null.
        /// </summary>
        public string CoPilotVirtualButtonLocation
        {
            get => _settingsService.GetValueOrDefault(IdCoPilotVirtualButtonLocation, (string)null);
            set => _settingsService.AddOrUpdateValue(IdCoPilotVirtualButtonLocation, value);
        }

        /// <summary>
        /// Both alert-shown flags read false until set, and remain set until written false or
        /// removed by Clear.
        /// </summary>
        public bool ShownTooManyAssetsAlert
        {
            get => _settingsService.GetValueOrDefault(IdShownTooManyAssetsAlert, false);
            set => _settingsService.AddOrUpdateValue(IdShownTooManyAssetsAlert, value);
        }
        
        public bool ShownTooManyJobsAlert
        {
            get => _settingsService.GetValueOrDefault(IdShownTooManyJobsAlert, false);
            set => _settingsService.AddOrUpdateValue(IdShownTooManyJobsAlert, value);
        }
        
        /// <summary>
        /// Reads false when unset.
        /// </summary>
        public bool DownloadDocumentsAutomatically
        {
            get => _settingsService.GetValueOrDefault(IdDownloadDocumentsAutomatically, false);
            set => _settingsService.AddOrUpdateValue(IdDownloadDocumentsAutomatically, value);
        }
        
        /// <summary>
        /// Each dashboard section keeps its start and end dates under separate single keys, read
        /// with the same typed null fallback as the custom filter dates. An unset date is null.
        /// </summary>
        public DateTime? DashboardJobStartDate
        {
            get => _settingsService.GetValueOrDefault(IdDashboardJobStartDate, (DateTime?)null);
            set => _settingsService.AddOrUpdateValue(IdDashboardJobStartDate, value);
        }

        public DateTime? DashboardJobEndDate
        {
            get => _settingsService.GetValueOrDefault(IdDashboardJobEndDate, (DateTime?)null);
            set => _settingsService.AddOrUpdateValue(IdDashboardJobEndDate, value);
        }

        public DateTime? DashboardInspectionStartDate
        {
            get => _settingsService.GetValueOrDefault(IdDashboardInspectionStartDate, (DateTime?)null);
            set => _settingsService.AddOrUpdateValue(IdDashboardInspectionStartDate, value);
        }

        public DateTime? DashboardInspectionEndDate
        {
            get => _settingsService.GetValueOrDefault(IdDashboardInspectionEndDate, (DateTime?)null);
            set => _settingsService.AddOrUpdateValue(IdDashboardInspectionEndDate, value);
        }

        public DateTime? DashboardSurveillanceStartDate
        {
            get => _settingsService.GetValueOrDefault(IdDashboardSurveillanceStartDate, (DateTime?)null);
            set => _settingsService.AddOrUpdateValue(IdDashboardSurveillanceStartDate, value);
        }

        public DateTime? DashboardSurveillanceEndDate
        {
            get => _settingsService.GetValueOrDefault(IdDashboardSurveillanceEndDate, (DateTime?)null);
            set => _settingsService.AddOrUpdateValue(IdDashboardSurveillanceEndDate, value);
        }

        public DateTime? DashboardTimesheetStartDate
        {
            get => _settingsService.GetValueOrDefault(IdDashboardTimesheetStartDate, (DateTime?)null);
            set => _settingsService.AddOrUpdateValue(IdDashboardTimesheetStartDate, value);
        }

        public DateTime? DashboardTimesheetEndDate
        {
            get => _settingsService.GetValueOrDefault(IdDashboardTimesheetEndDate, (DateTime?)null);
            set => _settingsService.AddOrUpdateValue(IdDashboardTimesheetEndDate, value);
        }
    }
}
