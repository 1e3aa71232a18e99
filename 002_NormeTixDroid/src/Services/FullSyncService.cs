using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Services.Protocols;
using Acr.UserDialogs;
using NormeTix.Data.DataServices.Sync;
using NormeTix.Data.Repository;
using NormeTix.Droid.Extensions;
using NormeTix.Droid.SynchronisationWS;
using NormeTix.Droid.WebServices;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;
using NormeTix.WebServices;
using static NormeTix.DatabaseValue;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Plugin.WebBrowser;
using Xamarin.Essentials;
using SynchronisationCredentials =
    NormeTix.LocalModels.SynchronisationCredentials;

namespace NormeTix.Droid.Services
{
    public partial class FullSyncService : IFullSyncService
    {
        private const string ServerLogName = "Download";
        private const string ServerLogErrorName = "Sync Error";

        public static bool SyncStoppedForNoInternet { get; set; }
        public List<DeviceAction> PendingDeviceActions { get; set; }
        protected static TaskCancel _syncTask = null;
        private readonly object _syncTaskLock = new object();

        protected static bool _syncNotifications;

        
        private readonly IAppInfoService _appInfoService;
        private readonly ICacheService _cacheService;
        private readonly IConnectivityService _connectivityService;
        private readonly ICredentialFailureService _credentialFailureService;
        private readonly ICloudService _cloudService;
        private readonly IFileService _fileService;
        private readonly IHardwareService _hardwareService;
        private readonly ILogService _logService;
        private readonly IMvxMessenger _messenger;
        private readonly ISyncService _syncService;
        private readonly ISynchronisationService _synchronisationService;
        private readonly IUploadSyncService _uploadSyncService;
        private readonly IUserDialogs _userDialogService;
        private readonly IVersionInformationService _versionInformationService;
        private readonly IMvxWebBrowserTask _webBrowserTask;

        private readonly ScreenOnToken _screenOnToken;

        private const string LogKey = "FullSync";

        private readonly List<string> LogKeyList = new List<string>
            { LogKey };

        public string LastUsedHost => LastHost;
        public static string LastHost { get; set; }

        public static bool PendingRebuildAfterUpload { get; set; }
        
        public FullSyncService(IAppInfoService appInfoService, ICacheService cacheService,
            IConnectivityService connectivityService, ICredentialFailureService credentialFailureService,
            ICloudService cloudService, IFileService fileService, IHardwareService hardwareService,
            ILogService logService, IMvxMessenger messenger, ISyncService syncService,
            ISynchronisationService synchronisationService, IUploadSyncService uploadSyncService,
            IUserDialogs userDialogService, IVersionInformationService versionInformationService,
            IMvxWebBrowserTask webBrowserTask)
        {
            _appInfoService = appInfoService;
            _cacheService = cacheService;
            _connectivityService = connectivityService;
            _credentialFailureService = credentialFailureService;
            _cloudService = cloudService;
            _fileService = fileService;
            _hardwareService = hardwareService;
            _logService = logService;
            _messenger = messenger;
            _syncService = syncService;
            _synchronisationService = synchronisationService;
            _uploadSyncService = uploadSyncService;
            _userDialogService = userDialogService;
            _versionInformationService = versionInformationService;
            _webBrowserTask = webBrowserTask;
            // Subscribed for the service's lifetime; there is no matching unsubscribe.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            _screenOnToken = _hardwareService.GetScreenOnToken();
        }
        

        public SynchronisationCredentials GetCredentials()
        {
            return new SynchronisationCredentials
            {
                UserId = App.UserID,
                User = Plugin.SecureStorage.CrossSecureStorage.Current.GetValue("Username"),
                PasswordHash = Plugin.SecureStorage.CrossSecureStorage.Current.GetValue("Password"),
                RefreshToken = Plugin.SecureStorage.CrossSecureStorage.Current.GetValue("RefreshToken"),
                AccessToken = Plugin.SecureStorage.CrossSecureStorage.Current.GetValue("AccessToken"),
                TokenScheme = Plugin.SecureStorage.CrossSecureStorage.Current.GetValue("TokenScheme"),
                DeviceId = Constants.DeviceInfo.DeviceId
            };
        }

