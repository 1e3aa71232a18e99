/*
 * Sends locally changed records to the synchronisation web service, with one public method per
 * record type. Each method passes its list and the previous sync time to UploadDataItems, along
 * with a delegate that calls the matching InsertUpdate operation and converts the stored
 * credentials on every call. Types that other rows refer to by ID also pass callbacks that take
 * the old local ID and the new record data. Each of these callbacks rewrites those rows' foreign
 * keys to newData.ID through UpdateChildren. Reference, tracking and status records are first
 * awaited through OrphanCheck, which receives a lookup that finds the parent by UniqueID.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Data;
using NormeTix.Data.Repository;
using NormeTix.Droid.Extensions;
using NormeTix.Droid.SynchronisationWS;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;

namespace NormeTix.Droid.Services
{
    public partial class UploadSyncService : IUploadSyncService
    {
        #region Spooling Upload Code

        /// <summary>
        /// Uploads assets in one UploadDataItems call. The call carries callbacks for every table
        /// that refers to an asset by ID, plus the reference item, contract asset and road insert
        /// delegates and the road child fix-ups.
        /// </summary>
        public async Task UploadAssets(List<Models.Asset> assets, Synchronisation sync, SynchronisationCredentials credentials, DateTime previous)
        {
            // These are the eleven repositories that the asset callbacks below update, gathered
            // once so AddPendingMessage receives them along with the asset's old and new IDs.
            var repositories = new List<IWritableRepositoryAsync>
            {
                _assetRepository,
                _assetReferenceItemRepository,
                _contractAssetRepository,
                _roadRepository,
                _jobRepository,
                _jobAssetRepository,
                _inspectionRepository,
                _assetLocationRepository,
                _assetDocumentRepository,
                _assetHierarchyItemAssetRepository,
                _photoRepository
            };

            // Sends one asset through InsertUpdateAsset. The web service credentials are rebuilt
            // from the local SynchronisationCredentials on every call, not once for the batch.
            await UploadDataItems(assets, previous,
                (dataItem, serviceItem) =>
                {
                    return sync.InsertUpdateAsset(SynchronisationCredentialsExtensions.GetWebserviceCredentials(credentials), serviceItem);
                },
                (oldId, newData) =>
                {
                    // Sub-assets point at their parent through ParentAssetID, so the filter is
                    // built from the old ID. For oldId 42 the filter reads ParentAssetID=42, and
                    // each matching asset gets newData.ID.
                    return UpdateChildren(_assetRepository, "Asset", $"ParentAssetID={oldId}",
                        (Models.Asset asset) => asset.ParentAssetID = newData.ID);
                },
                (oldId, newData) =>
                {
                    return UpdateChildren(_assetReferenceItemRepository, "AssetReferenceItem", $"AssetID={oldId}",
                        (Models.AssetReferenceItem referenceItem) => referenceItem.AssetID = newData.ID);
                },
                (oldId, newData) =>
                {
                    return UpdateChildren(_contractAssetRepository, "ContractAsset", $"AssetID={oldId}",
                        (Models.ContractAsset contractAsset) => contractAsset.AssetID = newData.ID);
                },
                (oldId, newData) =>
                {
                    // Roads take both the new asset ID and the asset's Code, so after upload a
                    // road's Code matches the code held in newData.
                    return UpdateChildren(_roadRepository, "Road", $"AssetID={oldId}",
                        (Models.Road road) =>
                        {
                            road.AssetID = newData.ID;
                            road.Code = newData.Code;
                        });
                },
                (oldId, newData) =>
                {
                    return UpdateChildren(_jobRepository, "Job", $"AssetID={oldId}",
                        (Job child) => child.AssetID = newData.ID);
                },
                (oldId, newData) =>
                {
                    return UpdateChildren(_jobAssetRepository, "JobAsset", $"AssetID={oldId}",
                        (JobAsset child) => child.AssetID = newData.ID);
                },
                (oldId, newData) =>
                {
                    return UpdateChildren(_inspectionRepository, "Inspection", $"AssetID={oldId}",
                        (Inspection child) => child.AssetID = newData.ID);
                },
                (oldId, newData) =>
                {
                    return UpdateChildren(_assetLocationRepository, "AssetLocation", $"AssetID={oldId}",
                        (AssetLocation child) => child.AssetID = newData.ID);
                },
                (oldId, newData) =>
                {
                    return UpdateChildren(_assetDocumentRepository, "AssetDocument", $"AssetID={oldId}",
                        (AssetDocument child) => child.AssetID = newData.ID);
                },
                (oldId, newData) =>
                {
                    return UpdateChildren(_assetHierarchyItemAssetRepository, "AssetHierarchyItemAsset",
                        $"AssetID={oldId}",
                        (AssetHierarchyItemAsset child) => child.AssetID = newData.ID);
                },
                (oldId, newData) =>
                {
                    // Photos link to any table by name and row ID. The filter therefore also
                    // requires SourceTableName to be Asset, so photos of other tables that share
                    // the same numeric ID are left alone.
                    return UpdateChildren(_photoRepository, "Photo",
                        $"SourceTableName='{nameof(Models.Asset)}' and SourceTableID={oldId}",
                        (Photo child) => child.SourceTableID = newData.ID);
                },
                (oldId, newData) => { return AddPendingMessage(nameof(Models.Asset), oldId, newData.ID, 0, newData.Status, newData.Modified, repositories); },
                (dataItem, serviceItem) =>
                {
                    // Asset reference items, contract assets and roads each get their own
                    // InsertUpdate delegate within the same asset upload call, using the same
                    // per-call credential conversion.
                    return sync.InsertUpdateAssetReferenceItem(SynchronisationCredentialsExtensions.GetWebserviceCredentials(credentials), serviceItem);
                },

                (dataItem, serviceItem) =>
                {
                    return sync.InsertUpdateContractAsset(SynchronisationCredentialsExtensions.GetWebserviceCredentials(credentials), serviceItem);
                },

                (dataItem, serviceItem) =>
                {
                    // Road records go through InsertUpdateRoad. The three callbacks that follow
                    // re-key the rows that refer to a road by RoadID.
                    return sync.InsertUpdateRoad(SynchronisationCredentialsExtensions.GetWebserviceCredentials(credentials), serviceItem);
                },
                    (oldId, newData) =>
                {
                    // Points, inspections and contract roads whose RoadID equals the old road ID
                    // are moved to newData.ID. Inspections are re-keyed here by RoadID and earlier
                    // by AssetID.
                    return UpdateChildren(_pointRepository, "Point", $"RoadID={oldId}",
                        (Point child) => child.RoadID = newData.ID);
                },
                (oldId, newData) =>
                {
                    return UpdateChildren(_inspectionRepository, "Inspection", $"RoadID={oldId}",
                        (Inspection child) => child.RoadID = newData.ID);
                },
                (oldId, newData) =>
                {
                    return UpdateChildren(_contractRoadRepository, "ContractRoad", $"RoadID={oldId}",
                        (ContractRoad child) => child.RoadID = newData.ID);
                }
                );
        }

        /// <summary>
        /// Capital work actions upload the same way as assets. Their reference items and photos are
        /// moved from the old local ID to newData.ID once the action is sent.
        /// </summary>
        public async Task UploadCapitalWorkActions(List<Models.CapitalWorkAction> list, Synchronisation sync, SynchronisationCredentials credentials, DateTime previous)
        {
            await UploadDataItems(list, previous,
                (dataItem, serviceItem) =>
                {
                    return sync.InsertUpdateCapitalWorkAction(SynchronisationCredentialsExtensions.GetWebserviceCredentials(credentials), serviceItem);
                },
                (oldId, newData) =>
                {
                    return UpdateChildren(_capitalWorkActionReferenceItemRepository,
                        "CapitalWorkActionReferenceItem", $"CapitalWorkActionID={oldId}",
                        (Models.CapitalWorkActionReferenceItem child) => child.CapitalWorkActionID = newData.ID);
                },
                (oldId, newData) =>
                {
                    // Limiting SourceTableName to CapitalWorkAction keeps photos of other tables
                    // with the same numeric SourceTableID from being re-pointed.
                    return UpdateChildren(_photoRepository, "Photo",
                        $"SourceTableName = '{nameof(Models.CapitalWorkAction)}' and SourceTableID == {oldId}",
                        (Photo child) => child.SourceTableID = newData.ID);
                }
                );
        }

        /// <summary>
        /// Task actions mirror capital work actions: one insert delegate, then re-keying of their
        /// reference items and of photos tagged with the CapitalWorkTaskAction table name.
        /// </summary>
        public async Task UploadCapitalWorkTaskActions(List<Models.CapitalWorkTaskAction> list, Synchronisation sync, SynchronisationCredentials credentials, DateTime previous)
        {
            await UploadDataItems(list, previous,
                (dataItem, serviceItem) =>
                {
                    return sync.InsertUpdateCapitalWorkTaskAction(SynchronisationCredentialsExtensions.GetWebserviceCredentials(credentials), serviceItem);
                },
                (oldId, newData) =>
                {
                    return UpdateChildren(_capitalWorkTaskActionReferenceItemRepository,
                        "CapitalWorkTaskActionReferenceItem", $"CapitalWorkTaskActionID={oldId}",
                        (Models.CapitalWorkTaskActionReferenceItem child) => child.CapitalWorkTaskActionID = newData.ID);
                },
                (oldId, newData) =>
                {
                    return UpdateChildren(_photoRepository, "Photo",
                        $"SourceTableName = '{nameof(Models.CapitalWorkTaskAction)}' and SourceTableID == {oldId}",
                        (Photo child) => child.SourceTableID = newData.ID);
                }
                );
        }
        #endregion

        /// <summary>
        /// Each reference item carries both a local CapitalWorkActionID and the parent's UniqueID.
        /// OrphanCheck is awaited first, with a getter and setter for the ID, the UniqueID getter
        /// and a lookup of the parent action by UniqueID. Awaiting it first puts any ID it writes
        /// on the items before UploadDataItems sends them.
        /// </summary>
        public async Task UploadCapitalWorkActionReferenceItems(List<Models.CapitalWorkActionReferenceItem> list, Synchronisation sync, SynchronisationCredentials credentials, DateTime previous)
        {
            await OrphanCheck(list,
                            item => item.CapitalWorkActionID,
                            (item, capitalWorkActionId) => { item.CapitalWorkActionID = capitalWorkActionId; },
                            item => item.CapitalWorkActionUniqueID,
                            (jari, uniqueId) => _capitalWorkActionRepository.FindAsync(ja => ja.UniqueID == uniqueId));

            // Only the insert delegate is passed, since nothing in this file refers to these
            // reference items by ID and so there is nothing to re-key.
            await UploadDataItems(list, previous,
                (dataItem, serviceItem) =>
                {
                    return sync.InsertUpdateCapitalWorkActionReferenceItem(SynchronisationCredentialsExtensions.GetWebserviceCredentials(credentials), serviceItem);
                });
        }

        /// <summary>
        /// Follows the same two-step sequence as the capital work action reference items, but the
        /// parent lookup searches the capital work task action repository by UniqueID.
        /// </summary>
        public async Task UploadCapitalWorkTaskActionReferenceItems(List<Models.CapitalWorkTaskActionReferenceItem> list, Synchronisation sync, SynchronisationCredentials credentials, DateTime previous)
        {
            await OrphanCheck(list,
                            item => item.CapitalWorkTaskActionID,
                            (item, CapitalWorkTaskActionId) =>
                            {
                                item.CapitalWorkTaskActionID = CapitalWorkTaskActionId;
                            },
                            item => item.CapitalWorkTaskActionUniqueID,
                            (jari, uniqueId) => _capitalWorkTaskActionRepository.FindAsync(ja => ja.UniqueID == uniqueId));

            // Uploads the task action reference items only after the awaited OrphanCheck has
            // finished with the list.
            await UploadDataItems(list, previous,
                (dataItem, serviceItem) =>
                {
                    return sync.InsertUpdateCapitalWorkTaskActionReferenceItem(SynchronisationCredentialsExtensions.GetWebserviceCredentials(credentials), serviceItem);
                });
        }

        /// <summary>
        /// Tracking rows reach their inspection through InspectionUniqueID, matched against the
        /// inspection repository, before any row is uploaded.
        /// </summary>
        public async Task UploadInspectionTracking(List<Models.InspectionTracking> list, Synchronisation sync, SynchronisationCredentials credentials, DateTime previous)
        {
            await OrphanCheck(list,
                iTracking => iTracking.InspectionID,
                (iTracking, inspectionId) => { iTracking.InspectionID = inspectionId; },
                iTracking => iTracking.InspectionUniqueID,
                (iTracking, uniqueId) => _inspectionRepository.FindAsync(ja => ja.UniqueID == uniqueId));

            await UploadDataItems(list, previous,
                (dataItem, serviceItem) =>
                {
                    // Debug.WriteLine is compiled only into DEBUG builds. The trace shows the type
                    // name, the parent inspection's UniqueID and the row's own UniqueID, separated
                    // by :||:.
                    System.Diagnostics.Debug
                        .WriteLine($"Uploading {nameof(Models.InspectionTracking)}:{dataItem.InspectionUniqueID}:||:{dataItem.UniqueID}");
                    return sync.InsertUpdateInspectionTracking(SynchronisationCredentialsExtensions.GetWebserviceCredentials(credentials),
                        serviceItem);
                });
        }

        /// <summary>
        /// Inspection status rows follow the same order as tracking rows: first the orphan check
        /// against inspections by UniqueID, then the upload with a matching debug trace.
        /// </summary>
        public async Task UploadInspectionStatus(List<Models.InspectionStatus_> list, Synchronisation sync, SynchronisationCredentials credentials, DateTime previous)
        {
            await OrphanCheck(list,
                iStatus => iStatus.InspectionID,
                (iStatus, inspectionId) => { iStatus.InspectionID = inspectionId; },
                iStatus => iStatus.InspectionUniqueID,
                (iStatus, uniqueId) => _inspectionRepository.FindAsync(ja => ja.UniqueID == uniqueId));

            await UploadDataItems(list, previous,
                (dataItem, serviceItem) =>
                {
                    // Uses the same trace layout as inspection tracking, so the two kinds of rows
                    // can be told apart only by the type name at the start.
                    System.Diagnostics.Debug.WriteLine(
                        $"Uploading {nameof(Models.InspectionStatus_)}:{dataItem.InspectionUniqueID}:||:{dataItem.UniqueID}");
                    return sync.InsertUpdateInspectionStatus(SynchronisationCredentialsExtensions.GetWebserviceCredentials(credentials),
                        serviceItem);
                });
        }
    }
}
