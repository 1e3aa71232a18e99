using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data;
using NormeTix.Data.Repository;
using NormeTix.Droid.Extensions;
using NormeTix.Droid.SynchronisationWS;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;

namespace NormeTix.Droid.Services
{
    public partial class UploadSyncService : IUploadSyncService
    {
        /// <summary>
        /// Sends every unsent cloud message with Status 0 as one batch, optionally only for the
        /// given tables, then stamps each one as sent. Any failure is logged as critical and not
        /// rethrown.
        /// </summary>
        public async Task UploadCloudMessageRequests(List<IWritableRepositoryAsync> repositories, Synchronisation sync, SynchronisationCredentials credentials, string host, List<string> tables = null)
        {
            try
            {
                var repository = GetWritableRepository<CloudMessage>(repositories);

                List<CloudMessage> messages;
                // A null or empty table list means no table filter, not no messages.
                if (tables?.Any() ?? false)
                {
                    messages = (await repository.WhereAsync(pm => pm.Status == 0 && pm.Sent == null && tables.Contains(pm.Table))).OrderByDescending(pm => pm._id).ToList();
                }
                else
                {
                    messages = (await repository.WhereAsync(pm => pm.Status == 0 && pm.Sent == null)).OrderByDescending(pm => pm._id).ToList();
                }
                var list = messages;
                if (list.Count == 0)
                {
                    return;
                }

                var cloudMessItems = list.ConvertAll(pm => new CloudMessageItem
                {
                    Action = ConvertCloudAction(pm.Action),
                    ID = pm.ItemID,
                    ContractID = pm.ContractID,
                    Table = pm.Table,
                    UniqueID = pm.UniqueID,
                    Modified = pm.ItemServerModified.AsUnixTime(),
                });

                // The send time is taken before the call so every message in the batch gets the
                // same Sent value.
                var toSend = DateTime.UtcNow;
                sync.AddCloudMessagesV2(credentials.GetWebserviceCredentials(), new AddCloudMessagesParameters { Items = cloudMessItems.ToArray() });

                // Messages are stamped only after AddCloudMessagesV2 returns, so if the call
                // throws, none of them is marked and the same batch is picked up on the next run.
                foreach (var m in list)
                {
                    m.Sent = toSend.ToLong();
                    await repository.UpdateAsync(m, true);
                }
            }
            catch (Exception ex)
            {
                await _logService.AddServerLog(LogLevel.Critical, "Upload", "Failed to upload message requests", ex, host, true, credentials);
            }
        }

