/*
 * Uploads locally changed records to the synchronisation web service, one table at a time, and
 * reports progress as each table finishes. UploadTables sends four capital-work tables in a fixed
 * order, and UploadCustomModuleLinks sends the custom module link table. Each table goes through
 * the shared generic UploadTable helper, which gets a lambda that calls the matching InsertUpdate
 * web method, a selector for the response's Inserted value and a selector that turns the
 * response's credentials back into SynchronisationCredentials. The two methods share the caller's
 * uploadedTables list, the syncProgress object and the _messenger. The first failed table ends the
 * method and its result goes back unchanged, so later tables are not sent.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Droid.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;
using Synchronisation = NormeTix.Droid.SynchronisationWS.Synchronisation;

namespace NormeTix.Droid.Services
{
    public partial class UploadSyncService : IUploadSyncService
    {
        /// <summary>
        /// Uploads CapitalWorkAction, CapitalWorkActionReferenceItem, CapitalWorkTaskAction and
        /// CapitalWorkTaskActionReferenceItem, in that order, and stops at the first result whose
        /// Success is false. It returns Success = true only when all four uploads succeed.
        /// </summary>
        async Task<UploadTableResult> UploadTables(TaskCancel thisTask, Synchronisation sync, SynchronisationCredentials credentials, List<IWritableRepositoryAsync> repositories, string host, List<string> uploadedTables, IFullSyncService fullSyncService, LocalModels.SyncMessage.SyncMessageProgress syncProgress)
        {
            // Each repository is taken by entity type from the caller's list, so the list must
            // hold a writable repository for every type requested here.
            var capitalWorkActionRepository = GetWritableRepository<CapitalWorkAction>(repositories);
            var capitalWorkActionReferenceItemRepository = GetWritableRepository<CapitalWorkActionReferenceItem>(repositories);
            var capitalWorkTaskActionRepository = GetWritableRepository<CapitalWorkTaskAction>(repositories);
            var capitalWorkTaskActionReferenceItemRepository = GetWritableRepository<CapitalWorkTaskActionReferenceItem>(repositories);
            var photoRepository = GetWritableRepository<Photo>(repositories);

            //Capital Work Actions

            var capitalWorkActionResult = await UploadTable<CapitalWorkAction, NormeTix.Droid.SynchronisationWS.CapitalWorkAction, NormeTix.Droid.SynchronisationWS.InsertUpdateResponseOfCapitalWorkAction>(thisTask,
                                                            credentials,
                                                            capitalWorkActionRepository,
                                                            (remote, local) => sync.InsertUpdateCapitalWorkAction(credentials.GetWebserviceCredentials(), local),
                                                            response => response.Inserted,
                                                            response => response.Credentials.GetSynchronisationCredentials(),
                                                            "CapitalWorkAction",
                                                            host,
                                                            uploadedTables,
                                                            fullSyncService: fullSyncService);

            // On failure the helper's result goes back as is, so the caller sees which table
            // failed, and none of the later tables are attempted.
            if (!capitalWorkActionResult.Success)
            {
                return capitalWorkActionResult;
            }

            // syncProgress is optional; when it is null, no progress message is published, but the
            // upload still goes ahead.
            if (syncProgress != null)
            {
                // The shared step counter is changed in place, so the caller and any subscriber
                // see the running total across all tables.
                syncProgress.CurrentStep += 1;
                _messenger.Publish(new LocalModels.SyncMessage(this) { SyncMessageType = LocalModels.SyncMessage.MessageType.Progress, ProgressDetails = syncProgress });
            }

            // A record counts as unsynced when it has never been synced (LastSync null) or was
            // changed after its last sync. For example, Modified 10:05 with LastSync 10:00 counts,
            // but equal times do not.
            int unsyncCACount = await capitalWorkActionRepository.CountAsync(capitalWorkAction => capitalWorkAction.LastSync == null || capitalWorkAction.Modified > capitalWorkAction.LastSync);
            // The count is only logged, at Debug level, and only when it is above zero. Records
            // left behind do not make the upload fail.
            if (unsyncCACount > 0)
            {
                await _logService.AddServerLog(NormeTix.Services.LogLevel.Debug, "Upload", $"Unsync'd Local Capital Work Actions: {unsyncCACount}", host, true, credentials);
            }

            // Called here in addition to the inline increment above, and the helper gets the same
            // syncProgress, which may be null.
            AddSyncProgressStepAndPublish(syncProgress);

            //Capital Work Action Resource Items

            var capitalWorkActionReferenceItemResult = await UploadTable<CapitalWorkActionReferenceItem, NormeTix.Droid.SynchronisationWS.CapitalWorkActionReferenceItem, NormeTix.Droid.SynchronisationWS.InsertUpdateResponseOfCapitalWorkActionReferenceItem>(thisTask,
                                                                         credentials,
                                                                         capitalWorkActionReferenceItemRepository,
                                                                         (remote, local) => sync.InsertUpdateCapitalWorkActionReferenceItem(credentials.GetWebserviceCredentials(), local),
                                                                         response => response.Inserted,
                                                                         response => response.Credentials.GetSynchronisationCredentials(),
                                                                         "CapitalWorkActionReferenceItem",
                                                                         host,
                                                                         uploadedTables,
                                                                         fullSyncService: fullSyncService);

            // A failed reference item upload returns here, after the capital work actions
            // themselves have already been sent.
            if (!capitalWorkActionReferenceItemResult.Success)
            {
                return capitalWorkActionReferenceItemResult;
            }

            // Same progress step and publish as after the first table, so each uploaded table
            // moves the counter by one here.
            if (syncProgress != null)
            {
                syncProgress.CurrentStep += 1;
                _messenger.Publish(new LocalModels.SyncMessage(this) { SyncMessageType = LocalModels.SyncMessage.MessageType.Progress, ProgressDetails = syncProgress });
            }

            //Capital Work Task Actions

            var capitalWorkTaskActionResult = await UploadTable<CapitalWorkTaskAction, NormeTix.Droid.SynchronisationWS.CapitalWorkTaskAction, NormeTix.Droid.SynchronisationWS.InsertUpdateResponseOfCapitalWorkTaskAction>(thisTask,
                                                                credentials,
                                                                capitalWorkTaskActionRepository,
                                                                (remote, local) => sync.InsertUpdateCapitalWorkTaskAction(credentials.GetWebserviceCredentials(), local),
                                                                response => response.Inserted,
                                                                response => response.Credentials.GetSynchronisationCredentials(),
                                                                "CapitalWorkTaskAction",
                                                                host,
                                                                uploadedTables,
                                                                fullSyncService: fullSyncService);

            // Stops before the task action reference items if the task action upload did not
            // succeed.
            if (!capitalWorkTaskActionResult.Success)
            {
                return capitalWorkTaskActionResult;
            }

            if (syncProgress != null)
            {
                syncProgress.CurrentStep += 1;
                _messenger.Publish(new LocalModels.SyncMessage(this) { SyncMessageType = LocalModels.SyncMessage.MessageType.Progress, ProgressDetails = syncProgress });
            }

            // Uses the same unsynced test as for capital work actions, now over the task action
            // repository, counting records with no LastSync or with Modified later than LastSync.
            int unsyncCPCount = await capitalWorkTaskActionRepository.CountAsync(capitalWorkTaskAction => capitalWorkTaskAction.LastSync == null || capitalWorkTaskAction.Modified > capitalWorkTaskAction.LastSync);
            if (unsyncCPCount > 0)
            {
                await _logService.AddServerLog(NormeTix.Services.LogLevel.Debug, "Upload", $"Unsync'd Local Capital Work Actions: {unsyncCPCount}", host, true, credentials);
            }

            // Another AddSyncProgressStepAndPublish call, this time after the task action checks,
            // in the same place as after the first table.
            AddSyncProgressStepAndPublish(syncProgress);

            //Capital Work Task Resource Items

            var capitalWorkTaskActionReferenceItemResult = await UploadTable<CapitalWorkTaskActionReferenceItem, NormeTix.Droid.SynchronisationWS.CapitalWorkTaskActionReferenceItem, NormeTix.Droid.SynchronisationWS.InsertUpdateResponseOfCapitalWorkTaskActionReferenceItem>(thisTask,
                                                                             credentials,
                                                                             capitalWorkTaskActionReferenceItemRepository,
                                                                             (remote, local) => sync.InsertUpdateCapitalWorkTaskActionReferenceItem(credentials.GetWebserviceCredentials(), local),
                                                                             response => response.Inserted,
                                                                             response => response.Credentials.GetSynchronisationCredentials(),
                                                                             "CapitalWorkTaskActionReferenceItem",
                                                                             host,
                                                                             uploadedTables,
                                                                             fullSyncService: fullSyncService);

            // The last table's failure result goes back directly. Nothing after this point runs
            // for a failed upload.
            if (!capitalWorkTaskActionReferenceItemResult.Success)
            {
                return capitalWorkTaskActionReferenceItemResult;
            }

            if (syncProgress != null)
            {
                syncProgress.CurrentStep += 1;
                _messenger.Publish(new LocalModels.SyncMessage(this) { SyncMessageType = LocalModels.SyncMessage.MessageType.Progress, ProgressDetails = syncProgress });
            }

            // The final table gets both the inline increment above and this helper call before the
            // method reports success.
            AddSyncProgressStepAndPublish(syncProgress);
            // A fresh result with only Success set; the individual table results are not merged
            // into it.
            return new UploadTableResult { Success = true };
        }

        /// <summary>
        /// Uploads the CustomModuleLink table through the same UploadTable helper and progress step
        /// as the capital work tables. It takes the same parameters, so the caller can run it
        /// alongside them.
        /// </summary>
        async Task<UploadTableResult> UploadCustomModuleLinks(TaskCancel thisTask, Synchronisation sync, SynchronisationCredentials credentials, List<IWritableRepositoryAsync> repositories, string host, List<string> uploadedTables, IFullSyncService fullSyncService, LocalModels.SyncMessage.SyncMessageProgress syncProgress)
        {
            // The catch only rethrows, so any exception from the repository lookup, the upload or
            // the publish reaches the caller with its original stack trace.
            try
            {
                // The repository is looked up inside the try, so a failed lookup leaves by the
                // same path as a failed upload.
                var customModuleLinkRepository = GetWritableRepository<Models.CustomModuleLink>(repositories);
                // The lambda sends the local record to InsertUpdateCustomModuleLink with freshly
                // converted web-service credentials, and the selectors tell the helper how to read
                // Inserted and the returned credentials.
                UploadTableResult customModuleLinkResult = await UploadTable<CustomModuleLink, NormeTix.Droid.SynchronisationWS.CustomModuleLink, NormeTix.Droid.SynchronisationWS.InsertUpdateResponseOfCustomModuleLink>(thisTask,
                                                                             credentials,
                                                                             customModuleLinkRepository,
                                                                             (remote, local) => sync.InsertUpdateCustomModuleLink(credentials.GetWebserviceCredentials(), local),
                                                                             response => response.Inserted,
                                                                             response => response.Credentials.GetSynchronisationCredentials(),
                                                                             "CustomModuleLink",
                                                                             host,
                                                                             uploadedTables,
                                                                             fullSyncService: fullSyncService);

                // A failed result returns before any progress is published for this table.
                if (!customModuleLinkResult.Success)
                {
                    return customModuleLinkResult;
                }

                // The progress counter moves only after a successful upload, and only when a
                // progress object was supplied.
                if (syncProgress != null)
                {
                    syncProgress.CurrentStep += 1;
                    _messenger.Publish(new LocalModels.SyncMessage(this) { SyncMessageType = LocalModels.SyncMessage.MessageType.Progress, ProgressDetails = syncProgress });
                }
                // Success here means only that the custom module link table uploaded. No unsynced
                // count is taken for this table.
                return new UploadTableResult { Success = true };
            }
            catch (Exception ex)
            {
                // A bare throw keeps the exception's original stack trace. Wrapping or rethrowing
                // ex would change what the caller's error handling sees.
                throw;
            }
        }
    }
}
