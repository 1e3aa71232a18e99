/*
 * Resolves the references held by records about to be uploaded: inspection statuses, inspection
 * tracking, jobs and custom module parents. Each CheckOrphans overload calls OrphanCheck once per
 * reference field. Each call passes lambdas that read and write the local ID, read the matching
 * unique ID, and look up the referenced entity by UniqueID in the given repository. The calls run
 * one after another and act on the passed lists in place. Two small helpers queue a pending
 * message for a job and forward a custom module parent to the web service.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Services;
using AutoMapper;
using System.IO.Abstractions;
using Xamarin.Essentials;
using Plugin.DownloadManager.Abstractions;
using Plugin.DownloadManager;
using System.Xml.Linq;
using NetTopologySuite.Geometries;
using System.Linq.Expressions;
using NetTopologySuite.Features;
using Plugin.SecureStorage;
using System.Xml;
using System.Xml.Serialization;
using NormeTix.Droid.Extensions;
using NormeTix.LocalModels;

namespace NormeTix.Droid.Services
{
	public partial class UploadSyncService : IUploadSyncService
	{
		/// <summary>
		/// Inspection statuses carry a single reference, to their inspection, so one check covers
		/// them.
		/// </summary>
		private async Task CheckOrphans(List<InspectionStatus_> inspectionStatusList, IWritableRepositoryAsync<Inspection> inspectionRepository)
        {
            await OrphanCheck(inspectionStatusList, iStatus => iStatus.InspectionID, (iStatus, inspectionId) => iStatus.InspectionID = inspectionId, iStatus => iStatus.InspectionUniqueID,
                                (iStatus, uniqueId) => inspectionRepository.FindAsync(i => i.UniqueID == uniqueId));
        }

		/// <summary>
		/// Inspection tracking entries carry the same single inspection reference as statuses.
		/// </summary>
		private async Task CheckOrphans(List<InspectionTracking> inspectionTrackingList, IWritableRepositoryAsync<Inspection> inspectionRepository)
        {
            await OrphanCheck(inspectionTrackingList, iTracking => iTracking.InspectionID, (iTracking, inspectionId) => iTracking.InspectionID = inspectionId, iTracking => iTracking.InspectionUniqueID,
                                (iTracking, uniqueId) => inspectionRepository.FindAsync(i => i.UniqueID == uniqueId));
        }

		/// <summary>
		/// Jobs are checked one field at a time, in a fixed sequence, with each check awaited
		/// before the next. Parent and linked jobs are both looked up in the job repository itself,
		/// because a job can refer to another job.
		/// </summary>
		private async Task CheckOrphans(List<Job> jobList, IWritableRepositoryAsync<InspectionAction> inspectionActionRepository, IWritableRepositoryAsync<Inspection> inspectionRepository,
				IWritableRepositoryAsync<NormeTix.Models.Point> pointRepository, IWritableRepositoryAsync<Job> jobRepository, IWritableRepositoryAsync<Asset> assetRepository,
				IWritableRepositoryAsync<ContractRoad> contractRoadRepository)
        {
            await OrphanCheck(jobList, j => j.InspectionActionID, (j, inspectionActionId) => j.InspectionActionID = inspectionActionId, j => j.InspectionActionUniqueID,
                                (j, uniqueId) => inspectionActionRepository.FindAsync(ia => ia.UniqueID == uniqueId));

            await OrphanCheck(jobList, j => j.InspectionID, (j, inspectionId) => j.InspectionID = inspectionId, j => j.InspectionUniqueID,
                                (j, uniqueId) => inspectionRepository.FindAsync(i => i.UniqueID == uniqueId));

            await OrphanCheck(jobList, j => j.PointID, (j, pointId) => j.PointID = pointId, j => j.PointUniqueID,
                                (j, uniqueId) => pointRepository.FindAsync(p => p.UniqueID == uniqueId));

            await OrphanCheck(jobList, j => j.ParentJobID, (j, parentJobId) => j.ParentJobID = parentJobId, j => j.ParentJobUniqueID,
                                (j, uniqueId) => jobRepository.FindAsync(j => j.UniqueID == uniqueId));

            await OrphanCheck(jobList, j => j.LinkedJobID, (j, linkedJobId) => j.LinkedJobID = linkedJobId, j => j.LinkedJobUniqueID,
                                (j, uniqueId) => jobRepository.FindAsync(j => j.UniqueID == uniqueId));

            await OrphanCheck(jobList, j => j.AssetID, (j, assetId) => j.AssetID = assetId, j => j.AssetUniqueID,
                                (j, uniqueId) => assetRepository.FindAsync(a => a.UniqueID == uniqueId));

            await OrphanCheck(jobList, j => j.ContractRoadID, (j, contractRoadId) => j.ContractRoadID = contractRoadId, j => j.ContractRoadUniqueID,
                                (j, uniqueId) => contractRoadRepository.FindAsync(a => a.UniqueID == uniqueId));

            // Runs after all the checks, so the inspection check above has already run. Any job
            // whose InspectionID is still below zero, such as -3, is dropped from the list, while
            // 0 or 42 stay. No other field causes removal.
            jobList.RemoveAll(job => job.InspectionID < 0);
		}

		/// <summary>
		/// Tags the message as "Job" and pairs the local oldId with the ID, contract, status and
		/// modified time the server returned in newData.
		/// </summary>
		private Task AddJobPendingMessage(int oldId, SynchronisationWS.Job newData, List<IWritableRepositoryAsync> repositories)
		{
			return AddPendingMessage("Job", oldId, newData.ID, newData.ContractID, newData.Status, newData.Modified, repositories);
		}

		private SynchronisationWS.InsertUpdateResponseOfCustomModuleParent InsertUpdateCustomModuleParent(SynchronisationWS.Synchronisation sync, SynchronisationCredentials credentials,
				CustomModuleParent dataItem, SynchronisationWS.CustomModuleParent serviceItem)
		{
			// Only serviceItem is sent. The stored credentials are first converted to the web
			// service form, and the call is synchronous.
			return sync.InsertUpdateCustomModuleParent(credentials.GetWebserviceCredentials(), serviceItem);
		}

		/// <summary>
		/// Custom module parents are checked against inspections twice, once for InspectionID and
		/// once for ParentInspectionID, then against jobs and capital works. Unlike the job list,
		/// nothing is removed afterwards.
		/// </summary>
		private async Task CheckOrphans(List<CustomModuleParent> list, IWritableRepositoryAsync<Inspection> inspectionRepository, IWritableRepositoryAsync<Job> jobRepository,
				IWritableRepositoryAsync<CapitalWork> capitalWorkRepository)
		{
			await OrphanCheck(list, cmp => cmp.InspectionID, (cmp, inspectionId) => cmp.InspectionID = inspectionId, cmp => cmp.InspectionUniqueID,
								(cmp, uniqueId) => inspectionRepository.FindAsync(i => i.UniqueID == uniqueId));

			await OrphanCheck(list, cmp => cmp.JobID, (cmp, jobId) => cmp.JobID = jobId, cmp => cmp.JobUniqueID,
								(cmp, uniqueId) => jobRepository.FindAsync(i => i.UniqueID == uniqueId));

			await OrphanCheck(list, cmp => cmp.ParentInspectionID, (cmp, inspectionId) => cmp.ParentInspectionID = inspectionId, cmp => cmp.ParentInspectionUniqueID,
								(cmp, uniqueId) => inspectionRepository.FindAsync(i => i.UniqueID == uniqueId));

			await OrphanCheck(list, cmp => cmp.CapitalWorkID, (cmp, capitalWorkId) => cmp.CapitalWorkID = capitalWorkId, cmp => cmp.CapitalWorkUniqueID,
								(cmp, uniqueId) => capitalWorkRepository.FindAsync(i => i.UniqueID == uniqueId));
		}
	}
}
