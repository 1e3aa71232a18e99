/*
 * Uploads locally changed inspections, jobs and their related rows to the synchronisation web
 * service, parents before children. Each table goes through UploadTable, which gets the web
 * service call to use and, for some tables, callbacks or an SQL query. The callbacks move child
 * rows from a record's old local id to the ID the server returns. The query picks which rows are
 * due for upload. Inspections and jobs refer to each other, so the sequence runs again while
 * unsynced inspections remain, up to ten passes, and the first failing table ends the method with
 * that table's result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Droid.Extensions;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;
using Plugin.CurrentActivity;

namespace NormeTix.Droid.Services
{
    public partial class UploadSyncService : IUploadSyncService
    {
        /// <summary>
        /// Every upload in every pass shares the same credentials, host, uploadedTables list and
        /// sync client. Each UploadTable call reports through its result's Success flag, and the
        /// method stops at the first false one, so tables uploaded earlier stay uploaded while
        /// later ones wait for the next sync.
        /// </summary>
        private async Task<UploadTableResult> UploadAll(IFullSyncService fullSyncService, TaskCancel thisTask, SyncMessage.SyncMessageProgress syncProgress, List<string> uploadedTables, SynchronisationWS.Synchronisation sync, SynchronisationCredentials credentials, string host, List<IWritableRepositoryAsync> repositories)
        {
            // Each repository is picked once from the supplied list by entity type. Every pass and
            // every child-update callback below then works through these same instances.
            var assetRepository = GetWritableRepository<Asset>(repositories);
            var autoPilotImageRepository = GetWritableRepository<AutoPilotImage>(repositories);
            var capitalWorkRepository = GetWritableRepository<CapitalWork>(repositories);
            var contractRoadRepository = GetWritableRepository<ContractRoad>(repositories);
            var customModuleParentRepository = GetWritableRepository<CustomModuleParent>(repositories);
            var flagRepository = GetWritableRepository<Flag>(repositories);
            var inspectionRepository = GetWritableRepository<Inspection>(repositories);
            var inspectionActionRepository = GetWritableRepository<InspectionAction>(repositories);
            var inspectionGroupRepository = GetWritableRepository<InspectionGroup>(repositories);
            var inspectionStatusRepository = GetWritableRepository<InspectionStatus_>(repositories);
            var inspectionTrackingRepository = GetWritableRepository<InspectionTracking>(repositories);
            var jobRepository = GetWritableRepository<Job>(repositories);
            var jobActionRepository = GetWritableRepository<JobAction>(repositories);
            var jobActionReferenceItemRepository = GetWritableRepository<JobActionReferenceItem>(repositories);
            var jobAssetRepository = GetWritableRepository<JobAsset>(repositories);
            var jobCommentRepository = GetWritableRepository<JobComment>(repositories);
            var jobDocumentRepository = GetWritableRepository<JobDocument>(repositories);
            var inspectionDocumentRepository = GetWritableRepository<InspectionDocument>(repositories);
            var notificationRepository = GetWritableRepository<Notification>(repositories);
            var photoRepository = GetWritableRepository<Photo>(repositories);
            var pointRepository = GetWritableRepository<Point>(repositories);
            var roadRepository = GetWritableRepository<Road>(repositories);
            var timesheetRepository = GetWritableRepository<Timesheet>(repositories);
            var workflowItemHistoryRepository = GetWritableRepository<WorkflowItemHistory>(repositories);
            var customModuleLinkRepository = GetWritableRepository<CustomModuleLink>(repositories);

            // Inspections sync before jobs, so inspections have to get repeated twice in an iteration.  We actually
            // want to loop until we've got no more available unsync'd records, but we don't want to loop forever
            // turning the Sync window into an infinite spinner, so I've limited it to 10 recursions, which seems
            // a reasonable amount.  There are other approaches, but this is the most consistent with what we're 
            // doing in the wider design.
            var tryInspectionsAndJobsAgain = true;
            const int recursionLimit = 10;
            // Counts passes started; it is incremented at the end of each pass, just before the
            // limit check.
            var recursionCount = 0;
            // Declared outside the loop so that the count from the last pass run is the one logged
            // after the loop ends.
            var unsyncdInspections = 0;

            // The loop never runs more than recursionLimit passes: tryInspectionsAndJobsAgain is
            // cleared at the top of each pass and set back to true at the end of a pass only while
            // unsynced inspections remain.
            while (tryInspectionsAndJobsAgain)
            {
                tryInspectionsAndJobsAgain = false;

                // From the second pass on, progress is wound back three steps before the tables
                // are redone. One pass adds 2 + 1 + 1 = 4 steps, so each repeat pass moves
                // progress one step forward overall.
                if (recursionCount > 0)
                {
                    AddSyncProgressStepAndPublish(syncProgress, -3);
                }

                // ORDER MATTERS!  - this is the order in which the tables will be uploaded (parents before child tables).

                var inspectionUploadResult = await UploadTable<Inspection, SynchronisationWS.Inspection, SynchronisationWS.InsertUpdateResponseOfInspection>(thisTask, credentials, inspectionRepository, (localItem, remoteItem) => sync.InsertUpdateInspection(credentials.GetWebserviceCredentials(), remoteItem), response => response.Inserted, response => response.Credentials.GetSynchronisationCredentials(), "Inspection", host, uploadedTables, 
                    new List<Func<int, SynchronisationWS.Inspection, Task>>
                    { 
                        (oldId, newData) => UpdateChildren(inspectionActionRepository, "InspectionAction", $"InspectionID={oldId}", child => child.InspectionID = newData.ID),
                        (oldId, newData) => UpdateChildren(inspectionStatusRepository, "InspectionStatus", $"InspectionID={oldId}", child => child.InspectionID = newData.ID),
                        (oldId, newData) => UpdateChildren(inspectionTrackingRepository, "InspectionTracking", $"InspectionID={oldId}", child => child.InspectionID = newData.ID),
                        (oldId, newData) => UpdateChildren(inspectionDocumentRepository, "InspectionDocument", $"InspectionID={oldId}", child => child.InspectionID = newData.ID),
                        (oldId, newData) => UpdateChildren(customModuleLinkRepository, "CustomModuleLink", $"InspectionID={oldId}", child => child.InspectionID = newData.ID),
                        (oldId, newData) => UpdateChildren(customModuleParentRepository, "CustomModuleParent", $"InspectionID={oldId}", child => child.InspectionID = newData.ID),
                        (oldId, newData) => UpdateChildren(customModuleParentRepository, "CustomModuleParent", $"SourceTableName='Inspection' and SourceTableID={oldId}", child => child.SourceTableID = newData.ID),
                        (oldId, newData) => UpdateChildren(jobRepository, "Job", $"InspectionID={oldId}", child => child.InspectionID = newData.ID),
                        (oldId, newData) => UpdateChildren(notificationRepository, "Notification", $"InspectionID={oldId}", child => child.InspectionID = newData.ID),
                        (oldId, newData) => UpdateChildren(photoRepository, "Photo", $"SourceTableName='Inspection' and SourceTableID={oldId}", child => child.SourceTableID = newData.ID),
                        (oldId, newData) => UpdateChildren(timesheetRepository, "Timesheet", $"SourceTableName='Inspection' and SourceTableID={oldId}", child => child.SourceTableID = newData.ID),
                        (oldId, newData) => UpdateChildren(workflowItemHistoryRepository, "WorkflowItemHistory", $"SourceTableName='Inspection' and SourceTableID={oldId}", child => child.SourceTableID = newData.ID)
                    }, SortInspections, null, null,
                    UpdateInMemoryInspectionIds, null, null, null, fullSyncService, "Inspection");
                // Each callback in the Inspection call above is given the inspection's old local
                // id and the server's copy. It finds child rows with a where-clause on the old id
                // and sets their link field to the server's ID. Rows linked generically are
                // matched on SourceTableName='Inspection' plus SourceTableID, so an inspection
                // with local id 7 that comes back as 5120 moves its photos from SourceTableID 7 to
                // 5120. CustomModuleParent is repointed twice, once by InspectionID and once
                // through its source-table link. A failed result is returned unchanged, and
                // nothing after it runs.
                if (!inspectionUploadResult.Success)
                {
                    return inspectionUploadResult;
                }

                // ORDER MATTERS!  - this is the order in which the tables will be uploaded (parents before child tables).

                var inspectionStatusUploadResult = await UploadTable<InspectionStatus_, SynchronisationWS.InspectionStatus, SynchronisationWS.InsertUpdateResponseOfInspectionStatus>(thisTask, credentials, inspectionStatusRepository, (localItem, remoteItem) => sync.InsertUpdateInspectionStatus(credentials.GetWebserviceCredentials(), remoteItem), response => response.Inserted, response => response.Credentials.GetSynchronisationCredentials(), "InspectionStatus", host, uploadedTables, 
                    null, null, 
                    null, null, null,
                    "select InspectionStatus.* from InspectionStatus left outer join Inspection on InspectionStatus.InspectionID=Inspection._id where (InspectionStatus.LastSync is null or InspectionStatus.Modified > InspectionStatus.LastSync) and (Inspection.JobID is null or Inspection.JobID > 0) and (Inspection._id is null or InspectionStatus.InspectionID > 0)",
                    null, null, fullSyncService: fullSyncService);
                // The InspectionStatus query selects rows never synced or modified after their
                // LastSync. It holds back any row whose inspection is still waiting: a status
                // whose local inspection has a non-positive InspectionID such as -4, or has JobID
                // 0 or below, is skipped until a later pass repoints it. Because of the left outer
                // join, a status with no matching local inspection row passes both tests, since
                // the joined columns are null.
                if (!inspectionStatusUploadResult.Success)
                {
                    return inspectionStatusUploadResult;
                }

                // ORDER MATTERS!  - this is the order in which the tables will be uploaded (parents before child tables).

                var inspectionTrackingUploadResult = await UploadTable<InspectionTracking, SynchronisationWS.InspectionTracking, SynchronisationWS.InsertUpdateResponseOfInspectionTracking>(thisTask, credentials, inspectionTrackingRepository, (localItem, remoteItem) => sync.InsertUpdateInspectionTracking(credentials.GetWebserviceCredentials(), remoteItem), response => response.Inserted, response => response.Credentials.GetSynchronisationCredentials(), "InspectionTracking", host, uploadedTables, 
                    null, null, 
                    null, null, null,
                    "select InspectionTracking.* from InspectionTracking inner join Inspection on InspectionTracking.InspectionID=Inspection._id where (InspectionTracking.LastSync is null or InspectionTracking.Modified > InspectionTracking.LastSync) and (Inspection.JobID is null or Inspection.JobID > 0) and (Inspection._id is null or InspectionTracking.InspectionID > 0)",
                    null, null, fullSyncService: fullSyncService);
                // Tracking rows use the same due-row and parent tests as statuses, but through an
                // inner join. Only rows whose inspection exists locally can be chosen.
                if (!inspectionTrackingUploadResult.Success)
                {
                    return inspectionTrackingUploadResult;
                }

                AddSyncProgressStepAndPublish(syncProgress, 2);

                // Jobs upload after inspections, but inspections also link to jobs (the Inspection
                // child update below), so an inspection waiting on a new job's ID can only go up on a
                // later pass.
                var jobUploadResult = await UploadTable<Job, SynchronisationWS.Job, SynchronisationWS.InsertUpdateResponseOfJob>(thisTask, credentials, jobRepository, (localItem, remoteItem) => sync.InsertUpdateJob(credentials.GetWebserviceCredentials(), remoteItem, localItem.LastSync.GetValueOrDefault().AsUnixTime()), response => response.Inserted, response => response.Credentials.GetSynchronisationCredentials(), "Job", host, uploadedTables,
                    new List<Func<int, SynchronisationWS.Job, Task>>
                    {
                        (oldId, newData) => UpdateChildren(jobActionRepository, "JobAction", $"JobID={oldId}", child => child.JobID = newData.ID),
                        (oldId, newData) => UpdateChildren(jobAssetRepository, "JobAsset", $"JobID={oldId}", child => child.JobID = newData.ID),
                        (oldId, newData) => UpdateChildren(jobCommentRepository, "JobComment", $"JobID={oldId}", child => child.JobID = newData.ID),
                        (oldId, newData) => UpdateChildren(jobDocumentRepository, "JobDocument", $"JobID={oldId}", child => child.JobID = newData.ID),
                        (oldId, newData) => UpdateChildren(flagRepository, "Flag", $"JobID={oldId}", child => child.JobID = newData.ID),
                        (oldId, newData) => UpdateChildren(jobRepository, "Job", $"LinkedJobID={oldId}", child => child.LinkedJobID = newData.ID),
                        (oldId, newData) => UpdateChildren(inspectionRepository, "Inspection", $"JobID={oldId}", child => child.JobID = newData.ID),
                        (oldId, newData) => UpdateChildren(inspectionActionRepository, "InspectionAction", $"JobID={oldId}", child => child.JobID = newData.ID),
                        (oldId, newData) => UpdateChildren(notificationRepository, "Notification", $"JobID={oldId}", child => child.JobID = newData.ID),
                        (oldId, newData) => UpdateChildren(photoRepository, "Photo", $"SourceTableName='Job' and SourceTableID={oldId}", child => child.SourceTableID = newData.ID),
                        (oldId, newData) => UpdateChildren(timesheetRepository, "Timesheet", $"SourceTableName='Job' and SourceTableID={oldId}", child => child.SourceTableID = newData.ID),
                        (oldId, newData) => UpdateChildren(workflowItemHistoryRepository, "WorkflowItemHistory", $"SourceTableName='Job' and SourceTableID={oldId}", child => child.SourceTableID = newData.ID)
                    },
                    SortJobs, null, null,
                    UpdateInMemoryJobIds, null, null, null, fullSyncService, "Job");
                // The Job call sends each job's LastSync to the service as Unix time. A job never
                // synced has a null LastSync, which GetValueOrDefault turns into DateTime's
                // default value before conversion. Its callbacks repoint job-linked rows in the
                // same way as the inspection ones, including other jobs through LinkedJobID and
                // inspections through JobID. Setting an inspection's JobID is what can bring
                // held-back status and tracking rows within the JobID test on the next pass.
                if (!jobUploadResult.Success)
                {
                    return jobUploadResult;
                }

                AddSyncProgressStepAndPublish(syncProgress, 1);

                // Custom module parents have no linked-ID callbacks or custom query.
                var customModuleParentUploadResult = await UploadTable<CustomModuleParent, SynchronisationWS.CustomModuleParent, SynchronisationWS.InsertUpdateResponseOfCustomModuleParent>(thisTask, credentials, customModuleParentRepository, (localItem, remoteItem) => sync.InsertUpdateCustomModuleParent(credentials.GetWebserviceCredentials(), remoteItem), response => response.Inserted, response => response.Credentials.GetSynchronisationCredentials(), "CustomModuleParent", host, uploadedTables,
                    null, null,
                    null,
                    null, null, null, null, null, fullSyncService: fullSyncService);
                // CustomModuleParent goes last in the pass. By then the inspection callbacks have
                // repointed both its InspectionID and its SourceTableID for every inspection
                // uploaded in this pass.
                if (!customModuleParentUploadResult.Success)
                {
                    return customModuleParentUploadResult;
                }

                AddSyncProgressStepAndPublish(syncProgress, 1);

                // This uses the same dirty test as the SQL queries: LastSync null, or Modified
                // later than LastSync. Any inspection still matching after the pass triggers
                // another pass. For example, a count of 2 sets the flag below, and the loop starts
                // again.
                unsyncdInspections = await inspectionRepository.CountAsync(inspection => inspection.LastSync == null || inspection.Modified > inspection.LastSync);
                tryInspectionsAndJobsAgain = unsyncdInspections > 0;

                // We don't want a potentially infinite number of recursive passes, so limit them the 10
                recursionCount += 1;
                // With the limit at 10, the tenth pass breaks out here whatever the count is. It
                // writes an Info entry to the server log, and the method still goes on to count,
                // log and report success below.
                if (recursionCount >= recursionLimit)
                {
                    await _logService.AddServerLog(LogLevel.Info, "Upload", "We've hit the max number of inspection/job sync loops.  Seems pretty weird they'd be this deep, so let's keep syncing.", host, true, credentials);
                    // Still not infinite incase something really weird is going on up one layer
                    break;
                }
            }

            // This count is used only for the log line. Jobs that remain unsynced do not change
            // the returned result.
            var unsyncdJobs = await jobRepository.CountAsync(job => job.LastSync == null || job.Modified > job.LastSync);

            await _logService.AddServerLog(LogLevel.Verbose, "Upload", $"Unsync'd Local Jobs: {unsyncdJobs}", host, true, credentials);
            // This is the count from the final pass run, so after a break at the limit it can be
            // above zero.
            await _logService.AddServerLog(LogLevel.Verbose, "Upload", $"Unsync'd Local Inspections: {unsyncdInspections}", host, true, credentials);

            // Success here means that every table call on every pass run succeeded, not that no
            // unsynced rows remain locally.
            return new UploadTableResult{ Success = true };
        }

    }
}