        public bool IsSyncing()
        {
            return _syncTask != null;
        }

        public async Task Stop(bool waitUntilStopped)
        {
            await _logService.AddLog(LogLevel.Info, ServerLogName, "Download sync being stopped");

            if (waitUntilStopped)
            {
                await _uploadSyncService.Stop(true);

                // Waits up to 30 seconds for the running sync to end, then clears the slot.
                await TaskCancelUtility.WaitToFinishThenSet(new TaskCancelUtility.WaitToFinishThenSetParameters
                {
                    MaximumTimeToWait = 30 * 1000,
                    NewTask = null,
                    NewTaskCancelled = null,
                    GetRunningTask = () => _syncTask,
                    RunningTaskLock = _syncTaskLock,
                    SetRunningTask = (TaskCancel taskCancel) => _syncTask = taskCancel,
                    WaitTimeElapsed = () => _logService.AddServerAndLocalLog(LogLevel.Error, "FullSyncService", "Download sync has been locked for too long, I give up.",
                        LastHost)
                });
            }
            else
            {
                // Without waiting, this only signals cancel; _syncTask stays set until the running
                // sync clears it.
                _syncTask?.Cancel();
                await _uploadSyncService.Stop(false);
            }

        }

        public bool CanSwitchUsers(SynchronisationCredentials credentials, int currentUserID, int newUserID, string lastHost)
        {
            LastHost = lastHost;
            var sync = new Synchronisation(Url.GetUrl(LastHost, Url.EndPoint.Sync))
            {
                Timeout = Constants.WebServiceTimeout
            };

            var webPageCredentials = credentials.GetWebserviceCredentials();

            return sync.CanSwitchUsers(webPageCredentials, currentUserID, newUserID);
        }

        public void Sync(bool uploadFirst, bool restartIfAlreadyRunning = true, Func<Task<bool>> waitUntilTrue = null, bool allowRebuild = true)
        {
            Task.Run(async () =>
            {
                await _logService.AddLog(LogLevel.Debug, LogKey, "RunFullSync Start");

                // When a sync exists and a restart is not wanted, this request is dropped.
                if (_syncTask != null && !restartIfAlreadyRunning)
                {
                    await _logService.AddLog(LogLevel.Error, ServerLogName, "Sync task already not running.");
                    return;
                };

                await _uploadSyncService.Stop(true);

                // With NewTask null this only waits up to 30 seconds for the previous sync to
                // finish and clears the slot.
                await TaskCancelUtility.WaitToFinishThenSet(new TaskCancelUtility.WaitToFinishThenSetParameters
                {
                    MaximumTimeToWait = 30 * 1000,
                    NewTask = null,
                    NewTaskCancelled = null,
                    GetRunningTask = () => _syncTask,
                    RunningTaskLock = _syncTaskLock,
                    SetRunningTask = (TaskCancel taskCancel) => _syncTask = taskCancel,
                    WaitTimeElapsed = () => _logService.AddServerAndLocalLog(LogLevel.Error, "FullSyncService", "Sync has been locked for too long, I give up.",
                        LastHost)
                });

                await _logService.AddLog(LogLevel.Debug, LogKey, $"RunFullSync Cancelling existing Sync and Upload tasks.");

                if (waitUntilTrue != null)
                {
                    // Polls the caller's condition every 3 seconds before starting; there is no
                    // limit, so a condition that never becomes true holds this worker forever.
                    while (!await waitUntilTrue())
                    {
                        await Task.Delay(3000);
                    };
                };

                
                TaskCancel thisTask = new TaskCancel();

                // Set outside the lock, so a concurrent caller could pass the wait above between
                // the clear and this assignment.
                _syncTask = thisTask;

                await _logService.AddLog(LogLevel.Debug, LogKey, $"RunFullSync starting existing sync task.");

                await RunFullSync();

                await _logService.AddLog(LogLevel.Debug, LogKey, "RunFullSync Complete");
            });
        }




