using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross;
using MvvmCross.Plugin.Messenger;

namespace NormeTix.Services
{
    public class AutoPilotService : IAutoPilotService
    {
        private BlobContainerClient _azureContainerClient;

        //only upload 5 at a time, to avoid backlog if a user submits a lot
        private const int SimultaneousUploadCount = 5;

        //use this to limit the number of photos being uploaded at once
        private static readonly SemaphoreSlim _photoSemaphore = new SemaphoreSlim(SimultaneousUploadCount);

        private readonly MvxSubscriptionToken _thirdPartyInfoMessage;

        private readonly IWritableRepositoryAsync<AutoPilotImage> _autoPilotImageRepository;
        private readonly IFileService _fileService;
        private readonly IFileSystem _fileSystem;
        private readonly IFullSyncService _fullSyncService;
        private readonly IReadableRepositoryAsync<Inspection> _inspectionRepository;
        private readonly ILogService _logService;
        private readonly IMvxMessenger _messenger;
        private readonly IThirdPartyInfoService _thirdPartyInfoService;
        private readonly IUploadSyncService _uploadSyncService;
        private readonly IDbSettingService _dbSettingService;

        private readonly object _pendingPhotoLocker = new object();

        private readonly List<AutoPilotImage> _pendingUploads = new List<AutoPilotImage>();

        private readonly List<DateTime> _uploadFailed = new List<DateTime>();

        private readonly object _uploadFailedLocker = new object();

        //last tick value handed out as a photo file name
        private static long _lastNameTicks;
        private static readonly object _nameTicksLocker = new object();

        //reduce the number of error messages sent to the server when credentials are out of date, log no more than 1 a minute
        private DateTime? _errorLogAdded = null;

        public AutoPilotService(IWritableRepositoryAsync<AutoPilotImage> autoPilotImageRepository,
            IFileService fileService,
            IFileSystem fileSystem,
            IFullSyncService fullSyncService,
            IReadableRepositoryAsync<Inspection> inspectionRepository,
            ILogService logService,
            IThirdPartyInfoService thirdPartyInfoService,
            IUploadSyncService uploadSyncService,
            IDbSettingService dbSettingService,
            IMvxMessenger messenger)
        {
            _autoPilotImageRepository = autoPilotImageRepository;
            _fileService = fileService;
            _fileSystem = fileSystem;
            _fullSyncService = fullSyncService;
            _inspectionRepository = inspectionRepository;
            _logService = logService;
            _thirdPartyInfoService = thirdPartyInfoService;
            _uploadSyncService = uploadSyncService;
            _dbSettingService = dbSettingService;
            _messenger = messenger;

            // The folder and repository are prepared without blocking the constructor. Callers may
            // run before this finishes, which is why AddImagesFromBytes checks the folder again.
            TaskExtensions.DoNotAwait(ConfirmStorageExists());

            _thirdPartyInfoMessage = _messenger.Subscribe<ThirdPartyInfoService.ThirdPartyInfoMessage>(ThirdPartyInfoMessageReceived);
        }

        private static string NextUniqueName()
        {
            lock (_nameTicksLocker)
            {
                _lastNameTicks = Math.Max(DateTime.UtcNow.Ticks, _lastNameTicks + 1);
                return _lastNameTicks.ToString();
            }
        }

        public async Task ConfirmStorageExists()
        {
            await _autoPilotImageRepository.CreateRepositoryAsync();
            if (!_fileSystem.Directory.Exists(_fileService.AutoPilotPendingPhotosFolder))
            { _fileSystem.Directory.CreateDirectory(_fileService.AutoPilotPendingPhotosFolder); }
        }

