/*
 * Declares the job list contract: a filtered, sorted and optionally paged list, single job or
 * capital work lookups, a count for the same filter type, and job locations for a list of job IDs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Models.Composite;

namespace NormeTix.Data.DataServices.JobList
{
    /// <summary>
    /// The values take default ints in order, from ResponseTime = 0 to ScheduledStart = 7.
    /// Inserting a value mid-list renumbers every value after it.
    /// </summary>
    public enum JobForListSortOrder
    {
        ResponseTime,
        Proximity,
        Priority,
        CreatedDate,
        ChainageForward,
        ChainageReverse,
        ModifiedDate,
        ScheduledStart
    }

    public interface IJobForListService
    {
        /// <summary>
        /// page and pageSize are both optional nullable ints, so a call can leave out paging
        /// entirely.
        /// </summary>
        Task<List<JobListItem>> GetListData(JobAndCapitalWorkFilter filter, JobForListSortOrder sortOrder, int? page = null, int? pageSize = null);

        /// <summary>
        /// Takes both a numeric job ID and a string unique ID. containerInspectionID is optional
        /// here and in GetCapitalWork.
        /// </summary>
        Task<JobListItem> GetJob(int jobId, string uniqueID, int? containerInspectionID = null);
        Task<JobListItem> GetCapitalWork(int capitalWorkId, int? containerInspectionID = null);

        Task<int> GetCount(JobAndCapitalWorkFilter filter);

        Task<List<JobLocation>> GetJobLocations(List<int> jobIds);
    }
}