        #region Sync functions

        private async Task<bool> SetLastHost(SynchronisationCredentials credentials, TaskCancel thisTask)
        {
            // A null result means the version check blocked the sync (forced update, unknown
            // version, maintenance) or returned no URL, so the sync flags are cleared and the
            // caller is told to stop.
            LastHost = await GetUrlAndHandleVersionInformation(credentials);

            if (LastHost == null)
            {
                await _logService.AddLog(LogLevel.Error, "FullSyncService", "Bailing from SetLastHost as LastHost is null " + LastHost);

                ClearSyncFlags(thisTask);
                return false;
            };

            return true;
        }

        public async Task<string> GetUrlAndHandleVersionInformation(SynchronisationCredentials credentials = null)
        {
            var versionInfo = await _versionInformationService.GetVersionInformation();

            credentials = credentials ?? GetCredentials();

            // A null version response falls through every case and ends with a null URL, which
            // callers treat as "do not sync".
            switch (versionInfo?.VersionStatus)
            {
                case VersionStatus.MustUpdate:
                    await _logService.AddServerAndLocalLog(LogLevel.Error, ServerLogName, $"Sync stopped as user is not on most recent version.", versionInfo?.Url);

                    if (await _userDialogService.ConfirmAsync(versionInfo?.Message ?? VersionInformationService.DefaultMustUpdateMessage,
                    VersionInformationService.DefaultMustUpdateTitle, "Open App Store", "Cancel"))
                    {
                        _webBrowserTask.ShowWebPage(_appInfoService.AppStoreUrl);
                    };

                    return null;

                // An optional update only prompts; execution falls through to return the URL, so
                // the sync carries on whatever the user chooses.
                case VersionStatus.OptionalUpdate:
                    if (await _userDialogService.ConfirmAsync(versionInfo?.Message ?? VersionInformationService.DefaultOptionalUpdateMessage,
                        VersionInformationService.DefaultOptionalUpdateTitle, "Open App Store", "Cancel"))
                    {
                        _webBrowserTask.ShowWebPage(_appInfoService.AppStoreUrl);
                    };

                    break;

                case VersionStatus.NoSuchVersion:
                    await _userDialogService.AlertAsync(versionInfo?.Message ?? VersionInformationService.DefaultNoSuchVersionMessage,
                    VersionInformationService.DefaultNoSuchVersionTitle, null);

                    return null;

                case VersionStatus.DownForMaintenance:
                    var inAllowedUsers = false;

                    // Allowed users are a semicolon-separated list; spaces are stripped and names
                    // compared case-insensitively, so "Ann; bob" matches "BOB".
                    if (!string.IsNullOrEmpty(versionInfo?.AllowedUsers))
                    {
                        var users = versionInfo.AllowedUsers.Replace(" ", "").Split(';');
                        foreach (var user in users)
                        {
                            // credentials.User comes from secure storage and is not null-checked,
                            // so a missing stored username throws here during maintenance.
                            if (user.ToLower() == credentials.User.ToLower())
                            {
                                inAllowedUsers = true;
                                break;
                            };
                        };
                    };

                    // Users not on the allow list are shown the maintenance message and the sync
                    // is refused; listed users continue as if the server were up.
                    if (!inAllowedUsers)
                    {
                        await _userDialogService.AlertAsync(
                            versionInfo?.Message ?? VersionInformationService.DefaultMaintenanceMessage,
                            VersionInformationService.DefaultMaintenanceTitle, null);

                        return null;
                    };

                    break;
            };

            // An empty URL is normalised to null so callers only need one check.
            return string.IsNullOrEmpty(versionInfo?.Url) ? null : versionInfo.Url;
        }