        //worried about memory issues, creating new instances of ImageBytesAndMetadata in mutliple places, so this will read the bytes and save metadata to a list of AutoPilotImages
        public async Task AddImagesFromBytes(List<ImageBytesAndMetadata> pictures, bool upload, int? inspectionId, string inspectionUniqueId)
        {
            try
            {
                if (!_fileSystem.Directory.Exists(_fileService.AutoPilotPendingPhotosFolder))
                { _fileSystem.Directory.CreateDirectory(_fileService.AutoPilotPendingPhotosFolder); }

                // Pictures with null or empty bytes are skipped and never written or queued.
                List<AutoPilotImage> newImages =
                    pictures.Where(p => !p.Bytes.IsNullOrEmpty())
                        .Select(bytesAndMetadata =>
                        {
                            // The file name is the current UTC tick count, moved past the last
                            // name handed out so images written within the same tick differ.
                            string uniqueName = NextUniqueName();
                            _fileSystem.File.WriteAllBytes(Path.Combine(_fileService.AutoPilotPendingPhotosFolder, uniqueName + ".jpg"), bytesAndMetadata.Bytes);
                            return new AutoPilotImage
                            {
                                Name = uniqueName + ".jpg",
                                InspectionId = inspectionId,
                                InspectionUniqueId = inspectionUniqueId,
                                MetadataDictionary = bytesAndMetadata.Metadata
                            };
                        })
                        .ToList();

                await AddAutoPilotImages(newImages, upload);
            }
            catch (Exception ex)
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, "AutoPilotService", "Failed to add AutoPilot images", ex, _fullSyncService.LastUsedHost);
            }
        }

        private async Task AddAutoPilotImages(List<AutoPilotImage> images, bool upload)
        {
            foreach (AutoPilotImage image in images)
            {
                // Each image is persisted before it enters the in-memory queue, so a crash before
                // upload still leaves it recoverable by CheckForPendingAutoPilotImages.
                await _autoPilotImageRepository.InsertAsync(image);
            }

            _pendingUploads.LockingAddRange(images, _pendingPhotoLocker);
            if (upload)
            { await UploadAndDelete(); }
        }

        public async Task CheckForPendingAutoPilotImages()
        {
            try
            {
                bool onlyUploadAutopilotOnWifi = await _dbSettingService.GetBooleanValue("Only Upload Autopilot on Wifi", false);

                IConnectivityService connectivityService = Mvx.IoCProvider.Resolve<IConnectivityService>();
                ConnectivityType connectionStatus = connectivityService.GetConnectivityType();
                bool isWifi = connectionStatus == ConnectivityType.Wifi;

                List<AutoPilotImage> images = await _autoPilotImageRepository.GetAllAsync();
                // Images already queued in memory are excluded by name so they are not added
                // twice.
                images.RemoveAll(i => _pendingUploads.Any(u => u.Name == i.Name));
                if (onlyUploadAutopilotOnWifi && !isWifi)
                {
                    await _logService.AddServerAndLocalLog(LogLevel.Critical, "AutoPilotService", $"There are {images.Count} AutoPilot images waiting for wifi to be uploaded", _fullSyncService.LastUsedHost);
                    return;
                }

                _pendingUploads.LockingAddRange(images, _pendingPhotoLocker);
                // This checks the whole queue, not just the newly found images. Photos left over
                // from earlier still trigger a run, which skips the minimum-pending gate.
                if (_pendingUploads.Count > 0)
                {
                    await _logService.AddServerAndLocalLog(LogLevel.Critical, "AutoPilotService", $"There are {images.Count} AutoPilot images that will be uploaded", _fullSyncService.LastUsedHost);
                    await UploadAndDelete(true);
                }
            }
            catch (Exception ex)
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, "AutoPilotService", "Failed to check for pending AutoPilot images", ex, _fullSyncService.LastUsedHost);
            }
        }

        //this will return if the Autopilot upload was successful
        public async Task<UploadAndDeleteResult> UploadAndDelete(bool uploadIfMinimumPendingNotMet = false)
        {
            bool onlyUploadAutopilotOnWifi = await _dbSettingService.GetBooleanValue("Only Upload Autopilot on Wifi", false);

            bool isWifi = false;
            lock (_uploadFailedLocker)
            {
                IConnectivityService connectivityService = Mvx.IoCProvider.Resolve<IConnectivityService>();
                ConnectivityType connectionStatus = connectivityService.GetConnectivityType();
                bool isNetworkConnection = connectionStatus != ConnectivityType.NotSynced;
                isWifi = connectionStatus == ConnectivityType.Wifi;

                // Circuit breaker: if 5 or more failures were recorded in the last 30 seconds, or
                // there is no network, nothing is tried. The result reports that no upload was
                // attempted.
                if (_uploadFailed.Count(dt => dt > DateTime.UtcNow.AddSeconds(-30)) >= SimultaneousUploadCount || !isNetworkConnection)
                { return new UploadAndDeleteResult { Success = false, UploadAttemptedOrWaitingForInspection = false }; }
            }

            if (onlyUploadAutopilotOnWifi && !isWifi)
            { return new UploadAndDeleteResult { Success = false, UploadAttemptedOrWaitingForInspection = true }; }

            try
            {
                // The semaphore is acquired inside the try, and the finally always releases it.
                // Every early return after this point therefore still gives its slot back, which
                // keeps the Uploading count accurate.
                await _photoSemaphore.WaitAsync();

                int pendingUploadCount = 0;
                lock (_pendingPhotoLocker)
                {
                    pendingUploadCount = _pendingUploads.Count;
                }

                // Two gates: normally a run waits until at least SimultaneousUploadCount photos
                // are pending. With uploadIfMinimumPendingNotMet set, any non-empty queue is sent.
                // Example: 3 pending and the flag false means no upload; 3 pending and the flag
                // true means all 3 go.
                if (pendingUploadCount < SimultaneousUploadCount && (!uploadIfMinimumPendingNotMet || pendingUploadCount <= 0))
                { return new UploadAndDeleteResult { Success = false, UploadAttemptedOrWaitingForInspection = false }; }

                List<AutoPilotImage> photosToSend = null;
                try
                {
                    //from the pending uploads list, get up to 10 images, those without an upload state first, then by highest id; remove them from _pendingUploads and upload
                    lock (_pendingPhotoLocker)
                    {
                        //make a new list so it doesn't pass the reference and cause a locking issue
                        photosToSend = new List<AutoPilotImage>(_pendingUploads.OrderByDescending(api => !api.FileUploaded.HasValue)
                            .ThenByDescending(api => api._id)
                            .Take(10));
                        // The selected photos leave the shared queue under the same lock they were
                        // chosen under. A concurrent run then cannot pick the same images; on
                        // failure, the catch block puts them back.
                        _pendingUploads.RemoveAll(photosToSend.Contains);
                    }

                    // This may remove photos whose inspection has never been saved locally. The
                    // list can become empty here even though it was non-empty when taken from the
                    // queue.
                    await UpdateInspectionIds(photosToSend);

                    //this might occur when the list of photos the user submits is behind the last uploaded photo, so nothing to upload, continue
                    if (!photosToSend.Any())
                    { return new UploadAndDeleteResult { Success = false, UploadAttemptedOrWaitingForInspection = true }; }

                    // A new container client is built on first use, or whenever the credentials
                    // were just refreshed. An old client would keep using the previous photo URI.
                    if (_azureContainerClient == null || await _thirdPartyInfoService.RefreshThirdPartyInfo(null) == ThirdPartyInfoStatus.Refreshed)
                    {
                        Uri photoUri = await _thirdPartyInfoService.GetPhotoUri();
                        _azureContainerClient = new BlobContainerClient(photoUri);
                    }

                    bool success = true;
                    List<AutoPilotImage> photosProcessed = new List<AutoPilotImage>();
                    foreach (AutoPilotImage image in photosToSend)
                    {
                        string localPath = Path.Combine(_fileService.AutoPilotPendingPhotosFolder, image.Name);
                        if (_fileSystem.File.Exists(localPath))
                        { image.Bytes = _fileSystem.File.ReadAllBytes(localPath); }

                        // Photos already marked uploaded, or whose local file is gone, skip the
                        // blob upload but are still sent for processing. This lets a photo whose
                        // server call failed earlier be completed on a later pass.
                        if (image.FileUploaded == true || image.Bytes == null)
                        {
                            photosProcessed.Add(image);
                            continue;
                        }

                        // success holds only the last image's result. A failed upload leaves its
                        // image out of photosProcessed and out of the queue, so it is picked up
                        // again only by a later CheckForPendingAutoPilotImages scan of the
                        // repository.
                        success = await UploadToAzure(image.InspectionUniqueId, image.InspectionId, image.Bytes, image.Name, image.MetadataDictionary);
                        if (success)
                        {
                            image.FileUploaded = true;
                            await _autoPilotImageRepository.UpdateAsync(image);
                            photosProcessed.Add(image);
                        }

                        // Bytes are cleared after each image so at most one photo's contents are
                        // held in memory per loop step.
                        image.Bytes = null;
                    }

                    if (photosProcessed.Any())
                    {
                        // Only images the server returns are deleted from the repository. Anything
                        // it omits stays stored and is found again on the next pending scan.
                        List<AutoPilotImage> serverResponse = await _uploadSyncService.SendAutoPilotPhotosForProcessing(photosProcessed);
                        foreach (AutoPilotImage image in serverResponse)
                        {
                            await _autoPilotImageRepository.DeleteAsync(image);
                        }
                    }

                    // Failures older than 30 seconds are pruned only on a successful pass. The
                    // breaker count at the top filters by time anyway, so stale entries never
                    // block uploads.
                    lock (_uploadFailedLocker)
                    { _uploadFailed.RemoveAll(dt => dt < DateTime.UtcNow.AddSeconds(-30)); }

                    //tell corresponding inspection data to save again to change the progress percentage
                    _messenger.Publish(new AutoPilotUploadedMessage(this));

                    //if there are still more images pending see if there is more to upload after this, without waiting until next chained task
                    TaskExtensions.DoNotAwait(UploadAndDelete(uploadIfMinimumPendingNotMet));

                    return new UploadAndDeleteResult { Success = success, UploadAttemptedOrWaitingForInspection = true };
                }
                catch (Exception ex)
                {
                    lock (_uploadFailedLocker)
                    { _uploadFailed.Add(DateTime.UtcNow); }

                    //this might not be the thread that fails, but put the photos back to pending so they can be added again on failure
                    if (photosToSend != null)
                    {
                        // Photos go back into the queue so a later run can retry them. Each
                        // failure also adds a timestamp, and 5 of these within 30 seconds trips
                        // the breaker.
                        _pendingUploads.LockingAddRange(photosToSend, _pendingPhotoLocker);
                    }

                    //only get one of these messages maximum a minute; the most common is if credentials aren't valid, and multiple threads result in multiple messages
                    if (!_errorLogAdded.HasValue || (_errorLogAdded < DateTime.UtcNow.AddMinutes(-1)))
                    {
                        await _logService.AddServerAndLocalLog(LogLevel.Critical, "AutoPilotService", $"Failed to upload AutoPilot images. Token expiry: {_thirdPartyInfoService.GetPhotoExpiry()} utc; current utc {DateTime.UtcNow}", ex, _fullSyncService.LastUsedHost);
                        _errorLogAdded = DateTime.UtcNow;

                        //if there are still more images pending see if there is more to upload after this, without waiting until next chained task
                        TaskExtensions.DoNotAwait(UploadAndDelete(uploadIfMinimumPendingNotMet));
                    }

                    return new UploadAndDeleteResult { Success = false, UploadAttemptedOrWaitingForInspection = true };
                }
            }
            catch (Exception ex)
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, "AutoPilotService", $"Failed to upload AutoPilot images, weird exception timing though. Token expiry: {_thirdPartyInfoService.GetPhotoExpiry()} utc; current utc {DateTime.UtcNow}", ex, _fullSyncService.LastUsedHost);
                return new UploadAndDeleteResult { Success = false, UploadAttemptedOrWaitingForInspection = false };
            }
            finally
            {
                _photoSemaphore.Release();
            }
        }

        private async Task UpdateInspectionIds(List<AutoPilotImage> images)
        {
            // A negative InspectionId marks an inspection not yet known by its real id, so its
            // unique id is looked up.
            if (images.Any(p => p.InspectionId < 0))
            {
                List<(int? inspectionId, string inspectionUniqueId)> inspectionInfos = images.Where(p => p.InspectionId < 0)
                    .Select(p => (p.InspectionId, p.InspectionUniqueId))
                    .Distinct()
                    .ToList();

                foreach ((int? inspectionId, string uniqueId) in inspectionInfos)
                {
                    // GetValueOrDefault turns a null id into 0 before the lookup.
                    Inspection inspection = await _inspectionRepository.FindByUniqueIdOrId<Inspection>(uniqueId, inspectionId.GetValueOrDefault());
                    //inspectionId caused by a user opening an inspection, taking photos, but not changing data; a new one isn't saved until a change is made.  remove the value here so it doesn't error
                    if (inspection?._id > 0)
                    {
                        //sets the InspectionId value so when the normal _inspectionTask gets bulk upserted all at once, it has a base value to save to
                        images.Where(p => p.InspectionUniqueId == uniqueId)
                            .ToList()
                            .ForEach(p => p.InspectionId = inspection._id);

                        // Queued photos for the same inspection get the same InspectionId now, so later
                        // batches agree with this one.
                        _pendingUploads.Where(p => p.InspectionUniqueId == uniqueId)
                            .ToList()
                            .ForEach(p => p.InspectionId = inspection._id);
                    }
                    else
                    { images.RemoveAll(p => p.InspectionUniqueId == uniqueId); }
                }
            }
        }

        public async Task<bool> UploadToAzure(string inspectionUniqueID, int? inspectionID, byte[] bytes, string fileName, Dictionary<string, string> metadataDictionary)
        {
            // A photo with no inspection unique id is stored under an Orphan-{id} prefix, for
            // example Orphan-42/637000000000000000.jpg.
            BlobClient blobClient = _azureContainerClient.GetBlobClient(Path.Combine(inspectionUniqueID ?? $"Orphan-{inspectionID}", fileName));
            BlobUploadOptions url = new BlobUploadOptions
            {
                Metadata = metadataDictionary,
                HttpHeaders = new BlobHttpHeaders
                {
                    ContentType = "image/jpeg"
                }
            };
            var response = await blobClient.UploadAsync(new BinaryData(bytes), url);
            if (response?.GetRawResponse()?.IsError == false)
            {
                // The local file is deleted only after the blob service reports a non-error
                // response. A thrown exception leaves the file for a retry.
                _fileSystem.File.Delete(Path.Combine(_fileService.AutoPilotPendingPhotosFolder, fileName));
                return true;
            }

            return false;
        }

        public bool AreTherePendingUploads()
        { return GetPendingCount() > 0; }

        public int GetPendingCount()
        { return Directory.Exists(_fileService.AutoPilotPendingPhotosFolder) ? _fileSystem.DirectoryInfo.New(_fileService.AutoPilotPendingPhotosFolder)?.GetFiles()?.Length ?? 0 : 0; }

        /// <summary>
        /// async void: exceptions here are not observed by the publisher.
        /// </summary>
        public async void ThirdPartyInfoMessageReceived(ThirdPartyInfoService.ThirdPartyInfoMessage message)
        {
            if (message.Refreshed)
            {
                Uri url = await _thirdPartyInfoService.GetPhotoUri();
                _azureContainerClient = new BlobContainerClient(url);
            }
        }

        /// <summary>
        /// Any taken semaphore slot means an upload run is in progress.
        /// </summary>
        public bool Uploading => _photoSemaphore.CurrentCount < SimultaneousUploadCount;
    }
}
