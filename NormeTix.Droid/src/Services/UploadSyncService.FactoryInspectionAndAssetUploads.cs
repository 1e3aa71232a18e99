/*
 * Sends local inspection, job, road, point and asset records to the synchronisation web service
 * one table at a time, and repoints local references to the IDs the service returns.
 * UploadInspections and UploadAssets both take their repositories from _factory. Each passes every
 * table to static_UploadInsert along with a converter to the service type, the matching
 * InsertUpdate web call, callbacks that rewrite child rows from an old ID to the ID in the
 * service's reply, and lookups that fetch referenced records by unique ID. Some tables also get an
 * orphan check over the batch, or a step that saves a plain-model copy locally. Each
 * static_UploadInsert call is awaited before the next starts, so one table's ID rewrites are done
 * before the next table's call begins.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Services;
using NetTopologySuite.Geometries;
using NormeTix.Models;
using NormeTix.Droid.Extensions;
using NormeTix.Droid.SynchronisationWS;
using Point = NormeTix.Models.Point;
using System.Collections.Concurrent;
using NormeTix.Models.Composite;
using NormeTix.ViewModels;
using System.Linq.Expressions;

namespace NormeTix.Droid.Services
{
    public partial class UploadSyncService : IUploadSyncService
    {
        /// <summary>
        /// Uploads the inspection-side tables in this sequence: Inspection, InspectionStatus_,
        /// InspectionTracking, Job, CustomModuleParent. Credentials are not held in a local: the
        /// provider lambda and each InsertUpdate lambda call GetWebserviceCredentials themselves at
        /// the moment they run.
        /// </summary>
        async Task UploadInspections(SynchronisationWS.Synchronisation sync, LocalModels.SynchronisationCredentials credentials)
        {
            var tryInspectionsAndJobsAgain = false;

            // Repositories are fetched from _factory by model type. The same instances are
            // captured by the callbacks and passed to later uploads, so a Job row rewritten by an
            // Inspection callback goes through the jobRepository that the Job upload is later
            // given.
            var inspectionRepository = _factory.GetRepository<Inspection>(typeof(Inspection));
            var jobRepository = _factory.GetRepository<Job>(typeof(Job));

            // These child repositories serve the Inspection callbacks. inspectionStatusRepository
            // is also the source for the InspectionStatus_ upload, photoRepository is shared with
            // the Job callbacks, and workflowItemHistoryRepository only feeds the resync step
            // below.
            var inspectionActionRepository = _factory.GetRepository<InspectionAction>(typeof(InspectionAction));
            var inspectionDocumentRepository = _factory.GetRepository<InspectionDocument>(typeof(InspectionDocument));
            var inspectionStatusRepository = _factory.GetRepository<InspectionStatus_>(typeof(InspectionStatus_));
            var photoRepository = _factory.GetRepository<Photo>(typeof(Photo));
            var timesheetRepository = _factory.GetRepository<Timesheet>(typeof(Timesheet));
            var workflowItemHistoryRepository = _factory.GetRepository<WorkflowItemHistory>(typeof(WorkflowItemHistory));

            var customModuleParentRepository = _factory.GetRepository<CustomModuleParent>(typeof(CustomModuleParent));

            var inspectionTrackingRepository = _factory.GetRepository<InspectionTracking>(typeof(InspectionTracking));

            // Used by the Job callback that repoints images whose GeometryType is 'Job'.
            var autoPilotImageRepository = _factory.GetRepository<AutoPilotImage>(typeof(AutoPilotImage));

            var customModuleLinkRepository = _factory.GetRepository<CustomModuleLink>(typeof(CustomModuleLink));

            // These Job child-table repositories are captured by the Job callbacks, which rewrite
            // JobID on their rows.
            var jobCommentRepository = _factory.GetRepository<JobComment>(typeof(JobComment));
            var jobAssetRepository = _factory.GetRepository<JobAsset>(typeof(JobAsset));
            var jobDocumentRepository = _factory.GetRepository<JobDocument>(typeof(JobDocument));
            var flagRepository = _factory.GetRepository<Flag>(typeof(Flag));
            var notificationRepository = _factory.GetRepository<Notification>(typeof(Notification));
            var jobActionRepository = _factory.GetRepository<JobAction>(typeof(JobAction));
            var capitalWorkRepository = _factory.GetRepository<CapitalWork>(typeof(CapitalWork));

            // The resync over workflow item history is wrapped in CheckOnlyUploadSelectedTable and
            // awaited. Whatever that method decides to run therefore finishes before the
            // Inspection upload starts.
            await CheckOnlyUploadSelectedTable(async() => {
                await _bulkRepository.InspectionLevelReSync(workflowItemHistoryRepository, true, true);
            });

            // Each ID callback takes the ID a row had locally and the service's returned
            // Inspection, then rewrites the local rows matching its filter to point at newData.ID.
            // For example, with oldId 12 and newData.ID 4031, the Job callback selects
            // "InspectionID=12" and sets InspectionID to 4031 on each match. The Photo and
            // Timesheet filters also require SourceTableName 'Inspection', so rows of other tables
            // that share the number 12 are left alone. Five callbacks handle links between
            // inspections, and the first only raises tryInspectionsAndJobsAgain.
            await static_UploadInsert(sync, typeof(Inspection), () => { return credentials.GetWebserviceCredentials(); }
                                , inspectionRepository, Inspection.convertToServiceObject1
                                , (Inspection dataItem, SynchronisationWS.Inspection serviceItem) => { return sync.InsertUpdateInspection(credentials.GetWebserviceCredentials(), serviceItem); }
                                , new Func<int, SynchronisationWS.Inspection, Task>[] {
                                   (int oldId, SynchronisationWS.Inspection newData) => { tryInspectionsAndJobsAgain = true; return Task.FromResult(tryInspectionsAndJobsAgain); }
                                    , (int oldId, SynchronisationWS.Inspection newData) => { return UpdateChildren(inspectionRepository, "Inspection", $"EntireRoadInspectionID={oldId}", (Inspection child) => { child.EntireRoadInspectionID = newData.ID; }); }
                                    , (int oldId, SynchronisationWS.Inspection newData) => { return UpdateChildren(inspectionRepository, "Inspection", $"OtherDirectionInspectionID={oldId}", (Inspection child) => { child.OtherDirectionInspectionID = newData.ID; }); }
                                    , (int oldId, SynchronisationWS.Inspection newData) => { return UpdateChildren(inspectionRepository, "Inspection", $"QuickInspectionParentID={oldId}", (Inspection child) => { child.QuickInspectionParentID = newData.ID; }); }
                                    , (int oldId, SynchronisationWS.Inspection newData) => { return UpdateChildren(inspectionRepository, "Inspection", $"ParentInspectionID={oldId}", (Inspection child) => { child.ParentInspectionID = newData.ID; }); }
                                    , (int oldId, SynchronisationWS.Inspection newData) => { return UpdateChildren(inspectionRepository, "Inspection", $"SurveillanceParentInspectionID={oldId}", (Inspection child) => { child.SurveillanceParentInspectionID = newData.ID; }); }

                                    , (int oldId, SynchronisationWS.Inspection newData) => { return UpdateChildren(jobRepository, "Job", $"InspectionID={oldId}", (Job child) => { child.InspectionID = newData.ID; }); }

                                    , (int oldId, SynchronisationWS.Inspection newData) => { return UpdateChildren(inspectionActionRepository, "InspectionAction", $"InspectionID={oldId}", (InspectionAction child) => { child.InspectionID = newData.ID; }); }
                                    , (int oldId, SynchronisationWS.Inspection newData) => { return UpdateChildren(inspectionDocumentRepository, "InspectionDocument", $"InspectionID={oldId}", (InspectionDocument child) => { child.InspectionID = newData.ID; }); }
                                    , (int oldId, SynchronisationWS.Inspection newData) => { return UpdateChildren(inspectionStatusRepository, "InspectionStatus", $"InspectionID={oldId}", (InspectionStatus_ child) => { child.InspectionID = newData.ID; }); }
                                    , (int oldId, SynchronisationWS.Inspection newData) => { return UpdateChildren(photoRepository, "Photo", $"SourceTableName == 'Inspection' and SourceTableID == {oldId}", (Photo child) => { child.SourceTableID = newData.ID; }); }
                                    , (int oldId, SynchronisationWS.Inspection newData) => { return UpdateChildren(timesheetRepository, "Timesheet", $"SourceTableName == 'Inspection' and SourceTableID == {oldId}", (Timesheet child) => { child.SourceTableID = newData.ID; }); }
                                  }
                                , async (Inspection dataItem, string uniqueId) => { return await _bulkRepository.GetOriginalRoadForUploadAsync(uniqueId); }
                                , async (Inspection dataItem, string uniqueId) => { return await _bulkRepository.GetStartPointForUploadAsync(dataItem.StartPointID, uniqueId); }
                                , async (Inspection dataItem, string uniqueId) => { return await _bulkRepository.GetEndPointForUploadAsync(dataItem.EndPointID, uniqueId); }
                                , async (Inspection dataItem, string uniqueId) => { return await _bulkRepository.GetInspectionGroupForUploadAsync(dataItem.InspectionGroupID, uniqueId); }
                                , async (Inspection dataItem, string uniqueId) => { return await _bulkRepository.GetEntireInspectionForUploadAsync(dataItem.EntireRoadInspectionID, uniqueId); }
                                , async (Inspection dataItem, string uniqueId) => { return await _bulkRepository.GetOtherDirectionInspectionForUploadAsync(dataItem.OtherDirectionInspectionID, uniqueId); }
                                , async (Inspection dataItem, string uniqueId) => { return await _bulkRepository.GetQuickInspectionParentForUploadAsync(dataItem.QuickInspectionParentID, uniqueId); }
                                , async (Inspection dataItem, string uniqueId) => { return await _bulkRepository.GetParentInspectionForUploadAsync(dataItem.ParentInspectionID, uniqueId); }
                                , async (Inspection dataItem, string uniqueId) => { return await _bulkRepository.GetSurveillanceParentInspectionForUploadAsync(dataItem.SurveillanceParentInspectionID, uniqueId); }
                                , async (Inspection dataItem, string uniqueId) => { return await _bulkRepository.GetJobForUploadAsync(dataItem.JobID, uniqueId); }
                                , async (Inspection dataItem, string uniqueId) => { return await _bulkRepository.GetAssetForUploadAsync(dataItem.AssetID, uniqueId); }
                                , async (Inspection dataItem, string uniqueId) => { return await _bulkRepository.GetContractRoadForUploadAsync(dataItem.ContractRoadID, uniqueId); }
                                , async (List<Inspection> list) => {
                                    // The batch lambda runs OrphanCheck once per foreign key. Each
                                    // call gets a reader and a writer for the ID column, a reader
                                    // for the matching UniqueID column, and a resolver that looks
                                    // the parent up by that unique ID. Job and ContractRoad
                                    // parents resolve through the WithWkt lookups, while Asset
                                    // uses the plain one.
                                    await OrphanCheck<Inspection, Job>(list, dataItem => dataItem.JobID, (dataItem, JobId) => { dataItem.JobID = JobId; }, dataItem => dataItem.JobUniqueID, async (dataItem, uniqueId) => { return await _bulkRepository.GetJobForUploadWithWktAsync(uniqueId); });
                                    await OrphanCheck<Inspection, Asset>(list, dataItem => dataItem.AssetID, (dataItem, AssetId) => { dataItem.AssetID = AssetId; }, dataItem => dataItem.AssetUniqueID, async (dataItem, uniqueId) => { return await _bulkRepository.GetAssetForUploadAsync(uniqueId); });
                                    await OrphanCheck<Inspection, ContractRoad>(list, dataItem => dataItem.ContractRoadID, (dataItem, ContractRoadId) => { dataItem.ContractRoadID = ContractRoadId; }, dataItem => dataItem.ContractRoadUniqueID, async (dataItem, uniqueId) => { return await _bulkRepository.GetContractRoadForUploadWithWktAsync(uniqueId); });
                                }
                                );

            // Status rows are sent after inspections. The single callback calls OrphanHandling on
            // status rows whose InspectionID equals the old ID, with
            // InspectionStatus_.GetRemoveIfNotFound as its rule. Unlike the Inspection callbacks,
            // it does not pass newData on or set an ID itself.
            await static_UploadInsert(sync, typeof(InspectionStatus_), () => { return credentials.GetWebserviceCredentials(); }
                                , inspectionStatusRepository, InspectionStatus_.convertToServiceObject1
                                , (InspectionStatus_ dataItem, SynchronisationWS.InspectionStatus serviceItem) => { return sync.InsertUpdateInspectionStatus(credentials.GetWebserviceCredentials(), serviceItem); }
                                , new Func<int, SynchronisationWS.Inspection, Task>[] {
                                    (int oldId, SynchronisationWS.Inspection newData) => { return OrphanHandling<Inspection, InspectionStatus_>(inspectionStatusRepository, InspectionStatus_.GetRemoveIfNotFound, "InspectionStatus", $"InspectionID={oldId}"); }
                                  }
                                , async (InspectionStatus_ dataItem, string uniqueId) => { return await _bulkRepository.GetInspectionForUploadAsync(dataItem.InspectionID, uniqueId); }
                                , async (List<InspectionStatus_> list) => {
                                    // Gives OrphanCheck each status row's InspectionID and
                                    // InspectionUniqueID pair, with GetInspectionForUploadAsync as
                                    // the resolver by unique ID.
                                    await OrphanCheck<InspectionStatus_, Inspection>(list, dataItem => dataItem.InspectionID, (dataItem, InspectionId) => { dataItem.InspectionID = InspectionId; }, dataItem => dataItem.InspectionUniqueID, async (dataItem, uniqueId) => { return await _bulkRepository.GetInspectionForUploadAsync(uniqueId); });
                                }
                            );

            // Tracking rows have an empty callback array, so no other table is repointed after one
            // is sent. Their only dependency is the parent inspection, reached through one lookup
            // and one orphan check.
            await static_UploadInsert(sync, typeof(InspectionTracking), () => { return credentials.GetWebserviceCredentials(); }
                                , inspectionTrackingRepository, InspectionTracking.convertToServiceObject1
                                , (InspectionTracking dataItem, SynchronisationWS.InspectionTracking serviceItem)
                                            => { return sync.InsertUpdateInspectionTracking(credentials.GetWebserviceCredentials(), serviceItem); }
                                , new Func<int, SynchronisationWS.Inspection, Task>[] { }
                                , async (InspectionTracking dataItem, string uniqueId) => { return await _bulkRepository.GetInspectionForUploadAsync(dataItem.InspectionID, uniqueId); }
                                , async (List<InspectionTracking> list) => {
                                    // Pairs InspectionID with InspectionUniqueID the same way as
                                    // for status rows.
                                    await OrphanCheck<InspectionTracking, Inspection>(list, dataItem => dataItem.InspectionID, (dataItem, InspectionId) => { dataItem.InspectionID = InspectionId; }, dataItem => dataItem.InspectionUniqueID, async (dataItem, uniqueId) => { return await _bulkRepository.GetInspectionForUploadAsync(uniqueId); });
                                }
                            );
                            
            // Job upload. The callbacks rewrite JobID in eight tables: Inspection, JobComment,
            // JobAsset, JobDocument, Flag, Notification, JobAction and CustomModuleParent. They
            // also repoint photos whose SourceTableName is 'Job', and AutoPilotImage rows whose
            // GeometryType is 'Job' through GeometryID. The Inspection callback runs after the
            // Inspection upload call has finished, and the CustomModuleParent rows are rewritten
            // before their own upload at the end of this method. As in the Inspection upload, the
            // first callback raises tryInspectionsAndJobsAgain.
            await static_UploadInsert(sync, typeof(Job), () => { return credentials.GetWebserviceCredentials(); }
                                , jobRepository, Job.convertToServiceObject1
                                , (Job dataItem, SynchronisationWS.Job serviceItem) => { return sync.InsertUpdateJob(credentials.GetWebserviceCredentials(), serviceItem); }
                                , new Func<int, SynchronisationWS.Job, Task>[] {
                                    (int oldId, SynchronisationWS.Job newData) => { tryInspectionsAndJobsAgain = true; return Task.FromResult(tryInspectionsAndJobsAgain); }

                                    , (int oldId, SynchronisationWS.Job newData) => { return UpdateChildren(inspectionRepository, "Inspection", $"JobID={oldId}", (Inspection child) => { child.JobID = newData.ID; }); }
                                    , (int oldId, SynchronisationWS.Job newData) => { return UpdateChildren(jobCommentRepository, "JobComment", $"JobID={oldId}", (JobComment child) => { child.JobID = newData.ID; }); }
                                    , (int oldId, SynchronisationWS.Job newData) => { return UpdateChildren(jobAssetRepository, "JobAsset", $"JobID={oldId}", (JobAsset child) => { child.JobID = newData.ID; }); }
                                    , (int oldId, SynchronisationWS.Job newData) => { return UpdateChildren(jobDocumentRepository, "JobDocument", $"JobID={oldId}", (JobDocument child) => { child.JobID = newData.ID; }); }
                                    , (int oldId, SynchronisationWS.Job newData) => { return UpdateChildren(flagRepository, "Flag", $"JobID={oldId}", (Flag child) => { child.JobID = newData.ID; }); }
                                    , (int oldId, SynchronisationWS.Job newData) => { return UpdateChildren(notificationRepository, "Notification", $"JobID={oldId}", (Notification child) => { child.JobID = newData.ID; }); }
                                    , (int oldId, SynchronisationWS.Job newData) => { return UpdateChildren(jobActionRepository, "JobAction", $"JobID={oldId}", (JobAction child) => { child.JobID = newData.ID; }); }
                                    , (int oldId, SynchronisationWS.Job newData) => { return UpdateChildren(photoRepository, "Photo", $"SourceTableName == 'Job' and SourceTableID == {oldId}", (Photo child) => { child.SourceTableID = newData.ID; }); }

                                    , (int oldId, SynchronisationWS.Job newData) => { return UpdateChildren(customModuleParentRepository, "CustomModuleParent", $"JobID={oldId}", (CustomModuleParent child) => { child.JobID = newData.ID; }); }

                                    , (int oldId, SynchronisationWS.Job newData) => { return UpdateChildren(autoPilotImageRepository, "AutoPilotImage", $"GeometryType == 'Job' and GeometryID == {oldId}", (AutoPilotImage child) => { child.GeometryID = newData.ID; }); }
                                  }
                                , async (Job dataItem, string uniqueId) => { return await _bulkRepository.GetInspectionActionForUploadAsync(dataItem.InspectionActionID, uniqueId); }
                                , async (Job dataItem, string uniqueId) => { return await _bulkRepository.GetInspectionForUploadAsync(dataItem.InspectionID, uniqueId); }
                                , async (Job dataItem, string uniqueId) => { return await _bulkRepository.GetPointForUploadAsync(dataItem.PointID, uniqueId); }
                                , async (Job dataItem, string uniqueId) => { return await _bulkRepository.GetMergeToJobForUploadAsync(dataItem.MergeToJobID, uniqueId); }
                                , async (Job dataItem, string uniqueId) => { return await _bulkRepository.GetMergeFromJobForUploadAsync(dataItem.MergeFromJobID, uniqueId); }
                                , async (Job dataItem, string uniqueId) => { return await _bulkRepository.GetAssetForUploadAsync(dataItem.AssetID, uniqueId); }
                                , async (Job dataItem, string uniqueId) => { return await _bulkRepository.GetContractRoadForUploadAsync(dataItem.ContractRoadID, uniqueId); }
                                , async (List<Job> list) => {
                                    // The Job lookups fetch the inspection action, inspection,
                                    // point, merge-to and merge-from jobs, asset and contract
                                    // road. The batch check then pairs AssetID with AssetUniqueID
                                    // and ContractRoadID with ContractRoadUniqueID, the latter
                                    // resolved through the WithWkt lookup.
                                    await OrphanCheck<Job, Asset>(list, dataItem => dataItem.AssetID, (dataItem, AssetId) => { dataItem.AssetID = AssetId; }, dataItem => dataItem.AssetUniqueID, async (dataItem, uniqueId) => { return await _bulkRepository.GetAssetForUploadAsync(uniqueId); });
                                    await OrphanCheck<Job, ContractRoad>(list, dataItem => dataItem.ContractRoadID, (dataItem, ContractRoadId) => { dataItem.ContractRoadID = ContractRoadId; }, dataItem => dataItem.ContractRoadUniqueID, async (dataItem, uniqueId) => { return await _bulkRepository.GetContractRoadForUploadWithWktAsync(uniqueId); });
                                }
                            );
                            
            // Custom module parents go last, after the Job callback has rewritten their JobID.
            // They have no callbacks of their own. Their lookups fetch the referenced inspection,
            // job and capital work.
            await static_UploadInsert(sync, typeof(CustomModuleParent), () => { return credentials.GetWebserviceCredentials(); }
                                , customModuleParentRepository, CustomModuleParent.convertToServiceObject1
                                , (CustomModuleParent dataItem, SynchronisationWS.CustomModuleParent serviceItem) => { return sync.InsertUpdateCustomModuleParent(credentials.GetWebserviceCredentials(), serviceItem); }
                                , new Func<int, SynchronisationWS.Inspection, Task>[] {
                                  }
                                , async (CustomModuleParent dataItem, string uniqueId) => { return await _bulkRepository.GetInspectionForUploadAsync(dataItem.InspectionID, uniqueId); }
                                , async (CustomModuleParent dataItem, string uniqueId) => { return await _bulkRepository.GetJobForUploadAsync(dataItem.JobID, uniqueId); }
                                , async (CustomModuleParent dataItem, string uniqueId) => { return await _bulkRepository.GetInspectionForUploadAsync(dataItem.InspectionID, uniqueId); }
                                , async (CustomModuleParent dataItem, string uniqueId) => { return await _bulkRepository.GetCapitalWorkForUploadAsync(dataItem.CapitalWorkID, uniqueId); }
                                , async (List<CustomModuleParent> list) => {
                                    // Only InspectionID is orphan-checked here, through
                                    // InspectionUniqueID. JobID has a lookup above but no batch
                                    // check.
                                    await OrphanCheck<CustomModuleParent, Inspection>(list, dataItem => dataItem.InspectionID, (dataItem, InspectionId) => { dataItem.InspectionID = InspectionId; }, dataItem => dataItem.InspectionUniqueID, async (dataItem, uniqueId) => { return await _bulkRepository.GetInspectionForUploadAsync(uniqueId); });
                                }
                            );
        }

        /// <summary>
        /// Uploads the road and asset tables in this sequence: Road, Point, ContractRoadWithWkt,
        /// RoadCarriageway, RoadClass, AssetLocationWithWkt, AssetHierarchyItemAssetWithUploadWkt,
        /// AssetWithWkt. Several of these send a WithWkt variant of a model. Where a callback
        /// rewrites children, it uses the plain-model repositories fetched at the top of the
        /// method.
        /// </summary>
        async Task UploadAssets(SynchronisationWS.Synchronisation sync, LocalModels.SynchronisationCredentials credentials)
        {
            // These plain-model repositories serve the callbacks, the local saves after the
            // ContractRoad and AssetLocation uploads, and the asset hierarchy orphan check. Most
            // upload calls fetch their own source repository inline.
            var assetRepository = _factory.GetRepository<Asset>(typeof(Asset));
            var jobRepository = _factory.GetRepository<Job>(typeof(Job));
            var inspectionRepository = _factory.GetRepository<Inspection>(typeof(Inspection));
            var assetLocationRepository = _factory.GetRepository<AssetLocation>(typeof(AssetLocation));

            var contractRoadRepository = _factory.GetRepository<ContractRoad>(typeof(ContractRoad));
            var roadCarriagewayRepository = _factory.GetRepository<RoadCarriageway>(typeof(RoadCarriageway));
            var capitalWorkRepository = _factory.GetRepository<CapitalWork>(typeof(CapitalWork));
            var roadClassRepository = _factory.GetRepository<RoadClass>(typeof(RoadClass));

            var assetHierarchyItemAssetRepository = _factory.GetRepository<AssetHierarchyItemAssetWithUploadWkt>(typeof(AssetHierarchyItemAssetWithUploadWkt));

            // Roads go first, so RoadCarriageway, CapitalWork and RoadClass rows still keyed by a
            // road's old ID are moved to newData.ID before the carriageway and class uploads later
            // in this method. The only lookup fetches the road by unique ID through
            // GetOriginalRoadForUploadAsync.
            await static_UploadInsert(sync, typeof(Road), () => { return credentials.GetWebserviceCredentials(); }
                                , _factory.GetRepository<Road>(typeof(Road)), Road.convertToServiceObject1
                                , (Road dataItem, SynchronisationWS.Road serviceItem) => { return sync.InsertUpdateRoad(credentials.GetWebserviceCredentials(), serviceItem); }
                                , new Func<int, SynchronisationWS.Road, Task>[] {
                                    (int oldId, SynchronisationWS.Road newData) => { return UpdateChildren(roadCarriagewayRepository, "RoadCarriageway", $"RoadID={oldId}", (RoadCarriageway child) => { child.RoadID = newData.ID; }); }
                                    , (int oldId, SynchronisationWS.Road newData) => { return UpdateChildren(capitalWorkRepository, "CapitalWork", $"RoadID={oldId}", (CapitalWork child) => { child.RoadID = newData.ID; }); }
                                    , (int oldId, SynchronisationWS.Road newData) => { return UpdateChildren(roadClassRepository, "RoadClass", $"RoadID={oldId}", (RoadClass child) => { child.RoadID = newData.ID; }); }
                                  }
                                , async (Road dataItem, string uniqueId) => { return await _bulkRepository.GetOriginalRoadForUploadAsync(uniqueId); }
                            );
            
            // Points are uploaded before the inspections and jobs that reference them. The new
            // point ID replaces PointID on jobs, inspections and capital works, and StartPointID and
            // EndPointID on inspections.
            await static_UploadInsert(sync, typeof(Point), () => { return credentials.GetWebserviceCredentials(); }
                                , _factory.GetRepository<Point>(typeof(Point)), Point.convertToServiceObject1
                                , (Point dataItem, SynchronisationWS.Point serviceItem) => { return sync.InsertUpdatePoint(credentials.GetWebserviceCredentials(), serviceItem); }
                                , new Func<int, SynchronisationWS.Point, Task>[] {
                                    (int oldId, SynchronisationWS.Point newData) => { return UpdateChildren(jobRepository, "Job", $"PointID={oldId}", (Job child) => { child.PointID = newData.ID; }); }
                                    , (int oldId, SynchronisationWS.Point newData) => { return UpdateChildren(inspectionRepository, "Inspection", $"StartPointID={oldId}", (Inspection child) => { child.StartPointID = newData.ID; }); }
                                    , (int oldId, SynchronisationWS.Point newData) => { return UpdateChildren(inspectionRepository, "Inspection", $"EndPointID={oldId}", (Inspection child) => { child.EndPointID = newData.ID; }); }
                                    , (int oldId, SynchronisationWS.Point newData) => { return UpdateChildren(inspectionRepository, "Inspection", $"PointID={oldId}", (Inspection child) => { child.PointID = newData.ID; }); }
                                    , (int oldId, SynchronisationWS.Point newData) => { return UpdateChildren(capitalWorkRepository, "CapitalWork", $"PointID={oldId}", (CapitalWork child) => { child.PointID = newData.ID; }); }
                                  }
                                , async (Point dataItem, string uniqueId) => { return await _bulkRepository.GetPointForUploadAsync(uniqueId); }
                            );
            
            // Contract roads are uploaded from the WithWkt repository. The callbacks move
            // Inspection and Job rows from the old ContractRoadID to newData.ID, and the lookup
            // fetches by unique ID through GetContractRoadForUploadWithWktAsync. The lambda that
            // follows takes an item, casts it to ContractRoad and stores the result of
            // CopyInstance in the plain ContractRoad repository.
            await static_UploadInsert(sync, typeof(ContractRoadWithWkt), () => { return credentials.GetWebserviceCredentials(); }
                                , _factory.GetRepository<ContractRoadWithWkt>(typeof(ContractRoadWithWkt)), ContractRoadWithWkt.convertToServiceObject1, (ContractRoadWithWkt dataItem, SynchronisationWS.ContractRoad serviceItem) =>
                                { return sync.InsertUpdateContractRoad(credentials.GetWebserviceCredentials(), serviceItem); }
                                , new Func<int, SynchronisationWS.ContractRoad, Task>[] {
                                    (int oldId, SynchronisationWS.ContractRoad newData) => { return UpdateChildren(inspectionRepository, "Inspection", $"ContractRoadID={oldId}", (Inspection i) => { i.ContractRoadID = newData.ID; }); }
                                    ,(int oldId, SynchronisationWS.ContractRoad newData) => { return UpdateChildren(jobRepository, "Job", $"ContractRoadID={oldId}", (Job j) => { j.ContractRoadID = newData.ID; }); }
                                  }
                                , async (ContractRoadWithWkt dataItem, string uniqueId) => { return await _bulkRepository.GetContractRoadForUploadWithWktAsync(uniqueId); }
                                , (locationWithWkt) => {
                                    // A null item is skipped, so nothing is written locally when
                                    // no item is passed.
                                    if (locationWithWkt != null)
                                    {
                                        // The repository receives the result of CopyInstance, not
                                        // the cast object itself.
                                        var convertedObject = (ContractRoad)locationWithWkt;
                                        var cloneForLocal = convertedObject.CopyInstance();
                                        contractRoadRepository.InsertOrUpdateAsync(cloneForLocal);
                                    }
                                }
                                
                                , null
                                , false
                                , null
                            );
            
            // Carriageways have an empty callback array, so no rows are repointed after one is
            // sent. The lookup fetches the parent road by RoadID and unique ID through
            // GetRoadByRoadCarriagewayForUploadAsync.
            await static_UploadInsert(sync, typeof(RoadCarriageway), () => { return credentials.GetWebserviceCredentials(); }
                                , _factory.GetRepository<RoadCarriageway>(typeof(RoadCarriageway)), RoadCarriageway.convertToServiceObject1
                                , (RoadCarriageway dataItem, SynchronisationWS.RoadCarriageway serviceItem) => { return sync.InsertUpdateRoadCarriageway(credentials.GetWebserviceCredentials(), serviceItem); }
                                , new Func<int, SynchronisationWS.RoadCarriageway, Task>[] {}
                                , async (RoadCarriageway dataItem, string uniqueId) => { return await _bulkRepository.GetRoadByRoadCarriagewayForUploadAsync(dataItem.RoadID, uniqueId); }
                            );
                            
            // Road classes follow the same shape, with the road fetched by RoadID and unique ID
            // through GetRoadForUploadAsync.
            await static_UploadInsert(sync, typeof(RoadClass), () => { return credentials.GetWebserviceCredentials(); }
                                , _factory.GetRepository<RoadClass>(typeof(RoadClass)), RoadClass.convertToServiceObject1
                                , (RoadClass dataItem, SynchronisationWS.RoadClass serviceItem) => { return sync.InsertUpdateRoadClass(credentials.GetWebserviceCredentials(), serviceItem); }
                                , new Func<int, SynchronisationWS.RoadClass, Task>[] {}
                                , async (RoadClass dataItem, string uniqueId) => { return await _bulkRepository.GetRoadForUploadAsync(dataItem.RoadID, uniqueId); }
                            );
                            
            // Asset locations are sent from the WithWkt repository with no callbacks, and their
            // lookup fetches the asset by AssetID and unique ID. The lambda after the lookup saves
            // a plain AssetLocation locally for each item it is given.
            await static_UploadInsert(sync, typeof(AssetLocationWithWkt), () => { return credentials.GetWebserviceCredentials(); }
                                , _factory.GetRepository<AssetLocationWithWkt>(typeof(AssetLocationWithWkt)), AssetLocationWithWkt.convertToServiceObject1
                                , (AssetLocationWithWkt dataItem, SynchronisationWS.AssetLocation serviceItem) => { return sync.InsertUpdateAssetLocation(credentials.GetWebserviceCredentials(), serviceItem); }
                                , new Func<int, SynchronisationWS.AssetLocation, Task>[] {}
                                , async (AssetLocationWithWkt dataItem, string uniqueId) => { return await _bulkRepository.GetAssetForUploadAsync(dataItem.AssetID, uniqueId); }
                                , (locationWithWkt) => {
                                    // The null test is made on the cast result, and only a
                                    // non-null result is copied and saved.
                                    var dbCompatibleAssetLocation = (AssetLocation)locationWithWkt;
                                    if (dbCompatibleAssetLocation != null)
                                    {
                                        // Builds a fresh AssetLocation from eleven fields of the
                                        // cast object, including _id and UniqueID as well as the
                                        // location data. Any AssetLocation member not listed here
                                        // keeps its default in the saved object.
                                        var cloneForLocal = new AssetLocation()
                                        {
                                            _id = dbCompatibleAssetLocation._id,
                                            AssetID = dbCompatibleAssetLocation.AssetID,
                                            Carriageway = dbCompatibleAssetLocation.Carriageway,
                                            ChainageFrom = dbCompatibleAssetLocation.ChainageFrom,
                                            ChainageTo = dbCompatibleAssetLocation.ChainageTo,
                                            LastSync = dbCompatibleAssetLocation.LastSync,
                                            Location = dbCompatibleAssetLocation.Location,
                                            Modified = dbCompatibleAssetLocation.Modified,
                                            ModifiedUserID = dbCompatibleAssetLocation.ModifiedUserID,
                                            UniqueID = dbCompatibleAssetLocation.UniqueID,
                                            Status = dbCompatibleAssetLocation.Status
                                        };
                                        assetLocationRepository.InsertOrUpdateAsync(cloneForLocal);
                                    }
                                }
                                , null
                                , false
                                , null
                            );

            // Asset hierarchy links come from the assetHierarchyItemAssetRepository fetched at the
            // top. Their callback array is empty, so no other table is repointed after a link is
            // sent.
            await static_UploadInsert(sync, typeof(AssetHierarchyItemAssetWithUploadWkt), () => { return credentials.GetWebserviceCredentials(); }
                                , assetHierarchyItemAssetRepository, AssetHierarchyItemAssetWithUploadWkt.convertToServiceObject1
                                , (AssetHierarchyItemAsset dataItem, SynchronisationWS.AssetHierarchyItemAsset serviceItem) => { return sync.InsertUpdateAssetHierarchyItemAsset(credentials.GetWebserviceCredentials(), serviceItem); }
                                , new Func<int, SynchronisationWS.AssetHierarchyItemAsset, Task>[] {}
                                , async (AssetHierarchyItemAsset dataItem, string uniqueId) => { return await _bulkRepository.GetInspectionForUploadAsync(uniqueId); }
                                , async (List<AssetHierarchyItemAsset> list) => {
                                    
                                    // AssetID is resolved from AssetUniqueID by calling FindAsync
                                    // on assetRepository with a UniqueID match. The other orphan
                                    // checks go through _bulkRepository instead.
                                    await OrphanCheck<AssetHierarchyItemAsset, Asset>(list, itemAsset => itemAsset.AssetID, (item, AssetId) => { item.AssetID = AssetId; }, item => item.AssetUniqueID, (ahia, uniqueId) => { return assetRepository.FindAsync(ja => ja.UniqueID == uniqueId); });
                                }
                                , false
                            );
            
            // Assets go last. Their callbacks move Inspection, Job and AssetLocation rows from the
            // old AssetID to newData.ID, and the lookup fetches the asset by unique ID through
            // GetOriginalAssetForUploadAsync.
            await static_UploadInsert(sync, typeof(AssetWithWkt), () => { return credentials.GetWebserviceCredentials(); }
                                , _factory.GetRepository<AssetWithWkt>(typeof(AssetWithWkt)), AssetWithWkt.convertToServiceObject1
                                , (AssetWithWkt dataItem, SynchronisationWS.Asset serviceItem) => { return sync.InsertUpdateAsset(credentials.GetWebserviceCredentials(), serviceItem); }
                                , new Func<int, SynchronisationWS.Asset, Task>[] {
                                    (int oldId, SynchronisationWS.Asset newData) => { return UpdateChildren(inspectionRepository, "Inspection", $"AssetID={oldId}", (Inspection child) => { child.AssetID = newData.ID; }); }
                                    , (int oldId, SynchronisationWS.Asset newData) => { return UpdateChildren(jobRepository, "Job", $"AssetID={oldId}", (Job child) => { child.AssetID = newData.ID; }); }
                                    , (int oldId, SynchronisationWS.Asset newData) => { return UpdateChildren(assetLocationRepository, "AssetLocation", $"AssetID={oldId}", (AssetLocation child) => { child.AssetID = newData.ID; }); }
                                  }
                                , async (AssetWithWkt dataItem, string uniqueId) => { return await _bulkRepository.GetOriginalAssetForUploadAsync(uniqueId); }
                            );
        }
    }
}
