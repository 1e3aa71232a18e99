/*
 * Builds the text summaries for the job editor's links card: previous similar jobs, the source
 * inspection, inspections linked to this job, the parent job and the child jobs. Inspections come
 * from the inspection repository, and jobs come from the job list service resolved from the IoC
 * container. Results are written to view-model properties and the LinkedJobs collection, followed
 * by change notifications. Any exception is logged as critical and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Extras;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.ViewModels;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
	{
	    private async Task LoadLinksCardFromJob()
	    {
	        try
	        {
	            // Negative ids mark unsaved jobs and are shown as "New Job", so ids 12 and -3 give
	            // "12, New Job".
	            PreviousSimilarJobs = _childSimilarJobs == null ? "" : string.Join(", ", _childSimilarJobs.Select(job => job._id >= 0 ? job._id.ToString() : "New Job"));
	            FromInspection = Job?.InspectionID != null && Job.InspectionID >= 0
	                ? Job.InspectionID.ToString()
	                : (Job?.InspectionID != null ? "New Inspection" : "");

	            var jobId = Job?._id ?? 0;
	            var inspections = await _inspectionRepository.WhereAsync(inspection => inspection.JobID == jobId);
	            var inspectionIds = inspections?.Select(inspection => inspection._id);
	            var newInspections = "";
	            // Unsaved inspections have negative ids and are summarised as one "New …" phrase
	            // instead of being listed.
	            var newInspectionsCount = inspectionIds?.Count(id => id < 0) ?? 0;
	            if (newInspectionsCount > 0)
	            {
	                var niWords = StringUtility.WordsForNumber(newInspectionsCount, "inspection", "s");
	                newInspections = $"New {niWords.Noun}";
	                // Only positive ids are kept after the phrase, so an id of zero is dropped
	                // from the list.
	                inspectionIds = inspectionIds.Where(id => id > 0);
	                if (inspectionIds.Any()) { newInspections += ", "; }
	            }
	            JobInspections = $"{newInspections}{string.Join(", ", inspectionIds)}";

	            var jobRepository = Mvx.IoCProvider.Resolve<IJobForListService>();
	            if (Job.LinkedJobID != null)
	            {
	                var parentJobId = Job.LinkedJobID.GetValueOrDefault();
	                var parentJob = await jobRepository.GetJob(parentJobId, Job.LinkedJobUniqueID);
	                // If the parent cannot be loaded, the raw linked id is shown; a loaded parent
	                // with a non-positive JobID shows as "New Job".
	                ParentJob = parentJob != null ? (parentJob.JobID > 0 ? parentJob.JobID.ToString() : "New Job") : parentJobId.ToString();
	                ParentIntervention = parentJob?.FullInterventionDescription ?? " ";
	            }

	            // Child jobs are those whose link points at this job, across all job types,
	            // ordered by creation date.
	            var jobFilter = new JobAndCapitalWorkFilter { ShowAllJobTypes = true, LinkedJobId = Job._id };
	            _childJobs = await jobRepository.GetListData(jobFilter, JobForListSortOrder.CreatedDate);

	            LinkedJobs.ReplaceWith(_childJobs);
	            // These notifications follow the refill of LinkedJobs so bound views read the new
	            // child list.
	            await RaisePropertyChanged(() => ShowLinkedJobs);
	            await RaisePropertyChanged(() => ShowLinksCard);
	            await RaisePropertyChanged(() => LinkedJobTitle);
	        }
	        catch (Exception ex)
	        {
	            var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
	            // The error is swallowed, so any properties set before the failure keep their new
	            // values.
	            await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditJobViewModel), $"Failed to load links card, job {Job?._id} / {Job?.UniqueID}", ex, fullSyncService.LastUsedHost);
	        }
	    }
    }
}
