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

using Xamarin.Essentials;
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
        private void ClearUploadStatusFlags(TaskCancel thisTask)
        {
            thisTask?.Cancel();
            if (thisTask != null) thisTask.CancelCompleted = true;
            if (thisTask == _syncTask)
            {
                // Only stop syncing the device location here - the thisTask may not be the running instance - eg GPS might be kicking off some syncs.
                _stopSyncingDeviceLocation = false;
                _messenger.Publish(new SyncMessage(this) { SyncMessageType = SyncMessage.MessageType.Progress, ProgressDetails = new SyncMessage.SyncMessageProgress() { CurrentStep = 0, TotalSteps = 0 } }); // Hide the popup prior to the screen being hidden...
                _messenger.Publish(new SyncMessage(this) { SyncMessageType = SyncMessage.MessageType.Finished }); // This message allows coordinated syncing from the desktop
            }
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
                        return sync.InsertUpdateInspectionStatus(credentials.GetWebserviceCredentials(), webSvcInspectionStatus);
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
                            return sync.InsertUpdateInspectionTracking(credentials.GetWebserviceCredentials(), webSvcInspectionTracking);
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

            var sync = new SynchronisationWS.Synchronisation(Url.GetUrl(host, Url.EndPoint.Sync));
            sync.Timeout = Constants.WebServiceTimeout;

            var documentRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<Model.Document>>();

            string selectStatement = "select Document.* from Document where Document.LastSync is null or Document.Modified > Document.LastSync";

            var documents = await documentRepository.ExecuteQuery(selectStatement);
            if (documents.Count == 0) return false;

            var responseData = await UploadTable(thisTask, credentials, documentRepository, (Document, webSvcDocument) =>
                {
                    return sync.InsertUpdateDocument(credentials.GetWebserviceCredentials(), webSvcDocument);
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

        public async Task UpdateDeviceLicenseInfo(SynchronisationCredentials credentials, List<LocalModels.DeviceLicenseInfo> infos)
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
            bool includeCustomFields = pdfType == JobPDFType.StandardCustomFields || pdfType == JobPDFType.StandardCustomFieldsResourceUsage;
            bool includeTimesheets = pdfType == JobPDFType.StandardResourceUsage || pdfType == JobPDFType.StandardCustomFieldsResourceUsage;
            return sync.SendJobPDFToEmail(credentials.GetWebserviceCredentials(), jobID, timezoneID, emailAddress, includeCustomFields, includeTimesheets);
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
