/*
 * Describes one queued download: document kind and id, URL, in-progress flag, attempt count and
 * its DownloadQueue.
 */
using NormeTix.Models;

namespace NormeTix.Services
{
    public interface ICloudServiceDownloadItem
    {
        DocumentType DocumentType { get; set; }
        int Id { get; set; }
        bool Downloading { get; set; }
        DownloadQueue DownloadQueue { get; set; }
        int DownloadAttempts { get; set; }
        string Url { get; set; }
    }
}