        /// <summary>
        /// Uploads every row the select statement returns, one at a time. A failing row is marked
        /// as an error and the loop goes on. The successful result carries the rows left in the
        /// error state, and only a failure outside the per-row loop returns an error result.
        /// </summary>
        public async Task<UploadTableResult> UploadTable<TData, TService, TResponse>(
            TaskCancel thisTask,
            string humanReadableName, 
            string selectStatement,
            IWritableRepositoryAsync<TData> repository, 
            Action<List<TData>> preLoopAction, 
            Func<List<TData>, Task> preLoopActionAsync, 
            string tableName, 
            string host, 
            SynchronisationCredentials credentials, 
            Action<TData, TService> additionalFieldSetting,
            Func<TData, TService, TResponse> insertUpdateFunction, 
            Func<TResponse, TService> getObjectFromResponse,
            Func<TResponse, SynchronisationCredentials> getCredentialsFromResponse,
            List<Func<int, TService, Task>> foreignKeyActions,
            Action<List<TData>, int, int> idChanged,
            Action<TData> alternateUpdate, 
            Func<int, TService, Task> postUploadActionAsync, 
            List<string> uploadedTables)
            where TData : class, ITableUploadable, new()
            where TService : UploadableObject
        {
            var listToUpload = (await repository.SelectAsync(selectStatement)).ToList();

            // An empty result returns success before the user is notified or any hook runs.
            var count = listToUpload?.Count ?? 0;
            if (count <= 0)
            {
                return UploadTableResult.GetSuccessful();
            }

            await NotifyUser(string.Format(Localise.GetString("SourceData.UploadingXY1"), humanReadableName, count), false);

            try
            {
                preLoopAction?.Invoke(listToUpload);
                if (preLoopActionAsync != null)
                    await preLoopActionAsync(listToUpload);

                var filesystem = new FileSystem();

                foreach (var item in listToUpload)
                {
                    try
                    {
                        // The photo is written to disk under the table name and the row's unique
                        // id before the upload, so the saved file is named by the id the row had
                        // before the server answered.
                        if (item.PhotoState == PhotoState.PendingOnDevice)
                        {
                            PhotoHandling.SaveImage(filesystem, Path.Combine(tableName, item.PrimaryUniqueId.ToString()), item.PhotoData);
                            item.PhotoState = PhotoState.OnDevice;
                        }

                        TService serverItem = default(TService);

                        additionalFieldSetting?.Invoke(item, serverItem);

                        var upsertResult = insertUpdateFunction.Invoke(item, serverItem);
                        serverItem = getObjectFromResponse(upsertResult);
                        var credentialsResult = getCredentialsFromResponse(upsertResult);

                        // The server can hand back new credentials. They overwrite the shared
                        // credentials object and are saved, so the rows that follow in this loop
                        // use them.
                        if (credentialsResult != null)
                        {
                            credentials.Username = credentialsResult.Username;
                            credentials.WebserviceEndpoint = credentialsResult.WebserviceEndpoint;
                            await _credentialsService.SaveCredentials(credentials);
                        }

                        // A different unique id means the server assigned new ids. The row adopts
                        // them, and then the other rows in the batch and the foreign-key hooks are
                        // pointed from the old id to the new one.
                        if (item.PrimaryUniqueId != serverItem.UniqueID)
                        {
                            var oldId = item.PrimaryUniqueId;

                            item.ItemServerId = serverItem.ID;
                            item.UniqueID = serverItem.UniqueID;
                            item.ItemServerModified = serverItem.Modified;

                            idChanged?.Invoke(listToUpload, oldId, item.PrimaryUniqueId);

                            foreach (var foreignKeyAction in foreignKeyActions)
                                await foreignKeyAction.Invoke(oldId, serverItem);
                        }
                        else if (alternateUpdate != null)
                        {
                            alternateUpdate(item);
                        }
                        else
                        {
                            // Only moves the modified time forward, never back.
                            if (item.ItemServerModified < serverItem.Modified)
                                item.ItemServerModified = serverItem.Modified;
                        }

                        item.SetPendingUpload(PendingUploadType.None);
                        item.ErrorDescription = null;
                        if (item is IGeoTaggedItem geoTaggedItem)
                            geoTaggedItem.ExportedAt = null;

                        // The index is the row's position in the uploaded list.
                        if (postUploadActionAsync != null)
                            await postUploadActionAsync(listToUpload.IndexOf(item), serverItem);

                        // The row is saved only after every hook has succeeded. If any step
                        // throws, the catch marks the row as an error in memory only, and the
                        // returned result still includes it.
                        await repository.UpdateAsync(item, false);
                        // The type name is added once per uploaded row, so the list can hold
                        // duplicates.
                        uploadedTables.Add(typeof(TData).Name);
                        // Cancellation is checked only after a row is saved, so the current row
                        // always finishes first.
                        if (thisTask.IsCancellationRequested)
                            return UploadTableResult.GetCancelled();
                    }
                    catch (Exception ex)
                    {
                        await AddLog(LogLevel.Important, nameof(UploadEntity), $"Cannot upload {nameof(TData)} {item.PrimaryUniqueId}", ex, host, true, credentials);
                        item.SetPendingUpload(PendingUploadType.Error);
                        item.ErrorDescription = $"{ex.Message} {ex.StackTrace}";
                    }
                }
            }
            catch (Exception ex)
            {
                await AddLog(LogLevel.Critical, nameof(UploadEntity), $"Upload Failed {nameof(TData)}", ex, host, true, credentials);
                return UploadTableResult.GetWithError(new NormeTixError(Localise.GetString("Service.Upload.UploadFailed.Failure"), NotificationType.Error));
            }

            return UploadTableResult.GetSuccessful(listToUpload.Where(pm => pm.PendingUploadType == (int)PendingUploadType.Error));
        }
    }
}
