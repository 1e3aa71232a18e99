/*
 * Repairs numeric links between local records before and after upload, and supplies small helpers
 * for timesheet sync. For documents and the asset, inspection and job link tables, each call hands
 * OrphanCheck the same four pieces: a getter and a setter for the numeric link, a getter for the
 * matching unique ID, and a lookup by UniqueID. The remaining methods send a timesheet to the web
 * service, repoint timesheet items to a new server ID, find linked records by UniqueID and queue a
 * pending message for loosely linked items.
 */
using System;
using System.Threading.Tasks;
using NormeTix.Services;
using NormeTix.Data.Repository;
using System.Collections.Generic;
using NormeTix.Models;
using System.Linq;
using NormeTix.Droid.Extensions;

namespace NormeTix.Droid.Services
{
	public partial class UploadSyncService : IUploadSyncService
	{
		/// <summary>
		/// A document counts as orphaned when its SourceDocumentID is negative and no document in
		/// this batch has that _id. For example, with batch ids {-3, -5}, a SourceDocumentID of -7
		/// is a candidate but -3 is not. Candidates that OrphanCheck cannot repair are logged as
		/// critical, then unlinked.
		/// </summary>
		async Task CheckDocumentOrphans(IWritableRepositoryAsync<Document> documentRepository, List<Document> list)
		{
			// The cast to int? lets Contains compare directly against the nullable
			// SourceDocumentID.
			var idsForUpload = list.ConvertAll(d => (int?)d._id);

			var orphans = list.Where(d => d.SourceDocumentID.HasValue && d.SourceDocumentID < 0 && !idsForUpload.Contains(d.SourceDocumentID)).ToList();
			await OrphanCheck(orphans, child => child.SourceDocumentID,
				(child, id) => child.SourceDocumentID = id, child => child.SourceDocumentUniqueID,
				(doc, uniqueId) => documentRepository.FindAsync(d => d.UniqueID == uniqueId));
			// The same filter is applied again because OrphanCheck's setter may have changed
			// SourceDocumentID on some candidates; only those still unresolved are cleared.
			orphans = orphans.Where(d => d.SourceDocumentID.HasValue && d.SourceDocumentID < 0 && !idsForUpload.Contains(d.SourceDocumentID)).ToList();
			foreach (Document d in orphans) {
				await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(UploadSyncService), $"Clearing SourceDocumentID {d.SourceDocumentID}/{d.SourceDocumentUniqueID} from document {d._id}/{d.UniqueID} as the source document couldn't be found", FullSyncService.LastHost, true, null, null);

				// Both the numeric and the unique reference are cleared, so the document keeps no
				// partial link to a missing source.
				d.SourceDocumentID = null;
				d.SourceDocumentUniqueID = null;

				await documentRepository.UpdateAsync(d);
			}
		}

		async Task UploadAssetDocuments(IWritableRepositoryAsync<Document> documentRepository, IWritableRepositoryAsync<Asset> assetRepository, List<AssetDocument> list)
		{
			// The document side of each link row is checked first and the asset side second, each
			// with its own repository lookup; the inspection and job methods below follow the same
			// order.
			await OrphanCheck(list, ad => ad.DocumentID,
				(ad, docId) => ad.DocumentID = docId, ad => ad.DocumentUniqueID,
				(aDoc, uniqueId) => documentRepository.FindAsync(doc => doc.UniqueID == uniqueId));

			await OrphanCheck(list, ad => ad.AssetID,
				(ad, docId) => ad.AssetID = docId, ad => ad.AssetUniqueID,
				(aDoc, uniqueId) => assetRepository.FindAsync(asset => asset.UniqueID == uniqueId));
		}

