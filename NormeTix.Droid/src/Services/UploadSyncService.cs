/*
 * Runs the device-to-server upload sync. UploadAsync claims a single shared sync slot, checks
 * network access and an optional wait condition, and works out the server host. It then uploads
 * tables in a fixed order: location, assets, capital works, inspection groups, jobs and
 * inspections, workflows, timesheets, photos, documents, notifications and settings. Each step
 * reports success or failure, and the first failed step ends the run. Static TaskCancel slots
 * guarded by lock objects coordinate runs, Stop cancels or waits on the running one, and progress
 * on a shared SyncMessageProgress is published through the messenger while the screen is kept on.
 */
using System.Linq;
using NormeTix.Data.DataServices.Sync;
using NormeTix.LocalModels;
using NormeTix.Extensions;
using NormeTix.Droid.Extensions;

namespace NormeTix.Droid.Services
{

    public partial class UploadSyncService : NormeTix.Services.IUploadSyncService
    {

        /// <summary>
        /// ServerLogName tags the server-and-local log written when the wait condition fails;
        /// ServerLogErrorName tags the server log written from the exception handler in
        /// UploadAsync.
        /// </summary>
        private const string ServerLogName = "Upload";
        private const string ServerLogErrorName = "Upload Error";

        private readonly NormeTix.Services.ICloudService _documentService;
        private readonly NormeTix.Services.IFileService _fileService;
        private readonly NormeTix.Services.IHardwareService _hardwareService;
        private readonly NormeTix.Services.ILogService _logService;
        private readonly MvvmCross.Plugin.Messenger.IMvxMessenger _messenger;
        private readonly NormeTix.Services.IFileService _pathService;
        private readonly ISyncService _syncService;
        private readonly NormeTix.Services.ISynchronisationService _synchronisationService;
        private readonly NormeTix.Services.IThirdPartyInfoService _thirdPartyInfoService;
        private readonly NormeTix.Services.IVersionInformationService _versionInformationService;

        /// <summary>
        /// Static, so every instance sees it. UploadAsync sets it when it stops for lack of network
        /// access and resets it once both the network check and the wait condition have passed.
        /// </summary>
        public static bool SyncStoppedForNoInternet { get; set; }

        /// <summary>
        /// Public key used for the local and server log entries written by this service; LogKeyList
        /// wraps the same key in a one-element list.
        /// </summary>
        public const string LogKey = "Upload";
        private readonly System.Collections.Generic.List<string> LogKeyList = new System.Collections.Generic.List<string> { LogKey };

        /// <summary>
        /// Slot for the running upload sync, shared by every instance. UploadAsync fills it and
        /// Stop empties it, both through TaskCancelUtility.WaitToFinishThenSet with _syncTaskLock,
        /// so a second upload waits for the first instead of running beside it.
        /// </summary>
        private static TaskCancel _syncTask;
        private readonly object _syncTaskLock = new object();

        /// <summary>
        /// UploadAsync cancels whatever is in this slot before it starts uploading tables. Each
        /// slot in this group has its own lock object.
        /// </summary>
        private static TaskCancel _uploadInspectionStatusTask;
        private readonly object _uploadInspectionStatusLock = new object();

        private static TaskCancel _uploadInspectionTrackingTask;
        private readonly object _uploadInspectionTrackingLock = new object();

        private static TaskCancel _uploadDocumentTask;
        private readonly object _uploadDocumentLock = new object();

        /// <summary>
        /// Set to true once an upload run has passed its network and wait checks. It is static and
        /// protected, so it is shared across instances and visible to derived classes.
        /// </summary>
        protected static bool _stopSyncingDeviceLocation;

        // This keeps the screen on while an upload is running
        private readonly NormeTix.Models.ScreenOnToken _screenOnToken;

