using Acr.UserDialogs;
using NormeTix.Data.Repository;
using NormeTix.Droid.Extensions;
using NormeTix.Droid.SynchronisationWS;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;
using NormeTix.WebServices;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Plugin.DownloadManager.Abstractions;
using Plugin.SecureStorage;
using Plugin.SecureStorage.Abstractions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Services;
using NormeTix.Converters;
using Model = NormeTix.Models;
using WebAPI = NormeTix.Repositories.WebAPI.Clients;

using Xamarin.Essentials;
using InteractiveAlert = NormeTix.LocalModels.InteractiveAlert;
using Task = System.Threading.Tasks.Task;
using NormeTix.Droid.Services;
#if DEBUG

#endif

namespace NormeTix.Droid.Services
{
    //The webservice will return a collection of objects with the same data retrieved. Some services (like IF) rely on knowing which local object the data was a
    //retrieval for - hence the SelfReference. The self reference class is used to relate the service data back to the original data item so the result of the save
    //can be stored to the data item.

    // Data item.  The actual model (realm/sqlite) item we are wanting to upload
    // Service data.  The item (as retrieved from the webservice). This is the modified item from the webservice
    // Service item.  The item as retrieved from the webservice. This is the non-modified item from the webservice.
    public partial class UploadSyncService : IUploadSyncService
    {
        private static TaskCancel _syncTask = null;
        private static TaskCancel _uploadInspectionStatusTask = null;
        private static TaskCancel _uploadInspectionTrackingTask = null;
        private static TaskCancel _uploadDocumentTask = null;
        protected static bool _stopSyncingDeviceLocation = false;
        public static bool SyncStoppedForNoInternet { get; set; } = false;

        private readonly IHardwareService _hardwareService;
        private readonly IMvxMessenger _messenger;

        private readonly object _uploadInspectionStatusLock = new object();
        private readonly object _uploadInspectionTrackingLock = new object();
        private readonly object _uploadDocumentLock = new object();

        private void ClearUploadStatusFlags(TaskCancel thisTask)
        {
            thisTask?.Cancel();
            if (thisTask != null) thisTask.CancelCompleted = true;
            if (thisTask == _syncTask)
            {
                // Only stop syncing the device location here - the thisTask may not be the running instance - eg GPS might be kicking off some syncs.
                _stopSyncingDeviceLocation = false;
                _messenger.Publish(new SyncMessage(this) { SyncMessageType = SyncMessage.MessageType.Hide, ProgressDetails = new SyncMessage.SyncMessageProgress() { CurrentStep = 0, TotalSteps = 0 } }); // Hide the popup prior to the screen being hidden...
                _messenger.Publish(new SyncMessage(this) { SyncMessageType = SyncMessage.MessageType.ScreenHide }); // This message allows coordinated syncing from the desktop
            }
        }