        /// <summary>
        /// Cancels the task, marks the cancel as complete and publishes a zero-step progress
        /// followed by Done, so the interface drops its progress display.
        /// </summary>
        private void ClearSyncFlags(TaskCancel thisTask)
        {
            thisTask?.Cancel();
            
            // CancelCompleted is set here so anything waiting on this task can see it has fully
            // stopped.
            if (thisTask != null )
                thisTask.CancelCompleted = true;

            var syncProgress = new SyncMessage.SyncMessageProgress
            {
                CurrentStep = 0,
                TotalSteps = 0
            };

            _messenger.Publish(new SyncMessage(this)
            {
                SyncMessageType = SyncMessage.MessageType.Progress,
                ProgressDetails = syncProgress
            });

            _messenger.Publish(new SyncMessage(this) { SyncMessageType = SyncMessage.MessageType.Done});
        }

        private List<SynchronisationWS.FieldValue> PopulateWSFieldValues(List<Models.FieldValue> fieldValues)
        {
            if (fieldValues == null)
                return null;

            var wsFieldValues = new List<SynchronisationWS.FieldValue>();

            fieldValues.ForEach(item =>
                wsFieldValues.Add(new SynchronisationWS.FieldValue
                {
                    TableName = item.TableName,
                    Swimlane = item.Swimlane,
                    RecordId = item.RecordId,
                    FieldInfoId = item.FieldInfoId,
                    Value = item.Value
                })
            );
            return wsFieldValues;
        }

