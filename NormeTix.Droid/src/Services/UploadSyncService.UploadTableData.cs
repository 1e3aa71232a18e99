/*
 * Uploads locally stored job, inspection and flag records through the synchronisation web service,
 * one table at a time, and returns the collected result text. Each table goes through
 * DoUploadTableData with up to three delegates: a web service insert/update call, an orphan check,
 * and callbacks run with an old id and the returned service item. An orphan check is given a row's
 * parent id, how to set it, the parent's unique id, and a lookup of the parent by that unique id.
 * The callbacks repoint child rows from an old id to the service item's ID, so parent tables are
 * uploaded before their children.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Data;
using NormeTix.Data.Repository;
using NormeTix.Droid.Extensions;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;
using Xamarin.Auth;
using Xamarin.Essentials;
using ServiceModels = NormeTix.Droid.SynchronisationWS;

namespace NormeTix.Droid.Services
{
    public partial class UploadSyncService : IUploadSyncService
    {
        /// <summary>
        /// Uploads JobAction, JobActionReferenceItem, JobComment, JobAsset and Flag in that order,
        /// each awaited before the next starts.
        /// </summary>
        private async Task<string> UploadTableData(ISyncMonitor syncMonitor, string tableName, Repositories repositories, SynchronisationCredentials credentials, string historicFrom, string historicTo)
        {
            // One service client is shared by every upload delegate below, and each call passes
            // freshly built web service credentials.
            ServiceModels.Synchronisation sync = this.GetSynchronisationWS();
            var jobActionReferenceItemRepository = repositories.JobActionReferenceItemRepository;
            var photoRepository = repositories.PhotoRepository;
            var jobRepository = repositories.JobRepository;
            var jobActionRepository = repositories.JobActionRepository;
            var assetRepository = repositories.AssetRepository;

            // JobAction goes first so its callbacks rewrite JobActionID on reference items and
            // SourceTableID on photos before those rows are uploaded. For example, a callback with
            // oldId 7 and a returned ID of 1234 sets 1234 on reference items matching
            // JobActionID=7.
            var result = await this.DoUploadTableData(syncMonitor, "JobAction", repositories, jobActionRepository, credentials,
                (JobAction dataItem, ServiceModels.JobAction serviceItem) => sync.InsertUpdateJobAction(credentials.GetWebserviceCredentials(), serviceItem),
                async list => await this.OrphanCheck(list, (action) => action.JobID, (action, jobId) => action.JobID = jobId, (action) => action.JobUniqueID, (ja, uniqueId) => jobRepository.FindAsync(j => j.UniqueID == uniqueId)),
                new Func<int, ServiceModels.JobAction, Task>[]
                {
                    (oldId, newData) => UploadSyncService.UpdateChildren<JobActionReferenceItem>(jobActionReferenceItemRepository, "JobActionReferenceItem", $"JobActionID={oldId}", (child) => child.JobActionID = newData.ID),
                    (oldId, newData) => UploadSyncService.UpdateChildren<Photo>(photoRepository, "Photo", $"SourceTableName = 'JobAction' and SourceTableID == {oldId}", (child) => child.SourceTableID = newData.ID)
                },
                true, historicFrom, historicTo);
            // Reference items are only relinked by their own orphan check, through
            // JobActionUniqueID, and have no callbacks.
            var result2 = await this.DoUploadTableData(syncMonitor, "JobActionReferenceItem", repositories, jobActionReferenceItemRepository, credentials,
                (JobActionReferenceItem dataItem, ServiceModels.JobActionReferenceItem serviceItem) => sync.InsertUpdateJobActionReferenceItem(credentials.GetWebserviceCredentials(), serviceItem),
                async list => await this.OrphanCheck(list, (item) => item.JobActionID, (item, jobActionId) => item.JobActionID = jobActionId, (item) => item.JobActionUniqueID, (jari, uniqueId) => jobActionRepository.FindAsync(ja => ja.UniqueID == uniqueId)),
                null,
                true, historicFrom, historicTo);
            // For comments, the callback registers a pending message instead of relinking child
            // rows.
            var result3 = await this.DoUploadTableData(syncMonitor, "JobComment", repositories, repositories.JobCommentRepository, credentials,
                (JobComment dataItem, ServiceModels.JobComment serviceItem) => sync.InsertUpdateJobComment(credentials.GetWebserviceCredentials(), serviceItem),
                async list => await this.OrphanCheck(list, (comment) => comment.JobID, (comment, jobId) => comment.JobID = jobId, (comment) => comment.JobUniqueID, (jc, uniqueId) => jobRepository.FindAsync(j => j.UniqueID == uniqueId)),
                new Func<int, ServiceModels.JobComment, Task>[]
                {
                    async (oldId, newData) =>
                    {
                        // The job is found by the JobID in the returned service item.
                        var job = await jobRepository.FindAsync(newData.JobID);
                        // No message is added when the job is not found or has no ContractID.
                        if (job?.ContractID != null) await this.AddPendingMessage("JobComment", oldId, newData.ID, job.ContractID.GetValueOrDefault(), newData.Status, newData.Modified, repositories);
                    }
                },
                true, historicFrom, historicTo);
            // A job asset refers to both a job and an asset, so both links get an orphan check,
            // and the job link is checked first.
            var result4 = await this.DoUploadTableData(syncMonitor, "JobAsset", repositories, repositories.JobAssetRepository, credentials,
                (JobAsset dataItem, ServiceModels.JobAsset serviceItem) => sync.InsertUpdateJobAsset(credentials.GetWebserviceCredentials(), serviceItem),
                async list =>
                {
                    await this.OrphanCheck(list, (ja) => ja.JobID, (ja, jobId) => ja.JobID = jobId, (ja) => ja.JobUniqueID, (ja, uniqueId) => jobRepository.FindAsync(j => j.UniqueID == uniqueId));
                    await this.OrphanCheck(list, (ja) => ja.AssetID, (ja, assetId) => ja.AssetID = assetId, (ja) => ja.AssetUniqueID, (ja, uniqueId) => assetRepository.FindAsync(a => a.UniqueID == uniqueId));
                },
                null,
                true, historicFrom, historicTo);
            // Flags are uploaded with neither an orphan check nor callbacks.
            var result5 = await this.DoUploadTableData(syncMonitor, "Flag", repositories, repositories.FlagRepository, credentials,
                (Flag dataItem, ServiceModels.Flag serviceItem) => sync.InsertUpdateFlag(credentials.GetWebserviceCredentials(), serviceItem),
                null,
                null,
                true, historicFrom, historicTo);
            // Results are joined with no separator, in upload order.
            return result + result2 + result3 + result4 + result5;
        }

        /// <summary>
        /// Uploads InspectionAction rows and repoints the rows that refer to them. It returns only
        /// that table's result.
        /// </summary>
        private async Task<string> UploadInspectionTableData(ISyncMonitor syncMonitor, Repositories repositories, SynchronisationCredentials credentials, string historicFrom, string historicTo)
        {
            ServiceModels.Synchronisation sync = this.GetSynchronisationWS();
            var inspectionActionReferenceItemRepository = repositories.InspectionActionReferenceItemRepository;
            var jobRepository = repositories.JobRepository;
            var photoRepository = repositories.PhotoRepository;
            var inspectionRepository = repositories.InspectionRepository;

            // Callbacks repoint reference items, jobs and photos. The photo filter also matches
            // SourceTableName, so photos with the same SourceTableID from other tables stay
            // unchanged.
            var result = await this.DoUploadTableData(syncMonitor, "InspectionAction", repositories, repositories.InspectionActionRepository, credentials,
                (InspectionAction dataItem, ServiceModels.InspectionAction serviceItem) => sync.InsertUpdateInspectionAction(credentials.GetWebserviceCredentials(), serviceItem),
                async list => await this.OrphanCheck(list, (action) => action.InspectionID, (action, inspectionId) => action.InspectionID = inspectionId, (action) => action.InspectionUniqueID, (ia, uniqueId) => inspectionRepository.FindAsync(i => i.UniqueID == uniqueId)),
                new Func<int, ServiceModels.InspectionAction, Task>[]
                {
                    (oldId, newData) => UploadSyncService.UpdateChildren<InspectionActionReferenceItem>(inspectionActionReferenceItemRepository, "InspectionActionReferenceItem", $"InspectionActionID={oldId}", (child) => child.InspectionActionID = newData.ID),
                    (oldId, newData) => UploadSyncService.UpdateChildren<Job>(jobRepository, "Job", $"InspectionActionID={oldId}", (child) => child.InspectionActionID = newData.ID),
                    (oldId, newData) => UploadSyncService.UpdateChildren<Photo>(photoRepository, "Photo", $"SourceTableName = 'InspectionAction' and SourceTableID == {oldId}", (child) => child.SourceTableID = newData.ID)
                },
                true, historicFrom, historicTo);
            return result;
        }
    }
}