        /// <summary>
        /// Stores the injected services, subscribes to Xamarin.Essentials connectivity changes, and
        /// takes the screen-on token that UploadAsync passes to KeepScreenOn at the start of a run
        /// and to AllowScreenOff in its finally block.
        /// </summary>
        public UploadSyncService(NormeTix.Services.ICloudService documentService, NormeTix.Services.IFileService fileService, NormeTix.Services.IHardwareService hardwareService,
            NormeTix.Services.ILogService logService, MvvmCross.Plugin.Messenger.IMvxMessenger messenger, NormeTix.Services.IFileService pathService,
            ISyncService syncService, NormeTix.Services.ISynchronisationService synchronisationService, NormeTix.Services.IThirdPartyInfoService thirdPartyInfoService,
            NormeTix.Services.IVersionInformationService versionInformationService)
        {
            _documentService = documentService;
            _fileService = fileService;
            _hardwareService = hardwareService;
            _logService = logService;
            _messenger = messenger;
            _pathService = pathService;
            _syncService = syncService;
            _synchronisationService = synchronisationService;
            _thirdPartyInfoService = thirdPartyInfoService;
            _versionInformationService = versionInformationService;

            Xamarin.Essentials.Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            _screenOnToken = _hardwareService.GetScreenOnToken();
        }

