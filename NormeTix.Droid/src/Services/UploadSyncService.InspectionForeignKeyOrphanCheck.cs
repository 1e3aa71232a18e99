/*
 * Walks a list of inspections through OrphanCheck once for each of twelve foreign keys: road,
 * start and end point, inspection group, five links to other inspections, job, asset and contract
 * road. Each call passes a reader and a writer for the numeric key, a reader for the matching
 * unique ID, and a lookup that fetches the target by that unique ID from its repository. The calls
 * are awaited one after another, so each pass ends before the next begins. Last, inspections left
 * with a negative JobID are removed from the list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;

namespace NormeTix.Droid.Services
{
    public partial class UploadSyncService : IUploadSyncService
    {
        /// <summary>
        /// Works in place: the caller's list is the one that is passed to each check and then
        /// shrunk by RemoveAll, so the caller sees every change.
        /// </summary>
        private async Task OrphanCheckInspectionForeignKeys(List<Inspection> list)
        {
            // Every call has the same four parts: read the key, write a replacement key, read the
            // unique ID of the same target, and find that target; the inspection argument of the
            // lookup goes unused here.
            await OrphanCheck<Inspection, Road>(list,
                i => i.RoadID,
                (i, roadId) => i.RoadID = roadId,
                i => i.RoadUniqueID,
                async (i, uniqueId) => await roadRepository.FindAsync(r => r.UniqueID == uniqueId));
            // Start and end points both resolve through pointRepository but use separate property
            // pairs, so they need separate passes.
            await OrphanCheck<Inspection, Point>(list,
                i => i.StartPointID,
                (i, pointId) => i.StartPointID = pointId,
                i => i.StartPointUniqueID,
                async (i, uniqueId) => await pointRepository.FindAsync(p => p.UniqueID == uniqueId));
            await OrphanCheck<Inspection, Point>(list,
                i => i.EndPointID,
                (i, pointId) => i.EndPointID = pointId,
                i => i.EndPointUniqueID,
                async (i, uniqueId) => await pointRepository.FindAsync(p => p.UniqueID == uniqueId));
            await OrphanCheck<Inspection, InspectionGroup>(list,
                i => i.InspectionGroupID,
                (i, inspectionGroupId) => i.InspectionGroupID = inspectionGroupId,
                i => i.InspectionGroupUniqueID,
                async (i, uniqueId) => await inspectionGroupRepository.FindAsync(ig => ig.UniqueID == uniqueId));
            // The five links to other inspections use the named methods below, all of which query
            // inspectionRepository, in place of inline lambdas.
            await OrphanCheck<Inspection, Inspection>(list,
                i => i.EntireRoadInspectionID,
                (i, inspectionId) => i.EntireRoadInspectionID = inspectionId,
                i => i.EntireRoadInspectionUniqueID,
                OrphanCheckInspectionForeignKeysEntireRoadInspectionUniqueIDFindAsyncAction);
            await OrphanCheck<Inspection, Inspection>(list,
                i => i.ParentInspectionID,
                (i, inspectionId) => i.ParentInspectionID = inspectionId,
                i => i.ParentInspectionUniqueID,
                OrphanCheckInspectionForeignKeysParentInspectionUniqueIDFindAsyncAction);
            await OrphanCheck<Inspection, Inspection>(list,
                i => i.OtherDirectionInspectionID,
                (i, inspectionId) => i.OtherDirectionInspectionID = inspectionId,
                i => i.OtherDirectionInspectionUniqueID,
                OrphanCheckInspectionForeignKeysOtherDirectionInspectionUniqueIDFindAsyncAction);
            await OrphanCheck<Inspection, Inspection>(list,
                i => i.QuickInspectionParentID,
                (i, inspectionId) => i.QuickInspectionParentID = inspectionId,
                i => i.QuickInspectionParentUniqueID,
                OrphanCheckInspectionForeignKeysQuickInspectionParentUniqueIDFindAsyncAction);
            await OrphanCheck<Inspection, Inspection>(list,
                i => i.SurveillanceParentInspectionID,
                (i, inspectionId) => i.SurveillanceParentInspectionID = inspectionId,
                i => i.SurveillanceParentInspectionUniqueID,
                OrphanCheckInspectionForeignKeysSurveillanceParentInspectionUniqueIDFindAsyncAction);
            // The Job pass runs before the RemoveAll at the end, so that filter sees JobID as this
            // pass leaves it.
            await OrphanCheck<Inspection, Job>(list,
                i => i.JobID,
                (i, jobId) => i.JobID = jobId,
                i => i.JobUniqueID,
                async (i, uniqueId) => await jobRepository.FindAsync(j => j.UniqueID == uniqueId));
            await OrphanCheck<Inspection, Asset>(list,
                i => i.AssetID,
                (i, assetId) => i.AssetID = assetId,
                i => i.AssetUniqueID,
                async (i, uniqueId) => await assetRepository.FindAsync(a => a.UniqueID == uniqueId));
            await OrphanCheck<Inspection, ContractRoad>(list,
                i => i.ContractRoadID,
                (i, contractRoadId) => i.ContractRoadID = contractRoadId,
                i => i.ContractRoadUniqueID,
                async (i, uniqueId) => await contractRoadRepository.FindAsync(a => a.UniqueID == uniqueId));
            // Only a JobID that is present and below zero drops the row: for example, -3 is
            // removed, while null or 0 is kept.
            list.RemoveAll(inspection => inspection.JobID.HasValue && inspection.JobID < 0);
        }

        /// <summary>
        /// Looks up an inspection by UniqueID and ignores i, which is there only so the method fits
        /// the two-argument lookup that OrphanCheck is given.
        /// </summary>
        private Task<Inspection> OrphanCheckInspectionForeignKeysSurveillanceParentInspectionUniqueIDFindAsyncAction(Inspection i, string uniqueId)
        {
            return inspectionRepository.FindAsync(o => o.UniqueID.Equals(uniqueId));
        }

        /// <summary>
        /// Same query as the surveillance parent lookup, used for the quick inspection parent key.
        /// </summary>
        private Task<Inspection> OrphanCheckInspectionForeignKeysQuickInspectionParentUniqueIDFindAsyncAction(Inspection i, string uniqueId)
        {
            return inspectionRepository.FindAsync(o => o.UniqueID.Equals(uniqueId));
        }

        /// <summary>
        /// Same query, used for the other direction inspection key.
        /// </summary>
        private Task<Inspection> OrphanCheckInspectionForeignKeysOtherDirectionInspectionUniqueIDFindAsyncAction(Inspection i, string uniqueId)
        {
            return inspectionRepository.FindAsync(o => o.UniqueID.Equals(uniqueId));
        }

        /// <summary>
        /// Same query, used for the parent inspection key.
        /// </summary>
        private Task<Inspection> OrphanCheckInspectionForeignKeysParentInspectionUniqueIDFindAsyncAction(Inspection i, string uniqueId)
        {
            return inspectionRepository.FindAsync(o => o.UniqueID.Equals(uniqueId));
        }

        /// <summary>
        /// Same query, used for the entire road inspection key.
        /// </summary>
        private Task<Inspection> OrphanCheckInspectionForeignKeysEntireRoadInspectionUniqueIDFindAsyncAction(Inspection i, string uniqueId)
        {
            return inspectionRepository.FindAsync(o => o.UniqueID.Equals(uniqueId));
        }
    }
}
