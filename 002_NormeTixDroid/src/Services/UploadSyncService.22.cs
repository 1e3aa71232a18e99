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
		/// Uploads each locally changed table in a fixed order: job actions, reference items,
		/// comments, job assets, flags. Stops at the first table whose upload fails and returns
		/// that table's result. Success comes back only after all five tables have uploaded.
		/// </summary>
		public async Task<UploadTableResult> UploadSync(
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
			// The asset, job and photo repositories are fetched but not passed to any upload in
			// this method.
			IWritableRepositoryAsync<Photo> photoRepository = GetWritableRepository<Photo>(repositories);

			// Upload JobAction
			{
				// The list after uploadedTables holds callbacks taking a count and a web-service
				// job action. UploadTable decides when and how often they run.
				UploadTableResult result = await UploadTable(
					thisTask,
					credentials,
					jobActionRepository,
					(job, action) => sync.JobAction(action, job),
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
								// Adds the callback's count to the running total. If this runs
								// more than once, the total grows each time.
								syncProgress.TotalItems += current;
								syncProgress.CurrentStep++;

								_messenger.Publish(new SyncMessage(this)
								{
									SyncMessageType = SyncMessage.MessageType.Info,
									ProgressDetails = syncProgress
								});
							}

							return Task.CompletedTask;
						},
						// DEBUG: Make sure all Job Actions have been uploaded.
						async (current, locallyModifiedObject) =>
						{
							// A job action counts as unsynced if it was never synced, or if it was
							// modified after its last sync.
							int unsyncedLocalCount = await jobActionRepository.CountAsync(jobAction => jobAction.LastSync == null || jobAction.Modified > jobAction.LastSync);
							if (unsyncedLocalCount > 0)
							{
								// Only logs the count. The upload result does not change when
								// unsynced rows remain.
								await _logService.AddServerLog(LogLevel.AssetVision, "Upload", $"Unsync'd Local Job Actions: {unsyncedLocalCount}", host, credentials: credentials);
							}
						}
					},
					uploadedObjectProcessor: jobActions => Task.CompletedTask,
					fullSyncService: fullSyncService
				);
				// Returning here skips every later table, so a failed job action upload stops
				// comments, job assets and flags too.
				if (!result.Success)
				{
					return result;
				}

				// Update progress step counter
				if (syncProgress != null)
				{
					// Advances the step after a successful job action upload. This is separate
					// from the step the progress callback adds.
					syncProgress.CurrentStep++;

					// Notify user of changes
					_messenger.Publish(new SyncMessage(this)
					{
						SyncMessageType = SyncMessage.MessageType.Info,
						ProgressDetails = syncProgress
					});
				}

				// Make sure all Job Actions have been uploaded
				int unsyncedCount = await jobActionRepository.CountAsync(jobAction => jobAction.LastSync == null || jobAction.Modified > jobAction.LastSync);
				if (unsyncedCount > 0)
				{
					// Runs the same unsynced check again after the whole table upload has
					// finished. This call passes true where the callback's log call does not.
					await _logService.AddServerLog(LogLevel.AssetVision, "Upload", $"Unsync'd Local Job Actions: {unsyncedCount}", host, true, credentials);
				}
			}

			// Upload JobActionReferenceItem
			{
				UploadTableResult result = await UploadTable(
					thisTask,
					credentials,
					jobActionReferenceItemRepository,
					(job, item) => sync.JobActionReferenceItem(item, job),
					response => response.Inserted,
					response => response.Credentials.GetSynchronisationCredentials(),
					nameof(JobActionReferenceItem),
					host,
					uploadedTables,
					uploadedObjectProcessor: references => Task.CompletedTask,
					fullSyncService: fullSyncService);
			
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
						SyncMessageType = SyncMessage.MessageType.Info,
						ProgressDetails = syncProgress
					});
				}
			}

			// Upload JobComment
			{
				// This upload passes null for the two parameters before the processor, then gives
				// a progress callback. Only its total grows here. The step advances after a
				// successful return.
				UploadTableResult result = await UploadTable(
					thisTask,
					credentials,
					jobCommentRepository,
					(job, comment) => sync.JobComment(comment, job),
					response => response.Inserted,
					response => response.Credentials.GetSynchronisationCredentials(),
					nameof(JobComment),
					host,
					uploadedTables,
					null,
					null,
					jobActions => Task.CompletedTask,
					(current, locallyModifiedObject) =>
					{
						if (syncProgress != null)
						{
							// Skipped when syncProgress is null, the same as the other progress
							// updates.
							syncProgress.TotalItems += current;
						}

						return Task.CompletedTask;
					},
					fullSyncService: fullSyncService,
					itemName: "Job Comment");
				
				if (!result.Success)
				{
					return result;
				}
			
				// Update progress step counter
				AddSyncProgressStepAndPublish(syncProgress, 1);
			}
			
			// Upload JobAsset
			{
				UploadTableResult result = await UploadTable(
					thisTask,
					credentials,
					jobAssetRepository,
					(job, jobAsset) => sync.JobAsset(jobAsset, job),
					response => response.Inserted,
					response => response.Credentials.GetSynchronisationCredentials(),
					nameof(JobAsset),
					host,
					uploadedTables,
					uploadedObjectProcessor: jobActions => Task.CompletedTask,
					fullSyncService: fullSyncService,
					itemName: "Job Asset");

				if (!result.Success)
				{
					return result;
				}
			
				// Update progress step counter
				AddSyncProgressStepAndPublish(syncProgress, 1);
			}
			
			// Upload Flag
			{
				UploadTableResult result = await UploadTable(
					thisTask,
					credentials,
					flagRepository,
					(job, flag) => sync.Flag(flag),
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
