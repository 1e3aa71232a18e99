/*
 * Uploads locally changed capital works and then their tasks to the synchronisation web service,
 * one table after the other, through the shared UploadTable routine. Rows are read with their
 * geometry turned into WKT text and sent with Location cleared. Each row the service returns is
 * written back locally, with its geometry rebuilt from the WKT. A callback records a pending
 * message for each changed id. Progress advances one step after each table, and a failed capital
 * work upload returns before any task is sent.
 */
using NormeTix.Data;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Droid.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using SQLite;
using NormeTix.LocalModels;
using static NormeTix.LocalModels.SyncMessage;
using static NormeTix.LocalModels.SyncMessage.SyncMessageProgress;
using AndroidX.Fragment.App;
using NormeTix.Droid.SynchronisationWS;
using CapitalWork = NormeTix.Models.CapitalWork;
using CapitalWorkTask = NormeTix.Models.CapitalWorkTask;

namespace NormeTix.Droid.Services
{
    public partial class UploadSyncService : IUploadSyncService
    {

        /// <summary>
        /// Returns the first failed UploadTableResult unchanged, or a new success result once both
        /// tables are done; repositories feeds both the local lookups and AddPendingMessage.
        /// </summary>
        private async Task<UploadTableResult> UploadCapitalWorks(SynchronisationWS.Synchronisation sync, TaskCancel thisTask, SynchronisationCredentials credentials, string host,
            SyncMessageProgress syncProgress, IFullSyncService fullSyncService,
            List<IWritableRepositoryAsync> repositories, List<string> uploadedTables)
        {
            // Two repositories over the same table: the WithWkt one supplies the rows to upload,
            // and the plain one receives the write-backs and serves the contract lookup for tasks.
            var capitalWorkRepository = GetWritableRepository<CapitalWork>(repositories);
            var capitalWorkWithWktRepository = GetWritableRepository<CapitalWorkWithWkt>(repositories);

            // Writes each returned capital work back locally: first the plain row, then the geometry
            // from its WKT text. The upload does not wait for these writes, but each waits for the one
            // before it, so the geometry is set after the plain row is written.
            async Task WriteBack(CapitalWorkWithWkt capitalWorkWithWkt)
            {
                // A null item is skipped, so nothing is written for it.
                if (capitalWorkWithWkt != null)
                {
                    // do geometry last
                    var cw = new CapitalWork()
                    {
                        _id = capitalWorkWithWkt._id,
                        Status = capitalWorkWithWkt.Status,
                        Modified = capitalWorkWithWkt.Modified,
                        ModifiedUserID = capitalWorkWithWkt.ModifiedUserID,
                        UniqueID = capitalWorkWithWkt.UniqueID,
                        Name = capitalWorkWithWkt.Name,
                        Description = capitalWorkWithWkt.Description,
                        CreatedUserID = capitalWorkWithWkt.CreatedUserID,
                        PlannedStart = capitalWorkWithWkt.PlannedStart,
                        PlannedFinish = capitalWorkWithWkt.PlannedFinish,
                        ActualStart = capitalWorkWithWkt.ActualStart,
                        ActualFinish = capitalWorkWithWkt.ActualFinish,
                        SupervisorUserID = capitalWorkWithWkt.SupervisorUserID,
                        ClientID = capitalWorkWithWkt.ClientID,
                        ClientReference = capitalWorkWithWkt.ClientReference,
                        OtherReference = capitalWorkWithWkt.OtherReference,
                        OtherReference2 = capitalWorkWithWkt.OtherReference2,
                        CapitalWorkTypeID = capitalWorkWithWkt.CapitalWorkTypeID,
                        ContractID = capitalWorkWithWkt.ContractID,
                        AssetID = capitalWorkWithWkt.AssetID,
                        RoadID = capitalWorkWithWkt.RoadID,
                        FromTDI = capitalWorkWithWkt.FromTDI,
                        ToTDI = capitalWorkWithWkt.ToTDI,
                        Carriageway = capitalWorkWithWkt.Carriageway,
                        Area = capitalWorkWithWkt.Area,
                        MarkerID = capitalWorkWithWkt.MarkerID,
                        LocationLat = capitalWorkWithWkt.LocationLat,
                        LocationLong = capitalWorkWithWkt.LocationLong,
                        LastSync = capitalWorkWithWkt.LastSync,
                    };
                    // The copy lists every field except Location, so this write stores the plain
                    // columns and the geometry is handled in a separate step after it.
                    await capitalWorkRepository.InsertOrUpdateAsync(cw, false);

                    // Stored WKT becomes a geometry again through GeomFromText in raw SQL; for
                    // example, POINT(1 2) is written as GeomFromText('POINT(1 2)').
                    if (capitalWorkWithWkt.LocationWkt != null)
                    {
                        // The WKT is placed inside a quoted SQL literal, so each single quote in
                        // it is doubled to keep the literal closed where intended.
                        await capitalWorkRepository.ExecuteCommandAsync(
                            $"update CapitalWork set Location=GeomFromText('{capitalWorkWithWkt.LocationWkt.Replace("'", "''")}') where _id={cw._id}");
                    }
                    else
                    {
                        // With no WKT, Location is set to null on the copy and the row is written
                        // again, leaving the stored geometry empty.
                        cw.Location = null;
                        await capitalWorkRepository.InsertOrUpdateAsync(cw, false);
                    }
                }
            }

            // The select picks rows never synced (LastSync null) or changed since their last sync
            // and adds their geometry as LocationWkt text. The service items have Location nulled
            // before sending. Each returned row goes to WriteBack without being awaited
            // (DoNotAwait), so local writes can still be running when this call returns.
            var uploadResult = await UploadTable<CapitalWorkWithWkt, SynchronisationWS.CapitalWork, SynchronisationWS.InsertUpdateResponseOfCapitalWork>(thisTask,
                credentials,
                capitalWorkWithWktRepository,
                (dataItem, serviceItem) => sync.InsertUpdateCapitalWork(credentials.GetWebserviceCredentials(), serviceItem),
                response => response.Inserted,
                response => response.Credentials.GetSynchronisationCredentials(),
                "CapitalWork",
                host,
                uploadedTables,
                null,
                capitalWorks =>
                {
                    // set our location to null
                    capitalWorks.ForEach(cw => cw.Location = null);
                },
                null,
                async (oldId, newData) => await AddPendingMessage("CapitalWork", oldId, newData.ID, newData.ContractID ?? 0, newData.Status,
                    newData.Modified, repositories),
                null,
                "select *, AsText(Location) as LocationWkt from CapitalWork where LastSync is null or Modified > LastSync",
                capitalWorkWithWkt => WriteBack(capitalWorkWithWkt).DoNotAwait(),
                null,
                fullSyncService,
                "Capital Work");

            // Stopping here means tasks are not uploaded while their capital works failed to
            // upload.
            if (!uploadResult.Success)
            {
                return uploadResult;
            }

            // update progress
            AddSyncProgressStepAndPublish(syncProgress, 1);

            // now for the tasks
            var capitalWorkTaskRepository = GetWritableRepository<CapitalWorkTask>(repositories);
            // Task rows use the same pair of repositories: WithWkt for reading with geometry text,
            // plain for the write-back.
            var capitalWorkTaskWithWktRepository = GetWritableRepository<CapitalWorkTaskWithWkt>(repositories);

            // Writes each returned task back as WriteBack does a capital work: the plain row, then its geometry.
            async Task WriteBackTask(CapitalWorkTaskWithWkt capitalWorkTaskWithWkt)
            {
                // Null items are skipped here as well.
                if (capitalWorkTaskWithWkt != null)
                {
                    // The plain row is written from a copy of the item before its geometry is set.
                    await capitalWorkTaskRepository.InsertOrUpdateAsync(capitalWorkTaskWithWkt.CopyInstance(), false);
                    if (capitalWorkTaskWithWkt.LocationWkt != null)
                    {
                        // Here the WKT and id go in as bound parameters, so no quote doubling is
                        // needed. Unlike WriteBack, a null WKT leaves Location as the write above
                        // left it.
                        await capitalWorkTaskRepository.ExecuteQuery("update CapitalWorkTask set Location=GeomFromText(?) where _id=?", capitalWorkTaskWithWkt.LocationWkt, capitalWorkTaskWithWkt._id);
                    }
                }
            }

            // Same upload shape as for capital works: unsynced or newly modified tasks, Location
            // cleared before sending, each returned row written back without waiting.
            uploadResult = await UploadTable<CapitalWorkTaskWithWkt, SynchronisationWS.CapitalWorkTask, SynchronisationWS.InsertUpdateResponseOfCapitalWorkTask>(thisTask,
                credentials,
                capitalWorkTaskWithWktRepository,
                (dataItem, serviceItem) => sync.InsertUpdateCapitalWorkTask(credentials.GetWebserviceCredentials(), serviceItem),
                response => response.Inserted,
                response => response.Credentials.GetSynchronisationCredentials(),
                "CapitalWorkTask",
                host,
                uploadedTables,
                null,
                tasks =>
                {
                    // set our location to null
                    tasks.ForEach(t => t.Location = null);
                },
                null,
                async (oldId, newData) =>
                {
                    // A task carries no contract of its own, so the contract id is read from its
                    // parent capital work by CapitalWorkID. If the lookup gives nothing, 0 is
                    // used, as the capital work path does for a null ContractID.
                    var i = await capitalWorkRepository.ScalarAsync<int>(s => s._id == newData.CapitalWorkID, cw => cw.ContractID);
                    await AddPendingMessage("CapitalWorkTask", oldId, newData.ID, i?.FirstOrDefault() ?? 0, newData.Status,
                    newData.Modified, repositories);
                },
                null,
                "select *, AsText(Location) as LocationWkt from CapitalWorkTask where LastSync is null or Modified > LastSync",
                capitalWorkTaskWithWkt => WriteBackTask(capitalWorkTaskWithWkt).DoNotAwait(),
                null,
                fullSyncService,
                "Capital Work Task");


            // A failed task upload is returned as is, and its progress step is not added.
            if (!uploadResult.Success)
            {
                return uploadResult;
            }

            // update progress
            AddSyncProgressStepAndPublish(syncProgress, 1);

            // Reached only when both uploads succeeded and both progress steps have been
            // published.
            return new UploadTableResult() { Success = true };
        }
    }
}
