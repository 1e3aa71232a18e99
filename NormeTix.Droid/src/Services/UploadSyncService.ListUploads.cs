/*
 * Prepares records for upload by dealing with parent references that may point at rows not present
 * in the batch. Each method passes OrphanCheck a getter and setter for the parent ID, a getter for
 * the parent's unique ID, and a lookup that finds the parent by that unique ID in the matching
 * repository. Documents get an extra pass: any source reference still negative and outside the
 * batch after OrphanCheck is logged as critical, cleared and saved. Photos choose their lookup
 * repository from SourceTableName.
 */
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace NormeTix.Droid.Services
{
    public partial class UploadSyncService : IUploadSyncService
    {

        private async Task UploadDocuments(List<Document> list)
        {
            // Converted to int? so Contains can take the nullable SourceDocumentID directly.
            // Example: with batch ids 5 and -3, a document whose SourceDocumentID is -3 is kept
            // out of the orphan list, while one pointing at -7 is included.
            var idsForUpload = list.ConvertAll<int?>(d => d._id);

            // Only negative source IDs that refer outside this batch are candidates; null and
            // non-negative references are never touched here.
            var orphans = list.Where(d => d.SourceDocumentID.HasValue && d.SourceDocumentID.Value < 0 && !idsForUpload.Contains(d.SourceDocumentID)).ToList();
            await OrphanCheck<Document, Document>(orphans, d => d.SourceDocumentID, (d, id) => d.SourceDocumentID = id, d => d.SourceDocumentUniqueID,
                async (doc, uniqueId) => await documentRepository.FindAsync(d => d.UniqueID == uniqueId));
            // The same filter is run again after OrphanCheck, so a document whose reference now
            // holds a non-negative or in-batch value drops out and is not cleared.
            orphans = orphans.Where(d => d.SourceDocumentID.HasValue && d.SourceDocumentID.Value < 0 && !idsForUpload.Contains(d.SourceDocumentID)).ToList();

            foreach (Document doc in orphans)
            {
                // The message records both the ID and unique ID pairs being dropped, since they
                // are lost once the next lines null them.
                await _logService.AddServerAndLocalLog(LogLevel.Critical, "UploadSyncService", $"Clearing SourceDocumentID {doc.SourceDocumentID}/{doc.SourceDocumentUniqueID} from document {doc._id}/{doc.UniqueID} as the source document couldn't be found", FullSyncService.LastHost);
                doc.SourceDocumentID = null;
                doc.SourceDocumentUniqueID = null;
                // Saves the document with both source fields nulled, so it no longer refers to any
                // source document.
                await documentRepository.UpdateAsync(doc, true);
            }
        }

        private async Task InspectionTrackingsUpload(List<InspectionTracking> list)
        {
            // The parent here is an Inspection, found by matching the tracking's
            // InspectionUniqueID against Inspection.UniqueID.
            await OrphanCheck<InspectionTracking, Inspection>(list, iTracking => iTracking.InspectionID, (iTracking, inspectionId) => iTracking.InspectionID = inspectionId, iTracking => iTracking.InspectionUniqueID,
                async (iTracking, uniqueId) => await inspectionRepository.FindAsync(i => i.UniqueID == uniqueId));
        }

        private async Task InspectionStatusUpload(List<InspectionStatus_> list)
        {
            // Same pattern as tracking uploads, with InspectionStatus_ rows pointing at their
            // Inspection.
            await OrphanCheck<InspectionStatus_, Inspection>(list, iStatus => iStatus.InspectionID, (iStatus, inspectionId) => iStatus.InspectionID = inspectionId, iStatus => iStatus.InspectionUniqueID,
                async (iStatus, uniqueId) => await inspectionRepository.FindAsync(i => i.UniqueID == uniqueId));
        }
        private async Task PhotosUpload(List<PhotoWithWkt> list)
        {
            // The parent type is ITable because a photo's source row can come from any of the
            // tables named in the switch below.
            await OrphanCheck<PhotoWithWkt, ITable>(list, photo => photo.SourceTableID, (photo, sourceTableId) => photo.SourceTableID = sourceTableId, photo => photo.SourceTableUniqueID,
                async (photo, uniqueId) =>
                {
                    ITable result;
                    switch (photo.SourceTableName)
                    {
                        case "Asset":
                            result = await assetRepository.FindAsync(a => a.UniqueID == uniqueId);
                            break;
                        case "CapitalWork":
                            result = await capitalWorkRepository.FindAsync(cw => cw.UniqueID == uniqueId);
                            break;
                        case "CapitalWorkAction":
                            result = await capitalWorkActionRepository.FindAsync(cwa => cwa.UniqueID == uniqueId);
                            break;
                        case "CapitalWorkTask":
                            result = await capitalWorkTaskRepository.FindAsync(cwt => cwt.UniqueID == uniqueId);
                            break;
                        case "CapitalWorkTaskAction":
                            result = await capitalWorkTaskActionRepository.FindAsync(cwta => cwta.UniqueID == uniqueId);
                            break;
                        case "Inspection":
                            result = await inspectionRepository.FindAsync(i => i.UniqueID == uniqueId);
                            break;
                        case "InspectionAction":
                            result = await inspectionActionRepository.FindAsync(ia => ia.UniqueID == uniqueId);
                            break;
                        case "Job":
                            result = await jobRepository.FindAsync(j => j.UniqueID == uniqueId);
                            break;
                        case "JobAction":
                            result = await jobActionRepository.FindAsync(ja => ja.UniqueID == uniqueId);
                            break;
                        // An unrecognised SourceTableName makes the lookup return null instead of
                        // querying any repository.
                        default:
                            result = null;
                            break;
                    }
                    return result;
                });
        }

    }

}
