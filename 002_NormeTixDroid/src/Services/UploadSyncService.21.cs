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
        /// Uploads inspection actions, then their reference items, then custom module links,
        /// stopping at the first table whose upload fails and returning that failed result
        /// unchanged. Progress advances by one step per table that succeeds, so a failure part way
        /// leaves the later steps unpublished.
        /// </summary>
        private async Task<UploadTableResult> UploadInspectionActions(List<IWritableRepositoryAsync> repositories, TaskCancel thisTask,
            Droid.SynchronisationWS.Synchronisation sync, LocalModels.SynchronisationCredentials credentials,
            string host, List<string> uploadedTables, IFullSyncService fullSyncService,
            LocalModels.SyncMessage.SyncMessageProgress syncProgress)
        {
            // The three delete callbacks run for each uploaded action before its local last-sync
            // date is updated, so photos, comments and audios are handled while the row still
            // counts as unsynced. Their list order is the order they are given to UploadTable.
            var result = await UploadTable<Models.InspectionAction, Droid.SynchronisationWS.InspectionAction, Droid.SynchronisationWS.InsertUpdateResponseOfInspectionAction>(
                    thisTask,
                    credentials,
                    GetWritableRepository<Models.InspectionAction>(repositories),
                    (model, localDefault) => sync.InsertUpdateInspectionActions(credentials, localDefault),
                    response => response.Inserted,
                    response => response.Credentials.GetSynchronisationCredentials(),
                    "InspectionAction",
                    host,
                    uploadedTables,
                    onSuccessBeforeUpdateLocalModelLastSyncDate: new List<Func<int, Droid.SynchronisationWS.InspectionAction, Task>>
                    {
                        (i, phoneInspectionAction) => DeleteInspectionActionPhotosAsync(i, phoneInspectionAction, GetWritableRepository<Models.InspectionAction>(repositories)),
                        (i, phoneInspectionAction) => DeleteInspectionActionCommentsAsync(i, phoneInspectionAction, GetWritableRepository<Models.InspectionAction>(repositories)),
                        (i, phoneInspectionAction) => DeleteInspectionActionAudiosAsync(i, phoneInspectionAction, GetWritableRepository<Models.InspectionAction>(repositories)),
                    },
                    onSuccessModelValidate: models => ValidateInspectionActionsAsync(models, GetWritableRepository<Models.InspectionActionReferenceItem>(repositories)),
                    fullSyncService: fullSyncService,
                    categoryName: "Inspection Form Field");

            // Returning here skips the progress step and the unsynced count for this table, and no
            // later table is attempted.
            if (!result.Success)
            {
                return result;
            }

            AddSyncProgressStepAndPublish(syncProgress, 1);

            var repository = GetWritableRepository<Models.InspectionAction>(repositories);
            // A row counts as unsynced when it has never synced (null LastSync) or was edited
            // after its last sync. For example, Modified 10:05 with LastSync 10:00 is counted, and
            // Modified 10:00 with LastSync 10:05 is not. The count runs after the upload, so it
            // reports what is still pending.
            var unsynced = await ((IReadableRepositoryAsync<Models.InspectionAction>)repository)
                .CountAsync(inspectionAction => inspectionAction.LastSync == null || inspectionAction.Modified > inspectionAction.LastSync);
            // A zero count writes no server log, so a fully synced table leaves no entry.
            if (unsynced > 0)
            {
                await _logService.AddServerLog(LogLevel.Info, "Upload", $"Unsync'd Local Inspection Actions: {unsynced}", 
                    host, true, credentials);
            }

            // Reference items go after inspection actions. Their validation callback uses the same
            // reference-item repository that the count below reads.
            result = await UploadTable<Models.InspectionActionReferenceItem, Droid.SynchronisationWS.InspectionActionReferenceItem, Droid.SynchronisationWS.InsertUpdateResponseOfInspectionActionReferenceItem>(
                    thisTask,
                    credentials,
                    GetWritableRepository<Models.InspectionActionReferenceItem>(repositories),
                    (model, localDefault) => sync.InsertUpdateInspectionActionReferenceItems(credentials, localDefault),
                    response => response.Inserted,
                    response => response.Credentials.GetSynchronisationCredentials(),
                    "InspectionActionReferenceItem",
                    host,
                    uploadedTables,
                    onSuccessBeforeUpdateLocalModelLastSyncDate: null,
                    onSuccessModelValidate: models => ValidateInspectionActionReferenceItemsAsync(models, GetWritableRepository<Models.InspectionActionReferenceItem>(repositories)),
                    fullSyncService: fullSyncService);
            
            if (!result.Success)
            {
                return result;
            }
            
            AddSyncProgressStepAndPublish(syncProgress, 1);            

            // The repository is fetched again rather than reused from the upload call. The count
            // reads the same kind of table that was just uploaded.
            var referenceItemRepository = GetWritableRepository<Models.InspectionActionReferenceItem>(repositories);
            unsynced = await ((IReadableRepositoryAsync<Models.InspectionActionReferenceItem>)referenceItemRepository)
                .CountAsync(referenceItem => referenceItem.LastSync == null || referenceItem.Modified > referenceItem.LastSync);
            if (unsynced > 0)
            {
                await _logService.AddServerLog(LogLevel.Info, "Upload", $"Unsync'd Local Inspection Action Reference Items: {unsynced}",
                    host, true, credentials);
            }

            // Held in a local so that the upload, its validation callback and the unsynced count
            // all use the same repository reference.
            var customModuleLinksRepo = GetWritableRepository<Models.CustomModuleLink>(repositories);
            result = await UploadTable<Models.CustomModuleLink, Droid.SynchronisationWS.CustomModuleLink,
                    Droid.SynchronisationWS.InsertUpdateResponseOfCustomModuleLink>(
                    thisTask,
                    credentials,
                    customModuleLinksRepo,
                    (model, localDefault) => sync.InsertUpdateCustomModuleLinks(credentials, localDefault),
                    response => response.Inserted,
                    response => response.Credentials.GetSynchronisationCredentials(),
                    "CustomModuleLink",
                    host,
                    uploadedTables,
                    onSuccessBeforeUpdateLocalModelLastSyncDate: null,
                    onSuccessModelValidate: models => ValidateCustomModuleLinkItemsAsync(models, customModuleLinksRepo),
                    fullSyncService: fullSyncService);

            if (!result.Success)
            {
                return result;
            }

            AddSyncProgressStepAndPublish(syncProgress, 1);

            unsynced = await ((IReadableRepositoryAsync<Models.CustomModuleLink>)customModuleLinksRepo)
                .CountAsync(cml => cml.LastSync == null || cml.Modified > cml.LastSync);
            if (unsynced > 0)
            {
                await _logService.AddServerLog(LogLevel.Info, "Upload", $"Unsync'd Local Custom Module Links: {unsynced}",
                    host, true, credentials);
            }

            // Only reached when all three tables upload successfully. No unsynced count, however
            // large, turns this into a failure.
            return new UploadTableResult { Success = true };
        }

        /// <summary>
        /// Uploads job assets, then job comments, then flags, with the same stop-on-first-failure
        /// rule as the inspection-action chain. Progress is published with the default step
        /// argument, not an explicit 1.
        /// </summary>
        private async Task<UploadTableResult> UploadJobAssets(List<IWritableRepositoryAsync> repositories, TaskCancel thisTask,
            Droid.SynchronisationWS.Synchronisation sync, LocalModels.SynchronisationCredentials credentials,
            string host, List<string> uploadedTables, IFullSyncService fullSyncService, LocalModels.SyncMessage.SyncMessageProgress syncProgress)
        {
            var jobAssetRepo = GetWritableRepository<Models.JobAsset>(repositories);
            // No before-last-sync callbacks are passed here, so UploadTable's default for that
            // parameter applies.
            var result = await UploadTable<Models.JobAsset, Droid.SynchronisationWS.JobAsset, Droid.SynchronisationWS.InsertUpdateResponseOfJobAsset>(
                    thisTask,
                    credentials,
                    jobAssetRepo,
                    (model, localDefault) => sync.InsertUpdateJobAssets(credentials, localDefault),
                    response => response.Inserted,
                    response => response.Credentials.GetSynchronisationCredentials(),
                    "JobAsset",
                    host,
                    uploadedTables,
                    onSuccessModelValidate: models => ValidateJobAssetsAsync(models, GetWritableRepository<Models.JobAsset>(repositories)),
                    fullSyncService: fullSyncService);

            if (!result.Success)
            {
                return result;
            }

            AddSyncProgressStepAndPublish(syncProgress);

            // The lambda parameter is named location but it ranges over job assets. The predicate
            // is the same never-synced or modified-since-sync rule used for the other tables.
            var unsynced = await ((IReadableRepositoryAsync<Models.JobAsset>)jobAssetRepo)
                .CountAsync(location => location.LastSync == null || location.Modified > location.LastSync);
            if (unsynced > 0)
            {
                await _logService.AddServerLog(LogLevel.Info, "Upload", $"Unsync'd Local Job Assets: {unsynced}",
                    host, true, credentials);
            }

            var jobCommentRepo = GetWritableRepository<Models.JobComment>(repositories);
            // Comments are uploaded only after job assets succeed. A failed asset upload leaves
            // comments and flags untouched for this run.
            result = await UploadTable<Models.JobComment, Droid.SynchronisationWS.JobComment, Droid.SynchronisationWS.InsertUpdateResponseOfJobComment>(
                 thisTask,
                 credentials,
                 jobCommentRepo,
                 (model, localDefault) => sync.InsertUpdateJobComments(credentials, localDefault),
                 response => response.Inserted,
                 response => response.Credentials.GetSynchronisationCredentials(),
                 "JobComment",
                 host,
                 uploadedTables,
                 onSuccessModelValidate: models => ValidateJobCommentsAsync(models, GetWritableRepository<Models.JobComment>(repositories)),
                 fullSyncService: fullSyncService);

            if (!result.Success)
            {
                return result;
            }

            AddSyncProgressStepAndPublish(syncProgress);

            unsynced = await ((IReadableRepositoryAsync<Models.JobComment>)jobCommentRepo)
                .CountAsync(comment => comment.LastSync == null || comment.Modified > comment.LastSync);
            if (unsynced > 0)
            {
                await _logService.AddServerLog(LogLevel.Info, "Upload", $"Unsync'd Local Job Comments: {unsynced}",
                    host, true, credentials);
            }

            var flagRepo = GetWritableRepository<Models.Flag>(repositories);
            // Flags are the last step. Their failure returns the failed result after the asset and
            // comment steps have already published progress.
            result = await UploadTable<Models.Flag, Droid.SynchronisationWS.Flag, Droid.SynchronisationWS.InsertUpdateResponseOfFlag>(
                thisTask,
                credentials,
                flagRepo,
                (model, localDefault) => sync.InsertUpdateFlags(credentials, localDefault),
                response => response.Inserted,
                response => response.Credentials.GetSynchronisationCredentials(),
                "Flag",
                host,
                uploadedTables,
                onSuccessModelValidate: models => ValidateFlagsAsync(models, GetWritableRepository<Models.Flag>(repositories)),
                fullSyncService: fullSyncService);

            if (!result.Success)
            {
                return result;
            }

            AddSyncProgressStepAndPublish(syncProgress);

            unsynced = await ((IReadableRepositoryAsync<Models.Flag>)flagRepo)
                .CountAsync(flag => flag.LastSync == null || flag.Modified > flag.LastSync);
            if (unsynced > 0)
            {
                await _logService.AddServerLog(LogLevel.Info, "Upload", $"Unsync'd Local Flags: {unsynced}",
                    host, true, credentials);
            }

            // Success here means every table's upload call succeeded. Rows that are still unsynced
            // are only logged.
            return new UploadTableResult { Success = true };
        }
    }
}
