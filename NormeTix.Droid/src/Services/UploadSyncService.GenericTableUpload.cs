/*
 * Uploads the locally changed rows of one table to the sync web service, one row at a time, and
 * records the table's upload time when it is done. Each row is mapped to the service type, sent
 * through the supplied insert/update function, and the returned object and any new tokens are
 * taken back. A server-assigned ID is reconciled through PreventDuplicateByIdInsert and idChanged,
 * and the server object is mapped back onto the local row. LastSync is then stamped, unless a
 * conflict coincides with a local edit made meanwhile. Progress and per-record events go out
 * through the messenger. Cancellation or any exception stops the table, clears the upload status
 * flags and returns failure.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NormeTix.Models;
using AutoMapper;
using static NormeTix.LocalModels.SyncMessage;
using NormeTix.LocalModels;
using NormeTix.Data.Repository;
using NormeTix.Droid.SynchronisationWS;
using NormeTix.Services;
using NormeTix.Extras;
using NormeTix.Data;

namespace NormeTix.Droid.Services
{
    public partial class UploadSyncService : IUploadSyncService
    {
        /// <summary>
        /// Perform the table upload
        /// </summary>
        /// <typeparam name="TData">Local data object type</typeparam>
        /// <typeparam name="TService">Web service data object type</typeparam>
        /// <typeparam name="TResponse">Web service response type</typeparam>
        /// <param name="thisTask">The task to be performed</param>
        /// <param name="humanReadableName">Name of the entity to be uploaded without formatting</param>
        /// <param name="selectStatement">Query to retrieve local data</param>
        /// <param name="repository">Repository to use</param>
        /// <param name="preLoopAction">Action to perform on the list of data we will upload</param>
        /// <param name="preLoopActionAsync">Action to perform on the list of data we will upload, async</param>
        /// <param name="tableName">Name of the entity when mapped into the database</param>
        /// <param name="host">Web service host</param>
        /// <param name="credentials">User credentials</param>
        /// <param name="additionalFieldSetting">Additional operation to perform on the WebService data before update</param>
        /// <param name="insertUpdateFunction">Function which performs the web service call</param>
        /// <param name="getObjectFromResponse">Function to retrieve the object from the BaseResponse object</param>
        /// <param name="getCredentialsFromResponse">Function to retrieve the credentials from the BaseResponse object</param>
        /// <param name="foreignKeyActions">List of foreign key update actions</param>
        /// <param name="idChanged">Action to perform on all entities in the list once the id is changed</param>
        /// <param name="alternateUpdate">Alternate local update action</param>
        /// <param name="postUploadActionAsync">Action to perform after each entity is uploaded, async</param>
        /// <param name="uploadedTables">List in which to track tables uploaded</param>
        /// <returns>Whether the operation was a success</returns>
        private async Task<UploadTableResult> UploadTable<TData, TService, TResponse>(TaskCancel thisTask, SynchronisationCredentials credentials, IWritableRepositoryAsync<TData> repository,
            Func<TData, TService, TResponse> insertUpdateFunction, Func<TResponse, TService> getObjectFromResponse, Func<TResponse, SynchronisationCredentials> getCredentialsFromResponse, string tableName,
            string host, List<string> uploadedTables, List<Func<int, TService, Task>> foreignKeyActions = null, Action<List<TData>> preLoopAction = null, Func<List<TData>, Task> preLoopActionAsync = null,
            Func<int, TService, Task> postUploadActionAsync = null, Action<List<TData>, int, int> idChanged = null, string selectStatement = null, Action<TData> alternateUpdate = null, Action<TData, TService> additionalFieldSetting = null,
            IFullSyncService fullSyncService = null, string humanReadableName = null)
            where TData : class, ITableUploadable, new()
            where TService : UploadableObject
        {
            // Cancellation is checked before any message or query, and the result sets
            // ShowErrorMessage false so a cancel is not shown as an error.
            if (thisTask.Cancelled)
            {
                ClearUploadStatusFlags(thisTask);

                return new UploadTableResult
                {
                    Success = false,
                    ShowErrorMessage = false
                };
            }

            if (humanReadableName != null)
            {
                _messenger.Publish(new SyncMessage(this)
                {
                    SyncMessageType = MessageType.SubProgress,
                    SubProgressDetails = new SyncMessageSubProgress
                    {
                        Description = $"Checking {humanReadableName}"
                    }
                });
            }
            else
            {
                _messenger.Publish(new SyncMessage(this)
                {
                    SyncMessageType = MessageType.SubProgress,
                    SubProgressDetails = new SyncMessageSubProgress()
                });
            }

            List<TData> query;

            if (selectStatement != null)
            {
                query = await repository.ExecuteQuery(selectStatement);
            }
            else
            {
                // By default only rows never synced, or edited since their last sync, are picked.
                // With Modified 1700 and LastSync 1650 the row is uploaded; with equal values it
                // is skipped.
                query = await repository.WhereAsync(item => item.LastSync == null || item.Modified > item.LastSync);
            }

            // Both hooks receive the same list, the synchronous one first, so anything they add,
            // remove or reorder changes what is uploaded, the logged count and TotalSteps.
            preLoopAction?.Invoke(query);

            if (preLoopActionAsync != null)
            {
                await preLoopActionAsync(query);
            }

            await _logService.AddServerLog(LogLevel.Info, "Upload", $"Local {tableName}s: {query.Count}", host, true, credentials: credentials);

            // A 1-based step counter: it feeds CurrentStep and marks the first successfully
            // uploaded row.
            int i = 1;

            // Upload
            foreach (TData item in query)
            {
                TData dataItem = null;

                if (humanReadableName != null)
                {
                    _messenger.Publish(new SyncMessage(this)
                    {
                        SyncMessageType = MessageType.SubProgress,
                        SubProgressDetails = new SyncMessageSubProgress
                        {
                            CurrentStep = i,
                            TotalSteps = query.Count,
                            Description = $"Uploading {humanReadableName}"
                        }
                    });
                }

                try
                {
                    dataItem = item;

                    await _logService.AddLog(LogLevel.Debug, "UploadSyncService", $"{nameof(UploadTable)} - Table {dataItem?.TableName}, dataItem {dataItem?._id}", LogKeyList);

                    // Checked per row, so rows uploaded before a cancel stay uploaded, but the
                    // table's last-upload time is not recorded.
                    if (thisTask.Cancelled)
                    {
                        ClearUploadStatusFlags(thisTask);

                        return new UploadTableResult
                        {
                            Success = false,
                            ShowErrorMessage = false
                        };
                    }

                    TService serviceItem = Mapper.Map<TService>(dataItem);

                    await _logService.AddLog(LogLevel.Debug, "UploadSyncService", $"{nameof(UploadTable)} - Pre upload serviceItem {serviceItem?.ID}", LogKeyList);

                    // Runs after mapping and before the web call, so it can fill service fields
                    // the mapping leaves unset.
                    additionalFieldSetting?.Invoke(dataItem, serviceItem);

                    // The web call is synchronous and blocks this method until the server
                    // responds.
                    TResponse response = insertUpdateFunction(dataItem, serviceItem);
                    serviceItem = getObjectFromResponse(response);
                    // Tokens from the response are handed to UpdateTokensIfNeeded together with
                    // the credentials object that later rows and server log calls reuse.
                    UpdateTokensIfNeeded(credentials, getCredentialsFromResponse(response));

                    await _logService.AddLog(LogLevel.Debug, "UploadSyncService", $"{nameof(UploadTable)} - Post upload serviceItem {serviceItem?.ID}", LogKeyList);

                    // The local ID is captured before PreventDuplicateByIdInsert, which may return
                    // a different row. If local row 5 is saved on the server as 1042, idChanged
                    // gets (query, 5, 1042) and RecordUploaded reports 5 to 1042.
                    int originalId = dataItem._id;
                    dataItem = await PreventDuplicateByIdInsert(dataItem, serviceItem, repository, tableName, host, foreignKeyActions);

                    if (originalId != serviceItem.ID)
                    {
                        idChanged?.Invoke(query, originalId, serviceItem.ID);
                    }

                    await _logService.AddLog(LogLevel.Debug, "UploadSyncService", $"{nameof(UploadTable)} - Post update ID {dataItem?._id}", LogKeyList);

                    // Modified is saved before the server object is mapped over the row, because
                    // the conflict check below needs the value the row had when it was read.
                    long? stamped = dataItem.Modified;

                    Mapper.Map<TService, TData>(serviceItem, dataItem);

                    await _logService.AddLog(LogLevel.Debug, "UploadSyncService", $"{nameof(UploadTable)} - Service item mapped to dataItem {dataItem?._id}", LogKeyList);

                    // Conflicted is nullable, so null and false both count as no conflict.
                    bool updateLastSync = serviceItem.Conflicted != true;

                    if (!updateLastSync)
                    {
                        // Refetch data item from database to make sure it hasn't changed since we retrieved it a while ago
                        // If anything has changed, even the Modified timestamp, don't update LastSync
                        TData retrievedDataItem = await repository.FindAsync(dataItem._id);

                        // A row deleted meanwhile (null) also skips the LastSync update, which
                        // keeps this device's copy pending.
                        updateLastSync = retrievedDataItem != null && retrievedDataItem.Modified == stamped;
                    }

                    if (updateLastSync)
                    {
                        // Giving Modified and LastSync the same timestamp keeps the row out of the
                        // default Modified > LastSync query next time.
                        dataItem.Modified = TimeUtility.UnixTime;
                        dataItem.LastSync = dataItem.Modified;

                        // When supplied, alternateUpdate replaces the repository save; it is
                        // synchronous and is not awaited.
                        if (alternateUpdate != null)
                        {
                            alternateUpdate(dataItem);
                        }
                        else
                        {
                            await repository.UpdateAsync(dataItem, false);
                        }
                    }

                    // Post-upload work runs for unconflicted rows, or for conflicts whose server
                    // edit came from this device. It receives the original local ID so that
                    // callers can remap references to it.
                    if ((serviceItem.Conflicted != true
                         || serviceItem.ModifiedDeviceID == credentials.DeviceId)
                        && postUploadActionAsync != null)
                    {
                        await postUploadActionAsync(originalId, serviceItem);
                    }

                    // Published for every row that reaches this point, conflicted or not, with
                    // both the old and the new ID.
                    _messenger.Publish(new SyncMessage(this)
                    {
                        SyncMessageType = MessageType.RecordUploaded,
                        RecordUploadDetails = new SyncMessage.SyncRecordUpload
                        {
                            Item = dataItem,
                            OriginalId = originalId,
                            NewId = serviceItem.ID
                        }
                    });

                    await _logService.AddLog(LogLevel.Debug, "UploadSyncService", $"{nameof(UploadTable)} - dataItem {dataItem?._id} update", LogKeyList);

                    string serverMessage;

                    if (serviceItem.Conflicted == true)
                    {
                        serverMessage = $"Conflict with {tableName} {dataItem._id} / {dataItem.UniqueID}, server wins, device updated row and will download during download phase of sync";
                    }
                    else
                    {
                        // With an ID change this gives, for a table named Job, "Job 1042 updated ,
                        // was 5"; without one the suffix is empty.
                        string idChange = originalId != serviceItem.ID ? $", was {originalId}" : ""; ;
                        serverMessage = $"{tableName} {serviceItem.ID} updated {idChange}";
                    }

                    await _logService.AddServerLog(LogLevel.Info, "Upload", serverMessage, host, true, credentials: credentials);
                }
                catch (Exception e)
                {
                    // Any failure abandons the remaining rows, while earlier rows keep their sync
                    // stamps. A WebException sets ShowErrorMessage false; any other exception sets
                    // it true.
                    await _logService.AddServerAndLocalLog(LogLevel.Critical, "UploadSyncService", $"Failed to upload record from {item?.TableName ?? ""}, {item?._id}", e, host, true, credentials: credentials);

                    ClearUploadStatusFlags(thisTask);

                    return new UploadTableResult
                    {
                        Success = false,
                        ShowErrorMessage = !(e is System.Net.WebException)
                    };
                }

                // Failures return early, so i is still 1 here only after the first successful row.
                // The table is listed once, and never when no rows were uploaded.
                if (i == 1 && uploadedTables != null)
                {
                    uploadedTables.Add(tableName);
                }

                i++;
            }

            // Reached only when the loop finishes without cancel or error, including when no rows
            // needed uploading.
            await _syncService.SetLastUploadSync(tableName, TimeUtility.UnixTime);

            return new UploadTableResult
            {
                Success = true
            };
        }
    }
}