        private async Task<UploadTableResult> UploadTable<TData, TService, TResponse>(TaskCancel thisTask, SynchronisationCredentials credentials, IWritableRepositoryAsync<TData> repository,
            Func<TData, TService, TResponse> insertUpdateFunction, Func<TResponse, TService> getObjectFromResponse, Func<TResponse, SynchronisationCredentials> getCredentialsFromResponse, string tableName,
            string host, List<string> uploadedTables, List<Func<int, TService, Task>> foreignKeyActions = null, Action<List<TData>> preLoopAction = null, Func<List<TData>, Task> preLoopActionAsync = null,
            Func<int, TService, Task> postUploadActionAsync = null, Action<List<TData>, int, int> idChanged = null, string selectStatement = null, Action<TData> alternateUpdate = null, Action<TData, TService> additionalFieldSetting = null,
            IFullSyncService fullSyncService = null, string humanReadableName = null)
            where TData : class, ITableUploadable, new()
            where TService : UploadableObject
        {

            int percentage = 0;
            EmailMessagePublish = false;
            int amountPer = 0;
            int current = 0;
            string insertResultErrorMessage = null;
            Action<TResponse> insertResultAction = null;
            ActionStatus insertResultStatus = null;
            bool hasIdentity = false;
            bool storesUpdatedId = false;
            DateTime storedDateTime = DateTime.UtcNow;


            List<TData> updated = null;
            var selfReferencingModelDataItems = new List<SelfReference<TData>>();


            bool triggerExceedIdentityLimit = false;
            long totalSubmitted = 0;
            long totalUnmodifiedItems = 0;

            TimeSpan sqliteQueryTime = TimeSpan.Zero;
            TimeSpan preLoopTimeTaken = TimeSpan.Zero;
            TimeSpan whileLoopTimeTaken = TimeSpan.Zero;
            long executeQueryCount = 0;
            long overallQueryCount = 0;

            TimeSpan refinementLoopTimeTaken = TimeSpan.Zero;
            TimeSpan loopOverNewModelDataTime = TimeSpan.Zero;

            TimeSpan webQueryTime = TimeSpan.Zero;
            TimeSpan loopOnDataItemsTime = TimeSpan.Zero;
            TimeSpan foreignKeyTime = TimeSpan.Zero;
            TimeSpan postLoopTime = TimeSpan.Zero;

            TimeSpan finalLoopTime = TimeSpan.Zero;

            long totalDataSize = 0;

            TimeSpan totalTransferTime = TimeSpan.Zero;
            TimeSpan totalSerialisationTime = TimeSpan.Zero;
            TimeSpan totalDeserialisationTime = TimeSpan.Zero;


            string humanReadable = humanReadableName;

            if (humanReadableName == null)
            {
                humanReadable = WebAPI.Utilities.GetHumanReadbleTableName(tableName);
            }


            var overallStopWatch = new Stopwatch();

#if DEBUG
            overallStopWatch.Start();
#endif

            _prefsRepo.SetString(Constants.SYNC_FOLDER_NAME_KEY, Constants.SYNC_DEVICE_PREFS_FOLDER_NAME);


            int maxV2Attempts = 3;
            int v2Attempt = 0;
            bool success = false;
            int batchSizeOverride = 0;
            bool isSyncV2 = true;

            while (v2Attempt < maxV2Attempts)
            {
                try
                {
                    v2Attempt++;
                    if (thisTask.Cancelled)
                    {
                        thisTask.CancelCompleted = true;
                        return new UploadTableResult { Success = false, ShowErrorMessage = !thisTask.Cancelled };
                    }

                    var availableRamInBytes = Mvx.IoCProvider.Resolve<IDevicePerformance>().GetAvailableMemoryInBytes();

                    // Limit max ram allocation only to 5% regardles of device and available ram
                    var maxAllowedRamToUseInBytes = (int)(availableRamInBytes * 0.05);

                    hasIdentity = DbRepoUtils.TableHasIdentity(tableName);

                    while (true)
                    {
                        var repoDataList = new List<object>();
                        var repoDataUploadTimes = new List<DateTime>();
                        var repoDataSelectStatements = new List<string>();
                        var repoSelectedDateTimes = new List<DateTime>();
                        var usedRealmAndSqliteRepos = new HashSet<string>();

                        List<TData> modelDataItems = null;
                        TData insertedItem = null;

                        #region V2: integrated transaction to upload batch of data
                        if (isSyncV2)
                        {
                            if (thisTask.Cancelled)
                            {
                                thisTask.CancelCompleted = true;
                                return new UploadTableResult { Success = false, ShowErrorMessage = !thisTask.Cancelled };
                            }

                            var syncV2Credentials = credentials.GetV2Creds();

                            #region: upload status: getting the models

#if DEBUG
                            overallStopWatch.Stop();
                            sqliteQueryTime = sqliteQueryTime.Add(overallStopWatch.Elapsed);
                            executeQueryCount += 1;
                            overallStopWatch.Start();
#endif
                            if (thisTask.Cancelled)
                            {
                                thisTask.CancelCompleted = true;
                                return new UploadTableResult { Success = false, ShowErrorMessage = !thisTask.Cancelled };
                            }


                            if (modelDataItems == null)
                            {
                                modelDataItems = await repository.ExecuteQuery(selectStatement);
                            }

                            var usedSizeInBytesForData = 0;
                            var maxSizeForQueryList = 23000; // 23000 otherwise max exceed at 32768 on mobile
                            ////construct batch upload based on 5% of the available ram

                            if (batchSizeOverride <= 0)
                            {
                                modelDataItems = modelDataItems.TakeWhile((n) =>
                                {
                                    if(usedSizeInBytesForData < maxSizeForQueryList || usedSizeInBytesForData < maxAllowedRamToUseInBytes)
                                    {
                                        usedSizeInBytesForData += 16 + Encoding.UTF8.GetByteCount(n.Id.ToString()) + Encoding.UTF8.GetByteCount(n.LastSync);
                                        return true;
                                    }

                                    return false;
                                } ).ToList();
                            }
                            else
                            {
                                //if batchSizeOverride is active, override the calculation above
                                modelDataItems = modelDataItems.Take(batchSizeOverride).ToList();
                            }

                            if (thisTask.Cancelled)
                            {
                                thisTask.CancelCompleted = true;
                                return new UploadTableResult { Success = false, ShowErrorMessage = !thisTask.Cancelled };
                            }

#if DEBUG
                            overallStopWatch.Stop();
                            refinementLoopTimeTaken = refinementLoopTimeTaken.Add(overallStopWatch.Elapsed);
                            overallStopWatch.Start();
#endif
                            if (thisTask.Cancelled)
                            {
                                thisTask.CancelCompleted = true;
                                return new UploadTableResult { Success = false, ShowErrorMessage = !thisTask.Cancelled };
                            }
                            ////now construct the query to submit along with the datetiem into the one item
                            for (int i = 0; i < modelDataItems.Count; i++)
                            {
                                var indexKey = nameof(TData).ToLower();

                                var stringRepo = $"empty_{indexKey}";
                                repoDataList.Add(stringRepo);

                                string lastSyncString = modelDataItems[i].LastSync == null ? DateTime.MinValue.ToUniversalTime().ToString(Constants.DATETIME_STORED_FORMAT_UTC) : DateTime.Parse(modelDataItems[i].LastSync).ToUniversalTime().ToString(Constants.DATETIME_STORED_FORMAT_UTC);

                                string identifierKey = "Id";
                                //not all tablenames are based checking against the nameof(TData)

                                if (tableName.Equals(Constants.DOCUMENT_TABLENAME)) identifierKey = "DocumentGuid";
                                if (tableName.Equals(Constants.INSPECTION_TABLENAME)) identifierKey = "InspectionUniqueId";
                                repoDataSelectStatements.Add($"SELECT [{identifierKey}] as IdKey, CASE WHEN COALESCE(Modified,'') > '{lastSyncString}' THEN '{humanReadable}' || ':' || [{identifierKey}] ELSE 'empty' END as [ModifiedTableName], CASE WHEN COALESCE(Modified,'') > '{lastSyncString}' THEN '' || Modified  ELSE 'empty' END as [ModifiedReposLastSyncedDates] FROM {tableName} WHERE {identifierKey} = {modelDataItems[i].Id} ");

                            }
                            if (thisTask.Cancelled)
                            {
                                thisTask.CancelCompleted = true;
                                return new UploadTableResult { Success = false, ShowErrorMessage = !thisTask.Cancelled };
                            }
                            #endregion





                            var hasStatementsForQuerying = modelDataItems.Count > 0;
                            if (thisTask.Cancelled)
                            {
                                thisTask.CancelCompleted = true;
                                return new UploadTableResult { Success = false, ShowErrorMessage = !thisTask.Cancelled };
                            }

#if DEBUG
                            overallStopWatch.Stop();
                            executeQueryCount += modelDataItems.Count;
                            overallQueryCount++;
                            sqliteQueryTime = sqliteQueryTime.Add(overallStopWatch.Elapsed);
                            overallStopWatch.Start();
#endif
                            if (hasStatementsForQuerying)
                            {
                                var request = new SyncV2.Requests.SyncV2_ModifiedRepoSelectedDateRequest()
                                {
                                    RepoDataList = repoDataList,
                                    RepoDataUploadTimes = repoDataUploadTimes,
                                    RepoDataSelectStatements = repoDataSelectStatements,
                                    RepoSelectedDateTimes = repoSelectedDateTimes,
                                    UsedRealmAndSqliteRepos = usedRealmAndSqliteRepos.ToList()
                                };





                                if (thisTask.Cancelled)
                                {
                                    thisTask.CancelCompleted = true;
                                    return new UploadTableResult { Success = false, ShowErrorMessage = !thisTask.Cancelled };
                                }



                                string encryptedTdi = null;
                                var requestObj = new SynchronisationWS.SyncV2.Objects.SyncV2_ModifiedRepoSelectedDateRequest()
                                {
                                    RepoDataList = repoDataList.ToArray(),
                                    RepoDataUploadTimes = repoDataUploadTimes.ToArray(),
                                    RepoDataSelectStatements = repoDataSelectStatements.ToArray(),
                                    RepoSelectedDateTimes = repoSelectedDateTimes.ToArray(),
                                    UsedRealmAndSqliteRepos = usedRealmAndSqliteRepos.ToArray(),
                                    TableDataInformation = new SyncV2.Requests.TableDataInformation
                                    {
                                        InputIdKeyTypeFullName = typeof(TService).FullName,
                                        InputDataTypeFullName = typeof(TService).FullName,
                                        InputDataSelectStatement = selectStatement
                                    }.ToEncryptedJson(key: (credentials.ClientName ?? "mobile_device").StringToSHA512())
                                };


                                if (thisTask.Cancelled)
                                {
                                    thisTask.CancelCompleted = true;
                                    return new UploadTableResult { Success = false, ShowErrorMessage = !thisTask.Cancelled };
                                }

#if DEBUG
                                overallStopWatch.Stop();
                                totalSerialisationTime = totalSerialisationTime.Add(overallStopWatch.Elapsed);
                                totalDataSize = totalDataSize + requestObj.ToString().Length;
                                overallStopWatch.Start();
#endif



                                var syncV2_Sync = new WebAPI.SyncServices_v2(url: thisTask.GetSyncV2Url(syncV2Credentials.hostUrl));
                                var responseV2 = await syncV2_Sync.InsertUpdate_SyncRepo(requestObj);

                                if (thisTask.Cancelled)
                                {
                                    thisTask.CancelCompleted = true;
                                    return new UploadTableResult { Success = false, ShowErrorMessage = !thisTask.Cancelled };
                                }

#if DEBUG
                                overallStopWatch.Stop();
                                totalTransferTime = totalTransferTime.Add(overallStopWatch.Elapsed);
                                overallStopWatch.Start();
#endif
                                if (responseV2?.SyncId != null)
                                {
                                    credentials.SyncID = responseV2.SyncId;
                                }
                                TimeSpan tbdAverageWeb = TimeSpan.Zero;

                                if (responseV2 != null && !responseV2.RequestErrorOccurred)
                                {

                                    if (thisTask.Cancelled)
                                    {
                                        thisTask.CancelCompleted = true;
                                        return new UploadTableResult { Success = false, ShowErrorMessage = !thisTask.Cancelled };
                                    }

#if DEBUG
                                    overallStopWatch.Stop();
                                    totalDeserialisationTime = totalDeserialisationTime.Add(overallStopWatch.Elapsed);
                                    overallStopWatch.Start();
#endif
                                }
                                else
                                {

                                    if (thisTask.Cancelled)
                                    {
                                        thisTask.CancelCompleted = true;
                                        return new UploadTableResult { Success = false, ShowErrorMessage = !thisTask.Cancelled };
                                    }
                                    return new UploadTableResult { Success = false };
                                }
                            }
                            else
                            {

#if DEBUG
                                overallStopWatch.Stop();
                                webQueryTime = webQueryTime.Add(overallStopWatch.Elapsed);
                                overallStopWatch.Start();
#endif
                            }
                        }

                        //close batch upload transaction
                        #endregion
                        #region V1 Integrated single transaction to upload batch of data
                        else
                        {
                            if (thisTask.Cancelled)
                            {
                                thisTask.CancelCompleted = true;
                                return new UploadTableResult { Success = false, ShowErrorMessage = !thisTask.Cancelled };
                            }
                            if (thisTask.Cancelled)
                            {
                                thisTask.CancelCompleted = true;
                                return new UploadTableResult { Success = false, ShowErrorMessage = !thisTask.Cancelled };
                            }


#if DEBUG
                            overallStopWatch.Stop();
                            preLoopTimeTaken = preLoopTimeTaken.Add(overallStopWatch.Elapsed);
#endif

                            overallStopWatch.Start();
#if DEBUG
                            overallStopWatch.Stop();
                            loopOverNewModelDataTime = loopOverNewModelDataTime.Add(overallStopWatch.Elapsed);
                            executeQueryCount += 1;
                            sqliteQueryTime = sqliteQueryTime.Add(overallStopWatch.Elapsed);
#endif
                            overallStopWatch.Start();
                            overallQueryCount++;
                            if (modelDataItems == null)
                            {
                                modelDataItems = await repository.ExecuteQuery(selectStatement);
                            }
                            if (thisTask.Cancelled)
                            {
                                thisTask.CancelCompleted = true;
                                return new UploadTableResult { Success = false, ShowErrorMessage = !thisTask.Cancelled };
                            }
                            // The Raygun FullSync crash might be something to do with lots of messages (10,850+) being received. Prevent the crash by catering for this.
                            if (EmailMessagePublish)
                            {
                                // Clear the current message for the next band to use
                                EmailMessagePublish = false;
                                _messenger.Publish(SyncMessage.NewMessage(this, new SyncMessage.SyncMessageProgress(percentage + "%", amountPer, current + 1)));
                                current = 0;
                            }

                            // Determine the size of a batch that can fit into memory.
                            int batchSize = NormeTix.WebServices.Utilities.CalculateBatchSize(maxV2Attempts, v2Attempt, modelDataItems.Count, typeof(TData), false);
                            var modelDataBatch = modelDataItems.Take(batchSize).ToList();

                            if (modelDataBatch.Count == 0)
                            {
                                return new UploadTableResult { Success = false };
                            }

                            _webserviceErrorMessage = "";
                            Debug.WriteLine(string.Format("Attempting to synchronise {0} records for {1}", modelDataBatch.Count, typeof(TData).Name));

                            percentage = (int)Math.Round((current + 1d) / modelDataBatch.Count * 100);
                            amountPer = modelDataBatch.Count;
                            current = 0;
                            EmailMessagePublish = true;

                            insertCount = modelDataBatch.Count;
                            if (preLoopAction != null)
                            {
                                preLoopAction(modelDataBatch);
                            }
                            if (preLoopActionAsync != null)
                            {
                                await preLoopActionAsync(modelDataBatch);
                            }

                            List<Task> foreignKeyActionTasks = new List<Task>();

                            if (hasIdentity)
                            {
                                hasIdentity = true;
                                storesUpdatedId = insertUpdateFunction != null;
                                storedDateTime = DateTime.UtcNow;
                            }

#if DEBUG
                            overallStopWatch.Stop();
                            preLoopTimeTaken = preLoopTimeTaken.Add(overallStopWatch.Elapsed);
                            overallStopWatch.Start();
#endif
                            if (thisTask.Cancelled)
                            {
                                thisTask.CancelCompleted = true;
                                return new UploadTableResult { Success = false, ShowErrorMessage = !thisTask.Cancelled };
                            }

                            var totalUnmodifiedItemsPrior = totalUnmodifiedItems;
                            foreach (TData dataItem in modelDataBatch)
                            {
                                current++;

                                // The Raygun FullSync crash might be something to do with lots of messages (10,850+) being received. Prevent the crash by catering for this.
                                if (current == (int)Math.Round((amountPer - 5) / 5f) + (totalUnmodifiedItems - totalUnmodifiedItemsPrior))
                                {
                                    EmailMessagePublish = false;
                                    percentage = (int)Math.Round((current + 1d) / modelDataBatch.Count * 100);
                                    _messenger.Publish(SyncMessage.NewMessage(this, new SyncMessage.SyncMessageProgress(percentage + "%", amountPer, (int)Math.Round(amountPer / 5f) + 1)));
                                }
                                else if (amountPer > (int)Math.Round(amountPer / 5f))
                                {
                                    percentage = (int)Math.Round((current + 1d) / modelDataBatch.Count * 100);
                                    _messenger.Publish(SyncMessage.NewMessage(this, new SyncMessage.SyncMessageProgress(percentage + "%", amountPer, current + 1)));

                                    if (current == amountPer - (int)((amountPer + 1) / 5f))
                                    {
                                        EmailMessagePublish = true;
                                        totalUnmodifiedItemsPrior = totalUnmodifiedItems;
                                        current = 0;
                                    }
                                }

                                // The webservice takes a specific object type as a param - not a List<T> where the objects inherit from that type.
                                // All uploadable objects inherit from UploadableObject - the abstract base class.
                                // So here we convert the Asset_Repo or JobTask_Repo to the proper service type.
                                var serviceItem = dataItem.MapUsingCustomConversion<TData, TService>();
                                if (credentials.AccessToken == null)
                                {
                                    credentials.AccessToken = "";    // Avoid a null value for secure storage..
                                }

                                additionalFieldSetting?.Invoke(dataItem, serviceItem);
                                if (typeof(TData) == typeof(Model.Asset))
                                {
                                    ((AssetService)(object)serviceItem).Credentials = credentials.GetWebserviceCredentials();
                                }
                                else if (typeof(TData) == typeof(Model.AssetJobList))
                                {
                                    ((AssetJobListService)(object)serviceItem).Credentials = credentials.GetWebserviceCredentials();
                                }
                                else
                                {
                                    serviceItem.Credentials = credentials.GetWebserviceCredentials();
                                }

                                var serviceData = insertUpdateFunction(dataItem, serviceItem);

                                if (thisTask.Cancelled)
                                {
                                    thisTask.CancelCompleted = true;
                                    return new UploadTableResult { Success = false, ShowErrorMessage = !thisTask.Cancelled };
                                }

                                if (typeof(TResponse) == typeof(ClientAlert))
                                {
                                    _messenger.Publish(new ClientAlertMessage(this, (ClientAlert)(object)serviceData));
                                }
                                if (typeof(TResponse) == typeof(InteractiveAlert))
                                {
                                    _messenger.Publish(new InteractiveAlertMessage(this, (InteractiveAlert)(object)(ClientAlert)(object)serviceData));
                                }

                                // Note that due to the desktop going down and posting incremental sync results, the WebServiceWorkarea table can be uploaded more than once per FullSync, but this class deals with that. When hasIdentity is false.
#if DEBUG
                                overallStopWatch.Stop();
                                loopOnDataItemsTime = loopOnDataItemsTime.Add(overallStopWatch.Elapsed);
                                overallStopWatch.Start();
#endif

                                if (thisTask.Cancelled)
                                {
                                    thisTask.CancelCompleted = true;
                                    return new UploadTableResult { Success = false, ShowErrorMessage = !thisTask.Cancelled };
                                }

                                if (insertUpdateFunction != null)
                                {
                                    var itemArray = getObjectFromResponse(serviceData);
                                    credentials = getCredentialsFromResponse(serviceData);
                                    _webserviceErrorMessage = credentials.ErrorMessage;

                                    if (thisTask.Cancelled)
                                    {
                                        thisTask.CancelCompleted = true;
                                        return new UploadTableResult { Success = false, ShowErrorMessage = !thisTask.Cancelled };
                                    }

                                    // Don't like the ByRef below, could link the model tables with a field, but the downloaded ones need updating too
                                    if (itemArray == null || serviceData == null)
                                    {
                                        return new UploadTableResult { Success = false };
                                    }
                                    else
                                    {
                                        if (!(dataItem is AssetBatchItem))
                                        {
                                            if (!(((UploadableObject)(object)itemArray).Unmodified)) // Unmodified = false for rows that need uploading to the webserver.
                                            {
                                                selfReferencingModelDataItems.Add(new SelfReference<TData> { Item = dataItem, ReferencedItem = dataItem });
                                            }
                                            else
                                            {
                                                totalUnmodifiedItems++;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    selfReferencingModelDataItems.Add(new SelfReference<TData> { Item = dataItem, ReferencedItem = dataItem });
                                }
#if DEBUG
                                overallStopWatch.Stop();
                                loopOnDataItemsTime = loopOnDataItemsTime.Add(overallStopWatch.Elapsed);
                                overallStopWatch.Start();
#endif

                                if (thisTask.Cancelled)
                                {
                                    thisTask.CancelCompleted = true;
                                    return new UploadTableResult { Success = false, ShowErrorMessage = !thisTask.Cancelled };
                                }

                                if (insertUpdateFunction != null)
                                {
                                    insertResultErrorMessage = null;
                                    insertResultAction = None<TResponse>;
                                    insertResultStatus = ((UploadableObject)(object)getObjectFromResponse(serviceData)).Status;
                                    serviceItem = getObjectFromResponse(serviceData);

                                    if (insertResultStatus != null && !string.IsNullOrWhiteSpace(insertResultStatus.ErrorMessage))
                                    {
                                        Mvx.IoCProvider.Resolve<IJobRepository>().InsertErrorMessageLog($"Upload:{tableName}", insertResultStatus.ErrorMessage, $"Upload-{insertResultStatus.Result.ToString()}", row_id: insertResultStatus.Id);
                                    }
                                    if (insertResultStatus?.Result == ActionResult.ExceedsIdentityLimit)
                                    {
                                        triggerExceedIdentityLimit = true;

                                    }
                                    if (insertResultStatus != null && !insertResultStatus.Success)
                                    {
                                        insertResultStatus.Dispose();
                                        return new UploadTableResult { Success = false };
                                    }

                                    if (!hasIdentity || !storesUpdatedId)
                                    {
                                        foreach (Func<int, TService, Task> fKAction in foreignKeyActions ?? new List<Func<int, TService, Task>>())
                                        {
#if DEBUG
                                            overallStopWatch.Stop();
                                            foreignKeyTime = foreignKeyTime.Add(overallStopWatch.Elapsed);
                                            overallStopWatch.Start();
#endif

                                            if (thisTask.Cancelled)
                                            {
                                                thisTask.CancelCompleted = true;
                                                return new UploadTableResult { Success = false, ShowErrorMessage = !thisTask.Cancelled };
                                            }

                                            _messenger.Publish(SyncMessage.NewMessage(this, new SyncMessage.SyncMessageProgress(percentage + "%", amountPer, current + 1,
                                                           "Uploading " + (humanReadableName ?? humanReadable),
                                                           foreignKeyActions.Count > 1 ? fKAction.Target.GetType().BaseType.GetGenericArguments()[0].Name.Replace("_", ".") : "")));

                                            if (typeof(TResponse) == typeof(ClientAlert))
                                            {
                                                await fKAction((int)(insertResultStatus.Modified ? 0 : insertResultStatus.Id), (TService)getObjectFromResponse(serviceData));
                                            }
                                            else
                                            {
                                                foreignKeyActionTasks.Add(fKAction((int)(insertResultStatus.Modified ? 0 : insertResultStatus.Id), (TService)getObjectFromResponse(serviceData)));
                                            }
                                        }

#if DEBUG
                                        overallStopWatch.Stop();
                                        loopOnDataItemsTime = loopOnDataItemsTime.Add(overallStopWatch.Elapsed);
                                        overallStopWatch.Start();
#endif

                                        if (thisTask.Cancelled)
                                        {
                                            thisTask.CancelCompleted = true;
                                            return new UploadTableResult { Success = false, ShowErrorMessage = !thisTask.Cancelled };
                                        }

                                        if (typeof(TResponse) == typeof(ClientAlert))
                                        {
                                            if (postUploadActionAsync != null)
                                                await postUploadActionAsync((int)(insertResultStatus.Modified ? 0 : insertResultStatus.Id), (TService)getObjectFromResponse(serviceData));
                                        }
                                        else
                                        {
                                            if (postUploadActionAsync != null)
                                                foreignKeyActionTasks.Add(postUploadActionAsync((int)(insertResultStatus.Modified ? 0 : insertResultStatus.Id), (TService)getObjectFromResponse(serviceData)));
                                        }
                                        insertResultStatus.Dispose();
                                    }
                                    else
                                    {
                                        if (idChanged != null)
                                        {
                                            idChanged(modelDataBatch, dataItem.Id, (int)insertResultStatus.Id);
                                        }
                                        selfReferencingModelDataItems[selfReferencingModelDataItems.Count - 1].Item.Id = (int)insertResultStatus.Id;
                                        selfReferencingModelDataItems[selfReferencingModelDataItems.Count - 1].Item.LastSync = storedDateTime.ToString(Constants.DATETIME_STORED_FORMAT_UTC);

                                        if (thisTask.Cancelled)
                                        {
                                            thisTask.CancelCompleted = true;
                                            return new UploadTableResult { Success = false, ShowErrorMessage = !thisTask.Cancelled };
                                        }

                                        if (typeof(TResponse) == typeof(ClientAlert))
                                        {
                                            await UpdateId(dataItem, serviceItem, tableName, repository, foreignKeyActions, host);
                                        }
                                        else
                                        {
                                            foreignKeyActionTasks.Add(UpdateId(dataItem, serviceItem, tableName, repository, foreignKeyActions, host));
                                        }
#if DEBUG
                                        overallStopWatch.Stop();
                                        finalLoopTime = finalLoopTime.Add(overallStopWatch.Elapsed);
                                        overallStopWatch.Start();
#endif

                                        if (thisTask.Cancelled)
                                        {
                                            thisTask.CancelCompleted = true;
                                            return new UploadTableResult { Success = false, ShowErrorMessage = !thisTask.Cancelled };
                                        }

                                        continue;
                                    }
                                }
                                else
                                {
                                    selfReferencingModelDataItems[selfReferencingModelDataItems.Count - 1].Item.LastSync = storedDateTime.ToString(Constants.DATETIME_STORED_FORMAT_UTC);
                                    if (typeof(TResponse) == typeof(ClientAlert))
                                    {
                                        await UpdateId(dataItem, serviceItem, tableName, repository, foreignKeyActions, host);
                                    }
                                    else
                                    {
                                        foreignKeyActionTasks.Add(UpdateId(dataItem, serviceItem, tableName, repository, foreignKeyActions, host));
                                    }
                                    continue;
                                }

                            }

#if DEBUG
                            overallStopWatch.Stop();
                            loopOnDataItemsTime = loopOnDataItemsTime.Add(overallStopWatch.Elapsed);
                            overallStopWatch.Start();
#endif
                            if (thisTask.Cancelled)
                            {
                                thisTask.CancelCompleted = true;
                                return new UploadTableResult { Success = false, ShowErrorMessage = !thisTask.Cancelled };
                            }

                            selfReferencingModelDataItems[selfReferencingModelDataItems.Count - 1].Item.LastSync = storedDateTime.ToString(Constants.DATETIME_STORED_FORMAT_UTC);

                            await Task.WhenAll(foreignKeyActionTasks);
#if DEBUG
                            overallStopWatch.Stop();
                            finalLoopTime = finalLoopTime.Add(overallStopWatch.Elapsed);
                            overallStopWatch.Start();
#endif
                            if (thisTask.Cancelled)
                            {
                                thisTask.CancelCompleted = true;
                                return new UploadTableResult { Success = false, ShowErrorMessage = !thisTask.Cancelled };
                            }
                            foreignKeyActionTasks.Clear();

                            updated = selfReferencingModelDataItems.Select((item) =>
                            {
                                return item.ReferencedItem;
                            }).ToList();

                            // Inform user if too many rows are submitted to be processed
                            var totalSubmittedPrior = totalSubmitted;
                            totalSubmitted = updated.Count + totalUnmodifiedItems;
                            _messenger.Publish(new SyncMessage(this)
                            {
                                TotalSubmittedItemsHasOffset = true,
                                TotalSubmittedItemsOffset = Utilities.GetRowPerformanceTotalFromRows(totalSubmitted),
                                TotalSubmittedItems = Utilities.GetRowPerformanceTotalFromRows(totalSubmittedPrior)
                            });

#if DEBUG
                            overallStopWatch.Stop();
                            postLoopTime = postLoopTime.Add(overallStopWatch.Elapsed);
#endif
                            if (updated.Count() == 0)
                            {
                                Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(SyncMessage.NewMessage(this, new SyncMessage.SyncMessageProgress(percentage + "%", amountPer, amountPer)));
                                return new UploadTableResult { Success = false };
                            }

                            modelDataItems = modelDataItems.Except(modelDataBatch).ToList();
                        }
                        #endregion
                    }

                    success = true;
                    if (thisTask.Cancelled)
                    {
                        thisTask.CancelCompleted = true;
                        return new UploadTableResult { Success = false, ShowErrorMessage = !thisTask.Cancelled };
                    }
                    break;
                }
                catch (SyncV2UploadException exV2)
                {
                    Mvx.IoCProvider.Resolve<IMvxLog>().Error(exV2, exV2.Message);
                    Mvx.IoCProvider.Resolve<IJobRepository>().InsertErrorMessageLog($"SyncV2_{tableName}", string.Format("SyncV2_ERROR_{0}", credentials.ClientName ?? "mobile_device"), exV2.Message);
                    batchSizeOverride = batchSizeOverride / 2;
                }
                catch (SyncV2CompressionException exSyncV2)
                {
                    Mvx.IoCProvider.Resolve<IMvxLog>().Error(exSyncV2, exSyncV2.Message);
                    Mvx.IoCProvider.Resolve<IJobRepository>().InsertErrorMessageLog($"SYNC_V2_COMPRESSION_{tableName}", string.Format("SYNC_COMPRESSION_{0}", credentials.ClientName ?? "mobile_device"), exSyncV2.Message);
                    batchSizeOverride = batchSizeOverride / 2;
                    if (batchSizeOverride == 0)
                    {
                        isSyncV2 = false;
                    }
                }
                catch (Exception ex)
                {
                    Mvx.IoCProvider.Resolve<IMvxLog>().Error(ex, ex.Message);
                    Mvx.IoCProvider.Resolve<IJobRepository>().InsertErrorMessageLog($"EXCEPTION_ERROR_{tableName}", string.Format("EXCEPTION_ERROR_{0}", credentials.ClientName ?? "mobile_device"), ex.Message);
                    if (thisTask.Cancelled)
                    {
                        thisTask.CancelCompleted = true;
                        return new UploadTableResult { Success = false, ShowErrorMessage = !thisTask.Cancelled };
                    }
                    return new UploadTableResult { Success = false };
                }
            }

            if (!success)
            {
                if (thisTask.Cancelled)
                {
                    thisTask.CancelCompleted = true;
                    return new UploadTableResult { Success = false, ShowErrorMessage = !thisTask.Cancelled };
                }
                return new UploadTableResult { Success = false };
            }
            else
            {
                //if foreignkey actions then leave wait... else continue
                if (foreignKeyActions == null || foreignKeyActions.Count <= 0)
                {
                    if (updated.Count > 0)
                    {
                        if (hasIdentity && repository is IWritableRepositoryNoTableChangedEvent<TData>)
                        {
                            ((IWritableRepositoryNoTableChangedEvent<TData>)repository).UpdateAll(updated);
                        }
                        else
                        {
                            await repository.UpdateAll(updated);
                        }
                    }
                }
            }

#if DEBUG
            overallStopWatch.Stop();
            foreignKeyTime = foreignKeyTime.Add(overallStopWatch.Elapsed);
            overallStopWatch.Start();
#endif

            if (thisTask.Cancelled)
            {
                thisTask.CancelCompleted = true;
                return new UploadTableResult { Success = false, ShowErrorMessage = !thisTask.Cancelled };
            }

            _messenger.Publish(SyncMessage.NewMessage(this));

            _prefsRepo.SetString(Constants.SYNC_FOLDER_NAME_KEY, Constants.SYNC_DEVICE_PREFS_FOLDER_NAME);

            if (triggerExceedIdentityLimit)
            {
                Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new StockTakeRequiredMessage(this));
            }


#if DEBUG
            overallStopWatch.Stop();
            postLoopTime = postLoopTime.Add(overallStopWatch.Elapsed);
#endif

            if (thisTask.Cancelled)
            {
                thisTask.CancelCompleted = true;
                return new UploadTableResult { Success = false, ShowErrorMessage = !thisTask.Cancelled };
            }
            else { return new UploadTableResult() { Success = false }; }
        }

        public async Task<bool> UploadInspectionStatusTable(TaskCancel thisTask)
        {
            ScreenOnToken screenOnTokenForUploadInspectionStatus = _hardwareService.GetScreenOnToken();
            _hardwareService.KeepScreenOn(screenOnTokenForUploadInspectionStatus);
            try
            {
                if (!(new List<NetworkAccess> { NetworkAccess.ConstrainedInternet, NetworkAccess.Internet }).Contains(Xamarin.Essentials.Connectivity.NetworkAccess))
                {
                    thisTask.CancelCompleted = true;
                    return false;
                }
                // We don't want to upload status/location info while syncing
                if (_syncTask != null && _syncTask.CancelCompleted == false)
                {
                    thisTask.CancelCompleted = true;
                    return false;
                }

                lock (_uploadInspectionStatusLock)
                {
                    _uploadInspectionStatusTask?.Cancel();

                    _uploadInspectionStatusTask = thisTask;
                }

                if (thisTask.Cancelled)
                {
                    thisTask.CancelCompleted = true;
                    return false;
                }

                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                var credentials = GetCredentials();
                var host = await fullSyncService.GetUrlAndHandleVersionInformation(credentials);

                if (host == null || thisTask.Cancelled)
                {
                    thisTask.CancelCompleted = true;
                    return false;
                }

                // The sync endpoint of each webservice is married to the InspectionService.Endpoint
                var sync = new SynchronisationWS.Synchronisation(Url.GetUrl(host, Url.EndPoint.Sync));
                sync.Timeout = Constants.WebServiceTimeout;

                var inspectionStatusRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<Model.InspectionStatus_>>();
                var inspectionRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<Model.Inspection>>();

                var selectStatement = @"select InspectionStatus.* from InspectionStatus "
                    + "inner join Inspection on InspectionStatus.InspectionID=Inspection._id "
                    + "where (InspectionStatus.LastSync is null or InspectionStatus.Modified > InspectionStatus.LastSync) "
                    + "and (Inspection.JobID is null or Inspection.JobID > 0) "
                    + "and InspectionStatus.InspectionID > 0";

                var inspectionStatuses = await inspectionStatusRepository.ExecuteQuery(selectStatement);
                if (inspectionStatuses.Count == 0) return false;

                var responseData = await UploadTable(thisTask, credentials, inspectionStatusRepository, (InspectionStatus, webSvcInspectionStatus) =>
                    {
                        return sync.InsertUpdateStatus(credentials, webSvcInspectionStatus);
                    },

                    (InsertUpdateResponseOfInspectionStatus response) =>
                    {
                        return response.Inserted;
                    },

                    (InsertUpdateResponseOfInspectionStatus response) =>
                    {
                        return response.Credentials.GetSynchronisationCredentials();
                    },

                    tableName: "InspectionStatus",
                    host: host,
                    uploadedTables: null,
                    selectStatement: selectStatement,
                    fullSyncService: fullSyncService
                );

                return responseData.Success;
            }
            finally
            {
                _hardwareService.AllowScreenOff(screenOnTokenForUploadInspectionStatus);
            }
        }

        public async Task<bool> UploadInspectionTrackingTable(TaskCancel thisTask)
        {
            ScreenOnToken screenOnTokenForUploadInspectionStatus = _hardwareService.GetScreenOnToken();
            _hardwareService.KeepScreenOn(screenOnTokenForUploadInspectionStatus);
            try
            {
                if (!(new List<NetworkAccess> { NetworkAccess.ConstrainedInternet, NetworkAccess.Internet }).Contains(Xamarin.Essentials.Connectivity.NetworkAccess))
                {
                    thisTask.CancelCompleted = true;
                    return false;
                }
                // We don't want to upload status/location info while syncing
                if (_syncTask != null && _syncTask.CancelCompleted == false)
                {
                    thisTask.CancelCompleted = true;
                    return false;
                }

                lock (_uploadInspectionTrackingLock)
                {
                    _uploadInspectionTrackingTask?.Cancel();

                    _uploadInspectionTrackingTask = thisTask;
                }

                if (thisTask.Cancelled)
                {
                    thisTask.CancelCompleted = true;
                    return false;
                }

                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                var credentials = GetCredentials();
                var host = await fullSyncService.GetUrlAndHandleVersionInformation(credentials);

                if (host == null || thisTask.Cancelled)
                {
                    thisTask.CancelCompleted = true;
                    return false;
                }

                // The sync endpoint of each webservice is married to the InspectionService.Endpoint
                var sync = new SynchronisationWS.Synchronisation(Url.GetUrl(host, Url.EndPoint.Sync));
                sync.Timeout = Constants.WebServiceTimeout;

                var inspectionTrackingRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<Model.InspectionTracking>>();
                var inspectionRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<Model.Inspection>>();

                string selectStatement = @"select InspectionTracking.* from InspectionTracking "
                    + "inner join Inspection on InspectionTracking.InspectionID=Inspection._id "
                    + "where (InspectionTracking.LastSync is null or InspectionTracking.Modified > InspectionTracking.LastSync) "
                    + "and (Inspection.JobID is null or Inspection.JobID > 0) "
                    + "and InspectionTracking.InspectionID > 0";

                var inspectionTrackings = await inspectionTrackingRepository.ExecuteQuery(selectStatement);
                if (inspectionTrackings.Count == 0) return false;

                var responseData = await UploadTable(thisTask, credentials, inspectionTrackingRepository, (InspectionTracking, webSvcInspectionTracking) =>
                        {
                            return sync.InsertUpdateTrack(credentials, webSvcInspectionTracking);
                        },

                    (InsertUpdateResponseOfInspectionTracking response) =>
                    {
                        return response.Inserted;
                    },

                    (InsertUpdateResponseOfInspectionTracking response) =>
                    {
                        return response.Credentials.GetSynchronisationCredentials();
                    },

                    tableName: "InspectionTracking",
                    host: host,
                    uploadedTables: null,
                    selectStatement: selectStatement,
                    fullSyncService: fullSyncService
                );

                return responseData.Success;
            }
            finally
            {
                _hardwareService.AllowScreenOff(screenOnTokenForUploadInspectionStatus);
            }
        }

        public async Task<bool> UploadDocumentTable(TaskCancel thisTask)
        {
            if (!(new List<NetworkAccess> { NetworkAccess.ConstrainedInternet, NetworkAccess.Internet }).Contains(Xamarin.Essentials.Connectivity.NetworkAccess))
            {
                thisTask.CancelCompleted = true;
                return false;
            }

            lock (_uploadDocumentLock)
            {
                _uploadDocumentTask?.Cancel();

                _uploadDocumentTask = thisTask;
            }

            if (thisTask.Cancelled)
            {
                thisTask.CancelCompleted = true;
                return false;
            }

            var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
            var credentials = GetCredentials();
            var host = await fullSyncService.GetUrlAndHandleVersionInformation(credentials);

            if (host == null || thisTask.Cancelled)
            {
                thisTask.CancelCompleted = true;
                return false;
            }

            // The sync endpoint of each webservice is married to the InspectionService.Endpoint
            var sync = new SynchronisationWS.Synchronisation(Url.GetUrl(host, Url.EndPoint.Sync));
            sync.Timeout = Constants.WebServiceTimeout;

            var documentRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<Model.Document>>();

            string selectStatement = "select Document.* from Document where Document.LastSync is null or Document.Modified > Document.LastSync";

            var documents = await documentRepository.ExecuteQuery(selectStatement);
            if (documents.Count == 0) return false;

            var responseData = await UploadTable(thisTask, credentials, documentRepository, (Document, webSvcDocument) =>
                {
                    return sync.InsertUpdateDocument(credentials, webSvcDocument);
                },

                (InsertUpdateResponseOfDocument response) =>
                {
                    return response.Inserted;
                },

                (InsertUpdateResponseOfDocument response) =>
                {
                    return response.Credentials.GetSynchronisationCredentials();
                },

                tableName: "Document",
                host: host,
                uploadedTables: null,
                foreignKeyActions: null,
                selectStatement: selectStatement,
                fullSyncService: fullSyncService
            );

            return responseData.Success;
        }
        private class SelfReference<T> where T : ITable
        {
            public T Item { get; set; }
            public T ReferencedItem { get; set; }
        }

        private async Task<TData> UpdateId<TData, TService>(TData dataItem, TService serviceItem, string tableName,
            IWritableRepositoryAsync<TData> repository, List<Func<int, TService, Task>> foreignKeyActions, string host)
            where TData : class, ITableUploadable, new()
            where TService : UploadableObject
        {
            // This test is required because of the local method: `being Download...(bool hideDialog,` - which calls itself (i.e. is recursive).
            // This recursion causes the same records to be uploaded multiple times.
            // This code is needed for uploaded inspections because upload inspection groups etc. need to reference the local id.
            if (!dataItem.AreIdsFor(serviceItem))
                return default(TData);

            if (serviceItem.Id != dataItem.Id)
            {
                await UpdateChildren<MessageLog>(Mvx.IoCProvider.Resolve<IMessageLogRepository>(), "MessageLog", $"Code={dataItem.Id} AND TableName='{tableName}'", (t) =>
                {
                    t.Code = (int)serviceItem.Id;
                });



                if (dataItem is ICaptureEventChildTable)
                {
                    // Only need to save data item once - if the id doesn't change then we don't need to update the value
                    if (dataItem.HashGenerated || dataItem.Id != serviceItem.Id)
                    {
                        ((dynamic)dataItem).CaptureEventId = serviceItem.Id;
                        await repository.UpdateAsync(dataItem, true);
                        if (dataItem.Id != serviceItem.Id)
                        {
                            { await UpdateChildren(repository, tableName, $"CaptureEventId={dataItem.Id}", (t) => { ((dynamic)t).CaptureEventId = serviceItem.Id; }); }
                        }
                    }
                }

                if ((dataItem is SerialNumber || dataItem is Model.Component) && tableName != Constants.SERIAL_REGISTERED_LOCATION_TABLENAME && tableName != Constants.COMPONENT_REGISTERED_LOCATION_TABLENAME)
                {
                    dataItem.Id = (int)serviceItem.Id;
                    dataItem.HashKey = string.Format("id{0}", serviceItem.Id);
                    await repository.UpdateAsync(dataItem, true);
                }

                if (foreignKeyActions != null)
                {
                    foreach (Func<int, TService, Task> fKAction in foreignKeyActions)
                    {
                        await fKAction((int)serviceItem.Id, serviceItem);
                    }
                }

                if (dataItem is ISyncDownloadable)
                {
                    _messenger.Publish(new DownloadMessage(this, (ISyncDownloadable)dataItem)
                    {
                        DownloadType = DownloadMessage.DownloadMessageType.IDChanged,
                        OldID = dataItem.Id,
                        NewID = (int)serviceItem.Id,
                        Hostname = host,
                        ClientName = Settings.GetUsername()
                    });
                }


                if (tableName == Constants.DOCUMENT_TABLENAME && dataItem is Model.Document docItem)
                {
                    var syncService = Mvx.IoCProvider.Resolve<IUploadSyncService>();
                    var resAttach = Mvx.IoCProvider.Resolve<IResidualAttachmentService>();

                    System.Diagnostics.Debug.WriteLine($"Found document table match for return information");

                    switch (docItem.Associations_.AssociationType)
                    {
                        case Model.Inspection.TABLE_NAME://upload to inspection and residual ones
                            syncService.GetInspectionRepository().getInspectionUsing_Id((int)docItem.Associations_.AssociationID, (eachInspection) =>
                            {
                                syncService.GetResidualAttachmentsRepository().GetAll_ResiAttachments_for_Insp((int)eachInspection._id, (eachResidualAttachment) =>
                                {
                                    resAttach.UploadResidualDocument(eachInspection.ToRealmModel_v2().ToRepoModel(), eachResidualAttachment.ToModel(), suppressException: true);
                                });
                            });
                            break;
                        default:
                            System.Diagnostics.Debug.WriteLine($"Found document table match for return information - NO ELSES ");
                            break;
                    }
                }
            }

            return dataItem;
        }


        private static async Task UpdateChildren<T>(IWritableRepositoryAsync<T> repo, string tableName, string getClause, Action<T> PropertySet) where T : class, ITable, new()
        {
            string selectStatement = "select * from " + tableName + " where " + getClause;

            var data = await repo.ExecuteQuery(selectStatement);
            foreach (T d in data)
            {
                if (PropertySet != null)
                    PropertySet(d);

                await repo.UpdateAsync(d, true);
            }
        }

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

        public async Task UpdateDeviceLicenseInfo(SynchronisationCredentials credentials, List<DeviceLicenseInfo> infos)
        {
            var host = await Mvx.IoCProvider.Resolve<IFullSyncService>().GetUrlAndHandleVersionInformation(credentials);

            if (host == null) return;

            var sync = new SynchronisationWS.Synchronisation(Url.GetUrl(host, Url.EndPoint.Sync));
            sync.Timeout = Constants.WebServiceTimeout;
            var infosToSend = infos.ConvertAll((info) =>
            {
                return new SynchronisationWS.DeviceLicenseInfo() { Key = info.Key, Value = info.Value };
            });

            sync.InsertUpdateDeviceLicenseInfo(credentials.GetWebserviceCredentials(), infosToSend.ToArray());
        }


        static void None<TResponse>(TResponse responseData)
        {
        }

        static void Nothing<TService>(TService service)
        {

        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (!FullSyncService.SyncStoppedForNoInternet && SyncStoppedForNoInternet && new List<NetworkAccess> { NetworkAccess.ConstrainedInternet, NetworkAccess.Internet }.Contains(e.NetworkAccess))
            {
                Upload(null, null, null, null, true);
            }
        }

        private class UploadTableResult
        {
            public bool Success { get; set; }
            public bool ShowErrorMessage { get; set; } = true;
        }

        public async Task<bool> SendJobPDFToEmail(int jobID, string timezoneID, string emailAddress, JobPDFType pdfType)
        {
            var credentials = GetCredentials();
            var host = await Mvx.IoCProvider.Resolve<IFullSyncService>().GetUrlAndHandleVersionInformation(credentials);

            if (host == null)
                return false;

            var sync = new SynchronisationWS.Synchronisation(Url.GetUrl(host, Url.EndPoint.Sync));
            sync.Timeout = Constants.WebServiceTimeout;
            bool onlyTheseInspections = pdfType == JobPDFType.IndividualSelection || pdfType == JobPDFType.IndividualAndPartDocSelection;
            bool isPartDoc = pdfType == JobPDFType.PartDocSelection || pdfType == JobPDFType.IndividualAndPartDocSelection;
            return sync.SendJobPDFToEmail(credentials.GetWebserviceCredentials(), jobID, timezoneID, emailAddress, onlyTheseInspections, isPartDoc);
        }

        public async Task<bool> SendInspectionPDFToEmail(int? inspectionID, int inspectionGroupID, string timezoneID, string emailAddress)
        {
            var credentials = GetCredentials();
            var host = await Mvx.IoCProvider.Resolve<IFullSyncService>().GetUrlAndHandleVersionInformation(credentials);

            if (host == null)
                return false;

            var sync = new SynchronisationWS.Synchronisation(Url.GetUrl(host, Url.EndPoint.Sync));
            sync.Timeout = Constants.WebServiceTimeout;
            return sync.SendInspectionPDFToEmail(credentials.GetWebserviceCredentials(), inspectionID, inspectionGroupID, timezoneID, emailAddress);
        }

        public async Task<List<AutoPilotImage>> SendAutoPilotPhotosForProcessing(List<AutoPilotImage> images)
        {
            var credentials = GetCredentials();
            var host = await Mvx.IoCProvider.Resolve<IFullSyncService>().GetUrlAndHandleVersionInformation(credentials);

            if (host == null)
                return new List<AutoPilotImage>();

            var sync = new SynchronisationWS.Synchronisation(Url.GetUrl(host, Url.EndPoint.Sync));
            sync.Timeout = Constants.WebServiceTimeout;
            ProcessAutoPilotPhotosResponse response = sync.ProcessAutoPilotPhotos(credentials.GetWebserviceCredentials(), new ProcessAutoPilotPhotosRequest() { PhotoFileNames = images.Select(api => Path.Combine(api.InspectionUniqueId ?? $"Orphan-{api.InspectionId}", api.Name)).ToArray() });

            List<AutoPilotImage> successfullyProcessed = new List<AutoPilotImage>();
            if (response?.Successful != null)
            {
                successfullyProcessed.AddRange(images.Where(api => response.Successful.Contains(Path.Combine(api.InspectionUniqueId ?? $"Orphan-{api.InspectionId}", api.Name))));
            }
            return successfullyProcessed;
        }

        internal static CloudMessageItemAction ToCloudMessageItemAction(string stringAction)
        {
            switch (stringAction)
            {
                case "Created":
                    return CloudMessageItemAction.Created;
                case "Updated":
                    return CloudMessageItemAction.Updated;
                case "Deleted":
                    return CloudMessageItemAction.Deleted;
                default:
                    throw new ArgumentOutOfRangeException(nameof(stringAction), stringAction, null);
            }
        }
    }
}
