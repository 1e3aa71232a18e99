/*
 * Wraps a generated synchronisation web service client for one full sync session and applies local
 * side effects after synced records are written. SyncSession holds the client, the credentials and
 * a link back to the owning FullSyncService. Each GetModified method forwards its
 * ModifiedParameters to the client call of the same name, builds the webservice credentials anew
 * for every request, and returns the response synchronously. The PostAction methods take the local
 * model and its matching service model and update files, caches, app settings or document
 * downloads through the owner's services. PhotoUrlsRequest turns the client's event-based photo
 * URL completion into a task that can be awaited.
 */
using System;
using System.Buffers;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Droid;
using NormeTix.Droid.Extensions;
using NormeTix.Droid.SynchronisationWS;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;
using NormeTix.Settings;
using MvvmCross;
using SQLite;
using WS = NormeTix.Droid.SynchronisationWS;
using Photo = NormeTix.Models.Photo;
using Road = NormeTix.Models.Road;
using Setting = NormeTix.Models.Setting;
using Document = NormeTix.Models.Document;

namespace NormeTix.Droid.Services
{
		public partial class FullSyncService : IFullSyncService
			{
				/// <summary>
				/// The table being downloaded now; DownloadTable sets it.
				/// </summary>
				private SyncSession _session;

				private sealed partial class SyncSession
				{
				/// <summary>
				/// Client behind every GetModified wrapper. It must be set before the first wrapper
				/// call, because a null value makes each wrapper throw a NullReferenceException.
				/// </summary>
				internal Synchronisation sync;
				/// <summary>
				/// GetWebserviceCredentials is called once per request rather than cached, so each
				/// call sends whatever this object returns at that moment.
				/// </summary>
				internal SynchronisationCredentials credentials;
				/// <summary>
				/// Outer service whose file, cache, log and cloud services the post-actions use.
				/// Because SyncSession is nested, it can read the outer service's private members.
				/// It must be set before any post-action runs.
				/// </summary>
				internal FullSyncService owner;
				internal ModifiedParametersWithInfo parameters;
				internal string host;
				internal TaskCancel thisTask;
				internal bool serverAlwaysWinsConflict;
				internal int? downloaded;

