/*
 * Downloads server tables into the local repositories page by page and keeps each page size suited
 * to how fast the device handles it. DownloadAndWriteRecursive fetches a page, refreshes tokens,
 * writes each item unless the device copy wins a conflict, then calls itself with the next page. A
 * shared ModifiedParametersWithInfo object carries the paging cursor and the page size between
 * those calls. The Get*TableList helpers build one such parameter set per table name. Separate
 * helpers resume syncing when connectivity returns and turn the event-based photo web call into an
 * awaitable Task.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NormeTix.Data.DataServices.Councils;
using NormeTix.Data.Repository;
using NormeTix.Droid.Extensions;
using NormeTix.Droid.SynchronisationWS;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;
using AutoMapper;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Url = NormeTix.WebServices.Url;
using Plugin.CurrentActivity;
using Plugin.SecureStorage;
using Android.Util;
using NormeTix.Extras;

namespace NormeTix.Droid.Services
{
    /// <summary>
    /// Service to handle full syncing of server to device, intend to separate sync service to do so.
    /// </summary>
    public partial class FullSyncService : IFullSyncService
    {
        private async Task<int?> DownloadAndWriteRecursive<TData, TService, TResponse>(SynchronisationCredentials credentials, ModifiedParametersWithInfo modifiedParameters, Func<ModifiedParameters, TResponse> webService, Func<TResponse, TService[]> getListFromResponse, Func<TResponse, Credentials> getCredentialsFromResponse, IWritableRepositoryAsync<TData> repository, string host, TaskCancel thisTask, Action<TData, TService> itemProcessing = null, bool setModified = true, bool serverAlwaysWinsConflict = false)
			where TData : class, ITable, new()
			where TService : BaseDataObject
		{
			// Copies the paging fields into a plain ModifiedParameters for the web call; TableName
			// is not copied. The caller's object stays free to be changed for the next page.
			var mappedParams = new ModifiedParameters
			{
				ContractIDs = modifiedParameters.ContractIDs,
				CouncilIDs = modifiedParameters.CouncilIDs,
				FromID = modifiedParameters.FromID,
				MaximumReturnCount = modifiedParameters.MaximumReturnCount,
				ModifiedSince = modifiedParameters.ModifiedSince,
				NotModifiedBy = modifiedParameters.NotModifiedBy,
				FieldValues = modifiedParameters.FieldValues
			};

			// Timing starts before the web call, so the duration used to resize the next page
			// includes the network round trip as well as the local writes.
			var processingStart = DateTime.UtcNow;

			var webServiceResult = webService(mappedParams);
			var serviceItems = getListFromResponse.Invoke(webServiceResult);
			// Tokens are refreshed before any item is written, so the caller's credentials are
			// current even if this page later fails or is cancelled.
			UpdateTokensIfNeeded(credentials, getCredentialsFromResponse.Invoke(webServiceResult).GetSynchronisationCredentials());

			// Write
			foreach (var serverItem in serviceItems)
			{
				// Cancellation is checked before each item and again after its processing. Null is
				// returned, and every caller up the recursion passes that null on.
				if (thisTask?.Cancelled ?? false)
				{
					ClearSyncFlags(thisTask);
					return null;
				}

				// Items with no local row skip the conflict check and are always written.
				var dataItem = await repository.FindAsync(serverItem.ID);

				// Helps ensure server wins conflict. Required for Download service, does not harm small normal syncs.
				if (dataItem != null &&
				    !serverAlwaysWinsConflict &&
				    await CheckForConflict(modifiedParameters.TableName, serverItem, dataItem, host))
				{
					// The device copy won, so the server item is neither written nor announced,
					// and its last-sync point is not recorded.
					continue;
				}

				dataItem = Mapper.Map<TData>(serverItem);

				// We want to treat these downloaded items as device modified, so set modified to now.
				var currentTimeMs = TimeUtility.UnixTime;
				// When setModified is true the row carries the device time rather than the
				// server's Modified value.
				if (setModified)
				{
					dataItem.Modified = currentTimeMs;
				}

				if (dataItem is ITableUploadable withUploadable)
				{
					withUploadable.LastSync = currentTimeMs;
				}

				// A result of 0 is treated as a failed write. The whole download stops with null,
				// and items already written stay in place.
				var insertOrUpdateResult = await repository.InsertOrUpdateAsync(dataItem, false);
				if (insertOrUpdateResult == 0)
				{
					await _logService.AddServerAndLocalLog(LogLevel.Critical, ServerLogErrorName, $"Error writing downloaded {modifiedParameters.TableName}", host, true);

					return null;
				}

				// The optional per-item hook runs on the thread pool and is awaited, so it
				// finishes before the cancellation check and the message that follow.
				await Task.Run(() => { itemProcessing?.Invoke(dataItem, serverItem); });

				if (thisTask?.Cancelled ?? false)
				{
					ClearSyncFlags(thisTask);

					return null;
				}

				_messenger.Publish(new SyncMessage(this)
				{
					SyncMessageType = SyncMessage.MessageType.RecordDownloaded,
					RecordDownloadDetails = new SyncMessage.SyncRecordDownload
					{
						Item = dataItem
					}
				});

				// Each written item with a Modified value becomes the table's last-sync point,
				// recorded item by item rather than once per page.
				if (serverItem.Modified != null)
				{
					await _syncService.SetLastSync(modifiedParameters.TableName, serverItem.Modified.Value.ToLong(), serverItem.ID);
				}
			}

			var processingDuration = (DateTime.UtcNow - processingStart).TotalSeconds;

			// The requested size is saved before it is resized, because a full page is detected by
			// comparing against the size actually asked for.
			var maxReturnCountForThisCall = modifiedParameters.MaximumReturnCount;

			// Under 5 seconds the next page grows tenfold, and over 20 seconds it halves; it is
			// then clamped to 50..100000. Example: 500 in 3s gives 5000; 80 in 25s gives 40,
			// raised to 50; 20000 in 2s gives 200000, cut to 100000.
			if (processingDuration < 5)
			{
				modifiedParameters.MaximumReturnCount *= 10;
			}
			else if (processingDuration > 20)
			{
				modifiedParameters.MaximumReturnCount /= 2;
			}

			if (modifiedParameters.MaximumReturnCount < 50)
			{
				modifiedParameters.MaximumReturnCount = 50;
			}

			if (modifiedParameters.MaximumReturnCount > 100000)
			{
				modifiedParameters.MaximumReturnCount = 100000;
			}

			await _logService.AddServerLog(LogLevel.Info, ServerLogName, $"Downloaded {serviceItems.Length} from {modifiedParameters.TableName}", host, true, credentials);
			// A page exactly as large as requested may have more behind it. The next request
			// starts from the last item's ID and Modified time, using UtcNow if that Modified is
			// null.
			if (serviceItems.Count() == maxReturnCountForThisCall)
			{
				modifiedParameters.FromID = serviceItems[serviceItems.Length - 1].ID;
				modifiedParameters.ModifiedSince = serviceItems[serviceItems.Length - 1].Modified ?? DateTime.UtcNow;
				var thisCount = serviceItems.Count();
				var recursiveCount = await DownloadAndWriteRecursive(credentials, modifiedParameters, webService, getListFromResponse, getCredentialsFromResponse, repository, host, thisTask, itemProcessing, setModified, serverAlwaysWinsConflict);
				// Counts add up through the recursion. Example: a full page of 500, then 1200 of a
				// 5000 request, returns 1700. A null from any deeper page makes the whole result
				// null.
				return recursiveCount == null ? (int?) null : thisCount + recursiveCount.GetValueOrDefault();
			}

			return serviceItems.Count();
		}

		/// <summary>
		/// Returns true when the local row should be kept and the server item skipped, and logs
		/// each such case.
		/// </summary>
		private async Task<bool> CheckForConflict<TData, TService>(string tableName, TService serverItem, TData dataItem, string host)
			where TData : class, ITable, new()
			where TService : BaseDataObject
		{
			var conflicted = false;

			// For jobs, the device wins in two cases. One is a locally completed job edited since
			// its last sync while the server copy is not completed. The other is both copies
			// completed with the server's Modified earlier than the local one.
			if (serverItem is SynchronisationWS.Job job && dataItem is Models.Job modelJob)
			{
				if ((modelJob.Completed == 1 && modelJob.LastSync < modelJob.Modified && job.Completed != 1) ||
				    modelJob.Completed == 1 && job.Completed == 1 && job.Modified.ToLong() < modelJob.Modified)
				{
					conflicted = true;
				}
			}
			else
			{
				// For other tables the device wins only when both Modified values exist and the
				// server's, converted with ToLong, is earlier. If either value is missing, the
				// server copy is written.
				if (serverItem.Modified != null && dataItem.Modified != null &&
				    serverItem.Modified.ToLong() < dataItem.Modified)
				{
					conflicted = true;
				}
			}

			if (conflicted)
			{
				await _logService.AddServerAndLocalLog(LogLevel.Info, ServerLogName, $"Download conflict, {tableName} ID: {dataItem._id}, device wins conflict", host, true);
			}

			return conflicted;
		}

		/// <summary>
		/// Writes each changed token to secure storage and to the shared credentials object,
		/// keeping both in step. Unchanged tokens cause no writes.
		/// </summary>
		private void UpdateTokensIfNeeded(SynchronisationCredentials credentials, SynchronisationCredentials updatedCredentials)
		{
			if (updatedCredentials.RefreshToken != credentials.RefreshToken)
			{
				CrossSecureStorage.Current.SetValue("RefreshToken", updatedCredentials.RefreshToken);
				credentials.RefreshToken = updatedCredentials.RefreshToken;
			}

			if (updatedCredentials.AccessToken != credentials.AccessToken)
			{
				CrossSecureStorage.Current.SetValue("AccessToken", updatedCredentials.AccessToken);
				credentials.AccessToken = updatedCredentials.AccessToken;
			}
		}

		/// <summary>
		/// Adds the table name to the paging parameters. It is used for logging, conflict messages
		/// and last-sync records, and is not sent to the web service.
		/// </summary>
		private class ModifiedParametersWithInfo : ModifiedParameters
		{
			public string TableName { get; set; }
		}

		/// <summary>
		/// Builds the parameters one table at a time, awaiting each, so the result order matches
		/// tableNames. Duplicate names give duplicate entries.
		/// </summary>
		private async Task<List<ModifiedParametersWithInfo>> GetModifiedParametersForTables(List<string> tableNames, IEnumerable<int> contractIds, IEnumerable<int> councilIds)
		{
			var result = new List<ModifiedParametersWithInfo>();
			foreach (var table in tableNames)
			{
				result.Add(await GetModifiedParametersWithInfo(table, contractIds, councilIds));
			}

			return result;
		}

		/// <summary>
		/// Some names here, such as SystemUser and CompanyContract, also appear in
		/// GetSystemTableList, and ACLGroupMembership also appears in GetAclTableList.
		/// </summary>
		private async Task<List<ModifiedParametersWithInfo>> GetCriticalTableList(IEnumerable<int> contractIds, IEnumerable<int> councilIds)
		{
			return await GetModifiedParametersForTables(new List<string>
			{
				"SystemUser",
				"ACLGroupMembership",
				"SystemUserContract",
				"SystemUserCouncil",
				"CompanyContract"
			}, contractIds, councilIds);
		}

		/// <summary>
		/// Job, inspection, capital-work, timesheet and document tables share one list and are
		/// built in the order written.
		/// </summary>
		private async Task<List<ModifiedParametersWithInfo>> GetJobsAndInspectionsTableList(IEnumerable<int> contractIds, IEnumerable<int> councilIds)
		{
			return await GetModifiedParametersForTables(new List<string>
			{
				"JobAction",
				"JobActionReferenceItem",
				"JobAsset",
				"Job",
				"JobComment",
				"JobLog",
				"Flag",
				"InspectionStatus",
				"InspectionAction",
				"InspectionActionReferenceItem",
				"Inspection",
				"InspectionGroup",
				"InspectionTracking",
				"CapitalWork",
				"CapitalWorkFieldLog",
				"CapitalWorkAction",
				"CapitalWorkActionReferenceItem",
				"CapitalWorkTask",
				"CapitalWorkTaskFieldLog",
				"CapitalWorkTaskAction",
				"CapitalWorkTaskActionReferenceItem",
				"CompanyRate",
				"CompanyTimesheetType",
				"TimesheetType",
				"TimesheetItem",
				"Timesheet",
				"Document",
				"CapitalWorkDocument",
				"CapitalWorkTaskDocument",
				"ContractDocument",
				"JobDocument",
				"InspectionDocument",
				"JobTaskLog",
				"Photo",
				"CustomModuleLink",
				"CustomModuleParent"
			}, contractIds, councilIds);
		}

		/// <summary>
		/// Each list helper only chooses table names. The starting cursor and filters for each
		/// table come from GetModifiedParametersWithInfo.
		/// </summary>
		private async Task<List<ModifiedParametersWithInfo>> GetAclTableList(IEnumerable<int> contractIds, IEnumerable<int> councilIds)
		{
			return await GetModifiedParametersForTables(new List<string>
			{
				"ACLGroup",
				"ACLGroupMembership",
				"ACLItem",
				"ACLItemAction",
				"ACLItemActionCompany",
				"ACLItemActionPermission",
				"ACLItemActionPermissionCompany",
			}, contractIds, councilIds);
		}

		/// <summary>
		/// A single-table list, so callers can treat notifications like any other group.
		/// </summary>
		private async Task<List<ModifiedParametersWithInfo>> GetNotificationTableList(IEnumerable<int> contractIds, IEnumerable<int> councilIds)
		{
			return await GetModifiedParametersForTables(new List<string>
			{
				"Notification",
			}, contractIds, councilIds);
		}

		/// <summary>
		/// Inspection reference tables are kept apart from the inspection records in
		/// GetJobsAndInspectionsTableList.
		/// </summary>
		private async Task<List<ModifiedParametersWithInfo>> GetInspectionReferenceTableList(IEnumerable<int> contractIds, IEnumerable<int> councilIds)
		{
			return await GetModifiedParametersForTables(new List<string>
			{
				"InspectionTask",
				"InspectionType",
				"InspectionTypeLink",
				"InspectionRoute",
				"InspectionRouteRoad",
				"InspectionRouteRoadInspectionType",
				"ContractInspectionType",
				"InspectionTaskLog",
			}, contractIds, councilIds);
		}

		/// <summary>
		/// Council, road and asset tables, built in the order written.
		/// </summary>
		private async Task<List<ModifiedParametersWithInfo>> GetAssetsTableList(IEnumerable<int> contractIds, IEnumerable<int> councilIds)
		{
			return await GetModifiedParametersForTables(new List<string>
			{
				"Council",
				"CouncilRoad",
				"Point",
				"PointType",
				"Region",
				"Road",
				"RoadClass",
				"RoadCarriageway",
				"Classification",
				"Bridge",
				"Ramp",
				"Asset",
				"AssetDefinition",
				"Reference",
				"ReferenceItem",
				"AssetReferenceItem",
				"AssetType",
				"ContractAsset",
				"ContractAssetType",
				"AssetCriticality",
				"AssetCondition",
				"AssetGroup",
				"AssetRisk",
				"AssetTypeParent",
				"AssetClass",
				"AssetDocument",
				"AssetLocation",
				"AssetConditionalStyling",
				"AssetHierarchy",
				"ContractAssetHierarchy",
				"AssetHierarchyLevel",
				"AssetHierarchyItem",
				"AssetHierarchyItemAsset"
			}, contractIds, councilIds);
		}

		/// <summary>
		/// Specification, intervention and job-type reference tables.
		/// </summary>
		private async Task<List<ModifiedParametersWithInfo>> GetSpecificationTableList(IEnumerable<int> contractIds, IEnumerable<int> councilIds)
		{
			return await GetModifiedParametersForTables(new List<string>
			{
				"Specification",
				"ActivityCategory",
				"Activity",
				"Intervention",
				"InterventionChild",
				"InterventionAssetType",
				"Response",
				"HazardResponse",
				"Unit",
				"JobType",
				"ContractJobType"
			}, contractIds, councilIds);
		}

		/// <summary>
		/// Company, contract, user and setting tables; several overlap with GetCriticalTableList.
		/// </summary>
		private async Task<List<ModifiedParametersWithInfo>> GetSystemTableList(IEnumerable<int> contractIds, IEnumerable<int> councilIds)
		{
			return await GetModifiedParametersForTables(new List<string>
			{
				"Company",
				"CompanyRelationship",
				"Contract",
				"ContractSetting",
				"CompanyContract",
				"ContractAdministrator",
				"ContractRoad",
				"ContractReference",
				"SystemUser",
				"SystemUserContract",
				"SystemUserCouncil",
				"Setting",
				"SettingList",
				"Client",
				"CapitalWorkType",
				"Marker",
				"Terminology",
				"CompanyTerminology",
				"PublicHoliday",
				"PublicHolidayContract",
				"CustomJobFilter",
				"ContractCustomJobFilter",
				"Planner"
			}, contractIds, councilIds);
		}

		/// <summary>
		/// Map layer tables, including the contract links.
		/// </summary>
		private async Task<List<ModifiedParametersWithInfo>> GetMapLayersTableList(IEnumerable<int> contractIds, IEnumerable<int> councilIds)
		{
			return await GetModifiedParametersForTables(new List<string>
			{
				"CustomMapLayer",
				"CustomMapLayerConditionalStyling",
				"ContractCustomMapLayer"
			}, contractIds, councilIds);
		}

		/// <summary>
		/// Workflow tables, including item history and movements.
		/// </summary>
		private async Task<List<ModifiedParametersWithInfo>> GetWorkflowTableList(IEnumerable<int> contractIds, IEnumerable<int> councilIds)
		{
			return await GetModifiedParametersForTables(new List<string>
			{
				"Workflow",
				"WorkflowDefault",
				"WorkflowItem",
				"WorkflowItemDefaultMovement",
				"WorkflowItemHistory",
				"WorkflowItemMovement"
			}, contractIds, councilIds);
		}

		/// <summary>
		/// Holds the contract and council IDs used to filter what the server returns.
		/// </summary>
		private class ContractCouncilIds
		{
			public IEnumerable<int> ContractIds { get; set; }
			public IEnumerable<int> CouncilIds { get; set; }

			/// <summary>
			/// Resolves the repositories from the MvvmCross container on each call and lets
			/// UserValues work out the council and contract IDs from locally stored user, company
			/// and council data.
			/// </summary>
			public static async Task<ContractCouncilIds> GetIds()
			{
				var councilService = Mvx.IoCProvider.Resolve<ICouncilService>();
				var companyContractRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<Models.CompanyContract>>();
				var systemUserRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<Models.SystemUser>>();
				var systemUserContractRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<Models.SystemUserContract>>();
				var systemUserCouncilRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<Models.SystemUserCouncil>>();

				return new ContractCouncilIds
				{
					CouncilIds = await UserValues.CouncilIds(systemUserRepository, councilService, systemUserCouncilRepository, companyContractRepository, systemUserContractRepository),
					ContractIds = await UserValues.ContractIds(companyContractRepository, systemUserRepository, systemUserContractRepository),
				};
			}
		}

		/// <summary>
		/// Restarts syncing only when a sync was stopped for lack of internet and the new state is
		/// full or constrained internet; other changes are ignored.
		/// </summary>
		private void Connectivity_ConnectivityChanged(object sender, Xamarin.Essentials.ConnectivityChangedEventArgs e)
		{
			if (SyncStoppedForNoInternet && new[] { Xamarin.Essentials.NetworkAccess.Internet, Xamarin.Essentials.NetworkAccess.ConstrainedInternet }.Contains(e.NetworkAccess))
			{
				Sync(true, true, null, true);
			}
		}

		/// <summary>
		/// Bridges the event-based web call to a Task. Cancelled, failed and successful events map
		/// to the three Try methods, so a repeated event cannot throw. getResult is only read on
		/// success.
		/// </summary>
		private static void TransferCompletion<T>(TaskCompletionSource<T> tcs, AsyncCompletedEventArgs e, Func<T> getResult, Action unregisterHandler)
		{
			if (e.Cancelled)
				tcs.TrySetCanceled();
			else if (e.Error != null)
				tcs.TrySetException(e.Error);
			else
				tcs.TrySetResult(getResult());

			// Unregistering happens after the task is completed, whatever the outcome.
			unregisterHandler?.Invoke();
		}

		/// <summary>
		/// Resolves the host first, because it is needed to build the sync endpoint URL.
		/// </summary>
		public async Task<List<Models.Photo>> GetPhotosWithURLs(List<int> photoIDs)
		{
			var credentials = GetCredentials();
			LastHost = await GetUrlAndHandleVersionInformation(credentials);
			var sync = new Synchronisation(Url.GetUrl(LastHost, Url.EndPoint.Sync))
			{
				Timeout = Constants.WebServiceTimeout
			};

			// The endpoint URI is only the task's AsyncState; the result comes from the completed
			// event.
			var tcs = new TaskCompletionSource<SynchronisationWS.Photo[]>(new Uri(sync.Url));
			// The handler is attached before the async call starts, so the completion cannot be
			// missed.
			sync.GetPhotosWithURLsForIDsCompleted += (s, e) => TransferCompletion(tcs, e, () => e.Result, null);
			sync.GetPhotosWithURLsForIDsAsync(credentials.GetWebserviceCredentials(), photoIDs.ToArray());
			var getPhotoResult = await tcs.Task;

			// A null server result gives an empty list rather than null.
			return getPhotoResult == null ? new List<Models.Photo>() : Mapper.Map<Models.Photo[]>(getPhotoResult).ToList();
		}
	}
}
