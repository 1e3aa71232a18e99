using System.Collections.Generic;
using NormeTix.LocalModels;
using Plugin.DownloadManager.Abstractions;

namespace NormeTix
{
    /// <summary>
    /// Downloads one file through the platform download manager to the path it is given.
    /// SavePaths tells the download manager where each url is written.
    /// </summary>
    public class Downloader
    {
        public static Dictionary<string, string> SavePaths { get; } = new Dictionary<string, string>();

        public IDownloadFile File { get; private set; }

        public void InitializeDownload(string url, string savePath)
        {
            SavePaths[url] = savePath;
            File = DownloadManager.Instance.CreateDownloadFile(url);
        }

        public void StartDownloading(bool mobileNetworkAllowed)
        {
            DownloadManager.Instance.Start(File, mobileNetworkAllowed);
        }

        public bool IsDownloading()
        {
            return File != null && (File.Status == DownloadFileStatus.INITIALIZED || File.Status == DownloadFileStatus.PENDING || File.Status == DownloadFileStatus.RUNNING);
        }

        public void AbortDownloading()
        {
            DownloadManager.Instance.Abort(File);
        }
    }
}
