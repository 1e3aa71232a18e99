/*
 * Resolves local reference IDs on synced records by handing a shared generic OrphanCheck routine
 * four accessors per reference: one reads the local ID, one writes it, one reads the matching
 * unique ID, and one looks up the referenced entity in a repository by that unique ID. Custom
 * module parents get one awaited pass per reference kind, run in sequence, and inspections get one
 * pass for their job link.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Services;
using NormeTix.Data.Repository;
using NormeTix.Models;
namespace NormeTix.Droid.Services
{
    public partial class UploadSyncService : IUploadSyncService
    {
        public async Task OrphanCheck(List<CustomModuleParent> list)
        {
            // Inspection link, looked up in the inspection repository by InspectionUniqueID.
            await OrphanCheck(list,
                                cmp => cmp.InspectionID,
                                (cmp, inspectionId) => cmp.InspectionID = inspectionId,
                                cmp => cmp.InspectionUniqueID,
                                async (cmp, uniqueId) => await inspectionRepository.FindAsync(i => i.UniqueID == uniqueId)
                                );

            // The three SourceTable passes share one setter and one unique-ID reader, and only
            // SourceTableName decides which pass sees an ID. For example, a row with
            // SourceTableName "Job" yields its SourceTableID here and null in the two passes
            // below.
            await OrphanCheck(list,
                                cmp => cmp.SourceTableName == "Job" ? (int?)cmp.SourceTableID : null,
                                (cmp, inspectionId) => cmp.SourceTableID = inspectionId,
                                cmp => cmp.SourceTableUniqueID,
                                async (cmp, uniqueId) => await jobRepository.FindAsync(i => i.UniqueID == uniqueId)
                                );

            await OrphanCheck(list,
                                cmp => cmp.SourceTableName == "Inspection" ? (int?)cmp.SourceTableID : null,
                                (cmp, inspectionId) => cmp.SourceTableID = inspectionId,
                                cmp => cmp.SourceTableUniqueID,
                                async (cmp, uniqueId) => await inspectionRepository.FindAsync(i => i.UniqueID == uniqueId)
                                );

            await OrphanCheck(list,
                                cmp => cmp.SourceTableName == "CapitalWork" ? (int?)cmp.SourceTableID : null,
                                (cmp, inspectionId) => cmp.SourceTableID = inspectionId,
                                cmp => cmp.SourceTableUniqueID,
                                async (cmp, uniqueId) => await capitalWorkRepository.FindAsync(i => i.UniqueID == uniqueId)
                                );
        }

        /// <summary>
        /// Same pattern for an inspection's SentinelJobID, looked up in the job repository by
        /// SentinelJobIDUniqueID.
        /// </summary>
        public async Task OrphanCheckOrphan(List<Inspection> list)
        {
            await OrphanCheck(list,
                                cmp => cmp.SentinelJobID,
                                (cmp, sentinelJobId) => cmp.SentinelJobID = sentinelJobId,
                                cmp => cmp.SentinelJobIDUniqueID,
                                async (cmp, uniqueId) => await jobRepository.FindAsync(i => i.UniqueID == uniqueId)
                                );
        }
    }
}