        /// <summary>
        /// Builds upload credentials from App.UserID, five secure-storage entries and the device
        /// id. It reads storage again on every call. UploadAsync uses it only when the caller
        /// passes no credentials.
        /// </summary>
        private NormeTix.LocalModels.SynchronisationCredentials GetCredentials()
        {
            return new NormeTix.LocalModels.SynchronisationCredentials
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
        /// Stops the upload sync in one of two ways. With waitUntilStopped, it waits up to 30000 ms
        /// for the running sync and then leaves the slot empty, because NewTask is null and
        /// SetRunningTask stores null. Without it, it only signals cancellation and returns at
        /// once. Cancellation is cooperative: UploadAsync checks thisTask.Cancelled after resolving
        /// the host and after the location upload, and passes thisTask to each table step.
        /// </summary>
        public async System.Threading.Tasks.Task Stop(bool waitUntilStopped)
        {
            await _logService.AddLog(NormeTix.Services.LogLevel.Info, LogKey, "Upload sync being stopped");
            if (waitUntilStopped)
            {
                // If the 30-second wait runs out, the WaitTimeElapsed callback writes an Important
                // log.
                await NormeTix.Extras.TaskCancelUtility.WaitToFinishThenSet(new Extras.TaskCancelUtility.WaitToFinishThenSetParameters
                {
                    MaximumTimeToWait = 30000,
                    NewTask = null,
                    NewTaskCancelled = null,
                    GetRunningTask = () => _syncTask,
                    RunningTaskLock = _syncTaskLock,
                    SetRunningTask = taskCancel => { _syncTask = null; },
                    WaitTimeElapsed = () => _logService.AddLog(NormeTix.Services.LogLevel.Important, "UploadSyncService", "Upload sync has been locked for too long, I give up.")
                }
                );
            }
            else
            {
                // The null-conditional call makes this a no-op when no sync is running.
                _syncTask?.Cancel();
            }
        }

        /// <summary>
        /// Starts UploadAsync on a thread-pool task and returns without awaiting it, so the caller
        /// never sees the UploadResult. Use UploadAsync when the outcome matters.
        /// </summary>
        public void Upload(NormeTix.Services.IFullSyncService fullSyncService = null, NormeTix.LocalModels.SyncMessage.SyncMessageProgress syncProgress = null, System.Func<System.Threading.Tasks.Task<bool>> waitUntilTrue = null, LocalModels.SynchronisationCredentials credentials = null, bool allowRebuild = true)
        {
            System.Threading.Tasks.Task.Run(async () =>
            {
                await UploadAsync(fullSyncService, syncProgress, waitUntilTrue, credentials, allowRebuild);
            });
        }

        /// <summary>
        /// Performs one full upload pass and reports the outcome. Success is true only when every
        /// step succeeded and no rebuild was pending. On a failed table step, Uploaded lists the
        /// tables finished so far and ShowErrorMessage is passed on from that step. Every path,
        /// including exceptions, ends in the finally block that lets the screen turn off again.
        /// </summary>
        public async System.Threading.Tasks.Task<NormeTix.Services.UploadResult> UploadAsync(NormeTix.Services.IFullSyncService fullSyncService = null, NormeTix.LocalModels.SyncMessage.SyncMessageProgress syncProgress = null, System.Func<System.Threading.Tasks.Task<bool>> waitUntilTrue = null, LocalModels.SynchronisationCredentials credentials = null, bool allowRebuild = true)
        {
            // Declared before the try so the catch block can pass to the server log whatever host
            // had been reached.
            var host = "";
            // Token for this run. It is offered to the shared slot, checked for cancellation,
            // handed to each upload step and passed to ClearUploadStatusFlags.
            var thisTask = new TaskCancel();

            try
            {
                // We're starting a sync/upload so keep the screen on until it is finished or fails
                _hardwareService.KeepScreenOn(_screenOnToken);

                // Wait until any other sync finishes and grab the sync task so that no other sync can begin.
                // Passed in function will cancel any upload status tasks created by a previous upload.
                if (await NormeTix.Extras.TaskCancelUtility.WaitToFinishThenSet(new Extras.TaskCancelUtility.WaitToFinishThenSetParameters
                {
                    MaximumTimeToWait = 30000, // 30 seconds
                    NewTask = thisTask,
                    NewTaskCancelled = taskCancel => ClearUploadStatusFlags(taskCancel),
                    GetRunningTask = () => _syncTask,
                    RunningTaskLock = _syncTaskLock,
                    SetRunningTask = taskCancel => { _syncTask = taskCancel; },
                    WaitTimeElapsed = () => _logService.AddLog(NormeTix.Services.LogLevel.Important, "UploadSyncService", "Upload sync has been locked for too long, I give up.")
                }
                ) == false)
                {
                    // A false result means the 30-second wait for a previous sync ran out and this
                    // run never took the slot. It returns at once, and the finally block still
                    // releases the screen.
                    return new NormeTix.Services.UploadResult { Success = false };
                }

                // No internet connection so don't attempt a sync
                if (!new[] { Xamarin.Essentials.NetworkAccess.ConstrainedInternet, Xamarin.Essentials.NetworkAccess.Internet }.Contains(Xamarin.Essentials.Connectivity.NetworkAccess))
                {
                    // Only Internet and ConstrainedInternet count as usable; any other
                    // NetworkAccess value, such as None or Local, ends the run here.
                    SyncStoppedForNoInternet = true;
                    ClearUploadStatusFlags(thisTask);
                    return new NormeTix.Services.UploadResult { Success = false };
                }

                // Wait for a condition to be true
                if (waitUntilTrue != null && !await _synchronisationService.WaitUntilTrue(waitUntilTrue))
                {
                    // When an earlier full sync recorded a host, the failure is logged to both the
                    // server and the device; otherwise it is logged on the device only.
                    if (FullSyncService.LastHost != null)
                    {
                        await _logService.AddServerAndLocalLog(NormeTix.Services.LogLevel.Important, ServerLogName, "Waiting until condition is true to sync, but it didn't come true", FullSyncService.LastHost, credentials: credentials);
                    }
                    else
                    {
                        await _logService.AddLog(NormeTix.Services.LogLevel.Important, LogKey, "Waiting until condition is true to sync, but it didn't come true");
                    }
                    return new NormeTix.Services.UploadResult { Success = false };
                }

                // Reached only after the network check and the optional wait condition have both
                // passed.
                SyncStoppedForNoInternet = false;

                _stopSyncingDeviceLocation = true;

                // Grab the credentials if we don't already have them
                credentials = credentials ?? GetCredentials();

                // Figure out what host we logged in against
                if (fullSyncService != null)
                {
                    // When the caller supplies a full sync service, the host is taken from the
                    // static FullSyncService.LastHost rather than requested again.
                    host = FullSyncService.LastHost;
                }
                else
                {
                    // With no service supplied, one is resolved from the IoC container and asked
                    // for the URL. The rest of the run then uses this same instance, including the
                    // device-action step.
                    fullSyncService = MvvmCross.Mvx.IoCProvider.Resolve<NormeTix.Services.IFullSyncService>();
                    var newHost = await fullSyncService.GetUrlAndHandleVersionInformation(credentials);
                    host = newHost;
                }

                // A null host means no server could be determined. The same check also catches a
                // Stop request that arrived during the wait or the host lookup.
                if (host == null || thisTask.Cancelled)
                {
                    ClearUploadStatusFlags(thisTask);
                    return new NormeTix.Services.UploadResult { Success = false };
                }

                // If any running, cancel the inspection status upload
                _uploadInspectionStatusTask?.Cancel();


                // The host is known from here on, so progress can also be logged to the server.
                await _logService.AddServerLog(NormeTix.Services.LogLevel.Info, LogKey, "Commencing upload sync", host, credentials: credentials);

                // Get any new Third Party info that is available since we last downloaded it
                await _thirdPartyInfoService.RefreshThirdPartyInfo(host);

                // Every table upload below shares this one web service client, built for the sync
                // endpoint of the resolved host with the app-wide timeout.
                var sync = new NormeTix.Droid.SynchronisationWS.Synchronisation(NormeTix.WebServices.Url.GetUrl(host, NormeTix.WebServices.Url.EndPoint.Sync)) { Timeout = Constants.WebServiceTimeout };

                // Location goes first, before the progress total is raised. Its result is not
                // checked, so the run stops here only if it throws.
                await UploadLocation(sync, credentials, host, syncProgress);

                // If the task is cancelled then get out of here
                if (thisTask.Cancelled)
                {
                    ClearUploadStatusFlags(thisTask);
                    // Second cancellation point, after the location upload and before any table
                    // data is sent.
                    return new NormeTix.Services.UploadResult { Success = false };
                }

                // Note that 46 has been added to this below.  If adding or removing any items ensure that keeps updated so the progress bar gets to 100%
                // and screen closes.
                if (fullSyncService != null && syncProgress != null)
                {
                    // Each call to AddSyncProgressStepAndPublish below, plus whatever steps the
                    // helper uploads add, must total exactly 46, or the bar stops short of 100% or
                    // runs past it. Example: with TotalSteps at 10 before this line, it becomes
                    // 56.
                    syncProgress.TotalSteps += 46;
                    // Published straight after the total is raised, so the progress bar rescales
                    // before any step advances it.
                    _messenger.Publish(new NormeTix.LocalModels.SyncMessage(this)
                    {
                        SyncMessageType = NormeTix.LocalModels.SyncMessage.MessageType.Progress,
                        ProgressDetails = syncProgress
                    }
                    );
                }

                // Collects the names of uploaded tables. Every UploadResult built after this point
                // returns it, so a failure partway through still reports what reached the server.
                var uploadedTables = new System.Collections.Generic.List<string>();
                // Shared repository cache, filled by GetWritableRepository. Each model type is
                // resolved once and the same instance is reused by later steps, including the
                // cloud message uploads.
                var repositories = new System.Collections.Generic.List<NormeTix.Data.Repository.IWritableRepositoryAsync>();

                // Asset
                var uploadTableResult = await UploadAssets(sync, thisTask, credentials, host, syncProgress, fullSyncService, repositories, uploadedTables);
                // Each table step follows this pattern: a failure returns at once with the tables
                // uploaded so far and the step's ShowErrorMessage flag, and every later step is
                // skipped.
                if (!uploadTableResult.Success)
                {
                    return new NormeTix.Services.UploadResult { Success = false, Uploaded = uploadedTables, ShowErrorMessage = uploadTableResult.ShowErrorMessage };
                }

                // Send the new asset message(s) the user saved to the server now they have been uploaded
                // The messages will be saved locally for later upload from the device when another full sync happens
                await UploadCloudMessageRequests(repositories, sync, credentials, host, new System.Collections.Generic.List<string> { "Asset" });

                // Capital Works
                uploadTableResult = await UploadCapitalWorks(sync, thisTask, credentials, host, syncProgress, fullSyncService, repositories, uploadedTables);
                if (!uploadTableResult.Success)
                {
                    return new NormeTix.Services.UploadResult { Success = false, Uploaded = uploadedTables, ShowErrorMessage = uploadTableResult.ShowErrorMessage };
                }

                // Capital Works Extras
                uploadTableResult = await UploadTables(thisTask, sync, credentials, repositories, host, uploadedTables, fullSyncService, syncProgress);
                if (!uploadTableResult.Success)
                {
                    return new NormeTix.Services.UploadResult { Success = false, Uploaded = uploadedTables, ShowErrorMessage = uploadTableResult.ShowErrorMessage };
                }

                // Inspection group
                var inspectionRepository = GetWritableRepository<NormeTix.Models.Inspection>(repositories);
                // The Inspection repository is fetched before the group upload so the child-update
                // callback below can repoint Inspection rows.
                var inspectionGroupRepository = GetWritableRepository<NormeTix.Models.InspectionGroup>(repositories);
                // UploadTable receives the web service insert/update call, the response's Inserted
                // flag, a way to read refreshed credentials from the response, and callbacks that
                // take the old local id and the server's copy. The child callback rewrites
                // inspections: if group 5 comes back with ID 120, every Inspection matching
                // InspectionGroupID=5 gets InspectionGroupID 120. AddPendingMessage records the id
                // change, using ContractID 0 when the server returns none.
                uploadTableResult = await UploadTable(thisTask, credentials, inspectionGroupRepository,
                    (dataItem, serviceItem) => sync.InsertUpdateInspectionGroup(credentials.GetWebserviceCredentials(), serviceItem),
                    response => response.Inserted,
                    response => response.Credentials.GetSynchronisationCredentials(),
                    "InspectionGroup", host, uploadedTables,
                    new System.Collections.Generic.List<System.Func<int, NormeTix.Droid.SynchronisationWS.InspectionGroup, System.Threading.Tasks.Task>> {
                        (oldId, newData) => UpdateChildren(inspectionRepository, "Inspection", $"InspectionGroupID={oldId}", child => child.InspectionGroupID = newData.ID)
                    },
                    null,
                    null,
                    (oldId, newData) => AddPendingMessage("InspectionGroup", oldId, newData.ID, newData.ContractID.GetValueOrDefault(), newData.Status, newData.Modified, repositories),
                    null,
                    null,
                    null,
                    null,
                    fullSyncService
                    );
                if (!uploadTableResult.Success)
                {
                    return new NormeTix.Services.UploadResult { Success = false, Uploaded = uploadedTables, ShowErrorMessage = uploadTableResult.ShowErrorMessage };
                }

                // One progress step for the inspection group table, counted within the 46 added
                // above.
                AddSyncProgressStepAndPublish(syncProgress);

                // Job/Inspection
                uploadTableResult = await UploadAll(fullSyncService, thisTask, syncProgress, uploadedTables, sync, credentials, host, repositories);
                if (!uploadTableResult.Success)
                {
                    return new NormeTix.Services.UploadResult { Success = false, Uploaded = uploadedTables, ShowErrorMessage = uploadTableResult.ShowErrorMessage };
                }

                // Job/Inspection Extras
                uploadTableResult = await UploadSync(sync, credentials, host, thisTask, repositories, uploadedTables, fullSyncService, syncProgress);
                if (!uploadTableResult.Success)
                {
                    return new NormeTix.Services.UploadResult { Success = false, Uploaded = uploadedTables, ShowErrorMessage = uploadTableResult.ShowErrorMessage };
                }

                // Inspection Extras
                uploadTableResult = await UploadInspectionActions(repositories, thisTask, sync, credentials, host, uploadedTables, fullSyncService, syncProgress);
                if (!uploadTableResult.Success)
                {
                    return new NormeTix.Services.UploadResult { Success = false, Uploaded = uploadedTables, ShowErrorMessage = uploadTableResult.ShowErrorMessage };
                }

                // Send a notification to say that an Inspection Form was updated for a job
                await UploadInspections(host, credentials, thisTask);

                // Workflow
                uploadTableResult = await UploadWorkflows(sync, thisTask, credentials, host, syncProgress, fullSyncService, repositories, uploadedTables);
                if (!uploadTableResult.Success)
                {
                    return new NormeTix.Services.UploadResult { Success = false, Uploaded = uploadedTables, ShowErrorMessage = uploadTableResult.ShowErrorMessage };
                }

                // Send the new message(s) the user saved to the server now they have been uploaded
                // The messages will be saved locally for later upload from the device when another full sync happens
                await UploadCloudMessageRequests(repositories, sync, credentials, host);

                // Timesheets
                uploadTableResult = await UploadTimesheets(sync, thisTask, credentials, host, syncProgress, fullSyncService, repositories, uploadedTables);
                if (!uploadTableResult.Success)
                {
                    return new NormeTix.Services.UploadResult { Success = false, Uploaded = uploadedTables, ShowErrorMessage = uploadTableResult.ShowErrorMessage };
                }

                // Photo
                uploadTableResult = await UploadPhotos(sync, thisTask, credentials, host, syncProgress, fullSyncService, repositories, uploadedTables);
                if (!uploadTableResult.Success)
                {
                    return new NormeTix.Services.UploadResult { Success = false, Uploaded = uploadedTables, ShowErrorMessage = uploadTableResult.ShowErrorMessage };
                }

                // Document
                uploadTableResult = await UploadDocuments(sync, thisTask, credentials, host, syncProgress, repositories, uploadedTables);
                if (!uploadTableResult.Success)
                {
                    return new NormeTix.Services.UploadResult { Success = false, Uploaded = uploadedTables, ShowErrorMessage = uploadTableResult.ShowErrorMessage };
                }

                // Notification
                var notificationRepository = GetWritableRepository<NormeTix.Models.Notification>(repositories);
                // The type arguments are written out, and only the core callbacks plus the named
                // fullSyncService are passed, so notifications get no child updates or
                // pending-message callbacks.
                uploadTableResult = await UploadTable<NormeTix.Models.Notification, NormeTix.Droid.SynchronisationWS.Notification, NormeTix.Droid.SynchronisationWS.InsertUpdateResponseOfNotification>(thisTask, credentials, notificationRepository, (dataItem, serviceItem) => sync.InsertUpdateNotification(credentials.GetWebserviceCredentials(), serviceItem), response => response.Inserted, response => response.Credentials.GetSynchronisationCredentials(), "Notification", host, uploadedTables, fullSyncService: fullSyncService);
                if (!uploadTableResult.Success)
                {
                    return new NormeTix.Services.UploadResult { Success = false, Uploaded = uploadedTables, ShowErrorMessage = uploadTableResult.ShowErrorMessage };
                }

                // One progress step for the notification table, also counted within the 46.
                AddSyncProgressStepAndPublish(syncProgress);

                // Settings
                uploadTableResult = await UploadSettings(sync, thisTask, credentials, host, syncProgress, fullSyncService, uploadedTables);
                if (!uploadTableResult.Success)
                {
                    return new NormeTix.Services.UploadResult { Success = false, Uploaded = uploadedTables, ShowErrorMessage = uploadTableResult.ShowErrorMessage };
                }

                // Send the message(s) the user saved to the server now they have been uploaded
                // The messages will be saved locally for later upload from the device when another full sync happens
                await UploadCloudMessageRequests(repositories, sync, credentials, host);

                // Logged once every table step has succeeded, before device actions and any
                // rebuild.
                await _logService.AddServerLog(NormeTix.Services.LogLevel.Info, LogKey, "Finished Upload Sync", host, credentials: credentials);

                if (fullSyncService == null)
                {
                    fullSyncService = MvvmCross.Mvx.IoCProvider.Resolve<NormeTix.Services.IFullSyncService>();
                }
                // Runs the pending device actions queued for the AfterUploads phase. The callback
                // reports each action back through DeviceActionExecuted with the same credentials
                // and host.
                await _synchronisationService.RunDeviceActions(credentials, fullSyncService.PendingDeviceActions, DatabaseValue.WhenToExecute.AfterUploads, host, async action => await fullSyncService.DeviceActionExecuted(credentials, host, action));

                // A pending rebuild makes the run return Success false even though every upload
                // succeeded. When allowRebuild is true, Rebuild gets callbacks that clear
                // PendingDeviceActions and reset this static flag. When it is false, the flag
                // stays set for a later run.
                if (FullSyncService.PendingRebuildAfterUpload)
                {
                    if (allowRebuild)
                    {
                        await _synchronisationService.Rebuild(credentials, host, () => { fullSyncService.PendingDeviceActions = null; }, () => { FullSyncService.PendingRebuildAfterUpload = false; });
                    }
                    ClearUploadStatusFlags(thisTask);
                    return new NormeTix.Services.UploadResult { Success = false, Uploaded = uploadedTables };
                }

                // Called before the last-upload timestamp is written and the Finished message is
                // sent.
                ClearUploadStatusFlags(thisTask);

                // Let user know the last time that an upload happened in the Device Details dialog ("Help" menu item)
                var lastUploadSync = await _syncService.GetEarliestLastUploadSync();
                // GetEarliestLastUploadSync may return null, and then nothing is written.
                // Otherwise the value is read as Unix time, converted to local time and formatted
                // with the company date and time formats under the "Last Upload" key.
                if (lastUploadSync != null)
                {
                    await UpdateDeviceLicenseInfo(credentials, new System.Collections.Generic.List<NormeTix.LocalModels.DeviceLicenseInfo> {
                        new() { Key = "Last Upload", Value = ((long)lastUploadSync.Value)
                            .AsUnixTime()
                            .ToLocalTime()
                            .ToString($"{NormeTix.LocalModels.CompanySettings.DateFormat} {NormeTix.LocalModels.CompanySettings.TimeFormat}")
                        }
                    });
                }

                // Finished is published only on this fully successful path; the exception path
                // publishes an Alert instead.
                _messenger.Publish(new LocalModels.SyncMessage(this)
                {
                    SyncMessageType = LocalModels.SyncMessage.MessageType.Finished
                });

                return new NormeTix.Services.UploadResult { Success = true, Uploaded = uploadedTables };
            }
            catch (System.Exception ex)
            {
                // The logging and messaging are wrapped separately, so a failure inside them falls
                // back to the console and the method still clears the flags and returns a result.
                try
                {
                    await _logService.AddLog(NormeTix.Services.LogLevel.Important, "UploadSyncService", "Exception during upload", ex);
                    await _logService.AddServerLog(NormeTix.Services.LogLevel.Important, ServerLogErrorName, "Exception during upload", ex, host);

                    _messenger.Publish(new LocalModels.SyncMessage(this)
                    {
                        SyncMessageType = LocalModels.SyncMessage.MessageType.Alert,
                        AlertDetails = new LocalModels.SyncMessage.SyncAlert
                        {
                            HumanMessage = "Data was unable to be sent to the server.",
                            Error = true
                        }
                    });
                }
                catch (System.Exception)
                { System.Console.WriteLine("Can't even write logs on failure. Uh oh.  UploadSyncService."); }

                // The catch returns a plain failure with no Uploaded list, even if some tables
                // were sent before the exception.
                ClearUploadStatusFlags(thisTask);
                return new NormeTix.Services.UploadResult { Success = false };
            }
            finally
            {
                // Now finished, we don't need to keep the screen on during these functions here anymore
                _hardwareService.AllowScreenOff(_screenOnToken);
            }
        }

        /// <summary>
        /// Looks in the shared list for a repository whose RepositoryType is T. On a miss it
        /// resolves one from the IoC container and appends it, so the list holds one entry per
        /// requested type. Example: asking for Inspection resolves and adds it, asking for
        /// InspectionGroup adds a second entry, and asking for Inspection again returns the first
        /// instance.
        /// </summary>
        private NormeTix.Data.Repository.IWritableRepositoryAsync<T> GetWritableRepository<T>(System.Collections.Generic.List<NormeTix.Data.Repository.IWritableRepositoryAsync> list) where T : class, NormeTix.Models.ITable, new()
        {
            var result = list.FirstOrDefault(repo => repo.RepositoryType == typeof(T));
            if (result == null)
            {
                result = MvvmCross.Mvx.IoCProvider.Resolve<NormeTix.Data.Repository.IWritableRepositoryAsync<T>>();
                list.Add(result);
            }
            return result as NormeTix.Data.Repository.IWritableRepositoryAsync<T>;
        }

        /// <summary>
        /// Advances the shared progress by progressSteps, one by default, and publishes it. For
        /// example, CurrentStep 10 becomes 11 and a Progress message is sent. A null progress
        /// object makes this a no-op, so callers can pass null and get no progress messages.
        /// </summary>
        private void AddSyncProgressStepAndPublish(LocalModels.SyncMessage.SyncMessageProgress syncProgress, int progressSteps = 1)
        {
            if (syncProgress != null)
            {
                syncProgress.CurrentStep += progressSteps;
                _messenger.Publish(new LocalModels.SyncMessage(this)
                {
                    SyncMessageType = LocalModels.SyncMessage.MessageType.Progress,
                    ProgressDetails = syncProgress
                });
            }
        }
    }
}
