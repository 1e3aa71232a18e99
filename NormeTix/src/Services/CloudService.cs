/*
 * Moves document and custom map layer files between device folders and an Azure Blob Storage
 * container or plain HTTP URLs. An upload stages the file in the Upload folder, skips it when the
 * blob's content hash already equals the local MD5, then uploads it, moves it back to the Document
 * folder, marks it up to date, pushes the document table and publishes a message. Downloads come
 * from active DownloadQueue rows plus live-URL layers and are started without awaiting; a two-slot
 * semaphore shared with direct download calls limits how many run at once. Progress and outcomes
 * are written back to queue rows and published through the messenger. The container client is
 * built lazily and rebuilt on refresh, and the upload and queue cancellation tokens are replaced
 * under locks so that only one run of each is active.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using MvvmCross;
using MvvmCross.Plugin.Messenger;

namespace NormeTix.Services
{
    /// <summary>
    /// Each container client use first rebuilds the client when it is null or when the third-party
    /// info reports a refresh. UploadStream does not, so it relies on an earlier GetRemoteHash call
    /// having built the client.
    /// </summary>
    public class CloudService : ICloudService
    {
        /// <summary>
        /// Carries the number of bytes a document download transferred.
        /// </summary>
        public class DocumentDownloadResult
        {
            public long DownloadedBytes { get; set; }
        }

        /// <summary>
        /// In-memory view of one download job, used to pass a job between the queue loop, Download
        /// and the progress and outcome messages.
        /// </summary>
        public class DownloadItem : ICloudServiceDownloadItem
        {
            public DocumentType DocumentType { get; set; }
            public int Id { get; set; }
            public bool Downloading { get; set; }
            /// <summary>
            /// The persisted queue row behind this job. It is null for live-URL layers added
            /// straight from the layer table, and DownloadItemUnsuccessful and SaveFile only write
            /// progress or attempt counts when it is set.
            /// </summary>
            public DownloadQueue DownloadQueue { get; set; }
            /// <summary>
            /// Failure count for this job. DownloadItemUnsuccessful increments it together with the
            /// row's own count.
            /// </summary>
            public int DownloadAttempts { get; set; }
            /// <summary>
            /// When set, Download fetches over HTTP from this address; when null, it reads the blob
            /// named after the record.
            /// </summary>
            public string Url { get; set; }
        }

        private readonly IReadableRepositoryAsync<ContractCustomMapLayer> _contractCustomMapLayerRepository;
        private readonly IWritableRepositoryAsync<CustomMapLayer> _customMapLayerRepository;
        private readonly IDbSettingService _dbSettingService;
        private readonly IWritableRepositoryAsync<Document> _documentRepository;
        private readonly IWritableRepositoryAsync<DownloadQueue> _downloadQueueRepository;
        private readonly IFileService _fileService;
        private readonly IFileSystem _fileSystem;
        private readonly ILogService _logService;
        private readonly IMvxMessenger _messenger;
        private readonly ISynchronisationService _syncService;
        private readonly IThirdPartyInfoService _thirdPartyInfoService;
        private const string DownloadQueueLogName = "Download Queue";
        private const string UploadLogName = "Upload";

        /// <summary>
        /// Token of the active queue dispatch loop. It is null when no loop runs, is guarded by
        /// _currentlyLoopingLocker, and is what CancelDownloadQueue cancels.
        /// </summary>
        private TaskCancel _cancelDownloadQueue;
        /// <summary>
        /// Token of the active UploadDocuments run. It is guarded by _cancelUploadingLock, replaced
        /// by each new run and cleared in that run's finally block.
        /// </summary>
        private TaskCancel _cancelUploading;
        /// <summary>
        /// Set by UploadChangedDocument while a run is active; the running UploadDocuments checks
        /// it in its finally block and starts one more pass. Each run resets it at its start.
        /// </summary>
        private bool _startUploadOnceDone;

        /// <summary>
        /// Shared blob container client, built from the document URI and replaced whenever the
        /// third-party info is refreshed, either by polling or by the subscribed message.
        /// </summary>
        private BlobContainerClient _azureContainerClient;
        
        /// <summary>
        /// Retry limit for queued downloads. With the default of 10, PopulateQueue loads rows with
        /// 0 to 10 attempts, but the dispatch loop only starts those with fewer than 10, so a row
        /// at exactly 10 is loaded and then skipped.
        /// </summary>
        public int MaxFailuresBeforeSkip { get; set; } = 10;

        // ReSharper disable once ClassNeverInstantiated.Global
        public CloudService(
            IReadableRepositoryAsync<ContractCustomMapLayer> contractCustomMapLayerRepository,
            IWritableRepositoryAsync<CustomMapLayer> customMapLayerRepository,
            IDbSettingService dbSettingService,
            IWritableRepositoryAsync<Document> documentRepository,
            IWritableRepositoryAsync<DownloadQueue> downloadQueueRepository,
            IFileService fileService,
            IFileSystem fileSystem,
            ILogService logService,
            IMvxMessenger messenger,
            ISynchronisationService syncService,
            IThirdPartyInfoService thirdPartyInfoService)
        {
            _contractCustomMapLayerRepository = contractCustomMapLayerRepository;
            _customMapLayerRepository = customMapLayerRepository;
            _dbSettingService = dbSettingService;
            _documentRepository = documentRepository;
            _downloadQueueRepository = downloadQueueRepository;
            _fileService = fileService;
            _fileSystem = fileSystem;
            _logService = logService;
            _messenger = messenger;
            _syncService = syncService;
            _thirdPartyInfoService = thirdPartyInfoService;

            // One client is shared by every HEAD and GET request here; the 30-second timeout
            // applies to each of them.
            _httpClient = new System.Net.Http.HttpClient
            {
                Timeout = TimeSpan.FromSeconds(30)
            };
            
            // The token is kept in a field so the subscription lasts as long as the service;
            // MvvmCross messenger subscriptions are weakly held unless the token is kept.
            _thirdPartyInfoMessage =
                _messenger.Subscribe<ThirdPartyInfoService.ThirdPartyInfoMessage>(ThirdPartyInfoMessageReceived);
        }

        /// <summary>
        /// Copies the incoming stream into the Upload folder under the id-plus-extension name and
        /// returns that path. Any failure, including a null stream from GetFileStream, is logged
        /// and returns null.
        /// </summary>
        public async Task<string> SaveDocumentForUpload(Document document, Stream fileStream, string logHost)
        {
            try
            {
                // Get the file name and path
                var fileName = GetFileName(document);

                // GetFileStream with allowCreate opens the file in Create mode, so an earlier
                // staged copy of the same document is overwritten.
                using (var destination = GetFileStream(DocumentFolder.Upload, fileName, true, logHost))
                {
                    await fileStream.CopyToAsync(destination);

                    // Update the document with filesize if not set
                    if (document.FileSize == 0)
                    {
                        // The destination's length after the copy is the byte count written. A
                        // caller-supplied size is only kept when it is nonzero.
                        document.FileSize = destination.Length;
                        await _documentRepository.UpdateAsync(document);
                    }
                    
                    // The file is closed before the path is returned so the caller can reopen it.
                    destination.Close();

                    return _fileService.GetDocumentPath(DocumentFolder.Upload, fileName);
                }
            }
            catch (Exception exception)
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, "CloudService",
                    $"Failed to save document {document?._id} / {document?.Name}", exception, logHost, true);
                return null;
            }
        }

        /// <summary>
        /// Uploads every active, previously synced document whose local status is pending upload,
        /// error uploading or editing. Each document is staged in the Upload folder, skipped when
        /// the remote hash already matches, and otherwise streamed to the blob named after it.
        /// Success moves the file back to the Document folder and marks it up to date. Failure
        /// resets the status to pending upload so a later run picks it up again.
        /// </summary>
        public async Task UploadDocuments(string logHost)
        {
            // Each run owns its own token, so a newer run can cancel this one without touching its
            // own.
            var cancel = new TaskCancel();
            try
            {
                // This is cleared before the token swap so that only requests arriving during this
                // run trigger a follow-up pass.
                _startUploadOnceDone = false;
                // Cancelling the previous token makes an older run stop at its next cancellation
                // check while this one takes over.
                lock (_cancelUploadingLock)
                {
                    _cancelUploading?.Cancel();
                    _cancelUploading = cancel;
                }

                // The statuses are boxed as int? so Contains matches the nullable LocalFileStatus
                // column.
                var documentFileStatuses = new List<int?>
                {
                    (int)DatabaseValue.DocumentFileStatus.PendingUpload,
                    (int)DatabaseValue.DocumentFileStatus.ErrorUploading,
                    (int)DatabaseValue.DocumentFileStatus.Editing,
                };

                // Get the documents
                var documents =
                    await _documentRepository.WhereAsync(document =>
                        document.LocalFileStatus != null && documentFileStatuses.Contains(document.LocalFileStatus) && 
                        document.LastSync != null && 
                        document.Status == (int)DatabaseValue.Status.Active);

                // Cancellation is checked after each awaited step so that a newer run or
                // StopUploadingDocuments ends this loop at the next document boundary.
                if (cancel.Cancelled)
                    return;

                // For example, 5 documents with 3 pending, 1 errored and 1 editing log as
                // "Uploading 5 documents to Azure, 3 pending upload, 1 previously error uploading,
                // 1 editing".
                var message = $"Uploading {documents.Count} documents to Azure";
                if (documents.Count > 0)
                    message += $", {documents.Count(doc => doc.LocalFileStatus == (int)DatabaseValue.DocumentFileStatus.PendingUpload)} pending upload, " +
                               $"{documents.Count(doc => doc.LocalFileStatus == (int)DatabaseValue.DocumentFileStatus.ErrorUploading)} previously error uploading, " +
                               $"{documents.Count(doc => doc.LocalFileStatus == (int)DatabaseValue.DocumentFileStatus.Editing)} editing";
                await _logService.AddServerAndLocalLog(LogLevel.Important, UploadLogName, message, logHost);
    
                // Upload each document
                foreach (var document in documents)
                {
                    if (cancel.Cancelled)
                        break;

                    var fileName = GetFileName(document);
                    var remoteFileName = GetRemoteFilePath(document);

                    // Check that the document is in the Upload folder
                    var uploadFile = _fileService.GetDocumentPath(DocumentFolder.Upload, fileName);
                    // When the file is not staged, it is moved from the Document folder into
                    // Upload; if that move fails, the document is logged and skipped for this run
                    // with its status unchanged.
                    if (!_fileSystem.File.Exists(uploadFile))
                    {
                        // Try from the Document folder
                        uploadFile = _fileService.GetDocumentPath(DocumentFolder.Document, fileName);

                        if (!await MoveDocumentFolder(DocumentFolder.Document, DocumentFolder.Upload, fileName, logHost))
                        {
                            await _logService.AddServerLog(LogLevel.Critical, "CloudService",
                                $"Unable to find/move from Document to Upload for {fileName}", logHost, true);
                            continue;
                        }
                    }
                    
                    if (cancel.Cancelled)
                        break;

                    // If the remote file already matches the local file, it doesn't need uploading
                    var alreadyUploaded = await GetAndSetRemoteHash(document, logHost, false);
                    // GetAndSetRemoteHash returns true only when a blob exists and its hash was
                    // stored on the document. The MD5 of the staged Upload copy must also match
                    // that hash before the upload is skipped.
                    if (alreadyUploaded)
                    {
                        // notUploaded selects the Upload folder, which is where the file was just
                        // staged.
                        var path = await GetLocalFilePath(DocumentType.Document, document._id, null, document, false, true);
                        alreadyUploaded = await RemoteFileMatchesLocalFile(path, remoteFileName, logHost, document.RemoteHash);
                    }
                    
                    if (cancel.Cancelled)
                        break;

                    // A matching remote copy counts as success, so the move and status update
                    // below still run without re-uploading.
                    var success = alreadyUploaded;
                    if (!alreadyUploaded)
                    {
                        try
                        {
                            // The status is marked Uploading before streaming so other readers of
                            // the record see the transfer in progress.
                            document.FileStatus = (int)DatabaseValue.DocumentFileStatus.Uploading;
                            document.LocalFileStatus = (int)DatabaseValue.DocumentFileStatus.Uploading;
                            await _documentRepository.UpdateAsync(document);

                            using (var stream = GetFileStream(DocumentFolder.Upload, fileName, false, logHost))
                            {
                                // A null stream means the staged file could not be opened; the
                                // document is marked error uploading and the loop moves on.
                                if (stream == null)
                                {
                                    await _logService.AddServerLog(LogLevel.Critical, "CloudService",
                                        $"Unable to get stream for {fileName}", logHost, true);
                                    document.FileStatus = (int)DatabaseValue.DocumentFileStatus.ErrorUploading;
                                    document.LocalFileStatus = (int)DatabaseValue.DocumentFileStatus.ErrorUploading;
                                    await _documentRepository.UpdateAsync(document, true);
                                    continue;
                                }

                                // Upload document to Azure
                                document.RemoteHash = await UploadStream(stream, remoteFileName);
                                success = document.RemoteHash != null;

                                stream.Close();
                                stream.Dispose();
                            }
                        }
                        catch (Exception exception)
                        {
                            // Exceptions from one document are caught here so the remaining
                            // documents are still attempted.
                            await _logService.AddServerAndLocalLog(LogLevel.Critical, "CloudService",
                                $"Failed to upload document {document._id}/{document.UniqueID}", exception, logHost, true);
                            document.FileStatus = (int)DatabaseValue.DocumentFileStatus.ErrorUploading;
                            document.LocalFileStatus = (int)DatabaseValue.DocumentFileStatus.ErrorUploading;
                            await _documentRepository.UpdateAsync(document, true);
                        }
                    }

                    // Move the local file to the Document folder once it's uploaded
                    if (success)
                    {
                        await MoveDocumentFolder(DocumentFolder.Upload, DocumentFolder.Document, fileName, logHost);

                        // The second UpdateAsync argument is true when the status was not already
                        // up to date or when bytes were actually sent. A re-run that only
                        // re-confirmed a matching blob on an up-to-date record passes false.
                        var fileStatusModified = document.FileStatus != (int)DatabaseValue.DocumentFileStatus.UpToDate || !alreadyUploaded;
                        document.FileStatus = (int)DatabaseValue.DocumentFileStatus.UpToDate;
                        document.LocalFileStatus = (int)DatabaseValue.DocumentFileStatus.UpToDate;
                        await _documentRepository.UpdateAsync(document, fileStatusModified);

                        // A fresh token is created per call, so cancelling this upload run does
                        // not stop the document table upload.
                        var cancelDocumentSync = new TaskCancel();
                        // ReSharper disable once AccessToStaticMemberViaDerivedType
                        await Mvx.IoCProvider.Resolve<IUploadSyncService>().UploadDocumentTable(cancelDocumentSync);

                        // Subscribers receive the updated document so they can refresh its
                        // display.
                        _messenger.Publish(new CloudServiceMessage(this)
                        {
                            CloudMessageType = CloudServiceMessage.MessageType.FileUploaded,
                            Success = true,
                            UploadedDocument = document
                        });

                        await _logService.AddServerAndLocalLog(LogLevel.Important, UploadLogName, $"Uploaded {remoteFileName} to Azure",
                            logHost);
                    }
                    else
                    {
                        // Returning the status to pending upload keeps the document in the next
                        // run's filter.
                        document.FileStatus = (int)DatabaseValue.DocumentFileStatus.PendingUpload;
                        document.LocalFileStatus = (int)DatabaseValue.DocumentFileStatus.PendingUpload;
                        await _documentRepository.UpdateAsync(document, true);
                        
                        _messenger.Publish(new CloudServiceMessage(this)
                        {
                            CloudMessageType = CloudServiceMessage.MessageType.FileUploaded,
                            Success = false,
                            UploadedDocument = document
                        });

                        await _logService.AddServerAndLocalLog(LogLevel.Critical, UploadLogName,
                            $"Failed to upload to Azure, {remoteFileName}", logHost);
                    }
                }
            }
            catch (Exception exception)
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, "CloudService", $"Failed to upload documents",
                    exception, logHost, true);
            }
            finally
            {
                // Clears the token so UploadChangedDocument knows that no run is active, unless a
                // newer run has already put its own token there.
                lock (_cancelUploadingLock)
                {
                    // A newer run may already have stored its own token; only this run's token is
                    // cleared.
                    if (_cancelUploading == cancel)
                        _cancelUploading = null;
                }

                // Timing, sometimes a document's not picked up, so if the method was called again, go again once this is done
                if (_startUploadOnceDone)
                    await UploadDocuments(logHost);
            }
        }

        /// <summary>
        /// Uploads the stream as an octet-stream blob, overwriting nothing less than the whole
        /// named blob. It returns the service's content hash as uppercase hex with the dashes
        /// removed, or null when the result, its raw response or the response status reports an
        /// error.
        /// </summary>
        public async Task<string> UploadStream(Stream localStream, string remoteName)
        {
            var blobClient = _azureContainerClient.GetBlobClient(remoteName);
            var uploadOptions = new BlobUploadOptions
            {
                HttpHeaders = new BlobHttpHeaders
                {
                    ContentType = "application/octet-stream"
                }
            };
            var result = await blobClient.UploadAsync(localStream, uploadOptions);
            // The != false comparison also treats a null result or a null raw response as failure.
            if (result?.GetRawResponse()?.IsError != false)
            {
                return null;
            }

            // For example, hash bytes AB 01 become "AB-01" from BitConverter and then "AB01", the
            // same format RemoteFileMatchesLocalFile produces for the local MD5.
            return BitConverter.ToString(result.Value.ContentHash)?.Replace("-", "");
        }

        /// <summary>
        /// Returns the blob's stored content hash as dash-free hex, or null when the blob is
        /// missing or the call fails.
        /// </summary>
        private async Task<string> GetRemoteHash(string remoteName, string logHost, bool logIfNotExists)
        {
            try
            {
                // This also builds the shared container client, which UploadStream then reuses.
                if (_azureContainerClient == null || await _thirdPartyInfoService.RefreshThirdPartyInfo() == ThirdPartyInfoStatus.Refreshed)
                {
                    var documentUri = await _thirdPartyInfoService.GetDocumentUri();
                    _azureContainerClient = new BlobContainerClient(documentUri);
                }

                // When the blob is missing and logIfNotExists is true, the early return is
                // skipped, the property read throws and the catch logs it; the flag therefore
                // decides whether a missing blob is logged.
                var blobClient = _azureContainerClient.GetBlobClient(remoteName);

                // Check this exists
                if (!(bool)await blobClient.ExistsAsync() && !logIfNotExists)
                    return null;


                // GetProperties is a second, synchronous request after the async existence check.
                return BitConverter.ToString(blobClient?.GetProperties()?.Value?.ContentHash)?.Replace("-", "");
            }
            catch (Exception exception)
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, "CloudService",
                    $"Unable to get hash for {remoteName}", exception, logHost, false);
            }

            return null;
        }

        /// <summary>
        /// Reads the blob's content length for the document's id-plus-extension name; the name is
        /// built here inline rather than through GetRemoteFilePath.
        /// </summary>
        public async Task<ulong?> GetRemoteSize(Document document, string logHost)
        {
            try
            {
                if (_azureContainerClient == null || await _thirdPartyInfoService.RefreshThirdPartyInfo() == ThirdPartyInfoStatus.Refreshed)
                {
                    var documentUri = await _thirdPartyInfoService.GetDocumentUri();
                    _azureContainerClient = new BlobContainerClient(documentUri);
                }

                // Example: a document with _id 42 and FileExtension ".pdf" reads blob "42.pdf".
                var blobClient = _azureContainerClient.GetBlobClient($"{document._id}{document.FileExtension}");

                var properties = blobClient?.GetProperties().Value?.ContentLength;

                // The long content length is cast to ulong; a missing length gives null.
                return properties == null ? (ulong?)null : (ulong)properties;
            }
            catch (Exception exception)
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, "CloudService",
                    $"Unable to get size for document {document?._id}", exception, logHost, false);
            }

            return null;
        }

        /// <summary>
        /// Fetches the remote hash, stores it on the document without the status-changed flag, and
        /// reports whether a hash was found; any failure returns false.
        /// </summary>
        private async Task<bool> GetAndSetRemoteHash(Document document, string logHost, bool logIfNotExists = true)
        {
            try
            {
                // For documents, the remote path is just the file name, such as "42.pdf".
                var hash = await GetRemoteHash(GetRemoteFilePath(document), logHost, logIfNotExists);
                if (hash != null)
                {
                    document.RemoteHash = hash;
                    await _documentRepository.UpdateAsync(document, false);
                }

                // A missing blob gives a null hash, so the result is false and the document keeps
                // its previous RemoteHash.
                return hash != null;
            }
            catch (Exception exception)
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, "CloudService",
                    $"Failed to get/set remote hash for {document?._id}", exception, logHost, true);
            }

            return false;
        }
        
        /// <summary>
        /// Called after a document file has been edited locally. If the local file still matches
        /// the stored remote hash, it only corrects the status fields. Otherwise it marks the
        /// document pending, moves the file into Upload and either starts an upload run or makes
        /// the running one restart.
        /// </summary>
        public async Task UploadChangedDocument(Document document, string logHost)
        {
            if (document == null)
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, "CloudService",
                    $"Unable to find document to upload changes to a document as no document was provided", logHost);
                return;
            }

            // A negative id means the record has not been synced yet. The method starts a full
            // sync without awaiting it and returns, and the edit is picked up by a later upload
            // run through the document's status.
            if (document._id < 0)
            {
                // Wait for the sync then do this again
                // ReSharper disable once AccessToStaticMemberViaDerivedType
                Mvx.IoCProvider.Resolve<IFullSyncService>().Sync(true, true);
                return;
            }
                
            // The file is looked for in the Document folder, because GetLocalFilePath defaults to
            // that folder when neither flag is set.
            var localFilePath = await GetLocalFilePath(DocumentType.Document, document._id, null, document);
            
            // The stored RemoteHash is passed, so no network call is made when the document
            // already has one.
            if (await RemoteFileMatchesLocalFile(localFilePath, GetRemoteFilePath(document), logHost,
                document.RemoteHash))
            {
                // Same, don't need to do anything.  Corrects if it was just modified
                var fileStatusModified = false;
                // Save tracks whether anything changed, and fileStatusModified tracks whether
                // FileStatus itself changed, which is passed on to UpdateAsync.
                var save = false;

                // Confirm document is still marked as the right file status
                if (document.FileStatus != (int)DatabaseValue.DocumentFileStatus.UpToDate)
                {
                    document.FileStatus = (int)DatabaseValue.DocumentFileStatus.UpToDate;
                    save = true;
                    fileStatusModified = true;
                }

                // Confirm document is still marked as matching remote, not ready for upload
                if (document.LocalFileStatus != null && document.LocalFileStatus !=
                    (int)DatabaseValue.DocumentFileStatus.UpToDate)
                {
                    document.LocalFileStatus = (int)DatabaseValue.DocumentFileStatus.UpToDate;
                    save = true;
                }

                if (save)
                    await _documentRepository.UpdateAsync(document, fileStatusModified);

                return;
            }

            // Both statuses become pending upload before the move so that the next UploadDocuments
            // query selects this document.
            document.FileStatus = (int)DatabaseValue.DocumentFileStatus.PendingUpload;
            document.LocalFileStatus = (int)DatabaseValue.DocumentFileStatus.PendingUpload;
            // The size is read from the Document folder copy before it is moved away; a null
            // FileInfo gives 0.
            document.FileSize = _fileSystem.FileInfo.New(localFilePath)?.Length ?? 0;
            await _documentRepository.UpdateAsync(document);
            // After this move, the file lives only in the Upload folder until an upload succeeds
            // and moves it back.
            await MoveDocumentFolder(DocumentFolder.Document, DocumentFolder.Upload, GetFileName(document), logHost);

            // When a run is active, setting the flag before cancelling makes that run's finally
            // block start a new pass, which includes this document.
            if (_cancelUploading != null)
            {
                _startUploadOnceDone = true;
                _cancelUploading?.Cancel();
            }
            else
            {
                // No run is active, so the upload runs directly and this call waits for it.
                await UploadDocuments(logHost);
            }
        }

        /// <summary>
        /// Cancels only the current run; its finally block still clears the token and may still
        /// start a follow-up pass if one was requested.
        /// </summary>
        public void StopUploadingDocuments()
        {
            _cancelUploading?.Cancel();
        }

        /// <summary>
        /// Opens a document file for reading or, with allowCreate, creates or truncates it for
        /// writing. An open failure is logged and returns null, so callers must check for null.
        /// </summary>
        private Stream GetFileStream(DocumentFolder folder, string name, bool allowCreate, string logHost)
        {
            string filePath = "";
            try
            {
                filePath = _fileService.GetDocumentPath(folder, name);
                // FileMode.Create replaces the content of an existing file instead of failing.
                return !allowCreate ? _fileSystem.File.OpenRead(filePath) : _fileSystem.File.Open(filePath, FileMode.Create);
            }
            catch (Exception exception)
            {
                // The log call is not awaited, because this method is synchronous.
                _logService.AddServerAndLocalLog(LogLevel.Critical, "CloudService", $"Failed to open file {filePath}",
                    exception, logHost, true);
                return null;
            }
        }

        /// <summary>
        /// Moves a file between document folders by copying and then deleting the source, returning
        /// true only when every step completes.
        /// </summary>
        private async Task<bool> MoveDocumentFolder(DocumentFolder sourceFolder,
            DocumentFolder destinationFolder, string fileName, string logHost)
        {
            try
            {
                using var source = GetFileStream(sourceFolder, fileName, false, logHost);
                // A missing source file returns false without logging a move error; GetFileStream
                // has already logged the open failure.
                if (source == null)
                    return false;
                // If the destination cannot be opened, the copy below throws and the catch returns
                // false with the source still in place.
                using var destination = GetFileStream(destinationFolder, fileName, true, logHost);

                await source.CopyToAsync(destination);

                source.Close();
                destination.Close();

                // Both streams are closed first so the source file is no longer held open when it
                // is deleted.
                _fileSystem.File.Delete(_fileService.GetDocumentPath(sourceFolder, fileName));

                return true;
            }
            catch (Exception exception)
            {
                await _logService
                    .AddServerAndLocalLog(LogLevel.Critical, "CloudService",
                        $"Unable to move uploaded file to Documents folder.",
                        exception, logHost, true);
            }

            return false;
        }

        /// <summary>
        /// Loads active queue rows that are within the retry limit and turns each into a
        /// DownloadItem that carries its row.
        /// </summary>
        private async Task<List<DownloadItem>> PopulateQueue()
        {
            // The SourceTableName string selects the type; any value other than "CustomMapLayer"
            // is treated as a Document.
            return (await _downloadQueueRepository.WhereAsync(dq =>
                dq.DownloadAttempts <= MaxFailuresBeforeSkip && dq.Status == (int)DatabaseValue.Status.Active)).ConvertAll(item =>
                new DownloadItem
                {
                    Id = item.SourceTableID,
                    DownloadAttempts = item.DownloadAttempts,
                    Downloading = false,
                    Url = item.Url,
                    DownloadQueue = item,
                    DocumentType = item.SourceTableName switch
                    {
                        "Document" => DocumentType.Document,
                        "CustomMapLayer" => DocumentType.Layer,
                        _ => DocumentType.Document
                    }
                });
        }

        /// <summary>
        /// Dispatches one download per queued item without awaiting them, letting at most two run
        /// at once through the shared semaphore. Only one dispatch loop runs at a time, and a
        /// second call returns immediately while one is active.
        /// </summary>
        public async Task DownloadQueuedAndLiveUrls(string logHost)
        {
            var cancelDownloadQueue = new TaskCancel();

            try
            {
                // Because this early return happens inside the try, the finally block still runs,
                // but it leaves the other loop's token alone since the tokens differ.
                lock (_currentlyLoopingLocker)
                {
                    if (_cancelDownloadQueue != null)
                        return;
                    _cancelDownloadQueue = cancelDownloadQueue;
                }
                
                // Queue rows come first, followed by live-URL layers that have no row yet.
                var queue = await PopulateQueue();

                //Check if the CustomMapLayer's already in there
                var layers = await _customMapLayerRepository.WhereAsync(layer => layer.Status == (int)DatabaseValue.Status.Active && (layer.ImportFromType == 2 || layer.ImportFromType == 3));
                // Layers already present as queue items are dropped so that the same layer is not
                // dispatched twice.
                layers.RemoveAll(layer => queue.Any(q => q.DocumentType == DocumentType.Layer && q.Id == layer._id));
                // These items get no queue row, so their DownloadQueue stays null and failures are
                // not counted against them.
                queue.AddRange(layers.ConvertAll(layer => new DownloadItem
                {
                    DocumentType = DocumentType.Layer,
                    DownloadAttempts = 0,
                    Downloading = false,
                    DownloadQueue = null,
                    Id = layer._id,
                    Url = layer.Source
                }));

                // Credentials are read once and passed to every dispatched download for its log
                // entries.
                var syncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                var credentials = syncService.GetCredentials();

                // Queue.Count is reread on each pass.
                for (var i = 0; i < queue.Count; i++)
                {
                    if (_cancelDownloadQueue.Cancelled)
                        return;
                    if (i >= queue.Count) break;

                    var nextItem = queue[i];
                    // Items at the retry limit are passed over without taking a semaphore slot.
                    if (nextItem.DownloadAttempts < MaxFailuresBeforeSkip)
                    {
                        // Wait until another can start
                        await _downloadSemaphore.WaitAsync();
                        // After waiting, a cancellation that arrived meanwhile gives the slot
                        // back, because no download will take ownership of it.
                        if (_cancelDownloadQueue.Cancelled)
                        {
                            _downloadSemaphore.Release();
                            return;
                        }

                        // The slot taken here is released by Download's finally block, because
                        // queue calls start with slotTaken set to true.
                        if (nextItem.Url != null)
                            DownloadFromUrlInQueue(nextItem.DocumentType, nextItem.Id, nextItem.Url, logHost, credentials).DoNotAwait();
                        else
                            DownloadFromCloudInQueue(nextItem.DocumentType, nextItem.Id, logHost, credentials).DoNotAwait();
                    }
                }
            }
            catch (Exception exception)
            {
                var syncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, "CloudService", "Unable to start download queue / live urls", exception, syncService.LastUsedHost, true);
            }
            finally
            {
                lock (_currentlyLoopingLocker)
                {
                    // The token is cleared as soon as dispatching ends, not when the downloads
                    // finish, so a new loop can start while earlier downloads still hold slots.
                    if (cancelDownloadQueue == _cancelDownloadQueue)
                        _cancelDownloadQueue = null;
                }
            }
        }

        /// <summary>
        /// Stops dispatching further items; downloads already started keep running.
        /// </summary>
        public void CancelDownloadQueue()
        {
            _cancelDownloadQueue?.Cancel();
        }

        /// <summary>
        /// Downloads a record from blob storage outside the queue. Unless allowParallelExecution is
        /// set, it waits for a shared semaphore slot first, and the callbacks run on success or
        /// failure.
        /// </summary>
        public async Task DownloadFromCloud(DocumentType documentType, int id, string logHost,
            Func<Task> successCallback = null, Func<Task> failedCallback = null, bool allowParallelExecution = false,
            Action<long?> updateProgressForDownload = null, CancellationTokenSource cancellationToken = null)
        {
            await Download(documentType, id, null, logHost, false, null, successCallback, failedCallback,
                allowParallelExecution, updateProgressForDownload, cancellationToken);
        }

        /// <summary>
        /// Queue variant; it expects the caller to already hold a semaphore slot and requires an
        /// existing active queue row.
        /// </summary>
        private async Task DownloadFromCloudInQueue(DocumentType documentType, int id, string logHost, SynchronisationCredentials credentials)
        {
            await Download(documentType, id, null, logHost, true, credentials);
        }

        /// <summary>
        /// Downloads from an explicit URL outside the queue, with the same slot and progress rules
        /// as DownloadFromCloud.
        /// </summary>
        public async Task DownloadFromUrl(DocumentType documentType, int id, string url, string logHost, bool allowParallelExecution = false, Action<long?> updateProgressForDownload = null, CancellationTokenSource cancellationToken = null)
        {
            await Download(documentType, id, url, logHost, false, null, null, null, allowParallelExecution, updateProgressForDownload, cancellationToken);
        }

        /// <summary>
        /// Queue variant of the URL download; like DownloadFromCloudInQueue it relies on the loop's
        /// slot and an existing queue row.
        /// </summary>
        private async Task DownloadFromUrlInQueue(DocumentType documentType, int id, string url, string logHost, SynchronisationCredentials credentials)
        {
            await Download(documentType, id, url, logHost, true, credentials);
        }

        /// <summary>
        /// Shared download path. It takes or inherits a semaphore slot, finds or creates the queue
        /// row, resolves the local path and then fetches from the URL or from blob storage. Outcome
        /// lambdas update the queue, invoke the caller's callbacks, report progress and log. Any
        /// exception counts as a failed attempt, and the slot is always released in the finally
        /// block when this call holds one.
        /// </summary>
        private async Task Download(DocumentType documentType, int id, string url, string logHost, bool fromQueue, SynchronisationCredentials credentials = null, Func<Task> successCallback = null, Func<Task> failedCallback = null, bool allowParallelExecution = false, Action<long?> updateProgressForDownload = null, CancellationTokenSource cancellationToken = null)
        {
            DownloadItem item = null;
            // Queue calls come with the slot that the queue loop took for them.
            var slotTaken = fromQueue;
            
            try
            {
                // A cancellation before the wait returns while slotTaken is still false for direct
                // calls, so no slot is released that was never taken.
                if (cancellationToken?.IsCancellationRequested ?? false)
                    return;
                
                // Semaphore is used if the queue is going to try and do two documents at once (based on:  https://codereview.stackexchange.com/questions/251628/process-items-sequentially-with-async-await)
                if (!fromQueue && !allowParallelExecution)
                {
                    // Direct callers without parallel execution compete for the same two slots as
                    // the queue loop.
                    await _downloadSemaphore.WaitAsync();
                    slotTaken = true;
                }

                if (cancellationToken?.IsCancellationRequested ?? false)
                    return;
                
                // Queue calls pass nullIfNotFound as true, so when the row has already been
                // removed, for example by an earlier success, the call ends without downloading.
                // Direct calls create a row when none exists.
                item = await AddOrFindDownloadItemInQueue(documentType, id, url, fromQueue);

                if (item == null)
                    return;
                
                var alreadyDownloadingItem = item.Downloading;
                item.Downloading = true;

                if (alreadyDownloadingItem)
                    return;

                Document document = null;
                
                CustomMapLayer customMapLayer = null;

                // Only the matching record is loaded; the other stays null and is passed on as
                // null to the path helpers.
                switch(documentType)
                {
                    case DocumentType.Document:
                        // Get the document table
                        document = await _documentRepository.FindAsync(id);
                        break;
                    case DocumentType.Layer:
                        customMapLayer = await _customMapLayerRepository.FindAsync(id);
                        break;
                }
                
                if (cancellationToken?.IsCancellationRequested ?? false)
                    return;

                // A missing record yields a null path, which is handled as a failed attempt below.
                var localFilePath = await GetLocalFilePath(documentType, id, customMapLayer, document);

                if (localFilePath == null)
                {
                    await DownloadItemUnsuccessful(item);
                    await _logService.AddServerAndLocalLog(LogLevel.Critical,
                        DownloadQueueLogName, $"Skipping {item.DocumentType}-{item.Id} as I couldn't generate the local file path", logHost, true, credentials);
                    return;
                }

                if (cancellationToken?.IsCancellationRequested ?? false)
                    return;

                // A non-null URL selects HTTP; otherwise the blob named after the record is read.
                // Both paths share the same four outcome lambdas.
                if (url != null)
                    await DownloadItemFromUrl(documentType, item, localFilePath, id, url,
                        async (source) =>
                        {
                            await DownloadItemSuccessful(item);
                            await _logService.AddServerAndLocalLog(LogLevel.Important,
                                DownloadQueueLogName, $"Skipping {item.DocumentType}-{item.Id} {source} as it's already downloaded", logHost, true, credentials);
                        }, 
                        async (source)  =>
                        {
                            await _logService.AddServerAndLocalLog(LogLevel.Important,
                                DownloadQueueLogName, $"Downloading {item.DocumentType}-{item.Id} {source}", logHost, true, credentials);
                        },
                        async (source) =>
                        {
                            await DownloadItemSuccessful(item);

                            if (successCallback != null)
                                await successCallback();

                            updateProgressForDownload?.Invoke(document?.FileSize);

                            await _logService.AddServerAndLocalLog(LogLevel.Important,
                                DownloadQueueLogName, $"Download success for {item.DocumentType}-{item.Id} {source};", logHost, true, credentials);
                        }, 
                        async (source) =>
                        {
                            await DownloadItemUnsuccessful(item);
                            
                            if (failedCallback != null)
                                await failedCallback();

                            updateProgressForDownload?.Invoke(document?.FileSize);

                            await _logService.AddServerAndLocalLog(LogLevel.Important,
                                DownloadQueueLogName, $"Download failed for {item.DocumentType}-{item.Id} {source}", logHost, true, credentials);
                        });
                else
                {
                    // Layers resolve to a "Layers" sub-path and documents to the bare file name.
                    var remoteFilePath = await GetRemoteFilePath(documentType, id, customMapLayer, document);
                    await DownloadItemFromCloud(item, localFilePath, remoteFilePath,
                        async (source) =>
                        {
                            await DownloadItemSuccessful(item);
                            await _logService.AddServerAndLocalLog(LogLevel.Important,
                                DownloadQueueLogName, $"Skipping {item.DocumentType}-{item.Id} {source} as it's already downloaded", logHost, true, credentials);
                        }, 
                        async (source) =>
                        {
                            await _logService.AddServerAndLocalLog(LogLevel.Important,
                                DownloadQueueLogName, $"Downloading {item.DocumentType}-{item.Id} {source}", logHost, true, credentials);
                        },
                        async (source) =>  
                        {
                            await DownloadItemSuccessful(item);

                            if (successCallback != null)
                                await successCallback();

                            updateProgressForDownload?.Invoke(document?.FileSize);

                            await _logService.AddServerAndLocalLog(LogLevel.Important,
                                DownloadQueueLogName, $"Download success for {item.DocumentType}-{item.Id} {source};", logHost, true, credentials);
                        }, 
                        async (source) =>
                        {
                            await DownloadItemUnsuccessful(item);
                           
                            if (failedCallback != null)
                                await failedCallback();

                            updateProgressForDownload?.Invoke(document?.FileSize);

                            await _logService.AddServerAndLocalLog(LogLevel.Important,
                                DownloadQueueLogName, $"Download failed for {item.DocumentType}-{item.Id} {source}", logHost, true, credentials);
                        }, logHost, credentials);
                }
            }
            catch (Exception exception)
            {
                // Any error reset the status
                await _logService.AddServerAndLocalLog(LogLevel.Critical,
                    "CloudService", $"Unable to download {item?.DocumentType}-{item?.Id}.", exception, logHost, true);
                // Item may still be null here; DownloadItemUnsuccessful then skips the queue
                // update but still publishes a failure message.
                await DownloadItemUnsuccessful(item);
            }
            finally
            {
                // Only calls that hold a slot release one: parallel callers never take one, and
                // a call cancelled before it waited has none.
                if (slotTaken)
                    _downloadSemaphore.Release();
                
                // Downloading is reset whatever the outcome.
                if (item != null)
                    item.Downloading = false;
            }
        }

        /// <summary>
        /// Finds the active queue row for the type and id, or inserts a new one when nullIfNotFound
        /// is false. The row is wrapped in a new DownloadItem whose own attempt count starts at 0.
        /// </summary>
        private async Task<DownloadItem> AddOrFindDownloadItemInQueue(DocumentType documentType, int id, string url, bool nullIfNotFound)
        {
            var sourceTable = SourceTableForDocumentType(documentType);
            
            // A null source table name from an unknown type matches no row.
            var queueItem = await _downloadQueueRepository.FindAsync(dq =>
                dq.SourceTableName == sourceTable &&
                dq.SourceTableID == id &&
                dq.Status == (int)DatabaseValue.Status.Active);

            // Queue callers only work on rows that still exist.
            if (nullIfNotFound && queueItem == null)
                return null;

            // A new row starts with no attempts and no progress and keeps the URL, so a later
            // queue pass can retry it.
            if (queueItem == null)
            {
                // The row is inserted with Status 0, while the lookup above filters on the Active
                // status value.
                queueItem = new DownloadQueue
                {
                    SourceTableName = SourceTableForDocumentType(documentType),
                    SourceTableID = id,
                    Status = 0,
                    DownloadAttempts = 0,
                    Url = url,
                    Progress = 0
                };

                // Retry the insert a few times if it fails
                for (var attempt = 0; attempt < 10; attempt++)
                {
                    try
                    {
                        await _downloadQueueRepository.InsertAsync(queueItem);
                        break;
                    }
                    catch
                    {
                        // ignore
                    }
                }
            }

            // The returned item carries the row, so failures and progress are written back to it.
            return new DownloadItem
            {
                DocumentType = documentType,
                Id = id,
                DownloadAttempts = 0,
                Url = url,
                DownloadQueue = queueItem
            };
        }

        /// <summary>
        /// Downloads a blob into the local path unless the local file's MD5 already equals the blob
        /// hash. Exactly one outcome callback runs: already downloaded, or downloading followed by
        /// success or failure. It returns whether the file is now present.
        /// </summary>
        private async Task<bool> DownloadItemFromCloud(DownloadItem downloadItem, string localFilePath,
            string remoteFilename, Func<string, Task> alreadyDownloaded, Func<string, Task> downloading,
            Func<string, Task> downloadSuccess, Func<string, Task> downloadFailed, string logHost,
            SynchronisationCredentials credentials)
        {
            try
            {
                // No stored hash is passed, so this fetches the remote hash. A missing local file
                // or a missing blob gives false and the download goes ahead.
                if (await RemoteFileMatchesLocalFile(localFilePath, remoteFilename, logHost))
                {
                    await alreadyDownloaded(remoteFilename);
                    return true;
                }

                // Start download
                await downloading(remoteFilename);

                // Setup Azure container client
                if (_azureContainerClient == null || await _thirdPartyInfoService.RefreshThirdPartyInfo() == ThirdPartyInfoStatus.Refreshed)
                {
                    var documentUri = await _thirdPartyInfoService.GetDocumentUri();
                    _azureContainerClient = new BlobContainerClient(documentUri);
                }

                // The blob name is relative to the container client rebuilt just above when
                // needed.
                var blobClient = _azureContainerClient.GetBlobClient(remoteFilename);

                // Check if it exists
                if ((await blobClient.ExistsAsync()).Value)
                {
                    // Start download
                    var response = await blobClient.DownloadStreamingAsync();

                    // The reported content length lets SaveFile compute real progress fractions.
                    if (await SaveFile(localFilePath, response.Value.Content,
                        response.Value.Details.ContentLength, downloadItem))
                    {
                        // End download
                        await downloadSuccess(remoteFilename);
                        return true;
                    }
                    await downloadFailed(remoteFilename);
                    return false;
                }
                await downloadFailed(remoteFilename);
                return false;
            }
            catch (Exception exception)
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, "CloudService",
                    $"Unable to download {remoteFilename}.", exception, logHost, true, credentials);

                // End failed download
                await downloadFailed(remoteFilename);
                return false;
            }
        }
        
        /// <summary>
        /// Fetches a URL into the local path. A HEAD request first reads the headers for the
        /// up-to-date check, the expected size and, for layers, the Last-Modified value recorded
        /// after a successful save.
        /// </summary>
        private async Task<bool> DownloadItemFromUrl(DocumentType documentType, DownloadItem downloadItem,
            string localFilePath, int id, string url, Func<string, Task> alreadyDownloaded,
            Func<string, Task> downloading,
            Func<string, Task> downloadSuccess, Func<string, Task> downloadFailed)
        {
            try
            {
                // The HEAD request goes through the shared client and its 30-second timeout.
                var headers = await GetUrlHeaders(url);
                
                // Only layers with a stored Last-Modified value can be skipped; documents fetched
                // from URLs are downloaded again every time.
                if (await UrlAlreadyDownloaded(documentType, localFilePath, id, headers))
                {
                    await alreadyDownloaded(url);
                    return true;
                }

                await downloading(url);
                var source = localFilePath;
                // The body is read with a second, GET request.
                var fileStream = await _httpClient.GetStreamAsync(url);
                if (await SaveFile(source, fileStream, headers.ContentLength, downloadItem))
                {
                    source = null;

                    // After a layer saves, its source timestamp is replaced by the response's
                    // Last-Modified, or cleared when the header is absent, which decides whether
                    // the next check skips it.
                    if (documentType == DocumentType.Layer)
                    {
                        // Record the Last-Modified header as the source's last update
                        var layer = await _customMapLayerRepository.FindAsync(id);
                        if (layer != null)
                        {
                            layer.SourceLastModified = headers?.LastModified?.UtcDateTime.ToLong();
                            await _customMapLayerRepository.UpdateAsync(layer);
                        }
                    }

                    await downloadSuccess(url);
                    return true;
                }

                await downloadFailed(url);
                return false;
            }
            catch (Exception exception)
            {
                var syncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical,
                    "CloudService", $"Unable to download {url}.", exception,
                    syncService.LastUsedHost, true);
                await downloadFailed(url);
                return false;
            }
        }

        /// <summary>
        /// Completes a job: removes its queue rows, drops the cached thumbnail and publishes a
        /// finished message with progress 1.
        /// </summary>
        private async Task DownloadItemSuccessful(DownloadItem item)
        {
            var sourceTable = SourceTableForDocumentType(item.DocumentType);
            // Every row for the table and id is deleted, whatever its status.
            await _downloadQueueRepository.DeleteWhereAsync(queueItem =>
                queueItem.SourceTableName == sourceTable &&
                queueItem.SourceTableID == item.Id);
            // The thumbnail name is looked up as a Document with the item's id, whatever the
            // item's type.
            _fileService.DeleteDocument(DocumentFolder.Thumbnail,
                await GetFileName(DocumentType.Document, item.Id));
            _messenger.Publish(new CloudServiceMessage(this)
            {
                CloudMessageType = CloudServiceMessage.MessageType.FileDownloaded,
                Progress = 1,
                Success = true,
                DownloadItem = item
            });
        }
        
        /// <summary>
        /// Counts a failed attempt on both the item and its queue row, resets the row's progress
        /// and publishes a failure message. Items without a row, such as live-URL layers, only get
        /// the message.
        /// </summary>
        private async Task DownloadItemUnsuccessful(DownloadItem item)
        {
            // Once the row's count reaches MaxFailuresBeforeSkip, the dispatch loop stops starting
            // it.
            if (item?.DownloadQueue != null)
            {
                item.Downloading = false;
                item.DownloadAttempts++;
                item.DownloadQueue.DownloadAttempts++;
                item.DownloadQueue.Progress = 0;
                await _downloadQueueRepository.InsertOrUpdateAsync(item.DownloadQueue);
            }

            // The message is published even when item is null.
            _messenger.Publish(new CloudServiceMessage(this)
            {
                CloudMessageType = CloudServiceMessage.MessageType.FileDownloaded,
                Progress = 0,
                Success = false,
                DownloadItem = item
            });
        }

        /// <summary>
        /// Resolves the stored file name for a document or layer, loading the record when it is not
        /// supplied. A missing record or an unknown type gives null.
        /// </summary>
        private async Task<string> GetFileName(DocumentType documentType, int id, CustomMapLayer customMapLayer = null, Document document = null)
        {
            switch (documentType)
            {
                case DocumentType.Document:
                    if (document == null)
                        document = await _documentRepository.FindAsync(id);
                    return document != null ? GetFileName(document) : null;

                case DocumentType.Layer:
                    if (customMapLayer == null)
                        customMapLayer = await _customMapLayerRepository.FindAsync(id);
                    return customMapLayer != null ? GetFileName(customMapLayer) : null;

                default:
                    return null;
            }
        }
        
        /// <summary>
        /// Example: _id 42 with FileExtension ".pdf" gives "42.pdf". The same name is used locally
        /// in each folder and as the blob name.
        /// </summary>
        public string GetFileName(Document document)
        {
            return $"{document._id}{document.FileExtension}";
        }

        /// <summary>
        /// The extension comes from the layer's Source; for example, _id 7 with Source "roads.kml"
        /// gives "7.kml".
        /// </summary>
        public string GetFileName(CustomMapLayer customMapLayer)
        {
            return $"{customMapLayer._id}{_fileSystem.Path.GetExtension(customMapLayer.Source)}";
        }

        /// <summary>
        /// Resolves the remote blob path for a record, loading it when it is not supplied; unknown
        /// types give null.
        /// </summary>
        private async Task<string> GetRemoteFilePath(DocumentType documentType, int id, CustomMapLayer customMapLayer = null, Document document = null)
        {
            switch (documentType)
            {
                case DocumentType.Document:
                    if (document == null)
                        document = await _documentRepository.FindAsync(id);
                    return GetRemoteFilePath(document);
                
                case DocumentType.Layer:
                    if (customMapLayer == null)
                        customMapLayer = await _customMapLayerRepository.FindAsync(id);
                    return GetRemoteFilePath(customMapLayer);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds the local path for a document or layer, loading the record when needed, and
        /// returns null when it does not exist.
        /// </summary>
        private async Task<string> GetLocalFilePath(DocumentType documentType, int id, 
            CustomMapLayer customMapLayer = null, Document document = null, bool thumbnail = false, bool notUploaded = false)
        {
            switch (documentType)
            {
                case DocumentType.Document:
                    if (document == null)
                        document = await _documentRepository.FindAsync(id);

                    // Thumbnail wins over notUploaded; with neither flag set the Document folder
                    // is used.
                    return document != null ? _fileService.GetDocumentPath(thumbnail ? DocumentFolder.Thumbnail : notUploaded ? DocumentFolder.Upload : DocumentFolder.Document, GetFileName(document)) : null;
                
                case DocumentType.Layer:
                    if (customMapLayer == null)
                        customMapLayer = await _customMapLayerRepository.FindAsync(id);

                    // Layers always go into LayersFolder; the thumbnail and notUploaded flags are
                    // ignored for them.
                    return customMapLayer != null ? _fileSystem.Path.Combine(_fileService.LayersFolder, GetFileName(customMapLayer)) : null;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Documents sit at the container root under their file name.
        /// </summary>
        private string GetRemoteFilePath(Document document)
        {
            return GetFileName(document);
        }

        /// <summary>
        /// Layers live under a "Layers" prefix, for example "Layers/7.kml" for layer 7, using the
        /// platform path separator.
        /// </summary>
        private string GetRemoteFilePath(CustomMapLayer customMapLayer)
        {
            return _fileSystem.Path.Combine("Layers", GetFileName(customMapLayer));
        }
        
        /// <summary>
        /// Maps a path inside DocumentsFolder back to its record by parsing the file name as the
        /// id, for example "42.pdf" to 42; any other path or a non-numeric name gives null.
        /// </summary>
        private async Task<Document> GetDocument(string filePath)
        {
            if (!filePath.StartsWith(_fileService.DocumentsFolder))
                return null;

            var idText = Path.GetFileNameWithoutExtension(filePath);
            if (!int.TryParse(idText, out var id))
                return null;

            return await _documentRepository.FindAsync(id);
        }

        /// <summary>
        /// Returns true only when the local file exists and its MD5, as uppercase dash-free hex,
        /// equals the remote hash.
        /// </summary>
        private async Task<bool> RemoteFileMatchesLocalFile(string localPath, string remoteFilename, string logHost, string remoteHash = null)
        {
            // A missing local file is treated as not matching, so no remote call is made.
            if (!_fileSystem.File.Exists(localPath))
                return false;
            // The remote hash is fetched with logging on when the caller supplies none; a missing
            // blob leaves it null, which never equals the local hash.
            if (remoteHash == null)
            {
                remoteHash = await GetRemoteHash(remoteFilename, logHost, true);
            }

            // The whole file is read to compute the hash, so the cost grows with the file's size.
            using var md5 = MD5.Create();
            using var stream = _fileSystem.File.OpenRead(localPath);
            var localHash = BitConverter.ToString(md5.ComputeHash(stream))?.Replace("-", "");
            // The string comparison is case-sensitive; both sides come from BitConverter, which
            // emits uppercase hex.
            return remoteHash == localHash;
        }
        
        /// <summary>
        /// Sends a HEAD request and returns only the content headers, which carry Content-Length
        /// and Last-Modified.
        /// </summary>
        private async Task<HttpContentHeaders> GetUrlHeaders(string url)
        {
            var request = new HttpRequestMessage(HttpMethod.Head, url);
            var response = await _httpClient.SendAsync(request);
            return response?.Content?.Headers;
        }

        /// <summary>
        /// A URL counts as already downloaded only for a layer whose local file exists and whose
        /// stored source timestamp is at least the server's Last-Modified.
        /// </summary>
        private async Task<bool> UrlAlreadyDownloaded(DocumentType documentType, string localPath, int id, HttpContentHeaders headers)
        {
            if (!_fileSystem.File.Exists(localPath))
                return false;

            var remoteLastModified = headers?.LastModified;
            long? sourceLastModified = null;

            // Documents never load a stored timestamp, so they always fall through to false.
            if (documentType == DocumentType.Layer)
            {
                var layer = await _customMapLayerRepository.FindAsync(id);
                if (layer != null)
                {
                    sourceLastModified = layer.SourceLastModified;
                }
            }

            // Check it wasn't modified since the last download
            if (sourceLastModified != null && remoteLastModified != null && remoteLastModified.Value.UtcDateTime.ToLong() <= sourceLastModified)
                return true;

            // For example, a stored timestamp of 100 and a header converting to 90 skips the
            // download; a header converting to 110 does not.
            return false;
        }

        /// <summary>
        /// Writes the stream to localPath in 100 KiB chunks, after each chunk recording the
        /// fraction done on the queue row and publishing a progress message. It returns false and
        /// logs on any exception.
        /// </summary>
        private async Task<bool> SaveFile(string localPath, Stream stream, long? fileSize, DownloadItem downloadItem)
        {
            try
            {
                // Ensure directory has been made, and destroy the downloaded bit if it's already there
                var folder = _fileSystem.Path.GetDirectoryName(localPath);
                // The target folder is created when needed, so layers and documents can be saved
                // into a fresh folder.
                if (!_fileSystem.Directory.Exists(folder))
                    _fileSystem.Directory.CreateDirectory(folder);

                // An earlier copy is removed before the new file is created.
                _fileSystem.File.Delete(localPath);

                using Stream fileStream = _fileSystem.File.Create(localPath);
                // Copy till there's nothing left
                var buffer = new byte[102400];
                // The read is synchronous, so the calling task's thread is blocked while data
                // arrives.
                var readBytes = stream.Read(buffer, 0, buffer.Length);
                while (readBytes > 0)
                {
                    fileStream.Write(buffer, 0, readBytes);

                    // With a known size, a 1,024,000-byte file reports 0.1 after its first
                    // 102,400-byte chunk; an unknown size reports a fixed 0.5.
                    var percentage = !fileSize.HasValue
                        ? 0.5M
                        : (decimal) fileStream.Length / fileSize.Value;
                    // The queue row is written once per chunk, so larger files cause more database
                    // updates.
                    if (downloadItem?.DownloadQueue != null)
                    {
                        downloadItem.DownloadQueue.Progress = percentage;
                        await _downloadQueueRepository.UpdateAsync(downloadItem.DownloadQueue);
                    }

                    _messenger.Publish(new CloudServiceMessage(this)
                    {
                        CloudMessageType = CloudServiceMessage.MessageType.FileDownloading,
                        Progress = percentage,
                        Success = true,
                        DownloadItem = downloadItem
                    });
                    
                    readBytes = stream.Read(buffer, 0, buffer.Length);
                }

                // A closing FileDownloading message is published after the last chunk has been
                // written.
                _messenger.Publish(new CloudServiceMessage(this)
                {
                    CloudMessageType = CloudServiceMessage.MessageType.FileDownloading,
                    Progress = 100,
                    Success = true,
                    DownloadItem = downloadItem
                });
                fileStream.Close();
                return true;
            }
            catch (Exception exception)
            {
                // ReSharper disable once AccessToStaticMemberViaDerivedType
                var syncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, "CloudService",
                    $"Failed to save stream to local file {localPath}", exception, syncService.LastUsedHost, true);
                return false;
            }
        }

        /// <summary>
        /// Maps a type to the DownloadQueue.SourceTableName string, the reverse of PopulateQueue's
        /// mapping; other types give null.
        /// </summary>
        private string SourceTableForDocumentType(DocumentType documentType)
        {
            return documentType switch
            {
                DocumentType.Document => "Document",
                DocumentType.Layer => "CustomMapLayer",
                _ => null
            };
        }

        /// <summary>
        /// Adds queue rows for active layers with ImportFromType other than 4 that are not already
        /// queued. It can be limited to layers that an active contract link marks DeviceAlwaysOn,
        /// and it can skip layers whose files already exist.
        /// </summary>
        public async Task QueueCustomMapLayers(bool skipIfAlreadyPresent = false, bool onlyRequiredLayers = false)
        {
            // Get the layers to download
            var cloudLayers =
                await _customMapLayerRepository.WhereAsync(layer => layer.Status == (int)DatabaseValue.Status.Active && layer.ImportFromType != 4);

            // Nothing is queued when no layers qualify, and the queue table is not read.
            if (!cloudLayers.Any())
                return;

            // The contract filter keeps a layer only if at least one active link with
            // DeviceAlwaysOn set refers to it.
            if (onlyRequiredLayers)
            {
                var layerIds = cloudLayers.Select(cml => cml._id).ToList();
                var contractCustomMapLayers = await _contractCustomMapLayerRepository.WhereAsync(ccml =>
                    ccml.Status == (int)DatabaseValue.Status.Active && layerIds.Contains(ccml.CustomMapLayerID) && ccml.DeviceAlwaysOn == true);
                cloudLayers = cloudLayers.Where(cml => contractCustomMapLayers.Any(ccml => ccml.CustomMapLayerID == cml._id)).ToList();

                if (!cloudLayers.Any())
                    return;
            }
            
            // Check if it's already queued
            var queued = await _downloadQueueRepository.WhereAsync(dq => dq.Status == (int)DatabaseValue.Status.Active);
            // Layers with an active CustomMapLayer row are left out, so calling this twice does
            // not add duplicates.
            var newCloudLayers =
                cloudLayers.Where(layer => !queued.Any(q =>
                    q.SourceTableName == "CustomMapLayer" && q.SourceTableID == layer._id)).ToList();
            // Present layers are marked by setting _id to 0 on the loaded objects and then
            // removed; the objects are not saved, so the change stays in memory.
            if (skipIfAlreadyPresent)
            {
                // Check if the file's already downloaded (shouldn't happen...)
                foreach (var newCloudLayer in newCloudLayers)
                {
                    // The loaded layer is passed so the path is built without another lookup.
                    var path = await GetLocalFilePath(DocumentType.Layer, newCloudLayer._id, newCloudLayer);
                    if (_fileSystem.File.Exists(path))
                        newCloudLayer._id = 0;
                }

                newCloudLayers.RemoveAll(layer => layer._id == 0);
            }

            // ImportFromType 1 gets a null Url, which sends its download to blob storage; other
            // types keep their Source as the URL.
            var toAdd = newCloudLayers.ConvertAll(layer => new DownloadQueue
            {
                SourceTableName = "CustomMapLayer",
                SourceTableID = layer._id,
                DownloadAttempts = 0,
                Status = 0,
                Url = layer.ImportFromType == 1 ? null : layer.Source
            });

            foreach (var queue in toAdd)
            {
                await _downloadQueueRepository.InsertAsync(queue);
            }
        }

        /// <summary>
        /// Removes every queue row, active or not.
        /// </summary>
        public async Task ClearQueue()
        {
            await _downloadQueueRepository.DeleteWhereAsync(dq =>
                true);
        }

        /// <summary>
        /// Reads the size limit in bytes; the default, also used when the setting returns null, is
        /// 1024 × 1024 × 5 = 5,242,880.
        /// </summary>
        public async Task<int> GetMaximumSizeForAutomaticDownload()
        {
            return await _dbSettingService.GetIntValue("Maximum Automatic Downloadable Document Size",
                1024 * 1024 * 5) ?? 1024 * 1024 * 5;
        }

        /// <summary>
        /// Sums FileSize over every active document within the limit, whether or not it is already
        /// on the device.
        /// </summary>
        public async Task<long?> GetTotalSizeToDownload(long maxFileSize)
        {
            var documents = await GetAllDocumentsToDownload(maxFileSize);
            return documents.Sum(doc => doc.FileSize);
        }

        /// <summary>
        /// A null limit becomes long.MaxValue, so every active document qualifies.
        /// </summary>
        private async Task<List<Document>> GetAllDocumentsToDownload(long? maxFileSize)
        {
            maxFileSize ??= long.MaxValue;

            return await _documentRepository.WhereAsync(doc =>
                doc.Status == (int)DatabaseValue.Status.Active &&
                doc.FileSize <= maxFileSize
                );
        }

        /// <summary>
        /// Resets the local status of every active document and deletes its copy in the Document
        /// folder; files staged in the Upload folder are left alone.
        /// </summary>
        public async Task ClearAllLocalFiles()
        {
            var documents = await GetAllDocumentsToDownload(null);
            foreach (var document in documents)
            {
                if (document.LocalFileStatus != null)
                {
                    document.LocalFileStatus = null;
                    await _documentRepository.InsertOrUpdateAsync(document);
                }

                // The file is deleted even when the status was already null.
                _fileService.DeleteDocument(DocumentFolder.Document, GetFileName(document));
            }
        }

        /// <summary>
        /// Starts a direct download for every active document within the size limit and waits for
        /// all of them. None opts out of the semaphore, so at most two run at once, also counting
        /// queue downloads.
        /// </summary>
        public async Task DownloadAllFiles(string logHost, long maxFileSize, Action<long?> updateProgress = null,
            CancellationTokenSource cancellationToken = null)
        {
            var documents = await GetAllDocumentsToDownload(maxFileSize);
            var tasks = new List<Task>();
            long totalProgress = 0;
            // Downloads complete on different threads, so the running total is updated under this
            // lock.
            var updateProgressLock = new object();

            // Called once per finished download, whether it succeeded or failed. For example,
            // files of 100 and 250 bytes report 100 and then 350, in completion order.
            void UpdateProgressCallback(long? fileSize)
            {
                lock (updateProgressLock)
                {
                    totalProgress += fileSize ?? 0;
                    updateProgress?.Invoke(totalProgress);
                }
            }

            // A document with a URL is fetched over HTTP; otherwise it comes from blob storage.
            foreach (var document in documents)
            {
                if (document.URL != null)
                    tasks.Add(
                        DownloadFromUrl(DocumentType.Document, document._id, document.URL, logHost, false,
                            UpdateProgressCallback,
                            cancellationToken));
                else
                    tasks.Add(DownloadFromCloud(DocumentType.Document, document._id, logHost, null,
                        null, false, UpdateProgressCallback, cancellationToken));
            }

            // Individual failures are logged inside Download, so this wait finishes once every
            // task ends.
            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// Returns where the current local copy of a document should be read from.
        /// </summary>
        public string GetDocumentFilePath(Document document)
        {
            // The null-conditional operators only protect building the name; the status read below
            // dereferences the document directly.
            var fileName = $"{document?._id}{document?.FileExtension}";
            // Will read from the upload folder if the file status is 'Ready for upload' (1) or 'Error uploading' (4)
            return document.LocalFileStatus == (int)DatabaseValue.DocumentFileStatus.PendingUpload
                || document.LocalFileStatus == (int)DatabaseValue.DocumentFileStatus.ErrorUploading
                ? _fileService.GetDocumentPath(DocumentFolder.Upload, fileName)
                : _fileService.GetDocumentPath(DocumentFolder.Document, fileName);
        }

        /// <summary>
        /// Finds the record that an outside file refers to by the digits at the start of its name,
        /// and only when that record's file exists in the Document folder.
        /// </summary>
        public async Task<Document> GetDocumentToReplace(string filePath)
        {
            // Example: "42-edited.pdf" gives "42", while "draft42.pdf" gives an empty string,
            // which fails to parse, so the method returns null.
            var numberedFilePath = Regex.Match(Path.GetFileNameWithoutExtension(filePath), "^[0-9]+").Value;

            // For an empty or non-numeric match, TryParse fails and the method returns null
            // without a lookup.
            if (int.TryParse(numberedFilePath, out var id))
            {
                var document = await _documentRepository.FindAsync(id);
                if (document != null && System.IO.File.Exists(_fileService.GetDocumentPath(DocumentFolder.Document,
                    $"{document._id}{document.FileExtension}")))
                {
                    return document;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Replaces a document file with an edited copy, marks the record Editing and hands it to
        /// UploadChangedDocument, which compares the new contents with the remote hash.
        /// </summary>
        public async Task UpdateDocument(string sourcePath, string destinationPath)
        {
            // The copy overwrites the destination before the source is deleted, so the destination
            // is only ever replaced, never left empty.
            System.IO.File.Copy(sourcePath, destinationPath, true);
            System.IO.File.Delete(sourcePath);
            // Only destination names that are a plain integer, such as "42.pdf", reach the record
            // update.
            if (int.TryParse(Path.GetFileNameWithoutExtension(destinationPath), out var id))
            {
                var document = await _documentRepository.FindAsync(id);
                // Editing is one of the statuses UploadDocuments selects, so an interrupted flow
                // is still uploaded later.
                document.LocalFileStatus = (int)DatabaseValue.DocumentFileStatus.Editing;
                await _documentRepository.UpdateAsync(document, false);
                var synchronisationService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                // The upload uses the host from the last full sync.
                await UploadChangedDocument(document, synchronisationService.LastUsedHost);
            }
        }
        
        /// <summary>
        /// Rebuilds the container client from the new document URI whenever a refresh message
        /// arrives. Being async void, it runs to completion without a caller waiting.
        /// </summary>
        public async void ThirdPartyInfoMessageReceived(ThirdPartyInfoService.ThirdPartyInfoMessage message)
        {
            if (message.Refreshed)
            {
                var documentUri = await _thirdPartyInfoService.GetDocumentUri();
                _azureContainerClient = new BlobContainerClient(documentUri);
            }
        }

        /// <summary>
        /// Two slots are shared between queue dispatches and direct downloads, which caps
        /// concurrent transfers at two.
        /// </summary>
        private readonly SemaphoreSlim _downloadSemaphore = new SemaphoreSlim(2, 2);
        /// <summary>
        /// Guards _cancelDownloadQueue so that only one dispatch loop registers at a time.
        /// </summary>
        private readonly object _currentlyLoopingLocker = new object();
        /// <summary>
        /// Holding the token keeps the refresh subscription alive for the service's lifetime.
        /// </summary>
        private readonly MvxSubscriptionToken _thirdPartyInfoMessage;
        /// <summary>
        /// Created in the constructor with a 30-second timeout and shared by every URL request.
        /// </summary>
        private readonly System.Net.Http.HttpClient _httpClient;
        /// <summary>
        /// Guards the swap and clearing of _cancelUploading between overlapping upload runs.
        /// </summary>
        private readonly object _cancelUploadingLock = new object();
    }
}
