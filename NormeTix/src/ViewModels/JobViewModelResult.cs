/*
 * Returned from a job list: merge outcome for similar jobs, change flag and selected jobs.
 */
using System.Collections.Generic;

namespace NormeTix.ViewModels
{
    public class JobViewModelResult
    {
        public bool? SimilarJobsMerged { get; set; }
        public int? SimilarJobsParentId { get; set; }

        public bool JobsChanged { get; set; }

        public List<JobListItemViewModel> SelectedJobs { get; set; }
    }
}
