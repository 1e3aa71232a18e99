/*
 * Moves documents and custom map layers between the device and cloud storage: saving documents for
 * upload, uploading all documents or one changed document, and downloading by type and id or from
 * a URL. A download queue is filled, drained, cancelled and cleared, and size helpers bound
 * automatic downloads by a maximum file size. Most calls take a logHost string.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using NormeTix.Models;

namespace NormeTix.Services
{
    public interface ICloudService
    {
        Task<string> SaveDocumentForUpload(Document document, Stream fileStream, string logHost);
        Task UploadDocuments(string logHost);
        Task UploadChangedDocument(Document document, string logHost);
        void StopUploadingDocuments();
        Task<ulong?> GetRemoteSize(Document document, string logHost);
        /// <summary>
        /// updateProgress receives nullable long values, the cancellation argument is a
        /// CancellationTokenSource rather than a token, and both callbacks default to null.
        /// </summary>
        Task DownloadFromCloud(DocumentType documentType, int id, string logHost, Func<Task> successCallback = null, Func<Task> failedCallback = null, bool allowParallelExecution = false, Action<long?> updateProgress = null, System.Threading.CancellationTokenSource cancellationToken = null);
        Task DownloadFromUrl(DocumentType documentType, int id, string url, string logHost, bool allowParallelExecution = false, Action<long?> updateProgress = null, System.Threading.CancellationTokenSource cancellationToken = null);
        Task DownloadQueuedAndLiveUrls(string logHost);
        void CancelDownloadQueue();
        string GetFileName(Document document);
        string GetFileName(CustomMapLayer customMapLayer);
        Task<int> GetMaximumSizeForAutomaticDownload();
        Task<long?> GetTotalSizeToDownload(long maxFileSize);
        Task ClearAllLocalFiles();
        Task DownloadAllFiles(string logHost, long maxFileSize, Action<long?> updateProgress = null, System.Threading.CancellationTokenSource cancellationToken = null);
        Task QueueCustomMapLayers(bool skipIfAlreadyPresent = false, bool onlyRequiredLayers = false);
        Task ClearQueue();
        Task UpdateDocument(string sourcePath, string destinationPath);
        Task<Document> GetDocumentToReplace(string filePath);
        string GetDocumentFilePath(Document document);

        int MaxFailuresBeforeSkip { get; }
    }
}
