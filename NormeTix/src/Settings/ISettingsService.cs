/*
 * Declares a date-window enum and the app settings contract. Properties hold the signed-in user
 * and device state, the list filters, sort orders and distances for jobs, inspections and assets,
 * dashboard date windows per area, co-pilot options and one-off alert flags. Methods read and
 * write boolean filters and dashboard windows keyed by asset type, inspection type, job type or
 * custom job filter id. Other methods reset filters from the caller's current filter lists, give
 * default filter values, clear everything, and return all values as string pairs.
 */
using System;
using System.Collections.Generic;
using NormeTix.Data;
using NormeTix.Data.DataServices.InspectionList;
using NormeTix.Models;
using static NormeTix.DatabaseValue;

namespace NormeTix.Settings

{
    /// <summary>
    /// The implicit values 0 to 6 make Today the default. The members are not ordered by span:
    /// ThisMonth and NextMonth come before NextWeek, so numeric comparisons don't rank durations.
    /// </summary>
    public enum DateDuration
    {
        Today,
        ThisWeek,
        ThisMonth,
        NextMonth,
        NextWeek,
        Custom,
        Shift
    }
    public interface ISettingsService
    {
        string Environment { get; set; }
        string DropboxPath { get; set; }
        int UserId { get; set; }
        string UserName { get; set; }
        int CompanyId { get; set; }
        bool DeviceLocked { get; set; }
        string RegisteredUserName { get; set; }
        bool StartedUserSwitching { get; set; }
        /// <summary>
        /// Recent user ids are held as a single string rather than a list.
        /// </summary>
        string RecentUserIDs { get; set; }
        int DatabaseVersion { get; set; }

        bool ShowJobsPriorityLow { get; set; }
        bool ShowJobsPriorityMedium { get; set; }
        bool ShowJobsPriorityHigh { get; set; }
        bool ShowJobsPriorityUrgent { get; set; }
        /// <summary>
        /// Assignment filters are nullable ints, so they can hold no id; a SeparateFromRole flag
        /// sits beside each one.
        /// </summary>
        int? ShowJobsAssignedToUserID { get; set; }
        bool ShowJobsAssignedToUserIDSeparateFromRole { get; set; }
        int? ShowJobsAssignedToCompanyID { get; set; }

        bool ShowJobsFlagged { get; set; }
        /// <summary>
        /// Distance filters are nullable, so they can be left without a distance.
        /// </summary>
        int? JobDistanceFromMe { get; set; }
        int? AssetDistanceFromMe { get; set; }

        bool ShowCapitalWorksOpen { get; set; }
        bool ShowCapitalWorksInProgress { get; set; }
        bool ShowCapitalWorksCompleted { get; set; }

        string JobWorkflowItemCode { get; set; }

        bool AssetPlannedStage { get; set; }
        bool AssetActiveStage { get; set; }
        bool AssetDisposedStage { get; set; }
        bool AssetInactiveStage { get; set; }

        /// <summary>
        /// Sort orders are plain ints rather than enums, so the type does not limit them to a valid
        /// range.
        /// </summary>
        int JobOrderBy { get; set; }
        int InspectionOrderBy { get; set; }
        int AssetOrderBy { get; set; }

        int AlertFilter { get; set; }

        bool FollowMeActive { get; set; }
        bool InspectionFollowMeActive { get; set; }

        bool SatelliteViewActive { get; set; }
        bool EnableJobsAssignedToMe { get; set; }

        /// <summary>
        /// Each date filter pairs a nullable DateDuration with a nullable date field, and either
        /// may be null.
        /// </summary>
        DateDuration? JobDateDuration { get; set; }
        JobDateField? JobDateField { get; set; }

        DateDuration? InspectionDateDuration { get; set; }
        InspectionDateField? InspectionDateField { get; set; }

        int? InspectionAssignedUserId { get; set; }
        bool InspectionAssignedUserIdSeparateFromRole { get; set; }
        int? InspectionAssignedCompanyId { get; set; }

        string InspectionWorkflowItemCode { get; set; }

        /// <summary>
        /// Dashboard durations are ints, not DateDuration, and each area has nullable start and end
        /// dates.
        /// </summary>
        int DashboardJobDuration { get; set; }
        DateTime? DashboardJobStartDate { get; set; }
        DateTime? DashboardJobEndDate { get; set; }

        int DashboardInspectionDuration { get; set; }
        DateTime? DashboardInspectionStartDate { get; set; }
        DateTime? DashboardInspectionEndDate { get; set; }

        int DashboardSurveillanceDuration { get; set; }
        DateTime? DashboardSurveillanceStartDate { get; set; }
        DateTime? DashboardSurveillanceEndDate { get; set; }

        int DashboardTimesheetDuration { get; set; }
        DateTime? DashboardTimesheetStartDate { get; set; }
        DateTime? DashboardTimesheetEndDate { get; set; }

        bool CoPilotEnabledOnDevice { get; set; }
        bool CoPilotVirtualButton { get; set; }

        bool CoPilotVirtualButtonOpenJob { get; set; }

