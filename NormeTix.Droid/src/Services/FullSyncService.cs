/*
 * Drives the app's download synchronisation against the server. Sync queues a full run on a
 * thread-pool task. That task stops the upload service, waits up to 30 seconds for any earlier
 * run, and installs a new TaskCancel in the static _syncTask slot. RunFullSync then uploads local
 * changes and downloads changed tables: the user's own tables first, then the contract and council
 * data. DownloadSingleTableAsync follows the same slot, version and authentication steps for one
 * table, and GetUrlAndHandleVersionInformation checks the app version and yields the host kept in
 * static LastHost. Progress, per-table counts, alerts and completion reach the interface only as
 * SyncMessage publications, and early or failed exits cancel the task through ClearSyncFlags.
 */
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
using DeviceAction = NormeTix.Models.DeviceAction;
using SynchronisationCredentials =
    NormeTix.LocalModels.SynchronisationCredentials;

namespace NormeTix.Droid.Services
{
    public partial class FullSyncService : IFullSyncService
    {
        /// <summary>
        /// Log category for the sync's routine and critical entries. These include the stop notice,
        /// the must-update warning, per-table failures and the completion entries sent to the
        /// server.
        /// </summary>
        private const string ServerLogName = "Download";
        /// <summary>
        /// Log category for exceptions that end a full sync or a single-table download; both
        /// catch-all handlers write under it.
        /// </summary>
        private const string ServerLogErrorName = "Sync Error";

        /// <summary>
        /// Static, so the value is shared by every instance. RunFullSync sets it to true when it
        /// gives up for lack of internet, and both RunFullSync and DownloadSingleTableAsync reset
        /// it to false once their internet check passes.
        /// </summary>
        public static bool SyncStoppedForNoInternet { get; set; }
        /// <summary>
        /// DeviceActionExecuted removes an action from this list only after the server has accepted
        /// the executed call.
        /// </summary>
        public List<DeviceAction> PendingDeviceActions { get; set; }
        /// <summary>
        /// Static slot for the sync that currently owns the service; non-null means a full sync or
        /// single-table download holds it, which is all IsSyncing checks. Tasks are installed
        /// through WaitToFinishThenSetSyncTask under _syncTaskLock, and the sync methods put null
        /// back themselves when they finish or bail out.
        /// </summary>
        protected static TaskCancel _syncTask = null;
        /// <summary>
        /// Handed to TaskCancelUtility as the lock around reads and writes of _syncTask.
        /// DownloadSingleTableAsync also takes it directly when it releases the slot after finding
        /// no internet.
        /// </summary>
        private readonly object _syncTaskLock = new object();

        protected static bool _syncNotifications;

        
        /// <summary>
        /// Injected collaborators. The upload service is stopped before every download and performs
        /// the upload half of a full sync. The messenger carries all progress, alert and finished
        /// messages, and the log service writes local and server logs tagged with LastHost.
        /// </summary>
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

        /// <summary>
        /// Key for the debug entries that trace Sync's worker from start to completion.
        /// </summary>
        private const string LogKey = "FullSync";

        private readonly List<string> LogKeyList = new List<string>
            { LogKey };

        /// <summary>
        /// Instance view of the static LastHost, so any instance reports the host most recently
        /// resolved by a sync or set by CanSwitchUsers.
        /// </summary>
        public string LastUsedHost => LastHost;
        /// <summary>
        /// Host for every web call and server log in this class. SetLastHost fills it from the
        /// version check, where null means the sync must stop. CanSwitchUsers sets it from its
        /// argument, and DownloadSingleTableAsync resets it to an empty string before resolving it
        /// again.
        /// </summary>
        public static string LastHost { get; set; }

        /// <summary>
        /// Set in RunFullSync from the ForceRebuild flag of the server's sync instructions, fetched
        /// just before the upload. It is static, so the value outlives this instance.
        /// </summary>
        public static bool PendingRebuildAfterUpload { get; set; }
        
        /// <summary>
        /// Stores the services, subscribes to connectivity changes and takes the screen-on token;
        /// no web call or sync starts here.
        /// </summary>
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
            // The token is requested once, at construction, and kept for the service's lifetime.
            _screenOnToken = _hardwareService.GetScreenOnToken();
        }
        

        /// <summary>
        /// Builds a new credentials object on every call. The user id comes from App; the username,
        /// password hash, refresh token, access token and token scheme come from secure storage;
        /// the device id is added too. Because nothing is cached, a token stored later is picked up
        /// by the next call.
        /// </summary>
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

        /// <summary>
        /// True for as long as the slot holds a task, including one that Stop(false) has only
        /// signalled and that has not yet cleared itself.
        /// </summary>
        public bool IsSyncing()
        {
            return _syncTask != null;
        }

        /// <summary>
        /// Waits up to 30 seconds for the running sync to finish, then puts newTask in the
        /// running-task slot (null clears it). False when it gave up, or newTask was cancelled
        /// while it waited.
        /// </summary>
        private Task<bool> WaitToFinishThenSetSyncTask(TaskCancel newTask, string giveUpMessage)
        {
            // The lambdas let the utility read and replace the static slot while holding
            // _syncTaskLock. The NewTaskCancelled callback runs ClearSyncFlags on the new task so
            // listeners still get Finished. When the wait runs out, giveUpMessage is logged as
            // critical both locally and to LastHost.
            return TaskCancelUtility.WaitToFinishThenSet(new TaskCancelUtility.WaitToFinishThenSetParameters
            {
                MaximumTimeToWait = 30 * 1000,
                NewTask = newTask,
                NewTaskCancelled = (TaskCancel taskCancel) => ClearSyncFlags(taskCancel),
                GetRunningTask = () => _syncTask,
                RunningTaskLock = _syncTaskLock,
                SetRunningTask = (TaskCancel taskCancel) => _syncTask = taskCancel,
                WaitTimeElapsed = () => _logService.AddServerAndLocalLog(LogLevel.Critical, "FullSyncService", giveUpMessage, LastHost)
            });
        }

        /// <summary>
        /// Stops the download sync and, through the upload service, the upload sync. With
        /// waitUntilStopped the upload is stopped first, then the slot is waited on and cleared.
        /// Without it, both halves are only signalled and the call returns at once.
        /// </summary>
        public async Task Stop(bool waitUntilStopped)
        {
            // Logged before any stopping, so the request appears in the log even if the wait later
            // gives up.
            await _logService.AddLog(LogLevel.Info, ServerLogName, "Download sync being stopped");

            if (waitUntilStopped)
            {
                // The upload is stopped and waited on before the download slot. When the method
                // returns, neither half is still running unless the 30-second wait gave up.
                await _uploadSyncService.Stop(true);

                // Waits up to 30 seconds for the running sync to end, then clears the slot.
                await WaitToFinishThenSetSyncTask(null, "Download sync has been locked for too long, I give up.");
            }
            else
            {
                // Without waiting, this only signals cancel; _syncTask stays set until the running
                // sync clears it.
                _syncTask?.Cancel();
                // Also passed false, so the upload is only signalled, matching the download half.
                await _uploadSyncService.Stop(false);
            }

        }

