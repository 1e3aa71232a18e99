/*
 * Uploads inspection actions, then their reference items, then custom module links, each through
 * the shared UploadTable helper and its own web-service insert/update call. After each table
 * uploads, one progress step is published and the count of local rows still unsynced is logged to
 * the server. The first failed upload ends the sequence and returns that failure, so later tables
 * are not sent.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Droid.Extensions;
using NormeTix.Services;

namespace NormeTix.Droid.Services
{
    public partial class UploadSyncService : IUploadSyncService
    {
        /// <summary>
        /// Returns the first failing UploadTableResult, or a new success result once all three
        /// tables have uploaded; repositories are looked up by model type from the passed list.
        /// </summary>
        private async Task<UploadTableResult> UploadInspectionActions(List<IWritableRepositoryAsync> repositories, TaskCancel thisTask,
            Droid.SynchronisationWS.Synchronisation sync, LocalModels.SynchronisationCredentials credentials,
            string host, List<string> uploadedTables, IFullSyncService fullSyncService,
            LocalModels.SyncMessage.SyncMessageProgress syncProgress)
        {
            // The insert delegate ignores its model argument and sends localDefault, with
            // web-service credentials rebuilt from credentials on each call. The two selectors
            // hand UploadTable the response's Inserted value and the credentials the server
            // returned.
            var result = await UploadTable<Models.InspectionAction, Droid.SynchronisationWS.InspectionAction, Droid.SynchronisationWS.InsertUpdateResponseOfInspectionAction>(
                    thisTask,
                    credentials,
                    GetWritableRepository<Models.InspectionAction>(repositories),
                    (model, localDefault) => sync.InsertUpdateInspectionAction(credentials.GetWebserviceCredentials(), localDefault),
                    response => response.Inserted,
                    response => response.Credentials.GetSynchronisationCredentials(),
                    "InspectionAction",
                    host,
                    uploadedTables,
                    fullSyncService: fullSyncService,
                    humanReadableName: "Inspection Form Field");

            // Returning here skips the later tables, their progress steps and their unsynced-count
            // logs.
            if (!result.Success)
            {
                return result;
            }

            // Each table that uploads successfully adds one step, so a full run publishes three.
            AddSyncProgressStepAndPublish(syncProgress, 1);

            var repository = GetWritableRepository<Models.InspectionAction>(repositories);
            // A row counts when it has never synced (LastSync null) or was edited after its last
            // sync, for example Modified later than LastSync.
            var unsynced = await repository
                .CountAsync(inspectionAction => inspectionAction.LastSync == null || inspectionAction.Modified > inspectionAction.LastSync);
            // The count only drives an info log; leftover unsynced rows do not fail the upload or
            // stop the next table.
            if (unsynced > 0)
            {
                await _logService.AddServerLog(LogLevel.Info, "Upload", $"Unsync'd Local Inspection Actions: {unsynced}", 
                    host, true, credentials);
            }

            // Reference items go after inspection actions.
            result = await UploadTable<Models.InspectionActionReferenceItem, Droid.SynchronisationWS.InspectionActionReferenceItem, Droid.SynchronisationWS.InsertUpdateResponseOfInspectionActionReferenceItem>(
                    thisTask,
                    credentials,
                    GetWritableRepository<Models.InspectionActionReferenceItem>(repositories),
                    (model, localDefault) => sync.InsertUpdateInspectionActionReferenceItem(credentials.GetWebserviceCredentials(), localDefault),
                    response => response.Inserted,
                    response => response.Credentials.GetSynchronisationCredentials(),
                    "InspectionActionReferenceItem",
                    host,
                    uploadedTables,
                    fullSyncService: fullSyncService);
            
            // A failure here means custom module links are not attempted.
            if (!result.Success)
            {
                return result;
            }
            
            AddSyncProgressStepAndPublish(syncProgress, 1);            

            var referenceItemRepository = GetWritableRepository<Models.InspectionActionReferenceItem>(repositories);
            // Same never-synced or modified-since-sync test as for inspection actions, applied to
            // reference items.
            unsynced = await referenceItemRepository
                .CountAsync(referenceItem => referenceItem.LastSync == null || referenceItem.Modified > referenceItem.LastSync);
            if (unsynced > 0)
            {
                await _logService.AddServerLog(LogLevel.Info, "Upload", $"Unsync'd Local Inspection Action Reference Items: {unsynced}",
                    host, true, credentials);
            }

            // Held in a local so that the upload and the unsynced count use the same repository
            // reference.
            var customModuleLinksRepo = GetWritableRepository<Models.CustomModuleLink>(repositories);
            // Unlike the first call, no humanReadableName is passed here, so UploadTable gets its
            // default for that parameter.
            result = await UploadTable<Models.CustomModuleLink, Droid.SynchronisationWS.CustomModuleLink,
                    Droid.SynchronisationWS.InsertUpdateResponseOfCustomModuleLink>(
                    thisTask,
                    credentials,
                    customModuleLinksRepo,
                    (model, localDefault) => sync.InsertUpdateCustomModuleLink(credentials.GetWebserviceCredentials(), localDefault),
                    response => response.Inserted,
                    response => response.Credentials.GetSynchronisationCredentials(),
                    "CustomModuleLink",
                    host,
                    uploadedTables,
                    fullSyncService: fullSyncService);

            if (!result.Success)
            {
                return result;
            }

            AddSyncProgressStepAndPublish(syncProgress, 1);

            // Counted only after a successful upload, reusing the repository passed to UploadTable
            // above.
            unsynced = await customModuleLinksRepo
                .CountAsync(cml => cml.LastSync == null || cml.Modified > cml.LastSync);
            if (unsynced > 0)
            {
                await _logService.AddServerLog(LogLevel.Info, "Upload", $"Unsync'd Local Custom Module Links: {unsynced}",
                    host, true, credentials);
            }

            // Reached only when all three uploads succeeded; only Success is set on the new
            // result.
            return new UploadTableResult { Success = true };
        }
    }
}