				/// <summary>
				/// Every wrapper has the same shape: the credentials come first, then the caller's
				/// parameters unchanged, and the client's response is returned as received. Any
				/// exception thrown by the client call reaches the caller of the wrapper.
				/// </summary>
				internal GetModifiedResponseOfInspection GetModifiedInspections(ModifiedParameters modParams) { return sync.GetModifiedInspections(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfInspectionAction GetModifiedInspectionActions(ModifiedParameters modParams) { return sync.GetModifiedInspectionActions(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfInspectionActionReferenceItem GetModifiedInspectionActionReferenceItems(ModifiedParameters modParams) { return sync.GetModifiedInspectionActionReferenceItems(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfInspectionDocument GetModifiedInspectionDocuments(ModifiedParameters modParams) { return sync.GetModifiedInspectionDocuments(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfInspectionGroup GetModifiedInspectionGroups(ModifiedParameters modParams) { return sync.GetModifiedInspectionGroups(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfInspectionRoute GetModifiedInspectionRoutes(ModifiedParameters modParams) { return sync.GetModifiedInspectionRoutes(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfInspectionRouteRoad GetModifiedInspectionRouteRoads(ModifiedParameters modParams) { return sync.GetModifiedInspectionRouteRoads(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfInspectionRouteRoadInspectionType GetModifiedInspectionRouteRoadInspectionTypes(ModifiedParameters modParams) { return sync.GetModifiedInspectionRouteRoadInspectionTypes(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfInspectionStatus GetModifiedInspectionStatuses(ModifiedParameters modParams) { return sync.GetModifiedInspectionStatuses(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfInspectionTask GetModifiedInspectionTasks(ModifiedParameters modParams) { return sync.GetModifiedInspectionTasks(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfInspectionTaskLog GetModifiedInspectionTaskLogs(ModifiedParameters modParams) { return sync.GetModifiedInspectionTaskLogs(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfInspectionTracking GetModifiedInspectionTracking(ModifiedParameters modParams) { return sync.GetModifiedInspectionTracking(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfInspectionType GetModifiedInspectionTypes(ModifiedParameters modParams) { return sync.GetModifiedInspectionTypes(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfInspectionTypeLink GetModifiedInspectionTypeLink(ModifiedParameters modParams) { return sync.GetModifiedInspectionTypeLink(credentials.GetWebserviceCredentials(), modParams); }
				
				internal GetModifiedResponseOfIntervention GetModifiedInterventions(ModifiedParameters modParams) { return sync.GetModifiedInterventions(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfInterventionAssetType GetModifiedInterventionAssetTypes(ModifiedParameters modParams) { return sync.GetModifiedInterventionAssetTypes(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfInterventionChild GetModifiedInterventionChilds(ModifiedParameters modParams) { return sync.GetModifiedInterventionChilds(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfJob GetModifiedJobs(ModifiedParameters modParams) { return sync.GetModifiedJobs(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfJobAsset GetModifiedJobAssets(ModifiedParameters modParams) { return sync.GetModifiedJobAssets(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfJobComment GetModifiedJobComments(ModifiedParameters modParams) { return sync.GetModifiedJobComments(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfJobLog GetModifiedJobLogs(ModifiedParameters modParams) { return sync.GetModifiedJobLogs(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfJobTaskLog GetModifiedJobTaskLogs(ModifiedParameters modParams) { return sync.GetModifiedJobTaskLogs(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfJobType GetModifiedJobTypes(ModifiedParameters modParams) { return sync.GetModifiedJobTypes(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfJobAction GetModifiedJobActions(ModifiedParameters modParams) { return sync.GetModifiedJobActions(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfJobActionReferenceItem GetModifiedJobActionReferenceItems(ModifiedParameters modParams) { return sync.GetModifiedJobActionReferenceItems(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfJobDocument GetModifiedJobDocuments(ModifiedParameters modParams) { return sync.GetModifiedJobDocuments(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfMarker GetModifiedMarkers(ModifiedParameters modParams) { return sync.GetModifiedMarkers(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfNotification GetModifiedNotifications(ModifiedParameters modParams) { return sync.GetModifiedNotifications(credentials.GetWebserviceCredentials(), modParams); }
				/// <summary>
				/// Photo records arrive without thumbnail data. The post-action below deals with
				/// the local image files and the location column.
				/// </summary>
				internal GetModifiedResponseOfPhoto GetModifiedPhotosWithoutThumbnails(ModifiedParameters modParams) { return sync.GetModifiedPhotosWithoutThumbnails(credentials.GetWebserviceCredentials(), modParams); }
				/// <summary>
				/// Runs after one photo record is synced. A photo attached to the current user's
				/// own SystemUser row is downloaded again and set as the dashboard profile picture.
				/// Any other photo has its cached files removed.
				/// </summary>
				internal void PostActionOnModifiedPhotoSyncCompletion(Photo dataItem, WS.Photo serviceItem)
				{
					// Both conditions are needed: a SystemUser photo that belongs to another user
					// takes the else branch and loses its cached files.
					if (serviceItem.SourceTableName == "SystemUser" && serviceItem.SourceTableID == App.UserID)
					{
						var photoService = Mvx.IoCProvider.Resolve<NormeTix.Services.IPhotoService>();
						var imageService = Mvx.IoCProvider.Resolve<NormeTix.Services.IImageService>();
						photoService.DownloadPhoto(dataItem, null, null);
						App.Locator.DashboardViewModel.SetProfilePicturePath(dataItem);
					}
					else
					{
						// Cached files are named from the local _id and the extension. For
						// example, _id 42 with ".jpg" gives "42.jpg" in both the thumbnail and the
						// full-size folders. File.Delete does nothing when the file is missing, so
						// a photo that was never cached causes no error here.
						File.Delete(owner._fileService.GetImagePath(ImageType.Thumbnails, string.Format("{0}{1}", dataItem._id, dataItem.FileExtension)));
						File.Delete(owner._fileService.GetImagePath(ImageType.FullSize, string.Format("{0}{1}", dataItem._id, dataItem.FileExtension)));
					}

					// Location is written with a raw SQL statement so the database's GeomFromText
					// function can turn the text into a geometry value. When the service sends no
					// location, the column is left as it is.
					if (serviceItem.Location != null)
					{
						var _repository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<Photo>>();
						// Single quotes are doubled so the text stays one SQL string literal. For
						// example, O'Brien becomes O''Brien. The update is waited for before this
						// method returns.
						_repository.ExecuteCommandAsync(
							string.Format("update Photo set Location=GeomFromText('{0}') where _id={1}", Convert.ToString(serviceItem.Location).Replace("'", "''"), dataItem._id)).GetAwaiter().GetResult();
					}
				}
				internal GetModifiedResponseOfPlanner GetModifiedPlanners(ModifiedParameters modParams) { return sync.GetModifiedPlanners(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfPoint GetModifiedPoints(ModifiedParameters modParams) { return sync.GetModifiedPoints(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfPointType GetModifiedPointTypes(ModifiedParameters modParams) { return sync.GetModifiedPointTypes(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfPublicHoliday GetModifiedPublicHolidays(ModifiedParameters modParams) { return sync.GetModifiedPublicHolidays(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfPublicHolidayContract GetModifiedPublicHolidayContracts(ModifiedParameters modParams) { return sync.GetModifiedPublicHolidayContracts(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfRamp GetModifiedRamps(ModifiedParameters modParams) { return sync.GetModifiedRamps(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfReference GetModifiedReferences(ModifiedParameters modParams) { return sync.GetModifiedReferences(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfReferenceItem GetModifiedReferenceItems(ModifiedParameters modParams) { return sync.GetModifiedReferenceItems(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfRegion GetModifiedRegions(ModifiedParameters modParams) { return sync.GetModifiedRegions(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfResponse GetModifiedResponses(ModifiedParameters modParams) { return sync.GetModifiedResponses(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfRoad GetModifiedRoads(ModifiedParameters modParams) { return sync.GetModifiedRoads(credentials.GetWebserviceCredentials(), modParams); }
				/// <summary>
				/// Clears cached Road entries keyed by the server's UniqueID, passed as a string or
				/// null when absent, and by its ID. Later lookups then read the freshly synced row
				/// rather than the earlier cached one.
				/// </summary>
				internal void PostActionOnModifiedRoadSyncCompletion(Road local, WS.Road server)
				{
					owner._cacheService.ClearForUniqueIdAndId<Road>(server.UniqueID?.ToString(), server.ID);
				}
				internal GetModifiedResponseOfRoadClass GetModifiedRoadClasses(ModifiedParameters modParams) { return sync.GetModifiedRoadClasses(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfRoadCarriageway GetModifiedRoadCarriageways(ModifiedParameters modParams) { return sync.GetModifiedRoadCarriageways(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfSetting GetModifiedSettings(ModifiedParameters modParams) { return sync.GetModifiedSettings(credentials.GetWebserviceCredentials(), modParams); }
				/// <summary>
				/// Applies selected server settings to the running app as they sync. Only the five
				/// names below are acted on; any other setting name is stored but has no effect
				/// here.
				/// </summary>
				internal void PostActionOnModifiedSettingSyncCompletion(Setting dataItem, WS.Setting serviceItem)
				{
					switch (serviceItem.Name)
					{
						case "Log Level":
							// An unparsable value keeps the current level. For example, "3" sets
							// the level to 3, while "abc" or null leaves App.LogLevel unchanged.
							var logLevel = int.TryParse(serviceItem.Value, out int logLevelParsed) ? logLevelParsed : App.LogLevel;
							App.LogLevel = logLevel;
							break;

						case "Log Keys":
							// The value is handed over as received, including null.
							owner._logService.SetKeywords(serviceItem.Value);
							break;

						case "Crash Reporting Action Depth":
							var crashReportingService = Mvx.IoCProvider.Resolve<ICrashReportingService>();
							// Same fallback as the log level: text that does not parse as an
							// integer keeps the current number of recorded actions.
							var n = int.TryParse(serviceItem.Value, out int nParsed) ? nParsed : crashReportingService.NumberOfActionsToRecord;
							crashReportingService.NumberOfActionsToRecord = n;
							break;

						case "Crash Reporting Verbose Keywords":
							var crashReportingVerboseLogging = Mvx.IoCProvider.Resolve<ICrashReportingService>();
							// A null value becomes an empty string before it reaches the crash
							// reporting service.
							crashReportingVerboseLogging.SetVerboseKeywords(serviceItem.Value ?? "");
							break;

						// The role value itself is not read. Any synced RoleID record resets both
						// separate-from-role flags to false.
						case "RoleID":
							var settingsService = Mvx.IoCProvider.Resolve<ISettingsService>();
							settingsService.ShowJobsAssignedToUserIDSeparateFromRole = false;
							settingsService.InspectionAssignedUserIdSeparateFromRole = false;
							break;
					}
				}

				internal GetModifiedResponseOfSettingList GetModifiedSettingLists(ModifiedParameters modParams) { return sync.GetModifiedSettingLists(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfSpecification GetModifiedSpecifications(ModifiedParameters modParams) { return sync.GetModifiedSpecifications(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfSystemUser GetModifiedSystemUsers(ModifiedParameters modParams) { return sync.GetModifiedSystemUsers(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfSystemUserContract GetModifiedSystemUserContracts(ModifiedParameters modParams) { return sync.GetModifiedSystemUserContracts(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfSystemUserCouncil GetModifiedSystemUserCouncils(ModifiedParameters modParams) { return sync.GetModifiedSystemUserCouncils(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfTerminology GetModifiedTerminologies(ModifiedParameters modParams) { return sync.GetModifiedTerminologies(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfTimesheet GetModifiedTimesheets(ModifiedParameters modParams) { return sync.GetModifiedTimesheets(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfTimesheetType GetModifiedTimesheetTypes(ModifiedParameters modParams) { return sync.GetModifiedTimesheetTypes(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfTimesheetItem GetModifiedTimesheetItems(ModifiedParameters modParams) { return sync.GetModifiedTimesheetItems(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfUnit GetModifiedUnits(ModifiedParameters modParams) { return sync.GetModifiedUnits(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfWorkflow GetModifiedWorkflows(ModifiedParameters modParams) { return sync.GetModifiedWorkflows(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfWorkflowDefault GetModifiedWorkflowDefaults(ModifiedParameters modParams) { return sync.GetModifiedWorkflowDefaults(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfWorkflowItem GetModifiedWorkflowItems(ModifiedParameters modParams) { return sync.GetModifiedWorkflowItems(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfWorkflowItemDefaultMovement GetModifiedWorkflowItemDefaultMovements(ModifiedParameters modParams) { return sync.GetModifiedWorkflowItemDefaultMovements(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfWorkflowItemHistory GetModifiedWorkflowItemHistories(ModifiedParameters modParams) { return sync.GetModifiedWorkflowItemHistories(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfWorkflowItemMovement GetModifiedWorkflowItemMovements(ModifiedParameters modParams) { return sync.GetModifiedWorkflowItemMovements(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfCustomModuleLink GetModifiedCustomModuleLink(ModifiedParameters modParams) { return sync.GetModifiedCustomModuleLink(credentials.GetWebserviceCredentials(), modParams); }
				internal GetModifiedResponseOfCustomModuleParent GetModifiedCustomModuleParent(ModifiedParameters modParams) { return sync.GetModifiedCustomModuleParent(credentials.GetWebserviceCredentials(), modParams); }

		/// <summary>
		/// Because the method is async void, its caller gets control back at the first await and
		/// cannot wait for the download decision that follows.
		/// </summary>
		internal async void PostActionOnModifiedDocumentSyncCompletion(Document local, WS.Document remote)
		{
			// These two fields are cleared on the local item before anything is awaited, so they
			// are already reset when the caller regains control.
			local.RemoteHash = null;
			local.LocalFileStatus = null;
			var settingsService = Mvx.IoCProvider.Resolve<ISettingsService>();
			var autoDownload = settingsService.DownloadDocumentsAutomatically;
			// An unknown remote size becomes ulong.MaxValue, which fails the size check below.
			// Such a document is therefore never downloaded automatically, and its local files are
			// deleted.
			var size = await owner._cloudService.GetRemoteSize(local, owner.LastUsedHost) ?? ulong.MaxValue;
			var sizeCap = await owner._cloudService.GetMaximumSizeForAutomaticDownload();


			// Both conditions must hold. For example, with a size of 2,000,000 bytes, a cap of
			// 5,000,000 and auto-download on, the document is fetched; with auto-download off, or
			// a size of 6,000,000, the else branch deletes the local copies.
			if (size <= (ulong)sizeCap && autoDownload)
			{
				// DoNotAwait starts the download without waiting for it, so this method ends
				// before the file arrives.
				owner._cloudService
					.DownloadFromCloud(NormeTix.Services.DocumentType.Document, remote.ID, owner.LastUsedHost)
					.DoNotAwait();
			}
			else
			{
				// deleting downloaded documents
				owner._fileService.DeleteDocument(DocumentFolder.Document, owner._cloudService.GetFileName(local));
				// All three folders use the same file name from GetFileName(local), so the
				// document, its thumbnail and any pending upload copy are removed together.
				owner._fileService.DeleteDocument(DocumentFolder.Thumbnail, owner._cloudService.GetFileName(local));
				owner._fileService.DeleteDocument(DocumentFolder.Upload, owner._cloudService.GetFileName(local));
			}
		}
				}

		/// <summary>
		/// Pairs a TaskCompletionSource with the client whose completion event it listens to. This
		/// lets the handler both complete the task and detach itself.
		/// </summary>
		private sealed class PhotoUrlsRequest
		{
			/// <summary>
			/// Task source whose Task is the one the requester awaits; it is completed from the
			/// event handler.
			/// </summary>
			public TaskCompletionSource<WS.Photo[]> tcs;
			/// <summary>
			/// Kept so the handler can unsubscribe from this client's event once it has fired.
			/// </summary>
			public Synchronisation sync;

			internal void OnGetPhotosWithURLsForIDsCompleted(object sender, GetPhotosWithURLsForIDsCompletedEventArgs e)
			{
				// The result is passed as a lambda, so e.Result is read only if TransferCompletion
				// asks for it. The second lambda supplies the cleanup step.
				TransferCompletion<WS.Photo[]>(tcs, e, () => e.Result, () =>
				{
					// Detaching stops this handler from also receiving completions of later photo
					// URL requests made on the same client, and lets this request object be
					// released.
					sync.GetPhotosWithURLsForIDsCompleted -= OnGetPhotosWithURLsForIDsCompleted;
				});
			}
		}
			}
}