        /// <summary>
        /// Asks the server whether switching from currentUserID to newUserID is allowed. It blocks
        /// on the SOAP call for up to Constants.WebServiceTimeout. As a side effect, lastHost
        /// becomes the static LastHost used by later syncs and logs.
        /// </summary>
        public bool CanSwitchUsers(SynchronisationCredentials credentials, int currentUserID, int newUserID, string lastHost)
        {
            LastHost = lastHost;
            var sync = new Synchronisation(Url.GetUrl(LastHost, Url.EndPoint.Sync))
            {
                Timeout = Constants.WebServiceTimeout
            };

            // The stored credentials are converted to the web service's credential type for the
            // call.
            var webPageCredentials = credentials.GetWebserviceCredentials();

            // The server's answer is returned unchanged; a SOAP error propagates to the caller.
            return sync.CanSwitchUsers(webPageCredentials, currentUserID, newUserID);
        }

        /// <summary>
        /// Returns at once; the sync runs on a thread-pool task, so callers learn about progress
        /// and completion only through SyncMessage publications. With the default
        /// restartIfAlreadyRunning of true, a new request waits out the running sync instead of
        /// being dropped.
        /// </summary>
        public void Sync(bool uploadFirst, bool restartIfAlreadyRunning = true, Func<Task<bool>> waitUntilTrue = null, bool allowRebuild = true)
        {
            Task.Run(async () =>
            {
                await _logService.AddLog(LogLevel.Debug, LogKey, "RunFullSync Start");

                // When a sync exists and a restart is not wanted, this request is dropped.
                if (_syncTask != null && !restartIfAlreadyRunning)
                {
                    await _logService.AddLog(LogLevel.Critical, ServerLogName, "Sync task already not running.");
                    return;
                };

                // The upload is stopped and waited on first, so the old sync's upload half cannot
                // overlap the new run.
                await _uploadSyncService.Stop(true);

                // With NewTask null this only waits up to 30 seconds for the previous sync to
                // finish and clears the slot.
                await WaitToFinishThenSetSyncTask(null, "Sync has been locked for too long, I give up.");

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

                
                // Fresh cancel token for this run. RunFullSync picks it up from the slot rather
                // than as a parameter, which is why it must be installed before RunFullSync is
                // called.
                TaskCancel thisTask = new TaskCancel();

                // Installed through the locked wait, so a concurrent caller cannot take the slot
                // between the clear and this assignment.
                if (!await WaitToFinishThenSetSyncTask(thisTask, "Sync has been locked for too long, I give up."))
                {
                    // False means the wait gave up or this task was cancelled while waiting, so
                    // the run is abandoned without calling RunFullSync.
                    return;
                };

                await _logService.AddLog(LogLevel.Debug, LogKey, $"RunFullSync starting existing sync task.");

                // Awaited, so the completion log below runs only after RunFullSync has finished,
                // bailed out or handled its exception.
                await RunFullSync();

                await _logService.AddLog(LogLevel.Debug, LogKey, "RunFullSync Complete");
            });
        }




        #region Sync functions

        /// <summary>
        /// Resolves the host through the version check and returns true when one was found. On
        /// false, thisTask has already been cancelled and Finished published, so callers only need
        /// to release the slot.
        /// </summary>
        private async Task<bool> SetLastHost(SynchronisationCredentials credentials, TaskCancel thisTask)
        {
            // A null result means the version check blocked the sync (forced update, unknown
            // version, maintenance) or returned no URL, so the sync flags are cleared and the
            // caller is told to stop.
            LastHost = await GetUrlAndHandleVersionInformation(credentials);

            if (LastHost == null)
            {
                await _logService.AddLog(LogLevel.Critical, "FullSyncService", "Bailing from SetLastHost as LastHost is null " + LastHost);

                ClearSyncFlags(thisTask);
                return false;
            };

            return true;
        }

