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
        /// Uploads the asset-related tables one after another, in a fixed order. The first table
        /// whose upload fails ends the run, and its result is returned to the caller unchanged.
        /// Later tables are then not attempted, so their local changes stay pending for the next
        /// sync. Each table that succeeds adds one step to syncProgress.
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
            // The repositories for these tables are taken from the list the caller passes in. The
            // ones for points, roads, classes, carriageways and WKT locations are resolved from
            // the IoC container further down.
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

            // Assets go first because most of the later tables here (contract assets, asset
            // locations, hierarchy items) belong to an asset. UpdateInMemoryAssetIds is passed so
            // that ids issued by the service can be applied before those tables are sent.
            // SortAssets sets the order in which rows are uploaded. Each delegate in the list
            // sends one detail collection of the uploaded asset under the issueId it was given.
            var uploadTableResult = await UploadTable(thisTask, credentials, assetRepository,
                (localModel, wsModel) => sync.InsertOrUpdateAssetMultiple(localModel.DefaultId, null, wsModel),
                response => response.Inserted,
                response => response.Credentials.GetSynchronisationCredentials(),
                "Asset",
                host,
                uploadedTables,
                new List<Func<int, WS.Asset, Task>>
                {
                    (issueId, wsModel) => sync.InsertOrUpdateAssetDescriptionItemMultipleAsync(wsModel.Detail.DescriptionItem, issueId),
                    (issueId, wsModel) => sync.InsertOrUpdateAssetMaterialItemMultipleAsync(wsModel.Detail.MaterialItem, issueId),
                    (issueId, wsModel) => sync.InsertOrUpdateAssetSecondaryDescriptionMultipleAsync(wsModel.Detail.SecondaryDescribableItem, issueId),
                    (issueId, wsModel) => sync.InsertOrUpdateAssetBooleanAttributeMultipleAsync(wsModel.Detail.BooleanAttributeItem, issueId),
                    (issueId, wsModel) => sync.InsertOrUpdateAssetIntegerAttributeMultipleAsync(wsModel.Detail.IntegerAttributeItem, issueId),
                    (issueId, wsModel) => sync.InsertOrUpdateAssetListItemAttributeMultipleAsync(wsModel.Detail.ListItemAttributeItem, issueId),
                    (issueId, wsModel) => sync.InsertOrUpdateAssetNumberAttributeMultipleAsync(wsModel.Detail.NumberAttributeItem, issueId),
                    (issueId, wsModel) => sync.InsertOrUpdateAssetStringAttributeMultipleAsync(wsModel.Detail.StringAttributeItem, issueId),
                    (issueId, wsModel) => sync.InsertOrUpdateSurfaceAttributeMultipleAsync(wsModel.Detail.SurfaceAttributeItem, issueId),
                    (issueId, wsModel) => sync.InsertOrUpdateJobAssetMultipleAsync(wsModel.UpdateJobAsset, issueId),
                    (issueId, wsModel) => sync.InsertOrUpdateAssetSizeMultipleAsync(wsModel.UpdateAssetSize, issueId)
                },
                models => SortAssets(models),
                null,
                (issueId, wsModel) => sync.InsertOrUpdateAssetMetadataMultipleAsync(wsModel.AssetMetadata, issueId),
                UpdateInMemoryAssetIds,
                null, null, null,
                fullSyncService, "Asset");
            // The method stops here on failure, so no progress step is recorded for a table that
            // did not finish uploading.
            if (!uploadTableResult.Success) return uploadTableResult;
            // Progress goes up by exactly one step per table. A caller that sizes the total step
            // count must count every upload in this method.
            AddSyncProgressStepAndPublish(syncProgress, 1);

            // This is the only table sent through the synchronous
            // InsertOrUpdateAssetReferenceItem. That call is wrapped in StartNew and .Result, so
            // this delegate blocks a pool thread until the call returns.
            uploadTableResult = await UploadTable(thisTask, credentials, assetReferenceItemRepository,
                (localModel, wsModel) => Task.Factory.StartNew(() => sync.InsertOrUpdateAssetReferenceItem(localModel.DefaultId, null, wsModel)).Result,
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
            AddSyncProgressStepAndPublish(syncProgress, 1);

            //InsertOrUpdateContractAsset
            uploadTableResult = await UploadTable(thisTask, credentials, contractAssetRepository,
                (localModel, wsModel) => sync.InsertOrUpdateContractAssetMultiple(localModel.DefaultId, null, wsModel),
                response => response.Inserted,
                response => response.Credentials.GetSynchronisationCredentials(),
                "ContractAsset",
                host,
                uploadedTables, null, null, null, null, null, null, null, null, fullSyncService);
            if (!uploadTableResult.Success) return uploadTableResult;
            AddSyncProgressStepAndPublish(syncProgress, 1);

            // These repositories are resolved from the container instead of the passed-in list.
            // That includes the WKT-projecting variants, whose models carry geometry as text for
            // the service.
            var pointRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<Point>>();
            var contractRoadRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<ContractRoad>>();
            var contractRoadWithWktRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<ContractRoadWithWkt>>();
            var roadCarriagewayRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<RoadCarriageway>>();
            var roadClassRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<RoadClass>>();

            // InsertOrUpdateRoad
            uploadTableResult = await UploadTable(thisTask, credentials, roadRepository,
                (localModel, wsModel) => sync.InsertOrUpdateRoadMultiple(localModel.DefaultId, null, wsModel),
                response => response.Inserted,
                response => response.Credentials.GetSynchronisationCredentials(),
                "Road",
                host,
                uploadedTables,
                new List<Func<int, WS.Road, Task>>
                {
                    (issueId, wsModel) => sync.InsertOrUpdateRoadCentrelineMultipleAsync(wsModel.Centreline, issueId),
                    (issueId, wsModel) => sync.InsertOrUpdateRoadHeightMultipleAsync(wsModel.Height, issueId),
                    (issueId, wsModel) => sync.InsertOrUpdateRoadMaterialMultipleAsync(wsModel.Material, issueId),
                    (issueId, wsModel) => sync.InsertOrUpdateRoadSpeedLimitMultipleAsync(wsModel.SpeedLimit, issueId),
                    (issueId, wsModel) => sync.InsertOrUpdateRoadWidthMultipleAsync(wsModel.Width, issueId),
                    (issueId, wsModel) => sync.InsertOrUpdateRoadAdjacentLandUseMultipleAsync(wsModel.AdjacentLandUse, issueId),
                }, null, null, null, null, null, null, null, fullSyncService);
            if (!uploadTableResult.Success) return uploadTableResult;
            AddSyncProgressStepAndPublish(syncProgress, 1);

            // Points reuse InsertOrUpdateSurfaceAttributeMultipleAsync, the same call assets use
            // for their surface attributes, this time given the point's SurfaceAttributeItem.
            uploadTableResult = await UploadTable(thisTask, credentials, pointRepository,
                (localModel, wsModel) => sync.InsertOrUpdatePointMultiple(localModel.DefaultId, null, wsModel),
                response => response.Inserted,
                response => response.Credentials.GetSynchronisationCredentials(),
                "Point",
                host,
                uploadedTables,
                new List<Func<int, WS.Point, Task>>
                {
                    (issueId, wsModel) => sync.InsertOrUpdatePointProcessMultipleAsync(wsModel.Process, issueId),
                    (issueId, wsModel) => sync.InsertOrUpdatePointBooleanAttributeMultipleAsync(wsModel.BooleanAttributeItem, issueId),
                    (issueId, wsModel) => sync.InsertOrUpdateSurfaceAttributeMultipleAsync(wsModel.SurfaceAttributeItem, issueId)
                }, null, null, null, null, null, null, null, fullSyncService);
            if (!uploadTableResult.Success) return uploadTableResult;
            AddSyncProgressStepAndPublish(syncProgress, 1);

            // InsertOrUpdateContractRoad
            uploadTableResult = await UploadTable(thisTask, credentials, contractRoadWithWktRepository,
                (localModel, wsModel) => sync.InsertOrUpdateContractRoadMultiple(localModel.DefaultId, null, wsModel),
                response => response.Inserted,
                response => response.Credentials.GetSynchronisationCredentials(),
                "ContractRoad",
                host,
                uploadedTables,
                new List<Func<int, WS.ContractRoad, Task>>
                {
                    (issueId, wsModel) => sync.InsertOrUpdateContractRoadProcessMultipleAsync(wsModel.Process, issueId),
                    (issueId, wsModel) => sync.InsertOrUpdateContractRoadCarriagewayMultipleAsync(wsModel.Carriageway.ToList(), issueId)
                }, null, null, null, null,
                "select *, AsText(ForwardLocation) as ForwardLocationWkt, AsText(ReverseLocation) as ReverseLocationWkt from ContractRoad where LastSync is null or Modified > LastSync",
                models => { SortRoads(models); },
                null, fullSyncService);
            if (!uploadTableResult.Success) return uploadTableResult;
            AddSyncProgressStepAndPublish(syncProgress, 1);

            uploadTableResult = await UploadTable(thisTask, credentials, roadCarriagewayRepository,
                (localModel, wsModel) => sync.InsertOrUpdateRoadCarriagewayMultiple(localModel.DefaultId, null, wsModel),
                response => response.Inserted,
                response => response.Credentials.GetSynchronisationCredentials(),
                "RoadCarriageway",
                host,
                uploadedTables, null, null, null, null, null, null, null, null, fullSyncService);
            if (!uploadTableResult.Success) return uploadTableResult;
            // This step does the same work as AddSyncProgressStepAndPublish(syncProgress, 1),
            // written out inline. It is also skipped when syncProgress is null.
            if (syncProgress != null)
            {
                syncProgress.CurrentStep++;
                _messenger.Publish(new SyncMessage(this) { SyncMessageType = SyncMessage.MessageType.DatabaseSyncProgressDetails, ProgressDetails = syncProgress });
            }

            // InsertOrUpdateRoadClass
            uploadTableResult = await UploadTable(thisTask, credentials, roadClassRepository,
                (localModel, wsModel) => sync.InsertOrUpdateRoadClassMultiple(localModel.DefaultId, null, wsModel),
                response => response.Inserted,
                response => response.Credentials.GetSynchronisationCredentials(),
                "RoadClass",
                host,
                uploadedTables, null, null, null, null, null, null, null, null, fullSyncService);
            if (!uploadTableResult.Success) return uploadTableResult;
            AddSyncProgressStepAndPublish(syncProgress, 1);

            var assetLocationWithWKTRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<AssetLocationWithWkt>>();
            // Asset locations are read with the same kind of pending-rows query as contract roads,
            // with Location converted to WKT text. friendlyNameForError is the name used for this
            // table when an error is reported.
            uploadTableResult = await UploadTable(thisTask, credentials, assetLocationWithWKTRepository,
                (localModel, wsModel) => sync.InsertOrUpdateAssetLocationMultiple(localModel.DefaultId, null, wsModel),
                response => response.Inserted,
                response => response.Credentials.GetSynchronisationCredentials(),
                "AssetLocation",
                host,
                uploadedTables, null, null, null, null, null,
                "select *, AsText(Location) as LocationWkt from AssetLocation where LastSync is null or Modified > LastSync",
                SortAssetLocations,
                null, fullSyncService, friendlyNameForError: "Asset Location");
            if (!uploadTableResult.Success) return uploadTableResult;
            AddSyncProgressStepAndPublish(syncProgress, 1);

            // InsertOrUpdateAssetHierarchyItemAsset
            uploadTableResult = await UploadTable(thisTask, credentials, assetHierarchyItemAssetRepository,
                (localModel, wsModel) => sync.InsertOrUpdateAssetHierarchyItemAssetMultiple(localModel.DefaultId, null, wsModel),
                response => response.Inserted,
                response => response.Credentials.GetSynchronisationCredentials(),
                "AssetHierarchyItemAsset",
                host,
                uploadedTables, null, null,
                (wsModels) => sync.InsertOrUpdateAssetHierarchyItemAssetsDeletedMultipleAsync(wsModels),
                null, null, null, null, null, fullSyncService);
            if (!uploadTableResult.Success) return uploadTableResult;
            AddSyncProgressStepAndPublish(syncProgress, 1);


            // Success is reported only after every table above has uploaded. Any failure has
            // already returned earlier.
            return new UploadTableResult { Success = true };
        }
    }
}
