/*
 * Pushes locally changed job records to the synchronisation web service in a fixed order: job
 * actions, their reference items, job comments, job assets, then flags. Each table goes through
 * the shared UploadTable helper, and the first failed result is returned at once, so later tables
 * are not attempted in that call. Between tables the shared syncProgress object is advanced and
 * republished through the messenger. Job actions also get extra callbacks that advance progress,
 * move photos to the new record ID and log rows that are still unsynced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NormeTix.Data;
using NormeTix.Data.Repository;
using NormeTix.Droid.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;

namespace NormeTix.Droid.Services
{
	public partial class UploadSyncService : IUploadSyncService
	{
		/// <summary>
		/// The same repositories list, uploadedTables list and fullSyncService are shared by every
		/// table upload below. The inline progress blocks are skipped when syncProgress is null.
		/// </summary>
		private async Task<UploadTableResult> UploadSync(
			SynchronisationWS.Synchronisation sync,
			SynchronisationCredentials credentials,
			string host,
			TaskCancel thisTask,
			List<IWritableRepositoryAsync> repositories,
			List<string> uploadedTables,
			IFullSyncService fullSyncService,
			// For database update progress
			SyncMessage.SyncMessageProgress syncProgress)
		{
			// Get repositories
			IWritableRepositoryAsync<Asset> assetRepository = GetWritableRepository<Asset>(repositories);
			IWritableRepositoryAsync<Job> jobRepository = GetWritableRepository<Job>(repositories);
			IWritableRepositoryAsync<JobAction> jobActionRepository = GetWritableRepository<JobAction>(repositories);
			IWritableRepositoryAsync<JobActionReferenceItem> jobActionReferenceItemRepository = GetWritableRepository<JobActionReferenceItem>(repositories);
			IWritableRepositoryAsync<JobAsset> jobAssetRepository = GetWritableRepository<JobAsset>(repositories);
			IWritableRepositoryAsync<JobComment> jobCommentRepository = GetWritableRepository<JobComment>(repositories);
			IWritableRepositoryAsync<Flag> flagRepository = GetWritableRepository<Flag>(repositories);
			// The asset and job repositories are fetched but not passed to any upload in this
			// method.
			IWritableRepositoryAsync<Photo> photoRepository = GetWritableRepository<Photo>(repositories);

			// Upload JobAction
			{
				// The type arguments are the local model, the web-service model and the
				// web-service response. The lambdas tell UploadTable how to send one record and
				// how to read the inserted record and the renewed credentials from the response;
				// their first parameter is ignored. The UpdateChildren callback treats its int as
				// the old ID. For example, with oldId 12 and newData.ID 4051, Photo rows with
				// SourceTableName 'JobAction' and SourceTableID 12 are changed to SourceTableID
				// 4051.
				UploadTableResult result = await UploadTable<JobAction, NormeTix.Droid.SynchronisationWS.JobAction, NormeTix.Droid.SynchronisationWS.InsertUpdateResponseOfJobAction>(
					thisTask,
					credentials,
					jobActionRepository,
					(job, action) => sync.InsertUpdateJobAction(credentials.GetWebserviceCredentials(), action),
					response => response.Inserted,
					response => response.Credentials.GetSynchronisationCredentials(),
					nameof(JobAction),
					host,
					uploadedTables,
					new List<Func<int, SynchronisationWS.JobAction, Task>>
					{
						// Update progress step (step 2 of 2)
						(current, locallyModifiedObject) =>
						{
							if (syncProgress != null)
							{
								// Adds one step each time UploadTable invokes this callback. This
								// is separate from the single step added after the whole table
								// finishes.
								syncProgress.CurrentStep++;

								_messenger.Publish(new SyncMessage(this)
								{
									SyncMessageType = SyncMessage.MessageType.Progress,
									ProgressDetails = syncProgress
								});
							}

							return Task.CompletedTask;
						},
						(oldId, newData) => UpdateChildren(photoRepository, "Photo", $"SourceTableName='JobAction' and SourceTableID={oldId}", child => child.SourceTableID = newData.ID),
						// DEBUG: Make sure all Job Actions have been uploaded.
						async (current, locallyModifiedObject) =>
						{
							// A row counts as unsynced when LastSync is null or Modified is later
							// than LastSync. For example, Modified 10:05 with LastSync 10:00 is
							// counted.
							int unsyncedLocalCount = await jobActionRepository.CountAsync(jobAction => jobAction.LastSync == null || jobAction.Modified > jobAction.LastSync);
							if (unsyncedLocalCount > 0)
							{
								// This is written only when the count is positive. Nothing is
								// logged when every row is up to date.
								await _logService.AddServerLog(LogLevel.Debug, "Upload", $"Unsync'd Local Job Actions: {unsyncedLocalCount}", host, credentials: credentials);
							}
						}
					},
					fullSyncService: fullSyncService
				);
				// A failed JobAction upload ends the method with that result. Reference items,
				// comments, assets and flags are then not attempted in this call.
				if (!result.Success)
				{
					return result;
				}

				// Update progress step counter
				if (syncProgress != null)
				{
					// One step for the finished table, added on top of any steps from the
					// per-record callback above.
					syncProgress.CurrentStep++;

					// Notify user of changes
					_messenger.Publish(new SyncMessage(this)
					{
						SyncMessageType = SyncMessage.MessageType.Progress,
						ProgressDetails = syncProgress
					});
				}

				// Make sure all Job Actions have been uploaded
				int unsyncedCount = await jobActionRepository.CountAsync(jobAction => jobAction.LastSync == null || jobAction.Modified > jobAction.LastSync);
				// The same unsynced check is repeated after the table upload has returned
				// successfully. This log call passes an extra positional true that the callback
				// version does not.
				if (unsyncedCount > 0)
				{
					await _logService.AddServerLog(LogLevel.Debug, "Upload", $"Unsync'd Local Job Actions: {unsyncedCount}", host, true, credentials);
				}
			}

			// Upload JobActionReferenceItem
			{
				// Reference items are sent only after job actions succeed. No extra callbacks are
				// given here, so only the table-level step below moves progress.
				UploadTableResult result = await UploadTable<JobActionReferenceItem, NormeTix.Droid.SynchronisationWS.JobActionReferenceItem, NormeTix.Droid.SynchronisationWS.InsertUpdateResponseOfJobActionReferenceItem>(
					thisTask,
					credentials,
					jobActionReferenceItemRepository,
					(job, item) => sync.InsertUpdateJobActionReferenceItem(credentials.GetWebserviceCredentials(), item),
					response => response.Inserted,
					response => response.Credentials.GetSynchronisationCredentials(),
					nameof(JobActionReferenceItem),
					host,
					uploadedTables,
					fullSyncService: fullSyncService);
			
				// Returns the failed result as is, so JobComment, JobAsset and Flag are not
				// uploaded.
				if (!result.Success)
				{
					return result;
				}

				// Update progress step counter
				if (syncProgress != null)
				{
					syncProgress.CurrentStep++;

					// Notify user of changes
					_messenger.Publish(new SyncMessage(this)
					{
						SyncMessageType = SyncMessage.MessageType.Progress,
						ProgressDetails = syncProgress
					});
				}
			}

			// Upload JobComment
			{
				// The step advances after a successful return.
				UploadTableResult result = await UploadTable<JobComment, NormeTix.Droid.SynchronisationWS.JobComment, NormeTix.Droid.SynchronisationWS.InsertUpdateResponseOfJobComment>(
					thisTask,
					credentials,
					jobCommentRepository,
					(job, comment) => sync.InsertUpdateJobComment(credentials.GetWebserviceCredentials(), comment),
					response => response.Inserted,
					response => response.Credentials.GetSynchronisationCredentials(),
					nameof(JobComment),
					host,
					uploadedTables,
					fullSyncService: fullSyncService,
					humanReadableName: "Job Comment");
				
				// From here on, progress goes through AddSyncProgressStepAndPublish with a step of
				// one, instead of the inline null check and publish used above.
				if (!result.Success)
				{
					return result;
				}
			
				// Update progress step counter
				AddSyncProgressStepAndPublish(syncProgress, 1);
			}
			
			// Upload JobAsset
			{
				// Like JobComment, this passes humanReadableName; JobAction,
				// JobActionReferenceItem and Flag pass only the nameof table name.
				UploadTableResult result = await UploadTable<JobAsset, NormeTix.Droid.SynchronisationWS.JobAsset, NormeTix.Droid.SynchronisationWS.InsertUpdateResponseOfJobAsset>(
					thisTask,
					credentials,
					jobAssetRepository,
					(job, jobAsset) => sync.InsertUpdateJobAsset(credentials.GetWebserviceCredentials(), jobAsset),
					response => response.Inserted,
					response => response.Credentials.GetSynchronisationCredentials(),
					nameof(JobAsset),
					host,
					uploadedTables,
					fullSyncService: fullSyncService,
					humanReadableName: "Job Asset");

				if (!result.Success)
				{
					return result;
				}
			
				// Update progress step counter
				AddSyncProgressStepAndPublish(syncProgress, 1);
			}
			
			// Upload Flag
			{
				// Flags are the last table. On success the method builds a new successful
				// UploadTableResult rather than returning this one.
				UploadTableResult result = await UploadTable<Flag, NormeTix.Droid.SynchronisationWS.Flag, NormeTix.Droid.SynchronisationWS.InsertUpdateResponseOfFlag>(
					thisTask,
					credentials,
					flagRepository,
					(job, flag) => sync.InsertUpdateFlag(credentials.GetWebserviceCredentials(), flag),
					response => response.Inserted,
					response => response.Credentials.GetSynchronisationCredentials(),
					nameof(Flag),
					host,
					uploadedTables,
					fullSyncService: fullSyncService);
				
				if (!result.Success)
				{
					return result;
				}
			
				// Update progress step counter
				AddSyncProgressStepAndPublish(syncProgress, 1);
			}
			
			// Success
			return new UploadTableResult
			{
				Success = true
			};
		}
	}
}
