/*
 * Controls full synchronisation: starting a sync with upload-first, restart and rebuild options
 * and an optional async wait condition, stopping it, and downloading single tables with optional
 * field filters. It also holds pending device actions, credentials and the last host, checks user
 * switching and looks up photo URLs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.LocalModels;
using NormeTix.Models;
using static NormeTix.DatabaseValue;

namespace NormeTix.Services
{
    public interface IFullSyncService
    {
        string LastUsedHost { get; }
        List<DeviceAction> PendingDeviceActions { get; set; }

        bool IsSyncing();
        SynchronisationCredentials GetCredentials();
        bool CanSwitchUsers(SynchronisationCredentials credentials, int currentUserID, int newUserID, string lastHost);
        /// <summary>
        /// Sync returns void, so callers cannot await it; restartIfAlreadyRunning and allowRebuild
        /// both default to true.
        /// </summary>
        void Sync(bool uploadFirst, bool restartIfAlreadyRunning = true, Func<Task<bool>> waitUntilTrue = null, bool allowRebuild = true);
        void DownloadSingleTable(string table, bool downloadAll = false, bool includeRowsModifiedByThisDevice = false);
        Task DownloadSingleTableAsync(string table, bool downloadAll = false, List<FieldValue> fieldValues = null
            , FilterConjunction? filterConjunction = null, bool includeRowsModifiedByThisDevice = false, bool serverAlwaysWinsConflict = false);
        Task Stop(bool waitUntilStopped);
        Task DeviceActionExecuted(SynchronisationCredentials credentials, string host, DeviceAction action);
        Task<string> GetUrlAndHandleVersionInformation(SynchronisationCredentials credentials = null);
        Task<List<Photo>> GetPhotosWithURLs(List<int> photoIDs);
    }
}