        /// <summary>
        /// Checks the app's version status with the server, shows any update or maintenance dialog
        /// and returns the sync URL, or null when syncing must not proceed. MustUpdate returns null
        /// even after the user opens the store. OptionalUpdate prompts and still returns the URL.
        /// An allowed user under maintenance also gets the URL.
        /// </summary>
        public async Task<string> GetUrlAndHandleVersionInformation(SynchronisationCredentials credentials = null)
        {
            var versionInfo = await _versionInformationService.GetVersionInformation();

            // Credentials are only read in the maintenance case, to match the stored username
            // against the allowed users. Credentials passed in take precedence over the stored
            // ones.
            credentials = credentials ?? GetCredentials();

            // A null version response falls through every case and ends with a null URL, which
            // callers treat as "do not sync".
            switch (versionInfo?.VersionStatus)
            {
                // A forced update: the sync is refused whatever the user picks in the dialog.
                case VersionStatus.MustUpdate:
                    // This log is sent to the version response's URL, because LastHost has not yet
                    // been set from this response.
                    await _logService.AddServerAndLocalLog(LogLevel.Critical, ServerLogName, $"Sync stopped as user is not on most recent version.", versionInfo?.Url);

                    // The server's message is used when present, otherwise the built-in default.
                    // Confirming opens the app store page supplied by the app info service.
                    if (await _userDialogService.ConfirmAsync(versionInfo?.Message ?? VersionInformationService.DefaultMustUpdateMessage,
                    VersionInformationService.DefaultMustUpdateTitle, "Open App Store", "Cancel"))
                    {
                        _webBrowserTask.ShowWebPage(_appInfoService.AppStoreUrl);
                    };

                    // Returning null is what stops the sync: SetLastHost turns it into a cancelled
                    // task with the flags cleared.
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

                // An unknown version only gets an alert, with no store button, and the sync is
                // refused.
                case VersionStatus.NoSuchVersion:
                    await _userDialogService.AlertAsync(versionInfo?.Message ?? VersionInformationService.DefaultNoSuchVersionMessage,
                    VersionInformationService.DefaultNoSuchVersionTitle, null);

                    return null;

                case VersionStatus.OnlyActiveForAllowedUsers:
                    var inAllowedUsers = false;

                    // Allowed users are a semicolon-separated list; spaces are stripped and names
                    // compared case-insensitively, so "Ann; bob" matches "BOB".
                    if (!string.IsNullOrEmpty(versionInfo?.AllowedUsers))
                    {
                        // Split keeps empty entries, so "ann;;bob;" yields "ann", "", "bob" and
                        // "". Each entry must equal the whole username, so a partial name such as
                        // "bo" never matches "bob".
                        var users = versionInfo.AllowedUsers.Replace(" ", "").Split(';');
                        foreach (var user in users)
                        {
                            // credentials.User comes from secure storage and is not null-checked,
                            // so a missing stored username throws here during maintenance.
                            if (user.ToLower() == credentials.User.ToLower())
                            {
                                inAllowedUsers = true;
                                // The first match ends the scan; later entries are not examined.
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

                    // Allowed users leave the switch here and reach the URL return below, exactly
                    // as if no maintenance were in place.
                    break;
            };

            // An empty URL is normalised to null so callers only need one check.
            return string.IsNullOrEmpty(versionInfo?.Url) ? null : versionInfo.Url;
        }

        /// <summary>
        /// Cancels the task, marks the cancel as complete and publishes a zero-step progress
        /// followed by Finished, so the interface drops its progress display.
        /// </summary>
        private void ClearSyncFlags(TaskCancel thisTask)
        {
            // A null task is tolerated: the cancel is skipped, but the progress and finished
            // messages are still published.
            thisTask?.Cancel();
            
            // CancelCompleted is set here so anything waiting on this task can see it has fully
            // stopped.
            if (thisTask != null )
                thisTask.CancelCompleted = true;

            // Zero of zero steps is the progress state listeners receive when no work is pending.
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

            // Finished follows the reset progress, so a listener reacting to Finished already sees
            // zero steps.
            _messenger.Publish(new SyncMessage(this) { SyncMessageType = SyncMessage.MessageType.Finished});
        }

        /// <summary>
        /// Fire-and-forget wrapper over DownloadSingleTableAsync with no field filter and without
        /// forcing server-wins conflicts; errors are caught inside the async method.
        /// </summary>
        public void DownloadSingleTable(string table, bool downloadAll = false, bool includeRowsModifiedByThisDevice = false)
        {
            Task.Run(async () => await DownloadSingleTableAsync(table, downloadAll, null, null, includeRowsModifiedByThisDevice));
        }

        
        /// <summary>
        /// Downloads one table outside a full sync: it stops uploads, takes the slot, checks
        /// internet, resolves the host and authenticates. It then downloads and, for unfiltered
        /// requests, records the server time as the table's last sync. downloadAll resets the
        /// modified-since date, includeRowsModifiedByThisDevice clears the NotModifiedBy filter,
        /// and fieldValues narrows the rows.
        /// </summary>
        public async Task DownloadSingleTableAsync(string table, bool downloadAll = false, List<Models.FieldValue> fieldValues = null, DatabaseValue.FilterConjunction? filterConjunction = null, bool includeRowsModifiedByThisDevice = false, bool serverAlwaysWinsConflict = false)
        {
            // Reset before the version check so logs written before a host is resolved are not
            // sent to a previous host.
            LastHost = "";
            // Relatively crude way of ensuring only one download goes through at once.

            TaskCancel thisTask = new TaskCancel();

            // thisTask is declared before the try so both catch blocks can cancel it and publish
            // Finished.
            try
            {
                // Uploads are stopped first so a download never runs alongside an upload.
                await _uploadSyncService.Stop(true);

                // Waits up to 30 seconds (30 * 1000 ms) for any running sync to finish, then
                // installs thisTask as the running task; a false result means it gave up and
                // nothing is downloaded.
                if (!await WaitToFinishThenSetSyncTask(thisTask, "Download sync has been locked for too long before doing single table download, I give up."))
                {
                    return;
                };


                // Cancellation is checked between each awaited step so a Stop call takes effect
                // without waiting for the whole download.
                if (thisTask.Cancelled)
                {
                    // A Stop(false) arriving after the slot was taken cancels this same task and
                    // ends the download here, before any network work.
                    ClearSyncFlags(thisTask);
                    return;
                }

                // Without internet the flags are cleared and this task is released from the
                // running-task slot before returning.
                if (!await _connectivityService.IsInternetAvailable())
                {
                    ClearSyncFlags(thisTask);
                    lock (_syncTaskLock)
                    {
                        // The identity check leaves a newer task in place if another caller has
                        // already replaced this one in the slot.
                        if (_syncTask == thisTask)
                            _syncTask = null;
                    }
                    return;
                };

                if (thisTask.Cancelled)
                {
                    ClearSyncFlags(thisTask);
                    return;
                }

                // Clears any no-internet flag left by an earlier full sync, now that a connection
                // is available.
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
                

                // Read once and reused for the version check, the logs, authentication and the
                // table request.
                var credentials = GetCredentials();

                // The result is not checked; on failure SetLastHost has already cancelled
                // thisTask, which the next check catches.
                await SetLastHost(credentials, thisTask);

                if (thisTask.Cancelled)
                {
                    ClearSyncFlags(thisTask);
                    return;
                }

                // Writes the sync's info log to the resolved host, labelled with the table name;
                // the upload service is passed along with the credentials.
                await _synchronisationService.WriteInfoLog(credentials, $"Download {table}", LastHost, _uploadSyncService);

                if (thisTask.Cancelled)
                {
                    ClearSyncFlags(thisTask);
                    return;
                }

                // The SOAP client is disposed when the block ends, including on the early returns
                // inside it.
                using (var sync = new Synchronisation(Url.GetUrl(LastHost, Url.EndPoint.Sync))) 
                {
                    // Applies the shared timeout to every call made through this client.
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

                    // The user's contract and council ids, read first because the table request
                    // below is built from them.
                    var contractCouncilIds = await ContractCouncilIds.GetIds();

                    // Builds the request for this table from its name and those ids; the flags
                    // below then adjust it.
                    var syncTable =
                        await GetModifiedParametersWithInfo(table, contractCouncilIds.ContractIds,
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

                    // The filter is only attached when at least one field value was given. The
                    // same emptiness test later decides whether the last-sync time moves.
                    if (!fieldValues.IsNullOrEmpty())
                    {
                        var wsFieldValues = PopulateWSFieldValues(fieldValues);
                        syncTable.FieldValues = wsFieldValues?.ToArray();
                    }


                    // Published before the download starts, so listeners already see the new total
                    // while the table is being fetched.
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

                    // Counted only once the table has downloaded without being cancelled or
                    // failing.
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
                        // Keyed by the table name from the built request rather than the table
                        // argument.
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
                        // Resolved from the IoC container at this point and reloaded for
                        // App.CompanyID.
                        await Mvx.IoCProvider.Resolve<ITerminologyService>().LoadTerminology(App.CompanyID);
                    };
                };

                // Completion is logged to the server before the slot is released.
                await _logService.AddServerLog(LogLevel.Info, ServerLogName, $"Download {table} complete", LastHost, true, credentials);

                // Releasing the running-task slot before Finished lets a listener start a new sync
                // straight away.
                _syncTask = null;

                _messenger.Publish(new SyncMessage(this) { SyncMessageType = SyncMessage.MessageType.Finished });

                // A total of zero afterwards clears the progress display, the same state
                // ClearSyncFlags publishes.
                syncProgress.TotalSteps = 0;
                _messenger.Publish(new SyncMessage(this)
                {
                    SyncMessageType = SyncMessage.MessageType.Progress,
                    ProgressDetails = syncProgress
                });
            }
            catch (SoapException e) when (_credentialFailureService.ExceptionMessageIsCredentialFailure(e.Message))
            {
                // A SOAP error whose message the credential service recognises as a login failure
                // skips the error log and alert. The task is cleared and the failure is handed to
                // that service.
                ClearSyncFlags(thisTask);
                await _credentialFailureService.HandleCredentialFailure(e.Message);
            }
            catch (Exception e)
            {
                // Logging itself may fail (for example no credentials or network), so it is
                // wrapped so cleanup below still runs.
                try
                {
                    // Credentials are read again here because the ones from the try block are out
                    // of scope.
                    var credentials = GetCredentials();

                    await _logService.AddServerAndLocalLog(LogLevel.Critical, ServerLogErrorName,
                        $"Exception during download", e, LastHost, true, credentials);

                    // The alert carries a fixed message rather than the exception text.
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
                    // Last resort when even logging fails; the console line is the only trace
                    // left.
                    System.Console.WriteLine("Can't even write logs on failure. Uh oh. DownloadSyncService.");
                };

                // Always runs, so the interface leaves its syncing state even when logging failed.
                ClearSyncFlags(thisTask);
            }
        }

        /// <summary>
        /// Tells the server that a device action ran, stamped with the device's local time, then
        /// drops it from PendingDeviceActions. An exception from the web call reaches the caller
        /// before the removal, so the action stays pending.
        /// </summary>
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

            // List.Remove does nothing when the action is not in the list; it matches entries
            // using the type's equality.
            PendingDeviceActions.Remove(action);
        }

        /// <summary>
        /// Downloads one table through its GetModified web call; false when it failed or was
        /// cancelled. A table with no web call has nothing to download.
        /// </summary>
        private async Task<bool> DownloadTable(Synchronisation sync, ModifiedParametersWithInfo syncTable, SynchronisationCredentials credentials, string host, TaskCancel thisTask, bool serverAlwaysWinsConflict = false)
        {
            // Each call replaces the previous session, so one table's download state never carries
            // into the next. The result below is read from this session once the download returns.
            _session = new SyncSession
            {
                sync = sync, credentials = credentials, owner = this, parameters = syncTable, host = host, thisTask = thisTask,
                serverAlwaysWinsConflict = serverAlwaysWinsConflict
            };

            // Case-sensitive match on the table name; each case awaits a single per-table
            // download. Many go through the generic Download, given the session's web call plus
            // selectors for the modified rows and the returned credentials.
            switch (syncTable.TableName)
            {
                case "ACLGroup": await DownloadACLGroups(sync, credentials); break;
                case "ACLGroupMembership": await DownloadACLGroupMemberships(sync, credentials); break;
                case "ACLItem": await DownloadAclItems(sync, credentials); break;
                case "ACLItemAction": await DownloadAclItemActions(sync, credentials); break;
                case "ACLItemActionCompany": await DownloadAclItemActionCompanies(sync, credentials); break;
                case "ACLItemActionPermission": await DownloadAclItemActionPermissions(sync, credentials); break;
                case "ACLItemActionPermissionCompany": await DownloadAclItemActionPermissionCompanies(sync, credentials); break;
                case "Activity": await DownloadActivities(sync, credentials); break;
                case "ActivityCategory": await DownloadActivityCategories(sync, credentials); break;
                case "Asset": await DownloadAssets(sync, credentials); break;
                case "AssetClass": await DownloadAssetClasses(sync, credentials); break;
                case "AssetCondition": await DownloadAssetConditions(sync, credentials); break;
                case "AssetConditionalStyling": await DownloadAssetConditionalStylings(sync, credentials); break;
                case "AssetCriticality": await DownloadAssetCriticalities(sync, credentials); break;
                case "AssetDefinition": await DownloadAssetDefinitions(sync, credentials); break;
                case "AssetDocument": await DownloadAssetDocuments(sync, credentials); break;
                case "AssetGroup": await DownloadAssetGroups(sync, credentials); break;
                case "AssetHierarchy": await DownloadAssetHierarchies(sync, credentials); break;
                case "AssetHierarchyItem": await DownloadAssetHierarchyItems(sync, credentials); break;
                case "AssetHierarchyItemAsset": await DownloadAssetHierarchyItemAssets(sync, credentials); break;
                case "AssetHierarchyLevel": await DownloadAssetHierarchyLevels(sync, credentials); break;
                case "AssetLocation": await DownloadAssetLocations(sync, credentials); break;
                case "AssetReferenceItem": await DownloadAssetReferenceItems(sync, credentials); break;
                case "AssetRisk": await DownloadAssetRisks(sync, credentials); break;
                case "AssetType": await DownloadAssetTypes(sync, credentials); break;
                case "AssetTypeParent": await DownloadAssetTypeParents(sync, credentials); break;
                case "CapitalWork": await DownloadCapitalWorks(sync, credentials); break;
                case "CapitalWorkAction": await DownloadCapitalWorkActions(sync, credentials); break;
                case "CapitalWorkActionReferenceItem": await DownloadCapitalWorkActionReferenceItems(sync, credentials); break;
                case "CapitalWorkDocument": await DownloadCapitalWorkDocuments(sync, credentials); break;
                case "CapitalWorkFieldLog": await DownloadCapitalWorkFieldLogs(sync, credentials); break;
                case "CapitalWorkTask": await DownloadCapitalWorkTasks(sync, credentials); break;
                case "CapitalWorkTaskAction": await DownloadCapitalWorkTaskActions(sync, credentials); break;
                case "CapitalWorkTaskActionReferenceItem": await DownloadCapitalWorkTaskActionReferenceItems(sync, credentials); break;
                case "CapitalWorkTaskDocument": await DownloadCapitalWorkTaskDocuments(sync, credentials); break;
                case "CapitalWorkTaskFieldLog": await DownloadCapitalWorkTaskFieldLogs(sync, credentials); break;
                case "CapitalWorkType": await DownloadCapitalWorkTypes(sync, credentials); break;
                case "Classification": await DownloadClassifications(sync, credentials); break;
                case "Client": await DownloadClients(sync, credentials); break;
                case "Company": await DownloadCompanies(sync, credentials); break;
                case "CompanyContract": await DownloadCompanyContracts(sync, credentials); break;
                case "CompanyRate": await DownloadCompanyRates(sync, credentials); break;
                case "CompanyRelationship": await DownloadCompanyRelationships(sync, credentials); break;
                case "CompanyTerminology": await DownloadCompanyTerminologies(sync, credentials); break;
                case "CompanyTimesheetType": await DownloadCompanyTimesheetTypes(sync, credentials); break;
                case "Contract": await DownloadContracts(sync, credentials); break;
                case "ContractAdministrator": await DownloadContractAdministrators(sync, credentials); break;
                case "ContractAsset": await DownloadContractAssets(sync, credentials); break;
                case "ContractAssetHierarchy": await DownloadContractAssetHierarchies(sync, credentials); break;
                case "ContractAssetType": await DownloadContractAssetTypes(sync, credentials); break;
                case "ContractCustomJobFilter": await DownloadContractCustomJobFilters(sync, credentials); break;
                case "ContractCustomMapLayer": await DownloadContractCustomMapLayers(sync, credentials); break;
                case "ContractDocument": await DownloadContractDocuments(sync, credentials); break;
                case "ContractInspectionType": await DownloadContractInspectionTypes(sync, credentials); break;
                case "ContractJobType": await DownloadContractJobTypes(sync, credentials); break;
                case "ContractReference": await DownloadContractReferences(sync, credentials); break;
                case "ContractRoad": await DownloadContractRoads(sync, credentials); break;
                case "ContractSetting": await DownloadContractSettings(sync, credentials); break;
                case "Council": await DownloadCouncils(sync, credentials); break;
                case "CouncilRoad": await DownloadCouncilRoads(sync, credentials); break;
                case "CustomJobFilter": await DownloadCustomJobFilters(sync, credentials); break;
                case "CustomMapLayer": await DownloadCustomMapLayers(sync, credentials); break;
                case "CustomMapLayerConditionalStyling": await DownloadCustomMapLayerConditionalStylings(sync, credentials); break;
                case "CustomModuleLink": await Download<Models.CustomModuleLink, SynchronisationWS.CustomModuleLink, GetModifiedResponseOfCustomModuleLink>(_session.GetModifiedCustomModuleLink, response => response.Modified, response => response.Credentials); break;
                case "CustomModuleParent": await Download<Models.CustomModuleParent, SynchronisationWS.CustomModuleParent, GetModifiedResponseOfCustomModuleParent>(_session.GetModifiedCustomModuleParent, response => response.Modified, response => response.Credentials); break;
                // Documents use their own method. The web call is a lambda on sync that converts
                // the credentials on each call, with a completion action supplied by the session.
                case "Document": await DownloadDocuments(modParams => sync.GetModifiedDocuments(credentials.GetWebserviceCredentials(), modParams), _session.PostActionOnModifiedDocumentSyncCompletion); break;
                case "Flag": await DownloadFlags(sync, credentials); break;
                case "HazardResponse": await DownloadHazardResponses(sync, credentials); break;
                case "Inspection": await Download<Models.Inspection, SynchronisationWS.Inspection, GetModifiedResponseOfInspection>(_session.GetModifiedInspections, response => response.Modified, response => response.Credentials); break;
                case "InspectionAction": await Download<Models.InspectionAction, SynchronisationWS.InspectionAction, GetModifiedResponseOfInspectionAction>(_session.GetModifiedInspectionActions, response => response.Modified, response => response.Credentials); break;
                case "InspectionActionReferenceItem": await Download<Models.InspectionActionReferenceItem, SynchronisationWS.InspectionActionReferenceItem, GetModifiedResponseOfInspectionActionReferenceItem>(_session.GetModifiedInspectionActionReferenceItems, response => response.Modified, response => response.Credentials); break;
                case "InspectionDocument": await Download<Models.InspectionDocument, SynchronisationWS.InspectionDocument, GetModifiedResponseOfInspectionDocument>(_session.GetModifiedInspectionDocuments, response => response.Modified, response => response.Credentials); break;
                case "InspectionGroup": await Download<Models.InspectionGroup, SynchronisationWS.InspectionGroup, GetModifiedResponseOfInspectionGroup>(_session.GetModifiedInspectionGroups, response => response.Modified, response => response.Credentials); break;
                case "InspectionRoute": await Download<Models.InspectionRoute, SynchronisationWS.InspectionRoute, GetModifiedResponseOfInspectionRoute>(_session.GetModifiedInspectionRoutes, response => response.Modified, response => response.Credentials); break;
                case "InspectionRouteRoad": await Download<Models.InspectionRouteRoad, SynchronisationWS.InspectionRouteRoad, GetModifiedResponseOfInspectionRouteRoad>(_session.GetModifiedInspectionRouteRoads, response => response.Modified, response => response.Credentials); break;
                case "InspectionRouteRoadInspectionType": await Download<Models.InspectionRouteRoadInspectionType, SynchronisationWS.InspectionRouteRoadInspectionType, GetModifiedResponseOfInspectionRouteRoadInspectionType>(_session.GetModifiedInspectionRouteRoadInspectionTypes, response => response.Modified, response => response.Credentials); break;
                case "InspectionStatus": await Download<Models.InspectionStatus_, SynchronisationWS.InspectionStatus, GetModifiedResponseOfInspectionStatus>(_session.GetModifiedInspectionStatuses, response => response.Modified, response => response.Credentials); break;
                case "InspectionTask": await Download<Models.InspectionTask, SynchronisationWS.InspectionTask, GetModifiedResponseOfInspectionTask>(_session.GetModifiedInspectionTasks, response => response.Modified, response => response.Credentials); break;
                case "InspectionTaskLog": await Download<Models.InspectionTaskLog, SynchronisationWS.InspectionTaskLog, GetModifiedResponseOfInspectionTaskLog>(_session.GetModifiedInspectionTaskLogs, response => response.Modified, response => response.Credentials); break;
                case "InspectionTracking": await Download<Models.InspectionTracking, SynchronisationWS.InspectionTracking, GetModifiedResponseOfInspectionTracking>(_session.GetModifiedInspectionTracking, response => response.Modified, response => response.Credentials); break;
                case "InspectionType": await Download<Models.InspectionType, SynchronisationWS.InspectionType, GetModifiedResponseOfInspectionType>(_session.GetModifiedInspectionTypes, response => response.Modified, response => response.Credentials); break;
                case "InspectionTypeLink": await Download<Models.InspectionTypeLink, SynchronisationWS.InspectionTypeLink, GetModifiedResponseOfInspectionTypeLink>(_session.GetModifiedInspectionTypeLink, response => response.Modified, response => response.Credentials); break;
                case "Intervention": await Download<Models.Intervention, SynchronisationWS.Intervention, GetModifiedResponseOfIntervention>(_session.GetModifiedInterventions, response => response.Modified, response => response.Credentials); break;
                case "InterventionAssetType": await Download<Models.InterventionAssetType, SynchronisationWS.InterventionAssetType, GetModifiedResponseOfInterventionAssetType>(_session.GetModifiedInterventionAssetTypes, response => response.Modified, response => response.Credentials); break;
                case "InterventionChild": await Download<Models.InterventionChild, SynchronisationWS.InterventionChild, GetModifiedResponseOfInterventionChild>(_session.GetModifiedInterventionChilds, response => response.Modified, response => response.Credentials); break;
                case "Job": await Download<Models.Job, SynchronisationWS.Job, GetModifiedResponseOfJob>(_session.GetModifiedJobs, response => response.Modified, response => response.Credentials); break;
                case "JobAction": await Download<Models.JobAction, SynchronisationWS.JobAction, GetModifiedResponseOfJobAction>(_session.GetModifiedJobActions, response => response.Modified, response => response.Credentials); break;
                case "JobActionReferenceItem": await Download<Models.JobActionReferenceItem, SynchronisationWS.JobActionReferenceItem, GetModifiedResponseOfJobActionReferenceItem>(_session.GetModifiedJobActionReferenceItems, response => response.Modified, response => response.Credentials); break;
                case "JobAsset": await Download<Models.JobAsset, SynchronisationWS.JobAsset, GetModifiedResponseOfJobAsset>(_session.GetModifiedJobAssets, response => response.Modified, response => response.Credentials); break;
                case "JobComment": await Download<Models.JobComment, SynchronisationWS.JobComment, GetModifiedResponseOfJobComment>(_session.GetModifiedJobComments, response => response.Modified, response => response.Credentials); break;
                case "JobDocument": await Download<Models.JobDocument, SynchronisationWS.JobDocument, GetModifiedResponseOfJobDocument>(_session.GetModifiedJobDocuments, response => response.Modified, response => response.Credentials); break;
                case "JobLog": await Download<Models.JobLog, SynchronisationWS.JobLog, GetModifiedResponseOfJobLog>(_session.GetModifiedJobLogs, response => response.Modified, response => response.Credentials); break;
                case "JobTaskLog": await Download<Models.JobTaskLog, SynchronisationWS.JobTaskLog, GetModifiedResponseOfJobTaskLog>(_session.GetModifiedJobTaskLogs, response => response.Modified, response => response.Credentials); break;
                case "JobType": await Download<Models.JobType, SynchronisationWS.JobType, GetModifiedResponseOfJobType>(_session.GetModifiedJobTypes, response => response.Modified, response => response.Credentials); break;
                case "Marker": await Download<Models.Marker, SynchronisationWS.Marker, GetModifiedResponseOfMarker>(_session.GetModifiedMarkers, response => response.Modified, response => response.Credentials); break;
                case "Notification": await Download<Models.Notification, SynchronisationWS.Notification, GetModifiedResponseOfNotification>(_session.GetModifiedNotifications, response => response.Modified, response => response.Credentials); break;
                // Photos are requested without thumbnails and get a completion action from the
                // session; the Road and Setting cases pass one as well.
                case "Photo": await Download<Models.Photo, SynchronisationWS.Photo, GetModifiedResponseOfPhoto>(_session.GetModifiedPhotosWithoutThumbnails, response => response.Modified, response => response.Credentials, _session.PostActionOnModifiedPhotoSyncCompletion); break;
                case "Planner": await Download<Models.Planner, SynchronisationWS.Planner, GetModifiedResponseOfPlanner>(_session.GetModifiedPlanners, response => response.Modified, response => response.Credentials); break;
                case "Point": await Download<Models.Point, SynchronisationWS.Point, GetModifiedResponseOfPoint>(_session.GetModifiedPoints, response => response.Modified, response => response.Credentials); break;
                case "PointType": await Download<Models.PointType, SynchronisationWS.PointType, GetModifiedResponseOfPointType>(_session.GetModifiedPointTypes, response => response.Modified, response => response.Credentials); break;
                case "PublicHoliday": await Download<Models.PublicHoliday, SynchronisationWS.PublicHoliday, GetModifiedResponseOfPublicHoliday>(_session.GetModifiedPublicHolidays, response => response.Modified, response => response.Credentials); break;
                case "PublicHolidayContract": await Download<Models.PublicHolidayContract, SynchronisationWS.PublicHolidayContract, GetModifiedResponseOfPublicHolidayContract>(_session.GetModifiedPublicHolidayContracts, response => response.Modified, response => response.Credentials); break;
                case "Ramp": await Download<Models.Ramp, SynchronisationWS.Ramp, GetModifiedResponseOfRamp>(_session.GetModifiedRamps, response => response.Modified, response => response.Credentials); break;
                case "Reference": await Download<Models.Reference, SynchronisationWS.Reference, GetModifiedResponseOfReference>(_session.GetModifiedReferences, response => response.Modified, response => response.Credentials); break;
                case "ReferenceItem": await Download<Models.ReferenceItem, SynchronisationWS.ReferenceItem, GetModifiedResponseOfReferenceItem>(_session.GetModifiedReferenceItems, response => response.Modified, response => response.Credentials); break;
                case "Region": await Download<Models.Region, SynchronisationWS.Region, GetModifiedResponseOfRegion>(_session.GetModifiedRegions, response => response.Modified, response => response.Credentials); break;
                case "Response": await Download<Models.Response, SynchronisationWS.Response, GetModifiedResponseOfResponse>(_session.GetModifiedResponses, response => response.Modified, response => response.Credentials); break;
                case "Road": await Download<Models.Road, SynchronisationWS.Road, GetModifiedResponseOfRoad>(_session.GetModifiedRoads, response => response.Modified, response => response.Credentials, _session.PostActionOnModifiedRoadSyncCompletion); break;
                case "RoadCarriageway": await Download<Models.RoadCarriageway, SynchronisationWS.RoadCarriageway, GetModifiedResponseOfRoadCarriageway>(_session.GetModifiedRoadCarriageways, response => response.Modified, response => response.Credentials); break;
                case "RoadClass": await Download<Models.RoadClass, SynchronisationWS.RoadClass, GetModifiedResponseOfRoadClass>(_session.GetModifiedRoadClasses, response => response.Modified, response => response.Credentials); break;
                case "Setting": await Download<Models.Setting, SynchronisationWS.Setting, GetModifiedResponseOfSetting>(_session.GetModifiedSettings, response => response.Modified, response => response.Credentials, _session.PostActionOnModifiedSettingSyncCompletion); break;
                case "SettingList": await Download<Models.SettingList, SynchronisationWS.SettingList, GetModifiedResponseOfSettingList>(_session.GetModifiedSettingLists, response => response.Modified, response => response.Credentials); break;
                case "Specification": await Download<Models.Specification, SynchronisationWS.Specification, GetModifiedResponseOfSpecification>(_session.GetModifiedSpecifications, response => response.Modified, response => response.Credentials); break;
                case "SystemUser": await Download<Models.SystemUser, SynchronisationWS.SystemUser, GetModifiedResponseOfSystemUser>(_session.GetModifiedSystemUsers, response => response.Modified, response => response.Credentials); break;
                case "SystemUserContract": await Download<Models.SystemUserContract, SynchronisationWS.SystemUserContract, GetModifiedResponseOfSystemUserContract>(_session.GetModifiedSystemUserContracts, response => response.Modified, response => response.Credentials); break;
                case "SystemUserCouncil": await Download<Models.SystemUserCouncil, SynchronisationWS.SystemUserCouncil, GetModifiedResponseOfSystemUserCouncil>(_session.GetModifiedSystemUserCouncils, response => response.Modified, response => response.Credentials); break;
                case "Terminology": await Download<Models.Terminology, SynchronisationWS.Terminology, GetModifiedResponseOfTerminology>(_session.GetModifiedTerminologies, response => response.Modified, response => response.Credentials); break;
                case "Timesheet": await Download<Models.Timesheet, SynchronisationWS.Timesheet, GetModifiedResponseOfTimesheet>(_session.GetModifiedTimesheets, response => response.Modified, response => response.Credentials); break;
                case "TimesheetItem": await Download<Models.TimesheetItem, SynchronisationWS.TimesheetItem, GetModifiedResponseOfTimesheetItem>(_session.GetModifiedTimesheetItems, response => response.Modified, response => response.Credentials); break;
                case "TimesheetType": await Download<Models.TimesheetType, SynchronisationWS.TimesheetType, GetModifiedResponseOfTimesheetType>(_session.GetModifiedTimesheetTypes, response => response.Modified, response => response.Credentials); break;
                case "Unit": await Download<Models.Unit, SynchronisationWS.Unit, GetModifiedResponseOfUnit>(_session.GetModifiedUnits, response => response.Modified, response => response.Credentials); break;
                case "Workflow": await Download<Models.Workflow, SynchronisationWS.Workflow, GetModifiedResponseOfWorkflow>(_session.GetModifiedWorkflows, response => response.Modified, response => response.Credentials); break;
                case "WorkflowDefault": await Download<Models.WorkflowDefault, SynchronisationWS.WorkflowDefault, GetModifiedResponseOfWorkflowDefault>(_session.GetModifiedWorkflowDefaults, response => response.Modified, response => response.Credentials); break;
                case "WorkflowItem": await Download<Models.WorkflowItem, SynchronisationWS.WorkflowItem, GetModifiedResponseOfWorkflowItem>(_session.GetModifiedWorkflowItems, response => response.Modified, response => response.Credentials); break;
                case "WorkflowItemDefaultMovement": await Download<Models.WorkflowItemDefaultMovement, SynchronisationWS.WorkflowItemDefaultMovement, GetModifiedResponseOfWorkflowItemDefaultMovement>(_session.GetModifiedWorkflowItemDefaultMovements, response => response.Modified, response => response.Credentials); break;
                case "WorkflowItemHistory": await Download<Models.WorkflowItemHistory, SynchronisationWS.WorkflowItemHistory, GetModifiedResponseOfWorkflowItemHistory>(_session.GetModifiedWorkflowItemHistories, response => response.Modified, response => response.Credentials); break;
                case "WorkflowItemMovement": await Download<Models.WorkflowItemMovement, SynchronisationWS.WorkflowItemMovement, GetModifiedResponseOfWorkflowItemMovement>(_session.GetModifiedWorkflowItemMovements, response => response.Modified, response => response.Credentials); break;
                // An unknown table name counts as success without touching the session. In
                // RunFullSync its last-sync time is then set as if it had downloaded.
                default: return true;
            }

            // A null downloaded value in the session becomes false here. Callers stop on false:
            // RunFullSync ends the whole sync, and DownloadSingleTableAsync folds it into the
            // cancelled flag.
            return _session.downloaded != null;
        }

        /// <summary>
        /// The sync Sync starts on _syncTask: uploads the device's changes, then downloads every
        /// table changed since its last sync, the user's own tables first, since the contracts
        /// and councils the rest are asked for come from them.
        /// </summary>
        private async Task RunFullSync()
        {
            // Reads the task that Sync installed; Stop cancels this same object, which the checks
            // below test.
            var thisTask = _syncTask;
            // Read before the try so the exception handler can log with the same credentials.
            var credentials = GetCredentials();

            try
            {
                // A missing connection ends the run before any dialog or web call and marks it as
                // stopped for lack of internet.
                if (!await _connectivityService.IsInternetAvailable())
                {
                    SyncStoppedForNoInternet = true;
                    ClearSyncFlags(thisTask);
                    _syncTask = null;
                    return;
                }

                SyncStoppedForNoInternet = false;

                // IncludesUpload marks this progress as covering the upload too; the same progress
                // object is later handed to the upload service.
                var syncProgress = new SyncMessage.SyncMessageProgress { CurrentStep = 0, TotalSteps = 1, IncludesUpload = true };
                _messenger.Publish(new SyncMessage(this) { SyncMessageType = SyncMessage.MessageType.Progress, ProgressDetails = syncProgress });

                // On failure SetLastHost has already cleared the flags, so only the slot is
                // released here.
                if (!await SetLastHost(credentials, thisTask))
                {
                    _syncTask = null;
                    return;
                }

                // Logged to the resolved host before the upload starts.
                await _synchronisationService.WriteInfoLog(credentials, "Sync", LastHost, _uploadSyncService);

                // A rebuild the server asks for runs once this sync's upload is done.
                using (var sync = new Synchronisation(Url.GetUrl(LastHost, Url.EndPoint.Sync)))
                    PendingRebuildAfterUpload = sync.GetSyncInstructions(credentials.GetWebserviceCredentials(), DateTime.UtcNow, null, null, null, null).ForceRebuild;

                // The upload runs inside the full sync, with this service as owner, the shared
                // progress object and the credentials read above.
                var uploadResult = await _uploadSyncService.UploadAsync(this, syncProgress, null, credentials);

                // A failed upload, or a cancellation during it, ends the run before any table is
                // downloaded.
                if (!uploadResult.Success || thisTask.Cancelled)
                {
                    ClearSyncFlags(thisTask);
                    _syncTask = null;
                    return;
                }

                using (var sync = new Synchronisation(Url.GetUrl(LastHost, Url.EndPoint.Sync)))
                {
                    sync.Timeout = Constants.WebServiceTimeout;

                    // Taken once before any table is fetched, so every table in this run gets the
                    // same last-sync mark. Rows changed while the run is in progress are fetched
                    // again next time.
                    var serverTime = sync.AuthenticateAndGetTime(credentials.GetWebserviceCredentials()).ServerTime.ToLong();

                    // Ids as stored before the run; the critical tables fetched next are chosen
                    // with them.
                    var contractCouncilIds = await ContractCouncilIds.GetIds();
                    var tables = await GetCriticalTableList(contractCouncilIds.ContractIds, contractCouncilIds.CouncilIds);
                    // Remembered so the other lists are appended straight after the last critical
                    // table has downloaded.
                    var criticalTableCount = tables.Count;
                    // With four critical tables, the total goes from 1 to 5; each list appended
                    // later adds its own count.
                    syncProgress.TotalSteps += tables.Count;

                    // tables.Count is re-read every pass, so tables appended inside the loop are
                    // downloaded by this same loop. With no critical tables the body never runs,
                    // so none of the other lists are fetched.
                    for (var i = 0; i < tables.Count; i++)
                    {
                        // Cancellation is tested before each table, and a single failed table ends
                        // the whole run.
                        if (thisTask.Cancelled || !await DownloadTable(sync, tables[i], credentials, LastHost, thisTask))
                        {
                            ClearSyncFlags(thisTask);
                            _syncTask = null;
                            return;
                        }

                        // Set only after that table succeeded. A failed table, and every table
                        // after it, keeps its old mark and is fetched from there next run.
                        await _synchronisationService.SetLastSync(tables[i].TableName, serverTime);

                        syncProgress.CurrentStep += 1;
                        _messenger.Publish(new SyncMessage(this) { SyncMessageType = SyncMessage.MessageType.Progress, ProgressDetails = syncProgress });

                        // The user's contracts and councils are known once the critical tables are in.
                        if (i == criticalTableCount - 1)
                        {
                            // Read again now that the critical tables are stored, so the remaining
                            // lists are built from the updated contract and council ids.
                            contractCouncilIds = await ContractCouncilIds.GetIds();
                            // The array order is the download order of the remaining groups,
                            // starting with jobs and inspections and ending with workflow.
                            foreach (var list in new[] { GetJobsAndInspectionsTableList, GetAclTableList, GetNotificationTableList, GetInspectionReferenceTableList, GetAssetsTableList,
                                GetSpecificationTableList, GetSystemTableList, GetMapLayersTableList, GetWorkflowTableList })
                            {
                                var listTables = await list(contractCouncilIds.ContractIds, contractCouncilIds.CouncilIds);
                                tables.AddRange(listTables);
                                syncProgress.TotalSteps += listTables.Count;
                            }
                        }
                    }
                }

                // Terminology is reloaded after every completed full sync, whether or not its
                // table changed.
                await Mvx.IoCProvider.Resolve<ITerminologyService>().LoadTerminology(App.CompanyID);

                await _logService.AddServerLog(LogLevel.Info, ServerLogName, "Sync complete", LastHost, true, credentials);

                // Released before Finished is published, so a listener can start another sync
                // straight away.
                _syncTask = null;

                _messenger.Publish(new SyncMessage(this) { SyncMessageType = SyncMessage.MessageType.Finished });

                // The same zero-step reset as the single-table download, clearing the progress
                // display.
                syncProgress.TotalSteps = 0;
                _messenger.Publish(new SyncMessage(this) { SyncMessageType = SyncMessage.MessageType.Progress, ProgressDetails = syncProgress });
            }
            catch (SoapException e) when (_credentialFailureService.ExceptionMessageIsCredentialFailure(e.Message))
            {
                // Credential failures are handed over without the error log or alert, after the
                // task is cleared and the slot released.
                ClearSyncFlags(thisTask);
                _syncTask = null;
                await _credentialFailureService.HandleCredentialFailure(e.Message);
            }
            catch (Exception e)
            {
                // Any other exception is logged with the credentials read at the start; the user
                // then gets the download-failed alert and the slot is released.
                await _logService.AddServerAndLocalLog(LogLevel.Critical, ServerLogErrorName, "Exception during sync", e, LastHost, true, credentials);

                _messenger.Publish(new SyncMessage(this)
                {
                    SyncMessageType = SyncMessage.MessageType.Alert,
                    AlertDetails = new SyncMessage.SyncAlert { Error = true, HumanMessage = "Data was unable to be downloaded from the server." }
                });

                ClearSyncFlags(thisTask);
                _syncTask = null;
            }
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
            // All rows come from DownloadAndWriteRecursive, which gets the same arguments and
            // returns the total written or null.
            try
            {
                var total =
                    await DownloadAndWriteRecursive(credentials, modifiedParameters, webService,
                        getListFromResponse, getCredentialsFromResponse, repository, host, thisTask, itemProcessing,
                        setModified, serverAlwaysWinsConflict);

                // Null from the recursive call means failure, and no TableDownloaded message is
                // published for it.
                if (total == null)
                {
                    return null;
                };
                

                // If 42 rows were written for the request's TableName "Job", the message carries
                // Table "Job" and ItemCount 42.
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
                await _logService.AddServerAndLocalLog(LogLevel.Critical, ServerLogName,
                    $"Failed to download from {modifiedParameters.TableName}", e, host, true, credentials);

                // Null here as well, so callers treat a thrown exception and a reported failure
                // the same way.
                return null;
            }
        }

        #endregion
    }
}
