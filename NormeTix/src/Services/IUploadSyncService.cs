/*
 * Upload sync contract. Upload and UploadAsync take the same optional parameters, but only the
 * async form returns an UploadResult. The rest covers stopping, device license updates, table
 * uploads that take a TaskCancel and return a bool, emailing job and inspection PDFs, and sending
 * AutoPilot images.
 */
using System;
using System.Dynamic;
using System.Threading.Tasks;
using NormeTix.Data;
using NormeTix.LocalModels;
using static NormeTix.LocalModels.SyncMessage;
using NormeTix.Models;
using NormeTix.ViewModels;
using NormeTix;
using System.Collections.Generic;
using Xamarin.Auth;

namespace NormeTix.Services
{
    public interface IUploadSyncService
    {
        /// <summary>
        /// Returns void, so callers can neither await it nor see its UploadResult; UploadAsync
        /// gives both.
        /// </summary>
        void Upload(
            IFullSyncService downloadSyncService = null, 
            SyncMessageProgress syncProgress = null, 
            Func<Task<bool>> waitUntilTrue = null, 
            SynchronisationCredentials credentials = null,
            bool allowRebuild = true);

        Task<UploadResult> UploadAsync(
            IFullSyncService downloadSyncService = null, 
            SyncMessageProgress syncProgress = null, 
            Func<Task<bool>> waitUntilTrue = null, 
            SynchronisationCredentials credentials = null,
            bool allowRebuild = true);
        
        Task Stop(bool waitUntilStopped);
        Task UpdateDeviceLicenseInfo(SynchronisationCredentials credentials, List<DeviceLicenseInfo> infos);

        Task<bool> UploadDocumentTable(TaskCancel thisTask);

        Task<bool> UploadInspectionStatusTable(TaskCancel thisTask);

        Task<bool> UploadInspectionTrackingTable(TaskCancel thisTask);
        Task<bool> SendJobPDFToEmail(int jobID, string timezoneID, string emailAddress, JobPDFType pdfType);
        /// <summary>
        /// inspectionID is nullable, but inspectionGroupID is required.
        /// </summary>
        Task<bool> SendInspectionPDFToEmail(
            int? inspectionID,
            int inspectionGroupID,
            string timezoneID,
            string emailAddress);

        /// <summary>
        /// Takes a list of AutoPilotImage and returns a list of AutoPilotImage.
        /// </summary>
        Task<List<AutoPilotImage>> SendAutoPilotPhotosForProcessing(List<AutoPilotImage> images);
    }
}