		async Task UploadInspectionDocuments(IWritableRepositoryAsync<Document> documentRepository, IWritableRepositoryAsync<Inspection> inspectionRepository, List<InspectionDocument> list)
		{
			await OrphanCheck(list, id => id.DocumentID,
				(id, docId) => id.DocumentID = docId, id => id.DocumentUniqueID,
				(iDoc, uniqueId) => documentRepository.FindAsync(doc => doc.UniqueID == uniqueId));

			await OrphanCheck(list, id => id.InspectionID,
				(id, docId) => id.InspectionID = docId, id => id.InspectionUniqueID,
				(iDoc, uniqueId) => inspectionRepository.FindAsync(i => i.UniqueID == uniqueId));
		}

		async Task UploadJobDocuments(IWritableRepositoryAsync<Document> documentRepository, IWritableRepositoryAsync<Job> jobRepository, List<JobDocument> list)
		{
			await OrphanCheck(list, jd => jd.DocumentID,
				(jd, docId) => jd.DocumentID = docId, jd => jd.DocumentUniqueID,
				(jDoc, uniqueId) => documentRepository.FindAsync(doc => doc.UniqueID == uniqueId));

			await OrphanCheck(list, jd => jd.JobID,
				(jd, docId) => jd.JobID = docId, jd => jd.JobUniqueID,
				(jDoc, uniqueId) => jobRepository.FindAsync(job => job.UniqueID == uniqueId));
		}

		SynchronisationWS.InsertUpdateResponseOfTimesheet UploadTimesheet(SynchronisationWS.Synchronisation sync, LocalModels.SynchronisationCredentials credentials, Models.Timesheet dataItem, SynchronisationWS.Timesheet serviceItem) {
			// Only serviceItem is sent, with the local credentials converted for the web service;
			// the server's insert or update response is returned unchanged.
			return sync.InsertUpdateTimesheet(credentials.GetWebserviceCredentials(), serviceItem);
		}

		/// <summary>
		/// Updates all child records of an orphanID to have the correct TimesheetID after a New Timesheet has been merged
		/// </summary>
		Task UpdateChildrenNewtimesheetid(IWritableRepositoryAsync<TimesheetItem> timesheetItemRepository, int oldId, SynchronisationWS.Timesheet newData)
		{
			// Every TimesheetItem matching the filter built from oldId gets the server ID; for
			// example, an oldId of -4 gives the filter "TimesheetID=-4".
			return UpdateChildren<TimesheetItem>(timesheetItemRepository, "TimesheetItem", $"TimesheetID={oldId}", child =>
			{
				child.TimesheetID = newData.ID;
			});
		}

		Task<CapitalWork> FindCapitalWork(IWritableRepositoryAsync<CapitalWork> capitalWorkRepository, Models.Timesheet ts, string uniqueId) {
			// These lookups match on UniqueID alone and return the FindAsync task directly,
			// without awaiting it.
			return capitalWorkRepository.FindAsync(i => i.UniqueID == uniqueId);
		}

		Task<CapitalWorkTask> FindCapitalWorkTask(IWritableRepositoryAsync<CapitalWorkTask> capitalWorkTaskRepository, Models.Timesheet ts, string uniqueId) {
			return capitalWorkTaskRepository.FindAsync(i => i.UniqueID == uniqueId);
		}

		Task<Inspection> FindInspection(IWritableRepositoryAsync<Inspection> inspectionRepository, Models.Timesheet ts, string uniqueId) {
			return inspectionRepository.FindAsync(i => i.UniqueID == uniqueId);
		}

		Task<Job> FindJob(IWritableRepositoryAsync<Job> jobRepository, Models.Timesheet ts, string uniqueId) {
			return jobRepository.FindAsync(j => j.UniqueID == uniqueId);
		}

		async Task AddPendingMessages(List<IWritableRepositoryAsync> repositories, int oldId, SynchronisationWS.Timesheet newData) {
			// The server timesheet's ID, status, modified time and source table name and ID are
			// passed on together with the old local ID.
			await AddPendingMessageForLooselyLinkedItem("Timesheet", oldId, newData.ID, newData.Status, newData.Modified, newData.SourceTableName, newData.SourceTableID, repositories);
		}
	}
}
