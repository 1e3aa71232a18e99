/*
 * Declares a comparer that orders integer ids with id 1 last, and the contract for the full sync
 * service: starting, stopping and checking a sync, downloading one table with optional filters,
 * checking whether users can be switched, reading credentials and the last host, and holding
 * pending device actions.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Services.Protocols;
using NormeTix.LocalModels;
using MvvmCross.Plugin.Messenger;
using NormeTix.Data.DataServices.Sync;
using NormeTix.Models;
using static NormeTix.DatabaseValue;
using MvvmCross.Plugin.WebBrowser;
using Acr.UserDialogs;
using SynchronisationCredentials =
    NormeTix.LocalModels.SynchronisationCredentials;
using MvvmCross;

namespace NormeTix.Services
{
    //util
    class IdNumericComparer : IComparer<int>
    {
        /// <summary>
        /// In a sort, the other ids keep ascending order and id 1 moves to the end. For example, 3,
        /// 1, 2 sorts to 2, 3, 1.
        /// </summary>
        public int Compare(int n1, int n2)
        {
            // Id 1 sorts after every other id; equal ids compare as equal.
            return n1 == n2 ? 0 : n1 == 1 ? 1 : n2 == 1 ? -1 : n1.CompareTo(n2);
        }
    }

    public interface IFullSyncService
    {
        bool IsSyncing();
        Task Stop(bool waitUntilStopped);
        void Sync(bool firstLogin, bool restartIfAlreadyRunning = true, Func<Task<bool>> waitUntilTrue = null, bool allowRebuild = true);
        void DownloadSingleTable(string table, bool downloadAll = false, bool includeRowsModifiedByThisDevice = false);

        /// <summary>
        /// Unlike DownloadSingleTable, this one can be awaited, and it also takes filter clauses,
        /// their conjunction and a server-wins conflict flag.
        /// </summary>
        Task DownloadSingleTableAsync(string table, bool downloadAll = false, List<FieldValue> fieldValues = null, FilterConjunction? filterConjunction = null, bool includeRowsModifiedByThisDevice = false, bool serverAlwaysWinsConflict = false);
                 
        bool CanSwitchUsers(SynchronisationCredentials credentials, int currentUserID, int newUserID, string host);
        SynchronisationCredentials GetCredentials();
        string LastUsedHost { get; }
        /// <summary>
        /// Static interface members belong to the interface itself and are not satisfied by the
        /// static properties on the implementation.
        /// </summary>
        static string LastHost { get; set; }
        List<DeviceAction> PendingDeviceActions { get; set; }
        static bool PendingRebuildAfterUpload { get; set; }

        Task DeviceActionExecuted(SynchronisationCredentials credentials, string host, DeviceAction action);
    }
}
