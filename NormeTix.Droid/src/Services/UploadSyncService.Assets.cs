/*
 * Pushes locally changed asset data to the synchronisation web service one table at a time, in a
 * fixed order: assets, their reference items, contract links, roads, points, contract roads,
 * carriageways, road classes, asset locations and hierarchy links. Each step hands UploadTable the
 * matching web-service insert/update call, plus selectors that pull the inserted record and
 * refreshed credentials from the response. The first failed step's result is returned at once, so
 * later tables are not sent. Each successful step advances the shared progress counter by one. The
 * Asset step runs first so its callbacks can re-point child rows to server IDs before those child
 * tables are uploaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Droid.Extensions;
using WS = NormeTix.Droid.SynchronisationWS;
using NormeTix.LocalModels;
using static NormeTix.LocalModels.SyncMessage;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.Plugin.Messenger;

namespace NormeTix.Droid.Services
{
    public partial class UploadSyncService : IUploadSyncService
    {
        /// <summary>
        /// Runs up to ten UploadTable steps in sequence. It returns the first result whose Success
        /// is false, or a fresh successful result once every step has passed.
        /// </summary>
        private async Task<UploadTableResult> UploadAssets(
                WS.Synchronisation sync,
                TaskCancel thisTask,
                SynchronisationCredentials credentials,
                string host,
                SyncMessageProgress syncProgress,
                IFullSyncService fullSyncService,
                List<IWritableRepositoryAsync> repositories,
                List<string> uploadedTables
            )
        {
            // These repositories come from the passed list through GetWritableRepository. The
            // Point, ContractRoad, carriageway, road class and WKT repositories further down are
            // resolved from the MvvmCross container instead.
            var assetRepository = GetWritableRepository<Asset>(repositories);
            var assetDocumentRepository = GetWritableRepository<AssetDocument>(repositories);
            var assetLocationRepository = GetWritableRepository<AssetLocation>(repositories);
            var assetHierarchyItemAssetRepository = GetWritableRepository<AssetHierarchyItemAsset>(repositories);

            var assetReferenceItemRepository = GetWritableRepository<AssetReferenceItem>(repositories);
            var capitalWorkRepository = GetWritableRepository<CapitalWork>(repositories);
            var contractAssetRepository = GetWritableRepository<ContractAsset>(repositories);
            var inspectionRepository = GetWritableRepository<Inspection>(repositories);
            var jobRepository = GetWritableRepository<Job>(repositories);
            var jobAssetRepository = GetWritableRepository<JobAsset>(repositories);
            var photoRepository = GetWritableRepository<Photo>(repositories);
            var roadRepository = GetWritableRepository<Road>(repositories);

            // For every uploaded asset, each function in this list gets the old local ID and the
            // returned WS.Asset. It then rewrites matching child rows in its table to the returned
            // ID. For example, old ID 5 coming back as 1203 turns every AssetLocation row with
            // AssetID=5 into AssetID=1203. Photos are matched on SourceTableName='Asset' and
            // SourceTableID rather than AssetID. Assets are ordered by SortAssets before upload,
            // and UpdateInMemoryAssetIds is also handed over.
            var uploadTableResult = await UploadTable(thisTask, credentials, assetRepository,
                (localModel, wsModel) => sync.InsertUpdateAsset(credentials.GetWebserviceCredentials(), wsModel),
                response => response.Inserted,
                response => response.Credentials.GetSynchronisationCredentials(),
                "Asset",
                host,
                uploadedTables,
                new List<Func<int, WS.Asset, Task>>
                {
                    (oldId, newData) => UpdateChildren(assetLocationRepository, "AssetLocation", $"AssetID={oldId}", child => child.AssetID = newData.ID),
                    (oldId, newData) => UpdateChildren(contractAssetRepository, "ContractAsset", $"AssetID={oldId}", child => child.AssetID = newData.ID),
                    (oldId, newData) => UpdateChildren(assetReferenceItemRepository, "AssetReferenceItem", $"AssetID={oldId}", child => child.AssetID = newData.ID),
                    (oldId, newData) => UpdateChildren(assetDocumentRepository, "AssetDocument", $"AssetID={oldId}", child => child.AssetID = newData.ID),
                    (oldId, newData) => UpdateChildren(assetHierarchyItemAssetRepository, "AssetHierarchyItemAsset", $"AssetID={oldId}", child => child.AssetID = newData.ID),
                    (oldId, newData) => UpdateChildren(jobAssetRepository, "JobAsset", $"AssetID={oldId}", child => child.AssetID = newData.ID),
                    (oldId, newData) => UpdateChildren(jobRepository, "Job", $"AssetID={oldId}", child => child.AssetID = newData.ID),
                    (oldId, newData) => UpdateChildren(inspectionRepository, "Inspection", $"AssetID={oldId}", child => child.AssetID = newData.ID),
                    (oldId, newData) => UpdateChildren(photoRepository, "Photo", $"SourceTableName='Asset' and SourceTableID={oldId}", child => child.SourceTableID = newData.ID)
                },
                models => SortAssets(models),
                null,
                null,
                UpdateInMemoryAssetIds,
                null, null, null,
                fullSyncService, "Asset");
            // Every step returns on failure, so the first table that cannot be uploaded aborts the
            // rest of the sequence and its result reaches the caller unchanged.
            if (!uploadTableResult.Success) return uploadTableResult;
            // One progress step per table; the method publishes ten steps in total when everything
            // succeeds.
            AddSyncProgressStepAndPublish(syncProgress, 1);

            // This runs after the Asset step, whose callbacks have already rewritten AssetID on
            // these rows. The explicit type arguments name the local model, web-service model and
            // response type.
            uploadTableResult = await UploadTable<AssetReferenceItem, WS.AssetReferenceItem, WS.InsertUpdateResponseOfAssetReferenceItem>(thisTask, credentials, assetReferenceItemRepository,
                (localModel, wsModel) => sync.InsertUpdateAssetReferenceItem(credentials.GetWebserviceCredentials(), wsModel),
                response => response.Inserted,
                response => response.Credentials.GetSynchronisationCredentials(),
                "AssetReferenceItem",
                host,
                uploadedTables,
                null,
                null,
                null, null, null, null, null, null,
                fullSyncService);
            if (!uploadTableResult.Success) return uploadTableResult;
            // Counts the AssetReferenceItem table as done.
            AddSyncProgressStepAndPublish(syncProgress, 1);

            //InsertOrUpdateContractAsset
            uploadTableResult = await UploadTable<ContractAsset, WS.ContractAsset, WS.InsertUpdateResponseOfContractAsset>(thisTask, credentials, contractAssetRepository,
                (localModel, wsModel) => sync.InsertUpdateContractAsset(credentials.GetWebserviceCredentials(), wsModel),
                response => response.Inserted,
                response => response.Credentials.GetSynchronisationCredentials(),
                "ContractAsset",
                host,
                uploadedTables, null, null, null, null, null, null, null, null, fullSyncService);
            if (!uploadTableResult.Success) return uploadTableResult;
            // Counts the ContractAsset table as done.
            AddSyncProgressStepAndPublish(syncProgress, 1);

            // Resolved from the container at this point rather than taken from the repositories
            // list. The ContractRoad upload reads through contractRoadWithWktRepository but writes
            // back through contractRoadRepository.
            var pointRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<Point>>();
            var contractRoadRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<ContractRoad>>();
            var contractRoadWithWktRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<ContractRoadWithWkt>>();
            var roadCarriagewayRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<RoadCarriageway>>();
            var roadClassRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<RoadClass>>();

            // InsertOrUpdateRoad
            uploadTableResult = await UploadTable<Road, WS.Road, WS.InsertUpdateResponseOfRoad>(thisTask, credentials, roadRepository,
                (localModel, wsModel) => sync.InsertUpdateRoad(credentials.GetWebserviceCredentials(), wsModel),
                response => response.Inserted,
                response => response.Credentials.GetSynchronisationCredentials(),
                "Road",
                host,
                uploadedTables,
                null, null, null, null, null, null, null, null, fullSyncService);
            if (!uploadTableResult.Success) return uploadTableResult;
            // Counts the Road table as done.
            AddSyncProgressStepAndPublish(syncProgress, 1);

            uploadTableResult = await UploadTable<Point, WS.Point, WS.InsertUpdateResponseOfPoint>(thisTask, credentials, pointRepository,
                (localModel, wsModel) => sync.InsertUpdatePoint(credentials.GetWebserviceCredentials(), wsModel),
                response => response.Inserted,
                response => response.Credentials.GetSynchronisationCredentials(),
                "Point",
                host,
                uploadedTables,
                null, null, null, null, null, null, null, null, fullSyncService);
            // Only a successful Point upload lets the ContractRoad step run.
            if (!uploadTableResult.Success) return uploadTableResult;
            AddSyncProgressStepAndPublish(syncProgress, 1);

            // InsertOrUpdateContractRoad
            uploadTableResult = await UploadTable<ContractRoadWithWkt, WS.ContractRoad, WS.InsertUpdateResponseOfContractRoad>(thisTask, credentials, contractRoadWithWktRepository,
                (localModel, wsModel) => sync.InsertUpdateContractRoad(credentials.GetWebserviceCredentials(), wsModel),
                response => response.Inserted,
                response => response.Credentials.GetSynchronisationCredentials(),
                "ContractRoad",
                host,
                uploadedTables,
                null, null, null, null, null,
                "select *, AsText(ForwardLocation) as ForwardLocationWkt, AsText(ReverseLocation) as ReverseLocationWkt from ContractRoad where LastSync is null or Modified > LastSync",
                contractRoadWithWkt => contractRoadRepository.UpdateAsync(contractRoadWithWkt.CopyInstance(), false),
                null, fullSyncService);
            // The ContractRoad step above selects rows never synced (LastSync null) or changed
            // since their last sync (Modified > LastSync). AsText adds text forms of both location
            // geometries to each row. After upload, a CopyInstance of the enriched row is written
            // back through the plain ContractRoad repository with false as the second argument.
            if (!uploadTableResult.Success) return uploadTableResult;
            AddSyncProgressStepAndPublish(syncProgress, 1);

            // Carriageways are uploaded after roads and contract roads and follow the same
            // pattern, with no child updates or custom query.
            uploadTableResult = await UploadTable<RoadCarriageway, WS.RoadCarriageway, WS.InsertUpdateResponseOfRoadCarriageway>(thisTask, credentials, roadCarriagewayRepository,
                (localModel, wsModel) => sync.InsertUpdateRoadCarriageway(credentials.GetWebserviceCredentials(), wsModel),
                response => response.Inserted,
                response => response.Credentials.GetSynchronisationCredentials(),
                "RoadCarriageway",
                host,
                uploadedTables, null, null, null, null, null, null, null, null, fullSyncService);
            if (!uploadTableResult.Success) return uploadTableResult;
            // Same effect as AddSyncProgressStepAndPublish, written inline. When syncProgress is
            // null, nothing is counted or published.
            if (syncProgress != null)
            {
                syncProgress.CurrentStep++;
                // Sends a Progress-type SyncMessage carrying the updated step count so subscribers
                // can refresh their display.
                _messenger.Publish(new SyncMessage(this) { SyncMessageType = SyncMessage.MessageType.Progress, ProgressDetails = syncProgress });
            }

            // InsertOrUpdateRoadClass
            uploadTableResult = await UploadTable<RoadClass, WS.RoadClass, WS.InsertUpdateResponseOfRoadClass>(thisTask, credentials, roadClassRepository,
                (localModel, wsModel) => sync.InsertUpdateRoadClass(credentials.GetWebserviceCredentials(), wsModel),
                response => response.Inserted,
                response => response.Credentials.GetSynchronisationCredentials(),
                "RoadClass",
                host,
                uploadedTables, null, null, null, null, null, null, null, null, fullSyncService);
            // A RoadClass failure stops the run before any asset locations or hierarchy links are
            // sent.
            if (!uploadTableResult.Success) return uploadTableResult;
            AddSyncProgressStepAndPublish(syncProgress, 1);

            // Location rows are read through this WKT-enriched model, so the upload has a text
            // form of the geometry to send.
            var assetLocationWithWKTRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<AssetLocationWithWkt>>();
            // The custom query selects rows that were never synced or were modified since their
            // last sync and adds AsText(Location) as LocationWkt. After upload, a plain
            // AssetLocation is rebuilt field by field from the enriched row and saved through
            // assetLocationRepository with false, so the extra LocationWkt column is not part of
            // what is written back. humanReadableName gives this table the label "Asset Location".
            uploadTableResult = await UploadTable<AssetLocationWithWkt, WS.AssetLocation, WS.InsertUpdateResponseOfAssetLocation>(thisTask, credentials, assetLocationWithWKTRepository,
                (localModel, wsModel) => sync.InsertUpdateAssetLocation(credentials.GetWebserviceCredentials(), wsModel),
                response => response.Inserted,
                response => response.Credentials.GetSynchronisationCredentials(),
                "AssetLocation",
                host,
                uploadedTables, null, null, null, null, null,
                "select *, AsText(Location) as LocationWkt from AssetLocation where LastSync is null or Modified > LastSync",
                assetLocationWithWkt => assetLocationRepository.UpdateAsync(new AssetLocation
                {
                    _id = assetLocationWithWkt._id,
                    AssetID = assetLocationWithWkt.AssetID,
                    Carriageway = assetLocationWithWkt.Carriageway,
                    Status = assetLocationWithWkt.Status,
                    Modified = assetLocationWithWkt.Modified,
                    ModifiedUserID = assetLocationWithWkt.ModifiedUserID,
                    UniqueID = assetLocationWithWkt.UniqueID,
                    ChainageFrom = assetLocationWithWkt.ChainageFrom,
                    ChainageTo = assetLocationWithWkt.ChainageTo,
                    LastSync = assetLocationWithWkt.LastSync,
                    Location = assetLocationWithWkt.Location
                }, false),
                null, fullSyncService, humanReadableName: "Asset Location");
            // Asset locations must succeed before hierarchy links are attempted.
            if (!uploadTableResult.Success) return uploadTableResult;
            AddSyncProgressStepAndPublish(syncProgress, 1);

            // InsertOrUpdateAssetHierarchyItemAsset
            uploadTableResult = await UploadTable<AssetHierarchyItemAsset, WS.AssetHierarchyItemAsset, WS.InsertUpdateResponseOfAssetHierarchyItemAsset>(thisTask, credentials, assetHierarchyItemAssetRepository,
                (localModel, wsModel) => sync.InsertUpdateAssetHierarchyItemAsset(credentials.GetWebserviceCredentials(), wsModel),
                response => response.Inserted,
                response => response.Credentials.GetSynchronisationCredentials(),
                "AssetHierarchyItemAsset",
                host,
                uploadedTables, null, null,
                null,
                null, null, null, null, null, fullSyncService);
            // The hierarchy-link step is the last one that can fail. Its AssetID values were
            // already rewritten by the Asset step's callbacks.
            if (!uploadTableResult.Success) return uploadTableResult;
            AddSyncProgressStepAndPublish(syncProgress, 1);


            // Reached only when every table above reported success, so callers see a single
            // successful result for the whole asset group.
            return new UploadTableResult { Success = true };
        }
    }
}
