/*
 * Feeds the shared OrphanCheck routine one dependent record type at a time. For each type it
 * passes a getter and setter for the parent's local integer ID, a getter for the parent's unique
 * ID, and an async resolver that finds the parent by that unique ID in a writable repository.
 * Custom module links go through five passes over the same list: one for the inspection link and
 * one for each possible source table. Workflow item history adds a callback that queues a pending
 * message. Three static wrappers send a prepared service item to the matching insert/update web
 * call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Droid.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;
using InspectionActionReferenceItem = NormeTix.Models.InspectionActionReferenceItem;
using Synchronisation = NormeTix.Droid.SynchronisationWS.Synchronisation;

namespace NormeTix.Droid.Services
{
	public partial class UploadSyncService : IUploadSyncService
	{
		/// <summary>
		/// The parent ID read and written here is InspectionActionID, and the lookup matches
		/// InspectionAction.UniqueID against the item's InspectionActionUniqueID.
		/// </summary>
		public async Task SendOrphanedInspectionActionReferenceItemsToWebService(List<InspectionActionReferenceItem> list, Synchronisation sync, SynchronisationCredentials credentials, IWritableRepositoryAsync<Job> jobRepository, IWritableRepositoryAsync<Inspection> inspectionRepository, IWritableRepositoryAsync<InspectionAction> inspectionActionRepository, IWritableRepositoryAsync<CapitalWork> capitalWorkRepository, IWritableRepositoryAsync<CapitalWorkTask> capitalWorkTaskRepository)
		{
			//InspectionActionReferenceItem
			await OrphanCheck<InspectionActionReferenceItem, InspectionAction>(list, item => item.InspectionActionID, (item, inspectionActionId) => item.InspectionActionID = inspectionActionId, item => item.InspectionActionUniqueID, async (item, uniqueId) => await inspectionActionRepository.FindAsync(action => action.UniqueID == uniqueId));
		}

		/// <summary>
		/// The first pass works on InspectionID. The next four all work on SourceTableID, but each
		/// getter returns null unless SourceTableName names its table. So for a link whose
		/// SourceTableName is "Job", only the Job pass sees an ID and the other three see null.
		/// </summary>
		public async Task SendOrphanedCustomModuleLinksToWebService(List<CustomModuleLink> list, Synchronisation sync, SynchronisationCredentials credentials, IWritableRepositoryAsync<Job> jobRepository, IWritableRepositoryAsync<Inspection> inspectionRepository, IWritableRepositoryAsync<CapitalWork> capitalWorkRepository, IWritableRepositoryAsync<CapitalWorkTask> capitalWorkTaskRepository)
		{
			//CMP
			await OrphanCheck<CustomModuleLink, Inspection>(list, cml => cml.InspectionID, (cmp, inspectionId) => cmp.InspectionID = inspectionId, cmp => cmp.InspectionUniqueID, async (cmp, uniqueId) => await inspectionRepository.FindAsync(i => i.UniqueID == uniqueId));
			//CML
			await OrphanCheck<CustomModuleLink, Job>(list, cml => cml.SourceTableName == "Job" ? (int?)cml.SourceTableID : null, (cml, jobID) => cml.SourceTableID = jobID, cml => cml.SourceTableUniqueID, async (cml, uniqueId) => await jobRepository.FindAsync(i => i.UniqueID == uniqueId));
			// These names must equal SourceTableName exactly; a link with any other name gets null
			// from all four source-table getters.
			await OrphanCheck<CustomModuleLink, Inspection>(list, cml => cml.SourceTableName == "Inspection" ? (int?)cml.SourceTableID : null, (cml, inspectionId) => cml.SourceTableID = inspectionId, cml => cml.SourceTableUniqueID, async (cml, uniqueId) => await inspectionRepository.FindAsync(i => i.UniqueID == uniqueId));
			await OrphanCheck<CustomModuleLink, CapitalWork>(list, cml => cml.SourceTableName == "CapitalWork" ? (int?)cml.SourceTableID : null, (cml, capitalWorkID) => cml.SourceTableID = capitalWorkID, cml => cml.SourceTableUniqueID, async (cml, uniqueId) => await capitalWorkRepository.FindAsync(i => i.UniqueID == uniqueId));
			await OrphanCheck<CustomModuleLink, CapitalWorkTask>(list, cml => cml.SourceTableName == "CapitalWorkTask" ? (int?)cml.SourceTableID : null, (cml, capitalWorkTaskID) => cml.SourceTableID = capitalWorkTaskID, cml => cml.SourceTableUniqueID, async (cml, uniqueId) => await capitalWorkTaskRepository.FindAsync(i => i.UniqueID == uniqueId));
		}

		/// <summary>
		/// Actions are resolved against the inspection repository by InspectionUniqueID.
		/// </summary>
		public async Task SendOrphanedInspectionActionsToWebService(List<InspectionAction> list, Synchronisation sync, SynchronisationCredentials credentials, IWritableRepositoryAsync<Job> jobRepository, IWritableRepositoryAsync<Inspection> inspectionRepository, IWritableRepositoryAsync<InspectionAction> inspectionActionRepository, IWritableRepositoryAsync<CapitalWork> capitalWorkRepository, IWritableRepositoryAsync<CapitalWorkTask> capitalWorkTaskRepository)
		{
			//IA
			await OrphanCheck<InspectionAction, Inspection>(list, action => action.InspectionID, (action, inspectionId) => action.InspectionID = inspectionId, action => action.InspectionUniqueID, async (ia, uniqueId) => await inspectionRepository.FindAsync(i => i.UniqueID == uniqueId));
		}

		/// <summary>
		/// The ID getter yields SourceTableID only when Status is null or "new"; any other status
		/// yields -1. For example, a row with Status "closed" and SourceTableID 12 reaches
		/// OrphanCheck as -1. The resolver chooses a repository at run time and returns the parent
		/// as ITable.
		/// </summary>
		public async Task SendOrphanedWorkflowItemHistoryToWebService(List<WorkflowItemHistory> list, Synchronisation sync, SynchronisationCredentials credentials, IWritableRepositoryAsync<Job> jobRepository, IWritableRepositoryAsync<Inspection> inspectionRepository, IWritableRepositoryAsync<CapitalWork> capitalWorkRepository, IWritableRepositoryAsync<CapitalWorkTask> capitalWorkTaskRepository, List<IWritableRepositoryAsync> repositories)
		{
			// WIH
			await OrphanCheck<WorkflowItemHistory, ITable>(list, wih => wih.Status == null || wih.Status == "new" ? wih.SourceTableID : -1, (wih, uniqueId) => wih.SourceTableID = uniqueId, wih => wih.SourceTableUniqueID, async (wih, uniqueId) =>
			{
				// The match is exact and case-sensitive, so "job" finds no case.
				switch (wih.SourceTableName)
				{
					case "Job":
						return await jobRepository.FindAsync(j => j.UniqueID == uniqueId);
					case "Inspection":
						return await inspectionRepository.FindAsync(i => i.UniqueID == uniqueId);
					case "CapitalWork":
						return await capitalWorkRepository.FindAsync(cw => cw.UniqueID == uniqueId);
					case "CapitalWorkTask":
						return await capitalWorkTaskRepository.FindAsync(cwt => cwt.UniqueID == uniqueId);
				}

				// An unknown or null SourceTableName yields no parent.
				return null;
			}, async (oldId, newData) =>
			{
				// Queues a message under the name "WorkflowItemHistory" that pairs the old ID with
				// newData's ID, status, modified time and source link, and passes the full
				// repository list.
				await AddPendingMessageForLooselyLinkedItem("WorkflowItemHistory", oldId, newData.ID, newData.Status, newData.Modified, newData.SourceTableName, newData.SourceTableID, repositories);
			});
		}

		/// <summary>
		/// Converts the stored credentials to the web service's credential type and sends only
		/// serviceItem; the response comes back directly, not as a Task.
		/// </summary>
		internal static SynchronisationWS.InsertUpdateResponseOfInspectionActionReferenceItem InsertUpdateInspectionActionReferenceItem(Synchronisation sync, SynchronisationCredentials credentials, InspectionActionReferenceItem dataItem, SynchronisationWS.InspectionActionReferenceItem serviceItem)
		{
			return sync.InsertUpdateInspectionActionReferenceItem(credentials.GetWebserviceCredentials(), serviceItem);
		}

		/// <summary>
		/// Same call shape as above, for custom module links.
		/// </summary>
		internal static SynchronisationWS.InsertUpdateResponseOfCustomModuleLink InsertUpdateCustomModuleLink(Synchronisation sync, SynchronisationCredentials credentials, CustomModuleLink dataItem, SynchronisationWS.CustomModuleLink serviceItem)
		{
			return sync.InsertUpdateCustomModuleLink(credentials.GetWebserviceCredentials(), serviceItem);
		}

		/// <summary>
		/// Same call shape, for workflow item history.
		/// </summary>
		internal static SynchronisationWS.InsertUpdateResponseOfWorkflowItemHistory InsertUpdateWorkflowItemHistory(Synchronisation sync, SynchronisationCredentials credentials, WorkflowItemHistory dataItem, SynchronisationWS.WorkflowItemHistory serviceItem)
		{
			return sync.InsertUpdateWorkflowItemHistory(credentials.GetWebserviceCredentials(), serviceItem);
		}
	}
}
