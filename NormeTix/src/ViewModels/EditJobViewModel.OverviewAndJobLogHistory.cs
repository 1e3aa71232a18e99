/*
 * Builds the job screen's overview rows and its change histories, and loads the timesheet types
 * offered for the job. LoadOverview turns the current Job into labelled rows in OverviewItems.
 * LoadHistoryFromJobLog reads the job's log rows oldest first, adds a row from the live Job when
 * that is newer, then passes each row through a chain of CheckFor methods. Each check compares one
 * field with the value carried over from the previous row, adds a history entry when the two
 * differ, and returns the value to carry on. All checks share one list of users and companies
 * through GetCompanyOrUserName, so ids already fetched can be answered from that list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

using Newtonsoft.Json;

using NetTopologySuite.Geometries;

using Pluralize.NET;

using static NormeTix.Constants;
using NormeTix.Data.DataServices.TimesheetTypesWithCompany;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        private async Task LoadOverview()
        {
            try
            {
                // Set before any lookup, so the section stays visible even when loading fails and
                // the catch runs.
                ShowOverview = true;

                // Find assigned user
                var assignedUser = (await _systemUserRepository.WhereAsync(u =>
                    u._id == Job.AssignedUserID))?.FirstOrDefault();

                // Get status
                string status;

                // Completion wins over approval: a job whose Completed is anything but Open reads
                // "Complete" even with ApprovedDate set, and only open jobs are split into
                // "Approved" or "Incomplete" by whether ApprovedDate is null.
                if (Job.Completed != (int)DatabaseValue.JobCompleteStatus.Open)
                    status = "Complete";
                else if (Job.ApprovedDate != null)
                    status = "Approved";
                else
                    status = "Incomplete";

                DateTime createdDate = Job.CreatedDate.AsUnixTime();

                // "Assigned to" puts a space after the first name only when it is non-empty, so
                // Firstname "" and Lastname "X" give "X"; with no user found every part is null,
                // and string concatenation turns that into an empty value.
                var jobOverview = new List<OverviewItem>
                {
                    new OverviewItem {Label = "Job created by", Value = Job.CreatedFirstName + " " + Job.CreatedLastName},
                    new OverviewItem
                    {
                        Label = "Created on",
                        Value = $"{createdDate.ToString(Constants.LongDateOnlyFormat)} at " +
                                $"{createdDate.ToString(CompanySettings.TimeFormat)}"
                    },
                    new OverviewItem
                    {
                        Label = "Assigned to",
                        Value = assignedUser?.Firstname + ((assignedUser?.Firstname ?? "") != "" ? " " : "") +
                                assignedUser?.Lastname
                    },
                    new OverviewItem {Label = "Currently", Value = status}
                };

                // The ID row goes first, and only for ids above zero; a job with id 0 or less gets
                // no ID row.
                if (Job._id > 0)
                    jobOverview.Insert(0, new OverviewItem { Label = "Job ID", Value = Job._id.ToString() });

                // Appended last with an empty label, and only when MadeSafe is true.
                if (Job.MadeSafe == true)
                    jobOverview.Add(new OverviewItem { Label = "", Value = "Made Safe" });

                // The rows are built in full before they touch OverviewItems, so an exception
                // while building leaves the previous rows on screen.
                OverviewItems.Clear();
                OverviewItems.AddRange(jobOverview);
            }
            catch (Exception exception)
            {
                // The failure is logged locally as critical with the job id, the standard alert is
                // shown, and the exception is not rethrown.
                await _logService.AddLog(LogLevel.Critical, "EditJobViewModel", $"Error loading overview for job {Job._id}", exception);
                ShowAlert(StandardErrorTitle, StandardErrorMessage);
            }
        }

        private async Task LoadHistoryFromJobLog()
        {
            try
            {
                // Sorting ascending by Modified makes the last element the newest and lets every
                // check see changes in time order.
                var jobLogs = (await _jobLogRepository.WhereAsync(log => log.JobID == Job._id))?
                    .OrderBy(log => log.Modified).ToList();

                // With no logs, or when the live Job was modified after the newest log, the Job's
                // current state is appended as a final row. Last log Modified 100 and Job.Modified
                // 150 adds a row; Job.Modified 100 adds none, and a null Job.Modified never
                // compares as greater.
                if (!jobLogs.Any() || Job.Modified > jobLogs.Last().Modified)
                {
                    // This row exists only in this list; it copies the Job's tracked fields so the
                    // current state becomes the last step of every history.
                    var jobLog = new JobLog
                    {
                        Modified = Job.Modified,
                        ActualModified = Job.ActualModified,
                        ModifiedUserID = Job.ModifiedUserID,

                        Priority = Job.Priority,

                        Quantity = Job.Quantity,

                        UnitID = Job.UnitID,
                        InterventionID = Job.InterventionID,
                        AssignedUserID = Job.AssignedUserID,
                        AssignedDate = Job.AssignedDate,

                        AuditDate = Job.AuditDate,
                        AuditPass = Job.AuditPass,
                        AuditUserID = Job.AuditUserID,

                        ApprovedDate = Job.ApprovedDate,
                        ApprovedNumber = Job.ApprovedNumber,
                        ApprovedUserID = Job.ApprovedUserID,

                        Completed = Job.Completed,
                        CompletedDate = Job.CompletedDate,
                        CompletedUserID = Job.CompletedUserID,

                        CompletedLastName = Job.CompletedLastName,
                        CompletedFirstName = Job.CompletedFirstName
                    };

                    jobLogs.Add(jobLog);
                }

                // Three per-field lists, plus one combined timeline that gets assignment,
                // inspection, approval and completion entries in the order they are found.
                var priorityChanges = new List<EditJobViewHistoricalItemViewModel>();
                var quantityChanges = new List<EditJobViewHistoricalItemViewModel>();
                var interventionChanges = new List<EditJobViewHistoricalItemViewModel>();
                var jobHistoryChanges = new List<EditJobViewHistoricalItemViewModel>();

                // Lookup lists shared by every check in this load; interventions and units start
                // with the current selections so those can be found without a query.
                var usersOrCompanies = new List<CompanyOrSystemUser>();
                var activities = new List<Activity> { SelectedActivity };
                var interventions = new List<Intervention> { SelectedIntervention };
                var units = new List<Unit> { SelectedUnit };

                // Carried values start as null, so the first log records an entry for each field
                // it has set. completed starts at 0 instead: a first log with Completed 0 records
                // nothing for completion, while any other value, null included, does.
                DatabaseValue.Priority? priority = null;
                QuantityAndUnit quantityAndUnit = null;
                int? interventionId = null;
                bool? auditPass = null;
                string approvedNumber = null;
                int? completed = 0;
                int? assignedUserId = null;

                // Within one log the calls run in a fixed order, which sets the timeline order for
                // changes in the same row: assignment, then inspection, then approval, then
                // completion.
                for (int i = 0; i < jobLogs.Count; i++)
                {
                    var log = jobLogs[i];

                    priority = await CheckForPriorityChange(log, priority, priorityChanges, usersOrCompanies);
                    // Quantity and unit are carried together as one QuantityAndUnit value, with
                    // their entries going to quantityChanges.
                    quantityAndUnit = await HandleLog(log, quantityAndUnit, usersOrCompanies, interventions, units, quantityChanges);
                    interventionId = await CheckForInterventionChange(log, interventionId, interventionChanges, interventions, usersOrCompanies);
                    assignedUserId = await CheckForAssignmentChange(log, assignedUserId, jobHistoryChanges, usersOrCompanies);
                    auditPass = await CheckForAuditPassChange(log, auditPass, jobHistoryChanges, usersOrCompanies);
                    approvedNumber = await CheckForApprovedNumberChange(log, approvedNumber, jobHistoryChanges, usersOrCompanies);
                    completed = await CheckForCompletedChange(log, completed, jobHistoryChanges, usersOrCompanies);
                }

                // Each history is cleared and refilled, then its HasItems property is raised so
                // bound views update.
                PriorityHistory.Clear();
                PriorityHistory.AddRange(priorityChanges);
                await RaisePropertyChanged(() => PriorityHistoryHasItems);

                QuantityHistory.Clear();
                QuantityHistory.AddRange(quantityChanges);
                await RaisePropertyChanged(() => QuantityHistoryHasItems);

                InterventionHistory.Clear();
                InterventionHistory.AddRange(interventionChanges);
                await RaisePropertyChanged(() => InterventionHistoryHasItems);

                JobHistory.Clear();
                // Centring is applied to every found entry; the entries added below set Centred
                // themselves.
                jobHistoryChanges.ForEach(change => change.Centred = true);

                // When no timeline change was found, a single placeholder names the user for
                // App.UserID as the default assignee.
                if (jobHistoryChanges.Count == 0)
                {
                    string userName = await GetCompanyOrUserName(usersOrCompanies, App.UserID);

                    JobHistory.AddRange(new[]
                    {
                        new EditJobViewHistoricalItemViewModel
                        {
                            Header = "Default Assigned To", Value = $"New Job > {userName}", Centred = true
                        }
                    });
                }
                else
                {
                    // Otherwise a heading naming the job's current AssignedUserID is placed at
                    // index 0, above the first change found.
                    string userName = await GetCompanyOrUserName(usersOrCompanies, Job.AssignedUserID);

                    jobHistoryChanges.Insert(0,
                        new EditJobViewHistoricalItemViewModel
                        {
                            Header = $"Currently Assigned To {userName}",
                            Value = "",
                            Centred = true
                        });

                    JobHistory.AddRange(jobHistoryChanges);
                }

                await RaisePropertyChanged(() => JobHistoryHasItems);
            }
            catch (Exception exception)
            {
                // The sync service is resolved from the container only for LastUsedHost, which is
                // sent with the error to both the server and the local log.
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, "EditJobViewModel", $"Error loading history for job {Job._id}",
                    exception, fullSyncService.LastUsedHost);

                // The method ends with this alert and does not rethrow, so the history lists keep
                // whatever they held before.
                ShowAlert(StandardErrorTitle, "Historical values were unable to be loaded for this job.  Please contact support if this problem persists.");
            }
        }

        private async Task<T> GetFromListOrDatabase<T>(int id, List<T> list, Func<T, int, bool> listSelector, Func<int, Task<List<T>>> databaseQuery)
            where T : class, new()
        {
            // The list is checked first with the caller's selector; a null list is allowed here
            // and simply means nothing is cached or stored.
            var item = list?.FirstOrDefault(i => listSelector(i, id));
            if (item == null)
            {
                // The query returns a list and only its first item is used. Found items join the
                // list, but a null result is not stored, so a missing id is queried again on each
                // call.
                item = (await databaseQuery(id)).FirstOrDefault();
                
                if (!(item is null))
                    list?.Add(item);
            }

            return item;
        }

        private async Task<T> GetFromListOrDatabase<T>(int id, List<T> list, Func<T, int, bool> listSelector, Func<int, Task<T>> databaseQuery)
            where T : class, new()
        {
            // Unlike the overload above, this one reads the list directly, so it needs a non-null
            // list; its query returns a single item.
            var item = list.FirstOrDefault(i => listSelector(i, id));
            if (item == null)
            {
                item = await databaseQuery(id);

                if (!(item is null))
                    list.Add(item);
            }

            return item;
        }

        private async Task<string> GetCompanyOrUserName(List<CompanyOrSystemUser> usersOrCompanies, int userId)
        {
            // The lookup is scoped to the selected contract's id, or to Job.ContractID when no
            // contract is selected.
            var companyOrSystemUser = await GetFromListOrDatabase(userId, usersOrCompanies,
                (u, id) => u.SystemUser._id == id,
                id => _companyOrSystemUserService.GetCompanyOrUser(id, SelectedContract?._id ?? Job.ContractID));


            // Resolution order: a system user visible to the current user gives "First Last", or
            // "Unknown user" when SystemUser is null; failing that, a set Company gives its Name;
            // a hidden user with no company stays "Unknown".
            string userName = "Unknown";
            if (companyOrSystemUser?.SystemUserVisibleToCurrentUser == true)
            {
                userName = companyOrSystemUser?.SystemUser == null ? "Unknown user" : $"{companyOrSystemUser.SystemUser.Firstname} {companyOrSystemUser.SystemUser.Lastname}";
            }
            else if (companyOrSystemUser?.Company != null)
            {
                userName = companyOrSystemUser?.Company == null ? "Unknown company" : companyOrSystemUser.Company.Name;
            }

            return userName;
        }

        private async Task<DatabaseValue.Priority?> CheckForPriorityChange(JobLog log, DatabaseValue.Priority? priority, List<EditJobViewHistoricalItemViewModel> priorityChanges, List<CompanyOrSystemUser> usersOrCompanies)
        {
            // Compared as int?, so a null log priority after a null carried value records nothing,
            // while null after a set priority does.
            if (log.Priority != (int?)priority)
            {
                // A log with no priority carries null on, shown as "Unknown".
                priority = (DatabaseValue.Priority?)log.Priority;

                // The change is credited to whoever modified this log row.
                string userName = await GetCompanyOrUserName(usersOrCompanies, log.ModifiedUserID);
                var priorityName = DatabaseValue.PriorityName(priority);
                if (priorityName == "")
                    priorityName = "Unknown";

                // Header is "user - elapsed - priority", with elapsed as a single-unit span of
                // TimeUtility.UnixTime minus ActualModified. A missing ActualModified counts as 0,
                // so the span then covers the whole UnixTime value.
                priorityChanges.Add(
                    new EditJobViewHistoricalItemViewModel
                    {
                        Header = userName + " - " + TimeUtility.GetTimeSpanStringSingleUnit(
                                     TimeUtility.UnixTime - log.ActualModified.GetValueOrDefault(), false) +
                                 " - " + priorityName,
                        Value = ""
                    });
            }

            return priority;
        }

        private async Task<int?> CheckForInterventionChange(JobLog log, int? interventionId, List<EditJobViewHistoricalItemViewModel> interventionChanges, List<Intervention> interventions, List<CompanyOrSystemUser> usersOrCompanies)
        {
            // Clearing the intervention also counts as a change and adds an entry.
            if (log.InterventionID != interventionId)
            {
                interventionId = log.InterventionID;

                string userName = await GetCompanyOrUserName(usersOrCompanies, log.ModifiedUserID);

                // A null InterventionID is looked up as id 0.
                var intervention = await GetFromListOrDatabase(log.InterventionID.GetValueOrDefault(), interventions,
                    (inter, id) => inter._id == id,
                    id => _interventionService.WhereAsync(interv => interv._id == id));

                // Code "A1" with Name "N" shows "(A1) N"; a null Code shows just the name; no
                // intervention found shows "unknown intervention".
                string value = intervention?.Code != null ? $"({intervention.Code}) {intervention.Name}" : intervention?.Name ?? "unknown intervention";

                interventionChanges.Add(
                    new EditJobViewHistoricalItemViewModel
                    {
                        Header = userName + " - " + TimeUtility.GetTimeSpanStringSingleUnit(
                                     TimeUtility.UnixTime - log.ActualModified.GetValueOrDefault(), false),
                        Value = value
                    });
            }

            return interventionId;
        }

        private async Task<int?> CheckForAssignmentChange(JobLog log, int? assignedUserId, List<EditJobViewHistoricalItemViewModel> jobHistoryChanges, List<CompanyOrSystemUser> usersOrCompanies)
        {
            if (log.AssignedUserID != assignedUserId)
            {
                // The previous assignee is named before the carried id is overwritten; a null
                // previous id means a first assignment, with no "previous >" part.
                string previousUserName = assignedUserId == null ? null : await GetCompanyOrUserName(usersOrCompanies, assignedUserId.Value);

                assignedUserId = log.AssignedUserID;

                // A null new assignee is looked up as id 0.
                string userName = await GetCompanyOrUserName(usersOrCompanies, assignedUserId.GetValueOrDefault());

                DateTime? actualModified = log.ActualModified?.AsUnixTime();

                // The date comes from ActualModified in local time, with the time written before
                // the date.
                string dateString = actualModified.HasValue ? $"{actualModified.Value.ToLocalTime().ToString(CompanySettings.TimeFormat)} on {actualModified.Value.ToLocalTime().ToString(CompanySettings.DateFormat)}" : "unknown date";

                // Previous "A" and new "B" give the header "A >  B", with two spaces because the
                // new part starts with its own space; a first assignment gives " B".
                jobHistoryChanges.Add(
                    new EditJobViewHistoricalItemViewModel
                    {
                        Header = (previousUserName == null ? "" : $"{previousUserName} > ") + $" {userName}",
                        Value = $"Assigned at {dateString}"
                    });
            }

            return assignedUserId;
        }

        private async Task<bool?> CheckForAuditPassChange(JobLog log, bool? auditPass, List<EditJobViewHistoricalItemViewModel> jobHistoryChanges, List<CompanyOrSystemUser> usersOrCompanies)
        {
            // Three states each produce their own entry: true is a pass, false a fail and null a
            // cleared inspection.
            if (log.AuditPass != auditPass)
            {
                auditPass = log.AuditPass;

                string userName = await GetCompanyOrUserName(usersOrCompanies, log.ModifiedUserID);

                // AuditDate is shown as AsUnixTime returns it, without the ToLocalTime used for
                // assignment dates.
                DateTime? auditDate = log.AuditDate?.AsUnixTime();

                string auditDateString = !auditDate.HasValue ? "unknown date" : $"{auditDate.Value.ToString(CompanySettings.TimeFormat)} on {auditDate.Value.ToString(CompanySettings.DateFormat)}";

                if (log.AuditPass == true)
                    jobHistoryChanges.Add(new EditJobViewHistoricalItemViewModel { Header = $"{userName} > Passed Inspection", Value = $"Passed at {auditDateString}" });
                else if (log.AuditPass == false)
                    jobHistoryChanges.Add(new EditJobViewHistoricalItemViewModel { Header = $"{userName} > Failed Inspection", Value = $"Failed at {auditDateString}" });
                else
                    jobHistoryChanges.Add(new EditJobViewHistoricalItemViewModel { Header = $"{userName} > Inspection Cleared", Value = $"Cleared at {auditDateString}" });
            }

            return auditPass;
        }

        private async Task<string> CheckForApprovedNumberChange(JobLog log, string approvedNumber, List<EditJobViewHistoricalItemViewModel> jobHistoryChanges, List<CompanyOrSystemUser> usersOrCompanies)
        {
            // Null and "" count as equal, so switching between them records nothing; a
            // whitespace-only number does differ from "" here, yet the branch below treats it as
            // an unapproval.
            if ((log.ApprovedNumber ?? string.Empty) != (approvedNumber ?? string.Empty))
            {
                approvedNumber = log.ApprovedNumber;

                // An emptied number is read as an unapproval, credited to the log's modifier and
                // dated by ActualModified in local time.
                if (string.IsNullOrWhiteSpace(log.ApprovedNumber))
                {
                    string userName = await GetCompanyOrUserName(usersOrCompanies, log.ModifiedUserID);

                    DateTime? modified = log.ActualModified?.AsUnixTime();

                    string approvedDateString = modified.HasValue ?
                        $"{modified.Value.ToLocalTime().ToString(CompanySettings.TimeFormat)} on {modified.Value.ToLocalTime().ToString(CompanySettings.DateFormat)}" : "unknown date";

                    jobHistoryChanges.Add(new EditJobViewHistoricalItemViewModel { Header = $"{userName} > Unapproved Job", Value = $"Unapproved at {approvedDateString}" });
                }
                else
                {
                    // An approval is credited to ApprovedUserID, or to the modifier when that is
                    // null, and dated by ApprovedDate without local conversion.
                    string userName = await GetCompanyOrUserName(usersOrCompanies, log.ApprovedUserID ?? log.ModifiedUserID);

                    DateTime? approvedDate = log.ApprovedDate?.AsUnixTime();

                    string approvedDateString = approvedDate.HasValue ?
                        $"{approvedDate.Value.ToString(CompanySettings.TimeFormat)} on {approvedDate.Value.ToString(CompanySettings.DateFormat)}" : "unknown date";

                    jobHistoryChanges.Add(new EditJobViewHistoricalItemViewModel { Header = $"{userName} > Approved Job", Value = $"Approved at {approvedDateString}" });
                }
            }

            return approvedNumber;
        }

        private async Task<int?> CheckForCompletedChange(JobLog log, int? completed, List<EditJobViewHistoricalItemViewModel> jobHistoryChanges, List<CompanyOrSystemUser> usersOrCompanies)
        {
            if (log.Completed != completed)
            {
                completed = log.Completed;

                // Any value other than Open, null included, is recorded as a completion.
                if (log.Completed != (int)DatabaseValue.JobCompleteStatus.Open)
                {
                    // Credited to CompletedUserID, or to the log's modifier when no completer is
                    // stored.
                    string userName = await GetCompanyOrUserName(usersOrCompanies, log.CompletedUserID ?? log.ModifiedUserID);

                    DateTime? completedDate = log.CompletedDate?.AsUnixTime();

                    string completedDateString = completedDate.HasValue ? $"{completedDate.Value.ToString(CompanySettings.TimeFormat)} on {completedDate.Value.ToString(CompanySettings.DateFormat)}" : "unknown date";

                    jobHistoryChanges.Add(new EditJobViewHistoricalItemViewModel { Header = $"{userName} > Job Completed", Value = $"Completed at {completedDateString}" });
                }
                else
                {
                    string userName = await GetCompanyOrUserName(usersOrCompanies, log.ModifiedUserID);

                    // A reopening is dated by Modified rather than ActualModified, converted to
                    // local time.
                    DateTime? modified = log.Modified?.AsUnixTime();

                    string modifiedDateString = modified.HasValue ? $"{modified.Value.ToLocalTime().ToString(CompanySettings.TimeFormat)} on {modified.Value.ToLocalTime().ToString(CompanySettings.DateFormat)}" : "unknown date";

                    jobHistoryChanges.Add(new EditJobViewHistoricalItemViewModel { Header = $"{userName} > Job Reopened", Value = $"Reopened at {modifiedDateString}" });
                }
            }

            return completed;
        }

        private async Task PopulateTimesheetTypes()
        {
            // The filter covers the current company plus the asset type's company (0 when there is
            // no asset type) and the selected contract (null when none), limited to the three job
            // display kinds.
            var filter = new TimesheetTypeWithCompanyFilter
            {
                PrimaryCompanyId = App.CompanyID,
                CompanyIds = new List<int> { App.CompanyID, AssetType?.CompanyID ?? 0 },
                ContractId = SelectedContract?._id,
                Display = new List<DatabaseValue.TimesheetTypeDisplay>
                {
                    DatabaseValue.TimesheetTypeDisplay.JobNotComplete,
                    DatabaseValue.TimesheetTypeDisplay.JobNoConfirmation,
                    DatabaseValue.TimesheetTypeDisplay.JobComplete,
                }
            };

            // The fetched list replaces TimesheetTypes; this method catches no exceptions, so a
            // failing query reaches the caller.
            TimesheetTypes = await _timesheetTypeService.GetList(filter);
        }

    }
}