        /// <summary>
        /// The button location is a string, so the type does not fix its format.
        /// </summary>
        string CoPilotVirtualButtonLocation { get; set; }

        bool ShownTooManyAssetsAlert { get; set; }

        bool ShownTooManyJobsAlert { get; set; }

        bool DownloadDocumentsAutomatically { get; set; }

        /// <summary>
        /// These per-id getters for boolean filters take no default, unlike the job-type getters
        /// below, which take defaultValue.
        /// </summary>
        bool GetScheduledInspectionAssetTypeFilter(int assetTypeID);
        bool GetRunningInspectionAssetTypeFilter(int assetTypeID);
        bool GetPausedInspectionAssetTypeFilter(int assetTypeID);
        bool GetCompletedInspectionAssetTypeFilter(int assetTypeID);
        bool GetScheduledInspectionTypeFilter(int assetTypeID);
        bool GetOpenInspectionTypeFilter(int assetTypeID);
        bool GetCompletedInspectionTypeFilter(int assetTypeID);
        void SetScheduledInspectionAssetTypeFilter(int assetTypeID, bool value);
        void SetRunningInspectionAssetTypeFilter(int assetTypeID, bool value);
        void SetPausedInspectionAssetTypeFilter(int assetTypeID, bool value);
        void SetCompletedInspectionAssetTypeFilter(int assetTypeID, bool value);
        void SetScheduledInspectionTypeFilter(int inspectionTypeID, bool value);
        void SetOpenInspectionTypeFilter(int inspectionTypeID, bool value);
        void SetCompletedInspectionTypeFilter(int inspectionTypeID, bool value);

        bool GetAssetTypeForAssetFilter(int assetTypeID);
        void SetAssetTypeForAssetFilter(int assetTypeID, bool value);

        /// <summary>
        /// Each custom job filter id has its own dashboard duration and its own nullable start and
        /// end dates.
        /// </summary>
        int GetDashboardJobDurationForCustomJobFilterID(int customJobFilterID);
        void SetDashboardJobDurationForCustomJobFilterID(int customJobFilterID, int value);
        DateTime? GetDashboardJobStartDateForCustomJobFilterID(int customJobFilterID);
        void SetDashboardJobStartDateForCustomJobFilterID(int customJobFilterID, DateTime? value);
        DateTime? GetDashboardJobEndDateForCustomJobFilterID(int customJobFilterID);
        void SetDashboardJobEndDateForCustomJobFilterID(int customJobFilterID, DateTime? value);

        /// <summary>
        /// Job-type getters take a caller-supplied defaultValue, while the setters take only the
        /// value.
        /// </summary>
        bool GetShowOpenJobsForJobTypeID(int jobTypeID, bool defaultValue);
        void SetShowOpenJobsForJobTypeID(int jobTypeID, bool value);
        bool GetShowSubmittedJobsForJobTypeID(int jobTypeID, bool defaultValue);
        void SetShowSubmittedJobsForJobTypeID(int jobTypeID, bool value);
        bool GetShowApprovedJobsForJobTypeID(int jobTypeID, bool defaultValue);
        void SetShowApprovedJobsForJobTypeID(int jobTypeID, bool value);
        bool GetShowFutureJobsForJobTypeID(int jobTypeID, bool defaultValue);
        void SetShowFutureJobsForJobTypeID(int jobTypeID, bool value);
        bool GetShowCompletedJobsForJobTypeID(int jobTypeID, bool defaultValue);
        void SetShowCompletedJobsForJobTypeID(int jobTypeID, bool value);
        bool GetShowNoActionJobsForJobTypeID(int jobTypeID, bool defaultValue);
        void SetShowNoActionJobsForJobTypeID(int jobTypeID, bool value);

        /// <summary>
        /// Reset methods take the current type filter lists as input.
        /// </summary>
        void ResetJobFilteringToDefaults(List<Data.DataServices.JobList.JobTypeSubFilter> jobTypeFilters);

        void ResetInspectionFilteringToDefaults(
            List<InspectionAssetTypeFilter> assetTypeFilters,
            List<SurveillanceInspectionTypeFilter> inspectionTypeFilters);

        void ResetAssetFilteringToDefaults(List<Data.DataServices.AssetLocationAssets.AssetTypeForAssetFilter> assetTypeFilters);

        /// <summary>
        /// The submitted, approved and future defaults take no argument, while the open, completed
        /// and no-action defaults depend on ActivityType.
        /// </summary>
        bool GetDefaultSubmittedSetting();
        bool GetDefaultApprovedSetting();
        bool GetDefaultFutureSetting();

        bool GetDefaultOpenSettingForActivityType(ActivityType activityType);
        bool GetDefaultCompletedSettingForActivityType(ActivityType activityType);
        bool GetDefaultNoActionSettingForActivityType(ActivityType activityType);
        void Clear();

        /// <summary>
        /// Returns string-to-string pairs, so typed settings such as ints and dates come back as
        /// text.
        /// </summary>
        Dictionary<string,string> GetAllValues();
    }
}
