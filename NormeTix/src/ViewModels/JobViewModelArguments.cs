/*
 * Options passed when opening a job list. They control adding, filtering, multi-select,
 * similar-job mode, links to an inspection or job, syncing, asset views and the map tab.
 */
using NormeTix.Data.DataServices.JobList;

namespace NormeTix.ViewModels
{
    public class JobViewModelArguments
    {
        public JobAndCapitalWorkFilter Filter { get; set; }
        /// <summary>
        /// AllowAdd and AllowFilter default to true. The other flags default to false and the
        /// nullable IDs to null, so callers only set what differs.
        /// </summary>
        public bool AllowAdd { get; set; } = true;
        public bool AllowFilter { get; set; } = true;
        public bool MultiSelect { get; set; }
        public string MultiSelectHeaderTitle { get; set; }
        public string MultiSelectConfirmText { get; set; }
        public bool SimilarJobs { get; set; }
        public int? SimilarJobsSourceJobId { get; set; }
        public string InspectionUniqueId { get; set; }
        public int? InspectionId { get; set; }
        public bool NavigateBackButton { get; set; }
        public int? LinkedJobID { get; set; }
        public string LinkedJobUniqueID { get; set; }
        public bool SyncWhenBrowsingLists { get; set; }
        public bool SyncWhenDataUpdated { get; set; }
        public bool AllowViewInspectionsOnAsset { get; set; }
        public bool AllowViewJobsOnAsset { get; set; }
        public bool DisableMapTab { get; set; }
    }
}
