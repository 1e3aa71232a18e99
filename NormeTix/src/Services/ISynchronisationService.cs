/*
 * Sync housekeeping contract: per-table last-sync times, device actions filtered by when they run,
 * rebuild, removal of old records, optimisation, a bounded polling helper and a patch check.
 */
using System;
using System.Threading.Tasks;
using NormeTix.LocalModels;
using NormeTix.Models;


namespace NormeTix.Services
{
    public interface ISynchronisationService
    {
        Task WriteInfoLog(SynchronisationCredentials credentials, string title, string host, IUploadSyncService uploadSyncService);
        Task<long> GetLastSyncFromMany(System.Collections.Generic.List<string> tables);
        Task SetLastSync(string table, long time, int? id = null);
        /// <summary>
        /// postRun is async and receives a DeviceAction.
        /// </summary>
        Task RunDeviceActions(SynchronisationCredentials credentials, System.Collections.Generic.List<DeviceAction> deviceActions, DatabaseValue.WhenToExecute whenToExecute, string host, Func<DeviceAction, Task> postRun);
        /// <summary>
        /// Rebuild reports through two synchronous callbacks rather than a result value.
        /// </summary>
        Task Rebuild(SynchronisationCredentials credentials, string host, Action confirmedButNotCommenced, Action runWhenComplete);
        Task RemoveOldRecords(string host);
        Task OptimiseDatabase();
        /// <summary>
        /// Polls an async predicate; iterationDelay defaults to 1000 and maxIterations defaults to
        /// 5.
        /// </summary>
        Task<bool> WaitUntilTrue(Func<Task<bool>> waitUntilTrue, int iterationDelay = 1000, int maxIterations = 5);
        Task PatchCheck();

    }
}
