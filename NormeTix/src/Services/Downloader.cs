using System.Collections.Generic;
using NormeTix.LocalModels;
using Plugin.DownloadManager.Abstractions;

namespace NormeTix.Services
{
    /// <summary>
    /// One file downloaded through the platform download manager to a path the app chooses. The
    /// platform asks SavePaths where each URL goes.
    /// </summary>
    public class Downloader
    {
        /// <summary>
        /// Target path by URL; a URL with no entry gives null.
        /// </summary>
        public static readonly PathsByUrl SavePaths = new PathsByUrl();

        public IDownloadFile File { get; private set; }

        /// <summary>
        /// The last positive size the download reported, kept for when later reports give none.
        /// </summary>
        public int? FileExpectedBytes { get; set; }

        public void InitializeDownload(string url, string destinationFile)
        {
            SavePaths[url] = destinationFile;
            File = DownloadManager.Instance.CreateDownloadFile(url);
        }

        public void StartDownloading(bool mobileNetworkAllowed)
        {
            DownloadManager.Instance.Start(File, mobileNetworkAllowed);
        }

        public bool IsDownloading()
        {
            return File?.Status == DownloadFileStatus.RUNNING;
        }

        public void AbortDownloading()
        {
            DownloadManager.Instance.Abort(File);
        }

        public class PathsByUrl : Dictionary<string, string>
        {
            public new string this[string url]
            {
                get => TryGetValue(url, out var path) ? path : null;
                set => base[url] = value;
            }
        }
    }
}