        public void DownloadSingleTable(string table, bool downloadAll = false, bool includeRowsModifiedByThisDevice = false)
        {
            Task.Run(async () => await DownloadSingleTableAsync(table, downloadAll, null, null, includeRowsModifiedByThisDevice));
        }

        
        public async Task DownloadSingleTableAsync(string table, bool downloadAll = false, List<Models.FieldValue> fieldValues = null, DatabaseValue.FilterConjunction? filterConjunction = null, bool includeRowsModifiedByThisDevice = false, bool serverAlwaysWinsConflict = false)
        {
            // Reset before the version check so logs written before a host is resolved are not
            // sent to a previous host.
            LastHost = "";
            // Relatively crude way of ensuring only one download goes through at once.

            TaskCancel thisTask = new TaskCancel();

            try
            {
                // Uploads are stopped first so a download never runs alongside an upload.
                await _uploadSyncService.Stop(true);

                // Waits up to 30 seconds (30 * 1000 ms) for any running sync to finish, then
                // installs thisTask as the running task; a false result means it gave up and
                // nothing is downloaded.
                if (!await TaskCancelUtility.WaitToFinishThenSet(new TaskCancelUtility.WaitToFinishThenSetParameters
                {
                    MaximumTimeToWait = 30 * 1000,
                    NewTask = thisTask,
                    NewTaskCancelled = (TaskCancel taskCancel) => ClearSyncFlags(taskCancel),
                    GetRunningTask = () => _syncTask,
                    RunningTaskLock = _syncTaskLock,
                    SetRunningTask = (TaskCancel taskCancel) => _syncTask = taskCancel,
                    WaitTimeElapsed = () => _logService.AddServerAndLocalLog(LogLevel.Error, "FullSyncService", "Download sync has been locked for too long before doing single table download, I give up.",
                        LastHost)
                }))
                {
                    return;
                };


                // Cancellation is checked between each awaited step so a Stop call takes effect
                // without waiting for the whole download.
                if (thisTask.Cancelled)
                {
                    ClearSyncFlags(thisTask);
                    return;
                }

                // Without internet the method returns without clearing flags, so _syncTask stays
                // set to this task.
                if (!await _connectivityService.IsInternetAvailable())
                {
                    return;
                };

                if (thisTask.Cancelled)
                {
                    ClearSyncFlags(thisTask);
                    return;
                }

                SyncStoppedForNoInternet = false;

                // Starts at 0 of 1; a second step is added once the table parameters are ready,
                // giving 0/2 then 1/2.
                var syncProgress = new SyncMessage.SyncMessageProgress
                {
                    CurrentStep = 0,
                    TotalSteps = 1
                };

                _messenger.Publish(new SyncMessage(this)
                {
                    SyncMessageType = SyncMessage.MessageType.Progress,
                    ProgressDetails = syncProgress
                });
                

                var credentials = GetCredentials();

                // The result is not checked; on failure SetLastHost has already cancelled
                // thisTask, which the next check catches.
                await SetLastHost(credentials, thisTask);

                if (thisTask.Cancelled)
                {
                    ClearSyncFlags(thisTask);
                    return;
                }

                await _synchronisationService.WriteInfoLog(credentials, $"Download {table}", LastHost, _uploadSyncService);

                if (thisTask.Cancelled)
                {
                    ClearSyncFlags(thisTask);
                    return;
                }

                using (var sync = new Synchronisation(Url.GetUrl(LastHost, Url.EndPoint.Sync))) 
                {
                    sync.Timeout = Constants.WebServiceTimeout;

                    // Authenticates before downloading, and the server time captured now becomes
                    // the table's last-sync mark, so rows changed during the download are fetched
                    // again next time.
                    var authResponse = sync.AuthenticateAndGetTime(credentials.GetWebserviceCredentials());

                    var serverTime = authResponse.ServerTime.ToLong();

                    if (thisTask.Cancelled)
                    {
                        ClearSyncFlags(thisTask);
                        return;
                    }

                    var contractCouncilIds = await ContractCouncilIds.GetIds();

                    var syncTable =
                        await GetModifiedParametersForTable(table, contractCouncilIds.ContractIds,
                            contractCouncilIds.CouncilIds);

                    if (downloadAll)
                    {
                        // A 1900 date asks the server for every row instead of only recent
                        // changes.
                        syncTable.ModifiedSince = new DateTime(1900, 1, 1);
                    };

                    if (includeRowsModifiedByThisDevice)
                    {
                        // Clearing NotModifiedBy stops the server from leaving out rows this
                        // device itself changed.
                        syncTable.NotModifiedBy = null;
                    };

                    if (!fieldValues.IsNullOrEmpty())
                    {
                        var wsFieldValues = PopulateWSFieldValues(fieldValues);
                        syncTable.FieldValues = wsFieldValues?.ToArray();
                    }


                    syncProgress.TotalSteps += 1;
                    _messenger.Publish(new SyncMessage(this)
                    {
                        SyncMessageType = SyncMessage.MessageType.Progress,
                        ProgressDetails = syncProgress
                    });

                    if (thisTask.Cancelled)
                    {
                        ClearSyncFlags(thisTask);
                        return;
                    }

                    // DownloadTable returning false is folded into the cancelled flag so failure
                    // and cancellation share one exit path.
                    thisTask.Cancelled = thisTask.Cancelled | !await DownloadTable(sync, syncTable, credentials, LastHost, thisTask, serverAlwaysWinsConflict);

                    if (thisTask.Cancelled)
                    {
                        ClearSyncFlags(thisTask);
                        return;
                    }

                    syncProgress.CurrentStep += 1;
                    _messenger.Publish(new SyncMessage(this)
                    {
                        SyncMessageType = SyncMessage.MessageType.Progress,
                        ProgressDetails = syncProgress
                    });

                    // A filtered download fetches only part of the table, so the last-sync time is
                    // only moved for unfiltered downloads.
                    if (fieldValues.IsNullOrEmpty())
                    {
                        await _synchronisationService.SetLastSync(syncTable.TableName, serverTime);
                    };

                    if (thisTask.Cancelled)
                    {
                        ClearSyncFlags(thisTask);
                        return;
                    }

                    // The terminology cache is reloaded so new wording shows without a restart.
                    if (syncTable.TableName == "Terminology")
                    {
                        await Mvx.IoCProvider.Resolve<ITerminologyService>().LoadTerminology(App.CompanyID);
                    };
                };

                await _logService.AddServerLog(LogLevel.Info, ServerLogName, $"Download {table} complete", LastHost, true, credentials);

                // Releasing the running-task slot before Done lets a listener start a new sync
                // straight away.
                _syncTask = null;

                _messenger.Publish(new SyncMessage(this) { SyncMessageType = SyncMessage.MessageType.Done });

                syncProgress.TotalSteps = 0;
                _messenger.Publish(new SyncMessage(this)
                {
                    SyncMessageType = SyncMessage.MessageType.Progress,
                    ProgressDetails = syncProgress
                });
            }
            catch (SoapException e) when (_credentialFailureService.ExceptionMessageIsCredentialFailure(e.Message))
            {
                ClearSyncFlags(thisTask);
                await _credentialFailureService.HandleCredentialFailure(e.Message);
            }
            catch (Exception e)
            {
                // Logging itself may fail (for example no credentials or network), so it is
                // wrapped so cleanup below still runs.
                try
                {
                    var credentials = GetCredentials();

                    await _logService.AddServerAndLocalLog(LogLevel.Error, ServerLogErrorName,
                        $"Exception during download", e, LastHost, true, credentials);

                    _messenger.Publish(new SyncMessage(this)
                    {
                        SyncMessageType = SyncMessage.MessageType.Alert,
                        AlertDetails = new SyncMessage.SyncAlert
                        {
                            Error = true,
                            HumanMessage = "Data was unable to be downloaded from the server."
                        }
                    });

                }
                catch (Exception)
                {
                    System.Console.WriteLine("Can't even write logs on failure. Uh oh. DownloadSyncService.");
                };

                // Always runs, so the interface leaves its syncing state even when logging failed.
                ClearSyncFlags(thisTask);
            }
        }

