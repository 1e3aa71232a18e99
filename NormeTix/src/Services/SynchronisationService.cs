using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Navigation;
using NormeTix.Data.DataServices.Sync;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Settings;
using NormeTix.ViewModels;

namespace NormeTix.Services
{
    /// <summary>
    /// Sync bookkeeping shared by the download and upload services, the server's device actions,
    /// the server-forced rebuild and local database upkeep.
    /// </summary>
    public class SynchronisationService : ISynchronisationService
    {
        private const string LogName = "SynchronisationService";

        /// <summary>
        /// Local log rows older than this are removed by RemoveOldRecords.
        /// </summary>
        private static readonly TimeSpan LogRetention = TimeSpan.FromDays(30);

        private readonly IAppInfoService _appInfoService;
        private readonly IFileService _fileService;
        private readonly ILogService _logService;
        private readonly IMvxNavigationService _navigationService;
        private readonly ISettingsService _settingsService;
        private readonly ISupportService _supportService;
        private readonly ISyncService _syncService;
        private readonly IUserDialogs _userDialogService;

        public SynchronisationService(IAppInfoService appInfoService, IFileService fileService, ILogService logService,
            IMvxNavigationService navigationService, ISettingsService settingsService, ISupportService supportService,
            ISyncService syncService, IUserDialogs userDialogService)
        {
            _appInfoService = appInfoService;
            _fileService = fileService;
            _logService = logService;
            _navigationService = navigationService;
            _settingsService = settingsService;
            _supportService = supportService;
            _syncService = syncService;
            _userDialogService = userDialogService;
        }

        /// <summary>
        /// Tells the server which app version and platform this device runs, both in its log and
        /// in the device's licence details.
        /// </summary>
        public async Task WriteInfoLog(SynchronisationCredentials credentials, string title, string host, IUploadSyncService uploadSyncService)
        {
            var platform = _appInfoService.Platform.ToString();
            var version = _appInfoService.Version;

            await _logService.AddServerLog(LogLevel.Info, title,
                $"User {App.UserName} ({App.UserID}) | {platform} {version} | DB Size: {_fileService.GetDatabaseSizeString()}",
                host, false, credentials);

            await uploadSyncService.UpdateDeviceLicenseInfo(credentials, new List<DeviceLicenseInfo>
            {
                new DeviceLicenseInfo { Key = "Platform", Value = platform },
                new DeviceLicenseInfo { Key = "App Version", Value = version }
            });
        }

        /// <summary>
        /// The earliest mark among the tables, so nothing changed since then is missed; a table
        /// never synced gives 0.
        /// </summary>
        public async Task<long> GetLastSyncFromMany(List<string> tables)
        {
            var syncs = await _syncService.Repository.GetAllAsync();

            return tables.Min(table => syncs.FirstOrDefault(sync => sync.Name == table)?.LastSync ?? 0);
        }

        public async Task SetLastSync(string table, long time, int? id = null)
        {
            await _syncService.SetLastSync(table, time, id);
        }

        /// <summary>
        /// Runs each action due at whenToExecute, and those due as soon as possible, in order. A
        /// failed action is logged and stays pending; postRun follows each action that ran.
        /// </summary>
        public async Task RunDeviceActions(SynchronisationCredentials credentials, List<DeviceAction> deviceActions, DatabaseValue.WhenToExecute whenToExecute, string host, Func<DeviceAction, Task> postRun)
        {
            // A copy, as postRun may remove the action from the caller's list.
            var dueActions = deviceActions?.Where(action => action.WhenToExecute == (int)whenToExecute
                                                             || action.WhenToExecute == (int)DatabaseValue.WhenToExecute.AsSoonAsPossible).ToList();

            foreach (var action in dueActions ?? new List<DeviceAction>())
            {
                try
                {
                    switch ((DatabaseValue.ActionType)action.ActionType)
                    {
                        case DatabaseValue.ActionType.SqlCommand:
                            await _logService.Repository.ExecuteCommandAsync(action.Action);
                            break;
                        case DatabaseValue.ActionType.SqlQuery:
                            var results = await _logService.Repository.ScalarsAsync<string>(action.Action);
                            await _logService.AddServerLog(LogLevel.Important, LogName, $"Query result: {string.Join(", ", results)}", host, true, credentials);
                            break;
                        case DatabaseValue.ActionType.SendDiagnostics:
                        case DatabaseValue.ActionType.SendBackupDatabase:
                            await _supportService.CopyAndSendDatabase(null, "Requested by server", action.Action);
                            break;
                        case DatabaseValue.ActionType.Message:
                            await _userDialogService.AlertAsync(action.Action, "Message");
                            break;
                        case DatabaseValue.ActionType.StartUploadSync:
                            Mvx.IoCProvider.Resolve<IUploadSyncService>().Upload(credentials: credentials);
                            break;
                        case DatabaseValue.ActionType.StartDownloadSync:
                            Mvx.IoCProvider.Resolve<IFullSyncService>().Sync(false);
                            break;
                    }

                    if (postRun != null)
                        await postRun(action);
                }
                catch (Exception ex)
                {
                    await _logService.AddServerAndLocalLog(LogLevel.Critical, LogName, $"Device action {action._id} failed", ex, host, true, credentials);
                }
            }
        }

        /// <summary>
        /// The rebuild is the server's demand, so the user is told rather than asked. It runs on
        /// the database modification screen, which calls runWhenComplete once the new database is
        /// in place.
        /// </summary>
        public async Task Rebuild(SynchronisationCredentials credentials, string host, Action confirmedButNotCommenced, Action runWhenComplete)
        {
            await _logService.AddServerAndLocalLog(LogLevel.Important, LogName, "Rebuild requested by server", host, true, credentials);

            await _userDialogService.AlertAsync("Your data needs to be downloaded again. This will start now and may take a few minutes.", "Rebuild required");

            confirmedButNotCommenced?.Invoke();

            await _navigationService.Navigate<DatabaseModificationViewModel, DatabaseModificationArguments>(new DatabaseModificationArguments
            {
                Modification = DatabaseModification.Rebuild,
                RunWhenRebuildComplete = runWhenComplete
            });
        }

        public async Task RemoveOldRecords(string host)
        {
            var cutOff = TimeUtility.UnixTimeLocal - (long)LogRetention.TotalMilliseconds;

            await _logService.Repository.DeleteWhereAsync(log => log.DateLogged < cutOff);
            await _logService.AddServerAndLocalLog(LogLevel.Info, LogName, "Removed old local logs", host, false);
        }

        public async Task OptimiseDatabase()
        {
            await _logService.Repository.ExecuteCommandAsync("vacuum");
        }

        public async Task<bool> WaitUntilTrue(Func<Task<bool>> waitUntilTrue, int iterationDelay = 1000, int maxIterations = 5)
        {
            for (var iteration = 0; iteration < maxIterations; iteration++)
            {
                if (await waitUntilTrue())
                    return true;

                await Task.Delay(iterationDelay);
            }

            return false;
        }

        /// <summary>
        /// Opens the patch screen when the local database is older than this app expects.
        /// </summary>
        public async Task PatchCheck()
        {
            if (_settingsService.DatabaseVersion < DatabaseValue.Version)
            {
                await _navigationService.Navigate<DatabaseModificationViewModel, DatabaseModificationArguments>(new DatabaseModificationArguments
                {
                    Modification = DatabaseModification.Patch
                });
            }
        }
    }
}
