/*
 * Uploads locally stored records to the synchronisation web service, table by table, in four
 * groups: workflow history, documents and their link tables, settings, and timesheets. Each group
 * method gets its repositories and calls the shared UploadTable helper once per table, in a fixed
 * order. It stops at the first table whose result is not successful and returns that result
 * unchanged. Parent tables go before their child tables, with callbacks that rewrite the
 * children's foreign keys to the ID the service returns for the parent, so children are sent with
 * that ID. One progress step is published on syncProgress after each table that succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Services;
using NormeTix.LocalModels;
using NormeTix.Droid.Extensions;
using System.Net.Sockets;
using static NormeTix.LocalModels.SyncMessage;
using MvvmCross;

namespace NormeTix.Droid.Services
{
	public partial class UploadSyncService : IUploadSyncService
	{
		/// <summary>
		/// Uploads only the WorkflowItemHistory table and publishes one progress step. The sort
		/// lambda orders rows by _id descending and then by Modified ascending; because LINQ
		/// OrderBy is stable, rows with equal Modified keep the descending _id order, so rows with
		/// Modified 5, 5, 9 and _id 1, 2, 3 come out as _id 2, 1, 3. It also passes fullSyncService
		/// and a display name to UploadTable.
		/// </summary>
		async Task<UploadTableResult> UploadWorkflows( SynchronisationWS.Synchronisation sync,
			TaskCancel thisTask,
			SynchronisationCredentials credentials,
			string host,
			SyncMessageProgress syncProgress,
			IFullSyncService fullSyncService,
			List<IWritableRepositoryAsync> repositories,
			List<string> uploadedTables )
		{
			var workflowItemHistoryRepository = GetWritableRepository<WorkflowItemHistory>( repositories );
			var jobRepository = GetWritableRepository<Job>( repositories );
			var inspectionRepository = GetWritableRepository<Inspection>( repositories );
			var capitalWorkRepository = GetWritableRepository<CapitalWork>( repositories );
			var capitalWorkTaskRepository = GetWritableRepository<CapitalWorkTask>( repositories );

			//Insert/Update WorkflowItemHistory
			var result = await UploadTable<WorkflowItemHistory, SynchronisationWS.WorkflowItemHistory, SynchronisationWS.InsertUpdateResponseOfWorkflowItemHistory>( thisTask,
						 credentials,
						 workflowItemHistoryRepository,
						 ( dataItem, serviceItem ) => sync.InsertUpdateWorkflowItemHistory( credentials.GetWebserviceCredentials(), serviceItem ),
						 response => response.Inserted,
						 response => response.Credentials.GetSynchronisationCredentials(),
						 "WorkflowItemHistory",
						 host,
						 uploadedTables,
						 null,
						 list => list = list.OrderByDescending( l => l._id ).OrderBy( l => l.Modified ).ToList(),
						 fullSyncService: fullSyncService,
						 humanReadableName: "Workflow status" );

			// The failing UploadTableResult goes back to the caller as it is, so its details are
			// kept and no progress step is published for this table.
			if ( !result.Success ) return result;

			AddSyncProgressStepAndPublish( syncProgress, 1 );

			// Reaching here means the single table succeeded, so a fresh success result is
			// returned rather than the one from UploadTable.
			return new UploadTableResult { Success = true };
		}

		/// <summary>
		/// Uploads seven tables in this order: Document, ContractDocument, CapitalWorkDocument,
		/// CapitalWorkTaskDocument, AssetDocument, JobDocument, InspectionDocument, with one
		/// progress step after each, for seven steps in total. The Document upload carries six
		/// callbacks. Each one filters a link table by DocumentID equal to the int argument and
		/// sets that field to the returned document's ID. For example, a Document sent with local
		/// id 7 that comes back with ID 1200 moves every JobDocument row with DocumentID=7 to 1200.
		/// RenameDocument is passed as the idChanged handler.
		/// </summary>
		async Task<UploadTableResult> UploadDocuments( SynchronisationWS.Synchronisation sync,
			TaskCancel thisTask,
			SynchronisationCredentials credentials,
			string host,
			SyncMessageProgress syncProgress,
			List<IWritableRepositoryAsync> repositories,
			List<string> uploadedTables )
		{
			var assetDocumentRepository = GetWritableRepository<AssetDocument>( repositories );
			var capitalWorkDocumentRepository = GetWritableRepository<CapitalWorkDocument>( repositories );
			var capitalWorkTaskDocumentRepository = GetWritableRepository<CapitalWorkTaskDocument>( repositories );
			var contractDocumentRepository = GetWritableRepository<ContractDocument>( repositories );
			var documentRepository = GetWritableRepository<Document>( repositories );
			var inspectionDocumentRepository = GetWritableRepository<InspectionDocument>( repositories );
			var jobDocumentRepository = GetWritableRepository<JobDocument>( repositories );
			// The Asset, Job and Inspection repositories are used only inside the pre-loop actions
			// of the matching link-table uploads below.
			var assetRepository = GetWritableRepository<Asset>( repositories );
			var jobRepository = GetWritableRepository<Job>( repositories );
			var inspectionRepository = GetWritableRepository<Inspection>( repositories );

			//Insert/Update Document - needs to be first, the Document child tables are dependent on it
			var result = await UploadTable<Document, SynchronisationWS.Document, SynchronisationWS.InsertUpdateResponseOfDocument>( thisTask,
						 credentials,
						 documentRepository,
						 ( dataItem, serviceItem ) => sync.InsertUpdateDocument( credentials.GetWebserviceCredentials(), serviceItem ),
						 response => response.Inserted,
						 response => response.Credentials.GetSynchronisationCredentials(),
						 "Document",
						 host,
						 uploadedTables,
						 new List<Func<int, SynchronisationWS.Document, Task>>
						 {
							 //update any InspectionDocument's inspection to have the new id
							 ( id, document ) => UpdateChildren( inspectionDocumentRepository, "InspectionDocument", $"DocumentID={id}", child => child.DocumentID = document.ID ),

							 //update any JobDocument's Job to have the new id
							 ( id, document ) => UpdateChildren( jobDocumentRepository, "JobDocument", $"DocumentID={id}", child => child.DocumentID = document.ID ),

							 //update any AssetDocument's asset to have the new id
							 ( id, document ) => UpdateChildren( assetDocumentRepository, "AssetDocument", $"DocumentID={id}", child => child.DocumentID = document.ID ),

							 //update any ContractDocument's Contract to have the new id
							 ( id, document ) => UpdateChildren( contractDocumentRepository, "ContractDocument", $"DocumentID={id}", child => child.DocumentID = document.ID ),

							 //update any CapitalWorkDocument's capital work to have the new id
							 ( id, document ) => UpdateChildren( capitalWorkDocumentRepository, "CapitalWorkDocument", $"DocumentID={id}", child => child.DocumentID = document.ID ),

							 //update any CapitalWorkTaskDocument's capital work task to have the new id
							 ( id, document ) => UpdateChildren( capitalWorkTaskDocumentRepository, "CapitalWorkTaskDocument", $"DocumentID={id}", child => child.DocumentID = document.ID )
						 },
						 list => list = list.OrderByDescending( l => l._id ).OrderBy( l => l.Modified ).ToList(),
						 idChanged: ( localItems, oldId, newId ) => RenameDocument( localItems, oldId, newId ) );

			// Returning here means no link table is uploaded in a run where the Document table did
			// not succeed, so none of them is sent before its DocumentID rewrite callbacks have
			// had the chance to run.
			if ( !result.Success ) return result;

			AddSyncProgressStepAndPublish( syncProgress, 1 );

			//Insert/Update ContractDocument
			result = await UploadTable<ContractDocument, SynchronisationWS.ContractDocument, SynchronisationWS.InsertUpdateResponseOfContractDocument>( thisTask,
						 credentials,
						 contractDocumentRepository,
						 ( dataItem, serviceItem ) => sync.InsertUpdateContractDocument( credentials.GetWebserviceCredentials(), serviceItem ),
						 response => response.Inserted,
						 response => response.Credentials.GetSynchronisationCredentials(),
						 "ContractDocument",
						 host,
						 uploadedTables );
			if ( !result.Success ) return result;

			AddSyncProgressStepAndPublish( syncProgress, 1 );
			//Insert/Update CapitalWorkDocument
			result = await UploadTable<CapitalWorkDocument, SynchronisationWS.CapitalWorkDocument, SynchronisationWS.InsertUpdateResponseOfCapitalWorkDocument>( thisTask,
						 credentials,
						 capitalWorkDocumentRepository,
						 ( dataItem, serviceItem ) => sync.InsertUpdateCapitalWorkDocument( credentials.GetWebserviceCredentials(), serviceItem ),
						 response => response.Inserted,
						 response => response.Credentials.GetSynchronisationCredentials(),
						 "CapitalWorkDocument",
						 host,
						 uploadedTables );
			if ( !result.Success ) return result;

			AddSyncProgressStepAndPublish( syncProgress, 1 );
			//Insert/Update CapitalWorkTaskDocument
			result = await UploadTable<CapitalWorkTaskDocument, SynchronisationWS.CapitalWorkTaskDocument, SynchronisationWS.InsertUpdateResponseOfCapitalWorkTaskDocument>( thisTask,
						 credentials,
						 capitalWorkTaskDocumentRepository,
						 ( dataItem, serviceItem ) => sync.InsertUpdateCapitalWorkTaskDocument( credentials.GetWebserviceCredentials(), serviceItem ),
						 response => response.Inserted,
						 response => response.Credentials.GetSynchronisationCredentials(),
						 "CapitalWorkTaskDocument",
						 host,
						 uploadedTables );
			if ( !result.Success ) return result;

			AddSyncProgressStepAndPublish( syncProgress, 1 );
			//Insert/Update AssetDocument
			result = await UploadTable<AssetDocument, SynchronisationWS.AssetDocument, SynchronisationWS.InsertUpdateResponseOfAssetDocument>( thisTask,
						 credentials,
						 assetDocumentRepository,
						 ( dataItem, serviceItem ) => sync.InsertUpdateAssetDocument( credentials.GetWebserviceCredentials(), serviceItem ),
						 response => response.Inserted,
						 response => response.Credentials.GetSynchronisationCredentials(),
						 "AssetDocument",
						 host,
						 uploadedTables,
						 preLoopActionAsync: async list =>
							{
								// Walks the AssetDocument list handed to the pre-loop action and
								// compares each row's Modified with the Modified of its asset.
								foreach ( AssetDocument dataItem in list )
								{
									// The asset is looked up by AssetID; the result is
									// dereferenced straight away, so every uploaded AssetDocument
									// is expected to have its asset stored locally.
									var asset = await assetRepository.FindAsync( dataItem.AssetID );

									// When the two Modified values match, the asset is left
									// untouched. For example, an asset with Modified 500 and a
									// document row with Modified 500 is skipped, while a row with
									// Modified 620 causes the asset's Modified to be reset to 0.
									if ( asset.Modified == dataItem.Modified )
									{
										continue;
									}
									else
									{
										//Force download
										asset.Modified = 0;
										// The asset is written back, so the zeroed Modified value
										// is stored locally before the AssetDocument rows are
										// uploaded.
										await assetRepository.InsertOrUpdateAsync( asset );
									}
								}
							} );
			if ( !result.Success ) return result;

			AddSyncProgressStepAndPublish( syncProgress, 1 );

			//Insert/Update JobDocument
			result = await UploadTable<JobDocument, SynchronisationWS.JobDocument, SynchronisationWS.InsertUpdateResponseOfJobDocument>( thisTask,
						 credentials,
						 jobDocumentRepository,
						 ( dataItem, serviceItem ) => sync.InsertUpdateJobDocument( credentials.GetWebserviceCredentials(), serviceItem ),
						 response => response.Inserted,
						 response => response.Credentials.GetSynchronisationCredentials(),
						 "JobDocument",
						 host,
						 uploadedTables,
						 preLoopActionAsync: async list =>
							{
								// Same check as the asset pass, keyed by JobID. A job whose
								// Modified differs from the JobDocument's has its Modified set to
								// 0 and saved.
								foreach ( JobDocument dataItem in list )
								{
									// As in the asset pass, the job is dereferenced straight away,
									// so each JobDocument is expected to have its job stored
									// locally.
									var job = await jobRepository.FindAsync( dataItem.JobID );

									if ( job.Modified == dataItem.Modified )
									{
										continue;
									}

									// Only rows that did not hit the continue reach this point.
									// This has the same effect as the else branch in the asset
									// pass.
									job.Modified = 0;
									await jobRepository.InsertOrUpdateAsync( job );
								}
							} );
			if ( !result.Success ) return result;

			AddSyncProgressStepAndPublish( syncProgress, 1 );

			//Insert/Update InspectionDocument
			result = await UploadTable<InspectionDocument, SynchronisationWS.InspectionDocument, SynchronisationWS.InsertUpdateResponseOfInspectionDocument>( thisTask,
						 credentials,
						 inspectionDocumentRepository,
						 ( dataItem, serviceItem ) => sync.InsertUpdateInspectionDocument( credentials.GetWebserviceCredentials(), serviceItem ),
						 response => response.Inserted,
						 response => response.Credentials.GetSynchronisationCredentials(),
						 "InspectionDocument",
						 host,
						 uploadedTables,
						 preLoopActionAsync: async list =>
							{
								foreach ( InspectionDocument dataItem in list )
								{
									// Inspection lookup by InspectionID. As with assets and jobs,
									// the result is dereferenced with no null check.
									var inspection = await inspectionRepository.FindAsync( dataItem.InspectionID );

									if ( inspection.Modified == dataItem.Modified )
									{
										continue;
									}

									// A zero Modified is stored on any inspection whose value
									// differs from that of the InspectionDocument being uploaded.
									inspection.Modified = 0;
									await inspectionRepository.InsertOrUpdateAsync( inspection );
								}
							} );
			if ( !result.Success ) return result;

			AddSyncProgressStepAndPublish( syncProgress, 1 );

			// The returned task is not awaited, so this method reports success without waiting for
			// it. Its outcome has no effect on the UploadTableResult returned here.
			_documentService.UploadDocuments( host ).DoNotAwait();

			return new UploadTableResult { Success = true };
		}

		/// <summary>
		/// Uploads Setting and then SettingList, with one progress step after each. Unlike the
		/// other groups, it takes no repositories list and passes fullSyncService to both uploads.
		/// </summary>
		async Task<UploadTableResult> UploadSettings( SynchronisationWS.Synchronisation sync,
			TaskCancel thisTask,
			SynchronisationCredentials credentials,
			string host,
			SyncMessageProgress syncProgress,
			IFullSyncService fullSyncService,
			List<string> uploadedTables )
		{
			// Both repositories are resolved from the MvvmCross IoC provider, not taken from a
			// caller-supplied list.
			var settingRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<Setting>>();
			var settingListRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<SettingList>>();

			//Insert/Update Setting - needs to be first, SettingList depends on it
			var result = await UploadTable<Setting, SynchronisationWS.Setting, SynchronisationWS.InsertUpdateResponseOfSetting>( thisTask,
						 credentials,
						 settingRepository,
						 ( dataItem, serviceItem ) => sync.InsertUpdateSetting( credentials.GetWebserviceCredentials(), serviceItem ),
						 response => response.Inserted,
						 response => response.Credentials.GetSynchronisationCredentials(),
						 "Setting",
						 host,
						 uploadedTables,
						 new List<Func<int, SynchronisationWS.Setting, Task>>
						 {
							//update any SettingList's setting to have the new id
							(oldId, newData) => UpdateChildren(
								settingListRepository,
								"SettingList",
								string.Format( "SettingID={0}", oldId ),
								child => child.SettingID = newData.ID )
						 },
						 fullSyncService: fullSyncService );
			// A failed Setting upload stops the method before SettingList, whose SettingID values
			// are rewritten by the callback above to point at the IDs returned for their settings.
			if ( !result.Success ) return result;

			AddSyncProgressStepAndPublish( syncProgress, 1 );

			//Insert/Update SettingList
			result = await UploadTable<SettingList, SynchronisationWS.SettingList, SynchronisationWS.InsertUpdateResponseOfSettingList>( thisTask,
						 credentials,
						 settingListRepository,
						 ( dataItem, serviceItem ) => sync.InsertUpdateSettingList( credentials.GetWebserviceCredentials(), serviceItem ),
						 response => response.Inserted,
						 response => response.Credentials.GetSynchronisationCredentials(),
						 "SettingList",
						 host,
						 uploadedTables,
						 fullSyncService: fullSyncService );
			// Any failure in SettingList is returned after the Setting step has already been
			// published, so progress reflects only the completed table.
			if ( !result.Success ) return result;

			AddSyncProgressStepAndPublish( syncProgress, 1 );

			return new UploadTableResult { Success = true };
		}

		/// <summary>
		/// Uploads Timesheet and then TimesheetItem, with one progress step after each. The
		/// Timesheet callback selects the TimesheetItem rows whose TimesheetID equals the int
		/// argument and sets that field to the returned timesheet's ID. For example, items with
		/// TimesheetID=4 become 950 when timesheet 4 comes back as ID 950.
		/// </summary>
		async Task<UploadTableResult> UploadTimesheets( SynchronisationWS.Synchronisation sync,
			TaskCancel thisTask,
			SynchronisationCredentials credentials,
			string host,
			SyncMessageProgress syncProgress,
			IFullSyncService fullSyncService,
			List<IWritableRepositoryAsync> repositories,
			List<string> uploadedTables )
		{
			var capitalWorkRepository = GetWritableRepository<CapitalWork>( repositories );
			var capitalWorkTaskRepository = GetWritableRepository<CapitalWorkTask>( repositories );
			var inspectionRepository = GetWritableRepository<Inspection>( repositories );
			var jobRepository = GetWritableRepository<Job>( repositories );
			var timesheetRepository = GetWritableRepository<Timesheet>( repositories );
			var timesheetItemRepository = GetWritableRepository<TimesheetItem>( repositories );

			//Insert/Update Timesheet - needs to be first, TimesheetItem is a child of it
			var result = await UploadTable<Timesheet, SynchronisationWS.Timesheet, SynchronisationWS.InsertUpdateResponseOfTimesheet>( thisTask,
						 credentials,
						 timesheetRepository,
						 ( dataItem, serviceItem ) => sync.InsertUpdateTimesheet( credentials.GetWebserviceCredentials(), serviceItem ),
						 response => response.Inserted,
						 response => response.Credentials.GetSynchronisationCredentials(),
						 "Timesheet",
						 host,
						 uploadedTables,
						 new List<Func<int, SynchronisationWS.Timesheet, Task>>
						 {
							//update any TimesheetItem's timesheet to have the new id
							(oldId, newData) => UpdateChildren( timesheetItemRepository, "TimesheetItem", $"TimesheetID={oldId}", child => child.TimesheetID = newData.ID )
						 },
						 fullSyncService: fullSyncService );
			// Stopping here keeps TimesheetItem rows from being uploaded when their parent
			// timesheets have not all gone through successfully.
			if ( !result.Success ) return result;

			AddSyncProgressStepAndPublish( syncProgress, 1 );

			//Insert/Update TimesheetItem
			result = await UploadTable<TimesheetItem, SynchronisationWS.TimesheetItem, SynchronisationWS.InsertUpdateResponseOfTimesheetItem>( thisTask,
						 credentials,
						 timesheetItemRepository,
						 ( dataItem, serviceItem ) => sync.InsertUpdateTimesheetItem( credentials.GetWebserviceCredentials(), serviceItem ),
						 response => response.Inserted,
						 response => response.Credentials.GetSynchronisationCredentials(),
						 "TimesheetItem",
						 host,
						 uploadedTables,
						 fullSyncService: fullSyncService );
			if ( !result.Success ) return result;

			AddSyncProgressStepAndPublish( syncProgress, 1 );

			// Both timesheet tables succeeded, so a new success result is returned after two
			// progress steps have been published.
			return new UploadTableResult { Success = true };
		}
	}
}