        public async Task DeviceActionExecuted(SynchronisationCredentials credentials, string host, DeviceAction action)
        {

            using (var sync = new Synchronisation(Url.GetUrl(host, Url.EndPoint.Sync)))
            {
                sync.Timeout = Constants.WebServiceTimeout;

                var webPageCredentials = credentials.GetWebserviceCredentials();

                // The SOAP call is blocking, so it runs on a worker thread; the action is only
                // removed from the pending list once the server call returns without throwing.
                await Task.Run(() => sync.SetDeviceActionExecuted(webPageCredentials, action._id, DateTime.Now));
            };

            PendingDeviceActions.Remove(action);
        }

        /// <summary>
        /// Returns the number of rows written, or null on failure; a TableDownloaded message is
        /// published only on success.
        /// </summary>
        private async Task<int?> DownloadAndWrite<TData, TService, TResponse>
        (
            SynchronisationCredentials credentials,
            ModifiedParametersWithInfo modifiedParameters,
            Func<SynchronisationWS.ModifiedParameters, TResponse> webService,
            Func<TResponse, TService[]> getListFromResponse,
            Func<TResponse, SynchronisationWS.Credentials> getCredentialsFromResponse,
            IWritableRepositoryAsync<TData> repository,
            string host, TaskCancel thisTask,
            Action<TData, TService> itemProcessing = null,
            bool setModified = true, bool serverAlwaysWinsConflict = false)
            where TData : class, ITable, new()
            where TService : SynchronisationWS.BaseDataObject
        {
            try
            {
                var total =
                    await DownloadAndWriteRecursive(credentials, modifiedParameters, webService,
                        getListFromResponse, getCredentialsFromResponse, repository, host, thisTask, itemProcessing,
                        setModified, serverAlwaysWinsConflict);

                if (total == null)
                {
                    return null;
                };
                

                _messenger.Publish(new SyncMessage(this)
                {
                    SyncMessageType = SyncMessage.MessageType.TableDownloaded,
                    TableDownloadedDetails = new SyncMessage.SyncMessageTableDownloaded
                    {
                        Table = modifiedParameters.TableName,
                        ItemCount = total.Value
                    }
                });

                return total;
            }
            catch (Exception e)
            {
                // Errors are logged and turned into null so one table's failure does not throw out
                // of the caller.
                await _logService.AddServerAndLocalLog(LogLevel.Error, ServerLogName,
                    $"Failed to download from {modifiedParameters.TableName}", e, host, true, credentials);

                return null;
            }
        }

        #endregion
    }
}
