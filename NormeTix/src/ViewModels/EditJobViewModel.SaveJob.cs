/*
 * Saves an edited job to the local database and returns it as the table to upload. Save stamps
 * modification fields and fills in missing IDs, GPS, response, due date and intervention. It then
 * writes the job, followed by its workflows, any created inspections, a new comment, the
 * completion of child jobs, actions and remembered settings, and can mark a linked job as made
 * safe. The dependent rows read Job._id only after the job has been written. Workflow errors are
 * caught on their own so the save goes on, while any other exception stops the save and returns
 * null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Services;
using static NormeTix.DatabaseValue;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross;
using NormeTix.Data.Repository;
using NormeTix.Extras;
using NormeTix.LocalModels;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        /// <summary>
        /// Saves the edited job and its related rows, then returns the job as the table to upload.
        /// On any exception it logs, alerts the user and returns null.
        /// </summary>
        /// <summary>
        /// Similar jobs merged into this job follow its completion.
        /// </summary>
        private async Task UpdateSimilarJobs(List<Job> similarJobs)
        {
            // An empty list does nothing; each child job copies the three completion fields from
            // the current job and gets a new modified stamp.
            foreach (var similarJob in similarJobs)
            {
                similarJob.Completed = Job.Completed;
                similarJob.CompletedDate = Job.CompletedDate;
                similarJob.CompletedUserID = Job.CompletedUserID;
                similarJob.Modified = TimeUtility.UnixTime;
                similarJob.ModifiedUserID = App.UserID;
                // Each update is awaited before the next one starts, so the child jobs are written
                // one at a time.
                await _jobRepository.UpdateAsync(similarJob);
            }
        }

        private async Task<List<ITableUploadable>> Save(SystemUser currentUser)
        {
            try
            {
                // ActualModified is read again as MadeSafeDate further down, so both dates match
                // when the job is made safe in this save.
                Job.ActualModified = TimeUtility.UnixTime;
                Job.Modified = TimeUtility.UnixTime;
                Job.ModifiedUserID = App.UserID;
                // The link comes straight from the view parameters, with no lookup of the linked
                // job.
                if (_parameter.SetLinkedIDWithoutCopy)
                {
                    Job.LinkedJobID = _parameter.JobIDLinkedJob;
                    Job.LinkedJobUniqueID = _parameter.JobUniqueIDLinkedJob;
                }
                // Only null triggers a new GUID; an existing ID, even an empty string, is kept.
                if (Job.UniqueID == null)
                {
                    Job.UniqueID = Guid.NewGuid().ToString();
                }

                // This runs before the pre-approval check below, so that check can override the
                // approval fields for a new job.
                await AdjustCompletedApprovedAuditDetails();

                // A job with _id 0 is new, so only new jobs of activity type 5 are stamped as
                // pre-approved, using local time.
                if (Job._id == 0 && JobType?.ActivityType == 5)
                {
                    Job.ApprovedNumber = "PRE APPROVED";
                    Job.ApprovedDate = TimeUtility.UnixTimeLocal;
                    Job.ApprovedUserID = App.UserID;
                }

                // GPS is filled only when the row lacks either coordinate and memory holds both,
                // so a half-set row pair is replaced as a whole; the repair is logged as critical.
                if ((!Job.GPSLat.HasValue || !Job.GPSLong.HasValue) && JobGpsLat.HasValue && JobGpsLong.HasValue)
                {
                    Job.GPSLat = (decimal?)JobGpsLat;
                    Job.GPSLong = (decimal?)JobGpsLong;
                    await _logService.AddLog(LogLevel.Critical, "EditJobViewModel", "Job GPS Lat/Long was null in the row, but not in memory for job " + Job.UniqueID + ".  Filling in now.");
                }

                // When scheduling is off, all three scheduling fields are cleared so an earlier
                // schedule does not stay on the row.
                if (SchedulingJob)
                {
                    Job.PlannedStart = TimeUtility.UnixTimeFromDate(ScheduledFrom);
                    Job.PlannedCompletion = TimeUtility.UnixTimeFromDate(ScheduledTo);
                    Job.ScheduledUserID = ScheduledUserID;
                }
                else
                {
                    Job.PlannedStart = null;
                    Job.PlannedCompletion = null;
                    Job.ScheduledUserID = null;
                }

                // Made-safe is recorded only when the toggle is set and displayed and a linked job
                // or child intervention is in play; the due date is then moved by the made-safe
                // setting.
                if (MadeSafe && MadeSafeDisplayed && (CreateLinkedJobEnabled || SelectedChildJobIntervention != null))
                {
                    Job.MadeSafe = true;
                    Job.MadeSafeDate = Job.ActualModified;
                    var jobTypeId = JobType._id;
                    // With a hazard response, the day offset comes from the job type's
                    // HazardJobTypeID; if the type row or that ID is missing, the current job type
                    // ID is used.
                    if (DeterminedResponse?.HazardResponseID.HasValue == true)
                    {
                        var jobType = await _jobTypeRepository.FindAsync(JobType._id);
                        jobTypeId = jobType?.HazardJobTypeID ?? jobTypeId;
                    }
                    Job.DueDate = await AdjustDateByMadeSafeDueDateAddDaysSetting(Job.DueDate, jobTypeId);
                }

                // The originals are captured so SetResponseAndDueDate cannot blank existing
                // values: with DueDate set and ResponseID null, a call that leaves DueDate null
                // gets the original date restored.
                if (!Job.DueDate.HasValue || !Job.ResponseID.HasValue || Job.InterventionID == 0)
                {
                    var originalDueDate = Job.DueDate;
                    var originalResponseId = Job.ResponseID;
                    var originalInterventionId = Job.InterventionID;

                    await SetResponseAndDueDate();

                    if (!Job.DueDate.HasValue)
                    {
                        Job.DueDate = originalDueDate;
                    }
                    if (!Job.ResponseID.HasValue)
                    {
                        Job.ResponseID = originalResponseId;
                    }

                    // Logging happens only when a value actually changed, and the log call is not
                    // awaited.
                    if (originalDueDate != Job.DueDate || originalResponseId != Job.ResponseID || originalInterventionId != Job.InterventionID)
                    {
                        var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                        _logService.AddServerAndLocalLog(LogLevel.Critical, "EditJobViewModel",
                            string.Format("Job ResponseID ({0}) / DueDate ({1}) / InterventionID ({2}) was null for {3}.  Filling in now with {4} / {5} / {6}.",
                                originalResponseId, originalDueDate, originalInterventionId, Job.UniqueID ?? "", Job.ResponseID, Job.DueDate, Job.InterventionID),
                            fullSyncService.LastUsedHost, true, null, null).DoNotAwait();

                        // An intervention still at 0 is taken from the chosen response when that
                        // response row exists.
                        if (Job.InterventionID == 0 && Job.ResponseID.HasValue)
                        {
                            var response = await _responseRepository.FindAsync(r => r._id == Job.ResponseID);
                            if (response != null)
                            {
                                Job.InterventionID = response.InterventionID;
                            }
                        }
                    }
                }

                await ApplyContractReferenceValues(0);

                if (Job._id == 0)
                {
                    // New jobs are always saved with CoPilot false.
                    Job.CoPilot = false;
                }

                await _jobRepository.InsertOrUpdateAsync(Job, true);

                // Workflow failures alert the user but do not stop the rest of the save.
                try
                {
                    // Complete and NoAction pick workflow defaults; any other mode passes null.
                    WorkflowDefaultFor? defaultFor = null;
                    if (ConfirmMode == SaveMode.Complete)
                    {
                        defaultFor = WorkflowDefaultFor.JobComplete;
                    }
                    else if (ConfirmMode == SaveMode.NoAction)
                    {
                        defaultFor = WorkflowDefaultFor.JobNoActionRequired;
                    }
                    await WorkflowViewModel.SaveChangesWithDefaults(Job._id, defaultFor);
                }
                catch (Exception ex)
                {
                    await _logService.AddLog(LogLevel.Critical, "EditJobViewModel", string.Format("Unable to save workflows for job: {0}", Job?._id), ex);
                    await _userDialogService.AlertAsync("An unknown error has occurred and your workflow changes were unable to be saved.");
                }

                // A null list counts as empty; inspections no longer in the database are skipped
                // and the others are linked to this job.
                foreach (var uniqueID in _parameter.CreatedSurveillanceUniqueIDs ?? new List<string>())
                {
                    var inspection = await _inspectionRepository.FindAsync(i => i.UniqueID == uniqueID);
                    if (inspection == null)
                    {
                        continue;
                    }
                    inspection.JobID = Job._id;
                    inspection.JobUniqueID = Job.UniqueID;
                    await _inspectionRepository.InsertOrUpdateAsync(inspection, true);
                }

                // Trim(' ') strips only spaces, so a comment made only of spaces is skipped, but
                // one holding tabs or newlines is saved; the stored text is untrimmed.
                if (!string.IsNullOrEmpty(Comments?.Trim(' ')))
                {
                    var comment = new JobComment
                    {
                        ActualModified = TimeUtility.UnixTime,
                        Comment = Comments
                    };
                    comment.CreatedFirstName = currentUser?.Firstname ?? "";
                    comment.CreatedLastName = currentUser?.Lastname ?? "";
                    comment.JobID = Job._id;
                    comment.JobUniqueID = Job.UniqueID;
                    comment.Modified = TimeUtility.UnixTime;
                    comment.ModifiedUserID = App.UserID;
                    comment.Status = 0;
                    comment.UniqueID = Guid.NewGuid().ToString();
                    comment.CoPilot = false;
                    await _jobCommentRepository.InsertAsync(comment, true);
                }

                // Child jobs are those whose ParentJobID equals this job's _id; the background
                // update is awaited, so it ends before the actions are saved.
                var similarJobs = await _jobRepository.WhereAsync(job => job.ParentJobID == Job._id);
                await Task.Run(() => UpdateSimilarJobs(similarJobs));

                await SaveActions(Job._id, Job.UniqueID);

                // This is remembered only for new jobs with the setting on, keyed by contract ID
                // or 0. For example, user 42 is stored as "U_42", and with no user and no company
                // the value is "C_0".
                if (await _dbSettingService.GetBooleanValue("Remember Job Assigned User", false) && SelectedAssignedCompanyOrUser != null && NewJob)
                {
                    string settingValue;
                    if (SelectedAssignedCompanyOrUser.SystemUser != null)
                    {
                        settingValue = string.Format("U_{0}", SelectedAssignedCompanyOrUser.SystemUser._id);
                    }
                    else
                    {
                        settingValue = string.Format("C_{0}", SelectedAssignedCompanyOrUser?.Company?._id ?? 0);
                    }
                    await _dbSettingService.SaveSettingListItemForRecord("Saved Job Assigned User or Company", SelectedContract?._id ?? 0, settingValue);
                }

                // The expanded state is stored only when parent asset types exist.
                if (!ParentAssetTypes.IsNullOrEmpty())
                {
                    await _dbSettingService.SetBooleanValue("Job Parent Asset Expanded", ParentAssetAndTypeShowing);
                }

                // Because MakingSafe must be true here, the linked job can only be switched to
                // made safe, never back.
                if (_parameter.CreatingLinkedJob && !string.IsNullOrWhiteSpace(Job.LinkedJobUniqueID) && _parameter.MakingSafe)
                {
                    var linkedJob = await _jobRepository.FindAsync(j => j.UniqueID == Job.LinkedJobUniqueID);
                    if (linkedJob != null)
                    {
                        var wasMadeSafe = linkedJob.MadeSafe.GetValueOrDefault();
                        linkedJob.MadeSafe = _parameter.MakingSafe;
                        // Dates are stamped only on a change from not-safe to safe; a null
                        // _madeSafeDueDate keeps the linked job's due date.
                        if (linkedJob.MadeSafe == true && !wasMadeSafe)
                        {
                            linkedJob.MadeSafeDate = TimeUtility.UnixTime;
                            linkedJob.ActualModified = linkedJob.MadeSafeDate.Value;
                            linkedJob.DueDate = _madeSafeDueDate ?? linkedJob.DueDate;
                        }
                        // The linked job is written only when its made-safe state changed.
                        if (wasMadeSafe != (linkedJob.MadeSafe == true))
                        {
                            await _jobRepository.InsertOrUpdateAsync(linkedJob, true);
                        }
                    }
                }

                // The result is a single-item list holding the saved job.
                if (Job != null)
                {
                    return new List<ITableUploadable>()
                    {
                        Job
                    };
                }
                return null;
            }
            catch (Exception ex)
            {
                // Rows already written before the exception stay in place; the alert is shown
                // without awaiting and null is returned.
                await _logService.AddLog(LogLevel.Critical, "EditJobViewModel", string.Format("Unable to save job: {0}", Job?._id), ex);
                _userDialogService.Alert("We weren't able to save the job.  Please reopen the job and try again.", "Unable to save job");
                return null;
            }
        }
    }
}
